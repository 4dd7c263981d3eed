/*
 * Holds one outgoing mail-merge message: its subject, HTML body, attachments, and the sending
 * account and store. The two update methods hand the HTML body, a session key and the recipient's
 * address or links to RedemptionUtils helpers and store the returned HTML. If a helper returns
 * null or empty, or throws, the old body is kept; a thrown error is also logged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using TracerX;

namespace RenvaZo.Objects
{
    public class CMEmailItem
    {
        /// <summary>
        /// Attachments is created here, so it is not null after construction unless it is replaced
        /// through its setter.
        /// </summary>
        public CMEmailItem()
        {
            this.Attachments = new ObservableCollection<CMAttachment>();
            this.Attachments.CollectionChanged += Attachments_CollectionChanged;
        }
        static readonly Logger Log = TracerX.Logger.GetLogger("RenvaZo.CMEmailItem");

        /// <summary>
        /// A null cmRecipient fails inside the try when EmailAddress is read, so the error is
        /// logged and the body stays unchanged.
        /// </summary>
        public void UpdateHTMLForEmailTracking(string apiURL, MailMergeRecipient cmRecipient, string emailSessionKey)
        {
            try
            {
                var updatedHTMLBody = RedemptionUtils.InsertTrackingImageUsingHTMLBody(this.HTMLBody, emailSessionKey, apiURL, cmRecipient.EmailAddress);

                if (!string.IsNullOrEmpty(updatedHTMLBody))
                {
                    this.HTMLBody = updatedHTMLBody;
                }   

            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }


        /// <summary>
        /// apiURL is passed as both of the helper's first two arguments, and the recipient's Links
        /// list goes along with the body.
        /// </summary>
        public void UpdateHTMLForLinkTracking(string apiURL, MailMergeRecipient cmRecipient, string emailSessionKey, bool checkConditionalComments)
        {


            try
            {
                var updateHTMLBody = RedemptionUtils.ConvertHtmlLinks2(apiURL, apiURL, this.HTMLBody, emailSessionKey, cmRecipient.Links, checkConditionalComments);

                if (!string.IsNullOrEmpty(updateHTMLBody))
                {
                    this.HTMLBody = updateHTMLBody;
                }   
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }



        private void Attachments_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            
        }


        public Objects.Sender Account { get; set; }

        public ObservableCollection<CMAttachment> Attachments { get; set; }

        public string HTMLBody { get; set; }

        public List<Objects.InlineAttachmentInfo> ImageAttachments { get; set; }

        public Redemption.RDOFolder SaveSentMessageFolder { get; set; }

        public Sender SendAs { get; set; }
        public string SendingStoreID { get; set; }
        public string SendingStoreDraftsFolderEntryID { get; set; }

        public string Subject { get; set; }
    }
}
