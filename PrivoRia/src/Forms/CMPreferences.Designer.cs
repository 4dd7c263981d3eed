namespace PrivoRia.Forms
{
    partial class CMPreferences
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CMPreferences));
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.chkDisableAggregateCounting = new DevExpress.XtraEditors.CheckEdit();
            this.layoutControl1 = new DevExpress.XtraLayout.LayoutControl();
            this.chkMMTrackLinks = new DevExpress.XtraEditors.CheckEdit();
            this.chkMMTrackEmail = new DevExpress.XtraEditors.CheckEdit();
            this.chkEditTrackAggregate = new DevExpress.XtraEditors.CheckEdit();
            this.chkSearchEmails = new DevExpress.XtraEditors.CheckEdit();
            this.chkTrackEmail = new DevExpress.XtraEditors.CheckEdit();
            this.chkTrackHyperlinks = new DevExpress.XtraEditors.CheckEdit();
            this.chkBCCToSF = new DevExpress.XtraEditors.CheckEdit();
            this.chkSynchApptsWithSF = new DevExpress.XtraEditors.CheckEdit();
            this.chkShowSidebar = new DevExpress.XtraEditors.CheckEdit();
            this.chkEnableSidebarResizing = new DevExpress.XtraEditors.CheckEdit();
            this.radioGroupSidebarView = new DevExpress.XtraEditors.RadioGroup();
            this.spinEditSidebarWidth = new DevExpress.XtraEditors.SpinEdit();
            this.comboBoxEditFontSize = new DevExpress.XtraEditors.ComboBoxEdit();
            this.comboBoxEditZoomLevel = new DevExpress.XtraEditors.ComboBoxEdit();
            this.comboBoxEditLoggingLevel = new DevExpress.XtraEditors.ComboBoxEdit();
            this.chkRegionUS = new DevExpress.XtraEditors.CheckEdit();
            this.chkRegionEU = new DevExpress.XtraEditors.CheckEdit();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.tabbedControlGroup1 = new DevExpress.XtraLayout.TabbedControlGroup();
            this.layoutControlGroupMailMerge = new DevExpress.XtraLayout.LayoutControlGroup();
            this.lciCheckEditTrackAggregate = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciCheckEditDisableAggregateCounting = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlGroupGeneral = new DevExpress.XtraLayout.LayoutControlGroup();
            this.lciCheckEditTrackEmail = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciCheckEditTrackHyperlinks = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciCheckEditBCCToSF = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciCheckEditSynchApptsWithSF = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciCheckEditShowSidebar = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciRadioGroupSidebarView = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciSpinEditSidebarWidth = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciComboBoxEditFontSize = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciComboBoxEditZoomLevel = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciComboBoxEditLoggingLevel = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciCheckEditEnableSidebarResizing = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlGroupRegion = new DevExpress.XtraLayout.LayoutControlGroup();
            this.lciCheckEditRegionUS = new DevExpress.XtraLayout.LayoutControlItem();
            this.lciCheckEditRegionEU = new DevExpress.XtraLayout.LayoutControlItem();
            this.simpleLabelItem1 = new DevExpress.XtraLayout.SimpleLabelItem();
            this.chkEditBCCToSFMm = new DevExpress.XtraEditors.CheckEdit();
            this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this.chkDisableAggregateCounting.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).BeginInit();
            this.layoutControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chkMMTrackLinks.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkMMTrackEmail.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEditTrackAggregate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSearchEmails.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkTrackEmail.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkTrackHyperlinks.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkBCCToSF.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSynchApptsWithSF.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkShowSidebar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEnableSidebarResizing.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupSidebarView.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditSidebarWidth.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditFontSize.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditZoomLevel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditLoggingLevel.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkRegionUS.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkRegionEU.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabbedControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupMailMerge)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditTrackAggregate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditDisableAggregateCounting)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupGeneral)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditTrackEmail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditTrackHyperlinks)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditBCCToSF)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditSynchApptsWithSF)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditShowSidebar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciRadioGroupSidebarView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciSpinEditSidebarWidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciComboBoxEditFontSize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciComboBoxEditZoomLevel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciComboBoxEditLoggingLevel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditEnableSidebarResizing)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupRegion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditRegionUS)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditRegionEU)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEditBCCToSFMm.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.Location = new System.Drawing.Point(148, 411);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(87, 25);
            this.btnOk.TabIndex = 19;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(241, 411);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(87, 25);
            this.btnCancel.TabIndex = 20;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // chkDisableAggregateCounting
            // 
            this.chkDisableAggregateCounting.Location = new System.Drawing.Point(24, 117);
            this.chkDisableAggregateCounting.Name = "chkDisableAggregateCounting";
            this.chkDisableAggregateCounting.Properties.Caption = "Recipient Counting (Aggregate)";
            this.chkDisableAggregateCounting.Size = new System.Drawing.Size(291, 20);
            this.chkDisableAggregateCounting.StyleController = this.layoutControl1;
            this.chkDisableAggregateCounting.TabIndex = 16;
            this.chkDisableAggregateCounting.ToolTip = "Warning: Recipient counting results in an increased time to send your Email";
            // 
            // layoutControl1
            // 
            this.layoutControl1.AllowCustomization = false;
            this.layoutControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.layoutControl1.Appearance.Control.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.layoutControl1.Appearance.Control.Options.UseFont = true;
            this.layoutControl1.Appearance.ControlReadOnly.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.layoutControl1.Appearance.ControlReadOnly.Options.UseFont = true;
            this.layoutControl1.Controls.Add(this.chkEditBCCToSFMm);
            this.layoutControl1.Controls.Add(this.chkMMTrackLinks);
            this.layoutControl1.Controls.Add(this.chkMMTrackEmail);
            this.layoutControl1.Controls.Add(this.chkEditTrackAggregate);
            this.layoutControl1.Controls.Add(this.chkDisableAggregateCounting);
            this.layoutControl1.Controls.Add(this.chkSearchEmails);
            this.layoutControl1.Controls.Add(this.chkTrackEmail);
            this.layoutControl1.Controls.Add(this.chkTrackHyperlinks);
            this.layoutControl1.Controls.Add(this.chkBCCToSF);
            this.layoutControl1.Controls.Add(this.chkSynchApptsWithSF);
            this.layoutControl1.Controls.Add(this.chkShowSidebar);
            this.layoutControl1.Controls.Add(this.chkEnableSidebarResizing);
            this.layoutControl1.Controls.Add(this.radioGroupSidebarView);
            this.layoutControl1.Controls.Add(this.spinEditSidebarWidth);
            this.layoutControl1.Controls.Add(this.comboBoxEditFontSize);
            this.layoutControl1.Controls.Add(this.comboBoxEditZoomLevel);
            this.layoutControl1.Controls.Add(this.comboBoxEditLoggingLevel);
            this.layoutControl1.Controls.Add(this.chkRegionUS);
            this.layoutControl1.Controls.Add(this.chkRegionEU);
            this.layoutControl1.Location = new System.Drawing.Point(0, 0);
            this.layoutControl1.Name = "layoutControl1";
            this.layoutControl1.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(1897, 234, 638, 578);
            this.layoutControl1.OptionsView.UseParentAutoScaleFactor = true;
            this.layoutControl1.Root = this.layoutControlGroup1;
            this.layoutControl1.Size = new System.Drawing.Size(339, 405);
            this.layoutControl1.TabIndex = 21;
            this.layoutControl1.Text = "layoutControl1";
            // 
            // chkMMTrackLinks
            // 
            this.chkMMTrackLinks.Location = new System.Drawing.Point(24, 93);
            this.chkMMTrackLinks.Name = "chkMMTrackLinks";
            this.chkMMTrackLinks.Properties.Caption = "Track Hyperlinks";
            this.chkMMTrackLinks.Size = new System.Drawing.Size(291, 20);
            this.chkMMTrackLinks.StyleController = this.layoutControl1;
            this.chkMMTrackLinks.TabIndex = 18;
            // 
            // chkMMTrackEmail
            // 
            this.chkMMTrackEmail.Location = new System.Drawing.Point(24, 69);
            this.chkMMTrackEmail.Name = "chkMMTrackEmail";
            this.chkMMTrackEmail.Properties.Caption = "Track Email";
            this.chkMMTrackEmail.Size = new System.Drawing.Size(291, 20);
            this.chkMMTrackEmail.StyleController = this.layoutControl1;
            this.chkMMTrackEmail.TabIndex = 17;
            this.chkMMTrackEmail.CheckedChanged += new System.EventHandler(this.chkMMTrackEmail_CheckedChanged);
            // 
            // chkEditTrackAggregate
            // 
            this.chkEditTrackAggregate.Location = new System.Drawing.Point(24, 141);
            this.chkEditTrackAggregate.Name = "chkEditTrackAggregate";
            this.chkEditTrackAggregate.Properties.Caption = "Track Aggregate Only";
            this.chkEditTrackAggregate.Size = new System.Drawing.Size(291, 20);
            this.chkEditTrackAggregate.StyleController = this.layoutControl1;
            this.chkEditTrackAggregate.TabIndex = 15;
            // 
            // chkSearchEmails
            // 
            this.chkSearchEmails.Location = new System.Drawing.Point(24, 141);
            this.chkSearchEmails.Name = "chkSearchEmails";
            this.chkSearchEmails.Properties.Caption = "Click subject to search";
            this.chkSearchEmails.Size = new System.Drawing.Size(291, 20);
            this.chkSearchEmails.StyleController = this.layoutControl1;
            this.chkSearchEmails.TabIndex = 19;
            // 
            // chkTrackEmail
            // 
            this.chkTrackEmail.Location = new System.Drawing.Point(24, 69);
            this.chkTrackEmail.Name = "chkTrackEmail";
            this.chkTrackEmail.Properties.Caption = "Track Email";
            this.chkTrackEmail.Size = new System.Drawing.Size(291, 20);
            this.chkTrackEmail.StyleController = this.layoutControl1;
            this.chkTrackEmail.TabIndex = 4;
            // 
            // chkTrackHyperlinks
            // 
            this.chkTrackHyperlinks.Location = new System.Drawing.Point(24, 93);
            this.chkTrackHyperlinks.Name = "chkTrackHyperlinks";
            this.chkTrackHyperlinks.Properties.Caption = "Track Hyperlinks";
            this.chkTrackHyperlinks.Size = new System.Drawing.Size(291, 20);
            this.chkTrackHyperlinks.StyleController = this.layoutControl1;
            this.chkTrackHyperlinks.TabIndex = 5;
            // 
            // chkBCCToSF
            // 
            this.chkBCCToSF.Location = new System.Drawing.Point(24, 117);
            this.chkBCCToSF.Name = "chkBCCToSF";
            this.chkBCCToSF.Properties.Caption = "Bcc to Salesforce";
            this.chkBCCToSF.Size = new System.Drawing.Size(291, 20);
            this.chkBCCToSF.StyleController = this.layoutControl1;
            this.chkBCCToSF.TabIndex = 6;
            // 
            // chkSynchApptsWithSF
            // 
            this.chkSynchApptsWithSF.Location = new System.Drawing.Point(24, 165);
            this.chkSynchApptsWithSF.Name = "chkSynchApptsWithSF";
            this.chkSynchApptsWithSF.Properties.Caption = "Synchronize Appointments with Salesforce";
            this.chkSynchApptsWithSF.Size = new System.Drawing.Size(291, 20);
            this.chkSynchApptsWithSF.StyleController = this.layoutControl1;
            this.chkSynchApptsWithSF.TabIndex = 7;
            // 
            // chkShowSidebar
            // 
            this.chkShowSidebar.Location = new System.Drawing.Point(24, 189);
            this.chkShowSidebar.Name = "chkShowSidebar";
            this.chkShowSidebar.Properties.Caption = "Show Sidebar in Message Window";
            this.chkShowSidebar.Size = new System.Drawing.Size(291, 20);
            this.chkShowSidebar.StyleController = this.layoutControl1;
            this.chkShowSidebar.TabIndex = 8;
            // 
            // chkEnableSidebarResizing
            // 
            this.chkEnableSidebarResizing.Location = new System.Drawing.Point(24, 213);
            this.chkEnableSidebarResizing.Name = "chkEnableSidebarResizing";
            this.chkEnableSidebarResizing.Properties.Caption = "Enable Sidebar resizing";
            this.chkEnableSidebarResizing.Size = new System.Drawing.Size(291, 20);
            this.chkEnableSidebarResizing.StyleController = this.layoutControl1;
            this.chkEnableSidebarResizing.TabIndex = 9;
            this.chkEnableSidebarResizing.CheckedChanged += new System.EventHandler(this.chkEnableSidebarResizing_CheckedChanged);
            // 
            // radioGroupSidebarView
            // 
            this.radioGroupSidebarView.EditValue = ((short)(0));
            this.radioGroupSidebarView.Location = new System.Drawing.Point(208, 237);
            this.radioGroupSidebarView.Name = "radioGroupSidebarView";
            this.radioGroupSidebarView.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(((short)(0)), "Email Tracking"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(((short)(1)), "Salesforce")});
            this.radioGroupSidebarView.Size = new System.Drawing.Size(107, 48);
            this.radioGroupSidebarView.StyleController = this.layoutControl1;
            this.radioGroupSidebarView.TabIndex = 10;
            // 
            // spinEditSidebarWidth
            // 
            this.spinEditSidebarWidth.EditValue = new decimal(new int[] {
            250,
            0,
            0,
            0});
            this.spinEditSidebarWidth.Location = new System.Drawing.Point(208, 289);
            this.spinEditSidebarWidth.Name = "spinEditSidebarWidth";
            this.spinEditSidebarWidth.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.spinEditSidebarWidth.Properties.MaxValue = new decimal(new int[] {
            500,
            0,
            0,
            0});
            this.spinEditSidebarWidth.Properties.MinValue = new decimal(new int[] {
            250,
            0,
            0,
            0});
            this.spinEditSidebarWidth.Size = new System.Drawing.Size(107, 20);
            this.spinEditSidebarWidth.StyleController = this.layoutControl1;
            this.spinEditSidebarWidth.TabIndex = 11;
            // 
            // comboBoxEditFontSize
            // 
            this.comboBoxEditFontSize.Location = new System.Drawing.Point(208, 313);
            this.comboBoxEditFontSize.Name = "comboBoxEditFontSize";
            this.comboBoxEditFontSize.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxEditFontSize.Properties.Items.AddRange(new object[] {
            "Largest",
            "Larger",
            "Medium",
            "Smaller",
            "Smallest"});
            this.comboBoxEditFontSize.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboBoxEditFontSize.Size = new System.Drawing.Size(107, 20);
            this.comboBoxEditFontSize.StyleController = this.layoutControl1;
            this.comboBoxEditFontSize.TabIndex = 12;
            // 
            // comboBoxEditZoomLevel
            // 
            this.comboBoxEditZoomLevel.Location = new System.Drawing.Point(208, 337);
            this.comboBoxEditZoomLevel.Name = "comboBoxEditZoomLevel";
            this.comboBoxEditZoomLevel.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxEditZoomLevel.Properties.Items.AddRange(new object[] {
            "50%",
            "75%",
            "100%",
            "125%",
            "150%",
            "175%",
            "200%",
            "250%",
            "300%"});
            this.comboBoxEditZoomLevel.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboBoxEditZoomLevel.Size = new System.Drawing.Size(107, 20);
            this.comboBoxEditZoomLevel.StyleController = this.layoutControl1;
            this.comboBoxEditZoomLevel.TabIndex = 13;
            // 
            // comboBoxEditLoggingLevel
            // 
            this.comboBoxEditLoggingLevel.Location = new System.Drawing.Point(208, 361);
            this.comboBoxEditLoggingLevel.Name = "comboBoxEditLoggingLevel";
            this.comboBoxEditLoggingLevel.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.comboBoxEditLoggingLevel.Properties.Items.AddRange(new object[] {
            "Fatal",
            "Error",
            "Warn",
            "Info",
            "Debug",
            "Verbose"});
            this.comboBoxEditLoggingLevel.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.comboBoxEditLoggingLevel.Size = new System.Drawing.Size(107, 20);
            this.comboBoxEditLoggingLevel.StyleController = this.layoutControl1;
            this.comboBoxEditLoggingLevel.TabIndex = 14;
            // 
            // chkRegionUS
            // 
            this.chkRegionUS.Location = new System.Drawing.Point(208, 385);
            this.chkRegionUS.Name = "chkRegionUS";
            this.chkRegionUS.Properties.Caption = "US";
            this.chkRegionUS.Size = new System.Drawing.Size(291, 20);
            this.chkRegionUS.StyleController = this.layoutControl1;
            this.chkRegionUS.TabIndex = 4;
            this.chkRegionUS.CheckedChanged += new System.EventHandler(this.ChkRegionUS_CheckedChanged);
            // 
            // chkRegionEU
            // 
            this.chkRegionEU.Location = new System.Drawing.Point(208, 409);
            this.chkRegionEU.Name = "chkRegionEU";
            this.chkRegionEU.Properties.Caption = "EU";
            this.chkRegionEU.Size = new System.Drawing.Size(291, 20);
            this.chkRegionEU.StyleController = this.layoutControl1;
            this.chkRegionEU.TabIndex = 5;
            this.chkRegionEU.CheckedChanged += new System.EventHandler(this.ChkRegionEU_CheckedChanged);
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.layoutControlGroup1.AppearanceItemCaption.Options.UseFont = true;
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.tabbedControlGroup1,
            this.simpleLabelItem1});
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.OptionsItemText.TextToControlDistance = 5;
            this.layoutControlGroup1.Size = new System.Drawing.Size(339, 405);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // tabbedControlGroup1
            // 
            this.tabbedControlGroup1.Location = new System.Drawing.Point(0, 22);
            this.tabbedControlGroup1.Name = "tabbedControlGroup1";
            this.tabbedControlGroup1.SelectedTabPage = this.layoutControlGroupGeneral;
            this.tabbedControlGroup1.Size = new System.Drawing.Size(319, 363);
            this.tabbedControlGroup1.TabPages.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlGroupGeneral,
            this.layoutControlGroupMailMerge,
            this.layoutControlGroupRegion});
            // 
            // layoutControlGroupMailMerge
            // 
            this.layoutControlGroupMailMerge.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.lciCheckEditTrackAggregate,
            this.layoutControlItem1,
            this.layoutControlItem2,
            this.lciCheckEditDisableAggregateCounting,
            this.layoutControlItem4});
            this.layoutControlGroupMailMerge.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroupMailMerge.Name = "layoutControlGroupMailMerge";
            this.layoutControlGroupMailMerge.Size = new System.Drawing.Size(295, 316);
            this.layoutControlGroupMailMerge.Text = "Mail Merge";
            // 
            // lciCheckEditTrackAggregate
            // 
            this.lciCheckEditTrackAggregate.Control = this.chkEditTrackAggregate;
            this.lciCheckEditTrackAggregate.Location = new System.Drawing.Point(0, 72);
            this.lciCheckEditTrackAggregate.Name = "lciCheckEditTrackAggregate";
            this.lciCheckEditTrackAggregate.Size = new System.Drawing.Size(295, 24);
            this.lciCheckEditTrackAggregate.TextSize = new System.Drawing.Size(0, 0);
            this.lciCheckEditTrackAggregate.TextVisible = false;
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this.chkMMTrackEmail;
            this.layoutControlItem1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(295, 24);
            this.layoutControlItem1.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem1.TextVisible = false;
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this.chkMMTrackLinks;
            this.layoutControlItem2.Location = new System.Drawing.Point(0, 24);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Size = new System.Drawing.Size(295, 24);
            this.layoutControlItem2.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem2.TextVisible = false;
            // 
            // lciCheckEditDisableAggregateCounting
            // 
            this.lciCheckEditDisableAggregateCounting.Control = this.chkDisableAggregateCounting;
            this.lciCheckEditDisableAggregateCounting.Location = new System.Drawing.Point(0, 48);
            this.lciCheckEditDisableAggregateCounting.Name = "lciCheckEditDisableAggregateCounting";
            this.lciCheckEditDisableAggregateCounting.Size = new System.Drawing.Size(295, 24);
            this.lciCheckEditDisableAggregateCounting.TextSize = new System.Drawing.Size(0, 0);
            this.lciCheckEditDisableAggregateCounting.TextVisible = false;
            // 
            // layoutControlGroupGeneral
            // 
            this.layoutControlGroupGeneral.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.lciCheckEditTrackEmail,
            this.lciCheckEditTrackHyperlinks,
            this.lciCheckEditBCCToSF,
            this.lciCheckEditSynchApptsWithSF,
            this.lciCheckEditShowSidebar,
            this.lciRadioGroupSidebarView,
            this.lciSpinEditSidebarWidth,
            this.lciComboBoxEditFontSize,
            this.lciComboBoxEditZoomLevel,
            this.lciComboBoxEditLoggingLevel,
            this.lciCheckEditEnableSidebarResizing,
            this.layoutControlItem3});
            this.layoutControlGroupGeneral.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroupGeneral.Name = "layoutControlGroupGeneral";
            this.layoutControlGroupGeneral.Size = new System.Drawing.Size(295, 316);
            this.layoutControlGroupGeneral.Text = "Email";
            // 
            // lciCheckEditTrackEmail
            // 
            this.lciCheckEditTrackEmail.Control = this.chkTrackEmail;
            this.lciCheckEditTrackEmail.Location = new System.Drawing.Point(0, 0);
            this.lciCheckEditTrackEmail.Name = "lciCheckEditTrackEmail";
            this.lciCheckEditTrackEmail.Size = new System.Drawing.Size(295, 24);
            this.lciCheckEditTrackEmail.TextSize = new System.Drawing.Size(0, 0);
            this.lciCheckEditTrackEmail.TextVisible = false;
            // 
            // lciCheckEditTrackHyperlinks
            // 
            this.lciCheckEditTrackHyperlinks.Control = this.chkTrackHyperlinks;
            this.lciCheckEditTrackHyperlinks.Location = new System.Drawing.Point(0, 24);
            this.lciCheckEditTrackHyperlinks.Name = "lciCheckEditTrackHyperlinks";
            this.lciCheckEditTrackHyperlinks.Size = new System.Drawing.Size(295, 24);
            this.lciCheckEditTrackHyperlinks.TextSize = new System.Drawing.Size(0, 0);
            this.lciCheckEditTrackHyperlinks.TextVisible = false;
            // 
            // lciCheckEditBCCToSF
            // 
            this.lciCheckEditBCCToSF.Control = this.chkBCCToSF;
            this.lciCheckEditBCCToSF.Location = new System.Drawing.Point(0, 48);
            this.lciCheckEditBCCToSF.Name = "lciCheckEditBCCToSF";
            this.lciCheckEditBCCToSF.Size = new System.Drawing.Size(295, 24);
            this.lciCheckEditBCCToSF.TextSize = new System.Drawing.Size(0, 0);
            this.lciCheckEditBCCToSF.TextVisible = false;
            // 
            // lciCheckEditSynchApptsWithSF
            // 
            this.lciCheckEditSynchApptsWithSF.Control = this.chkSynchApptsWithSF;
            this.lciCheckEditSynchApptsWithSF.Location = new System.Drawing.Point(0, 96);
            this.lciCheckEditSynchApptsWithSF.Name = "lciCheckEditSynchApptsWithSF";
            this.lciCheckEditSynchApptsWithSF.Size = new System.Drawing.Size(295, 24);
            this.lciCheckEditSynchApptsWithSF.TextSize = new System.Drawing.Size(0, 0);
            this.lciCheckEditSynchApptsWithSF.TextVisible = false;
            // 
            // lciCheckEditShowSidebar
            // 
            this.lciCheckEditShowSidebar.Control = this.chkShowSidebar;
            this.lciCheckEditShowSidebar.Location = new System.Drawing.Point(0, 120);
            this.lciCheckEditShowSidebar.Name = "lciCheckEditShowSidebar";
            this.lciCheckEditShowSidebar.Size = new System.Drawing.Size(295, 24);
            this.lciCheckEditShowSidebar.TextSize = new System.Drawing.Size(0, 0);
            this.lciCheckEditShowSidebar.TextVisible = false;
            // 
            // lciRadioGroupSidebarView
            // 
            this.lciRadioGroupSidebarView.Control = this.radioGroupSidebarView;
            this.lciRadioGroupSidebarView.Location = new System.Drawing.Point(0, 168);
            this.lciRadioGroupSidebarView.Name = "lciRadioGroupSidebarView";
            this.lciRadioGroupSidebarView.Size = new System.Drawing.Size(295, 52);
            this.lciRadioGroupSidebarView.Text = "Default Sidebar view:";
            this.lciRadioGroupSidebarView.TextSize = new System.Drawing.Size(179, 13);
            // 
            // lciSpinEditSidebarWidth
            // 
            this.lciSpinEditSidebarWidth.Control = this.spinEditSidebarWidth;
            this.lciSpinEditSidebarWidth.Location = new System.Drawing.Point(0, 220);
            this.lciSpinEditSidebarWidth.Name = "lciSpinEditSidebarWidth";
            this.lciSpinEditSidebarWidth.Size = new System.Drawing.Size(295, 24);
            this.lciSpinEditSidebarWidth.Text = "Fixed Sidebar width:";
            this.lciSpinEditSidebarWidth.TextSize = new System.Drawing.Size(179, 13);
            // 
            // lciComboBoxEditFontSize
            // 
            this.lciComboBoxEditFontSize.Control = this.comboBoxEditFontSize;
            this.lciComboBoxEditFontSize.Location = new System.Drawing.Point(0, 244);
            this.lciComboBoxEditFontSize.Name = "lciComboBoxEditFontSize";
            this.lciComboBoxEditFontSize.Size = new System.Drawing.Size(295, 24);
            this.lciComboBoxEditFontSize.Text = "Sidebar font size:";
            this.lciComboBoxEditFontSize.TextSize = new System.Drawing.Size(179, 13);
            // 
            // lciComboBoxEditZoomLevel
            // 
            this.lciComboBoxEditZoomLevel.Control = this.comboBoxEditZoomLevel;
            this.lciComboBoxEditZoomLevel.Location = new System.Drawing.Point(0, 268);
            this.lciComboBoxEditZoomLevel.Name = "lciComboBoxEditZoomLevel";
            this.lciComboBoxEditZoomLevel.Size = new System.Drawing.Size(295, 24);
            this.lciComboBoxEditZoomLevel.Text = "Sidebar zoom level:";
            this.lciComboBoxEditZoomLevel.TextSize = new System.Drawing.Size(179, 13);
            // 
            // lciComboBoxEditLoggingLevel
            // 
            this.lciComboBoxEditLoggingLevel.Control = this.comboBoxEditLoggingLevel;
            this.lciComboBoxEditLoggingLevel.Location = new System.Drawing.Point(0, 292);
            this.lciComboBoxEditLoggingLevel.Name = "lciComboBoxEditLoggingLevel";
            this.lciComboBoxEditLoggingLevel.Size = new System.Drawing.Size(295, 24);
            this.lciComboBoxEditLoggingLevel.Text = "Logging level:";
            this.lciComboBoxEditLoggingLevel.TextSize = new System.Drawing.Size(179, 13);
            // 
            // lciCheckEditEnableSidebarResizing
            // 
            this.lciCheckEditEnableSidebarResizing.Control = this.chkEnableSidebarResizing;
            this.lciCheckEditEnableSidebarResizing.Location = new System.Drawing.Point(0, 144);
            this.lciCheckEditEnableSidebarResizing.Name = "lciCheckEditEnableSidebarResizing";
            this.lciCheckEditEnableSidebarResizing.Size = new System.Drawing.Size(295, 24);
            this.lciCheckEditEnableSidebarResizing.TextSize = new System.Drawing.Size(0, 0);
            this.lciCheckEditEnableSidebarResizing.TextVisible = false;
            // 
            // layoutControlItem3
            // 
            this.layoutControlItem3.Control = this.chkSearchEmails;
            this.layoutControlItem3.Location = new System.Drawing.Point(0, 72);
            this.layoutControlItem3.Name = "layoutControlItem3";
            this.layoutControlItem3.Size = new System.Drawing.Size(295, 24);
            this.layoutControlItem3.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem3.TextVisible = false;
            // 
            // layoutControlGroupRegion
            // 
            this.layoutControlGroupRegion.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.lciCheckEditRegionUS,
            this.lciCheckEditRegionEU});
            this.layoutControlGroupRegion.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroupRegion.Name = "layoutControlGroupRegion";
            this.layoutControlGroupRegion.Size = new System.Drawing.Size(295, 316);
            this.layoutControlGroupRegion.Text = "Region";
            // 
            // lciCheckEditRegionUS
            // 
            this.lciCheckEditRegionUS.Control = this.chkRegionUS;
            this.lciCheckEditRegionUS.Location = new System.Drawing.Point(0, 24);
            this.lciCheckEditRegionUS.Name = "lciCheckEditRegionUS";
            this.lciCheckEditRegionUS.Size = new System.Drawing.Size(295, 24);
            this.lciCheckEditRegionUS.TextSize = new System.Drawing.Size(0, 0);
            this.lciCheckEditRegionUS.TextVisible = false;
            // 
            // lciCheckEditRegionEU
            // 
            this.lciCheckEditRegionEU.Control = this.chkRegionEU;
            this.lciCheckEditRegionEU.Location = new System.Drawing.Point(0, 72);
            this.lciCheckEditRegionEU.Name = "lciCheckEditRegionEU";
            this.lciCheckEditRegionEU.Size = new System.Drawing.Size(295, 24);
            this.lciCheckEditRegionEU.TextSize = new System.Drawing.Size(0, 0);
            this.lciCheckEditRegionEU.TextVisible = false;
            // 
            // simpleLabelItem1
            // 
            this.simpleLabelItem1.AllowHotTrack = false;
            this.simpleLabelItem1.AppearanceItemCaption.Font = new System.Drawing.Font("Tahoma", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.simpleLabelItem1.AppearanceItemCaption.Options.UseFont = true;
            this.simpleLabelItem1.AppearanceItemCaption.Options.UseTextOptions = true;
            this.simpleLabelItem1.AppearanceItemCaption.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.simpleLabelItem1.Location = new System.Drawing.Point(0, 0);
            this.simpleLabelItem1.Name = "simpleLabelItem1";
            this.simpleLabelItem1.Size = new System.Drawing.Size(319, 22);
            this.simpleLabelItem1.Text = "Set Default Preferences";
            this.simpleLabelItem1.TextSize = new System.Drawing.Size(179, 18);
            // 
            // chkEditBCCToSFMm
            // 
            this.chkEditBCCToSFMm.Location = new System.Drawing.Point(24, 165);
            this.chkEditBCCToSFMm.Name = "chkEditBCCToSFMm";
            this.chkEditBCCToSFMm.Properties.Caption = "Bcc to Salesforce";
            this.chkEditBCCToSFMm.Size = new System.Drawing.Size(291, 20);
            this.chkEditBCCToSFMm.StyleController = this.layoutControl1;
            this.chkEditBCCToSFMm.TabIndex = 20;
            // 
            // layoutControlItem4
            // 
            this.layoutControlItem4.Control = this.chkEditBCCToSFMm;
            this.layoutControlItem4.Location = new System.Drawing.Point(0, 96);
            this.layoutControlItem4.Name = "layoutControlItem4";
            this.layoutControlItem4.Size = new System.Drawing.Size(295, 220);
            this.layoutControlItem4.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem4.TextVisible = false;
            // 
            // CMPreferences
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(340, 450);
            this.Controls.Add(this.layoutControl1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CMPreferences";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "PrivoRia - Preferences";
            this.Load += new System.EventHandler(this.CMPreferences_Load);
            ((System.ComponentModel.ISupportInitialize)(this.chkDisableAggregateCounting.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControl1)).EndInit();
            this.layoutControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chkMMTrackLinks.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkMMTrackEmail.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEditTrackAggregate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSearchEmails.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkTrackEmail.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkTrackHyperlinks.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkBCCToSF.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkSynchApptsWithSF.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkShowSidebar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEnableSidebarResizing.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.radioGroupSidebarView.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.spinEditSidebarWidth.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditFontSize.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditZoomLevel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxEditLoggingLevel.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkRegionUS.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkRegionEU.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabbedControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupMailMerge)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditTrackAggregate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditDisableAggregateCounting)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupGeneral)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditTrackEmail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditTrackHyperlinks)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditBCCToSF)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditSynchApptsWithSF)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditShowSidebar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciRadioGroupSidebarView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciSpinEditSidebarWidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciComboBoxEditFontSize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciComboBoxEditZoomLevel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciComboBoxEditLoggingLevel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditEnableSidebarResizing)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroupRegion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditRegionUS)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.lciCheckEditRegionEU)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkEditBCCToSFMm.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ToolTip toolTip1;
        private DevExpress.XtraLayout.LayoutControl layoutControl1;
        private DevExpress.XtraEditors.CheckEdit chkTrackEmail;
        private DevExpress.XtraEditors.CheckEdit chkTrackHyperlinks;
        private DevExpress.XtraEditors.CheckEdit chkBCCToSF;
        private DevExpress.XtraEditors.CheckEdit chkSynchApptsWithSF;
        private DevExpress.XtraEditors.CheckEdit chkShowSidebar;
        private DevExpress.XtraEditors.CheckEdit chkEnableSidebarResizing;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraLayout.LayoutControlItem lciCheckEditTrackEmail;
        private DevExpress.XtraLayout.LayoutControlItem lciCheckEditTrackHyperlinks;
        private DevExpress.XtraLayout.LayoutControlItem lciCheckEditBCCToSF;
        private DevExpress.XtraLayout.LayoutControlItem lciCheckEditRegionUS;
        private DevExpress.XtraLayout.LayoutControlItem lciCheckEditRegionEU;
        private DevExpress.XtraLayout.LayoutControlItem lciCheckEditSynchApptsWithSF;
        private DevExpress.XtraLayout.LayoutControlItem lciCheckEditShowSidebar;
        private DevExpress.XtraLayout.LayoutControlItem lciCheckEditEnableSidebarResizing;
        private DevExpress.XtraEditors.RadioGroup radioGroupSidebarView;
        private DevExpress.XtraLayout.LayoutControlItem lciRadioGroupSidebarView;
        private DevExpress.XtraEditors.SpinEdit spinEditSidebarWidth;
        private DevExpress.XtraEditors.ComboBoxEdit comboBoxEditFontSize;
        private DevExpress.XtraEditors.ComboBoxEdit comboBoxEditZoomLevel;
        private DevExpress.XtraEditors.ComboBoxEdit comboBoxEditLoggingLevel;
        private DevExpress.XtraEditors.CheckEdit chkRegionUS;
        private DevExpress.XtraEditors.CheckEdit chkRegionEU;
        private DevExpress.XtraLayout.LayoutControlItem lciSpinEditSidebarWidth;
        private DevExpress.XtraLayout.LayoutControlItem lciComboBoxEditFontSize;
        private DevExpress.XtraLayout.LayoutControlItem lciComboBoxEditZoomLevel;
        private DevExpress.XtraLayout.LayoutControlItem lciComboBoxEditLoggingLevel;
        private DevExpress.XtraEditors.CheckEdit chkEditTrackAggregate;
        private DevExpress.XtraLayout.LayoutControlItem lciCheckEditTrackAggregate;
        private DevExpress.XtraEditors.CheckEdit chkDisableAggregateCounting;
        private DevExpress.XtraLayout.TabbedControlGroup tabbedControlGroup1;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupGeneral;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupMailMerge;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroupRegion;
        private DevExpress.XtraLayout.LayoutControlItem lciCheckEditDisableAggregateCounting;
        private DevExpress.XtraLayout.SimpleLabelItem simpleLabelItem1;
        private DevExpress.XtraEditors.CheckEdit chkMMTrackLinks;
        private DevExpress.XtraEditors.CheckEdit chkMMTrackEmail;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraEditors.CheckEdit chkSearchEmails;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private DevExpress.XtraEditors.CheckEdit chkEditBCCToSFMm;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
    }
}
