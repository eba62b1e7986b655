/*
 * Declares the COM interface for an index. It exposes the label, the locale and two field
 * collections as read-only getters, which call into the native object through the runtime's COM
 * wrapper.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO21.Interop
{
  [Guid("4A3BC576-3C63-49BF-ACBE-B5EA97CDC53C")]
  [DefaultMember("Label")]
  [TypeIdentifier]
  [ComImport]
  public interface IIndex
  {
    /// <summary>
    /// DispId 0 together with DefaultMember makes Label the value that late-bound callers get from
    /// the index itself.
    /// </summary>
    [DispId(0)]
    string Label
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(0)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    [DispId(2)]
    string Locale
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(2)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    [DispId(5)]
    DescriptiveFields Fields
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(5)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    [DispId(6)]
    DescriptiveFields TermFields
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(6)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }
  }
}
