/*
 * Declares the COM interface over a set of entries: callers read Count, fetch a single Entry
 * through Item, or obtain the IDs as a separate EntryIDs collection.
 */
using System.Runtime.InteropServices;

namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5B0-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Reflection.DefaultMember("Item")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IEntries
    {
        [global::System.Runtime.InteropServices.DispId(3)]
        int Count { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(3)] get; }

        /// <summary>
        /// Dispatch ID 0 makes Item the default member for late-bound callers; its int argument,
        /// named EntryID, is passed in only, and the Entry comes back as an interface pointer.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(0)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        Entry Item([global::System.Runtime.InteropServices.In] int EntryID);

        /// <summary>
        /// Each call asks the native side for a fresh EntryIDs object rather than reading a stored
        /// field.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(6)]
        [return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)]
        EntryIDs GetEntryIDs();
    }
}
