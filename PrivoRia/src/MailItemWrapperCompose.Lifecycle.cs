/*
 * Sets up and tears down a compose window's wrapper around its mail. Initialize casts the window's
 * current item to MailItem and subscribes three of its events. Close sets Closing, then removes
 * the ribbon control handlers if EventHandlersInitialized says they were added, and resets the
 * flag. Last, it unsubscribes the item events and releases the item's COM reference. Each method
 * wraps its work in one try, so a failure logs and skips that method's remaining steps.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace PrivoRia
{
    internal partial class MailItemWrapperCompose
    {
        /// <summary>
        /// Takes the window's mail and hooks its events: Send stops the recipient timer, and
        /// PropertyChange and AttachmentAdd refresh the sidebar.
        /// </summary>
        protected override void Initialize()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // The cast throws if the window holds anything other than a mail, and then no
                    // events are subscribed. The casts to ItemEvents_10_Event below are needed
                    // because MailItem also has a Send method, which would make the bare event
                    // name ambiguous.
                    Item = (MailItem)Inspector.CurrentItem;

                    ((ItemEvents_10_Event)Item).Send += Item_Send;
                    ((ItemEvents_10_Event)Item).PropertyChange += Item_PropertyChange;
                    ((ItemEvents_10_Event)Item).AttachmentAdd += Item_AttachmentAdd;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Marks the wrapper as closing, removes the handlers InitializeEventHandlers added to the
        /// shared ribbon controls, and unhooks and releases the mail.
        /// </summary>
        protected override void Close()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Set first, so it is in place even if a later step throws.
                    Closing = true;

                    // The flag pairs this block with the one that added the handlers, so they are
                    // removed only if they were actually added.
                    if (EventHandlersInitialized)
                    {
                        // These ribbon controls outlive this window; any handler left on them
                        // would keep the closed wrapper reachable and still answering ribbon
                        // events.
                        adxRGInspectorCompose.PropertyChanging -= adxRGInspectorCompose_PropertyChanging;
                        adxRBInspectorComposeBCCToSF.OnClick -= adxRBInspectorComposeBCCToSF_OnClick;
                        adxRBInspectorComposeBCCToSF.PropertyChanging -= adxRBInspectorComposeBCCToSF_PropertyChanging;
                        adxRBInspectorComposeCM.OnClick -= adxRBInspectorComposeCM_OnClick;
                        adxRBInspectorComposeCM.PropertyChanging -= adxRBInspectorComposeCM_PropertyChanging;
                        adxRBInspectorComposeHideSidebar.PropertyChanging -= adxRBInspectorComposeHideSidebar_PropertyChanging;
                        adxRBInspectorComposeHideSidebar.OnClick -= adxRBInspectorComposeHideSidebar_OnClick;
                        adxRBInspectorComposeSFTemplates.PropertyChanging -= adxRBInspectorComposeSFTemplates_PropertyChanging;
                        adxRBInspectorComposeSFTemplates.OnClick -= adxRBInspectorComposeSFTemplates_OnClick;
                        adxRBInspectorComposeEmailTemplates.OnClick -= adxRBInspectorComposeEmailTemplates_OnClick;
                        adxRBInspectorComposeTrackEmail.OnClick -= adxRBInspectorComposeTrackEmail_OnClick;
                        adxRBInspectorComposeTrackEmail.PropertyChanging -= adxRBInspectorComposeTrackEmail_PropertyChanging;
                        adxRBInspectorComposeTrackHyperlinks.OnClick -= adxRBInspectorComposeTrackHyperlinks_OnClick;
                        adxRBInspectorComposeTrackHyperlinks.PropertyChanging -= adxRBInspectorComposeTrackHyperlinks_PropertyChanging;
                        adxRBInspectorComposeMMUploadCSV.OnClick -= adxRBInspectorComposeUploadCSV_OnClick;
                        adxRBInspectorComposeMMUploadCSV.PropertyChanging -= adxRBInspectorComposeUploadCSV_PropertyChanging;
                        adxRBInspectorComposeMMImportHTML.OnClick -= adxRBInspectorComposeMMImportHTML_OnClick;
                        adxRBInspectorComposeMMImportHTML.PropertyChanging -= adxRBInspectorComposeMMImportHTML_PropertyChanging;
                        adxRBInspectorComposeMMPreviewMailMerge.OnClick -= adxRBInspectorComposeMMPreviewMailMerge_OnClick;
                        adxRBInspectorComposeMMPreviewMailMerge.PropertyChanging -= adxRBInspectorComposeMMPreviewMailMerge_PropertyChanging;
                        adxRBInspectorComposeMMUseAggregateRecips.PropertyChanging -= adxRBInspectorComposeUseAggregateRecips_PropertyChanging;
                        adxRBInspectorComposeMMUseAggregateRecips.OnClick -= adxRBInspectorComposeUseAggregateRecips_OnClick;
                        adxRBInspectorComposeMMSendLater.OnClick -= adxRBInspectorComposeMMSendLater_OnClick;
                        adxRBInspectorComposeMMSendLater.PropertyChanging -= adxRBInspectorComposeMMSendLater_PropertyChanging;
                        adxRBInspectorComposeMMDesignHTML.OnClick -= adxRBInspectorComposeMMDesignHTML_OnClick;
                        adxRBInspectorComposeMMDesignHTML.PropertyChanging -= adxRBInspectorComposeMMDesignHTML_PropertyChanging;
                        adxRMInspectorComposeMore.PropertyChanging -= adxRMInspectorComposeMore_PropertyChanging;
                        adxRMInspectorComposeMMDDG.PropertyChanging -= adxRMInspectorComposeMMDDG_PropertyChanging;
                        adxRBInspectorComposeMMDDGsEnabled.OnClick -= adxRBInspectorComposeMMDDGsEnabled_OnClick;
                        adxRBInspectorComposeMMDDGsEnabled.PropertyChanging -= adxRBInspectorComposeMMDDGsEnabled_PropertyChanging;
                        adxRBInspectorComposeMMDDGFullContactDetails.OnClick -= adxRBInspectorComposeMMDDGFullContactDetails_OnClick;
                        adxRBInspectorComposeMMDDGFullContactDetails.PropertyChanging -= adxRBInspectorComposeMMDDGFullContactDetails_PropertyChanging;
                        adxRBInspectorComposeMMDDGUseAD.OnClick -= adxRBInspectorComposeMMDDGUseAD_OnClick;
                        adxRBInspectorComposeMMDDGUseAD.PropertyChanging -= adxRBInspectorComposeMMDDGUseAD_PropertyChanging;
                        adxRBInspectorComposeMMSignOut.OnClick -= adxRBInspectorComposeMMSignOut_OnClick;
                        adxRBInspectorComposeMMSignOut.PropertyChanging -= adxRBInspectorComposeMMSignOut_PropertyChanging;
                        // Cleared so a repeated Close skips this block, and a later setup may add
                        // the handlers again.
                        EventHandlersInitialized = false;
                    }

                    // Item is null when Initialize failed before assigning it or when Close has
                    // already run.
                    if (Item != null)
                    {
                        ((ItemEvents_10_Event)Item).Send -= Item_Send;
                        ((ItemEvents_10_Event)Item).PropertyChange -= Item_PropertyChange;
                        ((ItemEvents_10_Event)Item).AttachmentAdd -= Item_AttachmentAdd;

                        // Releases this wrapper's COM reference so Outlook can free the item; Item
                        // is then nulled, because calling through a released wrapper throws.
                        Marshal.ReleaseComObject(Item);
                        Item = null;
                    }
                }
                catch (System.Exception ex)
                {
                    // Logged and swallowed: the window is closing anyway, and an exception here
                    // would reach Outlook's event.
                    Log.Error(ex);
                }
            }
        }
    }
}
