/*
 * Defines a base class for flat records made entirely of string properties, together with
 * reflection helpers that read and write those properties by name. The base constructor replaces
 * every null string property with an empty string, so a freshly built instance of any derived
 * class holds no null strings; NullToEmptyString repeats that pass on demand. GetAttribute and
 * SetAttribute find properties by exact, case-sensitive name. For unknown names they return an
 * empty string or false, and SetAttribute confirms each write by reading the value back. Clone
 * gives a shallow copy of the same runtime type.
 */
using System;
using System.Reflection;

namespace TorneLin
{
    /// <summary>
    /// Derived classes add only public string auto-properties and inherit the empty-string
    /// defaults, by-name access and cloning from here.
    /// </summary>
    public class SFObject : ICloneable
    {
        /// <summary>
        /// GetType() returns the runtime derived type even inside this base constructor, so the
        /// loop sees the derived class's properties. Base constructors run before the derived
        /// constructor body, and the derived auto-properties have no initializers, so the empty
        /// strings set here stay. Example: new SFDomain().Domain is "" rather than null.
        /// </summary>
        public SFObject()
        {
            if (GetType() != null)
            {
                PropertyInfo[] properties = GetType().GetProperties();
                foreach (PropertyInfo p in properties)
                {
                    // Only properties declared as string are changed; any other property keeps its
                    // default.
                    if (p.PropertyType == typeof(string))
                    {
                        if (p.GetValue(this, null) == null)
                        {
                            p.SetValue(this, string.Empty, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MemberwiseClone gives a new object of the same runtime type with every property value
        /// copied. Strings are immutable, so assigning a property on the copy leaves the original
        /// unchanged. Callers must cast the object result back to the derived type.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /// <summary>
        /// Reads a public property by exact name. It returns "" for an unknown name, for a null or
        /// non-string value, and for a null name, which makes GetProperty throw
        /// ArgumentNullException. AmbiguousMatchException comes up when more than one property has
        /// that name, for example one hidden with new in a subclass; any other exception is
        /// rethrown.
        /// </summary>
        public string GetAttribute(string propertyName)
        {
            try
            {
                if (GetType() == null)
                {
                    return string.Empty;
                }

                if (GetType().GetProperty(propertyName) == null)
                {
                    return string.Empty;
                }

                // For a property that was never assigned, this is "" because of the constructor
                // pass; it is null only after an explicit null assignment.
                object value = GetType().GetProperty(propertyName).GetValue(this, null);

                // A null value fails this test, so a property holding null reads back as "".
                if (value is string)
                {
                    return value.ToString();
                }

                return string.Empty;
            }
            catch(ArgumentNullException)
            {
                return string.Empty;
            }
            catch(AmbiguousMatchException)
            {
                return string.Empty;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes a string property by name and reports whether the read-back matches. It returns
        /// false for an unknown name, a null name or an ambiguous match. A property whose type is
        /// not string makes SetValue throw ArgumentException, and that exception is rethrown.
        /// </summary>
        public bool SetAttribute(string propertyName, string value)
        {
            try
            {
                if (GetType() == null)
                {
                    return false;
                }

                if (GetType().GetProperty(propertyName) == null)                                                    
                {
                    return false;
                }

                // Null is stored as "" so that the read-back comparison below can succeed and the
                // no-null rule from the constructor holds.
                if (value == null)
                {
                    value = string.Empty;
                }

                GetType().GetProperty(propertyName).SetValue(this, value, null);

                // Reads back through GetAttribute. Example: SetAttribute("Name", null) stores "",
                // reads "" and returns true, while SetAttribute("NoSuchName", "x") has already
                // returned false above.
                if (GetAttribute(propertyName) == value)
                {
                    return true;
                }

                return false;
            }
            catch(ArgumentNullException)
            {
                return false;
            }
            catch(AmbiguousMatchException)
            {
                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the same pass as the constructor, for use after properties have been set to null by
        /// direct assignment. Example: d.Body = null; d.NullToEmptyString(); leaves d.Body equal to
        /// "".
        /// </summary>
        public void NullToEmptyString()
        {
            if (GetType() != null)
            {
                PropertyInfo[] properties = GetType().GetProperties();
                foreach (PropertyInfo p in properties)
                {
                    if (p.PropertyType == typeof(string))
                    {
                        if (p.GetValue(this, null) == null)
                        {
                            p.SetValue(this, string.Empty, null);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Values that look like flags, counts or dates, such as IsDeleted, BodyLength and CreatedDate,
    /// are held as text. Each one reads "" until assigned, so callers must parse them and must
    /// handle the empty case.
    /// </summary>
    public class SFDocument : SFObject
    {
        #region SFDocument Properties (object model as of: 1/7/17)

        public string AuthorId { get; set; }
        public string Body { get; set; }
        public string BodyLength { get; set; }
        public string CreatedById { get; set; }
        public string CreatedDate { get; set; }
        public string IsDeleted { get; set; }
        public string Description { get; set; }
        public string IsBodySearchable { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string DeveloperName { get; set; }
        public string IsPublic { get; set; }
        public string Type { get; set; }
        public string FolderId { get; set; }
        public string IsInternalUseOnly { get; set; }
        public string Keywords { get; set; }
        public string LastModifiedById { get; set; }
        public string LastModifiedDate { get; set; }
        public string ContentType { get; set; }
        public string NamespacePrefix { get; set; }
        public string SystemModstamp { get; set; }
        public string Url { get; set; }

        #endregion
    }

    /// <summary>
    /// Every member starts as "" after construction. GetAttribute("DomainType") and
    /// SetAttribute("DomainType", "x") reach a member only by this exact spelling.
    /// </summary>
    public class SFDomain : SFObject
    {
        #region SFDomain Properties (object model as of: 1/7/17)

        public string CreatedById { get; set; }
        public string CreatedDate { get; set; }
        public string Domain { get; set; }
        public string DomainType { get; set; }
        public string Id { get; set; }
        public string LastModifiedById { get; set; }
        public string LastModifiedDate { get; set; }
        public string SystemModstamp { get; set; }

        #endregion
    }

    /// <summary>
    /// Body, HtmlValue and Markup are plain strings, and nothing here checks or converts their
    /// contents. TimesUsed and IsActive are also text, so a caller needing a number or flag must
    /// parse them.
    /// </summary>
    public class SFEmailTemplate : SFObject
    {
        #region SFEmailTemplate Properties (object model as of: 1/7/17)

        public string IsActive { get; set; }
        public string CreatedById { get; set; }
        public string CreatedDate { get; set; }
        public string Description { get; set; }
        public string Body { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Encoding { get; set; }
        public string FolderId { get; set; }
        public string HtmlValue { get; set; }
        public string LastModifiedById { get; set; }
        public string LastModifiedDate { get; set; }
        public string LastUsedDate { get; set; }
        public string BrandTemplateId { get; set; }
        public string Markup { get; set; }
        public string NamespacePrefix { get; set; }
        public string OwnerId { get; set; }
        public string TemplateStyle { get; set; }
        public string Subject { get; set; }
        public string SystemModstamp { get; set; }
        public string TemplateType { get; set; }
        public string DeveloperName { get; set; }
        public string TimesUsed { get; set; }

        #endregion
    }

    /// <summary>
    /// Type here is an ordinary string property and has nothing to do with GetType().
    /// GetAttribute("Type") returns its text, which is "" until set.
    /// </summary>
    public class SFFolder : SFObject
    {
        #region SFFolder Properties (object model as of: 1/7/17)

        public string AccessType { get; set; }
        public string CreatedById { get; set; }
        public string CreatedDate { get; set; }
        public string DeveloperName { get; set; }
        public string Id { get; set; }
        public string IsReadonly { get; set; }
        public string LastModifiedById { get; set; }
        public string LastModifiedDate { get; set; }
        public string Name { get; set; }
        public string NamespacePrefix { get; set; }
        public string SystemModstamp { get; set; }
        public string Type { get; set; }

        #endregion
    }

    /// <summary>
    /// Members such as FiscalYearStartMonth and MonthlyPageViewsUsed are text. An unset one reads
    /// "" rather than "0", so numeric use needs parsing with that case handled.
    /// </summary>
    public class SFOrganization : SFObject
    {
        #region SFOrganization Properties (object model as of: 9/27/17)

        public string City { get; set; }
        public string ComplianceBccEmail { get; set; }
        public string Country { get; set; }
        public string CreatedById { get; set; }
        public string CreatedDate { get; set; }
        public string DefaultAccountAccess { get; set; }
        public string DefaultCalendarAccess { get; set; }
        public string DefaultCampaignAccess { get; set; }
        public string DefaultCaseAccess { get; set; }
        public string DefaultContactAccess { get; set; }
        public string DefaultLeadAccess { get; set; }
        public string DefaultLocaleSidKey { get; set; }
        public string DefaultOpportunityAccess { get; set; }
        public string DefaultPricebookAccess { get; set; }
        public string Division { get; set; }
        public string Fax { get; set; }
        public string FiscalYearStartMonth { get; set; }
        public string Id { get; set; }
        public string LanguageLocaleKey { get; set; }
        public string LastModifiedById { get; set; }
        public string LastModifiedDate { get; set; }
        public string MonthlyPageViewsEntitlement { get; set; }
        public string MonthlyPageViewsUsed { get; set; }
        public string Name { get; set; }
        public string OrganizationType { get; set; }
        public string Phone { get; set; }
        public string PostalCode { get; set; }
        public string PreferencesRequireOpportunityProducts { get; set; }
        public string PrimaryContact { get; set; }
        public string ReceivesAdminInfoEmails { get; set; }
        public string ReceivesInfoEmails { get; set; }
        public string State { get; set; }
        public string Street { get; set; }
        public string SystemModstamp { get; set; }
        public string TrialExpirationDate { get; set; }
        public string UiSkin { get; set; }
        public string UsesStartDateAsFiscalYearName { get; set; }
        public string WebToCaseDefaultOrigin { get; set; }

        #endregion
    }

    /// <summary>
    /// IsActive reads "" after construction, a value that is neither true nor false text until
    /// something assigns it.
    /// </summary>
    public class SFEmailServicesAddress : SFObject
    {
        #region SFEmailServicesAddress Properties (object model as of: 1/7/17)

        public string AuthorizedSenders { get; set; }
        public string CreatedById { get; set; }
        public string CreatedDate { get; set; }
        public string EmailDomainName { get; set; }
        public string FunctionId { get; set; }
        public string Id { get; set; }
        public string IsActive { get; set; }
        public string LastModifiedById { get; set; }
        public string LastModifiedDate { get; set; }
        public string LocalPart { get; set; }
        public string RunAsUserId { get; set; }
        public string SystemModstamp { get; set; }

        #endregion
    }

    /// <summary>
    /// SetAttribute accepts any text, so nothing here limits the Is... members to particular
    /// values.
    /// </summary>
    public class SFEmailServicesFunction : SFObject
    {
        #region SFEmailServicesFunction Properties (object model as of: 1/7/17)

        public string AddressInactiveAction { get; set; }
        public string ApexClassId { get; set; }
        public string AttachmentOption { get; set; }
        public string AuthenticationFailureAction { get; set; }
        public string AuthorizationFailureAction { get; set; }
        public string AuthorizedSenders { get; set; }
        public string CreatedById { get; set; }
        public string CreatedDate { get; set; }
        public string ErrorRoutingAddress { get; set; }
        public string FunctionInactiveAction { get; set; }
        public string FunctionName { get; set; }
        public string Id { get; set; }
        public string IsActive { get; set; }
        public string IsAuthenticationRequired { get; set; }
        public string IsErrorRoutingEnabled { get; set; }
        public string IsTextAttachmentsAsBinary { get; set; }
        public string IsTextTruncated { get; set; }
        public string IsTlsRequired { get; set; }
        public string LastModifiedById { get; set; }
        public string LastModifiedDate { get; set; }
        public string OverLimitAction { get; set; }
        public string SystemModstamp { get; set; }

        #endregion
    }

    /// <summary>
    /// The largest record; the constructor loop, NullToEmptyString and Clone each cover every one
    /// of its string properties.
    /// </summary>
    public class SFUser : SFObject
    {
        #region SFUser Properties (object model as of: 1/7/17)

        public string AboutMe { get; set; }
        public string AccountId { get; set; }
        public string Alias { get; set; }
        public string CallCenterId { get; set; }
        public string City { get; set; }
        public string CommunityNickname { get; set; }
        public string CompanyName { get; set; }
        public string ContactId { get; set; }
        public string Country { get; set; }
        public string CreatedById { get; set; }
        public string CreatedDate { get; set; }
        public string DefaultGroupNotificationFrequency { get; set; }
        public string DelegatedApproverId { get; set; }
        public string Department { get; set; }
        public string DigestFrequency { get; set; }
        public string Division { get; set; }
        public string Email { get; set; }
        public string EmailEncodingKey { get; set; }
        public string EmployeeNumber { get; set; }
        public string Extension { get; set; }
        public string Fax { get; set; }
        public string FederationIdentifier { get; set; }
        public string FirstName { get; set; }
        public string ForecastEnabled { get; set; }
        public string FullPhotoUrl { get; set; }
        public string Id { get; set; }
        public string IsActive { get; set; }
        public string LanguageLocaleKey { get; set; }
        public string LastLoginDate { get; set; }
        public string LastModifiedById { get; set; }
        public string LastModifiedDate { get; set; }
        public string LastName { get; set; }
        public string LastPasswordChangeDate { get; set; }
        public string LocaleSidKey { get; set; }
        public string ManagerId { get; set; }
        public string MobilePhone { get; set; }
        public string Name { get; set; }
        public string OfflinePdaTrialExpirationDate { get; set; }
        public string OfflineTrialExpirationDate { get; set; }
        public string Phone { get; set; }
        public string PostalCode { get; set; }
        public string ProfileId { get; set; }
        public string ReceivesAdminInfoEmails { get; set; }
        public string ReceivesInfoEmails { get; set; }
        public string SmallPhotoUrl { get; set; }
        public string State { get; set; }
        public string Street { get; set; }
        public string SystemModstamp { get; set; }
        public string TimeZoneSidKey { get; set; }
        public string Title { get; set; }
        public string Username { get; set; }
        public string UserPermissionsCallCenterAutoLogin { get; set; }
        public string UserPermissionsChatterAnswersUser { get; set; }
        public string UserPermissionsInteractionUser { get; set; }
        public string UserPermissionsKnowledgeUser { get; set; }
        public string UserPermissionsMarketingUser { get; set; }
        public string UserPermissionsMobileUser { get; set; }
        public string UserPermissionsOfflineUser { get; set; }
        public string UserPermissionsSFContentUser { get; set; }
        public string UserPermissionsSiteforceContributorUser { get; set; }
        public string UserPermissionsSiteforcePublisherUser { get; set; }
        public string UserPermissionsSupportUser { get; set; }
        public string UserPreferencesActivityRemindersPopup { get; set; }
        public string UserPreferencesApexPagesDeveloperMode { get; set; }
        public string UserPreferencesContentEmailAsAndWhen { get; set; }
        public string UserPreferencesContentNoEmail { get; set; }
        public string UserPreferencesDisableAllFeedsEmail { get; set; }
        public string UserPreferencesDisableBookmarkEmail { get; set; }
        public string UserPreferencesDisableChangeCommentEmail { get; set; }
        public string UserPreferencesDisableFileShareNotificationsForApi { get; set; }
        public string UserPreferencesDisableFollowersEmail { get; set; }
        public string UserPreferencesDisableLaterCommentEmail { get; set; }
        public string UserPreferencesDisableLikeEmail { get; set; }
        public string UserPreferencesDisableMentionsPostEmail { get; set; }
        public string UserPreferencesDisableMessageEmail { get; set; }
        public string UserPreferencesDisableProfilePostEmail { get; set; }
        public string UserPreferencesDisableSharePostEmail { get; set; }
        public string UserPreferencesDisCommentAfterLikeEmail { get; set; }
        public string UserPreferencesDisMentionsCommentEmail { get; set; }
        public string UserPreferencesDisProfPostCommentEmail { get; set; }
        public string UserPreferencesEnableAutoSubForFeeds { get; set; }
        public string UserPreferencesEventRemindersCheckboxDefault { get; set; }
        public string UserPreferencesHideCSNDesktopTask { get; set; }
        public string UserPreferencesHideCSNGetChatterMobileTask { get; set; }
        public string UserPreferencesOptOutOfTouch { get; set; }
        public string UserPreferencesReminderSoundOff { get; set; }
        public string UserPreferencesShowCityToExternalUsers { get; set; }
        public string UserPreferencesShowCountryToExternalUsers { get; set; }
        public string UserPreferencesShowEmailToExternalUsers { get; set; }
        public string UserPreferencesShowFaxToExternalUsers { get; set; }
        public string UserPreferencesShowManagerToExternalUsers { get; set; }
        public string UserPreferencesShowMobilePhoneToExternalUsers { get; set; }
        public string UserPreferencesShowPostalCodeToExternalUsers { get; set; }
        public string UserPreferencesShowStateToExternalUsers { get; set; }
        public string UserPreferencesShowStreetAddressToExternalUsers { get; set; }
        public string UserPreferencesShowTitleToExternalUsers { get; set; }
        public string UserPreferencesShowWorkPhoneToExternalUsers { get; set; }
        public string UserPreferencesTaskRemindersCheckboxDefault { get; set; }
        public string UserRoleId { get; set; }
        public string UserType { get; set; }

        #endregion
    }

    /// <summary>
    /// These members use lowercase names with underscores, and the lookup is case-sensitive.
    /// GetAttribute("user_id") returns the stored value, but GetAttribute("User_Id") finds no
    /// property and returns "".
    /// </summary>
    public class SFUserInfo : SFObject
    {
        #region SFUserInfo Properties (object model as of: 11/30/17)

        public string user_id { get; set; }
        public string org_id { get; set; }
        public string salesforce_bcc_email { get; set; }

        #endregion
    }
}
