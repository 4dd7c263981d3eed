// Stands in for Redemption's address-book objects (RDOAddressEntry, RDOAddressEntries, RDOContactItem, RDODistListItem, RDOAddressBook, RDOSelectNamesDialog) over the Outlook stand-in's address book.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;

namespace Redemption
{
    public class RDOAddressEntry : IStandInObject
    {
        readonly RDOSession session;
        internal readonly AddressEntry Ol;
        internal RDOAddressEntry(RDOSession session, AddressEntry entry) { this.session = session; Ol = entry; }

        ExchangeUser User => Ol.GetExchangeUser();
        ContactItem Contact => Ol.GetContact();
        // details the Outlook interfaces here do not list are read by their Outlook names from the entry or its contact
        string Detail(string name) => Late.Get(Ol, name) as string ?? Late.Str(Contact, name);

        public string EntryID => Ol.ID;
        public string Name => Ol.Name;
        public string Address => Ol.Address;
        public string Type => Ol.Type;
        public string SMTPAddress =>
            User?.PrimarySmtpAddress ?? Ol.GetExchangeDistributionList()?.PrimarySmtpAddress ?? (Ol as OutlookAddressEntry)?.PrimarySmtpAddress ?? (Type == "EX" ? "" : Address ?? "");
        public string Alias => Late.Get(Ol, "Alias") as string ?? (Type == "EX" ? SMTPAddress.Split('@')[0] : "");
        public string FirstName => User?.FirstName ?? Contact?.FirstName ?? "";
        public string LastName => User?.LastName ?? Contact?.LastName ?? "";
        public string CompanyName => Contact?.CompanyName ?? Detail("CompanyName");
        public string JobTitle => Contact?.JobTitle ?? Detail("JobTitle");
        public string Department => Detail("Department");
        public string OfficeLocation => Detail("OfficeLocation");
        internal string Initials => Detail("Initials");

        // PR_DISPLAY_TYPE: 0 mail user, 1 distribution list, 2 public folder, 3 agent (dynamic group), 4 organization, 5 personal list, 6 remote user
        public int DisplayType
        {
            get
            {
                switch (Ol.AddressEntryUserType)
                {
                    case OlAddressEntryUserType.olExchangeDistributionListAddressEntry: return 1;
                    case OlAddressEntryUserType.olExchangePublicFolderAddressEntry: return 2;
                    case OlAddressEntryUserType.olExchangeAgentAddressEntry: return 3;
                    case OlAddressEntryUserType.olExchangeOrganizationAddressEntry: return 4;
                    case OlAddressEntryUserType.olOutlookDistributionListAddressEntry: return 5;
                    case OlAddressEntryUserType.olExchangeRemoteUserAddressEntry: return 6;
                    default: return 0;
                }
            }
        }

        public RDOAddressEntries Members => Ol.Members == null ? null : new RDOAddressEntries(session, RDOSession.Entries(Ol.Members).ToList());

        // the mailboxes whose owners granted this user send-on-behalf rights (their delegate lists name this entry)
        public RDOAddressEntries IsDelegateFor =>
            new RDOAddressEntries(session, session.AddressBook.AllEntries().Where(e => e.ID != Ol.ID && Late.Get(e, "Delegates") is IEnumerable<AddressEntry> d && d.Any(x => x.ID == Ol.ID)).ToList());

        public RDOContactItem GetContact() => Contact == null ? null : new RDOContactItem(Contact);
        public RDODistListItem GetDistList() => DisplayType == 5 ? new RDODistListItem(this) : null;
    }

    public class RDOAddressEntries : IStandInObject
    {
        readonly RDOSession session;
        internal readonly List<AddressEntry> List;
        internal RDOAddressEntries(RDOSession session, List<AddressEntry> list) { this.session = session; List = list; }
        public int Count => List.Count;

        // 1-based index or display name
        public RDOAddressEntry this[object Index] =>
            session.Entry(Index is string s ? List.FirstOrDefault(e => e.Name == s) : List[Convert.ToInt32(Index) - 1])
            ?? throw new COMException("Address entry not found", unchecked((int)0x8004010F));

        public MAPITable MAPITable => new MAPITable(List.Select(e => session.Entry(e)).ToList());
    }

    public class RDODistListItem : IStandInObject
    {
        readonly RDOAddressEntry entry;
        internal RDODistListItem(RDOAddressEntry entry) { this.entry = entry; }
        public RDOAddressEntries Members => entry.Members;
    }

