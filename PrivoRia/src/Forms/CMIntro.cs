namespace PrivoRia.Forms
{
    /// <summary>
    /// The welcome window: the web browser window showing the product's intro page.
    /// </summary>
    public class CMIntro : CMWebBrowser
    {
        public CMIntro()
        {
            Text = "Welcome to PrivoRia";
        }

        /// <summary>
        /// Navigates back to the welcome page of the configured site.
        /// </summary>
        public void RefreshBrowser()
        {
            RefreshBrowser(AddinModule.CurrentInstance.Settings.PrivoRiaBaseURL + "welcome");
        }
    }
}
