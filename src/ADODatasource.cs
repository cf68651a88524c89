/*
 * Reads records from an ADO source through a datasource lifecycle, and separately reports which
 * tables and views a connection string can reach. Initialize turns JSON settings into a select
 * command, then connects and opens the recordset. Field creation, record counting and portioned
 * reads call base helpers, and finalize disconnects. DatasourceGetInfo builds a map from catalog
 * names to their table and view names. Preview is refused with NotSupportedException.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BravaLor.Datasources.RUS2015.Exceptions;
using BravaLor.Datasources.RUS2015.Support;
using System.Linq;

namespace BravaLor.Datasources.ADO.RUS2015
{
    public class ADODatasource : ADODatasourceBase, BravaLor.Datasources.RUS2015.Interface.IDatasource
    {
        /// <summary>
        /// Set by DatasourceInitialize and serialized back as its return value.
        /// </summary>
        ADOSettings _settings;

        protected override object DatasourceGetInfo(string JsonDatasourceGetInfoRequest)
        {
            fireLog(DatasourceLogLevel.StartEndMethod, "Get ADO Schema information.");
            try
            {
                // Any failure in deserializing, connecting or listing is rethrown as
                // DatasourceException. Only the original message is carried over, not the inner
                // exception.
                ADOGetInfoRequest request = JsonConvert.DeserializeObject<ADOGetInfoRequest>(JsonDatasourceGetInfoRequest);

                return GetSchemaInfoFromSource(request);
            }
            catch (Exception ex)
            {
                throw new DatasourceException(String.Format("Failed to contact Datasource: {0}", ex.Message));
            }
        }

        protected override string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport)
        {
            fireLog(DatasourceLogLevel.Start, "Initialize ADO datasource.");
            _settings = JsonConvert.DeserializeObject<ADOSettings>(JsonDatasourceSettings);

            if (_settings == null)
            {
                throw new ArgumentException("Invalid ADO settings.");
            }

            // Only null is rejected here; an empty connection string still reaches Connect.
            if (_settings.ConnectionString == null)
            {
                throw new ArgumentNullException("ConnectionString");
            }

            // Query wins over TableName. When both are set, the query is used and the table name
            // is ignored.
            if (!String.IsNullOrEmpty(_settings.Query))
            {
                SelectCommand = _settings.Query;
            }
            else if (!String.IsNullOrEmpty(_settings.TableName))
            {
                // The table name is joined as given, so "Orders" yields "SELECT * from Orders".
                SelectCommand = "SELECT * from " + _settings.TableName;
            }
            else
            {
                throw new ArgumentException("Missing Query or TableName");
            }

            // SelectCommand is assigned above, before the connection and recordset are set up.
            Connect(_settings.ConnectionString, _settings.DatabaseName, _settings.UserID, _settings.Password);
            InitializeRecordset();

            // Echoes the settings as deserialized, including any properties the input JSON left at
            // their defaults.
            return JsonConvert.SerializeObject(_settings);
        }

        protected override IEnumerable<DatasourceField> DatasourceAutoCreateFields()
        {
            return CreateDatasourceFields();
        }

        protected override int DatasourceGetTotalRecords()
        {
            return RecordSetSelectCount();
        }

        protected override void DatasourcePrepareForPreview(int PreviewSize)
        {
            throw new NotSupportedException("Preview is not supported.");
        }

        protected override void DatasourcePrepareForRead()
        {
            // Nothing to prepare; reads use the recordset opened in DatasourceInitialize.
            return;
        }

        protected override IEnumerable<object> DatasourceReadNextData(int Portion)
        {
            // The second argument is always 0 here; only the portion size varies.
            return GetNextRecordsetData(Portion, 0);
        }

        protected override void DatasourceFinalize()
        {
            Disconnect();
        }

        ADOGetInfoResponse GetSchemaInfoFromSource(ADOGetInfoRequest Request)
        {
            ADOGetInfoResponse response = new ADOGetInfoResponse();
            fireLog(DatasourceLogLevel.StartEndMethod, "ADO GetSchemaInfoFromSource: before Connect");
            // Connects with the connection string alone, unlike initialize, which also passes
            // database name, user ID and password.
            this.Connect(Request.ConnectionString);
            fireLog(DatasourceLogLevel.StartEndMethod, "ADO GetSchemaInfoFromSource: after Connect");

            if (DefaultDatabase() != null)
            {
                response.DefaultDatabase = DefaultDatabase();
                fireLog(DatasourceLogLevel.StartEndMethod, "ADO GetSchemaInfoFromSource: retrieving catalogs");
                List<String> catalogs = this.GetCatalogNames();

                response.Schema = new Dictionary<string, IEnumerable<string>>();
                if (catalogs != null && catalogs.Count() > 0)
                {
                    fireLog(DatasourceLogLevel.StartEndMethod, String.Format("ADO GetSchemaInfoFromSource: {0} catalogs found. Retrieving tables and views of all catalogs", catalogs.Count()));
                    foreach (String catalog in catalogs)
                    {
                        // get tables and view for the catalog
                        fireLog(DatasourceLogLevel.StartEndMethod, String.Format("Request tables and views from catalog: {0}", catalog));
                        try
                        {
                            // Each catalog is listed by switching the connection's default
                            // database, which is not restored afterwards.
                            this.Connection.DefaultDatabase = catalog;

                            List<String> tablesAndViews = this.GetTableAndViewNames();
                            // A failure for one catalog is logged and skipped, so that catalog is
                            // left out of Schema. A repeated catalog name makes Add throw, and the
                            // repeat is dropped the same way.
                            response.Schema.Add(catalog, tablesAndViews);
                        }
                        catch (Exception ex)
                        {
                            fireLog(DatasourceLogLevel.StartEndMethod, String.Format("Error in retrieving tables from catalog: {0}", ex.Message));
                        }
                    }
                    fireLog(DatasourceLogLevel.StartEndMethod, "ADO GetSchemaInfoFromSource: tables and views retrieved");
                }
                else
                {
                    fireLog(DatasourceLogLevel.StartEndMethod, "ADO GetSchemaInfoFromSource: no catalogs found. Retrieving tables and views of the default database");
                    // With a null or empty catalog list, the tables are keyed under the default
                    // database name instead.
                    List<String> tablesAndViews = this.GetTableAndViewNames();
                    response.Schema.Add(DefaultDatabase(), tablesAndViews);
                    fireLog(DatasourceLogLevel.StartEndMethod, "ADO GetSchemaInfoFromSource: tables and views retrieved");
                }
            }
            else
            {
                fireLog(DatasourceLogLevel.Test, "No default database, try catch tables and views.");
                fireLog(DatasourceLogLevel.StartEndMethod, "ADO GetSchemaInfoFromSource: no default database. Retrieving tables and views of the default database");
                List<String> tablesAndViews = this.GetTableAndViewNames();
                response.Schema = new Dictionary<string, IEnumerable<string>>();
                // With no default database, the table list is stored under the fixed key
                // "Default".
                response.Schema.Add("Default", tablesAndViews);
                fireLog(DatasourceLogLevel.StartEndMethod, "ADO GetSchemaInfoFromSource: tables and views retrieved");
            }
            return response;
        }
    }
}
