/*
 * Sends, one at a time, the queued mail items found in the delivery folder. The constructor routes
 * the base task's TaskComplete and TaskFail to this class's own handlers. The first HasWorkToDo
 * call scans the folder once and caches the matching EntryIDs. Each DoWorkItem then sends the
 * entry at its WorkItemIndex. Items that can't be sent are recorded in failures without stopping
 * the run, and at completion failures decides between raising Completed and building ErrorMessage
 * and raising Failed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using Redemption;
using RenvaZo.Objects;
using Exception = System.Exception;

namespace PrivoRia.Objects.Tasks
{
    /// <summary>
    /// Background task that sends the merge items MailMergeSender.CreateEmails (or
    /// SendPreviewEmail) queued in a delivery folder: the unsent mail items whose
    /// DesktopMailMergeManager.CMDMMResultItem user property holds this sender's Id. One item is
    /// sent per work item, through Outlook (MailItem.Send) or Redemption (RDOMail.Send). When the
    /// task stops it raises Completed, or Failed with ErrorMessage when an item could not be sent
    /// or the folder could not be read.
    /// </summary>
    internal class EmailSender : AbstractTask
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("EmailSender");

        /// <summary>
        /// A handler that sets Cancel skips the item: it is neither counted in ItemsDoneCount nor
        /// followed by AfterItemSend, and it is not recorded as a failure.
        /// </summary>
        public event EventHandler<BeforeItemSendEventArgs> BeforeItemSend;
        /// <summary>
        /// Raised only after Send has returned without throwing, once per item sent.
        /// </summary>
        public event EventHandler AfterItemSend;
        public event EventHandler Completed;
        public event EventHandler Failed;

        /// <summary>
        /// Not readonly because Dispose releases the folder and sets it to null.
        /// </summary>
        private MAPIFolder folder;
        /// <summary>
        /// Captured at construction so SendWithOutlook can look each EntryID up in the folder's own
        /// store.
        /// </summary>
        private readonly string storeId;
        private readonly bool allowRecipientResolution;
        /// <summary>
        /// True sends through the Outlook object model (SendWithOutlook); false sends through
        /// Redemption (SendWithRedemption).
        /// </summary>
        private readonly bool bUseOOM;

        /// <summary>
        /// EntryIDs of the items to send, read from the folder on the first HasWorkToDo.
        /// </summary>
        private List<string> entryIds;
        /// <summary>
        /// Holds one message per problem, from both the folder scan and each failed send; any entry
        /// turns the run's end into Failed.
        /// </summary>
        private readonly List<string> failures = new List<string>();

        public EmailSender(MAPIFolder folder, int id, bool allowRecipientResolution, bool bUseOOM)
            : base("EmailSender", TaskPriority.Background)
        {
            using (Log.DebugCall())
            {
                this.folder = folder;
                this.storeId = folder.StoreID;
                this.Id = id;
                this.allowRecipientResolution = allowRecipientResolution;
                this.bUseOOM = bUseOOM;
                // These handlers decide which of this class's Completed or Failed events the
                // callers receive.
                TaskComplete += EmailSender_TaskComplete;
                TaskFail += EmailSender_TaskFail;
            }
        }

        /// <summary>
        /// The key given by the caller (its MailMergeSender's ID), which is also the value of the
        /// items' marker property. TaskManager keeps using the task's own AbstractTask.Id.
        /// </summary>
        public new int Id { get; private set; }

        protected override bool HasWorkToDo(bool isFirstRun = false)
        {
            // The folder is scanned only once, so items added after the first call are not sent. A
            // failed scan gives an empty or partial list plus a recorded failure. With 3 items,
            // the check is true while currentIndex is 0, 1 and 2 and false at 3.
            if (entryIds == null)
                entryIds = CollectItems();
            return currentIndex < entryIds.Count;
        }

        private List<string> CollectItems()
        {
            using (Log.DebugCall())
            {
                List<string> result = new List<string>();
                Items items = null;
                try
                {
                    // The property value goes through Convert.ToString before the comparison, so
                    // Id 42 matches a stored value of "42".
                    string marker = Id.ToString();
                    items = folder.Items;
                    // Outlook's Items collection is 1-based, so the loop runs from 1 to Count
                    // inclusive.
                    for (int i = 1; i <= items.Count; i++)
                    {
                        MailItem mail = items[i] as MailItem;
                        if (mail == null)
                            continue;
                        UserProperties userProperties = mail.UserProperties;
                        UserProperty userProperty = userProperties.Find(DesktopMailMergeManager.CMDMMResultItem);
                        // Items already sent are left out, so they are not sent a second time.
                        if (userProperty != null && Convert.ToString(userProperty.Value) == marker && !mail.Sent)
                            result.Add(mail.EntryID);
                        // Each item's COM wrappers are released inside the loop, so references
                        // don't build up while a large folder is scanned.
                        if (userProperty != null)
                            Marshal.ReleaseComObject(userProperty);
                        Marshal.ReleaseComObject(userProperties);
                        Marshal.ReleaseComObject(mail);
                    }
                }
                catch (Exception ex)
                {
                    // Items collected before the exception stay in result and are still sent.
                    Log.Error(ex);
                    failures.Add("the delivery folder could not be read: " + ex.Message);
                }
                finally
                {
                    if (items != null)
                        Marshal.ReleaseComObject(items);
                }
                // ItemsToDoCount is the "of y" figure in the completion summary.
                ItemsToDoCount = result.Count;
                Log.InfoFormat("{0} items to send for {1}", result.Count, Id);
                return result;
            }
        }

        protected override void DoWorkItem(WorkItemArgs workItemArgs)
        {
            using (Log.DebugCall())
            {
                string entryId = entryIds[workItemArgs.WorkItemIndex];
                try
                {
                    BeforeItemSendEventArgs e = new BeforeItemSendEventArgs(entryId);
                    BeforeItemSend?.Invoke(this, e);
                    if (e.Cancel)
                    {
                        Log.InfoFormat("Sending {0} cancelled", entryId);
                        // Returns before ItemsDoneCount is incremented, so a cancelled item isn't
                        // counted as sent.
                        return;
                    }

                    if (bUseOOM)
                        SendWithOutlook(entryId);
                    else
                        SendWithRedemption(entryId);
                    ItemsDoneCount++;

                    AfterItemSend?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    // The exception is caught for each item, so the remaining items are still
                    // attempted. Its message goes into the completion summary.
                    failures.Add(ex.Message);
                }
            }
        }

        private void SendWithOutlook(string entryId)
        {
            // The session is fetched on each call and released in the finally block along with the
            // item.
            NameSpace session = AddinModule.CurrentInstance.OutlookApp.Session;
            MailItem mail = null;
            try
            {
                mail = session.GetItemFromID(entryId, storeId) as MailItem;
                if (mail == null)
                    throw new InvalidOperationException("item " + entryId + " is not a mail item");
                // If ResolveAll returns false, the item is not sent and the exception becomes a
                // recorded failure.
                if (allowRecipientResolution)
                {
                    Recipients recipients = mail.Recipients;
                    bool resolved = recipients.ResolveAll();
                    Marshal.ReleaseComObject(recipients);
                    if (!resolved)
                        throw new InvalidOperationException("the recipients of '" + mail.To + "' could not be resolved");
                }
                mail.Send();
            }
            finally
            {
                if (mail != null)
                    Marshal.ReleaseComObject(mail);
                Marshal.ReleaseComObject(session);
            }
        }

        private void SendWithRedemption(string entryId)
        {
            RDOMail mail = RedemptionUtils.RedemptionSession.GetMessageFromID(entryId);
            try
            {
                // Same rule as the Outlook path: unresolved recipients throw before Send.
                if (allowRecipientResolution && !mail.Recipients.ResolveAll())
                    throw new InvalidOperationException("the recipients of item " + entryId + " could not be resolved");
                mail.Send();
            }
            finally
            {
                Marshal.ReleaseComObject(mail);
            }
        }

        private void EmailSender_TaskComplete(object sender, TaskEventEventArgs e)
        {
            using (Log.DebugCall())
            {
                // With no failures the run counts as complete, even if some items were cancelled.
                if (failures.Count == 0)
                {
                    Log.InfoFormat("{0} emails sent", ItemsDoneCount);
                    Raise(Completed);
                    return;
                }
                // Example: 5 items to do, 3 sent and 2 failures give "3 of 5 emails were sent.
                // msgA; msgB".
                ErrorMessage = string.Format("{0} of {1} emails were sent. {2}", ItemsDoneCount, ItemsToDoCount, string.Join("; ", failures));
                Log.Error(ErrorMessage);
                Raise(Failed);
            }
        }

        private void EmailSender_TaskFail(object sender, TaskEventEventArgs e)
        {
            using (Log.DebugCall())
            {
                // This path raises Failed directly with the base task's ErrorMessage, without the
                // sent-count summary.
                Log.ErrorFormat("EmailSender {0} failed: {1}", Id, ErrorMessage);
                Raise(Failed);
            }
        }

        /// <summary>
        /// A throwing handler is only logged, so it cannot turn the stopped task into an error of
        /// the TaskManager.
        /// </summary>
        private void Raise(EventHandler handler)
        {
            try
            {
                handler?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The folder is released only on an explicit Dispose. Setting it to null means a
            // second Dispose does not release it again.
            if (disposing && folder != null)
            {
                Marshal.ReleaseComObject(folder);
                folder = null;
            }
            base.Dispose(disposing);
        }
    }
}
