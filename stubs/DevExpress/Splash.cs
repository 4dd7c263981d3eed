// Stand-in for DevExpress.XtraSplashScreen (SplashScreenManager) and DevExpress.XtraSpellChecker (SpellChecker keeps its settings only).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace DevExpress.XtraSplashScreen
{
    /// <summary>
    /// Keeps one splash form and shows it modelessly on the caller's thread, whereas DevExpress
    /// runs splash forms on a separate thread; CloseForm also disposes it. SpellChecker only stores
    /// its options and never checks spelling.
    /// </summary>
    public class SplashScreenManager : Component
    {
        Form form;
        public static SplashScreenManager Default { get; private set; }
        public bool IsSplashFormVisible => form != null && !form.IsDisposed && form.Visible;

        public static void ShowForm(Form parentForm, Type splashFormType)
        {
            CloseForm();
            var m = new SplashScreenManager { form = (Form)Activator.CreateInstance(splashFormType) };
            Default = m;
            m.form.StartPosition = parentForm != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            if (parentForm != null && parentForm.IsHandleCreated && !parentForm.IsDisposed) m.form.Show(parentForm); else m.form.Show();
            m.form.Refresh();
        }

        public static void CloseForm()
        {
            var m = Default;
            Default = null;
            if (m?.form == null || m.form.IsDisposed) return;
            if (m.form.InvokeRequired) m.form.Invoke((Action)m.form.Close); else m.form.Close();
            m.form.Dispose();
        }

        public void SetWaitFormCaption(string caption)
        {
            if (form is DevExpress.XtraWaitForm.WaitForm w) w.SetCaption(caption); else if (form != null) form.Text = caption;
            form?.Refresh();
        }
    }
}

namespace DevExpress.XtraSpellChecker
{
    public class OptionsSpelling { }

    public class SpellChecker : Component
    {
        readonly System.Collections.Generic.Dictionary<Control, OptionsSpelling> options = new System.Collections.Generic.Dictionary<Control, OptionsSpelling>();
        public SpellChecker() { }
        public SpellChecker(IContainer container) { container?.Add(this); }
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
        public Control ParentContainer { get; set; }
        public void SetSpellCheckerOptions(Control control, OptionsSpelling options) => this.options[control] = options;
    }
}