    // an Outlook contact read through Redemption; members missing from the contact read as Outlook shows them empty
    public class RDOContactItem : IStandInObject
    {
        readonly ContactItem c;
        internal RDOContactItem(ContactItem contact) { c = contact; }
        string S(string name) => Late.Str(c, name);
        public string FullName => c.FullName;
        public string FirstName => c.FirstName;
        public string LastName => c.LastName;
        public string CompanyName => c.CompanyName;
        public string JobTitle => c.JobTitle;
        public DateTime Birthday => Late.Get(c, "Birthday") is DateTime d ? d : new DateTime(4501, 1, 1);
        public string AssistantName => S("AssistantName");
        public string BusinessAddress => S("BusinessAddress");
        public string BusinessHomePage => S("BusinessHomePage");
        public string BusinessTelephoneNumber => S("BusinessTelephoneNumber");
        public string Department => S("Department");
        public string FileAs => S("FileAs");
        public string HomeAddress => S("HomeAddress");
        public string Initials => S("Initials");
        public string ManagerName => S("ManagerName");
        public string MiddleName => S("MiddleName");
        public string MobileTelephoneNumber => S("MobileTelephoneNumber");
        public string NickName => S("NickName");
        public string OfficeLocation => S("OfficeLocation");
        public string OtherAddress => S("OtherAddress");
        public string Profession => S("Profession");
        public string Spouse => S("Spouse");
        public string Title => S("Title");
    }

    public class RDOAddressBook : IStandInObject
    {
        readonly RDOSession session;
        internal RDOAddressBook(RDOSession session) { this.session = session; }

        // the global address list, then the Contacts folders' contacts and contact groups
        internal IEnumerable<AddressEntry> AllEntries()
        {
            var ns = session.Ns;
            var personal = ns.AllItems().Select(i => i is ContactItem c && !string.IsNullOrEmpty(c.Email1Address) ? c.Email1Address : (i as DistListItem)?.DLName);
            return ns.GlobalAddressList.Concat(personal.Where(t => t != null).Select(t => ns.Resolve(t)).Where(e => e != null)).GroupBy(e => e.ID).Select(g => g.First());
        }

        // resolves as Outlook's Check Names does; an unresolvable name fails as in Redemption
        public RDOAddressEntry ResolveName(string Name, bool ShowDialog = false, object Caption = null)
        {
            // ShowDialog and Caption are ignored, so no dialog ever appears here, whereas
            // Redemption can show one to let the user pick among ambiguous matches.
            var r = session.Ns.CreateRecipient(Name);
            return r.Resolve() && r.AddressEntry != null ? session.Entry(r.AddressEntry)
                : throw new COMException("Could not resolve the name \"" + Name + "\"", unchecked((int)0x8004010F));
        }
    }

    // Outlook's Select Names dialog: a list of the address book's entries; the chosen ones become Recipients
    public class RDOSelectNamesDialog : IStandInObject
    {
        readonly RDOSession session;
        rdoDefaultSelectNamesDisplayMode mode = rdoDefaultSelectNamesDisplayMode.olDefaultMail;
        internal RDOSelectNamesDialog(RDOSession session) { this.session = session; }

        public string Caption { get; set; } = "Select Names";
        public int NumberOfRecipientSelectors { get; set; } = 3;
        public rdoMailRecipientType ActiveRecipientSelector { get; set; } = rdoMailRecipientType.olTo;
        public bool AllowMultipleSelection { get; set; } = true;
        public bool ForceResolution { get; set; }
        public RDORecipients Recipients { get; private set; }
        public void SetDefaultDisplayMode(rdoDefaultSelectNamesDisplayMode Mode) { mode = Mode; }

        /// <summary>
        /// This shows a plain list box of the whole address book with one OK button in place of the
        /// address book dialog Redemption shows; NumberOfRecipientSelectors and ForceResolution are
        /// never read, and every chosen entry gets ActiveRecipientSelector as its type.
        /// </summary>
        public bool Display()
        {
            var entries = session.AddressBook.AllEntries().ToList();
            using (var f = new Form { Text = Caption, Width = 420, Height = 360, StartPosition = FormStartPosition.CenterScreen })
            {
                var list = new ListBox { Dock = DockStyle.Fill, SelectionMode = AllowMultipleSelection && mode != rdoDefaultSelectNamesDisplayMode.olDefaultSingleName ? SelectionMode.MultiExtended : SelectionMode.One };
                list.Items.AddRange(entries.Select(e => (object)(e.Name + "  <" + new RDOAddressEntry(session, e).SMTPAddress + ">")).ToArray());
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                f.Controls.Add(list); f.Controls.Add(ok); f.AcceptButton = ok;
                if (f.ShowDialog() != DialogResult.OK) { Recipients = null; return false; }
                Recipients = new RDORecipients(session, list.SelectedIndices.Cast<int>().Select(i => new RDORecipient(session, null, entries[i], (int)ActiveRecipientSelector)).ToList());
                return true;
            }
        }
    }
}
