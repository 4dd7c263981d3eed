/*
 * Static helpers that turn a collection of CMRecipient objects into a plain array of email
 * addresses or a MailMergeRecipients collection. Each helper returns null, not an empty result,
 * when the input is null or has no items. They also return null after logging any exception raised
 * while mapping, so callers must check for null.
 */
using Redemption;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RenvaZo.Objects
{
  public static class CMRecipients
  {
    private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("RenvaZo.CMRecipients");

    #region Helper functions

    /// <summary>
    /// Returns the addresses as an object array in collection order. A null address is copied as
    /// null. A null element throws inside the loop; the exception is logged and the whole call
    /// returns null.
    /// </summary>
    internal static object[] GetRecipientEmailsFromCMRecipientList(ObservableCollection<CMRecipient> recipients)
    {
      try
      {
        if (recipients == null)
        {
          return null;
        }

        if (recipients.Count == 0)
        {
          return null;
        }

        object[] recipientArray = new object[recipients.Count];
        for (int i = 0; i < recipientArray.Length; i++)
        {
          CMRecipient toRec = recipients[i];
          recipientArray[i] = toRec.EmailAddress;
        }

        return recipientArray;
      }
      catch (Exception ex)
      {
        Log.Error(ex);
        return null;
      }

    }
    #endregion

    #region MailMerge methods
    public static MailMergeRecipients GetMailMergeRecipients(ObservableCollection<CMRecipient> recipients)
    {
      MailMergeRecipients mm = null;

      if (recipients == null)
      {
        return null;
      }

      if (recipients.Count == 0)
      {
        return null;
      }

      // The collection is created only after the null and empty checks, so any collection returned
      // holds at least one item. Each item gets the same six fields that
      // CMRecipient.GetMailMergeRecipientFrom copies.
      mm = new MailMergeRecipients();

      try
      {
        foreach (CMRecipient r in recipients)
        {
          MailMergeRecipient m = new MailMergeRecipient();
          m.DisplayName = r.DisplayName;
          m.Name = r.Name;
          m.EmailAddress = r.EmailAddress;
          m.FirstName = r.FirstName;
          m.LastName = r.LastName;
          m.CompanyName = r.CompanyName;
          mm.Add(m);

        }
        return mm;

      }
      catch (Exception ex)
      {
        Log.Error(ex);
        return null;
      }


    }

    /// <summary>
    /// Does the same mapping as GetMailMergeRecipients, but takes a List instead of an
    /// ObservableCollection.
    /// </summary>
    public static MailMergeRecipients GETRECIPIENTS(List<CMRecipient> recipients)
    {
      MailMergeRecipients mm = null;

      if (recipients == null)
      {
        return null;
      }

      if (recipients.Count == 0)
      {
        return null;
      }

      mm = new MailMergeRecipients();

      try
      {
        foreach (CMRecipient r in recipients)
        {
          MailMergeRecipient m = new MailMergeRecipient();
          m.DisplayName = r.DisplayName;
          m.Name = r.Name;
          m.EmailAddress = r.EmailAddress;
          m.FirstName = r.FirstName;
          m.LastName = r.LastName;
          m.CompanyName = r.CompanyName;
          mm.Add(m);

        }
        return mm;

      }
      catch (Exception ex)
      {
        Log.Error(ex);
        return null;
      }


    }
    #endregion
  }
}
