/*
 * Declares COM interop interfaces and enums through which managed code drives ADO: members are
 * reached by dispatch id, strings cross as BSTRs and object values as VARIANTs. A _Connection
 * takes a connection string, is opened, can return schema data from OpenSchema, and is closed. A
 * _Recordset is opened against a source and connection, walked with MoveNext until EOF or read in
 * bulk with GetRows, and read through Fields, whose Field items expose Name and Value. The
 * interfaces form inheritance chains, and members shared by several levels are declared again on
 * each level with the same DispId.
 */
namespace ADODB
{
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// ComImport with this Guid binds the interface to the COM interface of that identity, and
    /// TypeIdentifier makes it equivalent to other declarations with the same identity, so the Guid
    /// and member layout must stay matched to the COM type.
    /// </summary>
    [DefaultMember("ConnectionString"), TypeIdentifier, Guid("00001515-0000-0010-8000-00AA006D2EA4")]
    [ComImport]
    public interface Connection15 : _ADO
    {
        /// <summary>
        /// DispId 0 makes ConnectionString the default property, in line with DefaultMember.
        /// </summary>
        [DispId(0)]
        string ConnectionString { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)][DispId(0), MethodImpl(MethodImplOptions.InternalCall)] set; }
    }

    /// <summary>
    /// Enum values reach COM as plain integers, so each must equal the library's constant;
    /// adOpenUnspecified (-1) is the CursorType default of _Recordset.Open.
    /// </summary>
    [TypeIdentifier("b691e011-1797-432e-907a-4d8c69339129", "ADODB.CursorTypeEnum"), Guid("0000051B-0000-0010-8000-00AA006D2EA4")]
    public enum CursorTypeEnum
    {
        adOpenDynamic = 2,
        adOpenForwardOnly = 0,
        adOpenKeyset = 1,
        adOpenStatic = 3,
        adOpenUnspecified = -1
    }

    /// <summary>
    /// Description is the default member, so the default value of an error object is its message
    /// text.
    /// </summary>
    [DefaultMember("Description"), TypeIdentifier, Guid("00000500-0000-0010-8000-00AA006D2EA4")]
    [ComImport]
    public interface Error
    {
        [DispId(0)]
        string Description { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [DefaultMember("Value"), TypeIdentifier, Guid("00001569-0000-0010-8000-00AA006D2EA4")]
    [ComImport]
    public interface Field : Field20
    {
        [DispId(0x44c)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall), DispId(0x44c)][return: MarshalAs(UnmanagedType.BStr)] get; }

        /// <summary>
        /// UnmanagedType.Struct marshals the value as a VARIANT, so reads return boxed .NET values,
        /// with DBNull for a database null.
        /// </summary>
        [DispId(0)]
        object Value { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][param: MarshalAs(UnmanagedType.Struct), In] set; }
    }

    [DefaultMember("Value"), TypeIdentifier, Guid("0000154C-0000-0010-8000-00AA006D2EA4")]
    [ComImport]
    public interface Field20 : _ADO
    {
        /// <summary>
        /// Field declares Value again with the same DispId 0, so calls through Field or Field20
        /// reach the same COM member.
        /// </summary>
        [DispId(0)]
        object Value { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][param: MarshalAs(UnmanagedType.Struct), In] set; }
    }

    [TypeIdentifier, Guid("00001564-0000-0010-8000-00AA006D2EA4")]
    [ComImport]
    public interface Fields : Fields20
    {
        [DispId(1)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall), DispId(1)] get; }

        /// <summary>
        /// DispId -4 is the standard COM enumerator id; the custom marshaler turns the returned
        /// IEnumVARIANT into an IEnumerator, which lets foreach walk the fields.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        IEnumerator GetEnumerator();

        /// <summary>
        /// Index is marshaled as a VARIANT, so a field can be looked up either by its ordinal or by
        /// its name.
        /// </summary>
        [DispId(0)]
        Field this[[MarshalAs(UnmanagedType.Struct), In] object Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [TypeIdentifier("b691e011-1797-432e-907a-4d8c69339129", "ADODB.LockTypeEnum"), Guid("0000051D-0000-0010-8000-00AA006D2EA4")]
    public enum LockTypeEnum
    {
        adLockBatchOptimistic = 4,
        adLockOptimistic = 3,
        adLockPessimistic = 2,
        adLockReadOnly = 1,
        /// <summary>
        /// adLockUnspecified (-1) is the LockType default of _Recordset.Open.
        /// </summary>
        adLockUnspecified = -1
    }

    [DefaultMember("Fields"), TypeIdentifier, Guid("0000150E-0000-0010-8000-00AA006D2EA4")]
    [ComImport]
    public interface Recordset15 : _ADO
    {
        /// <summary>
        /// Recordset15, Recordset20, Recordset21 and _Recordset each declare Fields with DispId 0
        /// and DefaultMember "Fields", so a recordset's default value is its field collection
        /// whichever of these interfaces holds it.
        /// </summary>
        [DispId(0)]
        Fields Fields { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [DefaultMember("Fields"), Guid("0000154F-0000-0010-8000-00AA006D2EA4"), TypeIdentifier, ComImport]
    public interface Recordset20 : Recordset15
    {
        [DispId(0)]
        Fields Fields { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [TypeIdentifier, DefaultMember("Fields"), Guid("00001555-0000-0010-8000-00AA006D2EA4")]
    [ComImport]
    public interface Recordset21 : Recordset20
    {
        [DispId(0)]
        Fields Fields { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// These values are the schema ids handed to OpenSchema; they are not ordered by name, so refer
    /// to members by name and never by position.
    /// </summary>
    [TypeIdentifier("b691e011-1797-432e-907a-4d8c69339129", "ADODB.SchemaEnum"), Guid("00000533-0000-0010-8000-00AA006D2EA4")]
    public enum SchemaEnum
    {
        adSchemaActions = 0x29,
        adSchemaAsserts = 0,
        adSchemaCatalogs = 1,
        adSchemaCharacterSets = 2,
        adSchemaCheckConstraints = 5,
        adSchemaCollations = 3,
        adSchemaColumnPrivileges = 13,
        adSchemaColumns = 4,
        adSchemaColumnsDomainUsage = 11,
        adSchemaCommands = 0x2a,
        adSchemaConstraintColumnUsage = 6,
        adSchemaConstraintTableUsage = 7,
        adSchemaCubes = 0x20,
        adSchemaDBInfoKeywords = 30,
        adSchemaDBInfoLiterals = 0x1f,
        adSchemaDimensions = 0x21,
        adSchemaForeignKeys = 0x1b,
        adSchemaFunctions = 40,
        adSchemaHierarchies = 0x22,
        adSchemaIndexes = 12,
        adSchemaKeyColumnUsage = 8,
        adSchemaLevels = 0x23,
        adSchemaMeasures = 0x24,
        adSchemaMembers = 0x26,
        adSchemaPrimaryKeys = 0x1c,
        adSchemaProcedureColumns = 0x1d,
        adSchemaProcedureParameters = 0x1a,
        adSchemaProcedures = 0x10,
        adSchemaProperties = 0x25,
        adSchemaProviderSpecific = -1,
        adSchemaProviderTypes = 0x16,
        adSchemaReferentialConstraints = 9,
        /// <summary>
        /// Both names share the value 9 and pass the same schema id, while converting 9 back to a
        /// name gives only one of them.
        /// </summary>
        adSchemaReferentialContraints = 9,
        adSchemaSchemata = 0x11,
        adSchemaSets = 0x2b,
        adSchemaSQLLanguages = 0x12,
        adSchemaStatistics = 0x13,
        adSchemaTableConstraints = 10,
        adSchemaTables = 20,
        adSchemaTablePrivileges = 14,
        adSchemaTranslations = 0x15,
        adSchemaTrustees = 0x27,
        adSchemaUsagePrivileges = 15,
        adSchemaViewColumnUsage = 0x18,
        adSchemaViews = 0x17,
        adSchemaViewTableUsage = 0x19
    }

    [DefaultMember("ConnectionString"), TypeIdentifier, Guid("00001550-0000-0010-8000-00AA006D2EA4")]
    [ComImport]
    public interface _Connection : Connection15
    {
        [DispId(12)]
        string DefaultDatabase { [MethodImpl(MethodImplOptions.InternalCall), DispId(12)][return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall), DispId(12)][param: MarshalAs(UnmanagedType.BStr), In] set; }

        [DispId(0)]
        string ConnectionString { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)][return: MarshalAs(UnmanagedType.BStr)] get; [param: In, MarshalAs(UnmanagedType.BStr)][DispId(0), MethodImpl(MethodImplOptions.InternalCall)] set; }

        [DispId(5), MethodImpl(MethodImplOptions.InternalCall)]
        void Close();

        /// <summary>
        /// Every parameter has a default, empty strings and Options -1, so Open() with no arguments
        /// relies on the ConnectionString property that was set beforehand.
        /// </summary>
        [DispId(10), MethodImpl(MethodImplOptions.InternalCall)]
        void Open([In, MarshalAs(UnmanagedType.BStr)] string ConnectionString = "", [MarshalAs(UnmanagedType.BStr), In] string UserID = "", [In, MarshalAs(UnmanagedType.BStr)] string Password = "", [In] int Options = -1);

        /// <summary>
        /// Reports the connection state as an integer, with 0 meaning closed.
        /// </summary>
        [DispId(18)]
        int State { [DispId(18), MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// Restrictions and SchemaID are optional VARIANTs; when they are omitted COM receives a
        /// missing argument and the schema rows come back unfiltered.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x13)][return: MarshalAs(UnmanagedType.Interface)]
        Recordset OpenSchema([In] SchemaEnum Schema, [MarshalAs(UnmanagedType.Struct), Optional, In] object Restrictions, [Optional, In, MarshalAs(UnmanagedType.Struct)] object SchemaID);
    }

    [DefaultMember("Fields"), TypeIdentifier, Guid("00001556-0000-0010-8000-00AA006D2EA4")]
    [ComImport]
    public interface _Recordset : Recordset21
    {
        [DispId(0)]
        Fields Fields { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][return: MarshalAs(UnmanagedType.Interface)] get; }

        /// <summary>
        /// EOF becomes true once MoveNext passes the last record, and is true at once on an empty
        /// recordset.
        /// </summary>
        [DispId(0x3ee)]
        bool EOF { [DispId(0x3ee), MethodImpl(MethodImplOptions.InternalCall)] get; }

        /// <summary>
        /// ADO returns -1 here when the provider cannot count the records, for example with a
        /// forward-only cursor.
        /// </summary>
        [DispId(0x3f2)]
        int RecordCount { [DispId(0x3f2), MethodImpl(MethodImplOptions.InternalCall)] get; }

        [DispId(0x3f6), MethodImpl(MethodImplOptions.InternalCall)]
        void Close();

        /// <summary>
        /// Rows defaults to -1, which reads all remaining records; the result is a two-dimensional
        /// array indexed by field and then by row, and the cursor moves past the rows that were
        /// read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3f8)]
        object GetRows([Optional, DefaultParameterValue(-1), In] int Rows, [MarshalAs(UnmanagedType.Struct), In, Optional] object Start, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Fields);

        [DispId(0x3fa), MethodImpl(MethodImplOptions.InternalCall)]
        void MoveNext();

        /// <summary>
        /// Every argument is optional: CursorType and LockType default to their Unspecified value
        /// (-1), and Options to -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(0x3fe)]
        void Open([MarshalAs(UnmanagedType.Struct), In, Optional] object Source, [Optional, MarshalAs(UnmanagedType.Struct), In] object ActiveConnection, [In] CursorTypeEnum CursorType = CursorTypeEnum.adOpenUnspecified, [In] LockTypeEnum LockType = LockTypeEnum.adLockUnspecified, [In] int Options = -1);

        [DispId(0x41e)]
        int State { [DispId(0x41e), MethodImpl(MethodImplOptions.InternalCall)] get; }
    }

}
