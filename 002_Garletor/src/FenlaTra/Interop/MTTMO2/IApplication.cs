/*
 * Declares the COM interface for the application object, matched to the native interface by its
 * GUID; managed code uses it only to read the LocalRepository.
 */
namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5A6-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IApplication
    {
        /// <summary>
        /// The getter is a call into the native object under dispatch ID 1, and its result comes
        /// back as a COM interface pointer typed as TermbaseRepository.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1)]
        TermbaseRepository LocalRepository { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(1)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.Interface)] get; }

    }
}
