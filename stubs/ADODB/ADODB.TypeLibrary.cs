// Stand-in for Microsoft ADO (msado15): the parts of its type library that the plug-in uses and
// src/ADODB/ADODB.cs does not hold. The coclass interfaces are created
// as ConnectionClass and RecordsetClass of this folder.
namespace ADODB
{
    using System.Runtime.InteropServices;

    [TypeIdentifier, Guid("00000534-0000-0010-8000-00AA006D2EA4")]
    [ComImport]
    public interface _ADO
    {
    }

    [TypeIdentifier, Guid("0000154D-0000-0010-8000-00AA006D2EA4")]
    [ComImport]
    public interface Fields20 : _ADO
    {
    }

    /// <summary>
    /// Unlike ADO, which also defines adStateConnecting, adStateExecuting and adStateFetching, this
    /// stub holds only the closed and open states.
    /// </summary>
    [TypeIdentifier("b691e011-1797-432e-907a-4d8c69339129", "ADODB.ObjectStateEnum"), Guid("00000531-0000-0010-8000-00AA006D2EA4")]
    public enum ObjectStateEnum
    {
        adStateClosed = 0,
        adStateOpen = 1
    }

    [Guid("00000550-0000-0010-8000-00AA006D2EA4"), CoClass(typeof(ConnectionClass))]
    [ComImport]
    public interface Connection : _Connection
    {
    }

    [Guid("00000535-0000-0010-8000-00AA006D2EA4"), CoClass(typeof(RecordsetClass))]
    [ComImport]
    public interface Recordset : _Recordset
    {
    }
}
