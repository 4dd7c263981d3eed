namespace RenvaZo.Controls
{
    partial class DMMTemplateControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DMMTemplateControl));
            this.layoutControlMain = new DevExpress.XtraLayout.LayoutControl();
            this.hyperlinkLabelControl1 = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.dpiAwareImageCollection16x16 = new DevExpress.Utils.DPIAwareImageCollection(this.components);
            this.toolTipController1 = new DevExpress.Utils.ToolTipController(this.components);
            this.simpleButtonInsertHTML = new DevExpress.XtraEditors.SimpleButton();
            this.Root = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItemTemplateHyperlink = new DevExpress.XtraLayout.LayoutControlItem();
            this.simpleLabelItemTemplateDescription = new DevExpress.XtraLayout.SimpleLabelItem();
            this.layoutControlItemInsertHTML = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlMain)).BeginInit();
            this.layoutControlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dpiAwareImageCollection16x16)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.Root)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemTemplateHyperlink)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemTemplateDescription)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemInsertHTML)).BeginInit();
            this.SuspendLayout();
            // 
            // layoutControlMain
            // 
            this.layoutControlMain.Controls.Add(this.hyperlinkLabelControl1);
            this.layoutControlMain.Controls.Add(this.simpleButtonInsertHTML);
            this.layoutControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControlMain.Images = this.dpiAwareImageCollection16x16;
            this.layoutControlMain.Location = new System.Drawing.Point(0, 0);
            this.layoutControlMain.Name = "layoutControlMain";
            this.layoutControlMain.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(1631, 350, 650, 400);
            this.layoutControlMain.OptionsView.UseParentAutoScaleFactor = true;
            this.layoutControlMain.Root = this.Root;
            this.layoutControlMain.Size = new System.Drawing.Size(309, 57);
            this.layoutControlMain.TabIndex = 0;
            this.layoutControlMain.Text = "layoutControl1";
            // 
            // hyperlinkLabelControl1
            // 
            this.hyperlinkLabelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.hyperlinkLabelControl1.Appearance.LinkColor = System.Drawing.Color.Black;
            this.hyperlinkLabelControl1.Appearance.Options.UseFont = true;
            this.hyperlinkLabelControl1.Appearance.Options.UseLinkColor = true;
            this.hyperlinkLabelControl1.Appearance.Options.UsePressedColor = true;
            this.hyperlinkLabelControl1.Appearance.Options.UseTextOptions = true;
            this.hyperlinkLabelControl1.Appearance.Options.UseVisitedColor = true;
            this.hyperlinkLabelControl1.Appearance.PressedColor = System.Drawing.Color.Black;
            this.hyperlinkLabelControl1.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
            this.hyperlinkLabelControl1.Appearance.VisitedColor = System.Drawing.Color.Black;
            this.hyperlinkLabelControl1.AutoEllipsis = true;
            this.hyperlinkLabelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.hyperlinkLabelControl1.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.LeftTop;
            this.hyperlinkLabelControl1.ImageOptions.Images = this.dpiAwareImageCollection16x16;
            this.hyperlinkLabelControl1.IndentBetweenImageAndText = 10;
            this.hyperlinkLabelControl1.Location = new System.Drawing.Point(32, 16);
            this.hyperlinkLabelControl1.Name = "hyperlinkLabelControl1";
            this.hyperlinkLabelControl1.Size = new System.Drawing.Size(274, 20);
            this.hyperlinkLabelControl1.StyleController = this.layoutControlMain;
            this.hyperlinkLabelControl1.TabIndex = 4;
            this.hyperlinkLabelControl1.Text = "{Template Link with some very long text that should wrap into a second or third l" +
    "ine if required}";
            this.hyperlinkLabelControl1.ToolTipController = this.toolTipController1;
            // 
            // dpiAwareImageCollection16x16
            // 
            this.dpiAwareImageCollection16x16.Images.AddRange(new DevExpress.Utils.DefaultImage[] {
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_grey-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                        new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_grey-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_blue-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                        new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_blue-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_grey-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_grey-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_blue-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_blue-64x64.png"))});
            this.dpiAwareImageCollection16x16.Stream = ((DevExpress.Utils.DPIAwareImageCollectionStreamer)(resources.GetObject("dpiAwareImageCollection16x16.Stream")));
            // 
            // simpleButtonInsertHTML
            // 
            this.simpleButtonInsertHTML.AutoWidthInLayoutControl = true;
            this.simpleButtonInsertHTML.Cursor = System.Windows.Forms.Cursors.Hand;
            this.simpleButtonInsertHTML.ImageOptions.ImageIndex = 0;
            this.simpleButtonInsertHTML.ImageOptions.ImageList = this.dpiAwareImageCollection16x16;
            this.simpleButtonInsertHTML.Location = new System.Drawing.Point(3, 17);
            this.simpleButtonInsertHTML.Name = "simpleButtonInsertHTML";
            this.simpleButtonInsertHTML.PaintStyle = DevExpress.XtraEditors.Controls.PaintStyles.Light;
            this.simpleButtonInsertHTML.Size = new System.Drawing.Size(22, 22);
            this.simpleButtonInsertHTML.StyleController = this.layoutControlMain;
            this.simpleButtonInsertHTML.TabIndex = 5;
            this.simpleButtonInsertHTML.Click += new System.EventHandler(this.simpleButtonInsertHTML_Click);
            // 
            // Root
            // 
            this.Root.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.Root.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItemTemplateHyperlink,
            this.simpleLabelItemTemplateDescription,
            this.layoutControlItemInsertHTML});
            this.Root.Name = "Root";
            this.Root.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.Root.Size = new System.Drawing.Size(309, 57);
            this.Root.TextVisible = false;
            // 
            // layoutControlItemTemplateHyperlink
            // 
            this.layoutControlItemTemplateHyperlink.Control = this.hyperlinkLabelControl1;
            this.layoutControlItemTemplateHyperlink.Location = new System.Drawing.Point(29, 0);
            this.layoutControlItemTemplateHyperlink.Name = "layoutControlItemTemplateHyperlink";
            this.layoutControlItemTemplateHyperlink.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 15, 0);
            this.layoutControlItemTemplateHyperlink.Size = new System.Drawing.Size(278, 35);
            this.layoutControlItemTemplateHyperlink.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemTemplateHyperlink.TextVisible = false;
            // 
            // simpleLabelItemTemplateDescription
            // 
            this.simpleLabelItemTemplateDescription.AllowHotTrack = false;
            this.simpleLabelItemTemplateDescription.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.simpleLabelItemTemplateDescription.AppearanceItemCaption.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
            this.simpleLabelItemTemplateDescription.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItemTemplateDescription.AppearanceItemCaption.Options.UseForeColor = true;
            this.simpleLabelItemTemplateDescription.AppearanceItemCaption.Options.UseTextOptions = true;
            this.simpleLabelItemTemplateDescription.AppearanceItemCaption.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisWord;
            this.simpleLabelItemTemplateDescription.AppearanceItemCaption.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this.simpleLabelItemTemplateDescription.Location = new System.Drawing.Point(29, 35);
            this.simpleLabelItemTemplateDescription.Name = "simpleLabelItemTemplateDescription";
            this.simpleLabelItemTemplateDescription.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 0, 0);
            this.simpleLabelItemTemplateDescription.Size = new System.Drawing.Size(278, 20);
            this.simpleLabelItemTemplateDescription.Text = "Last opened {mmm DD, YYYY}";
            this.simpleLabelItemTemplateDescription.TextSize = new System.Drawing.Size(174, 17);
            // 
            // layoutControlItemInsertHTML
            // 
            this.layoutControlItemInsertHTML.ContentVertAlignment = DevExpress.Utils.VertAlignment.Center;
            this.layoutControlItemInsertHTML.Control = this.simpleButtonInsertHTML;
            this.layoutControlItemInsertHTML.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemInsertHTML.Name = "layoutControlItemInsertHTML";
            this.layoutControlItemInsertHTML.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 5, 2, 2);
            this.layoutControlItemInsertHTML.Size = new System.Drawing.Size(29, 55);
            this.layoutControlItemInsertHTML.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemInsertHTML.TextVisible = false;
            // 
            // DMMTemplateControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.layoutControlMain);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "DMMTemplateControl";
            this.Size = new System.Drawing.Size(309, 57);
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlMain)).EndInit();
            this.layoutControlMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dpiAwareImageCollection16x16)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.Root)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemTemplateHyperlink)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemTemplateDescription)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemInsertHTML)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraLayout.LayoutControl layoutControlMain;
        private DevExpress.XtraLayout.LayoutControlGroup Root;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControl1;
        private DevExpress.Utils.ToolTipController toolTipController1;
        private DevExpress.Utils.DPIAwareImageCollection dpiAwareImageCollection16x16;
        private DevExpress.XtraEditors.SimpleButton simpleButtonInsertHTML;
        internal DevExpress.XtraLayout.LayoutControlItem layoutControlItemTemplateHyperlink;
        internal DevExpress.XtraLayout.SimpleLabelItem simpleLabelItemTemplateDescription;
        internal DevExpress.XtraLayout.LayoutControlItem layoutControlItemInsertHTML;
    }
}
