/*
 * Declares the COM interface for an index: a label, a locale and two DescriptiveFields
 * collections, all read-only. It uses the same DispIds as the TMO21 index but a different Guid.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
  [Guid("F73E1BA8-F054-4608-B0B8-3BD6EF52FE5F")]
  [DefaultMember("Label")]
  [TypeIdentifier]
  [ComImport]
  public interface IIndex
  {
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

    /// <summary>
    /// Fields and TermFields share a type but have distinct DispIds, 5 and 6, so they call
    /// different native getters.
    /// </summary>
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
