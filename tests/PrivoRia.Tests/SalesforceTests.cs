using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using AddinExpress.Host;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using PrivoRia.Objects;
using Xunit;

namespace PrivoRia.Tests
{
    /// <summary>
    /// Jobs 9-11: templates into a composed mail, filing a mail in Salesforce, calendar sync. No
    /// sidebar page loads under Mono, so a test begins behind the page where one is in the way.
    /// </summary>
    public class SalesforceTests
    {
        static T Wrapper<T>(Inspector inspector) where T : InspectorWrapper => (T)AddinModule.GetInspectorWrapper(inspector);

        // The handlers of what the page's own click raises (the helper's event), since no page element can be clicked here.
        static EventHandler PageEvent(DashboardHelper helper, string name) =>
            (EventHandler)typeof(DashboardHelper).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(helper);

        static OutlookMailItem ComposeTo(LoadedAddin addin, string to)
        {
            var mail = addin.App.Compose();
            mail.To = to;
            mail.Recipients.ResolveAll();
            addin.Host.OpenInspector(mail);
            return mail;
        }

        [Fact]
        public void SalesforceTemplatesButtonListsTheRecipientsTemplatesAndTheChosenOneIsInserted()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                var mail = ComposeTo(addin, "bob@client.example");
                var wrapper = Wrapper<MailItemWrapperCompose>(mail.Inspector);

                Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.MailCompose, "Salesforce Templates"), mail.Inspector));
                var helper = wrapper.DashboardRegionForm.DashboardHelper;
                Assert.Contains("salesforce/templates?container=inspector&email=bob%40client.example", helper.RequestedUrl);

                // Behind the page: its insert button hands over the template it shows.
                typeof(MailItemWrapperCompose).GetMethod("InsertTemplate", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(wrapper, new object[] { "<p>Thanks for your time</p>", "Our call", true });

                Assert.Equal("Our call", mail.Subject);
                Assert.Matches("<body[^>]*><p>Thanks for your time</p>", mail.HTMLBody);
                Assert.True(mail.Saved);

                // A plain-text Salesforce template keeps its lines inside <pre>.
                wrapper.ApplySalesForceTemplate("Note", "line 1\nline 2", "", false, "003A");
                Assert.Contains("<pre>line 1\nline 2</pre><p>Thanks", mail.HTMLBody);
                Assert.Equal("Our call", mail.Subject);
            }
        }

        [Fact]
        public void EmailTemplateMergeFieldsTakeTheFirstRecipientsNames()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                addin.App.Profile.AddExchangeUser("Bob Stone", "bob@corp.example");
                var mail = ComposeTo(addin, "Bob Stone");
                var wrapper = Wrapper<MailItemWrapperCompose>(mail.Inspector);

                Assert.False(wrapper.ApplyEmailTemplate("<p>x</p>", "x", true)); // no recipient taken for templates yet

                wrapper.GoToEmailTemplatesPage();
                Assert.Contains("templates/sidebar?container=inspector&email=bob%40corp.example", wrapper.DashboardRegionForm.DashboardHelper.RequestedUrl);

                Assert.True(wrapper.ApplyEmailTemplate("<p>Dear {{first_name}} {{last_name}},</p>", "Welcome aboard, {{first_name}}", true));
                Assert.Equal("Welcome aboard, Bob", mail.Subject);
                Assert.Contains("<p>Dear Bob Stone,</p>", mail.HTMLBody);
                Assert.True(wrapper.ApplyEmailTemplate("<p>Summary</p>", "Service summary", true));
                Assert.Equal("Service summary", mail.Subject);
            }
        }

        [Fact]
        public void MailIsFiledAgainstTheChosenObjectsWithItsAttachments()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                var helper = addin.ExplorerRegion.DashboardHelper;
                string file = Path.Combine(Path.GetTempPath(), "quote-" + Guid.NewGuid().ToString("N") + ".txt");
                File.WriteAllText(file, "price list");
                try
                {
                    // Behind the page: the objects chosen on it and the mail's saved attachment.
                    Assert.True(helper.AddToSalesforceHelper.AddEmailToSalesForceWithAttachmentViaV2API("bob@client.example",
                        new List<string> { addin.Email }, new List<string> { "cy@client.example" }, "Quote", "See attached",
                        "003A,006B", "mail-1", new List<string> { file }));
                }
                finally
                {
                    File.Delete(file);
                }

                var record = Assert.Single(addin.Backend.AddToSfRecords);
                Assert.Equal(("003A,006B", "bob@client.example", "Quote", addin.Email), (record.Sobjects, record.From, record.Subject, record.Owner));
                Assert.Equal(new[] { addin.Email, "cy@client.example" }, record.To.Concat(record.Cc));
                var attachment = Assert.Single(addin.Backend.Attachments);
                Assert.Equal(string.Join(",", record.TaskIds), attachment.TaskIds);
                Assert.Equal("price list", System.Text.Encoding.UTF8.GetString(attachment.Content));
            }
        }

        [Fact]
        public void QuickAddInTheExplorerFilesNothingWhenNoObjectIsChosen()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                var mail = addin.App.ReceiveMail("Bob", "bob@client.example", "Offer", "<p>hi</p>", addin.Email);
                var helper = addin.ExplorerRegion.DashboardHelper;
                addin.Module.GetActiveExplorerWrapper().InitializeRegion(); // as the sidebar is shown
                helper.LoadSalesForceContactLeadsInSidebarForReadItem(mail); // the selected mail's contacts page
                Assert.Contains("salesforce/contacts_leads?container=explorer&mode=read&email[]=bob%40client.example", helper.RequestedUrl);
                helper.OnPageCompleted(new Uri(helper.RequestedUrl), null);

                var quickAdd = PageEvent(helper, "SalesforceQuickAddClicked");
                Assert.IsType<ExplorerWrapper>(Assert.Single(quickAdd.GetInvocationList()).Target);
                quickAdd(helper, EventArgs.Empty);

                Assert.Empty(addin.Backend.AddToSfRecords);
                Assert.DoesNotContain("Salesforce", mail.Categories);
            }
        }

        static LoadedAddin CalendarAddin()
        {
            var addin = new LoadedAddin();
            addin.SignIn(paid: true);
            addin.Module.Settings.SynchAppointmentsWithSF = true;
            addin.Explorer.CurrentFolder = addin.App.GetFolder(OlDefaultFolders.olFolderCalendar);
            return addin;
        }

        static OutlookAppointmentItem NewAppointment(LoadedAddin addin, string subject, params string[] attendees)
        {
            var appt = (OutlookAppointmentItem)addin.App.CreateItem(OlItemType.olAppointmentItem);
            appt.Display();
            appt.Subject = subject;
            appt.Start = DateTime.Today.AddDays(1).AddHours(10);
            appt.End = appt.Start.AddHours(1);
            foreach (var a in attendees) appt.Recipients.Add(a);
            return appt;
        }

        static object Prop(OutlookAppointmentItem appt, string name) => appt.UserProperties.Find(name)?.Value;

        [Fact]
        public void AppointmentSavedChangedAndDeletedKeepsItsSalesforceEventInStep()
        {
            using (var addin = CalendarAddin())
            {
                var appt = NewAppointment(addin, "Kick-off", "bob@client.example", "cy@client.example");
                Assert.Equal(AppointmentItemWrapperCompose.OpenModes.New, Wrapper<AppointmentItemWrapperCompose>(appt.Inspector).OpenMode);

                appt.Save(); // saved with its window still open: nothing is sent yet
                Assert.Empty(addin.Backend.Events);

                appt.Close(OlInspectorClose.olSave);
                var ev = Assert.Single(addin.Backend.Events);
                string key = BitConverter.ToString(appt.SearchKey).Replace("-", "");
                Assert.Equal(key, ev.EntryId);
                Assert.Equal("Kick-off", (string)ev.Event["subject"]);
                Assert.Equal(1, ev.Revision);
                Assert.Equal(true, Prop(appt, "CMSynchedToSF"));
                Assert.Contains("Kick-off", (string)Prop(appt, "CMSynchJSONData"));

                appt.Display();
                Assert.Equal(AppointmentItemWrapperCompose.OpenModes.Edit, Wrapper<AppointmentItemWrapperCompose>(appt.Inspector).OpenMode);
                appt.Start = appt.Start.AddHours(2);
                appt.End = appt.Start.AddHours(1);
                appt.Close(OlInspectorClose.olSave);
                ev = Assert.Single(addin.Backend.Events);
                Assert.Equal(2, ev.Revision);
                Assert.StartsWith(appt.Start.ToString("yyyy-MM-dd HH:mm"), (string)ev.Event["start_date_time"]);

                appt.Display();
                appt.Close(OlInspectorClose.olSave); // saved again unchanged: no new revision
                Assert.Equal(2, Assert.Single(addin.Backend.Events).Revision);

                appt.Delete();
                Assert.Empty(addin.Backend.Events);
                Assert.Equal("DELETE", Prop(appt, "CMSynchType"));
            }
        }

        [Fact]
        public void RecurringAppointmentIsSentWithItsPattern()
        {
            using (var addin = CalendarAddin())
            {
                var appt = NewAppointment(addin, "Weekly review");
                var pattern = appt.GetRecurrencePattern();
                pattern.RecurrenceType = OlRecurrenceType.olRecursWeekly;
                pattern.DayOfWeekMask = OlDaysOfWeek.olMonday | OlDaysOfWeek.olFriday;
                pattern.Occurrences = 6;
                appt.Close(OlInspectorClose.olSave);

                var recurrence = Assert.Single(addin.Backend.Events).Event["recurrence"];
                Assert.Equal("olRecursWeekly", (string)recurrence["type"]);
                Assert.Equal(34, (int)recurrence["properties"]["DayOfWeekMask"]);
                Assert.Equal(6, (int)recurrence["properties"]["Occurrences"]);
            }
        }

        [Fact]
        public void SyncToggleFlagsTheAppointmentAndGlobalSyncOffSendsNothing()
        {
            using (var addin = CalendarAddin())
            {
                addin.Module.Settings.SynchAppointmentsWithSF = false;
                var appt = NewAppointment(addin, "Lunch");
                var toggle = addin.Host.FindControl(HostRibbon.Appointment, "Sync To Salesforce");
                addin.Host.OpenInspector(appt);

                Assert.True(addin.Host.Click(toggle, appt.Inspector));
                Assert.Equal(true, Prop(appt, "CMSyncToSF"));
                Assert.True(addin.Host.Query(toggle, appt.Inspector).Pressed);

                appt.Close(OlInspectorClose.olSave);
                Assert.Empty(addin.Backend.Events);
            }
        }

        [Fact]
        public void CalendarSyncOverriddenForTheUsersDomainIsOff()
        {
            var settings = TestEnvironment.EnsureStagingSettings();
            settings.EmailAddress = "cy@customer-a.example";
            settings.SynchAppointmentsWithSF = true;
            settings.Save();
            try
            {
                using (var addin = new LoadedAddin("Cy Park", "cy@customer-a.example"))
                {
                    addin.SignIn(paid: true);
                    addin.Explorer.CurrentFolder = addin.App.GetFolder(OlDefaultFolders.olFolderCalendar);
                    var appt = NewAppointment(addin, "Board");
                    addin.Host.OpenInspector(appt);

                    Assert.False(addin.Host.Query(addin.Host.FindControl(HostRibbon.Appointment, "Sync To Salesforce"), appt.Inspector).Enabled);
                    appt.Close(OlInspectorClose.olSave);
                    Assert.Empty(addin.Backend.Events);
                }
            }
            finally
            {
                settings = new TorneLin.CMSettings();
                settings.EmailAddress = "";
                settings.SynchAppointmentsWithSF = false;
                settings.Save();
            }
        }
    }
}
