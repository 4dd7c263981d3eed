    using Microsoft.Office.Interop.Word;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.InteropServices;

namespace PrivoRia.Objects
{
    /// <summary>
    /// The template's placeholder fields, found by scanning a Word document, together with which
    /// spreadsheet column each one is mapped to.
    /// </summary>
    [ComVisible(false)]
    public class CmOlBodyTemplateFields : RenvaZo.Objects.CMSFTemplateFields
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("AddIn.CmOlBodyTemplateFields");

        /// <summary>
        /// Gets a new instance without any fields.
        /// </summary>
        public static CmOlBodyTemplateFields Empty
        {
            get
            {
                return new CmOlBodyTemplateFields();
            }
        }

        /// <summary>
        /// Empty constructor for nothing
        /// </summary>
        private CmOlBodyTemplateFields()
            : base(null, null, true)
        {
        }

        public CmOlBodyTemplateFields(Document document, List<String> columns)
          : base("no fields", new List<String>(), false)
        {
            // Both arguments must be non-null, so the later null check on columns never skips
            // mapping.
            if (document == null || columns == null)
            {
                throw (new ArgumentNullException());
            }

            ParseFields(document);

            if (columns != null){MapToDataColumns(columns);}
        }

        /// <summary>
        /// Gets the fields that have been mapped to the available set of CRM headers.
        /// </summary>
        public List<CmOlBodyTemplateField> MappedFields
        {
            get
            {
                return this.Where(fields => !String.IsNullOrEmpty(fields.MappedCSVFieldName)).Cast<CmOlBodyTemplateField>().ToList();
            }
        }

        /// <summary>
        /// Given a list of CRM headers, attempt to map them to their corresponding fields. This matching is done
        /// by seeing if the CRM header at least contains (via a case-insensitive comparison) the source field
        /// name from the template document.
        /// </summary>
        /// <param name="columns">List of CRM headers</param>
        protected override void MapToDataColumns(List<String> columns)
        {
            if (columns == null)
            {
                Log.Warn("Null columns param");
                return;
            }

            // Loop through each header in the columns
            foreach (string column in columns)
            {
                // A column matches a field named exactly like it, such as {{email}}, or one that
                // starts with it followed by a fallback, such as {{email::none}}. Matching ignores
                // case.
                var matchStr1 = "{{" + column.ToLower() + "}}";
                var matchStr2 = "{{" + column.ToLower() + "::";

                // Every matching template field gets the mapping
                foreach (CmOlBodyTemplateField field in this.Where(f =>
                    ("{{" + f.SourceFieldName.ToLower() + "}}" == matchStr1)
                    || ("{{" + f.SourceFieldName).ToLower().StartsWith(matchStr2)
                    ).OfType<CmOlBodyTemplateField>())
                {
                    field.MappedCSVFieldName = column;
                }
            }
        }

        /// <summary>
        /// Parse for fields
        /// </summary>
        /// <param name="document">document to parse for fields</param>
        private void ParseFields(Microsoft.Office.Interop.Word.Document document)
        {
            Range doc = null;
            Microsoft.Office.Interop.Word.Find srchrange = null;

            try
            {
                doc = document.Content;
                srchrange = doc.Find;
                srchrange.ClearFormatting();
                // Word wildcard pattern for text between {{ and }}. Because MatchWildcards is on,
                // the braces are escaped.
                srchrange.Text = @"(\{\{*)(*\}\})";
                srchrange.Forward = true;
                srchrange.Wrap = WdFindWrap.wdFindStop;
                srchrange.Format = false;
                srchrange.MatchCase = false;
                srchrange.MatchWholeWord = false;
                srchrange.MatchAllWordForms = false;
                srchrange.MatchSoundsLike = false;
                srchrange.MatchWildcards = true;

                // After a successful Execute, doc is moved to cover the match, and each later
                // Execute continues from where doc was collapsed.
                bool found = srchrange.Execute(Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing);

                while (found)
                {
                    try
                    {
                        //remove prefix and suffix brackets.
                        doc.Start = doc.Start + 2;
                        doc.End = doc.End - 2;

                        // The new field keeps a reference to doc, which is moved and released
                        // later, so its Range does not stay pointing at this match.
                        CmOlBodyTemplateField field = new CmOlBodyTemplateField(doc);

                        // Names that differ only in case are kept once; the first one found wins.
                        if (!(this.SingleOrDefault(fields => fields.SourceFieldName.ToLower() == doc.Text.ToLower()) is CmOlBodyTemplateField))
                        {
                            this.Add(field);
                        }

                        // Collapsing to the end keeps the next search moving forward instead of
                        // finding the same match again.
                        doc.Collapse(WdCollapseDirection.wdCollapseEnd);
                    }
                    catch (Exception exdoc)
                    {
                        Log.Error(exdoc);
                    }
                    found = srchrange.Execute(Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                    Type.Missing, Type.Missing, Type.Missing);
                }
            }
            catch (Exception ex99)
            {
                Log.Error(ex99);
            }
            finally
            {
                // Releases the COM objects for the content range and the finder even when parsing
                // fails.
                if (doc != null)
                    Marshal.ReleaseComObject(doc);
                doc = null;
                if (srchrange != null)
                    Marshal.ReleaseComObject(srchrange);
                srchrange = null;
            }
        }

        /// <summary>
        /// Gets the fields that have not been mapped to the available set of CRM headers.
        /// </summary>
        public List<CmOlBodyTemplateField> UnMappedFields
        {
            get
            {
                return this.Where(fields => String.IsNullOrEmpty(fields.MappedCSVFieldName)).Cast<CmOlBodyTemplateField>().ToList();
            }
        }
    }
}
