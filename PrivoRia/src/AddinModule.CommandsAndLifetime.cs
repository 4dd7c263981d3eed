/*
 * Handles the add-in's command-bar and ribbon commands: emailing zipped log files to support, the
 * About, intro and preferences windows, showing or hiding the explorer sidebar region, toggling
 * sidebar view and message settings, plus the startup timer and disposal. Most commands take the
 * active Outlook explorer, use it as a window owner or lookup key, and release the COM reference
 * in a finally block or right after use. Exceptions are logged and not rethrown, so a failing
 * command leaves Outlook running. The shared state the rest of the add-in reads lives in the
 * properties here: settings, user info, session cookie, startup flags and URL builders based on
 * Settings.PrivoRiaBaseURL.
 */
using System;
using AddinExpress.MSO;
using TracerX;
using Microsoft.Office.Interop.Outlook;
using System.IO;
using PrivoRia.Forms;
using PrivoRia.Objects;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Reflection;
using Microsoft.Office.Interop.Word;
using System.Collections.Generic;
using RenvaZo;
using System.Runtime.InteropServices;
using System.Linq;
using Exception = System.Exception;

namespace PrivoRia
{
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Builds a support email for the user to review. After a Yes answer it logs configuration
        /// details once, collects the top-level *.tx1 and CMLog*.txt files under
        /// AppData\PrivoRia\Log, zips them into AppData\PrivoRia\CM logs.zip, attaches the zip to a
        /// new HTML mail item addressed to the support setting, then saves it and shows it
        /// non-modally. The user sends the mail; nothing is sent here.
        /// </summary>
        internal void SendLogFiles()
        {

            try
            {
                if (MessageBox.Show("Do you want to email the log files to PrivoRia Support?  If you click Yes, it may take a few seconds to gather log data before the email appears. You can always review the email before you send it.", "Send Log Files?", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // Gathering and zipping can take a few seconds, as the prompt warns, so the
                    // wait cursor is shown until the end of the method.
                    Cursor.Current = Cursors.WaitCursor;

                    // The flag is a property on the module, so configuration details go into the
                    // log only on the first request per add-in instance; later requests reuse what
                    // is already logged.
                    if (!ConfigurationDetailsLogged)
                    {
                        LogOutlookConfigurationDetails();
                        ConfigurationDetailsLogged = true;
                    }

                    string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                    // The separator is added before the fixed subfolder names so the result is
                    // "<AppData>\PrivoRia\Log\".
                    folder += !folder.LastIndexOf("\\").Equals(folder.Length) ? "\\" : "";
                    folder += "PrivoRia\\Log\\";

                    Log.DebugFormat("Log directory: {0}", folder);

                    // The two patterns are collected into separate lists, but both end up in the
                    // same archive, so this split only decides which AddFiles call adds each file.
                    List<string> logSet1 = new List<string>();
                    List<string> logSet2 = new List<string>();

                    if (Directory.Exists(folder))
                    {
                        string[] logList = Directory.GetFiles(folder, "*.tx1", SearchOption.TopDirectoryOnly);
                        if (logList.Length > 0)
                        {
                            logSet1.AddRange(logList.ToList());
                        }

                        logList = Directory.GetFiles(folder, "CMLog*.txt", SearchOption.TopDirectoryOnly);
                        if (logList.Length > 0)
                        {
                            logSet2.AddRange(logList.ToList());
                        }
                    }
                    else
                    {
                        Log.Warn("Log directory does not exist!");
                    }

                    // With no matching files, or no log directory at all, the user is told and the
                    // method returns before any mail item or zip is created.
                    if (logSet1.Count == 0 && logSet2.Count == 0)
                    {
                        MessageBox.Show("No log files were found.", "PrivoRia");
                        return;
                    }

                    MailItem emailAttachedLogs = this.OutlookApp.CreateItem(OlItemType.olMailItem) as MailItem;
                    Log.DebugFormat("Log email created.");
                    // The format is set to HTML before Body is assigned, so Outlook builds
                    // HTMLBody from the plain text; the Replace on the next line depends on that
                    // generated HTML still holding the literal "Log files attached" marker. The
                    // five NewLine values leave blank lines for the user's description above the
                    // dashed line.
                    emailAttachedLogs.BodyFormat = OlBodyFormat.olFormatHTML;
                    emailAttachedLogs.Body = string.Format("Please provide a brief description of the issues you are experiencing with the PrivoRia Add-In:{0}{0}{0}{0}{0}---------------------------------------{0}Log files attached", Environment.NewLine);
                    emailAttachedLogs.HTMLBody = emailAttachedLogs.HTMLBody.Replace("Log files attached", "<i>Log files attached</i>");
                    int len = emailAttachedLogs.Body.Length;

                    string zipPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                    zipPath += !zipPath.LastIndexOf("\\").Equals(zipPath.Length) ? "\\" : "";
                    zipPath += "PrivoRia\\";
                    Ionic.Zip.ZipFile zipFile = null;
                    // The earlier return guarantees at least one list has files here, so the
                    // archive is always built before the attach step.
                    if (logSet1.Count > 0 || logSet2.Count > 0)
                    {
                        zipFile = new Ionic.Zip.ZipFile();
                        // With preserveDirHierarchy false and an empty archive path, DotNetZip
                        // places each log file at the root of the zip with no folder structure.
                        zipFile.AddFiles(logSet1, false, "");

                        // A zip left from an earlier request is deleted first so the saved archive
                        // holds only the current logs; if the delete fails the problem is only
                        // logged and Save still targets the same path.
                        if (System.IO.File.Exists(Path.Combine(zipPath, "CM logs.zip")))
                        {
                            try
                            {
                                System.IO.File.Delete(Path.Combine(zipPath, "CM logs.zip"));
                            }
                            catch (Exception ex)
                            {
                                Log.Warn($"Error deleting 'CM logs.zip': {ex}");
                            }
                        }

                        if (logSet2.Count > 0)
                        {
                            zipFile.AddFiles(logSet2, false, "");
                        }

                        zipFile.Save(Path.Combine(zipPath, "CM logs.zip"));
                        zipFile.Dispose();
                    }

                    Attachments attachments = emailAttachedLogs.Attachments;
                    Attachment attachment = null;

                    // Attach failures are caught here, not by the outer handler, so the mail is
                    // still saved and displayed without the zip and the user is told where to find
                    // the files.
                    try
                    {
                        if (logSet1.Count > 0 || logSet2.Count > 0)
                        {
                            attachment = attachments.Add(Path.Combine(zipPath, "CM logs.zip"));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        // A size-limit rejection is recognised only by this text in the exception
                        // message. The size shown is in whole kilobytes by integer division, e.g.
                        // a 5,243,000-byte zip reports 5120 KB.
                        if (ex.Message.Contains("bigger than the server"))
                        {
                            FileInfo fi = new FileInfo(Path.Combine(zipPath, "CM logs.zip"));
                            long fileSize = fi.Length / 1024;
                            MessageBox.Show($"An error occurred attaching the log files due to size limitations enforced by email policies in effect (file size = {fileSize} KB). You can view the log files in the '{zipPath}' directory.", "Attachment Error", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        else
                        {
                            MessageBox.Show("An error occurred attaching the log files: " + Environment.NewLine + ex.Message, "Attachment Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }

                    string fileversion = "";
                    fileversion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                    emailAttachedLogs.Subject = string.Format("PrivoRia Log Files (version {0})", fileversion);
                    if (Settings != null && !string.IsNullOrEmpty(Settings.EmailAddress))
                    {
                        emailAttachedLogs.Subject += string.Format(" [{0}]", Settings.EmailAddress);
                    }

                    Recipients recips = (Recipients)emailAttachedLogs.Recipients;
                    // The recipient is the SupportEmail value from the application's default
                    // settings, not from the user's Settings object.
                    Microsoft.Office.Interop.Outlook.Recipient recip = recips.Add(PrivoRia.Properties.Settings.Default.SupportEmail);

                    // Saving before Display(false) stores the mail as a draft and opens it without
                    // blocking Outlook, so the user can edit and send it.
                    emailAttachedLogs.Save();
                    emailAttachedLogs.Display(false);

                    // Each COM object fetched from the mail item is released explicitly and its
                    // variable nulled, so this method does not keep Outlook items referenced after
                    // it returns.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(emailAttachedLogs);
                    emailAttachedLogs = null;

                    if (recips != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(recips);
                    }

                    recips = null;

                    if (recip != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(recip);
                    }

                    recip = null;

                    if (attachments != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(attachments);
                    }

                    attachments = null;

                    if (attachment != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(attachment);
                    }

                    attachment = null;

                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Writes the address into Settings and saves only when it differs from the stored value;
        /// any failure, including a null Settings, is logged and the stored value is left as it
        /// was.
        /// </summary>
        internal void SetCMUserEmailAddress(string newEmailAddress)
        {
            try
            {
                if (newEmailAddress != Settings.EmailAddress)
                {
                    Settings.EmailAddress = newEmailAddress;
                    Settings.Save();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Shows the About dialog modally with the active explorer passed as owner through an
        /// as-cast. When the dialog reports that a support email was requested, SendLogFiles runs
        /// after the dialog closes, and the explorer reference is released in the finally block on
        /// every path.
        /// </summary>
        internal void ShowAbout()
        {
            using (Log.VerboseCall())
            {
                Explorer _explorer = OutlookApp.ActiveExplorer();
                try
                {
                    using (CMAbout about = new CMAbout())
                    {
                        about.ShowDialog(_explorer as IWin32Window);
                        if (about.SendSupportEmail)
                        {
                            this.SendLogFiles();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    if (_explorer != null)
                    {
                        Log.Verbose("Calling ReleaseComObject on Explorer");
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(_explorer);
                        _explorer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Keeps one intro window in the cmIntro field; it is recreated only when it was never made
        /// or has been disposed by closing, and it is shown non-modally so Outlook stays usable.
        /// </summary>
        internal void ShowIntro()
        {
            using (Log.VerboseCall())
            {
                Explorer _explorer = OutlookApp.ActiveExplorer();
                try
                {
                    // A disposed form cannot be shown again, so IsDisposed is checked as well as
                    // null.
                    if (cmIntro == null || cmIntro.IsDisposed)
                    {
                        cmIntro = new CMIntro();
                    }

                    // navigate back to the welcome page.
                    cmIntro.RefreshBrowser();

                    // Show is called only when the window is hidden, so a second request for an
                    // open intro window just resets its page without opening another.
                    if (!cmIntro.Visible)
                    {
                        cmIntro.Show(_explorer as IWin32Window);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    if (_explorer != null)
                    {
                        Log.Verbose("Calling ReleaseComObject on Explorer");
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(_explorer);
                        _explorer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Opens the preferences dialog modally; its constructor flag is true only when Salesforce
        /// user info exists and has a non-empty salesforce_bcc_email. The caller owns the explorer
        /// or inspector passed in and must release it, as the click handlers below do.
        /// </summary>
        internal void ShowPreferences(object explorerOrinspector)
        {
            try
            {
                using (CMPreferences preferences = new CMPreferences(this.SalesForceUserInfo != null && !string.IsNullOrEmpty(this.SalesForceUserInfo.salesforce_bcc_email)))
                {
                    preferences.ShowDialog(explorerOrinspector as IWin32Window);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Shows or hides the sidebar form region in the active explorer. A disabled region is
        /// first enabled and applied, then the form is located, then shown or hidden according to
        /// showIfHidden. After each visibility change the sidebar button labels are updated:
        /// captions on Outlook 2007 command bars, and on other versions the ribbon button is
        /// invalidated so its label is re-read.
        /// </summary>
        internal void ToggleExplorerRegion(bool showIfHidden)
        {
            using (Log.VerboseCall())
            {
                Explorer _explorer = OutlookApp.ActiveExplorer();
                try
                {
                    // Enabling alone does not place a form in the current window, so ApplyTo is
                    // called for the active explorer and the wrapper's region is initialised once
                    // before the form is looked up below.
                    if (!adxOlFCIExplorerRegion.Enabled)
                    {
                        try
                        {
                            Log.Debug("Enabling disabled region...");
                            adxOlFCIExplorerRegion.Enabled = true;
                            adxOlFCIExplorerRegion.ApplyTo(_explorer);

                            if (this.IsOutlook2007)
                            {
                                adxCommandBarButtonBarSidebar.Caption = "Hide Sidebar";
                                adxCommandBarButtonSidebar.Caption = "Hide Sidebar";
                            }
                            else
                            {
                                adxRBExplorerHideSidebar.Invalidate();
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }

                        ExplorerWrapper ew = GetActiveExplorerWrapper();
                        if (ew != null)
                        {
                            if (!ew.RegionInitialized)
                            {
                                Log.Verbose("Initializing region");
                                ew.InitializeRegion();
                            }

                            // Clearing this flag on the wrapper marks that the sidebar has not yet
                            // navigated since the region was re-enabled.
                            ew.SideBarNavigatedTo = false;
                        }
                        else
                        {
                            Log.Error("ExplorerWrapper is null!");
                        }
                    }

                    // The loop runs at most twice. Pass one asks for the explorer's form; if that
                    // fails and no form instances exist, the region is applied again, doLoop is
                    // set and pass two retries GetForm, then exits whatever the result. If
                    // instances exist but GetForm failed, the first instance is used and the loop
                    // ends.
                    bool doLoop = false;
                    AddinExpress.OL.ADXOlForm form = null;
                    while (true)
                    {
                        form = null;
                        try
                        {
                            form = this.adxOlFCIExplorerRegion.GetForm(_explorer);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }

                        if (form != null || doLoop)
                        {
                            // exit loop
                            break;
                        }
                        else
                        {
                            if (this.adxOlFCIExplorerRegion.FormInstanceCount == 0)
                            {
                                Log.Warn("Unexpected: no form region instances - applying to explorer");
                                this.adxOlFCIExplorerRegion.ApplyTo(_explorer);

                                if (this.IsOutlook2007)
                                {
                                    this.adxCommandBarButtonBarSidebar.Caption = "Hide Sidebar";
                                    this.adxCommandBarButtonSidebar.Caption = "Hide Sidebar";
                                }
                                else
                                {
                                    this.adxRBExplorerHideSidebar.Invalidate();
                                }
                                doLoop = true; // and try again
                            }
                            else
                            {
                                Log.DebugFormat("Unable to retrieve form - trying to obtain it from {0} FormInstances...", this.adxOlFCIExplorerRegion.FormInstanceCount);
                                try
                                {
                                    form = this.adxOlFCIExplorerRegion.FormInstances(0);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                }
                                break;
                            }
                        }
                    }

                    // When no form could be found the method returns; the finally block still
                    // releases the explorer.
                    if (form == null)
                    {
                        Log.Error("Unable to retrieve form");
                        return;
                    }

                    Log.VerboseFormat("Show if hidden: {0}; Visible: {1}; Region State: {2}", showIfHidden, form.Visible, form.RegionState);

                    // With showIfHidden true the call only ever shows: a hidden form is shown and
                    // set to Normal, and a visible form that is minimized or in another state is
                    // also set back to Normal. It never hides in this branch.
                    if (showIfHidden)
                    {
                        if (!form.Visible)
                        {
                            Log.Verbose("Showing hidden region...");
                            try
                            {
                                form.Show();
                                form.RegionState = AddinExpress.OL.ADXRegionState.Normal;
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);
                            }

                            if (this.IsOutlook2007)
                            {
                                this.adxCommandBarButtonBarSidebar.Caption = "Hide Sidebar";
                                this.adxCommandBarButtonSidebar.Caption = "Hide Sidebar";
                            }
                            else
                            {
                                this.adxRBExplorerHideSidebar.Invalidate();
                            }
                        }

                        try
                        {
                            if (form.RegionState != AddinExpress.OL.ADXRegionState.Normal)
                            {
                                form.RegionState = AddinExpress.OL.ADXRegionState.Normal;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                    else
                    {
                        if (form.Visible)
                        {
                            Log.Verbose("Hiding region...");
                            try
                            {
                                form.Hide();
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);
                            }

                            if (this.IsOutlook2007)
                            {
                                this.adxCommandBarButtonBarSidebar.Caption = "Show Sidebar";
                                this.adxCommandBarButtonSidebar.Caption = "Show Sidebar";
                            }
                            else
                            {
                                this.adxRBExplorerHideSidebar.Invalidate();
                            }
                        }
                        else
                        {
                            Log.Warn("Showing hidden region (2)...");
                            try
                            {
                                form.Show();
                                form.RegionState = AddinExpress.OL.ADXRegionState.Normal;
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);
                            }

                            if (this.IsOutlook2007)
                            {
                                this.adxCommandBarButtonBarSidebar.Caption = "Hide Sidebar";
                                this.adxCommandBarButtonSidebar.Caption = "Hide Sidebar";
                            }
                            else
                            {
                                this.adxRBExplorerHideSidebar.Invalidate();
                            }

                            // After a hidden sidebar reappears, the explorer wrapper reprocesses
                            // the current selection so the sidebar content matches the selected
                            // item.
                            ExplorerWrapper ew = GetActiveExplorerWrapper();
                            if (ew != null)
                            {
                                ew.ProcessSelection();
                            }
                            else
                            {
                                Log.Error("Null explorerWrapper!");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    if (_explorer != null)
                    {
                        Log.Verbose("Calling ReleaseComObject on Explorer");
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(_explorer);
                        _explorer = null;
                    }
                }
            }
        }

        /// <summary>
        /// Records a "don't show again" choice for a message type and saves Settings. The two
        /// email-format types and the download-content type share one setting. NetworkError sets
        /// the flag on EmailTrackingHelper to true whatever hideMessage is. Any other type changes
        /// nothing, but Settings is still saved. Nothing happens when Settings is null.
        /// </summary>
        internal void ToggleMessageStatus(CMMessage.MessageType messageType, bool hideMessage)
        {
            try
            {
                if (Settings != null)
                {
                    switch (messageType)
                    {
                        case CMMessage.MessageType.EmailFormatMessageBefore:
                        case CMMessage.MessageType.EmailFormatMessageAfter:
                        case CMMessage.MessageType.DownloadExternalContentMessage:
                            Settings.HideEmailWillNotBeTrackedMessage = hideMessage;
                            break;
                        case CMMessage.MessageType.MultipleOutlookWindowsMessage:
                            Settings.HideMultipleOutlookWindowsMessage = hideMessage;
                            break;
                        case CMMessage.MessageType.NetworkError:
                            EmailTrackingHelper.HideNetworkErrorMessages = true;
                            break;
                    }

                    Log.Verbose("Saving Settings");
                    Settings.Save();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public override void UninstallControls()
        {
            base.UninstallControls();
        }

        // The following event handlers are to avoid memory leaks and to get final shut down notification
        private void ExplorerWrapper_Closed(Guid id)
        {
            // Removes the closed explorer's wrapper from wrappedExplorers by its id; the count
            // logged is taken before removal. An id that is not present is only logged as a
            // warning.
            using (Log.VerboseCall())
            {
                try
                {
                    if (wrappedExplorers.ContainsKey(id))
                    {
                        Log.DebugFormat("{0} current wrappers)", wrappedExplorers.Count);
                        wrappedExplorers.Remove(id);
                    }
                    else
                    {
                        Log.Warn("Unexpected eval");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Removes the closed inspector's wrapper by id; an id that is not registered is ignored
        /// without a log entry.
        /// </summary>
        internal void InspectorWrapper_Closed(Guid id)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (wrappedInspectors.ContainsKey(id))
                    {
                        Log.VerboseFormat("{0} current wrappers; removing wrapper with ID '{1}')", wrappedInspectors.Count, id);
                        wrappedInspectors.Remove(id);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private static void Logger_MessageCreated(object sender, Logger.MessageCreatedEventArgs e)
        {
        }

        /// <summary>
        /// Runs the deferred startup work. The timer is stopped first so each step runs only once
        /// even though a timer fires repeatedly. The steps run in a fixed order inside one try
        /// block, so an exception in an earlier step skips every later one, including folder event
        /// registration. Sent-item folder events are registered only when the setting is on and the
        /// helper exists.
        /// </summary>
        private void timerStartup_Tick(object sender, EventArgs e)
        {
            using (Log.InfoCall())
            {
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    timerStartup.Stop();

                    AddToTrustedSites();

                    RecordVersionChange();

                    CheckForUpdate();

                    Settings.EnsureLocalTrackerImageExists();

                    if (Settings.EnableSentEmailLinking)
                    {
                        if (EmailTrackingHelper != null)
                        {
                            Log.Info("Enabling linked email tracking for sent items");
                            this.EmailTrackingHelper.RegisterOutlookFolderEvents();
                        }
                        else
                        {
                            Log.Error("EmailTrackingHelper is null");
                        }
                    }
                    else
                    {
                        Log.Info("Sent email tracking not turned on");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                Cursor.Current = Cursors.Default;
            }
        }

        internal DesktopMailMergeManager DesktopMailMergeManager { get; private set; }

        /// <summary>
        /// When no desktop mail merge manager or mail merge folder is available, the command-bar
        /// button and both ribbon buttons are disabled, so the user cannot trigger the launch
        /// again; otherwise the merge is launched with argument 0.
        /// </summary>
        private void adxCommandBarButtonMailMerge_Click(object sender)
        {
            if (DesktopMailMergeManager == null || DesktopMailMergeManager.MailMergeFolder == null)
            {
                this.adxCommandBarButtonMailMerge.Enabled = false;
                this.adxRBExplorerNewMailMerge.Enabled = false;
                this.adxRBExplorerMailMergeDesktop2.Enabled = false;
                return;
            }

            this.LaunchDesktopMailMerge(0);
        }

        private void adxCommandBarButtonAbout_Click(object sender)
        {
            this.ShowAbout();
        }

        private void adxCommandBarButtonIntroVideo_Click(object sender)
        {
            this.ShowIntro();
        }

        private void adxCommandBarButtonSendLogFiles_Click(object sender)
        {
            this.SendLogFiles();
        }

        internal TorneLin.CMAccountStatus AccountStatus { get; set; }

        internal bool AddinInitialized { get; set; }

        internal bool AddinStartupCompleted { get; set; }

        private Version AddinVersion { get; set; }

        internal bool AwaitingFirstSideBarLoad { get; set; }

        internal string BaseDirectory { get; set; }

        internal PrivoRia.Objects.UserInfo CMUserInfo { get; set; }

        /// <summary>
        /// Every assignment, even one with an unchanged value, invalidates the cloud and desktop
        /// mail merge ribbon buttons so Office asks again for their state.
        /// </summary>
        public bool ConnectedToOutlook
        {
            get
            {
                return _connectedToOutlook;
            }
            set
            {
                _connectedToOutlook = value;
                adxRBExplorerMailMergeCloud.Invalidate();
                adxRBExplorerMailMergeDesktop2.Invalidate();
            }
        }

        public bool ConfigurationDetailsLogged { get; set; }

        /// <summary>
        /// Returns the base URL from Settings, falling back to the application's default
        /// PrivoRiaURL when Settings is null or reading it throws.
        /// </summary>
        internal string PrivoRiaURL
        {
            get
            {
                try
                {
                    if (Settings != null)
                    {
                        return Settings.PrivoRiaBaseURL;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                return PrivoRia.Properties.Settings.Default.PrivoRiaURL;
            }
        }

        internal string Cookie { get; set; }

        /// <summary>
        /// The as-cast yields null when the framework's current instance is not this module type.
        /// </summary>
        public static AddinModule CurrentInstance
        {
            get
            {
                return ADXAddinModule.CurrentInstance as AddinModule;
            }
        }

        /// <summary>
        /// Appends "dashboard" directly to the base URL, so the base needs a trailing slash:
        /// "&lt;base&gt;/" gives "&lt;base&gt;/dashboard", while a base without one would run the
        /// two parts together.
        /// </summary>
        internal string DashboardURL
        {
            get
            {
                try
                {
                    if (Settings != null)
                    {
                        return Settings.PrivoRiaBaseURL + "dashboard";
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                return PrivoRia.Properties.Settings.Default.PrivoRiaURL + "dashboard";
            }
        }

        internal PrivoRia.Objects.EmailTrackingHelper EmailTrackingHelper { get; set; }

        internal bool FirstExplorerCreated { get; set; }

        internal bool FirstRun { get; set; }

        internal bool HasExplorerRegionCompletedFirstLoad { get; set; }

        internal bool IEVersionCheckComplete { get; set; }

        internal bool InvalidIEVersion { get; set; }

        internal bool IsCreatingCloudMailMergeItem { get; set; }

        internal bool IsExchange { get; set; }

        internal bool IsGetStartedDoneWith { get; set; }

        /// <summary>
        /// False when no user info is loaded; otherwise the internal-communication flag from the
        /// user data.
        /// </summary>
        internal bool IsICUser { get { return CMUserInfo != null && CMUserInfo.data.is_internal_communication; } }

        internal bool IsOutlook2007 { get; set; }

        /// <summary>
        /// The same AppData\PrivoRia\Log\ path that SendLogFiles builds, computed once and cached
        /// in the static _dir, so later reads reuse the first result.
        /// </summary>
        private static String LogDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_dir))
                {
                    _dir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                    if (!_dir.LastIndexOf("\\").Equals(_dir.Length))
                    {
                        _dir += "\\";
                    }
                    _dir += "PrivoRia\\Log\\";
                }
                return _dir;
            }
        }

        internal String OSFriendlyName { get; set; }

        /// <summary>
        /// The as-cast yields null if the host application is not Outlook.
        /// </summary>
        public Microsoft.Office.Interop.Outlook._Application OutlookApp
        {
            get
            {
                return HostApplication as Microsoft.Office.Interop.Outlook._Application;
            }
        }

        internal String OutlookProductName { get; set; }

        internal Redemption.RDOSession RedemptionSession { get; set; }

        internal TorneLin.SFUserInfo SalesForceUserInfo { get; set; }

        internal TorneLin.CMSettings Settings { get; set; }

        internal TorneLin.CMConnect CMConnectInstance { get; set; }

        internal PrivoRia.Objects.CMConnectWatcher CMConnectWatcherInstance { get; set; }

        internal bool ShowInfoMessage { get; set; }

        internal bool SolutionInitialized { get; set; }

        internal Boolean? UpdateAvailable { get; set; }

        internal bool UpdateInstalled { get; set; }

        /// <summary>
        /// Returns the read-tracking URL prefix that a session value is appended to; customApiUrl
        /// replaces the base URL when given. For a base of "&lt;base&gt;/" the result is
        /// "&lt;base&gt;/api/v1/read?cm_session=". An empty customApiUrl is not null, so it gives
        /// the relative "api/v1/read?cm_session=".
        /// </summary>
        internal string UrlReadTimeImagePrefix(string customApiUrl = null)
        {
            if (customApiUrl == null)
            {
                return Settings.PrivoRiaBaseURL + "api/v1/read?cm_session=";
            }
            return customApiUrl + "api/v1/read?cm_session=";
        }

        /// <summary>
        /// Same rule as the read prefix but for the tracker path: a base of "&lt;base&gt;/" gives
        /// "&lt;base&gt;/api/v1/tracker?cm_session=", and a non-null customApiUrl takes its place.
        /// </summary>
        internal string UrlEmailTrackingImagePrefix(string customApiUrl = null)
        {
            if (customApiUrl == null)
            {
                return Settings.PrivoRiaBaseURL + "api/v1/tracker?cm_session=";
            }
            return customApiUrl + "api/v1/tracker?cm_session=";
        }

        /// <summary>
        /// The explorer is used as the dialog owner and released only after ShowPreferences
        /// returns; that is safe because the dialog is modal, so it has closed by then.
        /// </summary>
        private void adxCommandBarButtonBarPreferences_Click(object sender)
        {
            Explorer _explorer = OutlookApp.ActiveExplorer();
            ShowPreferences(_explorer);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(_explorer);
            _explorer = null;
        }

        private void adxCommandBarButtonSendingPreferences_Click(object sender)
        {
            Explorer _explorer = OutlookApp.ActiveExplorer();
            ShowPreferences(_explorer);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(_explorer);
            _explorer = null;
        }

        /// <summary>
        /// Flips the button between down ("Email Tracking ON, Salesforce OFF") and up ("Email
        /// Tracking OFF, Salesforce ON"), then finds the active explorer's wrapper so the sidebar
        /// reprocesses the selection under the new view. The explorer is released as soon as its id
        /// is known, because only the id is needed for the wrapper lookup.
        /// </summary>
        private void adxCommandBarButtonToggleSidebarView_Click(object sender)
        {
            if (this.adxCommandBarButtonToggleSidebarView.State == ADXMsoButtonState.adxMsoButtonUp)
            {
                this.adxCommandBarButtonToggleSidebarView.State = ADXMsoButtonState.adxMsoButtonDown;
                ((ADXCommandBarControl)this.adxCommandBarButtonToggleSidebarView).Caption = "Email Tracking ON, Salesforce OFF";
            }
            else
            {
                this.adxCommandBarButtonToggleSidebarView.State = ADXMsoButtonState.adxMsoButtonUp;
                ((ADXCommandBarControl)this.adxCommandBarButtonToggleSidebarView).Caption = "Email Tracking OFF, Salesforce ON";
            }

            Explorer _explorer = OutlookApp.ActiveExplorer();
            System.Guid explorerGuid = GetExplorerIdByMatchingExplorer(_explorer);
            System.Runtime.InteropServices.Marshal.ReleaseComObject(_explorer);
            _explorer = null;

            ExplorerWrapper ew = this.wrappedExplorers[explorerGuid];
            if (ew != null)
            {
                ew.ProcessSelection();
            }
            else
            {
                Log.Error("ActiveExplorer is null!");
            }
        }

        /// <summary>
        /// The "who called" log entry is wrapped in its own try with an empty catch, so a broken
        /// logger cannot stop disposal. Designer components are disposed only on an explicit
        /// dispose, before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                using (Log.DebugCall())
                {
                    Log.Info("Who called Dispose()? disposing=" + disposing.ToString());
                }
            }
            catch
            {
                // who called dispose I cannot log it if I cannot log
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sends one test PUT to the api/v1/ endpoint with fixed sample values and the current
        /// session Cookie. The query string is built by hand as
        /// "&lt;uuid&gt;/?cm_subject=...&amp;cm_to=...", with each value URL-encoded, e.g. "Test
        /// Email" becomes "Test+Email" and "Outlook 2016" becomes "Outlook+2016". The message box
        /// shows "Success!" with whatever status and description come back, and exceptions are only
        /// logged.
        /// </summary>
        private void adxRibbonButtonTest_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
        {
            using (Log.DebugCall())
            {
                try
                {
                    string baseUrl;
                    string parameters = "";
                    PrivoRia.Objects.PUTEmailRequest data = new PrivoRia.Objects.PUTEmailRequest();
                    baseUrl = (Settings.PrivoRiaBaseURL + "api/v1/");

                    data.cm_subject = "Test Email";
                    data.cm_to = "recipient@customer.example";
                    data.cm_client_identifier = "Outlook 2016";
                    data.cm_client_identifier_version = "1.7.4.20";
                    data.links = "http://www.customer.example/tool/item-1?jktype=combinedrecs#contentwrapperToolSW,http://www.customer.example/data-converters/overview.html";
                    data.uuids = "233fd6bd-34aa-4279-9ea5-987009d5a5d6";

                    parameters = data.uuids + "/?cm_subject=" + System.Web.HttpUtility.UrlEncode(data.cm_subject) + "&cm_to=" + System.Web.HttpUtility.UrlEncode(data.cm_to) + "&cm_client_identifier=" + System.Web.HttpUtility.UrlEncode(data.cm_client_identifier) + "&cm_client_identifier_version=" + System.Web.HttpUtility.UrlEncode(data.cm_client_identifier_version);

                    string statusCode;
                    string status;
                    string description;
                    PrivoRia.Objects.WebRequests.PutEmailTest(baseUrl, Cookie, parameters, null, out statusCode, out status, out description);

                    string msg = "Success!" + System.Environment.NewLine + System.Environment.NewLine + status + " (" + description + ")";

                    System.Windows.Forms.MessageBox.Show(null, "Response received:" + System.Environment.NewLine + System.Environment.NewLine + msg, "Test Request", System.Windows.Forms.MessageBoxButtons.OK);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        private void adxRibbonButton1_OnClick(object sender, IRibbonControl control, bool pressed)
        {
        }
    }
}
