/*
 * Describes one way of sending mail: either an account wrapped from a Redemption RDOAccount, or a
 * delegate address entry the user sends as or on behalf of. The account constructor fills the
 * Account* properties and the Exchange and Office 365 flags. The delegate constructor fills only
 * the Sender* properties and IsDelegateFor, leaving the account properties at their defaults.
 * ExchangeAccount and IsLoggedIn are set from outside and read by the EWS sign-in code.
 */
using System;
using Redemption;
using TracerX;

namespace RenvaZo.Objects
{
    public class Sender
    {
        // members
        static readonly Logger Log = Logger.GetLogger("Sender");
        private RDOAccount _account;

        public enum DelegateTypes { NA, SendAs, SendOnBehalfOf }

        /// <summary>
        /// Every exception, including the null-account one thrown at the start, is caught and
        /// logged, so bad input yields a partly filled object rather than a throw. Office 365 is
        /// detected only by the Office 365 host appearing in the autodiscover XML; an empty string
        /// leaves the flag false.
        /// </summary>
        public Sender(RDOAccount account, bool isDefault, string autoDiscoverXML = "")
        {
            try
            {
                if (account == null)
                    throw new ArgumentNullException();

                // Assigned through the property so that its setter also fills AccountID.
                RDOAccount = account;
                IsDefaultSendingAccount = isDefault;

                var currentUser = account.CurrentUser;
                AccountAddress = currentUser?.SMTPAddress;
                AccountUserAlias = currentUser?.Alias;
                DelegateType = DelegateTypes.NA;
                currentUser = null;

                IsExchangeAccount = account.IsExchange;
                if (IsExchangeAccount)
                {
                    // is O365?
                    try
                    {
                        if (!string.IsNullOrEmpty(autoDiscoverXML) && autoDiscoverXML.Contains("https://outlook.office365.com"))
                        {
                            IsO365Account = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Unlike the account constructor, this one lets the null check throw to the caller.
        /// </summary>
        public Sender(RDOAddressEntry rdoAE, DelegateTypes delegateType)
        {
            if (rdoAE == null)
                throw new ArgumentNullException();

            SenderAddress = rdoAE.SMTPAddress;
            SenderID = rdoAE.EntryID;
            SenderName = rdoAE.Name;
            IsDelegateFor = true;
            DelegateType = delegateType;
            SenderAlias = rdoAE.Alias;
        }

        public override string ToString()
        {
            // The format follows DelegateType, not the constructor used, so a delegate built with
            // NA prints the unset account fields.
            if (DelegateType == DelegateTypes.NA)
                return String.Format("{0} (ID: {1}; Default: {2}", AccountAddress, AccountID, IsDefaultSendingAccount);

            return String.Format("{0} ({1} - {2})", SenderAddress, SenderName, DelegateType);
        }

        public string AccountAddress { get; private set; }

        public string AccountUserAlias { get; private set; }

        public int AccountID { get; private set; }


        // sender details (if from delegate)
        public DelegateTypes DelegateType { get; private set; }

        // Exchange credential info
        public ExchangeAccount ExchangeAccount { get; set; }

        public bool IsDefaultSendingAccount { get; set; }

        public bool IsDelegateFor { get; set; }

        public bool IsDDGFullContactDetailsRetrievalEnabled { get; set; }

        public bool IsDDGProcessingEnabled { get; set; }

        public bool IsExchangeAccount { get; set; }

        public bool IsO365Account { get; set; }

        public bool IsLoggedIn { get; set; }

        public RDOAccount RDOAccount
        {
            get { return _account; }
            // Clearing the account zeroes AccountID and drops AccountAddress. A non-null account
            // updates only the ID and leaves AccountAddress as it was.
            set
            {
                _account = value;
                if (value != null)
                    AccountID = value.ID;
                else
                {
                    AccountID = 0;
                    AccountAddress = null;
                }
            }
        }

        public string SenderAddress { get; private set; }

        public string SenderAlias { get; private set; }

        public string SenderID { get; private set; }

        public string SenderName { get; private set; }
    }
}
