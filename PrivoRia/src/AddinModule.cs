/*
 * Outlook add-in module that sets up the add-in's state, follows Outlook's explorer and inspector
 * windows, and decides which custom form regions appear. The constructor builds the designer
 * components and hooks lifecycle and Outlook events. AddinInitialize runs its setup once.
 * AddinStartupComplete then loads settings, attaches a Redemption session to Outlook's own MAPI
 * session, wraps the first explorer and connects to calendar item events. New explorers and
 * inspectors are wrapped into two Guid-keyed dictionaries that the inline-response and close
 * handlers look up again, and AddinBeginShutdown releases the calendar connection.
 */
using AddinExpress.MSO;
using AddinExpress.OL;
using TorneLin;
using PrivoRia.Forms;
using PrivoRia.Properties;
using DevExpress.XtraEditors;
using DevExpress.UserSkins;
using DevExpress.Skins;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Redemption;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TracerX;
using System.Text;
using System.Runtime;
using RenvaZo.Objects;
using Exception = System.Exception;


namespace PrivoRia
{
    [
    Guid("D3F73C29-77B7-4610-888C-C3D2AE6BC5ED"),
    ProgId("PrivoRia.AddinModule")
    ]
    public partial class AddinModule : ADXAddinModule
    {
        #region P/Invoke

        /// <summary>
        /// Win32 imports for reading the foreground window handle and its title; GetWindowText
        /// copies at most nMaxCount characters into the StringBuilder and returns the number
        /// copied.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern System.IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        private static extern int GetWindowText(System.IntPtr hWnd, System.Text.StringBuilder lpString, int nMaxCount);

        #endregion

        #region IVars

        private bool _connectedToOutlook;
        private static string _dir;

        private PrivoRia.Forms.CMIntro cmIntro;

        internal PrivoRia.OutlookCalendarItemsEventsClass outlookCalendarItemsEventsClass;

        internal const string outlookCategoryAddedToSalesForce = "Added to Salesforce";

        public string[] testReplacementDIVs;

        /// <summary>
        /// Relative registry path of the Internet Explorer feature-control key that sets which
        /// document mode hosted browser controls emulate; the leading backslash lets it be appended
        /// to a root key path.
        /// </summary>
        private string browserKeyPath = "\\SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION";

        internal List<string> newEmailSessionKeys = new List<string>();

        /// <summary>
        /// Replaced once per session in AddinInitialize with the list that
        /// OutlookUtility.GetOutboxFolders returns.
        /// </summary>
        internal List<string> outboxEntryIds = new List<string>();

        internal System.Windows.Forms.Timer timerStartup = new System.Windows.Forms.Timer();

        internal FileSystemWatcher watcher = new FileSystemWatcher();

        /// <summary>
        /// Open inspector wrappers keyed by Guid; NewInspector adds entries only for mail and
        /// appointment items, and InspectorClose removes an entry when a matching id is found.
        /// </summary>
        internal Dictionary<Guid, InspectorWrapper> wrappedInspectors = new Dictionary<Guid, InspectorWrapper>();

        /// <summary>
        /// Explorer wrappers keyed by Guid; NewExplorer adds them, startup wraps the initial
        /// explorer, and both inline-response handlers look wrappers up here by matching the
        /// Outlook Explorer.
        /// </summary>
        internal Dictionary<Guid, ExplorerWrapper> wrappedExplorers = new Dictionary<Guid, ExplorerWrapper>();

        #endregion

        #region Controls

