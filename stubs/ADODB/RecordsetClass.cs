// Stand-in for Microsoft ADO: the Recordset object, a static read-only cursor over the whole result.
namespace ADODB
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public class RecordsetClass : Recordset
    {
        internal readonly List<string> Names = new List<string>();
        internal readonly List<object[]> Rows = new List<object[]>();
        private int _position;

        public Fields Fields => new RecordsetFields(this);

        public bool EOF => _position >= Rows.Count;

        /// <summary>
        /// This is always the full row count here, whereas ADO gives -1 where the cursor or
        /// provider cannot tell, as with forward-only cursors.
        /// </summary>
        public int RecordCount => Rows.Count;

        public int State { get; private set; }

        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified, LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, int Options = -1)
        {
            ((ConnectionClass)ActiveConnection).Execute((string)Source, Names, Rows);
            Open();
        }

        internal void Open()
        {
            _position = 0;
            State = (int)ObjectStateEnum.adStateOpen;
        }

        public void Close()
        {
            State = (int)ObjectStateEnum.adStateClosed;
        }

        public void MoveNext()
        {
            // There is no EOF check here, whereas ADO raises an error when moving past the end.
            _position++;
        }

        /// <summary>The rows from the current one on, as [field, row]; the recordset is then at EOF.</summary>
        public object GetRows(int Rows = -1, object Start = null, object Fields = null)
        {
            // The Start and Fields arguments are ignored here, unlike in ADO.
            var rows = this.Rows.Skip(_position).Take(Rows < 0 ? int.MaxValue : Rows).ToList();
            var result = new object[Names.Count, rows.Count];
            for (int row = 0; row < rows.Count; row++)
                for (int field = 0; field < Names.Count; field++)
                    result[field, row] = rows[row][field];
            _position += rows.Count;
            return result;
        }

        private class RecordsetFields : Fields
        {
            private readonly RecordsetClass _recordset;

            public RecordsetFields(RecordsetClass Recordset) { _recordset = Recordset; }

            public int Count => _recordset.Names.Count;

            public Field this[object Index]
            {
                get { return new RecordsetField(_recordset, Index is string name ? _recordset.Names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)) : Convert.ToInt32(Index)); }
            }

            public IEnumerator GetEnumerator()
            {
                return Enumerable.Range(0, Count).Select(i => this[i]).GetEnumerator();
            }
        }

        private class RecordsetField : Field
        {
            private readonly RecordsetClass _recordset;
            private readonly int _index;

            public RecordsetField(RecordsetClass Recordset, int Index) { _recordset = Recordset; _index = Index; }

            public string Name => _recordset.Names[_index];

            public object Value
            {
                get { return _recordset.Rows[_recordset._position][_index]; }
                set { throw new NotSupportedException("The recordset is read-only."); }
            }
        }
    }
}
