/*
 * Lets foreach walk the TMO17 descriptive fields collection by turning the COM enumerator into a
 * managed IEnumerator.
 */
namespace Garletor.Tools.GlossaryConverter.TMO17.Interop
{
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System.Collections;
  using System;
  using System.Reflection;
  using System.Runtime.CompilerServices;


  [Guid("D90DD23B-6936-490B-B0DD-34171C879C96")]
  [ComImport]
  [TypeIdentifier]
  [DefaultMember("Item")]
  public interface IDescriptiveFields : IEnumerable
  {
    /// <summary>
    /// DispId -4 is the standard COM enumerator ID, and the custom marshaler wraps the IEnumVARIANT
    /// it returns, so the new keyword replaces the inherited IEnumerable method.
    /// </summary>
    [DispId(-4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    new IEnumerator GetEnumerator();
  }
}
