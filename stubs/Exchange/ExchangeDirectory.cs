// Stands in for the Exchange directory behind EWS and its autodiscover service: reads the Outlook stand-in's global address list and accounts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.Office.Interop.Outlook;
using OfficeStandIn;

namespace Microsoft.Exchange.WebServices.Autodiscover
{
    public static class ExchangeDirectory
    {
        // the Outlook profile whose global address list is the directory; set by the host or test
        public static OutlookNameSpace Session { get; set; }

        // EWS password per directory user (SMTP address, case-insensitive); a user without one cannot sign in with credentials
        public static readonly Dictionary<string, string> Passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static OutlookNameSpace Ns => Session ?? throw new System.Net.WebException("Unable to connect to the remote server (no directory attached).", System.Net.WebExceptionStatus.ConnectFailure);

        // users, mail contacts, distribution lists and dynamic groups
        internal static IEnumerable<OutlookAddressEntry> Gal() => Ns.GlobalAddressList;

        internal static OutlookAddressEntry Find(string smtp) => Gal().FirstOrDefault(e => string.Equals(e.PrimarySmtpAddress, smtp, StringComparison.OrdinalIgnoreCase));

        internal static MailboxType KindOf(OutlookAddressEntry e)
        {
            switch (e.AddressEntryUserType)
            {
                case OlAddressEntryUserType.olExchangeUserAddressEntry: return MailboxType.Mailbox;
                case OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                case OlAddressEntryUserType.olExchangeAgentAddressEntry: return MailboxType.PublicGroup;
                default: return MailboxType.Contact;
            }
        }

        // ambiguous-name resolution looks at the display name, given name, surname and address
        internal static IEnumerable<string> Words(OutlookAddressEntry e) => new[] { e.Name, e.FirstName, e.LastName, e.PrimarySmtpAddress }.Where(w => !string.IsNullOrEmpty(w));

        // contact fields the Outlook stand-in's entry has, read by their Outlook names
        internal static string Detail(OutlookAddressEntry e, string name) => e.GetType().GetProperty(name)?.GetValue(e) as string ?? "";

        internal static bool CheckPassword(string user, string password) =>
            Find(user)?.AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry
            && Passwords.TryGetValue(user, out var p) && p == password;

        // Windows (default) credentials are those of the profile's own user, who must be a directory user
        internal static OutlookAddressEntry ProfileUser() => Find((Ns.CurrentUser?.AddressEntry as OutlookAddressEntry)?.PrimarySmtpAddress);

        // the EWS URL autodiscover hands out: the <EwsUrl> of the matching Outlook account's autodiscover XML, else the mail domain's server
        internal static string EwsUrl(string smtp)
        {
            var accounts = Ns.Accounts;
            for (int i = 1; i <= accounts.Count; i++)
            {
                var a = accounts[i];
                if (!string.Equals(a.SmtpAddress, smtp, StringComparison.OrdinalIgnoreCase)) continue;
                var m = Regex.Match(a.AutoDiscoverXml ?? "", "<EwsUrl>([^<]+)</EwsUrl>");
                if (m.Success) return m.Groups[1].Value.Trim();
            }
            return "https://mail." + smtp.Substring(smtp.IndexOf('@') + 1) + "/EWS/Exchange.asmx";
        }
    }
}
