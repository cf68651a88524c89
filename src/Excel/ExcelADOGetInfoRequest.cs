/*
 * Holds a single settable File string, the only input of an information request.
 */
namespace BravaLor.Datasources.ADO.RUS2015.Excel
{
    public class ExcelADOGetInfoRequest
    {
        public string File { get; set; }
    }
}
