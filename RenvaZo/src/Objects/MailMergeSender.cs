/*
 * Coordinates a mail-merge send for one email item and its recipient list. It holds the send
 * settings, asks the server for tracking data through BulkTrackingHelper, chooses the sending
 * account, splits large aggregated CSV sends into chunks and records failures for each recipient.
 * Callers follow progress through its events. CustomizeEmailEventArgs carries one recipient's body
 * and subject to CustomizeEmail handlers. Each instance takes its ID from a shared static counter,
 * so listeners can tell senders apart.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using Redemption;
using TracerX;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenvaZo.Objects
{
  /// <summary>
  /// Passes one recipient's HTML body object and subject to handlers. SubjectOriginal and
  /// SubjectUpdated both start as the given subject, so a handler can change SubjectUpdated while
  /// the original stays available. ErrorMessage starts as null.
  /// </summary>
  public class CustomizeEmailEventArgs : EventArgs
  {
    public string ApiUrl { get; set; }
    public string CustomApiUrl { get; set; }
    public CustomizeEmailEventArgs(string apiUrl, string customApiUrl, MailMergeRecipient recipient, HtmlBodyDataObject htmlBodyUpdater,
      string subject, bool isImportedHtml)
    {
      Recipient = recipient;
      HtmlBodyUpdater = htmlBodyUpdater;
      SubjectOriginal = subject;
      SubjectUpdated = subject;
      ApiUrl = apiUrl;
      CustomApiUrl = customApiUrl;
      IsImportedHtml = isImportedHtml;
      ErrorMessage = null;
    }


    public bool IsImportedHtml { get; private set; }
    public MailMergeRecipient Recipient { get; private set; }
    public HtmlBodyDataObject HtmlBodyUpdater { get; set; }
    public string SubjectOriginal { get; set; }
    public string SubjectUpdated { get; set; }
    public string ErrorMessage { get; set; }
  }

  public partial class MailMergeSender : IDisposable
  {
    private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("RenvaZo.MailMergeSender");

    public event EventHandler<CustomizeEmailEventArgs> CustomizeEmail;
    public event EventHandler<MailMergeSenderEventArgs> EmailSent;
    public event EventHandler<MailMergeSenderEventArgs> ProgressChanged;
    public event EventHandler<MailMergeSenderEventArgs> SendCompleted;
    public event EventHandler<MailMergeSenderEventArgs> TrackersReceived;

    public const string outlookCategoryAddedToSalesForce = "Added to Salesforce";


    /// <summary>
    /// Shared counter for ID: the first sender gets 0 and each later sender gets the next number.
    /// </summary>
    static int _id = 0;

    /// <summary>
    /// Sets the API URL, cookie, tracker prefix, email item and tracking flags. SendErrorInstances,
    /// the BCC settings and the other settable properties are not set here, so they start as null
    /// or false.
    /// </summary>
    public MailMergeSender(ObservableCollection<MailMergeRecipient> mailMergeRecipients, string apiURL, string cookie, string urlImageTrackerPrefix,
        CMEmailItem emailItem, bool enableEmailTracking, bool enableLinkTracking)
    {
      using (Log.VerboseCall())
      {
        this.ApiUrl = apiURL;
        this.Cookie = cookie;
        this.UrlImageTrackerPrefix = urlImageTrackerPrefix;
        this.MailMergeRecipients = mailMergeRecipients;
        this.EmailItem = emailItem;
        this.EnableEmailTracking = enableEmailTracking;
        this.EnableLinkTracking = enableLinkTracking;
        ID = _id++;
      }
    }

    /// <summary>
    /// The finalizer and Dispose both go through Dispose(bool), which only calls
    /// ReleaseUnmanagedResources.
    /// </summary>
    ~MailMergeSender()
    {
      Dispose(false);
    }

    #region Properties
    public int ID { get; private set; }  // So we know which MailMergeSender events are meant for us.

    public string ApiUrl { get; }
    public string CustomApiUrl { get; set; }

    public bool BCCToSalesforce { get; set; }
    public List<string> BCCToSalesforceAddresses { get; set; }

    public BulkTrackerData DataFromServer { get; set; }

    public string CampaignID { get; set; }

    public string Cookie { get; }

    public bool DeleteDraftsOnError { get; set; }

    public CMEmailItem EmailItem { get; private set; }

    public bool EnableEmailTracking { get; private set; }

    public bool EnableLinkTracking { get; private set; }
    public List<string> Hyperlinks { get; set; }

    public MailMergeModes MailMergeMode { get; set; }

    private ObservableCollection<MailMergeRecipient> MailMergeRecipients { get; set; }

    /// <summary>
    /// Count of the emails send successfully from the email merge operation.
    /// </summary>
    public int SendCount { get; set; }

    /// <summary>
    /// List of error instances to communicate back to caller.
    /// </summary>
    public List<SendError> SendErrorInstances { get; set; }

    /// <summary>
    /// Count of the number of times an email send from the merge operation failed.
    /// </summary>
    public int SendErrors { get; set; }

    /// <summary>
    /// Email subject information.
    /// </summary>
    public string Subject { get; set; }

    public string UrlImageTrackerPrefix { get; }

    public enum MailMergeModes
    {
      CSV,
      Outlook,
    }
    #endregion Properties

    #region Helper functions
    public string DeliveryFolderEntryId { get; private set; }

    private void ReleaseUnmanagedResources()
    {
    }

    private void Dispose(bool disposing)
    {
      ReleaseUnmanagedResources();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    #region Server Communication
    /// <summary>
    /// Keeps only non-blank addresses from the recipients, then asks BulkTrackingHelper for tracker
    /// data. A null list throws inside the try and is logged. An empty list, or one with no usable
    /// address, returns null. Exceptions are logged instead of rethrown, and data is returned as it
    /// stands.
    /// </summary>
    public BulkTrackerData GetTrackers(List<MailMergeRecipient> recipients, int mail_merge_email_count, string listNames,
      Dictionary<string, string> socialReactions, Dictionary<string, string> events, string sent_from, bool isAggregated = false, string importedHtml = "")
    {
      BulkTrackerData data = null;
      try
      {
        if (recipients == null)
          throw new ArgumentNullException("recipients");
        if (recipients.Count == 0)
        {
          Log.Error("no recipients");
          return null;
        }

        List<string> emailList = new List<string>(recipients.Count);
        foreach (MailMergeRecipient r in recipients)
        {
          if (!string.IsNullOrWhiteSpace(r.EmailAddress))
            emailList.Add(r.EmailAddress);
        }
        if (emailList.Count == 0)
        {
          Log.Error("no emai addresses");
          return null;
        }

        // With retriesAllowed at -1, a first null result finds tryCount 0 greater than -1 and
        // leaves the loop, so the helper is called only once. A value of n allows up to n + 1
        // further calls.
        int retriesAllowed = -1;
        int tryCount = 0;
        
        Log.InfoFormat("Getting trackers for {0} emails {1}", emailList.Count, 
          string.Format("{0}", (this.Hyperlinks != null) ? "(" + this.Hyperlinks.Count() + " links)" : "(no links)"));

        while (true)
        {          
          data = BulkTrackingHelper.GetTrackers(this, emailList, mail_merge_email_count, listNames, socialReactions, events, sent_from, isAggregated, importedHtml);
          if (data != null)
          {
            Log.InfoFormat("{0} trackers received", data.Recipients.Count);
            break;
          }
          Log.WarnFormat("No trackers received (retries: {0})", tryCount);
          if (tryCount > retriesAllowed)
            break;
          tryCount++;
        }
      }
      catch (Exception ex)
      {
        Log.Error(ex);
      }
      return data;
    }
    #endregion
    #endregion Helper functions

    #region Method

    #region Events
    /// <summary>
    /// Exceptions thrown by ProgressChanged handlers reach the caller, unlike in
    /// OnTrackersReceived.
    /// </summary>
    protected virtual void OnProgressChanged(MailMergeSenderEventArgs e)
    {
      ProgressChanged?.Invoke(this, e);  // ?. means only if event isn't null.
    }

    protected virtual void OnTrackersReceived(MailMergeSenderEventArgs e)
    {
      // Exceptions thrown by TrackersReceived handlers are logged and swallowed, so they do not
      // reach the caller.
      try
      {
        TrackersReceived?.Invoke(this, e);
      }
      catch (Exception ex)
      {
        Log.Error(ex);
      }
    }
    #endregion

    /// <summary>
    /// Chooses the account to send from. When the source mail names an account, the session's
    /// accounts are searched for the same ID; otherwise RedemptionUtils supplies one. isIMAP
    /// becomes true for IMAP accounts and for HTTP accounts other than "Outlook Address Book". It
    /// is never set back to false here, so the caller's starting value matters.
    /// </summary>
    private static void GetSendingAccount(RDOSession RedemptionSession, RDOMail sourceRdoMail, ref RDOAccount sendingAccount,
      ref RDOAccounts rdoAccounts, ref bool isIMAP)
    {
      // Determine from- account
      if (sourceRdoMail.Account != null)
      {
        rdoAccounts = RedemptionSession.Accounts;
        for (int i = 0; i < rdoAccounts.Count; i++)
        {
          // Redemption account collections start at 1, hence i + 1. Accounts that don't match are
          // released at once. The matching account is kept for the caller, and rdoAccounts stays
          // open through its ref parameter.
          RDOAccount aRdoAccount = rdoAccounts[i + 1];

          if (aRdoAccount.ID == sourceRdoMail.Account.ID)
          {
            sendingAccount = aRdoAccount;
            if (aRdoAccount.AccountType == rdoAccountType.atIMAP || (aRdoAccount.Name != "Outlook Address Book" && aRdoAccount.AccountType == rdoAccountType.atHTTP))
            {
              isIMAP = true;
            }
            Log.DebugFormat("Setting sending account to {0} (ID: {1})", aRdoAccount.Name, aRdoAccount.ID);
            break;
          }
          System.Runtime.InteropServices.Marshal.ReleaseComObject(aRdoAccount);
        }
      }
      else
        sendingAccount = RedemptionUtils.GetSendingAccount();
      Log.Info("sendingAccount is set");
    }

    /// <summary>
    /// Returns all merge recipients as one chunk unless the send is CSV, aggregated and over 500
    /// addresses in total. In that case each chunk holds at most 500 minus the CC/BCC count. For
    /// example, 9 CC/BCC recipients plus the sender make 10, and 1000 merge recipients bring the
    /// total to 1010. The chunk size is 490, and 1000 / 490 is 2 with remainder 20, giving 3 chunks
    /// of 490, 490 and 20.
    /// </summary>
    private List<ObservableCollection<MailMergeRecipient>> GetBccRecipientChunks(bool isCSV,
      RDORecipients recipients, MailMergeRecipient aggregatedRecipient)
    {
      int ccBccRecipCount = recipients.Count + 1;   // Add one to include sender as a recipient  
      if (BCCToSalesforce && BCCToSalesforceAddresses != null)
      {
        ccBccRecipCount += BCCToSalesforceAddresses.Count;
      }
      int totalRecipients = ccBccRecipCount + this.MailMergeRecipients.Count;

      var chunks = new List<ObservableCollection<MailMergeRecipient>>();
      bool isntCsv = !isCSV;
      bool isntAggregate = (aggregatedRecipient == null);
      bool doesntExceedLimit = (totalRecipients <= 500);
      if (isntAggregate || isntCsv || doesntExceedLimit)  // Add recipients as usual (no aggregating).
      {
        Log.DebugFormat("isntCsv={0} isntAggreagate={1} doesntExceedLimit={2}",
          isntCsv, isntAggregate, doesntExceedLimit);
        // The single chunk is the sender's own collection, not a copy.
        chunks.Add(MailMergeRecipients);
        return chunks;
      }

      int chunkCount = MailMergeRecipients.Count / (500 - ccBccRecipCount);
      if ((MailMergeRecipients.Count % (500 - ccBccRecipCount)) != 0)
      {
        chunkCount++;
      }
      int recipCount = 0;  //keep track of where we are in the recipients list.
      for (int cntr = 0; cntr < chunkCount; cntr++)
      {
        ObservableCollection<MailMergeRecipient> recipChunk = new ObservableCollection<MailMergeRecipient>();
        for (int innerCntr = 0; innerCntr < (500 - ccBccRecipCount) && recipCount < MailMergeRecipients.Count; innerCntr++, recipCount++)
        {
          recipChunk.Add(MailMergeRecipients[recipCount]);
        }
        chunks.Add(recipChunk);
      }
      return chunks;
    }

    /// <summary>
    /// Deletes the failed draft when DeleteDraftsOnError is set, logging any delete failure without
    /// rethrowing. It then records the recipient's address with tempCount and increments
    /// SendErrors. SendErrorInstances must already be assigned before this runs.
    /// </summary>
    private void DefaultErrorHandler(int tempCount, MailMergeRecipient mmRecipient, RDOMail newRdoMail)
    {
      if (this.DeleteDraftsOnError)
      {
        try
        {
          newRdoMail.Delete(Type.Missing);
        }
        catch (Exception ex)
        {
          Log.ErrorFormat("Delete error: {0}", ex);
        }
      }
      SendErrorInstances.Add(new SendError
        (mmRecipient.EmailAddress, tempCount));
      this.SendErrors++;
    }

    /// <summary>
    /// Reports a final status, with optional error text, for this sender through
    /// BulkTrackingHelper.
    /// </summary>
    public void SendResultToServer(string status, string errorMessage = null)
    {
      using (Log.VerboseCall())
      {
        BulkTrackingHelper.SendResultToServer(this, status, errorMessage);
      }
    }
    #endregion Method
  }

}
