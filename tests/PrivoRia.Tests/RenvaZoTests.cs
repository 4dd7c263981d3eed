/*
 * Exercises the mail-merge pieces one at a time: parsing HTML links and rewriting them to
 * trackers, template merge fields, CSV recipient import, per-recipient tracker requests against a
 * local backend, sending accounts from the Outlook profile, distribution-list expansion and the
 * send-from dialog. Most tests build their own Outlook object with StandIn.Outlook. Where a
 * directory is needed, they point ExchangeDirectory.Session at that object's profile. Cached
 * statics such as RedemptionUtils.SendingAccounts are cleared before use, so the calls read the
 * current test's profile. The dialog test drives the form through Dialogs.Answer, which takes one
 * callback for each window the test expects, in the order the windows open.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using Redemption;
using RenvaZo.Objects;
using Xunit;

namespace PrivoRia.Tests
{
    public class RenvaZoTests
    {
        /// <summary>
        /// Two anchors in document order. The second carries a query string, so the checks below
        /// can see the destination copied into the tracker link literally.
        /// </summary>
        const string Body = "<html><body><p><a href=\"https://one.example/a\">one</a> and <a href=\"https://two.example/b?x=1\">two</a></p></body></html>";

        [Fact]
        public void TrackedBodyHasEachLinkRewrittenInOrderAndThePixel()
        {
            // The links come back in document order. The asserts further down depend on that
            // order, because they expect the first tracker before the second.
            HtmlBodyDataObject parsed = RedemptionUtils.ParseHtmlBody2(Body, "http://127.0.0.1:5080/");
            Assert.Equal(new[] { "https://one.example/a", "https://two.example/b?x=1" }, parsed.Hyperlinks);

            // T1 and T2 have no meaning of their own. They only need to reappear as cm_link values
            // in the rewritten hrefs.
            var links = new List<BulkTrackerResponse.Link>
            {
                new BulkTrackerResponse.Link { DestinationUrl = "https://one.example/a", TrackerUrl = "T1" },
                new BulkTrackerResponse.Link { DestinationUrl = "https://two.example/b?x=1", TrackerUrl = "T2" },
            };
            // The parse result is passed along with its HTML. The custom host is null here, and
            // the rating case below passes one.
            string html = RedemptionUtils.ConvertHtmlLinks2("http://127.0.0.1:5080/", null, parsed.OriginalHtmlBody, "S1", links, false, null, parsed);
            // The open pixel is added after the links are rewritten and carries the same session
            // id, S1, as the link trackers.
            html = RedemptionUtils.InsertTrackingImageUsingHTMLBody(html, "S1", "http://127.0.0.1:5080/", "me@mail.example");

            int first = html.IndexOf("cm_link=T1&cm_destination=https://one.example/a");
            int second = html.IndexOf("cm_link=T2&cm_destination=https://two.example/b?x=1");
            // first > 0 also rules out -1 when a link is missing. The html is passed as the
            // failure message, so a mismatch prints the whole body.
            Assert.True(first > 0 && second > first, html);
            Assert.Contains("http://127.0.0.1:5080/api/v1/tracker?cm_session=S1&cm_type=open&cm_user_email=me@mail.example", html);
            // No original href to the first destination may survive, which shows the link was
            // replaced rather than kept beside its tracker.
            Assert.DoesNotContain("href=\"https://one.example", html);

            // A rating link on the custom host is a link to both passes, so the link after it keeps its own tracker.
            parsed = RedemptionUtils.ParseHtmlBody2("<html><body><a href=\"https://mine.example/ratings?value=5\">5</a> " + Body.Substring(12), "http://127.0.0.1:5080/");
            // The tracker list gets a matching entry at the front, so it stays in the same order
            // as the three parsed links.
            links.Insert(0, new BulkTrackerResponse.Link { DestinationUrl = "https://mine.example/ratings?value=5", TrackerUrl = "T0" });
            // The custom host is now set, which is what makes the mine.example link count as a
            // rating link.
            html = RedemptionUtils.ConvertHtmlLinks2("http://127.0.0.1:5080/", "https://mine.example/", parsed.OriginalHtmlBody, "S2", links, false, null, parsed);
            // The check that matters here: after the rating link, the first ordinary link still
            // gets T1 and not a tracker shifted by one.
            Assert.Contains("cm_link=T1&cm_destination=https://one.example/a", html);

            // A body without anchors yields an empty list, not null, and its original HTML is
            // kept.
            HtmlBodyDataObject plain = RedemptionUtils.ParseHtmlBody2("<html><body><p>No links</p></body></html>", "http://127.0.0.1:5080/");
            Assert.Empty(plain.Hyperlinks);
            Assert.Contains("<p>No links</p>", plain.OriginalHtmlBody);
        }

        [Fact]
        public void TemplateFieldsWithAndWithoutDefaultResolvePerRecipient()
        {
            // Fields are written as {{Name}} or {{Name::default}}. The second argument lists the
            // field names a recipient can supply.
            var fields = new CMSFTemplateFields("Hi {{FirstName::friend}}, from {{CompanyName}}", MailMergeRecipient.AvailableFieldNames);
            // Fields come out in the order they appear in the template text.
            Assert.Equal(new[] { "FirstName", "CompanyName" }, fields.Select(f => f.FieldName));
            Assert.Equal("friend", fields[0].DefaultValue);
            // Without a "::" part there is no default, and the value is null rather than an empty
            // string.
            Assert.Null(fields[1].DefaultValue);

            // Recipient values are set by field name through the indexer.
            var known = new MailMergeRecipient("ann@mail.example") { ["FirstName"] = "Ann", ["CompanyName"] = "Corp" };
            var unknown = new MailMergeRecipient("bob@mail.example");
            Assert.Equal("Hi Ann, from Corp", fields.ResolveFieldsForRecipient(fields.TemplateBody, known));
            // This recipient has no FirstName, so the default "friend" is used. CompanyName has no
            // default, so only the start of the result is checked.
            Assert.StartsWith("Hi friend, from ", fields.ResolveFieldsForRecipient(fields.TemplateBody, unknown));
        }

        [Fact]
        public void ParseCsvReadsHeaderAndRowsAndReportsAnEmptyFile()
        {
            // GetTempFileName creates both files empty. Only csv is written to afterwards, so
            // empty stays a zero-length file.
            string csv = Path.GetTempFileName(), empty = Path.GetTempFileName();
            // The second row quotes both values, and the name contains a comma. The parser must
            // therefore honour quotes instead of splitting on every comma.
            File.WriteAllText(csv, "Email,First Name\nann@mail.example,Ann\n\"bob@mail.example\",\"Bob, Jr\"\n");
            string error;
            // With these flags the first line becomes the column names, as the next asserts show.
            var table = MailMergeHelper.ParseCSV(csv, true, true, out error);
            Assert.Null(error);
            Assert.Equal(new[] { "Email", "First Name" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(2, table.Rows.Count);
            // Rows[1] is the second data row, because the header is not counted as a row. The
            // surrounding quotes are stripped, while the inner comma is kept.
            Assert.Equal("Bob, Jr", table.Rows[1]["First Name"]);

            // An empty file gives a null table and reports the reason through the out parameter
            // instead of throwing.
            Assert.Null(MailMergeHelper.ParseCSV(empty, true, true, out error));
            Assert.False(string.IsNullOrEmpty(error));
        }

        [Fact]
        public void TrackersComeBackPerRecipientInTheOrderOfTheLinks()
        {
            // BackendScope runs a local backend for this block and is disposed when the block
            // ends.
            using (var server = new BackendScope())
            {
                // The cookie returned by signing in is handed to the sender for its backend calls.
                string cookie = server.Backend.SignIn("sender@mail.example");
                var recipients = new List<MailMergeRecipient> { new MailMergeRecipient("r1@mail.example"), new MailMergeRecipient("r2@mail.example") };
                // The sender is built over the same recipients. Its Hyperlinks are the
                // destinations whose trackers are requested.
                var sender = new MailMergeSender(new ObservableCollection<MailMergeRecipient>(recipients), server.Backend.BaseUrl, cookie, null, null, true, true)
                {
                    Hyperlinks = new List<string> { "https://one.example/a", "https://two.example/b" },
                };

                BulkTrackerData data = sender.GetTrackers(recipients, 2, "", new Dictionary<string, string>(), new Dictionary<string, string>(), "sender@mail.example");

                // One entry per recipient, no more and no fewer.
                Assert.Equal(2, data.Recipients.Count);
                // Each recipient gets its own session id, so opens and clicks can be told apart
                // per recipient.
                Assert.NotEqual(data.Recipients[0].RecipientData.SessionId, data.Recipients[1].RecipientData.SessionId);
                // Each recipient's links come back in the order of Hyperlinks, which keeps them
                // aligned with the links found in the body.
                foreach (var r in data.Recipients)
                    Assert.Equal(new[] { "https://one.example/a", "https://two.example/b" }, r.RecipientData.Links.Select(l => l.DestinationUrl));
            }
        }

        [Fact]
        public void SendingAccountsAndSendersComeFromTheProfile()
        {
            // The Outlook object starts with one account for the given user. A second, IMAP
            // account is added next.
            var app = StandIn.Outlook("Ann Lee", "ann@corp.example");
            app.Profile.AddAccount("Ann (private)", "ann@home.example", OlAccountType.olImap);
            // Both lists are cached statics. Clearing them makes the calls below read this test's
            // profile instead of a list left by an earlier test.
            RedemptionUtils.SendingAccounts = null;
            RedemptionUtils.Senders = null;

            List<RDOAccount> accounts = RedemptionUtils.GetSendingAccounts();
            List<Sender> senders = RedemptionUtils.GetSenders();

            // Accounts keep profile order, with the user's own account first.
            Assert.Equal(new[] { "ann@corp.example", "ann@home.example" }, accounts.Select(a => a.CurrentUser.SMTPAddress));
            Assert.Equal(new[] { "ann@corp.example", "ann@home.example" }, senders.Select(s => s.AccountAddress));
            // The profile's own account is the one flagged as the default sending account.
            Assert.True(senders[0].IsDefaultSendingAccount);
        }

        [Fact]
        public void NestedDistributionListExpandsToItsMembersAndTheNestedGroup()
        {
            var app = StandIn.Outlook("Ann Lee", "ann@corp.example");
            app.Profile.AddExchangeUser("Bob Moss", "bob@corp.example");
            app.Profile.AddExchangeUser("Cy Dale", "cy@corp.example");
            app.Profile.AddExchangeList("Inner", "inner@corp.example", "cy@corp.example");
            // Inner holds one user and is itself a member of Team, which gives a list nested one
            // level deep.
            app.Profile.AddExchangeList("Team", "team@corp.example", "bob@corp.example", "inner@corp.example");
            // Directory lookups read this profile. A password is registered for the signing-in
            // address so that InitEWSForO365 has something to check against.
            ExchangeDirectory.Session = app.Profile;
            ExchangeDirectory.Passwords["ann@corp.example"] = "secret";

            // A wrong password returns false without throwing. The matching one returns true, and
            // expansion can run after that.
            Assert.False(EWSHelper.InitEWSForO365("ann@corp.example", "wrong"));
            Assert.True(EWSHelper.InitEWSForO365("ann@corp.example", "secret"));
            List<CMRecipient> members = EWSHelper.ExpandDistributionLists("team@corp.example", false);

            // A nested list is checked by expanding it and then kept as one entry, marked as a group.
            Assert.Equal(new[] { "bob@corp.example", "inner@corp.example" }, members.Select(m => m.EmailAddress));
            // The nested list's entry carries the group display type, so callers can tell it apart
            // from a person.
            Assert.Equal(CMRecipient.DisplayTypes.DynamicDistributionGroup, members[1].DisplayType);
            // An unknown address gives no members. The ?. operator together with FirstOrDefault
            // covers both a null result and an empty list.
            Assert.Null(EWSHelper.ExpandDistributionLists("nobody@corp.example", false)?.FirstOrDefault());
        }

        [Fact]
        public void SendFromTakesOnlyAResolvedSenderAndPicksOneFromTheAddressBook()
        {
            var app = StandIn.Outlook("Ann Lee", "ann@corp.example");
            app.Profile.AddExchangeUser("Dana Keller", "dana@corp.example");

            // The dialog is disposed when the block ends, so its result and text box are read
            // inside the block.
            using (var dialog = new RenvaZo.Dialogs.SendFrom())
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.None;
                // Answer runs ShowDialog and hands each window that opens to the next callback:
                // the form, the invalid-user message, the not-validated message and the address
                // picker. It returns the text each window showed, so seen[1] and seen[2] are the
                // two messages.
                var seen = Dialogs.Answer(() => result = dialog.ShowDialog(),
                    sendFrom =>
                    {
                        // a resolved sender is dropped once the name is edited away from it
                        Dialogs.Find<System.Windows.Forms.TextBox>(sendFrom, "txtFrom").Text = "Dana Keller";
                        // Validating a known name resolves it and sets it as the sender.
                        Dialogs.Find<System.Windows.Forms.Button>(sendFrom, "txtValidate").PerformClick();
                        // Editing the text afterwards and validating again fails on the unknown
                        // name, which brings up the invalid-user message.
                        Dialogs.Find<System.Windows.Forms.TextBox>(sendFrom, "txtFrom").Text = "Nobody Known";
                        Dialogs.Find<System.Windows.Forms.Button>(sendFrom, "txtValidate").PerformClick();
                    },
                    invalid => { Dialogs.Click(invalid, "OK"); Dialogs.ClickLater(invalid, dialog, "OK"); },
                    notValidated => { Dialogs.Click(notValidated, "OK"); Dialogs.ClickLater(notValidated, dialog, "From..."); },
                    names =>
                    {
                        // The picker has one list box, and Single fails the test if there is more
                        // than one.
                        var list = names.Controls.OfType<System.Windows.Forms.ListBox>().Single();
                        // Entries begin with the display name, so they are matched by prefix. If
                        // no entry matches, FindIndex returns -1 and nothing is selected.
                        list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(n => n.StartsWith("Dana Keller"));
                        Dialogs.Click(names, "OK");
                        // After the picker closes, ClickLater presses OK on the SendFrom form,
                        // which ends ShowDialog with OK.
                        Dialogs.ClickLater(names, dialog, "OK");
                    });

                Assert.StartsWith("Invalid User: The mailbox could not be resolved.", seen[1]);
                Assert.StartsWith("Invalid Sender: You must first validate", seen[2]);
                Assert.Equal(System.Windows.Forms.DialogResult.OK, result);
                // The entry picked in the address book becomes the send-on-behalf-of sender, and
                // its name is written back into the text box.
                Assert.Equal("dana@corp.example", dialog.SendOnBehalfOf.SMTPAddress);
                Assert.Equal("Dana Keller", Dialogs.Find<System.Windows.Forms.TextBox>(dialog, "txtFrom").Text);
            }
        }
    }
}
