/*
 * Finds {{...}} merge fields in a template text, links them to data column names, and fills them
 * in for each recipient. The constructor parses the body into one CMSFTemplateField for each
 * distinct field, comparing text against existing source names and aliases while ignoring case,
 * and then records which column each field maps to. ResolveFieldsForRecipient later looks up each
 * field's value on the recipient and falls back to the default written after "::". Each
 * CMSFTemplateField splits its raw text into FieldName and DefaultValue and derives an alias for a
 * few names spelled with and without a space. MappedFields and UnMappedFields filter the list
 * again on every read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TracerX;

namespace RenvaZo.Objects
{
    public class CMSFTemplateFields : List<CMSFTemplateField>
    {
        /// <summary>
        /// Each read builds a new empty list with TemplateBody set to "", so callers never share or
        /// change one instance.
        /// </summary>
        public static CMSFTemplateFields Empty
        {
            get
            {
                return new CMSFTemplateFields(null, null, allowEmptyParams: true);
            }
        }

        /// <summary>
        /// Parsing runs only for a non-empty body, and mapping runs only after parsing, because it
        /// marks the fields that ParseFields added. With allowEmptyParams, a null or empty body
        /// yields an empty list.
        /// </summary>
        public CMSFTemplateFields(string templateBody, List<string> columns, bool allowEmptyParams = false)
        {
            this.TemplateBody = "";

            if (string.IsNullOrEmpty(templateBody) && !allowEmptyParams)
            {
                throw new ArgumentNullException("templateBody");
            }

            if (columns == null && !allowEmptyParams)
            {
                throw new ArgumentNullException("columns");
            }

            if (!string.IsNullOrEmpty(templateBody))
            {
                this.TemplateBody = templateBody;
                ParseFields();
                

                if (columns != null)
                {
                    MapToDataColumns(columns);
                }
            }

        }

        public string TemplateBody { get; }

        public virtual bool ContainsField(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                throw new ArgumentNullException("fieldName");
            }

            // Matches a source name or alias while ignoring case; SingleOrDefault throws if two
            // fields match. A field with a default matches only its full text, such as first
            // name::Sir.
            var f = this.SingleOrDefault(fields => fields.SourceFieldName.ToLower() == fieldName.ToLower() || fields.AliasFieldName.ToLower() == fieldName.ToLower());

            if (f != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Recomputed on every read, so a change to MappedCSVFieldName shows up at once.
        /// </summary>
        public virtual List<CMSFTemplateField> MappedFields { get { return this.Where(CMSFTemplateField => !string.IsNullOrEmpty(CMSFTemplateField.MappedCSVFieldName)).ToList(); } }

        /// <summary>
        /// Unlike the list overload, this one matches whole names only, ignores "::" defaults, and
        /// maps at most one field per column, throwing if two fields match. The constructor uses
        /// the list overload.
        /// </summary>
        protected virtual void MapToDataColumns(DataColumnCollection columns)
        {
            foreach (DataColumn column in columns)
            {
                var fld = this.SingleOrDefault(fields => fields.SourceFieldName.ToLower() == column.ColumnName.ToLower() || fields.AliasFieldName.ToLower() == column.ColumnName.ToLower());

                if (fld != null)
                {
                    fld.MappedCSVFieldName = column.ColumnName;
                }
            }
        }

        static readonly Logger Log = TracerX.Logger.GetLogger("RenvaZo.CMSFTemplateFields");


        /// <summary>
        /// Columns are applied in list order, so a field matched by two columns keeps the last one.
        /// With columns "First Name" and "firstname", field firstname (alias first name) ends up
        /// mapped to "firstname". Aliases come from the whole source text, so first name::Sir has
        /// no alias and maps only to a column named first name.
        /// </summary>
        protected virtual void MapToDataColumns(List<string> columns)
        {

            if (columns == null)
            {
                Log.Warn("Null columns param");
                return;
            }

            foreach (var column in columns)
            {
                // A column also matches a field written as "name::default", because of the "::"
                // suffix test. The column name is stored as MappedCSVFieldName.
                // Every field for the column is mapped, so {{name}} and {{name::default}} can both
                // stand in one text.
                foreach (var fld in this.Where(fields => fields.SourceFieldName.ToLower() == column.ToLower() || fields.SourceFieldName.ToLower().StartsWith(column.ToLower() + "::", StringComparison.Ordinal) || fields.AliasFieldName.ToLower() == column.ToLower() || fields.AliasFieldName.ToLower().StartsWith(column.ToLower() + "::", StringComparison.Ordinal)))
                {
                    fld.MappedCSVFieldName = column;
                }
            }

            
        }


        /// <summary>
        /// Trace for "{{a}} and {{A}}": the first pass finds "{{" at 0 and "}}" at 3, adds a, and
        /// resumes at 3. The second pass finds A between 10 and 13 but skips it as a duplicate that
        /// differs only in case. The third finds no "{{" and stops. Text between "{{" and the next
        /// "}}" is taken whole, so "{{a{{b}}" yields a single field a{{b, and a "{{" with no
        /// closing "}}" ends the scan.
        /// </summary>
        protected virtual void ParseFields()
        {
            try
            {
                int beginFieldIndex = 0;
                do
                {
                    try
                    {
                        int fieldStarts = TemplateBody.IndexOf("{{", beginFieldIndex, StringComparison.Ordinal);
                        if (fieldStarts == -1) { break; } //no more fields

                        int fieldEnds = TemplateBody.IndexOf("}}", fieldStarts + 2, StringComparison.Ordinal);
                        if (fieldEnds == -1) { break; }
                        beginFieldIndex = fieldEnds;
                        string fieldRaw = TemplateBody.Substring(fieldStarts + 2, fieldEnds - fieldStarts - 2);




                        CMSFTemplateField item = new CMSFTemplateField(fieldRaw);

                        // The duplicate test compares the raw text with existing source names and
                        // aliases. So {{firstname}} after {{first name}} is dropped as well,
                        // because the first field's alias covers it.
                        if (this.SingleOrDefault(fields => fields.SourceFieldName.ToLower() == fieldRaw.ToLower() || fields.AliasFieldName.ToLower() == fieldRaw.ToLower()) == null)
                        {
                            this.Add(item);
                        }
                    }
                    catch (Exception ex) { Log.Error(ex); }


                    
                    

                } while (beginFieldIndex < this.TemplateBody.Length);


            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

        }

        /// <summary>
        /// Fields with no MappedCSVFieldName, recomputed on every read.
        /// </summary>
        public virtual List<CMSFTemplateField> UnMappedFields { get { return this.Where(CMSFTemplateField => string.IsNullOrEmpty(CMSFTemplateField.MappedCSVFieldName)).ToList(); } }
        
        
        /// <summary>
        /// Trace: for "Dear {{first name::Sir}}" and a recipient whose lookup for first name yields
        /// null or throws, mapValue becomes "Sir" and the result is "Dear Sir". source must not be
        /// null, because Clone on a null string throws outside any try.
        /// </summary>
        public string ResolveFieldsForRecipient(string source, MailMergeRecipient mailMergeRecipient)
        {
            using (Log.DebugCall())
            {
                Log.DebugFormat("mailMergeRecipient={0}", mailMergeRecipient);
                var returnObject = source.Clone().ToString();

                foreach (CMSFTemplateField field in this)
                {
                    string mapValue = "";

                    // With no recipient, mapValue stays "", so every placeholder in the list is
                    // removed from the text.
                    if (mailMergeRecipient != null)
                    {
                        string mergeField = null;

                        try
                        {
                            // FieldName, the part before "::", is tried first. MappedCSVFieldName
                            // is used only when FieldName is null, which happens when the source
                            // text could not be parsed.
                            var fieldName = field.FieldName ?? field.MappedCSVFieldName;
                            mergeField = mailMergeRecipient[fieldName];
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorFormat("mailMergeRecipient[field.FieldName] returned {0}", ex);
                        }

                 
                        if (mergeField != null)
                        {
                            mapValue = mergeField;
                        }
                        else
                        {
                            // For a field without "::", DefaultValue is null, and String.Replace
                            // with null removes the placeholder.
                            mapValue = field.DefaultValue; //no value found for the field of that mailMergeRecipient so we use the default value
                        }
                    }

                    try
                    {
                        // The replacement uses the field's original text and is case-sensitive, so
                        // it must match the placeholder as written; every occurrence is replaced.
                        var temp = returnObject.Replace("{{" + field.SourceFieldName + "}}", mapValue);

                        // The span form is tried only when the plain form is absent, so a text
                        // holding both forms gets only the plain one replaced.
                        if (returnObject == temp) //source template is not found
                        {
                            string sourceTemplateFieldName2 = string.Format("{0}<span class=SpellE>{1}</span>{2}", "{{", field.SourceFieldName, "}}"); //check if the template field within spell tag i.e. <span class=SpellE>ty</span>pe
                            returnObject = returnObject.Replace(sourceTemplateFieldName2, mapValue);
                        }
                        else
                        {
                            returnObject = temp;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }

                return returnObject;
            }
        }
    }


    /// <summary>
    /// Mail merge template field
    /// </summary>
    public class CMSFTemplateField
    {
        /// <summary>
        /// An explicit alias wins; otherwise GetAlias supplies one or "". So AliasFieldName is not
        /// null after construction, which the ToLower calls in the lookups rely on.
        /// </summary>
        public CMSFTemplateField(string sourceFieldName, string aliasFieldName = null)
        {
            this.SourceFieldName = sourceFieldName;

            if (!string.IsNullOrEmpty(aliasFieldName))
            {
                this.AliasFieldName = aliasFieldName;
            }   
            else
            {
                this.AliasFieldName = GetAlias(this.SourceFieldName);
            }

            ParseSourceFieldName();

        }

        /// <summary>
        /// Maps each of five names to its other spelling, with or without the space, ignoring case;
        /// for example, "First Name" gives "firstname". Any other name, including one with a "::"
        /// default, gets "".
        /// </summary>
        private string GetAlias(string sourceFieldName)
        {
            if (!string.IsNullOrEmpty(sourceFieldName))
            {
                switch (sourceFieldName.ToLower())
                {
                    case "company name": return "companyname";
                    case "companyname": return "company name";
                    case "display name": return "displayname";
                    case "displayname": return "display name";
                    case "email address": return "emailaddress";
                    case "emailaddress": return "email address";
                    case "first name": return "firstname";
                    case "firstname": return "first name";
                    case "last name": return "lastname";
                    case "lastname": return "last name";
                    default: return "";
                }
            }

            return "";
        }

        /// <summary>
        /// Trace: "first name::Sir" gives FieldName "first name" and DefaultValue "Sir" and returns
        /// true. "a::b::c" keeps only "a" and "b". Text without "::" sets FieldName to the whole
        /// text and returns false. A null SourceFieldName throws into the catch and leaves
        /// FieldName null.
        /// </summary>
        private bool ParseSourceFieldName()
        {
            bool parseFailed = false;

            try
            {
                if (!SourceFieldName.Contains("::"))
                {
                    this.FieldName = SourceFieldName; //no default value
                    return false;
                }
                else
                {
                    var temp = SourceFieldName.Split(new string[] { "::" }, StringSplitOptions.None);
                    this.FieldName = temp[0];
                    this.DefaultValue = temp[1];

                    if (this.DefaultValue == null)
                    {
                        this.DefaultValue = "";
                    }

                    parseFailed = true;
                }
            }
            catch (Exception e)
            {

                log.ErrorFormat("SourceField: {0}", SourceFieldName, e);
            }

            return parseFailed;
        }

        static readonly Logger log = TracerX.Logger.GetLogger("RenvaZo.CMSFTemplateField");

        /// <summary>
        /// Null unless the source text held "::"; an empty default, as in "name::", gives "".
        /// </summary>
        public string DefaultValue { get; set; }

        /// <summary>
        /// The fld_field maps to a form field contained within the TemplateField or the CSV file
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// The header of a CSV column
        /// </summary>
        public string MappedCSVFieldName { get; set; }


        /// <summary>
        /// The value in the after reading the template.
        /// </summary>
        public string SourceFieldName { get; set; }

        /// <summary>
        /// The alternate value of the {{contact.firstname}} is equavalent to {{contact.first name}}
        /// </summary>
        public string AliasFieldName { get; set; }
        public bool ParseError { get; set; }
    }
}
