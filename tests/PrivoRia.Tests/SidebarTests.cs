/*
 * Exercises the add-in's sidebar through a loaded add-in with a signed-in account. It covers
 * signing in and out, and the explorer sidebar following the selected mail. It also covers the
 * ribbon toggle and the Outbox, inspector sidebars for read, compose and appointment windows, and
 * the Dashboard button's state. Each test builds its own LoadedAddin in a using block, so it is
 * disposed when the test ends. The sidebar's page requests are checked through
 * DashboardHelper.RequestedUrl, whose query string carries the container, the mode and the
 * URL-encoded addresses. Two helpers find an inspector's single sidebar region and pump the
 * Windows Forms loop until a delayed request arrives.
 */
using System;
using System.Diagnostics;
using System.Linq;
using AddinExpress.Host;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using PrivoRia.Regions;
using TorneLin;
using Xunit;

namespace PrivoRia.Tests
{
    public class SidebarTests
    {
        [Fact]
        public void SignInSetsTheSessionAndSignOutClearsIt()
        {
            using (var addin = new LoadedAddin())
            {
                // The returned cookie must be the one the module holds afterwards, and the test
                // expects an Active account status after a paid sign-in.
                string cookie = addin.SignIn(paid: true);

                Assert.Equal(cookie, addin.Module.Cookie);
                Assert.Equal(CMAccountStatus.Active, addin.Module.AccountStatus);
                Assert.Equal(addin.Email, addin.Module.CMUserInfo.data.email);
                // The Salesforce BCC address must equal the one the backend stores for this user,
                // so signing in also fills the module's Salesforce user info.
                Assert.Equal(addin.Backend.GetUser(addin.Email).SfBccEmail, addin.Module.SalesForceUserInfo.salesforce_bcc_email);

                // Signing out with a null argument must clear the module's cookie and user info
                // and leave the backend with no sessions at all.
                addin.ExplorerRegion.DashboardHelper.SignOut(null);

                Assert.True(string.IsNullOrEmpty(addin.Module.Cookie));
                Assert.Null(addin.Module.CMUserInfo);
                Assert.Empty(addin.Backend.Sessions);
            }
        }

        [Fact]
        public void ExplorerSidebarFollowsTheSelectionAndHidesFromTheRibbon()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                // With Salesforce as the default view, the sidebar requests the
                // salesforce/contacts_leads page that the assertions below expect.
                addin.Module.Settings.DefaultSidebarView = "Salesforce";
                var explorer = (OutlookExplorer)addin.Explorer;
                var mail = addin.App.ReceiveMail("Dana Keller", "dana@client.example", "Figures", "<p>Hi</p>", addin.Email);
                DashboardExplorerRegion region = addin.ExplorerRegion;

                // Selecting the mail makes the explorer sidebar request the page for its sender,
                // with the @ encoded as %40. Only the prefix is compared because the entry_id
                // value follows it.
                explorer.Select(mail);
                Assert.StartsWith(addin.Backend.BaseUrl + "salesforce/contacts_leads?container=explorer&mode=read&email[]=dana%40client.example&entry_id=", region.DashboardHelper.RequestedUrl);

                // The same control is clicked twice, and each click must return true. Its caption
                // flips between Hide Sidebar and Show Sidebar along with the region's visibility.
                var hide = addin.Host.FindControl(HostRibbon.Explorer, "Hide Sidebar");
                Assert.True(addin.Host.Click(hide, explorer));
                Assert.False(region.Visible);
                Assert.Equal("Show Sidebar", addin.Host.Query(hide, explorer).Caption);
                Assert.True(addin.Host.Click(hide, explorer));
                Assert.True(region.Visible);
                Assert.Equal("Hide Sidebar", addin.Host.Query(hide, explorer).Caption);

