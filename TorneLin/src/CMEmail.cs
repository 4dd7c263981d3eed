/*
 * Holds the tracking data for one sent email and stores it through CMWebService. SaveAll sends the
 * full record and sets Saved on success; SaveEntryId later sends only the mail item's entry id for
 * the same session. Both check that the login cookie and session are present before calling out,
 * and on failure they only log. Clear resets the record for reuse but keeps the Outlook product
 * name. Equality and the hash code use the same seven fields.
 */
using System;
using TracerX;

namespace TorneLin
{
    public class CMEmail
    {
        private static readonly TracerX.Logger Log = TracerX.Logger.GetLogger("TorneLin.CMEmail");
        /// <summary>
        /// Counts SaveAll calls, including ones rejected for missing data or failed by the service.
        /// Only Clear resets it.
        /// </summary>
        private int saveAttemptCount = 0;

        /// <summary>
        /// Set only by the constructors and exposed read-only. Clear keeps it, so a cleared object
        /// still reports the same Outlook version.
        /// </summary>
        private string outlookProductName = string.Empty;

        public CMEmail(string olVersion)
        {
            this.outlookProductName = olVersion;
        }

        /// <summary>
        /// Sets every field used for equality. EntryId, LinkArray, UuidArray and IsCloudMailMerge
        /// stay unset until assigned.
        /// </summary>
        public CMEmail(string emailSession, string emailSubject, string emailTo, string emailCc, string emailBcc, bool saved, DateTime sentDateTime, string privoRiaVersion, string cookie, string olVersion)
        {
            this.EmailSession  = emailSession;
            this.EmailSubject = emailSubject;
            this.EmailTo = emailTo;
            this.EmailCc = emailCc;
            this.EmailBcc = emailBcc;
            this.Saved = saved;
            this.SentDateTime = sentDateTime;
            this.outlookProductName = olVersion;
            this.PrivoRiaVersion = privoRiaVersion;
            this.Cookie = cookie;
        }

        /// <summary>
        /// EntryId is reset here, but LinkArray, UuidArray and IsCloudMailMerge are not. They keep
        /// their old values unless reassigned.
        /// </summary>
        public void Clear()
        {
            try
            {
                this.EmailSession  = "";
                this.EmailSubject = "";
                this.EmailTo = "";
                this.EmailCc = "";
                this.EmailBcc = "";
                this.Saved = false;
                this.saveAttemptCount = 0;
                this.SentDateTime = DateTime.MinValue;
                this.EntryId = "";
                this.PrivoRiaVersion = "";
                this.Cookie = "";
            }
            catch (System.Exception e)
            {
                Log.Error("CMEmail.Clear", e);
            }
        }

        public string PrivoRiaVersion { get; set; }

        // User's PrivoRia login cookie.
        public string Cookie { get; set; }

        public string EmailBcc { get; set; }

        public string EmailCc { get; set; }

        public string EmailSession {  get; set; }
        public string EmailSubject { get; set; }
        public string EmailTo { get; set; }
        public string EntryId { get; set; }
        public bool IsCloudMailMerge { get; set; }
        public string[] LinkArray { get; set; }

        public string OutlookProductName
        {
            get
            {
                return this.outlookProductName;
            }
        }

        public int SaveAttemptCount
        {
            get
            {
                return this.saveAttemptCount;
            }
        }

        public bool Saved { get; set; }
        public DateTime SentDateTime { get; set; }
        public string[] UuidArray { get; set; }

