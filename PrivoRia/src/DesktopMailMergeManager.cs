/*
 * Runs desktop mail merge inside Outlook: it creates merge template items, sends one personalised
 * preview copy to the current user, builds the full set of merged emails, hands them to a
 * background EmailSender and reports the outcome to the server. Work is split across private
 * window messages that AddinModule.SendMessage delivers back to AddinModule_OnSendMessage. The
 * constructor's WM_DesktopMailMergeManagerCreated sets up MailMergeFolder, and the preview and
 * send paths send WM_StartMailSender once MailMergeSender has created items. Two tables link these
 * steps: outboxes maps a start counter to a delivery folder entry ID, and MailMergeSenders maps a
 * sender ID to its MailMergeSender until the EmailSender's Completed or Failed handler reports it
 * and removes it. COM objects obtained along the way are released explicitly with
 * Marshal.ReleaseComObject.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.Office.Interop.Outlook;
using Outlook = Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
using AddinExpress.OL;
using Redemption;
using PrivoRia;
using PrivoRia.Objects;
using System.IO;
using TracerX;
using RenvaZo.Objects;
using DevExpress.XtraSplashScreen;
using System.Linq;
using PrivoRia.Forms;
using TorneLin;
using RenvaZo;
using PrivoRia.Objects.Tasks;

namespace PrivoRia
{
    /// <summary>
    /// Manages interaction with desktop mail merge
    /// </summary>
    class DesktopMailMergeManager
    {
        /// <summary>
        /// Host module that supplies the Outlook application, the Redemption session, settings and
        /// the SendMessage channel; it is assigned once, in the constructor.
        /// </summary>
        private AddinModule addinModule;

        /// <summary>
        /// Name of the text user property that MAILMERGE_Start stamps with a new GUID on each
        /// template when version is not 2; INITIALIZATION_CreateUserPropertiesInFolder registers
        /// the same name on folders.
        /// </summary>
        internal const string CMDMM_ID = "CmDmmId";
        /// <summary>
        /// Counterpart of CMDMM_ID, used instead when MAILMERGE_Start is called with version 2, and
        /// registered on folders alongside it.
        /// </summary>
        internal const string CMDMM_ID2 = "CmDmmId2";
        internal const string CMDMMResultItem = "CM-DMMResultItem";

        #region MailMergeFolder
        /// <summary>
        /// Folder for PrivoRia mail merge items
        /// </summary>	
        public Outlook.MAPIFolder MailMergeFolder { get; private set; }
        #endregion

        /// <summary>
        /// Shared TracerX logger; DebugCall and VerboseCall scopes wrap most methods, so entry and
        /// exit show up in the log.
        /// </summary>
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("DesktopMailMergeManager");

        /// <summary>
        /// A key is DesktopMailMergeManager.mailMergeSenderID, the value is MailMergeSender
        /// </summary>
        private Dictionary<int, MailMergeSender> MailMergeSenders;

        #region Window messages to this module
        /// <summary>
        /// start of user messages when sending messages to this addin module
        /// </summary>
        public const int WM_USER = 0x400;
        
        /// <summary>
        /// sent to this module by AddinModule after this module instantiated
        /// </summary>
        public const int WM_DesktopMailMergeManagerCreated = WM_USER + 112;

        /// <summary>
        /// sent to this module by AddinModule to attempt to start a MailMergeSender
        /// </summary>
        public const int WM_StartMailSender = WM_DesktopMailMergeManagerCreated + 1;

        /// <summary>
        /// sent to this module by AddinModule
        /// </summary>
        public const int WM_GetWordEditorAttempt = WM_DesktopMailMergeManagerCreated + 2;

        /// <summary>
        /// sent to this module by AddinModule
        /// </summary>
        public const int WM_StartSendAndReceive = WM_DesktopMailMergeManagerCreated + 3;

        /// <summary>
        /// Handled by closing the active inspector's mail with a save when its EntryID equals
        /// ItemToClose. With WM_USER at 0x400 (1024), this block of messages runs from 1136 for
        /// WM_DesktopMailMergeManagerCreated up to 1140 for this one.
        /// </summary>
        public const int WM_CloseMailItem = WM_DesktopMailMergeManagerCreated + 4;
        #endregion

        #region EmailSenders
        /// <summary>
        /// Static, so it is shared by all instances. It is incremented each time a preview or send
        /// yields a delivery folder, and the new value keys that folder in outboxes and travels as
        /// the lParam of WM_StartMailSender; for example, two sends in a row use keys 1 and 2.
        /// </summary>
        private static int mailSenderStartCounter = 0;

        /// <summary>
        /// Holds every EmailSender that reached NotStarted and was handed to TaskManager. Entries are
        /// never removed here.
        /// </summary>
        private List<EmailSender> EmailSenders;

        /// <summary>
        /// Starting it right away doesn't work because GetDefaultFolder(OlDefaultFolders.olFolderOutbox) does not return an object so there is no
        /// objOutboxFolder.Folders and no place to put "RenvaZoFolder".
        /// It looks like starting upon 2xWM_USER works ok. Probably because at this step PrivoRiaFolder already exists
        /// </summary>
        private bool letEmailSenderRun;

        /// <summary>
        /// Wraps letEmailSenderRun; only code in this assembly can change it.
        /// </summary>
        public bool LetEmailSenderRun
        {
            get
            {
                return letEmailSenderRun;
            }
            internal set
            {
                letEmailSenderRun = value;
                if(value)
                    MessageBox.Show("!");
            }
        }
        #endregion

        /// <summary>
        /// Holds the template being sent only while MailMergeSender.CreateEmails runs in
        /// CREATE_AND_SEND_Emails, and is reset to null right after that call.
        /// </summary>
        DesktopMailMergeTemplateWrapper currentTemplateWrapper;

        /// <summary>
        /// EntryID of the mail that WM_CloseMailItem should close; when it is null or empty, that
        /// message does nothing.
        /// </summary>
        internal String ItemToClose;

        #region DesktopMailMergeManager()
        /// <summary>
        /// Subscribes to AddinModule messages before sending WM_DesktopMailMergeManagerCreated, so
        /// this instance's handler is in place to receive it. The handling of that message sets up
        /// MailMergeFolder and does not touch the two collections created after it.
        /// </summary>
        public DesktopMailMergeManager(AddinModule addinModule)
        {   
            using (Log.DebugCall())
            {
                this.addinModule = addinModule;
                this.addinModule.OnSendMessage += AddinModule_OnSendMessage;
                // The Quit handler below only opens and closes a debug log scope.
                addinModule.adxOutlookEvents.Quit += new EventHandler(AdxOutlookEvents_Quit);

                Log.Verbose("Sending WM_DesktopMailMergeManagerCreated");
                addinModule.SendMessage(WM_DesktopMailMergeManagerCreated);

                EmailSenders = new List<EmailSender>();
                this.MailMergeSenders = new Dictionary<int, MailMergeSender>();
            }
        }
        #endregion

        #region Quit
        private void AdxOutlookEvents_Quit(object sender, EventArgs e)
        {
            using (Log.DebugCall())
            {
            }
        }
        #endregion

        #region INITIALIZATION_CreateUserPropertiesInFolder
        /// <summary>
        /// Makes sure the folder defines both CMDMM_ID and CMDMM_ID2 as text user properties. Each
        /// one is looked up first and added only when missing, so repeated calls do not duplicate
        /// them. A null folder throws ArgumentNullException; any COM failure after that is logged
        /// as a warning and swallowed, so callers continue even if the properties could not be
        /// added.
        /// </summary>
        private void INITIALIZATION_CreateUserPropertiesInFolder(Outlook.MAPIFolder olFolder)
        {
            using (Log.DebugCall())
            {
                if (olFolder == null)
                    throw new ArgumentNullException("olFolder");
                
                Outlook.UserDefinedProperties olUserDefinedProperties = null;
                Outlook.UserDefinedProperty olUserDefinedProperty = null;
                try
                {
                    olUserDefinedProperties = olFolder.UserDefinedProperties;
                    olUserDefinedProperty = olUserDefinedProperties.Find(CMDMM_ID);
                    if (olUserDefinedProperty == null)
                    {
                        olUserDefinedProperty = olUserDefinedProperties.Add(CMDMM_ID, Outlook.OlUserPropertyType.olText);
                    }
                    if (olUserDefinedProperty == null)
                    {
                        Log.FatalFormat("Can't add CMDMM_ID UserDefinedProperty to folder {0}", olFolder);
                    }
                    // The first property object is released before the variable is reused for the
                    // second lookup; the second one is released after the try block, which also
                    // runs when an exception was caught.
                    if (olUserDefinedProperty != null)
                    {
                        Marshal.ReleaseComObject(olUserDefinedProperty);
                    }
                    olUserDefinedProperty = null;

                    olUserDefinedProperty = olUserDefinedProperties.Find(CMDMM_ID2);
                    if (olUserDefinedProperty == null)
                    {
                        olUserDefinedProperty = olUserDefinedProperties.Add(CMDMM_ID2, Outlook.OlUserPropertyType.olText);
                    }
                    if (olUserDefinedProperty == null)
                    {
                        Log.FatalFormat("Can't add CMDMM_ID2 UserDefinedProperty to folder {0}", olFolder);
                    }
                }
                catch (Exception ex)
                {
                    Log.WarnFormat("Exception while adding UserDefinedProperties to folder {0} : {1}", olFolder, ex);
                }
                // These releases sit outside the try/catch, so they run on both the success path
                // and the logged-failure path.
                if (olUserDefinedProperties != null)
                {
                    Marshal.ReleaseComObject(olUserDefinedProperties);
                }
                olUserDefinedProperties = null;

                if (olUserDefinedProperty != null)
                {
                    Marshal.ReleaseComObject(olUserDefinedProperty);
                }
                olUserDefinedProperty = null;
            }
        }
        #endregion

        #region AddinModule_OnSendMessage // вызов из AddinModule-центрального модуля надстройки
        /// <summary>
        /// process methods called from AddinModule
        /// </summary>		
        private void AddinModule_OnSendMessage(object sender, ADXSendMessageEventArgs e)
        {
            // The outer try keeps any exception, including one from the logging scope, from
            // leaving the ADX message callback; such an exception is only logged.
            try
            {
                using (Log.DebugCall())
                {
                    string fname = "(not set)";
                    bool dispatch = false;

                    // This first pass only recognises the five manager messages and records a name
                    // for logging; any other message, such as one meant for another module,
                    // returns without doing any work.
                    if (e.Message == WM_CloseMailItem)
                    {
                        fname = "WM_CloseMailItem";
                        dispatch = true;
                    }

                    if (e.Message == WM_StartSendAndReceive)
                    {
                        fname = "WM_StartSendAndReceive";
                        dispatch = true;
                    }

                    if (e.Message == WM_StartMailSender)
                    {
                        fname = "WM_StartMailSender";
                        dispatch = true;
                    }

                    if (e.Message == WM_DesktopMailMergeManagerCreated)
                    {
                        fname = "WM_DesktopMailMergeManagerCreated";
                        dispatch = true;
                    }

                    if (e.Message == WM_GetWordEditorAttempt)
                    {
                        fname = "WM_GetWordEditorAttempt";
                        dispatch = true;
                    }

                    if (!dispatch)
                        return;

                    Log.Debug(fname);

                    // Each recognised message runs its own block below. A failure in any block is
                    // logged with the message name; for WM_StartMailSender it is also shown to the
                    // user and reported to the server.
                    try
                    {
                        if (e.Message == WM_CloseMailItem)
                        {
                            Log.Debug(fname + " start");
                            
                            if (string.IsNullOrEmpty(ItemToClose))
                                return;

                            // Only the mail open in the active inspector is considered. It is
                            // closed with olSave only when its EntryID matches ItemToClose, and
                            // non-mail items are just logged.
                            Outlook.Inspector objCurrent = addinModule.OutlookApp.ActiveInspector();
                            if (objCurrent != null)
                            {                                
                                object oCurItem = objCurrent.CurrentItem;

                                if (oCurItem != null)
                                {
                                    _MailItem oCurMail = oCurItem as MailItem;

                                    if (oCurMail != null)
                                    {
                                        if (oCurMail.EntryID == ItemToClose)
                                        {
                                            Log.Debug("before save");
                                            oCurMail.Close(OlInspectorClose.olSave);
                                            Log.Debug("after save");
                                        }
                                    } else
                                    {
                                        Log.Debug("mail is null");
                                    }

                                    // The current item and the inspector are released whether or
                                    // not they matched.
                                    Marshal.ReleaseComObject(oCurItem);
                                    oCurItem = null;
                                } else
                                {
                                    Log.Debug("item is null");
                                }

                                Marshal.ReleaseComObject(objCurrent);
                                objCurrent = null;
                            } else
                            {
                                Log.Debug("inspector is null");
                            }
                        }

                        if (e.Message == WM_StartSendAndReceive)
                        {
                            Log.Debug(fname + " start");
                            // Starts as allowed, so hosts with HostMajorVersion 12 or lower, and
                            // cases with no active explorer, always run send/receive.
                            bool bIsSendRecieveAllowed = true;

                            Outlook.Explorer objExpl = addinModule.OutlookApp.ActiveExplorer();
                            if (objExpl != null)
                            {
                                // On newer hosts the pressed state of the built-in
                                // DisableAutoSendReceive ribbon control is read; if that control
                                // is pressed, SendAndReceive is skipped.
                                if (addinModule.HostMajorVersion > 12)
                                {
                                    Log.Debug("getting isSendRecieveAllowed");
                                    Microsoft.Office.Core.CommandBars objCmdBars = objExpl.CommandBars;
                                    bIsSendRecieveAllowed = !objCmdBars.GetPressedMso("DisableAutoSendReceive");
                                    Marshal.ReleaseComObject(objCmdBars);
                                    Log.Debug($"isSendRecieveAllowed={bIsSendRecieveAllowed}");
                                }

                                Log.Verbose("Calling ReleaseComObject on Explorer");
                                Marshal.ReleaseComObject(objExpl);
                                objExpl = null;
                            }
                            Outlook.NameSpace myNamespace = addinModule.OutlookApp.Session;

                            if (bIsSendRecieveAllowed)
                            {
                                Log.Debug("before SendAndReceive");
                                // Passing false asks Outlook not to show the send/receive progress
                                // dialog.
                                myNamespace.SendAndReceive(false);
                                Log.Debug("after SendAndReceive");
                            }
                            Marshal.ReleaseComObject(myNamespace);
                            myNamespace = null;
                        }

                        if (e.Message == WM_DesktopMailMergeManagerCreated)
                        {
                            fname = "WM_DesktopMailMergeManagerCreated";
                            Log.Debug(fname + " start");

                            // On hosts above version 12 the ADX solution folder becomes
                            // MailMergeFolder if it is already a MAPIFolder; otherwise
                            // MailMergeFolder stays unset, and the cleanup below is skipped.
                            if (addinModule.HostMajorVersion > 12)
                            {
                                if (addinModule.adxolSolutionFolderTopFolder.FolderObj is Microsoft.Office.Interop.Outlook.MAPIFolder)
                                {
                                    Log.Debug("getting adxolSolutionFolderTopFolder.FolderObj");
                                    MailMergeFolder = addinModule.adxolSolutionFolderTopFolder.FolderObj as Microsoft.Office.Interop.Outlook.MAPIFolder;
                                }
                                else
                                {
                                    Log.Debug("privoRiaFolder is null");
                                }
                            }
                            else
                            {
                                // On older hosts the store root is found as the Outbox's parent,
                                // and a folder named after the solution folder is added under it
                                // with the Outbox folder type.
                                Outlook.NameSpace objNS = addinModule.OutlookApp.Session;
                                Outlook.MAPIFolder objSon = null;

                                if (objNS != null)
                                {
                                    Outlook.MAPIFolder objOutbox = objNS.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderOutbox);
                                    if (objOutbox != null)
                                    {
                                        try
                                        {
                                            // A failed Parent lookup is swallowed, which leaves
                                            // objSon null so no folder is created; the Outbox and
                                            // the namespace are released on both paths.
                                            try
                                            {
                                                objSon = objOutbox.Parent as Outlook.MAPIFolder;
                                            }
                                            catch (Exception)
                                            {
                                            }
                                            finally
                                            {
                                                Marshal.ReleaseComObject(objOutbox);
                                                objOutbox = null;
                                            }
                                        }
                                        finally
                                        {
                                            Marshal.ReleaseComObject(objNS);
                                            objNS = null;
                                        }
                                    }
                                }

                                if (objSon != null)
                                {
                                    Outlook.Folders objSonFolders = null;
                                    try
                                    {
                                        objSonFolders = objSon.Folders;
                                    }
                                    catch (Exception)
                                    {
                                        objSonFolders = null;
                                    }

                                    if (objSonFolders != null)
                                    {
                                        // The new folder becomes MailMergeFolder, and the Folders
                                        // collection is released right after.
                                        MailMergeFolder = objSonFolders.Add(addinModule.adxolSolutionFolderTopFolder.FolderName, Outlook.OlDefaultFolders.olFolderOutbox);
                                        Marshal.ReleaseComObject(objSonFolders);
                                        objSonFolders = null;
                                    }
                                    else {
                                        Log.Fatal("Can't create folders required for PrivoRia to function");
                                    }

                                    Marshal.ReleaseComObject(objSon);
                                    objNS = null;
                                }
                            }

                            // Once a folder is known, the CMDMM properties are ensured on it and
                            // the child folders RenvaZoFolder and CMOutboxFolder are deleted if
                            // present. Indexing a missing child throws, and that exception is
                            // swallowed, so a missing folder is not an error.
                            if (MailMergeFolder != null)
                            {
                                Log.Debug("getting RenvaZoFolder");
                                INITIALIZATION_CreateUserPropertiesInFolder(MailMergeFolder);
                                Log.Debug("after INITIALIZATION_CreateUserPropertiesInFolder");
                                
                                Outlook.Folders objMailMergeFolderFolders = MailMergeFolder.Folders;
                                Outlook.MAPIFolder objFolder = null;
                                try
                                {
                                    objFolder = objMailMergeFolderFolders["RenvaZoFolder"];
                                    objFolder.Delete();
                                    Log.Debug("RenvaZoFolder found and deleted");
                                }
                                catch (Exception)
                                {
                                }
                                finally
                                {
                                    if (objFolder != null)
                                    {
                                        Marshal.ReleaseComObject(objFolder);
                                    }
                                    objFolder = null;
                                }
                                try
                                {
                                    objFolder = objMailMergeFolderFolders["CMOutboxFolder"];
                                    objFolder.Delete();
                                    Log.Debug("CMOutboxFolder found and deleted");
                                }
                                catch (Exception)
                                {
                                }
                                finally
                                {
                                    // This finally block also releases the child Folders
                                    // collection, because the CMOutboxFolder lookup is its last
                                    // use.
                                    if (objMailMergeFolderFolders != null)
                                    {
                                        Marshal.ReleaseComObject(objMailMergeFolderFolders);
                                    }
                                    objMailMergeFolderFolders = null;
                                    if (objFolder != null)
                                    {
                                        Marshal.ReleaseComObject(objFolder);
                                    }
                                    objFolder = null;
                                }
                            }
                        }

                        if (e.Message == WM_StartMailSender)
                        {
                            // Going by the sending side, wParam carries MailMergeSender.ID and
                            // lParam carries mailSenderStartCounter. So the local named
                            // mailMergeSenderID holds the counter that keys outboxes, and
                            // mailSenderStartID holds the MailMergeSender ID; for example, wParam
                            // 7 and lParam 3 look up outboxes[3] and build an EmailSender with 7.
                            Log.Debug("WM_StartMailSender. Preparing to start EmailSender");

                            int mailMergeSenderID = (int)e.LParam;
                            int mailSenderStartID = (int)e.WParam;

                            // A counter with no entry in outboxes throws KeyNotFoundException,
                            // which takes the same failure path as a missing folder.
                            string targetFolderEntryId = outboxes[mailMergeSenderID];

                            Outlook.MAPIFolder targetFolder = null;

                            Outlook.NameSpace objNS = addinModule.OutlookApp.Session;
                            try
                            {
                                // A failed entry ID lookup is only logged here; the null check
                                // below turns it into the user-facing error.
                                targetFolder = objNS.GetFolderFromID(targetFolderEntryId, System.Type.Missing);
                                Log.DebugFormat("WM_StartMailSender. targetFolder-ok targetFolderEntryId={0}", targetFolderEntryId);
                            }
                            catch (Exception e2)
                            {
                                Log.ErrorFormat("WM_StartMailSender. Exception when getting the folder to send emails from: {0}", e2);
                            }

                            Marshal.ReleaseComObject(objNS);
                            objNS = null;

                            if (targetFolder == null)
                            {
                                Log.Error("WM_StartMailSender. targetFolder == null");
                                throw new Exception("A fatal error occurred while preparing to send out your emails. Please contact technical support.");
                            }

                            // The delivery folder gets the same CMDMM property definitions as
                            // MailMergeFolder before sending starts.
                            INITIALIZATION_CreateUserPropertiesInFolder(targetFolder);

                            Log.Debug("WM_StartMailSender. Creating EmailSender");
                            // The second argument is the MailMergeSender ID taken from wParam; the
                            // Completed and Failed handlers below look up MailMergeSenders by
                            // EmailSender.Id. Whether sending uses the Outlook object model
                            // follows the SendMailViaOom setting.
                            EmailSender emailSender = new EmailSender(targetFolder, mailSenderStartID, allowRecipientResolution: true, bUseOOM: AddinModule.CurrentInstance.Settings.SendMailViaOom);
                            // Handlers are attached and the task is queued only while the sender
                            // is still NotStarted. Any other status is treated as fatal and nothing
                            // is queued.
                            if (emailSender.TaskStatus == TaskStatus.NotStarted)
                            {
                                emailSender.BeforeItemSend += EmailSender_BeforeItemSend;
                                emailSender.AfterItemSend += EmailSender_AfterItemSend;
                                emailSender.Completed += EmailSender_Completed;
                                emailSender.Failed += EmailSender_Failed;

                                // The handlers are attached before the task is queued, so even an
                                // early completion or failure reaches them.
                                TaskManager.Instance.NewTask(emailSender);
                               
                                Log.Debug("WM_StartMailSender. EmailSender task created and started");
                                EmailSenders.Add(emailSender);
                            }
                            else
                            {
                                Log.Error("WM_StartMailSender. Unexpected emailSender.TaskStatus={0}", emailSender.TaskStatus);
                                throw new Exception("A fatal error occurred while preparing to send out your emails. Please contact technical support.");
                            }

                            Log.Debug("WM_StartMailSender. Done");
                        }

                        if (e.Message == WM_GetWordEditorAttempt)
                        {
                            fname = "WM_GetWordEditorAttempt";
                            Log.Debug(fname + " start");

                            // A local here shadows the currentTemplateWrapper field. Only a
                            // template wrapper in the active inspector is initialised, and a false
                            // result from AttemptToInitialize is logged but not retried.
                            DesktopMailMergeTemplateWrapper currentTemplateWrapper = addinModule.GetActiveInspectorWrapper() as DesktopMailMergeTemplateWrapper;
                            if (currentTemplateWrapper != null)
                            {
                                if (!currentTemplateWrapper.AttemptToInitialize())
                                {
                                    Log.Error("Can't initialize WordEditor");
                                }
                            }
                        }

                        if (fname == "(not set)")
                        {
                            Log.Error("Unexpected message: " + fname);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorFormat("Message: {0}. Exception: {1}", fname, ex);
                        // Any exception in WM_StartMailSender, including the ones thrown above,
                        // shows a message box. If the MailMergeSender for wParam is still
                        // registered, failure is reported to the server, which also unregisters
                        // that sender.
                        if (e.Message == WM_StartMailSender)
                        {
                            MessageBox.Show("A fatal error occurred while preparing to send out your emails. Please contact technical support.");
                            MailMergeSender failedSender;
                            if (MailMergeSenders.TryGetValue((int)e.WParam, out failedSender))
                                SendResultToServer("failure", failedSender, ex.Message);
                        }
                    }

                    Log.Debug("Complteted: " + fname);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Error in OnSendMessage: {0}", ex);
            }
        }
        #endregion

        #region EmailSender_Failed
        /// <summary>
        /// Detaches all four handlers so this EmailSender makes no further callbacks, then reports
        /// failure with its ErrorMessage. The dictionary indexer needs the MailMergeSender to still
        /// be registered under EmailSender.Id, and SendResultToServer removes that entry.
        /// </summary>
        private void EmailSender_Failed(object sender, EventArgs e)
        {
            (sender as EmailSender).BeforeItemSend -= EmailSender_BeforeItemSend;
            (sender as EmailSender).AfterItemSend -= EmailSender_AfterItemSend;
            (sender as EmailSender).Completed -= EmailSender_Completed;
            (sender as EmailSender).Failed -= EmailSender_Failed;

            Log.Verbose("EmailSender_Failed");

            MailMergeSender mailMergeSender = MailMergeSenders[(sender as EmailSender).Id];
            SendResultToServer("failure", mailMergeSender, (sender as EmailSender).ErrorMessage);
        }
        #endregion

        #region EmailSender_Completed
        /// <summary>
        /// First sends WM_StartSendAndReceive, which triggers an Outlook send/receive unless auto
        /// send/receive is disabled. It then detaches the handlers and reports success for the
        /// MailMergeSender registered under EmailSender.Id, which also removes it.
        /// </summary>
        private void EmailSender_Completed(object sender, EventArgs e)
        {
            Log.Verbose("Sending WM_StartSendAndReceive");
            addinModule.SendMessage(WM_StartSendAndReceive);

            (sender as EmailSender).BeforeItemSend -= EmailSender_BeforeItemSend;
            (sender as EmailSender).AfterItemSend -= EmailSender_AfterItemSend;
            (sender as EmailSender).Completed -= EmailSender_Completed;
            (sender as EmailSender).Failed -= EmailSender_Failed;

            Log.Verbose("EmailSender_Completed");

            MailMergeSender mailMergeSender = MailMergeSenders[(sender as EmailSender).Id];
            SendResultToServer("success", mailMergeSender);
        }
        #endregion

        #region EmailSender_AfterItemSend
        /// <summary>
        /// Subscribed for each queued EmailSender but does no work.
        /// </summary>
        private void EmailSender_AfterItemSend(object sender, EventArgs e)
        {
            // nothing here for now
        }
        #endregion

        #region EmailSender_BeforeItemSend
        /// <summary>
        /// Subscribed alongside AfterItemSend and likewise does no work.
        /// </summary>
        private void EmailSender_BeforeItemSend(object sender, BeforeItemSendEventArgs e)
        {
        }
        #endregion

        #region MAILMERGE_Start
        /// <summary>
        /// queues messages for startup if indicated and performs specified actions immediately
        /// </summary>
        public void MAILMERGE_Start(int version = 0)
        {
            // Creates a new mail in MailMergeFolder, forces the HTML body format, stamps it with a
            // fresh GUID under CMDMM_ID (or CMDMM_ID2 when version is 2), then saves and displays
            // it. Every failure is logged with the last stage reached instead of being thrown,
            // including a null MailMergeFolder before the created-message setup has run.
            using (Log.VerboseCall())
            {
                _MailItem objMailItem = null;
                _MailItem objTempMail = null;
                Items objItems = null;                
                UserProperties olUserProperties = null;
                UserProperty olUserProperty = null;

                // stage records progress for the error log; for example, stage=9 in the log means
                // the property value was set but Save failed.
                int stage = 0;
                try
                {
                    stage = 1;

                    objItems = MailMergeFolder.Items;
                    stage = 2;
                    // Items.Add with olMailItem creates the item in this folder; a null cast
                    // result ends the call with nothing saved.
                    objTempMail = objItems.Add(OlItemType.olMailItem) as _MailItem;
                    stage = 3;
                    if (objTempMail == null)
                    {
                        Log.Error("Can't create mailMergeItem!");
                        return;
                    }
                    // HTML is forced first; the second check on the same object only warns when
                    // the first change did not take.
                    if (objTempMail.BodyFormat != OlBodyFormat.olFormatHTML)
                    {
                        Log.Verbose("Parent folder is = " + (objTempMail.Parent as Folder).FolderPath + ")");
                        objTempMail.BodyFormat = OlBodyFormat.olFormatHTML;
                        Log.Debug(string.Format("After body format reset: tempMailMergeItem.BodyFormat = {0}", objTempMail.BodyFormat));
                    }
                   objMailItem = objTempMail;
                    stage = 4;
                    if (objMailItem.BodyFormat != OlBodyFormat.olFormatHTML)
                    {
                        Log.Verbose("Parent folder is = " + (objMailItem.Parent as Folder).FolderPath + ")");
                        Log.Warn(string.Format("Unexpected - the body format of the mail merge template is not olFormatHTML! mailMergeItem.BodyFormat = {0})", objMailItem.BodyFormat));
                        objMailItem.BodyFormat = OlBodyFormat.olFormatHTML;
                        Log.Debug(string.Format("After body format reset: mailMergeItem.BodyFormat = {0}", objMailItem.BodyFormat));
                    }

                    stage = 5;
                    olUserProperties = objMailItem.UserProperties;

                    stage = 6;

                    // The third argument, false, keeps the property off the folder's field list.
                    if (version == 2)
                    {
                        olUserProperty = olUserProperties.Add(CMDMM_ID2, Outlook.OlUserPropertyType.olText, false);
                    }
                    else
                    {
                        olUserProperty = olUserProperties.Add(CMDMM_ID, Outlook.OlUserPropertyType.olText, false);
                    }

                    stage = 7;


                    // A new GUID for each template makes every saved template distinguishable by
                    // this property's value.
                    string newId = Guid.NewGuid().ToString();
                    olUserProperty.Value = newId;


                    stage = 8;
                    Log.InfoFormat("Logged on to profile '{0}'", addinModule.RedemptionSession.ProfileName);

                    stage = 9;
                    // Saved before Display, so the item has an entry ID and the property is stored
                    // by the time the inspector opens.
                    objMailItem.Save();
                    stage = 10;

                    stage = 11;

                    stage = 12;
                    objMailItem.Display(System.Type.Missing);
                    stage = 13;
                }
                catch (Exception e)
                {
                    Log.ErrorFormat("stage={0} Exception={1}", stage, e);
                }
                finally
                {
                    // objTempMail and objMailItem refer to the same object, so it is released
                    // once, through objMailItem.
                    if (objItems != null)
                    {
                        Marshal.ReleaseComObject(objItems);
                    }
                    objItems = null;
                    if (objMailItem != null)
                    {
                        Marshal.ReleaseComObject(objMailItem);
                    }
                    objMailItem = null;
                    if (olUserProperties != null)
                    {
                        Marshal.ReleaseComObject(olUserProperties);
                    }
                    olUserProperties = null;
                    if (olUserProperty != null)
                    {
                        Marshal.ReleaseComObject(olUserProperty);
                    }
                    olUserProperty = null;
                }
            }
        }
        #endregion

        #region preview Class
        /// <summary>
        /// Bundles a preview's entry ID, template wrapper and chosen recipient. Empty() builds the
        /// instance for which IsEmpty is true, with both references null.
        /// </summary>
        public class PreviewInfo
        {
            internal static PreviewInfo Empty()
            {
                return new PreviewInfo(string.Empty, null, null);
            }

            public bool IsEmpty
            {
                get
                {
                    return EntryId == "" && TemplateWrapper == null && MailMergeRecipient == null;
                }
            }
            #region TemplateWrapper
            public DesktopMailMergeTemplateWrapper TemplateWrapper
            {
                get; private set;
            }
            #endregion

            #region MailMergeRecipient
            public MailMergeRecipient MailMergeRecipient
            {
                get; private set;
            }
            #endregion

            #region EntryId
            public string EntryId
            {
                get; private set;
            }
            #endregion

            #region PreviewInfo()
            /// <param name="entryId"></param>
            /// <param name="templateWrapper"></param>
            /// <param name="mailMergeRecipient"></param>
            internal PreviewInfo(string entryId, DesktopMailMergeTemplateWrapper templateWrapper, MailMergeRecipient mailMergeRecipient)
            {
                EntryId = entryId;
                TemplateWrapper = templateWrapper;
                MailMergeRecipient = mailMergeRecipient;
            }
            #endregion
        }
        #endregion

        #region CreatePreviewInfo Class
        /// <summary>
        /// Same idea as PreviewInfo, but without a recipient and without an IsEmpty check.
        /// </summary>
        public class CreatePreviewInfo
        {
            internal static CreatePreviewInfo Empty()
            {
                return new CreatePreviewInfo(string.Empty, null);
            }

            #region TemplateWrapper
            public DesktopMailMergeTemplateWrapper TemplateWrapper
            {
                get; private set;
            }

            #endregion
            #region EntryId
            public string EntryId
            {
                get; private set;
            }
            #endregion

            #region CreatePreviewInfo()
            /// <param name="entryId"></param>
            /// <param name="templateWrapper"></param>
            internal CreatePreviewInfo(string entryId, DesktopMailMergeTemplateWrapper templateWrapper)
            {
                TemplateWrapper = templateWrapper;
                EntryId = entryId;
            }
            #endregion
        }
        #endregion

        #region PREVIEW(mailitem)
        /// <summary>
        /// this method is called from ribbon 'Preview mail merge' button handler to show the preview
        /// </summary>
        public void PREVIEW(DesktopMailMergeTemplateWrapper templateWrapper)
        {
            // Picks the first recipient free of validation errors, personalises the template for
            // that recipient and sends the result only to the current user. Each step that cannot
            // go on returns quietly: no validation region, a recipient error (shown in a message
            // box), a null hyperlink list, no resolvable recipient, or no sender SMTP address.
            using (Log.VerboseCall())
            {
                if (templateWrapper.ValidationRegion == null)
                {
                    Log.Fatal("DesktopMailMergeValidationRegion not set");
                    return;
                }

                MailMergeRecipient aggregateRecipient;
                RecipientProcessor recipientProcessor;
                string errorMessage = null;
                // GETRECIPIENTS also returns the aggregate recipient and the recipient processor
                // through out parameters; this method uses only the recipient list and the error
                // text.
                MailMergeRecipients mailMergeRecipients = templateWrapper.GETRECIPIENTS(out aggregateRecipient, out recipientProcessor, out errorMessage);

                if (errorMessage != null)
                {
                    MessageBox.Show(errorMessage);
                    Log.Info(errorMessage);
                    return;
                }

                // HyperlinkList is read right after CollectFieldsAndHyperlinks, and a null list
                // ends the preview.
                templateWrapper.CollectFieldsAndHyperlinks();
                List<string> hyperlinks = templateWrapper.HyperlinkList;
                if(hyperlinks == null)
                {
                    Log.Error("Unexpected: hyperlinks == null");
                    return;
                }

                // Validation runs before a recipient is picked, because PREVIEW_GetRecipientIndex
                // skips recipients listed in ValidationRegion.ValidationErrors.
                PREVIEW_ValidateTemplateEmail(templateWrapper, mailMergeRecipients);

                String body = null;
                String subject = null;

                bool isMailItemSet = false;
                MailMergeRecipient mailMergeRecipient = null;

                try
                {
                    if (mailMergeRecipients != null)
                    {
                        // A result of -1 means every recipient has an error or there are none;
                        // isMailItemSet then stays false and nothing is sent.
                        int recipientIndex = PREVIEW_GetRecipientIndex(mailMergeRecipients, templateWrapper);
                        if(recipientIndex != -1)
                        {
                            mailMergeRecipient = mailMergeRecipients[recipientIndex];
                            isMailItemSet = PREVIEW_ResolveRecipient(templateWrapper.Item, mailMergeRecipient);
                        }

                        if (isMailItemSet)
                        {
                            CMSettings settings = AddinModule.CurrentInstance.Settings;

                            // The template's HTML and subject go through CustomizeEmail_Handler,
                            // the handler CREATE_AND_SEND_Emails attaches to the real send, called
                            // here with a null sender. This yields the merged body and subject for
                            // this recipient.
                            CustomizeEmailEventArgs customizeEmail = new CustomizeEmailEventArgs(addinModule.Settings.PrivoRiaBaseURL,
                                        addinModule.Settings.PrivoRiaBaseURL, mailMergeRecipient, 
                                        new HtmlBodyDataObject(templateWrapper.Item.HTMLBody, settings.PrivoRiaBaseURL),
                            templateWrapper.Item.Subject, templateWrapper.IsImportedHtml);
                            templateWrapper.CustomizeEmail_Handler(null, customizeEmail);

                            body = customizeEmail.HtmlBodyUpdater.ModifiedHtmlBody;
                            subject = customizeEmail.SubjectUpdated;
                        }
                    }

                    Log.Verbose("mailItem is set");

                    // The preview goes to the sender's own SMTP address; without one, no preview
                    // email is sent.
                    string userEmailAddress = RedemptionUtils.GetSenderSMTPAddress();
                    if (isMailItemSet && userEmailAddress != null)
                    {
                        SendPreviewEmail(templateWrapper, mailMergeRecipient, userEmailAddress, body, subject, hyperlinks);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Maps mailSenderStartCounter values to delivery folder entry IDs for WM_StartMailSender.
        /// SendPreviewEmail and CREATE_AND_SEND_Emails each replace it with a new dictionary, so it
        /// holds entries from the latest of those calls only.
        /// </summary>
        private Dictionary<int, string> outboxes = new Dictionary<int, string>();

        /// <summary>
        /// Takes Redemption's wrapper for the template mail and builds a one-recipient
        /// MailMergeSender, then creates the preview item. When items were created, it registers
        /// the sender and sends WM_StartMailSender so an EmailSender delivers the preview. The
        /// RDOMail wrapper is released in the finally block whatever SendPreviewEmail does.
        /// </summary>
        private void SendPreviewEmail(DesktopMailMergeTemplateWrapper templateWrapper, MailMergeRecipient mailMergeRecipient, string userEmailAddress,
            string bodyResolved, string subjectResolved, List<string> hyperlinks)
        {
            outboxes = new Dictionary<int, string>();
            string deliveryFolderEntryId = null;
            using (Log.DebugCall())
            {
                // get the item to be sent
                RDOMail item = addinModule.RedemptionSession.GetRDOObjectFromOutlookObject(templateWrapper.Item) as RDOMail;

                // Constructed with the user's address, while the display name, names, company,
                // email, links and session ID are copied from the chosen recipient, so merge
                // fields resolve as they would for that contact.
                MailMergeRecipient mailMergeRecipient1 = new MailMergeRecipient(userEmailAddress)
                {
                    CompanyName = mailMergeRecipient.CompanyName,
                    DisplayName = mailMergeRecipient.DisplayName,
                    Email = mailMergeRecipient.Email,
                    FirstName = mailMergeRecipient.FirstName,
                    LastName = mailMergeRecipient.LastName,
                    Links = mailMergeRecipient.Links,
                    Name = mailMergeRecipient.Name,
                    SessionID = mailMergeRecipient.SessionID
                };

                MailMergeRecipients mailMergeRecipients1 = new MailMergeRecipients(null);
                mailMergeRecipients1.Add(mailMergeRecipient1);

                int hyperlinksCount = 0;
                if(hyperlinks != null)
                {
                    hyperlinksCount = hyperlinks.Count;
                }
                Log.DebugFormat("documentLinkCount={0}", hyperlinksCount);
                // Hyperlink tracking is on only when the template asks for it and has at least one
                // link; for example, a template with tracking pressed but 0 links is sent
                // untracked.
                MailMergeSender mailMergeSender = new MailMergeSender(mailMergeRecipients1, addinModule.PrivoRiaURL, addinModule.Cookie,
                    addinModule.UrlEmailTrackingImagePrefix(), null, templateWrapper.TrackEmailPressed, templateWrapper.TrackHyperlinksPressed && hyperlinksCount != 0);

                List<string> createdItemsEntryIds = null;

                try
                {
                    mailMergeSender.Hyperlinks = hyperlinks;
                    mailMergeSender.Subject = subjectResolved;
                    Log.Info("Calling MailMergeSender.SendPreviewEmail()");
                    createdItemsEntryIds = mailMergeSender.SendPreviewEmail(addinModule.RedemptionSession, item, subjectResolved, bodyResolved, ref deliveryFolderEntryId);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    Marshal.ReleaseComObject(item);
                    item = null;
                }

                // Each delivery folder gets the next counter value, and that value travels as
                // lParam so the message handler can find the folder again.
                if(mailMergeSender.DeliveryFolderEntryId != null)
                {
                    mailSenderStartCounter++;
                    outboxes.Add(mailSenderStartCounter, mailMergeSender.DeliveryFolderEntryId);
                }

                // The sender is registered under its ID before the message is sent, so the
                // EmailSender handlers and the failure path can find it.
                if (createdItemsEntryIds != null && createdItemsEntryIds.Count > 0)
                {
                    MailMergeSenders.Add(mailMergeSender.ID, mailMergeSender);

                    Log.DebugFormat("Sending WM_StartMailSender: wParam={0} lParam={1}", (IntPtr)mailMergeSender.ID, (IntPtr)mailSenderStartCounter);
                    addinModule.SendMessage(WM_StartMailSender, (IntPtr)mailMergeSender.ID, (IntPtr)mailSenderStartCounter);
                }
                else
                    Log.Info("!(entryIDsOFCreatedEmails != null && entryIDsOFCreatedEmails.Count > 0)");
            }
        }

        /// <summary>
        /// Checks that the recipient's address resolves in Outlook by adding it to the template's
        /// recipients and resolving it, with one retry after deleting the failed entry. On success
        /// the test entry is deleted again, so the template's recipient list is unchanged, and true
        /// is returned. After two failures, a recipient named Error_resolving_recipient_ plus the
        /// address plus _! is left on the item and false is returned; any exception is logged and
        /// also gives false.
        /// </summary>
        private bool PREVIEW_ResolveRecipient(_MailItem mailitem, MailMergeRecipient mailMergeRecipient)
        {
            bool isMailItemSet = false;
            Recipients mailItemRecipients = null;
            Recipient recipient = null;

            try
            {
                mailItemRecipients = mailitem.Recipients;
                recipient = mailItemRecipients.Add(mailMergeRecipient.EmailAddress);
                if (!recipient.Resolve())
                {
                    Log.Verbose("Can't resolve recipient");
                    recipient.Delete();
                    Marshal.ReleaseComObject(recipient);
                    recipient = mailItemRecipients.Add(mailMergeRecipient.EmailAddress);

                    if (!recipient.Resolve())
                    {
                        Log.Verbose("Attempt #2. Can't resolve recipient");
                        recipient.Delete();
                        Marshal.ReleaseComObject(recipient);
                        recipient = mailItemRecipients.Add("Error_resolving_recipient_" + mailMergeRecipient.EmailAddress + "_!");

                        Log.ErrorFormat("Can't resolve recipient {0}", mailMergeRecipient);

                        Marshal.ReleaseComObject(recipient);
                        recipient = null;

                        return isMailItemSet;
                    }
                }

                if (recipient != null)
                {
                    recipient.Delete();
                    Marshal.ReleaseComObject(recipient);
                    isMailItemSet = true;
                    Log.Verbose("the recipient found is added to mailItem's recipients");
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
            finally
            {
                if (recipient != null)
                {
                    Marshal.ReleaseComObject(recipient);
                }
                recipient = null;
                if (mailItemRecipients != null)
                {
                    Marshal.ReleaseComObject(mailItemRecipients);
                }
                mailItemRecipients = null;
            }

            return isMailItemSet;
        }

        /// <summary>
        /// Returns the index of the first recipient that has no entry in
        /// ValidationRegion.ValidationErrors, matched by reference, or -1 if there is none. For
        /// example, with three recipients and errors for the first two, the result is 2. Each
        /// recipient scans the whole error list, so the cost grows with recipients times errors.
        /// </summary>
        private int PREVIEW_GetRecipientIndex(MailMergeRecipients mailMergeRecipients, DesktopMailMergeTemplateWrapper templateWrapper)
        {
            int index = -1;

            // ensure that the mail item has a valid recipient
            Log.Verbose("setting recipient");
            for (int i = 0; i < mailMergeRecipients.Count; i++)
            {
                ValidationError validationError = null;
                foreach (ValidationError item in templateWrapper.ValidationRegion.ValidationErrors)
                {
                    // Errors that carry no recipient never disqualify anyone.
                    if (item.Recipient != null && item.Recipient == mailMergeRecipients[i])
                    {
                        validationError = item;
                        break;
                    }
                }
                if (validationError == null)
                {
                    index = i;
                    break;
                }
            }
            Log.Verbose("A valid recipient is " + (index > -1 ? "" : "not") + " found");

            return index;
        }

        /// <summary>
        /// Runs the region's preview validation and maps the outcome to ValidationStatus: no errors
        /// gives Validated, and any error gives ContainsErrors. A false return from the validation,
        /// or a null recipient list, leaves the status unchanged.
        /// </summary>
        private void PREVIEW_ValidateTemplateEmail(DesktopMailMergeTemplateWrapper templateWrapper, MailMergeRecipients mailMergeRecipients)
        {
            if (mailMergeRecipients != null)
            {
                if (!templateWrapper.ValidationRegion.PREVIEW_ValidateTemplateEmail(true))
                {
                    Log.Warn("Invalid validation result");
                    return;
                }

                if (templateWrapper.ValidationRegion.ValidationErrors.Count == 0)
                {
                    // validation succeeded
                    templateWrapper.ValidationStatus = DesktopMailMergeValidationStatus.Validated;
                }
                else
                {
                    // validation failed
                    templateWrapper.ValidationStatus = DesktopMailMergeValidationStatus.ContainsErrors;
                }
                Log.VerboseFormat("Email is Validated. Status = {0}", templateWrapper.ValidationStatus);
            }
            else
            {
                Log.Warn("no recipients");
            }
        }
        #endregion

        #region CREATE_AND_SEND_Emails(_MailItem htmlItem)
        /// <summary>
        /// Saves the template, gathers the recipients, confirms Cc/Bcc use and builds all merged
        /// emails through MailMergeSender.CreateEmails. When any were created, it registers the
        /// sender and sends WM_StartMailSender to start delivery. It returns the created items'
        /// entry IDs, or null when saving, the validation region check, recipient lookup, the
        /// user's confirmation, link collection or CreateEmails stops it; errorMessage is set by
        /// the first three of these.
        /// </summary>
        public List<string> CREATE_AND_SEND_Emails(DesktopMailMergeTemplateWrapper templateWrapper, out string errorMessage)
        {
            using (Log.VerboseCall())
            {
                outboxes = new Dictionary<int, string>();
                try
                {
                    // The template is saved before anything else; if that fails, nothing is built
                    // or sent.
                    templateWrapper.Item.Save();
                }
                catch (Exception e)
                {
                    Log.Fatal("Can't save the item. {0}", e);
                    errorMessage = "A fatal error occurred. Please contact technical support.";                    
                    return null;
                }

                if (templateWrapper.ValidationRegion == null)
                {
                    Log.Fatal("DesktopMailMergeValidationRegion not set");
                    errorMessage = "A fatal error occurred. Please contact technical support.";
                    return null;
                }

                Log.InfoFormat("Preparing emails for item '{0}'", templateWrapper.Item.Subject);

                MailMergeRecipient aggregateRecipient = null;
                RecipientProcessor recipientProcessor = null;
                MailMergeRecipients mailMergeRecipients = templateWrapper.GETRECIPIENTS(out aggregateRecipient, out recipientProcessor, out errorMessage);
                if (errorMessage != null)
                {
                    Log.Info(errorMessage);
                    return null;
                }

                DialogResult result = DialogResult.Yes;
                // This check is skipped for aggregate recipients. Otherwise any recipient whose
                // type is not To triggers a single Yes/No prompt, and the scan stops there.
                if (!templateWrapper.UseAggregateRecipients)
                {
                    // The Bcc and Cc fields of the template email are copied over to the resolved emails,
                    // so the user is asked to confirm.
                    Recipients recipients = templateWrapper.Item.Recipients;
                    // The COM Recipients collection is 1-based, so the loop runs from 1 to Count
                    // inclusive.
                    for (int i = 1; i <= recipients.Count; i++)
                    {
                        bool wrongType = false;

                        Recipient r = recipients[i];
                        if (r.Type != (int)OlMailRecipientType.olTo)
                        {
                            wrongType = true;
                        }

                        Marshal.ReleaseComObject(r);
                        if (wrongType)
                        {
                            Log.Verbose("Bcc/Cc fields aren't empty. Asking the user whether to send the email or not");
                            result = MessageBox.Show("NOTE: Your mail merge includes recipients in the Bcc/Cc fields. They will be copied on ALL emails in your mail merge.\n\nAre you sure you're ready to send your PrivoRia Mail Merge",
                                "Confirm Mail Merge",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                            break;
                        }
                    }

                    Marshal.ReleaseComObject(recipients);
                    recipients = null;

                    if (result == DialogResult.No)
                    {
                        Log.Warn("User chose not to send mail merge");
                        return null;
                    }
                }

                #region CM_MAIL_MERGE_WAIT_FORM_BEGIN
                // The wait form appears only for more than 10 recipients and never for aggregate
                // sends; for example, 11 recipients show it and 10 do not. It is parented to
                // whichever available-fields regions exist.
                if (mailMergeRecipients.Count > 10 && !templateWrapper.UseAggregateRecipients)
                {
                    Log.Debug("Showing MailMergeWaitForm");
                    if (templateWrapper.AvailableFieldsRegion != null)
                    {
                        SplashScreenManager.ShowForm(templateWrapper.AvailableFieldsRegion, typeof(MailMergeWaitForm));
                    }
                    if (templateWrapper.AvailableFieldsRegion2 != null)
                    {
                        SplashScreenManager.ShowForm(templateWrapper.AvailableFieldsRegion2, typeof(MailMergeWaitForm));
                    }
                    SplashScreenManager.Default.SetWaitFormCaption("Preparing emails for sending...");
                }
                #endregion CM_MAIL_MERGE_WAIT_FORM_END

                MailMergeRecipient mailMergeRecipient = null;
                // For aggregate sends the single aggregate recipient is passed to CreateEmails;
                // otherwise null is passed.
                if (templateWrapper.UseAggregateRecipients)
                {
                    mailMergeRecipient = aggregateRecipient;
                    Log.DebugFormat("UseAggregateRecipients. Address:{0}", mailMergeRecipient.EmailAddress);
                }

                int count = 0;
                List<string> distributionListMemberEmails = new List<string>();
                string distributionListName = "null";
                // count and distributionListName describe the source for CreateEmails. For a CSV,
                // count is the recipient count and the name is the file name without its
                // extension, with the second region's path winning when both regions are set; for
                // example, leads.csv gives leads. Otherwise count is the recipient processor's
                // member count, and the name is the group addresses joined by commas.
                if (templateWrapper.IsCsv)
                {
                    count = mailMergeRecipients.Count;
                    FileInfo csv = null;
                    if(templateWrapper.AvailableFieldsRegion != null)
                    {
                        csv = new FileInfo(templateWrapper.AvailableFieldsRegion.CSVFilePath);
                    }
                    if(templateWrapper.AvailableFieldsRegion2 != null)
                    {
                        csv = new FileInfo(templateWrapper.AvailableFieldsRegion2.CSVFilePath);
                    }
                    distributionListName = Path.GetFileNameWithoutExtension(csv.Name);
                }
                else
                {
                    count = recipientProcessor.GetMembers().Count;
                    distributionListMemberEmails = RecipientProcessor.GetGroupAddresses(recipientProcessor.GetDLs());
                    distributionListName = string.Join(",", distributionListMemberEmails);
                }

                templateWrapper.CollectFieldsAndHyperlinks();
                List<string> hyperlinks = templateWrapper.HyperlinkList;
                if (hyperlinks == null)
                {
                    Log.Error("Unexpected: hyperlinks == null");
                    return null;
                }
                int hyperlinksCount = 0;
                hyperlinksCount = hyperlinks.Count;
                Log.DebugFormat("TrackEmail={0} TrackHyperlinks={1} Hyperlinks exist={2}", templateWrapper.TrackEmailPressed, templateWrapper.TrackHyperlinksPressed, hyperlinksCount > 0);
                // Link tracking needs both the pressed button and at least one hyperlink; for
                // example, tracking pressed with 0 links gives false.
                MailMergeSender mailMergeSender = new MailMergeSender(mailMergeRecipients, addinModule.Settings.PrivoRiaBaseURL, addinModule.Cookie,
                    addinModule.UrlEmailTrackingImagePrefix(), null, templateWrapper.TrackEmailPressed, templateWrapper.TrackHyperlinksPressed && hyperlinksCount > 0)
                {
                    Hyperlinks = hyperlinks
                };
                char[] delimiters = new char[] { ';' };
                // The Salesforce BCC setting may hold several addresses separated by semicolons,
                // and empty parts are dropped, so a;;b; yields a and b.
                if (addinModule.SalesForceUserInfo != null && addinModule.SalesForceUserInfo.salesforce_bcc_email != null)
                {
                    mailMergeSender.BCCToSalesforceAddresses = addinModule.SalesForceUserInfo.salesforce_bcc_email.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ToList();
                    Log.InfoFormat("BCC set to '{0}'", addinModule.SalesForceUserInfo.salesforce_bcc_email);
                }

                // currentTemplateWrapper is set around CreateEmails and cleared afterwards even
                // when that call throws, because the catch does not rethrow. The template's
                // CustomizeEmail_Handler is attached to the sender's CustomizeEmail event.
                this.currentTemplateWrapper = templateWrapper;
                mailMergeSender.CustomizeEmail += templateWrapper.CustomizeEmail_Handler;
                mailMergeSender.BCCToSalesforce = templateWrapper.BccToSalesforcePressed;

                List<string> createdItemsEntryIds = null;

                // The sender address is read from the template item and passed on to CreateEmails.
                string senderAddress = OutlookUtility.GetSenderEmailAddress(templateWrapper.Item).EmailAddress;

                try
                {
                    // If this call throws, createdItemsEntryIds stays null, so no sender is
                    // registered and the method returns null; errorMessage keeps whatever
                    // CreateEmails had set through ref before the failure.
                    createdItemsEntryIds = mailMergeSender.CreateEmails(addinModule.RedemptionSession, templateWrapper.RDOMail, mailMergeRecipient,
                        templateWrapper.IsCsv, templateWrapper.ImportedHtml, templateWrapper.BodyUpdater, count, distributionListName, senderAddress, null, ref errorMessage);

                    // Only a sender that reports a delivery folder gets an outboxes entry, under
                    // the next counter value.
                    if (mailMergeSender.DeliveryFolderEntryId != null)
                    {
                        mailSenderStartCounter++;
                        outboxes.Add(mailSenderStartCounter, mailMergeSender.DeliveryFolderEntryId);
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Calling mailMergeSender.CreateEmails produced an exception: {0}", ex);
                }
                currentTemplateWrapper = null;

                // Registration comes before WM_StartMailSender, so the EmailSender's Completed or
                // Failed handler can look up this MailMergeSender by its ID.
                if (createdItemsEntryIds != null && createdItemsEntryIds.Count > 0)
                {
                    MailMergeSenders.Add(mailMergeSender.ID, mailMergeSender);
                    Log.DebugFormat("Sending WM_StartMailSender: wParam={0} lParam={1}", (IntPtr)mailMergeSender.ID, (IntPtr)mailSenderStartCounter);
                    addinModule.SendMessage(WM_StartMailSender, (IntPtr)mailMergeSender.ID, (IntPtr)mailSenderStartCounter);
                }
                else
                    Log.Info("!(entryIDsOFCreatedEmails != null && entryIDsOFCreatedEmails.Count > 0)");

                return createdItemsEntryIds;
            }
        }
        #endregion
        
        /// <summary>
        /// Reports the status and optional error text through the MailMergeSender, then unregisters
        /// it from MailMergeSenders; if the report throws, the entry stays registered.
        /// </summary>
        private void SendResultToServer(string status, MailMergeSender mailMergeSender, string errorMessage = null)
        {
            mailMergeSender.SendResultToServer(status, errorMessage);

            MailMergeSenders.Remove(mailMergeSender.ID);
            mailMergeSender = null;
        }

    }
}
