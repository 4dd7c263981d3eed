/*
 * Represents one merge target: five standard text fields with Reportable display names, plus any
 * number of extra columns stored by key. The string indexer reaches both kinds of field. It maps
 * spelled-out aliases to the standard fields and sends every other key to the extra-column
 * dictionary. Identity is the email address compared without regard to case, and Equals and
 * GetHashCode follow that same rule.
 */
using System;
using System.Collections.Generic;

namespace RenvaZo.Objects
{
  public class MailMergeRecipient
  {
    static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("RenvaZo.Objects.MailMergeRecipient");

    /// <summary>
    /// Holds values for keys the indexer does not recognise. StringDictionary stores keys in lower
    /// case, so lookups here ignore case.
    /// </summary>
    System.Collections.Specialized.StringDictionary customcolumns = new System.Collections.Specialized.StringDictionary();

    #region Constructors

    public MailMergeRecipient()
    {
    }

    /// <summary>
    /// Constructor to build a MailMergeRecipient with an email address.
    /// </summary>
    /// <param name="email"></param>
    public MailMergeRecipient(string email)
    {
      // Null, empty or whitespace-only addresses are rejected, so a recipient built this way
      // always has an address.
      if (String.IsNullOrWhiteSpace(email))
      {
        Log.Error("Email address not specified");
        throw new ArgumentException("email");
      }

      EmailAddress = email;
    }

    #endregion

    /// <summary>
    /// A new list is built on each read. Here "Email" is the merge field name; the indexer maps it
    /// to EmailAddress, not to the Email property.
    /// </summary>
    public static List<string> AvailableFieldNames
    {
      get
      {
        return new List<string>(new string[] { "DisplayName", "Email", "FirstName", "LastName", "CompanyName" });
      }
    }

    /// <summary>
    /// Gives the same five field names as AvailableFieldNames, in alphabetical order and with
    /// readable labels. A new list is built on each read.
    /// </summary>
    public static List<MailMergeField> AvailableFields
    {
      get
      {
        List<MailMergeField> fields = new List<MailMergeField>();
        MailMergeField field = null;
        field = new MailMergeField { FieldName = "CompanyName", FieldLabel = "Company Name" };
        fields.Add(field);
        field = new MailMergeField { FieldName = "DisplayName", FieldLabel = "Display Name" };
        fields.Add(field);
        field = new MailMergeField { FieldName = "Email", FieldLabel = "Email" };
        fields.Add(field);
        field = new MailMergeField { FieldName = "FirstName", FieldLabel = "First Name" };
        fields.Add(field);
        field = new MailMergeField { FieldName = "LastName", FieldLabel = "Last Name" };
        fields.Add(field);
        return fields;
      }
    }

    [Reportable(AlternateName = "Company Name")]
    public string CompanyName { get; set; }
    [Reportable(AlternateName = "Display Name")]
    public string DisplayName { get; set; }
    [Reportable(AlternateName = "Email Address")]
    public string EmailAddress { get; set; }
    [Reportable(AlternateName = "First Name")]
    public string FirstName { get; set; }
    [Reportable(AlternateName = "Last Name")]
    public string LastName { get; set; }

    public CMEmailItem Email { get; set; }

    public List<BulkTrackerResponse.Link> Links { get; set; }

    public string Name { get; set; }

    public string SessionID { get; set; }

    #region Object Override Methods

    public override string ToString()
    {
      // Reads through the indexer, so "name" shows DisplayName and not the Name property.
      return String.Format("MailMergeRecipient: email={0} name={1} first={2} last={3}", this["email"], this["name"], this["first"], this["last"]);
    }

    /// <summary>
    /// Keys are lower-cased before matching, so "First Name" and "FIRSTNAME" both reach FirstName.
    /// A null key throws ArgumentNullException and a blank key throws ArgumentException, on both
    /// get and set.
    /// </summary>
    public string this[string index]
    {
      set
      {
        if (index == null)
        {
          throw new ArgumentNullException();
        }

        if (String.IsNullOrWhiteSpace(index))
        {
          throw new ArgumentException();
        }

        // Null values are stored as empty strings, so a key set to null reads back as "".
        string val = ""; 
        if (value != null)
          val = value;

        switch (index.ToLower())
        {
          case "company":
          case "company name":
          case "companyname":
            this.CompanyName = val;
            break;
          case "name":
          case "display name":
          case "displayname":
            this.DisplayName = val;
            break;
          case "email":
          case "emailaddress":
          case "email address":
            this.EmailAddress = val;
            break;
          case "firstname":
          case "first name":
          case "first":
            this.FirstName = val;
            break;
          case "lastname":
          case "last name":
          case "last":
            this.LastName = val;
            break;
          default:
            // Unrecognised keys become custom columns; setting a key that already exists
            // overwrites its value instead of failing.
            if (!customcolumns.ContainsKey(index))
            {
              customcolumns.Add(index, val);
            }
            else
            {   //Already there. update it.
              customcolumns[index] = val;
            }
            break;
        }
      }
      get
      {

        if (index == null)
        {
          throw new ArgumentNullException();
        }

        if (String.IsNullOrWhiteSpace(index))
        {
          throw new ArgumentException();
        }

        switch (index.ToLower())
        {
          case "company name":
          case "companyname":
          case "company":
            return this.CompanyName;
          case "display name":
          case "displayname":
          case "name":
            return this.DisplayName;
          case "email":
          case "emailaddress":
          case "email address":
            return this.EmailAddress;
          case "firstname":
          case "first name":
          case "first":
            return this.FirstName;
          case "lastname":
          case "last name":
          case "last":
            return this.LastName;
          default:
            {
              // Reading a custom key that was never set throws ArgumentOutOfRangeException; it
              // does not return null.
              if (customcolumns.ContainsKey(index))
              {
                return customcolumns[index];  
              }
              else
                throw new ArgumentOutOfRangeException();
            }


        }
      }
    }

    public override bool Equals(object obj)
    {
      MailMergeRecipient recip = obj as MailMergeRecipient;
      if (recip == null) return false;
      // A null address counts as empty, so two recipients without an address are equal. Addresses
      // that differ only in letter case are also equal.
      return (recip.EmailAddress ?? "").ToLower() == (this.EmailAddress ?? "").ToLower();
    }

    public override int GetHashCode()
    {
      // Null and empty addresses both hash to 0, which matches Equals treating them as the same.
      if (String.IsNullOrEmpty(this.EmailAddress))
        return 0;
      return this.EmailAddress.ToLower().GetHashCode();
    }

    #endregion
  }
}
