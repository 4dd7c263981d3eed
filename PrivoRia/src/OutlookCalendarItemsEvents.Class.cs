/*
 * Watches Outlook calendar folder events and decides whether each appointment must be created,
 * updated or deleted on the remote side reached through SFWebService. ItemAdd, ItemChange and
 * BeforeItemMove all pass the item to ProcessItem with a change type. ProcessItem reads the item's
 * custom user properties, its search key, the open inspector and the visible folder, and from
 * these either picks an action or skips the item. SynchronizeToSalesforce builds a CMAppointment
 * payload and sends it. Only on success does it stamp the item with flags, the action text, a date
 * and a JSON snapshot. Later events compare against that snapshot in HasDataChanged to drop edits
 * with no real change, and deletions are remembered in DeleteSyncQueueItems for the life of this
 * instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.InteropServices;
// add-in using;
using AddinExpress.MSO;
using AddinExpress.OL;
using Outlook = Microsoft.Office.Interop.Outlook;
using TorneLin;
using static TorneLin.SFWebService;
using Ionic.Zip;
using System.Linq;
using Newtonsoft.Json;

namespace PrivoRia
{
  /// <summary>
  /// Subclass of the Add-in Express items-events base. The overridden handlers near the end are the
  /// entry points, and each one runs ProcessItem directly on the event's own call.
  /// </summary>
  public class OutlookCalendarItemsEventsClass : AddinExpress.MSO.ADXOutlookItemsEvents
    {
      /// <summary>
      /// Passes the add-in module to the base class and sets up no state of its own.
      /// DeleteSyncQueueItems stays null until the first delete is queued.
      /// </summary>
      public OutlookCalendarItemsEventsClass(ADXAddinModule module)
        : base(module)
		{
		}

        /// <summary>
        /// Kind of folder event that triggered ProcessItem: Add from ItemAdd, Edit from ItemChange
        /// and Delete from BeforeItemMove. It is separate from AppointmentSyncActionTypes, which is
        /// the action actually sent.
        /// </summary>
        public enum ChangeTypes { Add, Edit, Delete }

        /// <summary>
        /// Record of one appointment sent for deletion. Only PRSEARCHKEY is used when looking
        /// entries up; Subject and ChangeTypes are stored alongside it.
        /// </summary>
        internal struct SyncQueueItem
        {
            internal ChangeTypes ChangeTypes { get; set; }
            internal string PRSEARCHKEY { get; set; }
            internal string Subject { get; set; }
        }

        /// <summary>
        /// Created lazily by ProcessItem on the first delete and only ever appended to in this
        /// class. It holds the search keys of items sent for deletion during this instance's
        /// lifetime and is read by HasItemAlreadyBeenDeleted.
        /// </summary>
        internal List<SyncQueueItem> DeleteSyncQueueItems { get; set; }

        /// <summary>
        /// Returns the item cast to AppointmentItem, or null for any other item type. An exception
        /// raised by the COM type test is logged and also yields null.
        /// </summary>
        private Outlook.AppointmentItem GetAppointment(object item)
        {
            try
            {
                if (item is Outlook.AppointmentItem)
                {
                    return item as Outlook.AppointmentItem;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
            return null;
        }

        /// <summary>
        /// Builds the same payload fields that SynchronizeToSalesforce sends, minus recurrence, so
        /// the result can be compared with a stored snapshot. EntryId is the item's search key as
        /// text and stays unset if that read fails. Returns null if reading any event field throws,
        /// because mSg is assigned only after every field has been read.
        /// </summary>
        internal CMAppointment GetCMAppointment(Outlook.AppointmentItem appt, string sObjects = "")
        {
            CMAppointment mSg = null;
            CMAppointment cmAppt = new TorneLin.CMAppointment();

            Outlook.PropertyAccessor propertyAccessor = appt.PropertyAccessor;
            Outlook.UserProperties userProperties = appt.UserProperties;

            object prSearchKeyBytes = null;
            string prSearchKey = "";

            try
            {
                // Reads the binary property that the rest of the class logs as PR_SEARCH_KEY. This
                // key, not EntryID, identifies the item in the payload and in the delete queue.
                prSearchKeyBytes = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x300B0102");
                // BinaryToString turns the byte array into a hexadecimal string, so keys can be
                // compared with ordinary string equality.
                prSearchKey = propertyAccessor.BinaryToString(prSearchKeyBytes);
                cmAppt.EntryId = prSearchKey;
            }
            catch (System.Exception ex)
            {
                Log.Error(ex); ;
            }

            try
            {
                cmAppt.Event = new CMAppointment.Event2();
                cmAppt.Event.Subject = appt.Subject;
                cmAppt.Event.Description = appt.Body;
                cmAppt.Event.Location = appt.Location;
                cmAppt.Event.IsAllDay = appt.AllDayEvent;
                cmAppt.Event.IsPrivate = appt.Sensitivity == Outlook.OlSensitivity.olPrivate;
                // Type is fixed for every appointment, whether or not it has attendees.
                cmAppt.Event.Type = "Meeting";

                if (!appt.AllDayEvent)
                {
                    // In this format the letters U, T and C are not .NET specifiers and are copied
                    // literally, while z adds the machine's local UTC offset in hours without
                    // padding. For example, 14:30 on a machine at UTC+2 gives a time part of
                    // "14:30:00 UTC+2".
                    cmAppt.Event.EndDateTime = appt.End.ToString("yyyy-MM-dd HH:mm:ss UTCz");
                    cmAppt.Event.StartDateTime = appt.Start.ToString("yyyy-MM-dd HH:mm:ss UTCz");
                }
                else
                {
                    cmAppt.Event.EndDateTime = appt.End.ToString("yyyy-MM-dd HH:mm:ss UTCz");
                    cmAppt.Event.StartDateTime = appt.Start.ToString("yyyy-MM-dd HH:mm:ss UTCz");
                }

                // Only items whose status is exactly olMeeting carry the passed sObjects. For
                // other items, Sobjects keeps whatever value a new CMAppointment starts with.
                if (appt.MeetingStatus == Outlook.OlMeetingStatus.olMeeting)
                {
                    cmAppt.Sobjects = sObjects;
                }

                mSg = cmAppt;
            }
            catch (System.Exception ex)
            {
                Log.Error(ex); ;
            }

            return mSg;
        }

        /// <summary>
        /// Decides whether an appointment differs from the JSON snapshot stored after its last
        /// successful sync. It returns false only when the normalised JSON texts match, or when
        /// exactly one side lacks Sobjects and all listed fields match. Every other path returns
        /// true, including a snapshot that fails to parse or a null current. The current argument
        /// is modified when its Sobjects is normalised.
        /// </summary>
        internal bool HasDataChanged(string previous, CMAppointment current)
        {
            try
            {
                string currentJSON;
                CMAppointment previousApptEvent = null;

                currentJSON = Newtonsoft.Json.JsonConvert.SerializeObject(current);
                CMAppointment previousAppt;

                string previousJSON = "";

                // Parsed once here to normalise and compare. A parse failure, including a null
                // previous, throws into the outer catch and counts as changed.
                previousAppt = Newtonsoft.Json.JsonConvert.DeserializeObject<CMAppointment>(previous);
                // GetCMAppointment fills Sobjects with an empty string for meetings, while a
                // stored snapshot may hold null. Treating "" as null stops that difference alone
                // from counting as a change.
                if (current.Sobjects == "" && previousAppt.Sobjects == null)
                {
                    Log.Verbose("Forcing Sobjects to null - all good (HACK)");
                    current.Sobjects = null;
                    currentJSON = Newtonsoft.Json.JsonConvert.SerializeObject(current);
                }

                // Same normalisation when the snapshot stored the text of an empty JSON object.
                // Both sides are cleared so neither serialises a value.
                if (current.Sobjects == "" && previousAppt.Sobjects == "{}")
                {
                    Log.Verbose("Forcing Sobjects to null - all good (HACK2)");
                    current.Sobjects = null;
                    currentJSON = Newtonsoft.Json.JsonConvert.SerializeObject(current);
                    previousAppt.Sobjects = null;
                }

                // GetCMAppointment never fills Recurrence, but the snapshot saved by
                // SynchronizeToSalesforce includes it for recurring items. It is dropped before
                // comparing; without this, every recurring item would always look changed.
                previousAppt.Event.Recurrence = null;
                previousJSON = Newtonsoft.Json.JsonConvert.SerializeObject(previousAppt);
                Log.VerboseFormat("Previous JSON: {0}", previousJSON);
                Log.VerboseFormat("Current JSON: {0}", currentJSON);

                // Text equality works because both sides are the same CMAppointment type
                // serialised with the same settings, so their properties come out in the same
                // order.
                if (previousJSON == currentJSON)
                {
                    Log.Debug("Comparison says data has NOT changed");
                    return false;
                }

                try
                {
                    // Parsed a second time to get the snapshot as it was before the Sobjects and
                    // Recurrence changes above. The first parse already succeeded, so this
                    // normally yields an object and the null branch below is only a fallback.
                    previousApptEvent = Newtonsoft.Json.JsonConvert.DeserializeObject<CMAppointment>(previous);
                }
                catch (System.Exception e)
                {
                }

                if (previousApptEvent != null)
                {
                    // Both sides lack Sobjects, yet the JSON texts differed, so some other field
                    // changed.
                    if (string.IsNullOrEmpty(previousApptEvent.Sobjects) && string.IsNullOrEmpty(current.Sobjects))
                    {
                        Log.Debug("Comparison says data has changed");
                        return true;
                    }
                    else if (string.IsNullOrEmpty(previousApptEvent.Sobjects) || string.IsNullOrEmpty(current.Sobjects))
                    {
                        if (previousApptEvent.EntryId != current.EntryId ||
                            previousApptEvent.Event.Subject != current.Event.Subject ||
                            previousApptEvent.Event.Description != current.Event.Description ||
                            previousApptEvent.Event.EndDateTime != current.Event.EndDateTime ||
                            previousApptEvent.Event.StartDateTime != current.Event.StartDateTime ||
                            previousApptEvent.Event.Type != current.Event.Type ||
                            previousApptEvent.Event.IsAllDay != current.Event.IsAllDay ||
                            previousApptEvent.Event.IsPrivate != current.Event.IsPrivate ||
                            previousApptEvent.Event.Location != current.Event.Location)
                        {
                            Log.Debug("Deep comparison says data has changed");
                            return true;
                        }
                        else
                        {
                            Log.Debug("Deep comparison says data has NOT changed");
                            return false;
                        }
                    }
                    else
                    {
                        Log.Debug("Comparison says data and sobjects has changed");
                        return true;
                    }
                }
                else
                {
                    Log.Error("Unexpected eval; returning true");
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
                return true;
            }
        }

        /// <summary>
        /// Scans the delete queue linearly by search key and stops at the first match. Returns
        /// false when the queue has not been created yet or has no match.
        /// </summary>
        internal bool HasItemAlreadyBeenDeleted(string prSearchKey)
        {
            bool deleted = false;

            try
            {
                if (this.DeleteSyncQueueItems != null)
                {
                    foreach (SyncQueueItem syncQueueItem in DeleteSyncQueueItems)
                    {
                        if (syncQueueItem.PRSEARCHKEY == prSearchKey)
                        {
                            deleted = true;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
            }
            return deleted;
        }

        /// <summary>
        /// Central decision routine for every item event. It gathers the item's sync state and
        /// matches the item against the active inspector wrapper. It then chooses one of three
        /// paths from the CMSyncToSF and CMSynchedToSF flags: never flagged, flagged but not yet
        /// synced, or already synced. Each path either returns without syncing or calls
        /// SynchronizeToSalesforce with a create, edit or delete action.
        /// </summary>
        private void ProcessItem(object item, ChangeTypes changeType)
        {
            using (Log.VerboseCall())
            {
                Outlook.AppointmentItem appt = null;
                Outlook.UserProperties userProperties = null;
                Outlook.UserProperty privoRiaAddedProp = null;
                Outlook.UserProperty privoRiaProp = null;
                Outlook.UserProperty privoRiaType = null;
                Outlook.UserProperty privoRiaDate = null;
                Outlook.UserProperty privoRiaSObjects = null;
                Outlook.UserProperty cmJSON = null;
                Outlook.PropertyAccessor propertyAccessor = null;
                Outlook.Recipients recips = null;
                InspectorWrapper activeWrapper = null;
                AppointmentItemWrapperCompose activeAppointmentWrapper = null;

                // Defaults used when a property is missing: both flags false, action text "N/A",
                // no date, and empty sObjects and snapshot.
                bool synchToSF = false;
                bool synchedToSF = false;
                bool openForEdit = false;

                AppointmentSyncActionTypes appointmentActionType;
                DateTime lastDate = DateTime.MinValue;

                object prSearchKeyBytes = null;
                string prSearchKey = "";
                string previousJSON = "";
                string sObjects = "";
                string cmAction = "N/A";

                try
                {
                    // For a non-appointment item, GetAppointment returns null and reading
                    // UserProperties throws, so such items end here with a logged error.
                    appt = GetAppointment(item);
                    userProperties = appt.UserProperties;
                    propertyAccessor = appt.PropertyAccessor;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                    return;
                }

                if (appt == null)
                {
                    Log.Error("Null Appointment item!");
                    return;
                }

                if (userProperties == null)
                {
                    Log.Error("Null UserProperties!");
                    return;
                }

                try
                {
                    // Recipients is read only for the debug log line. If it cannot be read, recips
                    // stays null and the log shows "N/A".
                    recips = appt.Recipients;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                // Each user property is read in its own try block. A missing, null-valued or
                // differently typed property then only leaves its default in place and does not
                // stop the other reads.
                try
                {
                    // CMSyncToSF is only read in this class. Together with CMSynchedToSF, which
                    // SynchronizeToSalesforce sets to true after a successful call, it selects the
                    // path below.
                    privoRiaProp = userProperties.Find("CMSyncToSF", System.Type.Missing);
                    if (privoRiaProp != null)
                        synchToSF = (bool)privoRiaProp.Value;
                }
                catch (System.Exception ex)
                { }

                try
                {
                    privoRiaAddedProp = userProperties.Find("CMSynchedToSF", System.Type.Missing);
                    if (privoRiaAddedProp != null)
                        synchedToSF = (bool)privoRiaAddedProp.Value;
                }
                catch (System.Exception ex)
                { }

                try
                {
                    // CMSynchType holds "New", "Edit" or "DELETE", as written by
                    // SynchronizeToSalesforce. "DELETE" later stops adds and edits from syncing
                    // the item again.
                    privoRiaType = userProperties.Find("CMSynchType", System.Type.Missing);
                    if (privoRiaType != null)
                        cmAction = privoRiaType.Value.ToString();
                }
                catch (System.Exception ex)
                { }

                try
                {
                    // CMSynchDate is only logged here. It stays DateTime.MinValue when absent, and
                    // the log then shows "N/A".
                    privoRiaDate = userProperties.Find("CMSynchDate", System.Type.Missing);
                    if (privoRiaDate != null)
                        lastDate = (DateTime)privoRiaDate.Value;
                }
                catch (System.Exception ex)
                { }

                try
                {
                    // CMSObjects holds the sObjects value stored at the last sync. It is passed on
                    // to every sync call below, so meetings keep sending it.
                    privoRiaSObjects = userProperties.Find("CMSObjects", System.Type.Missing);
                    if (privoRiaSObjects != null)
                        sObjects = privoRiaSObjects.Value.ToString();
                }
                catch (System.Exception ex)
                { }

                try
                {
                    // CMSynchJSONData is the snapshot of the last payload sent. An empty value
                    // turns off the unchanged-data check further down.
                    cmJSON = userProperties.Find("CMSynchJSONData", System.Type.Missing);
                    if (cmJSON != null)
                        previousJSON = cmJSON.Value.ToString();
                }
                catch (System.Exception ex)
                { }

                try
                {
                    // Same search key that GetCMAppointment reads. On failure prSearchKey stays
                    // empty, and that empty key is still used for queueing and lookups.
                    prSearchKeyBytes = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x300B0102");
                    prSearchKey = propertyAccessor.BinaryToString(prSearchKeyBytes);
                    propertyAccessor = null;
                }
                catch (System.Exception ex)
                { }

                try
                {
                    // Placeholders appear out of numeric order. Each index refers to the argument
                    // at that position, from {0} changeType to {22} RecurrenceState, so a new
                    // argument must be appended and given the next index.
                    Log.DebugFormat("Change type: {0}; Item: '{1}'; RecurrenceState: {22}; Start: {6}; End: {7}; Location: {19}; CreatedAt: {16}; LastModified: {17}; SyncToSFFlag: {4}; SynchedToSFFlag: {5}; GlobalSynchOn: {13}; SyncTypeFlag: {14}; SyncDateFlag: {15}; IsMeeting: {2}; IsRecurring: {3}; AllDay: {8}; Sensitivity: {9}; Recipients: {10}; Attendees: {11}; PR_SEARCH_KEY: {12}; SObjects: {18}; EntryID: {20}; GlobalAppointmentID: {21}",
                        changeType, appt.Subject,
                        appt.MeetingStatus == Outlook.OlMeetingStatus.olMeeting ? "true" : "false",
                        appt.IsRecurring, synchToSF, synchedToSF, appt.Start, appt.End, appt.AllDayEvent,
                        appt.Sensitivity, recips != null ? recips.Count.ToString() : "N/A",
                        appt.MeetingStatus == Outlook.OlMeetingStatus.olMeeting ? appt.RequiredAttendees : "N/A",
                        prSearchKey, AddinModule.CurrentInstance.Settings.SynchAppointmentsWithSF,
                        cmAction, privoRiaDate != null && lastDate != DateTime.MinValue ? lastDate.ToString("G") : "N/A",
                        appt.CreationTime, appt.LastModificationTime,
                        sObjects, appt.Location, appt.EntryID, appt.GlobalAppointmentID, appt.RecurrenceState);

                    // An edit arriving for a search key already in the delete queue is logged
                    // here.
                    if (changeType == ChangeTypes.Edit && HasItemAlreadyBeenDeleted(prSearchKey))
                    {
                        Log.Debug("Previously deleted item detected - aborting sync");
                    }

                    // The active inspector shows whether this same item is still open. The wrapper
                    // is matched by EntryID, so an unrelated open appointment does not affect the
                    // decision.
                    activeWrapper = AddinModule.CurrentInstance.GetActiveInspectorWrapper();
                    if (activeWrapper != null)
                    {
                        Log.VerboseFormat("Active wrapper type: {0}", activeWrapper.InspectorType);
                    }

                    if (activeWrapper != null && activeWrapper.InspectorType == InspectorWrapper.InspectorTypes.Appointment)
                    {
                        activeAppointmentWrapper = activeWrapper as AppointmentItemWrapperCompose;
                        if (activeAppointmentWrapper.Item.EntryID == appt.EntryID)
                        {
                            // openForEdit becomes true only when the matching inspector's OpenMode
                            // is New. Later it selects OpenModes.Edit, which
                            // SynchronizeToSalesforce stores as "Edit" in CMSynchType.
                            openForEdit = activeAppointmentWrapper.OpenMode == AppointmentItemWrapperCompose.OpenModes.New;
                            Log.DebugFormat("Active Appointment wrapper: '{0}'; OpenMode: {1}: SynchToSF: {2}; Wrapper GUID: {3}", activeAppointmentWrapper?.Item?.Subject, activeAppointmentWrapper?.OpenMode, activeAppointmentWrapper.SyncToSalesforce, activeAppointmentWrapper.Id);
                        }
                        else
                        {
                            Log.DebugFormat("Active wrapper id {0} does not match appointment", activeAppointmentWrapper.Id);
                            // Clearing the wrapper makes the later Closing and OpenMode checks
                            // behave as if no inspector were open for this item.
                            activeAppointmentWrapper = null;
                        }
                    }
                    activeWrapper = null;
                }
                catch (System.Exception ex)
                { Log.Error(ex); }

                // An item that has never been flagged is treated as a quick add. It is created
                // only when global sync is on, the item is not being deleted or moved away, no
                // matching inspector is still open, a Calendar context is active and the item was
                // modified within the last day.
                if (synchToSF == false && synchedToSF == false)
                {
                    // Skips delete events for never-flagged items, and skips every event when the
                    // global SynchAppointmentsWithSF setting is off.
                    if (AddinModule.CurrentInstance.Settings.SynchAppointmentsWithSF && changeType != ChangeTypes.Delete)
                    {
                        // This null-conditional comparison is true only when a matching wrapper
                        // exists and is not closing. With no wrapper the result is null, which
                        // does not equal false, so processing continues.
                        if (activeAppointmentWrapper?.Closing == false)
                        {
                            Log.Debug("Appointment not closed/saved yet; leaving");
                            return;
                        }
                        else
                        {
                            Outlook.Folder activeFolder = null;
                            // The folder shown in the active explorer tells whether a calendar is
                            // in view. A current folder that is not an Outlook.Folder leaves
                            // activeFolder null.
                            activeFolder = AddinModule.CurrentInstance.OutlookApp.ActiveExplorer().CurrentFolder as Outlook.Folder;
                            // Returns when no inspector is open and the visible folder's default
                            // item type is not appointment. A null folder does not trigger this
                            // check, but when no wrapper matched it is caught by the next check.
                            if (AddinModule.CurrentInstance.OutlookApp.Inspectors.Count == 0 && activeFolder != null && activeFolder.DefaultItemType != Outlook.OlItemType.olAppointmentItem)
                            {
                                Log.Debug("No inspectors and no active Calendar folder - aborting unnecessary sync");
                                return;
                            }
                            else
                            {
                                if (activeAppointmentWrapper == null)
                                {
                                    if (activeFolder == null || (activeFolder != null && activeFolder.DefaultItemType != Outlook.OlItemType.olAppointmentItem))
                                    {
                                        Log.Debug("No active appointment inspector wrapper and no active Calendar folder - aborting unnecessary sync");
                                        return;
                                    }
                                }

                                // TimeSpan.Days counts whole days only. An item last modified 23
                                // hours 59 minutes ago gives 0 and is still created, while one
                                // modified 25 hours ago gives 1 and is ignored. A modification
                                // time in the future gives a negative span and also passes.
                                TimeSpan span = DateTime.Now.Subtract(appt.LastModificationTime);
                                if (span.Days > 0)
                                {
                                    Log.DebugFormat("Ignoring older item (TimeSpan: {0})", span);
                                    return;
                                }

                                Log.DebugFormat("Assuming Quick Add ({0} inspectors; current folder: {1}", AddinModule.CurrentInstance.OutlookApp.Inspectors.Count, activeFolder?.FolderPath);
                                // The item's open mode is not known here, so New is passed and
                                // CMSynchType becomes "New".
                                SynchronizeToSalesforce(AppointmentSyncActionTypes.Create, appt, AppointmentItemWrapperCompose.OpenModes.New, sObjects);
                            }
                        }
                    }
                    else
                    {
                        Log.Debug("Don't synch to SF!");
                    }
                }
                else if (synchToSF == true && synchedToSF == false)
                {
                    // Item flagged for sync but not yet synced. It waits while its matching
                    // inspector is still open or was opened in New mode; otherwise it is sent as
                    // an edit unless the event is a delete.
                    if (activeAppointmentWrapper?.Closing == false || activeAppointmentWrapper?.OpenMode == AppointmentItemWrapperCompose.OpenModes.New)
                    {
                        Log.Info("Don't synch new item to SF yet!");
                        return;
                    }
                    else
                    {
                        //already existing
                        Log.Warn("What??");
                        // A delete event on such an item sends nothing, because CMSynchedToSF
                        // shows no synced copy.
                        appointmentActionType = AppointmentSyncActionTypes.Edit;
                        if (changeType != ChangeTypes.Delete)
                            SynchronizeToSalesforce(appointmentActionType, appt,
                                openForEdit ? AppointmentItemWrapperCompose.OpenModes.Edit : AppointmentItemWrapperCompose.OpenModes.New, sObjects);
                    }
                }
                else
                {
                    // Every item reaching this branch has CMSynchedToSF set to true, so any delete
                    // event becomes a remote delete.
                    if (synchedToSF && changeType == ChangeTypes.Delete)
                    {
                        Log.Info("Delete item in SF");
                        appointmentActionType = AppointmentSyncActionTypes.Delete;
                    }
                    else
                    {
                        // An item whose last recorded action was a delete is left alone for adds
                        // and edits, so it is neither recreated nor updated remotely.
                        if (cmAction == "DELETE")
                        {
                            Log.Debug("Item already deleted - aborting");
                            return;
                        }

                        // Edits are skipped when a stored snapshot exists and HasDataChanged finds
                        // no difference. This also covers the save at the end of a sync, which
                        // raises ItemChange for the same item.
                        if (changeType == ChangeTypes.Edit)
                        {
                            if (!string.IsNullOrEmpty(previousJSON) && !HasDataChanged(previousJSON, GetCMAppointment(appt)))
                            {
                                Log.Debug("No data change to previously synched item; exiting");
                                return;
                            }
                            Log.Debug("Edit item in SF");
                            appointmentActionType = AppointmentSyncActionTypes.Edit;
                        }
                        else
                        {
                            // Any non-edit event here is an add, because deletes were handled
                            // above. An already synced item that is added to the folder again is
                            // sent as a create unless its snapshot shows no change.
                            if (!string.IsNullOrEmpty(previousJSON) && !HasDataChanged(previousJSON, GetCMAppointment(appt)))
                            {
                                Log.Debug("No data change to previously added item; exiting");
                                return;
                            }
                            Log.Debug("Create item in SF");
                            appointmentActionType = AppointmentSyncActionTypes.Create;
                        }
                    }

                    // The search key is queued before the remote call, so it stays recorded even
                    // if that call fails. HasItemAlreadyBeenDeleted can then find it.
                    if (appointmentActionType == AppointmentSyncActionTypes.Delete)
                    {
                        if (DeleteSyncQueueItems == null)
                        {
                            Log.Debug("Creating sync queue list");
                            DeleteSyncQueueItems = new List<SyncQueueItem>();
                        }

                        SyncQueueItem syncQueueItem = new SyncQueueItem();
                        syncQueueItem.Subject = appt.Subject;
                        syncQueueItem.PRSEARCHKEY = prSearchKey;
                        syncQueueItem.ChangeTypes = ChangeTypes.Delete;

                        DeleteSyncQueueItems.Add(syncQueueItem);
                        Log.DebugFormat("Added item '{0}' (PR_SEARCH_KEY: {1}) to {2} items in queue",
                            appt.Subject, prSearchKey, this.DeleteSyncQueueItems.Count);
                    }

                    // openForEdit decides whether CMSynchType records "Edit" or "New" after
                    // success. For a delete, "DELETE" is recorded instead.
                    SynchronizeToSalesforce(appointmentActionType, appt,
                        openForEdit ? AppointmentItemWrapperCompose.OpenModes.Edit : AppointmentItemWrapperCompose.OpenModes.New, sObjects);
                }

                // Only the local references are dropped here. No COM object is released explicitly
                // in this method.
                privoRiaProp = null;
                privoRiaAddedProp = null;
                userProperties = null;
                activeAppointmentWrapper = null;
            }
          }

        /// <summary>
        /// Sends one appointment to the remote service and writes the sync bookkeeping back onto
        /// the item only when SFWebService reports success. The payload mirrors GetCMAppointment
        /// plus recurrence details. openMode only affects the CMSynchType text, and sObjects goes
        /// both into the payload for meetings and into CMSObjects. Errors are logged and not
        /// thrown, so callers never see a failure.
        /// </summary>
        internal void SynchronizeToSalesforce(AppointmentSyncActionTypes syncActionType, Outlook.AppointmentItem appt,
            AppointmentItemWrapperCompose.OpenModes openMode, string sObjects = "")
        {
            using (Log.VerboseCall())
            {
                // Unsaved changes are saved first for creates and edits, so the stored item
                // matches what is sent. A delete, raised before the item moves, leaves the item as
                // it is. A failed save is logged and the sync continues.
                if (!appt.Saved && syncActionType != AppointmentSyncActionTypes.Delete)
                {
                    //save
                    Log.Debug("Saving item");

                    try { appt.Save(); }
                    catch (System.Exception ex)
                    { Log.Error(ex); }
                }

                // These fields must stay in step with GetCMAppointment. Otherwise the snapshot
                // saved below will differ from what HasDataChanged rebuilds, and unchanged items
                // will be reported as changed.
                CMAppointment cmAppt = new CMAppointment();
                Outlook.PropertyAccessor propertyAccessor = appt.PropertyAccessor;
                Outlook.UserProperties userProperties = appt.UserProperties;
                object prSearchKeyBytes = null;
                string prSearchKey = "";

                try
                {
                    prSearchKeyBytes = propertyAccessor.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x300B0102");
                    prSearchKey = propertyAccessor.BinaryToString(prSearchKeyBytes);
                    cmAppt.EntryId = prSearchKey;
                }
                catch (System.Exception ex)
                { Log.Error(ex); }

                try
                {
                    cmAppt.Event = new CMAppointment.Event2();
                    cmAppt.Event.Subject = appt.Subject;
                    cmAppt.Event.Description = appt.Body;
                    cmAppt.Event.Location = appt.Location;
                    cmAppt.Event.IsAllDay = appt.AllDayEvent;
                    cmAppt.Event.IsPrivate = appt.Sensitivity == Outlook.OlSensitivity.olPrivate;
                    cmAppt.Event.Type = "Meeting";

                    if (!appt.AllDayEvent)
                    {
                        cmAppt.Event.EndDateTime = appt.End.ToString("yyyy-MM-dd HH:mm:ss UTCz");
                        cmAppt.Event.StartDateTime = appt.Start.ToString("yyyy-MM-dd HH:mm:ss UTCz");
                    }
                    else
                    {
                        cmAppt.Event.EndDateTime = appt.End.ToString("yyyy-MM-dd HH:mm:ss UTCz");
                        cmAppt.Event.StartDateTime = appt.Start.ToString("yyyy-MM-dd HH:mm:ss UTCz");
                    }

                    if (appt.MeetingStatus == Outlook.OlMeetingStatus.olMeeting)
                    {
                        cmAppt.Sobjects = sObjects;
                    }

                    // Recurrence is added only for recurring items and never for deletes. If
                    // reading the pattern fails, Recurrence keeps whatever was filled so far and
                    // the send still goes ahead.
                    if (appt.IsRecurring && syncActionType != AppointmentSyncActionTypes.Delete)
                    {
                        try
                        {
                            cmAppt.Event.Recurrence = new TorneLin.CMRecurringAppointment();
                            Outlook.RecurrencePattern recurrencePattern = appt.GetRecurrencePattern();
                            cmAppt.Event.Recurrence.Type = recurrencePattern.RecurrenceType.ToString();
                            cmAppt.Event.Recurrence.RecurrencePattern = new TorneLin.CMRecurrencePattern();
                            cmAppt.Event.Recurrence.RecurrencePattern.DayOfMonth = recurrencePattern.DayOfMonth;
                            // DayOfWeekMask is a flags enum whose combined day values fit in 16
                            // bits, so the conversion keeps every day bit.
                            cmAppt.Event.Recurrence.RecurrencePattern.DayOfWeekMask = Convert.ToInt16(recurrencePattern.DayOfWeekMask);
                            cmAppt.Event.Recurrence.RecurrencePattern.Instance = recurrencePattern.Instance;
                            cmAppt.Event.Recurrence.RecurrencePattern.Interval = recurrencePattern.Interval;
                            cmAppt.Event.Recurrence.RecurrencePattern.MonthOfYear = recurrencePattern.MonthOfYear;
                            cmAppt.Event.Recurrence.RecurrencePattern.Occurrences = recurrencePattern.Occurrences;
                            cmAppt.Event.Recurrence.RecurrencePattern.PatternEndDate = recurrencePattern.PatternEndDate;
                            cmAppt.Event.Recurrence.RecurrencePattern.PatternStartDate = recurrencePattern.PatternStartDate;
                        }
                        catch (System.Exception e)
                        { }
                    }

                    string actionText = "";
                    // actionText is used only in the success log message.
                    switch (syncActionType)
                    {
                        case AppointmentSyncActionTypes.Delete:
                            Log.DebugFormat("Deleting appointment '{0}' (PR_SEARCH_KEY: {1})",
                                appt.Subject, prSearchKey);
                            actionText = "deleted";
                            break;

                        case AppointmentSyncActionTypes.Create:
                            Log.DebugFormat("Creating appointment '{0}' (PR_SEARCH_KEY: {1})",
                                appt.Subject, prSearchKey);
                            actionText = "created";
                            break;

                        case AppointmentSyncActionTypes.Edit:
                            Log.DebugFormat("Updating appointment '{0}' (PR_SEARCH_KEY: {1})",
                                appt.Subject, prSearchKey);
                            actionText = "updated";
                            break;
                    }

                    // The module's Cookie is passed along with the payload. A false result leaves
                    // every user property untouched, so the item keeps its previous flags and is
                    // judged the same way on the next event.
                    if (SFWebService.SynchAppointmentWithSalesforce(syncActionType, cmAppt, AddinModule.CurrentInstance.Cookie))
                    {
                        string cmApptJSON = "";
                        try
                        {
                            // The snapshot is the full payload, including Recurrence. If
                            // serialising fails, the stored snapshot becomes empty, and
                            // ProcessItem then skips its unchanged-data check next time.
                            cmApptJSON = Newtonsoft.Json.JsonConvert.SerializeObject(cmAppt);
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }

                        Log.InfoFormat("Appointment {0}!", actionText);
                        try
                        {
                            Outlook.UserProperty privoRiaProp = null;

                            // Find with true searches the custom properties. Each property is
                            // created when missing, and its COM wrapper is released right after
                            // use. CMSynchJSONData is added without a folder field; the others are
                            // added with one.
                            privoRiaProp = userProperties.Find("CMSynchJSONData", true);
                            if (privoRiaProp == null)
                                privoRiaProp = userProperties.Add("CMSynchJSONData", Outlook.OlUserPropertyType.olText, false, Outlook.OlUserPropertyType.olText);
                            privoRiaProp.Value = cmApptJSON;
                            if (privoRiaProp != null)
                            {
                                Marshal.ReleaseComObject(privoRiaProp);
                            }
                            privoRiaProp = null;

                            privoRiaProp = userProperties.Find("CMSynchedToSF", true);
                            if (privoRiaProp == null)
                                privoRiaProp = userProperties.Add("CMSynchedToSF", Outlook.OlUserPropertyType.olYesNo, true, Outlook.OlFormatYesNo.olFormatYesNoTrueFalse);
                            // Setting this flag to true sends later events for this item down
                            // ProcessItem's already-synced path.
                            privoRiaProp.Value = true;
                            if (privoRiaProp != null)
                            {
                                Marshal.ReleaseComObject(privoRiaProp);
                            }
                            privoRiaProp = null;

                            privoRiaProp = userProperties.Find("CMSynchType", true);
                            if (privoRiaProp == null)
                                privoRiaProp = userProperties.Add("CMSynchType", Outlook.OlUserPropertyType.olText, true, Outlook.OlUserPropertyType.olText);
                            // "DELETE" makes later add and edit events on this item stop early in
                            // ProcessItem.
                            if (syncActionType == AppointmentSyncActionTypes.Delete)
                                privoRiaProp.Value = "DELETE";
                            else
                                privoRiaProp.Value = openMode == AppointmentItemWrapperCompose.OpenModes.Edit ? "Edit" : "New";
                            if (privoRiaProp != null)
                            {
                                Marshal.ReleaseComObject(privoRiaProp);
                            }
                            privoRiaProp = null;

                            // Skipped for deletes, which leaves privoRiaProp null at the release
                            // below. The stored date is compared as text and rewritten only when
                            // that text differs.
                            if (syncActionType != AppointmentSyncActionTypes.Delete)
                            {
                                privoRiaProp = userProperties.Find("CMSynchDate", true);
                                if (privoRiaProp == null)
                                    privoRiaProp = userProperties.Add("CMSynchDate", Outlook.OlUserPropertyType.olDateTime, true, Outlook.OlUserPropertyType.olDateTime);
                                if (privoRiaProp.Value != null)
                                {
                                    if (privoRiaProp.Value.ToString() != appt.LastModificationTime.ToString())
                                        privoRiaProp.Value = appt.LastModificationTime;
                                }
                                else
                                {
                                    privoRiaProp.Value = appt.LastModificationTime;
                                }
                            }
                            if (privoRiaProp != null)
                            {
                                Marshal.ReleaseComObject(privoRiaProp);
                            }
                            privoRiaProp = null;

                            // Unlike GetCMAppointment, which checks for olMeeting only, this
                            // writes CMSObjects for any meeting status other than olNonMeeting.
                            if (appt.MeetingStatus != Outlook.OlMeetingStatus.olNonMeeting && syncActionType != AppointmentSyncActionTypes.Delete)
                            {
                                privoRiaProp = userProperties.Find("CMSObjects", true);
                                if (privoRiaProp == null)
                                    privoRiaProp = userProperties.Add("CMSObjects", Outlook.OlUserPropertyType.olText, true, Outlook.OlUserPropertyType.olText);
                                if (privoRiaProp.Value.ToString() != sObjects)
                                    privoRiaProp.Value = sObjects;
                            }

                            // Saves the property changes. When this raises ItemChange, ProcessItem
                            // compares the item with the snapshot just written.
                            if (!appt.Saved)
                            {
                                //save
                                appt.Save();
                            }

                            if (privoRiaProp != null)
                            {
                                Marshal.ReleaseComObject(privoRiaProp);
                            }
                            privoRiaProp = null;
                        }
                        catch (System.Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                    else
                    {
                        Log.Warn("Appointment NOT synched");
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }

                userProperties = null;
                propertyAccessor = null;
            }
        }

        /// <summary>
        /// Shared by all instances. Every method here reports failures through this logger instead
        /// of throwing.
        /// </summary>
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.OutlookCalendarItemsEventsClass");

        ///  <summary> 
        /// Fires before moving an item from a folder.
        ///  </summary> 
        ///  <param name="item">MAPI item.</param>
        ///  <param name="moveTo">MAPI folder to which the item is being moved.</param>
        ///  <param name="sourceFolder">MAPI folder from which the item is being moved.</param>
        ///  <param name="e">ADXCancelEventArgs object.</param>
        public override void BeforeItemMove(Object item, Object moveTo, Object sourceFolder, AddinExpress.MSO.ADXCancelEventArgs e)
        {
            using (Log.VerboseCall())
            {
                // A move out of the folder, which Outlook also raises when an item is deleted, is
                // processed as a delete. The cancel argument is never set, so the move always goes
                // ahead.
                ProcessItem(item, ChangeTypes.Delete);
            }
        }

        ///  <summary>
        /// Fires after a new item has been added to the Items folder.
        ///  </summary> 
        ///  <param name="item">New item.</param>
        ///  <param name="sourceFolder">MAPI folder in which the item is added.</param>
        public override void ItemAdd(Object item, Object sourceFolder)
        {
            using (Log.VerboseCall())
            {
                // New items are processed as adds. ProcessItem alone decides whether an add
                // becomes a remote create.
                ProcessItem(item, ChangeTypes.Add);
            }
        }

        ///  <summary> 
        /// Fires when an attribute of the item has been changed.
        ///  </summary>  
        ///  <param name="item">MAPI item.</param>
        ///  <param name="sourceFolder">MAPI folder in which the item resides.</param>
        public override void ItemChange(Object item, Object sourceFolder)
        {
            using (Log.VerboseCall())
            {
                // Unlike the other handlers, this one catches and logs any exception that escapes
                // ProcessItem.
                try
                {
                    ProcessItem(item, ChangeTypes.Edit);
                    return;
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        ///  <summary> 
        /// Fires immediately before any change is made to a folder.
        ///  </summary> 
        ///  <param name="moveTo">MAPI folder to which the folder is being moved.</param>
        ///  <param name="sourceFolder">MAPI folder from which the item is being moved.</param>
        ///  <param name="e">ADXCancelEventArgs object.</param>
        public override void BeforeFolderMove(Object moveTo, Object sourceFolder, AddinExpress.MSO.ADXCancelEventArgs e)
        {
        }

        ///  <summary> 
        /// Fires when an item has been removed from the folder.
        ///  </summary> 
        ///  <param name="sourceFolder">MAPI folder from which the item is removed.</param>
        public override void ItemRemove(Object sourceFolder)
        {
        }
    }
}
