using System;
using System.Windows.Forms;
using TorneLin;
using Microsoft.Office.Interop.Outlook;
using TracerX;
using PrivoRia.Properties;
using System.Drawing;
using Exception = System.Exception;

namespace PrivoRia.Forms
{
    public partial class CMWebBrowser : Form
    {
        /// <summary>
        /// Set when a login-complete page loads. Callers read it through RefreshSideBarNeeded after
        /// the window closes.
        /// </summary>
        private bool refreshSideBarNeeded;

        public CMWebBrowser()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    InitializeComponent();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        static readonly Logger Log = Logger.GetLogger("AddIn.CMWebBrowser");

        #region Public Functions

        public bool RefreshSideBarNeeded
        {
            get { return refreshSideBarNeeded; }
        }

        #endregion

        #region Events

        private void CMWebBrowser_Load(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Scales the resource to 32x32 before it becomes the window icon.
                    Bitmap cmLogoSmall = new Bitmap(Resources.MonkeyTail_32, new Size(32, 32));
                    IntPtr Hicon = cmLogoSmall.GetHicon();
                    Icon = Icon.FromHandle(Hicon);
                }
                catch (Exception ex)
                {
                    Log.Error("CMWebBrowser." + nameof(CMWebBrowser_Load), ex);
                }
            }
        }

        private void webBrowserPrivoRia_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    Log.Debug($"URL: {e.Url}");

                    // DocumentCompleted fires for all framesets, but we want to take action on the final document completed event once
                    // the entire page is displayed. 
                    if (e.Url.Equals(webBrowserPrivoRia.Url))
                    {
                        // this is a bit convoluted because the only way to get here from the dashboard is if the user clicked login/create
                        // account-- but right now there's no way to make sure there's an email set or that they succesfully logged in. which
                        // tells the plugin that they're logged in. 
                        // so the URLs below are ones that I had setup in WordPress to trigger refreshing the plugin as well as closing the 
                        // window. 
                        if (refreshSideBarNeeded && e.Url.AbsoluteUri.Contains("dashboard/stats"))
                        {
                            Log.Debug("Closing after login - sidebar should refresh");
                            // Returning here keeps the flag true. Falling through would recompute
                            // it as false for the stats page, because that URL matches none of the
                            // login patterns.
                            return;
                        }

                        // The base URL is read again on every page, so a changed setting applies
                        // without reopening the window.
                        refreshSideBarNeeded = e.Url.AbsoluteUri.StartsWith(AddinModule.CurrentInstance.Settings.PrivoRiaBaseURL + "auth/index?code=") // party site login 
                                               || e.Url.AbsoluteUri == "https://app.example/outlook_login_complete"   // (url that was setup for the party site) 
                                               || e.Url.AbsoluteUri.Contains("azure_login_complete") // landing page URL for Azure login 
                            ;
                        if (refreshSideBarNeeded)
                        {
                            Log.Debug($"Refresh requested for Url '{e.Url.AbsoluteUri}'");
                            CMSettings settings = AddinModule.CurrentInstance.Settings; // this always gets replaced everytime settings are updated. 
                            // This page waits 5 seconds before closing and every other login page
                            // waits 2. The value must be set before Start.
                            if (e.Url.AbsoluteUri == settings.PrivoRiaBaseURL + "outlook_login_complete")
                            {
                                timerCloseForm.Interval = 5000;
                            }
                            else
                            {
                                timerCloseForm.Interval = 2000;
                            }

                            // Invalidates the ribbon item while the add-in is still open, before
                            // the close timer runs.
                            AddinModule.CurrentInstance.adxRBExplorerMailMergeCloud.Invalidate();

                            timerCloseForm.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("CMWebBrowser." + nameof(webBrowserPrivoRia_DocumentCompleted), ex);
                }
            }
        }

        private void timerCloseForm_Tick(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Stops the timer first, so it cannot tick again if Close fails or is
                    // cancelled.
                    timerCloseForm.Stop();
                    this.Close();
                }
                catch (Exception ex)
                {
                    Log.Error("CMWebBrowser." + nameof(timerCloseForm_Tick), ex);
                }
            }
        }

        #endregion

        /// <summary>
        /// Opens the page in this control rather than a new window. Each load raises
        /// DocumentCompleted again.
        /// </summary>
        public void RefreshBrowser(string urlNavigate)
        {
            try
            {
                Log.DebugFormat("Navigating to {0}", urlNavigate);
                webBrowserPrivoRia.Navigate(urlNavigate, false);
            }
            catch (Exception ex)
            {
                Log.Error("CMWebBrowser." + nameof(RefreshBrowser), ex);
            }
        }
    }
}
