/*
 * Declares an enumerable COM collection of EntryField objects with a default indexer and a Count.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5CB-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IEntryFields : IEnumerable
    {
        /// <summary>
        /// The key is typed as object and marshaled as a VARIANT, so any value that converts to a
        /// VARIANT can be passed and the native side decides which keys it accepts.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(0)]
        EntryField this[[In][MarshalAs(UnmanagedType.Struct)] object Index] { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(0)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] get; }

        /// <summary>
        /// Count is read-only and is fetched from the native collection on every access.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1)]
        int Count { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(1)] get; }
    }
}
