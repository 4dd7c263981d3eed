/*
 * Holds one address-book or contact recipient as a set of settable properties and converts it to a
 * MailMergeRecipient for merging. Each constructor fills the fields its source provides and leaves
 * the rest at their defaults. Equality compares display names only, while hashing uses the
 * display-name-and-address text built by ToString. The disposal members hold no resources: Dispose
 * only stops the empty finalizer from running.
 */
using Redemption;
using System;

namespace RenvaZo.Objects
{
  public class CMRecipient : IDisposable
  {
    private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("RenvaZo.CMRecipient");

    public enum DataTypes { Contact, GAL, Manual, NickName }
    public enum DisplayTypes
    {
      User,
      DistList,
      Forum,
      Agent,
      Organization,
      PrivateDistList,
      RemoteUser,
      DynamicDistributionGroup,
    };

    public CMRecipient()
    {
    }

    /// <summary>
    /// Builds a recipient without a recipient type, so Type keeps its default value and IsNickname
    /// stays false.
    /// </summary>
    public CMRecipient(string addressEntryID, string name, string displayName, string emailAddress, string addressEntryType,
      DataTypes dataType)
    {
      AddressEntryID = addressEntryID;
      DisplayName = displayName;
      EmailAddress = emailAddress;
      Name = name;
      AddressEntryType = addressEntryType;
      DataType = dataType;
    }

    /// <summary>
    /// Same as the previous constructor, but it also records the Redemption recipient type.
    /// </summary>
    public CMRecipient(string addressEntryID, string name, string displayName, string emailAddress, rdoMailRecipientType type, string addressEntryType,
      DataTypes dataType)
    {
      AddressEntryID = addressEntryID;
      DisplayName = displayName;
      EmailAddress = emailAddress;
      Name = name;
      Type = type;
      AddressEntryType = addressEntryType;
      DataType = dataType;
    }

    /// <summary>
    /// Only this constructor sets IsNickname, because its setter is private. It stores a nickname
    /// weight in place of an address entry type, so AddressEntryType stays null.
    /// </summary>
    public CMRecipient(string addressEntryID, string name, string displayName, string emailAddress, rdoMailRecipientType type,
      int nickNameWeight, DataTypes dataType)
    {
      AddressEntryID = addressEntryID;
      DisplayName = displayName;
      EmailAddress = emailAddress;
      Name = name;
      Type = type;
      NickNameWeight = nickNameWeight;
      IsNickname = true;
      DataType = dataType;
    }


    /// <summary>
    /// Minimal form for a recipient known only by display name; every other string property stays
    /// null.
    /// </summary>
    public CMRecipient(string displayName, DataTypes dataType)
    {
      DataType = dataType;
      DisplayName = displayName;
    }

    private void ReleaseUnmanagedResources()
    {
    }

    /// <summary>
    /// Nothing is released here; suppressing finalization only skips the empty finalizer.
    /// </summary>
    public void Dispose()
    {
      GC.SuppressFinalize(this);
    }

    #region IDisposable Members
    #endregion

    ~CMRecipient()
    {
    }

    public string AddressEntryID { get; set; }

    public string AddressEntryType { get; set; }

    public string AssistantName { get; set; }

    public DateTime Birthday { get; set; }

    public string BusinessAddress { get; set; }

    public string BusinessHomepage { get; set; }

    public string BusinessPhones { get; set; }

    public string CompanyName { get; set; }

    public DataTypes DataType { get; set; }

    public string Department { get; set; }

    public string DisplayName { get; set; }

    public DisplayTypes DisplayType { get; set; }

    public string EmailAddress { get; set; }

    public string FileAs { get; set; }

    public string FirstName { get; set; }

    public string HomeAddress { get; set; }

    public string Initials { get; set; }

    public bool IsContact { get; set; }

    public bool IsNickname { get; private set; }

    public string JobTitle { get; set; }

    public string LastName { get; set; }

    public string Manager { get; set; }

    public bool Manual { get; set; }

    public string MiddleName { get; set; }

    public string MobilePhone { get; set; }

    public string Name { get; set; }

    public string Nickname { get; set; }

    /// <summary>
    /// Groups nickname suggestions by weight. A weight of 7 or less gives "Other Suggestions" and 8
    /// or more gives "Recent People", so the default weight of 0 falls in the first group.
    /// </summary>
    public string NickNameGroup { get { return NickNameWeight <= 7 ? "Other Suggestions" : "Recent People"; } }

    public int NickNameWeight { get; set; }

    public string OfficeLocation { get; set; }

    public string OtherAddress { get; set; }

    public string Profession { get; set; }

    public bool Resolved { get; set; }

    public string SpouseName { get; set; }

    public string Title { get; set; }

    public rdoMailRecipientType Type { get; set; }
    #region object overrides
    public override string ToString()
    {
      return DisplayName + " (" + EmailAddress + ")";
    }

    /// <summary>
    /// Two recipients are equal when their DisplayName strings match exactly, case-sensitively.
    /// Addresses and all other fields are ignored.
    /// </summary>
    public override bool Equals(object obj)
    {
      CMRecipient r = obj as CMRecipient;
      if (r == null) return false;
      return DisplayName == r.DisplayName;
    }

    /// <summary>
    /// Hashes the "DisplayName (EmailAddress)" text from ToString, so the email address also
    /// affects the hash.
    /// </summary>
    public override int GetHashCode()
    {
      return ToString().GetHashCode();
    }
    #endregion

    #region MailMerge methods
    /// <summary>
    /// Copies the six fields a merge uses into a new MailMergeRecipient; phones, addresses and
    /// other contact fields are not carried over. A null argument throws ArgumentNullException.
    /// </summary>
    public static MailMergeRecipient GetMailMergeRecipientFrom(CMRecipient recipient)
    {
      if (recipient == null)
        throw new ArgumentNullException("recipient");
      return new MailMergeRecipient
      {
        DisplayName = recipient.DisplayName,
        Name = recipient.Name,
        EmailAddress = recipient.EmailAddress,
        FirstName = recipient.FirstName,
        LastName = recipient.LastName,
        CompanyName = recipient.CompanyName
      };
    }
    #endregion

  }
}
