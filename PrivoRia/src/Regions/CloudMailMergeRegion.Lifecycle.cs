using System.Runtime.InteropServices;
using AddinExpress.OL;
using Microsoft.Office.Interop.Outlook;

namespace PrivoRia.Regions
{
    public partial class CloudMailMergeRegion
    {
        /// <summary>
        /// True while the mail-item handlers are attached to _mailItem.
        /// </summary>
        private bool mailItemEventsAttached;

        /// <summary>
        /// Created by the forms manager for a cloud mail-merge draft (DesktopMailMergeRegion
        /// builds on it). Builds the designer controls and attaches the form and grid handlers.
        /// Each form event that can find the draft (InitializeMailItem) is followed by
        /// AttachMailItemEvents, so the draft's Send, Write, Close and BeforeDelete reach the
        /// region once it is known.
        /// </summary>
        public CloudMailMergeRegion()
        {
            InitializeComponent();

            mailMergeTypeName = "Cloud Mail Merge";

            this.ADXBeforeFormShow += ADXBeforeFormShow_handler;
            this.ADXBeforeFormShow += AttachMailItemEvents;
            this.ADXAfterFormShow += ADXAfterFormShow_handler;
            this.Activated += cloudMailMergeRegion_Activated;
            this.Activated += (sender, e) => AttachMailItemEvents();
            this.ADXInspectorActivate += cloudMailMergeRegion_ADXInspectorActivate;
            this.ADXInspectorActivate += (sender, args) => AttachMailItemEvents();

            gridView1.CustomDrawCell += gridView1_CustomDrawCell;
            gridView1.DoubleClick += gridView1_DoubleClick;
            gridView1.MouseDown += gridView1_MouseDown;
        }

        private void AttachMailItemEvents()
        {
            if (_mailItem == null || mailItemEventsAttached)
            {
                return;
            }

            using (Log.VerboseCall())
            {
                try
                {
                    ((ItemEvents_10_Event)_mailItem).Send += mailItem_Send;
                    ((ItemEvents_10_Event)_mailItem).Write += mailItem_Write;
                    ((ItemEvents_10_Event)_mailItem).Close += mailItem_Close;
                    ((ItemEvents_10_Event)_mailItem).BeforeDelete += mailItem_BeforeDelete;
                    mailItemEventsAttached = true;
                }
                catch (System.Exception exception)
                {
                    Log.Error(exception);
                }
            }
        }

        /// <summary>
        /// Runs when the draft closes: the wrappers are dropped, the draft is unhooked and
        /// released, and the region is hidden, so a later activation starts again in
        /// InitializeMailItem.
        /// </summary>
        private void Cleanup()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    InspWrapper = null;
                    composeWrapper = null;
                    inspectorActivated = false;

                    if (_mailItem != null)
                    {
                        if (mailItemEventsAttached)
                        {
                            ((ItemEvents_10_Event)_mailItem).Send -= mailItem_Send;
                            ((ItemEvents_10_Event)_mailItem).Write -= mailItem_Write;
                            ((ItemEvents_10_Event)_mailItem).Close -= mailItem_Close;
                            ((ItemEvents_10_Event)_mailItem).BeforeDelete -= mailItem_BeforeDelete;
                            mailItemEventsAttached = false;
                        }

                        Marshal.ReleaseComObject(_mailItem);
                        _mailItem = null;
                    }

                    Visible = false;
                    RegionState = ADXRegionState.Hidden;
                }
                catch (System.Exception exception)
                {
                    Log.Error(exception);
                }
            }
        }
    }
}
