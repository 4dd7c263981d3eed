using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using Redemption;

namespace RenvaZo.Objects
{
  /// <summary>
  /// Creation of the merged messages: one personalised copy of the template per recipient (or per
  /// chunk of an aggregated send) in the delivery folder, each marked with ResultItemPropertyName so
  /// that the add-in's EmailSender task finds and sends exactly the items of this sender.
  /// </summary>
  public partial class MailMergeSender
  {
    /// <summary>
    /// Subfolder of the template's folder that holds the merged messages until they are sent. The
    /// add-in deletes a leftover one at startup.
    /// </summary>
    public const string DeliveryFolderName = "RenvaZoFolder";

    /// <summary>
    /// Text user property set on every merged message; its value is this sender's ID. The add-in
    /// knows the same name as DesktopMailMergeManager.CMDMMResultItem.
    /// </summary>
    public const string ResultItemPropertyName = "CM-DMMResultItem";

    /// <summary>
    /// Gets the trackers for the recipients, then creates one merged message per recipient in the
    /// delivery folder. With an aggregated recipient, a single tracked message (one per chunk of at
    /// most 500 recipients for CSV) goes to the sender with the recipients in Bcc. Returns the
    /// EntryIDs of the created messages, or null when nothing could be created; errorMessage is set
    /// for the user in both cases when something went wrong. The copies are made from the template
    /// itself, so session is not needed here; sendingAccount null keeps the template's account.
    /// </summary>
    public List<string> CreateEmails(RDOSession session, RDOMail template, MailMergeRecipient aggregatedRecipient, bool isCsv,
      string importedHtml, HtmlBodyDataObject bodyUpdater, int count, string distributionListName, string senderAddress,
      RDOAccount sendingAccount, ref string errorMessage)
    {
      using (Log.DebugCall())
      {
        List<string> entryIds = new List<string>();
        SendErrorInstances = new List<SendError>();
        SendErrors = 0;
        RDOFolder deliveryFolder = null;
        try
        {
          if (Subject == null)
            Subject = template.Subject;
          if (bodyUpdater == null)
            bodyUpdater = new HtmlBodyDataObject(template.HTMLBody, ApiUrl);

          List<MailMergeRecipient> trackedRecipients = aggregatedRecipient != null
            ? new List<MailMergeRecipient> { aggregatedRecipient }
            : MailMergeRecipients.ToList();

          BulkTrackerData trackers = GetTrackers(trackedRecipients, count, distributionListName, bodyUpdater.SocialReactions,
            bodyUpdater.Events, senderAddress, aggregatedRecipient != null, importedHtml);
          if (trackers == null)
          {
            errorMessage = "The PrivoRia server did not return the tracking data for this mail merge, so no emails were created. Please try again.";
            Log.Error(errorMessage);
            return null;
          }
          ApplyTrackers(trackers, trackedRecipients, bodyUpdater);
          OnTrackersReceived(new MailMergeSenderEventArgs(MailMergeSenderEventArgs.Statuses.TrackersReceived, trackers.Recipients.Count, trackedRecipients.Count));

          deliveryFolder = GetDeliveryFolder(template);
          DeliveryFolderEntryId = deliveryFolder.EntryID;

          bool isImportedHtml = !string.IsNullOrEmpty(importedHtml);
          if (aggregatedRecipient != null)
          {
            // One message per chunk, tracked with the aggregated recipient's session. Outlook
            // recipients stay on the template (moved to Bcc); CSV recipients are added per chunk.
            List<ObservableCollection<MailMergeRecipient>> chunks = GetBccRecipientChunks(isCsv, template.Recipients, aggregatedRecipient);
            for (int i = 0; i < chunks.Count; i++)
            {
              IEnumerable<MailMergeRecipient> bcc = isCsv ? chunks[i] : Enumerable.Empty<MailMergeRecipient>();
              CreateOneEmail(template, deliveryFolder, sendingAccount, aggregatedRecipient, true, senderAddress, bcc,
                bodyUpdater, isImportedHtml, i + 1, chunks.Count, entryIds, ref errorMessage);
            }
          }
          else
          {
            for (int i = 0; i < MailMergeRecipients.Count; i++)
            {
              MailMergeRecipient recipient = MailMergeRecipients[i];
              CreateOneEmail(template, deliveryFolder, sendingAccount, recipient, false, recipient.EmailAddress, Enumerable.Empty<MailMergeRecipient>(),
                bodyUpdater, isImportedHtml, i + 1, MailMergeRecipients.Count, entryIds, ref errorMessage);
            }
          }

          SendCount = entryIds.Count;
          if (SendErrors > 0)
          {
            errorMessage = string.Format("{0} of {1} emails could not be created: {2}", SendErrors, SendErrors + entryIds.Count,
              string.Join(", ", SendErrorInstances.Select(se => se.Recipient)));
          }
          Log.InfoFormat("{0} emails created in {1}, {2} errors", entryIds.Count, DeliveryFolderName, SendErrors);
        }
        catch (Exception ex)
        {
          Log.Error(ex);
          errorMessage = "A fatal error occurred while creating the mail merge emails. Please contact technical support.";
        }
        finally
        {
          if (deliveryFolder != null)
            Marshal.ReleaseComObject(deliveryFolder);
        }
        return entryIds;
      }
    }

