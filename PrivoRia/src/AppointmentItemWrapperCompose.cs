/*
 * Wraps an Outlook appointment inspector in compose mode so that the shared ribbon buttons "Sync
 * to Salesforce" and "Show/Hide Sidebar" reflect and change this item's state, and so that
 * attendee edits refresh the dashboard sidebar. Item events feed the state: Item_Open picks
 * OpenMode from the EntryID, Item_PropertyChange starts a one-second timer on attendee changes,
 * and its tick loads Salesforce contacts and leads into the sidebar. The sync choice lives in
 * SyncToSalesforce for the ribbon and in a CMSyncToSF yes/no user property on the item.
 * UpdateControlStates uses the button fields that InitializeEventHandlers assigns; before that,
 * its invalidate calls throw and are only logged.
 */
using AddinExpress.MSO;
using AddinExpress.OL;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TracerX;

namespace PrivoRia
{
    internal partial class AppointmentItemWrapperCompose : InspectorWrapper, IComposeWrapper, IItemWrapper
    {
        #region Fields
        private static readonly Logger Log = Logger.GetLogger("AddIn.AppointmentItemWrapperCompose");
        /// <summary>
        /// New when the item had no EntryID at open, otherwise Edit; Item_Open sets it and the
        /// timer tick passes Edit to the sidebar loader as a flag.
        /// </summary>
        internal enum OpenModes { New, Edit };


        /// <summary>
        /// These point at the module-wide buttons on AddinModule.CurrentInstance, so their events
        /// can fire for any open inspector; each handler below checks DoesInspectorContextMatch
        /// before acting.
        /// </summary>
        private ADXRibbonButton adxRBInspectorAppointmentComposeSyncToSalesforce;
        private ADXRibbonButton adxRBInspectorAppointmentComposeToggleSidebar;

        /// <summary>
        /// Null until the first attendee change and again after Item_Send detaches it; while
        /// started, its Tag holds "running" so further changes don't restart it.
        /// </summary>
        private Timer recipientChangeTimer;
        #endregion

        public AppointmentItemWrapperCompose(Microsoft.Office.Interop.Outlook.Inspector inspector) : base(inspector,
            InspectorModes.Compose, InspectorTypes.Appointment)
        {
            // Registers this instance as the current appointment compose wrapper; the old
            // recipient strings start empty rather than null.
            AppointmentComposeWrapper = this;
            ToOld = "";
            CcOld = "";
            BccOld = "";
        }

        #region Properties

        public string BccOld { get; set; }
        public string CachedDashboardURL { get; set; }

        public string CcOld { get; set; }

        public bool Closing { get; set; }

        internal bool Deleting { get; set; } = false;

        public bool Initialized { get; set; }

        internal Microsoft.Office.Interop.Outlook.AppointmentItem Item { get; private set; }

        internal OpenModes OpenMode { get; set; }

        /// <summary>
        /// True while the timer tick is loading contacts and leads into the sidebar.
        /// </summary>
        internal bool SidebarUpdateInProgress { get; set; }

        /// <summary>
        /// The pressed state the sync button should show; the PropertyChanging handler copies it to
        /// the ribbon whenever they differ.
        /// </summary>
        internal bool SyncToSalesforce { get; set; }

        internal bool SyncToSalesforceClicked { get; set; }

        public string ToOld { get; set; }
        #endregion

