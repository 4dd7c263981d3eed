/*
 * A preferences dialog that loads the add-in's shared settings object into editors, lets the user
 * change them, and on OK writes them back, resizes open sidebar panes, sets splitter behaviour,
 * saves and refreshes the add-in. The constructor hides Salesforce and mail merge items based on
 * feature overrides and the internal-communication flag, then seeds the region pair. The Load
 * handler fills the other editors and records snapshots of font size and logging level that the OK
 * handler compares against. The itsUser flag is shared by the constructor, the OK handler and both
 * region handlers, so that region boxes set by code do not make the other box flip.
 */
using TorneLin;
using System;
using System.Windows.Forms;

namespace PrivoRia.Forms
{
    public partial class CMPreferences : Form
    {
        /// <summary>
        /// Font size text as shown right after Load maps the stored code; the OK handler compares
        /// the combo text against it to detect a change.
        /// </summary>
        string defaultFontSize = "";
        /// <summary>
        /// Logging level text as shown right after Load; a difference at OK both counts as a change
        /// and marks a restart as needed.
        /// </summary>
        string defaultLoggingLevel;
        /// <summary>
        /// Shared settings instance read by the constructor and by Load; the OK handler fetches its
        /// own local reference from the same source.
        /// </summary>
        CMSettings settings;
        /// <summary>
        /// True while check changes come from the user; code sets it false around its own Checked
        /// assignments so the region handlers do not toggle the other box in reply.
        /// </summary>
        bool itsUser;

        /// <summary>
        /// Static logger used by each of the three catch blocks below.
        /// </summary>
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.CMPreferences");

        /// <summary>
        /// showBccToSalesForce only enables or disables the Bcc box; whether it is visible at all
        /// is decided separately by the feature override below.
        /// </summary>
        public CMPreferences(bool showBccToSalesForce)
        {
            // Must run first, because every following line touches controls that
            // InitializeComponent creates.
            InitializeComponent();

            try
            {
                // Load reads this field, so if the constructor fails before this assignment, Load
                // fails on its first line and only logs the error.
                this.settings = AddinModule.CurrentInstance.Settings;
                this.chkBCCToSF.Enabled = showBccToSalesForce;

                // The item is hidden only when custom features are on, an override exists and it
                // disables Salesforce preferences; the null check short-circuits before Features
                // is read. The next two items use the same test.
                lciCheckEditBCCToSF.Visibility = (settings.UseCustomFeatures() && settings.FeatureOverride != null && settings.FeatureOverride.Features.DisableSalesForcePreferences)
                    ? DevExpress.XtraLayout.Utils.LayoutVisibility.Never : DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

                lciRadioGroupSidebarView.Visibility = (settings.UseCustomFeatures() && settings.FeatureOverride != null && settings.FeatureOverride.Features.DisableSalesForcePreferences)
                    ? DevExpress.XtraLayout.Utils.LayoutVisibility.Never : DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

                lciCheckEditSynchApptsWithSF.Visibility = (settings.UseCustomFeatures() && settings.FeatureOverride != null && settings.FeatureOverride.Features.DisableSalesForcePreferences)
                    ? DevExpress.XtraLayout.Utils.LayoutVisibility.Never : DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

                // The aggregate-only item uses the mail merge flag instead of the Salesforce flag.
                lciCheckEditTrackAggregate.Visibility = (settings.UseCustomFeatures() && settings.FeatureOverride != null && settings.FeatureOverride.Features.DisableMailMerge)
                    ? DevExpress.XtraLayout.Utils.LayoutVisibility.Never : DevExpress.XtraLayout.Utils.LayoutVisibility.Always;


                // Attached before Load runs, so Load's assignment to chkTrackEmail raises it
                // whenever the value actually changes.
                this.chkTrackEmail.CheckedChanged += chkTrackEmail_CheckedChanged;

                // A null CMUserInfo counts as not internal; when internal, the Email tab is hidden
                // and the Mail Merge tab is relabelled.
                this.layoutControlGroupGeneral.Visibility = (AddinModule.CurrentInstance.CMUserInfo != null && AddinModule.CurrentInstance.CMUserInfo.data.is_internal_communication) ? DevExpress.XtraLayout.Utils.LayoutVisibility.Never : DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                this.layoutControlGroupMailMerge.Text = (AddinModule.CurrentInstance.CMUserInfo != null && AddinModule.CurrentInstance.CMUserInfo.data.is_internal_communication) ? "Internal Communications" : "Mail Merge";

                // Same condition that hid the Salesforce items; the form loses 100 pixels of
                // height, e.g. 489 becomes 389.
                if (settings.UseCustomFeatures() && settings.FeatureOverride != null && settings.FeatureOverride.Features.DisableSalesForcePreferences)
                {
                    this.Size = new System.Drawing.Size(Width, Height - 100);
                }

                // With the guard off, checking EU for IsEU true does not flip US through the
                // handler; US is set explicitly on the next line instead.
                itsUser = false;
                chkRegionEU.Checked = settings.IsEU;
                chkRegionUS.Checked = !settings.IsEU;
                itsUser = true;
            }
            catch (Exception initError)
            {
                // A failure here is logged and the form is still constructed and shown.
                Log.Error(initError);
            }
        }