        /// <summary>
        /// Designer container that InitializeComponent fills; the ribbon, command bar, form-region
        /// and folder-module fields below are all created there.
        /// </summary>
        private IContainer components;
        internal ADXRibbonButton adxRBExplorerAbout;
        internal ADXRibbonButton adxRBExplorerIntroVideo;
        internal ADXRibbonButton adxRBExplorerPreferences;
        internal ADXRibbonButton adxRBExplorerSendLogfiles;
        internal ADXRibbonButton adxRBInlineTrackEmail;
        internal ADXRibbonButton adxRBInlineTrackHyperlinks;
        internal ADXRibbonButton adxRBInspectorReadHideSidebar;
        internal ADXRibbonGroup adxRGExplorerActions;
        internal ADXRibbonGroup adxRGHomePrivoRia;
        internal ADXRibbonGroup adxRGInspectorRead;
        internal ADXRibbonGroup adxRGVersion;
        internal ADXRibbonGroup adxRGInlineReply;
        internal ADXRibbonLabel adxRLExplorerVersion;
        internal ADXOlFormsCollectionItem adxOlFCIExplorerRegion;
        internal ADXOlFormsCollectionItem adxDashboardInspectorRegionItem;
        private ADXCommandBarButton adxCommandBarButtonAbout;
        private ADXCommandBarButton adxCommandBarButtonBarPreferences;
        private ADXCommandBarButton adxCommandBarButtonIntroVideo;
        private ADXCommandBarButton adxCommandBarButtonSendingPreferences;
        private ADXCommandBarButton adxCommandBarButtonSendLogFiles;
        private ADXCommandBarPopup adxCommandBarPopup1;
        private ADXOlExplorerCommandBar adxOlExplorerCommandBar1;
        private ADXOlExplorerMainMenu adxOlExplorerMainMenu1;
        private ADXRibbonTab adxRibbonTabExplorer;
        private ADXRibbonTab adxRibbonTabExplorerHome;
        internal ADXRibbonTab adxRibbonTabInspectorRead;
        private ADXOlFormsManager adxOlFormsManager1;
        private ImageList imageList16;
        private ADXRibbonDialogBoxLauncher adxRDLInspectorRead;
        internal ADXCommandBarButton adxCommandBarButtonBarSidebar;
        internal ADXCommandBarButton adxCommandBarButtonSidebar;
        internal ADXRibbonButton adxRBInlineBccToSF;
        internal ADXOutlookAppEvents adxOutlookEvents;
        internal ADXRibbonTab adxRibbonTabInlineReply;
        internal ADXRibbonButton adxRBExplorerHideSidebar;
        private ADXRibbonDialogBoxLauncher adxRDBLInlineReply;
        private ADXRibbonDialogBoxLauncher adxRDBLExplorerHome;
        internal ADXCommandBarButton adxCommandBarButtonToggleSidebarView;
        internal ImageList imageList32;
        internal ADXRibbonTab adxRibbonTabInspectorCompose;
        private ADXRibbonCommand adxRibbonCommandPlainText;
        internal ADXRibbonButton adxRBInlineSFTemplates;
        internal ADXRibbonTab adxRibbonTabInspectorAppointmentCompose;
        internal ADXRibbonGroup adxRGInspectorAppointmentCompose;
        internal ADXRibbonButton adxRBInspectorAppointmentComposeSyncToSalesforce;
        internal ADXRibbonButton adxRBInspectorAppointmentComposeToggleSidebar;
        private ADXRibbonButton adxRBExplorerNewMailMerge;
        private ADXRibbonButton adxRibbonButtonTest;
        private ADXCommandBarButton adxCommandBarButtonMailMerge;
        private ADXRibbonButton adxRBExplorerMailMergeDesktop;
        internal ADXOlFormsCollectionItem adxOlFCICloudMailMergeRegion;
        internal ADXRibbonButton adxRBInspectorComposeMMUploadCSV;
        internal ADXRibbonButton adxRBInspectorComposeMMImportHTMLFile;
        internal ADXRibbonButton adxRBInspectorComposeMMPreviewMailMerge;
        internal ADXRibbonButton adxRBInspectorComposeMMUseAggregateRecips;
        internal ADXRibbonButton adxRBInspectorComposeMMSendLater;
        internal ADXRibbonButton adxRBExplorerMailMergeCloud;
        internal ADXRibbonGroup adxRGInspectorCompose;
        internal ADXRibbonButton adxRBInspectorComposeTrackEmail;
        internal ADXRibbonButton adxRBInspectorComposeTrackHyperlinks;
        internal ADXRibbonButton adxRBInspectorComposeBCCToSF;
        internal ADXRibbonButton adxRBInspectorComposeSFTemplates;
        internal ADXRibbonButton adxRBInspectorComposeEmailTemplates;
        internal ADXRibbonButton adxRBInspectorComposeMMDesignHTML;
        private ADXOLSolutionModule adxolSolutionModule1;
        private ADXRibbonButton adxRBExplorerMailMergeDesktop2;
        internal ADXOLSolutionFolder adxolSolutionFolderTopFolder;
        internal ADXOlFormsCollectionItem adxDmmInspectorRegionItem;
        internal ADXOlFormsCollectionItem adxadxDmmValidationInspectorRegionItem;
        private ADXRibbonButton adxRibbonButton3;
        internal ADXOlFormsCollectionItem adxOlFCIPrivoRiaFolderView;
        internal ADXRibbonMenu adxRMExplorerMailMerge;
        internal ADXRibbonButton adxRBInspectorComposeMMDDGsEnabled;
        internal ADXRibbonButton adxRBInspectorComposeMMDDGFullContactDetails;
        internal ADXRibbonButton adxRBInspectorComposeMMDDGUseAD;
        internal ADXRibbonMenu adxRMInspectorComposeMMDDG;
        private ADXRibbonTab adxRibbonTabTest;
        private ADXRibbonGroup adxRibbonGroup1;
        private ADXRibbonButton adxRibbonButton1;
        internal ADXRibbonButton adxRBExplorerDashboard;
        internal ADXRibbonButton adxRBInspectorComposeHideSidebar;
        internal ADXRibbonButton adxRBInspectorComposeSignOut;
        internal ADXRibbonDialogBoxLauncher adxRDLInspectorCompose;
        internal ADXRibbonMenu adxRMInspectorComposeMore;
        internal ADXRibbonButton adxRBExplorerIC;
        internal ADXOlFormsCollectionItem adxDmmInspectorRegionItem2;
        internal ADXRibbonButton adxRBInspectorComposeCM;

