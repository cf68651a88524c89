// Stand-in for Microsoft ADO: its OLE DB provider for ODBC (MSDASQL), calling unixODBC (libodbc.so.2) directly.
namespace ADODB
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Runtime.InteropServices;
    using System.Text;

    internal static class Odbc
    {
        private const string Library = "libodbc.so.2";
        private const short SQL_HANDLE_ENV = 1, SQL_HANDLE_DBC = 2, SQL_HANDLE_STMT = 3;
        private const short SQL_SUCCESS = 0, SQL_SUCCESS_WITH_INFO = 1, SQL_NO_DATA = 100, SQL_NTS = -3;
        private const int SQL_ATTR_ODBC_VERSION = 200, SQL_OV_ODBC3 = 3, SQL_ATTR_CURRENT_CATALOG = 109;
        private const long SQL_NULL_DATA = -1;
        private const short SQL_C_WCHAR = -8, SQL_C_SBIGINT = -25, SQL_C_DOUBLE = 8;
        private const short SQL_NUMERIC = 2, SQL_DECIMAL = 3, SQL_INTEGER = 4, SQL_SMALLINT = 5, SQL_FLOAT = 6, SQL_REAL = 7, SQL_DOUBLE = 8, SQL_BIGINT = -5, SQL_TINYINT = -6;

        private static readonly IntPtr _environment = allocateEnvironment();

        [DllImport(Library)] private static extern short SQLAllocHandle(short HandleType, IntPtr InputHandle, out IntPtr OutputHandle);
        [DllImport(Library)] private static extern short SQLFreeHandle(short HandleType, IntPtr Handle);
        [DllImport(Library)] private static extern short SQLSetEnvAttr(IntPtr Environment, int Attribute, IntPtr Value, int StringLength);
        [DllImport(Library, CharSet = CharSet.Unicode)] private static extern short SQLDriverConnectW(IntPtr Connection, IntPtr Window, string InConnectionString, short StringLength, IntPtr OutConnectionString, short BufferLength, out short OutStringLength, ushort DriverCompletion);
        [DllImport(Library)] private static extern short SQLDisconnect(IntPtr Connection);
        [DllImport(Library, CharSet = CharSet.Unicode)] private static extern short SQLGetConnectAttrW(IntPtr Connection, int Attribute, byte[] Value, int BufferLength, out int StringLength);
        [DllImport(Library, CharSet = CharSet.Unicode)] private static extern short SQLSetConnectAttrW(IntPtr Connection, int Attribute, string Value, int StringLength);
        [DllImport(Library, CharSet = CharSet.Unicode)] private static extern short SQLExecDirectW(IntPtr Statement, string StatementText, int TextLength);
        [DllImport(Library, CharSet = CharSet.Unicode)] private static extern short SQLTablesW(IntPtr Statement, string Catalog, short CatalogLength, string Schema, short SchemaLength, string Table, short TableLength, string TableType, short TableTypeLength);
        [DllImport(Library)] private static extern short SQLNumResultCols(IntPtr Statement, out short ColumnCount);
        [DllImport(Library, CharSet = CharSet.Unicode)] private static extern short SQLDescribeColW(IntPtr Statement, ushort Column, StringBuilder Name, short BufferLength, out short NameLength, out short DataType, out IntPtr ColumnSize, out short DecimalDigits, out short Nullable);
        [DllImport(Library)] private static extern short SQLFetch(IntPtr Statement);
        [DllImport(Library)] private static extern short SQLGetData(IntPtr Statement, ushort Column, short TargetType, byte[] Target, IntPtr BufferLength, out IntPtr Indicator);
        [DllImport(Library, CharSet = CharSet.Unicode)] private static extern short SQLGetDiagRecW(short HandleType, IntPtr Handle, short Record, StringBuilder State, out int NativeError, StringBuilder Message, short BufferLength, out short TextLength);

        public static IntPtr Connect(string ConnectionString)
        {
            check(SQLAllocHandle(SQL_HANDLE_DBC, _environment, out IntPtr connection), SQL_HANDLE_ENV, _environment);
            short result = SQLDriverConnectW(connection, IntPtr.Zero, ConnectionString, SQL_NTS, IntPtr.Zero, 0, out short _, 0);
            if (result != SQL_SUCCESS && result != SQL_SUCCESS_WITH_INFO)
            {
                string message = diagnostics(SQL_HANDLE_DBC, connection);
                SQLFreeHandle(SQL_HANDLE_DBC, connection);
                throw new COMException(message);
            }
            return connection;
        }

        public static void Disconnect(IntPtr Connection)
        {
            SQLDisconnect(Connection);
            SQLFreeHandle(SQL_HANDLE_DBC, Connection);
        }

        public static string GetCurrentCatalog(IntPtr Connection)
        {
            var buffer = new byte[1024];
            check(SQLGetConnectAttrW(Connection, SQL_ATTR_CURRENT_CATALOG, buffer, buffer.Length, out int length), SQL_HANDLE_DBC, Connection);
            return length > 0 ? Encoding.Unicode.GetString(buffer, 0, Math.Min(length, buffer.Length - 2)) : null;
        }

        public static void SetCurrentCatalog(IntPtr Connection, string Catalog)
        {
            check(SQLSetConnectAttrW(Connection, SQL_ATTR_CURRENT_CATALOG, Catalog, SQL_NTS), SQL_HANDLE_DBC, Connection);
        }

        /// <summary>Runs a statement and adds its columns' names and its rows.</summary>
        public static void Execute(IntPtr Connection, string Statement, List<string> Names, List<object[]> Rows)
        {
            withStatement(Connection, statement => SQLExecDirectW(statement, Statement, SQL_NTS), Names, Rows);
        }

        /// <summary>SQLTables: TABLE_CAT, TABLE_SCHEM, TABLE_NAME, TABLE_TYPE, REMARKS; a null argument is not restricted.</summary>
        public static List<object[]> Tables(IntPtr Connection, string Catalog, string Schema, string Table, string TableType)
        {
            var rows = new List<object[]>();
            withStatement(Connection, statement => SQLTablesW(statement, Catalog, SQL_NTS, Schema, SQL_NTS, Table, SQL_NTS, TableType, SQL_NTS), new List<string>(), rows);
            return rows;
        }

        private static IntPtr allocateEnvironment()
        {
            check(SQLAllocHandle(SQL_HANDLE_ENV, IntPtr.Zero, out IntPtr environment), SQL_HANDLE_ENV, IntPtr.Zero);
            check(SQLSetEnvAttr(environment, SQL_ATTR_ODBC_VERSION, (IntPtr)SQL_OV_ODBC3, 0), SQL_HANDLE_ENV, environment);
            return environment;
        }

        private static void withStatement(IntPtr Connection, Func<IntPtr, short> Run, List<string> Names, List<object[]> Rows)
        {
            check(SQLAllocHandle(SQL_HANDLE_STMT, Connection, out IntPtr statement), SQL_HANDLE_DBC, Connection);
            try
            {
                check(Run(statement), SQL_HANDLE_STMT, statement);
                check(SQLNumResultCols(statement, out short count), SQL_HANDLE_STMT, statement);
                var types = new short[count];
                var name = new StringBuilder(256);
                for (ushort column = 1; column <= count; column++)
                {
                    check(SQLDescribeColW(statement, column, name, (short)name.Capacity, out short _, out types[column - 1], out IntPtr _, out short _, out short _), SQL_HANDLE_STMT, statement);
                    Names.Add(name.ToString());
                }
                short result;
                while ((result = SQLFetch(statement)) != SQL_NO_DATA)
                {
                    check(result, SQL_HANDLE_STMT, statement);
                    var row = new object[count];
                    for (ushort column = 1; column <= count; column++)
                        row[column - 1] = getValue(statement, column, types[column - 1]);
                    Rows.Add(row);
                }
            }
            finally
            {
                SQLFreeHandle(SQL_HANDLE_STMT, statement);
            }
        }

        private static object getValue(IntPtr Statement, ushort Column, short DataType)
        {
            var buffer = new byte[4096];
            switch (DataType)
            {
                case SQL_TINYINT:
                case SQL_SMALLINT:
                case SQL_INTEGER:
                case SQL_BIGINT:
                    if (getData(Statement, Column, SQL_C_SBIGINT, buffer, out bool _) == SQL_NULL_DATA) return DBNull.Value;
                    long integer = BitConverter.ToInt64(buffer, 0);
                    // TINYINT, SMALLINT and INTEGER all come back as int here and BIGINT as long,
                    // whereas ADO gives a short for SMALLINT.
                    return DataType != SQL_BIGINT && integer == (int)integer ? (object)(int)integer : integer;
                case SQL_REAL:
                case SQL_FLOAT:
                case SQL_DOUBLE:
                    if (getData(Statement, Column, SQL_C_DOUBLE, buffer, out bool _) == SQL_NULL_DATA) return DBNull.Value;
                    // REAL comes back as a double here, whereas ADO gives a single-precision
                    // float.
                    return BitConverter.ToDouble(buffer, 0);
            }
            // Every other type, dates and bits included, is read as text here, whereas ADO gives
            // dates as date values and bits as booleans.
            var text = new StringBuilder();
            bool more = true;
            while (more)
            {
                long length = getData(Statement, Column, SQL_C_WCHAR, buffer, out more);
                if (length == SQL_NULL_DATA) return DBNull.Value;
                text.Append(Encoding.Unicode.GetString(buffer, 0, more ? buffer.Length - 2 : (int)length));
            }
            if (DataType == SQL_DECIMAL || DataType == SQL_NUMERIC)
                return decimal.Parse(text.ToString(), CultureInfo.InvariantCulture);
            return text.ToString();
        }

        /// <summary>One SQLGetData call: the length or SQL_NULL_DATA, and whether more of a long value remains.</summary>
        private static long getData(IntPtr Statement, ushort Column, short TargetType, byte[] Buffer, out bool More)
        {
            short result = SQLGetData(Statement, Column, TargetType, Buffer, (IntPtr)Buffer.Length, out IntPtr indicator);
            check(result, SQL_HANDLE_STMT, Statement);
            More = result == SQL_SUCCESS_WITH_INFO;
            return (long)indicator;
        }

        private static void check(short Result, short HandleType, IntPtr Handle)
        {
            if (Result != SQL_SUCCESS && Result != SQL_SUCCESS_WITH_INFO)
                throw new COMException(diagnostics(HandleType, Handle));
        }

        private static string diagnostics(short HandleType, IntPtr Handle)
        {
            var state = new StringBuilder(6);
            var message = new StringBuilder(1024);
            if (SQLGetDiagRecW(HandleType, Handle, 1, state, out int _, message, (short)message.Capacity, out short _) == SQL_SUCCESS)
                return message.ToString();
            return "ODBC call failed.";
        }
    }
}
