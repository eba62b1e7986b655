/*
 * Declares the COM collection of termbases. The indexer fetches one termbase, New creates one from
 * an optional name, description, definition file and destination path, and Add takes a path, name
 * and description. Enumeration comes from IEnumerable, so callers can use foreach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO21.Interop
{
  [Guid("8FD1BFA9-CBDF-42E9-81C7-1A6065596D54")]
  [TypeIdentifier]
  [ComImport]
  public interface ITermbases : IEnumerable
  {
    /// <summary>
    /// The index is marshalled as a VARIANT, so the runtime type of the argument decides which
    /// variant type the native side receives.
    /// </summary>
    [DispId(0)]
    Termbase this[[In] [MarshalAs(UnmanagedType.Struct)] object Index]
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(0)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }

    [DispId(4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    Termbase New([Optional] [In] [MarshalAs(UnmanagedType.BStr)] string TermbaseName, [Optional] [In] [MarshalAs(UnmanagedType.BStr)] string Description, [Optional] [In] [MarshalAs(UnmanagedType.BStr)] string TermbaseDefinitionFile, [Optional] [In] [MarshalAs(UnmanagedType.BStr)] string TermbaseDestinationFilePath);

    [DispId(6)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Add([In] [MarshalAs(UnmanagedType.BStr)] string Path, [In] [MarshalAs(UnmanagedType.BStr)] string Name, [In] [MarshalAs(UnmanagedType.BStr)] string Description);
  }
}