        /// <summary>
        /// Errors are logged and not rethrown, so a failed refresh never breaks activation of the
        /// inspector window.
        /// </summary>
        protected override void Activate()
        {
            try
            {
                // Activated comes from the base wrapper, so the verbose trace appears only on the
                // first activation of this inspector.
                if (!Activated)
                {
                    using (Log.VerboseCall())
                    {
                        Log.Verbose("First activation...");
                        Activated = true;
                    }
                }

                // Invalidating makes the ribbon query the PropertyChanging handlers again, so the
                // label and pressed state follow this inspector when the user switches windows.
                UpdateControlStates();
                if(DashboardRegionForm != null)
                {
                    DashboardRegionForm.DashboardHelper.WebBrowserParentToggleEnable(true);
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        // ReSharper disable once InconsistentNaming
        private void Item_BeforeDelete(object Item, ref bool Cancel)
        {
            // Changes nothing the delete depends on and never sets Cancel, so the delete always
            // goes ahead; the method only marks Deleting and logs the sync properties.
            using (Log.VerboseCall())
            {
                // With the custom feature override disabling calendar sync, it leaves before
                // Deleting is set.
                if (AddinModule.CurrentInstance.Settings.UseCustomFeatures() &&
                    AddinModule.CurrentInstance.Settings.FeatureOverride != null &&
                    AddinModule.CurrentInstance.Settings.FeatureOverride.Features.DisableSFCalendarSynch)
                {
                    Log.Debug("SF Calendar Synch disabled");
                    return;
                }

                Microsoft.Office.Interop.Outlook.UserProperties props = null;
                Deleting = true;

                props = this.Item.UserProperties;
                // An item with no user properties can carry neither sync flag, so the collection
                // is released and nothing is logged.
                if (props.Count == 0)
                {
                    Marshal.ReleaseComObject(props);
                    props = null;
                    return;
                }

                Microsoft.Office.Interop.Outlook.UserProperty pSynchitToSF = null;
                Microsoft.Office.Interop.Outlook.UserProperty pSynchedToSF = null;

                try
                {
                    // Each lookup has its own guard, so a failure finding or casting one property
                    // still lets the other be read and logged.
                    pSynchitToSF = props.Find("CMSyncToSF");
                    if (pSynchitToSF != null)
                    {
                        var v = (bool) pSynchitToSF.Value;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    pSynchedToSF = props.Find("CMSynchedToSF");
                    if (pSynchedToSF != null)
                    {
                        var v = (bool) pSynchedToSF.Value;
                    }
                }
                catch (Exception)
                {
                }

                // GetPRSearchKey handles its own errors and gives "" on failure, so it sits
                // outside the logging try.
                var key = GetPRSearchKey();
                try
                {
                    Log.DebugFormat(
                        "Deleting '{0}'; PR_SEARCH_KEY: {1}; SyncToSF: {2}, SynchedToSF: {3}; No Synch props: {4}; OpenMode: {5}",
                        this.Item.Subject, key, pSynchitToSF, pSynchedToSF, pSynchitToSF == null && pSynchedToSF == null,
                        OpenMode);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        private void Item_Open(ref bool Cancel)
        {
            using (Log.VerboseCall())
            {
                // Outlook gives an item an EntryID only once it has been saved to a store: a new
                // meeting request opens as New, and an existing appointment opens as Edit.
                if (String.IsNullOrEmpty(Item.EntryID))
                {
                    OpenMode = OpenModes.New;
                }
                else
                {
                    OpenMode = OpenModes.Edit;
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        private void Item_Send(ref bool Cancel)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Stopping and detaching the pending timer keeps a tick from loading the
                    // sidebar after the send; clearing the field makes the next attendee change
                    // build a new timer.
                    if (recipientChangeTimer != null)
                    {
                        recipientChangeTimer.Stop();
                        recipientChangeTimer.Tick -= recipientChangeTimer_Tick;
                        recipientChangeTimer = null;
                    }

                    if (IsInlineResponse)
                    {
                        Log.Verbose("Inline response - leaving...");
                        return;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        // ReSharper disable once InconsistentNaming
        private void Item_PropertyChange(string propertyName)
        {
            try
            {
                // The region is fetched lazily on the first property change; if it can't be found
                // yet, the event is dropped and the next change tries again.
                if (DashboardRegion == null)
                {
                    try
                    {
                        Log.Verbose("Initializing Region...");
                        DashboardRegion = GetRegion();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                        return;
                    }

                    if (DashboardRegion == null)
                    {
                        Log.Warn("Region is null");
                        return;
                    }

                    Log.Verbose("Region set");
                }

                // A hidden sidebar is not refreshed, which saves the lookup work while the user
                // can't see it.
                if (!DashboardRegion.Visible)
                {
                    Log.Verbose("Region is hidden");
                    return;
                }

                // Lowercasing makes the match case-insensitive, so "RequiredAttendees" and
                // "OptionalAttendees" from Outlook both match.
                propertyName = propertyName.ToLower();

                if (propertyName.ToLower() == "requiredattendees" || propertyName.ToLower() == "optionalattendees")
                {
                    using (Log.VerboseCall())
                    {
                        // Both the account and Salesforce logins are required, since the sidebar
                        // lookup needs both.
                        if (AddinModule.CurrentInstance.AccountStatus != TorneLin.CMAccountStatus.Active)
                        {
                            Log.Warn("Not logged into CM");
                            return;
                        }

                        if (AddinModule.CurrentInstance.SalesForceUserInfo == null)
                        {
                            Log.Warn("Not logged into SF");
                            return;
                        }

                        // get recipients
                        var recipients = Item.Recipients;
                        // Only the count is needed, so the Recipients COM object is released at
                        // once.
                        var count = recipients.Count;
                        Marshal.ReleaseComObject(recipients);
                        // With every attendee removed, there is nothing to look up, so the plain
                        // dashboard page is shown at once without waiting on the timer.
                        if (count == 0)
                        {
                            Log.DebugFormat("No recipients - updating Dashboard (Prop changed: {0})", propertyName);
                            DashboardRegionForm.DashboardHelper.NavigateToDashboardPage(false);
                            return;
                        }

                        // The timer is created once. It is started on any attendee change while
                        // Tag is null.
                        if (recipientChangeTimer == null)
                        {
                            Log.VerboseFormat("Initializing timer... (Prop changed: {0})", propertyName);

                            recipientChangeTimer = new Timer();
                            recipientChangeTimer.Tick += recipientChangeTimer_Tick;
                            recipientChangeTimer.Interval = 1000;
                        }
                        // This throttles the work rather than debouncing it. If attendees change
                        // at 0 s, 0.3 s and 0.8 s, the first change starts the timer and the later
                        // ones see Tag set and do nothing. The tick at about 1 s then handles all
                        // three changes in one load.
                        if (recipientChangeTimer.Tag == null)
                        {
                            Log.VerboseFormat("Starting timer... (Prop changed: {0})", propertyName);
                            recipientChangeTimer.Tag = "running";
                            recipientChangeTimer.Start();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Reads the MAPI search key (property tag 0x300B0102, a binary value) through the DASL
        /// property schema and converts it with BinaryToString into a hex string for logging; any
        /// failure is logged and "" is returned.
        /// </summary>
        private string GetPRSearchKey()
        {
            var accessor = Item.PropertyAccessor;
            object prop = null;
            var key = "";
            try
            {
                prop = accessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x300B0102");
                key = accessor.BinaryToString(prop);
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            accessor = null;
            return key;
        }

        /// <summary>
        /// Asks the region item for its current form first, then falls back to the form tied to
        /// this inspector; it returns null if both fail, and their errors are logged.
        /// </summary>
        private ADXOlForm GetRegion()
        {
            ADXOlForm region = null;
            try
            {
                region = AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.GetCurrentForm();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            if (region == null)
            {
                Log.Warn("Unexpected - null Region; trying GetForm...");
                try
                {

                    region = AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.GetForm(Inspector);
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }

                if (region == null)
                {
                    Log.Warn("Unexpected - null Region");
                }
            }

            return region;
        }

        /// <summary>
        /// Reads the value attribute of the "quick_add_sobjects" input on the dashboard page; it
        /// returns "" when the element is absent or the page can't be reached, for example when no
        /// dashboard form exists yet.
        /// </summary>
        internal string GetSObjects()
        {
            var sobjects = "";
            // Note: Sample uses Button, but gets an HtmlElement
            HtmlElement txtbox = null;
            try
            {
                txtbox =
                    DashboardRegionForm.DashboardHelper.webBrowserDashboard.Document.GetElementById(
                        "quick_add_sobjects");
                if (txtbox != null)
                {
                    Log.Verbose("Input element 'quick_add_sobjects' successfully found.");
                    sobjects = txtbox.GetAttribute("value");
                    Log.VerboseFormat("sobjects = '{0}'", sobjects);
                }
                else
                {
                    Log.Verbose("Input element 'quick_add_sobjects' doesn't exist.");
                }
            }
            catch (Exception)
            {
                Log.Debug("No sobjects");
                // Not logging - when called from hook, this isn't
                // necessarily unexpected.
            }

            return sobjects;
        }

        /// <summary>
        /// Subscribes to the shared ribbon buttons and sets the starting sync state.
        /// </summary>
        internal void InitializeEventHandlers()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    adxRBInspectorAppointmentComposeSyncToSalesforce =
                        AddinModule.CurrentInstance.adxRBInspectorAppointmentComposeSyncToSalesforce;
                    adxRBInspectorAppointmentComposeSyncToSalesforce.PropertyChanging +=
                        adxRBInspectorAppointmentComposeSynch_PropertyChanging;
                    adxRBInspectorAppointmentComposeSyncToSalesforce.OnClick +=
                        adxRBInspectorAppointmentComposeSynch_OnClick;

                    adxRBInspectorAppointmentComposeToggleSidebar =
                        AddinModule.CurrentInstance.adxRBInspectorAppointmentComposeToggleSidebar;
                    adxRBInspectorAppointmentComposeToggleSidebar.OnClick +=
                        adxRBInspectorAppointmentComposeToggleSidebar_OnClick;

                    // When the override disables calendar sync, SyncToSalesforce is forced off and
                    // the sidebar label handler is not attached. Otherwise the starting value
                    // comes from the SynchAppointmentsWithSF setting.
                    if (AddinModule.CurrentInstance.Settings.UseCustomFeatures() &&
                        AddinModule.CurrentInstance.Settings.FeatureOverride != null &&
                        AddinModule.CurrentInstance.Settings.FeatureOverride.Features.DisableSFCalendarSynch)
                    {
                        Log.Debug("SF Calendar Synch disabled");
                        SyncToSalesforce = false;
                    }
                    else
                    {
                        adxRBInspectorAppointmentComposeToggleSidebar.PropertyChanging +=
                            adxRBInspectorAppointmentComposeToggleSidebar_PropertyChanging;
                        SyncToSalesforce = AddinModule.CurrentInstance.Settings.SynchAppointmentsWithSF;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Keeps the CMSyncToSF user property on the item equal to the requested state and saves
        /// the item only when the value really changes.
        /// </summary>
        private void ToggleSynchFlag(bool on)
        {
            Microsoft.Office.Interop.Outlook.UserProperty prop = null;
            Microsoft.Office.Interop.Outlook.UserProperties props = Item.UserProperties;
            try
            {
                prop = props.Find("CMSyncToSF");
            }
            catch (Exception)
            {
            }

            try
            {
                // The property is never created just to store false: a missing flag already means
                // the item isn't flagged. For example, with no property and on=false, the method
                // returns and nothing is saved.
                if (prop == null && !on)
                {
                    Log.Verbose("Not flagging for sync");
                    return;
                }

                if (prop == null)
                {
                    var props2 = Item.UserProperties;
                    // The property is added as a yes/no field with the third argument set to true,
                    // which adds it to the folder's fields as well. The comparison below then sets
                    // it and saves if its value differs from on.
                    prop = props2.Add("CMSyncToSF", Microsoft.Office.Interop.Outlook.OlUserPropertyType.olYesNo, true,
                        Microsoft.Office.Interop.Outlook.OlFormatYesNo.olFormatYesNoTrueFalse);
                    Marshal.ReleaseComObject(props2);
                    Log.Debug("Sync flag added");
                }

                // When the flag is already true and on is true, the item is left unsaved, so it
                // doesn't become dirty without cause.
                if ((bool) prop.Value != on)
                {
                    prop.Value = on;
                    Item.Save();
                }
                else
                {
                    Log.Verbose("No change to sync flag");
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Marks the sidebar as loaded, then flips the region's visibility, getting the region
        /// first if it isn't known yet.
        /// </summary>
        internal void ToggleInspectorRegion()
        {
            using (Log.VerboseCall())
            {
                HasSideBarLoaded = true;

                try
                {
                    if (DashboardRegion == null)
                    {
                        DashboardRegion = GetRegion();

                        if (DashboardRegion == null)
                        {
                            Log.Error("Unexpected - null Region");
                            return;
                        }

                        Log.Debug("Region set");
                    }

                    // ShowTemplatesPage overrides hiding. When the region is visible and that page
                    // is requested, it falls through to Show and is maximized rather than closed.
                    if (DashboardRegion.Visible && !ShowTemplatesPage)
                    {
                        Log.Debug("Hiding region");
                        DashboardRegion.Hide();
                    }
                    else
                    {
                        DashboardRegion.Show();
                        DashboardRegion.RegionState = ADXRegionState.Maximized;
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Both buttons are invalidated so the ribbon asks their PropertyChanging handlers again;
        /// errors are logged, for example when the buttons haven't been assigned yet.
        /// </summary>
        internal void UpdateControlStates()
        {
            try
            {
                adxRBInspectorAppointmentComposeSyncToSalesforce.Invalidate();
                adxRBInspectorAppointmentComposeToggleSidebar.Invalidate();
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        private void
            adxRBInspectorAppointmentComposeSynch_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                // The context COM object is released as soon as it has been compared, whether or
                // not it matches.
                var ctx = control.Context;
                var matchingContext = DoesInspectorContextMatch(ctx);
                if (ctx != null)
                {
                    Marshal.ReleaseComObject(ctx);
                }

                ctx = null;

                if (!matchingContext)
                {
                    return;
                }

                // Stores the new state, makes the ribbon redraw the button, and writes the state
                // to the item's CMSyncToSF property.
                SyncToSalesforce = pressed;
                adxRBInspectorAppointmentComposeSyncToSalesforce.Invalidate();
                ToggleSynchFlag(pressed);
            }
        }

        private void adxRBInspectorAppointmentComposeSynch_PropertyChanging(object sender,
            ADXRibbonPropertyChangingEventArgs e)
        {
            // The pressed state always comes from SyncToSalesforce, so each inspector shows its
            // own choice on the shared button.
            if (e.PropertyType == ADXRibbonControlPropertyType.ctrlPressed)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                if ((bool) e.Value != SyncToSalesforce)
                {
                    e.Value = SyncToSalesforce;
                    adxRBInspectorAppointmentComposeSyncToSalesforce.Invalidate();
                }
            }

            if (e.PropertyType == ADXRibbonControlPropertyType.ctrlEnabled)
            {
                if (!DoesInspectorContextMatch(e.Context))
                {
                    return;
                }

                // With custom features on, the button is enabled only when an override exists, it
                // doesn't disable calendar sync, and the user is logged in. For example,
                // UseCustomFeatures true with FeatureOverride null gives a disabled button even
                // when logged in. Without custom features, being logged in is enough.
                var v = AddinModule.CurrentInstance.Settings.UseCustomFeatures()
                    ? AddinModule.CurrentInstance.Settings.FeatureOverride != null &&
                      !AddinModule.CurrentInstance.Settings.FeatureOverride.Features.DisableSFCalendarSynch &&
                      LoggedIntoPrivoRia
                    : LoggedIntoPrivoRia;
                if ((bool) e.Value != v)
                {
                    e.Value = v;
                }
            }
        }

        private void
            adxRBInspectorAppointmentComposeToggleSidebar_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                var ctx = control.Context;
                var matchingContext = DoesInspectorContextMatch(ctx);
                if (ctx != null)
                {
                    Marshal.ReleaseComObject(ctx);
                }

                ctx = null;

                if (!matchingContext)
                {
                    return;
                }

                // A compose item that was never saved (no EntryID, Saved false) is saved before
                // the sidebar toggles; if the save fails, this is logged and the toggle still
                // happens.
                if (!Item.Saved && string.IsNullOrEmpty(Item.EntryID))
                {
                    Log.Debug("Saving item");
                    try
                    {
                        Item.Save();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }
                }

                ToggleInspectorRegion();
                // Invalidating right after the toggle updates the label between Show and Hide.
                adxRBInspectorAppointmentComposeToggleSidebar.Invalidate();
            }
        }

        private void adxRBInspectorAppointmentComposeToggleSidebar_PropertyChanging(object sender,
            ADXRibbonPropertyChangingEventArgs e)
        {
            // The label says "Show Sidebar" when no region is known or the region is hidden, and
            // "Hide Sidebar" only when it is visible.
            if (e.PropertyType == ADXRibbonControlPropertyType.ctrlLabel)
            {
                if (DashboardRegion == null)
                {
                    e.Value = "Show Sidebar";
                }
                else if (!DashboardRegion.Visible)
                {
                    e.Value = "Show Sidebar";
                }
                else
                {
                    e.Value = "Hide Sidebar";
                }
            }
        }

        private void recipientChangeTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (recipientChangeTimer == null)
                {
                    Log.Error("Null timer!");
                    return;
                }

                Log.Verbose("Stopping timer");
                // Clearing Tag and stopping the timer makes each run single-shot, and it lets the
                // next attendee change in Item_PropertyChange start it again.
                recipientChangeTimer.Tag = null;
                recipientChangeTimer.Stop();

                if (Item == null)
                {
                    Log.Warn("Item object is null");
                    return;
                }

                using (Log.VerboseCall())
                {
                    // The recipient count is used only for the log; the loader reads the attendees
                    // from Item itself.
                    var recipients = Item.Recipients;
                    var count = recipients.Count;
                    Marshal.ReleaseComObject(recipients);
                    Log.DebugFormat("Processing {0} recipients", count);
                    try
                    {
                        SidebarUpdateInProgress = true;
                        // The second argument is true only for items that already existed when
                        // opened (OpenMode Edit).
                        DashboardRegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForAppointmentComposeItem(Item, OpenMode == OpenModes.Edit);
                        SidebarUpdateInProgress = false;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
