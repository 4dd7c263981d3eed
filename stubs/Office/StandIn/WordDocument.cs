// Stands in for Word as Outlook's mail editor (Inspector.WordEditor): a document over the mail's body text, with ranges, Find/Replace (Word wildcards), the selection and the inline pictures of the HTML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeStandIn
{
    /// <summary>The text of an HTML body as Word shows it, with where each character came from in the HTML, and the img tags.</summary>
    public class HtmlText
    {
        public string Text;
        internal readonly List<int> Start = new List<int>(), End = new List<int>();
        internal readonly List<(int start, int end, string src)> Images = new List<(int, int, string)>();
        internal int BodyStart;
        static readonly string[] Skip = { "head", "style", "script", "title" }, Blocks = { "p", "div", "li", "tr", "h1", "h2", "h3", "h4", "h5", "h6", "table" };

        public static HtmlText Parse(string html)
        {
            var r = new HtmlText();
            var sb = new StringBuilder();
            void Emit(char c, int s, int e) { sb.Append(c); r.Start.Add(s); r.End.Add(e); }
            int i = 0;
            while (i < html.Length)
            {
                char c = html[i];
                if (c == '<')
                {
                    if (string.CompareOrdinal(html, i, "<!--", 0, 4) == 0) { int k = html.IndexOf("-->", i + 4, StringComparison.Ordinal); i = k < 0 ? html.Length : k + 3; continue; }
                    int j = html.IndexOf('>', i); if (j < 0) j = html.Length - 1;
                    string tag = html.Substring(i + 1, j - i - 1);
                    bool closing = tag.StartsWith("/");
                    string name = new string(tag.TrimStart('/').TakeWhile(ch => char.IsLetterOrDigit(ch)).ToArray()).ToLowerInvariant();
                    if (!closing && Skip.Contains(name))
                    {
                        int k = html.IndexOf("</" + name, j, StringComparison.OrdinalIgnoreCase);
                        j = k < 0 ? html.Length - 1 : html.IndexOf('>', k); if (j < 0) j = html.Length - 1;
                    }
                    else if (name == "body" && !closing) r.BodyStart = j + 1;
                    else if (name == "br" || (closing && Blocks.Contains(name) && sb.Length > 0 && sb[sb.Length - 1] != '\r')) Emit('\r', i, j + 1);
                    else if (name == "img" && !closing)
                    {
                        var m = Regex.Match(tag, "src\\s*=\\s*(\"([^\"]*)\"|'([^']*)'|([^\\s>]+))", RegexOptions.IgnoreCase);
                        r.Images.Add((i, j + 1, m.Success ? WebUtility.HtmlDecode(m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value) : ""));
                    }
                    i = j + 1;
                    continue;
                }
                if (c == '&')
                {
                    int k = html.IndexOf(';', i);
                    if (k > i && k - i <= 10) { foreach (var d in WebUtility.HtmlDecode(html.Substring(i, k - i + 1))) Emit(d, i, k + 1); i = k + 1; continue; }
                }
                if (char.IsWhiteSpace(c)) { if (sb.Length > 0 && sb[sb.Length - 1] != ' ' && sb[sb.Length - 1] != '\r') Emit(' ', i, i + 1); }
                else Emit(c, i, i + 1);
                i++;
            }
            r.Text = sb.ToString();
            return r;
        }
        public static string ToText(string html) => Parse(html ?? "").Text.TrimEnd('\r', ' ').Replace("\r", "\r\n");
        public static string Encode(string text) => WebUtility.HtmlEncode(text ?? "").Replace("\r\n", "<br>").Replace("\r", "<br>").Replace("\n", "<br>");
        public static string FromText(string text) => "<html><body>" + Encode(text) + "</body></html>";
    }

    /// <summary>The Word document of a mail being edited; every edit is written back into the mail's body.</summary>
    public class WordDocument : Word.Document, Word.Application, Word.Selection, IStandInObject
    {
        readonly OutlookMailItem mail;
        public WordDocument(OutlookMailItem mail) { this.mail = mail; }
        bool Html => mail.BodyFormat == OlBodyFormat.olFormatHTML;
        internal HtmlText Parsed => HtmlText.Parse(mail.HTMLBody);
        public string DocumentText => Html ? Parsed.Text : mail.Body;
        internal void Replace(int s, int e, string text)
        {
            if (!Html) { var b = mail.Body; mail.Body = b.Substring(0, s) + text + b.Substring(e); return; }
            var html = mail.HTMLBody; var p = HtmlText.Parse(html);
            int hs = s < p.Text.Length ? p.Start[s] : p.Text.Length > 0 ? p.End[p.Text.Length - 1] : BodyInsertPoint(html, p);
            int he = e > s ? p.End[e - 1] : hs;
            mail.HTMLBody = html.Substring(0, hs) + HtmlText.Encode(text) + html.Substring(he);
        }
        static int BodyInsertPoint(string html, HtmlText p) { if (p.BodyStart > 0) return p.BodyStart; int k = html.IndexOf("</body", StringComparison.OrdinalIgnoreCase); return k < 0 ? html.Length : k; }
        internal void DeleteImage(int ordinal, string src)
        {
            var html = mail.HTMLBody; var imgs = HtmlText.Parse(html).Images;
            var img = ordinal < imgs.Count && imgs[ordinal].src == src ? imgs[ordinal] : imgs.First(x => x.src == src);
            mail.HTMLBody = html.Substring(0, img.start) + html.Substring(img.end);
        }

        // Document
        public Word.Application Application => this;
        /// <summary>
        /// Word's Content always ends with the document's final paragraph mark. This range covers
        /// only the text parsed from the body. It ends with \r only where the parsed HTML closes a
        /// block there, and a plain-text body gets none added.
        /// </summary>
        public Word.Range Content => new WordRange(this, 0, DocumentText.Length);
        public Word.InlineShapes InlineShapes => new WordInlineShapes(this);
        public Word.Hyperlinks Hyperlinks => new WordHyperlinks(Html ? Regex.Matches(mail.HTMLBody, "<a\\s[^>]*?href\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase).Cast<Match>().Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToList() : new List<string>());
        // Application
        public Word.Selection Selection => this;
        // Selection (the caret; at the start of the body unless the host moves it)
        public int Start { get; set; }
        public int End { get; set; }
        public string Text
        {
            get { var t = DocumentText; int s = Math.Min(Start, t.Length); return t.Substring(s, Math.Max(0, Math.Min(End, t.Length) - s)); }
            set { int s = Math.Min(Start, DocumentText.Length); Replace(s, Math.Max(s, Math.Min(End, DocumentText.Length)), value ?? ""); Start = s; End = s + (value ?? "").Length; }
        }
    }

    public class WordRange : Word.Range, IStandInObject
    {
        internal readonly WordDocument doc;
        WordFind find;
        internal WordRange(WordDocument doc, int start, int end) { this.doc = doc; Start = start; End = end; }
        public int Start { get; set; }
        public int End { get; set; }
        public string Text
        {
            get { var t = doc.DocumentText; int s = Math.Min(Start, t.Length); return t.Substring(s, Math.Max(0, Math.Min(End, t.Length) - s)); }
            set { doc.Replace(Start, Math.Max(Start, End), value ?? ""); End = Start + (value ?? "").Length; }
        }
        public Word.Find Find => find ?? (find = new WordFind(this));
        public void Collapse(object Direction = null)
        {
            if (Direction is Word.WdCollapseDirection d && d == Word.WdCollapseDirection.wdCollapseEnd || Direction is int i && i == 0) Start = End; else End = Start;
        }
    }

    public class WordReplacement : Word.Replacement, IStandInObject
    {
        public string Text { get; set; } = "";
        /// <summary>
        /// Empty in this stub. Word's Replacement.ClearFormatting removes the formatting a replace
        /// would apply, and this stub keeps no replacement formatting at all.
        /// </summary>
        public void ClearFormatting() { }
    }

    /// <summary>Find/Replace over the range's document; Word wildcards (*, ?, @, [], {}, (), &lt; &gt;, \x) become a regular expression.</summary>
    public class WordFind : Word.Find, IStandInObject
    {
        readonly WordRange range;
        internal WordFind(WordRange range) { this.range = range; }
        public string Text { get; set; } = "";
        public bool Forward { get; set; } = true;
        public Word.WdFindWrap Wrap { get; set; }
        public bool Format { get; set; }
        public bool MatchCase { get; set; }
        public bool MatchWholeWord { get; set; }
        public bool MatchAllWordForms { get; set; }
        public bool MatchSoundsLike { get; set; }
        public bool MatchWildcards { get; set; }
        public Word.Replacement Replacement { get; } = new WordReplacement();
        public void ClearFormatting() => Format = false;

        internal static string ToRegex(string find, bool wildcards)
        {
            // Without wildcards, Word also reads caret codes such as ^? (any character) and ^#
            // (any digit). Here only ^p and ^t become characters, and every other caret code is
            // escaped and matched literally.
            if (!wildcards) return Regex.Escape(find).Replace("\\^p", "\r").Replace("^p", "\r").Replace("\\^t", "\t").Replace("^t", "\t");
            var sb = new StringBuilder();
            for (int i = 0; i < find.Length; i++)
            {
                char c = find[i];
                switch (c)
                {
                    case '\\': if (i + 1 < find.Length) sb.Append(Regex.Escape(find[++i].ToString())); break;
                    case '*': sb.Append(".*?"); break;
                    case '?': sb.Append('.'); break;
                    case '@': sb.Append('+'); break;
                    case '<': sb.Append("\\b(?=\\w)"); break;
                    case '>': sb.Append("\\b(?<=\\w)"); break;
                    case '(': case ')': sb.Append(c); break;
                    case '[': { int k = find.IndexOf(']', i + 1); var cls = find.Substring(i + 1, k - i - 1); sb.Append('[').Append(cls.StartsWith("!") ? "^" + cls.Substring(1) : cls).Append(']'); i = k; break; }
                    case '{': { int k = find.IndexOf('}', i); sb.Append(find.Substring(i, k - i + 1).Replace(';', ',')); i = k; break; }
                    default: sb.Append(Regex.Escape(c.ToString())); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Word applies MatchSoundsLike, MatchAllWordForms, Format and the Kashida, Diacritics,
        /// AlefHamza and Control options. This stub reads none of them, so such searches run as
        /// plain-text or wildcard matches.
        /// </summary>
        public bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
            object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
            object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null)
        {
            bool Flag(object o, bool def) => o is bool b ? b : def;
            string pattern = ToRegex(FindText as string ?? Text, Flag(MatchWildcards, this.MatchWildcards));
            if (Flag(MatchWholeWord, this.MatchWholeWord)) pattern = "\\b" + pattern + "\\b";
            var re = new Regex(pattern, RegexOptions.Singleline | (Flag(MatchCase, this.MatchCase) ? 0 : RegexOptions.IgnoreCase));
            var wrap = Wrap is Word.WdFindWrap w ? w : this.Wrap;
            int mode = Replace is Word.WdReplace r ? (int)r : Replace is int ri ? ri : 0;
            string text = range.doc.DocumentText;
            bool collapsed = range.Start >= range.End;
            int from = Math.Min(range.Start, text.Length), to = collapsed || wrap == Word.WdFindWrap.wdFindContinue ? text.Length : Math.Min(range.End, text.Length);
            if (mode == 0)
            {
                Match m;
                if (Flag(Forward, this.Forward))
                {
                    m = re.Match(text.Substring(0, to), from);
                    if (!m.Success && wrap == Word.WdFindWrap.wdFindContinue) m = re.Match(text.Substring(0, from));
                }
                else m = re.Matches(text.Substring(0, collapsed ? from : to)).Cast<Match>().LastOrDefault(x => collapsed || x.Index >= from) ?? Match.Empty;
                if (!m.Success) return false;
                range.Start = m.Index; range.End = m.Index + m.Length;
                return true;
            }
            if (wrap == Word.WdFindWrap.wdFindContinue) from = 0;
            var matches = re.Matches(text.Substring(0, to), 0).Cast<Match>().Where(x => x.Index >= from).Take(mode == 1 ? 1 : int.MaxValue).ToList();
            // Word turns ^p, ^t and its other caret codes in the replacement text into characters.
            // Here only ^& (the found text) and a backslash followed by a digit (a group) are
            // translated, so ^p or ^t is inserted literally.
            string with = (ReplaceWith as string ?? Replacement.Text).Replace("$", "$$").Replace("^&", "$0");
            with = Regex.Replace(with, "\\\\([0-9])", "$$$1");
            for (int i = matches.Count - 1; i >= 0; i--) range.doc.Replace(matches[i].Index, matches[i].Index + matches[i].Length, matches[i].Result(with));
            return matches.Count > 0;
        }
    }

    /// <summary>The links of the body: one per anchor with an href, in document order.</summary>
    public class WordHyperlinks : Word.Hyperlinks, IStandInObject
    {
        readonly List<string> addresses;
        internal WordHyperlinks(List<string> addresses) { this.addresses = addresses; }
        public int Count => addresses.Count;
        public IEnumerator GetEnumerator() => addresses.Select(a => (Word.Hyperlink)new WordHyperlink(a)).ToList().GetEnumerator();
    }

    public class WordHyperlink : Word.Hyperlink, IStandInObject
    {
        internal WordHyperlink(string address) { Address = address; }
        public string Address { get; }
    }

    public class WordInlineShapes : Word.InlineShapes, IStandInObject
    {
        readonly WordDocument doc;
        internal WordInlineShapes(WordDocument doc) { this.doc = doc; }
        public int Count => doc.Parsed.Images.Count;
        public Word.InlineShape this[int Index] => new WordInlineShape(doc, Index - 1, doc.Parsed.Images[Index - 1].src);
        public IEnumerator GetEnumerator() => Enumerable.Range(1, Count).Select(i => this[i]).ToList().GetEnumerator();
    }

    /// <summary>A picture of the body; linked pictures (http/https/file sources) have a LinkFormat, embedded ones (cid:) do not.</summary>
    public class WordInlineShape : Word.InlineShape, Word.LinkFormat, IStandInObject
    {
        readonly WordDocument doc; readonly int ordinal;
        internal WordInlineShape(WordDocument doc, int ordinal, string src) { this.doc = doc; this.ordinal = ordinal; SourceFullName = src; }
        public string SourceFullName { get; }
        public Word.LinkFormat LinkFormat => Regex.IsMatch(SourceFullName, "^(https?|file):", RegexOptions.IgnoreCase) ? this : null;
        public void Delete() => doc.DeleteImage(ordinal, SourceFullName);
    }
}
