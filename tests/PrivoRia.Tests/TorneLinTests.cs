/*
 * Tests TorneLin's settings and view models without loading the add-in. The cases are a saved
 * value read back by a new CMSettings, and the base URL under staging, production and the EU
 * region. They also cover recipient splitting in TimeInfoViewModel, and how the stats view models
 * label actions and file global time info by action name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TorneLin;
using TorneLin.JSONObjects;
using TorneLin.ViewModel;
using Xunit;

namespace PrivoRia.Tests
{
    public class TorneLinTests
    {
        [Fact]
        public void SettingsSaveThenLoadKeepsAChangedValue()
        {
            var settings = TestEnvironment.EnsureStagingSettings();
            // A random suffix makes the address differ from anything an earlier run saved, so
            // reading it back proves that this save was written.
            string address = "saved" + System.Guid.NewGuid().ToString("N").Substring(0, 6) + "@mail.example";
            settings.EmailAddress = address;
            settings.Save();

            Assert.True(File.Exists(Path.Combine(TestEnvironment.SettingsFolder, "CMSettings.xml")));
            Assert.Equal(address, new CMSettings().EmailAddress);
        }

        [Fact]
        public void BaseUrlFollowsRegionAndStaging()
        {
            var settings = TestEnvironment.EnsureStagingSettings();
            Assert.Equal("http://127.0.0.1:5080/", settings.PrivoRiaBaseURL);
            // These changes are made without calling Save, so the file on disk keeps staging on
            // for later tests.
            settings.IsStaging = false;
            Assert.Equal("https://mailmerge.example/", settings.PrivoRiaBaseURL);
            settings.IsEU = true;
            Assert.Equal("https://eu.mailmerge.example/", settings.PrivoRiaBaseURL);
            Assert.Equal("eu.mailmerge.example", settings.PrivoRiaDomain);
        }

        [Fact]
        public void TimeInfoSplitsSemicolonSeparatedRecipients()
        {
            var timeInfo = new TimeInfo
            {
                action = "open",
                recipients = new[]
                {
                    new EmailRecipients { email_recipient = new EmailRecipientInfo { id = "7", recipient_email = "a@mail.example;b@mail.example" } },
                    new EmailRecipients { email_recipient = new EmailRecipientInfo { id = "8", recipient_email = "c@mail.example" } },
                },
            };
            var model = new TimeInfoViewModel();
            model.InitTimeInfo(null, timeInfo);

            Assert.Equal("open", model.TimeInfoAction);
            Assert.Equal(new[] { "a@mail.example", "b@mail.example", "c@mail.example" },
                model.EmailRecipients.ConvertAll(r => r.recipient_email));
            Assert.Equal("7", model.EmailRecipients[1].id);
        }

        [Fact]
        public void StatsViewModelsLabelTheActionsAndPutGlobalListsByAction()
        {
            var stats = JsonConvert.DeserializeObject<EmailStats>(
                "{\"recipients\":[\"a@mail.example\"],\"basic_info\":{\"subject\":\"Hi\"}," +
                "\"clicks\":[{\"useragent\":\"x\"}],\"opens\":[{\"useragent\":\"y\"},{\"useragent\":\"z\"}]}");
            var email = new EmailStatsViewModel(stats);

            Assert.Equal(new[] { "a@mail.example" }, email.Recipients);
            Assert.Equal("Hi", email.BasicEmailInfo.subject);
            // One entry per click and per open, clicks first: one click and two opens give Clicks,
            // Opens, Opens.
            Assert.Equal(new[] { "Clicks", "Opens", "Opens" }, email.CurrentEmailActions.Select(a => a.action));

            var global = new StatsInfoViewModel();
            // OPENS in capitals still fills CurrentOpensTimeInfo. The visits entries go to
            // CurrentTimeInfo, which is empty after the later call with false, and
            // CurrentClicksTimeInfo stays null because no clicks were added.
            global.AddToTimeInfoCollection("OPENS", new[] { new TimeInfo { action = "open" } }, true);
            global.AddToTimeInfoCollection("visits", new[] { new TimeInfo() }, true);
            global.AddToTimeInfoCollection("visits", new TimeInfo[0], false);

            Assert.Single(global.CurrentOpensTimeInfo);
            Assert.Null(global.CurrentClicksTimeInfo);
            Assert.Empty(global.CurrentTimeInfo);
        }
    }
}
