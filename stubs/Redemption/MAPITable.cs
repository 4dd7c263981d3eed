// Stands in for Redemption's MAPITable and the ADO recordset its ExecSQL returns (ADODB Recordset, Fields20, _ADO): one row per address entry, with the selected columns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using OfficeStandIn;

namespace Redemption
{
    public class MAPITable : IStandInObject
    {
        readonly List<RDOAddressEntry> rows;
        internal MAPITable(List<RDOAddressEntry> rows) { this.rows = rows; }

        // SELECT col, "schema name", ... FROM Folder
        public object ExecSQL(string SQLCommand)
        {
            // Only a SELECT with a column list FROM Folder is accepted here, and anything else, a
            // WHERE clause included, throws a syntax error, whereas Redemption's ExecSQL also
            // filters rows with a WHERE clause.
            var m = Regex.Match(SQLCommand ?? "", @"^\s*SELECT\s+(.+?)\s+FROM\s+Folder\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!m.Success) throw new COMException("Syntax error in SQL statement", unchecked((int)0x80040E14));
            var columns = Regex.Matches(m.Groups[1].Value, "\"([^\"]*)\"|([^,\\s]+)").Cast<Match>()
                .Select(c => c.Groups[1].Success ? c.Groups[1].Value : c.Groups[2].Value).ToList();
            return new ADODB.TableRecordset(columns, rows.Select(e => columns.Select(c => Column(e, c) ?? (object)DBNull.Value).ToArray()).ToList());
        }

        static object Column(RDOAddressEntry e, string column)
        {
            if (column.Equals("EntryID", StringComparison.OrdinalIgnoreCase)) return e.EntryID;
            if (column.Equals("DAV:displayname", StringComparison.OrdinalIgnoreCase)) return NotEmpty(e.Name);
            // Only the property tags listed below are read, matched on their first four hex digits
            // with the type digits ignored; any other column comes back as DBNull, whereas
            // Redemption reads the entry's own MAPI property.
            var tag = Regex.Match(column, "proptag/0x([0-9A-Fa-f]{4})[0-9A-Fa-f]{4}$");
            if (!tag.Success) return null;
            switch (Convert.ToInt32(tag.Groups[1].Value, 16))
            {
                case 0x0FFF: return e.EntryID;
                case 0x0FFE: return e.DisplayType == 1 || e.DisplayType == 3 || e.DisplayType == 5 ? 8 : 6; // MAPI_DISTLIST : MAPI_MAILUSER
                case 0x3001: return NotEmpty(e.Name);
                case 0x3002: return NotEmpty(e.Type);
                case 0x3003: return NotEmpty(e.Address);
                case 0x3900: return e.DisplayType;
                case 0x39FE: return NotEmpty(e.SMTPAddress);
                case 0x3A00: return NotEmpty(e.Alias);
                case 0x3A06: return NotEmpty(e.FirstName);
                case 0x3A0A: return NotEmpty(e.Initials);
                case 0x3A11: return NotEmpty(e.LastName);
                case 0x3A16: return NotEmpty(e.CompanyName);
                case 0x3A17: return NotEmpty(e.JobTitle);
                case 0x3A18: return NotEmpty(e.Department);
                case 0x3A19: return NotEmpty(e.OfficeLocation);
                default: return null;
            }
        }

        static object NotEmpty(string s) => string.IsNullOrEmpty(s) ? null : s;
    }
}

namespace ADODB
{
    public interface _ADO
    {
        object Value { get; }
    }

    public interface Fields20
    {
        _ADO this[object Index] { get; }
    }

    public interface Recordset
    {
        bool EOF { get; }
        void MoveNext();
        Fields20 Fields { get; }
    }

    sealed class TableRecordset : Recordset, Fields20, IStandInObject
    {
        readonly List<string> columns;
        readonly List<object[]> rows;
        int pos;
        internal TableRecordset(List<string> columns, List<object[]> rows) { this.columns = columns; this.rows = rows; }

        public bool EOF => pos >= rows.Count;
        public void MoveNext() { if (EOF) throw new COMException("Either BOF or EOF is True, or the current record has been deleted.", unchecked((int)0x800A0BCD)); pos++; }
        public Fields20 Fields => this;

        // by column name (as selected) or 0-based ordinal
        public _ADO this[object Index]
        {
            get
            {
                int i = Index is string s ? columns.FindIndex(c => string.Equals(c, s, StringComparison.OrdinalIgnoreCase)) : Convert.ToInt32(Index);
                if (i < 0 || i >= columns.Count) throw new COMException("Item cannot be found in the collection corresponding to the requested name or ordinal.", unchecked((int)0x800A0CC1));
                if (EOF) throw new COMException("Either BOF or EOF is True, or the current record has been deleted.", unchecked((int)0x800A0BCD));
                return new FieldValue(rows[pos][i]);
            }
        }

        sealed class FieldValue : _ADO, IStandInObject
        {
            internal FieldValue(object value) { Value = value; }
            public object Value { get; }
        }
    }
}
