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
        const string LinkA = "https://shop.customer.example/offer", LinkB = "http://news.customer.example/item?id=7";
        const string TwoLinks = "<html><body><p>See <a href=\"" + LinkA + "\">the offer</a> and <a href=\"" + LinkB + "\">the news</a>.</p></body></html>";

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
            addin.SignIn(paid: true);
            var settings = addin.Module.Settings;
            settings.TrackEmailByDefault = settings.TrackHyperlinksByDefault = true;
            settings.BccToSalesForceByDefault = bcc;
            var mail = addin.App.Compose();
            mail.To = "bob@customer.example";
            mail.Subject = "Offer";
            mail.HTMLBody = html;
            Assert.True(Pump(() => addin.Module.newEmailSessionKeys.Count > 0), "no session key arrived");
            return mail;
        }

        /// <summary>Runs the action and closes the modal dialogs it opens, returning their texts.</summary>
        static List<string> Dialogs(System.Action action)
        {
            var texts = new List<string>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form f in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        texts.Add(string.Join(" ", new[] { f.Text }.Concat(f.Controls.Cast<Control>().Select(c => c.Text))));
                        f.Close();
                    }
                };
                timer.Start();
                action();
            }
            return texts;
        }

        static string Sent(LoadedAddin addin) =>
            ((OutlookMailItem)addin.App.GetFolder(OlDefaultFolders.olFolderSentMail).Items.Cast<object>().Last()).HTMLBody;

        [Fact]
        public void TrackedMailGoesOutWithItsSessionAndItsRecordReachesTheBackend()
        {
            using (var addin = new LoadedAddin())
            {
                var mail = Compose(addin, TwoLinks);
                var ribbon = addin.Host.GetRibbon(HostRibbon.MailCompose, mail.GetInspector);
                Assert.All(ribbon.Where(c => c.Caption == "Track Email" || c.Caption == "Track Links"), c => Assert.True(c.Pressed, c.ToString()));
                string session = addin.Module.newEmailSessionKeys[0];

                Assert.Empty(Dialogs(mail.Send));

                string html = Sent(addin);
                Assert.Contains("api/v1/tracker?cm_session=" + session + "&cm_type=open", html);
                Assert.Contains("cm_session=" + session + "&cm_type=link&cm_link=", html);
                Assert.Contains("&cm_destination=" + LinkA + "\"", html);
                Assert.Contains("&cm_destination=" + LinkB + "\"", html);
                Assert.True(Pump(() => addin.Backend.Emails.Any(e => e.Session == session)), "no record stored");
                var record = addin.Backend.Emails.Single(e => e.Session == session);
                Assert.Equal(addin.Email, record.Owner);
                Assert.Equal("Offer", record.Fields["cm_subject"]);
                Assert.Contains("bob@customer.example", record.Fields["cm_to"]);
                Assert.Equal(LinkA + "," + LinkB, record.Fields["links"]);
                Assert.Equal(2, record.Fields["uuids"].Split(',').Length);
            }
        }
    }
}
