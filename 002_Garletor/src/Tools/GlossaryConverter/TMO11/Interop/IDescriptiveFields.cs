/*
 * Declares an enumerable COM collection of descriptive fields whose only declared member is its
 * enumerator, so callers walk it with foreach.
 */
namespace Garletor.Tools.GlossaryConverter.TMO11.Interop
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeIdentifier, Guid("27E8C661-D279-4B24-9810-71AC4234F680"), ComImport, DefaultMember("Item")]
    public interface IDescriptiveFields : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the COM new-enum id. The custom marshaler wraps the server's IEnumVARIANT
        /// as an IEnumerator, and new hides IEnumerable.GetEnumerator with this marshalled version.
        /// </summary>
        [DispId(-4), MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
