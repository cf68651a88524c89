/*
 * Lets derived datasources read from an ADODB connection. It opens the connection, lists catalogs,
 * tables and views through OpenSchema, and runs the SelectCommand query in a static, read-only
 * recordset. It hands out rows in portions as dictionaries that map field name to string value.
 * Call Connect first and set SelectCommand. Then call InitializeRecordset before
 * RecordSetTotalRecords or GetNextRecordsetData. Every recordset opened through getRecordSet
 * clears the shared row buffer and sets the inherited FinishedReading flag back to false, so
 * CreateDatasourceFields and GetTestData also reset that shared paging state.
 */
using ADODB;
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Support;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace BravaLor.Datasources.ADO.RUS2015
{
    public abstract class ADODatasourceBase : DatasourceBase
    {
        /// <summary>
        /// A column counts as phone numbers when at least this percentage of its sampled values
        /// pass IsPhoneNumber.
        /// </summary>
        private const int constPhoneNumberMinimumPercentage = 10;
        private const string constConnectionNotInitialized = "ADO Connection not initialized.";
        private const string constRecordSetNotInitialized = "ADO Recordset not initialized.";

        /// <summary>
        /// Rows read since the last InitializeRecordset, added up over calls, and reported as
        /// progress against RecordCount.
        /// </summary>
        private int _progressCount = 0;
        /// <summary>
        /// Rows already read from a recordset but not yet returned. readDataFromRecordset fills it
        /// and removes what it returns, and getRecordSet replaces it with an empty list.
        /// </summary>
        private List<Dictionary<string, string>> _jsonCompatibleData;
        private Connection _connection;
        private Recordset _recordset;
        private string _selectCommand;

        protected ADODatasourceBase() : base() { }

        protected Connection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        public Recordset RecordSet
        {
            get { return _recordset; }
            set { _recordset = value; }
        }

        /// <summary>
        /// The setter keeps only the text before the first semicolon, so "select a from t;select b"
        /// becomes "select a from t". It throws ArgumentException unless that part starts with
        /// "select" in any case, and a null value fails inside Split.
        /// </summary>
        protected string SelectCommand { get => _selectCommand; set => _selectCommand = validateSelectCommand(value); }

        /// <summary>
        /// Always builds a new Connection and drops the current recordset. Credentials are passed
        /// only when both UserID and Password are non-empty. DatabaseName is applied after the
        /// connection opens. On any failure an open connection is closed and the exception is
        /// rethrown.
        /// </summary>
        protected void Connect(string ConnectionString, string DatabaseName = null, string UserID = null, string Password = null)
        {
            try
            {
                fireLog(DatasourceLogLevel.Trace, $"Connect to ADO Datasource");
                _connection = new Connection();
                _recordset = null;
                // The connection string is logged only after maskPassword has hidden the password
                // value.
                fireLog(DatasourceLogLevel.Trace, $"Initialize ADO Datasource using ConnectionString={maskPassword(ConnectionString)}");
                if (!String.IsNullOrEmpty(UserID) && !String.IsNullOrEmpty(Password)) _connection.Open(ConnectionString, UserID, Password);
                else _connection.Open(ConnectionString);
                if (!String.IsNullOrEmpty(DatabaseName)) _connection.DefaultDatabase = DatabaseName;
                fireLog(DatasourceLogLevel.Trace, $"Connection initialized.");
            }
            catch
            {
                // ADODB exposes State as an int, hence the cast of the enum.
                if (_connection != null && _connection.State != (int)ObjectStateEnum.adStateClosed)
                    _connection.Close();
                throw;
            }
        }

        /// <summary>
        /// Does nothing when there is no connection or it is already closed. The recordset field is
        /// left as it is.
        /// </summary>
        protected void Disconnect()
        {
            if (_connection != null && _connection.State != (int)ObjectStateEnum.adStateClosed)
                _connection.Close();
        }

        /// <summary>
        /// Throws InvalidOperationException before Connect has been called.
        /// </summary>
        protected string DefaultDatabase()
        {
            if (_connection != null)
                return _connection.DefaultDatabase;
            else
                throw new InvalidOperationException("No Connection");
        }

        /// <summary>
        /// Errors are logged and not thrown. Because values are added only after the schema read
        /// succeeds, a failure returns an empty list.
        /// </summary>
        protected List<string> GetCatalogNames()
        {
            fireLog(DatasourceLogLevel.Debug, $"Get catalog names");
            var result = new List<string>();

            try
            {
                Recordset catalogs = _connection.OpenSchema(SchemaEnum.adSchemaCatalogs);
                result.AddRange(getValuesFromColumnFieldName(catalogs, "CATALOG_NAME"));

                if (result.Count() > 0)
                    fireLog(DatasourceLogLevel.Trace, string.Format("Catalogs found: {0}", result.ToArray()));
                else
                    fireLog(DatasourceLogLevel.Trace, $"No catalogs found.");

                return result;
            }
            catch(Exception ex)
            {
                fireLog(DatasourceLogLevel.Error, $"Unable to retreive catalogs, message={ex.Message}");
            }

            return result;
        }

        protected List<string> GetTableNames()
        {
            fireLog(DatasourceLogLevel.Trace, $"Get table names");
            var result = new List<string>();
            try
            {
                // OLE DB restrictions for the tables schema are catalog, schema, table name and
                // table type. A null means no filter on that position, so only the type is
                // restricted.
                object[] arrType = new object[4] { null, null, null, "TABLE" };
                Recordset tables = _connection.OpenSchema(SchemaEnum.adSchemaTables,arrType);
                result.AddRange(getValuesFromColumnFieldName(tables, "TABLE_NAME"));

                object[] arrView = new object[4] { null, null, null, "VIEW" };
                Recordset views = _connection.OpenSchema(SchemaEnum.adSchemaTables, arrView);
                result.AddRange(getValuesFromColumnFieldName(views, "TABLE_NAME"));

                // Sorting happens only when both schema reads succeed. If the view read fails, the
                // caller gets the table names unsorted.
                result.Sort();
                if (result.Count() > 0)
                    fireLog(DatasourceLogLevel.Trace, string.Format("Tables found: {0}", result.ToArray()));
                else
                    fireLog(DatasourceLogLevel.Trace, $"No tables found.");
            }
            catch (Exception ex)
            {
                fireLog(DatasourceLogLevel.Error, $"Unable to retreive tables, message={ex.Message}");
            }
            return result;
        }

        protected List<string> GetViewNames()
        {
            fireLog(DatasourceLogLevel.Trace, $"Get view names");
            var result = new List<string>();

            try
            {
                Recordset views = _connection.OpenSchema(SchemaEnum.adSchemaViews);
                result.AddRange(getValuesFromColumnFieldName(views, "VIEW_NAME"));

                if (result.Count() > 0)
                    fireLog(DatasourceLogLevel.Trace, string.Format("Views found: {0}", result.ToArray()));
                else
                    fireLog(DatasourceLogLevel.Trace, $"No views found.");

                return result;
            }
            catch (Exception ex)
            {
                fireLog(DatasourceLogLevel.Error, $"Unable to retreive views, message={ex.Message}");
            }

            return result;

        }

        /// <summary>
        /// The sorted list from GetTableNames, which already includes entries of type VIEW, is
        /// followed by the unsorted list from the views schema. Names are not de-duplicated.
        /// </summary>
        protected List<string> GetTableAndViewNames()
        {
            var result = new List<string>();
            result.AddRange(GetTableNames());
            result.AddRange(GetViewNames());
            return result;
        }

        /// <summary>
        /// Must run before RecordSetTotalRecords and GetNextRecordsetData. It resets progress, the
        /// row buffer and FinishedReading, and opens a fresh recordset on SelectCommand.
        /// </summary>
        protected void InitializeRecordset()
        {
            _progressCount = 0;
            _recordset = getRecordSet();
        }

        /// <summary>
        /// Uses the RecordCount of the static cursor opened by InitializeRecordset.
        /// </summary>
        protected int RecordSetTotalRecords()
        {
            if (_recordset != null)
                return _recordset.RecordCount;

            throw new InvalidOperationException(constRecordSetNotInitialized);
        }

        /// <summary>
        /// Counts rows with a separate COUNT query, so it needs only a connection and a valid
        /// SelectCommand, not InitializeRecordset.
        /// </summary>
        protected int RecordSetSelectCount()
        {
            return getRecordSetSelectCount();
        }

        /// <summary>
        /// Opens its own recordset and samples up to 100 rows. It makes one field per column, using
        /// the column name as both identifier and label, and types a field as PhoneNumber when the
        /// heuristic accepts it.
        /// </summary>
        protected IEnumerable<DatasourceField> CreateDatasourceFields()
        {
            var result = new List<DatasourceField>();
            var recordSet = getRecordSet();
            var recordSetData = readDataFromRecordset(recordSet, 100);

            foreach (Field field in recordSet.Fields)
            {
                var type = DatasourceFieldType.Default;
                // Each sampled row holds every field name as a key, because readDataFromRecordset
                // adds all fields, so this lookup finds a value in every row.
                var columnDataForField = recordSetData.Select(d => d[field.Name]).ToList();
                
                if (columnContainsPhoneNumbers(field, columnDataForField))
                    type = DatasourceFieldType.PhoneNumber;

                var dsField = new DatasourceField
                {
                    Identifier = field.Name,
                    FieldLabel = field.Name,
                    FieldType = type
                };
                result.Add(dsField);
            }
            return result;
        }

        /// <summary>
        /// Returns up to Portion rows from a fresh recordset after moving past Skip rows.
        /// </summary>
        protected IEnumerable<Dictionary<string, string>> GetTestData(int Portion, int Skip = 0)
        {
            var recordset = getRecordSet();
            return readDataFromRecordset(recordset, Portion, Skip);
        }

        /// <summary>
        /// Reads from the recordset made by InitializeRecordset, continuing from the current
        /// cursor. Skip moves past rows from that point. Each row keeps only the keys that match
        /// the Identifier of some DatasourceField.
        /// </summary>
        protected IEnumerable<Dictionary<string, string>> GetNextRecordsetData(int Portion, int Skip = 0)
        {
            return readDataFromRecordset(_recordset, Portion, Skip)
                .Select(d => d.Where(k => DatasourceFields.Any(f => f.Identifier == k.Key))  // dynamic mapping
                .ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
        }

        /// <summary>
        /// Checks the column name first, with case-sensitive substring tests. Exclusion words win,
        /// so "phone_id" returns false. Only when neither list matches are the sampled values
        /// scored.
        /// </summary>
        private bool columnContainsPhoneNumbers(Field Column, List<string> ColumnData)
        {
            try
            {
                fireLog(DatasourceLogLevel.Verbose, $"Determine if column {Column} contains phonenumbers");

                if (Column.Name.Contains("id") || Column.Name.Contains("code") || Column.Name.Contains("date") || Column.Name.Contains("datum"))
                {
                    fireLog(DatasourceLogLevel.Verbose, $"Column probably contains an id or code.");
                    return false;
                }

                if (Column.Name.Contains("phone") || Column.Name.Contains("fax") || Column.Name.Contains("mobile") || Column.Name.Contains("telefoon"))
                {
                    fireLog(DatasourceLogLevel.Verbose, $"Column most likely contains phonenumbers.");
                    return true;
                }

                int phoneCount = ColumnData.Select(r => IsPhoneNumber(r)).Count(b => b == true);

                // Example: 3 of 20 values match, so 300/20 gives 15, and 15 ≥ 10 means phone
                // numbers. 1 of 12 gives 8.33, which rounds to 8 and is rejected.
                int percentage = (int)Math.Round(((double)(100 * phoneCount) / ColumnData.Count));
                fireLog(DatasourceLogLevel.Trace, $"Column {Column}: phonenumbers={phoneCount}, lines={ColumnData.Count} is {percentage}%, minimum {constPhoneNumberMinimumPercentage}% .");
                return percentage >= constPhoneNumberMinimumPercentage;

            }
            catch (Exception ex)
            {
                // Any exception during the check is logged and makes the column default to a
                // non-phone type.
                fireLog(DatasourceLogLevel.Error, $"Exception in columnContainsPhoneNumbers() Column=\"{Column.Name}\", message=\"{ex.Message}\"");
                return false;
            }
        }

        /// <summary>
        /// GetRows-style arrays are indexed [field, row], so dimension 1 runs over rows and j picks
        /// the field.
        /// </summary>
        private List<Dictionary<string, string>> getKeyValuesFromRows(Fields Fields, object[,] Rows)
        {
            var result = new List<Dictionary<string, string>>();

            for(int i=0;i<=Rows.GetUpperBound(1);i++)
            {
                var currentRow = new Dictionary<string, string>();

                for (int j = 0; j < Fields.Count; j++)
                    currentRow.Add(Fields[j].Name, Rows[j, i].ToString());

                result.Add(currentRow);
            }
            return result;
        }

        /// <summary>
        /// Returns all values of the first field whose name contains FieldName as a substring. An
        /// empty recordset gives an empty list.
        /// </summary>
        private List<string> getValuesFromColumnFieldName(Recordset Recordset, string FieldName)
        {
            var result = new List<string>();

            if (Recordset.RecordCount != 0)
            {
                // GetRows moves through all remaining rows and returns them as a [field, row]
                // array.
                object[,] recordsetArray = (object[,])Recordset.GetRows();
                for (int i = 0; i < Recordset.Fields.Count; i++)
                {
                    if (Recordset.Fields[i].Name.Contains(FieldName))
                    {
                        for (int j = 0; j <= recordsetArray.GetUpperBound(1); j++)
                        {
                            result.Add(recordsetArray[i, j].ToString());
                        }
                        break;
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// Resets the row buffer and FinishedReading, then opens SelectCommand on the current
        /// connection. Without a connection it throws InvalidOperationException. On an open failure
        /// it logs, closes the recordset if open, and rethrows.
        /// </summary>
        private Recordset getRecordSet()
        {
            _jsonCompatibleData = new List<Dictionary<string, string>>();
            FinishedReading = false;
            if (_connection != null)
            {
                Recordset recordset = new Recordset();
                try
                {
                    // A static cursor makes RecordCount available, which progress reporting and
                    // RecordSetTotalRecords rely on.
                    recordset.Open(SelectCommand, _connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
                    fireLog(DatasourceLogLevel.Trace, $"Recordset initialized. RecordCount={recordset.RecordCount}");
                    return recordset;
                }
                catch (Exception ex)
                {
                    fireLog(DatasourceLogLevel.Fatal, $"Failed to load recordset: {ex.Message}");
                    if (recordset != null && recordset.State != (int)ObjectStateEnum.adStateClosed)
                        recordset.Close();
                    throw;
                }
            }
            else throw new InvalidOperationException();
        }

        private int getRecordSetSelectCount()
        {
            if (_connection != null)
            {
                FinishedReading = false;
                ADODB.Recordset recordset = new ADODB.Recordset();
                try
                {
                    fireLog(DatasourceLogLevel.Trace, $"Use Select Count(*) to count records");
                    // Wraps the query as a subquery, for example "SELECT a FROM t" becomes "SELECT
                    // COUNT(*) FROM (SELECT a FROM t) AS Counter". The single result cell is read
                    // below.
                    recordset.Open($"SELECT COUNT(*) FROM ({SelectCommand}) AS Counter", _connection, CursorTypeEnum.adOpenStatic, LockTypeEnum.adLockReadOnly);
                    int result = Convert.ToInt32(recordset.Fields[0].Value);
                    fireLog(DatasourceLogLevel.Trace, $"Select Count(*) result: {result}");
                    return result;
                }
                catch (Exception ex)
                {
                    fireLog(DatasourceLogLevel.Fatal, $"Failed to load recordset: {ex.Message}");
                    if (recordset != null && recordset.State != (int)ObjectStateEnum.adStateClosed)
                        recordset.Close();
                    throw;
                }
            }
            else throw new InvalidOperationException();
        }

        /// <summary>
        /// Fills the buffer from the current cursor until it holds Portion rows or EOF is reached,
        /// then returns and removes the first rows. With 250 rows and Portion 100, calls return
        /// 100, 100, 50 and then an empty list.
        /// </summary>
        private List<Dictionary<string, string>> readDataFromRecordset(Recordset Recordset, int Portion, int Skip = 0)
        {
            if (Skip > 0)
            {
                skipRecords(Recordset, Skip);
            }

            // An empty recordset, or one already at its end, sets FinishedReading at once, so the
            // loop reads nothing.
            if (Recordset.EOF) FinishedReading = true;

            while (!FinishedReading && _jsonCompatibleData.Count < Portion)
            {
                Dictionary<string, string> item = new Dictionary<string, string>();
                for (int i = 0; i < Recordset.Fields.Count; i++)
                {
                    try
                    {
                        // A value whose read or conversion throws is stored as an empty string, so
                        // every row still has every field name.
                        item.Add(Recordset.Fields[i].Name, Recordset.Fields[i].Value.ToString());
                    }
                    catch
                    {
                        item.Add(Recordset.Fields[i].Name, "");
                    }
                }
                _jsonCompatibleData.Add(item);

                _progressCount++;
                Recordset.MoveNext();
                if (Recordset.EOF) FinishedReading = true;
            }
            fireProgressInfo("Read from recordset", _progressCount, Recordset.RecordCount);
            int recordsInMemory = _jsonCompatibleData.Count();
            int portionToReturn = Portion;
            // Before EOF the loop leaves at least Portion rows buffered. Only a finished read can
            // return fewer than Portion.
            if (FinishedReading && (recordsInMemory < Portion))
            {
                portionToReturn = recordsInMemory;
            }

            List<Dictionary<string, string>> result = _jsonCompatibleData.GetRange(0, portionToReturn);
            _jsonCompatibleData.RemoveRange(0, portionToReturn);

            return result;
        }

        private void skipRecords(Recordset RecordSet, int Skip)
        {
            int i = 0;
            // Stops early at EOF, so a Skip past the end simply leaves the cursor at the end.
            while (!RecordSet.EOF && i < Skip)
            {
                i++;
                RecordSet.MoveNext();
            }
        }

        private string validateSelectCommand(string SelectQuery)
        {
            string[] SelectArray = SelectQuery.Split(';');
            if (SelectArray != null && !string.IsNullOrEmpty(SelectArray[0]) && SelectArray[0].StartsWith("select", true, null))
                return SelectArray[0];
            else
                throw new ArgumentException($"Invalid SQL SELECT command: \"{SelectQuery}\"");
        }

        /// <summary>
        /// Replaces the value after password= or pwd=, in any case and with optional spaces. It
        /// keeps the key as written, so "Password = abc;User ID=u" becomes "Password=*****;User
        /// ID=u".
        /// </summary>
        private static string maskPassword(string ConnectionString)
        {
            if (string.IsNullOrEmpty(ConnectionString))
                return ConnectionString;
            return Regex.Replace(ConnectionString, @"(password|pwd)\s*=\s*[^;]*", "$1=*****", RegexOptions.IgnoreCase);
        }
    }
}
