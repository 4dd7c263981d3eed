// Stands in for DevExpress Snap (SnapControl, SnapDocument with data sources, SnapList and SnapText fields) on the in-memory RichEdit document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.Snap.Core.API;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.Snap
{
    public class SnapControl : RichEditControl
    {
        public SnapControl() { Options = new SnapControlOptions(this); }
        public new SnapDocument Document => (SnapDocument)base.Document;
        protected override Document CreateDocument() => new SnapDocument(this, null);
        public DataSourceInfoCollection DataSources { get; } = new DataSourceInfoCollection();
        public DataSourceInfo DataSource { get; set; }
        public SnapControlOptions Options { get; }
        // Holds the XtraSpellChecker component of the other DevExpress stand-in; nothing is checked here.
        public object SpellChecker { get; set; }
    }

    public class SnapControlOptions
    {
        internal SnapControlOptions(SnapControl control) { SnapMailMergeVisualOptions = new SnapMailMergeVisualOptions(control); }
        public SnapMailMergeVisualOptions SnapMailMergeVisualOptions { get; }
    }

    public class SnapMailMergeVisualOptions
    {
        readonly SnapControl control;
        internal SnapMailMergeVisualOptions(SnapControl control) { this.control = control; }
        public string DataSourceName { get; set; }
        public int RecordCount { get; private set; }
        public void RefreshRecordCount() => RecordCount = SnapData.Records(SnapData.Find(control, DataSourceName)).Count();
    }

    // Reads a data source's records: IListSource/IList items, with values by property (ITypedList or public properties), else by a string indexer.
    internal static class SnapData
    {
        internal static object Find(SnapControl control, string name)
        {
            if (control == null) return null;
            var info = control.DataSources.FirstOrDefault(d => d.DataSourceName == name) ?? control.DataSource;
            return info?.DataSource;
        }

        internal static IEnumerable<Func<string, object>> Records(object dataSource)
        {
            if (dataSource == null) yield break;
            var list = ListBindingHelper.GetList(dataSource) as IEnumerable;
            if (list == null) yield break;
            var props = ListBindingHelper.GetListItemProperties(list);
            foreach (var item in list)
            {
                var it = item;
                yield return name => Value(props, it, name);
            }
        }

        static object Value(PropertyDescriptorCollection props, object item, string name)
        {
            if (item == null || name == null) return null;
            string Squeeze(string s) => s.Replace(" ", "").ToLowerInvariant();
            var pd = props.Find(name, false) ?? props.Find(name, true) ?? props.Cast<PropertyDescriptor>().FirstOrDefault(p => Squeeze(p.Name) == Squeeze(name));
            if (pd != null) return pd.GetValue(item);
            var indexer = item.GetType().GetProperties().FirstOrDefault(p => p.CanRead && p.GetIndexParameters().Select(x => x.ParameterType).SequenceEqual(new[] { typeof(string) }));
            try { return indexer?.GetValue(item, new object[] { name }); }
            catch (TargetInvocationException) { return null; }
        }
    }
}

namespace DevExpress.Snap.Core.API
{
    using DevExpress.Snap;

    public class DataSourceInfo
    {
        public DataSourceInfo(string dataSourceName, object dataSource) { DataSourceName = dataSourceName; DataSource = dataSource; }
        public string DataSourceName { get; set; }
        public object DataSource { get; set; }
    }

    public class DataSourceInfoCollection : List<DataSourceInfo>
    {
        public DataSourceInfo Add(string dataSourceName, object dataSource)
        {
            var info = new DataSourceInfo(dataSourceName, dataSource);
            Add(info);
            return info;
        }
    }

    // The main document of a SnapControl, or a list's header / row template (which belongs to the main document).
    public class SnapDocument : Document
    {
        readonly SnapControl control;
        readonly SnapDocument owner;
        DataSourceInfoCollection own;

        internal SnapDocument(SnapControl control, SnapDocument owner) { this.control = control; this.owner = owner; }

        internal SnapControl Control => owner?.Control ?? control;
        public DataSourceInfoCollection DataSources => Control?.DataSources ?? (own = own ?? new DataSourceInfoCollection());

        public void BeginUpdateDataSource() => BeginUpdate();

        // A change of data source refills the lists of the document.
        public void EndUpdateDataSource()
        {
            foreach (var list in Nodes.Where(n => n.Kind == NodeKind.MarkStart).Select(n => n.Tag).OfType<SnapList>().ToList()) list.Fill();
            EndUpdate();
        }

