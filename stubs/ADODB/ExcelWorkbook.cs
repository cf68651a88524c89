// Stand-in for Microsoft ADO: the Access Database Engine's provider Microsoft.ACE.OLEDB.12.0 for a workbook
// (.xls or .xlsx), read with ExcelDataReader. As with HDR=NO: the columns are F1…Fn and every row is a record.
namespace ADODB
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using ExcelDataReader;

    internal class ExcelWorkbook
    {
        private static readonly Regex _selectSheet = new Regex(@"^\s*SELECT\s+\*\s+FROM\s+\[(?<sheet>(?:[^\]]|\]\])+)\]\s*;?\s*$", RegexOptions.IgnoreCase);
        private readonly Dictionary<string, List<object[]>> _sheets = new Dictionary<string, List<object[]>>(StringComparer.OrdinalIgnoreCase);

        public ExcelWorkbook(string FilePath)
        {
            using (var stream = File.OpenRead(FilePath))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                        rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i) ?? DBNull.Value).ToArray());
                    _sheets.Add(reader.Name + "$", rows);
                }
                while (reader.NextResult());
            }
        }

        public IEnumerable<string> SheetNames => _sheets.Keys;

        /// <summary>SELECT * FROM [Name$]: the sheet's rows under F1…Fn.</summary>
        public void Select(string Statement, List<string> Names, List<object[]> Rows)
        {
            var match = _selectSheet.Match(Statement);
            if (!match.Success)
                throw new COMException($"Only SELECT * FROM [Sheet$] is supported: {Statement}");
            if (!_sheets.TryGetValue(match.Groups["sheet"].Value.Replace("]]", "]"), out List<object[]> rows))
                throw new COMException($"The sheet {match.Groups["sheet"].Value} does not exist.");
            Names.AddRange(Enumerable.Range(1, rows.Count == 0 ? 0 : rows[0].Length).Select(i => "F" + i));
            Rows.AddRange(rows);
        }
    }
}
