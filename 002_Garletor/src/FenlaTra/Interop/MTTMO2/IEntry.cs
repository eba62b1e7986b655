/*
 * Declares the COM interface for one entry, exposing only its EntryContent through a read-only
 * property.
 */
namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5B2-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IEntry
    {
        /// <summary>
        /// Each read is a call into the native object, so callers that use the content several
        /// times can keep the returned reference.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(2)]
        EntryContent Content { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(2)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] get; }
    }
}
