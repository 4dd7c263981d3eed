/*
 * Relays request files to the web service and turns the answers into files in one per-user folder.
 * The constructor finds the folder, deletes request files left from before, and starts a watcher
 * on CMConnect_*.xml. Each watcher event queues the path; BeginProcessFiles takes the whole queue
 * and starts a task that runs ProcessFiles. Batches run one at a time under processFilesLock, and
 * each file is deleted once handled. A file with one connect element is sent through
 * CMWebRequest.Connect, and the response is routed by HTTP method and prefix to a writer. A file
 * whose exit element reads true stops the watcher and raises Completed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Text;
using TracerX;
using System.Threading.Tasks;

namespace TorneLin
{
    /// <summary>
    /// Watches the per-user PrivoRia folder for CMConnect_*.xml request files, sends each one to
    /// the web service, and writes any templates, folders or session keys it gets back as new files
    /// in the same folder.
    /// </summary>
    public class CMConnect
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("CMConnect");
        /// <summary>
        /// Configured once in StartWatching. It is disabled again only when an exit request is
        /// read.
        /// </summary>
        private FileSystemWatcher watcher = new FileSystemWatcher();
        /// <summary>
        /// Paths queued by watcher events. Watcher callbacks and BeginProcessFiles read and change
        /// this list under a lock on the list itself.
        /// </summary>
        private List<string> listFilestoProcess = new List<string>();
        /// <summary>
        /// Held while a batch is processed, so two tasks never work on the same file at once.
        /// </summary>
        private readonly object processFilesLock = new object();
        /// <summary>
        /// Set once by the constructor and used as a string prefix for every path this class
        /// builds, so it must end in a separator. If GetFolderPath fails it is empty, and those
        /// paths become bare file names relative to the current directory.
        /// </summary>
        private string folderPath = "";

        /// <summary>
        /// The order matters: the folder is needed by both later calls. Cleanup runs before
        /// watching starts, so request files already in the folder at start-up are deleted without
        /// being sent.
        /// </summary>
        public CMConnect()
        {
            using (Log.VerboseCall())
            {
                this.folderPath = this.GetFolderPath();
                this.CleanUpMissedFiles(); 
                this.StartWatching();
            }
        }
        /// <summary>
        /// Raised from ProcessFiles on the thread-pool task, while processFilesLock is still held.
        /// Handlers should not assume the thread that created this object.
        /// </summary>
        public event EventHandler Completed;

        /// <summary>
        /// Takes a snapshot of the queue and clears it under the same lock the watcher handler
        /// uses, so no path is lost or taken twice. A task is started even when the snapshot is
        /// empty; that batch only logs "Processing 0 files".
        /// </summary>
        private void BeginProcessFiles()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    string[] filesToProcess;
                    lock (this.listFilestoProcess)
                    {
                        filesToProcess = this.listFilestoProcess.ToArray();
                        this.listFilestoProcess.Clear();
                    }
                    // ProcessFiles catches its own exceptions, so failures inside a batch are
                    // logged rather than left on the task.
                    Task.Factory.StartNew(() => this.ProcessFiles(filesToProcess));
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Any error here, such as an unusable folder path, is logged, and the watcher stays
        /// disabled. No request is then relayed.
        /// </summary>
        private void StartWatching()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    Log.DebugFormat("Watching '{0}'", this.folderPath);
                    this.watcher.Path = this.folderPath;
                    this.watcher.IncludeSubdirectories = false;
                    // LastWrite and Attributes can each raise an event for the same file.
                    // Duplicates are removed only while a path is still waiting in the list. A
                    // path that has already been handed to a task can be queued again; batches run
                    // one at a time, so the later run reads the file whole or logs that it no
                    // longer exists.
                    this.watcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.Attributes;
                    // Only top-level files that match this pattern raise events. Response files
                    // use other names, so the class does not react to what it writes itself.
                    this.watcher.Filter = "CMConnect_*.xml";
                    this.watcher.Changed += new FileSystemEventHandler(watcher_Changed);
                    // Creation and changes go to the same handler, so a new file is usually queued
                    // by more than one event.
                    this.watcher.Created += new FileSystemEventHandler(watcher_Changed);
                    this.watcher.EnableRaisingEvents = true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// With no subscribers nothing happens.
        /// </summary>
        protected virtual void OnCompleted()
        {
            if (this.Completed != null)
                this.Completed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs on a task. The lock covers the whole loop, so a batch started by a later event
        /// waits until this one finishes. A failure in one file is caught inside the loop and does
        /// not stop the rest.
        /// </summary>
        private void ProcessFiles(string[] filesToProcess)
        {
            using (Log.VerboseCall()) 
            {
                try
                {
                    Log.DebugFormat("Processing {0} files", filesToProcess.Length);
                    // The lock applies to the entire foreach that follows.
                    lock (this.processFilesLock)
                    foreach (string fileToProcess in filesToProcess)
                    {
                        try
                        {
                            // The file can already be gone if an earlier batch handled it and
                            // deleted it after a duplicate event.
                            if (File.Exists(fileToProcess))
                            {
                                XmlDocument doc = new XmlDocument();
                                // Load throws on malformed XML or on a file still open for
                                // writing. The catch below logs the error, and the delete step is
                                // skipped, so the file stays until a later event queues it again.
                                doc.Load(fileToProcess);
                                if (doc != null)
                                {
                                    XmlNode node = null;

                                    // GetElementsByTagName matches at any depth. Zero matches or
                                    // more than one leave node null, and the file is then treated
                                    // as a possible exit request.
                                    XmlNodeList nodeList = doc.GetElementsByTagName("connect");
                                    if (nodeList != null)
                                    {
                                        if (nodeList.Count == 1)
                                        {
                                            node = nodeList[0];
                                        }
                                    }

                                    if (node != null)
                                    {
                                        Log.Verbose("'connect' element found");
                                        string url = string.Empty;
                                        string method = string.Empty;
                                        string content = string.Empty;
                                        string accept = string.Empty;
                                        string query = string.Empty;
                                        string cookie = string.Empty;
                                        string data = string.Empty;
                                        //additional fields
                                        string emailSessionKey = string.Empty;

                                        // Child names are matched exactly and case-sensitively.
                                        // Unknown children are ignored, a repeated child keeps its
                                        // last value, and missing ones stay empty strings.
                                        foreach (XmlNode child in node.ChildNodes)
                                        {
                                            switch (child.Name)
                                            {
                                                case "url":
                                                    url = child.InnerText;
                                                    break;
                                                case "method":
                                                    method = child.InnerText;
                                                    break;
                                                case "content":
                                                    content = child.InnerText;
                                                    break;
                                                case "accept":
                                                    accept = child.InnerText;
                                                    break;
                                                case "query":
                                                    query = child.InnerText;
                                                    break;
                                                case "cookie":
                                                    cookie = child.InnerText;
                                                    break;
                                                case "data":
                                                    data = child.InnerText;
                                                    break;
                                                case "emailsessionkey":
                                                    emailSessionKey = child.InnerText;
                                                    break;
                                            }
                                        }

                                        byte[] postData = null;
                                        // An empty data element means no body (null). Otherwise
                                        // the text is sent as UTF-8; for example, "abc" becomes 3
                                        // bytes.
                                        if (!string.IsNullOrEmpty(data))
                                        {
                                            postData = System.Text.Encoding.UTF8.GetBytes(data);
                                        }

                                        string result = CMWebRequest.Connect(url, method, content, accept, query, cookie, postData, emailSessionKey);

                                        //if failed, log message and latest error date/time
                                        if (method == "PUT" && !result.Contains("Successfully updated"))
                                        {
                                            Log.ErrorFormat("Data not stored. Response = '{0}'. Request = '{1}/{2}'.", result, url, query);
                                            this.WriteCMConnectLastError();
                                        }
                                        //if result has EmailTemplate data, save that result to new file for CM sharp to read and update db
                                        else if (method == "GET" && result.StartsWith("[{\"attributes\":{\"type\":\"EmailTemplate\""))
                                        {
                                            this.WriteSalesForceEmailTemplates(result);
                                        }
                                        else if (method == "GET" && result.StartsWith("[{\"attributes\":{\"type\":\"Folder\""))
                                        {
                                            this.WriteSalesForceEmailFolders(result);
                                        }
                                        else if (method == "GET" && result.StartsWith("{\"session\":"))
                                        {
                                            this.WriteNewEmailSessionKey(result);
                                        }
                                        // unknown
                                        else if (method == "GET")
                                        {
                                            Log.ErrorFormat("Invalid response received. Request = {0}/{1}. Response = {2}.", url, query, result);
                                            // HACK - workaround to make PHP endpoint data available for processing in the add-in
                                            if (url.IndexOf("api/v1/salesforce/", System.StringComparison.CurrentCultureIgnoreCase) >= 0)
                                            {
                                                if (String.IsNullOrEmpty(result))
                                                {
                                                    // An empty response would otherwise produce an empty
                                                    // file; a single space keeps the file non-empty.
                                                    result = " "; // space instead of null just so the file gets written for processing
                                                }
                                                if (query.StartsWith("?table=EmailTemplate", System.StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    this.WriteSalesForceEmailTemplates(result);
                                                }
                                                else if (query.StartsWith("?table=Folder", System.StringComparison.CurrentCultureIgnoreCase))
                                                {
                                                    this.WriteSalesForceEmailFolders(result);
                                                }
                                            }
                                            
                                            this.WriteCMConnectLastError();
                                        }
                                        else if (method == "POST" && !result.Contains("success"))
                                        {
                                            Log.ErrorFormat("Data not stored. Response = '{0}'. Request = '{1}/{2}'.", result, url, query);
                                        }

                                        Log.VerboseFormat("Result: {0}", result);
                                    }
                                    else
                                    {
                                        Log.Verbose("'connect' element not found");

                                        XmlNode NodeExit = null;

                                        nodeList = doc.GetElementsByTagName("exit");
                                        if (nodeList != null)
                                        {
                                            if (nodeList.Count == 1)
                                            {
                                                NodeExit = nodeList[0];
                                            }
                                        }

                                        if (NodeExit != null)
                                        {
                                            // InnerText must equal "true" exactly: case and
                                            // surrounding whitespace count. Any other value just
                                            // leads to the file being deleted.
                                            if (NodeExit.InnerText == "true")
                                            {
                                                // Exit ends the relay: no later request file is read.
                                                this.watcher.EnableRaisingEvents = false;
                                                // The loop keeps going, so files later in the same
                                                // batch array are still sent. Only new watcher
                                                // events stop.
                                                this.OnCompleted();
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    Log.Error("Impossible? doc.Load returned false");
                                }

                                try
                                {
                                    // Every file that loaded is deleted here, whether it was a
                                    // connect request, an exit request or neither. If deletion
                                    // fails, the file stays and the error is logged.
                                    File.Delete(fileToProcess);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                }
                            }
                            else
                            {
                                // Usually a path queued twice, whose first run already deleted it.
                                Log.ErrorFormat("File '{0}' doesn't exist!", fileToProcess);
                            }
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
            }
        }

        /// <summary>
        /// Stores the time of the latest failure as local time to the second, in the fixed
        /// 19-character form yyyy-MM-dd HH:mm:ss. The file is rewritten only when the stored text
        /// differs from the current second, so several failures within one second cause one write.
        /// FileMode.Create replaces the earlier timestamp rather than appending to it.
        /// </summary>
        private void WriteCMConnectLastError()
        {
            using (Log.VerboseCall()) 
            {
                try
                {
                    bool newFileRequired = true;
                    string dateTimeNow = DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss");
                    string filePath = this.folderPath + "CMConnectLastError.txt";

                    if (File.Exists(filePath))
                    {
                        string lastErrorDateTime = File.ReadAllText(filePath);
                        newFileRequired = dateTimeNow != lastErrorDateTime;
                        Log.VerboseFormat("newFileRequired: {0} (dateTimeNow: {1}; lastErrorDateTime: {2})", newFileRequired, dateTimeNow, lastErrorDateTime);
                    }
                    else
                    {
                        Log.VerboseFormat("File '{0}' doesn't exist", filePath);
                    }

                    if (newFileRequired)
                    {
                        try
                        {
                            using (FileStream fileStream = File.Open(filePath, FileMode.Create))
                            {
                                using (StreamWriter om = new StreamWriter(fileStream))
                                {
                                    om.Write(dateTimeNow);
                                }

                                Log.DebugFormat("File '{0}' created", filePath);
                            }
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
            }
        }

        /// <summary>
        /// The caller already checked that the response starts with {"session":, so the "session"
        /// check here mainly guards other callers. Anything else is only logged.
        /// </summary>
        private void WriteNewEmailSessionKey(string result) 
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (!string.IsNullOrEmpty(result) && result.Contains("session"))
                    {
                        // A new GUID for each response gives each session-key answer its own file,
                        // so earlier answers still being read are not overwritten.
                        string filename = "ESK_" + Guid.NewGuid().ToString() + ".txt";
                        // The answer is written under a name the reader does not watch and given
                        // its .txt name once closed; its new write time tells the reader. A reader
                        // woken by the write itself finds the file still open and deletes it.
                        using (FileStream fileStream = File.Open(this.folderPath + filename + ".tmp", FileMode.Create))
                        {
                            using (StreamWriter om = new StreamWriter(fileStream))
                            {
                                om.Write(result);
                            }
                        }
                        File.Move(this.folderPath + filename + ".tmp", this.folderPath + filename);
                        File.SetLastWriteTime(this.folderPath + filename, DateTime.Now);
                        Log.DebugFormat("Session key added to file '{0}'", this.folderPath + filename);
                    } 
                    else 
                    {
                        Log.ErrorFormat("Invalid response, no file written ({0})", result);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Writes each template response to a new file with a GUID name and does not change the
        /// response text. StreamWriter on a stream defaults to UTF-8 without a byte-order mark.
        /// Unlike the session-key writer, the file is created under its final name.
        /// </summary>
        private void WriteSalesForceEmailTemplates(string result)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    string filename = "SF_EmailTemplates_" + Guid.NewGuid().ToString() + ".txt";

                    FileStream fileStream = File.Open(this.folderPath + filename, FileMode.Create);
                    StreamWriter om = new StreamWriter(fileStream);
                    om.Write(result);
                    om.Close();
                    fileStream.Close();

                    Log.DebugFormat("File '{0}' created", this.folderPath + filename);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Same scheme as the templates writer, with an SF_EmailFolders_ prefix so the reader can
        /// tell the two response kinds apart.
        /// </summary>
        private void WriteSalesForceEmailFolders(string result)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    string filename = "SF_EmailFolders_" + Guid.NewGuid().ToString() + ".txt";

                    FileStream fileStream = File.Open(this.folderPath + filename, FileMode.Create);
                    StreamWriter om = new StreamWriter(fileStream);
                    om.Write(result);
                    om.Close();
                    fileStream.Close();

                    Log.DebugFormat("File '{0}' created", this.folderPath + filename);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Only top-level files that match the watcher's pattern are removed. A file that cannot be
        /// deleted is logged and skipped, and the rest are still deleted. If the folder is missing,
        /// nothing happens.
        /// </summary>
        private void CleanUpMissedFiles()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (Directory.Exists(this.folderPath))
                    {
                        string[] filesToProcess = Directory.GetFiles(this.folderPath, "CMConnect_*.xml", SearchOption.TopDirectoryOnly);
                        if (filesToProcess.Length > 0)
                        {
                            Log.DebugFormat("Deleting {0} files", filesToProcess.Length);
                            foreach (string fileToProcess in filesToProcess)
                            {
                                try
                                {
                                    File.Delete(fileToProcess);
                                }
                                catch (Exception ex)
                                {
                                    Log.Error(ex);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Returns %APPDATA%\PrivoRia\ always ending in a backslash, and creates the folder if it
        /// is missing. On any failure it returns an empty string.
        /// </summary>
        private string GetFolderPath()
        {
            try
            {
                // The per-user roaming application data folder on Windows.
                string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                if (folderPath.LastIndexOf("\\").Equals(folderPath.Length))
                {
                    folderPath = folderPath + "PrivoRia\\";
                }
                else
                {
                    folderPath = folderPath + "\\PrivoRia\\";
                }

                if (!Directory.Exists(folderPath))
                {
                    // This should never happen. The folder is created during NSIS install and if missing any request to historically 
                    // allowed endpoints (e.g. connect/plugin) would have failed. Disallowed endpoints (salesforces/files) would have 
                    // failed due to this folder not existing for a long time, but no one would have noticed because the CMConnect feature
                    // hasn't really been used to date. But now we rely on it for accessing Sales Force Email Templates (bug#1363213).
                    Log.WarnFormat("Unexpected - need to create folder {0}", folderPath);
                    Directory.CreateDirectory(folderPath);
                }

                return folderPath;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs on the watcher's event thread. A path is queued once while it is still waiting. A
        /// batch is started for every event, even a duplicate, and an empty batch then does
        /// nothing.
        /// </summary>
        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    lock (this.listFilestoProcess)
                    {
                    // The format indices are reordered, so {0} is the queue length and {2} is the
                    // file name.
                    Log.VerboseFormat("New file: {2} (ChangeType: {3}; Path: {1}); listFilestoProcess contains {0} files", this.listFilestoProcess.Count, e.FullPath, e.Name, e.ChangeType);
                    if (!this.listFilestoProcess.Contains(e.FullPath))
                    {
                        this.listFilestoProcess.Add(e.FullPath);
                        Log.DebugFormat("File {0} added to list of {1}", e.Name, this.listFilestoProcess.Count);
                    }
                    }

                    this.BeginProcessFiles();

                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }
    }
}
