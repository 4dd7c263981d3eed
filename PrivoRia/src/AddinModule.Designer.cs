using System;
using System.ComponentModel;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;

namespace PrivoRia
{
    public partial class AddinModule : AddinExpress.MSO.ADXAddinModule
    {
        #region UI builder
        /// <summary>
        /// Designer-built UI; Image values index imageList32 or imageList16, so reordering either
        /// list changes icons.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddinModule));
            this.adxOutlookEvents = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.adxRibbonTabExplorer = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRGExplorerActions = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRBExplorerIntroVideo = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageList32 = new System.Windows.Forms.ImageList(this.components);
            this.adxRBExplorerSendLogfiles = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBExplorerPreferences = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRGVersion = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRLExplorerVersion = new AddinExpress.MSO.ADXRibbonLabel(this.components);
            this.adxRBExplorerAbout = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxOlFormsManager1 = new AddinExpress.OL.ADXOlFormsManager(this.components);
            this.adxDashboardInspectorRegionItem = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxOlFCIExplorerRegion = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxOlFCICloudMailMergeRegion = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxadxDmmValidationInspectorRegionItem = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxDmmInspectorRegionItem = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxOlFCIPrivoRiaFolderView = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxDmmInspectorRegionItem2 = new AddinExpress.OL.ADXOlFormsCollectionItem(this.components);
            this.adxRibbonTabInspectorCompose = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRGInspectorCompose = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRBInspectorComposeCM = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeTrackEmail = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeTrackHyperlinks = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeMMUseAggregateRecips = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeMMUploadCSV = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeMMDesignHTML = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeMMImportHTMLFile = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeMMSendLater = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeMMPreviewMailMerge = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeHideSidebar = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.imageList16 = new System.Windows.Forms.ImageList(this.components);
            this.adxRBInspectorComposeSignOut = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRMInspectorComposeMore = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.adxRBInspectorComposeBCCToSF = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeSFTemplates = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeEmailTemplates = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRMInspectorComposeMMDDG = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.adxRBInspectorComposeMMDDGsEnabled = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeMMDDGFullContactDetails = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorComposeMMDDGUseAD = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRDLInspectorCompose = new AddinExpress.MSO.ADXRibbonDialogBoxLauncher(this.components);
            this.adxRibbonTabExplorerHome = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRGHomePrivoRia = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRBExplorerIC = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRMExplorerMailMerge = new AddinExpress.MSO.ADXRibbonMenu(this.components);
            this.adxRBExplorerMailMergeCloud = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBExplorerMailMergeDesktop = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBExplorerMailMergeDesktop2 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBExplorerDashboard = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBExplorerNewMailMerge = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBExplorerHideSidebar = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButtonTest = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRDBLExplorerHome = new AddinExpress.MSO.ADXRibbonDialogBoxLauncher(this.components);
            this.adxRibbonTabInlineReply = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRGInlineReply = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRBInlineTrackEmail = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInlineTrackHyperlinks = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInlineSFTemplates = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInlineBccToSF = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRDBLInlineReply = new AddinExpress.MSO.ADXRibbonDialogBoxLauncher(this.components);
            this.adxRibbonTabInspectorRead = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRGInspectorRead = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRBInspectorReadHideSidebar = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRibbonButton3 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRDLInspectorRead = new AddinExpress.MSO.ADXRibbonDialogBoxLauncher(this.components);
            this.adxOlExplorerCommandBar1 = new AddinExpress.MSO.ADXOlExplorerCommandBar(this.components);
            this.adxCommandBarButtonToggleSidebarView = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButtonBarPreferences = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButtonMailMerge = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButtonBarSidebar = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxOlExplorerMainMenu1 = new AddinExpress.MSO.ADXOlExplorerMainMenu(this.components);
            this.adxCommandBarPopup1 = new AddinExpress.MSO.ADXCommandBarPopup(this.components);
            this.adxCommandBarButtonSidebar = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButtonIntroVideo = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButtonSendLogFiles = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButtonSendingPreferences = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxCommandBarButtonAbout = new AddinExpress.MSO.ADXCommandBarButton(this.components);
            this.adxRibbonCommandPlainText = new AddinExpress.MSO.ADXRibbonCommand(this.components);
            this.adxRibbonTabInspectorAppointmentCompose = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRGInspectorAppointmentCompose = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRBInspectorAppointmentComposeSyncToSalesforce = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxRBInspectorAppointmentComposeToggleSidebar = new AddinExpress.MSO.ADXRibbonButton(this.components);
            this.adxolSolutionModule1 = new AddinExpress.MSO.ADXOLSolutionModule(this.components);
            this.adxolSolutionFolderTopFolder = new AddinExpress.MSO.ADXOLSolutionFolder(this.components);
            this.adxRibbonTabTest = new AddinExpress.MSO.ADXRibbonTab(this.components);
            this.adxRibbonGroup1 = new AddinExpress.MSO.ADXRibbonGroup(this.components);
            this.adxRibbonButton1 = new AddinExpress.MSO.ADXRibbonButton(this.components);
            // 
            //adxOutlookEvents
            // 
            this.adxOutlookEvents.HandleEvents = new AddinExpress.MSO.ADXOutlookAppEvents.HandledOutlookEvents(false, false, false);
            // 
            //adxRibbonTabExplorer
            // 
            this.adxRibbonTabExplorer.Caption = "PrivoRia";
            this.adxRibbonTabExplorer.Controls.Add(this.adxRGExplorerActions);
            this.adxRibbonTabExplorer.Controls.Add(this.adxRGVersion);
            this.adxRibbonTabExplorer.Id = "adxRibbonTab_405f87b992954056acd533c7e47c2218";
            this.adxRibbonTabExplorer.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            //adxRGExplorerActions
            // 
            this.adxRGExplorerActions.Caption = "Actions";
            this.adxRGExplorerActions.Controls.Add(this.adxRBExplorerIntroVideo);
            this.adxRGExplorerActions.Controls.Add(this.adxRBExplorerSendLogfiles);
            this.adxRGExplorerActions.Controls.Add(this.adxRBExplorerPreferences);
            this.adxRGExplorerActions.Id = "adxRibbonGroup_5fa88e33e5b94b078a0fe14e66f3b3ac";
            this.adxRGExplorerActions.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRGExplorerActions.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            //adxRBExplorerIntroVideo
            // 
            this.adxRBExplorerIntroVideo.Caption = "Intro Video";
            this.adxRBExplorerIntroVideo.Id = "adxRibbonButton_1441e250c7fc49468b6b3419dc9a043f";
            this.adxRBExplorerIntroVideo.Image = 14;
            this.adxRBExplorerIntroVideo.ImageList = this.imageList32;
            this.adxRBExplorerIntroVideo.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBExplorerIntroVideo.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBExplorerIntroVideo.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRBExplorerIntroVideo.Visible = false;
            this.adxRBExplorerIntroVideo.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBExplorerIntroVideo_OnClick);
            // 
            //imageList32
            // 
            this.imageList32.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList32.ImageStream")));
            this.imageList32.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList32.Images.SetKeyName(0, "AddToSalesForce_32.png");
            this.imageList32.Images.SetKeyName(1, "Feedback.png");
            this.imageList32.Images.SetKeyName(2, "MonkeyTail_32.png");
            this.imageList32.Images.SetKeyName(3, "Preferences_32x32.png");
            this.imageList32.Images.SetKeyName(4, "SalesForceEnvelope_32.png");
            this.imageList32.Images.SetKeyName(5, "SalesForceEnvelope_32_Add.png");
            this.imageList32.Images.SetKeyName(6, "SalesForceEnvelope_32_D.png");
            this.imageList32.Images.SetKeyName(7, "SalesForceOutlook_logo_32x32.png");
            this.imageList32.Images.SetKeyName(8, "Star_32x32.png");
            this.imageList32.Images.SetKeyName(9, "Star_32x32_D.png");
            this.imageList32.Images.SetKeyName(10, "Track_Email_32.png");
            this.imageList32.Images.SetKeyName(11, "Track_Email_32_D.png");
            this.imageList32.Images.SetKeyName(12, "Track_Hyperlinks_32.png");
            this.imageList32.Images.SetKeyName(13, "Track_Hyperlinks_32_D.png");
            this.imageList32.Images.SetKeyName(14, "Video.png");
            this.imageList32.Images.SetKeyName(15, "sendLogButton.Image.png");
            this.imageList32.Images.SetKeyName(16, "showHideTaskPaneButton.Image.png");
            this.imageList32.Images.SetKeyName(17, "Dashboard_32px.png");
            this.imageList32.Images.SetKeyName(18, "Logo_32px.png");
            // 
            //adxRBExplorerSendLogfiles
            // 
            this.adxRBExplorerSendLogfiles.Caption = "Send Log Files";
            this.adxRBExplorerSendLogfiles.Id = "adxRibbonButton_67cece8a96a64f01af762ee164b6e200";
            this.adxRBExplorerSendLogfiles.Image = 15;
            this.adxRBExplorerSendLogfiles.ImageList = this.imageList32;
            this.adxRBExplorerSendLogfiles.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBExplorerSendLogfiles.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBExplorerSendLogfiles.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRBExplorerSendLogfiles.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBExplorerSendLogfiles_OnClick);
            // 
            //adxRBExplorerPreferences
            // 
            this.adxRBExplorerPreferences.Caption = "Preferences";
            this.adxRBExplorerPreferences.Id = "adxRibbonButton_31e89c7e533549d18cbad9d5b979dc3e";
            this.adxRBExplorerPreferences.Image = 3;
            this.adxRBExplorerPreferences.ImageList = this.imageList32;
            this.adxRBExplorerPreferences.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBExplorerPreferences.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBExplorerPreferences.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRBExplorerPreferences.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBExplorerPreferences_OnClick);
            // 
            //adxRGVersion
            // 
            this.adxRGVersion.Caption = "Version";
            this.adxRGVersion.Controls.Add(this.adxRLExplorerVersion);
            this.adxRGVersion.Controls.Add(this.adxRBExplorerAbout);
            this.adxRGVersion.Id = "adxRibbonGroup_bbbe9a44cdba4a5295f4bab57bdf339f";
            this.adxRGVersion.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRGVersion.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            //adxRLExplorerVersion
            // 
            this.adxRLExplorerVersion.Caption = "Version:";
            this.adxRLExplorerVersion.Id = "adxRibbonLabel_77c0af7992824b1e88da7ed3676c7c53";
            this.adxRLExplorerVersion.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            //adxRBExplorerAbout
            // 
            this.adxRBExplorerAbout.Caption = "         About         ";
            this.adxRBExplorerAbout.Id = "adxRibbonButton_072a37d42b31442287da1b278ea72b23";
            this.adxRBExplorerAbout.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBExplorerAbout.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBExplorerAbout.Visible = false;
            this.adxRBExplorerAbout.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBExplorerAbout_OnClick);
            // 
            //adxOlFormsManager1
            // 
            this.adxOlFormsManager1.Items.Add(this.adxDashboardInspectorRegionItem);
            this.adxOlFormsManager1.Items.Add(this.adxOlFCIExplorerRegion);
            this.adxOlFormsManager1.Items.Add(this.adxOlFCICloudMailMergeRegion);
            this.adxOlFormsManager1.Items.Add(this.adxadxDmmValidationInspectorRegionItem);
            this.adxOlFormsManager1.Items.Add(this.adxDmmInspectorRegionItem);
            this.adxOlFormsManager1.Items.Add(this.adxOlFCIPrivoRiaFolderView);
            this.adxOlFormsManager1.Items.Add(this.adxDmmInspectorRegionItem2);
            this.adxOlFormsManager1.ADXBeforeFormInstanceCreate += new AddinExpress.OL.ADXOlFormsManager.BeforeFormInstanceCreate_EventHandler(this.adxOlFormsManager1_ADXBeforeFormInstanceCreate);
            this.adxOlFormsManager1.SetOwner(this);
            // 
            //adxDashboardInspectorRegionItem
            // 
            this.adxDashboardInspectorRegionItem.AlwaysShowHeader = true;
            this.adxDashboardInspectorRegionItem.CloseButton = true;
            this.adxDashboardInspectorRegionItem.FormClassName = "PrivoRia.Regions.DashboardInspectorRegion";
            this.adxDashboardInspectorRegionItem.InspectorAllowedDropRegions = (AddinExpress.OL.ADXOlInspectorAllowedDropRegions)((AddinExpress.OL.ADXOlInspectorAllowedDropRegions.iarRight | AddinExpress.OL.ADXOlInspectorAllowedDropRegions.iarBottom));
            this.adxDashboardInspectorRegionItem.InspectorItemTypes = (AddinExpress.OL.ADXOlInspectorItemTypes)(AddinExpress.OL.ADXOlInspectorItemTypes.iitAppointmentItem | AddinExpress.OL.ADXOlInspectorItemTypes.iitMessage);
            this.adxDashboardInspectorRegionItem.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.ilNormal;
            this.adxDashboardInspectorRegionItem.IsDragDropAllowed = true;
            this.adxDashboardInspectorRegionItem.Splitter = AddinExpress.OL.ADXOlSplitterBehavior.sbPredefined;
            // 
            //adxOlFCIExplorerRegion
            // 
            this.adxOlFCIExplorerRegion.AlwaysShowHeader = true;
            this.adxOlFCIExplorerRegion.Cached = AddinExpress.OL.ADXOlCachingStrategy.csOneInstancePerFolder;
            this.adxOlFCIExplorerRegion.CloseButton = true;
            this.adxOlFCIExplorerRegion.ExplorerAllowedDropRegions = (AddinExpress.OL.ADXOlExplorerAllowedDropRegions)((((AddinExpress.OL.ADXOlExplorerAllowedDropRegions.earFolderBannerRight | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.earFolderBannerBottom)
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.earDetailsRight)
            | AddinExpress.OL.ADXOlExplorerAllowedDropRegions.earDetailsBottom));
            this.adxOlFCIExplorerRegion.ExplorerItemTypes = AddinExpress.OL.ADXOlExplorerItemTypes.eitMail;
            this.adxOlFCIExplorerRegion.ExplorerLayout = (AddinExpress.OL.ADXOlExplorerLayout)(((AddinExpress.OL.ADXOlExplorerLayout.elCategorizedStart | AddinExpress.OL.ADXOlExplorerLayout.elFolderBannerStart)
            | AddinExpress.OL.ADXOlExplorerLayout.elDetailsStart));
            this.adxOlFCIExplorerRegion.FormClassName = "PrivoRia.Regions.DashboardExplorerRegion";
            this.adxOlFCIExplorerRegion.IsDragDropAllowed = true;
            this.adxOlFCIExplorerRegion.Splitter = AddinExpress.OL.ADXOlSplitterBehavior.sbPredefined;
            // 
            //adxOlFCICloudMailMergeRegion
            // 
            this.adxOlFCICloudMailMergeRegion.AlwaysShowHeader = true;
            this.adxOlFCICloudMailMergeRegion.DefaultRegionState = AddinExpress.OL.ADXRegionState.rsMinimized;
            this.adxOlFCICloudMailMergeRegion.FormClassName = "PrivoRia.Regions.CloudMailMergeRegion";
            this.adxOlFCICloudMailMergeRegion.InspectorAllowedDropRegions = (AddinExpress.OL.ADXOlInspectorAllowedDropRegions)((AddinExpress.OL.ADXOlInspectorAllowedDropRegions.iarRight | AddinExpress.OL.ADXOlInspectorAllowedDropRegions.iarBottom));
            this.adxOlFCICloudMailMergeRegion.InspectorItemTypes = AddinExpress.OL.ADXOlInspectorItemTypes.iitMessage;
            this.adxOlFCICloudMailMergeRegion.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.ilEditor;
            this.adxOlFCICloudMailMergeRegion.InspectorMode = AddinExpress.OL.ADXOlInspectorMode.imCompose;
            this.adxOlFCICloudMailMergeRegion.IsMinimizedStateAllowed = false;
            this.adxOlFCICloudMailMergeRegion.UseOfficeThemeForBackground = false;
            // 
            //adxadxDmmValidationInspectorRegionItem
            // 
            this.adxadxDmmValidationInspectorRegionItem.AlwaysShowHeader = true;
            this.adxadxDmmValidationInspectorRegionItem.FormClassName = "PrivoRia.Regions.DesktopMailMergeValidationRegion";
            this.adxadxDmmValidationInspectorRegionItem.InspectorItemTypes = AddinExpress.OL.ADXOlInspectorItemTypes.iitMessage;
            this.adxadxDmmValidationInspectorRegionItem.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.ilForm;
            // 
            //adxDmmInspectorRegionItem
            // 
            this.adxDmmInspectorRegionItem.AlwaysShowHeader = true;
            this.adxDmmInspectorRegionItem.DefaultRegionState = AddinExpress.OL.ADXRegionState.rsMinimized;
            this.adxDmmInspectorRegionItem.FormClassName = "PrivoRia.Regions.DesktopMailMergeRegion";
            this.adxDmmInspectorRegionItem.InspectorAllowedDropRegions = (AddinExpress.OL.ADXOlInspectorAllowedDropRegions)((AddinExpress.OL.ADXOlInspectorAllowedDropRegions.iarRight | AddinExpress.OL.ADXOlInspectorAllowedDropRegions.iarBottom));
            this.adxDmmInspectorRegionItem.InspectorItemTypes = AddinExpress.OL.ADXOlInspectorItemTypes.iitMessage;
            this.adxDmmInspectorRegionItem.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.ilEditor;
            this.adxDmmInspectorRegionItem.InspectorMode = AddinExpress.OL.ADXOlInspectorMode.imCompose;
            this.adxDmmInspectorRegionItem.IsMinimizedStateAllowed = false;
            this.adxDmmInspectorRegionItem.UseOfficeThemeForBackground = false;
            // 
            //adxOlFCIPrivoRiaFolderView
            // 
            this.adxOlFCIPrivoRiaFolderView.Enabled = false;
            this.adxOlFCIPrivoRiaFolderView.ExplorerLayout = ((AddinExpress.OL.ADXOlExplorerLayout)((AddinExpress.OL.ADXOlExplorerLayout.elFolderBannerStart | AddinExpress.OL.ADXOlExplorerLayout.elCategorizedStart)));
            this.adxOlFCIPrivoRiaFolderView.FormClassName = "PrivoRia.PrivoRiaFolderViewRegion";
            // 
            //adxDmmInspectorRegionItem2
            // 
            this.adxDmmInspectorRegionItem2.AlwaysShowHeader = true;
            this.adxDmmInspectorRegionItem2.DefaultRegionState = AddinExpress.OL.ADXRegionState.rsMinimized;
            this.adxDmmInspectorRegionItem2.FormClassName = "PrivoRia.Regions.DesktopMailMergeRegion2";
            this.adxDmmInspectorRegionItem2.InspectorAllowedDropRegions = (AddinExpress.OL.ADXOlInspectorAllowedDropRegions)((AddinExpress.OL.ADXOlInspectorAllowedDropRegions.iarRight | AddinExpress.OL.ADXOlInspectorAllowedDropRegions.iarBottom));
            this.adxDmmInspectorRegionItem2.InspectorItemTypes = AddinExpress.OL.ADXOlInspectorItemTypes.iitMessage;
            this.adxDmmInspectorRegionItem2.InspectorLayout = AddinExpress.OL.ADXOlInspectorLayout.ilNormal;
            this.adxDmmInspectorRegionItem2.InspectorMode = AddinExpress.OL.ADXOlInspectorMode.imCompose;
            this.adxDmmInspectorRegionItem2.IsMinimizedStateAllowed = false;
            this.adxDmmInspectorRegionItem2.UseOfficeThemeForBackground = false;
            // 
            //adxRibbonTabInspectorCompose
            // 
            this.adxRibbonTabInspectorCompose.Caption = "PrivoRia";
            this.adxRibbonTabInspectorCompose.Controls.Add(this.adxRGInspectorCompose);
            this.adxRibbonTabInspectorCompose.Id = "adxRibbonTab_4de3f1fd03164f55baf29ec47890df89";
            this.adxRibbonTabInspectorCompose.IdMso = "TabNewMailMessage";
            this.adxRibbonTabInspectorCompose.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            // 
            //adxRGInspectorCompose
            // 
            this.adxRGInspectorCompose.Caption = "PrivoRia ";
            this.adxRGInspectorCompose.Controls.Add(this.adxRBInspectorComposeCM);
            this.adxRGInspectorCompose.Controls.Add(this.adxRBInspectorComposeTrackEmail);
            this.adxRGInspectorCompose.Controls.Add(this.adxRBInspectorComposeTrackHyperlinks);
            this.adxRGInspectorCompose.Controls.Add(this.adxRBInspectorComposeMMUseAggregateRecips);
            this.adxRGInspectorCompose.Controls.Add(this.adxRBInspectorComposeMMUploadCSV);
            this.adxRGInspectorCompose.Controls.Add(this.adxRBInspectorComposeMMDesignHTML);
            this.adxRGInspectorCompose.Controls.Add(this.adxRBInspectorComposeMMImportHTMLFile);
            this.adxRGInspectorCompose.Controls.Add(this.adxRBInspectorComposeMMSendLater);
            this.adxRGInspectorCompose.Controls.Add(this.adxRBInspectorComposeMMPreviewMailMerge);
            this.adxRGInspectorCompose.Controls.Add(this.adxRBInspectorComposeHideSidebar);
            this.adxRGInspectorCompose.Controls.Add(this.adxRBInspectorComposeSignOut);
            this.adxRGInspectorCompose.Controls.Add(this.adxRMInspectorComposeMore);
            this.adxRGInspectorCompose.Controls.Add(this.adxRDLInspectorCompose);
            this.adxRGInspectorCompose.Id = "adxRibbonGroup_45f466cc49844334b73ae4270c905b3d";
            this.adxRGInspectorCompose.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRGInspectorCompose.InsertBeforeIdMso = "GroupClipboard";
            this.adxRGInspectorCompose.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRGInspectorCompose.Tag = 1;
            // 
            //adxRBInspectorComposeCM
            // 
            this.adxRBInspectorComposeCM.Caption = "PrivoRia";
            this.adxRBInspectorComposeCM.Id = "adxRibbonButton_e545b6c55dc34906ab0941f346fe2e8d";
            this.adxRBInspectorComposeCM.Image = 18;
            this.adxRBInspectorComposeCM.ImageList = this.imageList32;
            this.adxRBInspectorComposeCM.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeCM.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeCM.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            // 
            //adxRBInspectorComposeTrackEmail
            // 
            this.adxRBInspectorComposeTrackEmail.Caption = "Track Email";
            this.adxRBInspectorComposeTrackEmail.Id = "adxRibbonButton_df9e3c58f33b4aa888dca94cdc638c9f";
            this.adxRBInspectorComposeTrackEmail.Image = 11;
            this.adxRBInspectorComposeTrackEmail.ImageList = this.imageList32;
            this.adxRBInspectorComposeTrackEmail.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeTrackEmail.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeTrackEmail.ScreenTip = "PrivoRia";
            this.adxRBInspectorComposeTrackEmail.SuperTip = "Track this email message using PrivoRia";
            this.adxRBInspectorComposeTrackEmail.Tag = 2;
            this.adxRBInspectorComposeTrackEmail.ToggleButton = true;
            // 
            //adxRBInspectorComposeTrackHyperlinks
            // 
            this.adxRBInspectorComposeTrackHyperlinks.Caption = "Track Links";
            this.adxRBInspectorComposeTrackHyperlinks.Id = "adxRibbonButton_abe0b70f7cba4468af633f2ba1692dd3";
            this.adxRBInspectorComposeTrackHyperlinks.Image = 13;
            this.adxRBInspectorComposeTrackHyperlinks.ImageList = this.imageList32;
            this.adxRBInspectorComposeTrackHyperlinks.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeTrackHyperlinks.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeTrackHyperlinks.ScreenTip = "PrivoRia";
            this.adxRBInspectorComposeTrackHyperlinks.SuperTip = "Convert hyperlinks in message to PrivoRia tracked links upon sending";
            this.adxRBInspectorComposeTrackHyperlinks.Tag = 3;
            this.adxRBInspectorComposeTrackHyperlinks.ToggleButton = true;
            // 
            //adxRBInspectorComposeMMUseAggregateRecips
            // 
            this.adxRBInspectorComposeMMUseAggregateRecips.Caption = "Track Aggregate";
            this.adxRBInspectorComposeMMUseAggregateRecips.Id = "adxRibbonButton_6933b9682e4745fea16dc6c0179b5d44";
            this.adxRBInspectorComposeMMUseAggregateRecips.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeMMUseAggregateRecips.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeMMUseAggregateRecips.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBInspectorComposeMMUseAggregateRecips.SuperTip = "Only track the aggregate opens from your mail merge. Note that you won\'t see exac" +
   "tly WHO opened your email.";
            this.adxRBInspectorComposeMMUseAggregateRecips.ToggleButton = true;
            this.adxRBInspectorComposeMMUseAggregateRecips.Visible = false;
            // 
            //adxRBInspectorComposeMMUploadCSV
            // 
            this.adxRBInspectorComposeMMUploadCSV.Caption = "Upload CSV";
            this.adxRBInspectorComposeMMUploadCSV.Id = "adxRibbonButton_95acf9f5c0ba460da3780e98dbc2d8ce";
            this.adxRBInspectorComposeMMUploadCSV.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeMMUploadCSV.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeMMUploadCSV.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBInspectorComposeMMUploadCSV.Visible = false;
            // 
            //adxRBInspectorComposeMMDesignHTML
            // 
            this.adxRBInspectorComposeMMDesignHTML.Caption = "Design HTML";
            this.adxRBInspectorComposeMMDesignHTML.Id = "adxRibbonButton_ae6030c52a02472d981183cb0fb7d05d";
            this.adxRBInspectorComposeMMDesignHTML.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeMMDesignHTML.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeMMDesignHTML.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBInspectorComposeMMDesignHTML.SuperTip = "Design your email templates online";
            this.adxRBInspectorComposeMMDesignHTML.Visible = false;
            // 
            //adxRBInspectorComposeMMImportHTMLFile
            // 
            this.adxRBInspectorComposeMMImportHTMLFile.Caption = "Import HTML";
            this.adxRBInspectorComposeMMImportHTMLFile.Id = "adxRibbonButton_b6ca935bd73046e18ae8000d5f278e88";
            this.adxRBInspectorComposeMMImportHTMLFile.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeMMImportHTMLFile.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeMMImportHTMLFile.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBInspectorComposeMMImportHTMLFile.Visible = false;
            // 
            //adxRBInspectorComposeMMSendLater
            // 
            this.adxRBInspectorComposeMMSendLater.Caption = "Send Later";
            this.adxRBInspectorComposeMMSendLater.Id = "adxRibbonButton_93b38338d6a241ae96316f6c7f861398";
            this.adxRBInspectorComposeMMSendLater.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeMMSendLater.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeMMSendLater.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBInspectorComposeMMSendLater.SuperTip = "Schedule your emails to go out at a specific time.";
            this.adxRBInspectorComposeMMSendLater.Visible = false;
            // 
            //adxRBInspectorComposeMMPreviewMailMerge
            // 
            this.adxRBInspectorComposeMMPreviewMailMerge.Caption = "Preview";
            this.adxRBInspectorComposeMMPreviewMailMerge.Id = "adxRibbonButton_b3b47831c774404ba7f1c2b396feedc4";
            this.adxRBInspectorComposeMMPreviewMailMerge.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeMMPreviewMailMerge.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeMMPreviewMailMerge.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBInspectorComposeMMPreviewMailMerge.SuperTip = "This feature will search for the fields you inserted into your email, and show yo" +
   "u the corresponding values. Please double check the results to ensure every fiel" +
   "d has a value.";
            this.adxRBInspectorComposeMMPreviewMailMerge.Visible = false;
            // 
            //adxRBInspectorComposeHideSidebar
            // 
            this.adxRBInspectorComposeHideSidebar.Caption = "Hide Sidebar";
            this.adxRBInspectorComposeHideSidebar.Id = "adxRibbonButton_c9964befbd1942c1b172c4450f3e08db";
            this.adxRBInspectorComposeHideSidebar.Image = 9;
            this.adxRBInspectorComposeHideSidebar.ImageList = this.imageList16;
            this.adxRBInspectorComposeHideSidebar.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeHideSidebar.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeHideSidebar.ScreenTip = "PrivoRia";
            // 
            //imageList16
            // 
            this.imageList16.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList16.ImageStream")));
            this.imageList16.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList16.Images.SetKeyName(0, "Close.png");
            this.imageList16.Images.SetKeyName(1, "Exclamation_Triangle_16x16.png");
            this.imageList16.Images.SetKeyName(2, "Info_14x14.png");
            this.imageList16.Images.SetKeyName(3, "Menu_17x19.png");
            this.imageList16.Images.SetKeyName(4, "Menu_17x19_Exclamation.png");
            this.imageList16.Images.SetKeyName(5, "Refresh_14x14.png");
            this.imageList16.Images.SetKeyName(6, "Star.png");
            this.imageList16.Images.SetKeyName(7, "Star_D.png");
            this.imageList16.Images.SetKeyName(8, "AddToSalesForce_16.png");
            this.imageList16.Images.SetKeyName(9, "EmailStats.png");
            this.imageList16.Images.SetKeyName(10, "LogFile.png");
            this.imageList16.Images.SetKeyName(11, "MonkeyTail.png");
            this.imageList16.Images.SetKeyName(12, "Preferences.png");
            this.imageList16.Images.SetKeyName(13, "Signature.png");
            this.imageList16.Images.SetKeyName(14, "Video_16.png");
            // 
            //adxRBInspectorComposeSignOut
            // 
            this.adxRBInspectorComposeSignOut.Caption = "Sign Out";
            this.adxRBInspectorComposeSignOut.Id = "adxRibbonButton_e94f8a26647c4b889c5546d2c2fa4816";
            this.adxRBInspectorComposeSignOut.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeSignOut.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeSignOut.ScreenTip = "PrivoRia";
            this.adxRBInspectorComposeSignOut.SuperTip = "Sign out of your PrivoRia account";
            this.adxRBInspectorComposeSignOut.Visible = false;
            // 
            //adxRMInspectorComposeMore
            // 
            this.adxRMInspectorComposeMore.Caption = "More";
            this.adxRMInspectorComposeMore.Controls.Add(this.adxRBInspectorComposeBCCToSF);
            this.adxRMInspectorComposeMore.Controls.Add(this.adxRBInspectorComposeSFTemplates);
            this.adxRMInspectorComposeMore.Controls.Add(this.adxRBInspectorComposeEmailTemplates);
            this.adxRMInspectorComposeMore.Controls.Add(this.adxRMInspectorComposeMMDDG);
            this.adxRMInspectorComposeMore.Id = "adxRibbonMenu_a1f67f042ce4451dbe8fe681046d1b1c";
            this.adxRMInspectorComposeMore.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRMInspectorComposeMore.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            // 
            //adxRBInspectorComposeBCCToSF
            // 
            this.adxRBInspectorComposeBCCToSF.Caption = "Bcc to Salesforce";
            this.adxRBInspectorComposeBCCToSF.Id = "adxRibbonButton_4d1bee704d494cb58cf918d11143865b";
            this.adxRBInspectorComposeBCCToSF.Image = 6;
            this.adxRBInspectorComposeBCCToSF.ImageList = this.imageList32;
            this.adxRBInspectorComposeBCCToSF.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeBCCToSF.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeBCCToSF.ScreenTip = "PrivoRia";
            this.adxRBInspectorComposeBCCToSF.SuperTip = "Bcc this email to your Salesforce account upon sending";
            this.adxRBInspectorComposeBCCToSF.Tag = 4;
            this.adxRBInspectorComposeBCCToSF.ToggleButton = true;
            // 
            //adxRBInspectorComposeSFTemplates
            // 
            this.adxRBInspectorComposeSFTemplates.Caption = "Salesforce Templates";
            this.adxRBInspectorComposeSFTemplates.Id = "adxRibbonButton_726d36eb25214be192c11dcf29c66acc";
            this.adxRBInspectorComposeSFTemplates.Image = 7;
            this.adxRBInspectorComposeSFTemplates.ImageList = this.imageList32;
            this.adxRBInspectorComposeSFTemplates.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeSFTemplates.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeSFTemplates.ScreenTip = "PrivoRia";
            this.adxRBInspectorComposeSFTemplates.SuperTip = "Insert email templates from Salesforce";
            this.adxRBInspectorComposeSFTemplates.Tag = 5;
            // 
            //adxRBInspectorComposeEmailTemplates
            // 
            this.adxRBInspectorComposeEmailTemplates.Caption = "Email Templates";
            this.adxRBInspectorComposeEmailTemplates.Id = "adxRibbonButton_7f5f9237e5bb4e2c8a83d2924cc50e53";
            this.adxRBInspectorComposeEmailTemplates.Image = 7;
            this.adxRBInspectorComposeEmailTemplates.ImageList = this.imageList32;
            this.adxRBInspectorComposeEmailTemplates.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeEmailTemplates.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeEmailTemplates.ScreenTip = "PrivoRia";
            this.adxRBInspectorComposeEmailTemplates.SuperTip = "Insert your PrivoRia email templates";
            // 
            //adxRMInspectorComposeMMDDG
            // 
            this.adxRMInspectorComposeMMDDG.Caption = "Dynamic Distribution Groups";
            this.adxRMInspectorComposeMMDDG.Controls.Add(this.adxRBInspectorComposeMMDDGsEnabled);
            this.adxRMInspectorComposeMMDDG.Controls.Add(this.adxRBInspectorComposeMMDDGFullContactDetails);
            this.adxRMInspectorComposeMMDDG.Controls.Add(this.adxRBInspectorComposeMMDDGUseAD);
            this.adxRMInspectorComposeMMDDG.Id = "adxRibbonMenu_092e2429a77b471fa00d6422ae81d36e";
            this.adxRMInspectorComposeMMDDG.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRMInspectorComposeMMDDG.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRMInspectorComposeMMDDG.ScreenTip = "PrivoRia Mail Merge";
            this.adxRMInspectorComposeMMDDG.Visible = false;
            // 
            //adxRBInspectorComposeMMDDGsEnabled
            // 
            this.adxRBInspectorComposeMMDDGsEnabled.Caption = "Enable access to Dynamic Distribution Groups";
            this.adxRBInspectorComposeMMDDGsEnabled.Id = "adxRibbonButton_fec42bc7d0e342fd896e8d0753a8cbda";
            this.adxRBInspectorComposeMMDDGsEnabled.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeMMDDGsEnabled.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeMMDDGsEnabled.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBInspectorComposeMMDDGsEnabled.SuperTip = resources.GetString("adxRBInspectorComposeMMDDGsEnabled.SuperTip");
            this.adxRBInspectorComposeMMDDGsEnabled.ToggleButton = true;
            // 
            //adxRBInspectorComposeMMDDGFullContactDetails
            // 
            this.adxRBInspectorComposeMMDDGFullContactDetails.Caption = "Retrieve full Contact details";
            this.adxRBInspectorComposeMMDDGFullContactDetails.Id = "adxRibbonButton_054fb506937f462aa2dd3e3fe4809554";
            this.adxRBInspectorComposeMMDDGFullContactDetails.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeMMDDGFullContactDetails.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeMMDDGFullContactDetails.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBInspectorComposeMMDDGFullContactDetails.SuperTip = resources.GetString("adxRBInspectorComposeMMDDGFullContactDetails.SuperTip");
            this.adxRBInspectorComposeMMDDGFullContactDetails.ToggleButton = true;
            // 
            //adxRBInspectorComposeMMDDGUseAD
            // 
            this.adxRBInspectorComposeMMDDGUseAD.Caption = "Use logged in Windows credentials";
            this.adxRBInspectorComposeMMDDGUseAD.Id = "adxRibbonButton_44b12acf381f48899aa6df93dbee9ce6";
            this.adxRBInspectorComposeMMDDGUseAD.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorComposeMMDDGUseAD.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRBInspectorComposeMMDDGUseAD.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBInspectorComposeMMDDGUseAD.SuperTip = resources.GetString("adxRBInspectorComposeMMDDGUseAD.SuperTip");
            this.adxRBInspectorComposeMMDDGUseAD.ToggleButton = true;
            // 
            //adxRDLInspectorCompose
            // 
            this.adxRDLInspectorCompose.Id = "adxRibbonDialogBoxLauncher_1b454f69c5d343a684c2fcc99cbc22db";
            this.adxRDLInspectorCompose.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRDLInspectorCompose.OnAction += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRDLInspectorCompose_OnAction);
            // 
            //adxRibbonTabExplorerHome
            // 
            this.adxRibbonTabExplorerHome.Caption = "HOME";
            this.adxRibbonTabExplorerHome.Controls.Add(this.adxRGHomePrivoRia);
            this.adxRibbonTabExplorerHome.Id = "adxRibbonTab_088219ffb773441397b7b17acdf3a545";
            this.adxRibbonTabExplorerHome.IdMso = "TabMail";
            this.adxRibbonTabExplorerHome.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            //adxRGHomePrivoRia
            // 
            this.adxRGHomePrivoRia.Caption = "PrivoRia";
            this.adxRGHomePrivoRia.Controls.Add(this.adxRBExplorerIC);
            this.adxRGHomePrivoRia.Controls.Add(this.adxRMExplorerMailMerge);
            this.adxRGHomePrivoRia.Controls.Add(this.adxRBExplorerDashboard);
            this.adxRGHomePrivoRia.Controls.Add(this.adxRBExplorerNewMailMerge);
            this.adxRGHomePrivoRia.Controls.Add(this.adxRBExplorerHideSidebar);
            this.adxRGHomePrivoRia.Controls.Add(this.adxRibbonButtonTest);
            this.adxRGHomePrivoRia.Controls.Add(this.adxRDBLExplorerHome);
            this.adxRGHomePrivoRia.Id = "adxRibbonGroup_fb04f532361944eaa860028d3a2b1581";
            this.adxRGHomePrivoRia.Image = 18;
            this.adxRGHomePrivoRia.ImageList = this.imageList32;
            this.adxRGHomePrivoRia.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRGHomePrivoRia.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            //adxRBExplorerIC
            // 
            this.adxRBExplorerIC.Caption = "Internal Communications";
            this.adxRBExplorerIC.Id = "adxRibbonButton_49094dd4800a4a00b1023e43c9456996";
            this.adxRBExplorerIC.Image = 18;
            this.adxRBExplorerIC.ImageList = this.imageList32;
            this.adxRBExplorerIC.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBExplorerIC.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBExplorerIC.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRBExplorerIC.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBExplorerIC_OnClick);
            // 
            //adxRMExplorerMailMerge
            // 
            this.adxRMExplorerMailMerge.Caption = "Mail Merge";
            this.adxRMExplorerMailMerge.Controls.Add(this.adxRBExplorerMailMergeCloud);
            this.adxRMExplorerMailMerge.Controls.Add(this.adxRBExplorerMailMergeDesktop);
            this.adxRMExplorerMailMerge.Controls.Add(this.adxRBExplorerMailMergeDesktop2);
            this.adxRMExplorerMailMerge.Id = "adxRibbonMenu_e14685ad52d2478f9701660999bc1d0d";
            this.adxRMExplorerMailMerge.Image = 18;
            this.adxRMExplorerMailMerge.ImageList = this.imageList32;
            this.adxRMExplorerMailMerge.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRMExplorerMailMerge.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRMExplorerMailMerge.ScreenTip = "PrivoRia Mail Merge";
            this.adxRMExplorerMailMerge.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            // 
            //adxRBExplorerMailMergeCloud
            // 
            this.adxRBExplorerMailMergeCloud.Caption = "Mail Merge with Office 365";
            this.adxRBExplorerMailMergeCloud.Id = "adxRibbonButton_db5a1d88239c42f9ba0e55d48c66aacf";
            this.adxRBExplorerMailMergeCloud.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBExplorerMailMergeCloud.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBExplorerMailMergeCloud.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBExplorerMailMergeCloud.SuperTip = resources.GetString("adxRBExplorerMailMergeCloud.SuperTip");
            this.adxRBExplorerMailMergeCloud.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBExplorerMailMergeCloud_OnClick);
            // 
            //adxRBExplorerMailMergeDesktop
            // 
            this.adxRBExplorerMailMergeDesktop.Caption = "Mail Merge on the Desktop";
            this.adxRBExplorerMailMergeDesktop.Id = "adxRibbonButton_3815b98307e74117942a21ab8df81037";
            this.adxRBExplorerMailMergeDesktop.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBExplorerMailMergeDesktop.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBExplorerMailMergeDesktop.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBExplorerMailMergeDesktop.SuperTip = resources.GetString("adxRBExplorerMailMergeDesktop.SuperTip");
            this.adxRBExplorerMailMergeDesktop.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBExplorerMailMergeDesktop_OnClick);
            // 
            //adxRBExplorerMailMergeDesktop2
            // 
            this.adxRBExplorerMailMergeDesktop2.Caption = "Mail Merge on the Desktop (beta)";
            this.adxRBExplorerMailMergeDesktop2.Id = "adxRibbonButton_fdd56e4a992d4b2ca94968f891b6a17a";
            this.adxRBExplorerMailMergeDesktop2.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBExplorerMailMergeDesktop2.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBExplorerMailMergeDesktop2.ScreenTip = "PrivoRia Mail Merge";
            this.adxRBExplorerMailMergeDesktop2.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBExplorerMailMergeDesktop2_OnClick);
            // 
            //adxRBExplorerDashboard
            // 
            this.adxRBExplorerDashboard.Caption = "Dashboard";
            this.adxRBExplorerDashboard.Id = "adxRibbonButton_8434c3be3e1a4416b81284179acc8cbb";
            this.adxRBExplorerDashboard.Image = 17;
            this.adxRBExplorerDashboard.ImageList = this.imageList32;
            this.adxRBExplorerDashboard.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBExplorerDashboard.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBExplorerDashboard.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            // 
            //adxRBExplorerNewMailMerge
            // 
            this.adxRBExplorerNewMailMerge.Caption = "Mail Merge";
            this.adxRBExplorerNewMailMerge.Id = "adxRibbonButton_dc218ff1b55145ef926080214e5396dd";
            this.adxRBExplorerNewMailMerge.Image = 2;
            this.adxRBExplorerNewMailMerge.ImageList = this.imageList32;
            this.adxRBExplorerNewMailMerge.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBExplorerNewMailMerge.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBExplorerNewMailMerge.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRBExplorerNewMailMerge.Visible = false;
            this.adxRBExplorerNewMailMerge.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRBExplorerNewMailMerge_OnClick);
            // 
            //adxRBExplorerHideSidebar
            // 
            this.adxRBExplorerHideSidebar.Caption = "Hide Sidebar";
            this.adxRBExplorerHideSidebar.Id = "adxRibbonButton_1cf68645ec9f4993b64c8200809f5b3d";
            this.adxRBExplorerHideSidebar.Image = 16;
            this.adxRBExplorerHideSidebar.ImageList = this.imageList32;
            this.adxRBExplorerHideSidebar.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBExplorerHideSidebar.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBExplorerHideSidebar.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            // 
            //adxRibbonButtonTest
            // 
            this.adxRibbonButtonTest.Caption = "Test";
            this.adxRibbonButtonTest.Id = "adxRibbonButton_b1e4d01201f545e8bd661ae21ecdc40f";
            this.adxRibbonButtonTest.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButtonTest.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRibbonButtonTest.Visible = false;
            this.adxRibbonButtonTest.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButtonTest_OnClick);
            // 
            //adxRDBLExplorerHome
            // 
            this.adxRDBLExplorerHome.Id = "adxRibbonDialogBoxLauncher_4c30bd60039549709c716e45c268d39d";
            this.adxRDBLExplorerHome.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRDBLExplorerHome.OnAction += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRDBLExplorerHome_OnAction);
            // 
            //adxRibbonTabInlineReply
            // 
            this.adxRibbonTabInlineReply.Caption = "PrivoRia";
            this.adxRibbonTabInlineReply.Context = "Outlook.TabComposeTools";
            this.adxRibbonTabInlineReply.Controls.Add(this.adxRGInlineReply);
            this.adxRibbonTabInlineReply.Id = "adxRibbonTab_4de3f1fd03164f55baf29ec47890df80";
            this.adxRibbonTabInlineReply.IdMso = "TabMessage";
            this.adxRibbonTabInlineReply.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            //adxRGInlineReply
            // 
            this.adxRGInlineReply.Caption = "PrivoRia";
            this.adxRGInlineReply.Controls.Add(this.adxRBInlineTrackEmail);
            this.adxRGInlineReply.Controls.Add(this.adxRBInlineTrackHyperlinks);
            this.adxRGInlineReply.Controls.Add(this.adxRBInlineSFTemplates);
            this.adxRGInlineReply.Controls.Add(this.adxRBInlineBccToSF);
            this.adxRGInlineReply.Controls.Add(this.adxRDBLInlineReply);
            this.adxRGInlineReply.Id = "adxRibbonGroup_0a6edea3c61d48b68f2ecb6fc7a1541z";
            this.adxRGInlineReply.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRGInlineReply.InsertAfterIdMso = "GroupNames";
            this.adxRGInlineReply.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            // 
            //adxRBInlineTrackEmail
            // 
            this.adxRBInlineTrackEmail.Caption = "Track Email";
            this.adxRBInlineTrackEmail.Id = "adxRibbonButton_612c5fff77b64f5b980a7ed733d910ez";
            this.adxRBInlineTrackEmail.Image = 11;
            this.adxRBInlineTrackEmail.ImageList = this.imageList32;
            this.adxRBInlineTrackEmail.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInlineTrackEmail.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBInlineTrackEmail.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRBInlineTrackEmail.SuperTip = "Track this email message using PrivoRia";
            this.adxRBInlineTrackEmail.ToggleButton = true;
            // 
            //adxRBInlineTrackHyperlinks
            // 
            this.adxRBInlineTrackHyperlinks.Caption = "Track Hyperlinks";
            this.adxRBInlineTrackHyperlinks.Id = "adxRibbonButton_7fc837903c1b4a14881abd7efab606b2";
            this.adxRBInlineTrackHyperlinks.Image = 13;
            this.adxRBInlineTrackHyperlinks.ImageList = this.imageList32;
            this.adxRBInlineTrackHyperlinks.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInlineTrackHyperlinks.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBInlineTrackHyperlinks.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRBInlineTrackHyperlinks.SuperTip = "Convert hyperlinks in message to PrivoRia tracked links upon sending";
            this.adxRBInlineTrackHyperlinks.ToggleButton = true;
            // 
            //adxRBInlineSFTemplates
            // 
            this.adxRBInlineSFTemplates.Caption = "Salesforce Templates";
            this.adxRBInlineSFTemplates.Id = "adxRibbonButton_68ce32519d8546a088edd2d6f4104dca";
            this.adxRBInlineSFTemplates.Image = 7;
            this.adxRBInlineSFTemplates.ImageList = this.imageList32;
            this.adxRBInlineSFTemplates.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInlineSFTemplates.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBInlineSFTemplates.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            // 
            //adxRBInlineBccToSF
            // 
            this.adxRBInlineBccToSF.Caption = "Bcc To Salesforce";
            this.adxRBInlineBccToSF.Id = "adxRibbonButton_b97a2f0c7b324cedb3bd71df74b083a4";
            this.adxRBInlineBccToSF.Image = 6;
            this.adxRBInlineBccToSF.ImageList = this.imageList32;
            this.adxRBInlineBccToSF.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInlineBccToSF.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRBInlineBccToSF.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRBInlineBccToSF.SuperTip = "Bcc this email to your Salesforce account upon sending";
            this.adxRBInlineBccToSF.ToggleButton = true;
            // 
            //adxRDBLInlineReply
            // 
            this.adxRDBLInlineReply.Id = "adxRibbonDialogBoxLauncher_178c78fe1af54587a877b39d0e2cb84a";
            this.adxRDBLInlineReply.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookExplorer;
            this.adxRDBLInlineReply.OnAction += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRDBLInlineReply_OnAction);
            // 
            //adxRibbonTabInspectorRead
            // 
            this.adxRibbonTabInspectorRead.Caption = "Message";
            this.adxRibbonTabInspectorRead.Controls.Add(this.adxRGInspectorRead);
            this.adxRibbonTabInspectorRead.Id = "adxRibbonTab_088219ffb773441397b7b17acdf3a549";
            this.adxRibbonTabInspectorRead.IdMso = "TabReadMessage";
            this.adxRibbonTabInspectorRead.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            // 
            //adxRGInspectorRead
            // 
            this.adxRGInspectorRead.Caption = "PrivoRia";
            this.adxRGInspectorRead.Controls.Add(this.adxRBInspectorReadHideSidebar);
            this.adxRGInspectorRead.Controls.Add(this.adxRibbonButton3);
            this.adxRGInspectorRead.Controls.Add(this.adxRDLInspectorRead);
            this.adxRGInspectorRead.Id = "adxRibbonGroup_fb04f532361944eaa860028d3a2b1589";
            this.adxRGInspectorRead.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRGInspectorRead.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            // 
            //adxRBInspectorReadHideSidebar
            // 
            this.adxRBInspectorReadHideSidebar.Caption = "Hide Sidebar";
            this.adxRBInspectorReadHideSidebar.Id = "adxRibbonButton_0711a649cc164f9987d0ce7809bab552";
            this.adxRBInspectorReadHideSidebar.Image = 16;
            this.adxRBInspectorReadHideSidebar.ImageList = this.imageList32;
            this.adxRBInspectorReadHideSidebar.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorReadHideSidebar.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.adxRBInspectorReadHideSidebar.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            // 
            //adxRibbonButton3
            // 
            this.adxRibbonButton3.Caption = "adxRibbonButton3";
            this.adxRibbonButton3.Id = "adxRibbonButton_0d57822c85954f688c0ea290110820c3";
            this.adxRibbonButton3.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton3.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.adxRibbonButton3.Visible = false;
            // 
            //adxRDLInspectorRead
            // 
            this.adxRDLInspectorRead.Id = "adxRibbonDialogBoxLauncher_5be019cfab3f49e9b6bf7b626964aa67";
            this.adxRDLInspectorRead.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailRead;
            this.adxRDLInspectorRead.OnAction += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRDLInspectorRead_OnAction);
            // 
            //adxOlExplorerCommandBar1
            // 
            this.adxOlExplorerCommandBar1.CommandBarName = "PrivoRia";
            this.adxOlExplorerCommandBar1.CommandBarTag = "9b242dfa-87ea-4fa4-bfdd-c5816216c5a5";
            this.adxOlExplorerCommandBar1.Controls.Add(this.adxCommandBarButtonToggleSidebarView);
            this.adxOlExplorerCommandBar1.Controls.Add(this.adxCommandBarButtonBarPreferences);
            this.adxOlExplorerCommandBar1.Controls.Add(this.adxCommandBarButtonMailMerge);
            this.adxOlExplorerCommandBar1.Controls.Add(this.adxCommandBarButtonBarSidebar);
            this.adxOlExplorerCommandBar1.RowIndex = 2;
            this.adxOlExplorerCommandBar1.UpdateCounter = 279;
            // 
            //adxCommandBarButtonToggleSidebarView
            // 
            this.adxCommandBarButtonToggleSidebarView.Caption = "Email Tracking ON, Salesforce OFF";
            this.adxCommandBarButtonToggleSidebarView.ControlTag = "581e4ff3-65de-40bc-803d-310bf207dc3f";
            this.adxCommandBarButtonToggleSidebarView.Image = 8;
            this.adxCommandBarButtonToggleSidebarView.ImageList = this.imageList16;
            this.adxCommandBarButtonToggleSidebarView.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButtonToggleSidebarView.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.eitNone;
            this.adxCommandBarButtonToggleSidebarView.OlItemTypeAction = AddinExpress.MSO.ADXOLItemTypeAction.OLITA_CurrentOrBlank;
            this.adxCommandBarButtonToggleSidebarView.State = AddinExpress.MSO.ADXMsoButtonState.adxMsoButtonDown;
            this.adxCommandBarButtonToggleSidebarView.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButtonToggleSidebarView.UpdateCounter = 13;
            this.adxCommandBarButtonToggleSidebarView.Visible = false;
            this.adxCommandBarButtonToggleSidebarView.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButtonToggleSidebarView_Click);
            // 
            //adxCommandBarButtonBarPreferences
            // 
            this.adxCommandBarButtonBarPreferences.Caption = "Sending Preferences";
            this.adxCommandBarButtonBarPreferences.ControlTag = "211b337f-642f-403a-aed8-b941be82ba6e";
            this.adxCommandBarButtonBarPreferences.Image = 12;
            this.adxCommandBarButtonBarPreferences.ImageList = this.imageList16;
            this.adxCommandBarButtonBarPreferences.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButtonBarPreferences.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.eitNone;
            this.adxCommandBarButtonBarPreferences.OlItemTypeAction = AddinExpress.MSO.ADXOLItemTypeAction.OLITA_CurrentOrBlank;
            this.adxCommandBarButtonBarPreferences.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButtonBarPreferences.UpdateCounter = 10;
            this.adxCommandBarButtonBarPreferences.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButtonBarPreferences_Click);
            // 
            //adxCommandBarButtonMailMerge
            // 
            this.adxCommandBarButtonMailMerge.Caption = "Mail Merge";
            this.adxCommandBarButtonMailMerge.ControlTag = "d525071b-1704-4789-a474-ce93caef8a65";
            this.adxCommandBarButtonMailMerge.Image = 11;
            this.adxCommandBarButtonMailMerge.ImageList = this.imageList16;
            this.adxCommandBarButtonMailMerge.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButtonMailMerge.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.eitNone;
            this.adxCommandBarButtonMailMerge.OlItemTypeAction = AddinExpress.MSO.ADXOLItemTypeAction.OLITA_CurrentOrBlank;
            this.adxCommandBarButtonMailMerge.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButtonMailMerge.UpdateCounter = 9;
            this.adxCommandBarButtonMailMerge.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButtonMailMerge_Click);
            // 
            //adxCommandBarButtonBarSidebar
            // 
            this.adxCommandBarButtonBarSidebar.Caption = "Hide Sidebar";
            this.adxCommandBarButtonBarSidebar.ControlTag = "eed21c13-7939-488d-bd3b-ab8ad7b9be3a";
            this.adxCommandBarButtonBarSidebar.Image = 9;
            this.adxCommandBarButtonBarSidebar.ImageList = this.imageList16;
            this.adxCommandBarButtonBarSidebar.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButtonBarSidebar.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.eitNone;
            this.adxCommandBarButtonBarSidebar.OlItemTypeAction = AddinExpress.MSO.ADXOLItemTypeAction.OLITA_CurrentOrBlank;
            this.adxCommandBarButtonBarSidebar.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButtonBarSidebar.UpdateCounter = 10;
            // 
            //adxOlExplorerMainMenu1
            // 
            this.adxOlExplorerMainMenu1.CommandBarName = "Menu Bar";
            this.adxOlExplorerMainMenu1.CommandBarTag = "faaeca83-a46a-45f6-aff5-0bc81abd3a55";
            this.adxOlExplorerMainMenu1.Controls.Add(this.adxCommandBarPopup1);
            this.adxOlExplorerMainMenu1.Temporary = true;
            this.adxOlExplorerMainMenu1.UpdateCounter = 166;
            this.adxOlExplorerMainMenu1.UseForRibbon = true;
            // 
            //adxCommandBarPopup1
            // 
            this.adxCommandBarPopup1.Caption = "PrivoRia";
            this.adxCommandBarPopup1.Controls.Add(this.adxCommandBarButtonSidebar);
            this.adxCommandBarPopup1.Controls.Add(this.adxCommandBarButtonIntroVideo);
            this.adxCommandBarPopup1.Controls.Add(this.adxCommandBarButtonSendLogFiles);
            this.adxCommandBarPopup1.Controls.Add(this.adxCommandBarButtonSendingPreferences);
            this.adxCommandBarPopup1.Controls.Add(this.adxCommandBarButtonAbout);
            this.adxCommandBarPopup1.ControlTag = "b62269b3-6922-4d5b-854f-2b3347822a16";
            this.adxCommandBarPopup1.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.eitNone;
            this.adxCommandBarPopup1.Temporary = true;
            this.adxCommandBarPopup1.UpdateCounter = 2;
            // 
            //adxCommandBarButtonSidebar
            // 
            this.adxCommandBarButtonSidebar.Caption = "Hide Sidebar";
            this.adxCommandBarButtonSidebar.ControlTag = "43dd899b-9fb1-4a83-a211-2f11765ea43d";
            this.adxCommandBarButtonSidebar.Image = 3;
            this.adxCommandBarButtonSidebar.ImageList = this.imageList16;
            this.adxCommandBarButtonSidebar.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButtonSidebar.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.eitNone;
            this.adxCommandBarButtonSidebar.OlItemTypeAction = AddinExpress.MSO.ADXOLItemTypeAction.OLITA_CurrentOrBlank;
            this.adxCommandBarButtonSidebar.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButtonSidebar.Temporary = true;
            this.adxCommandBarButtonSidebar.UpdateCounter = 11;
            // 
            //adxCommandBarButtonIntroVideo
            // 
            this.adxCommandBarButtonIntroVideo.BeginGroup = true;
            this.adxCommandBarButtonIntroVideo.Caption = "Intro Video";
            this.adxCommandBarButtonIntroVideo.ControlTag = "6d6bc20b-001d-47ae-a629-95c7dddedb77";
            this.adxCommandBarButtonIntroVideo.Image = 14;
            this.adxCommandBarButtonIntroVideo.ImageList = this.imageList16;
            this.adxCommandBarButtonIntroVideo.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButtonIntroVideo.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.eitNone;
            this.adxCommandBarButtonIntroVideo.OlItemTypeAction = AddinExpress.MSO.ADXOLItemTypeAction.OLITA_CurrentOrBlank;
            this.adxCommandBarButtonIntroVideo.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButtonIntroVideo.Temporary = true;
            this.adxCommandBarButtonIntroVideo.UpdateCounter = 14;
            this.adxCommandBarButtonIntroVideo.Visible = false;
            this.adxCommandBarButtonIntroVideo.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButtonIntroVideo_Click);
            // 
            //adxCommandBarButtonSendLogFiles
            // 
            this.adxCommandBarButtonSendLogFiles.Caption = "Send Log Files";
            this.adxCommandBarButtonSendLogFiles.ControlTag = "69755686-7a4a-4335-87a5-fffda6ce7a1c";
            this.adxCommandBarButtonSendLogFiles.Image = 10;
            this.adxCommandBarButtonSendLogFiles.ImageList = this.imageList16;
            this.adxCommandBarButtonSendLogFiles.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButtonSendLogFiles.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.eitNone;
            this.adxCommandBarButtonSendLogFiles.OlItemTypeAction = AddinExpress.MSO.ADXOLItemTypeAction.OLITA_CurrentOrBlank;
            this.adxCommandBarButtonSendLogFiles.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButtonSendLogFiles.Temporary = true;
            this.adxCommandBarButtonSendLogFiles.UpdateCounter = 18;
            this.adxCommandBarButtonSendLogFiles.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButtonSendLogFiles_Click);
            // 
            //adxCommandBarButtonSendingPreferences
            // 
            this.adxCommandBarButtonSendingPreferences.Caption = "Sending Preferences";
            this.adxCommandBarButtonSendingPreferences.ControlTag = "b1a3dcd0-f844-4794-a8d2-c84e41761075";
            this.adxCommandBarButtonSendingPreferences.Image = 12;
            this.adxCommandBarButtonSendingPreferences.ImageList = this.imageList16;
            this.adxCommandBarButtonSendingPreferences.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButtonSendingPreferences.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.eitNone;
            this.adxCommandBarButtonSendingPreferences.OlItemTypeAction = AddinExpress.MSO.ADXOLItemTypeAction.OLITA_CurrentOrBlank;
            this.adxCommandBarButtonSendingPreferences.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButtonSendingPreferences.Temporary = true;
            this.adxCommandBarButtonSendingPreferences.UpdateCounter = 12;
            this.adxCommandBarButtonSendingPreferences.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButtonSendingPreferences_Click);
            // 
            //adxCommandBarButtonAbout
            // 
            this.adxCommandBarButtonAbout.BeginGroup = true;
            this.adxCommandBarButtonAbout.Caption = "About";
            this.adxCommandBarButtonAbout.ControlTag = "7c96194f-63d5-4ff3-b1cb-7ffe27eaee9b";
            this.adxCommandBarButtonAbout.Image = 11;
            this.adxCommandBarButtonAbout.ImageList = this.imageList16;
            this.adxCommandBarButtonAbout.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxCommandBarButtonAbout.OlInspectorItemTypes = AddinExpress.MSO.ADXOlInspectorItemTypes.eitNone;
            this.adxCommandBarButtonAbout.OlItemTypeAction = AddinExpress.MSO.ADXOLItemTypeAction.OLITA_CurrentOrBlank;
            this.adxCommandBarButtonAbout.Style = AddinExpress.MSO.ADXMsoButtonStyle.adxMsoButtonIconAndCaption;
            this.adxCommandBarButtonAbout.Temporary = true;
            this.adxCommandBarButtonAbout.UpdateCounter = 11;
            this.adxCommandBarButtonAbout.Click += new AddinExpress.MSO.ADXClick_EventHandler(this.adxCommandBarButtonAbout_Click);
            // 
            //adxRibbonCommandPlainText
            // 
            this.adxRibbonCommandPlainText.ActionTarget = AddinExpress.MSO.ADXRibbonCommandTarget.ToggleButton;
            this.adxRibbonCommandPlainText.Id = "adxRibbonCommand_60815f06157f45a18c9a505eccc3d8d3";
            this.adxRibbonCommandPlainText.IdMso = "MessageFormatPlainText";
            this.adxRibbonCommandPlainText.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            // 
            //adxRibbonTabInspectorAppointmentCompose
            // 
            this.adxRibbonTabInspectorAppointmentCompose.Caption = "PrivoRia";
            this.adxRibbonTabInspectorAppointmentCompose.Controls.Add(this.adxRGInspectorAppointmentCompose);
            this.adxRibbonTabInspectorAppointmentCompose.Id = "adxRibbonTab_d1bf8e9b33614f358861c18daae42aa8";
            this.adxRibbonTabInspectorAppointmentCompose.IdMso = "TabAppointment";
            this.adxRibbonTabInspectorAppointmentCompose.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookAppointment;
            // 
            //adxRGInspectorAppointmentCompose
            // 
            this.adxRGInspectorAppointmentCompose.Caption = "PrivoRia";
            this.adxRGInspectorAppointmentCompose.Controls.Add(this.adxRBInspectorAppointmentComposeSyncToSalesforce);
            this.adxRGInspectorAppointmentCompose.Controls.Add(this.adxRBInspectorAppointmentComposeToggleSidebar);
            this.adxRGInspectorAppointmentCompose.Id = "adxRibbonGroup_6a1c3b0d294844ca8fa1053798979ae3";
            this.adxRGInspectorAppointmentCompose.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRGInspectorAppointmentCompose.InsertAfterIdMso = "GroupShow";
            this.adxRGInspectorAppointmentCompose.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookAppointment;
            // 
            //adxRBInspectorAppointmentComposeSyncToSalesforce
            // 
            this.adxRBInspectorAppointmentComposeSyncToSalesforce.Caption = "Sync To Salesforce";
            this.adxRBInspectorAppointmentComposeSyncToSalesforce.Id = "adxRibbonButton_c7060469dc1342e8952e735727fcae47";
            this.adxRBInspectorAppointmentComposeSyncToSalesforce.Image = 7;
            this.adxRBInspectorAppointmentComposeSyncToSalesforce.ImageList = this.imageList32;
            this.adxRBInspectorAppointmentComposeSyncToSalesforce.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorAppointmentComposeSyncToSalesforce.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookAppointment;
            this.adxRBInspectorAppointmentComposeSyncToSalesforce.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            this.adxRBInspectorAppointmentComposeSyncToSalesforce.ToggleButton = true;
            // 
            //adxRBInspectorAppointmentComposeToggleSidebar
            // 
            this.adxRBInspectorAppointmentComposeToggleSidebar.Caption = "Hide Sidebar";
            this.adxRBInspectorAppointmentComposeToggleSidebar.Id = "adxRibbonButton_a4551b408ec143d1842cc6cf7cf25933";
            this.adxRBInspectorAppointmentComposeToggleSidebar.Image = 16;
            this.adxRBInspectorAppointmentComposeToggleSidebar.ImageList = this.imageList32;
            this.adxRBInspectorAppointmentComposeToggleSidebar.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRBInspectorAppointmentComposeToggleSidebar.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookAppointment;
            this.adxRBInspectorAppointmentComposeToggleSidebar.Size = AddinExpress.MSO.ADXRibbonXControlSize.Large;
            // 
            //adxolSolutionModule1
            // 
            this.adxolSolutionModule1.Folders.Add(this.adxolSolutionFolderTopFolder);
            this.adxolSolutionModule1.NavigationPanePosition = 5;
            this.adxolSolutionModule1.ParentFolderRequestEx += new AddinExpress.MSO.ADXOLSolutionModuleParentFolderRequestEx(this.adxOlSolutionModule1_ParentFolderRequestEx);
            // 
            //adxolSolutionFolderTopFolder
            // 
            this.adxolSolutionFolderTopFolder.FolderName = "PrivoRia";
            this.adxolSolutionFolderTopFolder.Image = 12;
            this.adxolSolutionFolderTopFolder.ImageList = this.imageList16;
            // 
            //adxRibbonTabTest
            // 
            this.adxRibbonTabTest.Caption = "PrivoRia Test Tab";
            this.adxRibbonTabTest.Controls.Add(this.adxRibbonGroup1);
            this.adxRibbonTabTest.Id = "adxRibbonTab_cb00938d502a4e21899c63c4faf3b3c5";
            this.adxRibbonTabTest.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRibbonTabTest.Visible = false;
            // 
            //adxRibbonGroup1
            // 
            this.adxRibbonGroup1.Caption = "adxRibbonGroup1";
            this.adxRibbonGroup1.Controls.Add(this.adxRibbonButton1);
            this.adxRibbonGroup1.Id = "adxRibbonGroup_01cec1b3b3ef45b7bad4caec91824c0d";
            this.adxRibbonGroup1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonGroup1.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            // 
            //adxRibbonButton1
            // 
            this.adxRibbonButton1.Caption = "adxRibbonButton1";
            this.adxRibbonButton1.Id = "adxRibbonButton_25f1ab3b7f2247b3801e2f02c1ef23ac";
            this.adxRibbonButton1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.adxRibbonButton1.Ribbons = AddinExpress.MSO.ADXRibbons.msrOutlookMailCompose;
            this.adxRibbonButton1.OnClick += new AddinExpress.MSO.ADXRibbonOnAction_EventHandler(this.adxRibbonButton1_OnClick);
            // 
            //AddinModule
            // 
            this.AddinName = "PrivoRia";
            this.DisplayAlerts = false;
            this.HandleShortcuts = true;
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
        }
        #endregion
    }
}
