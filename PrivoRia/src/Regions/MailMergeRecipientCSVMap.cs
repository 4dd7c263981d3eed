using System.Runtime.InteropServices;
using RenvaZo.Objects;
using CsvHelper.Configuration;

namespace PrivoRia.Regions
{
    /// <summary>
    /// Kept out of COM registration like the BRIVABEX recipient map.
    /// </summary>
    [ComVisible(false)]
    public sealed class MailMergeRecipientCSVMap : ClassMap<MailMergeRecipient>
    {
        /// <summary>
        /// A smaller set of six columns; EmailAddress maps to the header Email as in the BRIVABEX
        /// map.
        /// </summary>
        public MailMergeRecipientCSVMap()
        {
            Map(m => m.EmailAddress).Name("Email");
            Map(m => m.DisplayName);
            Map(m => m.Name);
            Map(m => m.FirstName);
            Map(m => m.LastName);
            Map(m => m.CompanyName);
        }
    }
}
