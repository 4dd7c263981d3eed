using TorneLin;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using TracerX;
using Excep = System.Exception;
using BindingList = System.ComponentModel.BindingList<TorneLin.CMEmail>;

namespace PrivoRia.Objects
{
   /// <summary>
   /// Pairs one master address with the other recipient strings of a message.
   /// </summary>
   internal class RecipientData
   {
      #region Properties

      internal CMEmailAddress Master { get; set; }
      internal List<string> Others { get; set; }

      #endregion Properties
   }

   /// <summary>
   /// Queues sent-mail data and EntryIDs and saves them through timers that run on the UI thread,
   /// so each save happens at most about once a minute.
   /// </summary>
   internal class EmailTrackingHelper
   {
      #region Fields

      private static readonly Logger Log = Logger.GetLogger("AddIn.EmailTrackingHelper");
      private readonly Stopwatch _stopWatchSaveEmail = new Stopwatch();

      private readonly Stopwatch _stopWatchSaveEntryId = new Stopwatch();

      private bool _hideNetworkErrorMessages;
      private Timer _timerSaveEntryId;

      private Timer _timerSaveEmail = new Timer();

      private int _exceptionDialogDisplayCount;

      #endregion Fields

      #region Constructors

      internal EmailTrackingHelper()
      {
         using (Log.DebugCall())
         {
            SfEmailFoldersFilePath = string.Empty;
            PreviousWatcherFilePath = "";
            PreviousWatcherDateTime = DateTime.MinValue;
            MailItemEntryIdsToBeSaved = new BindingList();
            FolderWrapperList = new List<FolderWrapper>();
            CmEmailsToBeSaved = new List<CMEmail>();
            // CreateControl forces a window handle now, on the constructing thread, so that
            // control can later marshal work back to that thread.
            ControlMainThread = new Control();

            MailItemEntryIdsToBeSaved.ListChanged += MailItemEntryIdsToBeSaved_ListChanged;
            ControlMainThread.CreateControl();

            // The email timer is configured here and started by AddToCmEmailsToBeSaved; its tick
            // handler stops and restarts it.
            _timerSaveEmail.Interval = 500;
            _timerSaveEmail.Tick += timerSaveEmail_Tick;

            Log.Info("EmailTrackingHelper instantiated");

            //Subscribe to CMConnect Error events
            CMWebRequest.Error += CMWebRequest_Error;
         }
      }

      #endregion Constructors

      #region Destructors

      ~EmailTrackingHelper()
      {
         using (Log.VerboseCall())
         {
         }
      }

      #endregion Destructors

      private void CMWebRequest_Error(object sender, CMWebServerEventArgs e)
      {
         using (Log.DebugCall())
         {
            //Set NetworkErrorsDetected
            NetworkErrorsDetected = true;
            Log.Debug(String.Format("Current errors: {0}", CMWebRequest.CMTrackingErrors.Count));
            OnError(e);
         }
      }

      #region Events

      internal event EventHandler<CMWebServerEventArgs> Error;

      #endregion Events

      #region Properties

      internal List<CMEmail> CmEmailsToBeSaved { get; set; }
      internal Control ControlMainThread { get; set; }
      internal int ExceptionDialogDisplayCount { get { return _exceptionDialogDisplayCount; } set { _exceptionDialogDisplayCount = value; } }
      internal List<FolderWrapper> FolderWrapperList { get; set; }

      public bool HideNetworkErrorMessages
      {
         get { return _hideNetworkErrorMessages; }
         set
         {
            _hideNetworkErrorMessages = value;
            Log.Info(String.Format("HideNetworkErrorMessages updated to {0}", value));
         }
      }

      internal BindingList MailItemEntryIdsToBeSaved { get; set; }
      internal bool NetworkErrorsDetected { get; set; }
      internal DateTime PreviousWatcherDateTime { get; set; }
      internal string PreviousWatcherFilePath { get; set; }

      internal string SfEmailFoldersFilePath { get; set; }

      internal CMTrackingErrors TrackingErrors { get { return CMWebRequest.CMTrackingErrors; } }

      #endregion Properties

      #region Methods

      /// <summary>
      /// Adds the email's EntryID and StoreID, with its session key, to the
      /// list of entry IDs waiting to be saved.
      /// </summary>
      /// <param name="entryIdItem"></param>
      /// <param name="entryIdStore"></param>
      /// <param name="emailSessionKey"></param>

