/*
 * Builds a tree of recipient groups from a Redemption recipient collection. Each entry becomes a
 * mail-merge recipient, and distribution lists and dynamic distribution groups become subgroups of
 * their members under one top-level CMExchangeGroup. ProcessSelectedRecipients passes each
 * recipient's address entry to ProcessAddressEntry, which branches on the entry's display type.
 * Lists are read by ProcessAddressEntriesExecSQL, which queries the list's MAPI table and recurses
 * through CreateGroupFromDL, sending entries without a contact back to ProcessAddressEntry.
 * Dynamic groups are expanded through EWSHelper after a credential check in ValidateForDDGs, which
 * is cached on success. A returned Exception or the DDGFoundWithoutAuthentication flag stops the
 * walk, and GetDLs and GetMembers read the finished tree.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using Redemption;
using TracerX;
using RenvaZo.Objects;

#endregion

namespace PrivoRia.Objects {
   public class RecipientProcessor {
      private static readonly Logger Log = Logger.GetLogger("RecipientProcessor");
      /// <summary>
      /// This exact text also works as a signal between methods. An Exception carrying it is
      /// returned up the call chain rather than thrown, and catch blocks recognise it by comparing
      /// ex.Message with this string.
      /// </summary>
      private string strNoDDGsPossible = "We have detected one or more Dynamic Distribution groups in the \"To\" field. Please turn aggregate on if you'd like to track to dynamic groups.";

      #region Constructors
      /// <summary>
      /// Creates a RecipientProcessor.
      /// </summary>
      /// <param name="rdoRecipients">Any recipients in thes object are processed and added to the Recipients property. These should
      /// be in the 'To' field as they are treated as the top level recipeients.</param>
      /// <param name="aggregateRecipientsEnabled">True to track recipients.</param>
      /// <param name="accountForDDGs">Exchange account used to authenticate before DDGs are expanded.</param>
      /// <param name="expandDDGs">If true, any DDGs found will be expanded.</param>
      /// <param name="getFullDDGContactDetails">If true, any expanded DDG will return contact details instead of addressEntry.</param>
      public RecipientProcessor(RDORecipients rdoRecipients, bool aggregateRecipientsEnabled, Sender accountForDDGs = null, bool expandDDGs = false, bool getFullDDGContactDetails = false,
         bool useWindowsAuth = false, bool expandDGsForMemberCountOnly = false, bool isDesktopMailMerge = false) {
         using (Log.VerboseCall()) { 
            // Only stored here. Nothing is read from the collection until
            // ProcessSelectedRecipients runs.
            this.rdoRecipients = rdoRecipients;
            // Assume no DDGs are found.
            DDGFoundWithoutAuthentication = false;
            // UseWindowsAuth only affects the Exchange connection check in ValidateForDDGs.
            // ExpandDGsForMemberCountOnly, set next, makes dynamic groups trigger that check even
            // when ExpandDDGs is false.
            UseWindowsAuth = useWindowsAuth;
            ExpandDGsForMemberCountOnly = expandDGsForMemberCountOnly;

            // If ExpandDDGs is true, accountForDDGs must not be null so that we can authenticate and expand the DDG.
            ExpandDDGs = expandDDGs;
            GetFullDDGContactDetails = getFullDDGContactDetails;
            AccountForDDGAuth = accountForDDGs;
            // AggregateRecipientsEnabled is combined with DisableAggregateCount throughout. Lists
            // are expanded unless both are true.
            AggregateRecipientsEnabled = aggregateRecipientsEnabled;
            IsDesktopMailMerge = isDesktopMailMerge;

            // This one root is created once per instance, and every group and member found later
            // hangs off it. ProcessSelectedRecipients does not recreate it.
            TopLevelGroup = CMExchangeGroup.CreateTopLevelGroup(IsDesktopMailMerge);

            // Read once from the add-in settings. A later change to the setting does not affect an
            // existing processor.
            DisableAggregateCount = AddinModule.CurrentInstance.Settings.DisableAggregateCounting;
         }
      }
      #endregion


      /// <summary>
      /// Passed to the top-level group at construction. In ProcessAddressEntry it decides whether a
      /// dynamic group is expanded or only returned as one recipient.
      /// </summary>
      public bool IsDesktopMailMerge { get; private set; }

      /// <summary>
      /// When true together with AggregateRecipientsEnabled, CreateGroupFromDL and
      /// CreateGroupFromDDG return null without building a group, and ProcessAddressEntry does not
      /// expand lists.
      /// </summary>
      public bool DisableAggregateCount { get; private set; }

      /// <summary>
      /// If this Exchange authentication is successful, any DDGs will be expanded.
      /// </summary>
      public Sender AccountForDDGAuth { get; set; }

      /// <summary>
      /// Used to avoid trying to authenticated multiple times.
      /// </summary>
      private bool DDGCredentialsChecked { get; set; }

      /// <summary>
      /// Set to true upon an add-in instance where a Dynamic Distribtution Group was found and authentication was not provided.
      /// </summary>
      public bool DDGFoundWithoutAuthentication { get; private set; }

      /// <summary>
      /// If true, AccountForDDGs must not be null and must contain Exchange authentication information.
      /// </summary>
      private bool ExpandDDGs { get; set; }

      /// <summary>
      /// On its own this flag makes a dynamic group run the credential check without expanding it.
      /// With ExpandDDGs false, such a group then sets DDGFoundWithoutAuthentication, which stops
      /// further processing.
      /// </summary>
      private bool ExpandDGsForMemberCountOnly { get; set; }

      /// <summary>
      /// When expanding DDGs, if this property is true, all details on each expanded entry will be returned. This is usually not needed for open/replied counting and this off by default.
      /// </summary>
      private bool GetFullDDGContactDetails { get; set; }

      /// <summary>
      /// Incoming list of Recipients.
      /// </summary>
      private RDORecipients rdoRecipients { get; set; }

      /// <summary>
      /// Fetched from the add-in each time. It is used to resolve the EntryID values read from list
      /// tables into full address entries.
      /// </summary>
      private RDOSession RedemptionSession
      {
         get { return AddinModule.CurrentInstance.RedemptionSession; }
      }

      /// <summary>
      /// Passed to EWSHelper.ValidateExchangeConnection when a dynamic group needs credentials
      /// checked.
      /// </summary>
      public bool UseWindowsAuth { get; private set; }

      /// <summary>
      /// When true, a list with an SMTP address is added as a recipient in its own right. A dynamic
      /// group that is not expanded can then also be added as a single recipient instead of
      /// aborting.
      /// </summary>
      protected bool AggregateRecipientsEnabled { get; private set; }
      /// <summary>
      /// Root of the recipient tree. Top-level entries and entries without a contact are added here
      /// directly, and lists are added beneath it as subgroups.
      /// </summary>
      protected CMExchangeGroup TopLevelGroup { get; private set; }


      #region Static methods
      /// <summary>
      /// Returns one URL-encoded name per group, in input order. A null list throws from the
      /// foreach.
      /// </summary>
      public static List<string> GetGroupNamesUrlEncoded(List<CMExchangeGroup> groups) {
         var list = new List<string>();
         foreach (var group in groups) {
            list.Add(HttpUtility.UrlEncode(group.Name));
         }
         return list;
      }

      /// <summary>
      /// Groups with a null Address are skipped, so the result can be shorter than the input.
      /// </summary>
      public static List<string> GetGroupAddresses(List<CMExchangeGroup> groups) {
         var list = new List<string>();
         foreach (var group in groups) {
            if (group.Address != null) {
               list.Add(group.Address);
            }
         }
         return list;
      }

      // Just simpler code
      public static CMRecipient GetFirstRecipient(List<CMRecipient> list) {
         // Returns the first recipient whose EmailAddress has non-whitespace text, or null when no
         // recipient qualifies or the list is empty.
         return list.FirstOrDefault(recipient => !string.IsNullOrWhiteSpace(recipient.EmailAddress));
      }

      /// <summary>
      /// Applies the same non-blank email rule to a mail-merge recipient collection.
      /// </summary>
      public static MailMergeRecipient GetFirstRecipient(MailMergeRecipients list) {
         return list.FirstOrDefault(mmRecipient => !string.IsNullOrWhiteSpace(mmRecipient.EmailAddress));
      }

      private static CMRecipient CreateCMRecipientFromAddressEntry(RDOAddressEntry rdoAE, rdoMailRecipientType recipientType) {
         // The entry's Name fills both the name and display-name arguments, and the recipient is
         // marked as a GAL entry.
         var cmRecip = new CMRecipient(rdoAE.EntryID,  rdoAE.Name, rdoAE.Name, rdoAE.SMTPAddress, recipientType, rdoAE.Type, CMRecipient.DataTypes.GAL);
         // The optional fields share one try. If reading one of them fails, the fields already
         // copied stay set, the error is logged, and the partly filled recipient is still
         // returned.
         try {
            cmRecip.CompanyName = rdoAE.CompanyName;
            cmRecip.FirstName = rdoAE.FirstName;
            cmRecip.LastName = rdoAE.LastName;
            cmRecip.Department = rdoAE.Department;
            cmRecip.JobTitle = rdoAE.JobTitle;
            cmRecip.OfficeLocation = rdoAE.OfficeLocation;
            } catch (Exception ex) {
         Log.Error(ex);
         }
         return cmRecip;
      }
      #endregion

      #region Public methods
      /// <summary>
      /// Get a List of CMExchangeGroup item of all the distributions lists (group of members within the 'List' property).
      /// </summary>
      public List<CMExchangeGroup> GetDLs()
      {
         // Keeps only groups created with isRecipientLevel true. Only ProcessSelectedRecipients
         // passes true, so these are the lists entered directly as recipients; lists nested inside
         // them are created with the default false.
         return TopLevelGroup.AllSubGroups.Where(g => g.IsRecipientLevel).ToList();
      }

      /// <summary>
      /// Get a List of CMRecipient item of all the individual recipeints in the Recipient list.
      /// Note, recipients may be anywhere in the list or its subgroups.
      /// </summary>
      public List<MailMergeRecipient> GetMembers() {
         // Copies the members into a new list, so the caller can change the result without
         // touching the group.
         List<MailMergeRecipient> list = new List<MailMergeRecipient>();
         list.AddRange(TopLevelGroup.AllMembers);
         return list;
      }
      #endregion

      #region Private methods
      /// <summary>
      /// Expands a DL and performs the neccesary logic on DLs and DDLs
      /// </summary>
      private CMExchangeGroup CreateGroupFromDL(CMExchangeGroup targetGroup, RDOAddressEntry rdoAE, CMExchangeGroup.GroupTypes groupType, RDOAddressEntries rdoAEs, bool fromRDODistList, int sourceRecipientType, bool isRecipientLevel = false) {
         // This condition equals "not (aggregate enabled and counting disabled)". For example,
         // Aggregate true with Disable true yields null and no group; Aggregate false yields a
         // group whatever the setting.
         if ((AggregateRecipientsEnabled && !DisableAggregateCount) || !AggregateRecipientsEnabled) {
            // The group is added to targetGroup before its members are read, so nested lists found
            // while reading it have a parent to attach to.
            CMExchangeGroup cmGroup = CMExchangeGroup.AddGroup(targetGroup, rdoAE.Name, rdoAE.SMTPAddress, groupType, null, isRecipientLevel);
            // The row loop reports the dynamic-group signal as a returned Exception. It is
            // rethrown here so the callers' catch blocks can match it by message.
            object processResults = ProcessAddressEntriesExecSQL(cmGroup, rdoAEs, fromRDODistList, sourceRecipientType);
            if (processResults is Exception)
               throw processResults as Exception;
            else {
               return cmGroup;
            }
         }
         // Callers in this file ignore the returned group, so null here only means nothing was
         // built.
         return null;
      }

      private CMExchangeGroup CreateGroupFromDDG(CMExchangeGroup targetGroup, RDOAddressEntry rdoAE, bool fullDDGContactDetails, bool isRecipientLevel = false) {
         if ((AggregateRecipientsEnabled && !DisableAggregateCount) || !AggregateRecipientsEnabled) {
            CMExchangeGroup cmGroup = null;
            // Members come from EWS by the group's SMTP address. When EWS returns null, no group
            // is added and null is returned.
            List<CMRecipient> members = EWSHelper.ExpandDistributionLists(rdoAE.SMTPAddress, fullDDGContactDetails);
            if (members != null)
               cmGroup = CMExchangeGroup.AddGroup(targetGroup, rdoAE.Name, rdoAE.SMTPAddress, CMExchangeGroup.GroupTypes.DynamicDistributionList, members, isRecipientLevel);
            return cmGroup;
         }
         return null;
      }

      /// <summary>
      /// Requires a targetGroup to add members to.
      /// </summary>
      private object ProcessAddressEntriesExecSQL(CMExchangeGroup targetGroup, RDOAddressEntries rdoAES, bool fromRDODistList, int sourceRecipientType)
      {
         using (Log.VerboseCall()) {
            // Both arguments are required. The group receives the members, and the entries supply
            // the MAPI table to query.
            if (targetGroup == null)
               throw new ArgumentNullException("targetGroup");

            if (rdoAES == null)
               throw new ArgumentNullException("rdoAES");

            Log.VerboseFormat("targetGroup: {0}, fromRDODistList={1}", targetGroup, fromRDODistList);

            // The query below runs against this table of the list's entries, not against each
            // address entry object, so one call reads all rows.
            MAPITable rdoTable = rdoAES.MAPITable;

            //////////////////////////
            ////////  COLUMNS    /////
            //////////////////////////
            string NAME_SMTP = "http://schemas.microsoft.com/mapi/proptag/0x3002001F";
            // Column names are MAPI property URLs used as quoted identifiers in the ExecSQL query.
            // The *_CDO and DAV names form the column set used when the entries come from a list
            // member collection.
            string NAME_DISPLAY_NAME = "http://schemas.microsoft.com/mapi/proptag/0x3001001F";
            string DISPLAY_TYPE = "http://schemas.microsoft.com/mapi/proptag/0x39000003";
            string ENTRY_ID = "EntryID";
            string NAME_COMPANY_NAME = "http://schemas.microsoft.com/mapi/proptag/0x3A16001F";
            string NAME_FIRST_NAME = "http://schemas.microsoft.com/mapi/proptag/0x3A06001F";
            string NAME_LAST_NAME = "http://schemas.microsoft.com/mapi/proptag/0x3A11001F";
            string NAME_SMTP_ADDRESS = "http://schemas.microsoft.com/mapi/proptag/0x39FE001F";
            string STR_FILTER = "";
            // Stays null if ExecSQL throws, which the check after the try relies on.
            ADODB.Recordset recordSet = null;

            string DAV_SCHEMA_NAME = "DAV:displayname";

            //CDO Lib
            string NAME_SMTP_CDO = "http://schemas.microsoft.com/mapi/proptag/0x3002001E";
            string NAME_DISPLAY_NAME_CDO = "http://schemas.microsoft.com/mapi/proptag/0x3003001E";
            string NAME_DISPLAY_TYPE_CDO = "http://schemas.microsoft.com/mapi/proptag/0x0FFE0003";

            string OFFICE_LOCATION = "http://schemas.microsoft.com/mapi/proptag/0x3A19001F";
            string NAME_JOB_TITLE = "http://schemas.microsoft.com/mapi/proptag/0x3A17001F";
            string NAME_INITIALS = "http://schemas.microsoft.com/mapi/proptag/0x3A0A001F";
            string NAME_DEPARTMENT = "http://schemas.microsoft.com/mapi/proptag/0x3A18001F";

            try {
               if (!fromRDODistList) {
                  // The first format argument is a double quote, so each property URL is wrapped
                  // in quotes, while EntryID stays bare. This query selects the full set of name,
                  // type, company and optional detail columns.
                  STR_FILTER = string.Format(@"SELECT {0}{1}{0}, {0}{2}{0}, {0}{3}{0}, {0}{4}{0}, EntryID, {0}{5}{0}, {0}{6}{0}, {0}{7}{0}, {0}{8}{0}, {0}{9}{0}, {0}{10}{0}, {0}{11}{0} From Folder"
                     , '"'
                     , NAME_SMTP
                     , NAME_COMPANY_NAME
                     , NAME_DISPLAY_NAME
                     , DISPLAY_TYPE
                     , NAME_FIRST_NAME
                     , NAME_SMTP_ADDRESS
                     , NAME_LAST_NAME
                     , OFFICE_LOCATION
                     , NAME_JOB_TITLE
                     , NAME_INITIALS
                     , NAME_DEPARTMENT
                     );
               }
               else {
                  // For list members, only six columns are selected: the SMTP and display-name CDO
                  // columns, the DAV display name, DISPLAY_TYPE, EntryID and the CDO display-type
                  // column. Reads in the fromRDODistList branches below must stay within these.
                  STR_FILTER = string.Format(@"SELECT {0}{1}{0}, {0}{3}{0}, {0}{4}{0}, EntryID, {0}{6}{0}, {0}{7}{0} From Folder"
                     , '"'
                     , NAME_SMTP_CDO
                     , NAME_COMPANY_NAME
                     , DAV_SCHEMA_NAME
                     , DISPLAY_TYPE
                     , NAME_FIRST_NAME
                     , NAME_DISPLAY_NAME_CDO
                     , NAME_DISPLAY_TYPE_CDO
                     );
               }
               // ExecSQL returns an object that is cast to an ADO recordset. A failed cast lands
               // in the same catch as a failed query.
               recordSet = (ADODB.Recordset)rdoTable.ExecSQL(STR_FILTER);
            } catch (Exception ex) {
               Log.Error(ex);
               // A failed query returns null, which callers treat as no signal. The group created
               // by CreateGroupFromDL then stays empty.
               return null;
            }

            if (recordSet != null) {
               // Every path through the body must advance the recordset. Paths that use continue
               // skip the MoveNext at the end of the loop, so each one calls MoveNext itself
               // first.
               while (!recordSet.EOF) {
                  // Per-row COM references are kept outside the try so that the finally at the end
                  // of the row can release them.
                  RDODistListItem rdoDLItem = null;
                  RDOAddressEntries childMembers = null;
                  RDOAddressEntry childRDOAE = null;

                  try {

                     // Defaults apply when a column is DBNull. A row whose DISPLAY_TYPE is null
                     // keeps displayType 0 and is handled by the first case below.
                     string addressType = "";
                     string displayName = "";

                     int recipientType = 0;
                     int displayType = 0;

                     if (!fromRDODistList) {
                        // addressType is taken from the NAME_SMTP column here and from
                        // NAME_SMTP_CDO for list members. It is later compared with "FAX" and
                        // "SMTP".
                        if (recordSet.Fields[NAME_SMTP].Value != DBNull.Value)
                           addressType = recordSet.Fields[NAME_SMTP].Value.ToString();

                        if (recordSet.Fields[NAME_DISPLAY_NAME].Value != DBNull.Value)
                           displayName = recordSet.Fields[NAME_DISPLAY_NAME].Value.ToString();
                     }
                     else {
                        if (recordSet.Fields[NAME_SMTP_CDO].Value != DBNull.Value)
                           addressType = recordSet.Fields[NAME_SMTP_CDO].Value.ToString();

                        if (recordSet.Fields[NAME_DISPLAY_TYPE_CDO].Value != DBNull.Value)
                           recipientType = Convert.ToInt16(recordSet.Fields[NAME_DISPLAY_TYPE_CDO].Value.ToString());

                        if (recordSet.Fields[DAV_SCHEMA_NAME].Value != DBNull.Value)
                           displayName = recordSet.Fields[DAV_SCHEMA_NAME].Value.ToString();
                     }

                     // The value is converted through its string form. Non-numeric text throws,
                     // the row-level catch logs it, and the loop moves on to the next row.
                     if (recordSet.Fields[DISPLAY_TYPE].Value != DBNull.Value)
                        displayType = Convert.ToInt16(recordSet.Fields[DISPLAY_TYPE].Value.ToString());

                     CMRecipient cmRecip = null;
                     Log.VerboseFormat("Processing address entry '{0}': displayType: '{3}'; addressType: {1}; objectType: {2}; fromRDODistList: {4}", displayName, addressType, recipientType, displayType, fromRDODistList);

                     // FAX rows add nothing but still reach the MoveNext at the end of the loop.
                     if (addressType == "FAX") {
                        Log.Verbose("Skipping FAX recipient");
                     }
                     else {
                        // The display-type codes are grouped as the case comments in this method
                        // label them. Codes with no case add nothing.
                        switch (displayType) {
                           case 0:
                           case 6:
                           case 10: {
                                 // Rows from a non-member table get a recipient built straight
                                 // from the columns, with olTo as the type whatever
                                 // sourceRecipientType is. DBNull.ToString() gives an empty
                                 // string, so a missing name or address becomes "".
                                 if (!fromRDODistList) {
                                    cmRecip = new CMRecipient(recordSet.Fields[ENTRY_ID].Value.ToString(), recordSet.Fields[NAME_DISPLAY_NAME].Value.ToString(), recordSet.Fields[NAME_DISPLAY_NAME].Value.ToString(), recordSet.Fields[NAME_SMTP_ADDRESS].Value.ToString(), rdoMailRecipientType.olTo, addressType, CMRecipient.DataTypes.GAL);

                                    // Company name is copied only when present. First and last
                                    // name, on the next lines, are copied even when DBNull and so
                                    // become empty.
                                    if (recordSet.Fields[NAME_COMPANY_NAME].Value != DBNull.Value)
                                       cmRecip.CompanyName = recordSet.Fields[NAME_COMPANY_NAME].Value.ToString();

                                    cmRecip.FirstName = recordSet.Fields[NAME_FIRST_NAME].Value.ToString();
                                    cmRecip.LastName = recordSet.Fields[NAME_LAST_NAME].Value.ToString();

                                    // The optional detail columns have their own try, so a failure
                                    // here keeps the recipient built above instead of dropping the
                                    // row.
                                    try {
                                       if (recordSet.Fields[OFFICE_LOCATION].Value != DBNull.Value)
                                          cmRecip.OfficeLocation = recordSet.Fields[OFFICE_LOCATION].Value.ToString();

                                       if (recordSet.Fields[NAME_JOB_TITLE].Value != DBNull.Value)
                                          cmRecip.JobTitle = recordSet.Fields[NAME_JOB_TITLE].Value.ToString();

                                       if (recordSet.Fields[NAME_INITIALS].Value != DBNull.Value)
                                          cmRecip.Initials = recordSet.Fields[NAME_INITIALS].Value.ToString();

                                       if (recordSet.Fields[NAME_DEPARTMENT].Value != DBNull.Value)
                                          cmRecip.Department = recordSet.Fields[NAME_DEPARTMENT].Value.ToString();
                                    } catch (Exception ex) {
                                       Log.Error(ex);
                                    }
                                 }

                                 // type 10, displayType 0
                                 //Exchange maps LDAP type 6 exchange mail users to the SMPT object, however rdo maps smtp to 0 so I included this in the SMTP call as well
                                 if (displayType == 10 || addressType == "SMTP" || string.IsNullOrEmpty(addressType) || fromRDODistList) {
                                    // This branch runs for display type 10, for SMTP or empty
                                    // address types, and for every list member; other rows keep
                                    // the column-built recipient. A list member starts from its
                                    // display name alone, because its columns do not include name
                                    // details.
                                    if (fromRDODistList)
                                       cmRecip = new CMRecipient(displayName, CMRecipient.DataTypes.Contact);

                                    // cmRecip is built above or on the line before, so this
                                    // check is only a safeguard.
                                    if (cmRecip == null) {
                                       Log.Error("Null CMRecipient - investigate!");
                                       recordSet.MoveNext();
                                       continue;
                                    }

                                    RDOContactItem rdoContact = null;
                                    try {
                                       try {
                                          try {
                                             // The full address entry is looked up by EntryID so
                                             // that the contact behind it can be read.
                                             childRDOAE = RedemptionSession.GetAddressEntryFromID(recordSet.Fields[ENTRY_ID].Value.ToString());
                                          } catch (Exception ex) {
                                             Log.Error(ex);
                                          }

                                          // An entry that cannot be resolved is skipped. The inner
                                          // and outer finally blocks still run after the continue.
                                          if (childRDOAE == null) {
                                             Log.ErrorFormat("Error returning Contact (EntryID: {0})", recordSet.Fields[ENTRY_ID].Value.ToString());
                                             recordSet.MoveNext();
                                             continue;
                                          }

                                          // For list members, the names, email and address type
                                          // are overwritten from the resolved entry, replacing the
                                          // display-name-only start.
                                          if (fromRDODistList) {
                                             cmRecip.DisplayName = childRDOAE.Name;
                                             cmRecip.Name = childRDOAE.Name;
                                             cmRecip.FirstName = childRDOAE.FirstName;
                                             cmRecip.LastName = childRDOAE.LastName;
                                             cmRecip.EmailAddress = childRDOAE.SMTPAddress;
                                             cmRecip.AddressEntryType = addressType;
                                          }

                                          // A null contact means the entry is re-handled by
                                          // ProcessAddressEntry instead. That call adds to
                                          // TopLevelGroup, not to targetGroup, and the recipient
                                          // built here is discarded.
                                          rdoContact = ProcessContact(childRDOAE, cmRecip);
                                          if (rdoContact == null) {
                                             object processResult = ProcessAddressEntry(childRDOAE, sourceRecipientType, false);
                                             // ProcessAddressEntry releases the entry in its own
                                             // finally. Nulling it here stops both finally blocks
                                             // in this method from releasing it a second time.
                                             childRDOAE = null;
                                             // A non-null result is the dynamic-group signal and
                                             // leaves the loop at once. The finally blocks still
                                             // release this row's objects.
                                             if (processResult != null)
                                                return processResult;
                                             recordSet.MoveNext();
                                             continue;
                                          }
                                       } catch (Exception ex) {
                                          Log.Error(ex);
                                       }
                                    } finally {
                                       // Both COM objects are released here, and childRDOAE is
                                       // set to null so the outer finally does not release it again.
                                       if (childRDOAE != null) {
                                          System.Runtime.InteropServices.Marshal.ReleaseComObject(childRDOAE);
                                          childRDOAE = null;
                                       }

                                       // The contact returned by ProcessContact is owned by this
                                       // method, so it is released here whether or not the details
                                       // were copied.
                                       if (rdoContact != null)
                                          System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoContact);
                                    }
                                 }

                                 // Recipients without an email address are logged and left out, so
                                 // they never reach the group.
                                 if (!string.IsNullOrEmpty(cmRecip.EmailAddress)) {
                                    Log.VerboseFormat("Adding {0} ({1})", cmRecip.DisplayName, cmRecip.EmailAddress);
                                    targetGroup.AddMember(CMRecipient.GetMailMergeRecipientFrom(cmRecip));
                                 }
                                 else
                                    Log.WarnFormat("Null details - not adding recip {0}", cmRecip.ToString());
                                 break;
                              }
                           case 1:
                           case 5:
                           case 11: {       // distribution list        
                                 try {
                                    // Lists are resolved to a full address entry first, because
                                    // their members are read from that object.
                                    childRDOAE = RedemptionSession.GetAddressEntryFromID(recordSet.Fields[ENTRY_ID].Value.ToString());
                                 } catch (Exception ex) {
                                    Log.Error(ex);
                                 }

                                 if (childRDOAE == null) {
                                    Log.ErrorFormat("Error returning AddressEntry (EntryID: {0})", recordSet.Fields[ENTRY_ID].Value.ToString());
                                    recordSet.MoveNext();
                                    continue;
                                 }

                                 // Types 11 and 5 read members through GetDistList, and type 1
                                 // reads the entry's Members directly. A failure in either case
                                 // leaves childMembers null and is logged below.
                                 if (displayType == 11 || displayType == 5) {
                                    rdoDLItem = childRDOAE.GetDistList();
                                    try {
                                       childMembers = rdoDLItem.Members;
                                    } catch (Exception ex) {
                                       Log.Error(ex);
                                    }
                                 }
                                 else {
                                    try {
                                       childMembers = childRDOAE.Members;
                                    } catch (Exception ex) {
                                       Log.Error(ex);
                                    }
                                 }

                                 if (childMembers != null) {
                                    Log.DebugFormat("Processing {0} address entries in DL '{4}': (DisplayType: {1}; Type: {2}; fromRDODistList: {3})", childMembers.Count, childRDOAE.DisplayType, childRDOAE.Type, fromRDODistList, displayName);

                                    try {
                                       // Recurses into the nested list. The CDO column set is used
                                       // only for type 11, and nested groups are not recipient
                                       // level.
                                       CreateGroupFromDL(targetGroup, childRDOAE, CMExchangeGroup.GroupTypes.DistributionList, childMembers, displayType == 11, sourceRecipientType);
                                    } catch (Exception ex) {
                                       // Only the dynamic-group signal is returned upward. Any
                                       // other exception from the nested list is dropped, and the
                                       // loop continues with the next row.
                                       if (ex.Message == strNoDDGsPossible)
                                          return new Exception(strNoDDGsPossible);                                      
                                    }
                                 }
                                 else
                                    Log.ErrorFormat("Unexpected - null Members from group in entry {0}", childRDOAE.Name);
                                 break;
                              }
                           case 3: {            // dynamic distribution list
                                 try {
                                    childRDOAE = RedemptionSession.GetAddressEntryFromID(recordSet.Fields[ENTRY_ID].Value.ToString());
                                 } catch (Exception ex) {
                                    Log.Error(ex);
                                 }

                                 // In a desktop mail merge the group is skipped, unless aggregate
                                 // tracking is off, in which case the signal Exception is
                                 // returned.
                                 if (!targetGroup.IsDesktopMailMerge) { // if with desktop skip it
                                    bool ddgCredentialsChecked = false;
                                    // Credentials are checked once per instance. After one
                                    // success, DDGCredentialsChecked is true and later groups
                                    // count as checked without another EWS call.
                                    if (ExpandDDGs || ExpandDGsForMemberCountOnly) {
                                       if (!DDGCredentialsChecked)
                                          ddgCredentialsChecked = ValidateForDDGs(childRDOAE.Name);
                                       else
                                          ddgCredentialsChecked = true;
                                    }
                                    // A failed check clears ExpandDDGs inside ValidateForDDGs, so
                                    // this group and any later ones take the branches below.
                                    if (ExpandDDGs && ddgCredentialsChecked) {
                                       // Only expand if true
                                       CreateGroupFromDDG(targetGroup, childRDOAE, GetFullDDGContactDetails);
                                    }
                                    else if (!AggregateRecipientsEnabled || ExpandDGsForMemberCountOnly) {
                                       // Only sets the flag; this loop goes on with the next row.
                                       // ProcessAddressEntry and ProcessSelectedRecipients test
                                       // the flag and stop.
                                       DDGFoundWithoutAuthentication = true;
                                       Log.Warn("DDG found and user not authenticated - abort");
                                    }
                                    else {
                                       // With aggregate tracking on and no expansion, the dynamic
                                       // group itself is added to targetGroup as one recipient.
                                       Log.Verbose("DoNotExpandDLs/use Aggregate enabled - returning DDG '" + childRDOAE.Name + "' (" + childRDOAE.SMTPAddress + ")");

                                       try {
                                          cmRecip = new CMRecipient(childRDOAE.EntryID, childRDOAE.Name, childRDOAE.Name, childRDOAE.SMTPAddress, childRDOAE.Type, CMRecipient.DataTypes.GAL);
                                          cmRecip.CompanyName = childRDOAE.CompanyName;
                                          cmRecip.FirstName = childRDOAE.FirstName;
                                          cmRecip.LastName = childRDOAE.LastName;

                                          targetGroup.AddMember(CMRecipient.GetMailMergeRecipientFrom(cmRecip));
                                       } catch (Exception ex) {
                                          Log.Error(ex);
                                       }
                                    }
                                 }
                                 else if (!AggregateRecipientsEnabled)
                                    return new Exception(strNoDDGsPossible);
                                 break;
                              }
                           default:
                              break;

                        }
                     }
                  } catch (Exception ex) {
                     // Any row-level failure is logged, and the loop moves to the next row instead
                     // of giving up on the list.
                     Log.Error(ex);
                  } finally {
                     if (childRDOAE != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(childRDOAE);

                     if (childMembers != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(childMembers);

                     if (rdoDLItem != null)
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoDLItem);
                  }

                  recordSet.MoveNext();
               }
            }

            return null;
         }
      }

      /// <summary>
      /// Processes a single address entry and adds it, or the members of its group, to the recipients.
      /// </summary>
      /// <param name="rdoAE">Required.</param>
      /// <param name="recipientTypeParam"></param>
      private object ProcessAddressEntry(RDOAddressEntry rdoAE, int recipientTypeParam, bool isRecipientLevel = false) {
         using (Log.VerboseCall()) { 
            if (rdoAE == null)
               throw new ArgumentNullException("rdoAE");

            // -1 means no recipient type was supplied, and olOriginator is used in that case. Any
            // other value is mapped by RedemptionUtils.
            rdoMailRecipientType recipientType = rdoMailRecipientType.olOriginator;
            // ProcessSelectedRecipients passes the recipient's Type here, and the row loop passes
            // on the type it was given.
            if (recipientTypeParam != -1)
               recipientType = RedemptionUtils.GetRecipientTypeFromInteger(recipientTypeParam);
            RDODistListItem rdoDLItem = null;

            try {
               // This shows up blank when checking the to field.
               if (string.IsNullOrEmpty(rdoAE.Type)) {
                  // The entry is still released by the finally below, even on this early return.
                  Log.Error("AddressEntry.Type is null/empty!");
                  return null;
               }

               Log.DebugFormat("Processing address entry '{2}': DisplayType: {0}; Type: {1})", rdoAE.DisplayType, rdoAE.Type, rdoAE.Name);

               // ADO recordset no longer contains fax recipients.
               if (rdoAE.Type == "FAX") {
                  Log.Verbose("Skipping FAX recipient");
                  return null;
               }

               // If Aggregate is enabled, or if we are not disabling DL and DDG counting, then expand lists.
               bool expandRecipientLists = (AggregateRecipientsEnabled && !DisableAggregateCount) || !AggregateRecipientsEnabled;
               Log.DebugFormat("AggregateRecipientsEnabled={0} expandRecipientLists={1}", AggregateRecipientsEnabled, expandRecipientLists);
               // Display types with no case below add nothing and return null.
               switch (rdoAE.DisplayType) {
                  case 0: // User.
                  case 6: // Remote user
                  case 10:
                     RDOContactItem rdoContact = null;

                     try {
                        // Starts as a GAL recipient with the requested recipient type. It is
                        // switched to Contact below when contact details are read.
                        CMRecipient cmRecip = CreateCMRecipientFromAddressEntry(rdoAE, recipientType);
                        Log.DebugFormat("CreateCMRecipientFromAddressEntry returned {0}", cmRecip);

                        // The Type property value for SMTP is SMTP or LDP based on the mapi stores. SMTP are internet messages, and LDAP are Exchange users.
                        // What SMTP would would be mapped from LDAP --> exchange users are outlook users.
                        // In the event that the recipient is not a private user, we still retrieve the maildupv2 contact as well, if we can.
                        // This has to be done because we otherwise cannot access the Meeting Resource Settings (Approval flags)
                        if (rdoAE.DisplayType == 10 || rdoAE.Type == "SMTP") {
                           Log.DebugFormat("rdoAE.DisplayType={0} rdoAE.Type={1}", rdoAE.DisplayType, rdoAE.Type);
                           // The contact is read so that its details fill in the recipient, and
                           // the contact is released in the finally.
                           cmRecip.DataType = CMRecipient.DataTypes.Contact;
                           rdoContact = ProcessContact(rdoAE, cmRecip);
                        }

                        // Individual entries go straight to the top-level group, including those
                        // routed here from a list by the row loop.
                        TopLevelGroup.AddMember(CMRecipient.GetMailMergeRecipientFrom(cmRecip));
                     } catch (Exception ex) {
                        Log.Error(ex);
                     } finally {
                        if (rdoContact != null)
                           System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoContact);
                     }
                     break;

                  case 5: // Distribution list.
                  case 11: // Distribution list that private user belongs to.

                     // Use non-recursive expansion when both on.
                     try {
                        // With aggregate tracking, the list is first added as one recipient, if it
                        // has an SMTP address, before any expansion.
                        if (AggregateRecipientsEnabled) {
                           try {
                              // If the DL is aggregate recipeint enabled, add the DL top level group as a recipient itself. We go through both lists because both lists might be used.
                              CMRecipient cmRecip = CreateCMRecipientFromAddressEntry(rdoAE, recipientType);
                              if (!string.IsNullOrEmpty(cmRecip.EmailAddress)) {
                                 TopLevelGroup.AddMember(CMRecipient.GetMailMergeRecipientFrom(cmRecip));
                              }
                           } catch (Exception ex) {
                              Log.Error(ex);
                           }
                        }

                        bool getFirstRecipient = false;
                        // No members yet means nothing has been added so far, such as a list
                        // without an address entered first. That case forces expansion so that at
                        // least the list's first member is added.
                        if (TopLevelGroup.Members.Count == 0) {
                           getFirstRecipient = true;
                        }

                        // If expandRecipientLists is true, expand the DL list.
                        // If the first recipient is true, expand the DL list.
                        if (expandRecipientLists | getFirstRecipient) {
                           // Expand DL members and add to recipient list.
                           rdoDLItem = rdoAE.GetDistList();
                           // This runs when expandRecipientLists or getFirstRecipient is true.
                           // Members come from the distribution list item, which is released in
                           // the finally below.
                           RDOAddressEntries rdoAEs = rdoDLItem.Members;
                           if (rdoAEs != null) {
                              Log.DebugFormat("Processing {0} address entries for entry (DisplayType: {1}; Type: {2}; fromRDODistList: {3}) getFirstRecipient={4}", rdoAEs.Count, rdoAE.DisplayType, rdoAE.Type, true, getFirstRecipient);

                              try {
                                 if (getFirstRecipient) {
                                    // Index 1 is the first member, matching the one-based indexing
                                    // this file uses for Redemption collections.
                                    CMRecipient cmRecip = CreateCMRecipientFromAddressEntry(rdoAEs[1], recipientType);
                                    if (!string.IsNullOrEmpty(cmRecip.EmailAddress)) {
                                       TopLevelGroup.AddMember(CMRecipient.GetMailMergeRecipientFrom(cmRecip));
                                    }
                                 }
                               
                                    // Display type 5 becomes a private list group. Both calls use
                                    // the list-member column set, and each returns null with no
                                    // group when counting is disabled under aggregate, leaving
                                    // only the first member added above.
                                    if (rdoAE.DisplayType == 5) {
                                       CreateGroupFromDL(TopLevelGroup, rdoAE, CMExchangeGroup.GroupTypes.PrivateDistributionList, rdoAEs, true, recipientTypeParam, isRecipientLevel);
                                    }
                                    else {
                                       CreateGroupFromDL(TopLevelGroup, rdoAE, CMExchangeGroup.GroupTypes.DistributionList, rdoAEs, true, recipientTypeParam, isRecipientLevel);
                                    }
                              } catch (Exception ex) {
                                 if (ex.Message == strNoDDGsPossible)
                                    return new Exception(strNoDDGsPossible);
                              }

                              // A dynamic group nested in this list may have set the flag during
                              // recursion. Returning null here lets ProcessSelectedRecipients stop
                              // on its next check.
                              if (DDGFoundWithoutAuthentication) {
                                 Log.Warn("Aborting due to DDG detect and no auth");
                                 return null;
                              }
                           }
                           else {
                              if (rdoAE.DisplayType == 5 || rdoAE.DisplayType == 1)
                                 Log.ErrorFormat("Unexpected - null Members collection in entry '{0}'", rdoAE.Name);
                           }
                        }
                     } catch (Exception ex) {
                        Log.Error(ex);
                     }

                     break;

                  // Type 1 reads the entry's own Members and queries with the full column set.
                  // Unlike types 5 and 11, it has no first-member fallback, so it expands only
                  // when expandRecipientLists is true.
                  case 1: {// RDO Group (DL) that has been expanded.

                        try {
                           Log.DebugFormat("Processing address entry (DisplayType: {0}; Type: {1}; fromRDODistList: {2})", rdoAE.DisplayType, rdoAE.Type, false);

                           if (AggregateRecipientsEnabled) {
                              try {
                                 // If the DL is aggregate recipeint enabled, add the DL top level group as a recipient itself. We go through both lists because both lists might be used.
                                 CMRecipient cmRecip = CreateCMRecipientFromAddressEntry(rdoAE, recipientType);
                                 if (!string.IsNullOrEmpty(cmRecip.EmailAddress)) {
                                    TopLevelGroup.AddMember(CMRecipient.GetMailMergeRecipientFrom(cmRecip));
                                 }
                              } catch (Exception ex) {
                                 Log.Error(ex);
                              }
                           }

                           if (expandRecipientLists) {
                              RDOAddressEntries rdoAEs = rdoAE.Members;
                              if (rdoAEs != null) {
                                 try {
                                    CreateGroupFromDL(TopLevelGroup, rdoAE, CMExchangeGroup.GroupTypes.DistributionList, rdoAEs, false, recipientTypeParam, isRecipientLevel);
                                 } catch (Exception ex) {
                                    // The dynamic-group signal is returned; other failures are
                                    // logged and the entry is finished.
                                    if (ex.Message == strNoDDGsPossible)
                                       return new Exception(strNoDDGsPossible);
                                    Log.Error(ex);
                                 }

                                 if (DDGFoundWithoutAuthentication) {
                                    Log.Warn("Aborting due to DDG detect and no auth");
                                    return null;
                                 }
                              }
                              else {
                                 if (rdoAE.DisplayType == 5 || rdoAE.DisplayType == 1)
                                    Log.ErrorFormat("Unexpected - null Members collection in entry '{0}'", rdoAE.Name);
                              }
                           }
                        } catch (Exception ex) {
                           Log.Error(ex);
                        }
                        break;
                     }
                  // Handles a dynamic group given directly as a recipient, using the same
                  // once-per-instance credential rule as the row loop.
                  case 3: { // RDO DDG - this is a dynamic distribtuion group, usually created by an Exchange Administrator
                        bool ddgCredentialsChecked = false;
                        if (!IsDesktopMailMerge) {
                           if (ExpandDDGs || ExpandDGsForMemberCountOnly) {
                              if (!DDGCredentialsChecked)
                                 ddgCredentialsChecked = ValidateForDDGs(rdoAE.Name);
                              else
                                 ddgCredentialsChecked = true;  // went in once and worked - trust?
                           }
                           // When expansion is allowed but CreateGroupFromDDG returns null, the
                           // members are fetched from EWS again and added straight to the
                           // top-level group. For example, with aggregate on and counting
                           // disabled, the members land there without a subgroup.
                           if (ExpandDDGs && ddgCredentialsChecked) {
                              // Expand if true.
                              if (CreateGroupFromDDG(TopLevelGroup, rdoAE, GetFullDDGContactDetails, isRecipientLevel) == null)
                                 TopLevelGroup.AddMembers(EWSHelper.ExpandDistributionLists(rdoAE.SMTPAddress, GetFullDDGContactDetails));
                           }
                           else {
                              // With aggregate tracking off, or when only member counts were
                              // wanted, an unexpanded dynamic group marks the run as blocked
                              // instead of adding it.
                              if (!AggregateRecipientsEnabled || ExpandDGsForMemberCountOnly) {
                                 DDGFoundWithoutAuthentication = true;
                                 Log.Warn("DDG found and user not authenticated - abort");
                              }
                              else {
                                 Log.Verbose("DoNotExpandDLs/use Aggregate enabled - returning DDG '" + rdoAE.Name + "' (" + rdoAE.SMTPAddress + ")");

                                 try {
                                    CMRecipient cmRecip = new CMRecipient(rdoAE.EntryID, rdoAE.Name, rdoAE.Name, rdoAE.SMTPAddress, recipientType, rdoAE.Type, CMRecipient.DataTypes.GAL);
                                    cmRecip.CompanyName = rdoAE.CompanyName;
                                    cmRecip.FirstName = rdoAE.FirstName;
                                    cmRecip.LastName = rdoAE.LastName;

                                    TopLevelGroup.AddMember(CMRecipient.GetMailMergeRecipientFrom(cmRecip));
                                 } catch (Exception ex) {
                                    Log.Error(ex);
                                 }
                              }
                           }
                        }
                        else {
                           // A desktop mail merge never expands dynamic groups. It adds the group
                           // as one recipient under aggregate tracking, and otherwise returns the
                           // signal Exception.
                           if (AggregateRecipientsEnabled) {
                              Log.Verbose("DoNotExpandDLs/use Aggregate enabled (IsDesktopMailMerge) - returning DDG '" + rdoAE.Name + "' (" + rdoAE.SMTPAddress + ")");

                              try {
                                 CMRecipient cmRecip = new CMRecipient(rdoAE.EntryID, rdoAE.Name, rdoAE.Name, rdoAE.SMTPAddress, recipientType, rdoAE.Type, CMRecipient.DataTypes.GAL);
                                 cmRecip.CompanyName = rdoAE.CompanyName;
                                 cmRecip.FirstName = rdoAE.FirstName;
                                 cmRecip.LastName = rdoAE.LastName;

                                 TopLevelGroup.AddMember(CMRecipient.GetMailMergeRecipientFrom(cmRecip));
                              } catch (Exception ex) {
                                 Log.Error(ex);
                              }
                           }
                           else
                              return new Exception(strNoDDGsPossible);
                        }
                        break;
                     }
               }
            } catch (Exception ex) {
               Log.Error(ex);
            } finally {
               // The entry passed in is released here, so callers must not use or release it after
               // the call. Setting the parameter to null does not clear the caller's variable.
               if (rdoAE != null) {
                  System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoAE);
                  rdoAE = null;
               }
               if (rdoDLItem != null) {
                  System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoDLItem);
                  rdoDLItem = null;
               }
            }

            // Null means the entry was handled, skipped or logged, with no signal for the caller.
            return null;
         }
      }
    
      /// <summary>
      /// Fills in the recipient's details from the Contact behind the address entry.
      /// </summary>
      /// <returns>
      /// The Contact object to potentially cleanup.
      /// </returns>
      private RDOContactItem ProcessContact(RDOAddressEntry rdoAE, CMRecipient cmRecipient) {
         // The caller owns the returned contact and must release it, even when copying details
         // fails.
         RDOContactItem rdoContact = rdoAE.GetContact();
         try {
            if (rdoContact != null) {
               bool fixup = false;
               // Names are copied only when the address entry lacks them. The check is on the
               // entry, not on cmRecipient, and a missing contact name is copied through as well.
               if (string.IsNullOrEmpty(rdoAE.FirstName)) {
                  cmRecipient.FirstName = rdoContact.FirstName;
                  fixup = true;
               }
               if (string.IsNullOrEmpty(rdoAE.LastName)) {
                  cmRecipient.LastName = rdoContact.LastName;
                  fixup = true;
               }
               // Company is replaced only when the entry has none and the contact has one, so an
               // empty contact value never overwrites it.
               if (string.IsNullOrEmpty(rdoAE.CompanyName) && !string.IsNullOrEmpty(rdoContact.CompanyName)) {
                  cmRecipient.CompanyName = rdoContact.CompanyName;
                  fixup = true;
               }
               if (string.IsNullOrEmpty(cmRecipient.DisplayName) && string.IsNullOrEmpty(cmRecipient.DisplayName)) {
                  cmRecipient.DisplayName = rdoContact.FullName;
                  fixup = true;
               }

               // These fields are copied from the contact unconditionally. They overwrite values
               // such as department, job title, initials and office location that were set earlier
               // from the entry or the query columns.
               cmRecipient.AssistantName = rdoContact.AssistantName;
               cmRecipient.Birthday = rdoContact.Birthday;
               cmRecipient.BusinessAddress = rdoContact.BusinessAddress;
               cmRecipient.BusinessHomepage = rdoContact.BusinessHomePage;
               cmRecipient.BusinessPhones = rdoContact.BusinessTelephoneNumber;
               cmRecipient.Department = rdoContact.Department;
               cmRecipient.FileAs = rdoContact.FileAs;
               cmRecipient.HomeAddress = rdoContact.HomeAddress;
               cmRecipient.Initials = rdoContact.Initials;
               cmRecipient.JobTitle = rdoContact.JobTitle;
               cmRecipient.Manager = rdoContact.ManagerName;
               cmRecipient.MobilePhone = rdoContact.MobileTelephoneNumber;
               cmRecipient.MiddleName = rdoContact.MiddleName;
               cmRecipient.Nickname = rdoContact.NickName;
               cmRecipient.OfficeLocation = rdoContact.OfficeLocation;
               cmRecipient.OtherAddress = rdoContact.OtherAddress;
               cmRecipient.Profession = rdoContact.Profession;
               cmRecipient.SpouseName = rdoContact.Spouse;
               cmRecipient.Title = rdoContact.Title;
               if (fixup) {
                  Log.Debug("Updated null entries from AddressEntry with info from Contact");
               }
            }
            else {
               Log.Warn("Could not get Contact");
            }
         } catch (Exception ex) {
            Log.Error(ex);
         }
         // Returned even after an exception, so the caller can still release the contact.
         return rdoContact;
      }

      public object ProcessSelectedRecipients() {
         using (Log.VerboseCall()) {
            // Assume no DDGs are found when processing the recipients.
            DDGFoundWithoutAuthentication = false;

            List<CMRecipient> list = new List<CMRecipient>();

            Log.DebugFormat("Recipients.Count={0} AggregateRecipientsEnabled={1} DisableAggregateCount={2}", rdoRecipients.Count, AggregateRecipientsEnabled, DisableAggregateCount);

            // Get recipients in the Recipients object (should be the 'To' field)
            for (int i = 1; i <= rdoRecipients.Count; ++i) {
               // The loop runs from 1 to Count, treating the Redemption collection as one-based.
               RDORecipient rdoRec = null;
               try {
                  rdoRec = rdoRecipients[i];

                  try {
                     Log.VerboseFormat("Try to log recipient #{0}", i);
                     Log.Verbose(string.Format("Checking recipient #{0}: Name: {1}; Address: {2} (SMTP: {3}); Type: {4}; Resolved: {5}; DisplayType: {6}", i, rdoRec.Name, rdoRec.Address, rdoRec.SMTPAddress, rdoRec.Type, rdoRec.Resolved, rdoRec.DisplayType));
                     Log.VerboseFormat("Recipient #{0} info logged", i);

                     // if detected DDG enhaust the loop
                     if (DDGFoundWithoutAuthentication) {
                        Log.Warn("Aborting due to DDG detect and no auth");
                        return null;
                     }

                     RDOAddressEntry ae = null;

                     // AddressEntry is the lowest common demonitor for all recipeints, it is however the slowest to process.

                     // Process address entries to look for groups (DLs and DDGs)
                     try {
                        Log.VerboseFormat("Try to get AddressEntry on {0}", rdoRec.Name);
                        ae = rdoRec.AddressEntry;
                        
                        // Passes true so that lists entered directly become recipient-level
                        // groups, the ones GetDLs returns. ProcessAddressEntry releases ae itself.
                        object processResult = ProcessAddressEntry(ae, rdoRec.Type, true);
                        // A non-null result is the dynamic-group signal Exception. It is handed to
                        // the caller at once, and the finally still releases the current
                        // recipient.
                        if (processResult != null)
                           return processResult;
                     } catch (Exception ex) {
                        Log.Error(ex);
                     }

                  } catch (Exception ex) {
                     Log.Error(ex);
                  }
               } catch (Exception ex) {
                  Log.Error(ex);
               }
               finally { 
                  // Each recipient fetched from the collection is released, whether it was
                  // processed, failed or ended the loop early.
                  if (rdoRec != null) {
                     System.Runtime.InteropServices.Marshal.ReleaseComObject(rdoRec);
                     rdoRec = null;
                  }
               }

            }

            // Null after all recipients are processed. Groups and members are then available
            // through GetDLs and GetMembers.
            return null; 
         }
      }

      /// <summary>
      /// Checks if the Exchange login worked to detect DDGs.
      /// </summary>
      /// <param name="ddgName"></param>
      /// <returns>True if valid.</returns>
      private bool ValidateForDDGs(string ddgName) {
         // With no account, the result is true without any check, and DDGCredentialsChecked stays
         // false. Each later dynamic group comes back here, and expansion is attempted without
         // authentication.
         if (AccountForDDGAuth == null) {
            Log.Warn("ValidateForDDGs(): no Sender value in class for DDG auth");
            Log.VerboseFormat("Skipping DDG {0}", ddgName);
            return true;
         }

         else {
            // Connects to Exchange with the stored account, using Windows authentication when
            // UseWindowsAuth is set.
            bool isValid = EWSHelper.ValidateExchangeConnection(AccountForDDGAuth, UseWindowsAuth);

            // Success is cached, so later dynamic groups in this instance skip the connection
            // check.
            if (isValid)
               DDGCredentialsChecked = true;
            else {
               Log.Warn("DDG auth failed; disabling expansion of DDGs");
               // Failure turns expansion off for the rest of this instance. The caller then either
               // adds the group as one recipient or sets DDGFoundWithoutAuthentication.
               ExpandDDGs = false;
            }

            return isValid;
         }
      }

      #endregion

   }
}
