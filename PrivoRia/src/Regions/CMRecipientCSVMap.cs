/*
 * Maps CSV columns to CMRecipient properties for CsvHelper. Most properties use their own name as
 * the header, and the attribute keeps the class out of COM registration.
 */
using System.Runtime.InteropServices;
using RenvaZo.Objects;
using CsvHelper.Configuration;

namespace PrivoRia.Regions
{
    [ComVisible(false)]
    public sealed class CMRecipientCSVMap : ClassMap<CMRecipient>
    {
        public CMRecipientCSVMap()
        {
            // EmailAddress is the only renamed member, so its header reads Email rather than
            // EmailAddress.
            Map(m => m.EmailAddress).Name("Email");
            // With no Name call, CsvHelper uses the property name, here DisplayName, as the
            // header.
            Map(m => m.DisplayName);
            Map(m => m.Name);
            Map(m => m.FirstName);
            Map(m => m.LastName);
            Map(m => m.CompanyName);
            Map(m => m.AssistantName);
            Map(m => m.Birthday);
            Map(m => m.BusinessAddress);
            Map(m => m.BusinessHomepage);
            Map(m => m.BusinessPhones);
            Map(m => m.Department);
            Map(m => m.FileAs);
            Map(m => m.HomeAddress);
            Map(m => m.Initials);
            Map(m => m.JobTitle);
            Map(m => m.Manager);
            Map(m => m.MiddleName);
            Map(m => m.MobilePhone);
            Map(m => m.Nickname);
            Map(m => m.OfficeLocation);
            Map(m => m.OtherAddress);
            Map(m => m.Profession);
            Map(m => m.SpouseName);
            Map(m => m.Title);
        }
    }
}