    /// <summary>
    /// Creates the one preview message: a copy of the template to the first recipient of this sender
    /// (the user) with the subject and body already resolved by the caller, in the delivery folder.
    /// Returns its EntryID in a one-element list and the delivery folder's EntryID in
    /// deliveryFolderEntryId; null when it could not be created.
    /// </summary>
    public List<string> SendPreviewEmail(RDOSession session, RDOMail item, string subject, string body, ref string deliveryFolderEntryId)
    {
      using (Log.DebugCall())
      {
        RDOFolder deliveryFolder = null;
        RDOMail preview = null;
        try
        {
          MailMergeRecipient recipient = MailMergeRecipients.FirstOrDefault(r => !string.IsNullOrWhiteSpace(r.EmailAddress));
          if (recipient == null)
          {
            Log.Error("no preview recipient");
            return null;
          }

          deliveryFolder = GetDeliveryFolder(item);
          DeliveryFolderEntryId = deliveryFolder.EntryID;
          deliveryFolderEntryId = DeliveryFolderEntryId;

          preview = CopyTemplate(item, deliveryFolder, null);
          RDORecipients recipients = preview.Recipients;
          for (int i = recipients.Count; i > 0; i--)
            recipients.Remove(i);
          recipients.Add(recipient.EmailAddress).Type = (int)rdoMailRecipientType.olTo;
          preview.Subject = subject;
          preview.HTMLBody = body;
          MarkAndSave(preview);

          Log.InfoFormat("Preview email to {0} created", recipient.EmailAddress);
          return new List<string> { preview.EntryID };
        }
        catch (Exception ex)
        {
          Log.Error(ex);
          return null;
        }
        finally
        {
          if (preview != null)
            Marshal.ReleaseComObject(preview);
          if (deliveryFolder != null)
            Marshal.ReleaseComObject(deliveryFolder);
        }
      }
    }

    /// <summary>
    /// Gives each recipient its session and links from the reply (matched by address, else by
    /// position, since the server answers in the order sent) and copies the campaign data into the
    /// body holder that the CustomizeEmail handler reads.
    /// </summary>
    private void ApplyTrackers(BulkTrackerData trackers, List<MailMergeRecipient> recipients, HtmlBodyDataObject bodyUpdater)
    {
      DataFromServer = trackers;
      for (int i = 0; i < recipients.Count; i++)
      {
        MailMergeRecipient recipient = recipients[i];
        BulkTrackerRecipient tracker = trackers.Recipients.FirstOrDefault(t => string.Equals(t.Name, recipient.EmailAddress, StringComparison.OrdinalIgnoreCase));
        if (tracker == null && trackers.Recipients.Count == recipients.Count)
          tracker = trackers.Recipients[i];
        if (tracker?.RecipientData == null)
        {
          Log.WarnFormat("No tracker for {0}", recipient.EmailAddress);
          continue;
        }
        recipient.SessionID = tracker.RecipientData.SessionId;
        // Never null: ConvertHtmlLinks2 returns an empty body for a null link list.
        recipient.Links = (tracker.RecipientData.Links ?? new BulkTrackerResponse.Link[0]).ToList();
      }

      if (trackers.CampaignStat != null)
      {
        bodyUpdater.CampaignStatUuid = trackers.CampaignStat.Uuid;
        bodyUpdater.CampaignStatReadtimeEnable = trackers.CampaignStat.ReadTime_Enable;
        if (string.IsNullOrEmpty(CampaignID))
          CampaignID = trackers.CampaignStat.Uuid;
      }
      bodyUpdater.SocialReactionsReceived = trackers.SocialReactions;
      bodyUpdater.EventsReceived = trackers.Events;
    }

