using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.Host;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using PrivoRia.Regions;
using Xunit;

namespace PrivoRia.Tests
{
    public class MailMergeTests
    {
        /// <summary>Answers the next modal window(s) titled title (file dialog or message box) as the user would.</summary>
        static void Answer(string title, Action<Form> answer, int times = 1)
        {
            // A Windows Forms timer ticks on this thread's message loop, which also runs inside a
            // modal dialog's ShowDialog, so the check still fires while the call that opened the
            // window is blocked.
            var timer = new Timer { Interval = 100 };
            Form last = null;
            timer.Tick += (s, e) =>
            {
                var form = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Text == title);
                // Skipping the form answered last stops a window that stays open briefly after its
                // answer from being answered twice. With times 2, the timer waits for a second,
                // different window of the same title.
                if (form == null || form == last) return;
                // The count drops before the answer, so with times 1 the timer stops at the first
                // match. Until a window with the title appears, it keeps ticking and answers
                // nothing.
                if (--times == 0) timer.Stop();
                answer(last = form);
            };
            timer.Start();
        }

        static void Press(string title, string button, int times = 1) =>
            Answer(title, f => f.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick(), times);

        static void ChooseFile(string title, string path)
        {
            // Mono's file dialog opens on the desktop folder and stops on a message when it is missing (a fresh machine)
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            Answer(title, f =>
            {
                // The combo box whose text is still empty is used as the dialog's file name box.
                // The path goes there before Open is clicked.
                f.Controls.OfType<ComboBox>().Single(c => c.Text == "").Text = path;
                f.Controls.OfType<Button>().Single(b => b.Text == "Open").PerformClick();
            });
        }

        /// <summary>Delivers the add-in's posted messages and runs the UI loop until done() or about five seconds pass.</summary>
        static void Pump(LoadedAddin addin, Func<bool> done = null)
        {
            // Without done, the loop returns at i = 3, after four rounds and three 100 ms sleeps.
            // With done, it gives up silently after the fiftieth round and leaves the assertions
            // that follow to fail.
            for (int i = 0; i < 50; i++)
            {
                // DoEvents runs queued window messages, among them the Answer timers' ticks.
                // DeliverPendingMessages then hands the host's posted messages to the add-in, and
                // both happen in every round.
                System.Windows.Forms.Application.DoEvents();
                addin.Host.DeliverPendingMessages();
                if (done == null ? i > 2 : done()) return;
                System.Threading.Thread.Sleep(100);
            }
        }

        static OutlookMailItem[] Sent(LoadedAddin addin) =>
            addin.App.GetFolder(OlDefaultFolders.olFolderSentMail).Items.Cast<OutlookMailItem>().ToArray();

