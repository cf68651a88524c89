/*
 * Carries a sequence of sheet name strings, which stays null until assigned.
 */
using System.Collections.Generic;

namespace BravaLor.Datasources.ADO.RUS2015.Excel
{
    public class ExcelADOGetInfoResponse
    {
        public IEnumerable<string> Sheets { get; set; }
    }
}
