// Stands in for Redemption's RDOSession, RedemptionLoader, accounts and stores: a session attached to the Outlook stand-in's profile.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;


namespace Redemption
{
    public enum rdoAccountType { atExchange, atPOP3, atIMAP, atHTTP, atEAS, atOther }
    [Flags] public enum rdoAccountCategory { acStore = 1, acMail = 2, acAddressBook = 4 }
    public enum rdoMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }
    public enum rdoDefaultSelectNamesDisplayMode { olDefaultMail = 1, olDefaultSingleName = 4 }
    public enum TxStoreKind { skUnknown, skPstUnicode, skPrimaryExchangeMailbox, skDelegateExchangeMailbox, skPublicFolders }

    public static class RedemptionLoader
    {
        public static string DllLocation32Bit { get; set; }
        public static string DllLocation64Bit { get; set; }
        /// <summary>
        /// The two DLL paths are stored but never read: unlike the real loader, which loads the
        /// Redemption library from them, this just constructs a session with no library behind it.
        /// </summary>
        public static RDOSession new_RDOSession() => new RDOSession();
    }

    public class RDOSession : IStandInObject
    {
        OutlookNameSpace ns;
        readonly Dictionary<string, AddressEntry> seen = new Dictionary<string, AddressEntry>();

        internal RDOSession() { }

        // Outlook's Namespace.MAPIOBJECT is the profile's MAPI session; assigning it logs this session on to that profile
        public object MAPIOBJECT
        {
            get => ns?.MAPIOBJECT;
            set => ns = value as OutlookNameSpace ?? throw new COMException("MAPIOBJECT is not an Outlook MAPI session", unchecked((int)0x80070057));
        }

        internal OutlookNameSpace Ns => ns ?? throw new COMException("RDOSession is not logged on", unchecked((int)0x80040111));

        /// <summary>
        /// This reports the version of this assembly, not that of a Redemption library as the real
        /// property does.
        /// </summary>
        public string Version => typeof(RDOSession).Assembly.GetName().Version.ToString();
        public string ProfileName => Late.Get(Ns, "CurrentProfileName") as string ?? "Outlook";
        public RDOAccounts Accounts => new RDOAccounts(this);
        public RDOStores Stores => new RDOStores(this);
        public RDOAddressBook AddressBook => new RDOAddressBook(this);
        public RDOAddressEntry CurrentUser => Entry(Ns.CurrentUser?.AddressEntry);
        public RDOSelectNamesDialog GetSelectNamesDialog() => new RDOSelectNamesDialog(this);

        public object GetRDOObjectFromOutlookObject(object OutlookObject)
        {
            switch (OutlookObject)
            {
                case MailItem m: return new RDOMail(this, m);
                case AddressEntry e: return Entry(e);
                default: throw new COMException("Unsupported Outlook object", unchecked((int)0x80070057));
            }
        }

        public RDOMail GetMessageFromID(string EntryIDMessage, object EntryIDStore = null, object Flags = null) => new RDOMail(this, (MailItem)Ns.GetItemFromID(EntryIDMessage, EntryIDStore));
        public RDOAddressEntry GetAddressEntryFromID(string EntryID)
        {
            if (!seen.TryGetValue(EntryID ?? "", out var ae))
            {
                var queue = new Queue<AddressEntry>(AddressBook.AllEntries());
                var visited = new HashSet<string>();
                while (ae == null && queue.Count > 0)
                {
                    var e = queue.Dequeue();
                    if (!visited.Add(e.ID)) continue;
                    if (e.ID == EntryID) ae = e;
                    else if (e.Members != null) foreach (var m in Entries(e.Members)) queue.Enqueue(m);
                }
            }
            return Entry(ae) ?? throw new COMException("Address entry not found", unchecked((int)0x8004010F));
        }

        internal RDOAddressEntry Entry(AddressEntry ae)
        {
            if (ae == null) return null;
            if (!string.IsNullOrEmpty(ae.ID)) seen[ae.ID] = ae;
            return new RDOAddressEntry(this, ae);
        }

        internal static IEnumerable<AddressEntry> Entries(AddressEntries entries)
        {
            for (int i = 1; i <= entries.Count; i++) yield return entries[i];
        }

        internal List<Account> OlAccounts()
        {
            var a = Ns.Accounts;
            return Enumerable.Range(1, a.Count).Select(i => a[i]).ToList();
        }

        internal RDOAccount AccountFor(Account a)
        {
            if (a == null) return null;
            int i = OlAccounts().FindIndex(x => ReferenceEquals(x, a) || string.Equals(x.SmtpAddress, a.SmtpAddress, StringComparison.OrdinalIgnoreCase));
            return i < 0 ? null : new RDOAccount(this, OlAccounts()[i], i + 1);
        }
    }

    public interface IRDOAccount
    {
        int ID { get; }
        RDOAddressEntry CurrentUser { get; }
    }

    public class RDOAccount : IRDOAccount, IStandInObject
    {
        readonly RDOSession session;
        internal readonly Account Ol;
        internal RDOAccount(RDOSession session, Account account, int id) { this.session = session; Ol = account; ID = id; }

        public int ID { get; }
        public string Name => Ol.DisplayName;
        public rdoAccountType AccountType
        {
            get
            {
                switch (Ol.AccountType)
                {
                    case OlAccountType.olExchange: return rdoAccountType.atExchange;
                    case OlAccountType.olPop3: return rdoAccountType.atPOP3;
                    case OlAccountType.olImap: return rdoAccountType.atIMAP;
                    case OlAccountType.olHttp: return rdoAccountType.atHTTP;
                    case OlAccountType.olEas: return rdoAccountType.atEAS;
                    default: return rdoAccountType.atOther;
                }
            }
        }
        public string AccountTypeStr => new[] { "Exchange", "POP3", "IMAP", "HTTP", "Exchange ActiveSync", "Other" }[(int)AccountType];
        public bool IsExchange => AccountType == rdoAccountType.atExchange;
        public rdoAccountCategory AccountCategories => rdoAccountCategory.acStore | rdoAccountCategory.acMail | (IsExchange ? rdoAccountCategory.acAddressBook : 0);
        public string Stamp => Ol.UserName + "|" + Ol.SmtpAddress;
        public string SendStamp => Ol.SmtpAddress;
        public RDOAddressEntry CurrentUser => session.Entry(Ol.CurrentUser?.AddressEntry);
    }

    public class RDOAccounts : IStandInObject
    {
        readonly RDOSession session;
        internal RDOAccounts(RDOSession session) { this.session = session; }
        public int Count => session.OlAccounts().Count;

        // 1-based index or account name
        public RDOAccount this[object Index]
        {
            get
            {
                var all = session.OlAccounts();
                int i = Index is string s ? all.FindIndex(a => a.DisplayName == s) : Convert.ToInt32(Index) - 1;
                if (i < 0 || i >= all.Count) throw new COMException("Account not found", unchecked((int)0x8004010F));
                return new RDOAccount(session, all[i], i + 1);
            }
        }

        // mail accounts, the default one (delivering to the profile's default store) first
        public RDOAccountOrderList GetOrder(rdoAccountCategory Category)
        {
            var list = Enumerable.Range(1, Count).Select(i => this[i]).Where(a => (a.AccountCategories & Category) != 0).ToList();
            string def = session.Ns.DefaultStore?.StoreID;
            return new RDOAccountOrderList(list.OrderBy(a => a.Ol.DeliveryStore?.StoreID == def ? 0 : 1).ToList());
        }
    }

    public class RDOAccountOrderList : IStandInObject
    {
        readonly List<RDOAccount> items;
        internal RDOAccountOrderList(List<RDOAccount> items) { this.items = items; }
        public int Count => items.Count;
        public RDOAccount this[object Index] => items[Convert.ToInt32(Index) - 1];
    }

    public class RDOStore : IStandInObject
    {
        readonly RDOSession session;
        readonly Store store;
        internal RDOStore(RDOSession session, Store store) { this.session = session; this.store = store; }
        public string EntryID => store.StoreID;

        public TxStoreKind StoreKind
        {
            get
            {
                switch (store.ExchangeStoreType)
                {
                    case OlExchangeStoreType.olPrimaryExchangeMailbox: return TxStoreKind.skPrimaryExchangeMailbox;
                    case OlExchangeStoreType.olExchangeMailbox:
                    case OlExchangeStoreType.olAdditionalExchangeMailbox: return TxStoreKind.skDelegateExchangeMailbox;
                    case OlExchangeStoreType.olExchangePublicFolder: return TxStoreKind.skPublicFolders;
                    default: return store.IsDataFileStore ? TxStoreKind.skPstUnicode : TxStoreKind.skUnknown;
                }
            }
        }

        // the account delivering to this store; a delegate mailbox belongs to the profile's Exchange account
        public RDOAccount StoreAccount
        {
            get
            {
                var all = session.OlAccounts();
                var a = all.FirstOrDefault(x => x.DeliveryStore?.StoreID == store.StoreID)
                    ?? (StoreKind == TxStoreKind.skDelegateExchangeMailbox ? all.FirstOrDefault(x => x.AccountType == OlAccountType.olExchange) : null);
                return session.AccountFor(a);
            }
        }
    }

    public class RDOExchangeMailboxStore : RDOStore
    {
        readonly Store store;
        internal RDOExchangeMailboxStore(RDOSession session, Store store) : base(session, store) { this.store = store; }
        // the version of the Exchange server holding the mailbox, "major.minor.build.revision"
        public string ServerVersion => (store as OfficeStandIn.OutlookStore)?.ServerVersion;
    }

    public class RDOStores : IStandInObject
    {
        readonly RDOSession session;
        internal RDOStores(RDOSession session) { this.session = session; }
        public int Count => session.Ns.Stores.Count;
        public RDOStore this[object Index]
        {
            get
            {
                var store = session.Ns.Stores[Index];
                return store.ExchangeStoreType == OlExchangeStoreType.olNotExchange ? new RDOStore(session, store) : new RDOExchangeMailboxStore(session, store);
            }
        }
    }

    public interface RDOFolder { string EntryID { get; } RDOFolders Folders { get; } }

    // reads a member of an Outlook stand-in object by its Outlook name, for properties the interop interfaces the project uses do not list
    static class Late
    {
        internal static object Get(object o, string name)
        {
            if (o == null) return null;
            var t = o.GetType();
            var p = t.GetProperty(name) ?? t.GetInterfaces().Select(i => i.GetProperty(name)).FirstOrDefault(x => x != null);
            return p?.GetValue(o);
        }
        internal static string Str(object o, string name) => Get(o, name) as string ?? "";
    }
}
