/*
 * Base for objects that each track one Outlook inspector window and hold that window's state and
 * regions. CreateWrapperFor is the entry point: it examines the window's current item and returns
 * a mail-merge template, compose, read or appointment wrapper, or null when none applies. Every
 * wrapper gets its own Id, which DoesInspectorContextMatch compares with the id AddinModule maps
 * an inspector to. LoadSidebar combines the login flags, InspectorType and InspectorMode set on
 * the wrapper with add-in settings to fill the dashboard region with either the dashboard page or
 * Salesforce data. The validation and mail-merge regions are reached through their own helpers.
 */
using AddinExpress.OL;
using TorneLin;
using PrivoRia.Regions;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using AddinExpress.MSO;
using AddinExpress.Extensions;
using System.Diagnostics;
using Microsoft.Office.Interop.Word;

namespace PrivoRia
{
    internal abstract partial class InspectorWrapper
    {
        /// <summary>
        /// Static, so a single value is shared by every wrapper. Each CreateWrapperFor call
        /// overwrites it with the settings it was given.
        /// </summary>
        internal static CMSettings settings;

        /// <summary>
        /// Signature of the Closed event, which carries the closing wrapper's Id.
        /// </summary>
        internal delegate void InspectorWrapperClosedEventHandler(Guid id);

        internal enum InspectorModes
        {
            Read,
            Compose
        }

        internal enum InspectorTypes
        {
            Mail,
            Appointment
        }

        private bool _isInlineResponse;

        private MailItemWrapperCompose _composeWrapper;

        internal bool Activated
        {
            get
            {
                return _activated;
            }
            set
            {
                _activated = value;
            }
        }
        private bool _activated;
        private DesktopMailMergeValidationRegion _validationRegion;
        /// <summary>
        /// Assigned through SetValidationRegion, which ignores null, and shown or hidden by
        /// ShowHideValidationRegion.
        /// </summary>
        public DesktopMailMergeValidationRegion ValidationRegion
        {
            get { return _validationRegion; }
            protected set
            {
                _validationRegion = value;
            }
        }

        private bool _letValidationRegionShow = false;
        /// <summary>
        /// True only for the duration of the ValidationRegion.Show call in
        /// ShowHideValidationRegion. Code running inside that call reads true, and at any other
        /// time it reads false.
        /// </summary>
        public bool letValidationRegionShow
        {
            get { return _letValidationRegionShow; }
            private set { _letValidationRegionShow = value; }
        }

        internal AppointmentItemWrapperCompose AppointmentComposeWrapper { get; set; }

        /// <summary>
        /// Created once per instance. DoesInspectorContextMatch compares it with the id AddinModule
        /// maps an inspector to, and the Closed event carries it.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();
        internal Guid Id
        {
            get { return _id; }
        }

        internal MailItemWrapperCompose ComposeWrapper
        {
            get { return _composeWrapper; }
            set { _composeWrapper = value; }
        }

        private bool _createdFromExternalApplication;
        internal bool CreatedFromExternalApplication
        {
            get { return _createdFromExternalApplication; }
            set { _createdFromExternalApplication = value; }
        }

        private MailItemWrapperRead _readWrapper;
        internal MailItemWrapperRead ReadWrapper
        {
            get { return _readWrapper; }
            set { _readWrapper = value; }
        }


        static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.InspectorWrapper");

        private bool _hasSideBarLoaded;
        internal bool HasSideBarLoaded
        {
            get { return _hasSideBarLoaded; }
            set { _hasSideBarLoaded = value; }
        }

        private bool _loggedIntoPrivoRia;
        internal bool LoggedIntoPrivoRia
        {
            get { return _loggedIntoPrivoRia; }
            set { _loggedIntoPrivoRia = value; }
        }

