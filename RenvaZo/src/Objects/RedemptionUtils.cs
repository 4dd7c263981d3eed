/*
 * Prepares HTML e-mail bodies for click and open tracking and reads sending identities from an
 * Outlook profile through Redemption. ParseHtmlBody2 gives cm- reaction and event blocks ids,
 * stores their markup and lists anchor hrefs in document order. ConvertHtmlLinks2 later rewrites
 * those same anchors, position by position, from a caller-supplied list of tracker links, and can
 * copy the new hrefs onto nearby VML shapes. UpdateSocialReactions and UpdateEvents then swap
 * stored blocks for received ones in ModifiedHtmlBody, and InsertTrackingImageUsingHTMLBody adds
 * an open pixel. The account and sender methods fill static caches on their first call and need
 * RedemptionSession set beforehand.
 */
namespace RenvaZo.Objects
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    using RenvaZo.Properties;

    using HtmlAgilityPack;

    using Microsoft.Exchange.WebServices.Data;

    using TracerX;

    using Redemption;

    #endregion

    /// <summary>
    /// All state lives in static properties, so every caller in the process shares one session, one
    /// set of cached accounts and senders, and the last ExchangeVersion found. A cache that is null
    /// is rebuilt on the next call to its getter method. Nothing in this class clears a cache, so
    /// setting one to null from outside is the way to force a reload.
    /// </summary>
    public static class RedemptionUtils
    {
        #region Static Fields

        private static readonly Logger Log = Logger.GetLogger("RenvaZo.RedemptionUtils");

        private static RDOSession _redemptionSession;

        #endregion

        #region Public Properties

        public static List<Sender> AuthenticatedDDGSenders { get; set; }

        /// <summary>
        /// Cache for GetSendingAccount, holding the first account of the profile's mail order list.
        /// GetSenders compares each account's ID with it to mark the default sender.
        /// GetSendingAccounts puts it first and leaves out any other account with the same ID.
        /// </summary>
        public static RDOAccount DefaultSendingAccount { get; set; }

        public static List<RDOAddressEntry> DelegatesFor { get; set; }

        /// <summary>
        /// Read by GetSenders, which pairs each Exchange RDOAccount with the entry whose Name
        /// equals the account's name. When this is null or empty, Exchange accounts are added like
        /// any other account, with an empty autodiscover string.
        /// </summary>
        public static List<ExchangeAccount> ExchangeAccounts { get; set; }

        /// <summary>
        /// Holds the last value chosen by GetExchangeVersion. A store whose version cannot be read
        /// leaves it untouched, so the result found for an earlier store is returned again.
        /// </summary>
        public static ExchangeVersion ExchangeVersion { get; set; }

        /// <summary>
        /// Must be assigned before the account and sender methods run. GetSendingAccount reads it
        /// inside its try block, so a null session there is only logged and gives null.
        /// GetSendingAccounts reads it outside any try, so a null session throws to its caller.
        /// </summary>
        public static RDOSession RedemptionSession
        {
            get
            {
                return _redemptionSession;
            }

            set
            {
                _redemptionSession = value;
            }
        }

        /// <summary>
        /// Cache for GetSenders. It is assigned an empty list before loading starts, so after a
        /// failure part way through, later calls return the partial list instead of retrying.
        /// </summary>
        public static List<Sender> Senders { get; set; }

        /// <summary>
        /// Cache for GetSenderSMTPAddress. Only a non-empty address is stored, so a lookup that
        /// found nothing is tried again on the next call.
        /// </summary>
        public static string SenderSMTPAddress { get; set; }

        /// <summary>
        /// Cache for GetSenderSMTPAddresses, with one address per sending account in
        /// GetSendingAccounts order. It stays null if loading throws, so the next call tries again.
        /// </summary>
        public static List<string> SenderSMTPAddresses { get; set; }

        /// <summary>
        /// Cache for GetSendingAccounts, with the default account first. It is stored even when no
        /// default account was found, in which case it holds an empty list.
        /// </summary>
        public static List<RDOAccount> SendingAccounts { get; set; }

        #endregion

        /// <summary>
        /// HasClass matches a whole class token, so class="cm-social-reactions big" counts while
        /// class="cm-social-reactions-x" does not. The element name is not checked: any tag with
        /// that class qualifies.
        /// </summary>
        private static bool IsSocialReactionDiv(HtmlNode node)
        {
            if (node == null) 
                throw new ArgumentNullException("node");

            return node.HasClass("cm-social-reactions");
        }

        /// <summary>
        /// Both classes must be on the same element, in any order; an element with only
        /// cm-event-button is not an event. As with reactions, the tag name is not checked.
        /// </summary>
        private static bool IsEventDiv(HtmlNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            return node.HasClass("cm-event-button") && node.HasClass("cm-campaign-substitution");
        }

        /// <summary>
        /// Always returns the new HtmlBodyDataObject, even when parsing throws. The exception is
        /// only logged, and the object keeps whatever was collected up to that point.
        /// </summary>
        public static HtmlBodyDataObject ParseHtmlBody2(string originalHtmlBody, string apiURL)
        {
            using (Log.DebugCall())
            {
                // The constructor receives the raw body. CollectEventsAndSocialReactions later
                // overwrites OriginalHtmlBody with the re-serialized document, which then includes
                // the id attributes added to the blocks.
                var bodyUpdater = new HtmlBodyDataObject(originalHtmlBody, apiURL);

                try
                {
                    var originalHtml = new HtmlDocument();
                    originalHtml.LoadHtml(originalHtmlBody);

                    CollectEventsAndSocialReactions(bodyUpdater, originalHtml);
                    Log.InfoFormat("Social Reaction count is {0}", bodyUpdater.SocialReactions.Count);
                    Log.InfoFormat("Events count is {0}", bodyUpdater.Events.Count);

                    // The collected list has one entry per anchor that ConvertHtmlLinks2 will
                    // later rewrite, in the same order, so the server's link list can be matched
                    // by position. Both skip rules use the same apiURL here, as they do in the
                    // later conversion, which knows a separate custom URL only as tracker host.
                    bodyUpdater.OriginalHtmlBody =
                        ScanAnchors(
                            apiURL, 
                            apiURL, 
                            bodyUpdater.OriginalHtmlBody, 
                            url => bodyUpdater.Hyperlinks.Add(url), 
                            null);

                    Log.InfoFormat("Events count is {0}", bodyUpdater.Events.Count);
                    Log.InfoFormat("Hyperlink count is {0}", bodyUpdater.Hyperlinks.Count);

                    Log.Debug("initial polishing of HTML is done");
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }

                return bodyUpdater;
            }

            // Runs before the anchor scan. Blocks stay where they are in the body and only gain an
            // id where one is missing, so anchors inside them are still seen and listed by
            // ScanAnchors unless they carry event_attached=true.
            void CollectEventsAndSocialReactions(HtmlBodyDataObject bj, HtmlDocument doc)
            {
                // Descendants() walks the whole tree in document order, so generated ids follow
                // each block's position in the page. The Contains("cm-") test on the raw class
                // text is only a coarse filter; the exact class checks follow.
                var eventsAndSocialReactions =
                    doc.DocumentNode.Descendants().Where(
                        d => d.Attributes.Contains("class") && d.Attributes["class"].Value.ToString().Contains("cm-")).ToList();

                // There is one counter per kind. Each counter advances for every block of its
                // kind, including blocks that kept their own id, so a generated id reflects
                // position. For example, if the first reaction has id="top" and the second has
                // none, the second gets the constant part plus 1, not 0.
                int socialReactionIdCounter = 0;
                int divBasedEventIdCounter = 0;

                for (var i = 0; i < eventsAndSocialReactions.Count; i++)
                {            
                    HtmlNode current = eventsAndSocialReactions[i];

                    // An element carrying both reaction and event classes goes into both
                    // collections under the same id, because the event branch finds the id that
                    // the reaction branch has just added.
                    if (IsSocialReactionDiv(current))
                    {                         
                        HtmlAttribute attribute = current.Attributes["id"];

                        if (attribute != null)
                            bj.SocialReactions.Add(attribute.Value, current.OuterHtml);
                        else
                        {
                            string socialReactionId = HtmlBodyDataObject.SocialReactionIdNameConstantPart + socialReactionIdCounter.ToString();
                            // The id is added to the node before OuterHtml is read, so the stored
                            // markup carries the id under which it is filed. UpdateSocialReactions
                            // and UpdateEvents look for that id later.
                            current.Attributes.Add("id", socialReactionId);
                            bj.SocialReactions.Add(socialReactionId, current.OuterHtml);
                        }

                        socialReactionIdCounter++;
                    }

                    if (IsEventDiv(current))
                    {                         
                        HtmlAttribute attribute = current.Attributes["id"];

                        if (attribute != null)
                            bj.Events.Add(attribute.Value, current.OuterHtml);
                        else
                        {
                            string eventid = HtmlBodyDataObject.DivBasedEventsIdNameConstantPart + divBasedEventIdCounter.ToString();
                            current.Attributes.Add("id", eventid);
                            bj.Events.Add(eventid, current.OuterHtml);
                        }

                        divBasedEventIdCounter++;
                    }
                }

                // Re-serializes the document after the ids were added, so the body text carries
                // the same id attributes as the stored block markup.
                bj.OriginalHtmlBody = doc.DocumentNode.OuterHtml;
            }
        }

        /// <summary>
        /// Walks every anchor opening tag with a quoted href, in order, and for each one not
        /// skipped calls action and then replacer with the href. Unquoted hrefs (href=x) do not
        /// match the pattern and are neither reported nor changed. The tag is left unchanged
        /// wherever replacer is null or returns null, an empty string or the same href, so with a
        /// null replacer the result equals htmlBody.
        /// </summary>
        public static string ScanAnchors(
            string apiURL, string customApiURL, string htmlBody, Action<string> action, Func<string, string> replacer)
        {
            // The greedy [^>]* before href makes the capture the last href= in the tag for which
            // the rest of the pattern still matches. The capture stops at the first quote of
            // either kind.
            string anchorPattern = "<a\\s+[^>]*href\\s*=\\s*['\"]([^'\"]*)['\"][^>]*>";

            var replaced = Regex.Replace(
                htmlBody, 
                anchorPattern, 
                (Match match) =>
                    {
                        string href = match.Groups[1].Value;

                        // The skip rules decide which anchors count. ParseHtmlBody2 and
                        // ConvertHtmlLinks2 both apply them with the same apiURL, because the
                        // replacer in ConvertHtmlLinks2 picks its tracker link by counting the
                        // anchors that pass. An anchor skipped in one pass but kept in the other
                        // shifts every later link by one.
                        if (string.IsNullOrEmpty(href))
                        {
                            return match.Value;
                        }

                        // The prefix tests run on the raw href and are case-sensitive, so an href
                        // beginning with MAILTO: in capitals is not skipped and gets tracked.
                        if (href.StartsWith("#"))
                        {
                            return match.Value;
                        }

                        if (href.StartsWith("mailto:"))
                        {
                            return match.Value;
                        }

                        if (href.StartsWith("sms:"))
                        {
                            return match.Value;
                        }

                        if (href.StartsWith("tel:"))
                        {
                            return match.Value;
                        }

                        if (href.StartsWith(apiURL + "ratings?value="))
                        {
                            return match.Value;
                        }

                        // With a null customApiURL the concatenation yields just "ratings?value=",
                        // so only hrefs beginning with that text are skipped by this test.
                        if (href.StartsWith(customApiURL + "ratings?value="))
                        {
                            return match.Value;
                        }

                        // This uses Contains, not StartsWith, so the marker is found anywhere in
                        // the href, for instance in its query string.
                        if (href.Contains("event_attached=true"))
                            return match.Value;

                        // action runs before replacer, so a collector sees the original href even
                        // when the same call also rewrites it.
                        action?.Invoke(href);
                        string newHref = null;

                        if (replacer != null)
                        {
                            newHref = replacer(href);
                        }

                        // String.Replace swaps every occurrence of the href text within the
                        // matched tag. Another attribute holding the same text, such as a title,
                        // changes too.
                        if (!string.IsNullOrEmpty(newHref) && newHref != href)
                            return match.Value.Replace(href, newHref);

                        return match.Value;
                    });

            return replaced;
        }

        private static string ScanAnchors2(string apiURL, string htmlBody, Action<string> action, Func<string, string> replacer)
        {
            string result = htmlBody;

            try
            {
                int addCount = 0;
                
                // find anchor tag beginning
                string anchorHrefPattern = "<a[^>]*href=[^>]*>";        // <a ... href=... [other attributes]*>

                for (var anchorTagBeginningMatches = Regex.Match(htmlBody, anchorHrefPattern, RegexOptions.ECMAScript);
                     anchorTagBeginningMatches.Success;
                     anchorTagBeginningMatches = anchorTagBeginningMatches.NextMatch())
                {                    
                    if (!string.IsNullOrEmpty(anchorTagBeginningMatches.Value))
                    {
                        // find href entry
                        string hp = "href=";
                        
                        int hrefPageStart = anchorTagBeginningMatches.Value.IndexOf(hp);
                        string hrefPage = anchorTagBeginningMatches.Value.Substring(hrefPageStart);

                        string hrefString = null;
                        string hrefCloseTag = null;
                        int hrefStringStart = 0;

                        char referenceQuoteChar = hrefPage[5];
                        switch (referenceQuoteChar)
                        {
                            case '\"':
                                hrefCloseTag = "\"";
                                hrefStringStart = 6;
                                hrefString = hrefPage.Substring(0, hrefPage.IndexOf(hrefCloseTag, hrefStringStart) + 1);
                                break;

                            case '\'':
                                hrefCloseTag = "'";
                                hrefStringStart = 6;
                                hrefString = hrefPage.Substring(0, hrefPage.IndexOf(hrefCloseTag, hrefStringStart) + 1);
                                break;

                            default:
                                hrefCloseTag = "";
                                hrefStringStart = 5;
                                hrefString = getHrefWithoutQuotes(hrefPage);
                                break;
                        }

                        if (!string.IsNullOrEmpty(hrefString))
                        {
                            // delete href page from href string
                            int hrefHrefEnd = hrefString.Length - hrefStringStart - hrefCloseTag.Length;
                            string href = hrefString.Substring(hrefStringStart, hrefHrefEnd);

                            // check we do not have counted the href page by accident
                            if (href.StartsWith("#"))
                            {
                                continue;
                            }
                                
                            if (href.StartsWith("mailto:"))
                            {
                                continue;
                            }

                            if (href.StartsWith("sms:"))
                            {
                                continue;
                            }

                            if (href.StartsWith("tel:"))
                            {
                                continue;
                            }

                            if (href.StartsWith(apiURL + "ratings?value="))
                            {
                                continue;
                            }

                            if (href.Contains("event_attached=true"))
                                continue;

                            action?.Invoke(href);

                            string newHref = null;
                            if (replacer != null)
                            {
                                newHref = replacer(href);
                            }

                            if (newHref != null && newHref != href)
                            {
                                string resultStart = result.Substring(0, hrefPageStart + hrefStringStart + addCount);
                                string resultEnd = result.Substring(hrefPageStart + hrefHrefEnd + addCount);

                                result = resultStart + newHref + resultEnd;

                                addCount += newHref.Length - href.Length;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            return result;
                
            // cleanupHrefWithoutQuotes
            string getHrefWithoutQuotes(string rawHref)
            {
                var terminators = new[] { '\\', '>', ' ' };
            
                int minPos = int.MaxValue;
                int termPos = -1; 
                for (int t = 0; t < terminators.Length; t++)
                {
                    termPos = rawHref.IndexOf(terminators[t]);

                    if (termPos < minPos)
                        minPos = termPos;
                }

                if (minPos < int.MaxValue)
                {
                    return rawHref.Substring(0, minPos);
                }

                return "";
            }
        }
        
        /// <summary>
        /// Copies anchor hrefs onto nearby VML elements, so the shapes point at the same, already
        /// rewritten, links as the HTML anchors. Part 1 handles a non-group v: element followed by
        /// an anchor; part 2 handles a video-preview anchor followed by a v:group. Each part has
        /// its own try, so a failure in part 1 leaves the body as given and part 2 still runs on
        /// it.
        /// </summary>
        private static string ScanConditionalComments(string apiURL, string customApiURL, string htmlBody)
        {
            string result = htmlBody;

            // part 1
            Log.Info("ScanConditionalComments. part 1");
            int part1Counter = 0;
            try
            {
                // Matches from a v: tag whose name does not start with group and which has a
                // quoted href, lazily across any text, to the first following <a with a quoted
                // href. Because [\s\S]+? is lazy, each shape pairs with the nearest anchor after
                // it, wherever that anchor sits.
                const string videoWithUrlQuoted = "<v:(?!group)\\w[^>]+?href=(?<v_href>\"[^\"]*\"|\\'[^\\']*\\')+?" +
                                                  "[\\s\\S]+?<a[\\s\\S]+?href=(?<a_href>\"[^\\\"]*\\\"|\\'[^\\']*\\')+?";

                var patternMatcher = new Regex(videoWithUrlQuoted, RegexOptions.ECMAScript);

                result =
                    patternMatcher.Replace(
                        htmlBody, 
                        (Match match) =>
                        {
                            string anchor_href = match.Groups["a_href"].Value;
                            string href = anchor_href.Substring(1, anchor_href.Length - 1 - 1);

                            if (href.StartsWith("#"))
                            {
                                return match.Value;
                            }

                            if (href.StartsWith("mailto:"))
                            {
                                return match.Value;
                            }

                            if (href.StartsWith("sms:"))
                            {
                                return match.Value;
                            }

                            if (href.StartsWith("tel:"))
                            {
                                return match.Value;
                            }

                            if (href.StartsWith(apiURL + "ratings?value="))
                            {
                                return match.Value;
                            }

                            // Unlike ScanAnchors, the custom ratings prefix is tested only when
                            // customApiURL is set.
                            if (!string.IsNullOrEmpty(customApiURL) && href.StartsWith(customApiURL + "ratings?value="))
                            {
                                return match.Value;
                            }

                            if (href.Contains("event_attached=true"))
                                return match.Value;

                            string video_href = match.Groups["v_href"].Value;
                            // Both groups keep their quotes, so a shape and an anchor with the
                            // same URL but different quote characters count as different and the
                            // shape is rewritten. Replace changes every "href=" plus the shape's
                            // value in the matched span; the anchor's own href differs, so it is
                            // not touched.
                            if (video_href != anchor_href)
                            {
                                var replacedStr = match.Value.Replace("href=" + video_href, "href=" + anchor_href);

                                part1Counter++;

                                return replacedStr;
                            }

                            return match.Value;
                        });

                Log.InfoFormat("ScanConditionalComments. part 1. Comm. Counter={0}", part1Counter);
            }

            catch (Exception e)
            {
                Log.Error(e);
            }

            Log.Info("ScanConditionalComments. part 2");
            int part2Counter = 0;
            try
            {
                // The class attribute must be written exactly as class="video-preview", in double
                // quotes, and must come before href in the same tag. The match then runs lazily to
                // the first following <v:group with a quoted href, and that value is replaced by
                // the anchor's.
                const string anchorWithClassVideoPreviewDotVideoGroupQuoted =
                    "(?:<a[^>]+?(?:class=\"video-preview\")+?[^>]+?href=" + "(?<a_href>\"[^\"]*\"|\\'[^\\']*\\')+?[^>]*?>)+?" +
                    "[\\s\\S]+?<v:group[^>]+?href=(?<v_href>\"[^\"]*\"|\\'[^\\']*\\')+?";

                var patternMatcher = new Regex(anchorWithClassVideoPreviewDotVideoGroupQuoted, RegexOptions.ECMAScript);

                result =
                    patternMatcher.Replace(
                        result, 
                        match =>
                        {
                            string anchor_href = match.Groups["a_href"].Value;
                            string href = anchor_href.Substring(1, anchor_href.Length - 1 - 1);

                            if (href.StartsWith("#"))
                            {
                                return match.Value;
                            }

                            if (href.StartsWith("mailto:"))
                            {
                                return match.Value;
                            }

                            if (href.StartsWith("sms:"))
                            {
                                return match.Value;
                            }

                            if (href.StartsWith("tel:"))
                            {
                                return match.Value;
                            }

                            if (href.StartsWith(apiURL + "ratings?value="))
                            {
                                return match.Value;
                            }

                            if (!string.IsNullOrEmpty(customApiURL) && href.StartsWith(customApiURL + "ratings?value="))
                            {
                                return match.Value;
                            }

                            if (href.Contains("event_attached=true"))
                                return match.Value;

                            string vid_href = match.Groups["v_href"].Value;

                            if (vid_href != anchor_href)
                            {
                                var replacedStr = match.Value.Replace("href=" + vid_href, "href=" + anchor_href);

                                part2Counter++;
                                return replacedStr;
                            }

                            return match.Value;
                        });

                Log.InfoFormat("ScanConditionalComments. part 2. Vid. Counter={0}", part2Counter);
            }

            catch (Exception e)
            {
                Log.Error(e);
            }

            return result;
        }


        private static string getAnchorBasedEventIdFromHref(string href, string apiURL)
        {
            if (string.IsNullOrWhiteSpace(href))
                return null;

            string baseUrl = apiURL;

            href = href.ToLower();

            if (!href.Contains(baseUrl))
                return null;

            string eventIdKey = "?event_id=";

            int eventIdKeyPosition = href.IndexOf(eventIdKey);
            if (eventIdKeyPosition == -1)
                return null;

            string eventIdKeyLess = href.Substring(eventIdKeyPosition + eventIdKey.Length);

            int ampersandPosition = eventIdKeyLess.IndexOf("&");
            string ret = null;
            if (ampersandPosition >= 0)
                ret = eventIdKeyLess.Substring(0, ampersandPosition);

            return ret;
        }

        /// <summary>
        /// Returns the first double-quoted href attribute of a tag, from href=" through its closing
        /// quote. For example, &lt;a class="b" href="x?y"&gt; gives href="x?y". The search for the
        /// closing quote starts at offset 6, just past the opening quote. A tag without href=" or
        /// without a closing quote gives null.
        /// </summary>
        private static string getHrefFromHtmlTag(string anchor)
        {
            string href = "href=\"";
            int hrefStartPosition = anchor.IndexOf(href);
            if (hrefStartPosition == -1)
                return null;

            string hrefLess = anchor.Substring(hrefStartPosition);

            string doubleQuota = "\"";

            int doubleQuotaPosition = hrefLess.IndexOf(doubleQuota, href.Length);

            if (doubleQuotaPosition == -1)
                return null;

            hrefLess = hrefLess.Substring(0, doubleQuotaPosition + 1);
            return hrefLess;
        }

        private static bool OriginatesFromSocialReaction(HtmlNode htmlNode)
        {
            HtmlNode parentNode = htmlNode.ParentNode;

            if (parentNode.Name == "body")
                return false;

            if (IsSocialReactionDiv(parentNode))
                return true;

            return OriginatesFromSocialReaction(parentNode);
        }

        private static bool OriginatesFromEvents(HtmlNode htmlNode)
        {
            HtmlNode parentNode = htmlNode.ParentNode;

            if (parentNode.Name == "body")
                return false;

             if (IsEventDiv(parentNode))
                return true;

            return OriginatesFromEvents(parentNode);
        }


        ///<summary> 
        /// Converts hrefs in "conditional comments" in source into links with tracking info.
        /// Conditional comment examples:
        ///  <!--[if gte mso 9]>
        ///      <img border="0" width="1" height="1" id="cm_img_tag1" src="http://api.tracker.example/api/v1/tracker?cm_session=00000000-0000-0000-0000-000000000000&cm_type=open&cm_user_email=user@mail.example" />
        ///   <![endif]-->  
        /// </summary>
        private static string FixConditionalComments(
            string source, string apiURL, string emailSessionKey, string campaignStatUuid, BulkTrackerResponse.Link replacementLink, HtmlBodyDataObject htmlBodyDataObject = null)
        {
            using (Log.DebugCall())
            {
                if (htmlBodyDataObject == null)
                    return null;

                try
                {
                    var doc = new HtmlDocument();
                    doc.LoadHtml(source);

                    var commNodes = doc.DocumentNode.Descendants(1).ToList();

                    List<HtmlNode> comments = new List<HtmlNode>();

                    for (int c = 0; c < commNodes.Count; c++)
                    {
                        HtmlNode cc = commNodes[c];

                        if (cc.NodeType == HtmlNodeType.Comment)
                        {
                            comments.Add(cc);
                        }
                    }

                    if (comments.Count == 0)
                        Log.Verbose("no comments to scan");
                    else
                        Log.VerboseFormat("Going to scan {0} comments", comments.Count);

                    int commentCounter = 0;

                    foreach (HtmlNode comment in comments)
                    {
                        if (comment != null)
                        {
                            try
                            {
                                string inner;

                                const string commentStart = "^(<!--\\[if )+(.*\\]>)+";
                                string patternStart = commentStart;

                                // check comments start with expected pattern
                                var mStart = Regex.Match(comment.InnerHtml, patternStart);

                                // do HREF replacement if they do
                                if (mStart.Success)
                                {
                                    // remove start and end
                                    inner = Regex.Replace(comment.InnerHtml, patternStart, string.Empty);

                                    const string commentEnd = "(<!\\[endif\\]-->)+\\z";
                                    string patternEnd = commentEnd;

                                    var mEnd = Regex.Match(inner, patternEnd);

                                    if (mEnd.Success)
                                    {
                                        inner = Regex.Replace(inner, commentEnd, string.Empty);

                                        // find and replace links
                                        var hrefPattern = new Regex(
                                            "href\\s*=\\s*(?:[\"'](?<1>[^\"']*)[\"']|(?<1>\\S+))", RegexOptions.None);

                                        string newInner = hrefPattern.Replace(inner, HrefPatternHandler);

                                        if (newInner != inner)
                                        {
                                            commentCounter++;

                                            comment.InnerHtml = mStart.Value + newInner + mEnd.Value;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                string innerHtml = "(none)";
                                try
                                {
                                    innerHtml = comment.InnerHtml;
                                }
                                catch (Exception e2)
                                {
                                    Log.Error(e2);
                                }

                                Log.Error(e);
                                Log.ErrorFormat("InnerHtml={0}", innerHtml);
                            }
                        }
                    }

                    if (commentCounter != 0)
                        Log.VerboseFormat("{0} conditional comments fixed", commentCounter);

                    return doc.DocumentNode.OuterHtml;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }

                return source;
            }

            string HrefPatternHandler(Match m)
            {
                string hrefEntry = m.ToString();

                // extract quotation mark and href part
                string quotationMark = null;
                int hrefStart = 0;

                switch (hrefEntry[5])
                {
                    case '\"':
                        quotationMark = "\"";
                        hrefStart = 6;
                        break;

                    case '\'':
                        quotationMark = "'";
                        hrefStart = 6;
                        break;

                    default:
                        quotationMark = "";
                        hrefStart = 5;
                        break;
                }

                string href = hrefEntry.Substring(hrefStart, hrefEntry.Length - hrefStart - quotationMark.Length);

                // make and insert new link
                string destinationUrl = null;
                try
                {
                    destinationUrl = GetLink(apiURL, emailSessionKey, href, replacementLink, campaignStatUuid);
                }
                catch (Exception)
                {
                    destinationUrl = href;
                }

                return "href=" + quotationMark + destinationUrl + quotationMark;
            }
        }

        /// <summary>
        ///     Replaces the hrefs of the anchors in the HTML body with tracking links and, if requested,
        /// aligns the hrefs in conditional comments and video previews.
        /// </summary>

        /// <param name="apiURL"></param>
        /// <param name="customApiURL"></param>
        /// <param name="originalHtmlBody"></param>
        /// <param name="emailSessionKey"></param>
        /// <param name="guidLinksToTrack">These links must include cm_link (url) and replacement url</param>
        /// <param name="checkConditionalComments"></param>
        /// <param name="campaignStatUuid"></param>
        /// <returns></returns>
        public static string ConvertHtmlLinks2(
            string apiURL, 
            string customApiURL, 
            string originalHtmlBody, 
            string emailSessionKey, 
            List<BulkTrackerResponse.Link> guidLinksToTrack, 
            bool checkConditionalComments, 
            string campaignStatUuid = null, 
            HtmlBodyDataObject htmlBodyDataObject = null)
        {
            // Declared outside the try so the replacer closure can count the anchors it has
            // handled. That count is the index into guidLinksToTrack.
            int hrefCount;

            try
            {                
                // These early exits return an empty string rather than the body, so callers must
                // tell "" apart from a converted body. originalHtmlBody is given back only after
                // an exception.
                if (guidLinksToTrack == null)
                {
                    Log.Warn("No links to track?");
                    return "";
                }

                // htmlBodyDataObject is only checked for null here; nothing else in this method
                // reads it.
                if (htmlBodyDataObject == null)
                {
                    Log.Warn("No links to track2?");
                    return "";
                }

                // The search ignores case. A result of 0 counts as not found here, just like -1.
                if (originalHtmlBody.IndexOf("href", 0, StringComparison.CurrentCultureIgnoreCase) <= 0)
                {
                    Log.Warn("No links found in body.");
                    return "";
                }

                string modifiedHtmlBody = originalHtmlBody;
                Log.VerboseFormat("apiURL: {0}; customApiURL: {1}; emailSessionKey: {2}; {3} links to track", apiURL, customApiURL, emailSessionKey, guidLinksToTrack.Count);
                hrefCount = 0;

                // Both ratings prefixes are apiURL, as in ParseHtmlBody2, so the anchors rewritten
                // here line up one to one with the hrefs collected there and with
                // guidLinksToTrack.
                string strAnchorsProcessed = ScanAnchors(
                    apiURL, apiURL, modifiedHtmlBody,
                    null, oldUrl =>
                    {
                        // If guidLinksToTrack has fewer entries than the anchors that pass the
                        // skip rules, this indexer throws ArgumentOutOfRangeException from inside
                        // Regex.Replace. The catch below then logs it, and the whole body is
                        // returned unconverted.
                        var replacementLink = guidLinksToTrack[hrefCount];
                        string newUrl = ConvertSingleHtmlLink(
                            (string.IsNullOrEmpty(customApiURL) ? apiURL : customApiURL) + "api/v1/tracker",
                            emailSessionKey, oldUrl, campaignStatUuid, replacementLink);

                        // The counter advances even when ConvertSingleHtmlLink returns null and
                        // the anchor is left as it was, so later anchors still get their own list
                        // entries.
                        hrefCount++;
                        return newUrl;
                    });

                if (strAnchorsProcessed == null)
                {
                    return modifiedHtmlBody;
                }
                else
                {
                    // Conditional-comment alignment runs after the anchors are rewritten, so the
                    // VML hrefs copy the tracker links, not the original destinations.
                    if (checkConditionalComments)
                    {
                        strAnchorsProcessed = ScanConditionalComments(
                            apiURL,
                            customApiURL,
                            strAnchorsProcessed);
                    }

                    return strAnchorsProcessed;
                } 
            }
            catch (Exception e)
            {
                Log.Error(e);
            }

            Log.WarnFormat("{0} links not processed!", guidLinksToTrack.Count);
            return originalHtmlBody;
        }

        /// <summary>
        /// Returns a tracker URL for http and https destinations. It returns null for anything
        /// else, which ScanAnchors treats as leave the anchor unchanged.
        /// </summary>
        private static string ConvertSingleHtmlLink(
            string url, string emailSessionKey, string href, string campaignStatUuid, BulkTrackerResponse.Link replacementLink)
        {
            string destinationUrl = href;

            // old way of getting only first few chars to check the protocol. Worked with allright some invalid links (without protocols) as well: mailto: or www.google.com.
            int checkMe = destinationUrl.Length > 8 ? 8 : destinationUrl.Length;

            if (destinationUrl.IndexOf(":", 0, checkMe) < 0)    // no protocol
            {
                destinationUrl = "http://" + destinationUrl;
            }

            if (destinationUrl.IndexOf("http", 0, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                // GetLink's mismatch warning compares the link's DestinationUrl with this possibly
                // prefixed URL, not with the href as written.
                string link = GetLink(url, emailSessionKey, destinationUrl, replacementLink, campaignStatUuid);

                if (link != null)
                {
                    return link;
                }

                Log.WarnFormat(
                    "Unexpected = new link not returned for {0} {href = {1})", url, destinationUrl);
            }
            else
            {
                Log.VerboseFormat(
                    "Skipping non-html link '{0}'", destinationUrl);
            }

            return null;
        }

        /// <summary>
        /// Any failure while formatting gives an empty string, so the caller inserts nothing.
        /// </summary>
        public static string GetImageTag(string apiURL, string newEmailSession, string emailAddress)
        {
            try
            {
                return String.Format(
                    "<img border=\"0\" width=\"1\" height=\"1\" id=\"cm_img_tag1\" src=\"{0}\" />",
                    GetImageSrc(apiURL, newEmailSession, emailAddress));
            }

            catch (Exception e)
            {
                Log.Error(e);
                return "";
            }
        }

        public static string GetImageSrc(string apiURL, string newEmailSession, string emailAddress)
        {
            try
            {
                // Arguments go in as given, with no URL encoding, and null arguments become empty
                // text through String.Format. For example, endpoint T, session S and address E
                // give T?cm_session=S&cm_type=open&cm_user_email=E.
                return String.Format("{0}?cm_session={1}&cm_type=open&cm_user_email={2}", apiURL, newEmailSession, emailAddress);
            }
            catch (Exception e)
            {
                Log.Error(e);
                return "";
            }
        }

        /// <summary>
        /// A differing DestinationUrl is only logged; the link is still built from destinationUrl
        /// and the link's TrackerUrl. A null replacementLink throws at this comparison, which is
        /// outside the try.
        /// </summary>
        public static string GetLink(string apiURL, string emailSession, string destinationUrl, BulkTrackerResponse.Link replacementLink, string campaignStatUuid)
        {
            if (destinationUrl != replacementLink.DestinationUrl)
            {
                Log.WarnFormat(
                    "links are different: {0} and {1}", destinationUrl, replacementLink.DestinationUrl);
            }

            try
            {
                // cm_destination is placed last, after the optional cs and i parameters, so any ?
                // or & inside the unencoded destination trails all the tracker parameters. For
                // example, endpoint T, session S, TrackerUrl L, a null campaignStatUuid, CheckSum
                // C and destination D give
                // T?cm_session=S&cm_type=link&cm_link=L&i=C&cm_destination=D.
                return string.Format(
                    "{0}?cm_session={1}&cm_type=link&cm_link={2}{4}{5}&cm_destination={3}",
                    apiURL,
                    emailSession,
                    replacementLink.TrackerUrl,
                    destinationUrl,

                    // optional parameters go now. Server understands absence of "cs"/"i"
                    (campaignStatUuid != null ? "&cs=" + campaignStatUuid : ""),
                    (replacementLink.CheckSum != null ? "&i=" + replacementLink.CheckSum : ""));
            }
            catch (Exception e)
            {
                Log.Error(e);
                return destinationUrl;
            }
        }

        /// <summary>
        /// Maps 1, 2 and 3 to To, CC and BCC. Every other value, including 0 and negatives, falls
        /// back to To.
        /// </summary>
        public static Redemption.rdoMailRecipientType GetRecipientTypeFromInteger(int type)
        {
            switch (type)
            {
                case 1:
                    {
                        return Redemption.rdoMailRecipientType.olTo;
                    }

                case 2:
                    {
                        return Redemption.rdoMailRecipientType.olCC;
                    }

                case 3:
                    {
                        return Redemption.rdoMailRecipientType.olBCC;
                    }

                default:
                    {
                        return Redemption.rdoMailRecipientType.olTo;
                    }
            }
        }

        /// <summary>
        /// Resolves the current user address of the default sending account: SMTPAddress first,
        /// then Address when that is null or empty. A non-empty result is cached; an empty one is
        /// returned without caching. When no sending account is found, an empty string is returned.
        /// </summary>
        public static string GetSenderSMTPAddress()
        {
            using (Log.VerboseCall())
            {
                if (!string.IsNullOrEmpty(SenderSMTPAddress))
                {
                    Log.VerboseFormat("SenderSMTPAddress={0}", SenderSMTPAddress);
                    return SenderSMTPAddress;
                }

                string ret = "";

                var sendingAccount = GetSendingAccount();

                if (sendingAccount == null)
                {
                    Log.Error("Unexpected - null RDOAccount returned");
                    return "";
                }

                RDOAddressEntry currentUser = null;

                try
                {
                    currentUser = sendingAccount.CurrentUser;
                    
                    if (currentUser != null)
                    {
                        ret = currentUser.SMTPAddress;

                        if (string.IsNullOrEmpty(ret))
                        {
                            Log.Warn(
                                "Null SMTP address; using Address property");
                            ret = currentUser.Address;
                        }

                        if (!string.IsNullOrEmpty(ret))
                            SenderSMTPAddress = ret;

                        Log.DebugFormat(
                            "Returning address '{0}' for CurrentUser '{1}'", ret, currentUser.Name);
                    }
                    else
                    {
                        Log.ErrorFormat(
                            "Unexpected - null RDOAddressEntry for account '{0}' (ID: {1})", sendingAccount.Name, sendingAccount.ID);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
                finally
                {
                    if (null != currentUser)
                    {
                        currentUser = null;
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Builds one Sender per sending account, then adds a send-on-behalf-of Sender for each
        /// mailbox the current user is a delegate for. The default flag compares IDs with
        /// DefaultSendingAccount, which GetSendingAccounts has filled by then whenever a default
        /// exists.
        /// </summary>
        public static List<Sender> GetSenders()
        {
            using (Log.VerboseCall())
            {
                try
                {
                    if (Senders != null)
                    {
                        Log.Verbose(string.Format("{0} Senders already loaded", Senders.Count));
                        return Senders;
                    }

                    // The cache is set before loading, so an exception below leaves a partial list
                    // that later calls return as already loaded.
                    Senders = new List<Sender>();

                    // ********** Get list of available send-as accounts 
                    List<RDOAccount> accounts = GetSendingAccounts();

                    for (int a = 0; a < accounts.Count; a++)
                    {
                        RDOAccount account = null;
                        try
                        {
                            account = accounts[a];

                            Sender s = null;

                            // Exchange accounts are matched with their ExchangeAccount object by name.
                            if (account.AccountType == rdoAccountType.atExchange && ExchangeAccounts != null
                                && ExchangeAccounts.Count > 0)
                            {
                                // SingleOrDefault throws when two ExchangeAccounts share the name.
                                // The per-account catch logs it, and that account gets no Sender.
                                ExchangeAccount exchangeAccount = ExchangeAccounts.SingleOrDefault(eas => eas.Name == account.Name);

                                if (exchangeAccount != null)
                                {
                                    s = new Sender(
                                        account, 
                                        DefaultSendingAccount != null ? account.ID == DefaultSendingAccount.ID : false, 
                                        exchangeAccount.AutodiscoverXML)
                                        {
                                            ExchangeAccount = exchangeAccount
                                        };
                                }
                                else
                                {
                                    // An Exchange account with no matching entry is left out; it
                                    // is not added without autodiscover data.
                                    Log.ErrorFormat(
                                        "Could not retrieve ExchangeAccount object for '{0}'", account.Name);
                                }
                            }
                            else
                            {
                                // Non-Exchange accounts, and Exchange accounts when
                                // ExchangeAccounts is null or empty, get an empty autodiscover
                                // string.
                                s = new Sender(account, DefaultSendingAccount != null ? account.ID == DefaultSendingAccount.ID : false, "");
                            }

                            if (s != null)
                            {
                                Senders.Add(s);
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }
                        finally
                        {
                            if (null != account)
                            {
                                account = null;
                            }
                        }
                    }

                    // ********** Get list of 'Send on behalf of', aka delegate, senders                    
                    RDOAddressEntry currentUser = null;
                    RDOAddressEntries delegates = null;

                    try
                    {
                        // A failure reading CurrentUser only skips the delegate part; the account
                        // senders already added are kept.
                        currentUser = RedemptionSession.CurrentUser;
                    }
                    catch (Exception e)
                    {
                        Log.Error(e);
                    }

                    if (currentUser != null)
                    {
                        try
                        {
                            delegates = currentUser.IsDelegateFor;

                            if (delegates != null && delegates.Count > 0)
                            {
                                // The collection is indexed from 1 here, as are the account
                                // collections further down, so d runs from 1 to Count inclusive.
                                for (int d = 1; d <= delegates.Count; d++)
                                {
                                    RDOAddressEntry rdoAE = delegates[d];
                                    // Only senders already marked IsDelegateFor are checked. A
                                    // delegate mailbox whose address equals a send-as account's
                                    // address is therefore still added as a second Sender.
                                    bool alreadyExists =
                                        Senders.Any(senders => senders.IsDelegateFor && senders.SenderAddress == rdoAE.SMTPAddress);

                                    if (!alreadyExists)
                                    {
                                        Log.DebugFormat(
                                            "Adding SoBo user '{0}' (Email: {2}; ID: {1})", 
                                            rdoAE.Name, rdoAE.EntryID, rdoAE.SMTPAddress);

                                        Sender s = new Sender(rdoAE, Sender.DelegateTypes.SendOnBehalfOf);
                                        Senders.Add(s);
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }
                    }
                    else
                    {
                        Log.Error("Unexpected - CurrentUser is null");
                    }

                    return Senders;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    return Senders;
                }
            }
        }

        /// <summary>
        /// Lists the current user's SMTP address for each sending account, default account first.
        /// Accounts with no user or an empty address are skipped, and duplicate addresses are kept.
        /// </summary>
        public static List<string> GetSenderSMTPAddresses()
        {
            using (Log.VerboseCall())
            {
                List<string> ret = null;

                if (SenderSMTPAddresses != null)
                {
                    return SenderSMTPAddresses;
                }

                try
                {
                    ret = new List<string>();

                    List<RDOAccount> accounts = GetSendingAccounts();

                    for (int a = 0; a < accounts.Count; a++)
                    {
                        RDOAccount account = null;
                        RDOAddressEntry user = null;
                        try
                        {
                            account = accounts[a];
                            // CurrentUser is read twice. A throw from either read, or from
                            // SMTPAddress, only drops this account.
                            if (account.CurrentUser != null)
                            {
                                user = account.CurrentUser;

                                if (!string.IsNullOrEmpty(user.SMTPAddress))
                                {
                                    Log.Verbose("Adding SMTPAddress " + user.SMTPAddress + " for account '" + account.Name + "'!");
                                    ret.Add(user.SMTPAddress);
                                }
                                else
                                {
                                    Log.Warn("Null SMTPAddress for account '" + account.Name + "'!");
                                }
                            }
                            else
                            {
                                Log.Warn("Null CurrentUser for account '" + account.Name + "'!");
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }
                        finally
                        {
                            if (null != account)
                            {
                                account = null;
                            }

                            if (null != user)
                            {
                                user = null;
                            }
                        }
                    }

                    // The list is cached only when the loop completes. If GetSendingAccounts
                    // throws, the empty list is returned uncached and the next call rebuilds it.
                    SenderSMTPAddresses = ret;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }

                return ret;
            }
        }

        /// <summary>
        /// Maps the Exchange server version of the store ("major.minor.build") to the EWS version
        /// to request. A store that is not an Exchange mailbox, or an unreadable version, gives the
        /// last version found.
        /// </summary>
        public static ExchangeVersion GetExchangeVersion(RDOStore rdoStore)
        {
            try
            {
                Version version;
                // The pattern match needs an RDOExchangeMailboxStore. Any other store, or a
                // ServerVersion that Version.TryParse rejects (such as a bare "15"), leaves
                // ExchangeVersion as it was.
                if (rdoStore is RDOExchangeMailboxStore exchangeStore && Version.TryParse(exchangeStore.ServerVersion, out version))
                {
                    // Major 8 gives 2007 SP1. Major 14 picks by minor: 14.0 is 2010, 14.1 is 2010
                    // SP1, and any other minor, such as 14.3, is 2010 SP2. For 15 and above,
                    // 15.0.620 gives 2013 and 15.1.2507 gives 2013 SP1; "15.0" parses with Build
                    // -1, which is below 847, so it gives 2013. Other majors leave the value
                    // unchanged.
                    if (version.Major == 8)
                        ExchangeVersion = ExchangeVersion.Exchange2007_SP1;
                    else if (version.Major == 14)
                        ExchangeVersion = version.Minor == 0 ? ExchangeVersion.Exchange2010 : version.Minor == 1 ? ExchangeVersion.Exchange2010_SP1 : ExchangeVersion.Exchange2010_SP2;
                    else if (version.Major >= 15)
                        // Exchange 2013 SP1 is build 15.0.847; later servers all answer 2013 SP1 requests.
                        ExchangeVersion = version.Major == 15 && version.Minor == 0 && version.Build < 847 ? ExchangeVersion.Exchange2013 : ExchangeVersion.Exchange2013_SP1;
                    Log.DebugFormat("Exchange server version {0}: {1}", version, ExchangeVersion);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            return ExchangeVersion;
        }

        /// <summary>
        /// Takes the first entry of the profile's mail account order list, indexed from 1, and
        /// caches it in DefaultSendingAccount. Only a run that completes caches the account. A null
        /// session or null order list gives null; other failures are logged and return the account
        /// only if it was already read.
        /// </summary>
        public static RDOAccount GetSendingAccount()
        {
            using (Log.VerboseCall())
            {
                if (DefaultSendingAccount != null)
                    return DefaultSendingAccount;

                RDOAccount acc = null;
                RDOAccounts accs = null;
                RDOAccountOrderList ord = null;
                try
                {
                    accs = RedemptionSession.Accounts;
                    
                    ord = accs.GetOrder(rdoAccountCategory.acMail);                    
                                        
                    if (ord == null)
                    {
                        Log.Error("Unexpected - null RDOAccountOrderList");
                        return null;
                    }

                    acc = ord[1];

                    if (acc == null)
                    {
                        Log.ErrorFormat(
                            "Unexpected - null return from RDOAccountOrderList ({0} in list)", ord.Count);
                        return null;
                    }

                    Log.DebugFormat(
                        "Sending account set: {0} (Type: {1}; IsExchange: {2}; ID: {3}; Order list count: {4})",
                        acc.Name,
                        acc.AccountTypeStr,
                        acc.IsExchange,
                        acc.ID,
                        ord.Count);

                    DefaultSendingAccount = acc;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
                finally
                {
                    if (accs != null)
                    {
                        accs = null;
                    }

                    if (ord != null)
                    {
                        ord = null;
                    }
                }

                return acc;
            }
        }


        /// <summary>

        /// Get a list of all valid sending accounts. The default sending account comes first.

        /// </summary>
        public static List<RDOAccount> GetSendingAccounts()
        {
            using (Log.VerboseCall())
            {
                if (SendingAccounts != null)
                {
                    Log.Verbose(string.Format("{0} Accounts already loaded", SendingAccounts.Count));
                    return SendingAccounts;
                }

                // The list is built fresh and cached below: the default account first, then the
                // other mail accounts in the session's order.
                List<RDOAccount> Accounts = new List<RDOAccount>();

                RDOAccount defaultAccount = GetSendingAccount();

                if (defaultAccount != null)
                {
                    Accounts.Add(defaultAccount);
                }
                else
                {
                    Log.Error("Unexpected - GetSendingAccount returned null");
                }

                // This read is outside the try, so a null RedemptionSession or a failing Accounts
                // call throws to the caller. GetSenders catches it and keeps its empty cached
                // list.
                RDOAccounts accs = RedemptionSession.Accounts;

                try
                {
                    Log.DebugFormat("Checking {0} Accounts...", accs.Count);

                    for (int a = 0; a < accs.Count; a++)
                    {
                        RDOAccount account = null;

                        try
                        {
                            // The index is a + 1 because the collection is 1-based while a counts
                            // from 0.
                            account = accs[a + 1];  // object rather than MAPIUID for this, which is weird
                            Log.DebugFormat(
                                "Account {4}: {0} (Type: {1} RDO Type: {5}; IsExchange: {2}; ID: {3}' AccountCategories: {6}; SendStamp: {7}; Stamp: {8})", 
                                account.Name, 
                                account.AccountTypeStr, 
                                account.IsExchange, 
                                account.ID, 
                                a, 
                                account.AccountType,
                                account.AccountCategories,
                                account.SendStamp,
                                account.Stamp);

                            // The address book entry is excluded by its display name, which must
                            // match exactly.
                            if (account.Name != "Outlook Address Book")
                            {
                                // Only POP3, IMAP, Exchange and HTTP accounts are kept; accounts
                                // of any other type are dropped.
                                switch (account.AccountType)
                                {
                                    case rdoAccountType.atPOP3:
                                    case rdoAccountType.atIMAP:
                                    case rdoAccountType.atExchange:
                                    case rdoAccountType.atHTTP:
                                        // An account is added only when a default exists and this
                                        // account has a different ID. Without a default the list
                                        // stays empty, and that empty list is cached.
                                        if (defaultAccount != null && account.ID != defaultAccount.ID)
                                        {
                                            Accounts.Add(account);
                                            Log.DebugFormat("Added Account '{0}' (ID: {1}) to list", account.Name, account.ID);
                                        }
                                        break;

                                    default:
                                        break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }
                    }

                    SendingAccounts = Accounts;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
                finally
                {
                    if (accs != null)
                    {
                        accs = null;
                    }
                }

                return Accounts;
            }
        }

        /// <summary>
        /// Inserts imageTag just before the first &lt;/body&gt;, matched without regard to case.
        /// For example, &lt;html&gt;&lt;body&gt;x&lt;/body&gt;&lt;/html&gt; has &lt;/body&gt; at
        /// 13, giving &lt;html&gt;&lt;body&gt;x, then the tag, then &lt;/body&gt;&lt;/html&gt;.
        /// When the tag is absent, or sits at position 0, the body comes back unchanged.
        /// </summary>
        public static string InsertImageIntoHtml(string htmlBody, string imageTag)
        {
            try
            {
                int closeBodyTagPos = htmlBody.IndexOf("</body>", 0, StringComparison.CurrentCultureIgnoreCase);

                if (closeBodyTagPos > 0)
                {
                    htmlBody = htmlBody.Substring(0, closeBodyTagPos) + imageTag + htmlBody.Substring(closeBodyTagPos);
                }
                else
                {
                    Log.Error(
                        "INFO: Image not inserted, closing </body> tag not found in HTML.");
                }

                return htmlBody;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return htmlBody;
            }
        }

        /// <summary>
        /// Swaps each stored reaction block for the server's version, in place on ModifiedHtmlBody.
        /// Counts must match, and the i-th received block must carry the i-th stored block's id.
        /// errorMessage is never set to anything but null; failures only go to the log.
        /// </summary>
        public static void UpdateSocialReactions(HtmlBodyDataObject parseHtmlResult, out string errorMessage)
        {
            using (Log.VerboseCall())
            {
                errorMessage = null;

                try
                {


                    // A count mismatch returns before anything changes, leaving ModifiedHtmlBody
                    // as it was.
                    if (parseHtmlResult.SocialReactions.Count != parseHtmlResult.SocialReactionsReceived.Count)
                    {
                        Log.Error("incorrect number of social reactions!");
                        return;
                    }

                    if (parseHtmlResult.SocialReactions.Count == 0)
                    {
                        Log.Error("no social reactions registered!");
                        return;
                    }

                    
                    var changes = new Dictionary<string, Tuple<string, string>>();
                    int socialReactionCounter = 0;

                    // Entries are paired by position: the i-th stored block, in enumeration order,
                    // with SocialReactionsReceived[i]. Every pair is checked before any
                    // replacement, so one bad pair means no block is swapped.
                    foreach (var sr in parseHtmlResult.SocialReactions)
                    {
                        // The check uses the block's key, which is either its own id or the
                        // generated id for position i.
                        string newString = "id=\"" + sr.Key + "\"";

                        if (sr.Value.Contains(newString) && parseHtmlResult.SocialReactionsReceived[socialReactionCounter].Contains(newString))
                        {
                            changes.Add(sr.Key, new Tuple<string, string>(sr.Value, parseHtmlResult.SocialReactionsReceived[socialReactionCounter]));
                        }
                        else
                        {
                            Log.Error("Social reactions are received in an incorrect order. Or, some other issue occured.");
                            return;
                        }

                        socialReactionCounter++;
                    }

                    if (changes.Count == 0)
                    {
                        Log.Error("Social reactions are not recognized.");
                        return;
                    }

                    // now replace old social reactions with received ones and save
                    foreach (var c in changes)
                    {
                        // String.Replace swaps every copy of the stored markup in the body. A
                        // block whose stored markup no longer appears verbatim in ModifiedHtmlBody
                        // is left as it was, and nothing is logged.
                        string newHtmlBody = parseHtmlResult.ModifiedHtmlBody.Replace(c.Value.Item1, c.Value.Item2);
                        parseHtmlResult.ModifiedHtmlBody = newHtmlBody;
                    }

                    errorMessage = null;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Uses the same positional pairing as UpdateSocialReactions. A stored block starting with
        /// &lt;a is instead matched by the event id in its href, and only its href="..." attribute
        /// is swapped, keeping the rest of the tag. errorMessage always ends as null; failures are
        /// only logged.
        /// </summary>
        public static void UpdateEvents(HtmlBodyDataObject bodyDataObject, string baseUrl, out string errorMessage)
        {
            using (Log.VerboseCall())
            {
                errorMessage = null;
                
                try
                {
                    // A count mismatch or an empty collection returns before any change, leaving
                    // ModifiedHtmlBody untouched.
                    if (bodyDataObject.Events.Count != bodyDataObject.EventsReceived.Count)
                    {
                        Log.Error("incorrect number of events!");
                        return;
                    }

                    if (bodyDataObject.Events.Count == 0)
                    {
                        Log.Error("no events registered!");
                        return;
                    }

                    
                    var changes = new Dictionary<string, Tuple<string, string>>();
                    int eventsCounter = 0;

                    foreach (var eventOccurence in bodyDataObject.Events)
                    {
                        string newString;

                        // The branch depends on how the stored markup begins. Blocks starting with
                        // "<div" are checked by their id attribute, the same way as reactions.
                        if (eventOccurence.Value.StartsWith("<div"))
                        {
                            newString = "id=\"" + eventOccurence.Key.ToString() + "\"";

                            if (eventOccurence.Value.Contains(newString) && bodyDataObject.EventsReceived[eventsCounter].Contains(newString))
                            {
                                changes.Add(eventOccurence.Key, new Tuple<string, string>(eventOccurence.Value, bodyDataObject.EventsReceived[eventsCounter]));
                            }
                            else
                            {
                                Log.Error("Events are received in an incorrect order. Or, some other issue occured.");
                                return;
                            }
                        }
                        else if (eventOccurence.Value.StartsWith("<a"))
                        {
                            // Both the stored tag and the received tag must yield an event id
                            // equal to the key. Since the id is read from lowercased text, only a
                            // lowercase key can pass.
                            if (getAnchorBasedEventIdFromHref(eventOccurence.Value, baseUrl) == eventOccurence.Key
                                && getAnchorBasedEventIdFromHref(bodyDataObject.EventsReceived[eventsCounter], baseUrl) == eventOccurence.Key)
                            {
                                // The change pair holds only the href attributes, so the
                                // replacement rewrites href="old" to href="new" wherever that
                                // exact text appears in the body.
                                changes.Add(eventOccurence.Key, new Tuple<string, string>(getHrefFromHtmlTag(eventOccurence.Value), getHrefFromHtmlTag(bodyDataObject.EventsReceived[eventsCounter])));
                            }
                            else
                            {
                                Log.Error("Events are received in an incorrect order. Or, some other issue occured.");
                                return;
                            }
                        }

                        // Blocks starting with neither <div nor <a add no change but still advance
                        // the counter, which keeps later pairs aligned.
                        eventsCounter++;
                    }

                    // This is reached when every stored block started with neither <div nor <a.
                    if (changes.Count == 0)
                    {
                        Log.Error("Events are not recognized.");
                        return;
                    }

                    // now replace old events with received ones and save
                    foreach (var c in changes)
                    {
                        bodyDataObject.ModifiedHtmlBody = bodyDataObject.ModifiedHtmlBody.Replace(c.Value.Item1, c.Value.Item2);
                    }

                    errorMessage = null;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                }
            }
        }

        /// <summary>
        /// Appends "api/v1/tracker" to apiURL, so apiURL must end in "/", and places the open pixel
        /// before &lt;/body&gt;. The helpers catch their own exceptions and fall back to an empty
        /// tag or the unchanged body, so a body without &lt;/body&gt; also comes back unchanged.
        /// </summary>
        public static string InsertTrackingImageUsingHTMLBody(
            string htmlBody, string emailSessionKey, string apiURL, string emailAddress)
        {
            string replacedHtml = "";

            try
            { 
                string ihtml = htmlBody;
                string imageTag = GetImageTag(apiURL + "api/v1/tracker", emailSessionKey, emailAddress);
                
                ihtml = InsertImageIntoHtml(ihtml, imageTag);
                
                try
                {
                    replacedHtml = ihtml;
                }
                catch (Exception ee)
                {
                    Log.ErrorFormat(
                        "{0} [Tracking URL: {1}]", ee, imageTag);
                    return replacedHtml;
                }

                return replacedHtml;
            }
            catch (Exception e)
            {
                Log.Error(e);
                return replacedHtml;
            }
        }
    }
}
