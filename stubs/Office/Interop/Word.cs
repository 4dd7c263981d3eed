// Stands in for the Word primary interop assembly (Microsoft.Office.Interop.Word): the part of the object model the project reaches through Inspector.WordEditor.
namespace Microsoft.Office.Interop.Word
{
    public enum WdCollapseDirection { wdCollapseEnd = 0, wdCollapseStart = 1 }
    public enum WdFindWrap { wdFindStop = 0, wdFindContinue = 1, wdFindAsk = 2 }
    public enum WdReplace { wdReplaceNone = 0, wdReplaceOne = 1, wdReplaceAll = 2 }

    public interface _Application { Selection Selection { get; } }
    public interface Application : _Application { }
    public interface _Document
    {
        Application Application { get; }
        Range Content { get; }
        InlineShapes InlineShapes { get; }
        Hyperlinks Hyperlinks { get; }
    }
    public interface Document : _Document { }
    public interface Selection
    {
        string Text { get; set; }
        int Start { get; set; }
        int End { get; set; }
    }
    public interface Range
    {
        int Start { get; set; }
        int End { get; set; }
        string Text { get; set; }
        Find Find { get; }
        void Collapse(object Direction = null);
    }
    public interface Find
    {
        string Text { get; set; }
        bool Forward { get; set; }
        WdFindWrap Wrap { get; set; }
        bool Format { get; set; }
        bool MatchCase { get; set; }
        bool MatchWholeWord { get; set; }
        bool MatchAllWordForms { get; set; }
        bool MatchSoundsLike { get; set; }
        bool MatchWildcards { get; set; }
        Replacement Replacement { get; }
        void ClearFormatting();
        /// <summary>
        /// Arguments are by value here; the Word interop assembly declares them as ref object, as
        /// it does for Range.Collapse.
        /// </summary>
        bool Execute(object FindText = null, object MatchCase = null, object MatchWholeWord = null, object MatchWildcards = null,
            object MatchSoundsLike = null, object MatchAllWordForms = null, object Forward = null, object Wrap = null, object Format = null,
            object ReplaceWith = null, object Replace = null, object MatchKashida = null, object MatchDiacritics = null,
            object MatchAlefHamza = null, object MatchControl = null);
    }
    public interface Replacement
    {
        string Text { get; set; }
        void ClearFormatting();
    }
    public interface InlineShapes : System.Collections.IEnumerable
    {
        int Count { get; }
        InlineShape this[int Index] { get; }
    }
    public interface InlineShape
    {
        LinkFormat LinkFormat { get; }
        void Delete();
    }
    public interface LinkFormat { string SourceFullName { get; } }
    public interface Hyperlinks : System.Collections.IEnumerable { int Count { get; } }
    public interface Hyperlink { string Address { get; } }
}
