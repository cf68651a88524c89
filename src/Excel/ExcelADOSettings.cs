/*
 * Groups the file, sheet and header-row options for reading one sheet.
 */
namespace BravaLor.Datasources.ADO.RUS2015.Excel
{
    public class ExcelADOSettings
    {
        public string File { get; set; }
        public string Sheet { get; set; }
        /// <summary>
        /// Nullable, so null means no header choice was given.
        /// </summary>
        public bool? FirstLineContainsHeaders { get; set; }
    }
}
