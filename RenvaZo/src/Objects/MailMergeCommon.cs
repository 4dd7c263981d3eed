/*
 * Supports mail-merge field display. MailMergeField pairs a field name with a readable label, and
 * MailMergeRecipients is an observable list of recipients that also answers display-name queries.
 * Those queries use reflection to read the Reportable attribute's AlternateName from recipient
 * properties, taking the first item in the list as the sample object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Linq;
using Redemption;
using TracerX;
using System.Data;
using DevExpress.Data;
using System.Reflection;
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RenvaZo.Objects
{
  #region class MailMergeField

  public class MailMergeField
  {
    public string FieldLabel { get; set; }
    public string FieldName { get; set; }

    public MailMergeField()
    {
    }
    #endregion class
  }

  /// <summary>
  /// A list of MailMergeRecipient.
  /// </summary>
  public class MailMergeRecipients : ObservableCollection<MailMergeRecipient>, IDisplayNameProvider
  {
    /// <summary>
    /// Copies the given list in order; when no list is passed, the collection starts empty.
    /// </summary>
    public MailMergeRecipients(List<MailMergeRecipient> recipients = null)
    {
      if (recipients != null)
      {
        foreach (var r in recipients)
        {
          this.Add(r);
        }
      }

    }

    #region IDisplayNameProvider Member

    /// <summary>
    /// Walks a property path against the first recipient, and each step must name a property marked
    /// Reportable or the result is empty. On the last step it returns AlternateName, or the
    /// accessor name when AlternateName is empty. For example, ["FirstName"] gives "First Name",
    /// while ["Name"] gives an empty string because Name has no attribute. An empty path or an
    /// empty list also gives an empty string.
    /// </summary>
    public string GetFieldDisplayName(string[] fieldAccessors)
    {
      if (this.Count == 0)
      {
        return String.Empty;
      }
      try
      {
        object obj = this[0];

        Type t = obj.GetType();
        for (int index = 0; index < fieldAccessors.Length; index++)
        {
          System.Reflection.PropertyInfo info = t.GetProperty(fieldAccessors[index]);
          if (info == null)
            return String.Empty;
          Reportable[] attributes = (Reportable[])info.GetCustomAttributes(typeof(Reportable), false);
          if (attributes.Length == 0)
            return String.Empty;
          if (index == fieldAccessors.Length - 1)
            return String.IsNullOrEmpty(attributes[0].AlternateName) ? fieldAccessors[fieldAccessors.Length - 1] : attributes[0].AlternateName;
          // Non-generic or value-type properties are not entered, so the next accessor is looked
          // up on the same type. A generic reference property is cast to IList and its first
          // element becomes the next sample; an empty list ends the walk.
          if (info.PropertyType.IsGenericType != true || info.PropertyType.IsValueType == true)
            continue;
          obj = info.GetValue(obj, null);
          IList list = (IList)obj;
          if (list.Count == 0)
            break;
          obj = list[0];
          t = obj.GetType();
        }
      }
      catch (Exception)
      {
        throw;
      }
      return String.Empty;
    }

    public string GetDataSourceDisplayName()
    {
      return "Outlook";
    }

    #endregion IDisplayNameProvider Member
  }

  #region class Reportable

  [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
  public class Reportable : System.Attribute
  {
    string altName;
    public string AlternateName
    {
      get { return altName; }
      set { altName = value; }
    }
  }

  #endregion class
}
