namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// A collection of information added to an object.
    /// This collection can contain information describing an Index, a Field or a Term.
    /// </summary>
    [ComImport()]
    [Guid("B53E4878-DA92-4C86-A712-FB6F7DF81D3B")]
    [TypeIdentifier()]
    [DefaultMember("Item")]
    public interface IDescriptiveFields : IEnumerable
    {

        /// <summary>
        /// Dispatch ID -4 is the standard COM enumerator slot; the custom marshaler wraps the
        /// returned IEnumVARIANT so foreach works over the fields.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cu" +
            "stomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a" +
            "", MarshalCookie="")]
        new IEnumerator GetEnumerator();
    }
}
