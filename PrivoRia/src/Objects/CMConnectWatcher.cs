using System;
using System.IO;
using TracerX;

namespace PrivoRia.Objects
{
   /// <summary>
   /// Class to search for CMConnect's response from PrivoRia
   /// </summary>
   internal class CMConnectWatcher
   {
      #region Fields

      private static readonly Logger Log = Logger.GetLogger("AddIn.CMConnectWatcher");

      #endregion Fields

      #region Constructors

      /// <summary>
      /// PreviousWatcherDateTime starts at MinValue so the first error file is never treated as a
      /// duplicate within the two-second window.
      /// </summary>
      internal CMConnectWatcher()
      {
         using (Log.VerboseCall())
         {
            PreviousWatcherDateTime = DateTime.MinValue;
            Watcher = new FileSystemWatcher();
         }
      }

      #endregion Constructors

      #region Destructors

      /// <summary>
      /// Only unhooks the Changed handler; the Created handler added in StartWatching stays
      /// attached and the watcher is not disposed here.
      /// </summary>
      ~CMConnectWatcher()
      {
         using (Log.VerboseCall("Watcher"))
         {
            if (Watcher != null)
            {
               Watcher.Changed -= watcher_Changed;
            }
            else
            {
               Log.Warn("Null watcher");
            }
         }
      }

      #endregion Destructors

      #region Properties

      internal TimeSpan DeferNetworkErrorWarningTimeInterval { get; set; }
      internal bool DeferNetworkErrorWarnings { get; set; }
      internal bool DisableNetworkErrorWarnings { get; set; }
      internal DateTime LastNetworkErrorDetectedTime { get; set; }
      internal bool NetworkErrorsDetected { get; set; }
      internal string PreviousWatcherFilePath { get; set; }
      internal DateTime PreviousWatcherDateTime { get; set; }
      internal FileSystemWatcher Watcher { get; set; }

      #endregion Properties

      #region Methods

      // Event handler
      private void watcher_Changed(object sender, FileSystemEventArgs e)
      {
         using (Log.VerboseCall())
         {
            try
            {
               Log.VerboseFormat("Checking file '{0}'; current CM account status: {1}; previous file: {2}; previous watch time: {3}", e.FullPath, AddinModule.CurrentInstance.AccountStatus, PreviousWatcherFilePath, PreviousWatcherDateTime.ToShortTimeString());

               // The file can vanish between the event and this check, because ESK_ files are
               // deleted once read and the watcher raises both Created and Changed for one write.
               if (File.Exists(e.FullPath) && e.Name.EndsWith(".txt"))
               {
                  // CMConnectLastError.txt indicates a network/web error. It gets deleted upon every successful data transmission.
                  // Any web or internet error returns a 0 (or negative) status code, so we can track failed data logging attempts.

                  // ignore network/web errors if user is disconnecting their PrivoRia account
                  if (e.Name == "CMConnectLastError.txt" && AddinModule.CurrentInstance.AccountStatus != TorneLin.CMAccountStatus.InActive)
                  {
                     // Error files seen within two seconds of the last one handled are ignored.
                     // Example: last handled at 12:00:00, an event at 12:00:01 is skipped, one at
                     // 12:00:03 is processed.
                     if (PreviousWatcherDateTime.AddSeconds(2).CompareTo(DateTime.Now) >= 0)
                     {
                        Log.VerboseFormat("Concurrent processing of file - leaving");
                     }
                     else
                     {
                        // The timestamp is set before the file is read, so a second event for the
                        // same write arriving during the read still falls inside the two-second
                        // window.
                        PreviousWatcherDateTime = DateTime.Now;

                        // Check for 'Session rejected by server' exception
                        // E.g. DateTime Date: 7/2/2015 12:11:57 PM,  ERROR - WorkerMainLoop: Exception rethrown: PrivoRia.PrivoRiaWebserverException: CheckResponse error: Session rejected by server
                        try
                        {
                           using (var sr = new System.IO.StreamReader(e.FullPath))
                           {
                              var lastLogItem = sr.ReadToEnd();

                              // ignore this exception
                              if (lastLogItem.Contains("Session rejected"))
                              {
                                 Log.Warn("Session rejected by server - ignoring ");
                                 // A rejected session is not treated as a network error, so
                                 // NetworkErrorsDetected is left unchanged.
                                 return;
                              }
                           }
                        }
                        catch (Exception warn)
                        {
                           Log.Error(warn);
                        }

                        // Reached even when reading the error file failed, so an unreadable error
                        // file still counts as a network error.
                        NetworkErrorsDetected = true;
                        LastNetworkErrorDetectedTime = DateTime.Now;
                        Log.Error("Network/web error detected!");

                        // We can't display the form warning from here because this method is in a worker (non-ADXOutlookAddIn) thread.
                        // Instead the work must be given back to the main thread.
                     }
                  }
                  // all other CMConnect files contain response codes
                  else
                  {
                     // trap the (we think) rare event of two 'new' files in the incoming folder (like when a batch arrives); if this method
                     // is called twice for the same file, we could intermittently open a stale version of PreviousWatcherFilePath. 
                     if (PreviousWatcherFilePath == e.FullPath)
                     {
                        Log.VerboseFormat("Still processing file - leaving");
                     }
                     else
                     {
                        PreviousWatcherFilePath = e.FullPath;

                        // Outlook Redirector (v2) produces files with the 'ESK_' prefix that contain JSON data
                        if (e.Name.StartsWith("ESK_"))
                        {
                           // A successful ESK_ reply shows the connector reached the server, so
                           // any earlier network error state is cleared here.
                           if (NetworkErrorsDetected)
                           {
                              Log.Debug("Network connection restored!");
                              NetworkErrorsDetected = false;
                              LastNetworkErrorDetectedTime = DateTime.MinValue;
                           }

                           var json = File.ReadAllText(e.FullPath);
                           var emailsession = TorneLin.JSONObjects.EmailSession.ConvertJsonToEmailSession(json);
                           // check that session key is in fact a key (and not returned error code)
                           if (emailsession != null && emailsession.user_email.Equals(AddinModule.CurrentInstance.Settings.EmailAddress, StringComparison.CurrentCultureIgnoreCase) && emailsession.session.Length == 36 && !AddinModule.CurrentInstance.newEmailSessionKeys.Contains(emailsession.session))
                           {
                              AddinModule.CurrentInstance.newEmailSessionKeys.Add(emailsession.session);
                              Log.InfoFormat("Retrieved email session key '{0}' ({1} in list)", emailsession.session, AddinModule.CurrentInstance.newEmailSessionKeys.Count);
                           }
                           else
                           {
                              // If ConvertJsonToEmailSession returned null, this dereference
                              // throws and control goes to the outer catch, which keeps the
                              // file for a later change event.
                              if (!emailsession.user_email.Equals(AddinModule.CurrentInstance.Settings.EmailAddress, StringComparison.CurrentCultureIgnoreCase))
                              {
                                 Log.ErrorFormat("PrivoRia email address does not match Outlook email address (CMEmail = {0}, OLEmail = {1})", emailsession.user_email, AddinModule.CurrentInstance.Settings.EmailAddress);
                              }
                              else if (AddinModule.CurrentInstance.newEmailSessionKeys.Contains(emailsession.session))
                                 Log.VerboseFormat("Email session already in list: {0}", json);
                              else
                                 Log.ErrorFormat("Email session not valid: {0}", json);
                           }
                           // The file is deleted whether or not the key was accepted, so each
                           // reply is consumed once. Non-ESK_ files are left in place.
                           File.Delete(e.FullPath);
                        }
                     }
                  }
               }
               else
                  Log.WarnFormat("File not found: {0}", e.FullPath);
            }
            catch (Exception error)
            {
               Log.Error(error);
               // A reply may still be being written; clearing the path lets the next change
               // event for it read the file again.
               PreviousWatcherFilePath = null;
               if (e.Name.StartsWith("ESK_"))
                  return;
               try
               {
                  // After any other failure the file is deleted as well, so a bad file cannot trigger
                  // the same error on every later change event.
                  File.Delete(e.FullPath);
               }
               catch (Exception error2)
               {
                  Log.Error(error2);
               }
            }
         }
      }