        public SnapList CreateSnList(DocumentPosition pos, string name)
        {
            var list = new SnapList(this, name);
            InsertNodes(pos.Pos, new[] { list.StartNode, list.EndNode });
            return list;
        }

        public SnapText CreateSnText(DocumentPosition pos, string dataFieldName)
        {
            var text = new SnapText(this) { DataFieldName = dataFieldName };
            InsertNodes(pos.Pos, new[] { text.Node });
            return text;
        }

        internal override string FieldText(Node n) => n.Tag is SnapText t ? "\u00AB" + t.DataFieldName + "\u00BB" : "";
    }

    public class SnapText
    {
        readonly SnapDocument doc;
        internal readonly Node Node;
        internal SnapText(SnapDocument doc) { this.doc = doc; Node = new Node(NodeKind.Field, this); }
        public string DataFieldName { get; set; }
        public void BeginUpdate() => doc.BeginUpdate();
        public void EndUpdate() => doc.EndUpdate();
    }

    // A list field: when filled it puts, between its markers in the owning document, a copy of ListHeader and one copy of RowTemplate per record
    // (up to EditorRowLimit), with each SnapText replaced by the record's value. A table that directly follows another table joins it, so the
    // header row and the record rows make one table (header in row 0, record i in row i + 1).
    public class SnapList
    {
        readonly SnapDocument doc;
        internal readonly Node StartNode, EndNode;
        int updates;

        internal SnapList(SnapDocument doc, string name)
        {
            this.doc = doc;
            StartNode = new Node(NodeKind.MarkStart, this);
            EndNode = new Node(NodeKind.MarkEnd, this);
            ListHeader = new SnapDocument(null, doc);
            RowTemplate = new SnapDocument(null, doc);
            Field = new Field(Fill);
        }

        public string DataSourceName { get; set; }
        public int EditorRowLimit { get; set; }
        public SnapDocument ListHeader { get; }
        public SnapDocument RowTemplate { get; }
        public Field Field { get; }
        public void BeginUpdate() => updates++;
        public void EndUpdate() { if (updates > 0) updates--; if (updates == 0) Fill(); }

        internal void Fill()
        {
            int start = doc.IndexOf(StartNode) + 1, end = doc.IndexOf(EndNode);
            if (start <= 0 || end < start) return;
            doc.BeginUpdate();
            try
            {
                doc.Nodes.RemoveRange(start, end - start);
                var output = new List<Node>();
                Copy(ListHeader, null, output);
                var records = SnapData.Records(SnapData.Find(doc.Control, DataSourceName));
                if (EditorRowLimit > 0) records = records.Take(EditorRowLimit);
                foreach (var record in records) Copy(RowTemplate, record, output);
                doc.InsertNodes(start, output);
            }
            finally { doc.EndUpdate(); }
        }

        void Copy(SnapDocument source, Func<string, object> record, List<Node> output)
        {
            var tables = new Dictionary<Table, Table>();
            var rows = new Dictionary<TableRow, TableRow>();
            var cells = new Dictionary<TableCell, TableCell>();
            foreach (var n in source.Nodes)
            {
                switch (n.Kind)
                {
                    case NodeKind.Char: output.Add(n.Clone()); break;
                    case NodeKind.Field:
                        if (record == null || !(n.Tag is SnapText t)) { output.Add(n.Clone()); break; }
                        foreach (char c in (record(t.DataFieldName)?.ToString() ?? "").Replace("\r\n", "\n"))
                            output.Add(new Node(NodeKind.Char, null, c) { Bold = n.Bold, Fore = n.Fore });
                        break;
                    case NodeKind.CellStart:
                        var oldCell = (TableCell)n.Tag;
                        var oldRow = oldCell.Row;
                        if (!tables.TryGetValue(oldRow.Table, out var table))
                        {
                            var last = output.LastOrDefault();
                            table = last?.Kind == NodeKind.CellEnd ? ((TableCell)last.Tag).Row.Table : new Table(doc);
                            tables[oldRow.Table] = table;
                        }
                        if (!rows.TryGetValue(oldRow, out var row)) rows[oldRow] = row = table.AddRow();
                        var cell = row.AddCell();
                        cell.BackgroundColor = oldCell.BackgroundColor;
                        cells[oldCell] = cell;
                        output.Add(cell.StartNode);
                        break;
                    case NodeKind.CellEnd: output.Add(cells[(TableCell)n.Tag].EndNode); break;
                }
            }
        }
    }
}
