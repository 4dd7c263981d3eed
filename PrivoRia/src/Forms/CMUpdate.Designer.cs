namespace PrivoRia.Forms
{
    partial class CMUpdate
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button btnInstall;
        private System.Windows.Forms.Label lblRemind;
        private System.Windows.Forms.ComboBox comboBoxRemind;
        private System.Windows.Forms.Button btnSnooze;
        private System.Windows.Forms.GroupBox groupBoxInstallNow;
        private System.Windows.Forms.GroupBox groupBoxInstallLater;
        private System.Windows.Forms.Label lblInstallLater;
        private System.Windows.Forms.RichTextBox richTextBoxReleaseNotes;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CMUpdate));
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnInstall = new System.Windows.Forms.Button();
            this.lblRemind = new System.Windows.Forms.Label();
            this.comboBoxRemind = new System.Windows.Forms.ComboBox();
            this.btnSnooze = new System.Windows.Forms.Button();
            this.groupBoxInstallNow = new System.Windows.Forms.GroupBox();
            this.richTextBoxReleaseNotes = new System.Windows.Forms.RichTextBox();
            this.groupBoxInstallLater = new System.Windows.Forms.GroupBox();
            this.lblInstallLater = new System.Windows.Forms.Label();
            this.groupBoxInstallNow.SuspendLayout();
            this.groupBoxInstallLater.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.AutoSize = true;
            this.lblMessage.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.Location = new System.Drawing.Point(13, 16);
            this.lblMessage.MaximumSize = new System.Drawing.Size(285, 0);
            this.lblMessage.MinimumSize = new System.Drawing.Size(285, 0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(285, 13);
            this.lblMessage.TabIndex = 0;
            this.lblMessage.Text = "A new version of PrivoRia is available.";
            this.lblMessage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // btnInstall
            // 
            this.btnInstall.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnInstall.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnInstall.Location = new System.Drawing.Point(107, 134);
            this.btnInstall.Name = "btnInstall";
            this.btnInstall.Size = new System.Drawing.Size(100, 23);
            this.btnInstall.TabIndex = 2;
            this.btnInstall.Text = "Install";
            this.btnInstall.UseVisualStyleBackColor = true;
            this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
            // 
            // lblRemind
            // 
            this.lblRemind.AutoSize = true;
            this.lblRemind.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRemind.Location = new System.Drawing.Point(6, 52);
            this.lblRemind.Name = "lblRemind";
            this.lblRemind.Size = new System.Drawing.Size(201, 13);
            this.lblRemind.TabIndex = 1;
            this.lblRemind.Text = "Click snooze to be reminded again in:";
            // 
            // comboBoxRemind
            // 
            this.comboBoxRemind.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.comboBoxRemind.FormattingEnabled = true;
            this.comboBoxRemind.Items.AddRange(new object[] {
            "1 day",
            "2 days",
            "3 days",
            "4 days",
            "1 week",
            "2 weeks",
            "Never"});
            this.comboBoxRemind.Location = new System.Drawing.Point(213, 49);
            this.comboBoxRemind.Name = "comboBoxRemind";
            this.comboBoxRemind.Size = new System.Drawing.Size(92, 21);
            this.comboBoxRemind.TabIndex = 2;
            // 
            // btnSnooze
            // 
            this.btnSnooze.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnSnooze.Location = new System.Drawing.Point(107, 77);
            this.btnSnooze.Name = "btnSnooze";
            this.btnSnooze.Size = new System.Drawing.Size(100, 23);
            this.btnSnooze.TabIndex = 3;
            this.btnSnooze.Text = "Snooze";
            this.btnSnooze.UseVisualStyleBackColor = true;
            this.btnSnooze.Click += new System.EventHandler(this.btnSnooze_Click);
            // 
            // groupBoxInstallNow
            // 
            this.groupBoxInstallNow.Controls.Add(this.richTextBoxReleaseNotes);
            this.groupBoxInstallNow.Controls.Add(this.lblMessage);
            this.groupBoxInstallNow.Controls.Add(this.btnInstall);
            this.groupBoxInstallNow.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxInstallNow.Location = new System.Drawing.Point(12, 12);
            this.groupBoxInstallNow.Name = "groupBoxInstallNow";
            this.groupBoxInstallNow.Size = new System.Drawing.Size(310, 165);
            this.groupBoxInstallNow.TabIndex = 0;
            this.groupBoxInstallNow.TabStop = false;
            this.groupBoxInstallNow.Text = "Install Now";
            // 
            // richTextBoxReleaseNotes
            // 
            this.richTextBoxReleaseNotes.BackColor = System.Drawing.SystemColors.Window;
            this.richTextBoxReleaseNotes.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBoxReleaseNotes.Location = new System.Drawing.Point(11, 33);
            this.richTextBoxReleaseNotes.Name = "richTextBoxReleaseNotes";
            this.richTextBoxReleaseNotes.ReadOnly = true;
            this.richTextBoxReleaseNotes.Size = new System.Drawing.Size(288, 96);
            this.richTextBoxReleaseNotes.TabIndex = 1;
            this.richTextBoxReleaseNotes.Text = "";
            // 
            // groupBoxInstallLater
            // 
            this.groupBoxInstallLater.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.groupBoxInstallLater.Controls.Add(this.comboBoxRemind);
            this.groupBoxInstallLater.Controls.Add(this.lblInstallLater);
            this.groupBoxInstallLater.Controls.Add(this.lblRemind);
            this.groupBoxInstallLater.Controls.Add(this.btnSnooze);
            this.groupBoxInstallLater.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.groupBoxInstallLater.Location = new System.Drawing.Point(12, 185);
            this.groupBoxInstallLater.Name = "groupBoxInstallLater";
            this.groupBoxInstallLater.Size = new System.Drawing.Size(310, 106);
            this.groupBoxInstallLater.TabIndex = 1;
            this.groupBoxInstallLater.TabStop = false;
            this.groupBoxInstallLater.Text = "Install Later";
            // 
            // lblInstallLater
            // 
            this.lblInstallLater.AutoSize = true;
            this.lblInstallLater.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInstallLater.Location = new System.Drawing.Point(6, 19);
            this.lblInstallLater.MaximumSize = new System.Drawing.Size(285, 0);
            this.lblInstallLater.MinimumSize = new System.Drawing.Size(285, 0);
            this.lblInstallLater.Name = "lblInstallLater";
            this.lblInstallLater.Size = new System.Drawing.Size(285, 13);
            this.lblInstallLater.TabIndex = 0;
            this.lblInstallLater.Text = "Updates can be installed later from the sidebar menu.";
            this.lblInstallLater.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // CMUpdate
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(334, 301);
            this.Controls.Add(this.groupBoxInstallLater);
            this.Controls.Add(this.groupBoxInstallNow);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CMUpdate";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrivoRia - Updates";
            this.Load += new System.EventHandler(this.CMUpdate_Load);
            this.groupBoxInstallNow.ResumeLayout(false);
            this.groupBoxInstallNow.PerformLayout();
            this.groupBoxInstallLater.ResumeLayout(false);
            this.groupBoxInstallLater.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
