/*
 * Tracks one Outlook mail inspector opened in read mode and ties the add-in module's ribbon button
 * and group to the sidebar region of that window. Initialize takes the inspector's current mail
 * item and subscribes handlers to ribbon controls that come from the single module instance, so
 * every read wrapper hooks the same objects; Close removes those handlers and releases the item.
 * Each ribbon callback first checks that the ribbon context belongs to this inspector, so only one
 * wrapper reacts. ToggleInspectorRegion shows or hides the region, and UpdateControlStates
 * refreshes the login flags and invalidates the controls so Outlook asks the PropertyChanging
 * handlers again.
 */
using AddinExpress.MSO;
using AddinExpress.OL;
using TorneLin;
using System;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrivoRia
{
	/// <summary>
	/// Wraps the mail item read window
	/// </summary>
	internal class MailItemWrapperRead : InspectorWrapper
    {
        #region Fields

        /// <summary>
        /// One logger is shared by all instances, under the "AddIn.MailItemWrapperRead" trace
        /// category.
        /// </summary>
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.MailItemWrapperRead");

        /// <summary>
        /// Both fields point at controls owned by the add-in module, not by this window. They are
        /// assigned in Initialize and nulled in Close.
        /// </summary>
        private AddinExpress.MSO.ADXRibbonButton adxRBInspectorReadHideSidebar;
        private AddinExpress.MSO.ADXRibbonGroup adxRGInspectorRead;

        #endregion

        #region Constructors and Destructors

        public MailItemWrapperRead(Outlook.Inspector inspector) : base(inspector,
            InspectorWrapper.InspectorModes.Read, InspectorWrapper.InspectorTypes.Mail)
        {
			// Registers this instance through the inherited ReadWrapper property as soon as it is
			// built.
			ReadWrapper = this;
		}

		#endregion

		#region Properties

		internal bool AddPageLoading { get; set; }

		internal string EmailSessionKey { get; set; }

		/// <summary>
		/// Set only in Initialize, then released and cleared in Close.
		/// </summary>
		internal Microsoft.Office.Interop.Outlook.MailItem Item { get; private set; }

		internal bool StarToggleEnabled { get; set; }

		internal bool StarTogglePressed { get; set; }

		#endregion

		#region Public Methods and Operators

		/// <summary>
		/// The refresh and the browser re-enable run on every activation. Only setting the
		/// Activated flag below is a one-time step.
		/// </summary>
		protected override void Activate()
        {
            UpdateControlStates();

            if (this.DashboardRegionForm != null)
                this.DashboardRegionForm.DashboardHelper.WebBrowserParentToggleEnable(true);

            if (Activated)
                return;

            Log.Verbose("First activation");
            this.Activated = true;
        }

		#endregion

		#region Methods

		/// <summary>
		/// Handlers are removed before the fields are nulled so the shared controls stop calling
		/// into a closed window. The first exception aborts the remaining steps, including the item
		/// release, and is only logged.
		/// </summary>
		protected override void Close()
        {
            using (Log.VerboseCall())

            {
                try
                {
                    this.adxRBInspectorReadHideSidebar.OnClick -= this.adxRBInspectorReadHideSidebar_OnClick;
                    ((ADXRibbonCustomControl)this.adxRBInspectorReadHideSidebar).PropertyChanging -=
                        this.adxRBInspectorReadHideSidebar_PropertyChanging;

                    this.adxRBInspectorReadHideSidebar = null;
                    ((ADXRibbonCustomControl)this.adxRGInspectorRead).PropertyChanging -=
                        this.adxRGInspectorRead_PropertyChanging;
                    this.adxRGInspectorRead = null;

                    // Releases this wrapper's reference to the mail item so Outlook does not keep
                    // it alive after the window closes.
                    if (this.Item != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.Item);

                    this.Item = null;

                    // Forces a collection and waits for finalizers so leftover COM wrappers free
                    // their Outlook references now rather than at some later collection.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// The mail cast comes first. If it throws, no handler is attached and the error is only
        /// logged.
        /// </summary>
        protected override void Initialize()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // CurrentItem is read through the _Inspector interface and cast to MailItem.
                    this.Item = (Outlook.MailItem)((Outlook._Inspector)this.Inspector).CurrentItem;

                    this.adxRBInspectorReadHideSidebar = AddinModule.CurrentInstance.adxRBInspectorReadHideSidebar;
                    // Paired with the -= in Close. Without that removal, the module-level button
                    // would keep calling a closed wrapper.
                    this.adxRBInspectorReadHideSidebar.OnClick += this.adxRBInspectorReadHideSidebar_OnClick;
                    ((ADXRibbonCustomControl)this.adxRBInspectorReadHideSidebar).PropertyChanging +=
                        this.adxRBInspectorReadHideSidebar_PropertyChanging;

                    this.adxRGInspectorRead = AddinModule.CurrentInstance.adxRGInspectorRead;
                    ((ADXRibbonCustomControl)this.adxRGInspectorRead).PropertyChanging +=
                        this.adxRGInspectorRead_PropertyChanging;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// The context object is compared first and then released, whether or not it matches,
        /// because it is needed only for that check.
        /// </summary>
        private void adxRBInspectorReadHideSidebar_OnClick(object sender, IRibbonControl control, bool pressed)
        {
            var contextObject = control.Context;
            var match = this.DoesInspectorContextMatch(contextObject);
            if (contextObject != null)
            {
                try
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(contextObject);
                    contextObject = null;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            // Every open read wrapper receives the same click. Only the one whose inspector
            // matches goes on.
            if (!match)
                return;

            // Passing false makes ToggleInspectorRegion act as a toggle: a visible region is
            // hidden, and a hidden one is loaded and shown.
            this.ToggleInspectorRegion(false);
            ((ADXRibbonCustomControl)this.adxRBInspectorReadHideSidebar).Invalidate();
            ((ADXRibbonCustomControl)this.adxRGInspectorRead).Invalidate();
        }

        /// <summary>
        /// Handles only caption requests for the shared button, and only for this inspector.
        /// </summary>
        private void adxRBInspectorReadHideSidebar_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType != ADXRibbonControlPropertyType.Caption)
                return;

            var match = this.DoesInspectorContextMatch(e.Context);

            if (!match)
                return;

            // No region form yet is treated like a hidden region, so the caption offers "Show
            // Sidebar".
            if (this.DashboardRegion == null)
            {
                e.Value = "Show Sidebar";
                return;
            }

            if (!this.DashboardRegion.Visible)
            {
                e.Value = "Show Sidebar";
                return;
            }

            e.Value = "Hide Sidebar";
        }


        /// <summary>
        /// Answers only visibility requests for the shared group.
        /// </summary>
        private void adxRGInspectorRead_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
        {
            if (e.PropertyType != ADXRibbonControlPropertyType.Visible)
                return;

            // The group is hidden for IC users and shown for everyone else.
            e.Value = !AddinModule.CurrentInstance.IsICUser;

            if (!AddinModule.CurrentInstance.IsICUser || !(bool)e.Value || this.DashboardRegion == null ||
                !this.DashboardRegion.Visible || this.DashboardRegion.RegionState == ADXRegionState.Minimized)
                return;
            Log.Debug("Hiding region for IC user");
            this.ToggleInspectorRegion(false);
        }

        /// <summary>
        /// Marks the sidebar as loaded and gets the region form on first use. For IC users it only
        /// hides a visible region and returns, whatever the argument.
        /// </summary>
        internal void ToggleInspectorRegion(bool showIfHidden)
        {
			using (Log.DebugCall())
                try
                {
                    this.HasSideBarLoaded = true;
                    if (this.DashboardRegion == null)
                    {
                        this.DashboardRegion = AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.GetCurrentForm();
                    }
                    if (this.DashboardRegion == null)
                    {
                        Log.Error("Null Region!");
                        return;
                    }

                    // The IC-user check comes before the showIfHidden logic, so IC users can never
                    // open the region here.
                    if (AddinModule.CurrentInstance.IsICUser)
                    {
                        if (this.DashboardRegion.Visible)
                        {
                            Log.Debug("Hiding Region for IC user");
                            this.DashboardRegion.Hide();
                        }
                        return;
                    }

                    // With true, the call only makes sure the region is visible and in the Normal
                    // state. It never hides it.
                    if (showIfHidden)
                    {
                        if (!this.DashboardRegion.Visible)
                        {
                            ((ADXRibbonCustomControl)this.adxRBInspectorReadHideSidebar).Invalidate();
                            ((ADXRibbonCustomControl)this.adxRGInspectorRead)?.Invalidate();
                            // An inactive region is applied to this inspector and activated. That
                            // path returns before the Normal-state check below.
                            if (!this.DashboardRegion.Active)
                            {
                                try
                                {
                                    AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.ApplyTo(this.Inspector);
                                    this.DashboardRegion.Activate();
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                }
                                return;
                            }
                            try
                            {
                                this.DashboardRegion.Show();
                                this.DashboardRegion.RegionState = ADXRegionState.Normal;
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);

                            }
                        }
                        // Also restores a region that is visible but not Normal, for example a
                        // minimized one.
                        if (this.DashboardRegion.RegionState != ADXRegionState.Normal)
                            this.DashboardRegion.RegionState = ADXRegionState.Normal;
                    }
                    else
                    {
                        // With false, a hidden region is loaded and shown, and a visible one is
                        // hidden.
                        if (!this.DashboardRegion.Visible)
                        {
                            ((ADXRibbonCustomControl)this.adxRBInspectorReadHideSidebar).Invalidate();
                            ((ADXRibbonCustomControl)this.adxRGInspectorRead)?.Invalidate();
                            try
                            {
                                // If LoadSidebar throws, the region is not shown. The error is
                                // logged and the call returns.
                                this.LoadSidebar();

                                try
                                {
                                    this.DashboardRegion.Show();
                                    this.DashboardRegion.RegionState =
                                        ADXRegionState.Normal;
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                }
                                return;
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);
                                return;
                            }
                        }
                        ((ADXRibbonCustomControl)this.adxRBInspectorReadHideSidebar).Invalidate();
                        ((ADXRibbonCustomControl)this.adxRGInspectorRead)?.Invalidate();
                        // Controls are invalidated before hiding so the caption changes back to
                        // "Show Sidebar".
                        Log.Debug("Hiding Region");
                        this.DashboardRegion.Hide();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
        }

        /// <summary>
        /// Called from Activate. The null-conditional invalidations allow the controls to be unset,
        /// as they are before Initialize succeeds or after Close.
        /// </summary>
        internal void UpdateControlStates()
        {
			using (Log.VerboseCall())
			{
                // Only the Active status counts as logged in. Any other status clears the flag.
                if (AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active)
                    this.LoggedIntoPrivoRia = false;
                else
                    this.LoggedIntoPrivoRia = true;

                // The "is object" test is a plain non-null check on the Salesforce user info.
                if (AddinModule.CurrentInstance.SalesForceUserInfo is object)
                    this.LoggedIntoSalesforce = true;
                else
                    this.LoggedIntoSalesforce = false;

                try
                {
                    // The region form is fetched lazily here too, so the first activation can find
                    // it before any toggle.
                    if (this.DashboardRegion == null)
                    {
                        this.DashboardRegion = AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.GetCurrentForm();
                    }
                    ((ADXRibbonCustomControl)this.adxRBInspectorReadHideSidebar)?.Invalidate();
                    ((ADXRibbonCustomControl)this.adxRGInspectorRead)?.Invalidate();
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }
		#endregion
	}
}
