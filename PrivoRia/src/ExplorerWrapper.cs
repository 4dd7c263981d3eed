/*
 * Wraps one Outlook Explorer window for the add-in. It keeps per-window state: the sign-in flags,
 * the toggle states of the inline-reply ribbon buttons, the sidebar region form and the last
 * selected mail item. It answers the ribbon's PropertyChanging callbacks from that state. Most
 * ribbon handlers first pass the callback's context to DoesExplorerContextMatch, so only the
 * wrapper whose Id matches that window changes the value. UpdateControlStates and the OnClick
 * handlers change state and then call Invalidate, so the ribbon asks for the control properties
 * again and runs the PropertyChanging handlers. InitializeRegion binds the sidebar form,
 * ProcessSelection picks what the sidebar shows, and Explorer_Close ends the wrapper by calling
 * Close and raising Closed with its Id.
 */
using System;
using Microsoft.Office.Interop.Outlook;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using AddinExpress.OL;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using TracerX;
using Redemption;
using PrivoRia.Objects;
using PrivoRia.Regions;
using TorneLin;

namespace PrivoRia
{
    internal partial class ExplorerWrapper
    {
        /// <summary>
        /// Backing field for BccToSalesforcePressed. The Bcc OnClick handler writes it, and that
        /// button's PropertyChanging handler reads it back for the checkbox state and the large
        /// image.
        /// </summary>
        private bool _bccToSalesforcePressed;

        /// <summary>
        /// Backing field for Region. Assign through the property so the dashboard events get
        /// subscribed.
        /// </summary>
        private AddinExpress.OL.ADXOlForm _region;

        /// <summary>
        /// Backing field for TrackEmailPressed. Write it through the property, because setting it
        /// to true also generates an email session key.
        /// </summary>
        private bool _trackEmailPressed;

        private bool _trackHyperlinksPressed;

        /// <summary>
        /// Command bar buttons. Their captions are switched in UpdateControlStates only on the
        /// IsOutlook2007 path, and Explorer_FolderSwitch enables or disables them by folder.
        /// </summary>
        private ADXCommandBarButton adxCommandBarButtonBarSidebar;

        private ADXCommandBarButton adxCommandBarButtonSidebar;

        private ADXCommandBarButton adxCommandBarButtonToggleSidebarView;

        /// <summary>
        /// Ribbon controls for this window. Calling Invalidate on one makes the ribbon ask for its
        /// properties again, which runs the matching PropertyChanging handler below.
        /// </summary>
        private ADXRibbonButton adxRBExplorerDashboard;

        private ADXRibbonButton adxRBExplorerHideSidebar;

        private ADXRibbonButton adxRBExplorerIC;

        private ADXRibbonButton adxRBInlineTrackEmail;

        private ADXRibbonButton adxRBInlineTrackHyperlinks;
        
        private ADXRibbonButton adxRBInlineBccToSF;

        private ADXRibbonButton adxRBInlineSFTemplates;

        private ADXRibbonGroup adxRGInlineReply;

        private ADXRibbonMenu adxRMExplorerMailMerge;

        /// <summary>
        /// One logger shared by every wrapper instance. The DebugCall and VerboseCall scopes below
        /// write entry and exit traces through it.
        /// </summary>
        private static readonly Logger Log = Logger.GetLogger("AddIn.ExplorerWrapper");

        private bool wrapperReleasesExplorer;

        /// <summary>
        /// Closed is raised from Explorer_Close with this wrapper's Id, after Close has run, so a
        /// subscriber can drop the wrapper by Id.
        /// </summary>
        internal delegate void ExplorerWrapperClosedEventHandler(Guid id);

        internal event ExplorerWrapperClosedEventHandler Closed;

        /// <summary>
        /// Set to true by the first InitializeRegion call, so the search for the region form runs
        /// only once per wrapper.
        /// </summary>
        internal bool Activated { get; set; }

        /// <summary>
        /// The inline reply currently shown in this window. Enabled handlers read its body format,
        /// and AdxRBInlineSFTemplates_OnClick uses it without a null check.
        /// </summary>
        internal InlineResponse ActiveInlineResponse { get; set; }

        internal bool BccToSalesforcePressed
        {
            get
            {
                return _bccToSalesforcePressed;
            }
            set
            {
                _bccToSalesforcePressed = value;
            }
        }

        /// <summary>
        /// Set by LoadControlDefaults and compared in the Enabled branches of the inline-button
        /// handlers.
        /// </summary>
        internal bool DisableMenu { get; set; }

        internal Microsoft.Office.Interop.Outlook.Explorer Explorer { get; private set; }

        /// <summary>
        /// Compared against the id that AddinModule returns for a ribbon context's Explorer. This
        /// is how DoesExplorerContextMatch tells windows apart.
        /// </summary>
        internal Guid Id { get; private set; }

        internal bool Initialized { get; set; }

        /// <summary>
        /// Returns false while CMUserInfo is null, for example before any user info is loaded.
        /// Otherwise it returns the is_internal_communication flag.
        /// </summary>
        public bool IsICUser
        {
            get
            {
                return AddinModule.CurrentInstance.CMUserInfo != null && AddinModule.CurrentInstance.CMUserInfo.data.is_internal_communication;
            }
        }
        /// <summary>
        /// Holds a COM reference to the mail item the sidebar last loaded. ProcessSelection
        /// compares its EntryID with each new selection and releases it when it is replaced.
        /// </summary>
        internal Microsoft.Office.Interop.Outlook.MailItem LastSelectedMailItem { get; set; }

