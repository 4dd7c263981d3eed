/*
 * Runs a desktop mail merge from an Outlook compose window, but only for unsent items that carry
 * the CmDmmId2 user property. The user can pick server templates, import CSV recipients or an HTML
 * body, and preview the merge, and Outlook's own send is replaced by a bulk create-and-send for
 * these items. InitializeMailItem resolves the inspector, the mail item and the add-in's inspector
 * wrapper, and the before-show, Activated and inspector-activate handlers call it while any of
 * these is missing. The embedded control's events go to internal methods that share the MailItem,
 * composeWrapper and theWrapper state. Closing a saved item or logging out runs Cleanup, which
 * releases the item and hides the region.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PrivoRia.Forms;
using AddinExpress.OL;
using AddinExpress.MSO;
using TracerX;
using RenvaZo.Controls;
using RenvaZo.Objects;
using DevExpress.XtraSplashScreen;
using PrivoRia.Objects;
using System.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrivoRia.Regions
{
  public partial class DesktopMailMergeRegion2 : AddinExpress.OL.ADXOlForm
  {
    #region Constants

    internal const string CMMMCampaignID = "CM-MMCampaignID";
    internal const string CMMMCSVFilePath = "CM-MMCSVFilePath";
    internal const string CMMMImportedHTMLFilePath = "CM-MMImportedHTMLFilePath";
    internal const string CMMMItem = "CM-MMItem";
    internal const string CMMMNumberOfRecipients = "CM-MMNumberOfRecipients ";
    internal const string CMMMRecipListID = "CM-MMRecipListID";
    internal const string CMMMSendLaterDateTime = "CM-MMSendLaterDateTime";
    internal const string CMMMUseAggregateRecipients = "CM-MMUseAggregateRecipients";
    internal const string CMMMUserTimezone = "CM-MMUserTimezone";
    #endregion Constants

    #region Private Fields

    static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("DesktopMailMergeRegion2");
    /// <summary>
    /// Backing field for CSVFilePath. While it is null or empty, CheckBasicValidityOfEmail requires
    /// at least one Outlook recipient instead.
    /// </summary>
    string _csvFilePath;
    /// <summary>
    /// Guards the one-time initialization in ADXInspectorActivate. It is set only after
    /// initialization succeeds and Cleanup resets it, so a later activation initializes again.
    /// </summary>
    bool _inspectorActivated;
    internal InspectorWrapper _inspWrapper;
    protected Outlook.MailItem _mailItem;
    bool _useAggregateRecipients;
    AddinModule addinModule;
    internal MailItemWrapperCompose composeWrapper;
    /// <summary>
    /// Set once a merge has been handed to the manager for sending, so a MailItem later found null
    /// is no longer logged as unexpected.
    /// </summary>
    bool submitting = false;
    /// <summary>
    /// Assigned only by the InspWrapper setter, and only when the value is a
    /// DesktopMailMergeTemplateWrapper. ImportCSV and PreviewMailMerge work through it.
    /// </summary>
    DesktopMailMergeTemplateWrapper theWrapper;
    System.ComponentModel.IContainer components;
    DMMControl dmmControl1;

    #endregion Private Fields
    
    #region Internal Properties

    internal PrivoRia.Objects.CsvEmailAddressProcessor AddressProcessor { get; private set; }

    internal string CSVFilePath
    {
      get
      {
        return _csvFilePath;
      }
      // Keeps the full path for AddressProcessor but shows only the file name in the control, e.g.
      // C:\lists\list.csv is shown as list.csv.
      set
      {
        _csvFilePath = value;
        string fileName = System.IO.Path.GetFileName(value);
        dmmControl1.CSVFileName = fileName;
      }
    }

    internal InspectorWrapper InspWrapper
    {
      get
      {
        return _inspWrapper;
      }
      // Assigning null changes nothing. A template wrapper fills all three wrapper fields. Any
      // other type is logged and clears _inspWrapper only while theWrapper has never been set;
      // once theWrapper holds a wrapper, such a value is ignored.
      set
      {
        if (value != null)
        {
          if (value is DesktopMailMergeTemplateWrapper)
          {
            theWrapper = value as DesktopMailMergeTemplateWrapper;
            _inspWrapper = theWrapper;
            composeWrapper = theWrapper;
          }

          if (theWrapper == null)
          {
            _inspWrapper = null;
            Log.Error("InspWrapper is NOT a DesktopMailMergeComposeItem!");
          }
        }
      }
    }

    private Outlook.MailItem MailItem
    {
      get { return _mailItem; }
      set { _mailItem = value; }
    }

    internal string MailMergeCampaignID { get; set; }
    internal string MailMergeRecipientListID { get; set; }

    internal CloudMailMergeRegion.MailMergeRecipientModes MailMergeRecipientMode { get; set; }

    internal DesktopMailMergeTemplateWrapper TemplateWrapper { get; private set; }
    internal PrivoRia.Objects.CloudMailMergeRecipientListErrorResponse UploadError { get; set; }

    protected bool UseAggregateRecipients
    {
      // Users flagged as internal-communication read the aggregate choice from the control's
      // checkbox; all other users read the button state kept on the compose wrapper.
      get
      {
        if (!composeWrapper.IsICUser)
          return composeWrapper.TrackAggregatePressed;
        else
          return dmmControl1.TrackAggregate;
      }
      // The value is also pushed to the compose wrapper, when one exists, so its controls are
      // refreshed to match.
      set
      {
        _useAggregateRecipients = value;
        if (composeWrapper != null)
        {
          composeWrapper.TrackAggregatePressed = value;
          composeWrapper.UpdateControlStates();
        }
        Log.Verbose($"UseAggregateRecipients = {value}");
      }
    }

    /// <summary>
    /// Used in dialog titles and log messages so every prompt names this merge type.
    /// </summary>
    private string mailMergeTypeName = "Desktop Mail Merge2";

    #endregion Internal Properties

    #region Control Event Handlers

    void dmmControl1_EditTemplate(object sender, DMMControlMailMergeEventArgs e)
    {
      EditTemplate(e.TemplateId);
    }

    void dmmControl1_ImportCsv(object sender, EventArgs e)
    {
      ImportCSV();
    }

    void dmmControl1_InsertHtml(object sender, DMMControlMailMergeEventArgs e)
    {
      InsertHTML(e.Template);
    }

    void dmmControl1_ImportHtml(object sender, EventArgs e)
    {
      ImportHTML();
    }

    void dmmControl1_LogOut(object sender, EventArgs e)
    {
      using (Log.VerboseCall())
        LogOut();
    }

    void dmmControl1_PreviewEmail(object sender, EventArgs e)
    {
      using (Log.VerboseCall())
        PreviewMailMerge();
    }

    /// <summary>
    /// The query and the filter are both passed, so a change to either one reruns the whole search.
    /// </summary>
    void dmmControl1_SearchQueryChanged(object sender, DMMControlMailMergeEventArgs e)
    {
      using (Log.VerboseCall())
        SearchTemplates(e.SearchFilter, e.SearchQuery);
    }

    void dmmControl1_SearchFilterChanged(object sender, DMMControlMailMergeEventArgs e)
    {
      using (Log.VerboseCall())
        SearchTemplates(e.SearchFilter, e.SearchQuery);
    }

    /// <summary>
    /// Persists the control's choices as the saved defaults. CountRecipients is stored inverted,
    /// e.g. CountRecipients true saves DisableAggregateCounting as false.
    /// </summary>
    void dmmControl1_SettingsChanged(object sender, DMMControlMailMergeEventArgs e)
    {
      using (Log.VerboseCall())
      {
        var settings = AddinModule.CurrentInstance.Settings;
        settings.TrackEmailByDefaultMM = e.Settings.EmailOpens;
        settings.TrackHyperlinksByDefaultMM = e.Settings.LinkClicks;
        settings.TrackAggregateByDefault = e.Settings.TrackAggregate;
        settings.DisableAggregateCounting = !e.Settings.CountRecipients;
        settings.Save();
      }
    }

    /// <summary>
    /// Does what the UseAggregateRecipients setter does, apart from logging.
    /// </summary>
    void dmmControl1_TrackingOptionsChanged(object sender, DMMControlMailMergeEventArgs e)
    {
      _useAggregateRecipients = e.Settings.TrackAggregate;
      if (composeWrapper != null)
      {
        composeWrapper.TrackAggregatePressed = e.Settings.TrackAggregate;
        composeWrapper.UpdateControlStates();
      }
    }

    #endregion Control Event Handlers

    #region Form Event Handlers

    void DesktopMailMergeRegion2_Activated(object sender, EventArgs e)
    {
      using (Log.VerboseCall())
      {
        try
        {

          // A missing wrapper means earlier initialization failed or has not run yet, so it is
          // tried again on each activation.
          if (InspWrapper == null)
          {
            InitializeMailItem();
          }
          // Each activation resets the merge field list to the three defaults, replacing any
          // fields set by ImportCSV.
          LoadDefaultMergeFields();

          if (InspWrapper != null)
          {
            if (InspWrapper.ComposeWrapper != null)
            {
              InspWrapper.ComposeWrapper.UpdateControlStates();
            }
            else
            {
              Log.Warn("InspWrapper.ComposeWrapper is null!");
            }
          }
          else
          {
            Log.Verbose("InspWrapper is null");
          }
        }
        catch (Exception exc)
        {
          Log.Error(exc);
        }
      }
    }

    /// <summary>
    /// Caches the add-in module and loads the saved tracking defaults into the control before the
    /// region is shown.
    /// </summary>
    void DesktopMailMergeRegion2_Load(object sender, EventArgs e)
    {
      using (Log.VerboseCall())
      {
        addinModule = ((AddinModule)(AddinModule.CurrentInstance));
        LoadSettings();
      }
    }

    /// <summary>
    /// Runs after the before-show handler has registered this region with the template wrapper, and
    /// tells that wrapper the region is now ready.
    /// </summary>
    void DesktopMailMergeRegion2_ADXAfterFormShow()
    {
      using (Log.VerboseCall())
      {
        if (TemplateWrapper != null)
        {
          TemplateWrapper.AvailableFieldsRegionReady();
        }
      }
    }

    void DesktopMailMergeRegion2_ADXBeforeFormShow()
    {
      using (Log.VerboseCall())
      {
        // The region starts hidden and is made visible below only for an unsent item marked as a
        // desktop merge.
        Visible = false;

        addinModule = ((AddinModule)(AddinModule.CurrentInstance));
        bool success = InitializeMailItem();
        Log.DebugFormat("InitializeMailItem returned {0}", success);

        // Looked up separately from InspWrapper. The import and ready notifications go through
        // this wrapper, and they are skipped when the lookup is not a template wrapper.
        TemplateWrapper = AddinModule.GetInspectorWrapper(InspectorObj as Outlook.Inspector) as DesktopMailMergeTemplateWrapper;
        if (TemplateWrapper != null)
        {
          if ((MailItem != null) && !MailItem.Sent)
          {
            Outlook.UserProperties userProperties = null;
            Outlook.UserProperty prop = null;
            try
            {
              userProperties = MailItem.UserProperties;
              // An empty collection cannot hold the marker, so Find is only called when there is
              // at least one property.
              if (userProperties.Count != 0)
              {
                // The second argument asks Find to search custom properties, where the marker is
                // stored.
                prop = userProperties.Find("CmDmmId2", true);
                if (prop != null)
                {
                  Log.Debug("Activating Desktop Mail Merge region");
                  RegionState = AddinExpress.OL.ADXRegionState.Normal;
                  Visible = true;
                }
              }
            }
            catch (System.Exception ex)
            {
              Log.Error(ex);
            }
            finally
            {
              // Released in finally so the COM references do not outlive this handler, even when
              // Find throws.
              if (userProperties != null) Marshal.ReleaseComObject(userProperties);
              userProperties = null;
              if (prop != null) Marshal.ReleaseComObject(prop);
              prop = null;
            }
          }

          // Registration happens whether or not the region was made visible.
          TemplateWrapper.SetAvailableFieldsRegion(this);
        }
        Log.DebugFormat("this.Visible={0}", Visible);
      }
    }

    void DesktopMailMergeRegion2_ADXInspectorActivate(object sender, AddinExpress.OL.ADXOlForm.ADXInspectorActivateEventArgs args)
    {
      try
      {
        // Control states are refreshed on every activation, before the one-time guard below.
        if (InspWrapper != null && InspWrapper.ComposeWrapper != null)
        {
          InspWrapper.ComposeWrapper.UpdateControlStates();
        }
        if (!_inspectorActivated)
        {
          using (Log.VerboseCall())
          {
            if (composeWrapper == null)
            {
              // If initialization fails, the guard stays false so the next activation tries again.
              if (!InitializeMailItem())
                return;
            }
            _inspectorActivated = true;
            Log.Verbose("Activated");
          }
        }
      } 
      catch (System.Exception ex)
      {
        Log.Error(ex);
      }
    }

    #endregion Form Event Handlers

    #region Private Event Handlers

    protected virtual void mailItem_Close(ref bool Cancel)
    {
      using (Log.VerboseCall())
      {
        bool runCleanup = true;
        try
        {
          if (composeWrapper != null)
          {
            // Set before the saved check, so the wrapper is marked as closing even when the prompt
            // later keeps the item open.
            composeWrapper.Closing = true;
          }

          // An unsaved item still shows Outlook's save, discard or cancel prompt, which may keep
          // it open, so the state is left alone. Cleanup is skipped on this path.
          if (MailItem != null && !MailItem.Saved)
          {
            Log.Verbose("User closing - email not saved; prompt to save, discard or cancel will be shown");
            runCleanup = false;
            return;
          }

          Log.DebugFormat("EntryID: " + MailItem.EntryID);
          Log.Debug("Subject: '" + MailItem.Subject + "'");
        }
        catch (System.Exception ex)
        {
          Log.Error(ex);
        }
        finally
        {
          if (runCleanup)
            Cleanup();
        }
      }
    }

    protected virtual void mailItem_Send(ref bool Cancel)
    {
      using (Log.DebugCall())
      {
        Outlook.UserProperties userProperties = null;
        Outlook.UserProperty mailMergeProp = null;
        try
        {
          // Send starts cancelled. Only the two checks that find a non-merge item clear it, so
          // every other early return keeps Outlook from sending the item itself.
          Cancel = true;
          userProperties = MailItem.UserProperties;
          if (userProperties == null)
          {
            Log.Error($"Can't check if the item is a {mailMergeTypeName} item");
            // The item cannot be checked for the marker, so it is left to Outlook's normal send.
            Cancel = false;
            return;
          }
          mailMergeProp = userProperties.Find("CmDmmId2", true);
          if (mailMergeProp == null)
          {
            Log.Error("No CMDMM_ID2 property found");
            // No marker means this is an ordinary email, so Outlook sends it as usual.
            Cancel = false;
            return;
          }
          if (!composeWrapper.LoggedIntoPrivoRia)
          {
            Log.Warn("Use not signed into CM");
            MessageBox.Show("Your Desktop Mail Merge cannot be sent while you are signed out of PrivoRia. Please sign in and try again.", "PrivoRia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            Cancel = true;
            return;
          }
          // With network errors reported, the user sees the network dialog and the send stays
          // cancelled.
          if (AddinModule.CurrentInstance.EmailTrackingHelper.NetworkErrorsDetected)
          {
            Log.Warn("Network errors detected - aborting tracking.");
            var msg = new CMMessage(CMMessage.MessageType.NetworkError);
            msg.ShowDialog();
            msg.Dispose();
            return;
          }

          DesktopMailMergeTemplateWrapper wrapper = InspWrapper as DesktopMailMergeTemplateWrapper;
          if (wrapper != null)
          {
            // Shows the Yes/No send prompt and any error prompt. A No answer or a failed check
            // stops here with the send cancelled.
            if (!CheckBasicValidityOfEmail(true, true, "Desktop Mail Merge2"))
              return;

            // Any CC or BCC entry blocks the merge. Only To recipients are accepted before they
            // are moved below.
            if (!(string.IsNullOrEmpty(MailItem.CC) && string.IsNullOrEmpty(MailItem.BCC)))
            {
              MessageBox.Show("You have included recipients in the 'CC' or 'BCC' field. Please move these to the 'To' field when sending with PrivoRia Mail Merge. We will ensure all recipients are placed in the 'BCC' field upon clicking send. Please contact support@mailmerge.example with any questions.",
                              mailMergeTypeName + " Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
              Log.Warn("CC or BCC recipients detected");
              return;
            }

            MailMergeRecipient recipient = new MailMergeRecipient(RedemptionUtils.GetSenderSMTPAddress());

            // For aggregate tracking, every recipient becomes BCC so that one message can go to
            // all of them.
            if (UseAggregateRecipients)
            {
              var recips = MailItem.Recipients;

              if (recips != null)
              {
                // The Recipients collection is 1-based, so the walk runs from Count down to 1.
                for (int i = recips.Count; i > 0; i--)
                {
                  var recp = recips[i];
                  try
                  {
                    // 3 is olBCC in Outlook's OlMailRecipientType. A failure on one recipient is
                    // logged and the loop goes on.
                    recp.Type = 3;
                  }
                  catch(Exception e)
                  {
                    Log.Error(e.ToString());
                  }
                  finally
                  {
                    if(recp != null)
                      Marshal.ReleaseComObject(recp);
                    recp = null;
                  }
                }

                Marshal.ReleaseComObject(recips);
                recips = null;
                // Saved so the recipient type changes are stored on the item before the manager
                // reads it.
                MailItem.Save();
              }
            }

            (wrapper.Item as Outlook._MailItem).Save();
            System.String prompt = null;
            // Returns one campaign ID per created email and fills prompt with a reason when
            // nothing was created.
            System.Collections.Generic.List<System.String> campaignIdList = addinModule.DesktopMailMergeManager.CREATE_AND_SEND_Emails(wrapper,out prompt);
            // Closes any splash screen still open from the create step before a message box is
            // shown.
            if (SplashScreenManager.Default != null && SplashScreenManager.Default.IsSplashFormVisible)
            {
              SplashScreenManager.CloseForm();
            }

            // A null or empty list means nothing was queued; the reason from prompt is shown and
            // the send stays cancelled.
            if (campaignIdList == null || campaignIdList.Count == 0)
            {
              MessageBox.Show("Failed to create emails to be sent." + "\n" + prompt);
              return;
            }

            submitting = true;
            
            Log.Info("Your Emails will now begin sending");
            MessageBox.Show("Your Emails will now begin sending");
            // The EntryID is stored before message 1140 is posted, so it is already in place when
            // that message is handled.
            addinModule.DesktopMailMergeManager.ItemToClose = MailItem.EntryID;
            Log.Verbose("Sending WM_CloseMailItem");
            addinModule.SendMessage(1140);
          }
          else
          {
            MessageBox.Show("Something went wrong.");
          }

        }
        catch (Exception e)
        {
          Log.ErrorFormat("mailItem_Send produced an exception: {0}", e);
        }
        finally
        {
          // Both COM references are released on every path, including the early returns.
          if (mailMergeProp != null) Marshal.ReleaseComObject(mailMergeProp);
          mailMergeProp = null;
          if (userProperties != null) Marshal.ReleaseComObject(userProperties);
          userProperties = null;
        }
      }
    }

    #endregion Private Event Handlers

    #region Events Protected Methods

    /// <summary>
    /// Returns true only when the item has recipients or a CSV file, has a subject, and the user
    /// confirms when asked. Any failure or exception returns false.
    /// </summary>
    protected bool CheckBasicValidityOfEmail(bool showSendPrompt, bool showErrorPrompt = false, string source = "Cloud Mail Merge")
    {
      using (Log.VerboseCall())
      {
        bool success = false;
        try
        {
          // After a successful send the item may already be released, so a null here is logged
          // only before submitting.
          if (MailItem == null)
          {
            if (!submitting)
            {
              Log.Error("Unexpected - MailItem is null!");
            }
            return false;
          }

          // The item is saved before its recipients and subject are read.
          MailItem.Save();
          
          var recipients = MailItem.Recipients;
          try
          {
            // Either source of recipients is enough, e.g. zero Outlook recipients with a CSV path
            // set still passes.
            if (recipients.Count == 0 && string.IsNullOrEmpty(CSVFilePath))
            {
              Log.Warn("Invalid recipients: {0} addressed; CSV file: {1}", recipients.Count, CSVFilePath);
              MessageBox.Show("Please add recipients to the email or upload a .csv file.", $"{mailMergeTypeName} - Invalid Recipients",
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
              return success;
            }

          }
          finally
          {
            if (recipients != null) Marshal.ReleaseComObject(recipients);
            recipients = null;
          }
          // A null or empty subject fails here.
          if (string.IsNullOrEmpty(MailItem.Subject))
          {
            MessageBox.Show("You must enter a subject.", $"{mailMergeTypeName} - Invalid Email",
              MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return success;
          }

          string titleText = "Confirm " + source;
          // The caller decides whether to ask; PreviewMailMerge skips the prompt, while send asks.
          if (showSendPrompt)
          {
            var promptSendMail = MessageBox.Show("Are you ready to send your Mail Merge?", titleText, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (promptSendMail == DialogResult.No)
            {
              return success;
            }
          }

          success = true;
        }
        catch (Exception e)
        {
          Log.Error(e);
          // With showErrorPrompt false the exception is only logged; the result is false either
          // way.
          if (showErrorPrompt)
          {
            MessageBox.Show("Something went wrong");
            return success;
          }
        }

        return success;
      }
    }

    #endregion Events Protected Methods

    #region Private Methods

    /// <summary>
    /// Resets the activation guard and releases the mail item, so the next activation starts
    /// initialization over. Each step runs inside the try, and an exception is logged.
    /// </summary>
    void Cleanup()
    {
      using (Log.VerboseCall())
      {
        try
        {
          InspWrapper = null;
          composeWrapper = null;
          _inspectorActivated = false;
          ReleaseMailItem();
          Visible = false;
          RegionState = AddinExpress.OL.ADXRegionState.Hidden;
        }
        catch (Exception e)
        {
          Log.Error(e);
        }
      }
    }

    #endregion Private Methods

    #region Internal Methods

    /// <summary>
    /// Opens the template's edit page by starting a process with the URL as its file name.
    /// </summary>
    internal void EditTemplate(int templateId)
    {
      using (Log.VerboseCall())
      {
        var settings = AddinModule.CurrentInstance.Settings;
        var proc = new Process();
        // The base URL is joined without a separator, so it must end with a slash, e.g. base +
        // templates/42/edit. The Uri constructor throws on a malformed result, and nothing here
        // catches it.
        var url = new Uri(settings.PrivoRiaBaseURL + $"templates/{templateId}/edit");
        Log.DebugFormat("Launching browser to {0}", url);
        proc.StartInfo.FileName = url.ToString();
        proc.Start();

        // The Process object is released; the browser keeps running on its own.
        proc.Dispose();
      }
    }

    internal void ImportCSV()
    {
      using (Log.VerboseCall())
      {
        try
        {
          // The validation region does the file picking and parsing. Without it nothing is
          // imported.
          var region = theWrapper.ValidationRegion;
          if (region != null)
          {
            var fields = region.ImportCSV();
            // A null field list means no CSV was imported, e.g. the dialog was cancelled, and the
            // current state is kept.
            if (fields != null)
            {
              // Set first, because the address processor below is built from this path.
              CSVFilePath = region.CSVFileName;

              if (region.Visible)
              {
                // The validation region is hidden once the CSV has been loaded.
                InspWrapper.ShowHideValidationRegion(false);
              }
              dmmControl1.MergeFields = fields;
              MailMergeRecipientMode = CloudMailMergeRegion.MailMergeRecipientModes.CSVRecipients;
              // Built from the CSV path, the column that holds the email addresses, and the parsed
              // merge fields.
              AddressProcessor = new PrivoRia.Objects.CsvEmailAddressProcessor(
                CSVFilePath,
                region.CSVEmailFieldName,
                fields);
            }
          }
        }
        catch (Exception e)
        {
          Log.Error(e);
        }
      }
    }

    /// <summary>
    /// Lets the user pick an HTML file and loads it into the body. Only a successful import
    /// notifies the template wrapper.
    /// </summary>
    internal bool ImportHTML()
    {
      bool baseImportHTML()
      {
        using (Log.VerboseCall())
        {
          bool result = false;
          OpenFileDialog dlgImportHtmlFile = null;
          try
          {
            dlgImportHtmlFile = new OpenFileDialog();
            dlgImportHtmlFile.DefaultExt = "htm";
            dlgImportHtmlFile.FileName = "";
            dlgImportHtmlFile.Filter = "HTML files (*.htm; *.html)|*.htm;*.html|All files (*.*)|*.*";
            dlgImportHtmlFile.Title = "Import an HTML File";
            dlgImportHtmlFile.FileName = "";

            // A cancelled dialog leaves result false, so nothing is changed or notified.
            if (dlgImportHtmlFile.ShowDialog() == DialogResult.OK)
            {
              composeWrapper.ImportedHtmlFileName = dlgImportHtmlFile.FileName;
              dmmControl1.layoutControlItemImportedHTMLWarning.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
              Log.DebugFormat("Imported html file: {0}", composeWrapper.ImportedHtmlFileName);
              // The whole file is read into one string, kept on the compose wrapper and also
              // written as the item's HTMLBody.
              using (System.IO.StreamReader reader = new System.IO.StreamReader(composeWrapper.ImportedHtmlFileName))
              {
                string html = reader.ReadToEnd();
                composeWrapper.ImportedHtml = html;
                MailItem.HTMLBody = html;
              }
              result = true;

              MessageBox.Show("Your HTML file has been imported - you can preview it in the message body, but do not make any changes to it - we'll take care to ensure it is properly formatted when it is sent.", "HTML Import Complete", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
          }
          catch (Exception e)
          {
            Log.Warn(e);
          }
          finally
          {
            if (dlgImportHtmlFile != null)
            {
              dlgImportHtmlFile.Dispose();
            }
            dlgImportHtmlFile = null;
          }
          return result;
        }
      }
      bool success = baseImportHTML();
      if (success)
      {
        // The template wrapper is told about the import only after the body has been replaced.
        TemplateWrapper.HTMLImported(TemplateWrapper.ImportedHtmlFileName);
      }
      return success;
    }

    /// <summary>
    /// Fetches the chosen server template's HTML and writes it into the body, marking the compose
    /// wrapper's HTML as coming from the server.
    /// </summary>
    internal bool InsertHTML(RenvaZo.Objects.Template template)
    {
      using (Log.VerboseCall())
      {
        bool result = false;
        var html = WebRequests.GetTemplateHtml(template.id, template.name);
        composeWrapper.ImportedHtml = html;
        composeWrapper.IsImportedFromServer = true;
        MailItem.HTMLBody = html;

        return result;
      }
    }

    /// <summary>
    /// Resolves the inspector, the mail item and the wrappers in order, and returns false at the
    /// first piece that cannot be found. It is called again from several handlers, so it has to be
    /// safe to repeat.
    /// </summary>
    internal bool InitializeMailItem()
    {
      using (Log.VerboseCall())
      {
        // Counts the stages reached, so the exception log shows how far the method got, e.g.
        // step=7 means the failure happened in the property lookup.
        int step = 0;
        Outlook.UserProperties userProperties = null;
        Outlook.UserProperty prop = null;
        Outlook.Inspector inspector = null;
        try
        {
          step++;
          // Once all three pieces are set, later calls return at once, which also keeps a CSV
          // recipient mode chosen afterwards.
          if (InspWrapper != null && composeWrapper != null && MailItem != null)
          {
            Log.Debug("All good");
            return true;
          }

          // The mail item is only taken from the inspector when neither it nor the compose wrapper
          // is set yet.
          step++;
          // first we initialize the inspector and MailItem, starting with the Inspector:
          if (inspector == null)
          {
            //we get it through the AddinExpress-specific property InspectorObj, so that we can avoid hard-casting to Inspector:
            inspector = InspectorObj as Outlook.Inspector;
            if (inspector == null)
            {
              Log.Error("Could not get Inspector!");
              return false;
            }
            Log.Verbose("Inspector set");
          }

          step++;
          // next, the MailItem:
          if (composeWrapper == null && MailItem == null)
          {
            //we get it from the Inspector's CurrentItem property:
            MailItem = inspector.CurrentItem as Outlook.MailItem;
            if (MailItem == null)
            {
              Log.Error("Could not get MailItem from Inspector!");
              return false;
            }
            Log.Verbose("MailItem retrieved from InspectorObj");
          }

          step++;
          if (MailItem == null)
          {
            //if both attempts failed - no need to continue (still, unexpected):
            Log.Error("Could not get MailItem at all!");
            return false;
          }

          step++;
          // if we are here, we've got our MailItem:
          userProperties = MailItem.UserProperties;
          step++;
          if (userProperties == null)
          {
            Log.Error("Can't check if the item is a {0} item; hiding region", mailMergeTypeName);
            Visible = false;
            return false;
          }

          step++;
          // Items without the marker hide the region and stop here, so ordinary emails never get
          // wrappers attached.
          prop = userProperties.Find("CmDmmId2", true);
          step++;
          if (prop == null)
          {
            Log.InfoFormat("Not a {0} item; hiding region", mailMergeTypeName);
            Visible = false;
            return false;
          }

          step++;
          // Get the wrapper:
          if (_inspWrapper == null)
          {
            if(addinModule == null)
            {
              addinModule = ((AddinModule)(AddinModule.CurrentInstance));
            }
            // The wrapper is found by matching this inspector. Guid.Empty means no match, so
            // InspWrapper stays null.
            Guid inspectorId = addinModule.GetInspectorIdByMatchingInspector(InspectorObj as Outlook.Inspector);
            if (inspectorId != Guid.Empty)
            {
              InspWrapper = addinModule.wrappedInspectors[inspectorId];
              if (_inspWrapper == null)
              {
                Log.Error("Failed to retrieve inspectorWrapper!");
              }
            }
            if (InspWrapper != null)
            {
              Log.Verbose("InspWrapper set");
            }
            if (InspWrapper != null)
            {
              Log.Verbose("InspWrapper set");
            }
          }
          else
          {
            Log.Verbose("InspWrapper Ok");
          }

          step++;
          // Without the inspector wrapper there is no compose wrapper to take, so initialization
          // stops.
          if (_inspWrapper == null)
          {
            //if still not found - no sense to continue:
            Log.Verbose("Null InspWrapper");
            return false;
          }

          step++;
          if (composeWrapper == null)
          {
            //Everything's fine - we can initialize the wrapper specific to this region:
            composeWrapper = _inspWrapper.ComposeWrapper;
            Log.DebugFormat("Initialized for wrapper {0}", _inspWrapper.Id);
          }

          step++;
          // Reaching this point resets the recipient mode to Outlook recipients.
          MailMergeRecipientMode = CloudMailMergeRegion.MailMergeRecipientModes.OutlookRecipients;

          Log.Debug("Done");

          return true;
        }
        catch (System.Exception e)
        {
          Log.ErrorFormat("step={0}. Exception={1}", step, e);
          return false;
        }
        finally
        {
          // Only the property objects are released; MailItem stays referenced in its field for the
          // life of the region.
          if (userProperties != null)
          {
            Marshal.ReleaseComObject(userProperties);
            userProperties = null;
          }

          if (prop != null)
          {
            Marshal.ReleaseComObject(prop);
            prop = null;
          }
        }
      }
    }

    /// <summary>
    /// Writes the text through the inspector's Word editor, replacing the current selection.
    /// </summary>
    void InsertTextInToEmailBody(string text)
    {
      Outlook.Inspector currentInspector = null;
      Microsoft.Office.Interop.Word.Document wordDocument = null;

      try
      {
        currentInspector = InspectorObj as Outlook.Inspector;
        if (currentInspector != null)
        {
          // If the editor is not a Word document, the cast gives null and the next line throws;
          // the exception is caught and logged.
          wordDocument = currentInspector.WordEditor as Microsoft.Office.Interop.Word.Document;
          wordDocument.Application.Selection.Text = text;
        }
        else
        {
          Log.Warn("currentInspector is null!");
        }
      }
      catch (System.Exception e)
      {
        Log.Error(e);
      }
      finally
      {

        // Only the Word document reference is released here.
        if (wordDocument != null)
          System.Runtime.InteropServices.Marshal.ReleaseComObject(wordDocument);
      }
    }

    /// <summary>
    /// Provides the three standard placeholders in {{name}} form. It is virtual, so a derived
    /// region can supply its own list.
    /// </summary>
    protected virtual void LoadDefaultMergeFields()
    {
      using (Log.VerboseCall())
      {
        try
        {
          var fields = new List<CloudMailMergeFields>();
          CloudMailMergeFields field = null;
          field = new CloudMailMergeFields
          {
            FieldName = "{{firstname}}",
            FieldLabel = "First Name"
          };
          fields.Add(field);
          field = new CloudMailMergeFields
          {
            FieldName = "{{lastname}}",
            FieldLabel = "Last Name"
          };
          fields.Add(field);
          field = new CloudMailMergeFields
          {
            FieldName = "{{displayname}}",
            FieldLabel = "Display Name"
          };
          fields.Add(field);
          dmmControl1.MergeFields = fields;
        }
        catch (System.Exception e)
        {
          Log.Error(e);
        }
      }
    }

    /// <summary>
    /// Copies the saved tracking defaults into the control, then applies the server's account
    /// settings.
    /// </summary>
    void LoadSettings()
    {
      using (Log.VerboseCall())
      {
        dmmControl1.RecipientCounting = !PrivoRia.InspectorWrapper.settings.DisableAggregateCounting;
        dmmControl1.TrackEmail = PrivoRia.InspectorWrapper.settings.TrackEmailByDefaultMM;
        dmmControl1.TrackLinks = PrivoRia.InspectorWrapper.settings.TrackHyperlinksByDefaultMM;
        dmmControl1.TrackAggregate = PrivoRia.InspectorWrapper.settings.TrackAggregateByDefault;
        // Internal-communication users are detected from the cached user info. A null user info
        // counts as not flagged.
        dmmControl1.IsICUser = AddinModule.CurrentInstance.CMUserInfo != null && AddinModule.CurrentInstance.CMUserInfo.data.is_internal_communication;

        // A server call made while the form loads. Its result decides whether tracking options are
        // shown.
        dmmControl1.UserInfo2 = WebRequests.GetUserInfo2();

        Log.DebugFormat("dmmControl1.UserInfo2.data.aggregate_send_only={0}", dmmControl1.UserInfo2.data.aggregate_send_only);
        // Accounts limited to aggregate sends get aggregate tracking forced on, and both the
        // tracking options and the merge fields are hidden.
        if (dmmControl1.UserInfo2.data.aggregate_send_only)
        {
          dmmControl1.TrackAggregate = true;
          dmmControl1.HideTrackingOptions();
          dmmControl1.HideMergeFields();
        }
      }
    }

    /// <summary>
    /// Signs out through the compose wrapper when one exists, then resets the region with Cleanup.
    /// </summary>
    void LogOut()
    {
      using (Log.VerboseCall())
      {
        if (composeWrapper != null)
        {
          composeWrapper.SignOut();
        }
        Cleanup();
      }
    }

    internal void PreviewMailMerge()
    {
      using (Log.VerboseCall())
      {
        try
        {
          // Runs the same checks as send, without the confirm prompt or the error prompt. These
          // checks also save the item.
          if (!CheckBasicValidityOfEmail(false, false, "Desktop Mail Merge"))
            return;

          addinModule.DesktopMailMergeManager.PREVIEW(theWrapper);
        }
        catch (Exception e)
        {
          Log.Error(e);
        }
      }
    }

    /// <summary>
    /// Fetches matching templates from the server and gives the control copies carrying only id,
    /// name, owner and update time.
    /// </summary>
    void SearchTemplates(string filter, string query)
    {
      using (Log.VerboseCall())
      {
        try
        {
          // A value of 0 means no cap, because the break below needs maxTries above zero. With 10,
          // only the first ten templates would be kept.
          int maxTries = 0;
          var templates = WebRequests.GetTemplates(query, filter);
          List<Template> results = new List<Template>();
          foreach (var item in templates.templates)
          {
            Template temp = new Template
            {
              updated_at = item.updated_at,
              id = item.id,
              name = item.name,
              username = item.username
            };
            results.Add(temp);

            if ((maxTries > 0) && (results.Count == maxTries))
              break;
          }
          dmmControl1.LoadTemplates(results);
        }
        catch (Exception e)
        {
          Log.Error(e);
        }
      }
    }

    /// <summary>
    /// Delegates to the control, which resets its own state.
    /// </summary>
    internal void SetInitialState()
    {
      dmmControl1.SetInitialState();
    }

    #endregion Internal Methods

    protected override void Dispose(bool disposing)
    {
      // A draft closed after the save prompt skipped Cleanup, so it is released here.
      if (disposing)
        ReleaseMailItem();

      if (disposing && (components != null))
      {
        components.Dispose();
      }

      // The base form is disposed last, after the mail item and the components have been released.
      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates the single child control docked to fill the form and subscribes the Load handler.
    /// Layout stays suspended while properties are set and resumes without an immediate layout
    /// pass.
    /// </summary>
    void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DesktopMailMergeRegion2));
      dmmControl1 = new DMMControl();
      SuspendLayout();
      (dmmControl1).Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point,  0);
      (dmmControl1).Appearance.Options.UseFont = true;
      dmmControl1.CountRecipients = false;
      dmmControl1.CSVFileName = null;
      dmmControl1.Dock = DockStyle.Fill;
      dmmControl1.IsICUser = false;
      dmmControl1.Location = new Point(0, 0);
      dmmControl1.Margin = new Padding(4, 4, 4, 4);
      dmmControl1.MergeFields = null;
      dmmControl1.MinimumSize = new Size(519, 0);
      dmmControl1.MMTemplates = null;
      dmmControl1.Name = "dmmControl1";
      dmmControl1.RecipientCounting = false;
      dmmControl1.Size = new Size(519, 653);
      dmmControl1.TabIndex = 0;
      dmmControl1.TrackAggregate = false;
      dmmControl1.TrackEmail = false;
      dmmControl1.TrackLinks = false;
      dmmControl1.UserInfo2 = null;
      AutoScaleDimensions = new SizeF(9F, 23F);
      AutoScaleMode = AutoScaleMode.Font;
      AutoScroll = false;
      ClientSize = new Size(346, 653);
      Controls.Add(dmmControl1);
      Font = new System.Drawing.Font("Segoe UI", 8.25F);
      Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
      Location = new Point(0, 0);
      Name = "DesktopMailMergeRegion2";
      Text = "PrivoRia";
      Load += new EventHandler(DesktopMailMergeRegion2_Load);
      ResumeLayout(false);

    }
  }
}
