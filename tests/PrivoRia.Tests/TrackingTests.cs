/*
 * Exercises e-mail tracking end to end. Each test builds a LoadedAddin, composes or replies
 * through its Outlook application object, presses ribbon controls through its host and sends. It
 * then checks the Sent Items body and the records the backend stored. Background work finishes
 * asynchronously, so waits go through Pump, and modal prompts raised by Send are captured and
 * closed by Dialogs. Tests read newEmailSessionKeys[0] before sending as the session the sent mail
 * will carry, which the first test confirms against the rewritten HTML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AddinExpress.Host;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using Xunit;

namespace PrivoRia.Tests
{
    /// <summary>
    /// Tracked e-mail: the compose and inline-reply buttons, what Send does to a tracked mail,
    /// Bcc to Salesforce, sent-items linking and CMConnect's request files and answers.
    /// </summary>
    public class TrackingTests
    {
        /// <summary>
        /// The trailing quote checked after each cm_destination in the assertions shows that the
        /// destination runs to the end of the rewritten href, so these values must stay free of
        /// quotes.
        /// </summary>
        const string LinkA = "https://shop.customer.example/offer", LinkB = "http://news.customer.example/item?id=7";
        const string TwoLinks = "<html><body><p>See <a href=\"" + LinkA + "\">the offer</a> and <a href=\"" + LinkB + "\">the news</a>.</p></body></html>";

        /// <summary>
        /// Polls until the condition holds or ms elapses, calling DoEvents each round so WinForms
        /// timers and posted callbacks still run on this thread. The condition is evaluated once
        /// more on exit, so one that becomes true right at the deadline still counts; the default
        /// of 10000 ms at 20 ms sleeps allows roughly 500 rounds.
        /// </summary>
        static bool Pump(Func<bool> until, int ms = 10000)
        {
            var clock = Stopwatch.StartNew();
            while (!until() && clock.ElapsedMilliseconds < ms)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            return until();
        }

        /// <summary>Signs in (paid), sets the preferences and opens a new mail; waits for its session key.</summary>
        static OutlookMailItem Compose(LoadedAddin addin, string html, bool bcc = false)
        {
            // Signing in only when no cookie is held lets a test call Compose several times on one
            // add-in without signing in again.
            if (string.IsNullOrEmpty(addin.Module.Cookie)) addin.SignIn(paid: true);
            var settings = addin.Module.Settings;
            // The chained assignment turns both tracking defaults on.
            settings.TrackEmailByDefault = settings.TrackHyperlinksByDefault = true;
            settings.BccToSalesForceByDefault = bcc;
            var mail = addin.App.Compose();
            mail.To = "bob@customer.example";
            mail.Subject = "Offer";
            mail.HTMLBody = html;
            // The mail is only returned once at least one session key is held, so callers can read
            // newEmailSessionKeys[0] straight away.
            Assert.True(Pump(() => addin.Module.newEmailSessionKeys.Count > 0), "no session key arrived");
            return mail;
        }

        /// <summary>Runs the action and closes the modal dialogs it opens, returning their texts.</summary>
        static List<string> Dialogs(System.Action action)
        {
            // Send may block in a modal dialog's own message loop, and this timer keeps ticking
            // inside that loop. That is what lets the dialog be read and closed while action has
            // not yet returned.
            var texts = new List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // The modal forms are copied with ToList before closing, because closing a
                    // form changes OpenForms during the enumeration.
                    foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // Each entry is the form title followed by the text of its top-level
                        // controls, joined by spaces; callers search these entries for an expected
                        // message.
                        texts.Add(string.Join(" ", new[] { f.Text }.Concat(f.Controls.Cast<Control>().Select(c => c.Text))));
                        f.Close();
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }

        /// <summary>
        /// Takes the last item in the Sent Mail folder as the mail just sent and returns its HTML
        /// body.
        /// </summary>
        static string Sent(LoadedAddin addin) =>
            ((OutlookMailItem)addin.App.GetFolder(OlDefaultFolders.olFolderSentMail).Items.Cast<object>().Last()).HTMLBody;

        [Fact]
        public void TrackedMailGoesOutWithItsSessionAndItsRecordReachesTheBackend()
        {
            using (var addin = new LoadedAddin())
            {
                var mail = Compose(addin, TwoLinks);
                var ribbon = addin.Host.GetRibbon(HostRibbon.MailCompose, mail.GetInspector);
                // Both toggles show as pressed because Compose set both tracking defaults to true.
                Assert.All(ribbon.Where(c => c.Caption == "Track Email" || c.Caption == "Track Links"), c => Assert.True(c.Pressed, c.ToString()));
                string session = addin.Module.newEmailSessionKeys[0];

                Assert.Empty(Dialogs(mail.Send));

                string html = Sent(addin);
                // The open tracker URL and each link rewrite carry the same session that was first
                // in the key list before Send.
                Assert.Contains("api/v1/tracker?cm_session=" + session + "&cm_type=open", html);
                Assert.Contains("cm_session=" + session + "&cm_type=link&cm_link=", html);
                Assert.Contains("&cm_destination=" + LinkA + "\"", html);
                Assert.Contains("&cm_destination=" + LinkB + "\"", html);
                // The record reaches the backend asynchronously after Send, so it is polled for.
                Assert.True(Pump(() => addin.Backend.Emails.Any(e => e.Session == session)), "no record stored");
                var record = addin.Backend.Emails.Single(e => e.Session == session);
                Assert.Equal(addin.Email, record.Owner);
                Assert.Equal("Offer", record.Fields["cm_subject"]);
                Assert.Contains("bob@customer.example", record.Fields["cm_to"]);
                // Links are stored comma-joined in document order, and uuids holds one entry per
                // link, two here.
                Assert.Equal(LinkA + "," + LinkB, record.Fields["links"]);
                Assert.Equal(2, record.Fields["uuids"].Split(',').Length);
            }
        }
        [Fact]
        public void PlainTextTrackingOffAndNetworkErrorsTakeTheirBranches()
        {
            using (var addin = new LoadedAddin())
            {
                var plain = Compose(addin, TwoLinks);
                // Switching to plain text leads to the EmailFormatMessageAfter prompt; the mail
                // still goes out and carries no tracking.
                plain.BodyFormat = OlBodyFormat.olFormatPlain;
                Assert.Contains(Forms.CMMessage.GetText(Forms.CMMessage.MessageType.EmailFormatMessageAfter), string.Join("|", Dialogs(plain.Send)));
                Assert.True(plain.Sent);
                Assert.DoesNotContain("cm_session=", Sent(addin));

                var off = addin.App.Compose();
                off.To = "bob@customer.example";
                off.HTMLBody = TwoLinks;
                // Track Email starts pressed from the default, so this one click turns it off and
                // the body is sent byte for byte unchanged.
                Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.MailCompose, "Track Email"), off.GetInspector));
                Assert.Empty(Dialogs(off.Send));
                Assert.Equal(TwoLinks, Sent(addin));

                // Waits for pending request and answer files to disappear before the backend
                // stops. Because && binds tighter than ||, CMConnect_ files count only as .xml,
                // while ESK_ files count with any extension.
                Pump(() => !Directory.GetFiles(TestEnvironment.SettingsFolder).Any(f => f.EndsWith(".xml") && Path.GetFileName(f).StartsWith("CMConnect_") || Path.GetFileName(f).StartsWith("ESK_")));
                addin.Backend.Stop();
                // Clearing the held keys forces the next compose to request a fresh key, and that
                // request fails with the backend stopped.
                addin.Module.newEmailSessionKeys.Clear();
                var unreachable = addin.App.Compose();
                unreachable.To = "bob@customer.example";
                unreachable.HTMLBody = TwoLinks;
                Assert.True(Pump(() => addin.Module.CMConnectWatcherInstance.NetworkErrorsDetected), "no network error marked");
                // With network errors marked, Send shows the NetworkError prompt, then sends the
                // mail untracked.
                Assert.Contains(Forms.CMMessage.GetText(Forms.CMMessage.MessageType.NetworkError), string.Join("|", Dialogs(unreachable.Send)));
                Assert.True(unreachable.Sent);
                Assert.Equal(TwoLinks, Sent(addin));
            }
        }

        [Fact]
        public void BccToSalesforceBlindCopiesTheMailAndFilesIt()
        {
            using (var addin = new LoadedAddin())
            {
                // The Bcc default is off, so the click below turns Bcc to Salesforce on for this
                // mail only, and the BCC already typed is kept.
                var mail = Compose(addin, TwoLinks, bcc: false);
                mail.BCC = "me@own.example";
                Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.MailCompose, "Bcc to Salesforce"), mail.GetInspector));
                string session = addin.Module.newEmailSessionKeys[0];

                mail.Send();

                string salesforce = addin.Module.SalesForceUserInfo.salesforce_bcc_email;
                Assert.Contains(salesforce, mail.BCC);
                // On send the Salesforce address is added to BCC and the mail gets the category
                // used for mails added to Salesforce.
                Assert.Contains(AddinModule.outlookCategoryAddedToSalesForce, mail.Categories);
                Assert.True(Pump(() => addin.Backend.Emails.Any(e => e.Session == session)), "no record stored");
                // cm_bcc lists both the user's own Bcc and the Salesforce address.
                string bcc = addin.Backend.Emails.Single(e => e.Session == session).Fields["cm_bcc"];
                Assert.Contains("me@own.example", bcc);
                Assert.Contains(salesforce, bcc);
            }
        }

        [Fact]
        public void InlineReplyUsesTheGroupAndClosingCleansUp()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                addin.Module.Settings.TrackEmailByDefault = true;
                addin.Module.Settings.TrackHyperlinksByDefault = false;
                var explorer = (OutlookExplorer)addin.Explorer;
                var reply = (OutlookMailItem)addin.App.CreateItem(OlItemType.olMailItem);
                reply.To = "bob@customer.example";
                reply.HTMLBody = TwoLinks;

                // Starting the inline response gives the single explorer wrapper an active inline
                // response that holds this item. It also records the links already present as
                // PreExistingLinks, in document order.
                explorer.StartInlineResponse(reply);
                var wrapper = addin.Module.wrappedExplorers.Values.Single();
                Assert.Same(reply, wrapper.ActiveInlineResponse.CurrentItem);
                Assert.Equal(new List<string> { LinkA, LinkB }, wrapper.ActiveInlineResponse.PreExistingLinks);
                var ribbon = addin.Host.GetRibbon(HostRibbon.Explorer, explorer);
                Assert.True(ribbon.Single(c => c.Control == addin.Module.adxRBInlineTrackEmail).Pressed);
                Assert.False(ribbon.Single(c => c.Control == addin.Module.adxRBInlineTrackHyperlinks).Pressed);
                Assert.True(ribbon.Single(c => c.Control == addin.Module.adxRGInlineReply).Visible);
                // Track Links starts unpressed from the default, and this click turns it on;
                // turning tracking on is what brings a session key to wait for.
                Assert.True(addin.Host.Click(addin.Module.adxRBInlineTrackHyperlinks, explorer));
                Assert.True(Pump(() => addin.Module.newEmailSessionKeys.Count > 0), "no session key arrived");
                string session = addin.Module.newEmailSessionKeys[0];

                // A link added after the reply opened is the only one expected to be rewritten.
                reply.HTMLBody = TwoLinks.Replace("</p>", " <a href=\"https://new.example/x\">new</a></p>");
                reply.Send();
                Assert.Contains("cm_session=" + session + "&cm_type=open", Sent(addin));
                // LinkA was already in the reply when it opened, so its href is left as written.
                Assert.Contains("href=\"" + LinkA + "\"", Sent(addin)); // quoted when the reply opened
                Assert.Contains("&cm_destination=https://new.example/x\"", Sent(addin));

                // Ending the inline response clears the active response and resets the Bcc to
                // Salesforce toggle.
                explorer.EndInlineResponse();
                Assert.Null(wrapper.ActiveInlineResponse);
                Assert.False(wrapper.BccToSalesforcePressed);
            }
        }

        [Fact]
        public void SentMailIsLinkedToItsSessionAndQueuedRecordsAreSavedAtShutdown()
        {
            using (var addin = new LoadedAddin())
            {
                // Loading always turns the setting off (CMSettings.Load); it is turned on before
                // the startup timer reads it.
                addin.Module.Settings.EnableSentEmailLinking = true;
                var mail = Compose(addin, TwoLinks);
                // Sent-mail linking works through one watched folder wrapper, the Sent Items
                // folder, which must be in place before the send.
                Assert.True(Pump(() => addin.Module.EmailTrackingHelper.FolderWrapperList.Count == 1), "Sent Items not watched");
                string session = addin.Module.newEmailSessionKeys[0];
                mail.Send();
                string storeId = ((MAPIFolder)mail.Parent).StoreID;
                // cm_entry_id is the sent item's EntryID and its folder's StoreID joined by a bar.
                // It gets a longer 15 s wait than the default.
                Assert.True(Pump(() => addin.Backend.Emails.Any(e => e.Session == session && e.Fields.ContainsKey("cm_entry_id") && e.Fields["cm_entry_id"] == mail.EntryID + "|" + storeId), 15000), "entry id not stored");

                var queued = Compose(addin, TwoLinks);
                string queuedSession = addin.Module.newEmailSessionKeys[0];
                queued.Send();
                // The second record is expected to be absent straight after Send and present once
                // Shutdown returns, with no polling in between, so shutdown itself must deliver
                // queued records.
                Assert.DoesNotContain(addin.Backend.Emails, e => e.Session == queuedSession);
                addin.Host.Shutdown();
                Assert.Contains(addin.Backend.Emails, e => e.Session == queuedSession && e.Fields["cm_subject"] == "Offer");
            }
        }

        [Fact]
        public void CMConnectRelaysRequestFilesAndTheWatcherTakesTheAnswers()
        {
            using (var addin = new LoadedAddin())
            {
                addin.SignIn(paid: true);
                addin.Module.GenerateEmailSessionKey();
                Assert.True(Pump(() => addin.Module.newEmailSessionKeys.Count > 0), "no session key arrived");
                // The held key is one the backend issued.
                Assert.Contains(addin.Module.newEmailSessionKeys[0], addin.Backend.EmailSessionKeys.Select(k => k.Session));
                // No CMConnect request or ESK answer files are left after a successful exchange.
                Assert.Empty(Directory.GetFiles(TestEnvironment.SettingsFolder, "CMConnect_*.xml"));
                Assert.Empty(Directory.GetFiles(TestEnvironment.SettingsFolder, "ESK_*.txt"));

                string first = addin.Module.newEmailSessionKeys[0];
                // Taking a key removes it from the list and triggers a request for the next one,
                // which arrives asynchronously.
                Assert.Equal(first, addin.Module.GetEmailSessionKeyFromList());
                Assert.True(Pump(() => addin.Module.newEmailSessionKeys.Count > 0), "the next key was not asked for");
                Assert.DoesNotContain(first, addin.Module.newEmailSessionKeys);

                // With the backend stopped, the key request fails and the watcher marks a network
                // error, but keys already held are not discarded.
                addin.Backend.Stop();
                addin.Module.GenerateEmailSessionKey();
                Assert.True(Pump(() => addin.Module.CMConnectWatcherInstance.NetworkErrorsDetected), "no network error marked");
                Assert.NotEmpty(addin.Module.newEmailSessionKeys);
            }
        }
    }
}
