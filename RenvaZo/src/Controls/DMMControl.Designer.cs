namespace RenvaZo.Controls
{
    partial class DMMControl
    {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DMMControl));
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions1 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject9 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject10 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject11 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject12 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions2 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject13 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject14 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject15 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject16 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.XtraEditors.Controls.EditorButtonImageOptions editorButtonImageOptions3 = new DevExpress.XtraEditors.Controls.EditorButtonImageOptions();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject1 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject2 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject3 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.Utils.SerializableAppearanceObject serializableAppearanceObject4 = new DevExpress.Utils.SerializableAppearanceObject();
            DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions buttonImageOptions1 = new DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions();
            DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions buttonImageOptions2 = new DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions();
            DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions buttonImageOptions3 = new DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions();
            DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions buttonImageOptions4 = new DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions();
            DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions buttonImageOptions5 = new DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions();
            DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions buttonImageOptions6 = new DevExpress.XtraEditors.ButtonsPanelControl.ButtonImageOptions();
            this.dpiAwareImageCollection16x16 = new DevExpress.Utils.DPIAwareImageCollection(this.components);
            this.layoutControlRoot = new DevExpress.XtraLayout.LayoutControl();
            this.simpleButtonImportHTML = new DevExpress.XtraEditors.SimpleButton();
            this.dpiAwareImageCollection32x32 = new DevExpress.Utils.DPIAwareImageCollection(this.components);
            this.lblImportedHTMLWarning = new DevExpress.XtraEditors.LabelControl();
            this.hyperlinkLabelControlUploadCSV = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.toolTipController1 = new DevExpress.Utils.ToolTipController(this.components);
            this.hyperlinkLabelControlSendTest = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.hyperlinkLabelControlLogOut = new DevExpress.XtraEditors.HyperlinkLabelControl();
            this.chkCountRecipients = new DevExpress.XtraEditors.CheckEdit();
            this.chkEmailOpens = new DevExpress.XtraEditors.CheckEdit();
            this.chkLinkClicks = new DevExpress.XtraEditors.CheckEdit();
            this.cboCreatedBy = new DevExpress.XtraEditors.ComboBoxEdit();
            this.searchControl1 = new DevExpress.XtraEditors.SearchControl();
            this.radioGroupTrackingOptions = new DevExpress.XtraEditors.RadioGroup();
            this.cboMergeFields = new DevExpress.XtraEditors.LookUpEdit();
            this.layoutControlItemImportedHTMLWarning = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.tabbedControlGroup1 = new DevExpress.XtraLayout.TabbedControlGroup();
            this.layoutControlGroupHome = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlGroupHomeGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            this.simpleLabelItemTestEmailAlert = new DevExpress.XtraLayout.SimpleLabelItem();
            this.simpleLabelItemListTooLargeAlert = new DevExpress.XtraLayout.SimpleLabelItem();
            this.layoutControlGroupMergeFields = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItemMergeFields = new DevExpress.XtraLayout.LayoutControlItem();
            this.simpleLabelItemMergeFieldCopied = new DevExpress.XtraLayout.SimpleLabelItem();
            this.simpleLabelItemMergeFieldInstructions = new DevExpress.XtraLayout.SimpleLabelItem();
            this.simpleLabelItemUploadedCSV = new DevExpress.XtraLayout.SimpleLabelItem();
            this.layoutControlGroupTrackingOptions = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItemTrackingOptions = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemSendTest = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemUploadCSV = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItemUploadCSVTopBorder = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlGroupEmails = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItemSearch = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItemCreatedBy = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItemTemplates = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItemImportHTMLButton = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlGroupSettings = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlGroupSettingsGroup = new DevExpress.XtraLayout.LayoutControlGroup();
            this.simpleLabelItemTracking = new DevExpress.XtraLayout.SimpleLabelItem();
            this.layoutControlItemEmailOpens = new DevExpress.XtraLayout.LayoutControlItem();
            this.simpleLabelItemEmailOpens = new DevExpress.XtraLayout.SimpleLabelItem();
            this.layoutControlItemLinkClicks = new DevExpress.XtraLayout.LayoutControlItem();
            this.simpleLabelItemCounting = new DevExpress.XtraLayout.SimpleLabelItem();
            this.simpleLabelItemLinkClicks = new DevExpress.XtraLayout.SimpleLabelItem();
            this.simpleSeparator2 = new DevExpress.XtraLayout.SimpleSeparator();
            this.layoutControlItemCountRecipients = new DevExpress.XtraLayout.LayoutControlItem();
            this.simpleSeparatorCountingTop = new DevExpress.XtraLayout.SimpleSeparator();
            this.emptySpaceItemSettingsBottom = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItemLogOut = new DevExpress.XtraLayout.LayoutControlItem();
            this.simpleSeparatorCountRecipientsBottom = new DevExpress.XtraLayout.SimpleSeparator();
            this.defaultLookAndFeel1 = new DevExpress.LookAndFeel.DefaultLookAndFeel(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.dpiAwareImageCollection16x16)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlRoot)).BeginInit();
            this.layoutControlRoot.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dpiAwareImageCollection32x32)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkCountRecipients.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEmailOpens.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkLinkClicks.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboCreatedBy.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.searchControl1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupTrackingOptions.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboMergeFields.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemImportedHTMLWarning)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabbedControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupHome)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupHomeGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemTestEmailAlert)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemListTooLargeAlert)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupMergeFields)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemMergeFields)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemMergeFieldCopied)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemMergeFieldInstructions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemUploadedCSV)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupTrackingOptions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemTrackingOptions)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemSendTest)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemUploadCSV)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItemUploadCSVTopBorder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupEmails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemSearch)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemCreatedBy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItemTemplates)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemImportHTMLButton)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupSettings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupSettingsGroup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemTracking)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemEmailOpens)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemEmailOpens)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemLinkClicks)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemCounting)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemLinkClicks)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleSeparator2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemCountRecipients)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleSeparatorCountingTop)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItemSettingsBottom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemLogOut)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleSeparatorCountRecipientsBottom)).BeginInit();
            this.SuspendLayout();
            // 
            // dpiAwareImageCollection16x16
            // 
            this.dpiAwareImageCollection16x16.Images.AddRange(new DevExpress.Utils.DefaultImage[] {
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Gear icon-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("Gear icon_64x64.png"), 192),
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("Gear icon_32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_blue-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_blue-64x64.png"), 192),
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_blue-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_grey-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_grey-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Send_Test_&_Count-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("Send_Test_&_Count-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("arrow_down-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("arrow_down-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("arrow_up-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("arrow_up-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("home-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("home-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Merge_Fields-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("Merge_Fields-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("tracking_options-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("tracking_options-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("upload_csv-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("upload_csv-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("icon_notification-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("icon_notification-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("check_marks-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("check_marks-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("checked_box-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("checked_box-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("correct_icon-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("correct_icon-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("cross_sign-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("cross_sign-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("icon_search-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("icon_search-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Upload_HTML-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("Upload_HTML-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("upload_icon-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("upload_icon-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Gear_icon_resized-16x16.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("Gear_icon_resized-32x32.png"), 192)}),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_grey-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_grey-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Send_Test_&_Count-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Send_Test_&_Count-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Gear icon_48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Insert_HTML_blue-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("arrow_down-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("arrow_down-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("arrow_up-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("arrow_up-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("home-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("home-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Merge_Fields-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("Merge_Fields-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("tracking_options-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("tracking_options-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("upload_csv-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("upload_csv-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("icon_notification-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("icon_notification-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("check_marks-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("checked_box-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("correct_icon-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("cross_sign-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("icon_search-48x48.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("check_marks-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("checked_box-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("correct_icon-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("cross_sign-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("icon_search-64x64.png")),
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("upload_icon-64x64.png"))});
            this.dpiAwareImageCollection16x16.Stream = ((DevExpress.Utils.DPIAwareImageCollectionStreamer)(resources.GetObject("dpiAwareImageCollection16x16.Stream")));
            // 
            // layoutControlRoot
            // 
            this.layoutControlRoot.AllowCustomization = false;
            this.layoutControlRoot.Appearance.ControlFocused.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            this.layoutControlRoot.Appearance.ControlFocused.Options.UseBackColor = true;
            this.layoutControlRoot.AutoScroll = false;
            this.layoutControlRoot.Controls.Add(this.simpleButtonImportHTML);
            this.layoutControlRoot.Controls.Add(this.lblImportedHTMLWarning);
            this.layoutControlRoot.Controls.Add(this.hyperlinkLabelControlUploadCSV);
            this.layoutControlRoot.Controls.Add(this.hyperlinkLabelControlSendTest);
            this.layoutControlRoot.Controls.Add(this.hyperlinkLabelControlLogOut);
            this.layoutControlRoot.Controls.Add(this.chkCountRecipients);
            this.layoutControlRoot.Controls.Add(this.chkEmailOpens);
            this.layoutControlRoot.Controls.Add(this.chkLinkClicks);
            this.layoutControlRoot.Controls.Add(this.cboCreatedBy);
            this.layoutControlRoot.Controls.Add(this.searchControl1);
            this.layoutControlRoot.Controls.Add(this.radioGroupTrackingOptions);
            this.layoutControlRoot.Controls.Add(this.cboMergeFields);
            this.layoutControlRoot.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutControlRoot.HiddenItems.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItemImportedHTMLWarning});
            this.layoutControlRoot.Images = this.dpiAwareImageCollection16x16;
            this.layoutControlRoot.Location = new System.Drawing.Point(0, 0);
            this.layoutControlRoot.Margin = new System.Windows.Forms.Padding(0);
            this.layoutControlRoot.Name = "layoutControlRoot";
            this.layoutControlRoot.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(520, 264, 818, 658);
            this.layoutControlRoot.OptionsView.UseParentAutoScaleFactor = true;
            this.layoutControlRoot.Root = this.layoutControlGroup1;
            this.layoutControlRoot.Size = new System.Drawing.Size(346, 906);
            this.layoutControlRoot.TabIndex = 0;
            this.layoutControlRoot.Text = "layoutControl1";
            // 
            // simpleButtonImportHTML
            // 
            this.simpleButtonImportHTML.ImageOptions.ImageIndex = 0;
            this.simpleButtonImportHTML.ImageOptions.ImageList = this.dpiAwareImageCollection32x32;
            this.simpleButtonImportHTML.Location = new System.Drawing.Point(290, 632);
            this.simpleButtonImportHTML.Margin = new System.Windows.Forms.Padding(2);
            this.simpleButtonImportHTML.MinimumSize = new System.Drawing.Size(20, 19);
            this.simpleButtonImportHTML.Name = "simpleButtonImportHTML";
            this.simpleButtonImportHTML.PaintStyle = DevExpress.XtraEditors.Controls.PaintStyles.Light;
            this.simpleButtonImportHTML.Size = new System.Drawing.Size(40, 38);
            this.simpleButtonImportHTML.StyleController = this.layoutControlRoot;
            this.simpleButtonImportHTML.TabIndex = 23;
            this.simpleButtonImportHTML.Click += new System.EventHandler(this.simpleButtonImportHTML_Click);
            // 
            // dpiAwareImageCollection32x32
            // 
            this.dpiAwareImageCollection32x32.Images.AddRange(new DevExpress.Utils.DefaultImage[] {
            new DevExpress.Utils.DefaultImage(new DevExpress.Utils.LocalImageLocator("upload_icon-32x32.png"), new DevExpress.Utils.DPIAwareImage[] {
                    new DevExpress.Utils.DPIAwareImage(new DevExpress.Utils.LocalImageLocator("upload_icon-64x64.png"), 192)})});
            this.dpiAwareImageCollection32x32.ImageSize = new System.Drawing.Size(32, 32);
            this.dpiAwareImageCollection32x32.Stream = ((DevExpress.Utils.DPIAwareImageCollectionStreamer)(resources.GetObject("dpiAwareImageCollection32x32.Stream")));
            // 
            // lblImportedHTMLWarning
            // 
            this.lblImportedHTMLWarning.Appearance.Font = new System.Drawing.Font("Segoe UI", 14F);
            this.lblImportedHTMLWarning.Appearance.Options.UseFont = true;
            this.lblImportedHTMLWarning.Appearance.Options.UseTextOptions = true;
            this.lblImportedHTMLWarning.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.lblImportedHTMLWarning.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lblImportedHTMLWarning.Location = new System.Drawing.Point(36, 506);
            this.lblImportedHTMLWarning.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.lblImportedHTMLWarning.Name = "lblImportedHTMLWarning";
            this.lblImportedHTMLWarning.Size = new System.Drawing.Size(296, 125);
            this.lblImportedHTMLWarning.StyleController = this.layoutControlRoot;
            this.lblImportedHTMLWarning.TabIndex = 22;
            this.lblImportedHTMLWarning.Text = "NOTE: Your imported HTML is for preview purposes only - changes you make in the m" +
    "essage body will not be used in the email we\'re sending.";
            // 
            // hyperlinkLabelControlUploadCSV
            // 
            this.hyperlinkLabelControlUploadCSV.Appearance.Font = new System.Drawing.Font("Segoe UI", 11F);
            this.hyperlinkLabelControlUploadCSV.Appearance.LinkColor = System.Drawing.Color.Black;
            this.hyperlinkLabelControlUploadCSV.Appearance.Options.UseFont = true;
            this.hyperlinkLabelControlUploadCSV.Appearance.Options.UseLinkColor = true;
            this.hyperlinkLabelControlUploadCSV.Appearance.Options.UsePressedColor = true;
            this.hyperlinkLabelControlUploadCSV.Appearance.Options.UseTextOptions = true;
            this.hyperlinkLabelControlUploadCSV.Appearance.Options.UseVisitedColor = true;
            this.hyperlinkLabelControlUploadCSV.Appearance.PressedColor = System.Drawing.Color.Black;
            this.hyperlinkLabelControlUploadCSV.Appearance.TextOptions.Trimming = DevExpress.Utils.Trimming.EllipsisCharacter;
            this.hyperlinkLabelControlUploadCSV.Appearance.VisitedColor = System.Drawing.Color.Black;
            this.hyperlinkLabelControlUploadCSV.AutoEllipsis = true;
            this.hyperlinkLabelControlUploadCSV.IndentBetweenImageAndText = 15;
            this.hyperlinkLabelControlUploadCSV.Location = new System.Drawing.Point(49, 290);
            this.hyperlinkLabelControlUploadCSV.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.hyperlinkLabelControlUploadCSV.Name = "hyperlinkLabelControlUploadCSV";
            this.hyperlinkLabelControlUploadCSV.Size = new System.Drawing.Size(253, 36);
            this.hyperlinkLabelControlUploadCSV.StyleController = this.layoutControlRoot;
            this.hyperlinkLabelControlUploadCSV.TabIndex = 21;
            this.hyperlinkLabelControlUploadCSV.Text = "Upload CSV";
            this.hyperlinkLabelControlUploadCSV.ToolTipController = this.toolTipController1;
            this.hyperlinkLabelControlUploadCSV.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(this.hyperlinkLabelControlUploadCSV_HyperlinkClick);
            // 
            // toolTipController1
            // 
            this.toolTipController1.Rounded = true;
            this.toolTipController1.ShowBeak = true;
            this.toolTipController1.ToolTipLocation = DevExpress.Utils.ToolTipLocation.TopCenter;
            // 
            // hyperlinkLabelControlSendTest
            // 
            this.hyperlinkLabelControlSendTest.Appearance.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.hyperlinkLabelControlSendTest.Appearance.LinkColor = System.Drawing.Color.Black;
            this.hyperlinkLabelControlSendTest.Appearance.Options.UseFont = true;
            this.hyperlinkLabelControlSendTest.Appearance.Options.UseLinkColor = true;
            this.hyperlinkLabelControlSendTest.Appearance.Options.UsePressedColor = true;
            this.hyperlinkLabelControlSendTest.Appearance.Options.UseVisitedColor = true;
            this.hyperlinkLabelControlSendTest.Appearance.PressedColor = System.Drawing.Color.Black;
            this.hyperlinkLabelControlSendTest.Appearance.VisitedColor = System.Drawing.Color.Black;
            this.hyperlinkLabelControlSendTest.ImageOptions.ImageIndex = 0;
            this.hyperlinkLabelControlSendTest.IndentBetweenImageAndText = 15;
            this.hyperlinkLabelControlSendTest.Location = new System.Drawing.Point(49, 244);
            this.hyperlinkLabelControlSendTest.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.hyperlinkLabelControlSendTest.Name = "hyperlinkLabelControlSendTest";
            this.hyperlinkLabelControlSendTest.Size = new System.Drawing.Size(253, 36);
            this.hyperlinkLabelControlSendTest.StyleController = this.layoutControlRoot;
            this.hyperlinkLabelControlSendTest.TabIndex = 20;
            this.hyperlinkLabelControlSendTest.Text = "Preview";
            this.hyperlinkLabelControlSendTest.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(this.hyperlinkLabelControlSendTest_HyperlinkClick);
            // 
            // hyperlinkLabelControlLogOut
            // 
            this.hyperlinkLabelControlLogOut.Appearance.Font = new System.Drawing.Font("Lato", 11.25F);
            this.hyperlinkLabelControlLogOut.Appearance.Options.UseFont = true;
            this.hyperlinkLabelControlLogOut.Appearance.Options.UseTextOptions = true;
            this.hyperlinkLabelControlLogOut.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.hyperlinkLabelControlLogOut.Location = new System.Drawing.Point(17, 477);
            this.hyperlinkLabelControlLogOut.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.hyperlinkLabelControlLogOut.Name = "hyperlinkLabelControlLogOut";
            this.hyperlinkLabelControlLogOut.Padding = new System.Windows.Forms.Padding(0, 0, 5, 0);
            this.hyperlinkLabelControlLogOut.Size = new System.Drawing.Size(313, 91);
            this.hyperlinkLabelControlLogOut.StyleController = this.layoutControlRoot;
            this.hyperlinkLabelControlLogOut.TabIndex = 19;
            this.hyperlinkLabelControlLogOut.Text = "Log Out >";
            this.hyperlinkLabelControlLogOut.HyperlinkClick += new DevExpress.Utils.HyperlinkClickEventHandler(this.hyperlinkLabelControlLogOut_HyperlinkClick);
            // 
            // chkCountRecipients
            // 
            this.chkCountRecipients.Location = new System.Drawing.Point(17, 408);
            this.chkCountRecipients.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.chkCountRecipients.Name = "chkCountRecipients";
            this.chkCountRecipients.Properties.Appearance.Font = new System.Drawing.Font("Lato", 11.25F);
            this.chkCountRecipients.Properties.Appearance.Options.UseFont = true;
            this.chkCountRecipients.Properties.Caption = "Count Recipients";
            this.chkCountRecipients.Size = new System.Drawing.Size(313, 22);
            this.chkCountRecipients.StyleController = this.layoutControlRoot;
            this.chkCountRecipients.TabIndex = 16;
            this.chkCountRecipients.CheckedChanged += new System.EventHandler(this.chkCountRecipients_CheckedChanged);
            // 
            // chkEmailOpens
            // 
            this.chkEmailOpens.Location = new System.Drawing.Point(17, 158);
            this.chkEmailOpens.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.chkEmailOpens.Name = "chkEmailOpens";
            this.chkEmailOpens.Properties.Appearance.Font = new System.Drawing.Font("Lato", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkEmailOpens.Properties.Appearance.Options.UseFont = true;
            this.chkEmailOpens.Properties.Caption = "Email Opens";
            this.chkEmailOpens.Size = new System.Drawing.Size(313, 22);
            this.chkEmailOpens.StyleController = this.layoutControlRoot;
            this.chkEmailOpens.TabIndex = 15;
            this.chkEmailOpens.CheckedChanged += new System.EventHandler(this.chkEmailOpens_CheckedChanged);
            // 
            // chkLinkClicks
            // 
            this.chkLinkClicks.Location = new System.Drawing.Point(17, 242);
            this.chkLinkClicks.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.chkLinkClicks.Name = "chkLinkClicks";
            this.chkLinkClicks.Properties.Appearance.Font = new System.Drawing.Font("Lato", 11.25F);
            this.chkLinkClicks.Properties.Appearance.Options.UseFont = true;
            this.chkLinkClicks.Properties.Caption = "Link Clicks";
            this.chkLinkClicks.Size = new System.Drawing.Size(313, 22);
            this.chkLinkClicks.StyleController = this.layoutControlRoot;
            this.chkLinkClicks.TabIndex = 14;
            this.chkLinkClicks.CheckedChanged += new System.EventHandler(this.chkLinkClicks_CheckedChanged);
            // 
            // cboCreatedBy
            // 
            this.cboCreatedBy.EditValue = "Created by me";
            this.cboCreatedBy.Location = new System.Drawing.Point(17, 638);
            this.cboCreatedBy.Margin = new System.Windows.Forms.Padding(0);
            this.cboCreatedBy.MinimumSize = new System.Drawing.Size(218, 16);
            this.cboCreatedBy.Name = "cboCreatedBy";
            this.cboCreatedBy.Properties.AllowMouseWheel = false;
            this.cboCreatedBy.Properties.Appearance.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.cboCreatedBy.Properties.Appearance.Options.UseFont = true;
            editorButtonImageOptions1.Image = global::RenvaZo.Properties.Resources.arrow_down_white;
            this.cboCreatedBy.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "", -1, true, true, false, editorButtonImageOptions1, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject9, serializableAppearanceObject10, serializableAppearanceObject11, serializableAppearanceObject12, "", null, null, DevExpress.Utils.ToolTipAnchor.Default)});
            this.cboCreatedBy.Properties.Items.AddRange(new object[] {
            "Created by me",
            "Created by anyone",
            "Not created by me"});
            this.cboCreatedBy.Properties.Name = "cboCreatedBy";
            this.cboCreatedBy.Size = new System.Drawing.Size(269, 26);
            this.cboCreatedBy.StyleController = this.layoutControlRoot;
            this.cboCreatedBy.TabIndex = 12;
            this.cboCreatedBy.SelectedIndexChanged += new System.EventHandler(this.cboCreatedBy_SelectedIndexChanged);
            // 
            // searchControl1
            // 
            this.searchControl1.EditValue = "";
            this.searchControl1.Location = new System.Drawing.Point(17, 599);
            this.searchControl1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.searchControl1.Name = "searchControl1";
            this.searchControl1.Properties.AllowAutoApply = false;
            this.searchControl1.Properties.Appearance.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.searchControl1.Properties.Appearance.Options.UseFont = true;
            editorButtonImageOptions2.ImageIndex = 15;
            editorButtonImageOptions2.ImageList = this.dpiAwareImageCollection16x16;
            this.searchControl1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "", -1, true, true, true, editorButtonImageOptions2, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject13, serializableAppearanceObject14, serializableAppearanceObject15, serializableAppearanceObject16, "", null, null, DevExpress.Utils.ToolTipAnchor.Default)});
            this.searchControl1.Properties.NullValuePrompt = "Search email or creator name";
            this.searchControl1.Properties.ShowClearButton = false;
            this.searchControl1.Properties.ShowSearchButton = false;
            this.searchControl1.Size = new System.Drawing.Size(313, 26);
            this.searchControl1.StyleController = this.layoutControlRoot;
            this.searchControl1.TabIndex = 11;
            // 
            // radioGroupTrackingOptions
            // 
            this.radioGroupTrackingOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.radioGroupTrackingOptions.Location = new System.Drawing.Point(18, 364);
            this.radioGroupTrackingOptions.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.radioGroupTrackingOptions.MaximumSize = new System.Drawing.Size(0, 34);
            this.radioGroupTrackingOptions.Name = "radioGroupTrackingOptions";
            this.radioGroupTrackingOptions.Properties.Appearance.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.radioGroupTrackingOptions.Properties.Appearance.Options.UseFont = true;
            this.radioGroupTrackingOptions.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.radioGroupTrackingOptions.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(true, "Overall"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(false, "Individual")});
            this.radioGroupTrackingOptions.Properties.ItemsLayout = DevExpress.XtraEditors.RadioGroupItemsLayout.Flow;
            this.radioGroupTrackingOptions.Size = new System.Drawing.Size(311, 34);
            this.radioGroupTrackingOptions.StyleController = this.layoutControlRoot;
            this.radioGroupTrackingOptions.TabIndex = 7;
            this.radioGroupTrackingOptions.SelectedIndexChanged += new System.EventHandler(this.radioGroupTrackingOptions_SelectedIndexChanged);
            // 
            // cboMergeFields
            // 
            this.cboMergeFields.EditValue = "Select Merge Field";
            this.cboMergeFields.Location = new System.Drawing.Point(24, 413);
            this.cboMergeFields.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cboMergeFields.Name = "cboMergeFields";
            this.cboMergeFields.Properties.AllowMouseWheel = false;
            this.cboMergeFields.Properties.Appearance.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.cboMergeFields.Properties.Appearance.Options.UseFont = true;
            editorButtonImageOptions3.Image = global::RenvaZo.Properties.Resources.arrow_down_white;
            this.cboMergeFields.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph, "", -1, true, true, false, editorButtonImageOptions3, new DevExpress.Utils.KeyShortcut(System.Windows.Forms.Keys.None), serializableAppearanceObject1, serializableAppearanceObject2, serializableAppearanceObject3, serializableAppearanceObject4, "", null, null, DevExpress.Utils.ToolTipAnchor.Default)});
            this.cboMergeFields.Properties.Columns.AddRange(new DevExpress.XtraEditors.Controls.LookUpColumnInfo[] {
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("FieldName", "Field Name", 20, DevExpress.Utils.FormatType.None, "", false, DevExpress.Utils.HorzAlignment.Default, DevExpress.Data.ColumnSortOrder.None, DevExpress.Utils.DefaultBoolean.Default),
            new DevExpress.XtraEditors.Controls.LookUpColumnInfo("FieldLabel", "Field Label", 20, DevExpress.Utils.FormatType.None, "", true, DevExpress.Utils.HorzAlignment.Default, DevExpress.Data.ColumnSortOrder.Ascending, DevExpress.Utils.DefaultBoolean.Default)});
            this.cboMergeFields.Properties.DisplayMember = "FieldLabel";
            this.cboMergeFields.Properties.DropDownRows = 3;
            this.cboMergeFields.Properties.NullText = "";
            this.cboMergeFields.Properties.PopupSizeable = false;
            this.cboMergeFields.Properties.ValueMember = "FieldName";
            this.cboMergeFields.Size = new System.Drawing.Size(275, 26);
            this.cboMergeFields.StyleController = this.layoutControlRoot;
            this.cboMergeFields.TabIndex = 18;
            // 
            // layoutControlItemImportedHTMLWarning
            // 
            this.layoutControlItemImportedHTMLWarning.AppearanceItemCaption.Options.UseTextOptions = true;
            this.layoutControlItemImportedHTMLWarning.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.layoutControlItemImportedHTMLWarning.Control = this.lblImportedHTMLWarning;
            this.layoutControlItemImportedHTMLWarning.Location = new System.Drawing.Point(0, 358);
            this.layoutControlItemImportedHTMLWarning.MaxSize = new System.Drawing.Size(300, 461);
            this.layoutControlItemImportedHTMLWarning.MinSize = new System.Drawing.Size(22, 91);
            this.layoutControlItemImportedHTMLWarning.Name = "layoutControlItemImportedHTMLWarning";
            this.layoutControlItemImportedHTMLWarning.Size = new System.Drawing.Size(453, 79);
            this.layoutControlItemImportedHTMLWarning.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItemImportedHTMLWarning.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemImportedHTMLWarning.TextVisible = false;
            this.layoutControlItemImportedHTMLWarning.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 15F);
            this.layoutControlGroup1.AppearanceItemCaption.Options.UseFont = true;
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.tabbedControlGroup1});
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.layoutControlGroup1.Size = new System.Drawing.Size(346, 906);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // tabbedControlGroup1
            // 
            this.tabbedControlGroup1.CustomizationFormText = "tabbedControlGroup1";
            this.tabbedControlGroup1.Location = new System.Drawing.Point(0, 0);
            this.tabbedControlGroup1.Name = "tabbedControlGroup1";
            this.tabbedControlGroup1.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.tabbedControlGroup1.SelectedTabPage = this.layoutControlGroupHome;
            this.tabbedControlGroup1.Size = new System.Drawing.Size(346, 906);
            this.tabbedControlGroup1.Spacing = new DevExpress.XtraLayout.Utils.Padding(2, -2, 2, -2);
            this.tabbedControlGroup1.TabPages.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlGroupHome,
            this.layoutControlGroupSettings});
            // 
            // layoutControlGroupHome
            // 
            this.layoutControlGroupHome.CustomizationFormText = "Tab1";
            this.layoutControlGroupHome.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlGroupHomeGroup,
            this.layoutControlGroupEmails});
            this.layoutControlGroupHome.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroupHome.Name = "layoutControlGroupHome";
            this.layoutControlGroupHome.OptionsItemText.TextToControlDistance = 3;
            this.layoutControlGroupHome.Size = new System.Drawing.Size(341, 878);
            this.layoutControlGroupHome.Text = "Home";
            // 
            // layoutControlGroupHomeGroup
            // 
            this.layoutControlGroupHomeGroup.AppearanceGroup.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.layoutControlGroupHomeGroup.AppearanceGroup.Font = new System.Drawing.Font("Segoe UI", 10.5F);
            this.layoutControlGroupHomeGroup.AppearanceGroup.Options.UseBorderColor = true;
            this.layoutControlGroupHomeGroup.AppearanceGroup.Options.UseFont = true;
            buttonImageOptions1.ImageIndex = 18;
            this.layoutControlGroupHomeGroup.CustomHeaderButtons.AddRange(new DevExpress.XtraEditors.ButtonPanel.IBaseButton[] {
            new DevExpress.XtraEditors.ButtonsPanelControl.GroupBoxButton("Button", false, buttonImageOptions1, DevExpress.XtraBars.Docking2010.ButtonStyle.PushButton, "", -1, true, null, true, false, true, null, -1)});
            this.layoutControlGroupHomeGroup.GroupStyle = DevExpress.Utils.GroupStyle.Light;
            this.layoutControlGroupHomeGroup.HeaderButtonsLocation = DevExpress.Utils.GroupElementLocation.BeforeText;
            this.layoutControlGroupHomeGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.simpleLabelItemTestEmailAlert,
            this.simpleLabelItemListTooLargeAlert,
            this.layoutControlGroupMergeFields,
            this.simpleLabelItemUploadedCSV,
            this.layoutControlGroupTrackingOptions,
            this.layoutControlItemSendTest,
            this.layoutControlItemUploadCSV,
            this.emptySpaceItemUploadCSVTopBorder});
            this.layoutControlGroupHomeGroup.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroupHomeGroup.Name = "layoutControlGroupHomeGroup";
            this.layoutControlGroupHomeGroup.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.layoutControlGroupHomeGroup.Size = new System.Drawing.Size(341, 534);
            this.layoutControlGroupHomeGroup.Spacing = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.layoutControlGroupHomeGroup.Text = "Home";
            // 
            // simpleLabelItemTestEmailAlert
            // 
            this.simpleLabelItemTestEmailAlert.AllowHotTrack = false;
            this.simpleLabelItemTestEmailAlert.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 10.5F);
            this.simpleLabelItemTestEmailAlert.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItemTestEmailAlert.AppearanceItemCaption.Options.UseTextOptions = true;
            this.simpleLabelItemTestEmailAlert.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.simpleLabelItemTestEmailAlert.ImageOptions.ImageIndex = 13;
            this.simpleLabelItemTestEmailAlert.ImageOptions.ImageToTextDistance = 14;
            this.simpleLabelItemTestEmailAlert.Location = new System.Drawing.Point(0, 0);
            this.simpleLabelItemTestEmailAlert.MaxSize = new System.Drawing.Size(403, 57);
            this.simpleLabelItemTestEmailAlert.MinSize = new System.Drawing.Size(200, 57);
            this.simpleLabelItemTestEmailAlert.Name = "simpleLabelItemTestEmailAlert";
            this.simpleLabelItemTestEmailAlert.Padding = new DevExpress.XtraLayout.Utils.Padding(12, 5, 2, 2);
            this.simpleLabelItemTestEmailAlert.Size = new System.Drawing.Size(339, 57);
            this.simpleLabelItemTestEmailAlert.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.simpleLabelItemTestEmailAlert.Text = "A test email has been sent to you";
            this.simpleLabelItemTestEmailAlert.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.simpleLabelItemTestEmailAlert.TextSize = new System.Drawing.Size(300, 57);
            this.simpleLabelItemTestEmailAlert.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // simpleLabelItemListTooLargeAlert
            // 
            this.simpleLabelItemListTooLargeAlert.AllowHotTrack = false;
            this.simpleLabelItemListTooLargeAlert.AllowHtmlStringInCaption = true;
            this.simpleLabelItemListTooLargeAlert.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 10.5F);
            this.simpleLabelItemListTooLargeAlert.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItemListTooLargeAlert.AppearanceItemCaption.Options.UseTextOptions = true;
            this.simpleLabelItemListTooLargeAlert.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.simpleLabelItemListTooLargeAlert.ImageOptions.ImageIndex = 10;
            this.simpleLabelItemListTooLargeAlert.ImageOptions.ImageToTextDistance = 14;
            this.simpleLabelItemListTooLargeAlert.Location = new System.Drawing.Point(0, 57);
            this.simpleLabelItemListTooLargeAlert.MaxSize = new System.Drawing.Size(600, 135);
            this.simpleLabelItemListTooLargeAlert.MinSize = new System.Drawing.Size(200, 135);
            this.simpleLabelItemListTooLargeAlert.Name = "simpleLabelItemListTooLargeAlert";
            this.simpleLabelItemListTooLargeAlert.Padding = new DevExpress.XtraLayout.Utils.Padding(12, 5, 2, 2);
            this.simpleLabelItemListTooLargeAlert.Size = new System.Drawing.Size(339, 135);
            this.simpleLabelItemListTooLargeAlert.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.simpleLabelItemListTooLargeAlert.Text = "Your list is too large to count on client. Please turn off count on the <i>Settin" +
    "gs</i> page and contact your account managers for more info.";
            this.simpleLabelItemListTooLargeAlert.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.simpleLabelItemListTooLargeAlert.TextSize = new System.Drawing.Size(300, 135);
            this.simpleLabelItemListTooLargeAlert.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlGroupMergeFields
            // 
            this.layoutControlGroupMergeFields.AppearanceGroup.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.layoutControlGroupMergeFields.AppearanceGroup.GradientMode = System.Drawing.Drawing2D.LinearGradientMode.BackwardDiagonal;
            this.layoutControlGroupMergeFields.AppearanceGroup.Options.UseFont = true;
            this.layoutControlGroupMergeFields.CaptionImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroupMergeFields.CaptionImageOptions.ImageIndex = 7;
            this.layoutControlGroupMergeFields.CaptionImageOptions.Padding = new DevExpress.XtraLayout.Utils.Padding(1, 11, 6, 2);
            buttonImageOptions2.ImageIndex = 4;
            buttonImageOptions3.ImageIndex = 5;
            this.layoutControlGroupMergeFields.CustomHeaderButtons.AddRange(new DevExpress.XtraEditors.ButtonPanel.IBaseButton[] {
            new DevExpress.XtraEditors.ButtonsPanelControl.GroupBoxButton("Button", false, buttonImageOptions2, DevExpress.XtraBars.Docking2010.ButtonStyle.PushButton, "", -1, true, null, true, false, true, null, -1),
            new DevExpress.XtraEditors.ButtonsPanelControl.GroupBoxButton("Button", false, buttonImageOptions3, DevExpress.XtraBars.Docking2010.ButtonStyle.PushButton, "", -1, true, null, true, false, false, null, -1)});
            this.layoutControlGroupMergeFields.Expanded = false;
            this.layoutControlGroupMergeFields.ExpandOnDoubleClick = true;
            this.layoutControlGroupMergeFields.HeaderButtonsLocation = DevExpress.Utils.GroupElementLocation.BeforeText;
            this.layoutControlGroupMergeFields.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItemMergeFields,
            this.simpleLabelItemMergeFieldCopied,
            this.simpleLabelItemMergeFieldInstructions});
            this.layoutControlGroupMergeFields.Location = new System.Drawing.Point(0, 354);
            this.layoutControlGroupMergeFields.Name = "layoutControlGroupMergeFields";
            this.layoutControlGroupMergeFields.Size = new System.Drawing.Size(339, 38);
            this.layoutControlGroupMergeFields.Text = "Merge Fields";
            this.layoutControlGroupMergeFields.CustomButtonClick += new DevExpress.XtraBars.Docking2010.BaseButtonEventHandler(this.layoutControlGroupMergeFields_CustomButtonClick);
            // 
            // layoutControlItemMergeFields
            // 
            this.layoutControlItemMergeFields.Control = this.cboMergeFields;
            this.layoutControlItemMergeFields.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemMergeFields.MaxSize = new System.Drawing.Size(0, 44);
            this.layoutControlItemMergeFields.MinSize = new System.Drawing.Size(90, 44);
            this.layoutControlItemMergeFields.Name = "layoutControlItemMergeFields";
            this.layoutControlItemMergeFields.Padding = new DevExpress.XtraLayout.Utils.Padding(20, 20, 7, 2);
            this.layoutControlItemMergeFields.Size = new System.Drawing.Size(315, 44);
            this.layoutControlItemMergeFields.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItemMergeFields.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemMergeFields.TextVisible = false;
            // 
            // simpleLabelItemMergeFieldCopied
            // 
            this.simpleLabelItemMergeFieldCopied.AllowHotTrack = false;
            this.simpleLabelItemMergeFieldCopied.AllowHtmlStringInCaption = true;
            this.simpleLabelItemMergeFieldCopied.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 10.5F);
            this.simpleLabelItemMergeFieldCopied.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItemMergeFieldCopied.AppearanceItemCaption.Options.UseTextOptions = true;
            this.simpleLabelItemMergeFieldCopied.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.simpleLabelItemMergeFieldCopied.ImageOptions.ImageIndex = 11;
            this.simpleLabelItemMergeFieldCopied.ImageOptions.ImageToTextDistance = 14;
            this.simpleLabelItemMergeFieldCopied.Location = new System.Drawing.Point(0, 44);
            this.simpleLabelItemMergeFieldCopied.MaxSize = new System.Drawing.Size(400, 57);
            this.simpleLabelItemMergeFieldCopied.MinSize = new System.Drawing.Size(200, 57);
            this.simpleLabelItemMergeFieldCopied.Name = "simpleLabelItemMergeFieldCopied";
            this.simpleLabelItemMergeFieldCopied.Padding = new DevExpress.XtraLayout.Utils.Padding(20, 2, 2, 2);
            this.simpleLabelItemMergeFieldCopied.Size = new System.Drawing.Size(315, 57);
            this.simpleLabelItemMergeFieldCopied.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.simpleLabelItemMergeFieldCopied.Text = "<backcolor=#e1f2ff><b>  {{firstname}} copied.</b>  </backcolor>";
            this.simpleLabelItemMergeFieldCopied.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.simpleLabelItemMergeFieldCopied.TextSize = new System.Drawing.Size(300, 231);
            this.simpleLabelItemMergeFieldCopied.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // simpleLabelItemMergeFieldInstructions
            // 
            this.simpleLabelItemMergeFieldInstructions.AllowHotTrack = false;
            this.simpleLabelItemMergeFieldInstructions.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 10.5F);
            this.simpleLabelItemMergeFieldInstructions.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItemMergeFieldInstructions.AppearanceItemCaption.Options.UseTextOptions = true;
            this.simpleLabelItemMergeFieldInstructions.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.simpleLabelItemMergeFieldInstructions.Location = new System.Drawing.Point(0, 101);
            this.simpleLabelItemMergeFieldInstructions.MaxSize = new System.Drawing.Size(0, 75);
            this.simpleLabelItemMergeFieldInstructions.MinSize = new System.Drawing.Size(200, 37);
            this.simpleLabelItemMergeFieldInstructions.Name = "simpleLabelItemMergeFieldInstructions";
            this.simpleLabelItemMergeFieldInstructions.Padding = new DevExpress.XtraLayout.Utils.Padding(20, 20, 2, 2);
            this.simpleLabelItemMergeFieldInstructions.Size = new System.Drawing.Size(315, 72);
            this.simpleLabelItemMergeFieldInstructions.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.simpleLabelItemMergeFieldInstructions.Text = "Paste to subject line or plain text email body";
            this.simpleLabelItemMergeFieldInstructions.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.simpleLabelItemMergeFieldInstructions.TextSize = new System.Drawing.Size(300, 231);
            this.simpleLabelItemMergeFieldInstructions.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // simpleLabelItemUploadedCSV
            // 
            this.simpleLabelItemUploadedCSV.AllowHotTrack = false;
            this.simpleLabelItemUploadedCSV.AllowHtmlStringInCaption = true;
            this.simpleLabelItemUploadedCSV.AppearanceItemCaption.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            this.simpleLabelItemUploadedCSV.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.simpleLabelItemUploadedCSV.AppearanceItemCaption.Options.UseBackColor = true;
            this.simpleLabelItemUploadedCSV.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItemUploadedCSV.AppearanceItemCaption.Options.UseTextOptions = true;
            this.simpleLabelItemUploadedCSV.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.simpleLabelItemUploadedCSV.ImageOptions.Alignment = System.Drawing.ContentAlignment.MiddleRight;
            this.simpleLabelItemUploadedCSV.ImageOptions.ImageIndex = 14;
            this.simpleLabelItemUploadedCSV.Location = new System.Drawing.Point(0, 392);
            this.simpleLabelItemUploadedCSV.MaxSize = new System.Drawing.Size(0, 115);
            this.simpleLabelItemUploadedCSV.MinSize = new System.Drawing.Size(200, 37);
            this.simpleLabelItemUploadedCSV.Name = "simpleLabelItemUploadedCSV";
            this.simpleLabelItemUploadedCSV.Padding = new DevExpress.XtraLayout.Utils.Padding(15, 10, 2, 2);
            this.simpleLabelItemUploadedCSV.Size = new System.Drawing.Size(339, 115);
            this.simpleLabelItemUploadedCSV.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.simpleLabelItemUploadedCSV.Text = "Uploaded: <b>{}</b>";
            this.simpleLabelItemUploadedCSV.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.simpleLabelItemUploadedCSV.TextSize = new System.Drawing.Size(300, 115);
            this.simpleLabelItemUploadedCSV.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlGroupTrackingOptions
            // 
            this.layoutControlGroupTrackingOptions.AppearanceGroup.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.layoutControlGroupTrackingOptions.AppearanceGroup.Options.UseFont = true;
            this.layoutControlGroupTrackingOptions.CaptionImageOptions.ImageIndex = 8;
            this.layoutControlGroupTrackingOptions.CaptionImageOptions.Padding = new DevExpress.XtraLayout.Utils.Padding(1, 11, 6, 2);
            buttonImageOptions4.ImageIndex = 4;
            buttonImageOptions5.ImageIndex = 5;
            this.layoutControlGroupTrackingOptions.CustomHeaderButtons.AddRange(new DevExpress.XtraEditors.ButtonPanel.IBaseButton[] {
            new DevExpress.XtraEditors.ButtonsPanelControl.GroupBoxButton("Button", false, buttonImageOptions4, DevExpress.XtraBars.Docking2010.ButtonStyle.PushButton, "", -1, true, null, true, false, true, null, -1),
            new DevExpress.XtraEditors.ButtonsPanelControl.GroupBoxButton("Button", false, buttonImageOptions5, DevExpress.XtraBars.Docking2010.ButtonStyle.PushButton, "", -1, true, null, true, false, false, null, -1)});
            this.layoutControlGroupTrackingOptions.ExpandOnDoubleClick = true;
            this.layoutControlGroupTrackingOptions.GroupStyle = DevExpress.Utils.GroupStyle.Title;
            this.layoutControlGroupTrackingOptions.HeaderButtonsLocation = DevExpress.Utils.GroupElementLocation.BeforeText;
            this.layoutControlGroupTrackingOptions.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItemTrackingOptions});
            this.layoutControlGroupTrackingOptions.Location = new System.Drawing.Point(0, 274);
            this.layoutControlGroupTrackingOptions.Name = "layoutControlGroupTrackingOptions";
            this.layoutControlGroupTrackingOptions.Padding = new DevExpress.XtraLayout.Utils.Padding(10, 10, 0, 0);
            this.layoutControlGroupTrackingOptions.Size = new System.Drawing.Size(339, 80);
            this.layoutControlGroupTrackingOptions.Text = "Tracking Options";
            // 
            // layoutControlItemTrackingOptions
            // 
            this.layoutControlItemTrackingOptions.ContentVertAlignment = DevExpress.Utils.VertAlignment.Center;
            this.layoutControlItemTrackingOptions.Control = this.radioGroupTrackingOptions;
            this.layoutControlItemTrackingOptions.HighlightFocusedItem = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlItemTrackingOptions.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemTrackingOptions.MaxSize = new System.Drawing.Size(0, 46);
            this.layoutControlItemTrackingOptions.MinSize = new System.Drawing.Size(54, 46);
            this.layoutControlItemTrackingOptions.Name = "layoutControlItemTrackingOptions";
            this.layoutControlItemTrackingOptions.Size = new System.Drawing.Size(315, 46);
            this.layoutControlItemTrackingOptions.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItemTrackingOptions.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemTrackingOptions.TextVisible = false;
            // 
            // layoutControlItemSendTest
            // 
            this.layoutControlItemSendTest.Control = this.hyperlinkLabelControlSendTest;
            this.layoutControlItemSendTest.HighlightFocusedItem = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlItemSendTest.ImageOptions.Alignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.layoutControlItemSendTest.ImageOptions.ImageIndex = 3;
            this.layoutControlItemSendTest.Location = new System.Drawing.Point(0, 192);
            this.layoutControlItemSendTest.MaxSize = new System.Drawing.Size(300, 36);
            this.layoutControlItemSendTest.MinSize = new System.Drawing.Size(258, 36);
            this.layoutControlItemSendTest.Name = "layoutControlItemSendTest";
            this.layoutControlItemSendTest.Padding = new DevExpress.XtraLayout.Utils.Padding(22, 2, 0, 0);
            this.layoutControlItemSendTest.Size = new System.Drawing.Size(339, 36);
            this.layoutControlItemSendTest.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItemSendTest.Text = " ";
            this.layoutControlItemSendTest.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.layoutControlItemSendTest.TextSize = new System.Drawing.Size(0, 41);
            this.layoutControlItemSendTest.TextToControlDistance = 23;
            // 
            // layoutControlItemUploadCSV
            // 
            this.layoutControlItemUploadCSV.Control = this.hyperlinkLabelControlUploadCSV;
            this.layoutControlItemUploadCSV.HighlightFocusedItem = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlItemUploadCSV.ImageOptions.Alignment = System.Drawing.ContentAlignment.MiddleCenter;
            this.layoutControlItemUploadCSV.ImageOptions.ImageIndex = 9;
            this.layoutControlItemUploadCSV.Location = new System.Drawing.Point(0, 238);
            this.layoutControlItemUploadCSV.MaxSize = new System.Drawing.Size(300, 36);
            this.layoutControlItemUploadCSV.MinSize = new System.Drawing.Size(155, 36);
            this.layoutControlItemUploadCSV.Name = "layoutControlItemUploadCSV";
            this.layoutControlItemUploadCSV.Padding = new DevExpress.XtraLayout.Utils.Padding(22, 2, 0, 0);
            this.layoutControlItemUploadCSV.Size = new System.Drawing.Size(339, 36);
            this.layoutControlItemUploadCSV.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItemUploadCSV.Tag = "";
            this.layoutControlItemUploadCSV.Text = " ";
            this.layoutControlItemUploadCSV.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.layoutControlItemUploadCSV.TextSize = new System.Drawing.Size(0, 41);
            this.layoutControlItemUploadCSV.TextToControlDistance = 23;
            // 
            // emptySpaceItemUploadCSVTopBorder
            // 
            this.emptySpaceItemUploadCSVTopBorder.AllowHotTrack = false;
            this.emptySpaceItemUploadCSVTopBorder.AppearanceItemCaption.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.emptySpaceItemUploadCSVTopBorder.AppearanceItemCaption.Options.UseBackColor = true;
            this.emptySpaceItemUploadCSVTopBorder.Location = new System.Drawing.Point(0, 228);
            this.emptySpaceItemUploadCSVTopBorder.MaxSize = new System.Drawing.Size(0, 10);
            this.emptySpaceItemUploadCSVTopBorder.MinSize = new System.Drawing.Size(1, 1);
            this.emptySpaceItemUploadCSVTopBorder.Name = "emptySpaceItemUploadCSVTopBorder";
            this.emptySpaceItemUploadCSVTopBorder.Size = new System.Drawing.Size(339, 10);
            this.emptySpaceItemUploadCSVTopBorder.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItemUploadCSVTopBorder.Tag = "Space in Text property so we can use borders";
            this.emptySpaceItemUploadCSVTopBorder.Text = " ";
            this.emptySpaceItemUploadCSVTopBorder.TextSize = new System.Drawing.Size(0, 0);
            this.emptySpaceItemUploadCSVTopBorder.TextVisible = true;
            // 
            // layoutControlGroupEmails
            // 
            this.layoutControlGroupEmails.AppearanceGroup.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.layoutControlGroupEmails.AppearanceGroup.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.layoutControlGroupEmails.AppearanceGroup.Options.UseBorderColor = true;
            this.layoutControlGroupEmails.AppearanceGroup.Options.UseFont = true;
            this.layoutControlGroupEmails.HeaderButtonsLocation = DevExpress.Utils.GroupElementLocation.BeforeText;
            this.layoutControlGroupEmails.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItemSearch,
            this.layoutControlItemCreatedBy,
            this.emptySpaceItemTemplates,
            this.layoutControlItemImportHTMLButton});
            this.layoutControlGroupEmails.Location = new System.Drawing.Point(0, 534);
            this.layoutControlGroupEmails.Name = "layoutControlGroupEmails";
            this.layoutControlGroupEmails.Size = new System.Drawing.Size(341, 344);
            this.layoutControlGroupEmails.Text = "Emails";
            this.layoutControlGroupEmails.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // layoutControlItemSearch
            // 
            this.layoutControlItemSearch.Control = this.searchControl1;
            this.layoutControlItemSearch.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItemSearch.Name = "layoutControlItemSearch";
            this.layoutControlItemSearch.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 2, 5);
            this.layoutControlItemSearch.Size = new System.Drawing.Size(317, 33);
            this.layoutControlItemSearch.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemSearch.TextVisible = false;
            // 
            // layoutControlItemCreatedBy
            // 
            this.layoutControlItemCreatedBy.ContentHorzAlignment = DevExpress.Utils.HorzAlignment.Near;
            this.layoutControlItemCreatedBy.ContentVertAlignment = DevExpress.Utils.VertAlignment.Center;
            this.layoutControlItemCreatedBy.Control = this.cboCreatedBy;
            this.layoutControlItemCreatedBy.Location = new System.Drawing.Point(0, 33);
            this.layoutControlItemCreatedBy.Name = "layoutControlItemCreatedBy";
            this.layoutControlItemCreatedBy.Size = new System.Drawing.Size(273, 42);
            this.layoutControlItemCreatedBy.Tag = "If SizeConstrainstsType = Custom: Max: 0, 128; Min: 111, 15; Size: 275, 42";
            this.layoutControlItemCreatedBy.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemCreatedBy.TextVisible = false;
            // 
            // emptySpaceItemTemplates
            // 
            this.emptySpaceItemTemplates.AllowHotTrack = false;
            this.emptySpaceItemTemplates.Location = new System.Drawing.Point(0, 75);
            this.emptySpaceItemTemplates.Name = "emptySpaceItemTemplates";
            this.emptySpaceItemTemplates.Size = new System.Drawing.Size(317, 220);
            this.emptySpaceItemTemplates.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItemImportHTMLButton
            // 
            this.layoutControlItemImportHTMLButton.Control = this.simpleButtonImportHTML;
            this.layoutControlItemImportHTMLButton.Location = new System.Drawing.Point(273, 33);
            this.layoutControlItemImportHTMLButton.Name = "layoutControlItemImportHTMLButton";
            this.layoutControlItemImportHTMLButton.Size = new System.Drawing.Size(44, 42);
            this.layoutControlItemImportHTMLButton.Tag = "If SizeConstrainstsType = Custom: Max: 44, 42; Min: 22, 21; Size: 42, 42";
            this.layoutControlItemImportHTMLButton.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemImportHTMLButton.TextVisible = false;
            // 
            // layoutControlGroupSettings
            // 
            this.layoutControlGroupSettings.AppearanceGroup.Font = new System.Drawing.Font("Segoe UI", 14.25F);
            this.layoutControlGroupSettings.AppearanceGroup.Options.UseFont = true;
            this.layoutControlGroupSettings.CustomizationFormText = "Tab2";
            this.layoutControlGroupSettings.GroupStyle = DevExpress.Utils.GroupStyle.Light;
            this.layoutControlGroupSettings.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlGroupSettingsGroup});
            this.layoutControlGroupSettings.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroupSettings.Name = "layoutControlGroupSettings";
            this.layoutControlGroupSettings.OptionsItemText.TextToControlDistance = 3;
            this.layoutControlGroupSettings.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.layoutControlGroupSettings.Size = new System.Drawing.Size(341, 878);
            this.layoutControlGroupSettings.Spacing = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.layoutControlGroupSettings.Text = "Settings";
            // 
            // layoutControlGroupSettingsGroup
            // 
            this.layoutControlGroupSettingsGroup.AppearanceGroup.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(225)))), ((int)(((byte)(225)))));
            this.layoutControlGroupSettingsGroup.AppearanceGroup.Font = new System.Drawing.Font("Segoe UI", 10.5F);
            this.layoutControlGroupSettingsGroup.AppearanceGroup.Options.UseBorderColor = true;
            this.layoutControlGroupSettingsGroup.AppearanceGroup.Options.UseFont = true;
            buttonImageOptions6.ImageIndex = 6;
            buttonImageOptions6.SvgImageSize = new System.Drawing.Size(20, 20);
            this.layoutControlGroupSettingsGroup.CustomHeaderButtons.AddRange(new DevExpress.XtraEditors.ButtonPanel.IBaseButton[] {
            new DevExpress.XtraEditors.ButtonsPanelControl.GroupBoxButton("Home", false, buttonImageOptions6, DevExpress.XtraBars.Docking2010.ButtonStyle.PushButton, "", -1, true, null, true, false, true, null, -1)});
            this.layoutControlGroupSettingsGroup.HeaderButtonsLocation = DevExpress.Utils.GroupElementLocation.BeforeText;
            this.layoutControlGroupSettingsGroup.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.simpleLabelItemTracking,
            this.layoutControlItemEmailOpens,
            this.simpleLabelItemEmailOpens,
            this.layoutControlItemLinkClicks,
            this.simpleLabelItemCounting,
            this.simpleLabelItemLinkClicks,
            this.simpleSeparator2,
            this.layoutControlItemCountRecipients,
            this.simpleSeparatorCountingTop,
            this.emptySpaceItemSettingsBottom,
            this.layoutControlItemLogOut,
            this.simpleSeparatorCountRecipientsBottom});
            this.layoutControlGroupSettingsGroup.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroupSettingsGroup.Name = "layoutControlGroupSettingsGroup";
            this.layoutControlGroupSettingsGroup.Size = new System.Drawing.Size(341, 878);
            this.layoutControlGroupSettingsGroup.Text = "Home -> Settings";
            // 
            // simpleLabelItemTracking
            // 
            this.simpleLabelItemTracking.AllowHotTrack = false;
            this.simpleLabelItemTracking.AppearanceItemCaption.Font = new System.Drawing.Font("Lato", 12F, System.Drawing.FontStyle.Bold);
            this.simpleLabelItemTracking.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItemTracking.AppearanceItemCaption.Options.UseTextOptions = true;
            this.simpleLabelItemTracking.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.simpleLabelItemTracking.Location = new System.Drawing.Point(0, 0);
            this.simpleLabelItemTracking.MaxSize = new System.Drawing.Size(0, 115);
            this.simpleLabelItemTracking.MinSize = new System.Drawing.Size(200, 57);
            this.simpleLabelItemTracking.Name = "simpleLabelItemTracking";
            this.simpleLabelItemTracking.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 26, 2);
            this.simpleLabelItemTracking.Size = new System.Drawing.Size(317, 69);
            this.simpleLabelItemTracking.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.simpleLabelItemTracking.Text = "Tracking";
            this.simpleLabelItemTracking.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.simpleLabelItemTracking.TextSize = new System.Drawing.Size(325, 57);
            // 
            // layoutControlItemEmailOpens
            // 
            this.layoutControlItemEmailOpens.Control = this.chkEmailOpens;
            this.layoutControlItemEmailOpens.Location = new System.Drawing.Point(0, 69);
            this.layoutControlItemEmailOpens.MaxSize = new System.Drawing.Size(0, 62);
            this.layoutControlItemEmailOpens.MinSize = new System.Drawing.Size(137, 62);
            this.layoutControlItemEmailOpens.Name = "layoutControlItemEmailOpens";
            this.layoutControlItemEmailOpens.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 26, 2);
            this.layoutControlItemEmailOpens.Size = new System.Drawing.Size(317, 62);
            this.layoutControlItemEmailOpens.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItemEmailOpens.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemEmailOpens.TextVisible = false;
            // 
            // simpleLabelItemEmailOpens
            // 
            this.simpleLabelItemEmailOpens.AllowHotTrack = false;
            this.simpleLabelItemEmailOpens.AppearanceItemCaption.Font = new System.Drawing.Font("Lato", 10.25F);
            this.simpleLabelItemEmailOpens.AppearanceItemCaption.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
            this.simpleLabelItemEmailOpens.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItemEmailOpens.AppearanceItemCaption.Options.UseForeColor = true;
            this.simpleLabelItemEmailOpens.AppearanceItemCaption.Options.UseTextOptions = true;
            this.simpleLabelItemEmailOpens.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.simpleLabelItemEmailOpens.Location = new System.Drawing.Point(0, 131);
            this.simpleLabelItemEmailOpens.MaxSize = new System.Drawing.Size(0, 115);
            this.simpleLabelItemEmailOpens.MinSize = new System.Drawing.Size(200, 34);
            this.simpleLabelItemEmailOpens.Name = "simpleLabelItemEmailOpens";
            this.simpleLabelItemEmailOpens.Padding = new DevExpress.XtraLayout.Utils.Padding(20, 2, 0, 0);
            this.simpleLabelItemEmailOpens.Size = new System.Drawing.Size(317, 42);
            this.simpleLabelItemEmailOpens.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.simpleLabelItemEmailOpens.Text = "Track when a recipient opens an email";
            this.simpleLabelItemEmailOpens.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.simpleLabelItemEmailOpens.TextSize = new System.Drawing.Size(300, 34);
            // 
            // layoutControlItemLinkClicks
            // 
            this.layoutControlItemLinkClicks.Control = this.chkLinkClicks;
            this.layoutControlItemLinkClicks.Location = new System.Drawing.Point(0, 173);
            this.layoutControlItemLinkClicks.Name = "layoutControlItemLinkClicks";
            this.layoutControlItemLinkClicks.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 6, 2);
            this.layoutControlItemLinkClicks.Size = new System.Drawing.Size(317, 30);
            this.layoutControlItemLinkClicks.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemLinkClicks.TextVisible = false;
            // 
            // simpleLabelItemCounting
            // 
            this.simpleLabelItemCounting.AllowHotTrack = false;
            this.simpleLabelItemCounting.AppearanceItemCaption.Font = new System.Drawing.Font("Lato", 12F, System.Drawing.FontStyle.Bold);
            this.simpleLabelItemCounting.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItemCounting.AppearanceItemCaption.Options.UseTextOptions = true;
            this.simpleLabelItemCounting.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.simpleLabelItemCounting.Location = new System.Drawing.Point(0, 276);
            this.simpleLabelItemCounting.MaxSize = new System.Drawing.Size(0, 115);
            this.simpleLabelItemCounting.MinSize = new System.Drawing.Size(300, 55);
            this.simpleLabelItemCounting.Name = "simpleLabelItemCounting";
            this.simpleLabelItemCounting.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 6, 11);
            this.simpleLabelItemCounting.Size = new System.Drawing.Size(317, 69);
            this.simpleLabelItemCounting.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.simpleLabelItemCounting.Text = "Counting";
            this.simpleLabelItemCounting.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.simpleLabelItemCounting.TextSize = new System.Drawing.Size(300, 115);
            // 
            // simpleLabelItemLinkClicks
            // 
            this.simpleLabelItemLinkClicks.AllowHotTrack = false;
            this.simpleLabelItemLinkClicks.AppearanceItemCaption.Font = new System.Drawing.Font("Lato", 10.25F);
            this.simpleLabelItemLinkClicks.AppearanceItemCaption.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
            this.simpleLabelItemLinkClicks.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItemLinkClicks.AppearanceItemCaption.Options.UseForeColor = true;
            this.simpleLabelItemLinkClicks.AppearanceItemCaption.Options.UseTextOptions = true;
            this.simpleLabelItemLinkClicks.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.simpleLabelItemLinkClicks.Location = new System.Drawing.Point(0, 203);
            this.simpleLabelItemLinkClicks.MaxSize = new System.Drawing.Size(0, 115);
            this.simpleLabelItemLinkClicks.MinSize = new System.Drawing.Size(200, 57);
            this.simpleLabelItemLinkClicks.Name = "simpleLabelItemLinkClicks";
            this.simpleLabelItemLinkClicks.Padding = new DevExpress.XtraLayout.Utils.Padding(20, 2, 3, 23);
            this.simpleLabelItemLinkClicks.Size = new System.Drawing.Size(317, 72);
            this.simpleLabelItemLinkClicks.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.simpleLabelItemLinkClicks.Text = "Track when a recipient clicks a link";
            this.simpleLabelItemLinkClicks.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.simpleLabelItemLinkClicks.TextSize = new System.Drawing.Size(300, 115);
            // 
            // simpleSeparator2
            // 
            this.simpleSeparator2.AllowHotTrack = false;
            this.simpleSeparator2.Location = new System.Drawing.Point(0, 507);
            this.simpleSeparator2.Name = "simpleSeparator2";
            this.simpleSeparator2.Size = new System.Drawing.Size(317, 1);
            this.simpleSeparator2.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            // 
            // layoutControlItemCountRecipients
            // 
            this.layoutControlItemCountRecipients.Control = this.chkCountRecipients;
            this.layoutControlItemCountRecipients.Location = new System.Drawing.Point(0, 345);
            this.layoutControlItemCountRecipients.MaxSize = new System.Drawing.Size(0, 115);
            this.layoutControlItemCountRecipients.MinSize = new System.Drawing.Size(173, 46);
            this.layoutControlItemCountRecipients.Name = "layoutControlItemCountRecipients";
            this.layoutControlItemCountRecipients.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 0, 18);
            this.layoutControlItemCountRecipients.Size = new System.Drawing.Size(317, 58);
            this.layoutControlItemCountRecipients.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItemCountRecipients.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemCountRecipients.TextVisible = false;
            // 
            // simpleSeparatorCountingTop
            // 
            this.simpleSeparatorCountingTop.AllowHotTrack = false;
            this.simpleSeparatorCountingTop.Location = new System.Drawing.Point(0, 275);
            this.simpleSeparatorCountingTop.Name = "simpleSeparatorCountingTop";
            this.simpleSeparatorCountingTop.Size = new System.Drawing.Size(317, 1);
            this.simpleSeparatorCountingTop.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            // 
            // emptySpaceItemSettingsBottom
            // 
            this.emptySpaceItemSettingsBottom.AllowHotTrack = false;
            this.emptySpaceItemSettingsBottom.Location = new System.Drawing.Point(0, 508);
            this.emptySpaceItemSettingsBottom.MinSize = new System.Drawing.Size(10, 11);
            this.emptySpaceItemSettingsBottom.Name = "emptySpaceItemSettingsBottom";
            this.emptySpaceItemSettingsBottom.Size = new System.Drawing.Size(317, 321);
            this.emptySpaceItemSettingsBottom.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItemSettingsBottom.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItemLogOut
            // 
            this.layoutControlItemLogOut.AppearanceItemCaption.Options.UseTextOptions = true;
            this.layoutControlItemLogOut.AppearanceItemCaption.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this.layoutControlItemLogOut.ContentHorzAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.layoutControlItemLogOut.Control = this.hyperlinkLabelControlLogOut;
            this.layoutControlItemLogOut.Location = new System.Drawing.Point(0, 404);
            this.layoutControlItemLogOut.MaxSize = new System.Drawing.Size(300, 115);
            this.layoutControlItemLogOut.MinSize = new System.Drawing.Size(91, 51);
            this.layoutControlItemLogOut.Name = "layoutControlItemLogOut";
            this.layoutControlItemLogOut.Padding = new DevExpress.XtraLayout.Utils.Padding(2, 2, 10, 2);
            this.layoutControlItemLogOut.Size = new System.Drawing.Size(317, 103);
            this.layoutControlItemLogOut.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItemLogOut.TextAlignMode = DevExpress.XtraLayout.TextAlignModeItem.CustomSize;
            this.layoutControlItemLogOut.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItemLogOut.TextToControlDistance = 0;
            this.layoutControlItemLogOut.TextVisible = false;
            // 
            // simpleSeparatorCountRecipientsBottom
            // 
            this.simpleSeparatorCountRecipientsBottom.AllowHotTrack = false;
            this.simpleSeparatorCountRecipientsBottom.Location = new System.Drawing.Point(0, 403);
            this.simpleSeparatorCountRecipientsBottom.Name = "simpleSeparatorCountRecipientsBottom";
            this.simpleSeparatorCountRecipientsBottom.Size = new System.Drawing.Size(317, 1);
            this.simpleSeparatorCountRecipientsBottom.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            // 
            // defaultLookAndFeel1
            // 
            this.defaultLookAndFeel1.LookAndFeel.SkinName = "Whiteprint";
            // 
            // DMMControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.layoutControlRoot);
            this.MinimumSize = new System.Drawing.Size(346, 0);
            this.Name = "DMMControl";
            this.Size = new System.Drawing.Size(346, 906);
            this.Load += new System.EventHandler(this.DMMControl_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dpiAwareImageCollection16x16)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlRoot)).EndInit();
            this.layoutControlRoot.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dpiAwareImageCollection32x32)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkCountRecipients.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEmailOpens.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkLinkClicks.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboCreatedBy.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.searchControl1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupTrackingOptions.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cboMergeFields.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemImportedHTMLWarning)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabbedControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupHome)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupHomeGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemTestEmailAlert)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemListTooLargeAlert)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupMergeFields)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemMergeFields)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemMergeFieldCopied)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemMergeFieldInstructions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemUploadedCSV)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupTrackingOptions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemTrackingOptions)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemSendTest)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemUploadCSV)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItemUploadCSVTopBorder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupEmails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemSearch)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemCreatedBy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItemTemplates)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemImportHTMLButton)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupSettings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupSettingsGroup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemTracking)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemEmailOpens)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemEmailOpens)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemLinkClicks)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemCounting)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItemLinkClicks)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleSeparator2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemCountRecipients)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleSeparatorCountingTop)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItemSettingsBottom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItemLogOut)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleSeparatorCountRecipientsBottom)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraLayout.LayoutControl layoutControlRoot;
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraLayout.TabbedControlGroup tabbedControlGroup1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupHome;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupSettings;
        private DevExpress.XtraEditors.RadioGroup radioGroupTrackingOptions;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupHomeGroup;
        private DevExpress.XtraEditors.SearchControl searchControl1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupTrackingOptions;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemTrackingOptions;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupEmails;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemSearch;
        private DevExpress.XtraEditors.ComboBoxEdit cboCreatedBy;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemCreatedBy;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItemTestEmailAlert;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItemListTooLargeAlert;
        private DevExpress.XtraEditors.CheckEdit chkCountRecipients;
        private DevExpress.XtraEditors.CheckEdit chkEmailOpens;
        private DevExpress.XtraEditors.CheckEdit chkLinkClicks;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItemTracking;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemLinkClicks;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemEmailOpens;
        private DevExpress.XtraLayout.SimpleSeparator simpleSeparatorCountingTop;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemCountRecipients;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItemEmailOpens;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItemLinkClicks;
        private DevExpress.XtraLayout.SimpleSeparator simpleSeparator2;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItemCounting;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupSettingsGroup;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItemSettingsBottom;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemMergeFields;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItemMergeFieldCopied;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupMergeFields;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItemMergeFieldInstructions;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlLogOut;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemLogOut;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlSendTest;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemSendTest;
        private DevExpress.XtraEditors.HyperlinkLabelControl hyperlinkLabelControlUploadCSV;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemUploadCSV;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItemUploadedCSV;
        private DevExpress.XtraEditors.LabelControl lblImportedHTMLWarning;
        public DevExpress.XtraLayout.LayoutControlItem layoutControlItemImportedHTMLWarning;
        private DevExpress.XtraEditors.LookUpEdit cboMergeFields;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItemTemplates;
        private DevExpress.LookAndFeel.DefaultLookAndFeel defaultLookAndFeel1;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItemUploadCSVTopBorder;        
        private DevExpress.XtraLayout.SimpleSeparator simpleSeparatorCountRecipientsBottom;
        private DevExpress.Utils.ToolTipController toolTipController1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItemImportHTMLButton;
        private DevExpress.XtraEditors.SimpleButton simpleButtonImportHTML;
        private DevExpress.Utils.DPIAwareImageCollection dpiAwareImageCollection32x32;
        private DevExpress.Utils.DPIAwareImageCollection dpiAwareImageCollection16x16;
    }
}