        /// <summary>
        /// True only when AddinModule.AccountStatus is Active. UpdateControlStates recomputes it.
        /// </summary>
        internal bool LoggedIntoPrivoRia { get; set; }
        
        /// <summary>
        /// True whenever SalesForceUserInfo is non-null. UpdateControlStates recomputes it.
        /// </summary>
        internal bool LoggedIntoSalesforce { get; set; }

        /// <summary>
        /// Assigning null only clears the field. Each non-null assignment subscribes this wrapper
        /// to the two DashboardHelper events.
        /// </summary>
        internal AddinExpress.OL.ADXOlForm Region
        {
            get
            {
                return _region;
            }
            set
            {
                _region = value;

                if (value != null)
                {
                    // Goes through RegionForm, so the assigned form must be a
                    // DashboardExplorerRegion with a non-null DashboardHelper, or this assignment
                    // throws.
                    RegionForm.DashboardHelper.AccountStatusChanged += _statsControl_AccountStatusChanged;
                    RegionForm.DashboardHelper.SalesforceQuickAddClicked += DashboardHelper_SalesforceQuickAddClicked;
                }
            }
        }
        
        /// <summary>
        /// The sidebar form cast to its concrete type, or null while no region is bound. The cast
        /// throws if the form has a different type.
        /// </summary>
        internal DashboardExplorerRegion RegionForm
        {
            get
            {
                return Region == null
                    ? null
                    : (DashboardExplorerRegion)Region;
            }
        }

        /// <summary>
        /// Set by InitializeRegion the first time it finds the region visible. ProcessSelection
        /// returns early while it is false.
        /// </summary>
        internal bool RegionActivated { get; set; }

        /// <summary>
        /// Records the value InitializeRegion last returned.
        /// </summary>
        internal bool RegionInitialized { get; set; }

        /// <summary>
        /// Holds the inverse of region visibility: UpdateControlStates sets it true when the region
        /// is hidden and false when it is shown.
        /// </summary>
        internal bool SideBarTogglePressed { get; set; }

        /// <summary>
        /// ProcessSelection sets this after it navigates the sidebar. InitializeRegion then skips
        /// its own ProcessSelection call.
        /// </summary>
        internal bool SideBarNavigatedTo { get; set; }

        internal bool TrackEmailPressed
        {
            get
            {
                return _trackEmailPressed;
            }
            set
            {
                _trackEmailPressed = value;

                if (value)
                {
                    // A new key is generated on every assignment of true, including when the flag
                    // was already true.
                    AddinModule.CurrentInstance.GenerateEmailSessionKey();
                }
            }
        }

        internal bool TrackHyperlinksPressed
        {
            get
            {
                return _trackHyperlinksPressed;
            }
            set
            {
                _trackHyperlinksPressed = value;
            }
        }

        /// <summary>
        /// Ignores the previous status it is passed and recomputes all sign-in flags and ribbon
        /// states from AddinModule.
        /// </summary>
        private void _statsControl_AccountStatusChanged(CMAccountStatus originalStatus)
        {
            using (Log.DebugCall())
            {
                UpdateControlStates();
            }
        }

