using RenvaZo.Objects;

namespace PrivoRia.Objects
{
    /// <summary>
    /// One problem found in the merge data: a field without a value, or a bad email address.
    /// CSV and spreadsheet data name the row; Outlook recipients name the recipient.
    /// </summary>
    public class ValidationError
    {
        public enum ValidationErrorTypes
        {
            NoValue,
            InvalidEmailAddress
        }

        public ValidationError(string fieldName, int rowNumber, string description, ValidationErrorTypes errorType)
        {
            FieldName = fieldName;
            RowNumber = rowNumber;
            Description = description;
            ErrorType = errorType;
        }

        public ValidationError(string fieldName, MailMergeRecipient recipient, string description, ValidationErrorTypes errorType)
        {
            FieldName = fieldName;
            Recipient = recipient;
            Description = description;
            ErrorType = errorType;
        }

        public string FieldName { get; private set; }
        public int RowNumber { get; private set; }
        public MailMergeRecipient Recipient { get; private set; }
        public string Description { get; private set; }
        public ValidationErrorTypes ErrorType { get; private set; }
    }
}
