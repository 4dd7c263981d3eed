// Stands in for Outlook's recipients and address book: Recipients/Recipient with resolution, AddressEntry, ExchangeUser and ExchangeDistributionList.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIn
{
    /// <summary>One address-book entry: an Exchange user or list (Type "EX"), a contact, a personal distribution list, or an SMTP one-off.</summary>
    public class OutlookAddressEntry : ExchangeUser, ExchangeDistributionList, IStandInObject
    {
        internal List<OutlookAddressEntry> members = new List<OutlookAddressEntry>();
        public OutlookAddressEntry(OutlookNameSpace ns, string name, string smtpAddress, OlAddressEntryUserType type)
        {
            Name = string.IsNullOrEmpty(name) ? smtpAddress : name; PrimarySmtpAddress = smtpAddress ?? ""; AddressEntryUserType = type;
            ID = "00000000DCA740C8C042101AB4B908002B2FE182" + Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
        internal static OutlookAddressEntry OneOff(OutlookNameSpace ns, string address, string name = null) => new OutlookAddressEntry(ns, name ?? address, address, OlAddressEntryUserType.olSmtpAddressEntry);
        internal bool IsExchange => AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry || AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry
            || AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry;
        internal bool IsList => AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry || AddressEntryUserType == OlAddressEntryUserType.olOutlookDistributionListAddressEntry;
        public OutlookContactItem Contact { get; internal set; }
        public OutlookDistListItem List { get; internal set; }
        public IReadOnlyList<OutlookAddressEntry> MemberEntries => members;

        public string ID { get; }
        public string Name { get; }
        /// <summary>
        /// For an Exchange entry this builds the address from Name, keeping only letters and digits
        /// and lowercasing them, so "Sales Team" ends in "cn=salesteam"; Outlook instead returns
        /// the X.500 address the directory stores for the entry, which need not follow the display
        /// name.
        /// </summary>
        public string Address => IsExchange ? "/o=ExchangeLabs/ou=Exchange Administrative Group (FYDIBOHF23SPDLT)/cn=Recipients/cn=" + new string(Name.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant() : PrimarySmtpAddress;
        public string Type => IsExchange ? "EX" : AddressEntryUserType == OlAddressEntryUserType.olOutlookDistributionListAddressEntry ? "MAPIPDL" : Contact?.Email1AddressType ?? "SMTP";
        public OlAddressEntryUserType AddressEntryUserType { get; }
        public AddressEntries Members => IsList ? new OutlookAddressEntries(members) : null;
        public string FirstName { get; set; } = "";
        public string LastName { get; set; } = "";
        public string PrimarySmtpAddress { get; }
        public ContactItem GetContact() => Contact;
        public ExchangeUser GetExchangeUser() => IsExchange && !IsList ? this : null;
        public ExchangeDistributionList GetExchangeDistributionList() => AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry ? this : null;
        public override string ToString() => Name + " <" + PrimarySmtpAddress + ">";
    }

    public class OutlookAddressEntries : AddressEntries, IStandInObject
    {
        readonly List<OutlookAddressEntry> list;
        internal OutlookAddressEntries(List<OutlookAddressEntry> l) { list = l; }
        public int Count => list.Count;
        public AddressEntry this[object Index] => Index is string s ? list.FirstOrDefault(e => e.Name == s) : list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
    }

    public class OutlookRecipient : Recipient, IStandInObject
    {
        readonly OutlookNameSpace ns;
        internal OutlookRecipients owner;
        internal OutlookAddressEntry entry;
        int type = (int)OlMailRecipientType.olTo;
        public OutlookRecipient(OutlookNameSpace ns, string text) { this.ns = ns; Text = text ?? ""; }
        public string Text { get; }
        public string Name => entry?.Name ?? Text;
        public string Address => entry?.Address ?? "";
        public int Type { get => type; set { type = value; owner?.item.Changed("Recipients"); } }
        public bool Resolved => entry != null;
        public AddressEntry AddressEntry => entry ?? OutlookAddressEntry.OneOff(ns, Text);
        public bool Resolve() => (entry = entry ?? ns.Resolve(Text)) != null;
        public void Delete() { owner.list.Remove(this); owner.item.Changed("Recipients"); }
        public override string ToString() => Name;
    }

    public class OutlookRecipients : Recipients, IStandInObject
    {
        internal readonly OutlookItem item;
        internal readonly List<OutlookRecipient> list = new List<OutlookRecipient>();
        internal OutlookRecipients(OutlookItem item) { this.item = item; }
        public int Count => list.Count;
        public Recipient this[object Index] => Index is string s ? list.FirstOrDefault(r => string.Equals(r.Name, s, StringComparison.OrdinalIgnoreCase)) : list[Convert.ToInt32(Index) - 1];
        public Recipient Add(string Name)
        {
            var r = new OutlookRecipient(item.app.Profile, Name) { owner = this };
            list.Add(r);
            item.Changed("Recipients");
            return r;
        }
        public void Remove(int Index) => list[Index - 1].Delete();
        public bool ResolveAll() => list.Aggregate(true, (ok, r) => r.Resolve() && ok);
        public IEnumerator GetEnumerator() => list.ToList().GetEnumerator();
        internal string Line(OlMailRecipientType t) => string.Join("; ", list.Where(r => r.Type == (int)t).Select(r => r.Name));
        internal void SetLine(OlMailRecipientType t, string value)
        {
            list.RemoveAll(r => r.Type == (int)t);
            foreach (var part in (value ?? "").Split(';').Select(p => p.Trim()).Where(p => p.Length > 0)) Add(part).Type = (int)t;
            if (item is OutlookAppointmentItem) item.Changed(t == OlMailRecipientType.olTo ? "RequiredAttendees" : "OptionalAttendees");
            else item.Changed(t == OlMailRecipientType.olTo ? "To" : t == OlMailRecipientType.olCC ? "CC" : "BCC");
        }
    }
}
