// Stands in for DevExpress DataAccess.Excel (ExcelDataSource reading a CSV file through CsvHelper into a schema and a row view).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CsvHelper;
using DevExpress.DataAccess.Native.Excel;

namespace DevExpress.DataAccess.Excel
{
    // Only comma-separated text is read; StreamDocumentFormat names the format of stream input and is not taken from FileName.
    public enum ExcelDocumentFormat { Xlsx, Csv }

    public class CsvSourceOptions
    {
        public bool DetectEncoding { get; set; } = true;
        /// <summary>
        /// Never read, so line breaks are left to CsvHelper; DevExpress uses this option to detect
        /// the newline type, or else applies its NewlineType setting.
        /// </summary>
        public bool DetectNewlineType { get; set; } = true;
        public bool DetectValueSeparator { get; set; } = true;
        public bool SkipEmptyRows { get; set; } = true;
        public bool UseFirstRowAsHeader { get; set; } = true;
        public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture;
    }

    public class FieldInfo
    {
        public string Name { get; set; }
        public Type Type { get; set; } = typeof(string);
    }

    public class FieldInfoList : List<FieldInfo> { }

    public interface IExcelSchemaProvider
    {
        FieldInfo[] GetSchema(string fileName, Stream stream, ExcelDocumentFormat format, CsvSourceOptions sourceOptions, CancellationToken cancellationToken);
    }

    public class ExcelDataSource : Component, IListSource
    {
        readonly DataView view = new DataView();

        public string Name { get; set; }
        public string FileName { get; set; }
        public string ResultSchemaSerializable { get; set; }
        public CsvSourceOptions SourceOptions { get; set; } = new CsvSourceOptions();
        public FieldInfoList Schema { get; } = new FieldInfoList();
        public ExcelDocumentFormat StreamDocumentFormat { get; set; } = ExcelDocumentFormat.Xlsx;

        public new object GetService(Type service) => service == typeof(IExcelSchemaProvider) ? new SchemaProvider() : base.GetService(service);

        // Reads FileName into the view: one column per Schema field (all of the file's columns when Schema is empty), matched to the file's header by name.
        public void Fill()
        {
            var csv = CsvFile.Read(FileName, null, SourceOptions);
            var fields = Schema.Count > 0 ? Schema.ToList() : csv.Header.Select(h => new FieldInfo { Name = h }).ToList();
            var culture = SourceOptions?.Culture ?? CultureInfo.InvariantCulture;
            int Ordinal(string name)
            {
                int i = Array.IndexOf(csv.Header, name);
                return i >= 0 ? i : Array.FindIndex(csv.Header, h => string.Equals(h, name, StringComparison.OrdinalIgnoreCase));
            }
            var ordinals = fields.Select(f => Ordinal(f.Name)).ToArray();
            var rows = csv.Rows.Select(r => new ViewRow(fields.Select((f, i) => Convert(ordinals[i] >= 0 && ordinals[i] < r.Length ? r[ordinals[i]] : null, f.Type, culture)).ToArray()));
            view.Load(fields.Select((f, i) => new ViewColumn(f.Name, f.Type ?? typeof(string), i)), rows);
        }

        static object Convert(string text, Type type, CultureInfo culture)
        {
            if (text == null) return null;
            if (text.Trim().Length == 0) return null;
            if (type == null || type == typeof(string) || type == typeof(object)) return text;
            try { return System.Convert.ChangeType(text.Trim(), Nullable.GetUnderlyingType(type) ?? type, culture); }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { return null; }
        }

        bool IListSource.ContainsListCollection => false;
        IList IListSource.GetList() => view;

        class SchemaProvider : IExcelSchemaProvider
        {
            public FieldInfo[] GetSchema(string fileName, Stream stream, ExcelDocumentFormat format, CsvSourceOptions sourceOptions, CancellationToken cancellationToken)
            {
                cancellationToken.ThrowIfCancellationRequested();
                return CsvFile.Read(fileName, stream, sourceOptions ?? new CsvSourceOptions()).Header.Select(h => new FieldInfo { Name = h, Type = typeof(string) }).ToArray();
            }
        }
    }

    // Parses CSV text with CsvHelper after choosing the encoding (byte order mark, else UTF-8, else Latin-1) and the value separator.
    internal class CsvFile
    {
        public string[] Header;
        public List<string[]> Rows = new List<string[]>();

