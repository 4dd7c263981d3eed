/*
 * Email address processor with two constructors: one takes an address list and a flag and only
 * traces the call; the other stores a CSV file path, the name of the email column and the merge
 * fields.
 */
using RenvaZo.Objects;
using System.Collections.Generic;
using TracerX;

namespace PrivoRia.Objects
{
    public class CsvEmailAddressProcessor : BaseEmailAddressProcessor
    {
        private static readonly Logger Log = Logger.GetLogger("EmailAddressProcessor");
        private string cSVFilePath;
        private string cSVEmailFieldName;
        private List<CloudMailMergeFields> mergeFields;

        public CsvEmailAddressProcessor(List<string> emailAddresses, bool aggregateRecipientsEnabled) : base(aggregateRecipientsEnabled)
        {
            using (Log.VerboseCall())
            {
            }
        }

        /// <summary>
        /// Passes false as the aggregate-recipients flag to the base constructor, whatever the
        /// caller wants.
        /// </summary>
        public CsvEmailAddressProcessor(string cSVFilePath, string cSVEmailFieldName, List<CloudMailMergeFields> mergeFields) : base(false)
        {
            this.cSVFilePath = cSVFilePath;
            this.cSVEmailFieldName = cSVEmailFieldName;
            this.mergeFields = mergeFields;
        }
    }
}