        #endregion

        #region CTOR/D'TORs

        /// <summary>
        /// Seeds the state properties, builds the components, then attaches handlers; the handlers
        /// must come after InitializeComponent because adxOutlookEvents and the ribbon controls are
        /// created there and are null before it.
        /// </summary>
        public AddinModule()
        {
            // Called first, before InitializeComponent builds any controls.
            DevExpress.XtraEditors.WindowsFormsSettings.SetDPIAware();

            this.UpdateAvailable = null;
            this.AwaitingFirstSideBarLoad = true;
            this.SalesForceUserInfo = null;
            this.AccountStatus = CMAccountStatus.Unknown;
            this.UpdateInstalled = false;

            System.Windows.Forms.Application.EnableVisualStyles();
            // Registers the DevExpress bonus skin set so its skins can be applied to the add-in's
            // forms.
            BonusSkins.Register();
            this.InitializeComponent();
            // Lifecycle handlers: AddinInitialize fires first, then AddinStartupComplete once
            // Outlook has loaded, and AddinBeginShutdown on exit.
            this.AddinInitialize += new ADXEvents_EventHandler(this.AddinModule_AddinInitialize);
            this.OnRibbonBeforeLoad += new ADXRibbonBeforeLoad_EventHandler(this.AddinModule_OnRibbonBeforeLoad);
            this.AddinBeginShutdown += new ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
            this.AddinStartupComplete += new ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);

