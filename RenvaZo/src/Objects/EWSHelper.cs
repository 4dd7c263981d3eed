/*
 * Connects to Exchange Web Services, using either the current Windows login or a stored generic
 * Windows credential, and uses that connection to list the members of distribution groups.
 * ValidateExchangeConnection drives sign-in. It picks the on-premises or Office 365 path, prompts
 * for credentials and saves them to the credential vault where needed, and retries when the user
 * asks. Both Init methods replace the one static ExchangeService that ExpandDistributionLists and
 * GetContactDetails read, so a successful validation must come before any expansion. Credential
 * checks, loads, prompts and deletions all use the same vault target, built from a fixed prefix, a
 * hyphen and the account address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using CredentialManagement;
using Microsoft.Exchange.WebServices.Data;
using TracerX;
using Microsoft.Exchange.WebServices.Autodiscover;
using DialogResult = System.Windows.Forms.DialogResult;

namespace RenvaZo.Objects
{
    public static class EWSHelper
    {
        #region Member Variables

        private static readonly Logger Log = Logger.GetLogger("EWSHelper");

        /// <summary>
        /// Prefix of every vault target used here. Changing it makes entries saved under the old
        /// prefix unreachable by these methods.
        /// </summary>
        private const string NAMESPACE = "PrivoRiaOutlookAddIn";
        private const string ewsO365URL = "https://outlook.office365.com/EWS/Exchange.asmx";
        /// <summary>
        /// Shared connection read by the expansion and lookup methods. Each Init call replaces it
        /// with a new instance before autodiscover runs, so a failed Init still leaves a new
        /// service in place, and ExpandDistributionLists relies on its Url check.
        /// </summary>
        private static ExchangeService service;
        /// <summary>
        /// Per-thread set of the group addresses currently being expanded, used to stop cycles in
        /// nested groups. A ThreadStatic field starts null on every thread, which is why
        /// ExpandDistributionLists creates it lazily.
        /// </summary>
        [ThreadStatic]
        private static HashSet<string> expandingGroups;

        public enum AccessTypes { NotSet, Office365, OnPremExchange }

        #endregion

        #region Methods

        /// <summary>
        /// Returns false both when no entry exists under this account's target and when the vault
        /// call throws, so a caller cannot tell the two cases apart.
        /// </summary>
        public static bool DoCredentialsExist(string asUser)
        {
            try
            {
                return new Credential { Target = NAMESPACE + "-" + asUser, Type = CredentialType.Generic }.Exists();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns null only when no service or no autodiscovered Url is set. Otherwise it returns
        /// a list, possibly empty or partial: an exception from the EWS call or from member
        /// processing is logged, and the members gathered so far are returned. Nested groups are
        /// not flattened. Each becomes a single entry, and the recursive call only walks and
        /// cycle-checks it while its list is discarded. With getFullContactDetails, each member
        /// costs an extra directory lookup by display name.
        /// </summary>
        public static List<CMRecipient> ExpandDistributionLists(string dlSMTPAddress, bool getFullContactDetails)
        {
            using (Log.VerboseCall())
            {
                if (service == null)
                {
                    Log.Error("EWS has not been initialized");
                    return null;
                }
                if (service.Url == null)
                {
                    Log.Error("EWS has not been authenticated");
                    return null;
                }


                Log.DebugFormat("Using context {0}", service.Url);
                var ewsMembers = new List<CMRecipient>();
                // The ordinal ignore-case comparer makes addresses that differ only in letter case
                // count as the same group.
                if (expandingGroups == null)
                    expandingGroups = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Cycle guard, traced: group A contains B and B contains A. Expanding A adds A to
                // the set, and recursing into B adds B. B's inner call for A fails this Add and
                // returns an empty list. Because that list is non-null, A is still added to B's
                // discarded list, and the outer call then adds B to A's list.
                if (!expandingGroups.Add(dlSMTPAddress))
                {
                    Log.WarnFormat("Group {0} is already being expanded", dlSMTPAddress);
                    return ewsMembers;
                }
                try
                {
                    // Nested groups are expanded recursively below; a group already being
                    // expanded higher up the chain returns an empty list.
                    var expandGroupResults = service.ExpandGroup(dlSMTPAddress);
                    foreach (var member in expandGroupResults.Members)
                    {
                        // Only PublicGroup members are treated as groups; every other mailbox type
                        // is added as a plain recipient.
                        if (member.MailboxType == MailboxType.PublicGroup)
                        {
                            // Only the null check on the nested list matters. It is null only if
                            // the service checks at the top of the method fail.
                            if (ExpandDistributionLists(member.Address, getFullContactDetails) != null)
                            {
                                CMRecipient dl = null;
                                if (getFullContactDetails)
                                {
                                    // The lookup is by display name. A name that matches no
                                    // mailbox, or several, falls back to the bare name and address
                                    // below.
                                    dl = GetContactDetails(member.Name);
                                    if (dl == null)
                                    {
                                        dl = new CMRecipient(member.Name, CMRecipient.DataTypes.GAL);
                                        dl.EmailAddress = member.Address;
                                    }
                                }
                                else
                                {
                                    dl = new CMRecipient(member.Name, CMRecipient.DataTypes.GAL);
                                    dl.EmailAddress = member.Address;
                                }

                                // Set on every nested group entry, whichever branch built it.
                                dl.DisplayType = CMRecipient.DisplayTypes.DynamicDistributionGroup;
                                ewsMembers.Add(dl);
                            }
                        }
                        else
                        {
                            CMRecipient recipient = null;
                            if (getFullContactDetails)
                            {
                                recipient = GetContactDetails(member.Name);
                                if (recipient == null)
                                {
                                    recipient = new CMRecipient(member.Name, CMRecipient.DataTypes.GAL);
                                    recipient.EmailAddress = member.Address;
                                }
                            }
                            else
                            {
                                recipient = new CMRecipient(member.Name, CMRecipient.DataTypes.GAL);
                                recipient.EmailAddress = member.Address;
                            }

                            ewsMembers.Add(recipient);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    // Removing the address in finally lets the same group be expanded again later,
                    // even after an exception.
                    expandingGroups.Remove(dlSMTPAddress);
                }

                return ewsMembers;
            }
        }

        /// <summary>
        /// Looks the name up in the directory only. It returns null on any exception, when EWS
        /// returns no resolution set, or when no single mailbox matches.
        /// </summary>
        private static CMRecipient GetContactDetails(string name)
        {
            using (Log.VerboseCall())
            {
                // Created before the lookup but returned only when a single mailbox match fills
                // it.
                var ewsMember = new CMRecipient(name, CMRecipient.DataTypes.GAL);
                try
                {
                    Log.VerboseFormat("Resolving {0}", name);
                    NameResolutionCollection nameResolutions = null;
                    // The third argument asks EWS to return contact details, which supply the
                    // Contact fields read below.
                    nameResolutions = service.ResolveName(name, ResolveNameSearchLocation.DirectoryOnly, true);
                    if (nameResolutions == null)
                    {
                        Log.WarnFormat("No results returned for '{0}'", name);
                        return null;
                    }
                    Log.VerboseFormat("Checking {0} names", nameResolutions?.Count);

                    // SingleOrDefault throws when more than one mailbox matches the name; the
                    // catch below then yields null.
                    var entry = nameResolutions.SingleOrDefault(names => names.Mailbox.MailboxType == MailboxType.Mailbox);
                    // Resolutions that are not mailboxes, such as groups, do not count toward the
                    // single match. A name matching one group and one mailbox therefore still
                    // gives the mailbox.
                    if (entry != null)
                    {
                        ewsMember.FirstName = entry.Contact.GivenName;
                        ewsMember.LastName = entry.Contact.Surname;
                        ewsMember.CompanyName = entry.Contact.CompanyName;
                        ewsMember.EmailAddress = entry.Mailbox.Address;
                        ewsMember.Department = entry.Contact.Department;
                        ewsMember.JobTitle = entry.Contact.JobTitle;
                        ewsMember.OfficeLocation = entry.Contact.OfficeLocation;
                    }
                    else
                        return null;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return null;
                }

                return ewsMember;
            }
        }

        /// <summary>
        /// Load fills the credential from the vault entry with this target and returns false when
        /// none exists, giving null; an exception also gives null. ValidateExchangeConnection
        /// treats null after a positive existence check as a reason to prompt again.
        /// </summary>
        public static Credential GetCredentials(string asUser)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    var cred = new Credential { Target = NAMESPACE + "-" + asUser, Type = CredentialType.Generic };
                    if (cred.Load())
                    {
                        return cred;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Makes at most two attempts against a fixed Exchange 2013 SP1 schema version. The first
        /// uses WebCredentials; only if it throws is a second made with a NetworkCredential built
        /// from the same address and password. Autodiscover runs on the address, which also serves
        /// as the login name. If autodiscover completes but leaves Url null, the loop ends with no
        /// retry and the method returns false.
        /// </summary>
        public static bool InitEWSForO365(string email, string password)
        {
            using (Log.VerboseCall())
            {
                var connected = false;
                bool hasFailed = false;

                while (true)
                {
                    try
                    {
                        // A fresh service on each pass, so the second attempt inherits nothing
                        // from the failed first one. The static field is overwritten either way.
                        service = new ExchangeService(ExchangeVersion.Exchange2013_SP1);
                        if (!hasFailed)
                        {
                            service.Credentials = new WebCredentials(email, password);
                        }
                        else
                        {
                            service.Credentials = new NetworkCredential(email, password);
                        }

                        // A redirect during autodiscover is followed only if
                        // RedirectionUrlValidationCallback approves it.
                        service.AutodiscoverUrl(email, RedirectionUrlValidationCallback);
                        if (service.Url != null)
                        {
                            Log.InfoFormat("O365 credentials validated for {0} on {1}", email, service.Url);
                            connected = true;
                        }
                        else
                        {
                            Log.ErrorFormat("Unable to login to Office 365/Exchange Online with user {0}", email);
                        }

                        break;
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorFormat("Error for {0}: {1}", email, ex);
                        if (!hasFailed)
                        {
                            hasFailed = true;
                            Log.Warn("Retrying with Network credentials");
                            // Restarts the loop with hasFailed set. A second exception reaches the
                            // break below and returns false.
                            continue;
                        }

                        break;
                    }
                }

                return connected;
            }
        }

        /// <summary>
        /// Authenticates as the logged-on Windows user rather than with a password. It uses the
        /// schema version recorded on the sender's ExchangeAccount, which must be set;
        /// ValidateExchangeConnection checks this before calling. Any exception is logged and gives
        /// false.
        /// </summary>
        public static bool InitEWSOnPrem(Sender sender)
        {
            using (Log.VerboseCall())
            {
                var connected = false;
                try
                {
                    service = new ExchangeService(sender.ExchangeAccount.ExchangeVersion);
                    // Sends the logged-on Windows identity instead of explicit credentials.
                    service.UseDefaultCredentials = true;
                    service.AutodiscoverUrl(sender.AccountAddress, RedirectionUrlValidationCallback);
                    if (service.Url != null)
                    {
                        Log.InfoFormat("Credentials set for {0} with Exchange version {1}", sender.AccountAddress, sender.ExchangeAccount.ExchangeVersion);
                        connected = true;
                    }
                    else
                    {
                        Log.ErrorFormat("Unable to login with user {0} for Exchange version {1}", sender.AccountAddress, sender.ExchangeAccount.ExchangeVersion);
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorFormat("Exchange version {0}: {1}", sender.ExchangeAccount.ExchangeVersion, ex);
                }

                return connected;
            }
        }

        /// <summary>
        /// Prompts the user for O365 credentials to enable DDG expansion. These will be stored as "Generic" windows credentials, using the SMTP address as the username.
        /// </summary>
        /// <returns>Credential object or null</returns>
        /// <remarks>If a user changes their password, they will have to delete these credentials from the Vault and re-authorized.</remarks>
        public static Credential Login(string asUser, bool refresh = false)
        {
            using (Log.DebugCall())
            {
                Credential cred = null;
                try
                {
                    // A refresh deletes the stored entry before prompting. If the user then
                    // cancels the dialog, no saved credential is left at all.
                    if (refresh)
                    {
                        try
                        {
                            cred = new Credential { Target = NAMESPACE + "-" + asUser, Type = CredentialType.Generic };
                            if (cred.Exists())
                            {
                                cred.Delete();
                                Log.Verbose("Credentials deleted");
                            }
                            else
                            {
                                Log.WarnFormat("Unexpected - can't delete credentials that don't exist! (for user '{0}'", asUser);
                            }
                            // Reset so that a cancelled prompt returns null rather than the
                            // deleted credential object.
                            cred = null;
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }

                    var login = new VistaPrompt();
                    login.GenericCredentials = true;
                    login.Message = "We require your security credentials in order to access the members of any Dynamic Distribution Groups addressed in this email. " +
                                    "These credentials can be removed at any time from Windows Credential Manager (listed as 'PrivoRiaOutlookAddIn-YOUREMAILADDRESS' under Windows Credentials)." + Environment.NewLine +
                                    "NOTE: If your Office 365/Exchange Online password changes you will need to reauthorize your credentials the next time you use this feature.";
                    // Prefills the account address. The user may change it, and the changed name
                    // is what gets saved as the username.
                    login.Username = asUser;
                    login.ShowSaveCheckBox = false;
                    login.Title = "PrivoRia Office 365/Exchange Online Authorization";

                    if (login.ShowDialog() == CredentialManagement.DialogResult.OK)
                    {
                        // The target stays keyed on asUser, not on the entered name, so later
                        // lookups by account address find this entry.
                        cred = new Credential(login.Username, login.Password, NAMESPACE + "-" + asUser, CredentialType.Generic);
                        // LocalComputer persistence keeps the entry on this machine across logon
                        // sessions.
                        cred.PersistanceType = PersistanceType.LocalComputer;
                        cred.Save();
                        Log.InfoFormat("Credentials saved for '{0}'", login.Username);
                    }
                    else
                        Log.Warn("Credentials not saved");

                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                finally
                {
                    // Restores the default cursor however the method exits.
                    Cursor.Current = Cursors.Default;
                }

                return cred;
            }

        }

        /// <summary>
        /// Added per https://code.msdn.microsoft.com/Validating-the-URL-in-21e210fd
        /// </summary>
        /// <param name="redirectionUrl"></param>
        /// <returns></returns>
        private static bool RedirectionUrlValidationCallback(string redirectionUrl)
        {
            bool result = false;

            // The Uri constructor throws on a string that is not an absolute URI. Scheme comes
            // back in lower case, so an upper-case HTTPS redirect also passes the check below.
            Uri redirectionUri = new Uri(redirectionUrl);

            // Validate the contents of the redirection URL. In this simple validation
            // callback, the redirection URL is considered valid if it is using HTTPS 
            // to encrypt the authentication credentials. 
            if (redirectionUri.Scheme == "https")
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Need to call EWS to validate user creds 
        /// </summary>
        /// <returns></returns>
        public static bool ValidateExchangeConnection(Sender account, bool useADLogin)
        {
            using (Log.VerboseCall())
            {
                // Set only at the end of the Office 365 path. The on-premises path and the early
                // exits return directly, and any exception leaves it false.
                bool success = false;

                try
                {
                    if (account == null)
                    {
                        Log.Error("account is null!");
                        return false;
                    }
                    Log.InfoFormat("Validating account '{0}' (IsExchange: {1}; IsO36: {2}; IsLoggedIn: {3}; IsDefault: {4}; Use Windows Auth: {5})", account.AccountAddress, account.IsExchangeAccount, account.IsO365Account, account.IsLoggedIn, account.IsDefaultSendingAccount, useADLogin);

                    if (!account.IsExchangeAccount)
                    {
                        // shouldn't get called if the sending account isn't Exchange...
                        MessageBox.Show("An unexpected error occurred. Please contact technical support.", "Invalid Exchange Account", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        Log.Error("Not Exchange!");
                        return false;
                    }

                    // A sender already validated in this session skips all prompts; both success
                    // paths set this flag.
                    if (account.IsLoggedIn)
                        return true;

                    //////////////////////////////////////
                    // Option 1: on-prem Exchange account
                    //////////////////////////////////////
                    if (!account.IsO365Account || useADLogin)
                    {
                        // Windows authentication is used for any account that is not Office 365,
                        // and also for Office 365 when useADLogin is set. This path needs the
                        // sender's ExchangeAccount for its schema version.
                        if (account.ExchangeAccount != null)
                        {
                            Log.InfoFormat("Validating on-prem EWS connection for mailbox '{0}'", account.AccountAddress);
                            MessageBox.Show("Please wait while we validate your Exchange credentials; this may take up to 30 seconds.", "Authenticating", MessageBoxButtons.OK);
                            // Loops until autodiscover succeeds or the user picks anything other
                            // than Retry; there is no limit on attempts.
                            while (true)
                            {
                                // The wait cursor covers only the blocking autodiscover call and
                                // is reset before any dialog appears.
                                Cursor.Current = Cursors.WaitCursor;
                                var isConnected = InitEWSOnPrem(account);
                                Cursor.Current = Cursors.Default;
                                if (isConnected)
                                    break;

                                Log.Warn("On-prem auth failure");
                                if (MessageBox.Show(null, "Authentication with Exchange failed. Please ensure there is network connectivity and that you are logged into Windows with an account that has permissions on the '" + account.AccountAddress +
                                                "' mailbox. Would you like to retry?", "Authentication Error", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning) != DialogResult.Retry)
                                {
                                    Log.Warn("On-prem auth cancellled");
                                    return false;
                                }
                                Log.Debug("Retrying on-prem auth");
                            }

                            account.IsLoggedIn = true;
                            MessageBox.Show("Your credentials have been validated!", "Authentication Complete", MessageBoxButtons.OK);
                            Log.Info("Credentials validated");
                            return true;
                        }
                        else
                        {
                            Log.Error("Unexpected - null ExchangeAccount property value");
                            return false;
                        }
                    }

                    //////////////////////////////////////
                    // Option 2: Office 365 Exchange Online
                    //////////////////////////////////////
                    Credential credentials = null;
                    // The stored vault entry is used first. A prompt is shown only when no entry
                    // exists or it cannot be loaded.
                    if (DoCredentialsExist(account.AccountAddress))
                    {
                        credentials = GetCredentials(account.AccountAddress);
                        if (credentials == null)
                        {
                            Log.Error("Unexpected - no credentials returned. Forcing new login");
                            credentials = Login(account.AccountAddress);
                        }
                    }
                    else
                        credentials = Login(account.AccountAddress);

                    // if no login, we can't go further
                    if (credentials == null)
                    {
                        Log.Warn("No credentials loaded or created");
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show(null, "Without your credentials, support for Dynamic Distribution Groups will be disabled for the current sending acount in this session.", "Invalid Credentials", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }

                    // Each pass shows a notice, then tries the current password. Retry reuses it,
                    // Ignore replaces it through a refreshed prompt, and Abort or any other result
                    // returns false.
                    while (true)
                    {
                        Cursor.Current = Cursors.Default;
                        MessageBox.Show("Please wait while we validate your Office 365/Exchange Online credentials; this may take up to 30 seconds.", "Authenticating", MessageBoxButtons.OK);
                        // The login name passed on is the account address, not the username stored
                        // in the credential, so only the stored password is used.
                        Cursor.Current = Cursors.WaitCursor;

                        // validate the credentials with connection to EWS (if offline, we'll fail and allow retry)
                        if (InitEWSForO365(account.AccountAddress, credentials.Password))
                            break;

                        Log.Warn("Not logged in");
                        Cursor.Current = Cursors.Default;
                        switch (MessageBox.Show(null, "Authentication failed. Please ensure there is network connectivity and click Retry to try again. " +
                                                 "If you need to update your password, click Ignore and you can re-enter your credentials. Otherwise, click Abort to disable " +
                                                 "support for Dynamic Distribution Groups in this session.", "Authentication Error", MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Warning))
                        {
                            case DialogResult.Abort:
                                Log.Debug("Aborted");
                                return false;
                            case DialogResult.Retry:
                                Log.Debug("Retrying");
                                continue;
                            case DialogResult.Ignore:
                                Log.Debug("Refreshing credentials");
                                // Deletes the saved entry and prompts again; a cancelled prompt
                                // returns null.
                                credentials = Login(account.AccountAddress, true);
                                // This break exits only the switch. Control falls through to the
                                // cancellation message after the switch, which returns false.
                                if (credentials == null)
                                    break;   // password retry cancelled by the user

                                Log.Debug("Retrying");
                                continue;
                            default:
                                Log.Warn("Unexpected dialog result");
                                return false;
                        }

                        // only reach here if the credential refresh is cancelled
                        Cursor.Current = Cursors.Default;
                        Log.Warn("No credentials created");
                        MessageBox.Show(null, "Without your credentials, support for Dynamic Distribution Groups will be disabled for the current sending acount in this session.", "Invalid Credentials", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return false;
                    }
                    Log.Info("Credentials validated");

                    // Marks the sender so that later calls return at the IsLoggedIn check without
                    // prompting.
                    account.IsLoggedIn = true;
                    success = true;
                    MessageBox.Show("Your credentials have been validated!", "Authentication Complete", MessageBoxButtons.OK);
                }
                catch (Exception ex)
                {
                    // An exception from any step, dialogs included, ends with success still false.
                    Log.Error(ex);
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
                return success;
            }
        }


        #endregion
    }
}
