using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace PrivoRia
{
    internal partial class ExplorerWrapper
    {
        /// <summary>
        /// Wraps one explorer window. The ribbon controls and command bar buttons belong to the
        /// add-in module and are shared by all explorers, so each wrapper adds its own handlers
        /// (they check the ribbon context against this wrapper's explorer) and removes them in
        /// Close. toBeReleased is true when the caller obtained the explorer itself and leaves its
        /// release to this wrapper.
        /// </summary>
        internal ExplorerWrapper(Explorer explorer, bool toBeReleased)
        {
            using (Log.VerboseCall())
            {
                Explorer = explorer;
                Id = Guid.NewGuid();
                wrapperReleasesExplorer = toBeReleased;

                AddinModule addinModule = AddinModule.CurrentInstance;
                adxCommandBarButtonBarSidebar = addinModule.adxCommandBarButtonBarSidebar;
                adxCommandBarButtonSidebar = addinModule.adxCommandBarButtonSidebar;
                adxCommandBarButtonToggleSidebarView = addinModule.adxCommandBarButtonToggleSidebarView;
                adxRBExplorerDashboard = addinModule.adxRBExplorerDashboard;
                adxRBExplorerHideSidebar = addinModule.adxRBExplorerHideSidebar;
                adxRBExplorerIC = addinModule.adxRBExplorerIC;
                adxRBInlineTrackEmail = addinModule.adxRBInlineTrackEmail;
                adxRBInlineTrackHyperlinks = addinModule.adxRBInlineTrackHyperlinks;
                adxRBInlineBccToSF = addinModule.adxRBInlineBccToSF;
                adxRBInlineSFTemplates = addinModule.adxRBInlineSFTemplates;
                adxRGInlineReply = addinModule.adxRGInlineReply;
                adxRMExplorerMailMerge = addinModule.adxRMExplorerMailMerge;

                try
                {
                    ExplorerEvents_10_Event events = (ExplorerEvents_10_Event)explorer;
                    events.Activate += Activate;
                    events.Deactivate += Deactivate;
                    events.FolderSwitch += Explorer_FolderSwitch;
                    events.SelectionChange += Explorer_SelectionChange;
                    events.Close += Explorer_Close;

                    SubscribeControls(true);
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                Initialize();
            }
        }

        /// <summary>
        /// Called from Explorer_Close, which raises Closed afterwards: removes this wrapper's
        /// handlers from the explorer and the shared controls, and releases the explorer when the
        /// wrapper owns it.
        /// </summary>
        internal void Close()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    SubscribeControls(false);

                    if (RegionForm != null && RegionForm.DashboardHelper != null)
                    {
                        RegionForm.DashboardHelper.AccountStatusChanged -= _statsControl_AccountStatusChanged;
                        RegionForm.DashboardHelper.SalesforceQuickAddClicked -= DashboardHelper_SalesforceQuickAddClicked;
                    }

                    if (Explorer != null)
                    {
                        ExplorerEvents_10_Event events = (ExplorerEvents_10_Event)Explorer;
                        events.Activate -= Activate;
                        events.Deactivate -= Deactivate;
                        events.FolderSwitch -= Explorer_FolderSwitch;
                        events.SelectionChange -= Explorer_SelectionChange;
                        events.Close -= Explorer_Close;

                        if (wrapperReleasesExplorer)
                        {
                            Marshal.ReleaseComObject(Explorer);
                        }

                        Explorer = null;
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// The Dashboard button is shared by all explorers and its click handler checks no
        /// context, so the click is handed to it only by the wrapper of the window clicked in;
        /// otherwise every open explorer would open the page.
        /// </summary>
        private void adxRBExplorerDashboard_OnClickInOwnWindow(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            if (DoesExplorerContextMatch(control.Context))
            {
                adxRBExplorerDashboard_OnClick(sender, control, pressed);
            }
        }

        /// <summary>
        /// Adds (true) or removes (false) this wrapper's handlers on the shared ribbon controls
        /// and command bar buttons. The module itself handles the Enabled state of the Dashboard,
        /// Hide Sidebar, IC and mail merge controls and the IC click, so only the wrapper's own
        /// handlers are attached here; the mail merge menu's handler in this class is empty and
        /// is left out.
        /// </summary>
        private void SubscribeControls(bool subscribe)
        {
            if (subscribe)
            {
                adxCommandBarButtonBarSidebar.Click += adxCommandBarButtonBarSidebar_Click;
                adxCommandBarButtonSidebar.Click += adxCommandBarButtonSidebar_Click;
                adxRBExplorerDashboard.OnClick += adxRBExplorerDashboard_OnClickInOwnWindow;
                adxRBExplorerDashboard.PropertyChanging += adxRBExplorerDashboard_PropertyChanging;
                adxRBExplorerHideSidebar.OnClick += adxRBExplorerHideSidebar_OnClick;
                adxRBExplorerHideSidebar.PropertyChanging += adxRBExplorerHideSidebar_PropertyChanging;
                adxRBExplorerIC.PropertyChanging += adxRBExplorerIC_PropertyChanging;
                adxRBInlineTrackEmail.OnClick += adxRBInlineTrackEmail_OnClick;
                adxRBInlineTrackEmail.PropertyChanging += adxRBInlineTrackEmail_PropertyChanging;
                adxRBInlineTrackHyperlinks.OnClick += adxRBInlineTrackHyperlinks_OnClick;
                adxRBInlineTrackHyperlinks.PropertyChanging += adxRBInlineTrackHyperlinks_PropertyChanging;
                adxRBInlineBccToSF.OnClick += adxRBInlineBccToSF_OnClick;
                adxRBInlineBccToSF.PropertyChanging += adxRBInlineBccToSF_PropertyChanging;
                adxRBInlineSFTemplates.OnClick += AdxRBInlineSFTemplates_OnClick;
                adxRBInlineSFTemplates.PropertyChanging += AdxRBInlineSFTemplates_PropertyChanging;
                adxRGInlineReply.PropertyChanging += adxRGInlineReply_PropertyChanging;
            }
            else
            {
                adxCommandBarButtonBarSidebar.Click -= adxCommandBarButtonBarSidebar_Click;
                adxCommandBarButtonSidebar.Click -= adxCommandBarButtonSidebar_Click;
                adxRBExplorerDashboard.OnClick -= adxRBExplorerDashboard_OnClickInOwnWindow;
                adxRBExplorerDashboard.PropertyChanging -= adxRBExplorerDashboard_PropertyChanging;
                adxRBExplorerHideSidebar.OnClick -= adxRBExplorerHideSidebar_OnClick;
                adxRBExplorerHideSidebar.PropertyChanging -= adxRBExplorerHideSidebar_PropertyChanging;
                adxRBExplorerIC.PropertyChanging -= adxRBExplorerIC_PropertyChanging;
                adxRBInlineTrackEmail.OnClick -= adxRBInlineTrackEmail_OnClick;
                adxRBInlineTrackEmail.PropertyChanging -= adxRBInlineTrackEmail_PropertyChanging;
                adxRBInlineTrackHyperlinks.OnClick -= adxRBInlineTrackHyperlinks_OnClick;
                adxRBInlineTrackHyperlinks.PropertyChanging -= adxRBInlineTrackHyperlinks_PropertyChanging;
                adxRBInlineBccToSF.OnClick -= adxRBInlineBccToSF_OnClick;
                adxRBInlineBccToSF.PropertyChanging -= adxRBInlineBccToSF_PropertyChanging;
                adxRBInlineSFTemplates.OnClick -= AdxRBInlineSFTemplates_OnClick;
                adxRBInlineSFTemplates.PropertyChanging -= AdxRBInlineSFTemplates_PropertyChanging;
                adxRGInlineReply.PropertyChanging -= adxRGInlineReply_PropertyChanging;
            }
        }
    }
}