      // Deletes leftover response files that were not processed while the watcher was off
      private void CleanUpMissedFiles(string folderPath)
      {
         using (Log.VerboseCall())
         {
            try
            {
               if (Directory.Exists(folderPath))
               {
                  string[] files = Directory.GetFiles(folderPath, "*.txt", SearchOption.TopDirectoryOnly);
                  if (files.Length != 0)
                  {
                     Log.DebugFormat("Deleting {1} files in '{0}'", folderPath, files.Length);
                     foreach (string filePath in files)
                     {
                        string fileName = Path.GetFileName(filePath);
                        // Only ESK_ and SF_ replies are deleted; CMConnectLastError.txt and any
                        // other .txt files in the folder are kept.
                        if (fileName.StartsWith("ESK_") || fileName.StartsWith("SF_"))
                        {
                           try
                           {
                              File.Delete(filePath);
                              Log.VerboseFormat("File '{0}' deleted", fileName);
                           }
                           catch (Exception error)
                           {
                              Log.Error(error);
                           }
                        }
                        else
                           Log.VerboseFormat("Ignoring file '{0}'", fileName);
                     }
                  }
                  else
                     Log.VerboseFormat("No files found in '{0}'", folderPath);
               }
               else
                  Log.ErrorFormat("Directory '{0}' does not exist!", folderPath);
            }
            catch (Exception error)
            {
               Log.Error(error);
            }
         }
      }

      internal void StartWatching()
      {
         using (Log.VerboseCall())
         {
            try
            {
               string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
               // LastIndexOf is compared with Length, which it can never equal, so "\\PrivoRia\\"
               // is always appended.
               path += !path.LastIndexOf("\\").Equals(path.Length) ? "\\PrivoRia\\" : "PrivoRia\\";

               // Stale replies are removed before events are enabled, so keys left from an earlier
               // run are never queued.
               CleanUpMissedFiles(path);

               Watcher.Path = path;
               // Events fire on attribute and last-write changes only; Created is also hooked so
               // new reply files are caught.
               Watcher.NotifyFilter = NotifyFilters.Attributes | NotifyFilters.LastWrite;
               Watcher.Filter = "*.txt";
               // Handlers are added on every call, so calling StartWatching twice would run each
               // event twice.
               Watcher.Changed += watcher_Changed;
               Watcher.Created += watcher_Changed;
               Watcher.EnableRaisingEvents = true;

               Log.InfoFormat("Watching path '{0}'", path);
            }
            catch (Exception error)
            {
               Log.Error(error);
            }
         }
      }

      #endregion Methods
   }
}
