// Stand-in for Microsoft ADO: the Connection object. A connection string without a Provider, or with
// Provider=MSDASQL, goes to unixODBC (see Odbc.cs); Provider=Microsoft.ACE.OLEDB.12.0 opens the workbook
// named by Data Source (see ExcelWorkbook.cs).
namespace ADODB
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Linq;
    using System.Runtime.InteropServices;

    public class ConnectionClass : Connection
    {
        private IntPtr _odbcConnection;
        private ExcelWorkbook _workbook;

        public string ConnectionString { get; set; }

        public int State { get; private set; }

        public string DefaultDatabase
        {
            get { return Odbc.GetCurrentCatalog(_odbcConnection); }
            set { Odbc.SetCurrentCatalog(_odbcConnection, value); }
        }

        public void Open(string ConnectionString = "", string UserID = "", string Password = "", int Options = -1)
        {
            if (!string.IsNullOrEmpty(ConnectionString)) this.ConnectionString = ConnectionString;
            var properties = new DbConnectionStringBuilder { ConnectionString = this.ConnectionString };
            string provider = properties.TryGetValue("Provider", out object value) ? (string)value : "MSDASQL";
            if (provider.Equals("Microsoft.ACE.OLEDB.12.0", StringComparison.OrdinalIgnoreCase))
                _workbook = new ExcelWorkbook((string)properties["Data Source"]);
            else if (provider.StartsWith("MSDASQL", StringComparison.OrdinalIgnoreCase))
            {
                var odbc = new DbConnectionStringBuilder(true) { ConnectionString = this.ConnectionString };
                odbc.Remove("Provider");
                if (!string.IsNullOrEmpty(UserID)) odbc["UID"] = UserID;
                if (!string.IsNullOrEmpty(Password)) odbc["PWD"] = Password;
                _odbcConnection = Odbc.Connect(odbc.ConnectionString);
            }
            else
                throw new COMException($"Provider cannot be found: {provider}");
            State = (int)ObjectStateEnum.adStateOpen;
        }

        public void Close()
        {
            if (_workbook == null) Odbc.Disconnect(_odbcConnection);
            _odbcConnection = IntPtr.Zero;
            _workbook = null;
            State = (int)ObjectStateEnum.adStateClosed;
        }

        /// <summary>
        /// OLE DB's schema rowsets. Restrictions of adSchemaTables: catalog, schema, table, type; no catalog is the current one.
        /// </summary>
        public Recordset OpenSchema(SchemaEnum Schema, object Restrictions, object SchemaID)
        {
            var restrictions = (Restrictions as object[] ?? new object[0]).Concat(new object[4]).Take(4).Select(r => r as string).ToArray();
            var recordset = new RecordsetClass();
            switch (Schema)
            {
                case SchemaEnum.adSchemaCatalogs:
                    // This stub gives only CATALOG_NAME; ADO's CATALOGS rowset also has
                    // DESCRIPTION.
                    recordset.Names.Add("CATALOG_NAME");
                    recordset.Rows.AddRange(Odbc.Tables(_odbcConnection, "%", "", "", null).Select(r => new[] { r[0] }));
                    break;
                case SchemaEnum.adSchemaTables:
                    // Only the first four columns of the OLE DB TABLES rowset are filled; ADO also
                    // returns TABLE_GUID, DESCRIPTION, TABLE_PROPID, DATE_CREATED and
                    // DATE_MODIFIED.
                    recordset.Names.AddRange(new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" });
                    recordset.Rows.AddRange(tables(restrictions[0], restrictions[1], restrictions[2], restrictions[3]).Select(r => r.Take(4).ToArray()));
                    break;
                case SchemaEnum.adSchemaViews:
                    recordset.Names.AddRange(new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME" });
                    recordset.Rows.AddRange(tables(restrictions[0], restrictions[1], restrictions[2], "VIEW").Select(r => r.Take(3).ToArray()));
                    break;
                default:
                    // ADO hands any schema to the provider, which may support columns, indexes and
                    // others; this stub throws for every schema except these three.
                    throw new NotSupportedException($"Schema {Schema} is not supported.");
            }
            recordset.Open();
            return recordset;
        }

        /// <summary>Runs a statement for Recordset.Open.</summary>
        internal void Execute(string Statement, List<string> Names, List<object[]> Rows)
        {
            if (_workbook != null) _workbook.Select(Statement, Names, Rows);
            else Odbc.Execute(_odbcConnection, Statement, Names, Rows);
        }

        private List<object[]> tables(string Catalog, string Schema, string Table, string TableType)
        {
            if (_workbook != null)
                return _workbook.SheetNames.Where(n => (TableType ?? "TABLE") == "TABLE").Select(n => new object[] { null, null, n, "TABLE" }).ToList();
            return Odbc.Tables(_odbcConnection, Catalog ?? DefaultDatabase, Schema, Table ?? "%", TableType);
        }
    }
}