    /// <summary>
    /// Creates, customises, marks and saves one merged message. A failure is recorded through
    /// DefaultErrorHandler and does not stop the other messages.
    /// </summary>
    private void CreateOneEmail(RDOMail template, RDOFolder deliveryFolder, RDOAccount sendingAccount, MailMergeRecipient recipient,
      bool isAggregated, string toAddress, IEnumerable<MailMergeRecipient> bccRecipients, HtmlBodyDataObject bodyUpdater,
      bool isImportedHtml, int number, int total, List<string> entryIds, ref string errorMessage)
    {
      RDOMail newRdoMail = null;
      try
      {
        if (string.IsNullOrWhiteSpace(toAddress) || recipient.SessionID == null)
          throw new InvalidOperationException("no address or no tracker for " + recipient);

        newRdoMail = CopyTemplate(template, deliveryFolder, sendingAccount);

        // The template's own To entries are the merge source: dropped for a personal message,
        // moved to Bcc for an aggregated one. Its Cc/Bcc entries go on every message.
        RDORecipients recipients = newRdoMail.Recipients;
        for (int i = recipients.Count; i > 0; i--)
        {
          RDORecipient r = recipients[i];
          if (r.Type == (int)rdoMailRecipientType.olTo)
          {
            if (isAggregated)
              r.Type = (int)rdoMailRecipientType.olBCC;
            else
              recipients.Remove(i);
          }
        }
        recipients.Add(toAddress).Type = (int)rdoMailRecipientType.olTo;
        foreach (MailMergeRecipient bcc in bccRecipients.Where(b => !string.IsNullOrWhiteSpace(b.EmailAddress)))
          recipients.Add(bcc.EmailAddress).Type = (int)rdoMailRecipientType.olBCC;
        if (BCCToSalesforce && BCCToSalesforceAddresses != null)
        {
          foreach (string sfAddress in BCCToSalesforceAddresses)
            recipients.Add(sfAddress).Type = (int)rdoMailRecipientType.olBCC;
        }

        CustomizeEmailEventArgs e = new CustomizeEmailEventArgs(ApiUrl, CustomApiUrl ?? ApiUrl, recipient, bodyUpdater, template.Subject, isImportedHtml);
        CustomizeEmail?.Invoke(this, e);
        if (e.ErrorMessage != null)
          errorMessage = e.ErrorMessage;
        newRdoMail.Subject = e.SubjectUpdated;
        newRdoMail.HTMLBody = e.HtmlBodyUpdater.ModifiedHtmlBody;

        MarkAndSave(newRdoMail);
        entryIds.Add(newRdoMail.EntryID);
        OnProgressChanged(new MailMergeSenderEventArgs(MailMergeSenderEventArgs.Statuses.Progress, recipient, number, total));
      }
      catch (Exception ex)
      {
        Log.Error(ex);
        DefaultErrorHandler(number, recipient, newRdoMail);
      }
      finally
      {
        if (newRdoMail != null)
          Marshal.ReleaseComObject(newRdoMail);
      }
    }

    /// <summary>
    /// The delivery folder under the template's folder, created on first use.
    /// </summary>
    private static RDOFolder GetDeliveryFolder(RDOMail template)
    {
      RDOFolder templateFolder = template.Parent as RDOFolder;
      if (templateFolder == null)
        throw new InvalidOperationException("the template has no parent folder");
      RDOFolders folders = templateFolder.Folders;
      RDOFolder deliveryFolder = null;
      try
      {
        deliveryFolder = folders[DeliveryFolderName];
      }
      catch (Exception)
      {
        // not there yet
      }
      if (deliveryFolder == null)
      {
        Log.DebugFormat("Creating {0}", DeliveryFolderName);
        deliveryFolder = folders.Add(DeliveryFolderName);
      }
      Marshal.ReleaseComObject(folders);
      Marshal.ReleaseComObject(templateFolder);
      return deliveryFolder;
    }

    /// <summary>
    /// A saved copy of the template (attachments, Cc/Bcc and account included) in the delivery
    /// folder, sent from sendingAccount when one is given.
    /// </summary>
    private static RDOMail CopyTemplate(RDOMail template, RDOFolder deliveryFolder, RDOAccount sendingAccount)
    {
      RDOMail copy = template.CopyTo(deliveryFolder) as RDOMail;
      if (copy == null)
        throw new InvalidOperationException("the template could not be copied to " + DeliveryFolderName);
      if (sendingAccount != null)
        copy.Account = sendingAccount;
      return copy;
    }

    private void MarkAndSave(RDOMail mail)
    {
      mail.UserProperties.Add(ResultItemPropertyName, rdoUserPropertyType.olText).Value = ID.ToString();
      mail.Save();
    }
  }
}
