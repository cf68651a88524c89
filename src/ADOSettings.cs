/*
 * Settings for an ADO datasource: connection, credentials, target database, query and table name.
 */
namespace BravaLor.Datasources.ADO.RUS2015
{
    public class ADOSettings
    {
        public string ConnectionString { get; set; }
        public string DatabaseName { get; set; }
        public string UserID { get; set; }
        public string Password { get; set; }
        public string Query { get; set; }
        public string TableName { get; set; }
    }
}
