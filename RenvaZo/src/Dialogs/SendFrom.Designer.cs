namespace RenvaZo.Dialogs
{
    partial class SendFrom
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendFrom));
            this.cmdFrom = new DevExpress.XtraEditors.SimpleButton();
            this.cmdOK = new DevExpress.XtraEditors.SimpleButton();
            this.cmdCancel = new DevExpress.XtraEditors.SimpleButton();
            this.txtFrom = new DevExpress.XtraEditors.TextEdit();
            this.behaviorManager1 = new DevExpress.Utils.Behaviors.BehaviorManager(this.components);
            this.txtValidate = new DevExpress.XtraEditors.SimpleButton();
            ((System.ComponentModel.ISupportInitialize)(this.txtFrom.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.behaviorManager1)).BeginInit();
            this.SuspendLayout();
            // 
            // cmdFrom
            // 
            this.cmdFrom.Location = new System.Drawing.Point(12, 12);
            this.cmdFrom.Name = "cmdFrom";
            this.cmdFrom.Size = new System.Drawing.Size(75, 23);
            this.cmdFrom.TabIndex = 0;
            this.cmdFrom.Text = "From...";
            this.cmdFrom.Click += new System.EventHandler(this.cmdFrom_Click);
            // 
            // cmdOK
            // 
            this.cmdOK.Location = new System.Drawing.Point(227, 45);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 23);
            this.cmdOK.TabIndex = 3;
            this.cmdOK.Text = "OK";
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.Location = new System.Drawing.Point(308, 45);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(75, 23);
            this.cmdCancel.TabIndex = 4;
            this.cmdCancel.Text = "Cancel";
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // txtFrom
            // 
            this.txtFrom.EditValue = "";
            this.txtFrom.Location = new System.Drawing.Point(93, 14);
            this.txtFrom.Name = "txtFrom";
            this.txtFrom.Size = new System.Drawing.Size(265, 20);
            this.txtFrom.TabIndex = 1;
            this.txtFrom.ToolTip = "Press ENTER to validate any manually typed full names";
            this.txtFrom.EditValueChanged += new System.EventHandler(this.txtFrom_EditValueChanged);
            // 
            // txtValidate
            // 
            this.txtValidate.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("txtValidate.ImageOptions.Image")));
            this.txtValidate.Location = new System.Drawing.Point(357, 14);
            this.txtValidate.Name = "txtValidate";
            this.txtValidate.Size = new System.Drawing.Size(26, 20);
            this.txtValidate.TabIndex = 2;
            this.txtValidate.ToolTip = "Click to validate any manually typed full names";
            this.txtValidate.Click += new System.EventHandler(this.txtValidate_Click);
            // 
            // SendFrom
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(395, 80);
            this.Controls.Add(this.txtValidate);
            this.Controls.Add(this.txtFrom);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdFrom);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "SendFrom";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Send From Other Email Address";
            ((System.ComponentModel.ISupportInitialize)(this.txtFrom.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.behaviorManager1)).EndInit();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraEditors.SimpleButton cmdFrom;
        private DevExpress.XtraEditors.SimpleButton cmdOK;
        private DevExpress.XtraEditors.SimpleButton cmdCancel;
        private DevExpress.XtraEditors.TextEdit txtFrom;
        private DevExpress.Utils.Behaviors.BehaviorManager behaviorManager1;
        private DevExpress.XtraEditors.SimpleButton txtValidate;
    }
}
