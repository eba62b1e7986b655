/*
 * Declares the COM interface for one index of an entry: a Term that can be read and written, two
 * field collections, IndexFields and TermFields, and a read-only IndexName. Each member is a
 * property reached through its own dispatch ID, 1, 2, 3 or 5, and each access is a call into the
 * native object.
 */
namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5CE-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IEntryIndex
    {
        /// <summary>
        /// Term is the only writable member here; its setter passes the new text in as a BSTR.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1)]
        string Term { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(1)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] get; [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(1)][param: global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] set; }

        /// <summary>
        /// IndexFields and TermFields have the same EntryFields type, so both are read with the
        /// same indexer and Count, yet they are separate collections under different dispatch IDs.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(2)]
        EntryFields IndexFields { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(2)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] get; }

        [global::System.Runtime.InteropServices.DispId(3)]
        EntryFields TermFields { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(3)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] get; }

        /// <summary>
        /// IndexName has no setter, so the index an item belongs to can be read but not changed
        /// through this interface.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(5)]
        string IndexName { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(5)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] get; }
    }
}
