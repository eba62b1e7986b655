/*
 * Gives counted access to TMO17 termbase entries: Count reports their number, Item fetches one by
 * ID, and GetEntryIDs lists the IDs.
 */
namespace Garletor.Tools.GlossaryConverter.TMO17.Interop
{
  using System;
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System.Reflection;
  using System.Runtime.CompilerServices;


  [Guid("E854A911-7369-496C-8AA6-B80B5BCFF8F4")]
  [ComImport]
  [TypeIdentifier]
  [DefaultMember("Item")]
  public interface IEntries
  {
    [DispId(3)]
    int Count { [DispId(3), MethodImpl(MethodImplOptions.InternalCall)] get; }

    /// <summary>
    /// Item takes an int ID with DispId 0, so a late-bound caller can use it as the collection's
    /// default member.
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
