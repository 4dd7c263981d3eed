/*
 * Pairs one placeholder with the value to put in its place, plus the placeholder's kind and
 * whether it carries a "::" default. It is built either from a kind, taking the standard code and
 * a value, or from raw placeholder text, whose kind and default flag EmailTemplateParser works
 * out.
 */
namespace PrivoRia.Objects
{
    public class MailMergeField
    {
        public enum FieldTypes
        {
            FirstName,
            LastName,
            FullName,
            Unknown
        }

        public string FieldCode { get; }

        string _substitutionValue;
        public string SubstitutionValue
        {
            get
            {
                return _substitutionValue;
            }

            // A null or empty value falls back to EmailTemplateParser.GetDefaultValue(FieldCode),
            // but only once HasDefaultValue has been set to true.
            set
            {
                //Use default value if there is one
                if (HasDefaultValue && string.IsNullOrEmpty(value))
                    _substitutionValue = EmailTemplateParser.GetDefaultValue(FieldCode);
                else
                    _substitutionValue = value;
            }
        }

        public string DefaultValue { get; set; }
        public FieldTypes FieldType { get; set; }
        public bool HasDefaultValue { get; set; }

        public MailMergeField(FieldTypes fieldType, string substitutionValue)
        {
            FieldType = fieldType;

            // Unknown leaves FieldCode null, which makes HasDefaultValue false.
            switch (FieldType)
            {
                case FieldTypes.FirstName:
                    FieldCode = EmailTemplateParser.FirstName;
                    break;
                case FieldTypes.LastName:
                    FieldCode = EmailTemplateParser.LastName;
                    break;
                case FieldTypes.FullName:
                    FieldCode = EmailTemplateParser.FullName;
                    break;
            }

            HasDefaultValue = EmailTemplateParser.HasDefaultValue(FieldCode);

            //Use default value if there is one
            if (HasDefaultValue && string.IsNullOrEmpty(substitutionValue))
                SubstitutionValue = EmailTemplateParser.GetDefaultValue(FieldCode);
            else
                SubstitutionValue = substitutionValue;
        }

        /// <summary>
        /// SubstitutionValue stays null here; setting it later applies the default rule in its
        /// setter.
        /// </summary>
        public MailMergeField (string field)
        {
            FieldCode = field;
            FieldType = EmailTemplateParser.GetFieldType(field);
            HasDefaultValue = EmailTemplateParser.HasDefaultValue(FieldCode);
        }
    }
}