        /// <summary>
        /// Sends the whole record in one call. Saved becomes true only when PutAll returns true; it
        /// is never set back to false here.
        /// </summary>
        public void SaveAll()
        {
            using (Log.DebugCall())
            {
                try
                {
                    // Counted before validation, so attempts rejected for missing data also count.
                    this.saveAttemptCount++;

                    // The three recipient fields are joined, so one non-empty field among To, Cc
                    // and Bcc is enough.
                    if (string.IsNullOrEmpty(this.Cookie) || string.IsNullOrEmpty(this.EmailSession) ||
                                                               string.IsNullOrEmpty(this.EmailTo + this.EmailCc + this.EmailBcc))
                    {
                        string missingParameters = string.IsNullOrEmpty(this.Cookie) ? "Cookie, " : "";
                        missingParameters += string.IsNullOrEmpty(this.EmailSession) ? "EmailSession, " : "";
                        missingParameters += string.IsNullOrEmpty(this.EmailTo + this.EmailCc + this.EmailBcc) ? "EmailTo, EmailCc, EmailBcc, " : "";
                        // Cuts the trailing ", ". For example, with no cookie and no session the
                        // text "Cookie, EmailSession, " becomes "Cookie, EmailSession".
                        if (missingParameters.Length > 2)
                        {
                            missingParameters = missingParameters.Substring(0, missingParameters.Length - 2);
                        }

                        Log.ErrorFormat("Parameter missing: {0}", missingParameters);
                        return;
                    }

                    if (!CMWebService.PutAll(this.Cookie, this.EmailSession, this.EmailSubject, this.EmailTo, this.EmailCc, this.EmailBcc, this.EntryId, this.LinkArray, this.UuidArray, this.OutlookProductName, this.PrivoRiaVersion))
                    {
                        Log.Error("Email information not stored, see previous error message.");
                    }
                    else
                    {
                        this.Saved = true;
                        Log.DebugFormat("Email '{0}' logged...", this.EmailSubject);
                    }
                }
                catch (System.Exception e)
                {
                    Log.ErrorFormat("CMEmail.SaveAll", e.ToString());
                    return;
                }
            }
        }

        /// <summary>
        /// Needs the entry id in addition to cookie and session. It does not touch Saved or the
        /// attempt count, so it can follow SaveAll without changing that state.
        /// </summary>
        public void SaveEntryId()
        {
            using (Log.DebugCall())
            {
                try
                {
                    if (string.IsNullOrEmpty(this.Cookie) || string.IsNullOrEmpty(this.EmailSession) || string.IsNullOrEmpty(this.EntryId))
                    {
                        string missingParameters = string.IsNullOrEmpty(this.Cookie) ? "Cookie, " : "";
                        missingParameters += string.IsNullOrEmpty(this.EmailSession) ? "EmailSession, " : "";
                        missingParameters += string.IsNullOrEmpty(this.EntryId) ? "EntryId, " : "";
                        if (missingParameters.Length > 2)
                        {
                            missingParameters = missingParameters.Substring(0, missingParameters.Length - 2);
                        }

                        Log.ErrorFormat("Parameter missing: {0}", missingParameters);
                        return;
                    }

                    Log.DebugFormat("CMEmail.SaveEntryId: Logging email (ID: {0})", this.EntryId);

                    if (!CMWebService.PutEntryId(this.Cookie, this.EmailSession, this.EntryId, this.OutlookProductName, this.PrivoRiaVersion))
                    {
                        Log.ErrorFormat("CMEmail.SaveEntryId", "Entry ID not stored, see previous error message.");
                    }
                }
                catch (System.Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Two emails are equal when cookie, session, subject, the three recipient fields and Saved
        /// all match. EntryId, the version fields and the arrays are ignored.
        /// </summary>
        public override bool Equals(object obj)
        { 
            //override GetHashCode() when overriding Equals() !!!
            if (obj is CMEmail)
            {
                CMEmail e = obj as CMEmail;
                return e.Cookie == this.Cookie &&
                       e.EmailSession == this.EmailSession &&
                       e.EmailSubject == this.EmailSubject &&
                       e.EmailTo == this.EmailTo &&
                       e.EmailCc == this.EmailCc &&
                       e.EmailBcc == this.EmailBcc &&
                       e.Saved == this.Saved;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Joins exactly the fields Equals compares, so equal objects produce the same string and
        /// the same hash. A field changed after the object is put in a hash set moves it to a
        /// different bucket.
        /// </summary>
        public override int GetHashCode() // Should be enough to compare 2 email objects.
        {
            return string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}", this.Cookie, this.EmailSession, this.EmailSubject, this.EmailTo, this.EmailCc, this.EmailBcc, this.Saved).GetHashCode();
        }
    }
}
