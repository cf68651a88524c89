/*
 * Reads one worksheet of an xls or xlsx file through an ADO OLE DB provider and hands out its rows
 * in batches. DatasourceInitialize must run first: it stores the settings, builds the connection
 * string, ACE if registered and otherwise Jet in a 32-bit process for non-xlsx files, forms a
 * SELECT over the sheet, connects, decides whether the first row holds headers and prepares the
 * recordset. The provider is opened with HDR=NO, so a header row comes back as data: the class
 * drops it from the first read, subtracts it from the total and uses its cells as field labels.
 * Listing sheets for DatasourceGetInfo opens its own connection and always disconnects afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BravaLor.Datasources.RUS2015;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.RUS2015.Support;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BravaLor.Datasources.ADO.RUS2015.Excel
{
    /// <summary>
    /// Represents the data source object for Excel. Supports xls and xlsx files.
    /// Extends the ADO data source.
    /// </summary>
    public class ExcelADODatasource : ADODatasourceBase, BravaLor.Datasources.RUS2015.Interface.IDatasource
    {
        /// <summary>
        /// Filled by DatasourceInitialize; the field, count and header logic dereference it, so
        /// they depend on initialization having run first.
        /// </summary>
        private ExcelADOSettings _settings;
        private string _connectionstring;
        /// <summary>
        /// True only while a header row still has to be kept out of the data; the first
        /// DatasourceReadNextData call clears it, so only that one batch is affected.
        /// </summary>
        private bool _skipfirst = false;

        /// <summary>
        /// Gets information about a data source.
        /// </summary>
        /// <param name="JsonDatasourceGetInfoRequest">The information of the data source to fetch as a JSON object.</param>
        /// <returns>Information of a data source as a JSON object.</returns>
        protected override object DatasourceGetInfo(string JsonDatasourceGetInfoRequest)
        {
            fireLog(DatasourceLogLevel.DebugExtended, "Get Excel-sheets information.");
            try
            {
                // Any failure here or while listing sheets, such as a missing file or driver, is
                // rethrown as ReadDataFailedException that carries only the original message.
                var request = JsonConvert.DeserializeObject<ExcelADOGetInfoRequest>(JsonDatasourceGetInfoRequest);
                return getExcelSheets(request);
            }
            catch (Exception ex)
            {
                throw new ReadDataFailedException(string.Format("Failed to contact Datasource: {0}", ex.Message));
            }
        }
        
        /// <summary>
        /// Initialize the datasource.
        /// </summary>
        /// <param name="JsonDatasourceSettings">JSON object containing datasource settings.</param>
        /// <returns>JSON object containing the datasource settings.</returns>
        protected override string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport)
        {
            fireLog(DatasourceLogLevel.DebugExtended, "Initialize Excel ADO datasource.");
            // DeserializeObject yields null for input such as "null", which the check below turns
            // into an ArgumentException.
            _settings = JsonConvert.DeserializeObject<ExcelADOSettings>(JsonDatasourceSettings);
            if (_settings == null)
            {
                throw new ArgumentException("Invalid Excel settings.");
            }
            //Set connection string
            if (!string.IsNullOrEmpty(_settings.File))
            {
                fireLog(DatasourceLogLevel.DebugExtended, string.Format("create ADO ConnectionString for file: \"{0}\"", _settings.File));
                // Throws when the file is missing or no usable driver is found, before
                // SelectCommand is set or any connection is opened.
                _connectionstring = createConnectionString(_settings.File);
            }
            else
            {
                throw new ArgumentException("Missing file property.");
            }
            //Set select command.
            if (!string.IsNullOrEmpty(_settings.Sheet))
            {
                fireLog(DatasourceLogLevel.DebugExtended, string.Format("Build query for Sheet: \"{0}\"", _settings.Sheet));
                // Doubling each closing bracket keeps the name inside the brackets; for example,
                // sheet "Data]1$" gives SELECT * FROM [Data]]1$];.
                SelectCommand = string.Format("SELECT * FROM [{0}];", _settings.Sheet.Replace("]", "]]"));
            }
            else
            {
                throw new ArgumentException("Missing Sheet property.");
            }
            // The connection has to be open before header detection, because detection reads a
            // test row through it.
            Connect(_connectionstring);

            if (!_settings.FirstLineContainsHeaders.HasValue)
            {
                fireLog(DatasourceLogLevel.DebugExtended, "FirstLineContainsHeader not set. Trying to detect if first line contains header.");
                // The detected value is stored in the settings, so the JSON returned below carries
                // it and later checks see a definite value.
                _settings.FirstLineContainsHeaders = detectFirstLineContainsHeaders();
            }
            if (_settings.FirstLineContainsHeaders.GetValueOrDefault() == true)
            {
                _skipfirst = true;
            }
            InitializeRecordset();
            // Returns the settings serialized again, including any header flag filled in by
            // detection.
            return JsonConvert.SerializeObject(_settings);

        }

        /// <summary>
        /// Create an array of all fields defined in the data source.
        /// </summary>
        /// <returns>An enumerable array of fields defined in a data source.</returns>
        protected override IEnumerable<DatasourceField> DatasourceAutoCreateFields()
        {
            return createDatasourceFields();
        }

        /// <summary>
        /// Fetches the total number of records in the data source.
        /// </summary>
        /// <returns>The total number of records.</returns>
        protected override int DatasourceGetTotalRecords()
        {
            if (_settings.FirstLineContainsHeaders.GetValueOrDefault() == true) 
            {
                // HDR=NO makes the provider count the header row as a record, so one is taken off;
                // for example, 11 rows with a header report 10.
                return RecordSetTotalRecords()-1;
            }
            else
            {
                return RecordSetTotalRecords();
            }
        }

        /// <summary>
        /// Called by ADODatasourceBase to implement how to prepare this Datasource for reading.
        /// </summary>
        protected override void DatasourcePrepareForRead()
        {
        }

        /// <summary>
        /// Read and returned the next part of the new datasource records.
        /// </summary>
        /// <param name="Portion">The amount of records it should read each time the process is called.</param>
        /// <returns>An enumerable array of objects.</returns>
        protected override IEnumerable<object> DatasourceReadNextData(int Portion)
        {
            List<Dictionary<string, string>> drs = null;
            if (_skipfirst)
            {
                // The extra argument 1 is passed only on the first read after a header row was
                // found, since _skipfirst is cleared right after.
                drs  = GetNextRecordsetData(Portion,1).ToList();
                _skipfirst = false;
            }
            else
            {
                 drs = GetNextRecordsetData(Portion).ToList();
            }
            // The list of dictionaries is returned as IEnumerable<object> through covariance, one
            // dictionary per record.
            return drs;
        }

        /// <summary>
        /// Dispose and close connection.
        /// </summary>
        protected override void DatasourceFinalize()
        {
            Disconnect();
        }

        /// <summary>
        /// Starts from the fields built by the base class and, when the first row is a header,
        /// reads that row and sets each field's label to the cell whose key equals the field's
        /// Identifier exactly; for example, a cell "A" holding "Name" labels field "A" as "Name".
        /// Fields with no matching key, or an empty sheet, keep their labels.
        /// </summary>
        private IEnumerable<DatasourceField> createDatasourceFields()
        {
            var fields = CreateDatasourceFields();
            if (_settings.FirstLineContainsHeaders.GetValueOrDefault() == true)
            {
                var data = GetTestData(1);
                var firstrow = data.FirstOrDefault();
                if (firstrow != null)
                {
                    var jhead = JObject.FromObject(firstrow);
                    foreach (var fld in fields)
                    {
                        var token = jhead.GetValue(fld.Identifier);
                        if (token != null)
                        {
                            fld.FieldLabel = token.ToString();
                        }
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// Treats the first row as headers only when every cell is non-empty and no cell passes
        /// IsPhoneNumber; a row with any empty cell, an empty sheet or any exception while reading
        /// gives false.
        /// </summary>
        private bool detectFirstLineContainsHeaders()
        {
            try
            {
                var data = GetTestData(1);
                var firstrow = data.FirstOrDefault();
                if (firstrow != null)
                {
                    return (!firstrow.Where(p => string.IsNullOrEmpty(p.Value) || IsPhoneNumber(p.Value)).Any());
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The finally block calls Disconnect whether the sheet listing succeeds or fails, and also
        /// when building the connection string throws before Connect is reached.
        /// </summary>
        private ExcelADOGetInfoResponse getExcelSheets(ExcelADOGetInfoRequest Request)
        {
            try
            {
                fireLog(DatasourceLogLevel.DebugExtended, string.Format("Get Excel sheets from File \"{0}\"", Request.File));
                ExcelADOGetInfoResponse response = new ExcelADOGetInfoResponse();
                fireLog(DatasourceLogLevel.Debug, string.Format("Create ADO ConnectionString for File \"{0}\"", Request.File));
                string connectionstring = createConnectionString(Request.File);
                fireLog(DatasourceLogLevel.Debug, string.Format("Create ADO connection using ConnectionString={0}", connectionstring));
                Connect(connectionstring);
                fireLog(DatasourceLogLevel.Debug, "Catch tables from Excel ADO Datasource, which contain available sheets");
                response.Sheets = GetTableNames();
                return response;
            }
            finally 
            { 
                Disconnect(); 
            }
        }

        /// <summary>
        /// Prefers ACE and falls back to Jet only when ACE is not registered; Jet cannot open
        /// .xlsx, so with only Jet present "book.xlsx" throws and "book.xls" gets a Jet connection
        /// string.
        /// </summary>
        private string createConnectionString(string FilePath)
        {
            if (System.IO.File.Exists(FilePath))
            {
                string connectionstring;
                if (isAceDriverAvailable())
                {
                    connectionstring = getConnectionStringACE(FilePath);
                    fireLog(DatasourceLogLevel.DebugMedium, "ConnectionString using ACE: " + connectionstring);
                }
                else if (isJetDriverAvailable())
                {
                    // EndsWith is case-sensitive here, so only a lowercase ".xlsx" ending takes
                    // this branch.
                    if (FilePath.EndsWith(".xlsx"))
                    {
                        //JET can not be used to read XLSX files! Throw exception
                        throw new InvalidOperationException("Microsoft ACE ODBC drivers are required to view xlsx files. Please install the Microsoft ACE ODBC drivers or convert the file to xls.");
                    }
                    connectionstring = getConnectionStringJET(FilePath);
                }
                else
                {
                    // Reached when neither the ACE probe nor the Jet probe succeeds.
                    throw new InvalidOperationException("Excel ADO driver not available in 64-bit mode. Please install the Microsoft Access Database Engine 2010 Redistributable for 64-bit systems.");
                }
                return connectionstring;
            }
            else
            {
                throw new System.IO.FileNotFoundException(string.Format("File does not exist {0}", FilePath));
            }
        }

        private bool isAceDriverAvailable()
        {
            try
            {
                // OpenSubKey returns null when the key is absent, and any registry exception also
                // counts as the driver being unavailable.
                if (Registry.ClassesRoot.OpenSubKey("DAO.DBEngine.120") != null) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        private bool isJetDriverAvailable()
        {
            try
            {
                // Jet is treated as unavailable in any 64-bit process, whatever the registry
                // holds.
                if (Environment.Is64BitProcess) return false;
                if (Registry.ClassesRoot.OpenSubKey("Microsoft.Jet.OLEDB.4.0") != null) return true;
                return false;
            }
            catch
            {
                return false;
            }
        }

        private string getConnectionStringACE(string ExcelFile)
        {
            // HDR=NO returns the first row as data, which is why header handling lives in this
            // class; IMEX=1 reads columns of mixed types as text.
            return String.Format("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=\"{0}\";Extended Properties=\"Excel 12.0 Xml;HDR=NO;IMEX=1\"", ExcelFile);
        }

        private string getConnectionStringJET(string ExcelFile)
        {
            // Same options as the ACE string, but with the Excel 8.0 format used for .xls files.
            return String.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"{0}\";Extended Properties=\"Excel 8.0;HDR=NO;IMEX=1\"", ExcelFile);
        }
    }
}