      internal void AddToMailItemEntryIdsToBeSaved(string entryIdItem, string entryIdStore, string emailSessionKey)
      {
         using (Log.VerboseCall())
         {
            try
            {
               if (AddinModule.CurrentInstance.Settings == null || String.IsNullOrEmpty(AddinModule.CurrentInstance.Settings.EmailAddress) || AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active || String.IsNullOrEmpty(AddinModule.CurrentInstance.Cookie))
               {
                  Log.Warn("Inactive user/account; aborting...");
                  return;
               }

               // At most 10 entries are queued; anything beyond that is logged and dropped rather
               // than held in memory.
               if (MailItemEntryIdsToBeSaved.Count < 10)
               {
                  // EntryId holds the item EntryID and the store EntryID joined by "|", in that
                  // order.
                  CMEmail email = new CMEmail(AddinModule.CurrentInstance.OutlookProductName) { EmailSession = emailSessionKey, EntryId = entryIdItem + "|" + entryIdStore };
                  Log.DebugFormat("Adding new email; session key: {0}", emailSessionKey);
                  MailItemEntryIdsToBeSaved.Add(email);
               }
               else
               {
                  Log.ErrorFormat("EntryID list has exceeded max with {0} entries", MailItemEntryIdsToBeSaved.Count);
               }
            }
            catch (Excep excep2)
            {
               Log.Error(excep2);
            }
         }
      }

      /// <summary>
      /// Queues the record of a tracked email that is being sent and starts the save timer.
      /// </summary>
      internal void AddToCmEmailsToBeSaved(CMEmail email)
      {
         using (Log.VerboseCall())
         {
            try
            {
               CmEmailsToBeSaved.Add(email);
               Log.DebugFormat("Email '{0}' queued; session key: {1}; {2} in queue", email.EmailSubject, email.EmailSession, CmEmailsToBeSaved.Count);

               if (!_timerSaveEmail.Enabled)
               {
                  _timerSaveEmail.Start();
               }
            }
            catch (Excep excep)
            {
               Log.Error(excep);
            }
         }
      }

      /// <summary>
      /// Flushes both queues and waits for each save before CMConnectExit, so pending data is sent
      /// before the connector is shut down.
      /// </summary>
      internal void CleanUp()
      {
         using (Log.DebugCall())
         {
            try
            {
               //Make sure everything is saved to the database
               if (CmEmailsToBeSaved.Count > 0)
               {
                  SaveEmailListToDatabase(true);
               }

               if (MailItemEntryIdsToBeSaved.Count > 0)
               {
                  SaveMailItemEntryIdListToDatabase(true);
               }

               CMWebService.CMConnectExit();

               foreach (FolderWrapper folderWrapper in FolderWrapperList)
               {
                  folderWrapper.Clear();
               }

               FolderWrapperList.Clear();

               // The handler is removed before Clear; otherwise the Reset event would call the
               // handler, which uses the timer that is released below.
               MailItemEntryIdsToBeSaved.ListChanged -= MailItemEntryIdsToBeSaved_ListChanged;
               MailItemEntryIdsToBeSaved.Clear();

               if (_timerSaveEmail != null)
               {
                  _timerSaveEmail.Tick -= timerSaveEmail_Tick;
                  _timerSaveEmail = null;
               }

               if (_timerSaveEntryId != null)
               {
                  _timerSaveEntryId.Tick -= timerSaveEntryId_Tick;
                  _timerSaveEntryId = null;
               }

               ControlMainThread = null;
            }
            catch (Excep excep)
            {
               Log.Error(excep);
            }
         }
      }

      /// <summary>
      /// Deregisters all the Outlook folder events being watched by the
      /// add-in.
      /// </summary>
      internal void DeregisterOutlookFolderEvents()
      {
         using (Log.DebugCall())
         {
            try
            {
               if (_timerSaveEntryId != null)
               {
                  Log.Debug("Stopping timerSaveEntryId");
                  _timerSaveEntryId.Stop();
               }
               else
               {
                  Log.Warn("Unexpected - null timer");
               }

               if (FolderWrapperList == null)
               {
                  Log.Debug("No FolderWrapperList entries");
                  return;
               }

               Log.DebugFormat("Clearing {0} folder wrappers", FolderWrapperList.Count);

               foreach (FolderWrapper folderWrapper in FolderWrapperList)
               {
                  folderWrapper.Clear();
               }

               FolderWrapperList.Clear();
            }
            catch (Excep ex)
            {
               Log.Error(ex);
            }
         }
      }

