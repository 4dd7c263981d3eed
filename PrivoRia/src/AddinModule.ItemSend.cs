/*
 * Prepares an outgoing mail for tracking and then tells the user how it went.
 * ProcessSendingItemForTracking looks for the window that holds the mail, first a compose
 * inspector wrapper and then an explorer's inline response, and reads that window's Track Email,
 * Track Links and Bcc toggles. It checks the sign-in state, adds the Salesforce Bcc, and, when
 * tracking applies, rewrites the HTML body and queues a CMEmail record. Its result type is the
 * input that TellUserAboutSendingItem turns into a dialog. JoinRecipientAddresses builds the
 * recipient strings for the queued record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using PrivoRia.Forms;
using RenvaZo.Objects;
using TorneLin;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace PrivoRia
{
    public partial class AddinModule
    {
        /// <summary>
        /// Prepares a mail that is being sent from a compose window or an inline reply: Bcc to
        /// Salesforce, and when Track Email is on, the tracking image of a new email session,
        /// the links rewritten to tracker URLs of that session (Track Links) and the record
        /// queued for the backend. Mails the add-in did not compose (merge messages) are left
        /// as they are.
        /// </summary>
        internal ProcessSendingItemForTrackingResultTypes ProcessSendingItemForTracking(Outlook.MailItem mailItem)
        {
            using (Log.DebugCall())
            {
                try
                {
                    bool trackEmail, trackLinks, bccToSalesforce;
                    List<string> preExistingLinks;
                    // The inspector wrappers are matched by COM Equals against each wrapper's
                    // Item. This lookup is checked before the explorer one, so a mail open in its
                    // own window uses that window's toggles even when an inline response also
                    // matches.
                    MailItemWrapperCompose composeWrapper = wrappedInspectors.Values.OfType<MailItemWrapperCompose>().FirstOrDefault(w => mailItem.Equals(w.Item));
                    // The null-conditionals skip explorers that are null or have no inline
                    // response open, so only an explorer that is showing this very mail can match.
                    ExplorerWrapper explorerWrapper = wrappedExplorers.Values.FirstOrDefault(w => w?.ActiveInlineResponse?.CurrentItem != null && mailItem.Equals(w.ActiveInlineResponse.CurrentItem));

                    if (composeWrapper != null)
                    {
                        trackEmail = composeWrapper.TrackEmailPressed;
                        trackLinks = composeWrapper.TrackHyperlinksPressed;
                        bccToSalesforce = composeWrapper.BccToSalesforcePressed;
                        preExistingLinks = composeWrapper.PreExistingLinks;
                    }
                    else if (explorerWrapper != null)
                    {
                        trackEmail = explorerWrapper.TrackEmailPressed;
                        trackLinks = explorerWrapper.TrackHyperlinksPressed;
                        bccToSalesforce = explorerWrapper.BccToSalesforcePressed;
                        preExistingLinks = explorerWrapper.ActiveInlineResponse.PreExistingLinks;
                    }
                    else
                    {
                        Log.DebugFormat("'{0}' was not composed in a wrapped window - sending as is", mailItem.Subject);
                        return ProcessSendingItemForTrackingResultTypes.Send;
                    }

                    // The sign-in check comes after the window lookup but before the Bcc step. A
                    // signed-out user therefore gets no Salesforce Bcc either.
                    if (Settings == null || AccountStatus != CMAccountStatus.Active || string.IsNullOrEmpty(Cookie))
                    {
                        Log.Warn("Not signed in - sending as is");
                        return ProcessSendingItemForTrackingResultTypes.Send;
                    }

                    if (bccToSalesforce && !string.IsNullOrEmpty(SalesForceUserInfo?.salesforce_bcc_email))
                    {
                        Log.DebugFormat("Adding Salesforce Bcc address {0}", SalesForceUserInfo.salesforce_bcc_email);
                        mailItem.BCC = string.IsNullOrEmpty(mailItem.BCC) ? SalesForceUserInfo.salesforce_bcc_email : mailItem.BCC + "; " + SalesForceUserInfo.salesforce_bcc_email;
                        mailItem.Recipients.ResolveAll();
                        OutlookUtility.AssignCategoryToMailItem(mailItem, outlookCategoryAddedToSalesForce);
                    }

                    // By this point any Bcc and category changes have already been written to the
                    // mail.
                    if (!trackEmail)
                    {
                        return ProcessSendingItemForTrackingResultTypes.SendButTrackingIsOff;
                    }

                    // Plain-text and RTF mails return here, because the tracking image and the
                    // link rewriting both work on HTMLBody.
                    if (mailItem.BodyFormat != Outlook.OlBodyFormat.olFormatHTML)
                    {
                        return ProcessSendingItemForTrackingResultTypes.SendButPlainTextEmailWontBeTracked;
                    }

                    // An empty key ends tracking for this mail. The returned result depends on
                    // whether the connection watcher has detected network errors, so the user sees
                    // either the network message or the image warning.
                    string emailSessionKey = GetEmailSessionKeyFromList();
                    if (string.IsNullOrEmpty(emailSessionKey))
                    {
                        return CMConnectWatcherInstance != null && CMConnectWatcherInstance.NetworkErrorsDetected
                            ? ProcessSendingItemForTrackingResultTypes.SendButTrackingIsOffDueToNetworkErrors
                            : ProcessSendingItemForTrackingResultTypes.SendButTrackingImageError;
                    }

                    // links and uuids are parallel lists: uuids[i] is the tracker id generated for
                    // links[i]. Both are filled only inside the callback below.
                    var links = new List<string>();
                    var uuids = new List<string>();
                    string html = mailItem.HTMLBody;

                    if (trackLinks)
                    {
                        string trackerUrl = Settings.PrivoRiaBaseURL + "api/v1/tracker";
                        // Links that were in the mail when it was opened (quoted text) keep their
                        // address; mailto, tel and in-document links are skipped by ScanAnchors.
                        html = RedemptionUtils.ScanAnchors(Settings.PrivoRiaBaseURL, null, html, null, href =>
                        {
                            // Returning null leaves the anchor unchanged. preExistingLinks is
                            // matched by exact string, and any href not starting with "http"
                            // (case-insensitive) is left alone.
                            if (preExistingLinks.Contains(href) || !href.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                            {
                                return null;
                            }

                            // A new GUID is made for each rewritten anchor, so a URL that appears
                            // twice is recorded twice, with two different ids.
                            string uuid = Guid.NewGuid().ToString();
                            links.Add(href);
                            uuids.Add(uuid);
                            return RedemptionUtils.GetLink(trackerUrl, emailSessionKey, href, new BulkTrackerResponse.Link { DestinationUrl = href, TrackerUrl = uuid }, null);
                        });
                        Log.DebugFormat("{0} links tracked", links.Count);
                    }

                    // Success is judged by searching the result for the exact tag. If the tag
                    // could not be placed, the mail is still sent and the record still queued, but
                    // the result reports an image error.
                    string trackingImageTag = Settings.GetEmailTrackingImageTag(emailSessionKey, null, null);
                    html = CMUtility.InsertTrackingImageIntoHtml(html, trackingImageTag);
                    bool imageInserted = html.Contains(trackingImageTag);
                    // HTMLBody is written once, carrying both the rewritten links and the image.
                    mailItem.HTMLBody = html;

                    // The recipient strings are read after the Bcc step, so the Salesforce address
                    // is included in the BCC field of the record.
                    CMEmail email = new CMEmail(emailSessionKey, mailItem.Subject,
                        JoinRecipientAddresses(mailItem, Outlook.OlMailRecipientType.olTo),
                        JoinRecipientAddresses(mailItem, Outlook.OlMailRecipientType.olCC),
                        JoinRecipientAddresses(mailItem, Outlook.OlMailRecipientType.olBCC),
                        false, DateTime.Now, GetAddinVersion()?.ToString(), Cookie, OutlookProductName)
                    {
                        LinkArray = links.ToArray(),
                        UuidArray = uuids.ToArray()
                    };
                    // The record is only handed to the helper here; this method does not wait for
                    // any save.
                    EmailTrackingHelper.AddToCmEmailsToBeSaved(email);

                    Log.InfoFormat("Email '{0}' tracked with session {1}", mailItem.Subject, emailSessionKey);
                    return imageInserted ? ProcessSendingItemForTrackingResultTypes.Send : ProcessSendingItemForTrackingResultTypes.SendButTrackingImageError;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    return ProcessSendingItemForTrackingResultTypes.SendButTrackingImageError;
                }
            }
        }

        private static string JoinRecipientAddresses(Outlook.MailItem mailItem, Outlook.OlMailRecipientType recipientType)
        {
            return string.Join(", ", OutlookUtility.GetRecipientEmailAddressListByType(mailItem, recipientType).Select(a => a.EmailAddress));
        }

        /// <summary>
        /// Tells the user when a mail went out without (working) tracking. The plain-text and
        /// network messages can be turned off with their "Don't show this again" box.
        /// </summary>
        internal void TellUserAboutSendingItem(ProcessSendingItemForTrackingResultTypes result)
        {
            using (Log.DebugCall())
            {
                Log.InfoFormat("Sending result: {0}", result);
                try
                {
                    // Send and SendButTrackingIsOff have no case here, so no dialog is shown for
                    // them.
                    switch (result)
                    {
                        case ProcessSendingItemForTrackingResultTypes.SendButPlainTextEmailWontBeTracked:
                            // The user can hide the plain-text notice through a saved setting.
                            if (!Settings.HideEmailWillNotBeTrackedMessage)
                            {
                                using (var message = new CMMessage(CMMessage.MessageType.EmailFormatMessageAfter))
                                    message.ShowDialog();
                            }
                            break;
                        case ProcessSendingItemForTrackingResultTypes.SendButTrackingIsOffDueToNetworkErrors:
                            // The network notice is suppressed through a flag on the tracking
                            // helper, not through Settings.
                            if (!EmailTrackingHelper.HideNetworkErrorMessages)
                            {
                                using (var message = new CMMessage(CMMessage.MessageType.NetworkError))
                                    message.ShowDialog();
                            }
                            break;
                        case ProcessSendingItemForTrackingResultTypes.SendButTrackingImageError:
                            // This warning has no opt-out. It also appears after any exception in
                            // ProcessSendingItemForTracking, because that exception path returns
                            // this same result.
                            MessageBox.Show("The tracking image could not be added, so opens of this email may not be tracked.",
                                "PrivoRia", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // A failure while showing a dialog is only logged, so the send itself is never
                    // affected.
                    Log.Error(ex);
                }
            }
        }
    }
}
