using System;
using System.IO;
using TorneLin;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrivoRia.Tests
{
    /// <summary>
    /// The settings every test runs with: staging on, so every web call goes to 127.0.0.1:5080.
    /// test.sh gives the run a fresh XDG_CONFIG_HOME.
    /// </summary>
    internal static class TestEnvironment
    {
        internal const int BackendPort = 5080;

        internal static CMSettings EnsureStagingSettings()
        {
            var settings = new CMSettings();
            if (!settings.IsStaging)
            {
                settings.IsStaging = true;
                settings.Save();
            }
            return settings;
        }

        /// <summary>
        /// The backend replacement on the staging address, with the settings pointing at it.
        /// </summary>
        internal static Backend.BackendServer StartBackend()
        {
            EnsureStagingSettings();
            var server = new Backend.BackendServer(BackendPort);
            server.Start();
            return server;
        }

        internal static string SettingsFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PrivoRia");
    }
}

namespace PrivoRia.Tests
{
    /// <summary>
    /// The backend replacement for one test, stopped at the end of it.
    /// </summary>
    internal sealed class BackendScope : System.IDisposable
    {
        internal Backend.BackendServer Backend { get; } = TestEnvironment.StartBackend();

        public void Dispose()
        {
            Backend.Stop();
        }
    }

    /// <summary>
    /// A fresh in-memory Outlook with Redemption attached to it, as the add-in's startup does.
    /// </summary>
    internal static class StandIn
    {
        internal static OfficeStandIn.OutlookApplication Outlook(string name, string smtp)
        {
            OfficeStandIn.ComBehaviour.Install();
            var app = new OfficeStandIn.OutlookApplication(name, smtp);
            var session = Redemption.RedemptionLoader.new_RDOSession();
            session.MAPIOBJECT = app.Profile.MAPIOBJECT;
            RenvaZo.Objects.RedemptionUtils.RedemptionSession = session;
            return app;
        }
    }
}
