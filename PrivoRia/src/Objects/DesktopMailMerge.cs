using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using PrivoRia.Menu;
using Redemption;
using System.Runtime.InteropServices;

namespace PrivoRia.Objects
{
    /// <summary>
    /// Tracks one mass send: each recipient entry's status, the progress counts, and the address to
    /// notify about errors.
    /// </summary>
    class DesktopMailMerge
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("DesktopMailMerge");
        
        /// <summary>
        /// Shared counter behind Id, so each instance created during the process gets a distinct
        /// number starting at zero.
        /// </summary>
        private static int localId = 0;


        /// <summary>
        /// Constructs a new instance of the class.
        /// </summary>
        public DesktopMailMerge(System.Collections.Generic.List<string> entryIdsToSend, RDOMail templateMail, DesktopMailMergeTemplateWrapper templateWrapper)
        {
            using (Log.DebugCall())
            {
                if (entryIdsToSend == null)
                {
                    throw new ArgumentNullException("entryIdsToSend");
                }
                if (templateMail == null)
                {
                    throw new ArgumentNullException("templateMail");
                }
                // Duplicate entry IDs in the input throw here, because Dictionary.Add rejects
                // repeated keys.
                EntryIds = new Dictionary<string, DesktopMailMergeStatus>();

                foreach (var s in entryIdsToSend)
                {
                    EntryIds.Add(s, DesktopMailMergeStatus.WaitingForSend);
                }

                // Ids come from a static counter that is not locked, so they are unique only while
                // instances are created on one thread.
                Version = 1;
                Id = localId.ToString();
                localId++;
                
                ItemsTotal = EntryIds.Count;
                ItemsSent = 0;

                // When the template has no account of its own, the default sending account is used
                // instead.
                RDOAccount account = ((IRDOMail)templateMail).Account;
                if (account == null)
                {
                    account = RenvaZo.Objects.RedemptionUtils.DefaultSendingAccount;
                }
                NotificationEmailAccountId = ((IRDOAccount)account).ID;

                string type = null;
                // When Redemption returns no sender type, the Outlook item's own type is tried
                // first and then the raw MAPI property.
                if (((IRDOMail)templateMail).SenderEmailType == null) // handle occasional null before rdo bug is fixed
                {
                    Log.Warn("Null SenderEmailType; trying fallbacks");
                    if (!string.IsNullOrEmpty(templateWrapper.Item.SenderEmailType))
                    {
                        type = templateWrapper.Item.SenderEmailType;
                    }
                    else
                    {
                        PropertyAccessor pa = templateWrapper.Item.PropertyAccessor;
                        try
                        {
                            type = pa.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x0C1E001F").ToString();
                            Log.Debug("Sender type retrieved from fallback PA");
                        }
                        catch (System.Exception e)
                        {
                            Log.Error(e);
                        }
                    }
                }
                else
                {
                    type = templateWrapper.Item.SenderEmailType;
                }

                // Exchange senders have no plain SMTP sender address, so the SMTP address comes
                // from the sender's address entry, or from the account's current user when that
                // entry is null.
                if (type != null && type.ToLower() == "ex")
                {
                    RDOAddressEntry addressEntry = null;
                    try
                    {
                        addressEntry = ((IRDOMail)templateMail).Sender;
                    }
                    catch (System.Exception e)
                    {
                        Log.Error(e);
                    }

                    if (addressEntry == null)
                    {
                        addressEntry = ((IRDOAccount)account).CurrentUser;
                        Log.Warn("Unexpected - null Sender");
                    }
                    NotificationEmailAddress = addressEntry.SMTPAddress;
                    Log.VerboseFormat("Returning from EX sender: Name: {0}; Address: {1}",addressEntry.Name, NotificationEmailAddress);

                    // The address entry and account are COM objects and are released here, so the
                    // account is released only on the Exchange path.
                    if (addressEntry != null)
                    {
                        Marshal.ReleaseComObject(addressEntry);
                        addressEntry = null;
                    }

                    if (account != null)
                    {
                        Marshal.ReleaseComObject(account);
                        account = null;
                    }
                }
                else
                {
                    NotificationEmailAddress = ((IRDOMail)templateMail).SenderEmailAddress;
                }

                Subject = ((IRDOMail)templateMail).Subject;
                LastErrorMessage = "";
                ExtraErrorInfo = "";
            }
        }

        /// <summary>
        /// Only Sent changes the stored status and increments ItemsSent. Other statuses are
        /// ignored, and an unknown entryId throws.
        /// </summary>
        public void MarkAs(string entryId, DesktopMailMergeStatus status)
        {
            if(!EntryIds.ContainsKey(entryId))
            {
                throw new ArgumentException("entryId");
            }

            if(status == DesktopMailMergeStatus.Sent)
            {
                EntryIds[entryId] = status;
                ItemsSent++;
            }

        }

        public bool ContainsEntryId(string entryId)
        {
            return EntryIds.ContainsKey(entryId);
        }

        /// <summary>
        /// Gets or sets the version of the send.  Currently always 1.
        /// </summary>
        public int Version { get; set; }
        
        /// <summary>
        /// Unique Id of the object.  Not assigned by Outlook; taken from a running counter.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Contains a dictionary of the items this email is to be sent for.
        /// The key is the EntryId of the item.  The value is the send status of that item.
        /// </summary>
        public Dictionary<string, DesktopMailMergeStatus> EntryIds { get; set; }

        /// <summary>
        /// Gets or sets the number of contacts this email is to be addressed.
        /// </summary>
        public int ItemsTotal { get; set; }

        /// <summary>
        /// Number of entries marked Sent. It counts calls, so marking the same entry Sent twice
        /// increments it twice.
        /// </summary>
        public int ItemsSent { get; set; }

        /// <summary>
        /// Gets or sets the email address of the user that should be notified of any errors that occur while sending this email.
        /// </summary>
        public string NotificationEmailAddress { get; set; }

        /// <summary>
        /// ID of the account used to send the notification: the template's own account or the
        /// default sending account.
        /// </summary>
        public int NotificationEmailAccountId { get; set; }

        /// <summary>
        /// Gets the subject line of this email.
        /// </summary>
        public string Subject { get; set; }

        public string LastErrorMessage { get; set; }

        public string ExtraErrorInfo { get; set; }
    }
}
