/*
 * Drives the explorer's tool commands and the update flow end to end, answering every modal window
 * they open through Dialogs. Tests that save settings also create a SettingsKept. Because using
 * blocks unwind in reverse order, the settings file is restored after the LoadedAddin is disposed.
 * Update tests publish a release on the backend and wait for the startup timer to fill
 * UpdateAvailable. Dialogs.Answer records each window's title and message, so seen[i] is the i-th
 * modal window in order of opening.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using AddinExpress.Host;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using PrivoRia.Forms;
using TorneLin;
using Xunit;
using Application = System.Windows.Forms.Application;

namespace PrivoRia.Tests
{
    /// <summary>Preferences, Send Log Files, About, Intro, product update and the test request.</summary>
    public class ToolsTests
    {
        [Fact]
        public void PreferencesOkSavesTheChangesAndAppliesTheWidthToTheOpenSidebar()
        {
            using (new SettingsKept())
            using (var addin = new LoadedAddin())
            {
                var region = addin.ExplorerRegion;
                CMSettings before = addin.Module.Settings;
                Assert.True(before.TrackEmailByDefault);
                Assert.False(before.IsEU);

                // Exactly two windows are expected: first the Preferences form, which is edited
                // and confirmed with OK, then the region question, which is answered Yes and
                // becomes seen[1].
                var seen = Dialogs.Answer(() => ClickRibbon(addin, "Preferences"),
                    prefs =>
                    {
                        Dialogs.Find<CheckBox>(prefs, "chkTrackEmail").Checked = false;
                        Dialogs.Find<NumericUpDown>(prefs, "spinEditSidebarWidth").Value = 420;
                        Dialogs.Find<CheckBox>(prefs, "chkRegionEU").Checked = true;
                        Dialogs.Click(prefs, "OK");
                    },
                    regionQuestion => Dialogs.Click(regionQuestion, "Yes"));

                Assert.Contains("Changing the region requires that you restart Outlook", seen[1]);
                CMSettings after = addin.Module.Settings;
                // Applying the preferences must replace the module's settings object instead of
                // changing the old one in place.
                Assert.NotSame(before, after);
                Assert.False(after.TrackEmailByDefault);
                // Only chkTrackEmail was unchecked, yet hyperlink tracking must be off as well.
                Assert.False(after.TrackHyperlinksByDefault);
                Assert.True(after.IsEU);
                Assert.Equal("eu.mailmerge.example", after.PrivoRiaDomain);
                Assert.Equal(420, region.Width);
                // A new CMSettings reads the saved file, which shows that the EU choice reached
                // disk.
                Assert.True(new CMSettings().IsEU);
            }
        }

        [Fact]
        public void SendLogFilesOpensADraftToSupportWithTheZippedLogsAndTheOutlookConfiguration()
        {
            using (var addin = new LoadedAddin())
            {
                // A single Yes to the question titled Send Log Files? must open a draft in a new
                // inspector.
                var seen = Dialogs.Answer(() => ClickRibbon(addin, "Send Log Files"), question => Dialogs.Click(question, "Yes"));

                Assert.StartsWith("Send Log Files?", seen[0]);
                // The draft is the item in the last open inspector, and it must also be saved in
                // the Drafts folder.
                var draft = (MailItem)addin.App.Inspectors.Cast<Inspector>().Last().CurrentItem;
                Assert.Equal(Properties.Settings.Default.SupportEmail, draft.Recipients[1].Name);
                Assert.StartsWith("PrivoRia Log Files (version 1.0.0.0)", draft.Subject);
                Assert.Equal("CM logs.zip", draft.Attachments[1].FileName);
                Assert.Contains(draft, addin.App.GetFolder(OlDefaultFolders.olFolderDrafts).Items.Cast<object>());

                // The zip stays in the settings folder, and its first .txt entry holds the Outlook
                // configuration.
                string zipPath = Path.Combine(TestEnvironment.SettingsFolder, "CM logs.zip");
                using (var zip = Ionic.Zip.ZipFile.Read(zipPath))
                {
                    var text = zip.Entries.First(e => e.FileName.EndsWith(".txt"));
                    using (var reader = new StreamReader(text.OpenReader()))
                        Assert.Contains("Outlook profile:", reader.ReadToEnd());
                }
            }
        }

        [Fact]
        public void AboutShowsTheVersionAndItsSupportChoiceLeadsToSendLogFiles()
        {
            using (var addin = new LoadedAddin())
            {
                // About is looked up among command-bar popup buttons rather than the ribbon.
                // Single fails if there is no such button or more than one.
                var about = addin.Host.CommandBars.SelectMany(b => b.Controls).OfType<ADXCommandBarPopup>()
                    .SelectMany(p => p.Controls).OfType<ADXCommandBarButton>().Single(b => b.Caption == "About");
                string version = null;

                // Exactly two modal windows are expected: About, whose Contact support button
                // leads to the Send Log Files question (seen[1]), which is declined with No.
                var seen = Dialogs.Answer(() => addin.Host.Click(about),
                    dialog => { version = Dialogs.Find<Label>(dialog, "labelVersion").Text; Dialogs.Click(dialog, "Contact support"); },
                    question => Dialogs.Click(question, "No"));

                Assert.Equal("Version 1.0.0.0", version);
                Assert.StartsWith("Send Log Files?", seen[1]);
            }
        }

        [Fact]
        public void IntroOpensTheWelcomePageOnceAndReloadsIt()
        {
            using (var addin = new LoadedAddin())
            {
                // Mono's WebBrowser loads no page, so the navigations are read from the log.
                string log = Path.Combine(TestEnvironment.SettingsFolder, "Log", "CMLog.txt");
                // Counts the navigations by splitting the log on the navigation line, where n
                // matches give n+1 parts: two navigations split the text into three pieces, and 3
                // − 1 = 2.
                Func<int> navigations = () => File.ReadAllText(log).Split(new[] { "Navigating to " + addin.Backend.BaseUrl + "welcome" }, StringSplitOptions.None).Length - 1;
                int before = navigations();

                addin.Module.ShowIntro();
                CMIntro intro = Application.OpenForms.OfType<CMIntro>().Single();
                Assert.True(intro.Visible);
                // The intro is modeless, so a second ShowIntro can run while it is open. That call
                // must reuse the same form and navigate again, giving one navigation per call.
                Assert.False(intro.Modal);
                addin.Module.ShowIntro();

                Assert.Same(intro, Application.OpenForms.OfType<CMIntro>().Single());
                Assert.Equal(before + 2, navigations());
                intro.Close();
            }
        }

        [Fact]
        public void StartupOffersTheNewerVersionAndInstallRunsTheInstaller()
        {
            using (new SettingsKept())
            using (var addin = new LoadedAddin())
            {
                // The fake installer writes its arguments to this file, which proves that it ran
                // and shows how it was started.
                string ranWith = Path.Combine(TestEnvironment.SettingsFolder, "installer-ran.txt");
                addin.Backend.SetUpdate("1.0.0.1", Installer(0, ranWith), "Faster sidebar", "Fixes for calendar sync");
                string notes = null;

                var seen = Dialogs.Answer(() => WaitForStartupCheck(addin),
                    update => { notes = Dialogs.Find<RichTextBox>(update, "richTextBoxReleaseNotes").Text; Dialogs.Click(update, "Install"); },
                    done => Dialogs.Click(done, "OK"));

                // The release notes start with the product name and version, then a blank line,
                // then one note per line.
                Assert.Equal(new[] { "PrivoRia 1.0.0.1", "", "Faster sidebar", "Fixes for calendar sync" }, notes.Split('\n').Take(4));
                Assert.Contains("Updates downloaded. Please restart Outlook", seen[1]);
                // The installer must be started with /install /passive, and no PrivoRia.exe may
                // remain in the settings folder afterwards.
                Assert.Equal("/install /passive", File.ReadAllText(ranWith));
                Assert.True(addin.Module.UpdateInstalled);
                Assert.False(File.Exists(Path.Combine(TestEnvironment.SettingsFolder, "PrivoRia.exe")));
            }
        }

        [Fact]
        public void SnoozedUpdateWaitsForTheReminderAndAFailedInstallOffersTheDownload()
        {
            using (new SettingsKept())
            using (var addin = new LoadedAddin())
            {
                addin.Backend.SetUpdate("2.0.0.0", null, "Big release");
                // Only the update window is expected; choosing 1 week and Snooze closes it.
                Dialogs.Answer(() => WaitForStartupCheck(addin),
                    update => { Dialogs.Find<ComboBox>(update, "comboBoxRemind").SelectedItem = "1 week"; Dialogs.Click(update, "Snooze"); });

                // The snooze is saved as a reminder seven days from today. A manual check then
                // opens no window, which Answer with no answers asserts, yet it still reports an
                // update.
                Assert.Equal(DateTime.Today.AddDays(7), new CMSettings().UpdateReminder);
                Assert.Empty(Dialogs.Answer(() => addin.Module.CheckForUpdate()));
                Assert.True(addin.Module.UpdateAvailable);

                // the backend holds no installer: the download fails and a manual download is offered
                var seen = Dialogs.Answer(() => addin.Module.InstallUpdate(), offer => Dialogs.Click(offer, "No"));

                // A failed install resets the saved reminder to DateTime.MinValue.
                Assert.Contains("The update did not install successfully", seen[0]);
                Assert.False(addin.Module.UpdateInstalled);
                Assert.Equal(DateTime.MinValue, new CMSettings().UpdateReminder);
            }
        }

        [Fact]
        public void SendTestRequestPutsTheTestRecordAndShowsTheStatus()
        {
            // TestMode is a shared setting, so the finally block resets it even when an assertion
            // fails.
            Properties.Settings.Default["TestMode"] = true;
            try
            {
                using (var addin = new LoadedAddin())
                {
                    addin.SignIn(paid: false);

                    var seen = Dialogs.Answer(() => ClickRibbon(addin, "Send Test Request"), status => Dialogs.Click(status, "OK"));

                    Assert.EndsWith("Success!" + Environment.NewLine + Environment.NewLine + "OK (OK)", seen[0]);
                    // The test record is found by its fixed session id. It must carry the test
                    // subject and recipient and belong to the signed-in user.
                    var record = addin.Backend.Emails.Single(e => e.Session == "233fd6bd-34aa-4279-9ea5-987009d5a5d6");
                    Assert.Equal("Test Email", record.Fields["cm_subject"]);
                    Assert.Equal("recipient@customer.example", record.Fields["cm_to"]);
                    Assert.Equal(addin.Email, record.Owner);
                }
            }
            finally
            {
                Properties.Settings.Default["TestMode"] = false;
            }
        }

        /// <summary>
        /// Fails the test unless the ribbon click is handled.
        /// </summary>
        static void ClickRibbon(LoadedAddin addin, string caption) =>
            Assert.True(addin.Host.Click(addin.Host.FindControl(HostRibbon.Explorer, caption), addin.Explorer));

        // The update check runs from the startup timer, two seconds after the add-in started.
        static void WaitForStartupCheck(LoadedAddin addin)
        {
            var clock = Stopwatch.StartNew();
            // UpdateAvailable stays null until the check has run. DoEvents lets the startup timer
            // fire, and Sleep keeps the loop from spinning, for at most 15 seconds.
            while (addin.Module.UpdateAvailable == null && clock.Elapsed < TimeSpan.FromSeconds(15))
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.NotNull(addin.Module.UpdateAvailable);
        }

        // A program that writes its arguments to a file and exits with the given code.
        static byte[] Installer(int exitCode, string argumentsFile)
        {
            // A unique name in the temp folder keeps runs apart. The program is compiled, read
            // into memory and deleted, so only its bytes go to the backend.
            string exe = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".exe");
            // The arguments file path goes into a verbatim string in the generated source, so its
            // backslashes need no escaping.
            var result = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = exe },
                "static class Setup { static int Main(string[] a) { System.IO.File.WriteAllText(@\"" + argumentsFile + "\", string.Join(\" \", a)); return " + exitCode + "; } }");
            Assert.Empty(result.Errors);
            byte[] bytes = File.ReadAllBytes(exe);
            File.Delete(exe);
            return bytes;
        }
    }

    /// <summary>Puts the settings file back as it was, so a test's saved preferences don't reach the next test.</summary>
    internal sealed class SettingsKept : IDisposable
    {
        /// <summary>
        /// The file is read in the constructor after staging is switched on, so the copy that
        /// Dispose writes back keeps staging enabled.
        /// </summary>
        readonly string path = Path.Combine(TestEnvironment.SettingsFolder, "CMSettings.xml");
        readonly string saved;

        internal SettingsKept()
        {
            TestEnvironment.EnsureStagingSettings();
            saved = File.ReadAllText(path);
        }

        public void Dispose() => File.WriteAllText(path, saved);
    }

    /// <summary>
    /// Plays the user at the modal windows an action opens: each modal window that opens while the
    /// action runs is handed, in turn, to the next answer (which clicks in it). Returns each
    /// window's title and message.
    /// </summary>
    internal static class Dialogs
    {
        internal static List<string> Answer(System.Action action, params Action<Form>[] answers)
        {
            // Forms already open before the action are left alone, so only windows the action
            // opens get answered.
            var known = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            var seen = new List<string>();
            // This timer polls every 50 ms on the UI thread. Its ticks keep arriving while a modal
            // window's loop runs inside action().
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    // Takes at most one new visible modal form per tick, and adding it to known
                    // keeps it from being answered twice.
                    Form f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Visible && x.Modal && !known.Contains(x));
                    if (f == null) return;
                    known.Add(f);
                    // msgbox_text is read by reflection. For a form without that field the value
                    // is null, so the entry ends with ": " and no message.
                    seen.Add(f.Text + ": " + f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(f));
                    // next is captured for each window, so the first new window gets answers[0]
                    // and the second answers[1]. Windows beyond the answers are simply closed.
                    int next = seen.Count - 1;
                    Soon(() => { if (next < answers.Length) answers[next](f); else f.Close(); });
                };
                timer.Start();
                action();
            }
            // Closed extra windows, or answers left unused, fail here, and every recorded title is
            // listed in the failure message.
            Assert.True(answers.Length == seen.Count, string.Join(" | ", seen));
            return seen;
        }

        internal static T Find<T>(Form form, string name) where T : Control =>
            form.Controls.Find(name, true).OfType<T>().Single();

        internal static void Click(Form form, string text) =>
            All(form).OfType<Button>().Single(b => b.Visible && b.Text.Replace("&", "") == text).PerformClick();

        // once the window being answered has closed
        internal static void ClickLater(Form answered, Form form, string text) =>
            Soon(() => { if (answered.Visible) ClickLater(answered, form, text); else Click(form, text); });

        // From a timer of its own: a timer doesn't tick again while its handler runs (here, often
        // a modal window's loop), so the watching timer stays free.
        static void Soon(System.Action action)
        {
            // The timer disposes itself on its first tick, so the action runs once.
            var once = new Timer { Interval = 10 };
            once.Tick += (s, e) => { once.Dispose(); action(); };
            once.Start();
        }

        /// <summary>
        /// Depth-first list of every descendant control, each parent before its children.
        /// </summary>
        static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
    }
}
