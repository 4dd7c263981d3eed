using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using AddinExpress.Host;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;
using PrivoRia.Objects;
using PrivoRia.Regions;
using Xunit;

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

        /// <summary>
        /// Plays the sidebar's browser, which loads no page under Mono: fetches the page the helper
        /// asked for (or posts form to url) with the session cookie, hands it to the helper's
        /// completion unless told not to, and returns its HTML.
        /// </summary>
        internal string Browse(DashboardHelper helper, string url = null, string form = null, bool complete = true)
        {
            using (var web = new WebClient { Encoding = System.Text.Encoding.UTF8 })
            {
                url = url ?? helper.RequestedUrl;
                web.Headers[HttpRequestHeader.Cookie] = Module.Cookie;
                if (form != null) web.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                string html = form == null ? web.DownloadString(url) : web.UploadString(url, form);
                if (complete) helper.OnPageCompleted(new Uri(url), Module.Cookie);
                return html;
            }
        }

        /// <summary>An attribute of the page's element with the id or, with attr null, its text.</summary>
        internal static string Element(string html, string id, string attr = null)
        {
            var tag = Regex.Match(html, "<(\\w+)[^>]*\\sid=\"" + Regex.Escape(id) + "\"[^>]*>");
            Assert.True(tag.Success, id + " is not on the page");
            if (attr != null)
                return WebUtility.HtmlDecode(Regex.Match(tag.Value, "\\s" + attr + "=\"([^\"]*)\"").Groups[1].Value);
            int start = tag.Index + tag.Length;
            return WebUtility.HtmlDecode(html.Substring(start, html.IndexOf("</" + tag.Groups[1].Value + ">", start) - start));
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
