/*
 * Declares a COM field collection whose only member is enumeration, so callers reach its items
 * with foreach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
  [Guid("3CC098B6-6800-4FEB-8B1F-AFF63EDA358B")]
  [DefaultMember("Item")]
  [TypeIdentifier]
  [ComImport]
  public interface IDescriptiveFields : IEnumerable
  {
    /// <summary>
    /// DispId -4 is the standard new-enumerator ID. The custom marshaler turns the native
    /// IEnumVARIANT into a .NET IEnumerator.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(-4)]
    [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
    IEnumerator GetEnumerator();
  }
}
