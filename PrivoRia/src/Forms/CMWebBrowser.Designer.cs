namespace PrivoRia.Forms
{
    partial class CMWebBrowser
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser webBrowserPrivoRia;
        private System.Windows.Forms.Timer timerCloseForm;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CMWebBrowser));
            this.webBrowserPrivoRia = new System.Windows.Forms.WebBrowser();
            this.timerCloseForm = new System.Windows.Forms.Timer(this.components);
            this.SuspendLayout();
            // 
            // webBrowserPrivoRia
            // 
            this.webBrowserPrivoRia.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowserPrivoRia.Location = new System.Drawing.Point(0, 0);
            this.webBrowserPrivoRia.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.webBrowserPrivoRia.MinimumSize = new System.Drawing.Size(16, 16);
            this.webBrowserPrivoRia.Name = "webBrowserPrivoRia";
            this.webBrowserPrivoRia.ScriptErrorsSuppressed = true;
            this.webBrowserPrivoRia.Size = new System.Drawing.Size(687, 452);
            this.webBrowserPrivoRia.TabIndex = 0;
            this.webBrowserPrivoRia.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.webBrowserPrivoRia_DocumentCompleted);
            // 
            // timerCloseForm
            // 
            this.timerCloseForm.Interval = 2000;
            this.timerCloseForm.Tick += new System.EventHandler(this.timerCloseForm_Tick);
            // 
            // CMWebBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(687, 452);
            this.Controls.Add(this.webBrowserPrivoRia);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "CMWebBrowser";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrivoRia";
            this.Load += new System.EventHandler(this.CMWebBrowser_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