      /// <summary>
      /// Raised for each add and for Clear. It starts the one-second EntryID timer only while that
      /// timer is idle, so many adds share one pending save.
      /// </summary>
      private void MailItemEntryIdsToBeSaved_ListChanged(object sender, ListChangedEventArgs e)
      {
         using (Log.VerboseCall())
         {
            try
            {
               if (AddinModule.CurrentInstance.Settings == null || AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active || String.IsNullOrEmpty(AddinModule.CurrentInstance.Cookie))
               {
                  Log.Warn("Inactive user/account; aborting...");
                  return;
               }

               Log.DebugFormat("MailItemEntryIdsToBeSaved.Count = {0}", MailItemEntryIdsToBeSaved?.Count);

               // Throws if RegisterOutlookFolderEvents has not yet created the timer; the catch
               // below logs that case.
               if (!_timerSaveEntryId.Enabled)
               {
                  if (MailItemEntryIdsToBeSaved?.Count > 0)
                  {
                     Log.Debug("Starting timerSaveEntryId");
                     _timerSaveEntryId.Interval = 1000;
                     _timerSaveEntryId.Start();
                  }
               }
            }
            catch (Excep excep)
            {
               Log.Error(excep);
            }
         }
      }

      private void OnError(CMWebServerEventArgs e)
      {
         // The sender is passed as null rather than this helper.
         Error?.Invoke(null, e);
      }

      /// <summary>
      /// Register Outlook folder events (Sent Items folder, subfolders,
      /// and BeforeItemMove events for all the subfolders)
      /// </summary>
      internal void RegisterOutlookFolderEvents()
      {
         using (Log.DebugCall())
         {
            try
            {
               // The timer is created once and reused, since the method can be called again after
               // DeregisterOutlookFolderEvents.
               if (_timerSaveEntryId == null)
               {
                  Log.Debug("Starting timerSaveEntryId");
                  _timerSaveEntryId = new Timer();
                  _timerSaveEntryId.Tick += timerSaveEntryId_Tick;
                  _timerSaveEntryId.Interval = 1000;
               }
               else
               {
                  Log.Warn("Unexpected but okay - timer already initialized");
               }

               // The list is cleared without calling Clear on each wrapper; the wrappers are only
               // released in DeregisterOutlookFolderEvents or CleanUp.
               FolderWrapperList.Clear();

               Folder sentFolder = null;
               sentFolder = (Folder)AddinModule.CurrentInstance.OutlookApp.Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail);

               if (sentFolder != null)
               {
                  Log.DebugFormat("Creating FolderWrapper for Sent Items folder '{0}'; adding to {1} FolderWrappers", sentFolder.Name, FolderWrapperList.Count);
                  FolderWrapper folderWrapper = new FolderWrapper(sentFolder);
                  FolderWrapperList.Add(folderWrapper);
                  // The Sent Items folder and store IDs are stored in Settings so they are kept
                  // after this call.
                  AddinModule.CurrentInstance.Settings.RootSentFolderEntryId = sentFolder.EntryID;
                  AddinModule.CurrentInstance.Settings.RootSentFolderStoreId = sentFolder.StoreID;
                  AddinModule.CurrentInstance.Settings.Save();
               }
            }
            catch (Excep excep)
            {
               Log.Error("EmailTrackingHelper.RegisterOutlookFolderEvents", excep);
            }
         }
      }

