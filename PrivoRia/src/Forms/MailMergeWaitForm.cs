using DevExpress.XtraWaitForm;

namespace PrivoRia.Forms
{
    /// <summary>
    /// Wait form shown by SplashScreenManager while the desktop mail merge creates its emails; the
    /// caller sets the caption through SplashScreenManager.SetWaitFormCaption.
    /// </summary>
    public class MailMergeWaitForm : WaitForm
    {
        public MailMergeWaitForm()
        {
            Text = "PrivoRia Mail Merge";
            SetCaption("Please wait");
            SetDescription("Personalising an email for each recipient...");
        }
    }
}
