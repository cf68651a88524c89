/*
 * The contract the host codes against. Every member here has a public counterpart with the same
 * signature on DatasourceBase, so a class deriving from it can implement this interface with no
 * extra code.
 */
using System;
using System.Collections.Generic;
using BravaLor.Datasources.RUS2015.Support;

namespace BravaLor.Datasources.RUS2015.Interface
{
    /// <summary>
    /// What the host program calls on a data-source plug-in.
    /// </summary>
    public interface IDatasource
    {
        event Action<DatasourceLogLevel, string> Log;
        event Action<string, int, int> ProgressInfo;

        /// <summary>
        /// The host reads it only to decide when to stop calling ReadNextData.
        /// </summary>
        bool FinishedReading { get; }
        IEnumerable<DatasourceField> DatasourceFields { get; set; }

        object GetInfo(string JsonDatasourceGetInfoRequest);
        string Initialize(string JsonDatasourceSettings, bool FullImport);
        IEnumerable<DatasourceField> AutoCreateFields();
        int GetTotalRecords();
        void PrepareForPreview(int PreviewSize);
        void PrepareForRead();
        IEnumerable<object> ReadNextData(int Portion);
        void Close();
    }
}