        public static CsvFile Read(string fileName, Stream stream, CsvSourceOptions options)
        {
            options = options ?? new CsvSourceOptions();
            byte[] bytes;
            if (stream != null) { var ms = new MemoryStream(); stream.CopyTo(ms); bytes = ms.ToArray(); }
            else bytes = File.ReadAllBytes(fileName);
            string text = Decode(bytes, options.DetectEncoding);
            // With detection off, the separator is always a comma; DevExpress then uses the
            // options' ValueSeparator, which this stub lacks.
            char separator = options.DetectValueSeparator ? DetectSeparator(text) : ',';

            var config = new CsvHelper.Configuration.Configuration { CultureInfo = options.Culture ?? CultureInfo.InvariantCulture };
            config.Delimiter = separator.ToString();
            config.IgnoreBlankLines = options.SkipEmptyRows;
            config.BadDataFound = null;
            var all = new List<string[]>();
            using (var parser = new CsvParser(new StringReader(text), config))
            {
                string[] record;
                while ((record = parser.Read()) != null)
                    if (!options.SkipEmptyRows || record.Any(v => !string.IsNullOrWhiteSpace(v))) all.Add(record);
            }

            var csv = new CsvFile();
            string[] header = options.UseFirstRowAsHeader && all.Count > 0 ? all[0] : new string[0];
            csv.Rows = options.UseFirstRowAsHeader && all.Count > 0 ? all.Skip(1).ToList() : all;
            int columns = Math.Max(header.Length, csv.Rows.Count == 0 ? 0 : csv.Rows.Max(r => r.Length));
            var names = new List<string>();
            for (int i = 0; i < columns; i++)
            {
                string name = i < header.Length && !string.IsNullOrWhiteSpace(header[i]) ? header[i].Trim() : "Column" + (i + 1);
                string unique = name;
                for (int n = 1; names.Contains(unique); n++) unique = name + "_" + n;
                names.Add(unique);
            }
            csv.Header = names.ToArray();
            return csv;
        }

        static string Decode(byte[] bytes, bool detect)
        {
            // With detection off, the bytes are always read as UTF-8; DevExpress then uses the
            // options' Encoding, which this stub lacks.
            if (!detect) return Encoding.UTF8.GetString(bytes);
            using (var reader = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false, true), true))
            {
                try { return reader.ReadToEnd(); }
                catch (DecoderFallbackException) { return Encoding.GetEncoding(28591).GetString(bytes); }
            }
        }

        // The candidate that occurs most often (outside quotes) in the first non-empty line; a comma when none occurs.
        static char DetectSeparator(string text)
        {
            var line = text.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.Trim().Length > 0) ?? "";
            var counts = new Dictionary<char, int> { { ',', 0 }, { ';', 0 }, { '\t', 0 }, { '|', 0 } };
            bool quoted = false;
            foreach (char c in line)
            {
                if (c == '"') quoted = !quoted;
                else if (!quoted && counts.ContainsKey(c)) counts[c]++;
            }
            var best = counts.OrderByDescending(kv => kv.Value).First();
            return best.Value > 0 ? best.Key : ',';
        }
    }
}

namespace DevExpress.DataAccess.Native.Excel
{
    public class ViewRow
    {
        internal readonly object[] Values;
        internal ViewRow(object[] values) { Values = values; }
    }

    public class ViewColumn : PropertyDescriptor
    {
        readonly Type type;
        readonly int ordinal;
        internal ViewColumn(string name, Type type, int ordinal) : base(name, null) { this.type = type; this.ordinal = ordinal; }
        public override Type ComponentType => typeof(ViewRow);
        public override Type PropertyType => type;
        public override bool IsReadOnly => true;
        public override object GetValue(object component) => component is ViewRow r && ordinal < r.Values.Length ? r.Values[ordinal] : null;
        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override void SetValue(object component, object value) => throw new NotSupportedException();
        public override bool ShouldSerializeValue(object component) => false;
    }

    // The rows read by ExcelDataSource.Fill; the data source hands out this same object every time.
    public class DataView : CollectionBase, ITypedList
    {
        readonly List<ViewColumn> columns = new List<ViewColumn>();
        public IList<ViewColumn> Columns => columns.AsReadOnly();
        public object this[int index] => InnerList[index];

        internal void Load(IEnumerable<ViewColumn> newColumns, IEnumerable<ViewRow> rows)
        {
            columns.Clear();
            columns.AddRange(newColumns);
            InnerList.Clear();
            foreach (var r in rows) InnerList.Add(r);
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) => new PropertyDescriptorCollection(columns.ToArray());
        public string GetListName(PropertyDescriptor[] listAccessors) => "";
    }
}