        /// <summary>
        /// The sender is cast to DashboardHelper. A failed cast and any error from
        /// QuickAddToSalesforce are both logged and swallowed.
        /// </summary>
        private void DashboardHelper_SalesforceQuickAddClicked(object sender, EventArgs e)
        {
            using (Log.DebugCall())
            {
                try
                {
                    ((DashboardHelper)sender).QuickAddToSalesforce();
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// In the Outbox it hides the sidebar and disables both command bar toggles. In any other
        /// folder it shows the sidebar and enables them. Nothing happens while no region form is
        /// bound to this window.
        /// </summary>
        private void Explorer_FolderSwitch()
        {
            if (Region != null)
            {
                if (OutlookUtility.IsOutbox(Explorer))
                {
                    if (Region != null)
                    {
                        Region.Hide();
                    }

                    if (adxCommandBarButtonSidebar != null)
                    {
                        adxCommandBarButtonSidebar.Enabled = false;
                    }

                    if (adxCommandBarButtonBarSidebar != null)
                    {
                        adxCommandBarButtonBarSidebar.Enabled = false;
                    }
                }
                else
                {
                    if (Region != null)
                    {
                        Region.Show();
                    }

                    if (adxCommandBarButtonSidebar != null)
                    {
                        adxCommandBarButtonSidebar.Enabled = true;
                    }

                    if (adxCommandBarButtonBarSidebar != null)
                    {
                        adxCommandBarButtonBarSidebar.Enabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the control states and re-enables the sidebar browser's parent. Then it sends
        /// the sidebar back to the dashboard page when sfSignedIn reads "false". The compare goes
        /// through ToLower, so "False" also navigates, while "true" or a null or empty value does
        /// not.
        /// </summary>
        protected virtual void Activate()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    UpdateControlStates();

                    if (RegionForm != null)
                    {
                        if (RegionForm.DashboardHelper != null)
                        {
                            RegionForm.DashboardHelper.WebBrowserParentToggleEnable(true);

                            if (!string.IsNullOrEmpty(RegionForm.DashboardHelper.sfSignedIn))
                            {
                                Log.VerboseFormat(
                                    "sfSignedIn: {0}",
                                    RegionForm.DashboardHelper.sfSignedIn);

                                if (RegionForm.DashboardHelper.sfSignedIn.ToLower() == "false")
                                {
                                    RegionForm.DashboardHelper.NavigateToDashboardPage(false);
                                }
                            }
                            else
                            {
                                Log.Debug("ExplorerWrapper.Activate: sfSignedIn = null");
                            }
                        }
                        else
                        {
                            Log.Warn("RegionForm.DashboardHelper is null");
                        }
                    }
                    else
                    {
                        Log.Debug("RegionForm is Null");
                    }
                }
                catch (System.Exception e)
                {
                    Log.Error("ExplorerWrapper.Activate", e);
                }
            }
        }

        /// <summary>
        /// Undoes the browser-parent enabling done in Activate. DashboardHelper is not null-checked
        /// here, so a missing helper surfaces as a logged exception.
        /// </summary>
        private void Deactivate()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (RegionForm != null)
                    {
                        RegionForm.DashboardHelper.WebBrowserParentToggleEnable(false);
                    }
                }
                catch (System.Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Order matters. Close runs first, then subscribers get Closed(Id), and only then does the
        /// forced collection run. The collection and the wait for pending finalizers let COM
        /// wrappers that are no longer referenced give back their Outlook objects.
        /// </summary>
        private void Explorer_Close()
        {
            using (Log.DebugCall())
            {
                try
                {
                    Close();

                    // Closed is null when nothing has subscribed, so it is checked before being
                    // raised.
                    if (Closed != null)
                    {
                        Closed(Id);
                    }

                    GC.Collect();

                    GC.WaitForPendingFinalizers();
                }
                catch (System.Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// The current-folder lookup runs only when binary tracing is at Verbose level, purely to
        /// log the path. The sidebar is updated only when the get-started flow is done and the
        /// region is active, visible and expanded.
        /// </summary>
        private void Explorer_SelectionChange()
        {
            using (Log.VerboseCall())
            {
                if (Log.BinaryFileTraceLevel == TracerX.TraceLevel.Verbose)
                {
                    try
                    {
                        Microsoft.Office.Interop.Outlook.Folder folder = null;

                        folder = (Microsoft.Office.Interop.Outlook.Folder)Explorer.CurrentFolder;

                        if (folder != null)
                        {
                            Log.VerboseFormat("Current folder: {0}", folder.FullFolderPath);

                            // CurrentFolder hands back a COM object. It is released right after
                            // logging so this handler keeps no reference to the folder.
                            Marshal.ReleaseComObject(folder);
                            folder = null;
                        }
                        else
                        {
                            Log.Warn("Could not retrieve current folder");
                        }
                    }
                    catch (System.Exception e)
                    {
                        Log.Error(e);
                    }
                }

                // Before the get-started flow is finished, selection changes leave the sidebar
                // alone.
                if (!AddinModule.CurrentInstance.IsGetStartedDoneWith)
                {
                    Log.Debug("IsGetStartedDoneWith = false; leaving...");
                    return;
                }

                if (Region != null)
                {
                    try
                    {
                        // An inactive or hidden region ignores the selection. InitializeRegion or
                        // a later selection change will load it once it is shown.
                        if (Region.Active && Region.Visible)
                        {
                            try
                            {
                                if (Region.RegionState == ADXRegionState.adxrsExpanded)
                                {
                                    ProcessSelection();
                                }
                                else
                                {
                                    Log.Verbose("Region not expanded, ignoring...");
                                }
                            }
                            catch (System.Exception e)
                            {
                                // If reading RegionState throws, the selection is still processed,
                                // as if the region were expanded.
                                Log.Error(e);
                                Log.Warn("Calling ProcessSelection on exception...");
                                ProcessSelection();
                            }
                        }
                        else
                        {
                            Log.Verbose("Ignoring selection: Region.Active = false");
                        }
                    }
                    catch (System.Exception e)
                    {
                        Log.Error(e);
                    }
                }
                else
                {
                    Log.Debug("null Region");
                }
            }
        }

        /// <summary>
        /// Both command bar buttons perform the same toggle of the explorer region.
        /// </summary>
        private void adxCommandBarButtonBarSidebar_Click(object sender)
        {
            AddinModule.CurrentInstance.ToggleExplorerRegion(false);
        }

        private void adxCommandBarButtonSidebar_Click(object sender)
        {
            AddinModule.CurrentInstance.ToggleExplorerRegion(false);
        }

        /// <summary>
        /// Opens the stats page through Process.Start. The address is plain string concatenation,
        /// so PrivoRiaBaseURL must already end with a separator. Failures to launch are only
        /// logged.
        /// </summary>
        private void adxRBExplorerDashboard_OnClick(
            object sender,
            IRibbonControl control,
            bool pressed)
        {
            try
            {
                Process.Start(AddinModule.CurrentInstance.Settings.PrivoRiaBaseURL + "stats/campaigns");
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Forces Visible to match IsICUser. It runs no context check, so every window's button
        /// gets the same answer.
        /// </summary>
        private void adxRBExplorerDashboard_PropertyChanging(
            object sender,
            ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Visible
                && (bool)e.Value != IsICUser)
            {
                e.Value = IsICUser;
            }
        }

        /// <summary>
        /// Toggles the sidebar only when the click came from this wrapper's window. Other wrappers
        /// receiving the same callback return without acting.
        /// </summary>
        private void adxRBExplorerHideSidebar_OnClick(
            object sender,
            IRibbonControl control,
            bool pressed)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // control.Context is a COM object owned by this call. It is released as soon
                    // as the match is known, so no reference outlives the handler.
                    object context = control.Context;
                    bool contextMatches = DoesExplorerContextMatch(context);

                    if (context != null)
                    {
                        Marshal.ReleaseComObject(context);
                    }

                    context = null;

                    if (!contextMatches)
                    {
                        return;
                    }

                    using (Log.VerboseCall())
                    {
                        AddinModule.CurrentInstance.ToggleExplorerRegion(false);
                    }
                }
                catch (System.Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Answers three properties of the sidebar toggle. Text is worked out from region
        /// visibility for this window only. Enabled is false in the Outbox. Visible is false for IC
        /// users, and for them a showing region is also toggled off during the query.
        /// </summary>
        private void adxRBExplorerHideSidebar_PropertyChanging(
            object sender,
            ADXRibbonPropertyChangingEventArgs e)
        {
            try
            {
                if (e.PropertyType == ADXRibbonControlPropertyType.Text)
                    {
                        if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    // With no region bound yet, the caption comes from the form of the active
                    // explorer. If there is no such form, or the lookup fails, the caption reads
                    // "Show Sidebar".
                    if (Region == null)
                    {
                        AddinExpress.OL.ADXOlForm form = null;

                        try
                        {
                            form = AddinModule.CurrentInstance.adxOlFCIExplorerRegion.GetForm(
                                AddinModule.CurrentInstance.OutlookApp.ActiveExplorer());
                        }
                        catch (System.Exception e1)
                        {
                            Log.Error("ExplorerWrapper.adxRBExplorerHideSidebar_PropertyChanging()", e1);
                        }

                        if (form == null)
                        {
                            e.Value = "Show Sidebar";
                        }
                        else if (!form.Visible)
                        {
                            e.Value = "Show Sidebar";
                        }
                        else
                        {
                            e.Value = "Hide Sidebar";
                        }
                    }
                    else
                    {
                        if (!Region.Visible)
                        {
                            e.Value = "Show Sidebar";
                        }
                        else
                        {
                            e.Value = "Hide Sidebar";
                        }
                    }
                }

                // The Enabled and Visible branches run without the context check. They are judged
                // against this wrapper's own Explorer and user state.
                if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
                {
                    if (OutlookUtility.IsOutbox(Explorer))
                    {
                        e.Value = false;
                    } 
                    else
                    {
                        e.Value = true;
                    }
                }

                if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
                {
                    e.Value = !IsICUser;

                    // Side effect inside a property query: an IC user whose region is visible and
                    // not hidden gets it toggled off here.
                    if (IsICUser &&
                        Region != null &&
                        Region.Visible && 
                        Region.RegionState != ADXRegionState.adxrsHidden)
                    {
                        Log.Verbose("Hiding region for IC user");

                        AddinModule.CurrentInstance.ToggleExplorerRegion(false);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Visible only. Both branches yield IsICUser: a signed-out user who is not an IC user gets
        /// false directly, and every other case gets IsICUser.
        /// </summary>
        private void adxRBExplorerIC_PropertyChanging(
            object sender,
            ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
            {
                try
                {
                    // if user is logged out of CM and the IC user property was set to false    HIDE
                    // if user is logged out of CM and the IC user property was set to true     SHOW
                    // if user is logged into CM and the IC user property is false              HIDE
                    // if user is logged into CM and the IC user property is true               SHOW

                    if (!LoggedIntoPrivoRia && !IsICUser)
                    {
                        e.Value = false;
                        return;
                    }

                    e.Value = IsICUser;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Stores the new checkbox state for this window only and asks the ribbon to refresh the
        /// button.
        /// </summary>
        private void adxRBInlineBccToSF_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    object context = control.Context;
                    bool contextMatches = DoesExplorerContextMatch(context);

                    if (context != null)
                    {
                        Marshal.ReleaseComObject(context);
                    }

                    context = null;

                    if (!contextMatches)
                    {
                        return;
                    }
                    
                    // pressed is the state the ribbon reports after the click, so the flag mirrors
                    // the checkbox instead of flipping it.
                    BccToSalesforcePressed = pressed;

                    // Refresh so the CheckBoxState and LargeImage queries pick up the new flag.
                    adxRBInlineBccToSF.Invalidate();
                }
                catch (System.Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Each property branch first checks that the callback is for this window. Checkbox state
        /// and image follow BccToSalesforcePressed, and visibility follows the sign-in flags.
        /// </summary>
        private void adxRBInlineBccToSF_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            try
            {
                if (e.PropertyType == ADXRibbonControlPropertyType.CheckBoxState)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    // The state is corrected only while the button is visible. After a correction
                    // the next query finds the value and the flag equal, so the Invalidate call
                    // does not repeat.
                    if (adxRBInlineBccToSF.Visible && (bool)e.Value != BccToSalesforcePressed)
                    {
                        e.Value = BccToSalesforcePressed;
                        
                        adxRBInlineBccToSF.Invalidate();
                    }
                }

                if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    if ((bool)e.Value != DisableMenu)
                    {
                        e.Value = !DisableMenu;
                    }
                }

                if (e.PropertyType == ADXRibbonControlPropertyType.LargeImage)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    // The image is swapped between two entries of the shared imageList32 by
                    // pressed state, so that list's order must keep these indices. The same holds
                    // in the other image branches below.
                    var imageCollection = AddinModule.CurrentInstance.imageList32.Images;

                    Image image = BccToSalesforcePressed
                        ? imageCollection[4]
                        : imageCollection[6];

                    e.Value = image;
                }

                if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    // Hidden when not signed in to PrivoRia; otherwise shown only for signed-in
                    // Salesforce users who are not IC users.
                    if (!LoggedIntoPrivoRia)
                    {
                        e.Value = false;
                        return;
                    }

                    // For a signed-in user who is not an IC user, visibility equals
                    // LoggedIntoSalesforce. IC users get false.
                    if (!IsICUser)
                    {
                        if ((bool)e.Value != LoggedIntoSalesforce)
                        {
                            e.Value = LoggedIntoSalesforce;
                        }
                    }
                    else
                    {
                        if ((bool)e.Value && IsICUser)
                        {
                            e.Value = !IsICUser;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Displays the inline response's item in its own window first, so that an active inspector
        /// exists. Then it moves that inspector's compose sidebar to the templates page. A null
        /// ActiveInlineResponse or a missing wrapper ends in a logged error.
        /// </summary>
        private void AdxRBInlineSFTemplates_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            try
            {
                ActiveInlineResponse.CurrentItem.Display();

                InspectorWrapper wrapper = AddinModule.CurrentInstance.GetActiveInspectorWrapper();

                if (wrapper == null)
                {
                    Log.Error("Null InspectorWrapper");
                    return;
                }

                wrapper.ComposeWrapper.GoToSFTemplatesPage();
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Visible ends up equal to LoggedIntoSalesforce, because the second comparison overwrites
        /// the first. It is then forced to false for IC users. For a foreign window the value is
        /// left unchanged.
        /// </summary>
        private void AdxRBInlineSFTemplates_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            try
            {
                if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    if ((bool)e.Value != LoggedIntoPrivoRia)
                    {
                        e.Value = LoggedIntoPrivoRia;
                    }

                    if ((bool)e.Value != LoggedIntoSalesforce)
                    {
                        e.Value = LoggedIntoSalesforce;
                    }

                    if ((bool)e.Value && IsICUser)
                    {
                        e.Value = !IsICUser;
                    }
                }

                // Enabled is only ever forced to false, and only for a plain-text inline reply.
                // Otherwise the incoming value stays. This branch runs no context check.
                if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
                {
                    if (ActiveInlineResponse != null)
                    {
                        try
                        {
                            if (ActiveInlineResponse.CurrentItem.BodyFormat ==
                                OlBodyFormat.olFormatPlain)
                            {
                                e.Value = false;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// The Track Email flag is stored per window. Setting it to true also regenerates the email
        /// session key through the property setter. Both tracking buttons are refreshed.
        /// </summary>
        private void adxRBInlineTrackEmail_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    object context = control.Context;
                    bool contextMatches = DoesExplorerContextMatch(context);

                    if (context != null)
                    {
                        Marshal.ReleaseComObject(context);
                    }

                    context = null;

                    if (!contextMatches)
                    {
                        return;
                    }

                    // pressed is the state the ribbon reports after the click, so the flag mirrors
                    // the checkbox instead of flipping it.
                    TrackEmailPressed = pressed;

                    adxRBInlineTrackEmail.Invalidate();
                    adxRBInlineTrackHyperlinks.Invalidate();
                }
                catch (System.Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// The same per-window pattern as the Bcc button. In addition, a plain-text inline reply
        /// disables the button before the DisableMenu and TrackEmailPressed checks run.
        /// </summary>
        private void adxRBInlineTrackEmail_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            try
            {
                if (e.PropertyType == ADXRibbonControlPropertyType.CheckBoxState)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    // Both tracking buttons are refreshed whenever the Track Email checkbox is
                    // corrected.
                    if ((bool)e.Value != TrackEmailPressed)
                    {
                        e.Value = TrackEmailPressed;

                        adxRBInlineTrackHyperlinks.Invalidate();
                        adxRBInlineTrackEmail.Invalidate();
                    }
                }

                if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    // A plain-text reply returns false at once. If reading the body format throws,
                    // the error is logged and the checks below still decide.
                    if (ActiveInlineResponse != null)
                    {
                        try
                        {
                            if (ActiveInlineResponse.CurrentItem.BodyFormat ==
                                OlBodyFormat.olFormatPlain)
                            {
                                e.Value = false;
                                return;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }

                    // When this comparison changes the value it returns at once, so the
                    // TrackEmailPressed comparison below runs only when this one made no change.
                    if ((bool)e.Value != DisableMenu)
                    {
                        e.Value = !DisableMenu;
                        return;
                    }

                    // if TEP is true then either the button must be disabled or enabled
                    if ((bool)e.Value != TrackEmailPressed)
                    {
                        e.Value = TrackEmailPressed;
                    }
                }

                if (e.PropertyType == ADXRibbonControlPropertyType.LargeImage)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    var imageCollection = AddinModule.CurrentInstance.imageList32.Images;

                    Image image = TrackEmailPressed
                        ? imageCollection[10]
                        : imageCollection[11];

                    e.Value = image;
                }

                // Visibility works out to LoggedIntoPrivoRia && !IsICUser. For example, a
                // signed-in IC user gets false, and a signed-out user gets false whatever their
                // type.
                if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    if ((bool)e.Value != LoggedIntoPrivoRia)
                    {
                        e.Value = LoggedIntoPrivoRia;
                    }

                    if ((bool)e.Value && IsICUser)
                    {
                        e.Value = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Stores the hyperlink-tracking toggle for this window and refreshes only that button. Its
        /// state does not affect the Track Email button.
        /// </summary>
        private void adxRBInlineTrackHyperlinks_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    object context = control.Context;
                    bool contextMatches = DoesExplorerContextMatch(context);

                    if (context != null)
                    {
                        Marshal.ReleaseComObject(context);
                    }

                    context = null;

                    if (!contextMatches)
                    {
                        return;
                    }

                    // pressed is the state the ribbon reports after the click, so the flag mirrors
                    // the checkbox instead of flipping it.
                    TrackHyperlinksPressed = pressed;

                    adxRBInlineTrackHyperlinks.Invalidate();
                }
                catch (System.Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// The same per-window pattern as the other inline toggles. Checkbox state and image follow
        /// TrackHyperlinksPressed, Enabled depends on DisableMenu and the reply's body format, and
        /// visibility depends on the sign-in flags.
        /// </summary>
        private void adxRBInlineTrackHyperlinks_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            try
            {
                if (e.PropertyType == ADXRibbonControlPropertyType.CheckBoxState)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    if ((bool)e.Value != TrackHyperlinksPressed)
                    {
                        e.Value = TrackHyperlinksPressed;
                        adxRBInlineTrackHyperlinks.Invalidate();
                    }
                }

                if (e.PropertyType == ADXRibbonControlPropertyType.Enabled)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    if ((bool)e.Value != DisableMenu)
                    {
                        e.Value = !DisableMenu;
                    }

                    // A plain-text reply sets Enabled to false. If reading the body format throws,
                    // Enabled is set to true, which replaces the result of the DisableMenu
                    // comparison above.
                    if (ActiveInlineResponse != null)
                    {
                        try
                        {
                            if (ActiveInlineResponse?.CurrentItem?.BodyFormat ==
                                OlBodyFormat.olFormatPlain)
                            {
                                e.Value = false;
                            }
                        }
                        catch (System.Exception ex)
                        {
                            e.Value = true;
                            Log.Error(ex);
                        }
                    }
                }

                if (e.PropertyType == ADXRibbonControlPropertyType.LargeImage)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    var imageCollection = AddinModule.CurrentInstance.imageList32.Images;

                    Image image = TrackHyperlinksPressed
                        ? imageCollection[12]
                        : imageCollection[13];

                    e.Value = image;
                }

                // Visibility works out to LoggedIntoPrivoRia && !IsICUser, the same as the Track
                // Email button.
                if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
                {
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    if ((bool)e.Value != LoggedIntoPrivoRia)
                    {
                        e.Value = LoggedIntoPrivoRia;
                    }

                    if ((bool)e.Value && IsICUser)
                    {
                        e.Value = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void adxRGInlineReply_PropertyChanging(
            object sender,
            ADXRibbonPropertyChangingEventArgs e)
        {
            try
            {
                if (e.PropertyType == ADXRibbonControlPropertyType.Visible)
                {
                    // Visibility starts as the PrivoRia sign-in state; the context check runs only
                    // once signed in, and IC users are then hidden.
                    e.Value = LoggedIntoPrivoRia;

                    if (!LoggedIntoPrivoRia)
                    {
                        return;
                    }

                    // For a callback from another window the value stays at LoggedIntoPrivoRia, so
                    // the IC filter below applies only to this wrapper's own window.
                    if (!DoesExplorerContextMatch(e.Context))
                    {
                        return;
                    }

                    if ((bool)e.Value && IsICUser)
                    {
                        e.Value = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void adxRMExplorerMailMerge_PropertyChanging(
            object sender,
            ADXRibbonPropertyChangingEventArgs e)
        {
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Returns true only for an Outlook Explorer whose id, as found by AddinModule, equals this
        /// wrapper's Id. A null context, a non-Explorer context or a failed lookup all give false.
        /// It does not release the object it is given; the OnClick callers release it themselves.
        /// </summary>
        internal bool DoesExplorerContextMatch(object explorer)
        {
            bool result = false;

            if (explorer == null)
            {
                Log.Error("Null explorer!");
                return false;
            }

            try
            {
                if (explorer is Microsoft.Office.Interop.Outlook.Explorer)
                {
                    if (AddinModule.CurrentInstance.GetExplorerIdByMatchingExplorer(((Microsoft.Office.Interop.Outlook.Explorer)explorer)) == Id)
                    {
                        result = true;
                    }
                }
            }
            catch (System.Exception e)
            {
                Log.Error(e);
            }

            return result;
        }

        /// <summary>
        /// The form search runs only on the first call, guarded by Activated. Activation is retried
        /// on every call until the region is seen visible. The result reports whether a region form
        /// is bound and is also stored in RegionInitialized.
        /// </summary>
        internal bool InitializeRegion()
        {
            using (Log.DebugCall())
            {
                bool regionExists = false;

                bool regionUnavailable = false;

                // On later calls this block is skipped and regionUnavailable stays false. The
                // activation phase below then runs even with no Region, logs "Null Region!" and
                // returns false.
                if (!Activated)
                {
                    Log.Debug("First activation");

                    Activated = true;

                    if (Region == null)
                    {
                        // If exactly one form instance exists, it is taken as this window's form.
                        // Otherwise the form is looked up for this wrapper's Explorer.
                        if (AddinModule.CurrentInstance.adxOlFCIExplorerRegion.FormInstanceCount == 1)
                        {
                            try
                            {
                                Region = AddinModule.CurrentInstance.adxOlFCIExplorerRegion.FormInstances(0);

                                Log.Debug("Region set");
                            }
                            catch (System.Exception e)
                            {
                                Log.Error(e);
                            }
                        }
                        else
                        {
                            // The form manager is enabled and applied to this Explorer only if it
                            // was disabled. When it is already enabled, GetForm is tried directly.
                            if (!AddinModule.CurrentInstance.adxOlFCIExplorerRegion.Enabled)
                            {
                                try
                                {
                                    AddinModule.CurrentInstance.adxOlFCIExplorerRegion.Enabled = true;

                                    AddinModule.CurrentInstance.adxOlFCIExplorerRegion.ApplyTo(Explorer);

                                    Log.Debug("Region applied");
                                }
                                catch (System.Exception e)
                                {
                                    Log.Error(e);
                                }
                            }

                            try
                            {
                                Log.Debug("Getting active region...");

                                Region = AddinModule.CurrentInstance.adxOlFCIExplorerRegion.GetForm(Explorer);

                                Log.Debug("Region set");
                            }
                            catch (System.Exception e)
                            {
                                Log.Error(e);
                            }
                        }
                    }
                    else
                    {
                        regionExists = true;
                    }

                    // A failed lookup leaves Region null. regionUnavailable then makes the method
                    // skip activation and return false for this first call.
                    if (Region == null)
                    {
                        Log.Error("Region not available! Leaving");
                        regionUnavailable = true;
                    }
                    else
                    {
                        regionExists = true;
                    }
                }

                if (!regionUnavailable)
                {
                    if (!RegionActivated)
                    {
                        Log.Debug("RegionActivated = false...");

                        if (Region != null)
                        {
                            Log.Debug("Region already set");

                            regionExists = true;

                            // RegionActivated is set only for a visible form, so a form that
                            // starts hidden is retried on the next call.
                            if (Region.Visible)
                            {
                                RegionActivated = true;

                                Log.Debug("RegionActivated!");

                                // RegionActivated is already true here, so later calls skip this
                                // navigation. A region in the hidden state is loaded by selection
                                // changes instead.
                                if (Region.RegionState == ADXRegionState.adxrsHidden)
                                {
                                    Log.Debug("Region hidden; leaving...");
                                }
                                else
                                {
                                    // ShowInfoMessage acts as a one-shot flag. It is cleared after
                                    // the sign-in page is shown, so only the first wrapper to get
                                    // here navigates to sign-in.
                                    if (AddinModule.CurrentInstance.ShowInfoMessage)
                                    {
                                        Log.Debug("First run! Navigating to Dashboard...");

                                        RegionForm.DashboardHelper.NavigateToSignInPage();

                                        AddinModule.CurrentInstance.ShowInfoMessage = false;
                                    }
                                    else
                                    {
                                        if (!SideBarNavigatedTo)
                                        {
                                            ProcessSelection();
                                        }
                                        else
                                        {
                                            Log.Debug("SideBarNavigatedTo = true; leaving...");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Log.Warn("Region not visible - leaving...");
                            }
                        }
                        else
                        {
                            Log.Error("Null Region!");
                        }
                    }
                    else
                    {
                        regionExists = true;
                    }
                }

                Log.DebugFormat("Returning {0}", regionExists);

                RegionInitialized = regionExists;

                return regionExists;
            }
        }

        /// <summary>
        /// On the IsOutlook2007 path nothing happens. Otherwise DisableMenu is stored, and the
        /// ribbon controls are refreshed so their Enabled handlers read the new value.
        /// </summary>
        internal void LoadControlDefaults(bool disableMenu)
        {
            using (Log.DebugCall())
            {
                if (AddinModule.CurrentInstance.IsOutlook2007)
                {
                    return;
                }

                DisableMenu = disableMenu;

                try
                {
                    adxRBInlineTrackEmail.Invalidate();
                    adxRBInlineTrackHyperlinks.Invalidate();
                    adxRBInlineBccToSF.Invalidate();
                    adxRBExplorerHideSidebar.Invalidate();
                    adxRMExplorerMailMerge.Invalidate();
                }
                catch (System.Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Decides what the sidebar shows for this window. It shows the dashboard unless the
        /// default view is Salesforce and Salesforce user info exists. In that case the selected
        /// unsubmitted mail item is loaded into the Salesforce view, as a compose item or a read
        /// item. Every path that reaches navigation sets SideBarNavigatedTo.
        /// </summary>
        internal void ProcessSelection()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // A missing region triggers one InitializeRegion attempt. If that fails, the
                    // method returns.
                    if (Region == null)
                    {
                        Log.WarnFormat(
                            "ExplorerWrapper.ProcessSelection()",
                            "Region is null! Trying to initialize...");

                        InitializeRegion();
                    }

                    if (Region == null)
                    {
                        Log.Error("Region is null! Leaving...");
                        return;
                    }

                    if (!RegionActivated)
                    {
                        Log.Warn("RegionActivated is false! Leaving...");
                        return;
                    }

                    if (RegionForm == null)
                    {
                        Log.Warn("RegionForm is null! Leaving");
                        return;
                    }

                    bool showDashboard = false;

                    if (!AddinModule.CurrentInstance.IsGetStartedDoneWith)
                    {
                        Log.Verbose("IsGetStartedDoneWith is False - leaving");
                        return;
                    }
                    else
                    {
                        // The compare is exact and case-sensitive. A DefaultSidebarView of
                        // "Salesforce" with SalesForceUserInfo set selects the mail-item path.
                        // "Salesforce" without user info, or any other value, selects the
                        // dashboard.
                        if (AddinModule.CurrentInstance.Settings.DefaultSidebarView == "Salesforce")
                        {
                            if (AddinModule.CurrentInstance.SalesForceUserInfo != null)
                            {
                                Log.Debug("Default view is Salesforce...");

                                showDashboard = false;
                            }
                            else
                            {
                                Log.Debug("SalesForceUserInfo is null but default view is Salesforce - showing dashboard...");

                                showDashboard = true;
                            }
                        }
                        else
                        {
                            Log.Verbose("Showing dashboard...");

                            showDashboard = true;
                        }
                    }

                    if (showDashboard)
                    {
                        RegionForm.DashboardHelper.NavigateToDashboardPage(false);

                        SideBarNavigatedTo = true;
                        return;
                    }

                    MailItem mailItem = AddinModule.CurrentInstance.GetSelectedMailItemFromMainExplorer();

                    // An empty selection or an item already submitted to the Outbox sends the
                    // sidebar to the dashboard instead.
                    if (mailItem != null && !mailItem.Submitted)
                    {
                        //// IRs are MailItems, too
                        //// mailItem.EntryID will be null for IRs, so we need
                        //// to differentiate by their Sent property

                        if (LastSelectedMailItem != null)
                        {
                            try
                            {
                                Log.Debug("Comparing EntryID values for LastSelectedMailItem with mailItem to verify if the selection has changed...");

                                // If the EntryID matches, the sidebar already shows this item and
                                // nothing is reloaded. If reading the old item throws, the
                                // comparison is skipped and the new item is loaded.
                                if (LastSelectedMailItem.EntryID == mailItem.EntryID)
                                {
                                    Log.Debug("Selection hasn't changed - leaving..");
                                    return;
                                }
                            }
                            catch (System.Exception e)
                            {
                                Log.WarnFormat("LastSelectedMailItem is invalid - resetting. (error: {0})", e);
                            }
                        }

                        // Unsent items, such as inline-reply drafts, go through the compose
                        // loader. Sent items go through the read loader.
                        if (!mailItem.Sent)
                        {
                            Log.Debug("Calling LoadSalesForceContactLeadsInSidebarForComposeItem on IR DRAFT...");

                            RegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForComposeItem(
                                mailItem,
                                false);
                        }
                        else
                        {
                            RegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForReadItem(mailItem);
                        }

                        // The previous item's COM reference is released before the new one is
                        // stored, so only one item reference is held at a time.
                        try
                        {
                            if (LastSelectedMailItem != null)
                            {
                                Marshal.ReleaseComObject(LastSelectedMailItem);
                                LastSelectedMailItem = null;
                            }
                        }
                        catch (System.Exception e)
                        {
                            Log.Error(e);
                        }

                        LastSelectedMailItem = mailItem;
                    }
                    else
                    {
                        Log.Verbose("No current selection; going to Dashboard..");

                        RegionForm.DashboardHelper.NavigateToDashboardPage(false);
                    }

                    SideBarNavigatedTo = true;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private void ReturnFocusToCurrentWindow()
        {
        }

        /// <summary>
        /// Recomputes the sign-in flags from AddinModule and then refreshes the controls. On the
        /// IsOutlook2007 path only the command bar toggle's visibility is set. Otherwise the ribbon
        /// controls are invalidated, and the inline-reply controls only while an inline response is
        /// open. Finally the toggle state follows region visibility.
        /// </summary>
        internal void UpdateControlStates()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Are account stats unavailable? or the status is kFree;  LoggedIntoMC = true
                    if (AddinModule.CurrentInstance.AccountStatus != TorneLin.CMAccountStatus.Active)
                    {
                        LoggedIntoPrivoRia = false;
                    }
                    else
                    {
                        LoggedIntoPrivoRia = true;
                    }

                    if (AddinModule.CurrentInstance.SalesForceUserInfo != null)
                    {
                        LoggedIntoSalesforce = true;
                    }
                    else
                    {
                        LoggedIntoSalesforce = false;
                    }

                    if (AddinModule.CurrentInstance.IsOutlook2007)
                    {
                        adxCommandBarButtonToggleSidebarView.Visible = LoggedIntoSalesforce;
                    }
                    else
                    {
                        if (ActiveInlineResponse != null)
                        {
                            adxRGInlineReply.Invalidate();
                            adxRBInlineBccToSF.Invalidate();
                            adxRBInlineTrackEmail.Invalidate();
                            adxRBInlineTrackHyperlinks.Invalidate();
                        }

                        adxRBInlineSFTemplates.Invalidate();
                        adxRBExplorerHideSidebar.Invalidate();
                        // The mail-merge cloud button belongs to the add-in module and may be
                        // absent, hence the null-conditional call.
                        AddinModule.CurrentInstance.adxRBExplorerMailMergeCloud?.Invalidate();
                        adxRMExplorerMailMerge.Invalidate();
                        adxRBExplorerIC.Invalidate();
                        adxRBExplorerDashboard.Invalidate();
                    }

                    // Without a region form there is no visibility to mirror, so the toggle state
                    // and captions are left as they were.
                    if (Region == null)
                    {
                        return;
                    }

                    // The command bar captions describe the next action. A hidden region reads
                    // "Show Sidebar" and sets SideBarTogglePressed to true; a visible one reads
                    // "Hide Sidebar" and sets it to false.
                    if (!Region.Visible)
                    {
                        if (AddinModule.CurrentInstance.IsOutlook2007)
                        {
                            adxCommandBarButtonBarSidebar.Caption = "Show Sidebar";
                            adxCommandBarButtonSidebar.Caption = "Show Sidebar";
                        }

                        SideBarTogglePressed = true;
                    }
                    else
                    {
                        if (AddinModule.CurrentInstance.IsOutlook2007)
                        {
                            adxCommandBarButtonBarSidebar.Caption = "Hide Sidebar";
                            adxCommandBarButtonSidebar.Caption = "Hide Sidebar";
                        }

                        SideBarTogglePressed = false;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }
    }
}