            this.adxOutlookEvents.ExplorerActivate += new ADXOlExplorer_EventHandler(this.adxOutlookEvents_ExplorerActivate);
            this.adxOutlookEvents.ExplorerInlineResponseClose += new System.EventHandler(this.adxOutlookEvents_ExplorerInlineResponseClose);
            this.adxOutlookEvents.ExplorerInlineResponseEx += new ADXOlExplorerInlineResponseEx_EventHandler(this.adxOutlookEvents_ExplorerInlineResponseEx);
            this.adxOutlookEvents.InspectorClose += new ADXOlInspector_EventHandler(this.adxOutlookEvents_InspectorClose);
            this.adxOutlookEvents.ItemSend += new ADXOlItemSend_EventHandler(this.adxOutlookEvents_ItemSend);
            this.adxOutlookEvents.NewExplorer += new ADXOlExplorer_EventHandler(this.adxOutlookEvents_NewExplorer);
            this.adxOutlookEvents.NewInspector += new ADXOlInspector_EventHandler(this.adxOutlookEvents_NewInspector);
            this.adxOutlookEvents.Quit += this.AdxOutlookEvents_Quit;
            this.adxRBExplorerAbout.PropertyChanging += new AddinExpress.MSO.ADXRibbonPropertyChanging_EventHandler(this.adxRBExplorerAbout_PropertyChanging);
            this.adxRBExplorerMailMergeCloud.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.adxRBExplorerMailMergeCloud_PropertyChanging);
            this.adxRBExplorerMailMergeDesktop2.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.AdxRBExplorerMailMergeDesktop2_PropertyChanging);
            this.adxRibbonCommandPlainText.OnAction += new ADXRibbonCommand_EventHandler(this.adxRibbonCommandPlainText_OnAction);
        }

        /// <summary>
        /// Only opens and closes a debug trace scope; Quit triggers no cleanup here.
        /// </summary>
        private void AdxOutlookEvents_Quit(object sender, EventArgs e)
        {
            using (Log.DebugCall())
            {

            }
        }

        /// <summary>
        /// Runs the email tracking cleanup, then disconnects and disposes the calendar events
        /// object, which exists only if startup connected it; an error in that second step is
        /// logged so shutdown continues.
        /// </summary>
        private void AddinModule_AddinBeginShutdown(object sender, System.EventArgs e)
        {
            Log.DebugFormat("AddinModule", "AddinModule_AddinBeginShutdown...");

            // Queued sent-email records are saved and CMConnect is told to exit.
            EmailTrackingHelper?.CleanUp();

            try
            {
                if (outlookCalendarItemsEventsClass != null)
                {
                    outlookCalendarItemsEventsClass.RemoveConnection();
                    outlookCalendarItemsEventsClass.Dispose();
                }
            }
            catch (Exception err)
            {
                Log.Error(err);
            }
        }

        /// <summary>
        /// The AddinInitialized flag makes this body run once; a repeated call returns before the
        /// four PropertyChanging handlers below are attached again, so they are never subscribed
        /// twice.
        /// </summary>
        private void AddinModule_AddinInitialize(object sender, System.EventArgs e)
        {
            if (!this.AddinInitialized)
            {
                this.AddinInitialized = true;
                this.UpdateAvailable = null;
                this.AwaitingFirstSideBarLoad = true;
                this.SalesForceUserInfo = null;
                this.AccountStatus = CMAccountStatus.Unknown;
                this.UpdateInstalled = false;
                // Loaded here, before AddinStartupComplete has set up Redemption or settings.
                outboxEntryIds = OutlookUtility.GetOutboxFolders();
            }
            else
            {
                return;
            }

            // These ribbon handlers sit behind the guard above, unlike the ones attached in the
            // constructor.
            adxRMExplorerMailMerge.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.adxRMExplorerMailMerge_PropertyChanging);
            adxRBExplorerHideSidebar.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.adxRBExplorerHideSidebar_PropertyChanging);
            adxRBExplorerDashboard.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.adxRBExplorerDashboard_PropertyChanging);
            adxRBExplorerIC.PropertyChanging += new ADXRibbonPropertyChanging_EventHandler(this.adxRBExplorerIC_PropertyChanging);

            // In test mode the otherwise hidden test button becomes visible with its caption.
            if (Properties.Settings.Default.TestMode)
            {
                adxRibbonButtonTest.Caption = "Send Test Request";
                adxRibbonButtonTest.Visible = true;
            }

            try
            {
                // Multicore JIT: SetProfileRoot must precede StartProfile, which records the
                // methods compiled during startup into AddinStartup.Profile and on later starts
                // compiles them in the background; a failure is only logged.
                ProfileOptimization.SetProfileRoot(ADXAppDomain.BaseDirectory);
                ProfileOptimization.StartProfile("AddinStartup.Profile");
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        #endregion                     

        #region Methods
        /// <summary>
        /// Order matters: base directory, logging and settings come first because the Redemption
        /// setup and the feature checks use them. AddinStartupCompleted becomes true only when the
        /// whole Redemption block succeeds. The calendar connection runs after that block whether
        /// it succeeded or not.
        /// </summary>
        private void AddinModule_AddinStartupComplete(object sender, System.EventArgs e)
        {
            using (Log.DebugCall())
            {
                // Joined directly to the DLL file names below without Path.Combine, so it has to
                // end with a path separator.
                BaseDirectory = ADXAppDomain.BaseDirectory;

                // Log files go under the roaming application data folder, for example
                // %AppData%\PrivoRia\Log.
                InitLogging(Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                "PrivoRia\\Log"));

                Settings = new CMSettings();

                // FirstRun is saved as false at once, so this branch runs in one session only;
                // FirstRun and ShowInfoMessage carry the flag through the current session.
                if (Settings.FirstRun)
                {
                    Log.Info("First run detected");
                    this.FirstRun = true;
                    this.ShowInfoMessage = true;
                    Settings.FirstRun = false;
                    Settings.Save();
                }

                // The mail-merge folder module is hidden only when custom features are on and
                // the override disables mail merge, as the mail-merge menu and the calendar check
                // further down decide.
                adxolSolutionModule1.Visible = !Settings.UseCustomFeatures() ||
                    Settings.FeatureOverride != null && !Settings.FeatureOverride.Features.DisableMailMerge;

                // Traced with operator precedence: custom features off gives visible; custom
                // features on with FeatureOverride null gives false || false, so the module is
                // hidden; custom features on with DisableMailMerge false gives visible, and with
                // it true gives hidden.
                if (!adxolSolutionModule1.Visible)
                {
                    Log.Debug("adxolSolutionModule1 hidden");
                }

                try
                {
                    // Both paths are set so that RedemptionLoader can load the DLL that matches
                    // the bitness of the Outlook process without COM registration.
                    RedemptionLoader.DllLocation32Bit = this.BaseDirectory + "Redemption.dll";
                    RedemptionLoader.DllLocation64Bit = this.BaseDirectory + "Redemption64.dll";

                    Log.InfoFormat("Loading Redemption from {0}...", BaseDirectory);
                    RedemptionSession = RedemptionLoader.new_RDOSession();
                    Microsoft.Office.Interop.Outlook.NameSpace mapi = null;

                    mapi = AddinModule.CurrentInstance.OutlookApp.GetNamespace("MAPI");
                    // Reads the NameSpace's MAPIOBJECT late-bound; assigning it to the RDOSession
                    // makes Redemption share Outlook's logged-on MAPI session instead of logging
                    // on separately.
                    var mapiObject = mapi.GetType().InvokeMember("MAPIOBJECT", BindingFlags.Public | BindingFlags.GetField | BindingFlags.GetProperty, null, mapi, null);
                    RedemptionSession.MAPIOBJECT = mapiObject;
                    // Set only after the session is attached; if any earlier step throws, the
                    // catch below leaves the flag unchanged.
                    ConnectedToOutlook = true;

                    Log.Info("Redemption loaded (version " + RedemptionSession.Version + ")");
                    // Shares the same session with RedemptionUtils through its static property.
                    RedemptionUtils.RedemptionSession = RedemptionSession;

                    InitializeSolution();

                    // The explorer Outlook starts with raises no NewExplorer, so it is wrapped here.
                    GetActiveExplorerWrapper();

                    this.AddinStartupCompleted = true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            // Runs outside the trace scope, even after a failed Redemption setup.
            LogEnvironmentDetails();

            try
            {
                // Calendar sync is skipped only when settings exist, custom features are on, an
                // override is present and it disables calendar sync. In every other case a new
                // events object is connected to the default Calendar folder.
                if (Settings != null && Settings.UseCustomFeatures() && Settings.FeatureOverride != null && Settings.FeatureOverride.Features.DisableSFCalendarSynch)
                {
                    Log.Info("Disabling SF Calendar Synch");
                }
                else
                {
                    outlookCalendarItemsEventsClass = new PrivoRia.OutlookCalendarItemsEventsClass(this);
                    if (!outlookCalendarItemsEventsClass.ConnectTo(AddinExpress.MSO.ADXOlDefaultFolders.olFolderCalendar, true, false))
                    {
                        Log.Error("Could not connect to Calendar for item events");
                    }
                    else
                    {
                        Log.Info("Connected to Calendar events");
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Decides, per form region, whether Outlook may create it. The dashboard region is
        /// cancelled only for IC users who are signed in. The merge regions are cancelled unless
        /// the mail item carries the custom property that matches the region. Explorer-hosted
        /// regions pass through untouched.
        /// </summary>
        private void adxOlFormsManager1_ADXBeforeFormInstanceCreate(object sender, BeforeFormInstanceCreateEventArgs e)
        {
            using (Log.DebugCall())
            {
                if (e.InspectorObj != null)
                {
                    if (e.Item == adxDashboardInspectorRegionItem)
                    {
                        // Users who are not IC users fall through to the return below without
                        // Cancel, so they always get the dashboard region.
                        if (IsICUser)
                        {
                            InspectorWrapper inspectorWrapper = this.GetActiveInspectorWrapper();

                            // Because && binds tighter than ||, this reads as "signing out in the
                            // active compose window" OR status Unknown OR LoggedOut. An IC user
                            // who is not yet signed in keeps the dashboard region so they can sign
                            // in; once signed in, the region is cancelled.
                            if (inspectorWrapper != null && inspectorWrapper.ComposeWrapper != null && inspectorWrapper.ComposeWrapper.SigningOut || 
                                AccountStatus == CMAccountStatus.Unknown ||
                                AccountStatus == CMAccountStatus.LoggedOut)
                            {
                                Log.Verbose("IC user is signing out or logged out - keeping region open");
                                return;
                            }
                            else
                            {
                                Log.Debug("Hiding region for IC user");
                                e.Cancel = true;
                            }
                        }

                        return;
                    }

                    // Declared outside the try so the finally block can release whatever COM
                    // objects were obtained before an early return or an exception.
                    Inspector inspector = null;
                    object currentItem = null;
                    UserProperties userProperties = null;
                    UserProperty cmDMMProp = null;

                    try
                    {
                        inspector = e.InspectorObj as Inspector;

                        if (inspector == null)
                        {
                            Log.Warn("Can't get inspector");
                            return;
                        }

                        currentItem = inspector.CurrentItem;
                        Microsoft.Office.Interop.Outlook._MailItem mailItem = currentItem as Microsoft.Office.Interop.Outlook._MailItem;

                        // Non-mail items and missing UserProperties return before Cancel is set,
                        // so these checks do not block the region.
                        if (mailItem == null)
                        {
                            Log.Warn("Not a MailItem");
                            return;
                        }

                        userProperties = mailItem.UserProperties;

                        if (userProperties == null)
                        {
                            Log.Warn("Can't get UserProperties");
                            return;
                        }

                        // The property searched depends on the region: CM-MMItem for the cloud
                        // merge region, CmDmmId and CmDmmId2 for the two DMM regions. Find with
                        // true searches only custom properties.
                        if (e.Item == adxOlFCICloudMailMergeRegion)
                        {
                            Log.Debug("adxOlFCICloudMailMergeRegion");
                            cmDMMProp = userProperties.Find("CM-MMItem", true);
                        }

                        if (e.Item == adxDmmInspectorRegionItem)
                        {
                            Log.Debug("adxDmmInspectorRegionItem");
                            cmDMMProp = userProperties.Find("CmDmmId", true);
                        }

                        if (e.Item == adxDmmInspectorRegionItem2)
                        {
                            Log.Debug("adxDmmInspectorRegionItem2");
                            cmDMMProp = userProperties.Find("CmDmmId2", true);
                        }

                        if (e.Item == adxadxDmmValidationInspectorRegionItem)
                        {
                            Log.Debug("adxadxDmmValidationInspectorRegionItem");
                            // Handle separately - check both
                            cmDMMProp = userProperties.Find("CmDmmId", true);

                            if (cmDMMProp == null)
                            {
                                cmDMMProp = userProperties.Find("CmDmmId2", true);
                            }
                        }

                        // Also covers any other inspector region item matched by none of the
                        // branches above: cmDMMProp stays null, so creation is cancelled.
                        if (cmDMMProp == null)
                        {
                            Log.Info("No userProperty. Cancel form instance creation");
                            e.Cancel = true;
                        }
                    }
                    catch (Exception err)
                    {
                        Log.Error(err);
                    }
                    finally
                    {
                        // Releases the item, the property collection and the found property, so
                        // Outlook is not left holding extra references to the open item.
                        if (currentItem != null)
                        {
                            Marshal.ReleaseComObject(currentItem);
                        }

                        currentItem = null;

                        if (userProperties != null)
                        {
                            Marshal.ReleaseComObject(userProperties);
                        }

                        userProperties = null;

                        if (cmDMMProp != null)
                        {
                            Marshal.ReleaseComObject(cmDMMProp);
                        }

                        cmDMMProp = null;
                    }
                }
                else if (e.ExplorerObj == null)
                {
                    Log.Warn("e.InspectorObj is null!");
                }
            }
        }

        /// <summary>
        /// Creates the mail-merge manager lazily; this or ExplorerActivate creates it, whichever
        /// fires first, and later calls reuse it.
        /// </summary>
        private void adxOlSolutionModule1_ParentFolderRequestEx(object sender, ADXOLParentFolderRequestEventArgs e)
        {
            using (Log.InfoCall())
            {
                if (this.DesktopMailMergeManager == null)
                {
                    this.DesktopMailMergeManager = new DesktopMailMergeManager(this);
                }
            }
        }
       
        /// <summary>
        /// Besides making sure the manager exists, invalidating the mail-merge menu makes the
        /// ribbon query its properties again, so adxRMExplorerMailMerge_PropertyChanging runs on
        /// the next refresh.
        /// </summary>
        private void adxOutlookEvents_ExplorerActivate(object sender, object explorer)
        {
            try
            {
                if (this.DesktopMailMergeManager == null)
                {
                    this.DesktopMailMergeManager = new DesktopMailMergeManager(this);
                }

                if (adxRMExplorerMailMerge != null)
                {
                    adxRMExplorerMailMerge.Invalidate();
                }
            }
            catch (Exception err)
            {
                Log.Error(err);
            }
        }

        /// <summary>
        /// Clears the inline-response state on the active explorer's wrapper when an inline reply
        /// closes; errors are logged and never reach Outlook.
        /// </summary>
        private void adxOutlookEvents_ExplorerInlineResponseClose(object sender, System.EventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (OutlookApp == null)
                    {
                        Log.Error("OutlookApp is null!");
                        return;
                    }

                    Explorer explorer = OutlookApp.ActiveExplorer();
                    Guid wrapperId = this.GetExplorerIdByMatchingExplorer(explorer);
                    Log.Verbose("Calling ReleaseComObject on Explorer");
                    // Only the matched id is needed afterwards, so the Explorer reference is
                    // released right away.
                    Marshal.ReleaseComObject(explorer);
                    explorer = null;
                    ExplorerWrapper wrapper = null;

                    // An empty Guid means no wrapper matched the active explorer.
                    if (wrapperId == System.Guid.Empty)
                    {
                        Log.Error("Null wrapper ID");
                        return;
                    }

                    // Throws if the id is not a key; the outer catch logs that case.
                    wrapper = this.wrappedExplorers[wrapperId];

                    if (wrapper == null)
                    {
                        Log.Error("Unexpected - null ExplorerWrapper");
                        return;
                    }

                    if (wrapper.ActiveInlineResponse != null)
                    {
                        if (wrapper.ActiveInlineResponse.CurrentItem != null)
                        {
                            // The item is cleared before the InlineResponse itself is dropped.
                            wrapper.ActiveInlineResponse.CurrentItem = null;
                        }

                        wrapper.ActiveInlineResponse = null;
                    }

                    // Only the BCC flag is reset here; the tracking flags are set again from
                    // settings when the next inline response opens.
                    wrapper.BccToSalesforcePressed = false;
                }
                catch (Exception err)
                {
                    Log.Error(err);
                }
            }
        }

        /// <summary>
        /// Runs when an inline reply opens in an explorer. It records an InlineResponse on the
        /// explorer's wrapper and seeds the tracking toggles from settings. For HTML mail without
        /// blocked external content it then records the links already present and may load the
        /// sidebar.
        /// </summary>
        private void adxOutlookEvents_ExplorerInlineResponseEx(object sender, object itemObject, object sourceObject)
        {
            using (Log.DebugCall())
            {
                Microsoft.Office.Interop.Outlook.Explorer explorer = null;
                Microsoft.Office.Interop.Outlook.MailItem mi = null;

                try
                {
                    // All must hold: a sender, a MailItem, loaded settings, an Active account and
                    // a non-empty cookie; otherwise nothing is tracked for this reply.
                    if (sender == null || !(itemObject is Microsoft.Office.Interop.Outlook.MailItem) || Settings == null ||
                        this.AccountStatus != CMAccountStatus.Active || string.IsNullOrEmpty(this.Cookie))
                    {
                        Log.Debug("Prerequisites not satisfied, exiting...");
                        return;
                    }

                    // The cast throws if sourceObject is not an Explorer; the outer catch logs it.
                    Guid wrapperId = this.GetExplorerIdByMatchingExplorer((Microsoft.Office.Interop.Outlook.Explorer)sourceObject);
                    ExplorerWrapper wrapper = null;

                    try
                    {
                        // The indexer throws for an unknown id, including Guid.Empty when no
                        // wrapper matched; the catch logs it and stops.
                        wrapper = this.wrappedExplorers[wrapperId];

                        if (wrapper == null)
                        {
                            Log.Error("Null ExplorerWrapper!");
                            return;
                        }
                    }
                    catch (Exception err)
                    {
                        Log.Error(err);
                        return;
                    }

                    Log.Debug("Creating InlineResponse...");
                    // Replaces any InlineResponse already on this wrapper.
                    wrapper.ActiveInlineResponse = new InlineResponse();

                    explorer = (Microsoft.Office.Interop.Outlook.Explorer)sourceObject;

                    // The item being composed is read late-bound from the explorer's
                    // ActiveInlineResponse property rather than taken from itemObject.
                    mi = (Microsoft.Office.Interop.Outlook.MailItem)OutlookUtility.GetProperty(
                        explorer, "ActiveInlineResponse");

                    wrapper.ActiveInlineResponse.CurrentItem = mi;
                    wrapper.ActiveInlineResponse.InspectorExists = true;
                    Log.Debug("InlineResponse created for '" + mi.Subject + "'");

                    try
                    {
                        wrapper.BccToSalesforcePressed = Settings.BccToSalesForceByDefault;
                        wrapper.TrackEmailPressed = Settings.TrackEmailByDefault;
                        this.adxRBInlineTrackEmail.Pressed = Settings.TrackEmailByDefault;
                        // The image index follows the pressed state: with TrackEmailByDefault
                        // true, Pressed is true and Image is 10, otherwise 11; hyperlink tracking
                        // uses 12 and 13 the same way.
                        this.adxRBInlineTrackEmail.Image = ((wrapper.TrackEmailPressed) ? 10 : 11);
                        wrapper.TrackHyperlinksPressed = Settings.TrackHyperlinksByDefault;
                        this.adxRBInlineTrackHyperlinks.Pressed = Settings.TrackHyperlinksByDefault;
                        this.adxRBInlineTrackHyperlinks.Image = ((wrapper.TrackHyperlinksPressed) ? 12 : 13);
                    }
                    catch (Exception err)
                    {
                        Log.Error(err);
                    }

                    try
                    {
                        // For plain-text or RTF mail the four inline buttons are invalidated so
                        // the ribbon asks for their state again, and processing stops before links
                        // or the sidebar are touched; if BodyFormat throws, processing goes on.
                        if (mi.BodyFormat != Microsoft.Office.Interop.Outlook.OlBodyFormat.olFormatHTML)
                        {
                            this.adxRBInlineTrackEmail.Invalidate();
                            this.adxRBInlineTrackHyperlinks.Invalidate();
                            this.adxRBInlineBccToSF.Invalidate();
                            this.adxRBInlineSFTemplates.Invalidate();
                            Log.Warn("Not processing non-HTML email for links/tracking...");
                            return;
                        }
                    }
                    catch (Exception err)
                    {
                        Log.Error(err);
                    }

                    try
                    {
                        // The result is stored on the InlineResponse even when true; true then
                        // stops processing here.
                        wrapper.ActiveInlineResponse.ExternalContentBlock = OutlookUtility.IsExternalContentBlocked(mi, Settings);
                        if (wrapper.ActiveInlineResponse.ExternalContentBlock)
                        {
                            Log.Warn("ExternalContentBlock = true; not processing for links/tracking...");
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }

                    Microsoft.Office.Interop.Word.Document wordDoc = null;

                    try
                    {
                        // The inline editor's Word document is read late-bound, and its hyperlinks
                        // are captured when the reply opens, before the user types.
                        wordDoc = (Microsoft.Office.Interop.Word.Document)
                            OutlookUtility.GetProperty(explorer, "ActiveInlineResponseWordEditor");

                        wrapper.ActiveInlineResponse.PreExistingLinks =
                            OutlookUtility.GetHyperlinksFromInspectorUsingWord(wordDoc);

                        // The sidebar loads contacts and leads only when getting started is done,
                        // the default sidebar view is exactly "Salesforce" and user info has been
                        // fetched; a null RegionForm throws and is logged by the catch.
                        if (CurrentInstance.IsGetStartedDoneWith && CurrentInstance.Settings.DefaultSidebarView == "Salesforce" &&
                       CurrentInstance.SalesForceUserInfo != null)
                        {
                            wrapper.RegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForComposeItem(mi, false);
                        }
                    }
                    catch (Exception err)
                    {
                        Log.Error(err);
                    }
                    finally
                    {
                        // Only the Word document is released here; explorer and mi are just set to
                        // null in the outer finally.
                        if (wordDoc != null)
                        {
                            Marshal.ReleaseComObject(wordDoc);
                        }

                        wordDoc = null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("AddinModule.adxOutlookEvents_ExplorerInlineResponseEx", ex);
                }
                finally
                {
                    explorer = null;
                    mi = null;
                }
            }
        }

        /// <summary>
        /// Removes the wrapper of a closing inspector. The empty check skips matching when nothing
        /// is wrapped, and an empty id means the wrapper was already removed or was never added, as
        /// with item types NewInspector skips.
        /// </summary>
        private void adxOutlookEvents_InspectorClose(object sender, object inspector, string folderName)
        {
            using (Log.VerboseCall())
            {
                if (this.wrappedInspectors.Count <= 0)
                {
                    return;
                }

                Guid inspectorId = this.GetInspectorIdByMatchingInspector((Microsoft.Office.Interop.Outlook.Inspector)inspector);

                if (inspectorId != System.Guid.Empty)
                {
                    Log.VerboseFormat("{1} current wrappers; removing for wrapper with ID {0}...)", inspectorId, this.wrappedInspectors.Count);
                    this.wrappedInspectors.Remove(inspectorId);
                }
                else
                {
                    Log.DebugFormat("Inspector not in wrappedInspectors list - may have been removed in InspectorWrapper.Inspector_Close ({0} in list)", this.wrappedInspectors.Count);
                }
            }
        }

        /// <summary>
        /// Only MailItems are processed, and the result of ProcessSendingItemForTracking is passed
        /// to TellUserAboutSendingItem. This handler never sets e.Cancel, so an exception here is
        /// logged and the send goes ahead.
        /// </summary>
        private void adxOutlookEvents_ItemSend(object sender, AddinExpress.MSO.ADXOlItemSendEventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (e.Item is Microsoft.Office.Interop.Outlook.MailItem mailItem)
                    {
                        TellUserAboutSendingItem(ProcessSendingItemForTracking(mailItem));
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// FirstExplorerCreated is set before wrapping, so it stays true even if wrapping the
        /// explorer fails.
        /// </summary>
        private void adxOutlookEvents_NewExplorer(object sender, object explorer)
        {
            using (Log.DebugCall())
            {
                this.FirstExplorerCreated = true;

                try
                {
                    Microsoft.Office.Interop.Outlook.Explorer exp = ((Microsoft.Office.Interop.Outlook.Explorer)explorer);
                    AddExplorerToWrappedExplorersList(exp, false);
                }
                catch (Exception err)
                {
                    Log.Error(err);
                }
            }
        }

        /// <summary>
        /// IsGetStartedDoneWith is set for every new inspector, before the item type check; the
        /// inline-response sidebar condition reads it. Only mail and appointment items are wrapped
        /// into wrappedInspectors.
        /// </summary>
        private void adxOutlookEvents_NewInspector(object sender, object inspector, string folderName)
        {
            using (Log.DebugCall())
            {
                CurrentInstance.IsGetStartedDoneWith = true;

                try
                {
                    Log.DebugFormat("AddinModule.adxOutlookEvents_NewInspector: {0} current wrappers", this.wrappedInspectors.Count);
                    Microsoft.Office.Interop.Outlook.Inspector inspectorObj = ((Microsoft.Office.Interop.Outlook.Inspector)inspector);

                    if (!(inspectorObj.CurrentItem is Microsoft.Office.Interop.Outlook.MailItem) &&
                        !(inspectorObj.CurrentItem is Microsoft.Office.Interop.Outlook.AppointmentItem))
                    {
                        return;
                    }

                    AddInspectorToWrappedInspectorsList(inspectorObj);
                }
                catch (Exception err)
                {
                    Log.Error(err);
                }
            }
        }

        #endregion;
    }
}
