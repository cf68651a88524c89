using BravaLor.Datasources.ADO.RUS2015;
using Newtonsoft.Json;

namespace BravaLor.Datasources.ADO.RUS2015
{
    public class ADOGetInfoRequest
    {
        public string ConnectionString { get; set; }
    }


}
