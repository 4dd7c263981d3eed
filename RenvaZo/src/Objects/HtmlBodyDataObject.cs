using System;

using RenvaZo;
using System.Collections.Generic;
using System.Linq;

namespace RenvaZo.Objects
{
    /// <summary>
    /// This is a storage class that contains the HTML body data output from parsing/analyzing the original HTML body.
    /// It contains the original HTML body to serve as an input, an hyperlink list that contains all referenced hyperlinks,
    /// a reaction list that contains all social reaction action buttons (in case there's a social reaction), and a modified
    /// HTML body. The modified HTML body is the original HTML body where hyperlinks are now wrapped with tracker URLs, and
    /// then in the case of a social reaction button being found, a tracker URL wrapped version of the reaction action button.
    /// </summary>
    public class HtmlBodyDataObject
    {
        /// <summary>
        /// Create a new internet mail content object.
        /// </summary>
        /// <param name="originalHtmlBody">The original HTML body to stash away for future processing.</param>
        public HtmlBodyDataObject(string originalHtmlBody, string baseUrl)
        {
            // AnchorBasedEventTemplate is static, so only the first instance sets it; later
            // instances with another baseUrl keep the first one's value.
            if (AnchorBasedEventTemplate == string.Empty)
                AnchorBasedEventTemplate = baseUrl + "?event_id=";
            OriginalHtmlBody = originalHtmlBody;
            // Starts as a copy of the original, so the body is usable before any tracker wrapping
            // is applied.
            ModifiedHtmlBody = originalHtmlBody;
            Hyperlinks = new List<string>();
            SocialReactions = new Dictionary<string, string>();
            CampaignStatUuid = null;
            Events = new Dictionary<string, string>();
            // SocialReactionsReceived and EventsReceived are not set here and stay null until
            // assigned elsewhere.
            HiddenHrefs = new List<Tuple<int, string>>();
        }

        /// <summary>
        /// Original HTML body.
        /// </summary>
        public string OriginalHtmlBody { get; set; }

        /// <summary>
        /// Hyperlink list.
        /// </summary>
        public List<string> Hyperlinks { get; set; }

        /// <summary>
        /// Social reactions list.
        /// </summary>
        public Dictionary<string, string> SocialReactions { get; internal set; }

        /// <summary>
        /// Events list.
        /// </summary>
        public Dictionary<string, string> Events { get; internal set; }

        /// <summary>
        /// Modified HTML body.
        /// </summary>
        public string ModifiedHtmlBody { get; set; }

        /// <summary>
        /// Social reaction ids list.
        /// </summary>
        public List<string> SocialReactionsReceived { get; internal set; }

        /// <summary>
        /// Events ids list.
        /// </summary>
        public List<string> EventsReceived { get; internal set; }

        public static readonly string SocialReactionIdNameConstantPart = "cm-social-reaction-";
        public static readonly string DivBasedEventsIdNameConstantPart = "cm-event-";

        /// <summary>
        /// Static constant that hold the events tracker url.
        /// </summary>
        internal static string AnchorBasedEventTemplate = string.Empty;

        public string CampaignStatUuid
        {
            get; internal set;
        }

        public bool CampaignStatReadtimeEnable
        {
            get; internal set;
        }

        /// <summary>
        /// List of negative href indices that will be ignored but need to be marked as such.
        /// </summary>
        public List<Tuple<int, string>> HiddenHrefs
        {
            get;
            private set;
        }

        /// <summary>
        /// Keep API waiting for post actively inserted hyperlinks.
        /// </summary>
        /// <param name="iHref"></param>
        internal void AddHiddenHref(int iHref, string url)
        {
            Tuple<int, string> data = new Tuple<int, string>(iHref, url);
            HiddenHrefs.Add(data);
            Hyperlinks.Add(url);
        }
        /// <summary>
        /// A snapshot of Hyperlinks.Count taken by FixHyperlinksCount; it is zero until that is
        /// called and does not follow later additions.
        /// </summary>
        public int HyperlinksCountFixed { get; private set; }

        internal void FixHyperlinksCount()
        {
            HyperlinksCountFixed = Hyperlinks.Count;
        }
    }
}
