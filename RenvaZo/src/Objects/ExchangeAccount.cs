/*
 * Holds the store entry ID, Exchange schema version, SMTP address and name of one Exchange
 * account, filled from a Redemption RDOStore. InitEWSOnPrem creates its service with this version.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using Redemption;

namespace RenvaZo.Objects
{
    public class ExchangeAccount
    {
        #region Constructors

        public ExchangeAccount() { }

        /// <summary>
        /// Throws on a null store before reading anything; AutodiscoverXML is not set here.
        /// </summary>
        public ExchangeAccount(RDOStore rdoStore, string accountAddress, string name)
        {
            if (rdoStore == null)
                throw new ArgumentNullException();

            AccountStoreID = rdoStore.EntryID;
            ExchangeVersion = RedemptionUtils.GetExchangeVersion(rdoStore);

            SMTPAddress = accountAddress;
            Name = name;
        }

        #endregion

        #region Properties

        public string AccountStoreID { get; set; }

        public string AutodiscoverXML { get; set; }

        /// <summary>
        /// Only the store constructor can set this; the parameterless constructor leaves the enum
        /// default.
        /// </summary>
        public ExchangeVersion ExchangeVersion { get; private set; }

        public string Name { get; set; }

        public string SMTPAddress { get; set; }

        #endregion
    }
}