        /// <summary>
        /// Runs when the form is first shown, after the constructor; copies each stored value into
        /// its editor.
        /// </summary>
        private void CMPreferences_Load(object sender, EventArgs e)
        {
            try
            {
                // Set before chkTrackHyperlinks, so any clearing done by
                // chkTrackEmail_CheckedChanged happens first and the stored hyperlink value is
                // then applied.
                chkTrackEmail.Checked = settings.TrackEmailByDefault;
                chkTrackHyperlinks.Checked = settings.TrackHyperlinksByDefault;
                chkShowSidebar.Checked = settings.ShowSidebarInMessageWindow;
                chkBCCToSF.Checked = settings.BccToSalesForceByDefault;
                chkEditBCCToSFMm.Checked = settings.BccToSalesForceByDefaultForMm;
                chkSynchApptsWithSF.Checked = settings.SynchAppointmentsWithSF;
                chkSearchEmails.Checked = settings.EnableExplorerSearch;

                // Mail merge Track Defaults
                chkMMTrackEmail.Checked = settings.TrackEmailByDefaultMM;
                chkMMTrackLinks.Checked = settings.TrackHyperlinksByDefaultMM;

                // Aggregate defaults
                chkEditTrackAggregate.Checked = settings.TrackAggregateByDefault;
                // Inverted: the box reads as "Recipient Counting", so it is checked when counting
                // is not disabled. The OK handler reverses it again and compares with ==.
                chkDisableAggregateCounting.Checked = !settings.DisableAggregateCounting;

                // Default sidebar view
                if (settings.DefaultSidebarView == "Email Tracking")
                {
                    // Only the two known strings are mapped; any other stored value leaves the
                    // designer default of index 0. Load stores an int here while the designer
                    // stores a short, and OK converts either with Convert.ToInt16.
                    this.radioGroupSidebarView.EditValue = 0;
                    this.radioGroupSidebarView.SelectedIndex = 0;    // Email Tracking
                }

                if (settings.DefaultSidebarView == "Salesforce")
                {
                    this.radioGroupSidebarView.EditValue = 1;
                    this.radioGroupSidebarView.SelectedIndex = 1;    // Salesforce
                }

                // Set directly, because the later Checked assignment raises no CheckedChanged
                // event when the value does not change.
                spinEditSidebarWidth.Enabled = !settings.AllowSidebarResizing;
                // A width that is not a decimal string throws here, and the catch below then
                // leaves font size, zoom and logging level unset.
                spinEditSidebarWidth.Value = Decimal.Parse(settings.FixedSidebarWidth);
                chkEnableSidebarResizing.Checked = settings.AllowSidebarResizing;

                // Sidebar font size
                switch (settings.SideBarFontSize)
                {
                    // Stored codes "0" to "4" map from Smallest to Largest; any other value leaves
                    // the combo text as it was.
                    case "0":
                        this.comboBoxEditFontSize.Text = "Smallest";
                        break;
                    case "1":
                        this.comboBoxEditFontSize.Text = "Smaller";
                        break;
                    case "2":
                        this.comboBoxEditFontSize.Text = "Medium";
                        break;
                    case "3":
                        this.comboBoxEditFontSize.Text = "Larger";
                        break;
                    case "4":
                        this.comboBoxEditFontSize.Text = "Largest";
                        break;
                    default:
                        break;
                }

                // Taken after the mapping, so OK sees a change only if the user picks a different
                // entry.
                defaultFontSize = this.comboBoxEditFontSize.Text;

                // Sidebar Zoom level
                this.comboBoxEditZoomLevel.Text = string.Format("{0}%", settings.SideBarZoomLevel);

                // Logging level
                switch (settings.LoggingLevel)
                {
                    // Stored levels are powers of two from 1 (Off) to 64 (Verbose); any other
                    // number is shown as Verbose.
                    case 64:
                        this.comboBoxEditLoggingLevel.Text = "Verbose";
                        break;
                    case 32:
                        this.comboBoxEditLoggingLevel.Text = "Debug";
                        break;
                    case 16:
                        this.comboBoxEditLoggingLevel.Text = "Info";
                        break;
                    case 8:
                        this.comboBoxEditLoggingLevel.Text = "Warn";
                        break;
                    case 4:
                        this.comboBoxEditLoggingLevel.Text = "Error";
                        break;
                    case 2:
                        this.comboBoxEditLoggingLevel.Text = "Fatal";
                        break;
                    case 1:
                        this.comboBoxEditLoggingLevel.Text = "Off";
                        break;
                    default:
                        this.comboBoxEditLoggingLevel.Text = "Verbose";
                        break;
                }

                // Snapshot used by OK both for change detection and for the restart prompt.
                defaultLoggingLevel = this.comboBoxEditLoggingLevel.Text;
            }
            catch (Exception loadError)
            {
                Log.Error(loadError);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closes without writing anything; all edits are discarded.
            this.Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The using scope wraps the handler in a verbose-level trace call on the class logger.
            using (Log.VerboseCall())
            {
                try
                {
                    bool restartNeeded = false;
                    string defaultSidebarView = "";

                    // Index 0 gives "Email Tracking"; any other value, here only 1, gives
                    // "Salesforce".
                    defaultSidebarView = Convert.ToInt16(this.radioGroupSidebarView.EditValue) == 0 ? "Email Tracking" : "Salesforce";

                    CMSettings settings = AddinModule.CurrentInstance.Settings;

                    // Check if the user want to change the region
                    if (settings.IsEU != chkRegionEU.Checked)
                    {
                        // No is the default button. Choosing No restores only chkRegionEU, without
                        // toggling US, and chkRegionEU is the only region box read after this.
                        DialogResult message = MessageBox.Show("Changing the region requires that you restart Outlook for the changes to take effect. Do you want to change the region?", AddinModule.CurrentInstance.AddinName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);

                        if (message == DialogResult.No)
                        {
                            itsUser = false;
                            chkRegionEU.Checked = settings.IsEU;
                            itsUser = true;
                        }
                    }

                    // Any single difference triggers a full write of every field. For the inverted
                    // counting box, == means changed: stored false with the box unchecked. Zoom
                    // compares against the stored number plus "%", e.g. 125 gives "125%".
                    if (settings.TrackEmailByDefault != chkTrackEmail.Checked ||
                        settings.TrackEmailByDefaultMM != chkMMTrackEmail.Checked ||
                        settings.TrackHyperlinksByDefault != chkTrackHyperlinks.Checked ||
                        settings.TrackHyperlinksByDefaultMM != chkMMTrackLinks.Checked ||
                        settings.TrackAggregateByDefault != chkEditTrackAggregate.Checked ||
                        settings.ShowSidebarInMessageWindow != chkShowSidebar.Checked ||
                        settings.DisableAggregateCounting == chkDisableAggregateCounting.Checked ||
                        settings.BccToSalesForceByDefault != chkBCCToSF.Checked ||
                        settings.BccToSalesForceByDefaultForMm != chkEditBCCToSFMm.Checked ||
                        settings.DefaultSidebarView != defaultSidebarView ||
                        settings.AllowSidebarResizing != chkEnableSidebarResizing.Checked ||
                        settings.SynchAppointmentsWithSF != chkSynchApptsWithSF.Checked ||
                        settings.EnableExplorerSearch != chkSearchEmails.Checked ||
                        settings.IsEU != chkRegionEU.Checked ||
                        Decimal.Parse(settings.FixedSidebarWidth) != this.spinEditSidebarWidth.Value ||
                        (defaultFontSize != this.comboBoxEditFontSize.Text ||
                         this.comboBoxEditZoomLevel.Text != settings.SideBarZoomLevel.ToString() + "%" ||
                         this.defaultLoggingLevel != this.comboBoxEditLoggingLevel.Text))
                    {
                        // Every value is written, changed or not, once any change was detected.
                        settings.TrackEmailByDefault = chkTrackEmail.Checked;
                        settings.TrackAggregateByDefault = chkEditTrackAggregate.Checked;
                        settings.TrackEmailByDefaultMM = chkMMTrackEmail.Checked;
                        settings.TrackHyperlinksByDefaultMM = chkMMTrackLinks.Checked;
                        settings.TrackHyperlinksByDefault = chkTrackHyperlinks.Checked;
                        settings.ShowSidebarInMessageWindow = chkShowSidebar.Checked;
                        settings.BccToSalesForceByDefault = chkBCCToSF.Checked;
                        settings.BccToSalesForceByDefaultForMm = chkEditBCCToSFMm.Checked;
                        settings.SynchAppointmentsWithSF = chkSynchApptsWithSF.Checked;
                        settings.DefaultSidebarView = defaultSidebarView;
                        settings.DisableAggregateCounting = !chkDisableAggregateCounting.Checked;
                        settings.IsEU = chkRegionEU.Checked;

                        // Check if restart is needed.
                        if (settings.EnableExplorerSearch != chkSearchEmails.Checked)
                        {
                            restartNeeded = true;
                        }

                        settings.EnableExplorerSearch = chkSearchEmails.Checked;

                        // Compared before AllowSidebarResizing is overwritten below; only turning
                        // resizing off asks for a restart.
                        if (settings.AllowSidebarResizing != chkEnableSidebarResizing.Checked)
                        {
                            if (chkEnableSidebarResizing.Checked == false)
                            {
                                restartNeeded = true;
                            }
                        }

                        // Any logging level change needs a restart.
                        if (this.comboBoxEditLoggingLevel.Text != this.defaultLoggingLevel)
                        {
                            restartNeeded = true;
                        }

                        // Sidebar font size
                        switch (this.comboBoxEditFontSize.Text)
                        {
                            // Inverse of the Load mapping; text matching no entry leaves the
                            // stored size unchanged.
                            case "Smallest":
                                settings.SideBarFontSize = "0";
                                break;
                            case "Smaller":
                                settings.SideBarFontSize = "1";
                                break;
                            case "Medium":
                                settings.SideBarFontSize = "2";
                                break;
                            case "Larger":
                                settings.SideBarFontSize = "3";
                                break;
                            case "Largest":
                                settings.SideBarFontSize = "4";
                                break;
                            default:
                                break;
                        }

                        // Set the logging level
                        switch (this.comboBoxEditLoggingLevel.Text)
                        {
                            // Inverse of the Load mapping; any unrecognised text stores 64.
                            case "Verbose":
                                settings.LoggingLevel = 64;
                                break;
                            case "Debug":
                                settings.LoggingLevel = 32;
                                break;
                            case "Info":
                                settings.LoggingLevel = 16;
                                break;
                            case "Warn":
                                settings.LoggingLevel = 8;
                                break;
                            case "Error":
                                settings.LoggingLevel = 4;
                                break;
                            case "Fatal":
                                settings.LoggingLevel = 2;
                                break;
                            case "Off":
                                settings.LoggingLevel = 1;
                                break;
                            default:
                                settings.LoggingLevel = 64;
                                break;
                        }


                        // Set the Sidebar zoom level
                        settings.SideBarZoomLevel = Int32.Parse(this.comboBoxEditZoomLevel.Text.Replace("%", ""));

                        // Set the sidebar resizing
                        settings.AllowSidebarResizing = chkEnableSidebarResizing.Checked;
                        // The spinner's decimal is stored as its string, e.g. 300 becomes "300",
                        // and is parsed back to int for each pane below.
                        settings.FixedSidebarWidth = spinEditSidebarWidth.Value.ToString();

                        // Reset the sidebar width for the explorer  regions            
                        for (int I = 0; I < AddinModule.CurrentInstance.adxOlFCIExplorerRegion.FormInstanceCount; I++)
                        {
                            // Each explorer pane instance gets the fixed width; a null instance is
                            // logged and skipped.
                            AddinExpress.OL.ADXOlForm formInstance = AddinModule.CurrentInstance.adxOlFCIExplorerRegion.FormInstances(I);

                            if (formInstance != null)
                            {
                                formInstance.Width = int.Parse(settings.FixedSidebarWidth);
                            }
                            else
                            {
                                Log.Error("Could not retrieve adxOlFCIExplorerRegion region form");
                            }
                        }

                        // Reset the sidebar width for the inspector regions
                        for (int I = 0; I < AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.FormInstanceCount; I++)
                        {
                            // Same width reset for each inspector pane instance.
                            AddinExpress.OL.ADXOlForm formInstance = AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.FormInstances(I);

                            if (formInstance != null)
                            {
                                formInstance.Width = int.Parse(settings.FixedSidebarWidth);
                            }
                            else
                            {
                                Log.Error("Could not retrieve adxOlFCIInspectorRegion region form");
                            }
                        }

                        // Both regions get the same splitter behaviour, chosen only by the
                        // just-saved resizing flag.
                        if (settings.AllowSidebarResizing == true)
                        {
                            AddinModule.CurrentInstance.adxOlFCIExplorerRegion.Splitter = AddinExpress.OL.ADXOlSplitterBehavior.losbHorizontalFixed; // allow explorer resizing
                            AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.Splitter = AddinExpress.OL.ADXOlSplitterBehavior.losbHorizontalFixed;
                        }
                        else
                        {
                            AddinModule.CurrentInstance.adxOlFCIExplorerRegion.Splitter = AddinExpress.OL.ADXOlSplitterBehavior.losbNoSplitter; // disable explorer resizing
                            AddinModule.CurrentInstance.adxDashboardInspectorRegionItem.Splitter = AddinExpress.OL.ADXOlSplitterBehavior.losbNoSplitter;
                        }
                        // The in-memory settings are already changed at this point. On success the
                        // add-in refreshes and, if needed, asks for a restart; on failure only an
                        // error is logged and the dialog still closes.
                        if (settings.Save())
                        {
                            AddinModule.CurrentInstance.RefreshSettings();
                            Log.Debug("New preferences saved to settings file.");

                            if (restartNeeded == true)
                            {
                                MessageBox.Show("You will need to restart Outlook so the changes can take effect.", "Restart Needed", MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        else
                        {
                            Log.Error("Failed to save new preferences to settings file (see previous error message).");
                        }
                    }
                    else
                    {
                        Log.Debug("Preferences not changed.");
                    }

                    // Reached on both the changed and unchanged paths; an exception above skips it
                    // and the dialog stays open.
                    this.Close();
                }
                catch (Exception btnOkClickError)
                {
                    // Any error while applying preferences is logged, and nothing is shown to the
                    // user.
                    Log.Error(btnOkClickError);
                }
            }
        }

        /// <summary>
        /// The fixed width is editable only while resizing is off.
        /// </summary>
        private void chkEnableSidebarResizing_CheckedChanged(object sender, EventArgs e)
        {
            spinEditSidebarWidth.Enabled = !chkEnableSidebarResizing.Checked;
        }

        // Toggle the other region checkbox
        private void ChkRegionUS_CheckedChanged(object sender, EventArgs e)
        {
            // Only a user click flips the partner box. Setting it raises its handler, which sees
            // itsUser false and stops. For example, checking US while EU is checked unchecks EU.
            if (itsUser)
            {
                itsUser = false;
                chkRegionEU.Checked = !chkRegionEU.Checked;
                itsUser = true;
            }
        }

        // Toggle the other region checkbox
        private void ChkRegionEU_CheckedChanged(object sender, EventArgs e)
        {
            // Mirror of the US handler, with the same guard preventing the two handlers from
            // calling each other in a loop.
            if (itsUser)
            {
                itsUser = false;
                chkRegionUS.Checked = !chkRegionUS.Checked;
                itsUser = true;
            }
        }

        /// <summary>
        /// Hyperlink tracking depends on email tracking: unchecking email disables and clears the
        /// hyperlink box, and re-checking re-enables it without restoring the previous tick.
        /// </summary>
        private void chkTrackEmail_CheckedChanged(object sender, EventArgs e)
        {
            chkTrackHyperlinks.Enabled = chkTrackEmail.Checked;
            if (!chkTrackEmail.Checked)
            {
                chkTrackHyperlinks.Checked = false;
            }
        }

        /// <summary>
        /// Same dependency for the mail merge pair; this handler is wired in InitializeComponent,
        /// while the Email pair is wired in the constructor.
        /// </summary>
        private void chkMMTrackEmail_CheckedChanged(object sender, EventArgs e)
        {
            chkMMTrackLinks.Enabled = chkMMTrackEmail.Checked;
            if (!chkMMTrackEmail.Checked)
            {
                chkMMTrackLinks.Checked = false;
            }
        }
    }
}
