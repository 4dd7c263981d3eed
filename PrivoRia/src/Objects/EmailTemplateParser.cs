/*
 * Handles the three name placeholders {{first_name}}, {{last_name}} and {{full_name}}, each
 * optionally written with a "::" default such as {{first_name::Friend}}. GetFieldType and the
 * default-value helpers classify placeholder text, GetDefaultFields builds fields from a
 * recipient's names, and ParseHTMLForField substitutes one field into an HTML body, so callers
 * apply fields one at a time.
 */
using PrivoRia.Forms;
using TorneLin;
using RenvaZo.Objects;
using Microsoft.Office.Interop.Word;
using System;
using System.Collections.Generic;
using System.Linq;
using Task = System.Threading.Tasks.Task;

namespace PrivoRia.Objects
{
    public static class EmailTemplateParser
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("EmailTemplateParser");

        private const string DefaultValueDelimiter = "::";

        public const string FirstName = "{{first_name}}";
        public const string LastName = "{{last_name}}";
        public const string FullName = "{{full_name}}";

        /// <summary>
        /// Returns first, last and full name fields in that order; their codes hold no "::", so
        /// each value is the recipient's name as given.
        /// </summary>
        public static List<MailMergeField> GetDefaultFields (CMEmailAddress recipient)
        {
            var defaultFields = new List<MailMergeField>();

            MailMergeField defaultMailMergeField = null;

            defaultMailMergeField = new MailMergeField(MailMergeField.FieldTypes.FirstName, recipient.FirstName);
            defaultFields.Add(defaultMailMergeField);

            defaultMailMergeField = new MailMergeField(MailMergeField.FieldTypes.LastName, recipient.LastName);
            defaultFields.Add(defaultMailMergeField);

            defaultMailMergeField = new MailMergeField(MailMergeField.FieldTypes.FullName, recipient.DisplayName);
            defaultFields.Add(defaultMailMergeField);

            return defaultFields;
        }

        public static MailMergeField.FieldTypes GetFieldType (string field)
        {
            switch (field)
            {
                case FirstName:
                    return MailMergeField.FieldTypes.FirstName;
                case LastName:
                    return MailMergeField.FieldTypes.LastName;
                case FullName:
                    return MailMergeField.FieldTypes.FullName;
                default:
                    // Other text is matched by substring, so anything holding "{{first_name}}" or
                    // "{{first_name::" is FirstName; the rest leaves the switch and is tested
                    // against the last and full name forms, e.g. "{{last_name::Smith}}" gives
                    // LastName and "{{title}}" Unknown.
                    if (field.Contains(FirstName) || field.Contains(FirstName.TrimEnd('}') + DefaultValueDelimiter))
                        return MailMergeField.FieldTypes.FirstName;
                    break;

            }

            if (field.Contains(LastName) || field.Contains(LastName.TrimEnd('}') + DefaultValueDelimiter))
                return MailMergeField.FieldTypes.LastName;

            if (field.Contains(FullName) || field.Contains(FullName.TrimEnd('}') + DefaultValueDelimiter))
                return MailMergeField.FieldTypes.FullName;

            return MailMergeField.FieldTypes.Unknown;
        }

        public static string GetDefaultValue (string field)
        {
            try
            {
                // Returns the text between the first "::" and the next one or the end, so
                // "a::b::c" gives "b"; without the delimiter arr[1] throws, which is logged and
                // becomes null.
                var arr = field.Split(new string[] { DefaultValueDelimiter }, StringSplitOptions.None);
                return arr[1];
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return null;
        }

        public static bool HasDefaultValue (string field)
        {
            if (string.IsNullOrEmpty(field))
                return false;

            return field.Contains(DefaultValueDelimiter);
        }

        public static string ParseHTMLForField (MailMergeField mailMergeField, string htmlBody)
        {
            var newHtml = "";

            try
            {
                newHtml = htmlBody.Replace(mailMergeField.FieldCode, mailMergeField.SubstitutionValue);

                // No exact match, so try the form where the name sits inside a SpellE span:
                // "{{first_name}}" with value "Ann" is searched as "{{<span
                // class=SpellE>first_name</span>}}" and replaced by "<span
                // class=SpellE>Ann</span>".
                if (newHtml == htmlBody)
                {
                    var mappedReplacement = "";
                    var cleanFieldCode = mailMergeField.FieldCode.Replace("{{", "");
                    cleanFieldCode = cleanFieldCode.Replace("}}", "");

                    var searchVal = "{{" + "<span class=SpellE>" + cleanFieldCode + "</span>" + "}}";

                    mappedReplacement = searchVal.Replace(cleanFieldCode, mailMergeField.SubstitutionValue);

                    mappedReplacement = mappedReplacement.Replace("{{", "");
                    mappedReplacement = mappedReplacement.Replace("}}", "");

                    newHtml = htmlBody.Replace(searchVal, mappedReplacement);
                }
            }
            catch (Exception ex)
            {

                // A null body, field or field code throws, which is logged and leaves an empty
                // string as the result.
                Log.Error(ex);
            }


            return newHtml;
        }
    }
}
