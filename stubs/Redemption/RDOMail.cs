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

        public string Subject => mail.Subject;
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
        public RDOAccount Account => session.AccountFor(mail.SendUsingAccount);
        public RDORecipients Recipients => new RDORecipients(session, mail.Recipients);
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
        internal RDORecipient(RDOSession session, Recipient recipient, AddressEntry entry, int type) { this.session = session; r = recipient; ae = entry; Type = type; }

        AddressEntry Entry => ae ?? r.AddressEntry;
        public string Name => r?.Name ?? ae.Name;
        public string Address => r?.Address ?? ae.Address;
        public bool Resolved => r?.Resolved ?? true;
        public int Type { get; }
        public RDOAddressEntry AddressEntry => session.Entry(Entry);
        public string SMTPAddress => AddressEntry?.SMTPAddress ?? "";
        public int DisplayType => AddressEntry?.DisplayType ?? 0;
    }
}
