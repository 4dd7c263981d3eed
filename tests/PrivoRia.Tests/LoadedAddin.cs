using System;
using System.Linq;
using AddinExpress.Host;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using PrivoRia.Regions;

namespace PrivoRia.Tests
{
    /// <summary>
    /// The add-in loaded into a fresh in-memory Outlook with one explorer open, as the stand-in
    /// Outlook program starts it, and the backend replacement it talks to. SignIn begins behind
    /// the sign-in page: it does what the page's completion does in the sidebar.
    /// </summary>
    internal sealed class LoadedAddin : IDisposable
    {
        internal LoadedAddin(string name = "Ann Lee", string email = "ann@corp.example")
        {
            Email = email;
            Backend = TestEnvironment.StartBackend();
            App = StandIn.Outlook(name, email);
            Explorer = App.OpenExplorer();
            Host = AddinHost.Load(typeof(AddinModule), App);
        }

        internal string Email { get; }
        internal Backend.BackendServer Backend { get; }
        internal OutlookApplication App { get; }
        internal Explorer Explorer { get; }
        internal AddinHost Host { get; }
        internal AddinModule Module => (AddinModule)Host.Module;

        internal DashboardExplorerRegion ExplorerRegion =>
            Host.GetRegions(Explorer).Select(r => r.Form).OfType<DashboardExplorerRegion>().Single();

        /// <summary>Signs in on the backend and completes the sidebar's sign-in page with its cookie.</summary>
        internal string SignIn(bool paid)
        {
            Backend.SetPaid(Email, paid);
            string cookie = Backend.SignIn(Email);
            var url = new Uri(Backend.BaseUrl + "outlook_login_complete?account_status=" + (paid ? "active" : "inactive"));
            ExplorerRegion.DashboardHelper.OnPageCompleted(url, cookie);
            return cookie;
        }

        public void Dispose()
        {
            try
            {
                Host.Shutdown();
                Host.Dispose();
            }
            finally
            {
                Backend.Stop();
            }
        }
    }
}
