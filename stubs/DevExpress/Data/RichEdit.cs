// Stands in for DevExpress XtraRichEdit (RichEditControl and its Document API: ranges, bookmarks, tables, character properties) as a small in-memory document shown in a RichTextBox.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    public enum DocumentFormat { Doc }
    public enum RichEditViewType { Simple }

    public class RichEditControl : RichTextBox
    {
        Document document;

        public RichEditControl()
        {
            ReadOnly = true;
            BackColor = SystemColors.Window;
            SetDocument(CreateDocument());
        }

        protected virtual Document CreateDocument() => new Document();
        public Document Document => document;
        public RichEditViewType ActiveViewType { get; set; }
        public event EventHandler DocumentLoaded;

        public bool CreateNewDocument(bool raiseInvalidOperation)
        {
            SetDocument(CreateDocument());
            return true;
        }

        // Reads the template in the stand-in's plain form (see Document.LoadPlainText); the format argument is not needed for it.
        public bool LoadDocumentTemplate(string fileName, DocumentFormat format)
        {
            var doc = CreateDocument();
            // The real control parses the file in the given format, such as binary Word for Doc,
            // while here any file is decoded as text and only "[[Name]]" markers have meaning.
            doc.LoadPlainText(File.ReadAllText(fileName));
            SetDocument(doc);
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
            return true;
        }

        void SetDocument(Document doc)
        {
            if (document != null) document.Changed = null;
            document = doc;
            doc.Changed = Render;
            Render();
        }

        void Render()
        {
            try { Rtf = document.ToRtf(); }
            catch (Exception) { Text = document.GetText(document.Range); }
        }
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    // One position of the document: a character, or a marker (cell start/end, bookmark start/end, a field). Markers take a position but show no text.
    internal enum NodeKind { Char, CellStart, CellEnd, MarkStart, MarkEnd, Field }

    internal class Node
    {
        public NodeKind Kind;
        public char Ch;
        public bool? Bold;
        public Color? Fore;
        public object Tag;
        public Node(NodeKind kind, object tag = null, char ch = '\0') { Kind = kind; Tag = tag; Ch = ch; }
        public Node Clone() => (Node)MemberwiseClone();
    }

    public class DocumentPosition
    {
        internal readonly int Pos;
        internal DocumentPosition(int pos) { Pos = pos; }
        public int ToInt() => Pos;
        public override string ToString() => Pos.ToString();
    }

    public class DocumentRange
    {
        internal DocumentRange(int start, int end) { Start = new DocumentPosition(start); End = new DocumentPosition(end); }
        public DocumentPosition Start { get; }
        public DocumentPosition End { get; }
    }

    public class CharacterProperties
    {
        internal readonly int From, To;
        internal CharacterProperties(int from, int to) { From = from; To = to; }
        public bool? Bold { get; set; }
        public Color? ForeColor { get; set; }
    }

    public class Document
    {
        internal readonly List<Node> Nodes = new List<Node>();
        internal Action Changed;
        int updates;

        public Document()
        {
            Bookmarks = new BookmarkCollection(this);
            Tables = new TableCollection(this);
        }

        /// <summary>
        /// Positions here count every marker node, so each bookmark start or end and each field
        /// shifts later positions by one, while in the real document a bookmark takes no position.
        /// </summary>
        public DocumentRange Range => new DocumentRange(0, Nodes.Count);
        public BookmarkCollection Bookmarks { get; }
        public TableCollection Tables { get; }
        public ShapeCollection Shapes { get; } = new ShapeCollection();

        public void BeginUpdate() => updates++;
        public void EndUpdate() { if (updates > 0) updates--; Touch(); }
        internal void Touch() { if (updates == 0) Changed?.Invoke(); }

        public DocumentRange InsertText(DocumentPosition pos, string text) => Insert(pos.Pos, (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n'));
        public DocumentRange InsertSingleLineText(DocumentPosition pos, string text) => Insert(pos.Pos, (text ?? "").Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' '));

        internal DocumentRange Insert(int at, string text)
        {
            if (at < 0 || at > Nodes.Count) throw new ArgumentOutOfRangeException(nameof(at));
            Nodes.InsertRange(at, text.Select(c => new Node(NodeKind.Char, null, c)));
            Touch();
            return new DocumentRange(at, at + text.Length);
        }

        internal void InsertNodes(int at, IEnumerable<Node> nodes)
        {
            if (at < 0 || at > Nodes.Count) throw new ArgumentOutOfRangeException(nameof(at));
            Nodes.InsertRange(at, nodes);
            Touch();
        }

        public CharacterProperties BeginUpdateCharacters(DocumentRange range) => new CharacterProperties(range.Start.Pos, range.End.Pos);

        /// <summary>
        /// Only Bold and ForeColor are carried over, whereas the real CharacterProperties also
        /// changes font name, size, italic and other settings.
        /// </summary>
        public void EndUpdateCharacters(CharacterProperties props)
        {
            for (int i = Math.Max(0, props.From); i < Math.Min(props.To, Nodes.Count); i++)
            {
                var n = Nodes[i];
                if (n.Kind != NodeKind.Char && n.Kind != NodeKind.Field) continue;
                if (props.Bold.HasValue) n.Bold = props.Bold;
                if (props.ForeColor.HasValue) n.Fore = props.ForeColor;
            }
            Touch();
        }

        internal int IndexOf(Node n) => Nodes.IndexOf(n);

        // The text shown for a field; a Snap field shows its data field name until a list fills it.
        internal virtual string FieldText(Node n) => "";

        public string GetText(DocumentRange range)
        {
            var sb = new StringBuilder();
            for (int i = range.Start.Pos; i < Math.Min(range.End.Pos, Nodes.Count); i++) AppendText(sb, Nodes[i], (s, n) => sb.Append(s));
            return sb.ToString();
        }

        // Text of one node: cells end with a tab, a row's last cell with a line break; a table starts on a new line.
        void AppendText(StringBuilder sb, Node n, Action<string, Node> emit)
        {
            switch (n.Kind)
            {
                case NodeKind.Char: emit(n.Ch.ToString(), n); break;
                case NodeKind.Field: emit(FieldText(n), n); break;
                case NodeKind.CellStart:
                    var cell = (TableCell)n.Tag;
                    if (cell.Row.Cells.IndexOf(cell) == 0 && sb.Length > 0 && sb[sb.Length - 1] != '\n') emit("\n", null);
                    break;
                case NodeKind.CellEnd:
                    var c = (TableCell)n.Tag;
                    emit(c.Row.Cells.IndexOf(c) == c.Row.Cells.Count - 1 ? "\n" : "\t", null);
                    break;
            }
        }

        internal string ToRtf()
        {
            var colors = new List<Color>();
            int ColorIndex(Color c) { int i = colors.FindIndex(x => x.ToArgb() == c.ToArgb()); if (i < 0) { colors.Add(c); i = colors.Count - 1; } return i + 1; }
            var body = new StringBuilder();
            var plain = new StringBuilder();
            TableCell current = null;
            foreach (var node in Nodes)
            {
                if (node.Kind == NodeKind.CellStart) current = (TableCell)node.Tag;
                AppendText(plain, node, (s, n) =>
                {
                    plain.Append(s);
                    var cellBack = current != null && !current.BackgroundColor.IsEmpty && s != "\n" ? ColorIndex(current.BackgroundColor) : 0;
                    body.Append("\\plain\\f0\\fs18 ");
                    if (n?.Bold == true) body.Append("\\b ");
                    if (n?.Fore != null) body.Append("\\cf").Append(ColorIndex(n.Fore.Value)).Append(' ');
                    if (cellBack > 0) body.Append("\\highlight").Append(cellBack).Append(' ');
                    foreach (char ch in s)
                    {
                        if (ch == '\n') body.Append("\\par ");
                        else if (ch == '\t') body.Append("\\tab ");
                        else if (ch == '\\' || ch == '{' || ch == '}') body.Append('\\').Append(ch);
                        else if (ch > 127) body.Append("\\u").Append((int)ch).Append('?');
                        else body.Append(ch);
                    }
                });
                if (node.Kind == NodeKind.CellEnd) current = null;
            }
            // All text is drawn in one fixed font at 9 point (fs18 counts half-points), since
            // nodes keep no font, unlike the real document, which keeps fonts per run of text.
            var head = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Microsoft Sans Serif;}}{\\colortbl ;");
            foreach (var c in colors) head.Append("\\red").Append(c.R).Append("\\green").Append(c.G).Append("\\blue").Append(c.B).Append(';');
            return head.Append("}\\f0\\fs18 ").Append(body).Append('}').ToString();
        }

        // The plain template form: text (UTF-8, line breaks end paragraphs) with bookmark markers "[[Name]]" (an empty bookmark at that place)
        // or "[[Name]]text[[/Name]]" (a bookmark around the text). Markers are removed from the text.
        internal void LoadPlainText(string text)
        {
            Nodes.Clear();
            text = text.Replace("\r\n", "\n").Replace('\r', '\n');
            var open = new Dictionary<string, Bookmark>();
            int last = 0;
            foreach (Match m in Regex.Matches(text, @"\[\[(/?)([A-Za-z_][A-Za-z0-9_]*)\]\]"))
            {
                Nodes.AddRange(text.Substring(last, m.Index - last).Select(c => new Node(NodeKind.Char, null, c)));
                last = m.Index + m.Length;
                string name = m.Groups[2].Value;
                if (m.Groups[1].Value == "/")
                {
                    if (open.TryGetValue(name, out var b)) { Nodes.Add(b.EndNode); open.Remove(name); }
                    continue;
                }
                var bm = new Bookmark(this, name);
                Nodes.Add(bm.StartNode);
                if (text.IndexOf("[[/" + name + "]]", last, StringComparison.Ordinal) >= 0) open[name] = bm; else Nodes.Add(bm.EndNode);
            }
            Nodes.AddRange(text.Substring(last).Select(c => new Node(NodeKind.Char, null, c)));
            foreach (var b in open.Values) Nodes.Add(b.EndNode);
        }
    }

    public class Bookmark
    {
        readonly Document doc;
        internal readonly Node StartNode, EndNode;
        internal Bookmark(Document doc, string name)
        {
            this.doc = doc;
            Name = name;
            StartNode = new Node(NodeKind.MarkStart, this);
            EndNode = new Node(NodeKind.MarkEnd, this);
        }
        public string Name { get; }
        public DocumentRange Range => new DocumentRange(doc.IndexOf(StartNode) + 1, doc.IndexOf(EndNode));
    }

    public class BookmarkCollection
    {
        readonly Document doc;
        internal BookmarkCollection(Document doc) { this.doc = doc; }
        IEnumerable<Bookmark> All => doc.Nodes.Where(n => n.Kind == NodeKind.MarkStart).Select(n => n.Tag).OfType<Bookmark>();
        public Bookmark this[string name] => All.FirstOrDefault(b => b.Name == name);
    }

    public class Shape
    {
        public string PictureUri { get; set; }
    }

    // The plain template form has no pictures, so a document's shape list stays empty.
    public class ShapeCollection : IEnumerable<Shape>
    {
        readonly List<Shape> shapes = new List<Shape>();
        public int Count => shapes.Count;
        public IEnumerator<Shape> GetEnumerator() => shapes.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Field
    {
        readonly Action update;
        internal Field(Action update) { this.update = update; }
        public void Update() => update();
    }

    public class Table
    {
        internal readonly Document Doc;
        internal Table(Document doc) { Doc = doc; Rows = new TableRowCollection(); }
        public TableRowCollection Rows { get; }
        public TableRow FirstRow => Rows.Count > 0 ? Rows[0] : null;
        internal TableRow AddRow() { var r = new TableRow(this); Rows.Items.Add(r); return r; }
    }

    public class TableRow
    {
        internal TableRow(Table table) { Table = table; Cells = new TableCellCollection(); }
        public Table Table { get; }
        public TableCellCollection Cells { get; }
        internal TableCell AddCell() { var c = new TableCell(this); Cells.Items.Add(c); return c; }
    }

    public class TableCell
    {
        internal readonly Node StartNode, EndNode;
        Color back = Color.Empty;
        internal TableCell(TableRow row)
        {
            Row = row;
            StartNode = new Node(NodeKind.CellStart, this);
            EndNode = new Node(NodeKind.CellEnd, this);
        }
        public TableRow Row { get; }
        public Color BackgroundColor { get => back; set { back = value; Row.Table.Doc.Touch(); } }
        public DocumentRange ContentRange
        {
            get { var d = Row.Table.Doc; return new DocumentRange(d.IndexOf(StartNode) + 1, d.IndexOf(EndNode)); }
        }
    }

    public class TableRowCollection : IEnumerable<TableRow>
    {
        internal readonly List<TableRow> Items = new List<TableRow>();
        public int Count => Items.Count;
        public TableRow this[int index] => Items[index];
        public IEnumerator<TableRow> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class TableCellCollection : IEnumerable<TableCell>
    {
        internal readonly List<TableCell> Items = new List<TableCell>();
        public int Count => Items.Count;
        public TableCell this[int index] => Items[index];
        internal int IndexOf(TableCell cell) => Items.IndexOf(cell);
        public IEnumerator<TableCell> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Tables in document order.
    public class TableCollection : IEnumerable<Table>
    {
        readonly Document doc;
        internal TableCollection(Document doc) { this.doc = doc; }
        IEnumerable<Table> All => doc.Nodes.Where(n => n.Kind == NodeKind.CellStart).Select(n => ((TableCell)n.Tag).Row.Table).Distinct();

        public Table Create(DocumentPosition pos, int rowCount, int columnCount)
        {
            if (rowCount < 1 || columnCount < 1) throw new ArgumentException("A table needs at least one row and one column.");
            var table = new Table(doc);
            var nodes = new List<Node>();
            for (int r = 0; r < rowCount; r++)
            {
                var row = table.AddRow();
                for (int c = 0; c < columnCount; c++) { var cell = row.AddCell(); nodes.Add(cell.StartNode); nodes.Add(cell.EndNode); }
            }
            doc.InsertNodes(pos.Pos, nodes);
            return table;
        }

        public IEnumerator<Table> GetEnumerator() => All.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
