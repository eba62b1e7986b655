/*
 * Declares a COM collection of descriptive fields whose only member makes it walkable with foreach
 * from managed code.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5B4-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Reflection.DefaultMember("Item")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IDescriptiveFields : IEnumerable
    {
        /// <summary>
        /// Dispatch ID -4 is the standard COM new-enum member; the custom marshaler wraps the
        /// native IEnumVARIANT in a managed IEnumerator, and the new modifier replaces the
        /// GetEnumerator inherited from IEnumerable so this marshaling applies.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(-4)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.CustomMarshaler, MarshalCookie = "", MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", MarshalTypeRef = null)]
        new IEnumerator GetEnumerator();
    }
}