        private bool _loggedIntoSalesforce;
        /// <summary>
        /// When the SFTestMode setting is on, the getter reports true whatever was stored. The
        /// setter still records the value, and that value is used once test mode is off.
        /// </summary>
        internal bool LoggedIntoSalesforce
        {
            get
            {
                if (Properties.Settings.Default.SFTestMode)
                {
                    return true;
                }
                else
                {
                    return _loggedIntoSalesforce;
                }
            }
            set { _loggedIntoSalesforce = value; }
        }

        private InspectorModes _inspectorMode;
        internal InspectorModes InspectorMode
        {
            get { return _inspectorMode; }
            set { _inspectorMode = value; }
        }

        private InspectorTypes _inspectorType;
        internal InspectorTypes InspectorType
        {
            get { return _inspectorType; }
            set { _inspectorType = value; }
        }

        /// <summary>
        /// In LoadSidebar, an inline response with no active explorer wrapper forces the dashboard
        /// view.
        /// </summary>
        internal bool IsInlineResponse
        {
            get { return _isInlineResponse; }
            set
            {
                using (Log.VerboseCall())
                {
                    _isInlineResponse = value;
                    Log.VerboseFormat("IsInlineResponse: {0}", value);
                }
            }
        }

        internal Inspector Inspector
        {
            get { return _inspector; }
            private set { _inspector = value; }
        }

        private Inspector _inspector;

        /// <summary>
        /// The add-in form hosting the sidebar. LoadSidebar reaches it through DashboardRegionForm.
        /// </summary>
        internal ADXOlForm DashboardRegion { get; set; }

        /// <summary>
        /// Typed view of DashboardRegion: it is null when no form is set, and the explicit cast
        /// throws InvalidCastException if the form is of another type.
        /// </summary>
        internal DashboardInspectorRegion DashboardRegionForm
        {
            get
            {
                return (DashboardRegion == null) ? null : (DashboardInspectorRegion)DashboardRegion;
            }
        }


        internal bool RegionActivated
        {
            get { return _regionActivated; }
            set { _regionActivated = value; }
        }
        private bool _regionActivated;

        /// <summary>
        /// While true, the dashboard path in LoadSidebar returns before navigating, so a templates
        /// page navigation under way is not replaced by the dashboard.
        /// </summary>
        internal bool ShowTemplatesPage
        {
            get { return _showTemplatesPage; }
            set { _showTemplatesPage = value; }
        }
        private bool _showTemplatesPage;

        /// <summary>
        /// Empty in this base; derived wrappers may override it.
        /// </summary>
        protected virtual void Activate() { }

        public event InspectorWrapperClosedEventHandler Closed;

        protected virtual void Close() { }

