using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.Office.Interop.Outlook;
using TorneLin;
using PrivoRia.Helpers;
using Microsoft.Office.Interop.Word;

using Ionic.Zip;
using System.Diagnostics;

using Redemption;
using RenvaZo.Objects;
using RenvaZo;

using PrivoRia.Forms;
using Brushes = System.Drawing.Brushes;
using Font = System.Drawing.Font;
using System.Reflection;
using System.Runtime.InteropServices;
using Exception = System.Exception;
using System.Xml.Linq;
using Newtonsoft.Json;
using PrivoRia.Objects;
using System.Text.RegularExpressions;

namespace PrivoRia
{
    internal static partial class OutlookUtility
    {
        /// <summary>
        /// One logger shared by every method in the class; nearly every method wraps its body in a
        /// using block over Log.VerboseCall or Log.DebugCall, so the logged call scope closes when
        /// the method exits by any path.
        /// </summary>
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.OutlookUtility");

        /// <summary>
        /// Internal constants, so any code in the assembly can refer to these names instead of
        /// repeating the string literals.
        /// </summary>
        internal const string cmrecurrencedata = "CMRecurrenceData";
        internal const string cmsyncflag = "CMSyncToSF";
        internal const string cmsynchedflag = "CMSynchedToSF";
        internal const string cmsynctypeflag = "CMSynchType";
        internal const string cmsyncdateflag = "CMSynchDate";
        internal const string cmsyncobjectsflag = "CMSObjects";
        internal const string cmsyncjsondata = "CMSynchJSONData";

        /// <summary>
        /// Builds a list of Outbox entry IDs, one per store that has an Outbox, by walking
        /// Session.Stores. The attribute lets the SEHException catch below receive corrupted-state
        /// exceptions that the runtime would otherwise not hand to managed catch blocks. Whatever
        /// was collected before an error is still returned, so a failure on a later store leaves
        /// the earlier entries in the result.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static List<string> GetOutboxFolders()
        {
            using (Log.DebugCall())
            {

                // Major versions below 12 are rejected after a message box by throwing. This is
                // the only path in the method that throws, so callers must be ready for it even
                // though every other failure is swallowed.
                if (AddinModule.CurrentInstance.HostMajorVersion < 12)
                {
                    Log.FatalFormat("Non-supported Outlook version");
                    MessageBox.Show("Non-supported Outlook version", AddinModule.CurrentInstance.AddinName);
                    throw new Exception("Non-supported Outlook version");
                }
                // Property tag URL read through the store's PropertyAccessor, used only in the
                // version-12 branch where the store is not asked for its default folder.
                string pr_outbox = "http://schemas.microsoft.com/mapi/proptag/0x35E20102";
                List<string> outboxEntryIds = new List<string>();
                NameSpace olNameSpace = null;
                Stores olStores = null;
                Store olStore = null; 
                MAPIFolder olMapiFolder = null;
                // Placeholder text so the fatal-error message still has a store name when the
                // failure happens before the first store's DisplayName is read.
                string storeName = "(not initialized yet; probably by an error)";
                try
                {
                    olNameSpace = AddinModule.CurrentInstance.OutlookApp.Session;
                    olStores = olNameSpace.Stores;
                    // Outlook collections are 1-based, so the loop runs from 1 to Count inclusive.
                    for (int i = 1; i <= olStores.Count; i++)
                    {
                        olStore = olStores[i];
                        storeName = olStore.DisplayName;
                        // Above version 12, public-folder stores are skipped and every other store
                        // is asked for its default Outbox. GetDefaultFolder is called through
                        // reflection instead of directly, and any failure, such as a store with no
                        // Outbox, only leaves olMapiFolder null so the store adds nothing.
                        if (AddinModule.CurrentInstance.HostMajorVersion > 12)
                        {
                            if (olStore.ExchangeStoreType != OlExchangeStoreType.olExchangePublicFolder)
                            {
                                try
                                {
                                    olMapiFolder = (MAPIFolder)olStore.GetType()
                               .InvokeMember("GetDefaultFolder", System.Reflection.BindingFlags.InvokeMethod, null, olStore, new object[] { OlDefaultFolders.olFolderOutbox });
                                }
                                catch
                                {
                                    olMapiFolder = null;
                                }
                            }
                        }
                        else if (AddinModule.CurrentInstance.HostMajorVersion == 12)
                        {
                            // Version 12 path: the Outbox entry ID is read as a binary store
                            // property. A store without it throws, and the catch leaves obOutbox
                            // null.
                            PropertyAccessor pa = olStore.PropertyAccessor;
                            object obOutbox = null;
                            try
                            {
                                obOutbox = pa.GetProperty(pr_outbox);
                            }
                            catch (Exception)
                            {
                                //the store has no outbox; ignore
                            }
                            // With no property value, the store is skipped at this point and
                            // nothing is added for it.
                            if (obOutbox == null)
                                continue;
                            // BinaryToString turns the binary ID into a hex string, the same
                            // string form that MAPIFolder.EntryID returns in the other branch, so
                            // IsOutbox can compare both kinds with one list.
                            string outboxEntryId = pa.BinaryToString(obOutbox);
                            outboxEntryIds.Add(outboxEntryId);
                        }

                        // The folder's EntryID is copied out before the folder is released.
                        // Setting the variable to null afterwards stops the finally block from
                        // releasing the same object a second time.
                        if (olMapiFolder != null)
                        {
                            outboxEntryIds.Add(olMapiFolder.EntryID);
                            Marshal.ReleaseComObject(olMapiFolder);
                            olMapiFolder = null;
                        }

                        // Each store is released and nulled inside the loop so only the current
                        // iteration's store can still be pending when the finally block runs.
                        if (olStore != null)
                            Marshal.ReleaseComObject(olStore);
                        olStore = null;
                    }
                }
                catch (System.Runtime.InteropServices.SEHException exptn)
                {
                    // CanResume decides how serious the failure is: when it returns true the
                    // exception is only logged; otherwise it is logged as fatal and the user is
                    // told that Outlook will close, and the method still returns the partial list.
                    if (exptn.CanResume())
                    {
                        Log.ErrorFormat("A SEHException: {0}", exptn.ToString());
                    }
                    else
                    {
                        Log.FatalFormat("({0}): A SEHException: {1}", storeName, exptn.ToString());
                        //Outlook will close now.
                        MessageBox.Show($"A fatal error occured while accessing the Outbox folder on the Outlook store named {storeName}. The error indicate a corrupted process state and it cannot be handled correctly. Outlook won't continue; it will close. Contact a technical specialist. The following error details are written to the log: {exptn.ToString()}",
                            AddinModule.CurrentInstance.AddinName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (Exception exc)
                {
                    // Any other exception is logged, and the entry IDs gathered so far are
                    // returned.
                    Log.ErrorFormat("{0}", exc);
                }
                finally
                {
                    // Releases only what is still held, meaning objects left over when the loop
                    // was interrupted, plus the Stores collection and the NameSpace.
                    if (olMapiFolder != null) Marshal.ReleaseComObject(olMapiFolder);
                    if (olStore != null) Marshal.ReleaseComObject(olStore);
                    if (olStores != null) Marshal.ReleaseComObject(olStores);
                    if (olNameSpace != null) Marshal.ReleaseComObject(olNameSpace);
                }
                Log.VerboseFormat("result.Count={0}", outboxEntryIds.Count);
                return outboxEntryIds;
            }
        }
        /// <summary>
        /// Checks the folder's EntryID against the entry-ID list cached on the add-in instance.
        /// List.Contains compares the strings exactly and case-sensitively.
        /// </summary>
        public static bool IsOutbox(MAPIFolder folder)
        {
            return AddinModule.CurrentInstance.outboxEntryIds.Contains(folder.EntryID);
        }
        /// <summary>
        /// Same check for the explorer's current folder. The folder reference is released here
        /// because this overload is the one that obtained it.
        /// </summary>
        public static bool IsOutbox(Microsoft.Office.Interop.Outlook._Explorer explorer)
        {
            Microsoft.Office.Interop.Outlook.MAPIFolder folder = explorer.CurrentFolder;
            var isOutbox = IsOutbox(folder);
            
            Marshal.ReleaseComObject(folder);

            return isOutbox;
        }
        /// <summary>
        /// Adds a category to the session's master category list. Returns true only when a new
        /// category was actually added, and false when it already exists, when the list is null, or
        /// on any error.
        /// </summary>
        internal static bool AddOutlookCategory(string categoryName, OlCategoryColor color)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // A non-null lookup by name means the category already exists, so nothing is
                    // added and false is returned.
                    var existingCategory = AddinModule.CurrentInstance.OutlookApp.Session.Categories[categoryName];
                    if (existingCategory != null)
                    {
                        return false;
                    }

                    var categories = AddinModule.CurrentInstance.OutlookApp.Session.Categories;
                    if (categories == null)
                    {
                        Log.Error("Session.Categories is null. Cannot add new category.");
                        return false;
                    }

                    // Success is judged only by Add returning an object; a null result falls
                    // through to the error log and false.
                    if (categories.Add(categoryName, color) != null)
                    {
                        return true;
                    }

                    Log.Error("Failed to add new category to existing categories list.");
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }

                return false;
            }
        }

        /// <summary>
        /// Returns true when every parsed To address has exactly the reference domain as its host
        /// and every parsed CC address does too. BCC recipients are not examined. An empty CC list
        /// counts as internal.
        /// </summary>
        internal static bool AreRecipientsInternalOnly(MailItem mailItem)
        {
            using (Log.VerboseCall())
            {
                List<string> emails = null;

                emails = GetEmailAddressesListByType(mailItem, OlMailRecipientType.olTo);

                string domainToMatch = "";

                // The reference domain comes from the test-domain setting when feature testing is
                // on and a test domain is set; otherwise it is the host part of the configured
                // account address.
                if (AddinModule.CurrentInstance.Settings.EnableCustomFeatureTesting &&
                    !string.IsNullOrEmpty(AddinModule.CurrentInstance.Settings.CustomFeatureTestDomain))
                {
                    domainToMatch = AddinModule.CurrentInstance.Settings.CustomFeatureTestDomain;
                }
                else
                {
                    // No try block here, so a configured address that MailAddress cannot parse
                    // throws out of this method to the caller.
                    var primaryEmailAddrObj = new System.Net.Mail.MailAddress(AddinModule.CurrentInstance.Settings.EmailAddress);
                    domainToMatch = primaryEmailAddrObj.Host;
                }

                Log.DebugFormat("Matching {1} emails for domain {0}", domainToMatch, emails.Count);

                // Uses the exact-host check: a To address at sub.example.com does not match
                // example.com, so that recipient makes the mail not internal-only.
                if (!DoAllEmailsInEmailAddressListMatchADomain(emails, domainToMatch))
                {
                    return false;
                }

                Log.Verbose("No exclusions in To recipients");
                emails = null;

                // Only reached when all To addresses matched; a null or empty CC list therefore
                // means every recipient is internal.
                emails = GetEmailAddressesListByType(mailItem, OlMailRecipientType.olCC);
                if (emails == null || emails.Count == 0)
                    return true;

                return DoAllEmailsInEmailAddressListMatchADomain(emails, domainToMatch);
            }
        }

        /// <summary>
        /// Returns true as soon as a parsed To or CC address has a host that does not contain the
        /// reference domain. BCC recipients are ignored, and parse failures or null lists lead to
        /// false.
        /// </summary>
        internal static bool AreThereAnyExternalRecipients(MailItem mailItem)
        {
            using (Log.VerboseCall())
            {
                List<string> emails = null;

                emails = GetEmailAddressesListByType(mailItem, OlMailRecipientType.olTo);

                // GetEmailAddressesListByType returns null only after an internal exception; that
                // case is reported as having no external recipients.
                if (emails == null)
                {
                    Log.Error("No TO emails returned");
                    return false;
                }

                string domainToMatch = "";
                if (AddinModule.CurrentInstance.Settings.EnableCustomFeatureTesting &&
                    !string.IsNullOrEmpty(AddinModule.CurrentInstance.Settings.CustomFeatureTestDomain))
                {
                    domainToMatch = AddinModule.CurrentInstance.Settings.CustomFeatureTestDomain;
                }
                else
                {
                    // Unlike AreRecipientsInternalOnly, a parse failure here is caught and leaves
                    // domainToMatch empty. Every host contains the empty string, so in that case
                    // no recipient is ever found to be external.
                    try
                    {
                        var primaryEmailAddrObj = new System.Net.Mail.MailAddress(AddinModule.CurrentInstance.Settings.EmailAddress);
                        domainToMatch = primaryEmailAddrObj.Host;
                    }
                    catch (Exception exc)
                    {
                        Log.Error(exc);
                    }
                }

                Log.DebugFormat("Matching {1} emails for domain {0}", domainToMatch, emails.Count);


                // DoesEmailAddressListNotContainADomain returns false when some host lacks the
                // domain, so a false result here means an external recipient was found. The check
                // is a substring test: mail.example.com counts as internal for example.com.
                if (!DoesEmailAddressListNotContainADomain(emails, domainToMatch))
                {
                    Log.Verbose("External recipient found");
                    return true;
                }
                Log.Verbose("All To recipients are internal");
                emails = null;

                // To recipients were all internal; a null or empty CC list ends the check with
                // false.
                emails = GetEmailAddressesListByType(mailItem, OlMailRecipientType.olCC);
                if (emails == null || emails.Count == 0)
                {
                    Log.Verbose("No CC emails to match");
                    return false;
                }

                if (!DoesEmailAddressListNotContainADomain(emails, domainToMatch))
                {
                    Log.Verbose("External recipient found in CC addresses");
                    return true;
                }

                Log.Verbose("Returning false");
                return false;
            }
        }

        /// <summary>
        /// Appends categoryName to the item's comma-separated Categories string and saves the item
        /// only when that string changed. Returns true when a save happened, and false when nothing
        /// changed or on error.
        /// </summary>
        internal static bool AssignCategoryToMailItem(MailItem mailItem, string categoryName)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    bool saveChanges = false;
                    var strCategories = mailItem.Categories;

                    if (string.IsNullOrEmpty(strCategories))
                    {
                        mailItem.Categories = categoryName;
                        saveChanges = true;
                    }
                    else if (!mailItem.Categories.Contains(categoryName))
                    {
                        // The presence test is a substring match on the whole string, so with
                        // existing categories Tracked Old, adding Tracked is skipped. New names
                        // are joined with a comma and a space, so A becomes A, B.
                        mailItem.Categories = strCategories + ", " + categoryName;
                        saveChanges = true;
                    }

                    // Save runs only on change, so calling this again with a category already
                    // present does not save the item.
                    if (saveChanges)
                        mailItem.Save();

