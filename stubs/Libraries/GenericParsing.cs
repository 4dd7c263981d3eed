// Stand-in for GenericParsing's GenericParserAdapter (CSV file -> DataTable), parsing with CsvHelper 12.
using System;
using System.Data;
using System.IO;
using System.Linq;
using CsvHelper;

namespace GenericParsing
{
    public class GenericParserAdapter : IDisposable
    {
        private TextReader _reader;

        public GenericParserAdapter(string fileName) { _reader = new StreamReader(fileName, true); }

        public bool FirstRowHasHeader { get; set; }
        public bool SkipEmptyRows { get; set; } = true;

        public DataTable GetDataTable()
        {
            if (_reader == null) throw new ObjectDisposedException(nameof(GenericParserAdapter));
            var table = new DataTable();
            var config = new CsvHelper.Configuration.Configuration { IgnoreBlankLines = false, BadDataFound = null };
            using (var parser = new CsvParser(_reader, config, true))
            {
                string[] fields;
                bool header = FirstRowHasHeader, any = false;
                while ((fields = parser.Read()) != null)
                {
                    any = true;
                    bool empty = fields.All(string.IsNullOrWhiteSpace);
                    if (header)
                    {
                        if (empty) continue;
                        for (int i = 0; i < fields.Length; i++)
                            table.Columns.Add(string.IsNullOrWhiteSpace(fields[i]) ? "Column" + (i + 1) : fields[i], typeof(string));
                        header = false;
                        continue;
                    }
                    if (empty && SkipEmptyRows) continue;
                    while (table.Columns.Count < fields.Length) table.Columns.Add("Column" + (table.Columns.Count + 1), typeof(string));
                    var row = table.NewRow();
                    for (int i = 0; i < fields.Length; i++) row[i] = fields[i];
                    table.Rows.Add(row);
                }
                if (!any) throw new InvalidDataException("The file contains no data to parse.");
            }
            _reader = null;
            return table;
        }

        public void Dispose() { _reader?.Dispose(); _reader = null; }
    }
}
