/*
 * Pairs the window's setup with its teardown. Initialize takes the inspector's current item as an
 * AppointmentItem, subscribes four item events and then attaches the ribbon handlers. Close sets
 * Closing, detaches the two shared appointment ribbon buttons' handlers, unsubscribes the same
 * four item events and releases the item.
 */
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace PrivoRia
{
    internal partial class AppointmentItemWrapperCompose
    {
        /// <summary>
        /// Takes the window's appointment, hooks its events (open mode, send, attendee changes,
        /// delete) and attaches this window's handlers to the shared appointment ribbon buttons.
        /// </summary>
        protected override void Initialize()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // If the cast fails, the exception is logged and no item events are hooked.
                    Item = (AppointmentItem)Inspector.CurrentItem;

                    ((ItemEvents_10_Event)Item).Open += Item_Open;
                    ((ItemEvents_10_Event)Item).Send += Item_Send;
                    ((ItemEvents_10_Event)Item).PropertyChange += Item_PropertyChange;
                    ((ItemEvents_10_Event)Item).BeforeDelete += Item_BeforeDelete;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                // This call sits outside the try, so the ribbon handlers are attached even when
                // taking the item or hooking its events failed.
                InitializeEventHandlers();
            }
        }

        /// <summary>
        /// Marks the wrapper as closing, removes its ribbon handlers, and unhooks and releases the
        /// appointment.
        /// </summary>
        protected override void Close()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Closing is set first, so it is already true while the handlers are being
                    // removed.
                    Closing = true;

                    // Each button is checked for null before its handlers are removed, so Close
                    // does not throw when a button was never assigned.
                    if (adxRBInspectorAppointmentComposeSyncToSalesforce != null)
                    {
                        adxRBInspectorAppointmentComposeSyncToSalesforce.PropertyChanging -= adxRBInspectorAppointmentComposeSynch_PropertyChanging;
                        adxRBInspectorAppointmentComposeSyncToSalesforce.OnClick -= adxRBInspectorAppointmentComposeSynch_OnClick;
                    }

                    if (adxRBInspectorAppointmentComposeToggleSidebar != null)
                    {
                        adxRBInspectorAppointmentComposeToggleSidebar.OnClick -= adxRBInspectorAppointmentComposeToggleSidebar_OnClick;
                        adxRBInspectorAppointmentComposeToggleSidebar.PropertyChanging -= adxRBInspectorAppointmentComposeToggleSidebar_PropertyChanging;
                    }

                    // Item is null when Initialize failed before assigning it, or after an earlier
                    // Close. Events are removed before the COM object is released, and setting the
                    // field to null makes a repeated Close skip this block.
                    if (Item != null)
                    {
                        ((ItemEvents_10_Event)Item).Open -= Item_Open;
                        ((ItemEvents_10_Event)Item).Send -= Item_Send;
                        ((ItemEvents_10_Event)Item).PropertyChange -= Item_PropertyChange;
                        ((ItemEvents_10_Event)Item).BeforeDelete -= Item_BeforeDelete;

                        Marshal.ReleaseComObject(Item);
                        Item = null;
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
