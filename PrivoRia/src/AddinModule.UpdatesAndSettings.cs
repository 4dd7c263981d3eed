/*
 * Handles the add-in's housekeeping: reading the current Explorer selection, opening the log
 * files, downloading and running the installer, one-time startup, checking registry browser
 * settings, opening a mail-merge draft, logging environment details, recording version changes,
 * reloading settings, patching ribbon XML and fetching Salesforce user info. InitializeSolution is
 * the startup path. It builds the tracking helper and the CMConnect watcher, derives the
 * version-check and updater URLs from Settings, applies the sidebar splitter and log-level
 * choices, and starts timerStartup. InstallUpdate relies on the urlUpdater value set there. The
 * methods share module state such as Settings, OutlookApp, Log and the flags SolutionInitialized,
 * UpdateInstalled and LogFileOpened, and most of them catch and log their own exceptions rather
 * than throwing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using AddinExpress.OL;
using TorneLin;
using PrivoRia.Objects;
using PrivoRia.Properties;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Redemption;
using Action = System.Action;
using Exception = System.Exception;

namespace PrivoRia
{
    public partial class AddinModule : ADXAddinModule
    {
        /// <summary>
        /// Returns the first selected item of the active Explorer only when it is a MailItem that
        /// the Submitted property does not report as already submitted. It returns null in every
        /// other case, including when an exception is caught and logged.
        /// </summary>
        internal MailItem GetSelectedMailItemFromMainExplorer()
        {
            using (Log.VerboseCall())
            {
                // get the selected email from outlook
                MailItem oMailItem = null;
                // If no Explorer is returned, reading Selection below throws into the catch, so
                // the method logs the error and returns null instead of failing.
                Microsoft.Office.Interop.Outlook.Explorer explorer = OutlookApp.ActiveExplorer();
                Selection selection = null;
                object selObject = null;
                try
                {
                    // get the selection from the main outlook explorer
                    selection = explorer.Selection;

                    // Outlook collections are 1-based, so the empty check must come before
                    // selection[1] is read, or that index would throw.
                    if (!(selection.Count > 0))
                    {
                        Log.Verbose("No selection");
                        goto Cleanup;
                    }

                    // Only the first item is examined; any further selected items are ignored.
                    selObject = selection[1];
                    var isSubmitted = false;
                    try
                    {
                        // Submitted is read by late-bound InvokeMember, so the same check works on
                        // whatever item type is selected. Items without that property throw, the
                        // empty catch swallows it, and isSubmitted stays false.
                        isSubmitted =
                            Convert.ToBoolean(
                                selObject.GetType()
                                    .InvokeMember("Submitted", BindingFlags.GetProperty, null, selObject,
                                        null));
                    }
                    catch(Exception)
                    { }

                    if (isSubmitted)
                    {
                        Log.Verbose("Skipping a submitted item");
                        goto Cleanup;
                    }

                    // This type test runs after the Submitted check, so a submitted mail item has
                    // already left through the earlier branch.
                    if (!(selObject is MailItem))
                    {
                        Log.Verbose("Skipping non-email item");
                        goto Cleanup;
                    }

                    oMailItem = selObject as MailItem;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                // Every exit reaches this label, including the gotos and the catch, so the
                // Selection COM reference is released on all paths. The returned MailItem is not
                // released here and stays with the caller.
                Cleanup:
                if (selection != null)
                {
                    try
                    {
                        Marshal.ReleaseComObject(selection);
                        selection = null;
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }
                explorer = null;
                selObject = null;
                return oMailItem;
            }
        }

        /// <summary>
        /// Sets up the TracerX binary and text log files in baseDirectory and opens them only on
        /// the first call. It returns the binary file's Open result, or false on later calls or on
        /// any exception.
        /// </summary>
        internal static bool InitLogging(string baseDirectory)
        {
            try
            {
                // LogFileOpened is set before the files are opened, so if Open throws, later calls
                // still take the else branch and never retry.
                if(!LogFileOpened)
                {
                    TracerX.Logger.DefaultBinaryFile.Name = "CMLog";
                    TracerX.Logger.DefaultBinaryFile.Directory = baseDirectory;
                    // Each file is capped at 5 MB; the binary log keeps 7 archives and the text
                    // log keeps 4.
                    TracerX.Logger.DefaultBinaryFile.MaxSizeMb = 5;
                    TracerX.Logger.DefaultBinaryFile.CircularStartSizeKb = 0;
                    TracerX.Logger.DefaultBinaryFile.CircularStartDelaySeconds = 0;
                    TracerX.Logger.DefaultBinaryFile.Archives = 7;
                    TracerX.Logger.DefaultBinaryFile.AppendIfSmallerThanMb = 0;

                    TracerX.Logger.DefaultTextFile.Name = "CMLog";
                    TracerX.Logger.DefaultTextFile.Directory = baseDirectory;
                    TracerX.Logger.DefaultTextFile.MaxSizeMb = 5;
                    TracerX.Logger.DefaultTextFile.Archives = 4;

                    LogFileOpened = true;

                    // Logger files will be encrypted using this password string.
                    TracerX.Logger.DefaultBinaryFile.Password = "LOG_FILE_PASSWORD";

                    // Set the root logger's levels so all messages get logged to the files,
                    TracerX.Logger.Root.BinaryFileTraceLevel = TracerX.TraceLevel.Verbose;
                    TracerX.Logger.Root.TextFileTraceLevel = TracerX.TraceLevel.Verbose;
                    TracerX.Logger.Root.ConsoleTraceLevel = TracerX.TraceLevel.Off; // keep this off, it's horribly slow
                    TracerX.Logger.Root.DebugTraceLevel = TracerX.TraceLevel.Off;  // keep this off, it's horribly slow

                    // Set the StandardData logger's levels.
                    TracerX.Logger.StandardData.BinaryFileTraceLevel = TracerX.TraceLevel.Verbose;
                    TracerX.Logger.StandardData.TextFileTraceLevel = TracerX.TraceLevel.Verbose;

                    // Open the log files using the current settings. 

                    TracerX.Logger.DefaultTextFile.Open();
                    // Only the binary file's Open result decides the return value; the text file's
                    // result is discarded.
                    return TracerX.Logger.DefaultBinaryFile.Open();
                }
                else
                {
                    // A repeated call turns binary tracing off on the root logger instead of
                    // reopening, so a second call disables binary logging from then on.
                    TracerX.Logger.Root.BinaryFileTraceLevel = TracerX.TraceLevel.Off;
                    return false;
                }

            }
            catch ( Exception ex)
            {
                // The log files may not be usable at this point, so the exception is written to
                // the console instead.
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Downloads the installer from urlUpdater into the roaming AppData PrivoRia folder, runs
        /// it passively, waits for it to finish, deletes it and reports the result by exit code. It
        /// returns true only when the installer exited with 0 in this call or in an earlier one.
        /// When UpdateAvailable is not true, nothing is downloaded and the manual-download prompt
        /// still appears.
        /// </summary>
        internal bool InstallUpdate()
        {
            using(Log.InfoCall())
            {
                bool bUpdateInstalled = false;
                string title = "PrivoRia - Updates";

                try
                {
                    System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

                    // reset the update reminder date
                    Settings.UpdateReminder = DateTime.MinValue;
                    // The reminder is cleared and saved before any other step, so it is reset even
                    // when the download or install fails later.
                    Settings.Save();

                    // Returning from inside the try still runs the finally block, so the wait
                    // cursor is restored on this path too.
                    if (UpdateInstalled)
                        return true; // return true because the "Please restart Outlook..." message will be shown on its own

                    // When this test fails, control falls through to the manual-download prompt
                    // with bUpdateInstalled still false.
                    if (UpdateAvailable == true)
                    {
                        // downlaod the file to the user's appdata
                        string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        if (!path.LastIndexOf("\\").Equals(path.Length)) path += "\\";
                        // DownloadFile does not create directories, so the PrivoRia folder must
                        // already exist. An existing PrivoRia.exe there is overwritten, and a
                        // missing folder throws into the catch with nothing installed.
                        path += "PrivoRia\\PrivoRia.exe";

                        WebClient client = new WebClient();
                        Log.InfoFormat("Downloading file {0}...", urlUpdater);
                        // DownloadFile blocks the calling thread until the whole file is written.
                        // HTTP or IO errors throw straight to the catch, which skips the install.
                        client.DownloadFile(urlUpdater, path);

                        // run the update
                        Process process = new Process();
                        process.StartInfo.FileName = path;
                        // WaitForExit blocks the calling thread until the installer closes, so the
                        // exit code is available once the temporary file has been deleted.
                        process.StartInfo.Arguments = "/install /passive";
                        process.Start();
                        process.WaitForExit();

                        // delete the file
                        File.Delete(path);

                        // check the exit code and let the user know if it was successful or not
                        if (process.HasExited && process.ExitCode == 0)
                        {
                            // UpdateInstalled holds for the session, so a later call returns true
                            // at once without downloading again.
                            UpdateInstalled = true;
                            Log.Info("Updated successfully");
                            MessageBox.Show("Updates downloaded. Please restart Outlook to complete installation.", title);
                            bUpdateInstalled = true;
                        }
                        else if (process.HasExited && process.ExitCode == -2147023294)
                        {
                            // user clicked cancel - that's okay, nothing went wrong
                            Log.WarnFormat("Update process cancelled by user: {0}", process.ExitCode);
                        }
                        else
                        {
                            // Other exit codes are only logged; bUpdateInstalled stays false, and
                            // that triggers the prompt below.
                            Log.ErrorFormat("Process ExitCode: {0}", process.ExitCode);
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }

                // The prompt runs on every outcome except a successful install in this call and
                // the early return for an earlier one. That includes a cancelled installer, an
                // exception, and no update being available.
                try
                {
                    // offer a manual download when the update was not installed
                    if (!bUpdateInstalled && MessageBox.Show($"The update did not install successfully. Please download{Environment.NewLine}and install the latest version from {Settings.PrivoRiaDomain}.{Environment.NewLine}{Environment.NewLine}Would you like to download the file now?", title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        // Process.Start given a URL hands it to the shell, which normally opens it
                        // in the default browser so the user can download the installer by hand.
                        Process.Start(urlUpdater);
                    }
                }
                catch(Exception ex)
                {
                    Log.Error(ex);
                }
                return bUpdateInstalled;
            }
        }

        /// <summary>
        /// Runs the one-time startup steps. SolutionInitialized is set only after all steps
        /// succeed, so an exception midway leaves it false, and a later call runs every step again
        /// from the start, creating a new helper and a new watcher.
        /// </summary>
        void InitializeSolution()
        {
            using(Log.InfoCall())
            {
                try
                {
                    if(SolutionInitialized)
                    {
                        Log.Warn("Solution already initialized");
                        return;
                    }

                    EmailTrackingHelper = new EmailTrackingHelper();

                    // CMConnect relays the request files (CMConnect_*.xml) to the backend and
                    // writes the answers the watcher reads.
                    CMConnectInstance = new TorneLin.CMConnect();
                    CMConnectWatcherInstance = new CMConnectWatcher();
                    // The watcher starts before the URLs and the UI below are set up.
                    CMConnectWatcherInstance.StartWatching();

                    // Both URLs are built by appending fixed relative paths to PrivoRiaBaseURL, so
                    // that setting must end with a slash. For such a base, the updater URL becomes
                    // the base followed by Outlook/PrivoRia.exe.
                    urlVersionCheck = CurrentInstance.Settings.PrivoRiaBaseURL + "Outlook/ADXVersion.xml";
                    urlUpdater = Settings.PrivoRiaBaseURL + "Outlook/PrivoRia.exe";

                    CheckOutlookProductName();

                    // The PrivoRia command bar and main menu stay only when IsOutlook2007 is true;
                    // in other versions both are hidden and kept off the ribbon.
                    if(!IsOutlook2007)
                    {
                        // hide the PrivoRia menu and toolbar
                        adxOlExplorerCommandBar1.Visible = false;
                        adxOlExplorerCommandBar1.UseForRibbon = false;
                        adxOlExplorerMainMenu1.UseForRibbon = false;
                        adxOlExplorerMainMenu1.Visible = false;
                    }

                    // update version label
                    adxRLExplorerVersion.Caption = $"Version: {GetAddinVersion().ToString()}";
                    // Invalidate makes the ribbon ask for the label again, so the new caption is
                    // displayed.
                    adxRLExplorerVersion.Invalidate();

                    // The same splitter setting is applied to the explorer region and to the
                    // dashboard inspector region, so sidebar resizing is allowed in both or in
                    // neither.
                    if(Settings.AllowSidebarResizing)
                    {
                        // enable dragging of sidebar
                        adxOlFCIExplorerRegion.Splitter = ADXOlSplitterBehavior.Standard;
                        adxDashboardInspectorRegionItem.Splitter = ADXOlSplitterBehavior.Standard;
                    }
                    else
                    {
                        // disable dragging of sidebar
                        adxOlFCIExplorerRegion.Splitter = ADXOlSplitterBehavior.None;
                        adxDashboardInspectorRegionItem.Splitter = ADXOlSplitterBehavior.None;
                    }

                    // set log level to the user selected level
                    TracerX.TraceLevel traceLevel = TracerX.TraceLevel.Verbose;
                    // LoggingLevel is a power of two from 1 to 64, mapped from Off at 1 up to
                    // Verbose at 64; for example, 16 gives Info. Any other value, including 0,
                    // falls back to Verbose. Only the text-file levels change here; the
                    // binary-file levels stay as InitLogging left them.
                    switch(Settings.LoggingLevel)
                    {
                        case 64:
                            traceLevel = TracerX.TraceLevel.Verbose;
                            break;
                        case 32:
                            traceLevel = TracerX.TraceLevel.Debug;
                            break;
                        case 16:
                            traceLevel = TracerX.TraceLevel.Info;
                            break;
                        case 8:
                            traceLevel = TracerX.TraceLevel.Warn;
                            break;
                        case 4:
                            traceLevel = TracerX.TraceLevel.Error;
                            break;
                        case 2:
                            traceLevel = TracerX.TraceLevel.Fatal;
                            break;
                        case 1:
                            traceLevel = TracerX.TraceLevel.Off;
                            break;
                        default:
                            traceLevel = TracerX.TraceLevel.Verbose;
                            break;
                    }
                    TracerX.Logger.Root.TextFileTraceLevel = traceLevel;
                    TracerX.Logger.StandardData.TextFileTraceLevel = traceLevel;
                    Log.InfoFormat("Logging level set to {0}", traceLevel);

                    // we are going to make sure we are logged in on the first timeout, then log in all the other functions called off of the timer until we know it's true...
                    timerStartup.Interval = 2000; // two seconds
                    timerStartup.Tick += timerStartup_Tick;
                    Log.Info("Starting timerStartup timer");
                    timerStartup.Start();

                    // This flag is set last, after the timer has started, so the early-return
                    // guard above trips only once every step has succeeded.
                    SolutionInitialized = true;
                }
                catch(Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Returns false when the major browser version is below 10, or when the per-user emulation
        /// value for Outlook under browserKeyPath is below 9000. It returns true when either
        /// registry key is missing or when a missing emulation value is created successfully, and
        /// false when an exception reaches the outer catch.
        /// </summary>
        internal bool IsValidIEConfig()
        {
            using (Log.InfoCall())
            {
                bool ret = false;

                RegistryKey parentKeyLocalMachine = null, ieKeyLocalMachine = null;
                RegistryKey parentKeyCurrentUser = null, ieKeyCurrentUser = null;

                string keyPath = @"SOFTWARE\Microsoft\Internet Explorer";
                object value = null;
                int ieVers = 0, ieSvcVers = 0, emulationVers = 0;
                char decSep = '.';

                try
                {
                    parentKeyLocalMachine = Registry.LocalMachine;
                    try
                    {
                        ieKeyLocalMachine = parentKeyLocalMachine.OpenSubKey(keyPath);
                    }
                    catch(Exception ex)
                    {
                        Log.Error(ex);
                    }

                    if (null == ieKeyLocalMachine)
                    {
                        Log.Error("Unexpected - no IE key");
                        return true; // don't flag it
                    }

                    try
                    {
                        value = ieKeyLocalMachine.GetValue("Version", null);
                        if (null != value)
                        {
                            // Only the major part is kept: a Version string such as 9.11.1 is
                            // split on '.' and parsed to 9. A parse failure is caught below and
                            // leaves the version at 0.
                            ieVers = Int32.Parse(value.ToString().Split(decSep)[0]);
                            Log.InfoFormat("IE version = {0}", ieVers);
                        }
                        else
                        {
                            Log.Warn("Could not retrieve Version value");
                        }

                        value = ieKeyLocalMachine.GetValue("svcVersion", null);
                        if (null != value)
                        {
                            // svcVersion is parsed the same way; if it is missing or unparsable,
                            // ieSvcVers stays 0 and the fallback below takes over.
                            ieSvcVers = Int32.Parse(value.ToString().Split(decSep)[0]);
                            Log.DebugFormat("IE version (svc) = {0}", ieSvcVers);
                        }
                        else
                        {
                            Log.Warn("No svcVersion key");
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.Error(ex);
                    }

                    parentKeyCurrentUser = Registry.CurrentUser;
                    try
                    {
                        // browserKeyPath is opened read-only under HKEY_CURRENT_USER; when the key
                        // is absent the method returns true without checking versions.
                        ieKeyCurrentUser = parentKeyCurrentUser.OpenSubKey(browserKeyPath);
                    }
                    catch(Exception ex)
                    {
                        Log.Error(ex);
                    }

                    if (null == ieKeyCurrentUser)
                    {
                        Log.WarnFormat("Unexpected; key '{0}' doesn't exist", (object)browserKeyPath);
                        return true; // a null can be normal, don't flag it
                    }

                    value = null;
                    try
                    {
                        // Four spellings of the executable name are tried in turn, and the first
                        // one that returns a value is used.
                        value = ieKeyCurrentUser.GetValue("OUTLOOK.EXE");
                        if (null == value)
                        { value = ieKeyCurrentUser.GetValue("outlook.exe"); }
                        if (null == value)
                        { value = ieKeyCurrentUser.GetValue("OUTLOOK.exe"); }
                        if (null == value)
                        { value = ieKeyCurrentUser.GetValue("outlook.EXE"); }
                    }
                    catch(Exception ex)
                    {
                        Log.Error(ex);
                    }

                    if(null != value)
                    {
                        // The value is parsed as a whole integer; a non-numeric value throws into
                        // the outer catch, and the method returns false.
                        emulationVers = Int32.Parse(value.ToString());
                        Log.DebugFormat("Emulation version = {0}", emulationVers);
                    }
                    else
                    {
                        Log.Error("No OUTLOOK.exe emulation key! Creating");
                        // When creating the value succeeds, the check passes without comparing
                        // versions. When it fails, emulationVers stays 0, and the comparison below
                        // returns false.
                        if(CreateBrowserKey(false))
                        {
                            ret = true; // assume it's okay to avoid crash loops
                            return ret;
                        }
                        // else fail
                    }

                    // svcVersion takes precedence; the major number from Version is used only when
                    // svcVersion was missing or could not be parsed.
                    if (ieSvcVers == 0)
                    {
                        ieSvcVers = ieVers;
                    }

                    // For example, svc 11 with emulation 11001 passes, svc 11 with emulation 8000
                    // fails, and svc 9 fails whatever the emulation value is.
                    if ((ieSvcVers < 10)
                    || ((ieSvcVers >= 10) && (emulationVers < 9000)))
                    {
                        Log.Error("Invalid IE config");
                        ret = false;
                    }
                    else
                    {
                        ret = true;
                    }
                }
                catch(Exception ex)
                {
                    Log.Error(ex);
                }
                return ret;
            }
        }

        internal bool IsTaskPanePrivoRiaVisible()
        {
            try
            {
                return false;
            }
            catch(Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Creates a new mail item, marks it with a yes/no user property CM-MMItem set to true and
        /// BillingInformation CMM, and displays it. Both marks are written before Display, so the
        /// item already carries them when its window opens.
        /// </summary>
        void LaunchCloudMailMerge()
        {
            using (Log.VerboseCall())
            {
                MailItem mi = null;
                UserProperties props = null;
                UserProperty prop = null;
                try
                {
                    mi = OutlookApp.CreateItem(OlItemType.olMailItem) as MailItem;

                    if(null == mi)
                    {
                        Log.Error("Can't create MailItem!");
                        return;
                    }

                    props = mi.UserProperties;
                    // AddToFolderFields is false, so the property is added to this item only, not
                    // to the folder's field list.
                    prop = props.Add("CM-MMItem", OlUserPropertyType.olYesNo, false, Type.Missing);
                    prop.Value = true;
                    mi.BillingInformation = "CMM";
                    mi.Display(null);
                }
                catch(Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    // UserProperties and UserProperty are released in finally, so their COM
                    // references are freed on every path; mi is not released here.
                    if(null != props)
                    {
                        Marshal.ReleaseComObject(props);
                        props = null;
                    }

                    if(null != prop)
                    {
                        Marshal.ReleaseComObject(prop);
                        prop = null;
                    }
                }
            }
        }

        /// <summary>
        /// Writes diagnostic details to the log in four stages: logger and host settings, connected
        /// COM add-ins, message stores, and running process names. Each stage has its own try, so a
        /// failure in one does not stop the next.
        /// </summary>
        void LogEnvironmentDetails()
        {
            using(Log.InfoCall())
            {
                try
                {
                    Log.Info(string.Format("Logger MaxSizeMb: {0}", TracerX.Logger.DefaultBinaryFile.MaxSizeMb));
                    Log.Info(string.Format("Logger FullFilePolicy: {0}", TracerX.Logger.DefaultBinaryFile.FullFilePolicy));
                    Log.Info(string.Format("Logger Archives: {0}", TracerX.Logger.DefaultBinaryFile.Archives));
                    Log.Info(string.Format("Logger AppendIfSmallerThanMb: {0}", TracerX.Logger.DefaultBinaryFile.AppendIfSmallerThanMb));
                    Log.Info(string.Format("Logger UseKbForSize: {0}", TracerX.Logger.DefaultBinaryFile.UseKbForSize));

                    // OSFriendlyName is stored on the module here, not only logged.
                    OSFriendlyName = CMUtility.GetOsFriendlyName();
                    Log.InfoFormat("Outlook version: {0}", OutlookApp.Version);
                    Log.InfoFormat("Outlook bitness: {0}", HostBitness);
                    Log.InfoFormat("Outlook profile: {0}", OutlookProfileName);
                    Log.InfoFormat("Outlook Shutdownbehavior: {0}", OutlookShutdownBehavior);
                    Log.InfoFormat("HostStartMode: {0}", HostStartMode);

                    try
                    {
                        Log.InfoFormat("Install language: {0}", OutlookApp.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDInstall)); // small letter l (L)
                        Log.InfoFormat("UI language: {0}", OutlookApp.LanguageSettings.get_LanguageID(MsoAppLanguageID.msoLanguageIDUI)); // capital letter i (I)
                    }
                    catch(Exception ex)
                    {
                        Log.Error(ex);
                    }

                    string sAssemblyVersion = "";
                    sAssemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    Log.InfoFormat("Add-in version: {0}", sAssemblyVersion);
                    Log.InfoFormat("Add-In directory: {0}", BaseDirectory);
                    Log.InfoFormat("RegistryKey: {0}", RegistryKey);
                    Log.InfoFormat("ADXStartMode: {0}", StartMode);
                    Log.InfoFormat("Windows version: {0}", OSFriendlyName);
                    Log.Info(string.Format("TestMode: {0}", Properties.Settings.Default.TestMode));
                    Log.InfoFormat("Redemption version: {0}", RedemptionSession.Version);

                    Log.Debug(string.Format("ServicePointManager.MaxServicePoints: {0}", System.Net.ServicePointManager.MaxServicePoints));
                    Log.Debug(string.Format("ServicePointManager.SecurityProtocol: {0}", System.Net.ServicePointManager.SecurityProtocol));
                    Log.Debug(string.Format("ServicePointManager.MaxServicePointIdleTime: {0}", System.Net.ServicePointManager.MaxServicePointIdleTime));
                    Log.Debug(string.Format("ServicePointManager.DefaultConnectionLimit: {0}", System.Net.ServicePointManager.DefaultConnectionLimit));
                    Log.Debug(string.Format("ServicePointManager.DefaultPersistentConnectionLimit: {0}", System.Net.ServicePointManager.DefaultPersistentConnectionLimit));
                    Log.Debug(string.Format("ServicePointManager.DnsRefreshTimeout: {0}", System.Net.ServicePointManager.DnsRefreshTimeout));
                    Log.Debug(string.Format("ServicePointManager.EnableDnsRoundRobin: {0}", System.Net.ServicePointManager.EnableDnsRoundRobin));
                    Log.Debug(string.Format("ServicePointManager.Expect100Continue: {0}", System.Net.ServicePointManager.Expect100Continue));
                    Log.Debug(string.Format("ServicePointManager.UseNagleAlgorithm: {0}", System.Net.ServicePointManager.UseNagleAlgorithm));
                    Log.Debug(string.Format("ServicePointManager.CheckCertificateRevocationList: {0}", System.Net.ServicePointManager.CheckCertificateRevocationList));
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                try
                {
                    COMAddIns addIns = OutlookApp.COMAddIns;

                    Log.InfoFormat("{0} Registered Add-Ins", addIns.Count);
                    ArrayList addInList = new ArrayList();

                    // COMAddIns is 1-based, so the loop runs from 1 through Count inclusive; a
                    // failure on one add-in is logged and the loop moves on.
                    for (int cnt = 1; cnt <= addIns.Count; cnt++)
                    {
                        try
                        {
                            COMAddIn comAddIn = addIns.Item(cnt);

                            // Only add-ins with Connect set to true are listed. Each COMAddIn is
                            // released whether it is listed or not, unless reading it throws
                            // first.
                            if (comAddIn.Connect)
                            {
                                addInList.Add(string.Format("{0} ({1})", comAddIn.ProgId, comAddIn.Description));
                                Log.InfoFormat(" - {0} ({1})", comAddIn.Description, comAddIn.ProgId);
                            }

                            Marshal.ReleaseComObject(comAddIn);
                            comAddIn = null;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                _NameSpace ns = OutlookApp.GetNamespace("MAPI");
                _Stores stores = null;
                try
                {
                    stores = ns.Stores;
                    Log.InfoFormat("{0} message stores", stores.Count);
                    // Stores is also 1-based, so indexing starts at 1.
                    for (int cnt = 1; cnt <= stores.Count; cnt++)
                    {
                        string displayName = null;
                        string exchangeStoreType = null;
                        string isCachedExchange = null;
                        string isDataFileStore = null;
                        // Each property is read in its own try so partial details survive. If the
                        // combined line below throws, the catch logs whichever values were read.
                        try
                        {
                            _Store store = stores[cnt];
                            try
                            {
                                displayName = store.DisplayName;
                            }
                            catch { }
                            try
                            {
                                exchangeStoreType = store.ExchangeStoreType.ToString();
                            }
                            catch { }
                            try
                            {
                                isCachedExchange = store.IsCachedExchange.ToString();
                            }
                            catch { }
                            try
                            {
                                isDataFileStore = store.IsDataFileStore.ToString();
                            }
                            catch { }
                            Log.InfoFormat(" - {0} ({1}) IsCachedExchange={2} IsDataFileStore={3}", store.DisplayName, store.ExchangeStoreType, store.IsCachedExchange, store.IsDataFileStore);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                            Log.InfoFormat(" - {0} ({1}) IsCachedExchange={2} IsDataFileStore={3}", displayName, exchangeStoreType, isCachedExchange, isDataFileStore);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                // Log all of the running processes
                Process process = null;
                ArrayList processList = new ArrayList();

                try
                {
                    // Only process names are collected; an exception stops collection but still
                    // logs the names gathered so far.
                    foreach (Process proc in Process.GetProcesses())
                    {
                        process = proc;
                        processList.Add(process.ProcessName);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                // The list is passed as an extra argument to Log.Verbose, not formatted into the
                // message text.
                Log.Verbose("Running processes:", processList);
            }
        }

        void RecordVersionChange()
        {
            using (Log.InfoCall())
            {
                try
                {
                    if((null != Settings))
                    {
                        // A malformed stored string makes the Version constructor throw; the catch
                        // logs it and the stored value is left as it was.
                        Version Saved = string.IsNullOrEmpty(Settings.CMVersion) ? new Version() : new Version(Settings.CMVersion);
                        if(0 != (GetAddinVersion().CompareTo(Saved)))
                        {
                            Log.InfoFormat("AddinModule.RecordVersionChange: Version changed from {0} to {1}", Saved, GetAddinVersion());
                            Settings.CMVersion = GetAddinVersion().ToString();
                            Settings.Save();
                        }
                    }
                }
                catch(Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Forces a refresh of the settings
        /// </summary>
        internal void RefreshSettings()
        {
            try
            {
                Log.Info("Reloading CM settings");
                // If constructing CMSettings throws, the assignment never happens and the previous
                // Settings instance stays in use.
                Settings = new CMSettings();
            }
            catch(Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Finds the first line of ribbonXML that contains the tab's IdMso and turns its getVisible
        /// callback attribute into a fixed visible attribute, then rejoins the lines. For example,
        /// with visible true, getVisible="getVisible_Callback" on that line becomes visible="true".
        /// Lines must be separated by Environment.NewLine for the per-line match to work.
        /// </summary>
        string ReplaceGetVisibleWithVisible(string ribbonXML, ADXRibbonTab aBuiltinRibbonTab, bool visible)
        {
            using (Log.VerboseCall())
            {
                // Hack! Prevents exception: "The RibbonManager callback for building the ribbon didn't hook up to any method"
                // Need this because in the XML string I'm putting getVisible="getVisible_Callback". This is an attribute handled by the RibbonManager, but I also have a
                // callback method there as a third way of forcing a correct ribbon state. In the RibbonManager execution order, the manager attribute is applied before my callback method, and the error is thrown.
                // This is a secret feature behavior, since the 'visible="false"' override parameter is not supported directly in the RibbonManager, so I introduced it through a hack here.
                // If the RibbonManager gets executed /after/ my getVisible_Callback method, then this function could be skipped. Currently this will just have no effect.
                string ret = String.Empty;

                try
                {
                    string[] lines = ribbonXML.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    for (int i = 0; i < lines.Length; i++)
                    {
                        if (lines[i].Contains(aBuiltinRibbonTab.IdMso))
                        {
                            Log.VerboseFormat("Forcing Ribbon refresh for control {0} (Type: {1})", aBuiltinRibbonTab.Id, aBuiltinRibbonTab);
                            lines[i] = lines[i].Replace("getVisible=\"getVisible_Callback\"", String.Format("visible=\"{0}\"", visible.ToString().ToLower()));
                            // Only the first matching line is changed; later lines with the same
                            // IdMso keep their callback.
                            break;
                        }
                    }

                    for (int i = 0; i < lines.Length; i++)
                    {
                        // Every line gets a NewLine appended, the last one included, so the result
                        // ends with one more NewLine than the input. If ribbonXML or the tab is
                        // null, the exception is logged and an empty string is returned.
                        ret += lines[i] + Environment.NewLine;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                return ret;
            }
        }

        /// <summary>
        /// Fetches Salesforce user info with the session Cookie when none is cached or when refresh
        /// is true, and then adds the outlookCategoryAddedToSalesForce category in dark orange.
        /// With cached info and refresh false, it only logs.
        /// </summary>
        internal void SalesForceCheckLogin(bool refresh)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if ((null == SalesForceUserInfo) || refresh)
                    {
                        Log.Debug("Getting Salesforce user info using the session cookie");

                        // The result replaces the cached value even when it is null, so a failed
                        // lookup clears earlier info, and the next call fetches again even without
                        // refresh.
                        SalesForceUserInfo = TorneLin.SFWebService.GetUserInfo(Cookie, true);

                        if (null == SalesForceUserInfo)
                        {
                            Log.Warn("SalesForceUserInfo is still null");
                        }
                        else
                        {
                            Log.DebugFormat("SalesForceUserInfo: Org ID: {0}; User ID: {1}; Email: {2}", SalesForceUserInfo.org_id, SalesForceUserInfo.user_id, SalesForceUserInfo.salesforce_bcc_email);
                        }

                        // The category is added whether or not the lookup returned user info.
                        OutlookUtility.AddOutlookCategory(outlookCategoryAddedToSalesForce, OlCategoryColor.olCategoryColorDarkOrange);
                    }
                    else
                    {
                        Log.Verbose("Salesforce UserInfo is good");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }
    }
}
