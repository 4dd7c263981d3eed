// Stands in for Redemption's RDOMail, RDORecipients and RDORecipient over the Outlook stand-in's mail items.
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;

namespace Redemption
{
    public interface IRDOMail
    {
        string Subject { get; }
        string SenderEmailAddress { get; }
        string SenderEmailType { get; }
        RDOAddressEntry Sender { get; }
        RDOAccount Account { get; }
    }

    public class RDOMail : IRDOMail, IStandInObject
    {
        readonly RDOSession session;
        readonly MailItem mail;
        internal RDOMail(RDOSession session, MailItem mail) { this.session = session; this.mail = mail; }

        public string Subject { get => mail.Subject; set => mail.Subject = value; }
        public string HTMLBody { get => mail.HTMLBody; set => mail.HTMLBody = value; }
        public string EntryID => mail.EntryID;
        public object Parent => new RDOFolderImpl { f = (MAPIFolder)mail.Parent, s = session };
        public object CopyTo(object DestFolder) { var c = (MailItem)mail.Copy(); return new RDOMail(session, (MailItem)c.Move(((RDOFolderImpl)DestFolder).Ol)); }
        public void Save() => mail.Save();
        public void Send() => mail.Send();
        public RDOUserProperties UserProperties => new RDOUserProperties { u = mail.UserProperties };
        public string SenderName => mail.SenderName;
        public string SenderEmailAddress => mail.SenderEmailAddress;
        public string SenderEmailType => mail.SenderEmailType;

        // the sender's address-book entry; a message with no sender yet has none
        public RDOAddressEntry Sender
        {
            get
            {
                if (string.IsNullOrEmpty(mail.SenderEmailAddress)) return null;
                var r = session.Ns.CreateRecipient(mail.SenderEmailType == "EX" || string.IsNullOrEmpty(mail.SenderName) ? mail.SenderEmailAddress : mail.SenderName + " <" + mail.SenderEmailAddress + ">");
                return r.Resolve() ? session.Entry(r.AddressEntry) : null;
            }
        }

        // the account chosen for sending (Outlook's SendUsingAccount); null lets the profile's default account send
        public RDOAccount Account { get => session.AccountFor(mail.SendUsingAccount); set => mail.SendUsingAccount = value?.Ol; }
        public RDORecipients Recipients => new RDORecipients(session, mail.Recipients);
        /// <summary>
        /// DeleteFlags is ignored and only the Outlook item's Delete is called, unlike Redemption,
        /// which picks soft, hard or Deleted Items deletion from the flags.
        /// </summary>
        public void Delete(object DeleteFlags = null) => mail.Delete();
    }

    public class RDORecipients : IStandInObject
    {
        readonly RDOSession session;
        readonly Recipients live;
        readonly List<RDORecipient> fixedList;
        internal RDORecipients(RDOSession session, Recipients recipients) { this.session = session; live = recipients; }
        internal RDORecipients(RDOSession session, List<RDORecipient> list) { this.session = session; fixedList = list; }

        public int Count => live?.Count ?? fixedList.Count;
        public RDORecipient Add(object Source) { var r = live.Add((string)Source); return new RDORecipient(session, r, null, r.Type); }
        public void Remove(int Index) => live.Remove(Index);
        public bool ResolveAll(object a = null, object b = null) => live.ResolveAll();
        public RDORecipient this[object Index]
        {
            get
            {
                if (fixedList != null) return fixedList[Convert.ToInt32(Index) - 1];
                var r = live[Index];
                return new RDORecipient(session, r, null, r.Type);
            }
        }
    }

    public class RDORecipient : IStandInObject
    {
        readonly RDOSession session;
        readonly Recipient r;
        readonly AddressEntry ae;
        internal RDORecipient(RDOSession session, Recipient recipient, AddressEntry entry, int type) { this.session = session; r = recipient; ae = entry; t0 = type; }

        AddressEntry Entry => ae ?? r.AddressEntry;
        public string Name => r?.Name ?? ae.Name;
        public string Address => r?.Address ?? ae.Address;
        public bool Resolved => r?.Resolved ?? true;
        public int Type { get => r?.Type ?? t0; set => r.Type = value; }
        int t0;
        public RDOAddressEntry AddressEntry => session.Entry(Entry);
        public string SMTPAddress => AddressEntry?.SMTPAddress ?? "";
        public int DisplayType => AddressEntry?.DisplayType ?? 0;
    }
}

// Redemption folders and user properties over the Outlook stand-in
namespace Redemption
{
    using System;
    using Microsoft.Office.Interop.Outlook;
    public enum rdoUserPropertyType { olText = 1 }
    public class RDOFolders : OfficeStandIn.IStandInObject
    {
        internal Folders f; internal RDOSession s;
        public RDOFolder this[object Index] => new RDOFolderImpl { f = f[Index], s = s };
        /// <summary>
        /// FolderType is ignored and the Outbox type is passed to Outlook's Folders.Add whatever is
        /// given, whereas Redemption creates the folder with the requested type.
        /// </summary>
        public RDOFolder Add(string Name, object FolderType = null) => new RDOFolderImpl { f = f.Add(Name, OlDefaultFolders.olFolderOutbox), s = s };
    }
    public class RDOFolderImpl : RDOFolder, OfficeStandIn.IStandInObject
    {
        internal MAPIFolder f; internal RDOSession s;
        public string EntryID => f.EntryID;
        public RDOFolders Folders => new RDOFolders { f = f.Folders, s = s };
        public MAPIFolder Ol => f;
    }
    public class RDOUserProperty { internal UserProperty p; public object Value { get => p.Value; set => p.Value = value; } }
    public class RDOUserProperties { internal UserProperties u; public RDOUserProperty Add(string Name, rdoUserPropertyType Type, object AddToFolder = null, object DisplayFormat = null) => new RDOUserProperty { p = u.Add(Name, (OlUserPropertyType)Type, AddToFolder) }; }
}