      /// <summary>
      /// Saves to database the list of CMEmail objects that hold the data
      /// associated with sent emails; fields we don't save include EntryID
      /// and StoreID, which are saved in a separate step (see notes below).
      /// </summary>
      private void SaveEmailListToDatabase(bool waitUntilTaskComplete)
      {
         using (Log.VerboseCall())
         {
            try
            {
               //Bug fix Sep 10 2014: This should fix the null error message we were getting yesterday; see Bugsnag
               if (AddinModule.CurrentInstance.Settings == null || String.IsNullOrEmpty(AddinModule.CurrentInstance.Settings.EmailAddress) || AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active || String.IsNullOrEmpty(AddinModule.CurrentInstance.Cookie))
               {
                  Log.ErrorFormat("User/account inactive; clearing {0} emails", CmEmailsToBeSaved.Count);
                  CmEmailsToBeSaved.Clear();
                  return;
               }

               // create an array from the list so that items can be removed from the list while the array is being iterated
               CMEmail[] cmEmailsToBeSavedArray = new CMEmail[CmEmailsToBeSaved.Count];
               // The queue is copied and then emptied, so emails queued during the save go into a
               // fresh list. Failed emails are added back from the worker thread into that same
               // List, which is not thread-safe.
               CmEmailsToBeSaved.CopyTo(cmEmailsToBeSavedArray);
               CmEmailsToBeSaved.Clear();

               Log.DebugFormat("Saving {0} emails to database", cmEmailsToBeSavedArray.Length);

               var cmEmailsToBeSavedTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                   foreach (CMEmail email in cmEmailsToBeSavedArray)
                   {
                      Log.VerboseFormat("Subject: '{0}'; Saved: {1}; EmailSession: {2}; SaveAttemptCount: {3}", email.EmailSubject, email.Saved, email.EmailSession, email.SaveAttemptCount);
                      // Q: Unsent items get sent to the database more than once! Why?
                      // A: We could save the items multiple times if they get added/saved
                      // to multiple subfolders of the Sent Items folder (because a
                      // BeforeItemMove event may only be associated with Sent folders
                      // that have subfolders) = saving the same email to the database
                      // more than once.  To solve this would require detecting whether
                      // the sent item is already (or being) saved to the database,
                      // which we can do through the use of the EntryID and StoreID.

                      if (!email.Saved && email.SaveAttemptCount < 3)
                      {
                         email.SaveAll();
                      }

                      if (!email.Saved && email.SaveAttemptCount < 3)
                      {
                         CmEmailsToBeSaved.Add(email);
                      }
                   }
                });

               //Wait for the task to complete (up to a minute) before continuing so we don't lose any email data
               if (waitUntilTaskComplete)
                  cmEmailsToBeSavedTask.Wait(60000);
            }
            catch (Excep excep)
            {
               Log.Error(excep);
            }
         }
      }

      /// <summary>
      /// This saves the Email entryids to the mail server, which allows us to delete
      /// sent emails that get edited/saved whenever a recipient updates his or her
      /// personal info.
      /// </summary>
      private void SaveMailItemEntryIdListToDatabase(bool waitUntilTaskComplete)
      {
         using (Log.VerboseCall())
         {
            try
            {
               //Bug fix Sep 10 2014: This should fix the null error message we were getting yesterday; see Bugsnag
               if (AddinModule.CurrentInstance.Settings == null || String.IsNullOrEmpty(AddinModule.CurrentInstance.Settings.EmailAddress) || AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active || String.IsNullOrEmpty(AddinModule.CurrentInstance.Cookie))
               {
                  Log.ErrorFormat("User/account inactive; clearing {0} emails", MailItemEntryIdsToBeSaved.Count);
                  MailItemEntryIdsToBeSaved.Clear();
                  return;
               }

               if (MailItemEntryIdsToBeSaved.Count > 0)
               {
                  // create an array from the list so that items can be removed from the list while the array is being iterated
                  CMEmail[] mailItemEntryIdsToBeSavedArray = new CMEmail[MailItemEntryIdsToBeSaved.Count];
                  MailItemEntryIdsToBeSaved.CopyTo(mailItemEntryIdsToBeSavedArray, 0);
                  MailItemEntryIdsToBeSaved.Clear();

                  List<string> savedEmailSessionKeyList = new List<string>();

                  Log.DebugFormat("Saving {0} email IDs to database", mailItemEntryIdsToBeSavedArray.Length);

                  // save all EntryIDs, which were stored in an array list ( this saves them to
                  // the MailServer DB, and associates the SQL with a GUID (email session key);
                  // when an email is actually saved to the PrivoRia database
                  // (in Email_get_track_by_id) the email session
                  // key is mapped to an EntryID

                  for (int i = mailItemEntryIdsToBeSavedArray.Length - 1; i >= 0; i--)
                  {
                     string entryId = mailItemEntryIdsToBeSavedArray[i].EntryId;
                     string emailSession = mailItemEntryIdsToBeSavedArray[i].EmailSession;
                     //Bug fix Oct 12 2014: Only save the email if it isn't already in the list
                     if (!savedEmailSessionKeyList.Contains(emailSession))
                     {
                        Log.DebugFormat("Saving email: Session key: {0}, EntryID: {1}", emailSession, entryId);
                        var mailItemEntryIdsTask = System.Threading.Tasks.Task.Factory.StartNew(() =>
                       {
                          try
                          {
                             var emailToSaveEntryID = new CMEmail(AddinModule.CurrentInstance.OutlookProductName);
                             emailToSaveEntryID.Cookie = AddinModule.CurrentInstance.Cookie;
                             emailToSaveEntryID.EmailSession = emailSession;
                             emailToSaveEntryID.EntryId = entryId;
                             emailToSaveEntryID.SaveEntryId();
                             // The key is recorded only after SaveEntryId returns. Without
                             // waiting, tasks run at the same time, so duplicates are caught only
                             // if an earlier save has already finished.
                             savedEmailSessionKeyList.Add(emailSession);
                          }
                          catch (Excep excep2)
                          {
                             Log.Error(excep2);
                          }
                       });

                        //Wait for the task to complete (up to a minute) before continuing so we don't lose any email data
                        if (waitUntilTaskComplete)
                           mailItemEntryIdsTask.Wait(60000);
                     }
                     else
                     {
                        Log.DebugFormat("Email already in list: Session key: {0}, EntryID: {1}", emailSession, entryId);
                     }
                  }
               }
               else
                  Log.Debug("No EntryIDs to save");
            }
            catch (Excep excep)
            {
               Log.Error(excep);
            }
         }
      }

      /// <summary>
      /// Saves run at most once every 60 seconds. An elapsed value of 0 means the stopwatch has
      /// never started, so the first tick saves at once.
      /// </summary>
      private void timerSaveEmail_Tick(object sender, EventArgs e)
      {
         using (Log.VerboseCall())
         {
            try
            {
               // The field is readonly and set when declared, so this null check cannot be true.
               if (_stopWatchSaveEmail == null)
               {
                  Log.Warn("Unexpected - stopWatchSaveEmail is null");
               }

               _timerSaveEmail.Stop();

               if ((_stopWatchSaveEmail.ElapsedMilliseconds >= 60000) || (_stopWatchSaveEmail.ElapsedMilliseconds == 0))
               {
                  Log.Verbose("Restarting stopWatchSaveEmail");
                  _stopWatchSaveEmail.Restart();

                  SaveEmailListToDatabase(false);
               }
               else if (_timerSaveEmail == null)
               {
                  Log.Warn("Unexpected - timerSaveEmail is null");
               }
               else
               {
                  // Waits until 65 seconds after the last save. Example: 20,000 ms elapsed gives a
                  // 45,000 ms interval; a result of zero or less becomes 5,000 ms.
                  int elapsed = 65000 - Convert.ToInt32(_stopWatchSaveEmail.ElapsedMilliseconds);
                  elapsed = elapsed <= 0 ? 5000 : elapsed;
                  _timerSaveEmail.Interval = elapsed;

                  Log.VerboseFormat("Starting timerSaveEmail; interval = {0}", elapsed);
                  _timerSaveEmail.Start();
               }
            }
            catch (Excep excep)
            {
               Log.Error(excep);
            }
         }
      }

      private void timerSaveEntryId_Tick(object sender, EventArgs e)
      {
         using (Log.VerboseCall())
         {
            try
            {
               _timerSaveEntryId.Stop();

               // In this branch the timer is left stopped; the next ListChanged starts it again.
               // Entries queued while the timer is stopped trigger an immediate save once 60
               // seconds have passed.
               if ((_stopWatchSaveEntryId.ElapsedMilliseconds >= 60000) || (_stopWatchSaveEntryId.ElapsedMilliseconds == 0))
               {
                  Log.Verbose("Restarting stopWatchSaveEntryId");
                  _stopWatchSaveEntryId.Restart();
                  SaveMailItemEntryIdListToDatabase(false);
               }
               else
               {
                  // Example: 59,000 ms since the last save gives a 6,000 ms wait, so the next save
                  // comes 65 seconds after the previous one.
                  int elapsed = 65000 - Convert.ToInt32(_stopWatchSaveEntryId.ElapsedMilliseconds);
                  elapsed = elapsed <= 0 ? 5000 : elapsed;
                  _timerSaveEntryId.Interval = elapsed;

                  Log.VerboseFormat("Starting timerSaveEntryId; interval = {0}", elapsed);
                  _timerSaveEntryId.Start();
               }
            }
            catch (Excep excep)
            {
               Log.Error(excep);
            }
         }
      }

      #endregion Methods
   }
}
