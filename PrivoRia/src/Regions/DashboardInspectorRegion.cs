/*
 * Sidebar region shown inside an Outlook inspector that ties itself to the add-in's
 * InspectorWrapper for that window and forwards UI refreshes to it. Before showing, it finds the
 * wrapper registered for its Inspector, or builds and registers one when none matches, and may
 * hide itself based on settings. On activation it initializes the wrapper, then posts a message to
 * itself; the message handler loads the sidebar, so loading runs after the activation handler has
 * returned. The inspectorWrapper property is the shared state, and every handler returns early
 * when it stays null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TorneLin;
using Microsoft.Office.Interop.Outlook;
using TracerX;
using AddinExpress.OL;

namespace PrivoRia.Regions
{
    public partial class DashboardInspectorRegion : AddinExpress.OL.ADXOlForm
    {
        /// <summary>
        /// One logger shared by all regions; each handler opens a call scope from it so entry and
        /// exit are traced.
        /// </summary>
        private static readonly Logger Log = Logger.GetLogger("AddIn.DashboardInspectorRegion");

        /// <summary>
        /// Owns the tooltip and both timers created in InitializeComponent, so Dispose releases
        /// them through this container.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolTip toolTipStatsControl;
        private System.Windows.Forms.Timer timerReAttachHtmlElementsEventHandlers;
        private System.Windows.Forms.Timer timerFailedToLoad;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelWrapper;
        private System.Windows.Forms.Panel panelWebBrowserContainer;
        private System.Windows.Forms.Panel panelGetStarted;
        private System.Windows.Forms.Label lblRestartRequired;
        private System.Windows.Forms.Button btnGetStarted;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panelErrorMessage;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Label lblErrorMessage;
        private System.Windows.Forms.PictureBox picBoxLoading;
        private System.Windows.Forms.WebBrowser webBrowserDashboard;
        private System.Windows.Forms.Panel panelAnalyticsLogoWrapper;
        private System.Windows.Forms.Panel panelAnalyticsLogo;

        internal PrivoRia.Objects.DashboardHelper DashboardHelper { get; set; }

        /// <summary> set to true when the wrapper is created for an external application</summary>
        internal bool CreatedFromExternalApplication { get; set; }
        /// <summary> Wrapper object to interact with the Outlook item</summary>
        internal InspectorWrapper inspectorWrapper { get; set; }

        /// <summary>
        /// keep an eye on this one so we don't run into errors with calls to internal UI of the region
        /// </summary>
        internal bool Initialized { get; set; }

        /// <summary>
        /// We've had issues with Initialized not being set for certain customers; try to get a broader scope here
        /// </summary>
        internal bool Loaded { get; set; }
        #region Form Events

        /// <summary>
        /// Runs after Activated posts a message to this region. That is the only post made in this
        /// file, and it happens only after the wrapper is known to be non-null, so this handler
        /// does not check for null.
        /// </summary>
        private void DashboardInspectorRegion_ADXPostMessageReceived(object sender, AddinExpress.OL.ADXPostMessageReceivedEventArgs e)
        {
            using (Log.VerboseCall())
            {
                this.inspectorWrapper.LoadSidebar();
            }
        }

        /// <summary>
        /// Makes sure a wrapper exists and is initialized, then defers sidebar loading by posting a
        /// message. After a successful retry, InitializeWrapper runs once inside the retry branch
        /// and once more below; only the second result decides whether to return.
        /// </summary>
        private void DashboardInspectorRegion_Activated(object sender, System.EventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    // Only regions flagged as created for an external application get a retry; any
                    // other region with no wrapper does nothing.
                    if (this.inspectorWrapper == null)
                    {
                        Log.Error("Wrapper is null!");
                        if (this.CreatedFromExternalApplication)
                        {
                            Log.Verbose("Trying to create wrapper");
                            this.RetryCreateWrapperForExternalApplication();

                            if (this.inspectorWrapper == null)
                            {
                                Log.Error("Wrapper is still null!");
                                return;
                            }
                            else
                            {
                                this.InitializeWrapper();
                            }
                        }
                        else
                        {
                            return;
                        }
                    }

                    // A true result means the compose or appointment item is closing or the read
                    // item is gone, so no sidebar load is posted.
                    if (this.InitializeWrapper())
                        return;

                    Log.DebugFormat("Inspector info: Activated: {0}",
                        this.inspectorWrapper.Activated);

                    // https://msdn.microsoft.com/en-us/library/ms644944(v=vs.85).aspx pass a 0 (IntPtr.Zero) to the wParam parameter of PostMessage() 
                    this.ADXPostMessage(IntPtr.Zero, IntPtr.Zero);
                }
                catch (System.Exception ex)
                {
                    // Exceptions are logged and not rethrown.
                    Log.Error(ex);
                }
            }
        }
        /// <summary>
        /// Occurs after the form is activated and displayed
        /// </summary>
        private void DashboardInspectorRegion_ADXAfterFormShow()
        {
            // Runs after the form is shown and repeats the same wrapper recovery as Activated. It
            // then binds a mail-merge template wrapper to this region if needed and refreshes
            // control states. It has no try/catch, so an exception raised here reaches its caller.
            using (Log.DebugCall())
            {
                if (this.inspectorWrapper == null)
                {
                    Log.Error("inspectorWrapper is null!");
                    if (this.CreatedFromExternalApplication)
                    {
                        Log.Verbose("Trying to create wrapper");
                        this.RetryCreateWrapperForExternalApplication();

                        if (this.inspectorWrapper == null)
                        {
                            Log.Error("Wrapper is still null!");
                            return;
                        }
                        else
                        {
                            this.InitializeWrapper();
                        }
                    }
                    else
                    {
                        return;
                    }
                }

                // The region is handed to a mail-merge template wrapper only while that wrapper
                // reports it is not initialized.
                if (this.inspectorWrapper is DesktopMailMergeTemplateWrapper mmWrapper)
                {
                    if (!mmWrapper.IsInitialized)
                    {
                        mmWrapper.SetDashboardRegion(this);
                    }
                }

                this.UpdateControlStates();
            }
        }

        /// <summary>
        /// Occurs before the form is activated and displayed
        /// </summary>
        private void DashboardInspectorRegion_ADXBeforeFormShow()
        {
            // Resolves the wrapper before the form appears and applies the title and width
            // settings. It can then hide the region when settings turn the sidebar off for message
            // windows. Every path that does not hide the region ends by calling
            // UpdateControlStates, including after a caught exception.
            using (Log.DebugCall())
            {
                try
                {
                    if (AddinModule.CurrentInstance == null)
                    {
                        Log.Error("AddinModule.CurrentInstance == null!");
                        return;
                    }

                    // The Contains check stops the suffix from stacking on repeated shows:
                    // "PrivoRia" becomes "PrivoRia (staging)" once, and later shows leave it
                    // unchanged. The check is case-sensitive.
                    if (AddinModule.CurrentInstance.Settings != null && AddinModule.CurrentInstance.Settings.IsStaging && !this.Text.Contains("staging"))
                    {
                        this.Text += " (staging)";
                    }

                    // The width is forced only when the splitter behavior is None. If
                    // FixedSidebarWidth is not a number, int.Parse throws, the outer catch logs
                    // it, and the rest of the setup is skipped.
                    if (AddinModule.CurrentInstance.Settings != null && AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.Splitter == AddinExpress.OL.ADXOlSplitterBehavior.None)
                    {
                        this.Width = int.Parse(AddinModule.CurrentInstance.Settings.FixedSidebarWidth);
                    }

                    if (this.inspectorWrapper == null)
                    {
                        Log.Debug("Getting Inspector");
#pragma warning disable IDE0019 // Use pattern matching
                        // A direct cast: null stays null, but an object that is not an Inspector
                        // throws InvalidCastException, which the outer catch handles.
                        var insp = (Inspector)this.InspectorObj;
#pragma warning restore IDE0019 // Use pattern matching
                        if (insp == null)
                        {
                            Log.Error("null Inspector!");
                            return;
                        }

                        // Guid.Empty means no registered wrapper matched this Inspector, so the
                        // region treats the window as opened by an external application and builds
                        // its own wrapper.
                        Guid guid = AddinModule.CurrentInstance.GetInspectorIdByMatchingInspector(insp);
                        if (guid != Guid.Empty)
                        {
                            this.inspectorWrapper = AddinModule.CurrentInstance.wrappedInspectors[guid];

                            if (this.inspectorWrapper == null)
                            {
                                Log.Error("Failed to retrieve inspectorWrapper!");
                                return;
                            }
                            else
                            {
                                // Back-reference so the wrapper can reach this region.
                                this.inspectorWrapper.DashboardRegion = this;
                            }
                        }
                        else
                        {
                            Log.Warn("Empty GUID! Creating wrapper for external application...");
                            this.CreateWrapperForExternalApplication();
                        }
                    }
                    else
                    {
                        Log.Debug("inspectorWrapper already set");
                    }

                    if (this.inspectorWrapper == null)
                    {
                        Log.Warn("Still a null inspectorWrapper; leaving");
                        return;
                    }

                    Log.VerboseFormat("ShowSidebarInMessageWindow: {0}", AddinModule.CurrentInstance.Settings?.ShowSidebarInMessageWindow);

                    // A comparison on a nullable value: when Settings is null the result is null
                    // rather than false, so the region is never hidden for lack of settings.
                    if (AddinModule.CurrentInstance.Settings?.ShowSidebarInMessageWindow == false)
                    {
                        // The region stays visible while a read item's add page is still loading
                        // or once the sidebar has loaded. Otherwise a visible region is hidden,
                        // except while a compose window is signing out.
                        if (this.inspectorWrapper.InspectorMode == InspectorWrapper.InspectorModes.Read && this.inspectorWrapper.ReadWrapper.AddPageLoading)
                        {
                            Log.Verbose("AddPageLoading still true; leaving");
                            //do nothing
                        }
                        else if (this.inspectorWrapper.HasSideBarLoaded)
                        {
                            Log.Verbose("SideBarLoaded = true; leaving");
                            //do nothing
                        }
                        else
                        {
                            if (this.Visible)
                            {
                                try
                                {
                                    if (this.inspectorWrapper.InspectorMode == InspectorWrapper.InspectorModes.Compose && this.inspectorWrapper.ComposeWrapper.SigningOut)
                                    {
                                        Log.Verbose("NOT hiding region - user is logging out");
                                        //Logging out, there's no need for the sidebar to show up
                                        this.UpdateControlStates();
                                    }
                                    else
                                    {
                                        Log.Debug("Hiding region");
                                        this.Hide();
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    Log.Error(ex);
                                }
                                // Returning here skips the final UpdateControlStates; the sign-out
                                // branch has already called it and a hidden region does not need
                                // it.
                                return;
                            }

                            Log.Error("Region not visible - expected?");
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Log.Error(e);
                }

                // Reached after a caught exception as well as after normal setup.
                this.UpdateControlStates();
            }
        }

        /// <summary>
        /// Invalidates the ribbon hide-sidebar control for the current mode so the ribbon reads its
        /// state again. Any mode other than Compose uses the read control. A null wrapper throws
        /// here, and the exception is logged.
        /// </summary>
        private void DashboardInspectorRegion_ADXCloseButtonClick(object sender, AddinExpress.OL.ADXOlForm.ADXCloseButtonClickEventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (this.inspectorWrapper.InspectorMode == InspectorWrapper.InspectorModes.Compose)
                    {
                        AddinModule.CurrentInstance.adxRBInspectorComposeHideSidebar.Invalidate();
                    }
                    else
                    {
                        AddinModule.CurrentInstance.adxRBInspectorReadHideSidebar.Invalidate();
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Only drops this region's reference after logging; the wrapper's entry in
        /// wrappedInspectors is not touched here. Handlers that run later see null and return
        /// early.
        /// </summary>
        private void DashboardInspectorRegion_Disposed(object sender, System.EventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (this.inspectorWrapper != null)
                        Log.VerboseFormat("Current InspectorWrapper Id: {0} ({1} current wrappers)",
                            this.inspectorWrapper.Id, AddinModule.CurrentInstance.wrappedInspectors.Count);
                    else
                        Log.Error("No inspectorWrapper!");
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                this.inspectorWrapper = null;
            }
        }
        #endregion

        #region Form Events

        /// <summary>
        /// Sets Loaded before anything can fail, so the flag holds even if LoadForm or the module
        /// access throws.
        /// </summary>
        private void DashboardInspectorRegion_Load(object sender, System.EventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    this.Loaded = true;

                    AddinModule.CurrentInstance.HasExplorerRegionCompletedFirstLoad = true;

                    this.LoadForm();
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Fits the browser container to the wrapper panel's height minus margins and a 6 px bottom
        /// strip. For example, a 731 px panel with 6 px of vertical margin gives 725, then 719. If
        /// the space left is under 30 px, the container is set to 30 px instead.
        /// </summary>
        private void DashboardInspectorRegion_SizeChanged(object sender, EventArgs e)
        {
            try
            {
                {
                    var miminumControlHeight = 30;
                    var bottomPanelHeight = 6;
                    var totalHeight = flowLayoutPanelWrapper.Height - flowLayoutPanelWrapper.Margin.Vertical;
                    var totalSubtractedHeight = 0;
                    var currentHeight = totalHeight - totalSubtractedHeight;
                    this.panelWebBrowserContainer.Height = currentHeight < miminumControlHeight ? miminumControlHeight : currentHeight - bottomPanelHeight;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }
        #endregion

        /// <summary>
        /// Builds a wrapper for an Inspector that matched no registered wrapper. It first tries the
        /// module's lookup, then creates one (passing true), and registers whatever it obtains.
        /// </summary>
        private void CreateWrapperForExternalApplication()
        {
            using (Log.DebugCall())
            {
                try
                {
                    // Set first, so later Activated and AfterFormShow calls will retry even if
                    // creation fails below.
                    this.CreatedFromExternalApplication = true;

                    Log.Debug("Getting Inspector");
#pragma warning disable IDE0019 // Use pattern matching
                    var insp = (Inspector)this.InspectorObj;
#pragma warning restore IDE0019 // Use pattern matching
                    this.inspectorWrapper = AddinModule.GetInspectorWrapper(insp);
                    if (this.inspectorWrapper == null)
                    {
                        Log.Warn("No wrapper retrieved; trying to create");
                        this.inspectorWrapper = InspectorWrapper.CreateWrapperFor(insp,
                            AddinModule.CurrentInstance.Settings,
                            true);
                    }

                    if (this.inspectorWrapper != null)
                    {
                        this.InitializeInspectorWrapperForExternalApplication();
                    }
                    else
                    {
                        Log.Error("Wrapper not created!");
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Requires a non-null inspectorWrapper. It copies the login state onto the wrapper and
        /// subscribes the module's Closed handler. It then adds the wrapper to wrappedInspectors
        /// under its Id and sets the back-reference to this region.
        /// </summary>
        private void InitializeInspectorWrapperForExternalApplication()
        {
            using (Log.VerboseCall())
            {
                // Only the Active account status counts as logged in; any other status sets false.
                if (AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active)
                    this.inspectorWrapper.LoggedIntoPrivoRia = false;
                else
                    this.inspectorWrapper.LoggedIntoPrivoRia = true;

                if (AddinModule.CurrentInstance.SalesForceUserInfo != null)
                    this.inspectorWrapper.LoggedIntoSalesforce = true;
                else
                    this.inspectorWrapper.LoggedIntoSalesforce = false;

                this.inspectorWrapper.Closed += new InspectorWrapper.InspectorWrapperClosedEventHandler(AddinModule.CurrentInstance.InspectorWrapper_Closed);
                AddinModule.CurrentInstance.wrappedInspectors.Add(this.inspectorWrapper.Id, this.inspectorWrapper);
                this.inspectorWrapper.DashboardRegion = this;

                Log.DebugFormat("Wrapper for external application created; InspectorWrapper ID :{0} ({1} current wrappers)",
                    this.inspectorWrapper.Id, AddinModule.CurrentInstance.wrappedInspectors.Count);
            }
        }

        /// <summary>
        /// Used on 1st activation of a new Inspector
        /// </summary>
        private bool InitializeWrapper()
        {
            using (Log.VerboseCall())
            {

                // A true result means stop: a compose or appointment close is in progress, or the
                // read item is null. Otherwise mail and appointment wrappers are marked
                // RegionActivated. Any other inspector type is left untouched and returns false.
                switch (this.inspectorWrapper.InspectorType)
                {
                    case InspectorWrapper.InspectorTypes.Mail:

                        if (this.inspectorWrapper.ComposeWrapper != null)
                        {
                            if (this.inspectorWrapper.ComposeWrapper.Closing)
                            {
                                Log.Debug("Close in progress detected for ComposeWrapper - leaving");
                                return true;
                            }

                            // Event handlers, ribbon defaults and further setup run when the
                            // compose wrapper is not yet initialized. They also run again on every
                            // activation while the compose wrapper reports an inline response.
                            if (!this.inspectorWrapper.ComposeWrapper.Initialized || this.inspectorWrapper.ComposeWrapper.IsInlineResponse)
                            {
                                this.inspectorWrapper.ComposeWrapper.InitializeEventHandlers();
                                this.inspectorWrapper.ComposeWrapper.ApplyDefaultPreferencesForComposeRibbon(false);
                                this.inspectorWrapper.ComposeWrapper.InitializeMore();
                            }
                        }

                        // A read wrapper whose Item is null is treated as a close in progress.
                        if ((this.inspectorWrapper.ReadWrapper != null && this.inspectorWrapper.ReadWrapper.Item == null))
                        {
                            Log.Verbose("Close in progress detected - leaving");
                            return true;
                        }

                        this.inspectorWrapper.RegionActivated = true;
                        // This resets the inspector wrapper's own flag, not the compose wrapper's
                        // IsInlineResponse checked above.
                        if (this.inspectorWrapper.IsInlineResponse)
                        {
                            Log.Debug("Resetting IsInlineResponse to false");
                            this.inspectorWrapper.IsInlineResponse = false;
                        }

                        break;
                    case InspectorWrapper.InspectorTypes.Appointment:
                        if (this.inspectorWrapper.AppointmentComposeWrapper != null)
                        {
                            if (this.inspectorWrapper.AppointmentComposeWrapper.Closing)
                            {
                                Log.Debug("Close in progress detected for AppointmentComposeWrapper - leaving");
                                return true;
                            }
                        }
                        this.inspectorWrapper.RegionActivated = true;

                        break;
                    default:
                        break;
                }

                return false;
            }
        }

        /// <summary>
        /// Applies the script-error setting and decides whether the start panel or the restart
        /// notice shows. With no settings, the browser keeps the designer value, which suppresses
        /// script errors.
        /// </summary>
        private void LoadForm()
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (AddinModule.CurrentInstance.Settings != null)
                        this.webBrowserDashboard.ScriptErrorsSuppressed = !AddinModule.CurrentInstance.Settings.EnableScriptErrors;

                    if (AddinModule.CurrentInstance.IsGetStartedDoneWith)
                    {
                        Log.Debug("Hiding 'Getting started' panel...");
                        this.panelGetStarted.Visible = false;
                        // All four children of the browser container fill it. Sending this panel
                        // to the back uncovers whichever sibling is in front.
                        this.panelGetStarted.SendToBack();
                    }
                    else if(!this.lblRestartRequired.Visible)
                    {
                        // Once the restart label is visible, the registry check is not repeated.
                        if(AddinModule.CurrentInstance.CheckOfficeRegistryKey())
                        {
                            this.lblRestartRequired.Visible = true;
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Differs from CreateWrapperForExternalApplication: it skips the module lookup and passes
        /// false when creating. It also leaves CreatedFromExternalApplication unchanged, since both
        /// callers only reach it with that flag already set.
        /// </summary>
        private void RetryCreateWrapperForExternalApplication()
        {
            using (Log.VerboseCall())
            {
                Log.Debug("Getting Inspector");
#pragma warning disable IDE0019 // Use pattern matching
                var insp = (Inspector)this.InspectorObj;
#pragma warning restore IDE0019 // Use pattern matching
                if (insp != null)
                {
                    // Any wrapper type returned for the inspector is kept; a null result is logged
                    // as not created.
                    this.inspectorWrapper = InspectorWrapper.CreateWrapperFor(insp, AddinModule.CurrentInstance.Settings, false);
                }
                else
                {
                    // The wrapper stays null, so the caller logs again and returns.
                    Log.Error("Null inspector!");
                    return;
                }

                if (this.inspectorWrapper != null)
                {
                    Log.Debug("Wrapper created!");

                    this.InitializeInspectorWrapperForExternalApplication();
                    return;
                }

                Log.Error("Wrapper not created!");
            }
        }

        /// <summary>
        /// Passes the refresh to the wrapper that owns the current view. For mail, Compose mode
        /// goes to the compose wrapper and any other mode to the read wrapper. A null appointment
        /// wrapper is skipped without logging.
        /// </summary>
        private void UpdateControlStates()
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (this.inspectorWrapper == null)
                    {
                        Log.Error("Null wrapper - exiting...");
                        return;
                    }

                    switch (this.inspectorWrapper.InspectorType)
                    {
                        case InspectorWrapper.InspectorTypes.Mail:
                            if (this.inspectorWrapper.InspectorMode == InspectorWrapper.InspectorModes.Compose)
                            {
                                if (this.inspectorWrapper.ComposeWrapper != null)
                                    this.inspectorWrapper.ComposeWrapper.UpdateControlStates();
                                else
                                    Log.Error("ComposeWrapper is null!");
                            }
                            else
                            {
                                if (this.inspectorWrapper.ReadWrapper != null)
                                    this.inspectorWrapper.ReadWrapper.UpdateControlStates();
                                else
                                    Log.Error("ReadWrapper is null!");
                            }

                            break;
                        case InspectorWrapper.InspectorTypes.Appointment:
                            if (this.inspectorWrapper.AppointmentComposeWrapper != null)
                                this.inspectorWrapper.AppointmentComposeWrapper.UpdateControlStates();
                            break;
                        default:
                            break;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        #region Designer

        /// <summary>
        /// Child controls are disposed by the base Control through its Controls collection;
        /// components covers the non-control tooltip and timers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout. A top-down flow panel holds the browser container, and the logo strip
        /// is docked at the bottom. The start panel, error panel, loading image and browser are
        /// stacked in the container, each filling it. The error panel and restart label start
        /// hidden. Layout is suspended while properties are set and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DashboardInspectorRegion));
            this.toolTipStatsControl = new System.Windows.Forms.ToolTip(this.components);
            this.timerReAttachHtmlElementsEventHandlers = new System.Windows.Forms.Timer(this.components);
            this.timerFailedToLoad = new System.Windows.Forms.Timer(this.components);
            this.flowLayoutPanelWrapper = new System.Windows.Forms.FlowLayoutPanel();
            this.panelWebBrowserContainer = new System.Windows.Forms.Panel();
            this.panelGetStarted = new System.Windows.Forms.Panel();
            this.lblRestartRequired = new System.Windows.Forms.Label();
            this.btnGetStarted = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panelErrorMessage = new System.Windows.Forms.Panel();
            this.btnConnect = new System.Windows.Forms.Button();
            this.lblErrorMessage = new System.Windows.Forms.Label();
            this.picBoxLoading = new System.Windows.Forms.PictureBox();
            this.webBrowserDashboard = new System.Windows.Forms.WebBrowser();
            this.panelAnalyticsLogoWrapper = new System.Windows.Forms.Panel();
            this.panelAnalyticsLogo = new System.Windows.Forms.Panel();
            this.flowLayoutPanelWrapper.SuspendLayout();
            this.panelWebBrowserContainer.SuspendLayout();
            this.panelGetStarted.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panelErrorMessage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxLoading)).BeginInit();
            this.panelAnalyticsLogoWrapper.SuspendLayout();
            this.SuspendLayout();
            // 
            // timerReAttachHtmlElementsEventHandlers
            // 
            this.timerReAttachHtmlElementsEventHandlers.Interval = 1000;
            // 
            // timerFailedToLoad
            // 
            this.timerFailedToLoad.Interval = 30000;
            // 
            // flowLayoutPanelWrapper
            // 
            this.flowLayoutPanelWrapper.BackColor = System.Drawing.Color.White;
            this.flowLayoutPanelWrapper.Controls.Add(this.panelWebBrowserContainer);
            this.flowLayoutPanelWrapper.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanelWrapper.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.flowLayoutPanelWrapper.Location = new System.Drawing.Point(0, 0);
            this.flowLayoutPanelWrapper.Name = "flowLayoutPanelWrapper";
            this.flowLayoutPanelWrapper.Size = new System.Drawing.Size(287, 731);
            this.flowLayoutPanelWrapper.TabIndex = 5;
            // 
            // panelWebBrowserContainer
            // 
            this.panelWebBrowserContainer.Controls.Add(this.panelGetStarted);
            this.panelWebBrowserContainer.Controls.Add(this.panelErrorMessage);
            this.panelWebBrowserContainer.Controls.Add(this.picBoxLoading);
            this.panelWebBrowserContainer.Controls.Add(this.webBrowserDashboard);
            this.panelWebBrowserContainer.Location = new System.Drawing.Point(0, 3);
            this.panelWebBrowserContainer.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.panelWebBrowserContainer.Name = "panelWebBrowserContainer";
            this.panelWebBrowserContainer.Size = new System.Drawing.Size(285, 575);
            this.panelWebBrowserContainer.TabIndex = 4;
            // 
            // panelGetStarted
            // 
            this.panelGetStarted.BackColor = System.Drawing.Color.White;
            this.panelGetStarted.Controls.Add(this.lblRestartRequired);
            this.panelGetStarted.Controls.Add(this.btnGetStarted);
            this.panelGetStarted.Controls.Add(this.pictureBox1);
            this.panelGetStarted.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelGetStarted.Location = new System.Drawing.Point(0, 0);
            this.panelGetStarted.Name = "panelGetStarted";
            this.panelGetStarted.Size = new System.Drawing.Size(285, 575);
            this.panelGetStarted.TabIndex = 5;
            // 
            // lblRestartRequired
            // 
            this.lblRestartRequired.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRestartRequired.ForeColor = System.Drawing.Color.Maroon;
            this.lblRestartRequired.Location = new System.Drawing.Point(34, 121);
            this.lblRestartRequired.Name = "lblRestartRequired";
            this.lblRestartRequired.Size = new System.Drawing.Size(206, 165);
            this.lblRestartRequired.TabIndex = 4;
            this.lblRestartRequired.Text = "PrivoRia has modified a few settings so it works with Outlook as you expect! You will need to restart Outlook for these changes to take effect.";
            this.lblRestartRequired.Visible = false;
            // 
            // btnGetStarted
            // 
            this.btnGetStarted.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnGetStarted.Location = new System.Drawing.Point(87, 78);
            this.btnGetStarted.Name = "btnGetStarted";
            this.btnGetStarted.Size = new System.Drawing.Size(100, 28);
            this.btnGetStarted.TabIndex = 3;
            this.btnGetStarted.Text = "Get Started!";
            this.btnGetStarted.UseVisualStyleBackColor = true;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = PrivoRia.Properties.Resources.PrivoRia_Logo_03;
            this.pictureBox1.Location = new System.Drawing.Point(34, 18);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(206, 51);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 2;
            this.pictureBox1.TabStop = false;
            // 
            // panelErrorMessage
            // 
            this.panelErrorMessage.Controls.Add(this.btnConnect);
            this.panelErrorMessage.Controls.Add(this.lblErrorMessage);
            this.panelErrorMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelErrorMessage.Location = new System.Drawing.Point(0, 0);
            this.panelErrorMessage.Name = "panelErrorMessage";
            this.panelErrorMessage.Size = new System.Drawing.Size(285, 575);
            this.panelErrorMessage.TabIndex = 8;
            this.panelErrorMessage.Visible = false;
            // 
            // btnConnect
            // 
            this.btnConnect.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnConnect.Location = new System.Drawing.Point(92, 84);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(100, 28);
            this.btnConnect.TabIndex = 1;
            this.btnConnect.Text = "Connect";
            this.btnConnect.UseVisualStyleBackColor = true;
            // 
            // lblErrorMessage
            // 
            this.lblErrorMessage.Font = new System.Drawing.Font("Segoe UI", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblErrorMessage.Location = new System.Drawing.Point(3, 9);
            this.lblErrorMessage.Name = "lblErrorMessage";
            this.lblErrorMessage.Size = new System.Drawing.Size(279, 72);
            this.lblErrorMessage.TabIndex = 0;
            this.lblErrorMessage.Text = "The PrivoRia Sidebar failed to load. Please try to Connect using the button below.";
            // 
            // picBoxLoading
            // 
            this.picBoxLoading.Dock = System.Windows.Forms.DockStyle.Fill;
            this.picBoxLoading.Image = PrivoRia.Properties.Resources.Loading_Circle;
            this.picBoxLoading.Location = new System.Drawing.Point(0, 0);
            this.picBoxLoading.Name = "picBoxLoading";
            this.picBoxLoading.Size = new System.Drawing.Size(285, 575);
            this.picBoxLoading.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.picBoxLoading.TabIndex = 7;
            this.picBoxLoading.TabStop = false;
            // 
            // webBrowserDashboard
            // 
            this.webBrowserDashboard.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowserDashboard.Location = new System.Drawing.Point(0, 0);
            this.webBrowserDashboard.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowserDashboard.Name = "webBrowserDashboard";
            this.webBrowserDashboard.ScriptErrorsSuppressed = true;
            this.webBrowserDashboard.Size = new System.Drawing.Size(285, 575);
            this.webBrowserDashboard.TabIndex = 6;
            // 
            // panelAnalyticsLogoWrapper
            // 
            this.panelAnalyticsLogoWrapper.BackColor = System.Drawing.Color.Transparent;
            this.panelAnalyticsLogoWrapper.Controls.Add(this.panelAnalyticsLogo);
            this.panelAnalyticsLogoWrapper.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelAnalyticsLogoWrapper.Location = new System.Drawing.Point(0, 731);
            this.panelAnalyticsLogoWrapper.Name = "panelAnalyticsLogoWrapper";
            this.panelAnalyticsLogoWrapper.Size = new System.Drawing.Size(287, 19);
            this.panelAnalyticsLogoWrapper.TabIndex = 6;
            // 
            // panelAnalyticsLogo
            // 
            this.panelAnalyticsLogo.BackgroundImage = PrivoRia.Properties.Resources.AnalyticsByPrivoRia2;
            this.panelAnalyticsLogo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.panelAnalyticsLogo.Location = new System.Drawing.Point(10, 0);
            this.panelAnalyticsLogo.Name = "panelAnalyticsLogo";
            this.panelAnalyticsLogo.Size = new System.Drawing.Size(273, 19);
            this.panelAnalyticsLogo.TabIndex = 1;
            // 
            // DashboardInspectorRegion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(287, 750);
            this.Controls.Add(this.flowLayoutPanelWrapper);
            this.Controls.Add(this.panelAnalyticsLogoWrapper);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "DashboardInspectorRegion";
            this.Text = "PrivoRia";
            this.flowLayoutPanelWrapper.ResumeLayout(false);
            this.panelWebBrowserContainer.ResumeLayout(false);
            this.panelGetStarted.ResumeLayout(false);
            this.panelGetStarted.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panelErrorMessage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxLoading)).EndInit();
            this.panelAnalyticsLogoWrapper.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
