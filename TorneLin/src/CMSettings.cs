/*
 * Keeps per-user settings in memory and stores them as an XML file in a subfolder of the user's
 * roaming application-data folder. The constructor calls Load. Load applies built-in defaults,
 * seeds the per-domain feature and link lists, and then overrides values from the file. Each
 * persisted property setter can mark the instance dirty, and Save writes a fixed list of elements
 * only when it is dirty. The _loading flag stops file values from counting as changes. _lastLoaded
 * lets Load skip a file not written since the last load, and Save resets it so the next Load
 * rereads the file. The class also derives regional service URLs, builds hidden tracking image
 * tags and picks a per-domain feature override from the configured email address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Xml;
using TorneLin.Properties;

namespace TorneLin
{
    public class CMSettings
    {
        /// <summary>
        /// Static logger shared by every instance. The methods that can fail catch their exceptions
        /// and report them here rather than throwing, so callers see failures mostly through return
        /// values such as false, empty strings or null.
        /// </summary>
        private static readonly TracerX.Logger Log =
            TracerX.Logger.GetLogger("TorneLin.CMSettings");

        /// <summary>
        /// Backing fields for the persisted properties. Their setters compare the incoming value
        /// with these fields to decide whether the instance has changed.
        /// </summary>
        private bool _isEU;
        private bool _sendMailViaOom;
        private bool _allowSidebarResizing;
        private bool _bccToSalesForceByDefault;
        private bool _bccToSalesForceByDefaultForMm;
        private string _cmVersion;
        private string _customQueryAPIVersion;
        private string _defaultSidebarView;
        private bool _disableAggregateCounting;
        private string _emailAddress;
        private bool _enableExplorerSearch;
        private bool _enableScriptErrors;
        private bool _enableSentEmailLinking;
        private bool _firstRun;
        private string _fixedSidebarWidth;
        private bool _grandFatheredSFSettings;
        /// <summary>
        /// Dirty flag read by Save. Only the property setters assign it, through the private
        /// HasChanged property, and nothing in this class sets it back to false.
        /// </summary>
        private bool _hasChanged;
        private bool _hideEmailWillNotBeTrackedMessage;
        private bool _hideMultipleOutlookWindowsMessage;
        private bool _isStaging;
        /// <summary>
        /// True only while Load applies values from the file, so those assignments do not mark the
        /// instance as changed. Load's finally block resets it even when parsing throws partway
        /// through the file.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Stored as a byte, so a file value outside 0 to 255 makes byte.Parse throw in Load.
        /// </summary>
        private byte _loggingLevel;
        private string _pid;
        private string _rootSentFolderEntryId;
        private string _rootSentFolderStoreId;
        private bool _showDedicatedSalesforceSidebar;
        private bool _showSidebarInMessageWindow;
        private string _sidebarFontSize;
        private int _sidebarZoomLevel;
        private bool _synchAppointmentsWithSF;
        private bool _trackAggregateByDefault;
        private bool _trackEmailByDefault;
        private bool _trackEmailByDefaultMM;
        private bool _trackHyperlinksByDefault;
        private bool _trackHyperlinksByDefaultMM;
        /// <summary>
        /// Only the date part survives a save and reload, because Save writes this value with a
        /// date-only format.
        /// </summary>
        private DateTime _updateReminder;

        /// <summary>
        /// Filled lazily by LocalTrackerImageFilePath; an empty string means it has not been
        /// computed yet.
        /// </summary>
        private string _localTrackerImageFilePath = string.Empty;
        /// <summary>
        /// Domain constants used only by Load to seed the built-in lists. TaDomain goes only into
        /// the feature list, TiJapanDomain only into the link list, and TiDomain into both.
        /// </summary>
        private const string TaDomain = "customer-a.example";
        private const string TiDomain = "customer-b.example";
        private const string TiJapanDomain = "customer-b-jp.example";

        /// <summary>
        /// _dir and _path cache the settings directory and the file path on first use; an empty
        /// string means not yet computed.
        /// </summary>
        private string _dir = string.Empty;
        /// <summary>
        /// Starts at DateTime.MinValue, which is earlier than any file write time, so the first
        /// Load on an instance always reads an existing file.
        /// </summary>
        private DateTime _lastLoaded = DateTime.MinValue;
        private string _path = string.Empty;

        public CMSettings()
        {
            // A new instance therefore already holds the defaults plus any file values. The
            // defaults are assigned while _loading is false, so a fresh instance usually starts
            // with HasChanged set; TrackEmailByDefaultMM, for example, goes from false to true.
            Load();
        }

        /// <summary>
        /// Resets a subset of settings to Clear's own values and then saves. Clear's values are not
        /// the same as Load's defaults: TrackEmailByDefault becomes false here but starts true in
        /// Load. Properties not assigned here, such as DefaultSidebarView, SideBarZoomLevel,
        /// LoggingLevel and UpdateReminder, keep their current values.
        /// </summary>
        public void Clear()
        {
            using (Log.DebugCall())
            {
                try
                {
                    IsEU = false;
                    SendMailViaOom = false;
                    AllowSidebarResizing = false;
                    BccToSalesForceByDefault = false;
                    BccToSalesForceByDefaultForMm = false;
                    DisableAggregateCounting = false;
                    EmailAddress = string.Empty;
                    EnableScriptErrors = false;
                    EnableExplorerSearch = true;
                    FixedSidebarWidth = string.Empty;
                    GrandFatheredSFSettings = false;
                    IsStaging = false;
                    Pid = string.Empty;
                    RootSentFolderEntryId = string.Empty;
                    RootSentFolderStoreId = string.Empty;
                    ShowSidebarInMessageWindow = false;
                    SideBarFontSize = string.Empty;
                    TrackAggregateByDefault = false;
                    TrackEmailByDefault = false;
                    TrackHyperlinksByDefault = false;
                    TrackEmailByDefaultMM = false;
                    TrackHyperlinksByDefaultMM = false;
                    // Save writes only if HasChanged is set. When no settings file exists yet,
                    // Save also forces the four tracking flags and ShowSidebarInMessageWindow back
                    // to true before writing, so the false values set above do not reach a newly
                    // created file.
                    Save();
                }
                catch (Exception ex)
                {
                    // Clear ignores Save's return value, so a failed write inside Save shows up
                    // only in the log.
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Writes the embedded tracker image to LocalTrackerImageFilePath only when no file exists
        /// there, so an existing file is left as it is. This method does not create the settings
        /// directory. If the directory is missing, the image save throws, the exception is logged,
        /// and the check below then logs the missing file as well.
        /// </summary>
        public void EnsureLocalTrackerImageExists()
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (!File.Exists(LocalTrackerImageFilePath))
                    {
                        try
                        {
                            Resources.tracker.Save(LocalTrackerImageFilePath);
                            Log.DebugFormat("'tracker.gif' copied to {0}", SettingsDirectory);
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Save exception", ex);
                        }
                    }

                    // Checked again after the save attempt so that a failed write is still logged
                    // as an error; the caller receives no result either way.
                    if (!File.Exists(LocalTrackerImageFilePath))
                    {
                        Log.ErrorFormat("File not found: {0}", LocalTrackerImageFilePath);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Builds a 1x1 borderless img tag whose src points at the open-tracking endpoint. Example:
        /// base "B/", session "abc" and uuid "u1" give src
        /// "B/api/v1/tracker?cm_session=abc&amp;cm_type=open&amp;cm_user_email=" followed by
        /// EmailAddress and then "&amp;cs=u1". The values are inserted as given. A null uuid leaves
        /// out the cs parameter, but an empty uuid still appends "&amp;cs=". A custom base must end
        /// with a separator, because the path is appended to it directly.
        /// </summary>
        public string GetEmailTrackingImageTag(string newEmailSession, string customApiUrl, string uuid)
        {
            try
            {
                // A null customApiUrl falls back to the regional or staging base URL from
                // PrivoRiaBaseURL.
                var url = string.Format("{0}?cm_session={1}&cm_type=open&cm_user_email={2}{3}",
                    CmEmailTrackingUrl(customApiUrl), newEmailSession, EmailAddress,
                    uuid != null ? "&cs=" + uuid : "");
                return string.Format(
                    "<img border=\"0\" width=\"1\" height=\"1\" id=\"cm_img_tag1\" src=\"{0}\" />",
                    url);
            }
            catch (Exception ex)
            {
                // Any exception yields an empty string, so a caller that embeds the result inserts
                // nothing instead of failing.
                Log.Error("CMSettings.GetEmailTrackingImageTag", ex);
                return "";
            }
        }

        /// <summary>
        /// Same construction as GetEmailTrackingImageTag, but for the read endpoint, with
        /// cm_type=read and img id cm_img_tag2. In this signature the custom URL comes first and
        /// uuid is optional, so the argument order differs from the tracking variant.
        /// </summary>
        public string GetReadTimeImageTag(string customUrl, string newEmailSession, string uuid = null)
        {
            try
            {
                var url = string.Format("{0}?cm_session={1}&cm_type=read&cm_user_email={2}{3}",
                    CmReadTimeUrl(customUrl), newEmailSession, EmailAddress,
                    uuid != null ? "&cs=" + uuid : "");
                return string.Format(
                    "<img border=\"0\" width=\"1\" height=\"1\" id=\"cm_img_tag2\" src=\"{0}\" />",
                    url);
            }
            catch (Exception ex)
            {
                Log.Error("CMSettings.GetReadTimeImageTag", ex);
                return "";
            }
        }

        /// <summary>
        /// Rebuilds the settings from defaults plus the XML file. Elements are matched by name and
        /// unknown names are ignored, and a missing element leaves its default in place. A bool,
        /// int, byte or date that fails to parse in the main switch throws out to the outer catch,
        /// which logs it and abandons the remaining elements. The feature-override switch has its
        /// own try, so a bad value there skips only that element.
        /// </summary>
        public void Load()
        {
            using (Log.DebugCall())
            {
                try
                {
                    // A settings file not written since the last load leaves the current values.
                    if (File.Exists(SettingsFilePath) &&
                        _lastLoaded.CompareTo(File.GetLastWriteTime(SettingsFilePath)) > 0) return;

                    // Otherwise the built-in defaults are applied before the file is read.
                    // Values absent from the file keep these.
                    TrackEmailByDefaultMM = true;
                    // _loading is still false at this point, so each default that differs from the
                    // current value sets HasChanged. On a reload that happens after a save, a
                    // default equal to the value already in memory does not.
                    TrackHyperlinksByDefaultMM = true;
                    TrackAggregateByDefault = false;
                    DisableAggregateCounting = true;
                    TrackEmailByDefault = true;
                    TrackHyperlinksByDefault = true;
                    BccToSalesForceByDefault = true;
                    BccToSalesForceByDefaultForMm = false;
                    EnableExplorerSearch = true;
                    GrandFatheredSFSettings = false;
                    ShowSidebarInMessageWindow = true;
                    FirstRun = true;
                    DefaultSidebarView = "Salesforce";
                    CustomQueryAPIVersion = "v2";
                    EnableSentEmailLinking = false;
                    AllowSidebarResizing = false;
                    SendMailViaOom = false;
                    IsEU = false;
                    FixedSidebarWidth = "287";
                    SideBarFontSize = "2";
                    SideBarZoomLevel = 100;
                    LoggingLevel = 64;

                    // Both domain lists are replaced, not merged, on each full load, so run-time
                    // changes to them are lost. Save does not write either list to the file.
                    CustomLinkDomains = new List<string>();
                    CustomLinkDomains.Add(TiDomain);
                    CustomLinkDomains.Add(TiJapanDomain);

                    // Each feature domain pairs a domain name with its own CMFeatures object
                    // carrying the flags set below. FeatureOverride later picks one entry by an
                    // exact match on Domain.
                    CustomFeatureDomains = new List<CMFeatureDomain>();
                    var taDomain = new CMFeatureDomain(TaDomain);
                    var taFeatures = new CMFeatures();
                    taFeatures.DisableSFCalendarSynch = true;
                    taFeatures.DisableMailMerge = true;
                    taFeatures.DisableSalesForcePreferences = true;
                    taDomain.Features = taFeatures;
                    CustomFeatureDomains.Add(taDomain);

                    var tiDomain = new CMFeatureDomain(TiDomain);
                    var tiFeatures = new CMFeatures();
                    tiFeatures.EnableRuleBasedEmailTrackingDisabling = true;
                    tiDomain.Features = tiFeatures;
                    CustomFeatureDomains.Add(tiDomain);

                    if (File.Exists(SettingsFilePath))
                    {
                        // If the file has not been written since the last load, the method returns
                        // here. This repeats the check made before the defaults were assigned.
                        if (_lastLoaded.CompareTo(File.GetLastWriteTime(SettingsFilePath)) > 0) return;

                        // Every setter called from here until the finally block skips dirty
                        // marking, so values read from the file never trigger a save by
                        // themselves.
                        _loading = true;
                        var doc = new XmlDocument();
                        // With a null XmlResolver, XmlDocument does not fetch external resources
                        // such as DTDs that the file might reference.
                        doc.XmlResolver = null;
                        doc.Load(SettingsFilePath);
                        XmlNode settings = null;

                        // Takes the first top-level node named Settings. If there is none, the
                        // method returns with only the defaults applied, and the finally block
                        // still records the load time.
                        foreach (XmlNode x in doc.ChildNodes)
                        {
                            if (x.Name.Equals("Settings"))
                            {
                                settings = x;
                                break;
                            }
                        }
                        if (settings == null) return;

                        CMFeatures customFeatures = null;
                        // customFeatures comes from FeatureOverride, using the EmailAddress,
                        // EnableCustomFeatureTesting and CustomFeatureTestDomain values held
                        // before this file is read, because the defaults above do not reset them.
                        // On an instance's first load it is therefore null, and override elements
                        // in the file are ignored until a later full load.
                        if (!string.IsNullOrEmpty(CustomFeatureTestDomain) &&
                            EnableCustomFeatureTesting && FeatureOverride != null &&
                            FeatureOverride.Features != null)
                        {
                            Log.Debug("Custom feature testing enabled!");
                            customFeatures = FeatureOverride.Features;
                        }

                        // Walks the children of the document's second child node; in a file
                        // written by Save that node is Settings, which follows the XML
                        // declaration. Each element goes through the main switch and is then also
                        // offered to the override switch below.
                        foreach (XmlNode setting in doc.ChildNodes[1].ChildNodes)
                        {
                            switch (setting.Name)
                            {
                                case "EmailAddress":
                                    EmailAddress = setting.InnerText;
                                    break;
                                case "Pid":
                                    Pid = setting.InnerText;
                                    break;
                                case "CMVersion":
                                    CMVersion = setting.InnerText;
                                    break;
                                case "FirstRun":
                                    FirstRun = bool.Parse(setting.InnerText);
                                    break;
                                case "UpdateReminder":
                                    // Parsed with the en-CA culture to match the date-only format
                                    // that Save writes with the same culture.
                                    UpdateReminder = Convert.ToDateTime(setting.InnerText,
                                        new System.Globalization.CultureInfo("en-CA"));
                                    break;
                                case "HideEmailWillNotBeTrackedMessage":
                                    HideEmailWillNotBeTrackedMessage = bool.Parse(setting.InnerText);
                                    break;
                                case "HideMultipleOutlookWindowsMessage":
                                    HideMultipleOutlookWindowsMessage = bool.Parse(setting.InnerText);
                                    break;
                                case "RootSentFolderEntryId":
                                    RootSentFolderEntryId = setting.InnerText;
                                    break;
                                case "RootSentFolderStoreId":
                                    RootSentFolderStoreId = setting.InnerText;
                                    break;
                                case "TrackAggregateByDefault":
                                    TrackAggregateByDefault = bool.Parse(setting.InnerText);
                                    break;
                                case "TrackEmailByDefault":
                                    TrackEmailByDefault = bool.Parse(setting.InnerText);
                                    break;
                                case "TrackEmailByDefaultMM":
                                    TrackEmailByDefaultMM = bool.Parse(setting.InnerText);
                                    break;
                                case "TrackHyperlinksByDefault":
                                    TrackHyperlinksByDefault = bool.Parse(setting.InnerText);
                                    break;
                                case "TrackHyperlinksByDefaultMM":
                                    TrackHyperlinksByDefaultMM = bool.Parse(setting.InnerText);
                                    break;
                                case "BccToSalesForceByDefault":
                                    BccToSalesForceByDefault = bool.Parse(setting.InnerText);
                                    break;
                                case "BccToSalesForceByDefaultForMm":
                                    BccToSalesForceByDefaultForMm = bool.Parse(setting.InnerText);
                                    break;
                                case "GrandFatheredSFSettings":
                                    GrandFatheredSFSettings = bool.Parse(setting.InnerText);
                                    break;
                                case "ShowSidebarInMessageWindow":
                                    ShowSidebarInMessageWindow = bool.Parse(setting.InnerText);
                                    break;
                                case "IsStaging":
                                    IsStaging = bool.Parse(setting.InnerText);
                                    break;
                                case "EnableExplorerSearch":
                                    EnableExplorerSearch = bool.Parse(setting.InnerText);
                                    break;
                                case "EnableScriptErrors":
                                    EnableScriptErrors = bool.Parse(setting.InnerText);
                                    break;
                                case "EnableSentEmailLinking":
                                    EnableSentEmailLinking = bool.Parse(setting.InnerText);
                                    EnableSentEmailLinking = false;
                                    break;
                                case "DefaultSidebarView":
                                    DefaultSidebarView = setting.InnerText;
                                    break;
                                case "CustomQueryAPIVersion":
                                    CustomQueryAPIVersion = setting.InnerText;
                                    break;
                                case "FixedSidebarWidth":
                                    FixedSidebarWidth = setting.InnerText;
                                    break;
                                case "AllowSidebarResizing":
                                    AllowSidebarResizing = bool.Parse(setting.InnerText);
                                    break;
                                case "SendMailViaOom":
                                    SendMailViaOom = bool.Parse(setting.InnerText);
                                    break;
                                case "IsEU":
                                    IsEU = bool.Parse(setting.InnerText);
                                    break;
                                case "SideBarFontSize":
                                    SideBarFontSize = setting.InnerText;
                                    break;
                                case "SideBarZoomLevel":
                                    SideBarZoomLevel = int.Parse(setting.InnerText);
                                    break;
                                case "LoggingLevel":
                                    // byte.Parse rejects values above 255. A file value of "300",
                                    // for example, throws OverflowException, which reaches the
                                    // outer catch and stops reading the remaining elements.
                                    LoggingLevel = byte.Parse(setting.InnerText);
                                    break;
                                case "SynchAppointmentsWithSF":
                                    SynchAppointmentsWithSF = bool.Parse(setting.InnerText);
                                    break;
                                // These five settings are auto-properties with no dirty tracking,
                                // and Save never writes them, so they come from the file only when
                                // added there by hand. Each one is logged as a warning when read,
                                // although the two testing flags are logged only when true and the
                                // test domain only when non-empty.
                                case "DisableCustomLinkProcessing":
                                    DisableCustomLinkProcessing = bool.Parse(setting.InnerText);
                                    Log.WarnFormat("DisableCustomLinkProcessing set to {0}", DisableCustomLinkProcessing);
                                    break;
                                case "DisableCustomFeatureOverrides":
                                    DisableCustomFeatureOverrides = bool.Parse(setting.InnerText);
                                    Log.WarnFormat("DisableCustomFeatureOverrides set to {0}", DisableCustomFeatureOverrides);
                                    break;
                                case "EnableCustomLinkProcessingTesting":
                                    EnableCustomLinkProcessingTesting = bool.Parse(setting.InnerText);
                                    if (EnableCustomLinkProcessingTesting)
                                        Log.WarnFormat("EnableCustomLinkProcessingTesting set to {0}",
                                            EnableCustomLinkProcessingTesting);
                                    break;
                                case "EnableCustomFeatureTesting":
                                    EnableCustomFeatureTesting = bool.Parse(setting.InnerText);
                                    if (EnableCustomFeatureTesting)
                                        Log.WarnFormat("EnableCustomFeatureTesting set to {0}",
                                            EnableCustomFeatureTesting);
                                    break;
                                case "CustomFeatureTestDomain":
                                    CustomFeatureTestDomain = setting.InnerText;
                                    if (!string.IsNullOrEmpty(CustomFeatureTestDomain))
                                        Log.WarnFormat("CustomFeatureTestDomain set to {0}",
                                            CustomFeatureTestDomain);
                                    break;
                                case "DisableAggregateCounting":
                                    DisableAggregateCounting = bool.Parse(setting.InnerText);
                                    break;
                            }
                            // Override elements share this loop, so they can appear anywhere among
                            // the settings. A parse failure here is caught for that element alone,
                            // and the loop continues with the next one.
                            try
                            {
                                if (customFeatures != null)
                                    switch (setting.Name)
                                    {
                                        case "EnableRuleBasedEmailTrackingDisabling":
                                            customFeatures.EnableRuleBasedEmailTrackingDisabling = bool.Parse(setting.InnerText);
                                            Log.DebugFormat("EnableRuleBasedEmailTrackingDisabling set to {0}", customFeatures.EnableRuleBasedEmailTrackingDisabling);
                                            break;
                                        case "DisableMailMerge":
                                            customFeatures.DisableMailMerge = bool.Parse(setting.InnerText);
                                            Log.DebugFormat("DisableMailMerge set to {0}", customFeatures.DisableMailMerge);
                                            break;
                                        case "DisableSalesForcePreferences":
                                            customFeatures.DisableSalesForcePreferences = bool.Parse(setting.InnerText);
                                            Log.DebugFormat("DisableSalesForcePreferences set to {0}", customFeatures.DisableSalesForcePreferences);
                                            break;
                                        case "DisableSFCalendarSynch":
                                            customFeatures.DisableSFCalendarSynch = bool.Parse(setting.InnerText);
                                            Log.DebugFormat("DisableSFCalendarSynch set to {0}", customFeatures.DisableSFCalendarSynch);
                                            break;
                                    }
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);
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
                    // Runs on every exit, including the early returns, so _lastLoaded always
                    // becomes the current time. Example: if the file was loaded at time T and
                    // written at T plus five minutes, the check at the top finds the write time
                    // later and reloads; with no write since T it returns at once.
                    _loading = false;
                    _lastLoaded = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Writes each persisted setting as one element under a Settings root, replacing the whole
        /// file. Returns false both when nothing changed and when writing fails, so the result
        /// alone cannot tell the two apart. The domain lists and test flags are not written, so any
        /// such elements added to the file by hand are lost on the next successful save.
        /// </summary>
        public bool Save()
        {
            using (Log.DebugCall())
            {
                try
                {
                    // HasChanged is not cleared after a write in this class, so once any setter
                    // marks it, every later Save rewrites the file.
                    if (!HasChanged) return false; //nothing to do

                    if (!Directory.Exists(SettingsDirectory)) Directory.CreateDirectory(SettingsDirectory);

                    // When the file is being created for the first time, these five flags are
                    // forced to true before writing, whatever the caller had set.
                    if (!File.Exists(SettingsFilePath))
                    {
                        TrackEmailByDefault = true;
                        TrackHyperlinksByDefault = true;
                        TrackEmailByDefaultMM = true;
                        TrackHyperlinksByDefaultMM = true;
                        ShowSidebarInMessageWindow = true;
                    }

                    // XmlWriter.Create with a path creates the file or truncates an existing one.
                    // Disposing the writer flushes and closes the file before _lastLoaded is reset
                    // below.
                    using (var writer = XmlWriter.Create(SettingsFilePath))
                    {
                        writer.WriteStartDocument();
                        writer.WriteStartElement("Settings");

                        writer.WriteStartElement("EmailAddress");
                        writer.WriteValue(EmailAddress);
                        writer.WriteEndElement();

                        writer.WriteStartElement("Pid");
                        writer.WriteValue(Pid);
                        writer.WriteEndElement();

                        writer.WriteStartElement("CMVersion");
                        writer.WriteValue(CMVersion);
                        writer.WriteEndElement();

                        writer.WriteStartElement("FirstRun");
                        writer.WriteValue(FirstRun.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("UpdateReminder");
                        // Writes the day as two digits, then the culture's abbreviated month name,
                        // then a four-digit year; the time of day is dropped. Load reads it back
                        // with the same culture.
                        writer.WriteValue(UpdateReminder.ToString("dd-MMM-yyyy",
                            new System.Globalization.CultureInfo("en-CA")));
                        writer.WriteEndElement();

                        writer.WriteStartElement("HideEmailWillNotBeTrackedMessage");
                        writer.WriteValue(HideEmailWillNotBeTrackedMessage.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("HideMultipleOutlookWindowsMessage");
                        writer.WriteValue(HideMultipleOutlookWindowsMessage.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("RootSentFolderEntryId");
                        writer.WriteValue(RootSentFolderEntryId);
                        writer.WriteEndElement();

                        writer.WriteStartElement("RootSentFolderStoreId");
                        writer.WriteValue(RootSentFolderStoreId);
                        writer.WriteEndElement();

                        writer.WriteStartElement("TrackAggregateByDefault");
                        writer.WriteValue(TrackAggregateByDefault.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("TrackEmailByDefault");
                        writer.WriteValue(TrackEmailByDefault.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("TrackEmailByDefaultMM");
                        writer.WriteValue(TrackEmailByDefaultMM.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("TrackHyperlinksByDefault");
                        writer.WriteValue(TrackHyperlinksByDefault.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("TrackHyperlinksByDefaultMM");
                        writer.WriteValue(TrackHyperlinksByDefaultMM.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("BccToSalesForceByDefault");
                        writer.WriteValue(BccToSalesForceByDefault.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("BccToSalesForceByDefaultForMm");
                        writer.WriteValue(BccToSalesForceByDefaultForMm.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("GrandFatheredSFSettings");
                        writer.WriteValue(GrandFatheredSFSettings.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("ShowSidebarInMessageWindow");
                        writer.WriteValue(ShowSidebarInMessageWindow.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("IsStaging");
                        writer.WriteValue(IsStaging.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("EnableExplorerSearch");
                        writer.WriteValue(EnableExplorerSearch.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("EnableScriptErrors");
                        writer.WriteValue(EnableScriptErrors.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("EnableSentEmailLinking");
                        writer.WriteValue(EnableSentEmailLinking.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("DefaultSidebarView");
                        // DefaultSidebarView, CustomQueryAPIVersion, FixedSidebarWidth and
                        // SideBarFontSize are dereferenced with ToString(). A null in any of them
                        // throws, the exception is logged and Save returns false. Load's defaults
                        // keep them non-null unless a caller assigns null.
                        writer.WriteValue(DefaultSidebarView.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("CustomQueryAPIVersion");
                        writer.WriteValue(CustomQueryAPIVersion.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("AllowSidebarResizing");
                        writer.WriteValue(AllowSidebarResizing.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("SendMailViaOom");
                        writer.WriteValue(SendMailViaOom.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("IsEU");
                        writer.WriteValue(IsEU.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("FixedSidebarWidth");
                        writer.WriteValue(FixedSidebarWidth.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("SideBarFontSize");
                        writer.WriteValue(SideBarFontSize.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("SideBarZoomLevel");
                        writer.WriteValue(SideBarZoomLevel.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("LoggingLevel");
                        writer.WriteValue(LoggingLevel.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("SynchAppointmentsWithSF");
                        writer.WriteValue(SynchAppointmentsWithSF.ToString());
                        writer.WriteEndElement();

                        writer.WriteStartElement("DisableAggregateCounting");
                        writer.WriteValue(DisableAggregateCounting.ToString());
                        writer.WriteEndElement();

                        writer.WriteEndElement();

                        writer.WriteEndDocument();
                    }
                    
                    // MinValue is earlier than any write time, so the next Load passes its
                    // freshness check, reapplies the defaults and rereads the file just written.
                    _lastLoaded = DateTime.MinValue;
                    
                    return true;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// True only when overrides are not disabled, EmailAddress is non-empty and FeatureOverride
        /// finds an entry. FeatureOverride is evaluated on each call, so the result follows later
        /// changes to the address, the test settings or the domain list.
        /// </summary>
        public bool UseCustomFeatures()
        {
            var result = false;

            if (DisableCustomFeatureOverrides) result = false;
            else if (!String.IsNullOrEmpty(EmailAddress)) result = FeatureOverride != null;

            return result;
        }

        // Public Properties
        public bool SendMailViaOom
        {
            get { return _sendMailViaOom; }
            // Dirty-marking pattern shared by the persisted setters. HasChanged becomes true only
            // when no load is in progress and the new value differs, and because the expression
            // ORs with the current flag, it stays true afterwards. Example: outside Load,
            // assigning true over false marks the instance, while assigning false over false does
            // not.
            set
            {
                HasChanged = HasChanged || (!_loading && (_sendMailViaOom != value));
                _sendMailViaOom = value;
            }
        }

        public bool IsEU
        {
            get { return _isEU; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_isEU != value));
                _isEU = value;
            }
        }

        public bool AllowSidebarResizing
        {
            get { return _allowSidebarResizing; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_allowSidebarResizing != value));
                _allowSidebarResizing = value;
            }
        }

        public bool BccToSalesForceByDefault
        {
            get { return _bccToSalesForceByDefault; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_bccToSalesForceByDefault != value));
                _bccToSalesForceByDefault = value;
            }
        }

        public bool BccToSalesForceByDefaultForMm
        {
            get { return _bccToSalesForceByDefaultForMm; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_bccToSalesForceByDefaultForMm != value));
                _bccToSalesForceByDefaultForMm = value;
            }
        }

        public string CMVersion
        {
            get { return _cmVersion; }
            set
            {
                // String != compares contents, so assigning an equal string does not mark a
                // change, while null and empty count as different values.
                HasChanged = HasChanged || (!_loading && _cmVersion != value);
                _cmVersion = value;
            }
        }

        /// <summary>
        /// Chooses one of four resource URLs. IsEU selects the regional pair and IsStaging selects
        /// the entry within it. The tracking and read URL builders append their "api/v1/..." paths
        /// directly to the returned value.
        /// </summary>
        public string PrivoRiaBaseURL
        {
            get
            {
                if (IsEU)
                {
                    if (IsStaging) return Resources.PrivoRiaBaseURLStaging_EU;
                    return Resources.PrivoRiaBaseURL_EU;
                }
                else
                {
                    if (IsStaging) return Resources.PrivoRiaBaseURLStaging;
                    return Resources.PrivoRiaBaseURL;
                }
            }
        }

        /// <summary>
        /// Unlike PrivoRiaBaseURL, this ignores IsStaging and depends only on IsEU.
        /// </summary>
        public string PrivoRiaDomain
        {
            get
            {
                if (IsEU) return Resources.PrivoRiaDomain_EU;
                return Resources.PrivoRiaDomain;
            }
        }

        /// <summary>
        /// Null selects PrivoRiaBaseURL. Any other value is used as the base, even an empty one, in
        /// which case the result is the bare relative path "api/v1/tracker".
        /// </summary>
        private string CmEmailTrackingUrl(string customApiUrl = null)
        {
            if (customApiUrl == null) return PrivoRiaBaseURL + "api/v1/tracker";

            return customApiUrl + "api/v1/tracker";
        }

        /// <summary>
        /// Read-endpoint counterpart of CmEmailTrackingUrl, with the same rule for null and for
        /// non-null bases.
        /// </summary>
        private string CmReadTimeUrl(string customApiUrl = null)
        {
            if (customApiUrl == null) return PrivoRiaBaseURL + "api/v1/read";

            return customApiUrl + "api/v1/read";
        }

        /// <summary>
        /// Set from the file during Load or by callers, and not reset by Load's defaults, so a
        /// value read once stays in memory through later loads whose file omits it.
        /// </summary>
        public string CustomFeatureTestDomain { get; set; }

        /// <summary>
        /// Rebuilt by each full Load. FeatureOverride searches it with SingleOrDefault, so two
        /// entries with the same Domain make the lookup throw, and FeatureOverride turns that into
        /// null.
        /// </summary>
        public List<CMFeatureDomain> CustomFeatureDomains { get; set; }

        /// <summary>
        /// Rebuilt with two entries by each full Load; Save does not persist it.
        /// </summary>
        public List<string> CustomLinkDomains { get; set; }

        public string CustomQueryAPIVersion
        {
            get { return _customQueryAPIVersion; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_customQueryAPIVersion != value));
                _customQueryAPIVersion = value;
            }
        }

        public string DefaultSidebarView
        {
            get { return _defaultSidebarView; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_defaultSidebarView != value));
                _defaultSidebarView = value;
            }
        }

        public bool DisableAggregateCounting
        {
            get { return _disableAggregateCounting; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_disableAggregateCounting != value));
                _disableAggregateCounting = value;
            }
        }

        /// <summary>
        /// When true, UseCustomFeatures returns false whatever FeatureOverride would return.
        /// </summary>
        public bool DisableCustomFeatureOverrides { get; set; }

        public bool DisableCustomLinkProcessing { get; set; }

        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_emailAddress != value));
                _emailAddress = value;
            }
        }

        /// <summary>
        /// Together with a non-empty CustomFeatureTestDomain, this makes FeatureOverride select the
        /// test domain's entry instead of matching the address host.
        /// </summary>
        public bool EnableCustomFeatureTesting { get; set; }

        public bool EnableCustomLinkProcessingTesting { get; set; }

        public bool EnableExplorerSearch
        {
            get { return _enableExplorerSearch; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_enableExplorerSearch != value));
                _enableExplorerSearch = value;
            }
        }

        public bool EnableScriptErrors
        {
            get { return _enableScriptErrors; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_enableScriptErrors != value));
                _enableScriptErrors = value;
            }
        }

        public bool EnableSentEmailLinking
        {
            get { return _enableSentEmailLinking; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_enableSentEmailLinking != value));
                _enableSentEmailLinking = value;
            }
        }

        /// <summary>
        /// Returns null when EmailAddress is empty, cannot be parsed by MailAddress, or the domain
        /// list is null. In testing mode it returns the test domain's entry. Otherwise it returns
        /// the entry whose Domain equals the address host under an exact, case-sensitive
        /// comparison; a host "x.example", for example, matches "x.example" but not "X.example".
        /// </summary>
        public CMFeatureDomain FeatureOverride
        {
            get
            {
                try
                {
                    if (String.IsNullOrEmpty(EmailAddress))
                    {
                        Log.Warn("EmailAddress prop is empty");
                        return null;
                    }

                    // The address is parsed before the testing branch, so a malformed address
                    // returns null even when a test domain is configured.
                    var m = new MailAddress(EmailAddress);
                    if (CustomFeatureDomains == null) return null;

                    if (EnableCustomFeatureTesting && !String.IsNullOrEmpty(CustomFeatureTestDomain))
                    {
                        // In testing mode a missing entry returns null and is logged as an error;
                        // there is no fallback to matching the host.
                        var dom = CustomFeatureDomains.SingleOrDefault(domains => domains.Domain == CustomFeatureTestDomain);
                        if (dom != null) Log.DebugFormat("EnableCustomFeatureTesting enabled; testing as {0}", CustomFeatureTestDomain);
                        else Log.ErrorFormat("Unexpected; EnableCustomFeatureTesting enabled but CustomFeatureTestDomain '{0}' not in domains list", CustomFeatureTestDomain);
                        return dom;
                    }

                    return CustomFeatureDomains.SingleOrDefault(domains => domains.Domain == m.Host);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return null;
                }
            }
        }

        public bool FirstRun
        {
            get { return _firstRun; }
            // This setter does not mark HasChanged, so changing only FirstRun does not make Save
            // write. The new value is stored only when another change triggers a save.
            set { _firstRun = value; }
        }

        public string FixedSidebarWidth
        {
            get { return _fixedSidebarWidth; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_fixedSidebarWidth != value));
                _fixedSidebarWidth = value;
            }
        }

        public bool GrandFatheredSFSettings
        {
            get { return _grandFatheredSFSettings; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_grandFatheredSFSettings != value));
                _grandFatheredSFSettings = value;
            }
        }

        /// <summary>
        /// Private, so only this class's setters raise it; Save reads it to decide whether to write
        /// at all.
        /// </summary>
        private bool HasChanged
        {
            get { return _hasChanged; }
            set
            {
                _hasChanged = value;
            }
        }

        public bool HideEmailWillNotBeTrackedMessage
        {
            get { return _hideEmailWillNotBeTrackedMessage; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_hideEmailWillNotBeTrackedMessage != value));
                _hideEmailWillNotBeTrackedMessage = value;
            }
        }

        public bool HideMultipleOutlookWindowsMessage
        {
            get { return _hideMultipleOutlookWindowsMessage; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_hideMultipleOutlookWindowsMessage != value));
                _hideMultipleOutlookWindowsMessage = value;
            }
        }

        public bool IsStaging
        {
            get { return _isStaging; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_isStaging != value));
                _isStaging = value;
            }
        }

        public string LocalTrackerImageFilePath
        {
            get
            {
                // Cached on first read as SettingsDirectory plus "tracker.gif". If
                // SettingsDirectory came back empty, the cached value is the bare name, which file
                // APIs resolve against the current directory.
                if (string.IsNullOrEmpty(_localTrackerImageFilePath))
                    _localTrackerImageFilePath = SettingsDirectory + "tracker.gif";
                return _localTrackerImageFilePath;
            }
        }

        public byte LoggingLevel
        {
            get { return _loggingLevel; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_loggingLevel != value));
                _loggingLevel = value;
            }
        }

        public string Pid
        {
            get { return _pid; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_pid != value));
                _pid = value;
            }
        }

        public string RootSentFolderEntryId
        {
            get { return _rootSentFolderEntryId; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_rootSentFolderEntryId != value));
                _rootSentFolderEntryId = value;
            }
        }

        public string RootSentFolderStoreId
        {
            get { return _rootSentFolderStoreId; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_rootSentFolderStoreId != value));
                _rootSentFolderStoreId = value;
            }
        }

        /// <summary>
        /// Computed once and cached. On an exception the error is logged and the current _dir is
        /// returned, which may be empty; an empty value is computed again on the next read.
        /// </summary>
        private string SettingsDirectory
        {
            get
            {
                try
                {
                    if (String.IsNullOrEmpty(_dir))
                    {
                        _dir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                        if (!_dir.LastIndexOf(@"\").Equals(_dir.Length))
                            _dir += @"\";
                        // All files live in a PrivoRia subfolder of the roaming application-data
                        // folder.
                        _dir += @"PrivoRia\";
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                return _dir;
            }
        }

        private string SettingsFilePath
        {
            get
            {
                // The file path is cached alongside the directory, giving
                // {AppData}\PrivoRia\CMSettings.xml.
                if (String.IsNullOrEmpty(_path))
                    _path = string.Format(@"{0}CMSettings.xml", SettingsDirectory);
                // Cached even when SettingsDirectory was empty, in which case the path is the bare
                // file name.
                return _path;
            }
        }

        public bool ShowDedicatedSalesforceSidebar
        {
            get { return _showDedicatedSalesforceSidebar; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_showDedicatedSalesforceSidebar != value));
                _showDedicatedSalesforceSidebar = value;
            }
        }

        public bool ShowSidebarInMessageWindow
        {
            get { return _showSidebarInMessageWindow; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_showSidebarInMessageWindow != value));
                _showSidebarInMessageWindow = value;
            }
        }

        public string SideBarFontSize
        {
            get { return _sidebarFontSize; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_sidebarFontSize != value));
                _sidebarFontSize = value;
            }
        }

        public int SideBarZoomLevel
        {
            get { return _sidebarZoomLevel; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_sidebarZoomLevel != value));
                _sidebarZoomLevel = value;
            }
        }

        public bool SynchAppointmentsWithSF
        {
            get { return _synchAppointmentsWithSF; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_synchAppointmentsWithSF != value));
                _synchAppointmentsWithSF = value;
            }
        }

        public bool TrackAggregateByDefault
        {
            get { return _trackAggregateByDefault; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_trackAggregateByDefault != value));
                _trackAggregateByDefault = value;
            }
        }

        public bool TrackEmailByDefault
        {
            get { return _trackEmailByDefault; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_trackEmailByDefault != value));
                _trackEmailByDefault = value;
            }
        }

        public bool TrackEmailByDefaultMM
        {
            get { return _trackEmailByDefaultMM; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_trackEmailByDefaultMM != value));
                _trackEmailByDefaultMM = value;
            }
        }

        public bool TrackHyperlinksByDefault
        {
            get { return _trackHyperlinksByDefault; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_trackHyperlinksByDefault != value));
                _trackHyperlinksByDefault = value;
            }
        }

        public bool TrackHyperlinksByDefaultMM
        {
            get { return _trackHyperlinksByDefaultMM; }
            set
            {
                HasChanged = HasChanged || (!_loading && (_trackHyperlinksByDefaultMM != value));
                _trackHyperlinksByDefaultMM = value;
            }
        }

        public DateTime UpdateReminder
        {
            get { return _updateReminder; }
            set
            {
                // DateTime comparison uses the full value, so a change only in the time of day
                // still marks the instance, even though Save keeps only the date.
                HasChanged = HasChanged || (!_loading && (_updateReminder != value));
                _updateReminder = value;
            }
        }
    }
}
