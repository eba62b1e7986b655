/*
 * Declares the COM list of entry IDs, read as strings by integer index or enumerated through
 * IEnumerable. DispId 0 makes the indexer the default member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
  [Guid("A2543688-DEB8-4F53-A153-A3E073E8246C")]
  [TypeIdentifier]
  [ComImport]
  public interface IEntryIDs : IEnumerable
  {
    [DispId(0)]
    string this[[In] int Index]
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(0)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }
  }
}
