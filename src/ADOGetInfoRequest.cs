/*
 * Request object that carries the connection string for an info query.
 */
namespace BravaLor.Datasources.ADO.RUS2015
{
    public class ADOGetInfoRequest
    {
        public string ConnectionString { get; set; }
    }


}
