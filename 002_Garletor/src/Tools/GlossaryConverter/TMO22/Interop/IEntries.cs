/*
 * Declares the COM collection of entries. Count gives its size, GetEntryIDs lists the entry IDs,
 * and Item fetches one entry by integer ID.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
  [Guid("83560C91-5CFB-406E-902B-94412552D91F")]
  [DefaultMember("Item")]
  [TypeIdentifier]
  [ComImport]
  public interface IEntries
  {
    [DispId(3)]
    int Count
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(3)]
      get;
    }

    /// <summary>
    /// IEntryIDs returns its IDs as strings, so an ID read from it must be converted to int before
    /// it is passed here.
    /// </summary>
    [DispId(0)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    Entry Item([In] int EntryID);

    [DispId(6)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    EntryIDs GetEntryIDs();
  }
}
