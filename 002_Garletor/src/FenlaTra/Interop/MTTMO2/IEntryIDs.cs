/*
 * Declares an enumerable COM collection of entry IDs, each returned as a string through an int
 * indexer.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5B1-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IEntryIDs : IEnumerable
    {
        /// <summary>
        /// The int index is passed in only, and each ID arrives as a BSTR converted into a managed
        /// string.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(0)]
        string this[[In] int Index] { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(0)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] get; }
    }
}
