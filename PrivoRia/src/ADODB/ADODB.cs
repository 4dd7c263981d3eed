/*
 * Declares COM-imported interfaces for an ADO field and its fields collection, with the runtime
 * supplying every member through COM rather than through managed bodies. Field derives from
 * Field20 and redeclares its Value property with new, and Fields does the same for the indexer it
 * inherits. The TypeIdentifier and Guid attributes let these declarations be matched by GUID to
 * other declarations of the same COM types, and DefaultMember marks Value as the default member.
 */
#pragma warning disable 1591, 1573, 0465, 0436, 1591, 1587
namespace ADODB {
    
    
    /// <summary>Sinks an ADO Field.</summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("{00000569-0000-0010-8000-00AA006D2EA4}", "ADODB.Field_Sink")]
    [System.Runtime.InteropServices.GuidAttribute("00000569-0000-0010-8000-00AA006D2EA4")]
    [System.Reflection.DefaultMemberAttribute("Value")]
    [System.Runtime.InteropServices.ComImport()]
    public interface Field : ADODB.Field20 {
        
        /// <summary>
        /// Dispatch id 0 is the COM default member, which agrees with the DefaultMember attribute
        /// on the interface.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        new object Value {
            // InternalCall leaves the body to the runtime; the return is marshaled as a VARIANT,
            // so the value arrives boxed as object whatever its COM type.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            // The setter passes the value in only, converting the object to a VARIANT before the
            // call.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
    }
    
    /// <summary>ADO sink interface for Field2.0.</summary>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("{0000054C-0000-0010-8000-00AA006D2EA4}", "ADODB._ADOField20Sink")]
    [System.Runtime.InteropServices.GuidAttribute("0000054C-0000-0010-8000-00AA006D2EA4")]
    [System.Reflection.DefaultMemberAttribute("Value")]
    [System.Runtime.InteropServices.ComImport()]
    public interface Field20 : ADODB._ADO {
        
        /// <summary>
        /// Same dispatch id 0 as Field.Value, so both declarations reach the same default member of
        /// the object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        object Value {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            get;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [param: System.Runtime.InteropServices.InAttribute()]
            [param: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)]
            set;
        }
    }
    
    /// <summary>The Fields collection is a collection of Field objects. Field objects correspond to the columns in the recordset's schema and contain information about a single field (column) in a Recordset object.</summary>
    /// <includelast>true</includelast>
    [System.Runtime.InteropServices.TypeIdentifierAttribute("{00000564-0000-0010-8000-00AA006D2EA4}", "ADODB.Fields15_Sink")]
    [System.Runtime.InteropServices.GuidAttribute("00000564-0000-0010-8000-00AA006D2EA4")]
    [System.Runtime.InteropServices.ComImport()]
    public interface Fields : ADODB.Fields20 {
        
        /// <summary>
        /// The index is marshaled as a VARIANT, so either a number or a string can be passed; the
        /// result comes back as a COM interface pointer wrapped as Field.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        new ADODB.Field this[[System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Struct)] object Index] {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [return: System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)]
            get;
        }
    }
}
#pragma warning restore 1591