        /// <summary>
        /// Returns true only when AddinModule maps the given inspector to this wrapper's Id. The
        /// argument is cast to Inspector inside the try, so a failing cast or lookup is logged and
        /// the method returns false.
        /// </summary>
        internal bool DoesInspectorContextMatch(object inspector)
        {
            bool result = false;
            try
            {
                if (AddinModule.CurrentInstance.GetInspectorIdByMatchingInspector((Inspector)inspector) == this.Id)
                {
                    result = true;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Factory that picks the concrete wrapper from the inspector's current item. Unsent mail
        /// with a CmDmmId or CmDmmId2 user property gets DesktopMailMergeTemplateWrapper, other
        /// unsent mail gets MailItemWrapperCompose, and sent mail without CM-DMMResultItem gets
        /// MailItemWrapperRead. Any appointment gets AppointmentItemWrapperCompose. A null
        /// inspector, a null or unreadable CurrentItem, and a sent mail carrying CM-DMMResultItem
        /// all yield null.
        /// </summary>
        public static InspectorWrapper CreateWrapperFor(Inspector inspector, CMSettings cmSettings, bool fromExternalApplication = false)
        {
            using (Log.VerboseCall())
            {
                if (inspector == null)
                {
                    Log.Error("Null inspector argument!");
                    return null;
                }
                // Stored before CurrentItem is read, so the shared settings change even when this
                // call returns null.
                settings = cmSettings;
                object currentItem = null;
                try
                {
                    bool isMailItem = false;
                    bool isAppointmentItem = false;

                    try
                    {
                        // Reading CurrentItem can throw. The exception is logged and the item is
                        // then treated as null.
                        currentItem = inspector.CurrentItem;
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }

                    if (currentItem == null)
                    {
                        Log.Error("CurrentItem is null!");
                        return null;
                    }
                    try
                    {
                        isMailItem = (currentItem is MailItem);
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }

                    try
                    {
                        isAppointmentItem = (currentItem is AppointmentItem);
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }

                    UserProperties uprops = null;
                    UserProperty uprop = null;

                    try
                    {
                        if (isMailItem)
                        {
                            Log.Verbose("Returning wrapper for MailItem");

                            MailItem mailItem = (MailItem)currentItem;

                            uprops = mailItem.UserProperties;
                            if (!mailItem.Sent)
                            {
                                // A property counts as present when the lookup returns non-null.
                                // CmDmmId is checked before CmDmmId2, and either one alone selects
                                // the template wrapper.
                                uprop = uprops["CmDmmId"];
                                if (uprop != null)
                                {
                                    Log.Verbose("Returning DesktopMailMergeComposeItemWrapper");
                                    return new DesktopMailMergeTemplateWrapper(inspector);
                                }
                                uprop = uprops["CmDmmId2"];
                                if (uprop != null)
                                {
                                    Log.Verbose("Returning DesktopMailMergeComposeItemWrapper");
                                    return new DesktopMailMergeTemplateWrapper(inspector);
                                }

                                Log.Verbose("Returning MailItemWrapperCompose");
                                return new MailItemWrapperCompose(inspector);
                            }
                            else
                            {
                                // Sent mail carrying CM-DMMResultItem gets no read wrapper and
                                // falls through. Since it isn't an appointment, the method ends by
                                // returning null.
                                uprop = uprops["CM-DMMResultItem"];
                                if (uprop == null)
                                {
                                    Log.Verbose("Returning MailItemWrapperRead");
                                    return new MailItemWrapperRead(inspector);
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }
                    finally
                    {
                        // Runs on every exit from this block, including the returns above, so the
                        // user property objects are released before the wrapper is handed back.
                        if (uprop != null)
                        {
                            Marshal.ReleaseComObject(uprop);
                        }
                        uprop = null;
                        if (uprops != null)
                        {
                            Marshal.ReleaseComObject(uprops);
                        }
                        uprops = null;
                    }

                    try
                    {
                        if (isAppointmentItem)
                        {
                            Log.Verbose("Returning wrapper for AppointmentItem");
                            AppointmentItem appointmentItem = (AppointmentItem)currentItem;
                            if (appointmentItem != null)
                            {
                                Log.Verbose("Returning AppointmentItemWrapperCompose");
                                return new AppointmentItemWrapperCompose(inspector);
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }
                    return null;
                }
                finally
                {
                    // The wrappers are built from the inspector, not from this item reference, so
                    // this local COM reference is released on every path, including after a
                    // wrapper is returned.
                    if (currentItem != null)
                    {
                        Marshal.ReleaseComObject(currentItem);
                    }
                }
            }
        }

        protected virtual void Initialize() { }

        /// <summary>
        /// Decides what the sidebar region shows: the dashboard page, or Salesforce contacts and
        /// leads for the current mail or appointment. HasSideBarLoaded is set on the dashboard
        /// path, and also after the Salesforce path runs even if it threw. The early returns for an
        /// IC user, missing controls or an item that can't be found leave it unchanged.
        /// </summary>
        internal void LoadSidebar()
        {
            using (Log.VerboseCall())
            {
                object obj = null;
                try
                {
                    // An IC user who is logged into PrivoRia gets no sidebar update, unless the
                    // compose wrapper is in the middle of signing out.
                    if (AddinModule.CurrentInstance.IsICUser)
                    {
                        if (ComposeWrapper == null || !ComposeWrapper.SigningOut)
                        {
                            if (LoggedIntoPrivoRia)
                            {
                                Log.Verbose("Not showing region for IC user");
                                return;
                            }
                        }
                    }

                    // Salesforce content is used only when Settings exists, DefaultSidebarView is
                    // "Salesforce", SalesForceUserInfo is non-null, and the window is not an
                    // inline response lacking an active explorer wrapper. For example, a full
                    // window with the view set to "Salesforce" but no Salesforce user info still
                    // gets the dashboard.
                    bool showDashboard = false;

                    // The dashboard browser control has to exist before anything is shown.
                    if (DashboardRegionForm.DashboardHelper.webBrowserDashboard == null)
                    {
                        Log.Error("Null StatsControl");
                        return;
                    }

                    if (DashboardRegion == null)
                    {
                        Log.Error("Null StatsControl");
                        return;
                    }

                    if (IsInlineResponse)
                    {
                        Log.Debug("InlineResponse detected");

                        if (AddinModule.CurrentInstance.GetActiveExplorerWrapper() == null)
                        {
                            showDashboard = true;
                            Log.Error("ExplorerWrapper is null!");
                        }
                    }
                    else
                    {
                        Log.Verbose("Full window - continuing...");
                    }

                    if (AddinModule.CurrentInstance.Settings != null)
                    {
                        // Exact, case-sensitive comparison; any other value, null included,
                        // selects the dashboard.
                        if (AddinModule.CurrentInstance.Settings.DefaultSidebarView == "Salesforce")
                        {
                            if (AddinModule.CurrentInstance.SalesForceUserInfo == null)
                            {
                                showDashboard = true;
                            }
                        }
                        else
                        {
                            showDashboard = true;
                        }
                    }
                    else
                    {
                        Log.Error("Unexpected - Settings is null");
                        showDashboard = true;
                    }
                    
                    if (AddinModule.CurrentInstance.SalesForceUserInfo == null)
                    {
                        showDashboard = true;
                    }

                    if (DashboardRegionForm == null)
                    {
                        Log.Error("Null Region - leaving");
                        return;
                    }

                    Log.VerboseFormat("showDashboard: {0}", showDashboard);

                    try
                    {
                        if (showDashboard)
                        {
                            // Marked as loaded before the checks below, so the dashboard path
                            // counts as loaded even when it returns without navigating.
                            HasSideBarLoaded = true;

                            if (DashboardRegionForm.DashboardHelper == null)
                            {
                                Log.Error("RegionForm.DashboardHelper is null!");
                                return;
                            }

                            if (ShowTemplatesPage)
                            {
                                Log.Verbose("Navigation to Salesforce templates page in progress - leaving");
                                return;
                            }

                            Log.Verbose("Calling NavigateToDashboardPage...");
                            DashboardRegionForm.DashboardHelper.NavigateToDashboardPage();
                            return;
                        }
                        else
                        {
                            // Without a PrivoRia login the dashboard is shown even when the
                            // Salesforce view was chosen.
                            if (!LoggedIntoPrivoRia)
                            {
                                Log.Verbose("LoggedIntoPrivoRia == false; going to dashboard page");
                                DashboardRegionForm.DashboardHelper.NavigateToDashboardPage();
                            }
                            else
                            {
                                // Salesforce data is loaded per item kind. An InspectorType that
                                // matches neither case loads nothing and continues to the
                                // HasSideBarLoaded update.
                                switch (InspectorType)
                                {
                                    case InspectorWrapper.InspectorTypes.Mail:
                                        if (InspectorMode == InspectorWrapper.InspectorModes.Compose)
                                        {
                                            Log.Verbose("Compose mode...");

                                            // The item comes from this wrapper's Inspector first.
                                            // The region's InspectorObj is used when CurrentItem
                                            // is null, or when there is no Inspector. The cast to
                                            // MailItem throws for other item types, and the catch
                                            // below logs it.
                                            if (Inspector != null)
                                            {
                                                obj = Inspector.CurrentItem;

                                                if (obj != null)
                                                {
                                                    Log.Verbose("Calling LoadSalesForceContactLeadsInSidebarForComposeItem with default Inspector...");
                                                    DashboardRegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForComposeItem((MailItem)obj);
                                                    Log.Verbose("Sidebar should be loaded...");
                                                    // Released right after the helper has used it, and
                                                    // the local is cleared so the same reference is not
                                                    // reused.
                                                    Marshal.ReleaseComObject(obj);
                                                    obj = null;
                                                }
                                                else
                                                {
                                                    Log.Warn("Unexpected - null CurrentItem; trying fallback...");
                                                    // Falls back to the inspector held by the region. If
                                                    // its CurrentItem is also null, the method returns
                                                    // without marking the sidebar loaded.
                                                    obj = ((Microsoft.Office.Interop.Outlook.Inspector)DashboardRegionForm.InspectorObj).CurrentItem;
                                                    if (obj != null)
                                                    {
                                                        DashboardRegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForComposeItem((MailItem)obj);
                                                        Log.Verbose("Sidebar should be loaded...");
                                                        Marshal.ReleaseComObject(obj);
                                                        obj = null;
                                                    }
                                                    else
                                                    {
                                                        Log.Error("Unexpected - null CurrentItem still!");
                                                        return;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    // With no Inspector on the wrapper, the region's
                                                    // InspectorObj is used. If that is null too, nothing
                                                    // is loaded; exceptions here are logged, and the
                                                    // method goes on to set HasSideBarLoaded.
                                                    if (DashboardRegionForm.InspectorObj != null)
                                                    {
                                                        Log.Warn("Inspector is null; trying fallback and getting from Region...");
                                                        Microsoft.Office.Interop.Outlook.Inspector inspector = null;
                                                        inspector = (Microsoft.Office.Interop.Outlook.Inspector)DashboardRegionForm.InspectorObj;
                                                        DashboardRegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForComposeItem((MailItem)inspector.CurrentItem);
                                                        Log.Verbose("Sidebar should be loaded...");
                                                    }
                                                }
                                                catch (System.Exception ex)
                                                {
                                                    Log.Error(ex);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Read mode follows the same lookup order as compose
                                            // mode but calls the read-item helper.
                                            Log.Verbose("READ MODE...");

                                            if (Inspector != null)
                                            {
                                                obj = Inspector.CurrentItem;
                                                if (obj != null)
                                                {
                                                    Log.Verbose("Calling LoadSalesForceContactLeadsInSidebarForReadItem with default Inspector...");
                                                    DashboardRegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForReadItem((MailItem)obj);
                                                    Log.Verbose("Sidebar should be loaded...");
                                                }
                                                else
                                                {
                                                    Log.Warn("Unexpected - null CurrentItem; trying fallback...");
                                                    obj = ((Microsoft.Office.Interop.Outlook.Inspector)DashboardRegionForm.InspectorObj).CurrentItem;
                                                    if (obj != null)
                                                    {
                                                        DashboardRegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForReadItem((MailItem)obj);
                                                        Log.Verbose("Sidebar should be loaded...");
                                                    }
                                                    else
                                                    {
                                                        Log.Error("Unexpected - null CurrentItem still!");
                                                        return;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                try
                                                {
                                                    if (DashboardRegionForm.InspectorObj != null)
                                                    {
                                                        Log.Warn("Inspector is null; trying fallback and getting from Region...");
                                                        Microsoft.Office.Interop.Outlook.Inspector inspector = null;
                                                        inspector = (Microsoft.Office.Interop.Outlook.Inspector)DashboardRegionForm.InspectorObj;
                                                        DashboardRegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForReadItem((MailItem)inspector.CurrentItem);
                                                        Log.Verbose("Sidebar should be loaded...");
                                                    }
                                                }
                                                catch (System.Exception ex)
                                                {
                                                    Log.Error(ex);
                                                }
                                            }
                                        }
                                        break;
                                    case InspectorWrapper.InspectorTypes.Appointment:
                                        Log.Verbose("Calling LoadSalesForceContactLeadsInSidebarForAppointmentComposeItem with default Inspector...");
                                        // The second argument tells the helper whether the
                                        // appointment was opened in Edit mode, taken from
                                        // AppointmentComposeWrapper, so that wrapper must be set
                                        // for appointment windows.
                                        DashboardRegionForm.DashboardHelper.LoadSalesForceContactLeadsInSidebarForAppointmentComposeItem((AppointmentItem)Inspector.CurrentItem, AppointmentComposeWrapper.OpenMode == AppointmentItemWrapperCompose.OpenModes.Edit);
                                        Log.Verbose("Sidebar should be loaded...");
                                        break;
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Error(ex);
                    }
                    // Reached after the Salesforce path, including when that path threw and the
                    // exception was logged above.
                    HasSideBarLoaded = true;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Finds the form that the given forms-collection item created for this wrapper's Inspector
        /// and returns it as a CloudMailMergeRegion. If there is none and applyIfMissing is true,
        /// the item is enabled and applied to the Inspector, but this call still returns null, so
        /// the region comes back only on a later call. A form of another type makes the cast throw,
        /// which is logged, and null is returned.
        /// </summary>
        protected object GetMailMergeRegion(AddinExpress.OL.ADXOlFormsCollectionItem adxFCI, bool applyIfMissing = true)
        {
            using (Log.VerboseCall())
            {
                CloudMailMergeRegion mmRegion = null;
                ADXOlForm findRegion = null;
                try
                {
                    findRegion = adxFCI.GetForm(Inspector);
                    if (findRegion != null)
                    {
                        mmRegion = (CloudMailMergeRegion)findRegion;
                        if (mmRegion == null)
                        {
                            Log.Error("Could not retrieve MailMergeRegion");
                        }
                    }
                    else if (applyIfMissing)
                    {
                        Log.Warn("MailMergeRegion not active; applying");
                        adxFCI.Enabled = true;
                        adxFCI.ApplyTo(Inspector);
                        Log.Debug("MailMergeRegion applied");
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
                return mmRegion;
            }
        }

        /// <summary>
        /// A null argument is logged and ignored, leaving any earlier region in place. The method
        /// is virtual, so derived wrappers can replace or extend it.
        /// </summary>
        internal virtual void SetValidationRegion(DesktopMailMergeValidationRegion validationRegion)
        {
            if (validationRegion == null)
            {
                Log.Error("validationRegion is null");
                return;
            }
            ValidationRegion = validationRegion;
        }

        /// <summary>
        /// Changes visibility only when it differs from the request. A visible region with show
        /// false is hidden, and a hidden region with show true is shown. Visible with show true, or
        /// hidden with show false, does nothing, and a null region is only logged.
        /// </summary>
        internal void ShowHideValidationRegion(bool show)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (ValidationRegion == null)
                    {
                        Log.Error("Unexpected - null Region");
                        return;
                    }

                    if (ValidationRegion.Visible && !show)
                    {
                        Log.Debug("Hiding region");
                        ValidationRegion.Hide();
                    }
                    else if (!ValidationRegion.Visible)
                    {
                        if (show)
                        {
                            // The flag is raised immediately before Show and lowered immediately
                            // after it, which gives letValidationRegionShow its window.
                            letValidationRegionShow = true;
                            ValidationRegion.Show();
                            letValidationRegionShow = false;
                        }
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
