// Stands in for Microsoft.Exchange.WebServices (EWS Managed API): ExchangeService answers autodiscover, ExpandGroup and ResolveName from the Outlook stand-in's directory (its global address list).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using OfficeStandIn;
using Microsoft.Exchange.WebServices.Autodiscover;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1, Exchange2010, Exchange2010_SP1, Exchange2010_SP2, Exchange2013, Exchange2013_SP1 }
    public enum MailboxType { Mailbox, PublicGroup, Contact }
    public enum ResolveNameSearchLocation { DirectoryOnly }
    public delegate bool AutodiscoverRedirectionUrlValidationCallback(string redirectionUrl);

    public abstract class ExchangeCredentials
    {
        internal NetworkCredential Network;
        public static implicit operator ExchangeCredentials(NetworkCredential credentials) => new WebCredentials(credentials.UserName, credentials.Password);
    }

    public sealed class WebCredentials : ExchangeCredentials
    {
        public WebCredentials(string username, string password) { Network = new NetworkCredential(username, password); }
    }

    public sealed class EmailAddress
    {
        public EmailAddress(string name, string address, MailboxType type) { Name = name; Address = address; MailboxType = type; }
        public string Name { get; }
        public string Address { get; }
        public MailboxType MailboxType { get; }
    }

    public sealed class Contact
    {
        internal Contact(OutlookAddressEntry u)
        {
            GivenName = u.FirstName; Surname = u.LastName; CompanyName = ExchangeDirectory.Detail(u, "CompanyName");
            Department = ExchangeDirectory.Detail(u, "Department"); JobTitle = ExchangeDirectory.Detail(u, "JobTitle"); OfficeLocation = ExchangeDirectory.Detail(u, "OfficeLocation");
        }
        public string GivenName { get; }
        public string Surname { get; }
        public string CompanyName { get; }
        public string Department { get; }
        public string JobTitle { get; }
        public string OfficeLocation { get; }
    }

    public sealed class ExpandGroupResults
    {
        internal ExpandGroupResults(IEnumerable<EmailAddress> members) { Members = new Collection<EmailAddress>(members.ToList()); }
        public Collection<EmailAddress> Members { get; }
    }

    public sealed class NameResolution
    {
        internal NameResolution(EmailAddress mailbox, Contact contact) { Mailbox = mailbox; Contact = contact; }
        public EmailAddress Mailbox { get; }
        public Contact Contact { get; }
    }

    public sealed class NameResolutionCollection : IEnumerable<NameResolution>
    {
        readonly List<NameResolution> items;
        internal NameResolutionCollection(List<NameResolution> items) { this.items = items; }
        public int Count => items.Count;
        public NameResolution this[int index] => items[index];
        public IEnumerator<NameResolution> GetEnumerator() => items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion) { RequestedServerVersion = requestedServerVersion; }
        public ExchangeVersion RequestedServerVersion { get; }
        /// <summary>
        /// Credentials and UseDefaultCredentials are independent here, and Authenticate uses
        /// Credentials whenever it is set. In the EWS Managed API, setting Credentials turns
        /// UseDefaultCredentials off, and setting UseDefaultCredentials to true clears Credentials.
        /// </summary>
        public ExchangeCredentials Credentials { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public Uri Url { get; set; }

        /// <summary>
        /// The address is looked up in the directory instead of queried over the network. The
        /// redirection callback is asked only when the EWS URL points at Exchange Online, whereas
        /// the EWS Managed API calls it for any redirection the autodiscover service returns.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, AutodiscoverRedirectionUrlValidationCallback validateRedirectionUrlCallback)
        {
            var user = ExchangeDirectory.Find(emailAddress);
            if (user == null || ExchangeDirectory.KindOf(user) != MailboxType.Mailbox)
                throw new InvalidOperationException("The Autodiscover service couldn't be located.");
            Authenticate();
            string ews = ExchangeDirectory.EwsUrl(emailAddress);
            // Exchange Online answers autodiscover through a redirection the caller has to accept
            if (ews.StartsWith("https://outlook.office365.com", StringComparison.OrdinalIgnoreCase)
                && (validateRedirectionUrlCallback == null || !validateRedirectionUrlCallback("https://autodiscover-s.outlook.com/autodiscover/autodiscover.xml")))
                throw new InvalidOperationException("Autodiscover blocked a potentially insecure redirection to https://autodiscover-s.outlook.com/autodiscover/autodiscover.xml.");
            Url = new Uri(ews);
        }

        /// <summary>
        /// ExpandGroup and ResolveName never read Url here, so they answer even before
        /// AutodiscoverUrl runs or Url is set. The EWS Managed API needs Url set and throws a
        /// ServiceLocalException without it.
        /// </summary>
        public ExpandGroupResults ExpandGroup(string emailAddress)
        {
            Authenticate();
            var group = ExchangeDirectory.Find(emailAddress);
            if (group == null || ExchangeDirectory.KindOf(group) != MailboxType.PublicGroup)
                throw new InvalidOperationException("No results were found.");
            return new ExpandGroupResults(group.MemberEntries.Select(m => new EmailAddress(m.Name, m.PrimarySmtpAddress, ExchangeDirectory.KindOf(m))));
        }

        public NameResolutionCollection ResolveName(string nameToResolve, ResolveNameSearchLocation searchScope, bool returnContactDetails)
        {
            Authenticate();
            var gal = ExchangeDirectory.Gal().ToList();
            var exact = gal.Where(e => Is(e.Name, nameToResolve) || Is(e.PrimarySmtpAddress, nameToResolve)).ToList();
            var hits = exact.Count > 0 ? exact : gal.Where(e => ExchangeDirectory.Words(e).Any(w => w.StartsWith(nameToResolve, StringComparison.OrdinalIgnoreCase))).ToList();
            return new NameResolutionCollection(hits.Select(e => new NameResolution(new EmailAddress(e.Name, e.PrimarySmtpAddress, ExchangeDirectory.KindOf(e)),
                returnContactDetails && ExchangeDirectory.KindOf(e) != MailboxType.PublicGroup ? new Contact(e) : null)).ToList());
        }

        static bool Is(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        // the directory's users sign in with their SMTP address and the password set in ExchangeDirectory.Passwords;
        // default (Windows) credentials stand for the profile's own logged-on user
        void Authenticate()
        {
            var nc = Credentials?.Network;
            bool ok = nc != null ? ExchangeDirectory.CheckPassword(nc.UserName, nc.Password)
                : UseDefaultCredentials && ExchangeDirectory.ProfileUser() != null;
            if (!ok) throw new WebException("The request failed. The remote server returned an error: (401) Unauthorized.", WebExceptionStatus.ProtocolError);
        }
    }
}
