// Stand-in for the Microsoft ACE OLE DB provider, a Windows component that can't be had here (and
// Mono's System.Data.OleDb is not implemented): only the System.Data.OleDb members that the site's
// sheet imports call. It reads the .xlsx workbook that the connection string's Data Source names
// with ExcelDataReader. The site's project compiles it in when it builds off Windows.
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using ExcelDataReader;

namespace System.Data.OleDb
{
    public static class OleDbSchemaGuid
    {
        public static readonly Guid Tables = Guid.NewGuid();
    }

    public class OleDbConnection : IDisposable
    {
        readonly string path;
        internal Dictionary<string, List<object[]>> Sheets;
        readonly List<string> order = new List<string>();

        public OleDbConnection(string connectionString)
        {
            path = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
        }

        public void Open()
        {
            Sheets = new Dictionary<string, List<object[]>>();
            using (var stream = File.OpenRead(path))
            using (var reader = ExcelReaderFactory.CreateOpenXmlReader(stream))
            {
                do
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++) row[i] = reader.GetValue(i);
                        rows.Add(row);
                    }
                    Sheets[reader.Name] = rows;
                    order.Add(reader.Name);
                } while (reader.NextResult());
            }
        }

        // The workbook's sheets, each as TABLE_NAME with the '$' that ACE adds, in workbook order;
        // as ACE does, a name with other than letters, digits and '_' is put in single quotes.
        public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
        {
            var tables = new DataTable();
            tables.Columns.Add("TABLE_NAME");
            foreach (string name in order) tables.Rows.Add(Regex.IsMatch(name, @"^\w+$") ? name + "$" : "'" + name + "$'");
            return tables;
        }

        public void Close() { Sheets = null; }

        public void Dispose() { Close(); }
    }

    public class OleDbCommand
    {
        public OleDbConnection Connection { get; set; }
        public string CommandText { get; set; }
    }

    public class OleDbDataAdapter
    {
        readonly OleDbCommand command;

        public OleDbDataAdapter(OleDbCommand command) { this.command = command; }

        // The rows of the sheet that "SELECT * FROM [Sheet$]" or "['Sheet name$']" names; its
        // first row gives the column names, and rows with no value are left out.
        public int Fill(DataTable table)
        {
            string sheet = Regex.Match(command.CommandText, @"\['?(.*)\$'?\]").Groups[1].Value;
            List<object[]> rows = command.Connection.Sheets[sheet];
            if (rows.Count == 0) return 0;
            for (int i = 0; i < rows[0].Length; i++)
                table.Columns.Add(rows[0][i] == null ? "F" + (i + 1) : Convert.ToString(rows[0][i], CultureInfo.CurrentCulture));
            for (int r = 1; r < rows.Count; r++)
            {
                if (Array.TrueForAll(rows[r], value => value == null)) continue;
                table.Rows.Add(Array.ConvertAll(rows[r], value => value == null ? DBNull.Value : (object)Convert.ToString(value, CultureInfo.CurrentCulture)));
            }
            return table.Rows.Count;
        }
    }
}
