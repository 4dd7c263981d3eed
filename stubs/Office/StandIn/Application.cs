// Stands in for Outlook itself: the Application, the MAPI session (profile, stores, accounts, categories) and the Office COM add-in list, all in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace OfficeStandIn
{
    /// <summary>The in-memory Outlook. Create it with the user's name and SMTP address; it holds one profile with a default store.</summary>
    public partial class OutlookApplication : Application, IStandInObject
    {
        internal readonly List<OutlookExplorer> explorers = new List<OutlookExplorer>();
        internal readonly List<OutlookInspector> inspectors = new List<OutlookInspector>();
        internal object active; // the active explorer or inspector window

        public OutlookApplication(string userName, string smtpAddress, bool exchange = true)
        {
            Profile = new OutlookNameSpace(this);
            var store = Profile.AddStore(exchange ? "Mailbox - " + userName : smtpAddress, exchange ? OlExchangeStoreType.olPrimaryExchangeMailbox : OlExchangeStoreType.olNotExchange);
            Profile.User = exchange ? Profile.AddExchangeUser(userName, smtpAddress) : new OutlookAddressEntry(Profile, userName, smtpAddress, OlAddressEntryUserType.olSmtpAddressEntry);
            Profile.AddAccount(userName, smtpAddress, exchange ? OlAccountType.olExchange : OlAccountType.olImap, store);
            Explorers = new OutlookExplorers(this);
            Inspectors = new OutlookInspectors(this);
        }

        // ---- host / test API ----
        public OutlookNameSpace Profile { get; }
        // the explorer losing the focus to another window hears Deactivate
        internal void Deactivate(object next) { if (active is OutlookExplorer e && e != next) e.RaiseDeactivate(); }
        public OutlookStore DefaultStore => Profile.stores[0];
        public OutlookFolder GetFolder(OlDefaultFolders f) => DefaultStore.Folder(f);
        public OutlookComAddIns AddIns { get; } = new OutlookComAddIns();
        public OutlookExplorer OpenExplorer(MAPIFolder folder = null) => (OutlookExplorer)Explorers.Add(folder ?? GetFolder(OlDefaultFolders.olFolderInbox));
        /// <summary>Starts a new mail in an inspector, as the user's New Email does.</summary>
        public OutlookMailItem Compose() { var m = (OutlookMailItem)CreateItem(OlItemType.olMailItem); m.Display(); return m; }
        /// <summary>Delivers a mail into the Inbox (ItemAdd, then NewMailEx).</summary>
        public OutlookMailItem ReceiveMail(string fromName, string fromAddress, string subject, string htmlBody, params string[] to)
        {
            var inbox = GetFolder(OlDefaultFolders.olFolderInbox);
            var m = new OutlookMailItem(this, inbox) { Subject = subject, HTMLBody = htmlBody };
            m.SetSender(fromName, fromAddress, "SMTP");
            foreach (var r in to.Length == 0 ? new[] { Profile.User.Address } : to) m.Recipients.Add(r);
            m.Recipients.ResolveAll();
            m.MarkSent(DateTime.Now);
            m.EntryID = Profile.NewId(m); // a delivered mail has its entry id (NewMailEx passes it)
            inbox.items.Insert(m);
            NewMailEx?.Invoke(m.EntryID);
            return m;
        }
        public void RaiseQuit() => Quit?.Invoke();
        public OutlookContactItem AddContact(string fullName, string email, string company = "")
        {
            var c = (OutlookContactItem)CreateItem(OlItemType.olContactItem);
            var parts = fullName.Split(' ');
            c.FullName = fullName; c.FirstName = parts[0]; c.LastName = parts.Length > 1 ? parts[parts.Length - 1] : ""; c.Email1Address = email; c.CompanyName = company; c.Subject = fullName;
            c.Save();
            return c;
        }
        /// <summary>A personal contact group in Contacts; members are names or addresses resolved against the address book.</summary>
        public OutlookDistListItem AddDistributionList(string name, params string[] members)
        {
            var d = (OutlookDistListItem)CreateItem(OlItemType.olDistributionListItem);
            d.DLName = name;
            foreach (var m in members) d.AddMember(Profile.CreateRecipient(m));
            d.Save();
            return d;
        }
        /// <summary>A saved mail in the folder (Drafts when null); recipients are added and resolved.</summary>
        public OutlookMailItem AddMail(OutlookFolder folder, string subject, string htmlBody, params string[] to)
        {
            var m = new OutlookMailItem(this, folder ?? GetFolder(OlDefaultFolders.olFolderDrafts)) { Subject = subject, HTMLBody = htmlBody };
            foreach (var r in to) m.Recipients.Add(r);
            m.Recipients.ResolveAll();
            m.Save();
            return m;
        }
        public OutlookAppointmentItem AddAppointment(string subject, DateTime start, DateTime end, string location = "", params string[] attendees)
        {
            var a = (OutlookAppointmentItem)CreateItem(OlItemType.olAppointmentItem);
            a.Subject = subject; a.Start = start; a.End = end; a.Location = location;
            foreach (var r in attendees) a.Recipients.Add(r);
            if (attendees.Length > 0) { a.Recipients.ResolveAll(); a.MeetingStatus = OlMeetingStatus.olMeeting; }
            a.Save();
            return a;
        }

        internal bool RaiseItemSend(object item)
        {
            bool cancel = false;
            foreach (ApplicationEvents_11_ItemSendEventHandler h in ItemSend?.GetInvocationList() ?? new Delegate[0]) { h(item, ref cancel); }
            return !cancel;
        }

        // ---- Application ----
        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;
        public event ApplicationEvents_11_QuitEventHandler Quit;
        public event ApplicationEvents_11_NewMailExEventHandler NewMailEx;
        public Explorer ActiveExplorer() => active as OutlookExplorer ?? explorers.LastOrDefault();
        public Inspector ActiveInspector() => active as OutlookInspector;
        public NameSpace GetNamespace(string Type) => string.Equals(Type, "MAPI", StringComparison.OrdinalIgnoreCase) ? Profile : throw new ArgumentException("Unknown namespace " + Type);
        public object CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem: return new OutlookMailItem(this, GetFolder(OlDefaultFolders.olFolderDrafts));
                case OlItemType.olAppointmentItem: return new OutlookAppointmentItem(this, GetFolder(OlDefaultFolders.olFolderCalendar));
                case OlItemType.olContactItem: return new OutlookContactItem(this, GetFolder(OlDefaultFolders.olFolderContacts));
                case OlItemType.olDistributionListItem: return new OutlookDistListItem(this, GetFolder(OlDefaultFolders.olFolderContacts));
            }
            // Only mail, appointment, contact and distribution-list items can be created here; any
            // other type, such as a task or a note, throws NotSupportedException, whereas Outlook
            // creates every item type.
            throw new NotSupportedException("Item type " + ItemType);
        }
        /// <summary>Templates are files saved by <see cref="OutlookMailItem.SaveAsTemplate"/> (a small XML form of the mail).</summary>
        public object CreateItemFromTemplate(string TemplatePath, object InFolder)
        {
            var m = OutlookMailItem.LoadTemplate(this, (InFolder as OutlookFolder) ?? GetFolder(OlDefaultFolders.olFolderDrafts), TemplatePath);
            return m;
        }
        public COMAddIns COMAddIns => AddIns;
        public Explorers Explorers { get; }
        public Inspectors Inspectors { get; }
        public LanguageSettings LanguageSettings { get; } = new OutlookLanguageSettings();
        public NameSpace Session => Profile;
        /// <summary>
        /// A fixed version string, unlike Outlook, which reports the build that is actually
        /// installed.
        /// </summary>
        public string Version => "16.0.0.0";
    }

    public class OutlookLanguageSettings : LanguageSettings, IStandInObject
    {
        public int Install = 1033, UI = 1033;
        /// <summary>
        /// Every language id other than the UI one gets the Install value, and both fields start at
        /// the same number; Office answers each id, such as the help or previous UI language, from
        /// its own settings.
        /// </summary>
        public int get_LanguageID(MsoAppLanguageID Id) => Id == MsoAppLanguageID.msoLanguageIDUI ? UI : Install;
    }

    public class OutlookComAddIn : COMAddIn, IStandInObject
    {
        public string Description { get; set; }
        public string ProgId { get; set; }
        /// <summary>
        /// Connect is a plain stored flag here: setting it loads or unloads nothing, whereas in
        /// Office setting Connect connects or disconnects the add-in.
        /// </summary>
        public bool Connect { get; set; }
        public object Object { get; set; }
    }
    public class OutlookComAddIns : COMAddIns, IStandInObject
    {
        public readonly List<OutlookComAddIn> List = new List<OutlookComAddIn>();
        public OutlookComAddIn Add(string progId, string description, bool connect = true, object obj = null)
        {
            var a = new OutlookComAddIn { ProgId = progId, Description = description, Connect = connect, Object = obj };
            List.Add(a);
            return a;
        }
        public int Count => List.Count;
        public COMAddIn Item(object Index) => Index is string s ? List.FirstOrDefault(a => a.ProgId == s) ?? throw new ArgumentException("No add-in " + s) : List[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    /// <summary>The MAPI session of the profile. Its <see cref="MAPIOBJECT"/> is the namespace itself, so other stand-ins find the profile through it.</summary>
    public class OutlookNameSpace : NameSpace, IStandInObject
    {
        internal readonly List<OutlookStore> stores = new List<OutlookStore>();
        internal readonly List<OutlookAccount> accounts = new List<OutlookAccount>();
        internal readonly Dictionary<string, object> ids = new Dictionary<string, object>();
        /// <summary>Global address list: Exchange users and lists (contacts and personal lists live in the Contacts folders).</summary>
        public readonly List<OutlookAddressEntry> GlobalAddressList = new List<OutlookAddressEntry>();
        public readonly List<string> SendAndReceiveCalls = new List<string>();
        internal OutlookAddressEntry User;
        int next;

        internal OutlookNameSpace(OutlookApplication app) { App = app; }
        public OutlookApplication App { get; }
        internal string NewId(object o) { var id = "00000000" + Guid.NewGuid().ToString("N").ToUpperInvariant() + (++next).ToString("X8"); ids[id] = o; return id; }

        // ---- host / test API ----
        public OutlookStore AddStore(string displayName, OlExchangeStoreType type = OlExchangeStoreType.olNotExchange)
        {
            var s = new OutlookStore(this, displayName, type);
            stores.Add(s);
            return s;
        }
        /// <summary>Adds a mail account; without a store it gets its own new store as delivery store.</summary>
        public OutlookAccount AddAccount(string displayName, string smtpAddress, OlAccountType type, OutlookStore deliveryStore = null, string autoDiscoverXml = null)
        {
            var a = new OutlookAccount(this, displayName, smtpAddress, type, deliveryStore ?? AddStore(smtpAddress, type == OlAccountType.olExchange ? OlExchangeStoreType.olExchangeMailbox : OlExchangeStoreType.olNotExchange));
            if (autoDiscoverXml != null) a.AutoDiscoverXml = autoDiscoverXml;
            accounts.Add(a);
            return a;
        }
        public OutlookAddressEntry AddExchangeUser(string name, string smtpAddress, string firstName = null, string lastName = null, bool remote = false)
        {
            var parts = name.Split(' ');
            var e = new OutlookAddressEntry(this, name, smtpAddress, remote ? OlAddressEntryUserType.olExchangeRemoteUserAddressEntry : OlAddressEntryUserType.olExchangeUserAddressEntry)
            { FirstName = firstName ?? parts[0], LastName = lastName ?? (parts.Length > 1 ? parts[parts.Length - 1] : "") };
            GlobalAddressList.Add(e);
            return e;
        }
        /// <summary>An Exchange distribution list; members are names or addresses resolved against the address book.</summary>
        public OutlookAddressEntry AddExchangeList(string name, string smtpAddress, params string[] members)
        {
            var e = new OutlookAddressEntry(this, name, smtpAddress, OlAddressEntryUserType.olExchangeDistributionListAddressEntry);
            foreach (var m in members) e.members.Add(Resolve(m) ?? OutlookAddressEntry.OneOff(this, m));
            GlobalAddressList.Add(e);
            return e;
        }
        /// <summary>An Exchange dynamic distribution group; its members (names or addresses) are known to the directory only.</summary>
        public OutlookAddressEntry AddDynamicGroup(string name, string smtpAddress, params string[] members)
        {
            var e = new OutlookAddressEntry(this, name, smtpAddress, OlAddressEntryUserType.olExchangeAgentAddressEntry);
            foreach (var m in members) e.members.Add(Resolve(m) ?? OutlookAddressEntry.OneOff(this, m));
            GlobalAddressList.Add(e);
            return e;
        }
        public IEnumerable<object> AllItems() => stores.SelectMany(s => s.Root.AllFolders()).SelectMany(f => f.items.list);

        /// <summary>Resolves a name or address ("Name", "a@b.c", "Name &lt;a@b.c&gt;") against the GAL, then contacts and personal lists, then as an SMTP address.</summary>
        public OutlookAddressEntry Resolve(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return null;
            text = text.Trim();
            string name = text, addr = text;
            int lt = text.IndexOf('<');
            if (lt >= 0 && text.EndsWith(">")) { name = text.Substring(0, lt).Trim().Trim('"'); addr = text.Substring(lt + 1, text.Length - lt - 2).Trim(); }
            bool Eq(string a, string b) => !string.IsNullOrEmpty(a) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
            var hit = GlobalAddressList.FirstOrDefault(e => Eq(e.PrimarySmtpAddress, addr) || Eq(e.Address, addr))
                ?? GlobalAddressList.FirstOrDefault(e => Eq(e.Name, name));
            if (hit != null) return hit;
            foreach (var item in AllItems())
            {
                if (item is OutlookContactItem c && (Eq(c.Email1Address, addr) || Eq(c.FullName, name) || Eq(c.Email1DisplayName, name))) return c.Entry;
                if (item is OutlookDistListItem d && Eq(d.DLName, name)) return d.Entry;
            }
            if (addr.Contains("@") && !addr.Contains(" ")) return OutlookAddressEntry.OneOff(this, addr, name == text ? addr : name);
            return null;
        }

        // ---- NameSpace ----
        public object MAPIOBJECT => this;
        /// <summary>
        /// EntryIDStore is ignored and the id is looked up among every object this session has
        /// issued an id for, with a removed item throwing as if unknown; Outlook uses the store id
        /// to open the item in that store.
        /// </summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null) =>
            EntryIDItem != null && ids.TryGetValue(EntryIDItem, out var o) && o is OutlookItem i && !i.Removed ? o : throw new System.Runtime.InteropServices.COMException("The operation failed. An object could not be found.");
        public MAPIFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null) =>
            EntryIDFolder != null && ids.TryGetValue(EntryIDFolder, out var o) && o is OutlookFolder f && !f.Removed ? f : throw new System.Runtime.InteropServices.COMException("The operation failed. An object could not be found.");
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => stores[0].GetDefaultFolder(FolderType);
        /// <summary>
        /// Only records the time of the call in SendAndReceiveCalls; no folder is synchronized and
        /// showProgressDialog is ignored, unlike Outlook, which starts a send/receive for the
        /// profile's accounts.
        /// </summary>
        public void SendAndReceive(bool showProgressDialog) => SendAndReceiveCalls.Add(DateTime.Now.ToString("o"));
        public Accounts Accounts => new OutlookAccounts(accounts);
        public Categories Categories { get; } = new OutlookCategories();
        public Recipient CurrentUser => new OutlookRecipient(this, User.Name) { entry = User };
        public Stores Stores => new OutlookStores(stores);
        public Store DefaultStore => stores[0];
        public Recipient CreateRecipient(string RecipientName) => new OutlookRecipient(this, RecipientName);
    }

    public class OutlookStore : Store, IStandInObject
    {
        readonly OutlookNameSpace ns;
        readonly Dictionary<OlDefaultFolders, OutlookFolder> defaults = new Dictionary<OlDefaultFolders, OutlookFolder>();
        internal OutlookStore(OutlookNameSpace ns, string name, OlExchangeStoreType type)
        {
            this.ns = ns; DisplayName = name; ExchangeStoreType = type;
            StoreID = ns.NewId(this);
            Root = new OutlookFolder(ns, this, null, name, OlItemType.olMailItem);
            void D(OlDefaultFolders f, string n, OlItemType t) => defaults[f] = Root.AddFolder(n, t);
            D(OlDefaultFolders.olFolderInbox, "Inbox", OlItemType.olMailItem);
            D(OlDefaultFolders.olFolderDrafts, "Drafts", OlItemType.olMailItem);
            D(OlDefaultFolders.olFolderOutbox, "Outbox", OlItemType.olMailItem);
            D(OlDefaultFolders.olFolderSentMail, "Sent Items", OlItemType.olMailItem);
            D(OlDefaultFolders.olFolderDeletedItems, "Deleted Items", OlItemType.olMailItem);
            D(OlDefaultFolders.olFolderCalendar, "Calendar", OlItemType.olAppointmentItem);
            D(OlDefaultFolders.olFolderContacts, "Contacts", OlItemType.olContactItem);
            // The store's property accessor is given a value only for the Outbox entry id tag,
            // returned as the bytes of the Outbox folder's EntryID; every other tag yields null
            // from this lambda, while a real store answers many more MAPI properties.
            PropertyAccessor = new OutlookPropertyAccessor(tag =>
                tag == PropTags.IpmOutboxEntryId ? PropTags.HexToBytes(Folder(OlDefaultFolders.olFolderOutbox).EntryID) : null);
        }
        public OutlookFolder Root { get; }
        public OutlookFolder Folder(OlDefaultFolders f) => defaults[f];
        public string DisplayName { get; set; }
        public string StoreID { get; }
        /// <summary>
        /// True for every Exchange store type, whereas Outlook reports true only when the store
        /// runs in Cached Exchange Mode.
        /// </summary>
        public bool IsCachedExchange => ExchangeStoreType != OlExchangeStoreType.olNotExchange;
        public bool IsDataFileStore => ExchangeStoreType == OlExchangeStoreType.olNotExchange;
        public OlExchangeStoreType ExchangeStoreType { get; set; }
        public string ServerVersion { get; set; } = "15.1.2507.6";
        public PropertyAccessor PropertyAccessor { get; }
        /// <summary>
        /// Only the seven folders made in the constructor exist as defaults, so asking for one such
        /// as Tasks, Notes or Junk throws here, although an Outlook mailbox store has those
        /// folders.
        /// </summary>
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) =>
            defaults.TryGetValue(FolderType, out var f) ? f : throw new System.Runtime.InteropServices.COMException("The store has no such default folder.");
        public MAPIFolder GetRootFolder() => Root;
    }

    public class OutlookStores : Stores, IStandInObject
    {
        readonly List<OutlookStore> list;
        internal OutlookStores(List<OutlookStore> l) { list = l; }
        public int Count => list.Count;
        public Store this[object Index] => Index is string s ? list.First(x => x.DisplayName == s) : list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class OutlookAccount : Account, IStandInObject
    {
        readonly OutlookNameSpace ns;
        internal OutlookAccount(OutlookNameSpace ns, string name, string smtp, OlAccountType type, OutlookStore store)
        {
            this.ns = ns; DisplayName = name; SmtpAddress = smtp; AccountType = type; DeliveryStore = store; UserName = name;
            // For an Exchange account the Autodiscover response is composed locally from the
            // display name and SMTP address, with the EWS URL made of "mail." plus the text after
            // the at sign; Outlook instead returns the response the server sent.
            if (type == OlAccountType.olExchange)
                AutoDiscoverXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Autodiscover xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/responseschema/2006\"><Response xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a\"><User><DisplayName>"
                    + System.Security.SecurityElement.Escape(name) + "</DisplayName><AutoDiscoverSMTPAddress>" + System.Security.SecurityElement.Escape(smtp)
                    + "</AutoDiscoverSMTPAddress></User><Account><AccountType>email</AccountType><Action>settings</Action><Protocol><Type>EXCH</Type><EwsUrl>https://mail."
                    + smtp.Substring(smtp.IndexOf('@') + 1) + "/EWS/Exchange.asmx</EwsUrl></Protocol></Account></Response></Autodiscover>";
        }
        public string UserName { get; set; }
        public OlAccountType AccountType { get; }
        public string DisplayName { get; set; }
        public string SmtpAddress { get; }
        public Recipient CurrentUser => new OutlookRecipient(ns, DisplayName)
        { entry = ns.GlobalAddressList.FirstOrDefault(e => string.Equals(e.PrimarySmtpAddress, SmtpAddress, StringComparison.OrdinalIgnoreCase)) ?? OutlookAddressEntry.OneOff(ns, SmtpAddress, DisplayName) };
        public Store DeliveryStore { get; }
        public string AutoDiscoverXml { get; set; } = "";
    }
    public class OutlookAccounts : Accounts, IStandInObject
    {
        readonly List<OutlookAccount> list;
        internal OutlookAccounts(List<OutlookAccount> l) { list = l; }
        public int Count => list.Count;
        public Account this[object Index] => Index is string s ? list.First(a => a.DisplayName == s || a.SmtpAddress == s) : list[Convert.ToInt32(Index) - 1];
        public IEnumerator GetEnumerator() => list.GetEnumerator();
    }

    public class OutlookCategory : Category, IStandInObject
    {
        public string Name { get; set; }
        public OlCategoryColor Color { get; set; }
    }
    public class OutlookCategories : Categories, IStandInObject
    {
        public readonly List<OutlookCategory> List = new List<OutlookCategory>();
        public int Count => List.Count;
        public Category this[object Index] => Index is string s ? List.FirstOrDefault(c => string.Equals(c.Name, s, StringComparison.OrdinalIgnoreCase)) : List[Convert.ToInt32(Index) - 1];
        /// <summary>
        /// ShortcutKey is accepted but ignored and the category keeps no shortcut; Outlook assigns
        /// the given shortcut key to the new category.
        /// </summary>
        public Category Add(string Name, object Color, object ShortcutKey = null)
        {
            if (this[Name] != null) throw new System.Runtime.InteropServices.COMException("A category with this name already exists.");
            var c = new OutlookCategory { Name = Name, Color = Color is OlCategoryColor col ? col : OlCategoryColor.olCategoryColorNone };
            List.Add(c);
            return c;
        }
        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }
}