                // The Outbox hides the sidebar and disables its toggle; leaving it shows the sidebar again.
                explorer.CurrentFolder = addin.App.GetFolder(OlDefaultFolders.olFolderOutbox);
                Assert.False(region.Visible);
                Assert.False(addin.Host.Query(hide, explorer).Enabled);
                explorer.CurrentFolder = addin.App.GetFolder(OlDefaultFolders.olFolderInbox);
                Assert.True(region.Visible);
            }
        }

        [Fact]
        public void InspectorSidebarLoadsTheItemsAddressesFollowsRecipientsAndHides()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                addin.Module.Settings.DefaultSidebarView = "Salesforce";
                // Common prefix of every inspector request; the mode that follows it is read,
                // compose or appointment, depending on the item.
                string url = addin.Backend.BaseUrl + "salesforce/contacts_leads?container=inspector&mode=";

                var received = addin.App.ReceiveMail("Dana Keller", "dana@client.example", "Figures", "<p>Hi</p>", addin.Email);
                var read = addin.Host.OpenInspector(received);
                // Pending host messages are delivered before InspectorRegion looks for the
                // window's sidebar region.
                addin.Host.DeliverPendingMessages();
                var readRegion = InspectorRegion(addin, read);
                Assert.StartsWith(url + "read&email[]=dana%40client.example&entry_id=", readRegion.DashboardHelper.RequestedUrl);
                Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.MailRead, "Hide Sidebar"), read));
                Assert.False(readRegion.Visible);
                // Closing with discard must drop the inspector's wrapper, leaving
                // wrappedInspectors empty.
                read.Close(OlInspectorClose.olDiscard);
                Assert.Empty(addin.Module.wrappedInspectors);

                // A compose window follows its recipients after the one-second pause, from the first change on.
                var draft = addin.App.Compose();
                var compose = addin.Host.OpenInspector(draft);
                addin.Host.DeliverPendingMessages();
                var composeRegion = InspectorRegion(addin, compose);
                // Two recipients set at once must give one request that lists both addresses in
                // the order typed. WaitFor returns as soon as the second one appears.
                draft.To = "lee@client.example; sam@client.example";
                WaitFor(composeRegion, "sam%40");
                Assert.StartsWith(url + "compose&email[]=lee%40client.example&email[]=sam%40client.example", composeRegion.DashboardHelper.RequestedUrl);
                // Only the compose window is wrapped now, because the read window's wrapper was
                // removed when it closed.
                Assert.Single(addin.Module.wrappedInspectors);

                var start = DateTime.Today.AddDays(1).AddHours(9);
                var appointment = addin.App.AddAppointment("Review", start, start.AddHours(1), "Room 1", "sam@client.example");
                var meeting = addin.Host.OpenInspector(appointment);
                addin.Host.DeliverPendingMessages();
                var meetingRegion = InspectorRegion(addin, meeting);
                Assert.StartsWith(url + "appointment&email[]=sam%40client.example", meetingRegion.DashboardHelper.RequestedUrl);
                // An attendee added after the window opened must lead to a new request that lists
                // both addresses, in attendee order.
                appointment.RequiredAttendees = "sam@client.example; lee@client.example";
                appointment.Recipients.ResolveAll(); // as Outlook does while the attendee is typed
                WaitFor(meetingRegion, "lee%40");
                Assert.StartsWith(url + "appointment&email[]=sam%40client.example&email[]=lee%40client.example", meetingRegion.DashboardHelper.RequestedUrl);
            }
        }

        [Fact]
        public void DashboardButtonIsShownOnlyToICUsersWhomTheModuleDisablesIt()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                var dashboard = addin.Host.FindControl(HostRibbon.Explorer, "Dashboard");
                // The button is hidden for a regular account. Once is_internal_communication is
                // set, it is visible but disabled, and a click on it is not handled.
                Assert.False(addin.Host.Query(dashboard, addin.Explorer).Visible);

                addin.Module.CMUserInfo.data.is_internal_communication = true;
                var state = addin.Host.Query(dashboard, addin.Explorer);
                Assert.True(state.Visible);
                Assert.False(state.Enabled);
                Assert.False(addin.Host.Click(dashboard, addin.Explorer));
            }
        }

        /// <summary>
        /// Single throws unless the inspector carries exactly one dashboard region, so a missing or
        /// duplicate region fails the test.
        /// </summary>
        static DashboardInspectorRegion InspectorRegion(LoadedAddin addin, Inspector inspector) =>
            addin.Host.GetRegions(inspector).Select(r => r.Form).OfType<DashboardInspectorRegion>().Single();

        /// <summary>Runs the UI loop until the sidebar asks for a page naming the address, or five seconds pass.</summary>
        static void WaitFor(DashboardInspectorRegion region, string address)
        {
            // The ?? "" covers the time before the region has requested any page. On timeout the
            // loop just ends, and the StartsWith assertion that follows fails.
            var wait = Stopwatch.StartNew();
            while (!(region.DashboardHelper.RequestedUrl ?? "").Contains(address) && wait.ElapsedMilliseconds < 5000)
                System.Windows.Forms.Application.DoEvents();
        }
    }
}
