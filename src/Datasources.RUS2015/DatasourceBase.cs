/*
 * A base class whose public calls from the host each pass straight to an abstract protected hook
 * that a plug-in implements. It adds a little shared state of its own. AutoCreateFields keeps the
 * hook's fields as a list in DatasourceFields. PrepareForPreview and PrepareForRead both clear
 * FinishedReading before calling the plug-in, so reading starts as unfinished. Plug-ins raise the
 * Log and ProgressInfo events through fireLog and fireProgressInfo, which do nothing when no
 * handler is attached. IsPhoneNumber is a helper plug-ins can call on values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using BravaLor.Datasources.RUS2015.Support;

namespace BravaLor.Datasources.RUS2015
{
    /// <summary>
    /// Base of every data source: the public calls of the host, each handed on to the protected Datasource... method of the plug-in.
    /// </summary>
    public abstract class DatasourceBase
    {
        private static readonly Regex _phoneNumberSeparators = new Regex(@"[\s\-./()]");
        private static readonly Regex _phoneNumber = new Regex(@"^\+?\d{9,15}$");

        public event Action<DatasourceLogLevel, string> Log;
        public event Action<string, int, int> ProgressInfo;

        public bool FinishedReading { get; protected set; }

        public IEnumerable<DatasourceField> DatasourceFields { get; set; }

        public object GetInfo(string JsonDatasourceGetInfoRequest)
        {
            return DatasourceGetInfo(JsonDatasourceGetInfoRequest);
        }

        public string Initialize(string JsonDatasourceSettings, bool FullImport)
        {
            return DatasourceInitialize(JsonDatasourceSettings, FullImport);
        }

        public IEnumerable<DatasourceField> AutoCreateFields()
        {
            // ToList runs the plug-in's enumeration once, so later reads of DatasourceFields do
            // not run a lazy iterator again.
            DatasourceFields = DatasourceAutoCreateFields().ToList();
            return DatasourceFields;
        }

        public int GetTotalRecords()
        {
            return DatasourceGetTotalRecords();
        }

        public void PrepareForPreview(int PreviewSize)
        {
            FinishedReading = false;
            DatasourcePrepareForPreview(PreviewSize);
        }

        public void PrepareForRead()
        {
            FinishedReading = false;
            DatasourcePrepareForRead();
        }

        public IEnumerable<object> ReadNextData(int Portion)
        {
            return DatasourceReadNextData(Portion);
        }

        public void Close()
        {
            DatasourceFinalize();
        }

        protected abstract object DatasourceGetInfo(string JsonDatasourceGetInfoRequest);
        protected abstract string DatasourceInitialize(string JsonDatasourceSettings, bool FullImport);
        protected abstract IEnumerable<DatasourceField> DatasourceAutoCreateFields();
        protected abstract int DatasourceGetTotalRecords();
        protected abstract void DatasourcePrepareForRead();
        protected abstract IEnumerable<object> DatasourceReadNextData(int Portion);
        protected abstract void DatasourceFinalize();

        /// <summary>
        /// By default a preview is prepared exactly like a full read and PreviewSize is ignored; a
        /// plug-in may override this.
        /// </summary>
        protected virtual void DatasourcePrepareForPreview(int PreviewSize)
        {
            DatasourcePrepareForRead();
        }

        protected void fireLog(DatasourceLogLevel Level, string Message)
        {
            Log?.Invoke(Level, Message);
        }

        protected void fireProgressInfo(string Message, int Count, int Total)
        {
            ProgressInfo?.Invoke(Message, Count, Total);
        }

        /// <summary>
        /// A phone number: an optional leading + and 9 to 15 digits, once spaces and - . / ( ) are left out.
        /// </summary>
        protected bool IsPhoneNumber(string Value)
        {
            // For example, "+7 (912) 345-67-89" becomes "+79123456789", which is 11 digits after
            // the plus and matches; "12-34" leaves 4 digits and fails; null gives false without
            // touching the regexes.
            return Value != null && _phoneNumber.IsMatch(_phoneNumberSeparators.Replace(Value, ""));
        }
    }
}
