/*
 * Declares the COM interface of a termbase. Its getters return the entries, the definition, and
 * the import and export definition collections, each as a separate COM interface. Two methods
 * reorganise and close the termbase.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO21.Interop
{
  [Guid("198985A8-DB6D-4366-9314-7701FA401762")]
  [TypeIdentifier]
  [ComImport]
  public interface ITermbase
  {
    [DispId(1)]
    Entries Entries
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    [DispId(2)]
    TermbaseDefinition Definition
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(2)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    [DispId(8)]
    ImportDefinitions ImportDefinitions
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(8)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    [DispId(9)]
    ExportDefinitions ExportDefinitions
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(9)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    /// <summary>
    /// The dispatch IDs are not contiguous. Each DispId must match the one the native type uses, so
    /// they cannot be renumbered.
    /// </summary>
    [DispId(18)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Reorganise();

    [DispId(25)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Close();
  }
}
