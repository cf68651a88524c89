/*
 * Response holding the connection's default database and schema object names grouped by key.
 */
using System.Collections.Generic;

namespace BravaLor.Datasources.ADO.RUS2015
{
    public class ADOGetInfoResponse
    {
        public string DefaultDatabase { get; set; }
        public Dictionary<string, IEnumerable<string>> Schema { get; set; }
    }
}
