/*
 * Turns newly added mail in a folder into tracking work, and waits to send each item on until
 * Outlook can read its body. Items_ItemAdd keeps mail sent within the last 24 hours as
 * EntryID/StoreID pairs in entryIdsToBeSavedList, holds at most ten, and restarts timerTrySave on
 * a 3-second countdown. When the timer ticks, timerTrySave_Tick takes the whole queue and resolves
 * each entry through the Outlook session. Items whose body can be read go to
 * AddToMailItemEntryIdsToBeSaved, which forwards them with their session key to
 * EmailTrackingHelper. Entries without a readable body are re-queued and the timer is rearmed for
 * two minutes, and both handlers return early while the account isn't Active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.Office.Interop.Outlook;
using System.CodeDom.Compiler;
using TorneLin;

namespace PrivoRia
{
    partial class FolderWrapper
    {
        private String folderPath = null;
        private Items items = null;
        /// <summary>
        /// Queue shared by the two handlers. Key is the EntryID and Value the StoreID, which is
        /// empty when the item's parent isn't a Folder. Items_ItemAdd appends to it and
        /// timerTrySave_Tick drains it.
        /// </summary>
        List<KeyValuePair<string, string>> entryIdsToBeSavedList = null;
        /// <summary>
        /// A Windows Forms timer, so Tick runs on the UI thread's message loop. Its Interval is set
        /// to 3000 ms after a new item and to 120000 ms for a retry pass.
        /// </summary>
        private Timer timerTrySave;
        static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.FolderWrapper");

        /// <summary>
        /// Final hand-off for one item. The entry goes to EmailTrackingHelper only when both the
        /// EntryID and the session key from OutlookUtility are non-empty, and an empty StoreID is
        /// still passed along. Exceptions are logged and swallowed, so the caller's loop carries on
        /// with the next entry.
        /// </summary>
        private void AddToMailItemEntryIdsToBeSaved(MailItem mailItem)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    var entryId = mailItem.EntryID;
                    string storeId = "";
                    if (mailItem.Parent is Folder)
                    {
                        storeId = (mailItem.Parent as Folder).StoreID;
                    }
                    var sessionKey= OutlookUtility.GetEmailSessionFromMailItem(mailItem);
                    
                    if (!string.IsNullOrEmpty(entryId) && !string.IsNullOrEmpty(sessionKey))
                    {
                        Log.Debug("Adding email '" + mailItem.Subject + "' to list");
                        Log.DebugFormat("Session Key: {0}", sessionKey);
                        Log.DebugFormat("EntryID: {0}", entryId);
                        AddinModule.CurrentInstance.EmailTrackingHelper.AddToMailItemEntryIdsToBeSaved(entryId, storeId, sessionKey);
                    }
                    else
                    {
                        Log.Warn("No session key for email '" + mailItem.Subject + "'");
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Receives each added item. Anything that isn't a MailItem is ignored, and nothing is
        /// queued while the account isn't Active.
        /// </summary>
        void Items_ItemAdd(object Item)
        {
            try
            {
                if (AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active)
                {
                    Log.Warn("Inactive CM account - leaving");
                    return;
                }
                if (Item is MailItem)
                {
                    MailItem mailItem = Item as MailItem;

                    // Mail older than a day is skipped. For example, a message sent at 09:00 gets
                    // an expiry of 09:00 the next day; if it arrives at 10:00 that next day, the
                    // comparison is negative and it is dropped.
                    DateTime expiredDate = mailItem.SentOn;
                    expiredDate = expiredDate.AddHours(24);

                    // don't track items which had been sent 24 hours ago
                    if (expiredDate.CompareTo(DateTime.Now) < 0)
                    {
                        Log.Debug("Email has 'expired' - don't track");
                        return;
                    }

                    Log.DebugFormat("entryIdsToBeSavedList.Count: {0}", entryIdsToBeSavedList.Count);
                    // Keeps the queue at ten entries by dropping the oldest. With 10 queued, index
                    // 0 is removed, the count falls to 9, and the new item brings it back to 10.
                    if (entryIdsToBeSavedList.Count >= 10)
                    {
                        Log.WarnFormat("List exceeded - removing ID {0} (Key: {1})", entryIdsToBeSavedList[0].Value, entryIdsToBeSavedList[0].Key);
                        entryIdsToBeSavedList.RemoveAt(0);
                    }
                    if (entryIdsToBeSavedList.Count <= 10)
                    {
                        // Stop and then Start with a 3000 ms Interval restart the countdown for
                        // each added item, so a burst of arrivals is handled in a single tick
                        // three seconds after the last one.
                        timerTrySave.Stop();
                        var entryId = mailItem.EntryID;
                        string storeId = "";
                        if (mailItem.Parent is Folder)
                        {
                            storeId = (mailItem.Parent as Folder).StoreID;
                        }
                        Log.Debug("Adding message '" + mailItem.Subject + "' to list of " + entryIdsToBeSavedList.Count + " emails (EntrYID: " + entryId + ")");
                        entryIdsToBeSavedList.Add(new KeyValuePair<string, string>(entryId, storeId));
                        timerTrySave.Interval = 3000;
                        timerTrySave.Start();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void timerTrySave_Tick(object sender, EventArgs e)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Stopped first so the timer can't tick again during this pass; it is
                    // restarted below only when entries remain. On an inactive account the queue
                    // is left as it is and stays idle until the next ItemAdd restarts the timer.
                    timerTrySave.Stop();

                    if (AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active)
                    {
                        Log.Warn("Inactive CM account - leaving...");
                        return;
                    }
                    // Entries are copied out and the list is cleared, so items re-queued in the
                    // loop land in an empty list. The count of that list at the end decides
                    // whether a retry is scheduled.
                    KeyValuePair<string, string>[] idsArray = new KeyValuePair<string, string>[entryIdsToBeSavedList.Count];
                    entryIdsToBeSavedList.CopyTo(idsArray);
                    entryIdsToBeSavedList.Clear();
                    List<String> emailSubjectSentOnKeyList = new List<string>();
                    for (int i = 0; i < idsArray.Length; i++)
                    {
                        MailItem mailItem = null;
                        try
                        {
                            string entryId = idsArray[i].Key;
                            // An empty StoreID is passed as Type.Missing, so GetItemFromID looks
                            // up the EntryID without a store argument.
                            object storeId = (string.IsNullOrEmpty(idsArray[i].Value) ? System.Type.Missing : idsArray[i].Value);

                            try
                            {
                                mailItem = AddinModule.CurrentInstance.OutlookApp.Session.GetItemFromID(
                                                                                                    entryId, storeId)
                                                                                                    as MailItem;
                            }
                            catch (System.Exception exa)
                            {
                                Log.Error(exa);
                            }
                            
                            // An entry that can't be resolved is dropped, not re-queued.
                            if (mailItem == null)
                            {
                                Log.ErrorFormat("MailItem from ID not found. EntryID: {0}; StoreID: {1}", entryId, storeId);
                                continue;
                            }

                            DateTime expiredDate = mailItem.SentOn;
                            // Duplicate guard for this pass only. The key is the subject followed
                            // by the SentOn text, and a later entry with the same subject and send
                            // time is logged and dropped.
                            string key = mailItem.Subject + mailItem.SentOn.ToString();

                            if (!emailSubjectSentOnKeyList.Contains(key))
                            {
                                // A body that is empty, or whose read throws, counts as not yet
                                // loaded, and that entry goes back into the queue. An entry with a
                                // body goes on to AddToMailItemEntryIdsToBeSaved.
                                bool hasBody = false;
                                try
                                {
                                    hasBody = (!string.IsNullOrEmpty(mailItem.Body));
                                }
                                catch (System.OutOfMemoryException nex)
                                {
                                    Log.Error("Cannot read MailItem.Body, not yet loaded.", nex);
                                }
                                catch (System.Exception ex)
                                {
                                    Log.Error(ex);
                                }
                                if (!hasBody)
                                {
                                    Log.DebugFormat("Adding email '" + mailItem.Subject + "'; entryIdsToBeSavedList entries: {1};  entryIdsToBeSavedList count: {3} (EntryID: {2})", mailItem.Subject, idsArray.Length, entryId, entryIdsToBeSavedList.Count);
                                    entryIdsToBeSavedList.Add(idsArray[i]);
                                }
                                else
                                {
                                    Log.DebugFormat("Passing email '" + mailItem.Subject + "' to addToMailItemEntryIdsToBeSaved (EntryID: {0})", entryId);
                                    AddToMailItemEntryIdsToBeSaved(mailItem);
                                }
                                Log.DebugFormat("Passing email key '{0}' to emailSubjectSentOnKeyList of {1} entries", key, emailSubjectSentOnKeyList.Count);
                                // The key is recorded whether the entry was forwarded or
                                // re-queued.
                                emailSubjectSentOnKeyList.Add(key);
                            }
                            else
                            {
                                Log.Debug("Email '" + mailItem.Subject + "' already in list (Key: " + key + "; EntryID: " + mailItem.EntryID + ")");
                            }
                        }
                        catch (COMException ex)
                        {
                            Log.Error(ex);
                        }
                        finally
                        {
                            // Runs on every iteration, including skips and COMException, so each
                            // resolved item's COM reference is released before the next one.
                            if (mailItem != null)
                            {
                                Marshal.ReleaseComObject(mailItem);
                            }
                            mailItem = null;
                        }
                    }

                    // Re-queued entries are retried after 120000 ms (two minutes). A new ItemAdd
                    // in the meantime sets the Interval back to 3000 ms, and they are processed
                    // together with the new item.
                    if (entryIdsToBeSavedList.Count > 0)
                    {
                        timerTrySave.Stop();
                        Log.DebugFormat("{0} emails remaining - restarting timer", entryIdsToBeSavedList.Count);
                        timerTrySave.Interval = 120000;
                        timerTrySave.Start();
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