        /// <summary>Explorer menu → template → CSV → fields and a link → Preview → Send, as the user does it.</summary>
        [Fact]
        public void DesktopMergeOfThreeCsvRecipientsPreviewsAndSendsTheTwoValidOnes()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                Pump(addin);
                // The explorer command leaves a new template mail in the active inspector, which
                // is then opened through the host, where Upload CSV and Preview are clicked.
                Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.Explorer, "Mail Merge on the Desktop"), addin.Explorer));
                Pump(addin);
                var inspector = addin.App.ActiveInspector();
                var template = (OutlookMailItem)inspector.CurrentItem;
                addin.Host.OpenInspector(template);
                Pump(addin);

                // A unique temp file name keeps runs from reading each other's CSV. Of its three
                // rows, Bo is valid, Cy has an invalid address, and Di has a plus-sign address
                // with empty City and Title.
                string csv = Path.Combine(Path.GetTempPath(), "staff-" + Guid.NewGuid().ToString("N") + ".csv");
                File.WriteAllText(csv, "FirstName,Email,City,Title\nBo,bo@x.example,Oslo,Dr\nCy,bad-address,Rome,Mr\nDi,di+news@x.example,,\n");
                // This is queued before the click, since Upload CSV opens the Import dialog
                // modally and the click returns only after the dialog closes.
                ChooseFile("Import a CSV File", csv);
                Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.MailCompose, "Upload CSV"), inspector));
                Pump(addin);
                var validation = addin.Host.GetRegions(inspector).Select(r => r.Form).OfType<DesktopMailMergeValidationRegion>().Single();
                // At upload only Cy's address is reported; the missing City in Di's row shows up
                // after the send, as checked near the end.
                Assert.Equal("Invalid Email: bad-address", validation.ValidationErrors.Single().Description);
                Assert.Contains("Number of recipients: 3", validation.Controls[0].Text);

                template.Subject = "Hello {{FirstName}}";
                // {{Name::value}} gives a default for an empty cell: Title has one, City has none,
                // and FirstName is used both with and without a default.
                template.HTMLBody = "<html><body><p>Dear {{Title::friend}} {{FirstName}} of {{City}}, see <a href=\"https://news.example/a\">news</a></p><p>Bye {{FirstName::there}}</p></body></html>";

                Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.MailCompose, "Preview"), inspector));
                // Preview sends one mail, built from Bo's row, so the pump waits for the first
                // item in Sent Mail.
                Pump(addin, () => Sent(addin).Length == 1);
                var preview = Sent(addin).Single();
                Assert.Equal("Ann Lee", preview.To); // the user, resolved from the address book
                Assert.Equal("Hello Bo", preview.Subject);
                Assert.Contains("Dear Dr Bo of Oslo", preview.HTMLBody);
                Assert.Contains("Bye Bo", preview.HTMLBody); // {{FirstName}} and {{FirstName::there}} both map to the column

                // Both answers are queued before Send: the confirmation first, then the message
                // box with an empty title.
                Press("Confirm Desktop Mail Merge", "Yes");
                Press("", "OK");
                addin.Backend.RequireProxyAuthenticationOnce("api/v1/mail_merge_campaigns/bulk_generate_trackers"); // sent again through the proxy
                template.Send();
                // The pump waits until the backend has recorded two send statuses; only the last
                // one is checked below.
                Pump(addin, () => addin.Backend.SendStatuses.Count == 2);

                // Skip(1) drops the preview, which was sent first; Cy's row yields no mail.
                var merged = Sent(addin).Skip(1).ToArray();
                Assert.Equal(new[] { "bo@x.example", "di+news@x.example" }, merged.Select(m => m.To).OrderBy(t => t));
                var bo = merged.Single(m => m.To == "bo@x.example");
                var di = merged.Single(m => m.To == "di+news@x.example");
                Assert.Equal("Hello Bo", bo.Subject);
                Assert.Contains("Dear friend Di of ,", di.HTMLBody);
                // Title has a default, City has none: only City is missing data in Di's row.
                Assert.Equal(new[] { "Invalid Email: bad-address", "No data for field 'City'" }, validation.ValidationErrors.Select(e => e.Description));
                // Rows are counted from 1 after the header, so Di's row, the third, gives 3.
                Assert.Equal(3, validation.ValidationErrors.Last().RowNumber);
                // A failed match gives an empty group value, so the NotEqual below checks that
                // Bo's mail has an open tracker at all.
                string Session(OutlookMailItem m) => System.Text.RegularExpressions.Regex.Match(m.HTMLBody, "cm_session=([0-9a-f-]+)&cm_type=open").Groups[1].Value;
                Assert.NotEqual("", Session(bo));
                Assert.NotEqual(Session(bo), Session(di));
                // the server files Di's trackers under her address, plus sign and all
                Assert.Equal(Session(di), addin.Backend.TrackerRequests.Last().SessionByRecipient["di+news@x.example"]);
                // The tracked news link carries the same session id as the mail's open tracker.
                Assert.Contains("cm_session=" + Session(bo) + "&cm_type=link", bo.HTMLBody);

                var status = addin.Backend.SendStatuses.Last();
                // The run ends as failure with a message counting 2 sent of 3 rows.
                Assert.Equal("failure", status.Status);
                Assert.StartsWith("2 of 3 emails were sent", status.ErrorMessage);
                Assert.NotEmpty(addin.App.Profile.SendAndReceiveCalls);
                Assert.Empty(addin.Host.Errors);
            }
        }

        /// <summary>Signs in paid and opens the cloud merge draft from the explorer menu, as the user does.</summary>
        static OutlookMailItem OpenCloudDraft(LoadedAddin addin)
        {
            addin.SignIn(paid: true);
            Pump(addin);
            // A paid sign-in must leave the add-in connected to Outlook before the Office 365 menu
            // item is used. The item opens a draft marked with BillingInformation "CMM", and once
            // that draft is opened through the host its inspector must carry a
            // CloudMailMergeRegion.
            Assert.True(addin.Module.ConnectedToOutlook);
            Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.Explorer, "Mail Merge with Office 365"), addin.Explorer));
            var draft = (OutlookMailItem)addin.App.ActiveInspector().CurrentItem;
            Assert.Equal("CMM", draft.BillingInformation);
            addin.Host.OpenInspector(draft);
            Pump(addin);
            Assert.Contains(addin.Host.GetRegions(addin.App.ActiveInspector()), r => r.Form is CloudMailMergeRegion);
            // The subject and body keep their placeholders; the backend is expected to receive
            // them unmerged.
            draft.Subject = "Hi {{FirstName}}";
            draft.HTMLBody = "<html><body>Dear {{FirstName}}</body></html>";
            return draft;
        }

        /// <summary>The cloud item shows once the add-in is connected to Outlook; on Send the draft's recipients and campaign reach the backend and the draft closes.</summary>
        [Fact]
        public void CloudMergeUploadsTheRecipientsAndSubmitsTheCampaign()
        {
            using (var addin = new LoadedAddin())
            {
                var draft = OpenCloudDraft(addin);
                draft.Recipients.Add("bo@x.example");
                draft.Recipients.Add("di@x.example");
                // Both answers are queued before Send, which brings up the confirmation and then
                // the completion message.
                Press("Confirm Cloud Mail Merge", "Yes");
                Press("Cloud Mail Merge Complete!", "OK");
                draft.Send();
                // The draft's inspector closes after the campaign is submitted, so the pump stops
                // once no inspector is open.
                Pump(addin, () => addin.App.Inspectors.Count == 0);

                var campaign = addin.Backend.Campaigns.Single();
                // The subject arrives with its placeholder untouched, and the recipient count
                // arrives as the string "2".
                Assert.Equal("Hi {{FirstName}}", campaign.Fields["subject"]);
                Assert.Equal("2", campaign.Fields["mail_merge_email_count"]);
                var list = addin.Backend.RecipientLists.Single(l => l.Id == campaign.RecipientListId);
                // The first column of the uploaded list holds the addresses, in the order they
                // were added to the draft.
                Assert.Equal(new[] { "bo@x.example", "di@x.example" }, list.Rows.Select(r => r[0]));
                Assert.Equal(0, addin.App.Inspectors.Count);
                // Nothing goes out through Outlook itself; the backend does the sending.
                Assert.Empty(Sent(addin));
                Assert.Empty(addin.Host.Errors);
            }
        }

        /// <summary>Send Later submits the campaign at the chosen time and keeps the draft, marked with the campaign, in Drafts.</summary>
        [Fact]
        public void CloudMergeSendLaterSubmitsTheChosenTimeAndKeepsTheDraft()
        {
            using (var addin = new LoadedAddin())
            {
                var draft = OpenCloudDraft(addin);
                draft.Recipients.Add("bo@x.example");
                // Midnight two days ahead plus 15.5 hours gives 15:30, which the backend receives
                // as 03:30 PM in 12-hour form.
                var at = DateTime.Today.AddDays(2).AddHours(15.5);
                // The Send Later form is cast to its class so its date control can be set and its
                // OK button pressed directly.
                Answer("Send Later", f =>
                {
                    ((PrivoRia.Forms.RenvaZoSendLater)f).dateNavigator1.EditValue = at;
                    ((PrivoRia.Forms.RenvaZoSendLater)f).cmdOK.PerformClick();
                });
                Press("Cloud Mail Merge Complete!", "OK");
                // Here the Send Later ribbon button starts the submission, not draft.Send.
                Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.MailCompose, "Send Later"), addin.App.ActiveInspector()));
                Pump(addin, () => addin.App.Inspectors.Count == 0);

                var campaign = addin.Backend.Campaigns.Single();
                Assert.Equal(at.ToString("yyyy-MM-dd") + " 03:30 PM", campaign.Fields["send_at"]);
                // Assert.Same checks that this very draft object is the only item left in Drafts.
                Assert.Same(draft, addin.App.GetFolder(OlDefaultFolders.olFolderDrafts).Items.Cast<object>().Single());
                // The draft keeps the campaign id and the chosen time as user properties.
                Assert.Equal(campaign.Id, draft.UserProperties.Find(CloudMailMergeRegion.CMMMCampaignID).Value);
                Assert.Equal(at, (DateTime)draft.UserProperties.Find(CloudMailMergeRegion.CMMMSendLaterDateTime).Value);
                Assert.Empty(Sent(addin));
                Assert.Empty(addin.Host.Errors);
            }
        }

        /// <summary>With access to dynamic groups on, Exchange refuses the stored credential and takes the one the user types again;
        /// an Exchange list (a nested list and a dynamic group inside) and a contact group reach the backend as their members.</summary>
        [Fact]
        public void CloudMergeExpandsExchangeListsDynamicGroupsAndContactGroups()
        {
            using (var addin = new LoadedAddin())
            {
                // Static fields keep their values across tests in one test process, so they are
                // cleared here instead of relying on a new LoadedAddin.
                RenvaZo.Objects.RedemptionUtils.SendingAccounts = null; // a fresh Outlook process has none loaded
                RenvaZo.Objects.RedemptionUtils.Senders = null;
                RenvaZo.Objects.RedemptionUtils.ExchangeAccounts = null;
                OutlookUtility.ExchangeAccountsLoaded = false;
                var profile = addin.App.Profile;
                var account = (OutlookAccount)profile.Accounts[1];
                // The account's Autodiscover answer now names the Office 365 host instead of the
                // corp mail host.
                account.AutoDiscoverXml = account.AutoDiscoverXml.Replace("https://mail.corp.example", "https://outlook.office365.com");
                Microsoft.Exchange.WebServices.Autodiscover.ExchangeDirectory.Session = profile;
                Microsoft.Exchange.WebServices.Autodiscover.ExchangeDirectory.Passwords[addin.Email] = "secret";
                var credential = new CredentialManagement.Credential(addin.Email, "old", "PrivoRiaOutlookAddIn-" + addin.Email, CredentialManagement.CredentialType.Generic);
                credential.Save(); // stored before the password changed
                foreach (var u in new[] { "Bo Ames", "Cy Dale", "Di Fry" })
                    profile.AddExchangeUser(u, u.Substring(0, 2).ToLower() + "@corp.example");
                // Inner holds cy; Everyone, a dynamic group, holds di and Inner; Team holds bo,
                // Inner and Everyone, so Inner is reached twice.
                profile.AddExchangeList("Inner", "inner@corp.example", "cy@corp.example");
                profile.AddDynamicGroup("Everyone", "everyone@corp.example", "di@corp.example", "inner@corp.example");
                profile.AddExchangeList("Team", "team@corp.example", "bo@corp.example", "inner@corp.example", "everyone@corp.example");
                // A contact outside Exchange and a contact group, Friends, whose only member is
                // that contact.
                addin.App.AddContact("Lee Brandt", "lee@home.example");
                addin.App.AddDistributionList("Friends", "Lee Brandt");

                // "Enable access to Dynamic Distribution Groups" sits in a menu this build keeps hidden; the draft reads its shared toggle
                addin.Module.adxRBInspectorComposeMMDDGsEnabled.Pressed = true;
                var draft = OpenCloudDraft(addin);
                draft.Recipients.Add("Team");
                draft.Recipients.Add("Friends");
                draft.Recipients.ResolveAll();
                // Five windows are answered in order: two Authenticating notices, the error on the
                // stored password, the password prompt and its confirmation. Each timer acts only
                // once its own window appears, so queuing them together is fine.
                Press("Authenticating", "OK", 2);
                Press("Authentication Error", "Ignore");
                Answer("PrivoRia Office 365/Exchange Online Authorization", f =>
                {
                    // The password box is found by control name and given the password the
                    // directory accepts.
                    f.Controls.Find("txtPassword", false).Single().Text = "secret";
                    f.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                });
                Press("Authentication Complete", "OK");
                Press("Confirm Cloud Mail Merge", "Yes");
                Press("Cloud Mail Merge Complete!", "OK");
                draft.Send();
                Pump(addin, () => addin.App.Inspectors.Count == 0);

                var campaign = addin.Backend.Campaigns.Single();
                var list = addin.Backend.RecipientLists.Single(l => l.Id == campaign.RecipientListId);
                // the dynamic group's nested list is checked through Exchange, then kept as one entry
                Assert.Equal(new[] { "bo@corp.example", "cy@corp.example", "di@corp.example", "inner@corp.example", "lee@home.example" },
                    list.Rows.Select(r => r[0]).OrderBy(a => a));
                // Five distinct rows: Inner counts once though two lists contain it, and Team,
                // Everyone and Friends give their members rather than rows of their own.
                Assert.Equal("5", campaign.Fields["mail_merge_email_count"]);
                // list_names is split on commas, and the expanded Team list must be among the
                // names.
                Assert.Contains("team@corp.example", campaign.Fields["list_names"].Split(','));
                // After the prompt, the saved credential holds the newly typed password instead of
                // "old".
                Assert.True(credential.Load() && credential.Password == "secret");
                Assert.Empty(addin.Host.Errors);
            }
        }

        /// <summary>
        /// Pre-order walk of the control tree below c, without c itself: each child is followed by
        /// all of its descendants.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));

        /// <summary>Internal communications: the beta template shows the account's newest ten server templates; Insert HTML puts one into the body.</summary>
        [Fact]
        public void DesktopV2ListsTheNewestTenTemplatesAndInsertsOne()
        {
            using (var addin = new LoadedAddin())
            {
                // Internal communication is switched on for the user on the backend before
                // sign-in. The twelve templates get successive dates, so News 12 is the newest,
                // and News 1 and News 2 are the two oldest.
                addin.Backend.GetUser(addin.Email).InternalCommunication = true;
                for (int i = 1; i <= 12; i++)
                    addin.Backend.AddTemplate("News " + i, addin.Email, "<html><body><p>Issue " + i + "</p></body></html>", new DateTime(2024, 1, i));
                addin.SignIn(paid: true);
                Pump(addin);
                Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.Explorer, "Mail Merge on the Desktop (beta)"), addin.Explorer));
                var inspector = addin.App.ActiveInspector();
                var template = (OutlookMailItem)inspector.CurrentItem;
                addin.Host.OpenInspector(template);
                Pump(addin);
                var region = addin.Host.GetRegions(inspector).Select(r => r.Form).OfType<DesktopMailMergeRegion2>().Single();
                var cards = All(region).OfType<RenvaZo.Controls.DMMTemplateControl>().ToList();
                // Ten cards of twelve templates: the two oldest are left out, and the first card
                // is the newest.
                Assert.Equal(10, cards.Count);
                var newest = cards.First();
                Assert.Contains(All(newest), c => c.Text.Contains("News 12"));
                // The card's Insert HTML button is found by control name, not by its text.
                All(newest).OfType<Button>().Single(b => b.Name == "simpleButtonInsertHTML").PerformClick();
                Pump(addin);
                Assert.Contains("Issue 12", template.HTMLBody);
                Assert.Empty(addin.Host.Errors);
            }
        }
    }
}