                    return saveChanges;
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true when the host of every parsable, non-empty address equals domainToMatch
        /// exactly; the comparison is ordinal and case-sensitive. An empty list returns true, and a
        /// null list throws inside the try and returns false.
        /// </summary>
        internal static bool DoAllEmailsInEmailAddressListMatchADomain(List<string> emails, string domainToMatch)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    int count = 0;
                    foreach (string email in emails)
                    {
                        count++;
                        Log.Verbose(string.Format("Email {0}: {1}", count, email));

                        // Null or empty entries are skipped, and addresses that fail to parse are
                        // logged and skipped, so neither can make the result false.
                        if (!string.IsNullOrEmpty(email))
                        {
                            System.Net.Mail.MailAddress addr = null;
                            try
                            {
                                addr = new System.Net.Mail.MailAddress(email);
                            }
                            catch (Exception exc)
                            {
                                Log.Error(string.Format("Error parsing email {0}: {1}", email, exc));
                                continue;
                            }

                            // The first mismatching host ends the scan with false.
                            if (addr.Host != domainToMatch)
                            {
                                return false;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Reached for a null list or any unexpected error; the result is false, the
                    // same as a domain mismatch.
                    Log.Error(exc);
                    return false;
                }

                return true;
            }
        }
        /// <summary>
        /// Returns false when any parsable, non-empty address has a host that does not contain
        /// domainToMatch as a substring, and true otherwise. An empty list returns true, and a null
        /// list returns false through the catch.
        /// </summary>
        internal static bool DoesEmailAddressListContainDomain(List<string> emails, string domainToMatch)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    int count = 0;
                    foreach (string email in emails)
                    {
                        count++;
                        Log.Verbose(string.Format("Email {0}: {1}", count, email));
                        if (!string.IsNullOrEmpty(email))
                        {
                            System.Net.Mail.MailAddress addr = null;
                            try
                            {
                                addr = new System.Net.Mail.MailAddress(email);
                            }
                            catch (Exception exc)
                            {
                                Log.Error(string.Format("Error parsing email {0}: {1}", email, exc));
                                continue;
                            }
                            // Substring test: host mail.example.com contains example.com, and so
                            // does notexample.com.
                            if (!(addr.Host.Contains(domainToMatch)))
                            {
                                return false;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Same rule as DoesEmailAddressListContainDomain with extra logging: true when every
        /// parsable host contains domainToMatch, and false as soon as one does not.
        /// AreThereAnyExternalRecipients relies on a false result to mean an external address
        /// exists.
        /// </summary>
        internal static bool DoesEmailAddressListNotContainADomain(List<string> emails, string domainToMatch)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    int count = 0;
                    foreach (string email in emails)
                    {
                        count++;
                        Log.Verbose(string.Format("Email {0}: {1}", count, email));
                        if (!string.IsNullOrEmpty(email))
                        {
                            System.Net.Mail.MailAddress addr = null;
                            try
                            {
                                addr = new System.Net.Mail.MailAddress(email);
                            }
                            catch (Exception exc)
                            {
                                Log.Error(string.Format("Error parsing email {0}: {1}", email, exc));
                                continue;
                            }

                            // The first host without the substring ends the scan with false; later
                            // addresses are not checked.
                            if (!(addr.Host.Contains(domainToMatch)))
                            {
                                Log.Verbose("'" + addr.Host + "' does not contain " + domainToMatch + "; returning false");
                                return false;
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return false;
                }

                Log.Verbose("Returning true");
                return true;
            }
        }

        /// <summary>
        /// Reads HTMLBody and writes the same value back. Any refresh of the recipient fields comes
        /// from Outlook's own handling of that write. Errors are logged and ignored.
        /// </summary>
        internal static void ForceUpdateOfToField(MailItem mailItem)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    var tmp = mailItem.HTMLBody;
                    mailItem.HTMLBody = tmp;

                    Log.Verbose("To field updated by force!");
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }
            }
        }

        /// <summary>
        /// Reads the spelling value Check from the current user's registry under the running
        /// Outlook version. Returns true when the key or the value is missing or the value is
        /// non-zero, and false when it is zero or when reading fails.
        /// </summary>
        internal static bool GetCheckSpellingAsYouTypeOption()
        {
            bool checkVal = false;

            using (Log.VerboseCall())
            {
                try
                {
                    string valueName = "Check";
                    // The first four characters of the version string form the key segment;
                    // Version 16.0.1234.1000 gives 16.0, so the path becomes
                    // Software\Microsoft\Office\16.0\Outlook\Options\Spelling.
                    string keyVer = AddinModule.CurrentInstance.OutlookApp.Version.Substring(0, 4);
                    string keyPath = @"Software\Microsoft\Office\" + keyVer + @"\Outlook\Options\Spelling";
                    
                    // The key is opened with write access, although only GetValue is called on it.
                    RegistryKey subKey = Registry.CurrentUser.OpenSubKey(keyPath, true);

                    object keyValue = null;

                    if (subKey == null)
                        checkVal = true;
                    else
                    {
                        keyValue = subKey.GetValue(valueName);
                        // The value goes through ToString and int.Parse, so a DWORD of 0 gives
                        // false and 1 gives true. A value that does not parse as an integer throws
                        // into the catch below.
                        if (keyValue == null || int.Parse(keyValue.ToString()) != 0)
                        {
                            checkVal = true;
                        }
                        else
                        {
                            subKey.Close();
                            checkVal = false;
                        }
                    }

                    if (subKey == null)
                        Log.Verbose("Registry key 'HKEY_CURRENT_USER\\Software\\Microsoft\\Office\\X.0\\Outlook\\Options\\Spelling' does not exist. No error raised.");
                }
                catch (Exception exc)
                {
                    // checkVal starts as false, so a registry or parse error yields false, unlike
                    // a missing key, which yields true.
                    Log.Error(exc);
                }
            }
            return checkVal;
        }

        /// <summary>
        /// Finds the recipient on the mail item whose display name matches recipientEmail and
        /// builds a CMEmailAddress for it. Despite the parameter name, the comparison is against
        /// names: distribution list name, Exchange user name or Recipient.Name, all
        /// case-insensitive. Returns the first match that has an address, or null.
        /// </summary>
        internal static CMEmailAddress GetCMEmailAddressByAddress(Microsoft.Office.Interop.Outlook.MailItem mailItem, string recipientEmail)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    CMEmailAddress cmEmail = null;
                    if (mailItem == null)
                    {
                        Log.Error("Unexpected - null MailItem; returning null");
                        return cmEmail;
                    }

                    // Trimming matters because GetNewRecipientFromCollection returns pieces split
                    // on semicolons, which can keep a leading space, such as " Bob".
                    recipientEmail = recipientEmail.Trim();

                    var recipients = mailItem.Recipients;

                    Log.VerboseFormat("Getting CMEmailAddress object for '{0}'; processing {1} recipients", recipientEmail, recipients.Count);

                    // Each Recipient and its AddressEntry are fetched fresh on every pass and
                    // released before the next one.
                    for (int i = 1; i <= recipients.Count; i++)
                    {
                        Microsoft.Office.Interop.Outlook.Recipient recipient = recipients[i];

                        Microsoft.Office.Interop.Outlook.AddressEntry olAEx = recipient.AddressEntry;
                        // isResolved stays true when the logging block throws, so a recipient
                        // whose properties could not be logged is still matched.
                        bool isResolved = true;

                        try
                        {
                            // Check the current recipient
                            if (recipient.Resolved)
                            {
                                Log.VerboseFormat("Checking recipient #{4}: Name: {0}; Address: {1}; Type: {2}; Resolved: {3}; User Type: {5}",
                                    recipient.Name, recipient.Address, recipient.Type, recipient.Resolved, i, olAEx.AddressEntryUserType);
                            }
                            else
                            {
                                Log.VerboseFormat("recipient #{4} isn't resolved: Name: {0}; Address: {1}; Type: {2}; Resolved: {3}",
                                    recipient.Name, recipient.Address, recipient.Type, recipient.Resolved, i);

                                isResolved = false;
                            }
                        }
                        catch (Exception exc)
                        {
                            Log.ErrorFormat("Log error at index {0}: {1}", i, exc);
                        }

                        // Unresolved recipients are not matched at all, since their
                        // AddressEntryUserType cannot be relied on.
                        if (isResolved)
                        {
                            // Check the recipient against the previously assigned recipient email
                            switch (olAEx.AddressEntryUserType)
                            {
                                // Distribution list: the list's name is compared with the
                                // culture-aware case-insensitive rule, and the primary SMTP
                                // address is lowercased on a match.
                                case OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                                    Microsoft.Office.Interop.Outlook.ExchangeDistributionList objDL = null;

                                    try
                                    {
                                        Log.Verbose("Calling AddressEntry.GetExchangeDistributionList()");
                                        objDL = olAEx.GetExchangeDistributionList();

                                        if (string.Equals(objDL.Name, recipientEmail, StringComparison.CurrentCultureIgnoreCase))
                                        {
                                            Log.VerboseFormat("Creating recipient from DL '{0}': {1}", objDL.Name, objDL.PrimarySmtpAddress);
                                            cmEmail = new CMEmailAddress();
                                            cmEmail.EmailAddress = objDL.PrimarySmtpAddress.ToLower();
                                            cmEmail.DisplayName = objDL.Name;
                                        }
                                        else
                                        {
                                            Log.VerboseFormat("No match on DL '{0}'", objDL.Name);
                                        }
                                    }
                                    catch (Exception exc) { Log.Error(exc); }

                                    if (objDL != null)
                                    {
                                        Marshal.ReleaseComObject(objDL);
                                        objDL = null;
                                    }
                                    break;
                                // Exchange and remote Exchange users are matched on
                                // ExchangeUser.Name with ToLower on both sides and take the user's
                                // first and last names too. Errors, including a null user, are
                                // logged, and no match is made.
                                case OlAddressEntryUserType.olExchangeUserAddressEntry:
                                case OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:
                                    Microsoft.Office.Interop.Outlook.ExchangeUser exUser;

                                    // Use the AddressEntry object to get the Exchange user
                                    try
                                    {
                                        Log.Verbose("Calling AddressEntry.GetExchangeUser()");
                                        exUser = olAEx.GetExchangeUser();

                                        if (exUser.Name.ToLower() == recipientEmail.ToLower())
                                        {
                                            Log.VerboseFormat("Creating recipient for EX user '{0}': {1}", exUser.Name, exUser.PrimarySmtpAddress);
                                            cmEmail = new CMEmailAddress();
                                            cmEmail.EmailAddress = exUser.PrimarySmtpAddress;
                                            cmEmail.FirstName = exUser.FirstName;
                                            cmEmail.LastName = exUser.LastName;
                                            cmEmail.DisplayName = exUser.Name;
                                        }
                                        else
                                        {
                                            Log.VerboseFormat("No match EX user '{0}'", exUser.Name);
                                        }

                                        if (exUser != null)
                                        {
                                            Marshal.ReleaseComObject(exUser);
                                            exUser = null;
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        Log.Error(exc);
                                    }
                                    break;
                                                    
                                // Any other type is matched on Recipient.Name and takes
                                // Recipient.Address; apostrophes are removed from the display
                                // name, so O'Brien becomes OBrien.
                                default:
                                    if (recipient.Name.ToLower() == recipientEmail.ToLower())
                                    {
                                        Log.WarnFormat("Creating default recipient for unknown user type: Name: {0}; Address: {1}",
                                           recipient.Name, recipient.Address);
                                        cmEmail = new CMEmailAddress();
                                        cmEmail.EmailAddress = recipient.Address;
                                        cmEmail.DisplayName = recipient.Name;
                                        cmEmail.DisplayName = cmEmail.DisplayName.Replace("'", "");
                                    }
                                    else
                                    {
                                        Log.VerboseFormat("No match on recipient '{0}')", recipient.Name);
                                    }
                                    break;
                            }
                        }

                        // Release the COM object
                        if (recipient != null)
                        {
                            // The recipient and its address entry are released before the match is
                            // judged, so only copied strings are used after this point.
                            Marshal.ReleaseComObject(recipient);
                            recipient = null;
                        }

                        if (olAEx != null)
                        {
                            Marshal.ReleaseComObject(olAEx);
                            olAEx = null;
                        }

                        // Did we find the recipient?
                        if (cmEmail != null)
                        {
                            // A matched recipient without an address does not end the search; the
                            // loop goes on to later recipients, and cmEmail keeps its value.
                            if (string.IsNullOrEmpty(cmEmail.EmailAddress))
                            {
                                Log.Error("Email not found (Subject: '" + mailItem.Subject + "')");
                                continue;
                            }
                            else
                                cmEmail.EmailAddress = cmEmail.EmailAddress.ToLower();

                            // The Recipients collection is released before the early return,
                            // because the release after the loop would be skipped.
                            if (recipients != null)
                            {
                                Marshal.ReleaseComObject(recipients);
                                recipients = null;
                            }

                            Log.Verbose(string.Format("Returning CMEmailAddress: {0}", cmEmail));
                            return cmEmail;
                        }

                        Log.Debug("No match; returning null");
                    }

                    // Release for the no-match path; the method then returns null.
                    if (recipients != null)
                    {
                        Marshal.ReleaseComObject(recipients);
                        recipients = null;
                    }
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }

