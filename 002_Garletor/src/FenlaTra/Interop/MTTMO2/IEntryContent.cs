/*
 * Declares the COM interface for an entry's content: two read-only collections, EntryFields and
 * EntryIndexes, plus a string that can be read and written under dispatch ID 0. Because
 * DefaultMember names Content, late-bound callers that treat the object as a value read or write
 * that string. Managed callers reach each collection and the text through separate property reads,
 * each of which is a call into the native object.
 */
using System;
using System.Runtime.InteropServices;

namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5CA-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Reflection.DefaultMember("Content")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IEntryContent
    {
        /// <summary>
        /// Returns the fields as an EntryFields interface pointer; the property has no setter, so
        /// the collection itself cannot be replaced through it.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1)]
        EntryFields Fields { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(1)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] get; }

        /// <summary>
        /// Has the same form as Fields, but under its own dispatch ID and with the EntryIndexes
        /// type.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(2)]
        EntryIndexes EntryIndexes { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(2)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] get; }

        /// <summary>
        /// Dispatch ID 0 is the COM value member; both accessors marshal the text as a BSTR, and
        /// the setter passes it in only.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(0)]
        string Content { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(0)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] get; [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(0)][param: global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] set; }
    }
}
