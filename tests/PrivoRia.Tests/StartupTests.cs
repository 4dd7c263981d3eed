using System.IO;
using System.Linq;
using AddinExpress.Host;
using Microsoft.Office.Interop.Outlook;
using PrivoRia.Regions;
using TorneLin;
using Xunit;

namespace PrivoRia.Tests
{
    public class StartupTests
    {
        [Fact]
        public void AddinStartsInAFreshProfileAndShutsDown()
        {
            // Deleting the settings file makes the profile count as new. Staging is saved again
            // right after, and that save must leave FirstRun set.
            File.Delete(Path.Combine(TestEnvironment.SettingsFolder, "CMSettings.xml"));
            TestEnvironment.EnsureStagingSettings();
            Assert.True(new CMSettings().FirstRun);
            var app = StandIn.Outlook("Ann Lee", "ann@corp.example");
            Explorer explorer = app.OpenExplorer();

            using (var host = AddinHost.Load(typeof(AddinModule), app))
            {
                var module = (AddinModule)host.Module;
                Assert.True(module.AddinStartupCompleted, string.Join("\n", host.Errors));
                // A fresh load reads the file, so startup must have cleared FirstRun and saved it.
                Assert.False(new CMSettings().FirstRun);
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(TestEnvironment.SettingsFolder, "Log"), "CMLog*"));

                var tabs = host.GetRibbon(HostRibbon.Explorer, explorer).Where(c => c.Kind == "tab" && c.Visible).Select(c => c.Caption).ToList();
                Assert.NotEmpty(tabs);
                Assert.Contains(host.GetRegions(explorer), r => r.Form is DashboardExplorerRegion);

                // Shutdown runs inside the using block so that errors raised by shutdown itself
                // reach the final check.
                host.Shutdown();
                Assert.Empty(host.Errors);
            }
        }
    }
}