                Log.Warn("Returning null");
                return null;
            }
        }

        /// <summary>
        /// Converts one AddressEntry into address records. Contact groups expand to all their
        /// members; every other entry gives a one-element list. Returns null for a null entry, an
        /// empty Type, a FAX entry, a group with no resolvable members, or an exception.
        /// </summary>
        internal static List<CMEmailAddress> GetCMEmailAddressesFromAddressEntry(Microsoft.Office.Interop.Outlook.AddressEntry olAEx)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Default used when reading AddressEntryUserType fails, so such an entry is
                    // handled as a plain SMTP entry.
                    Microsoft.Office.Interop.Outlook.OlAddressEntryUserType olAccessUserType = Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olSmtpAddressEntry;
                    if (olAEx == null)
                    {
                        Log.Error("AddressEntry is null!");
                        return null;
                    }

                    if (string.IsNullOrEmpty(olAEx.Type))
                    {
                        Log.Error($"AddressEntry.Type is null/empty!");
                        return null;
                    }

                    // FAX entries are dropped, because their Address is not an email address.
                    if (olAEx.Type == "FAX")
                    {
                        Log.Debug("Skipping FAX recipient");
                        return null;
                    }

                    List<CMEmailAddress> cmEmails = null;

                    // Is this a Contact Group?
                    if (olAEx.Type.Equals("MAPIPDL", StringComparison.CurrentCultureIgnoreCase) ||
                        olAEx.Type.Equals("MAPIDL", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Groups are expanded only when they have a name; a nameless MAPIPDL or
                        // MAPIDL entry falls through to the user-type switch.
                        if (!string.IsNullOrEmpty(olAEx.Name) )
                        {
                            Log.Debug($"MAPIDL detected!");

                            // Expansion goes through GetEmailAddressListFromContactGroupMembers,
                            // which calls back into this method for each non-group member, so
                            // nested groups are flattened into one list.
                            var embeddedCGMembers = GetEmailAddressListFromContactGroupMembers(olAEx);
                            if (embeddedCGMembers != null)
                            {
                                if (cmEmails == null)
                                    cmEmails = new List<CMEmailAddress>();

                                cmEmails.AddRange(embeddedCGMembers);
                                return cmEmails;
                            }
                            else
                            {
                                Log.Error("Unexpected - no Contact Group members returned");
                                return null;
                            }
                        }
                    }

                    try
                    {
                        // Reading the user type can throw for some entries; the exception is only
                        // logged, and the SMTP default above stays in place.
                        olAccessUserType = olAEx.AddressEntryUserType;
                        Log.VerboseFormat("AddressEntryUserType: {0}", olAccessUserType);
                    }
                    catch (Exception exc) { Log.Error(exc); }

                    // A single record is filled by whichever branch runs and is returned even when
                    // its address stayed empty; callers must check EmailAddress.
                    var cmEmail = new CMEmailAddress();
                    switch (olAccessUserType)
                    {
                        // Exchange users: PrimarySmtpAddress is preferred and lowercased; when it
                        // is empty, ExchangeUser.Address is used as it is, without lowercasing.
                        case OlAddressEntryUserType.olExchangeUserAddressEntry:
                        case OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:

                            Microsoft.Office.Interop.Outlook.ExchangeUser objUser = null;

                            try
                            {
                                Log.Verbose("Calling GetExchangeUser()...");
                                objUser = olAEx.GetExchangeUser();

                                Log.VerboseFormat("Creating recipient for EX user '{0}': {1}", objUser.Name, objUser.PrimarySmtpAddress);
                                // The null-conditional keeps a null PrimarySmtpAddress from
                                // throwing before the fallback check below runs.
                                cmEmail.EmailAddress = objUser.PrimarySmtpAddress?.ToLower();
                                if (string.IsNullOrEmpty(objUser.PrimarySmtpAddress))
                                {
                                    if (!string.IsNullOrEmpty(objUser.Address))
                                    {
                                        Log.WarnFormat("Null PrimarySmtpAddress! Trying Address '{0}'", objUser.Address);
                                        cmEmail.EmailAddress = objUser.Address;
                                    }
                                    else
                                    {
                                        Log.Error("Null addresses!");
                                    }
                                }
                                cmEmail.FirstName = objUser.FirstName;
                                cmEmail.LastName = objUser.LastName;
                                cmEmail.DisplayName = objUser.Name;
                            }
                            catch (Exception exc)
                            {
                                Log.Error(exc);
                            }

                            if (objUser != null)
                            {
                                Marshal.ReleaseComObject(objUser);
                                objUser = null;
                            }
                            break;
                        
                        // Plain SMTP entries use AddressEntry.Address lowercased and
                        // AddressEntry.Name. A null Address throws and the whole call returns null
                        // through the outer catch.
                        case OlAddressEntryUserType.olSmtpAddressEntry:
                            cmEmail.EmailAddress = olAEx.Address.ToLower();
                            cmEmail.DisplayName = olAEx.Name;
                            Log.VerboseFormat("Returning info for olSmtpAddressEntry: Name: {0}; Email: {1}", 
                                cmEmail.DisplayName, cmEmail.EmailAddress);
                            break;

                        // Outlook contact entries. When the entry type is EX, the linked
                        // ContactItem is used; otherwise the entry's own address and name are used
                        // below.
                        case OlAddressEntryUserType.olOutlookContactAddressEntry:
                            if (olAEx.Type == "EX")
                            {
                                // Not sure how this can be determined - the sender is an EX user (per RDO) but
                                // Outlook returns a contact...

                                try
                                {
                                    Log.Warn("Rare evaluation - must get ContactItem for Exchange recipient...");
                                    Microsoft.Office.Interop.Outlook.ContactItem oc = null;
                                    try
                                    {
                                        oc = olAEx.GetContact();
                                    }
                                    catch (Exception exc)
                                    {
                                        Log.Error(exc);
                                    }

                                    if (oc != null)
                                    {
                                        // This produced emails appended with a number:
                                        if (oc.Email1Address != "" && oc.Email1AddressType != "EX")
                                        {
                                            // A contact with a non-empty, non-Exchange first email
                                            // uses that address as stored, not lowercased, and
                                            // leaves DisplayName unset.
                                            cmEmail.EmailAddress = oc.Email1Address;
                                            Log.VerboseFormat("Creating recipient from Contact email {0}", oc.Email1Address);
                                        }
                                        else
                                        {
                                            // Current user will throw this error every time
                                            Log.WarnFormat("Rare evaluation - EX recipient also exists as a Contact! Contact email: {0}", oc.Email1Address);
                                            // Otherwise the entry name becomes the display name
                                            // and Email1Address is copied, which may be empty or
                                            // Exchange-style.
                                            cmEmail.DisplayName = olAEx.Name;
                                            cmEmail.EmailAddress = oc.Email1Address;
                                            // NPD-2113 revisit...
                                            if (cmEmail.DisplayName == "Sample User")
                                            {
                                                // For one specific display name, a fixed address
                                                // replaces the contact address.
                                                cmEmail.EmailAddress = "sample.user@tenant.example";
                                            }
                                        }
                                        Marshal.ReleaseComObject(oc);
                                        oc = null;
                                    }
                                    else
                                    {
                                        Log.Warn("Contact is null!");
                                    }

                                    // Both the success and the failure paths break here, so the
                                    // generic address assignment below is never applied to EX-type
                                    // contact entries.
                                    break;
                                }
                                catch (Exception exc)
                                {
                                    Log.Error(exc);
                                    break;
                                }
                            }

                            // Non-EX contact entries use the entry's own address, lowercased, and
                            // its name.
                            cmEmail.EmailAddress = olAEx.Address.ToLower();
                            cmEmail.DisplayName = olAEx.Name;

                            Log.VerboseFormat("Creating default recipient for user type '{2}': Name: {0}; Address: {1}",
                                cmEmail.DisplayName, cmEmail.EmailAddress, olAEx.Type);

                            break;
                        // Exchange distribution lists: primary SMTP address and name, both
                        // lowercased; the fallback Address is not lowercased and leaves
                        // DisplayName unset.
                        case OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                            Microsoft.Office.Interop.Outlook.ExchangeDistributionList objDL = null;
                            try
                            {
                                Log.Verbose("Calling AddressEntry.GetExchangeDistributionList()");
                                objDL = olAEx.GetExchangeDistributionList();
                                if (objDL != null)
                                {
                                    if (!string.IsNullOrEmpty(objDL.PrimarySmtpAddress))
                                    {
                                        cmEmail.EmailAddress = objDL.PrimarySmtpAddress.ToLower();
                                        cmEmail.DisplayName = objDL.Name.ToLower();
                                        Log.VerboseFormat("Creating recipient from DL '{0}': {1}", cmEmail.DisplayName, cmEmail.EmailAddress);
                                    }
                                    else if (!string.IsNullOrEmpty(objDL.Address))
                                    {
                                        Log.WarnFormat("Null PrimarySmtpAddress! Trying Address '{0}'", objDL.Address);
                                        cmEmail.EmailAddress = objDL.Address;
                                    }
                                    else
                                    {
                                        Log.Error("Null addresses in ExchangeDistributionList object!");
                                    }
                                }
                                else
                                {
                                    Log.Error("Unable to retrieve ExchangeDistributionList object");
                                }
                            }
                            catch (Exception exc) { Log.Error(exc); }

                            if (objDL != null)
                            {
                                Marshal.ReleaseComObject(objDL);
                                objDL = null;
                            }
                            break;
                        // Unknown user types fall back to the entry's address, lowercased, and its
                        // name.
                        default:
                            cmEmail.EmailAddress = olAEx.Address.ToLower();
                            cmEmail.DisplayName = olAEx.Name;
                            Log.WarnFormat("Creating default recipient for user type: Name: {0}; Address: {1}",
                                cmEmail.DisplayName, cmEmail.EmailAddress);
                            break;
                    }

                    // Single-entry result; contact groups have already returned their expanded
                    // list above.
                    cmEmails = new List<CMEmailAddress>();
                    cmEmails.Add(cmEmail);

                    return cmEmails;
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns address records for one recipient only when it is resolved and its Type equals
        /// recipientType; otherwise it returns null. The matching work is done by
        /// GetCMEmailAddressesFromAddressEntry.
        /// </summary>
        internal static List<CMEmailAddress> GetCMEmailAddressFromRecipient(Microsoft.Office.Interop.Outlook.Recipient recipient, int index, OlMailRecipientType recipientType = OlMailRecipientType.olTo)
        {
            using (Log.VerboseCall())
            {
                Microsoft.Office.Interop.Outlook.AddressEntry olAEx = null;

                // Check the current recipient
                try
                {
                    // Unresolved recipients give null, so GetRecipientEmailAddressListByType skips
                    // them.
                    if (!recipient.Resolved)
                    {
                        Log.VerboseFormat("Recipient #{3} not resolved - skipping: Name: {0}; Address: {1}; Resolved: {2}",
                            recipient.Name, recipient.Address, recipient.Resolved, index);
                        return null;
                    }

                    Log.VerboseFormat("Checking recipient #{4}: Name: {0}; Address: {1}; Type: {2}; Resolved: {3}",
                    recipient.Name, recipient.Address, recipient.Type, recipient.Resolved, index);
                }
                catch (Exception exc)
                {
                    // A failure while reading or logging the recipient properties is logged, and
                    // processing continues.
                    Log.ErrorFormat("Log error at index {0}: {1}", index, exc);
                }

                try
                {
                    olAEx = recipient.AddressEntry;

                    // Recipient.Type is an int compared with the enum value, so a CC recipient
                    // yields null when recipientType is olTo.
                    if (recipient.Type == (int)recipientType)
                    {
                        return GetCMEmailAddressesFromAddressEntry(olAEx);
                    }
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return null;
                }
                finally
                {
                    // The finally runs after GetCMEmailAddressesFromAddressEntry has returned, so
                    // the entry stays valid during conversion and is released on every path.
                    if (olAEx != null)
                    {
                        Marshal.ReleaseComObject(olAEx);
                        olAEx = null;
                    }
                }

                return null;

            }
        }

        /// <summary>
        /// Converts a whole Recipients collection for the CRM sync case. The current user is
        /// excluded, contact groups are kept as one record named after the group, entries without
        /// an address are dropped, and every record is typed To. Returns null for null input or
        /// when an AddressEntry cannot be read.
        /// </summary>
        internal static List<CMEmailAddress> GetCMEmails(Microsoft.Office.Interop.Outlook.Recipients recipients)
        {
            using (Log.VerboseCall())
            {
                // Null input gives null rather than an empty list; the exception path below gives
                // an empty list.
                if (recipients == null)
                {
                    return null;
                }

                Log.VerboseFormat("Checking {0} recipients", recipients.Count);

                try
                {
                    List<CMEmailAddress> cmEmails = new List<CMEmailAddress>();
                    for (int i = 1; i <= recipients.Count; i++)
                    {
                        Microsoft.Office.Interop.Outlook.Recipient recipient = recipients[i];
                        Microsoft.Office.Interop.Outlook.AddressEntry olAEx = null;
                        // A fresh record per recipient; its Type is To regardless of the
                        // recipient's real type.
                        CMEmailAddress email = new CMEmailAddress();
                        Microsoft.Office.Interop.Outlook.OlAddressEntryUserType olAccessUserType;

                        // Check the current recipient
                        try
                        {
                            email.Type = "To";
                            Log.VerboseFormat("Checking recipient #{4}: Name: {0}; Address: {1}; Type: {2}; Resolved: {3}",
                                recipient.Name, recipient.Address, recipient.Type, recipient.Resolved, i);
                        }
                        catch (Exception exc)
                        {
                            Log.ErrorFormat("Log error at index {0}: {1}", i, exc);
                        }

                        // The current user is skipped by comparing display names, so another
                        // recipient with the same display name is skipped too.
                        if (AddinModule.CurrentInstance.OutlookApp.Session.CurrentUser != null &&
                            recipient.Name == AddinModule.CurrentInstance.OutlookApp.Session.CurrentUser.Name)
                        {
                            Log.VerboseFormat("Excluding current user");
                        }
                        else
                        {
                            try
                            {
                                // Failing to read one AddressEntry aborts the whole method with
                                // null, discarding records already gathered. The finally still
                                // releases the collection.
                                olAEx = recipient.AddressEntry;
                            }
                            catch (Exception exc)
                            {
                                Log.Error(exc);
                                return null;
                            }

                            // Reset for each recipient so a value left from an earlier pass cannot
                            // leak into this one.
                            olAccessUserType = Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olSmtpAddressEntry;
                            if (olAEx == null)
                            {
                                Log.Error("AddressEntry is null!");
                            }
                            else if (string.IsNullOrEmpty(olAEx.Type))
                            {
                                Log.Error("AddressEntry.Type is null/empty!");
                            }
                            else if (olAEx.Type == "FAX")
                            {
                                Log.Debug("Skipping FAX recipient");
                            }
                            else
                            {
                                // Contact groups are not expanded here: the record's address is
                                // the lowercased group name, and no first or last name is set.
                                bool isContactGroup = false;

                                // Is this a Contact Group (NPD-1170)?
                                if (olAEx.Type.Equals("MAPIPDL", StringComparison.CurrentCultureIgnoreCase) ||
                                    olAEx.Type.Equals("MAPIDL", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // In the current use case (CRM Sync) the Contact Group will NOT be expanded into its members;
                                    // therefore the FirstName and LastName are intentionally omitted (NPD-1169):
                                    if (!string.IsNullOrEmpty(olAEx.Name))
                                    {
                                        Log.Debug($"MAPIDL detected!");
                                        // The group's name stands in for its address; with name
                                        // Team A the record holds team a as EmailAddress and Team
                                        // A as DisplayName.
                                        email.EmailAddress = olAEx.Name.ToLower();
                                        email.DisplayName = olAEx.Name;
                                        isContactGroup = true;
                                    }
                                }

                                if (!isContactGroup)
                                {
                                    try
                                    {
                                        olAccessUserType = olAEx.AddressEntryUserType;
                                        Log.VerboseFormat("AddressEntryUserType: {0}", olAccessUserType);
                                    }
                                    catch (Exception exc) { Log.Error(exc); }

                                    // Same user-type dispatch as
                                    // GetCMEmailAddressesFromAddressEntry, with different
                                    // fallbacks in some branches.
                                    switch (olAccessUserType)
                                    {
                                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeUserAddressEntry:
                                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:
                                            Microsoft.Office.Interop.Outlook.ExchangeUser objUser = null;
                                            // Use the AddressEntry object to get the Exchange user

                                            try
                                            {
                                                Log.Verbose("Calling GetExchangeUser()...");
                                                objUser = olAEx.GetExchangeUser();
                                                Log.VerboseFormat("Creating recipient for EX user '{0}': {1}", objUser.Name, objUser.PrimarySmtpAddress);
                                                // No fallback to ExchangeUser.Address here; a null
                                                // PrimarySmtpAddress throws, the catch logs it, and
                                                // the empty record is dropped below.
                                                email.EmailAddress = objUser.PrimarySmtpAddress.ToLower();
                                                email.FirstName = objUser.FirstName;
                                                email.LastName = objUser.LastName;
                                                email.DisplayName = objUser.Name;
                                            }
                                            catch (Exception exc)
                                            {
                                                Log.Error(exc);
                                            }

                                            if (objUser != null)
                                            {
                                                Marshal.ReleaseComObject(objUser);
                                                objUser = null;
                                            }
                                            break;
                                        // Plain SMTP entries use the entry address, lowercased,
                                        // and its name.
                                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olSmtpAddressEntry:
                                            email.EmailAddress = olAEx.Address.ToLower();
                                            email.DisplayName = olAEx.Name;
                                            Log.VerboseFormat("Returning info for olSmtpAddressEntry: Name: {0}; Email: {1}", email.DisplayName, email.EmailAddress);
                                            break;
                                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olOutlookContactAddressEntry:
                                            // EX-type contact entries try the linked ContactItem;
                                            // a failed GetContact is ignored silently and leaves
                                            // oc null.
                                            if (olAEx.Type == "EX")
                                            {
                                                // Not sure how this can be determined - the sender is an EX user (per RDO) but
                                                // Outlook returns a contact... Null reference error seen, hence added condition below
                                                try
                                                {
                                                    Log.Warn("Rare evaluation - must get ContactItem for Exchange sender...");
                                                    Microsoft.Office.Interop.Outlook.ContactItem oc = null; 
                                                    try
                                                    {
                                                        oc = olAEx.GetContact();
                                                    }
                                                    catch (Exception) { }

                                                    if (oc != null)
                                                    {
                                                        // This produced emails appended with a number:
                                                        if (oc.Email1Address != "" && oc.Email1AddressType != "EX")
                                                        {
                                                            Log.VerboseFormat("Creating recipient from Contact email {0}", oc.Email1Address);
                                                            email.EmailAddress = oc.Email1Address;
                                                        }
                                                        else
                                                        {
                                                            // Current user will throw this error every time
                                                            Log.Warn("Rare evaluation - sender is the current user and also exists as a Contact!");
                                                            // Only the display name is set in this case, so the
                                                            // record has no address and is dropped below.
                                                            email.DisplayName = olAEx.Name;
                                                        }
                                                        Marshal.ReleaseComObject(oc);
                                                        oc = null;
                                                    }

                                                    break;
                                                }
                                                catch (Exception exc)
                                                {
                                                    Log.Error(exc);
                                                    break;
                                                }
                                            }

                                            // Non-EX contact entries use the entry's own address,
                                            // lowercased, and its name.
                                            email.EmailAddress = olAEx.Address.ToLower();
                                            email.DisplayName = olAEx.Name;

                                            Log.VerboseFormat("Creating default recipient for user type '{2}': Name: {0}; Address: {1}",
                                                email.DisplayName, email.EmailAddress, olAEx.Type);

                                            break;
                                        // Distribution lists need a non-empty primary SMTP
                                        // address; unlike the sibling methods there is no fallback
                                        // to Address.
                                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                                            Microsoft.Office.Interop.Outlook.ExchangeDistributionList objDL = null;
                                            try
                                            {
                                                Log.Verbose("Calling AddressEntry.GetExchangeDistributionList()");
                                                objDL = olAEx.GetExchangeDistributionList();
                                                if (objDL != null)
                                                {
                                                    if (!string.IsNullOrEmpty(objDL.PrimarySmtpAddress))
                                                    {
                                                        email.EmailAddress = objDL.PrimarySmtpAddress.ToLower();
                                                        email.DisplayName = objDL.Name.ToLower();
                                                        Log.VerboseFormat("Creating recipient from DL '{0}': {1}", email.DisplayName, email.EmailAddress);
                                                    }
                                                    else
                                                    {
                                                        Log.Error("Null SMTP address in ExchangeDistributionList object - not adding address to list");
                                                    }
                                                }
                                                else
                                                {
                                                    Log.Error("Unable to retrieve ExchangeDistributionList object");
                                                }
                                            }
                                            catch (Exception exc) { Log.Error(exc); }

                                            if (objDL != null)
                                            {
                                                Marshal.ReleaseComObject(objDL);
                                                objDL = null;
                                            }
                                            break;
                                        // Unknown user types use the entry's address and name.
                                        default:
                                            email.EmailAddress = olAEx.Address.ToLower();
                                            email.DisplayName = olAEx.Name;
                                            Log.WarnFormat("Creating default recipient for user type: Name: {0}; Address: {1}",
                                                email.DisplayName, email.EmailAddress);
                                            break;
                                    }
                                }
                            }

                            // The entry is released on every non-excluded path after the switch,
                            // before the result is judged.
                            if (olAEx != null)
                            {
                                Marshal.ReleaseComObject(olAEx);
                                olAEx = null;
                            }


                            // Did we find the recipient?
                            if (!string.IsNullOrEmpty(email.EmailAddress))
                            {
                                // Only records with an address are kept, so empty Exchange,
                                // distribution list and contact cases leave no trace in the
                                // result.
                                cmEmails.Add(email);
                            }
                        }
                    }

                    return cmEmails;
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    // Unexpected errors give an empty list, unlike the null returned for a null
                    // argument or an unreadable AddressEntry.
                    return new List<CMEmailAddress>();
                }
                finally
                {
                    // The caller's Recipients collection is released here on every path, so
                    // callers must not use it after this call.
                    if (recipients != null)
                    {
                        try
                        {
                            Marshal.ReleaseComObject(recipients);
                        }
                        catch (Exception exc)
                        {
                            Log.Error(exc);
                        }
                        recipients = null;
                    }
                }
            }
        }

        /// <summary>
        /// Joins the records of one recipient type with commas using each record's ToString.
        /// Returns an empty string when there are none, and null when the lookup fails, including
        /// when mailItem is null.
        /// </summary>
        internal static string GetEmailAddressesByType(MailItem mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType recipientType)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    string emailAddresses = "";
                    List<CMEmailAddress> emails = GetRecipientEmailAddressListByType(mailItem, recipientType);
                    if (emails.Count > 0)
                    {
                        // string.Join calls ToString on each CMEmailAddress, so the text format is
                        // whatever that type defines.
                        emailAddresses = string.Join(",", emails);
                    }

                    return emailAddresses;
                }
                catch (Exception e) { Log.Error(e); return null; }
            }
        }

        /// <summary>
        /// Returns only the EmailAddress strings of one recipient type. A null mailItem gives an
        /// empty list because the null record list is skipped, while an exception gives null.
        /// </summary>
        internal static List<string> GetEmailAddressesListByType(MailItem mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType recipientType)
        {
            using (Log.VerboseCall())
            {
                List<string> emails = new List<string>();

                try
                {
                    List<CMEmailAddress> cmEmails = GetRecipientEmailAddressListByType(mailItem, recipientType);

                    // A null record list, from a null mailItem, leaves the result empty instead of
                    // failing.
                    if (cmEmails != null)
                    {

                        foreach (CMEmailAddress email in cmEmails)
                        {
                            emails.Add(email.EmailAddress);
                        }
                    }

                    return emails;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    return null;
                }
            }
        }

        /// <summary>
        /// Recursively flattens a contact group's members into address records. Returns null when
        /// no member produced any record. Errors on one member are logged and that member is
        /// skipped.
        /// </summary>
        internal static List<CMEmailAddress> GetEmailAddressListFromContactGroupMembers(AddressEntry olAddressEntry)
        {
            List<CMEmailAddress> cmEmails = null;
            // Members is read outside the try, so an exception here goes to the caller; the
            // finally releases the collection only once the try has been entered.
            AddressEntries olMembers = olAddressEntry.Members;
            try
            {
                for (int q = 1; q <= olMembers.Count; q++)
                {
                    AddressEntry aeMember = null;
                    try
                    {
                        aeMember = olMembers[q];
                        if (aeMember != null)
                        {
                            // Recursion happens here:
                            if (aeMember.Type.Equals("MAPIDL", StringComparison.CurrentCultureIgnoreCase) ||
                                    aeMember.Type.Equals("MAPIPDL", StringComparison.CurrentCultureIgnoreCase))
                            {
                                // Nested groups recurse. If the nested call returns null, the
                                // Count in the log line below throws, and the per-member catch
                                // skips that member.
                                List<CMEmailAddress> embeddedGroup = GetEmailAddressListFromContactGroupMembers(aeMember);
                                if (cmEmails == null)
                                    cmEmails = new List<CMEmailAddress>();

                                Log.Debug($"Embedded CG '{aeMember.Name}' found with {embeddedGroup.Count} members");
                                cmEmails.AddRange(embeddedGroup);
                            }
                            else
                            {
                                // Non-group members go through the single-entry converter, which
                                // gives a one-element list for users or null for FAX and unusable
                                // entries.
                                var retVal = GetCMEmailAddressesFromAddressEntry(aeMember);
                                if (retVal != null)
                                {
                                    if (cmEmails == null)
                                    {
                                        cmEmails = new List<CMEmailAddress>();
                                    }
                                    // A count other than 1 is only logged; all returned records
                                    // are still added.
                                    if (retVal.Count == 1)
                                    {
                                        Log.Debug($"CG member '{aeMember.Name}' ({aeMember.Address}) found");
                                    }
                                    else
                                    {
                                        Log.Warn($"Unexpected - {retVal.Count} addresses returned instead of 1");
                                    }
                                    cmEmails.AddRange(retVal);
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Error(exc);
                    }
                    finally
                    {
                        // Each member entry is released in the finally, so an exception on one
                        // member does not leak it.
                        if (aeMember != null)
                        {
                            Marshal.ReleaseComObject(aeMember);
                            aeMember = null;
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }
            finally
            {
                if (olMembers != null)
                {
                    Marshal.ReleaseComObject(olMembers);
                    olMembers = null;
                }
            }
            // Null when nothing was added, so callers must tell this apart from an empty list.
            return cmEmails;
        }
        /// <summary>
        /// Saves the item if it has unsaved changes, then reads one binary MAPI property by tag and
        /// returns it as a hex string. Returns an empty string on failure. Calling this therefore
        /// writes pending changes to the store.
        /// </summary>
        internal static string GetEmailId(MailItem mailItem)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Saving runs before the property read, so the value is read from the item
                    // after its pending edits are stored.
                    if (!mailItem.Saved)
                        mailItem.Save();

                    // BinaryToString converts the byte array into a hex string.
                    return mailItem.PropertyAccessor
                        .BinaryToString(mailItem.PropertyAccessor.
                        GetProperty("http://schemas.microsoft.com/mapi/proptag/0x300B0102"));
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Extracts a tracking session token from the body: the text between the tracking URL
        /// prefix and the next ampersand, accepted only when the same URL's cm_user_email parameter
        /// begins with the signed-in address. Returns an empty string when not signed in, the body
        /// is empty, no tracker is found, the user check fails, or the token is not 36 characters
        /// long.
        /// </summary>
        internal static string GetEmailSessionFromMailItem(MailItem mailItem)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Requires settings, a configured address and an active account, because the
                    // user check below compares against Settings.EmailAddress.
                    if (AddinModule.CurrentInstance.Settings == null ||
                        string.IsNullOrEmpty(AddinModule.CurrentInstance.Settings.EmailAddress) ||
                        AddinModule.CurrentInstance.AccountStatus != CMAccountStatus.Active)
                    {
                        Log.Warn("Not signed in - aborting");
                        return string.Empty;
                    }

                    // The plain-text Body is checked even though HTMLBody is searched first; an
                    // empty Body ends the search.
                    if (string.IsNullOrEmpty(mailItem.Body))
                    {
                        Log.Error("mailItem.Body is empty (Subject:'" + mailItem.Subject + "').");
                        return string.Empty;
                    }

                    string emailSession = string.Empty;
                    bool isPossibleMatch = false;

                    // In HTML the search text is src=" followed by the prefix, so only an image
                    // source attribute matches.
                    string emailTrackingImageTag = "src=\"" + AddinModule.CurrentInstance.UrlEmailTrackingImagePrefix() + "";
                    string body = mailItem.HTMLBody;
                    // LastIndexOf picks the last tracker in the body, so in a reply quoting
                    // earlier tracked mail, the newest tracker near the end wins.
                    int imgTagIndex = body.LastIndexOf(emailTrackingImageTag);
                    if (imgTagIndex < 0)
                    {
                        Log.Verbose("Tracker link not found in HTMLBody");
                        emailTrackingImageTag = AddinModule.CurrentInstance.UrlEmailTrackingImagePrefix();
                        body = mailItem.Body;
                        imgTagIndex = body.LastIndexOf(emailTrackingImageTag);
                    }

                    // Position 0 is treated like not found, so a body that begins exactly with the
                    // search text gives no token.
                    if (imgTagIndex > 0)
                    {
                        imgTagIndex += emailTrackingImageTag.Length;
                        // The token runs from just past the prefix up to the next ampersand. For
                        // src="PREFIX plus 36 characters then &cm_user_email=... the substring is
                        // those 36 characters. An ampersand right after the prefix gives no token.
                        int sessionIndex = body.IndexOf("&", imgTagIndex);
                        if (sessionIndex > imgTagIndex)
                            emailSession = body.Substring(imgTagIndex, sessionIndex - (imgTagIndex + 0));
                    }
                    else
                    {
                        Log.Verbose("Tracker link not found");
                    }

                    if (!string.IsNullOrEmpty(emailSession))
                    {
                        // The user parameter is searched only after the prefix position, so a
                        // cm_user_email earlier in the body is ignored.
                        string qsItem = "cm_user_email=";
                        int qsIndex = body.IndexOf(qsItem, imgTagIndex);
                        if (qsIndex > imgTagIndex)
                        {
                            qsIndex += qsItem.Length;
                            isPossibleMatch =
                            body.Substring(qsIndex)
                                .Replace("\r", "")
                                .Replace("\n", "")
                                .Replace("\t", "")
                                .Replace(" ", "")
                                .Replace(">", "")
                                .IndexOf(AddinModule.CurrentInstance.Settings.EmailAddress) == 0;
                        }
                    }

                    // Without a user match the token is discarded, so a tracker belonging to
                    // another sender is never returned.
                    if (!isPossibleMatch)
                    {
                        emailSession = string.Empty;
                    }

                    // Remove carriage returns, etc.            
                    if (!string.IsNullOrEmpty(emailSession))
                    {
                        // The same whitespace and > stripping is applied to the token, so a token
                        // wrapped across lines in the plain-text body can still reach 36
                        // characters.
                        emailSession = emailSession.Replace("\r", "").Replace("\n", "").Replace("\t", "").Replace(" ", "").Replace(">", "");
                    }

                    // Any cleaned token whose length is not exactly 36 is rejected.
                    if (!string.IsNullOrEmpty(emailSession) && emailSession.Length != 36)
                    {
                        Log.ErrorFormat("Email session not 36 characters: {0}", emailSession);
                        emailSession = string.Empty;
                    }

                    Log.VerboseFormat("Returning session key: {0}", emailSession);
                    return emailSession;
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Guesses which single entry was added between two semicolon-separated recipient strings.
        /// Returns null for no change or when no new entry can be found. When the new list is
        /// shorter, it returns the last current entry even though nothing was added. Returned
        /// entries keep any leading space, which GetCMEmailAddressByAddress later trims.
        /// </summary>
        internal static string GetNewRecipientFromCollection(string recipients, string recipientsOrig)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    // Exact string equality; a change in spacing alone counts as a change.
                    if (recipients == recipientsOrig)
                    {
                        Log.Verbose("No change to recipients");
                        return null;
                    }

                    char emailDelimiter = ';';
                    // Split on ';' keeps surrounding spaces: "A; B" becomes "A" and " B".
                    string[] recipientsArray = recipients.Split(emailDelimiter);

                    // With no earlier string, the first current entry is taken as the new one.
                    if (string.IsNullOrEmpty(recipientsOrig))
                    {
                        Log.Verbose("Returning first/only recipient");
                        return recipientsArray[0];
                    }

                    string[] recipientsOrigArray = recipientsOrig.Split(emailDelimiter);

                    // Fewer entries than before is read as a removal, and the last remaining entry
                    // is returned instead of null.
                    if (recipientsArray.Length < recipientsOrigArray.Length)
                    {
                        // Recipient was removed; so there's no new recipient
                        Log.Verbose("Recipient was removed - returning last address");
                        return recipientsArray[recipientsArray.Length - 1];
                    }

                    // One or more new recipients added; determine which is new:

                    if (recipientsArray.Length == 1)
                    {
                        // A single current entry with at least as many entries as before is
                        // returned directly.
                        Log.Verbose("Returning the only email");
                        return recipientsArray[0];
                    }

                    // Start with all email addresses, strip out previous matches:
                    Log.VerboseFormat("Checking {0} emails", recipientsArray.Length);
                    // Starts from a copy of all current entries and removes those already present
                    // before; whatever remains is new.
                    List<string> newEmailAddresses =  recipientsArray.Select(emailx => emailx).ToList();
                    // Worked case: current "A; B; C" and original "A; B". "A" and " B" are
                    // removed, leaving " C", which is returned with its leading space.
                    foreach (string recipeintOrig in recipientsOrigArray)
                    {
                        foreach (string recipient in recipientsArray)
                        {
                            if (recipeintOrig.Trim() == recipient.Trim())
                            {
                                Log.VerboseFormat("Removing email '{0}' from list", recipeintOrig);
                                try
                                {
                                    // Removal uses the original entry's exact text while matching
                                    // used trimmed text, so an entry whose spacing differs between
                                    // the two strings is not removed and can be returned as new.
                                    // List.Remove removes only the first equal element.
                                    newEmailAddresses.Remove(recipeintOrig);
                                }
                                catch (Exception exc)
                                {
                                    Log.Error(exc);
                                }
                            }
                        }
                    }

                    // Only the first remaining entry is returned even if several were added; an
                    // empty first entry, from a trailing semicolon, gives null.
                    if (newEmailAddresses.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(newEmailAddresses[0]))
                        {
                            Log.VerboseFormat("Returning {0}", newEmailAddresses[0]);
                            return newEmailAddresses[0];
                        }
                        else
                        {
                            Log.Warn("Empty default element!");
                            return null;
                        }
                    }
                    else
                    {
                        Log.Warn("Nothing to return!");
                        return null;
                    }
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return null;
                }
            }
        }

        /// <summary>
        /// Builds a record for the first recipient of the item, with Type set to To, Cc or Bcc from
        /// the recipient's type. Returns null for no item, no recipients, an unreadable or null
        /// AddressEntry, an empty type, a FAX entry or a named contact group. After a later error
        /// it returns a partly filled record.
        /// </summary>
        internal static CMEmailAddress GetOnlyRecipient(Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            using (Log.VerboseCall())
            {
                CMEmailAddress emailAddress = null;
                if (mailItem == null)
                {
                    return null;
                }

                Microsoft.Office.Interop.Outlook.Recipients sentOnBehalfOf = null;
                Microsoft.Office.Interop.Outlook.Recipient recipient = null;
                Microsoft.Office.Interop.Outlook.AddressEntry olAEx = null;
                Microsoft.Office.Interop.Outlook.ExchangeUser objUser = null;
                Microsoft.Office.Interop.Outlook.ContactItem oc = null;
                Microsoft.Office.Interop.Outlook.ExchangeDistributionList objDL = null;

                try
                {
                    //Check the Recipients collection
                    sentOnBehalfOf = mailItem.Recipients;
                    if (sentOnBehalfOf.Count == 0)
                    {
                        return null;
                    }

                    // Only index 1 is looked at; other recipients are ignored.
                    recipient = sentOnBehalfOf[1];
                    emailAddress = new CMEmailAddress();

                    Microsoft.Office.Interop.Outlook.OlMailRecipientType mrt = Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo;
                    try
                    {
                        // If reading Type fails, the default To is kept.
                        mrt = (Microsoft.Office.Interop.Outlook.OlMailRecipientType)recipient.Type;
                    }
                    catch (Exception exc)
                    {
                        Log.Warn(exc);
                    }

                    // Types outside To, CC and BCC, such as the originator, leave Type unset.
                    switch (mrt)
                    {
                        case Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo:
                            emailAddress.Type = "To";
                            break;
                        case Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC:
                            emailAddress.Type = "Cc";
                            break;
                        case Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC:
                            emailAddress.Type = "Bcc";
                            break;
                    }

                    olAEx = null;
                    try
                    {
                        // Every COM object is held in a method-level variable so the finally block
                        // can release whatever was obtained, including on early returns.
                        olAEx = recipient.AddressEntry;
                    }
                    catch (Exception exc)
                    {
                        Log.Error(exc);
                        return null;
                    }

                    Microsoft.Office.Interop.Outlook.OlAddressEntryUserType olAccessUserType = Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olSmtpAddressEntry;
                    if (olAEx == null)
                    {
                        Log.Error("AddressEntry is null!");
                        return null;
                    }

                    if (string.IsNullOrEmpty(olAEx.Type))
                    {
                        Log.Error("AddressEntry.Type is null/empty!");
                        return null;
                    }

                    if (olAEx.Type == "FAX")
                    {  
                        Log.Verbose("Ignoring FAX recipient");
                        return null;
                    }

                    // Contact groups give null; the fields set just before the return are
                    // discarded.
                    if (olAEx.Type.Equals("MAPIPDL", StringComparison.CurrentCultureIgnoreCase) ||
                        olAEx.Type.Equals("MAPIDL", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!string.IsNullOrEmpty(olAEx.Name))
                        {
                            Log.Debug(olAEx.Type + " detected! Rare!");
                            emailAddress.EmailAddress = olAEx.Name.ToLower();
                            emailAddress.DisplayName = olAEx.Name;
                            return null;
                        }
                    }

                    try
                    {
                        // A failed type read leaves the SMTP default in place.
                        olAccessUserType = olAEx.AddressEntryUserType;
                    }
                    catch (Exception exc) { Log.Error(exc); }

                    switch (olAccessUserType)
                    {
                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeUserAddressEntry:
                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:
                            objUser = null;
                            // Use the AddressEntry object to get the Exchange user

                            try
                            {
                                Log.Verbose("Calling AddressEntry.GetExchangeUser()");
                                objUser = olAEx.GetExchangeUser();

                                Log.VerboseFormat("Creating recipient for EX user '{0}': {1}", objUser.Name, objUser.PrimarySmtpAddress);
                                // Exchange users: lowercased primary SMTP address, with
                                // ExchangeUser.Address as a fallback that is not lowercased, plus
                                // first, last and display names.
                                emailAddress.EmailAddress = objUser.PrimarySmtpAddress?.ToLower();
                                if (string.IsNullOrEmpty(objUser.PrimarySmtpAddress))
                                {
                                    if (!string.IsNullOrEmpty(objUser.Address))
                                    {
                                        Log.WarnFormat("Null PrimarySmtpAddress! Trying Address '{0}'", objUser.Address);
                                        emailAddress.EmailAddress = objUser.Address;
                                    }
                                    else
                                    {
                                        Log.Error("Null addresses!");
                                    }
                                }
                                emailAddress.FirstName = objUser.FirstName;
                                emailAddress.LastName = objUser.LastName;
                                emailAddress.DisplayName = objUser.Name;
                            }
                            catch (Exception exc)
                            {
                                Log.Error(exc);
                            }
                            break;

                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olSmtpAddressEntry:
                            // SMTP entries use the entry address, lowercased, and its name; a null
                            // Address throws into the outer catch, which leaves the record partly
                            // filled.
                            Log.VerboseFormat("Creating recipient for SMTP user '{0}': {1}", olAEx.Name, olAEx.Address);
                            emailAddress.EmailAddress = olAEx.Address.ToLower();
                            emailAddress.DisplayName = olAEx.Name;
                            break;

                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olOutlookContactAddressEntry:
                            if (olAEx.Type == "EX")
                            {
                                // Not sure how this can be determined - the sender is an EX user (per RDO) but
                                // Outlook returns a contact...
                                try
                                {
                                    // The contact object is kept in oc and released by the
                                    // finally, unlike the sibling methods that release it inline.
                                    oc = null;
                                    try
                                    {
                                        Log.Warn("Rare evaluation - must get ContactItem for Exchange sender...");
                                        oc = olAEx.GetContact();
                                    }
                                    catch (Exception) { }

                                    if (oc != null)
                                    {
                                        // This produced emails appended with a number:
                                        if (oc.Email1Address != "" && oc.Email1AddressType != "EX")
                                        {
                                            Log.VerboseFormat("Creating recipient from Contact email {0}", oc.Email1Address);
                                            emailAddress.EmailAddress = oc.Email1Address;
                                        }
                                        else
                                        {
                                            // Current user will throw this error every time
                                            Log.Warn("Rare evaluation - sender is the current user and also exists as a Contact!");                                            
                                            emailAddress.DisplayName = olAEx.Name;
                                        }
                                    }
                                    // Both paths break, so EX-type contact entries never reach the
                                    // generic assignment below; an unavailable contact leaves the
                                    // record empty.
                                    break;
                                }
                                catch (Exception exc)
                                {
                                    Log.Error(exc);
                                    break;
                                }
                            }

                            // Non-EX contact entries use the entry's own address and name.
                            Log.WarnFormat("Rare evaluation - Address type = {0} for {1}", olAEx.Type, olAEx.Address);
                            emailAddress.EmailAddress = olAEx.Address.ToLower();
                            emailAddress.DisplayName = olAEx.Name;
                            break;
                        // Distribution list: the primary SMTP address is lowercased, the Address
                        // fallback is not, and the list name is always lowercased into
                        // DisplayName.
                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                            Log.WarnFormat("OutlookUtility.GetOnlyRecipient(): Rare evaluation - Address type = {0}", olAEx.Type);
                            objDL = null;
                            try
                            {
                                Log.Verbose("Calling AddressEntry.GetExchangeDistributionList()");
                                objDL = olAEx.GetExchangeDistributionList();
                                if (!string.IsNullOrEmpty(objDL.PrimarySmtpAddress))
                                {
                                    emailAddress.EmailAddress = objDL.PrimarySmtpAddress.ToLower();
                                }
                                else if (!string.IsNullOrEmpty(objDL.Address))
                                {
                                    Log.WarnFormat("Null PrimarySmtpAddress! Trying Address '{0}'", objDL.Address);
                                    emailAddress.EmailAddress = objDL.Address;
                                }
                                else
                                {
                                    Log.Error("Null addresses in ExchangeDistributionList object!");
                                }
                                emailAddress.DisplayName = objDL.Name.ToLower();
                                Log.VerboseFormat("Creating recipient from DL '{0}': {1}", emailAddress.DisplayName, emailAddress.EmailAddress);
                            }
                            catch (Exception exc) { Log.Error(exc); }
                            break;
                        // Unknown user types use the entry's address and name.
                        default:
                            Log.WarnFormat("Creating default recipient for unknown user type: Name: {0}; Address: {1}",
                               olAEx.Name, olAEx.Address);
                            emailAddress.EmailAddress = olAEx.Address.ToLower();
                            emailAddress.DisplayName = olAEx.Name;
                            break;
                    }
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }
                finally
                {
                    // Releases every COM object that was obtained, in order from collection to
                    // derived objects, and nulls each reference.
                    if (sentOnBehalfOf != null) Marshal.ReleaseComObject(sentOnBehalfOf);
                    sentOnBehalfOf = null;
                    if (recipient != null) Marshal.ReleaseComObject(recipient);
                    recipient = null;
                    if (olAEx != null) Marshal.ReleaseComObject(olAEx);
                    olAEx = null;
                    if (objUser != null) Marshal.ReleaseComObject(objUser);
                    objUser = null;
                    if (oc != null) Marshal.ReleaseComObject(oc);
                    oc = null;
                    if (objDL != null) Marshal.ReleaseComObject(objDL);
                    objDL = null;
                }

                // Reached after normal completion or a caught error; in the error case the record
                // may hold only some fields.
                return emailAddress;
            }
        }
        /// <summary>
        /// Late-bound read of a public property or field by name through reflection on the COM
        /// wrapper. Returns null when the member is missing or the call fails with a
        /// SystemException; other exceptions propagate.
        /// </summary>
        internal static object GetProperty(object thing, string propName)
        {
            try
            {
                object[] parameters = new object[] { };
                object result = thing.GetType().InvokeMember(propName,
                    System.Reflection.BindingFlags.Public |
                    System.Reflection.BindingFlags.GetField |
                    System.Reflection.BindingFlags.GetProperty,
                    null,
                    thing,
                    parameters);
                return result;
            }
            catch (SystemException exc)
            {
                Log.Error(exc);
                return null;
            }
        }

        /// <summary>
        /// Builds a record from the first recipient using only three cases: distribution list,
        /// Exchange user and everything else. Never returns null: a null item, no recipients or any
        /// failure yield an empty record.
        /// </summary>
        internal static CMEmailAddress GetRecipientEmailAddress(Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    CMEmailAddress emailAddress = new CMEmailAddress();
                    if (mailItem == null)
                    {
                        // A null item gives an empty record instead of null, unlike
                        // GetOnlyRecipient.
                        return emailAddress;
                    }

                    //Check the Recipients collection
                    Microsoft.Office.Interop.Outlook.Recipients sentOnBehalfOf = mailItem.Recipients;
                    if (sentOnBehalfOf.Count == 0)
                    {
                        return emailAddress;
                    }

                    // Only the first recipient is used; its AddressEntry is read without a null
                    // check, so failures end in the outer catch.
                    Microsoft.Office.Interop.Outlook.Recipient recipient = sentOnBehalfOf[1];
                    Microsoft.Office.Interop.Outlook.AddressEntry olAEx = recipient.AddressEntry;

                    // Check the current recipient
                    try
                    {
                        Log.VerboseFormat("Checking recipient: Name: {0}; Address: {1}; Type: {2}; Resolved: {3}; User Type: {4}",
                            recipient.Name, recipient.Address, recipient.Type, recipient.Resolved, olAEx.AddressEntryUserType);
                    }
                    catch (Exception exc)
                    {
                        Log.ErrorFormat("Log error: {0}", exc);
                    }

                    // Unresolved recipients are not filtered, so an unresolved first recipient
                    // goes to whatever branch its reported user type selects.
                    switch (olAEx.AddressEntryUserType)
                    {
                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeDistributionListAddressEntry:
                            Microsoft.Office.Interop.Outlook.ExchangeDistributionList objDL = null;
                            try
                            {
                                Log.Verbose("Calling AddressEntry.GetExchangeDistributionList()");
                                objDL = olAEx.GetExchangeDistributionList();
                                Log.VerboseFormat("Creating recipient for DL '{0}': {1}", objDL.Name, objDL.PrimarySmtpAddress);
                                emailAddress.EmailAddress = objDL.PrimarySmtpAddress.ToLower();
                                emailAddress.DisplayName = objDL.Name;
                            }
                            catch (Exception exc) { Log.Error(exc); }

                            if (objDL != null)
                            {
                                Marshal.ReleaseComObject(objDL);
                                objDL = null;
                            }
                            break;
                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeUserAddressEntry:
                        case Microsoft.Office.Interop.Outlook.OlAddressEntryUserType.olExchangeRemoteUserAddressEntry:
                            // Use the AddressEntry object to get the Exchange user
                            Log.Verbose("Calling AddressEntry.GetExchangeUser()");
                            // This branch has no local try; a failing GetExchangeUser call throws
                            // to the outer catch, which returns an empty record.
                            Microsoft.Office.Interop.Outlook.ExchangeUser objUser = olAEx.GetExchangeUser();

                            Log.VerboseFormat("Creating recipient for EX user '{0}': {1}", objUser.Name, objUser.PrimarySmtpAddress);
                            emailAddress.EmailAddress = objUser.PrimarySmtpAddress;
                            emailAddress.FirstName = objUser.FirstName;
                            emailAddress.LastName = objUser.LastName;
                            emailAddress.DisplayName = objUser.Name;

                            if (objUser != null)
                            {
                                Marshal.ReleaseComObject(objUser);
                                objUser = null;
                            }
                            break;
                        default:
                            Log.VerboseFormat("Creating default recipient for unknown user type: Name: {0}; Address: {1}",
                               recipient.Name, recipient.Address);
                            // Any other user type takes Recipient.Address and Recipient.Name as
                            // they are, which can be a non-SMTP address for Exchange entries.
                            emailAddress.EmailAddress = recipient.Address;
                            emailAddress.DisplayName = recipient.Name;
                            // Apostrophes are removed from the display name, so D'Souza becomes
                            // DSouza.
                            emailAddress.DisplayName = emailAddress.DisplayName.Replace("'", "");
                            break;
                    }

                    // The address is lowercased only when present; an empty address is logged and
                    // the record is still returned.
                    if (string.IsNullOrEmpty(emailAddress.EmailAddress))
                    {
                        Log.Error("Email not found (Subject: '" + mailItem.Subject + "')");
                    }
                    else
                        emailAddress.EmailAddress = emailAddress.EmailAddress.ToLower();

                    //Release all objects created
                    if (recipient != null)
                    {
                        Marshal.ReleaseComObject(recipient);
                        recipient = null;
                    }

                    if (sentOnBehalfOf != null)
                    {
                        Marshal.ReleaseComObject(sentOnBehalfOf);
                        sentOnBehalfOf = null;
                    }

                    if (olAEx != null)
                    {
                        Marshal.ReleaseComObject(olAEx);
                        olAEx = null;
                    }

                    return emailAddress;
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return new CMEmailAddress();
                }
            }
        }

        /// <summary>
        /// Concatenates the To, CC, BCC and originator records of an item in that order. Duplicates
        /// across types are kept. A null item makes the first lookup return null, its Count throws,
        /// and the method returns null.
        /// </summary>
        internal static List<CMEmailAddress> GetRecipientEmailAddressList(Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    List<CMEmailAddress> emails = new List<CMEmailAddress>();
                    List<CMEmailAddress> cmEmails = new List<CMEmailAddress>();

                    // Each recipient type is a separate pass over Recipients, so the collection is
                    // read four times.
                    cmEmails = GetRecipientEmailAddressListByType(mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo);
                    if (cmEmails.Count > 0)
                        emails.AddRange(cmEmails);

                    cmEmails = GetRecipientEmailAddressListByType(mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC);
                    if (cmEmails.Count > 0)
                        emails.AddRange(cmEmails);

                    cmEmails = GetRecipientEmailAddressListByType(mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC);
                    if (cmEmails.Count > 0)
                        emails.AddRange(cmEmails);

                    // Originator is matched as a recipient type too; since
                    // GetCMEmailAddressFromRecipient compares Recipient.Type with this value, only
                    // recipients of that type are included.
                    cmEmails = GetRecipientEmailAddressListByType(mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olOriginator);
                    if (cmEmails.Count > 0)
                        emails.AddRange(cmEmails);

                    return emails;
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns the records of all resolved recipients whose type equals recipientType, with
        /// contact groups expanded. Returns null for a null item and an empty list on error.
        /// </summary>
        internal static List<CMEmailAddress> GetRecipientEmailAddressListByType(Microsoft.Office.Interop.Outlook.MailItem mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType recipientType)
        {
            using (Log.VerboseCall())
            {
                // Null input gives null, so callers that read Count without checking, such as
                // GetRecipientEmailAddressList, fail here and fall to their own catch.
                if (mailItem == null)
                {
                    return null;
                }

                // Recipients is read before the try, so a failure while reading it or the To, CC
                // and BCC strings for the log goes to the caller.
                var recipients = mailItem.Recipients;
                Log.Verbose("Checking recipient type in email '" + mailItem.Subject + "' : (see next log record)");
                Log.VerboseFormat("Checking recipient type '{1}'  ({0} recipients: To: '{2}'; Cc: '{3}'; Bcc: '{4}')", 
                    recipients.Count, recipientType, mailItem.To, mailItem.CC, mailItem.BCC);

                try
                {
                    List<CMEmailAddress> cmEmails = new List<CMEmailAddress>();
                    for (int i = 1; i <= recipients.Count; i++)
                    {
                        // Indexing gives each recipient to the converter with its 1-based
                        // position, which is used only in log messages.
                        var cmEmail = GetCMEmailAddressFromRecipient(recipients[i], i, recipientType);
                        if (cmEmail != null)
                            cmEmails.AddRange(cmEmail);
                        else
                        {
                            Log.VerboseFormat("No emails of type '{0}'", recipientType);
                        }
                    }

                    // The collection is released on the success path; a failure in the release is
                    // logged and does not change the result.
                    if (recipients != null)
                    {
                        try
                        {
                            Marshal.ReleaseComObject(recipients);
                        }
                        catch (Exception exc)
                        {
                            Log.Error(exc);
                        }
                        recipients = null;
                    }

                    return cmEmails;
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    // Errors give an empty list, so any records gathered before the error are
                    // lost.
                    return new List<CMEmailAddress>();
                }
            }
        }

        /// <summary>
        /// Returns the sender's address record: Redemption first, and when that gives no address,
        /// the sending account's current user (version 14 and up), or on older versions a MAPI
        /// address-book lookup of SenderEmailAddress.
        /// </summary>
        internal static CMEmailAddress GetSenderEmailAddress(MailItem olMailItem)
        {
            CMEmailAddress cmEmailAddr = GetSenderEmailAddressRDO(olMailItem);

            // A null result from GetSenderEmailAddressRDO, which happens when conversion fails,
            // throws at this dereference because there is no null check or catch here.
            if (string.IsNullOrWhiteSpace(cmEmailAddr.EmailAddress))
            {
                //Get Email Address for different Account
                if (AddinModule.CurrentInstance.HostMajorVersion >= 14)
                {
                    // SendUsingAccount can be null, for instance when no specific account is set;
                    // the session's current user is then used instead.
                    var account = olMailItem.SendUsingAccount;
                    // Account.CurrentUser is read through reflection, so this compiles without a
                    // direct reference to that member.
                    object currentUser = account == null ? 
                        AddinModule.CurrentInstance.OutlookApp.Session.CurrentUser :
                        account.GetType().
                        InvokeMember("CurrentUser", BindingFlags.GetProperty, null, account, null);
                    if (currentUser != null)
                    {
                        object aEntry = currentUser.GetType().InvokeMember("AddressEntry", BindingFlags.GetProperty, null, currentUser, null);

                        if (aEntry != null)
                        {
                            // Exchange entries are converted to their primary SMTP address through
                            // ExchangeUser; other entries use Address as given.
                            if (aEntry.GetType().InvokeMember("Type", BindingFlags.GetProperty, null, aEntry, null).ToString() == "EX")
                            {
                                cmEmailAddr.EmailAddress = GetSMTPAddressViaOutlookObjectModel(aEntry);
                            }
                            else
                            {
                                cmEmailAddr.EmailAddress = aEntry.GetType().InvokeMember("Address", BindingFlags.GetProperty, null, aEntry, null).ToString();
                            }

                            if (aEntry != null) Marshal.ReleaseComObject(aEntry);
                        }

                        if (currentUser != null) Marshal.ReleaseComObject(currentUser);
                    }

                    // The account is released only when one was obtained; the session's
                    // CurrentUser is released above through currentUser.
                    if (account != null)
                        Marshal.ReleaseComObject(account);
                }
                else if (string.IsNullOrWhiteSpace(olMailItem.SenderEmailAddress))
                {
                    // Below version 14, with no SenderEmailAddress, the placeholder (unknown) is
                    // stored so the field is never left empty.
                    cmEmailAddr.EmailAddress = "(unknown)";
                }
                else
                {
                    // Otherwise the stored sender address is resolved through the MAPI address
                    // book by GetSMTPAddress, which returns an empty string when it cannot
                    // resolve.
                    cmEmailAddr.EmailAddress = GetSMTPAddress(olMailItem.SenderEmailAddress);
                }
            }
            return cmEmailAddr;
        }

        /// <summary>
        /// Late-bound AddressEntry.GetExchangeUser followed by PrimarySmtpAddress. Returns an empty
        /// string when the entry or the user is null. The exchange user is released even if reading
        /// the address throws, and that exception reaches the caller.
        /// </summary>
        private static string GetSMTPAddressViaOutlookObjectModel(object entry)
        {
            if (entry != null)
            {
                var exchangeUser = entry.GetType().InvokeMember("GetExchangeUser", BindingFlags.InvokeMethod, null, entry, new object[] { });

                if (exchangeUser != null)
                {
                    try
                    {
                        return exchangeUser.GetType().InvokeMember("PrimarySmtpAddress", BindingFlags.GetProperty, null, exchangeUser, new object[] { }).ToString();
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(exchangeUser);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Resolves an address string to an SMTP address through the Extended MAPI address book. It
        /// builds a one-entry address list in unmanaged memory, lets ResolveName fill it, opens the
        /// resolved entry, reads a multi-valued string property and returns the first value that
        /// begins with SMTP: with that prefix removed. Returns an empty string when no address book
        /// is available or resolution fails.
        /// </summary>
        private static string GetSMTPAddress(string exchangeAddress)
        {
            string smtpaddress = string.Empty;
            // GetAddrBook throws when MAPI cannot be initialized; that exception is not caught
            // here and reaches GetSenderEmailAddress's caller.
            IAddrBook addrBook = GetAddrBook();
            if (addrBook != null)
            {
                try
                {
                    IntPtr rgbEntryId = IntPtr.Zero;
                    // Two 16-byte native blocks: the first holds one property value (tag, a zero
                    // field, and a pointer to the ANSI copy of the input string), the second is
                    // the list header pointing to it.
                    IntPtr lpAdrBook = Marshal.AllocHGlobal(16);
                    IntPtr lpFlagList = Marshal.AllocHGlobal(16);
                    Marshal.WriteInt32(lpAdrBook, 0x3001001E);
                    Marshal.WriteInt32(new IntPtr(lpAdrBook.ToInt32() + 4), 0);
                    rgbEntryId = Marshal.StringToHGlobalAnsi(exchangeAddress);
                    Marshal.WriteInt64(new IntPtr(lpAdrBook.ToInt32() + 8), rgbEntryId.ToInt32());
                    // List layout as written: entry count 1, a zero field, the entry's value count
                    // 1, and a pointer to the property block. The offsets used (4-byte pointers,
                    // 16-byte property values) match a 32-bit process layout.
                    Marshal.WriteInt32(lpFlagList, 1);
                    Marshal.WriteInt32(new IntPtr(lpFlagList.ToInt32() + 4), 0);
                    Marshal.WriteInt32(new IntPtr(lpFlagList.ToInt32() + 8), 1);
                    Marshal.WriteInt32(new IntPtr(lpFlagList.ToInt32() + 12), lpAdrBook.ToInt32());
                    try
                    {
                        // A result of 0 means success; any other HRESULT leaves smtpaddress empty
                        // and goes straight to freeing memory.
                        int result = addrBook.ResolveName(0, 8, null, lpFlagList);
                        if (result == 0)
                        {
                            SPropValue prop = new SPropValue();
                            // After resolution, the value count and the pointer to the value array
                            // are read back from the same offsets, because ResolveName replaces
                            // the entry's property array.
                            int mod1 = Marshal.ReadInt32(new IntPtr(lpFlagList.ToInt32() + 8));
                            IntPtr lpPropVal = new IntPtr(Marshal.ReadInt32(new IntPtr(lpFlagList.ToInt32() + 12)));
                            for (int i = 0; i < mod1; i++)
                            {
                                // Property values are read at a 16-byte stride and scanned for one
                                // specific tag; only that property is used to open the entry.
                                prop = (SPropValue)Marshal.PtrToStructure(new IntPtr(lpPropVal.ToInt32() + 16 * i), typeof(SPropValue));
                                if (prop.ulPropTag == 0x0FFF0102)
                                {
                                    IntPtr objEntry = IntPtr.Zero;
                                    IntPtr lpSPropValue = IntPtr.Zero;
                                    uint ulvalue = 0;
                                    // For this binary value, the low 32 bits of Value hold the
                                    // byte count and the high 32 bits hold the data pointer, which
                                    // together form the entry ID passed to OpenEntry.
                                    int mod2 = (int)(prop.Value & 0xFFFFFFFF);
                                    IntPtr entryIdAddr = new IntPtr((int)(prop.Value >> 32));
                                    int iResult = addrBook.OpenEntry((uint)mod2, entryIdAddr, IntPtr.Zero, 0, out ulvalue, out objEntry);
                                    if (iResult == 0)
                                    {
                                        try
                                        {
                                            // Reads one multi-valued string property from the
                                            // opened entry; the returned buffer is freed and the
                                            // entry released in the finally, whether the read
                                            // succeeded or not.
                                            iResult = MAPI.HrGetOneProp(objEntry, 0x800F101E, out lpSPropValue);
                                            if (iResult == 0)
                                            {
                                                SPropValue temp = (SPropValue)System.Runtime.InteropServices.Marshal.PtrToStructure(lpSPropValue, typeof(SPropValue));
                                                // Again, the low half of Value is the element count
                                                // and the high half is a pointer to an array of
                                                // 4-byte string pointers.
                                                int mod3 = (int)(temp.Value & 0xFFFFFFFF);
                                                IntPtr lpMem = new IntPtr((int)(temp.Value >> 32));

                                                for (int j = 0; j < mod3; j++)
                                                {
                                                    smtpaddress = Marshal.PtrToStringAnsi(new IntPtr(Marshal.ReadInt32(new IntPtr(lpMem.ToInt32() + j * 4))));
                                                    // The prefix test is case-sensitive, so a value
                                                    // starting with smtp: is not taken. If no value
                                                    // starts with SMTP:, the last string read is left in
                                                    // smtpaddress and returned.
                                                    if (smtpaddress.IndexOf("SMTP:") == 0)
                                                    {
                                                        smtpaddress = smtpaddress.Substring(5, smtpaddress.Length - 5);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            // MAPI-allocated property memory must be freed with
                                            // MAPIFreeBuffer, not with Marshal.FreeHGlobal.
                                            if (lpSPropValue != IntPtr.Zero)
                                                MAPI.MAPIFreeBuffer(lpSPropValue);
                                            if (objEntry != IntPtr.Zero)
                                                System.Runtime.InteropServices.Marshal.Release(objEntry);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Buffers allocated here with AllocHGlobal and StringToHGlobalAnsi are
                        // freed with FreeHGlobal after the lookup, on every path.
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(rgbEntryId);
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(lpAdrBook);
                        System.Runtime.InteropServices.Marshal.FreeHGlobal(lpFlagList);
                    }
                }
                finally
                {
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(addrBook);
                }
            }
            return smtpaddress;
        }

        /// <summary>
        /// Opens a MAPI session and returns its address book as an IAddrBook wrapper, or null when
        /// logon, the session cast or opening the book fails. Throws ApplicationException when
        /// MAPIInitialize does not return 0.
        /// </summary>
        private static IAddrBook GetAddrBook()
        {
            // MAPIInitialize must succeed before any other MAPI call; a non-zero result goes to
            // the throw in the else branch.
            if (MAPI.MAPIInitialize(IntPtr.Zero) == 0)
            {
                IntPtr lpMAPISession = IntPtr.Zero;
                // Logon is tried with one set of flags and, if no session pointer comes back, once
                // more with a second set.
                MAPI.MAPILogonEx(0, null, null, 0x28, out lpMAPISession);
                if (lpMAPISession == IntPtr.Zero)
                    MAPI.MAPILogonEx(0, null, null, 0x62, out lpMAPISession);
                if (lpMAPISession != IntPtr.Zero)
                {
                    try
                    {
                        // GetObjectForIUnknown gives a runtime wrapper that holds its own
                        // reference, so the raw session pointer is still released in the outer
                        // finally.
                        object objSession = Marshal.GetObjectForIUnknown(lpMAPISession);
                        if (objSession != null)
                        {
                            try
                            {
                                IMAPISession session = objSession as IMAPISession;
                                if (session != null)
                                {
                                    IntPtr lpAdrBook = IntPtr.Zero;
                                    // Address book open failures are signalled only by a zero
                                    // pointer; the HRESULT is not read.
                                    session.OpenAddressBook(0, IntPtr.Zero, 1, out lpAdrBook);
                                    if (lpAdrBook != IntPtr.Zero)
                                    {
                                        try
                                        {
                                            object objAddrBook = Marshal.GetObjectForIUnknown(lpAdrBook);
                                            if (objAddrBook != null)
                                            {
                                                // The returned wrapper keeps its own reference,
                                                // which is why the raw pointer can be released in
                                                // the finally below even though the wrapper is
                                                // returned to the caller.
                                                return objAddrBook as IAddrBook;
                                            }
                                        }
                                        finally
                                        {
                                            // Runs for both the return path and the fall-through,
                                            // balancing the reference handed back by
                                            // OpenAddressBook.
                                            Marshal.Release(lpAdrBook);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                Marshal.ReleaseComObject(objSession);
                            }
                        }
                    }
                    finally
                    {
                        Marshal.Release(lpMAPISession);
                    }
                }
            }
            else
            {
                // An uninitializable MAPI subsystem is reported as an exception, whereas every
                // later failure in this method only yields null.
                throw new ApplicationException("MAPI can not be initialized.");
            }
            return null;
        }

        /// <summary>
        /// Reads one string property from a COM object that supports IMessage, by asking for that
        /// interface and calling HrGetOneProp. Returns an empty string for a null object, a failed
        /// interface query or a missing value, and rethrows any exception from the read.
        /// </summary>
        private static string GetMAPIProp(object oMAPIObject, uint uiPropertyTag)
        {
            if (oMAPIObject == null)
            {
                return "";
            }

            string tmpVal = "";
            IntPtr ptrSPropValue = IntPtr.Zero;
            IntPtr ptrIUnknown = IntPtr.Zero;
            IntPtr ptrIMessage = IntPtr.Zero;
            try
            {
                // The result of MAPIInitialize is not checked, so later calls decide success.
                MAPI.MAPIInitialize(IntPtr.Zero);

                ptrIUnknown = Marshal.GetIUnknownForObject(oMAPIObject);

                // The interface ID is passed by reference to QueryInterface; a non-zero result
                // means the object does not expose that interface and an empty string is returned.
                Guid IMessage = new Guid("00020303-0000-0000-C000-000000000046");
                int hResult = Marshal.QueryInterface(ptrIUnknown, ref IMessage, out ptrIMessage);

                if (hResult != 0)
                {
                    return "";
                }

                try
                {
                    // Only a null value pointer is treated as failure; the HRESULT itself is not
                    // inspected.
                    hResult = MAPI.HrGetOneProp(ptrIMessage, uiPropertyTag, out ptrSPropValue);

                    if (ptrSPropValue == IntPtr.Zero)
                    {
                        return "";
                    }

                    SPropValue pV = (SPropValue)Marshal.PtrToStructure(ptrSPropValue, typeof(SPropValue));
                    // Value is treated as a pointer to an ANSI string, so only string-typed tags
                    // give meaningful text.
                    tmpVal = Marshal.PtrToStringAnsi(new IntPtr(pV.Value));
                }
                catch (Exception exc)
                {
                    throw exc;
                }
            }
            finally
            {
                // Frees the property buffer and releases both interface pointers on every path,
                // including the early returns inside the try.
                if (ptrSPropValue != IntPtr.Zero)
                {
                    MAPI.MAPIFreeBuffer(ptrSPropValue);
                }

                if (ptrIMessage != IntPtr.Zero)
                {
                    Marshal.Release(ptrIMessage);
                }

                if (ptrIUnknown != IntPtr.Zero)
                {
                    Marshal.Release(ptrIUnknown);
                }
            }

            return tmpVal;
        }


        /// <summary>
        /// Builds the sender's record through Redemption. Exchange senders use the RDO sender's
        /// SMTP address and names, and all others use SenderEmailAddress and SenderName. Returns
        /// null when the item cannot be converted, and an empty record when reading the fields
        /// fails.
        /// </summary>
        internal static CMEmailAddress GetSenderEmailAddressRDO(Microsoft.Office.Interop.Outlook.MailItem olMailItem)
        {
            using (Log.VerboseCall())
            {
                RDOMail rdoMail = null;
                string emailType = "";
                PropertyAccessor pa = null;
                CMEmailAddress emailAddress;

                try
                {
                    // Wraps the Outlook item as a Redemption mail object from the add-in's shared
                    // Redemption session; any failure returns null, which GetSenderEmailAddress
                    // does not check for.
                    rdoMail = (RDOMail)AddinModule.CurrentInstance.RedemptionSession.GetRDOObjectFromOutlookObject(olMailItem);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return null;
                }

                if (rdoMail == null)
                {
                    Log.Error("Null MailItem argument");
                    return null;
                }

                // When Redemption reports no sender type, the Outlook SenderEmailType is tried,
                // then a raw MAPI property read by tag through PropertyAccessor.
                if (rdoMail.SenderEmailType == null)
                {
                    Log.Warn("Null SenderEmailType; trying fallbacks");
                    if (!string.IsNullOrEmpty(olMailItem.SenderEmailType))
                    {
                        emailType = olMailItem.SenderEmailType;
                    }
                    else
                    {
                        pa = olMailItem.PropertyAccessor;
                        try
                        {
                            // A failure here leaves emailType empty, which then falls into the
                            // SMTP guess below.
                            emailType = pa.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x0C1E001F").ToString();
                            Log.Debug("Sender type retrieved from fallback PA");
                        }
                        catch (Exception exc)
                        {
                            Log.Error(exc);
                        }
                    }
                }
                else
                    emailType = rdoMail.SenderEmailType;

                // Only the empty string is replaced; the RDO or Outlook value is used as it is
                // when it is non-empty.
                if (emailType == "")
                {
                    Log.Warn("Cannot determine sender type; guessing it's SMTP-based");
                    emailType = "SMTP";
                }

                emailAddress = new CMEmailAddress();

                try
                {
                    try
                    {
                        Log.VerboseFormat("Getting CMEmailAddress object from email '{0}' for sender '{1}' (SenderEmailAddress val = '{2}'; Type = {3})...",
                            rdoMail.Subject, rdoMail.SenderName, rdoMail.SenderEmailAddress, emailType);
                    }
                    catch (Exception exc)
                    {
                        Log.Error(exc);
                    }

                    // Exchange?
                    if (emailType.ToLower() == "ex")
                    {
                        // Types that equal ex in any letter case take the Exchange path;
                        // everything else, including values other than SMTP, takes the SMTP path.
                        RDOAddressEntry sender = null;
                        try
                        {
                            sender = rdoMail.Sender;
                            if (sender == null)
                            {
                                Log.Warn("Unexpected - null Sender");
                            }
                            else
                            {
                                // Redemption's SMTPAddress gives the SMTP form for Exchange
                                // senders, so no address-book lookup is needed here.
                                emailAddress.EmailAddress = sender.SMTPAddress;
                                emailAddress.FirstName = sender.FirstName;
                                emailAddress.LastName = sender.LastName;
                                emailAddress.DisplayName = sender.Name;
                                Log.VerboseFormat("Returning from EX sender: Name: {0}; Address: {1}", emailAddress.DisplayName, emailAddress.EmailAddress);
                            }
                        }
                        catch (Exception exc) { Log.Error(exc); }

                        if (sender != null)
                        {
                            Marshal.ReleaseComObject(sender);
                            sender = null;
                        }
                    }
                    else
                    {
                        //SMTP
                        if (string.IsNullOrEmpty(rdoMail.SenderEmailAddress))
                        {
                            // A missing sender address becomes an empty string, which
                            // GetSenderEmailAddress uses as its signal to try the Outlook
                            // fallbacks.
                            emailAddress.EmailAddress = string.Empty;
                        }
                        else
                        {
                            emailAddress.EmailAddress = rdoMail.SenderEmailAddress;
                        }
                        emailAddress.DisplayName = rdoMail.SenderName;
                        Log.VerboseFormat("Returning from SMTP sender: {0}", emailAddress.EmailAddress);
                    }

                    // Lowercasing happens only for a non-empty address, so both paths give
                    // lowercase output.
                    if (string.IsNullOrEmpty(emailAddress.EmailAddress))
                        Log.Warn("SenderEmailAddress not found");
                    else
                        emailAddress.EmailAddress = emailAddress.EmailAddress.ToLower();

                    return emailAddress;
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return new CMEmailAddress();
                }
            }
        }

        /// <summary>
        /// After a change to the To, CC or BCC field, works out the main recipient (Master) and
        /// every other recipient address on the item (Others). The new entry is found with
        /// GetNewRecipientFromCollection, or, when there is none, the whole field text is used as a
        /// name. Master is then matched by display name with GetCMEmailAddressByAddress. Returns
        /// null for an empty field or an unmatched unchanged field.
        /// </summary>
        internal static RecipientData GetUpdatedRecipientData(MailItem mailItem, string previousRecipients, OlMailRecipientType recipentType)
        {
            using (Log.VerboseCall())
            {
                string recipients = "";
                string addedRecipient = "";
                RecipientData recipientData = new RecipientData();

                try
                {
                    // The field strings hold semicolon-separated display names; other recipient
                    // types leave recipients empty, which returns null below.
                    switch (recipentType)
                    {
                        case OlMailRecipientType.olTo:
                            recipients = mailItem.To;
                            break;
                        case OlMailRecipientType.olCC:
                            recipients = mailItem.CC;
                            break;
                        case OlMailRecipientType.olBCC:
                            recipients = mailItem.BCC;
                            break;
                    }

                    // An empty field, such as the last To recipient having been removed, gives
                    // null instead of a record.
                    if (string.IsNullOrEmpty(recipients))
                    {
                        Log.Verbose("No recipients; returning null");
                        return null;
                    }

                    // Do a comparison of previous recipient vs. new
                    addedRecipient = GetNewRecipientFromCollection(recipients, previousRecipients);

                    // No new entry detected: the whole field is treated as one name. To "Alice
                    // Smith" matches that recipient, while an unchanged "Alice; Bob" equals no
                    // single name, so null is returned.
                    if (addedRecipient == null)
                    {
                        // Matching is by display name, not by address; see
                        // GetCMEmailAddressByAddress.
                        recipientData.Master = GetCMEmailAddressByAddress(mailItem, recipients);

                        if (recipientData.Master == null)
                        {
                            Log.Warn("Null Master; returning null");
                            return null; // We were unable to match the recipient from the list
                        }
                    }
                    else
                    {
                        // A new entry whose name does not match any recipient leaves Master null;
                        // the method still goes on and fills Others.
                        recipientData.Master = GetCMEmailAddressByAddress(mailItem, addedRecipient);
                    }

                    // Others starts with every address of the changed field's own type, Master
                    // included, and is then extended with the other two types.
                    var emails = GetEmailAddressesListByType(mailItem, recipentType);
                    recipientData.Others = new List<string>();
                    recipientData.Others.AddRange(emails);

                    // The Type written on Master here is To, CC or BCC in upper case, which
                    // differs from the Cc and Bcc spelling used in GetOnlyRecipient.
                    switch (recipentType)
                    {
                        case OlMailRecipientType.olTo:
                            if (recipientData.Master == null)
                            {
                                Log.Warn("Null Master");
                            }
                            else
                            {
                                // The other fields are read only when their strings are non-empty,
                                // saving a pass over Recipients.
                                recipientData.Master.Type = "To";
                            }

                            if (!string.IsNullOrEmpty(mailItem.CC))
                            {
                                emails = GetEmailAddressesListByType(mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC);
                                recipientData.Others.AddRange(emails);
                            }
                            if (!string.IsNullOrEmpty(mailItem.BCC))
                            {
                                emails = GetEmailAddressesListByType(mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC);
                                recipientData.Others.AddRange(emails);
                            }
                            break;
                        case OlMailRecipientType.olCC:
                            if (recipientData.Master == null)
                            {
                                Log.Warn("Null Master");
                            }
                            else
                            {
                                // For a CC change, To and BCC addresses are added to Others.
                                recipientData.Master.Type = "CC";
                            }

                            if (!string.IsNullOrEmpty(mailItem.To))
                            {
                                emails = GetEmailAddressesListByType(mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo);
                                recipientData.Others.AddRange(emails);
                            }

                            if (!string.IsNullOrEmpty(mailItem.BCC))
                            {
                                emails = GetEmailAddressesListByType(mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olBCC);
                                recipientData.Others.AddRange(emails);
                            }
                            break;
                        case OlMailRecipientType.olBCC:
                            if (recipientData.Master == null)
                            {
                                Log.Warn("Null Master");
                            }
                            else
                            {
                                recipientData.Master.Type = "BCC";
                            }

                            if (!string.IsNullOrEmpty(mailItem.To))
                            {
                                emails = GetEmailAddressesListByType(mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olTo);
                                recipientData.Others.AddRange(emails);
                            }

                            if (!string.IsNullOrEmpty(mailItem.CC))
                            {
                                emails = GetEmailAddressesListByType(mailItem, Microsoft.Office.Interop.Outlook.OlMailRecipientType.olCC);
                                recipientData.Others.AddRange(emails);
                            }

                            break;
                    }

                    if (recipientData.Master == null)
                    {
                        Log.Warn("Null Master");
                    }
                    else
                    {
                        Log.VerboseFormat("Removing master email from list of recipients in Others'{0}'", recipientData.Master.EmailAddress);
                        // Removes Master's address once; List.Remove is exact and case-sensitive,
                        // and only the first occurrence goes, so a duplicate from another field
                        // stays.
                        recipientData.Others.Remove(recipientData.Master.EmailAddress);
                    }
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }

                // Errors are logged and the partly filled record is returned rather than null.
                return recipientData;
            }
        }
        /// <summary>
        /// Reads a message security flags property from the item. Returns true only when that read
        /// fails; a value of 1 is logged and otherwise every value yields false, so tracking always
        /// proceeds when the property can be read. The settings argument is not read.
        /// </summary>
        internal static bool IsExternalContentBlocked(Microsoft.Office.Interop.Outlook.MailItem mailItem, CMSettings settings)
        {
            using (Log.VerboseCall())
            {
                try
                {
                    string message_security_flags = @"http://schemas.microsoft.com/mapi/proptag/0x10960003";
                    // The default 0 is replaced by the read; the variable is set up so val.Equals
                    // below has a non-null object.
                    object val = 0;
                    try
                    {
                        val = mailItem.PropertyAccessor.GetProperty(message_security_flags);
                    }
                    catch (Exception exc)
                    {
                        Log.Error(exc);
                        // Unreadable item: true makes PrepareNewMailItemOnCompose stop processing.
                        return true; //Stop if mailItem cannot be accessed
                    }

                    // Equals(1) compares with a boxed int, so only an int value of 1 matches.
                    if (val.Equals(1))
                    {
                        Log.Warn("External content blocked - but now ALLOWING tracking");
                        return false; //Allowing tracking for now
                    }

                    return false;
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return false;
                }
            }
        }

        /// <summary>
        /// Set only after a complete successful pass of LoadExchangeAccounts; while false, every
        /// call repeats the work.
        /// </summary>
        internal static bool ExchangeAccountsLoaded { get; set; }

        /// <summary>
        /// Fills RedemptionUtils.ExchangeAccounts with one entry per Outlook Exchange account that
        /// has a matching primary or delegate Exchange mailbox store in Redemption, with its
        /// Autodiscover XML. Skipped when already loaded, on Outlook 2007, or when the list was
        /// filled elsewhere.
        /// </summary>
        public static void LoadExchangeAccounts()
        {
            using (Log.DebugCall())
            {
                if (ExchangeAccountsLoaded)
                {
                    Log.Verbose("Exchange accounts already loaded");
                    return;
                } 

                // The namespace, accounts and Redemption stores are fetched before the try, so
                // failures there go to the caller.
                var olNameSpace = AddinModule.CurrentInstance.OutlookApp.GetNamespace("MAPI");
                var olAccounts = olNameSpace.Accounts;
                var stores = AddinModule.CurrentInstance.RedemptionSession.Stores;
                try
                {
                    // The early return does not set ExchangeAccountsLoaded, so this check runs
                    // again on every call.
                    if (AddinModule.CurrentInstance.IsOutlook2007)
                    {
                        Log.Warn("Skipping for Outlook 2007");
                        return;
                    }

                    // A list already present is accepted as it is; this path also leaves
                    // ExchangeAccountsLoaded false.
                    if (RedemptionUtils.ExchangeAccounts != null)
                    {
                        Log.InfoFormat("{0} Exchange accounts already preloaded", RedemptionUtils.ExchangeAccounts.Count);
                        return;
                    }

                    // Get all accounts from MAPINameSpace
                    Log.InfoFormat("Checking {0} accounts", olAccounts.Count);
                    // Accounts are 1-based; each one is released at the end of its iteration
                    // whether or not it was used.
                    for (int i = 1; i <= olAccounts.Count; i++)
                    {
                        Microsoft.Office.Interop.Outlook.Account olAccount = olAccounts[i];
                        if (olAccount.AccountType == OlAccountType.olExchange)
                        {
                            //Exchange account found, fetch it's properties
                            //olAccount.UserName might be the AD account - therefore is not the actual user account
                            ExchangeAccount eaccount = null;
                            // Each Exchange account is paired with the first store whose
                            // Redemption account name equals the Outlook account's display name
                            // and whose kind is a primary or delegate Exchange mailbox. Accounts
                            // without such a store are skipped.
                            for (int j = 1; j <= stores.Count; j++)
                            {
                                RDOStore redemptionStore = stores[j];
                                RDOAccount redemptionAccount = redemptionStore.StoreAccount;
                                if (redemptionAccount != null)
                                {
                                    //NPD-2162: handle delegates
                                    if ((redemptionAccount.Name == olAccount.DisplayName) && ((redemptionStore.StoreKind == TxStoreKind.skPrimaryExchangeMailbox) ||
                                                                                                (redemptionStore.StoreKind == TxStoreKind.skDelegateExchangeMailbox)))
                                    {
                                        // The account's SMTP address and display name come from
                                        // Outlook, while the store comes from Redemption.
                                        eaccount = new ExchangeAccount(redemptionStore, olAccount.SmtpAddress, olAccount.DisplayName);
                                        break;
                                    }
                                }
                            }

                            try
                            {
                                if (eaccount != null)
                                {
                                    // GetProperty returns null when the member cannot be read;
                                    // ToString on that null throws, the catch logs it, and the
                                    // account is not added.
                                    eaccount.AutodiscoverXML = GetProperty(olAccount, "AutoDiscoverXml").ToString();
                                    if (!string.IsNullOrEmpty(eaccount.AutodiscoverXML))
                                        Log.InfoFormat("Autodiscover for account '{0}' ({1}: {2}): {3}",
                                            olAccount.DisplayName, olAccount.UserName, olAccount.SmtpAddress, eaccount.AutodiscoverXML);
                                    else
                                        Log.WarnFormat("Could not get AutodiscoverXml for account for '{0}' ({1}: {2})",
                                            olAccount.DisplayName, olAccount.UserName, olAccount.SmtpAddress);
                                    //Only Exchange accounts are of interest at this point
                                    if (RedemptionUtils.ExchangeAccounts == null)
                                        RedemptionUtils.ExchangeAccounts = new List<ExchangeAccount>();
                                    // The list is created on the first successful account, so it
                                    // stays null when no Exchange account qualifies, and the
                                    // preloaded check above stays false for later calls.
                                    RedemptionUtils.ExchangeAccounts.Add(eaccount);
                                }
                            }
                            catch (Exception exc) { Log.Error(exc); }
                        }
                        else
                        {
                            Log.VerboseFormat("Skipping account '{0}' ({1} - {2}; Type: {3}", olAccount.DisplayName, olAccount.UserName, olAccount.SmtpAddress, olAccount.AccountType);
                        }
                        if (olAccount != null)
                        {
                            Marshal.ReleaseComObject(olAccount);
                        }
                    }

                    // Reached only when the loop finishes; an exception on the way leaves the flag
                    // false so the next call retries, and accounts already added stay in the list.
                    ExchangeAccountsLoaded = true;
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }
                finally
                {
                    // The accounts collection is released; the namespace reference is only set to
                    // null.
                    if (olAccounts != null)
                    {
                        Marshal.ReleaseComObject(olAccounts);
                    }
                    olAccounts = null;
                    olNameSpace = null;
                }
            }
        }

        /// <summary>
        /// Prepares a newly opened compose window for tracking: refuses sent items and items whose
        /// security flags cannot be read, removes tracking images already in the Word document, and
        /// records the document's existing hyperlinks. Returns true only when every step finished.
        /// </summary>
        internal static bool PrepareNewMailItemOnCompose(Microsoft.Office.Interop.Outlook.MailItem mailItem, Microsoft.Office.Interop.Word.Document wordDoc, CMSettings settings, out bool externalContentBlocked, out List<string> preExistingLinks, out bool trackingImageRemoved)
        {
            using (Log.VerboseCall())
            {
                // The out parameters are set first so they have defined values on every return
                // path, including the exception path.
                externalContentBlocked = false;
                trackingImageRemoved = false;
                preExistingLinks = new List<string>();

                try
                {
                    // Already-sent items are not modified.
                    if (mailItem.Sent)
                    {
                        Log.Warn("Sent = true! Returning false.");
                        return false;
                    }

                    // With the current IsExternalContentBlocked, this is true only when the item's
                    // property could not be read.
                    externalContentBlocked = OutlookUtility.IsExternalContentBlocked(mailItem, settings);
                    if (externalContentBlocked)
                    {
                        Log.Warn("External content not allowed.");
                        return false;
                    }

                    // On new compose (ie, NewInspector is called) - remove any previous pre-existing tracking images
                    trackingImageRemoved = RemoveTrackingImageUsingWord(wordDoc);
                    // Images are removed before links are gathered, so the stored link list
                    // reflects the document after cleanup.
                    if (trackingImageRemoved)
                    {
                        Log.WarnFormat("Tracker removed in email '{0}'", mailItem.Subject);
                    }

                    // Get list of hyperlinks to prevent multiple hyperlink instances added
                    preExistingLinks = GetHyperlinksFromInspectorUsingWord(wordDoc);

                    // An exception from the link collection leaves trackingImageRemoved as set
                    // above while the method returns false.
                    return true;
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }

                Log.Warn("Returning false");
                return false;
            }
        }

        /// <summary>
        /// Deletes every inline shape in the Word document whose linked source path contains the
        /// tracking image URL prefix. Returns true when at least one shape was deleted, and false
        /// for a null document, no matches or an error before the end.
        /// </summary>
        internal static bool RemoveTrackingImageUsingWord(Microsoft.Office.Interop.Word.Document wordDoc)
        {
            using (Log.VerboseCall())
            {
                bool retVal = false;
                if (wordDoc == null)
                {
                    Log.Error($"WordEditor not found.");
                    return false;
                }
                try
                {
                    int removeCount = 0;
                    Microsoft.Office.Interop.Word.InlineShapes inlineShapes = null;
                    inlineShapes = wordDoc.InlineShapes;
                    Microsoft.Office.Interop.Word.InlineShape inlineShape = null;
                    Log.VerboseFormat("Checking {0} InlineShape objects", inlineShapes.Count);
                    // Count is read again on each pass, and shapes are fetched by 1-based index.
                    for (int i = 1; i <= inlineShapes.Count; i++)
                    {
                        try
                        {
                            inlineShape = inlineShapes[i];
                            // Only linked shapes are considered; embedded pictures have no
                            // LinkFormat and are skipped. The match is a case-sensitive substring
                            // test on SourceFullName.
                            if ((inlineShape.LinkFormat != null) && inlineShape.LinkFormat.SourceFullName.Contains
                                (AddinModule.CurrentInstance.UrlEmailTrackingImagePrefix()))
                            {
                                Log.DebugFormat("Tracker image found at index {0}; deleting", i, inlineShape.LinkFormat.SourceFullName);
                                removeCount++;
                                inlineShape.Delete();
                                Log.Verbose("Image deleted");
                            }

                        }
                        catch (Exception exc) { Log.Error(exc); }
                        finally
                        {
                            // Each shape is released in the finally, so an error on one shape does
                            // not leak it, and the loop continues.
                            if (inlineShape != null)
                            {
                                Marshal.ReleaseComObject(inlineShape);
                            }
                            inlineShape = null;
                        }
                    }
                    // The result depends on how many shapes were deleted, not on how many were
                    // examined.
                    if (removeCount > 0)
                    {
                        Log.VerboseFormat("{0} tracking images removed", removeCount);
                        retVal = true;
                    }
                    // The collection is released only on the success path.
                    if (inlineShapes != null)
                    {
                        Marshal.ReleaseComObject(inlineShapes);
                        inlineShapes = null;
                    }

                    return retVal;

                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                    return false;
                }
            }
        }
    }
}
