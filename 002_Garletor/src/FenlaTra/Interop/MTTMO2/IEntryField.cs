/*
 * Declares the COM interface for a single field of an entry: a read-only Name and a Value that can
 * be read and written, each crossing the boundary as a BSTR.
 */
namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5CC-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IEntryField
    {
        /// <summary>
        /// Name has no setter, so through this interface a field can be looked up by its name but
        /// not renamed.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(1)]
        string Name { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(1)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] get; }

        /// <summary>
        /// The getter and setter share dispatch ID 2; assigning Value calls into the native object
        /// with the new string passed in only, so a failure there surfaces at the assignment
        /// itself.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(2)]
        string Value { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(2)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] get; [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(2)][param: global::System.Runtime.InteropServices.In, global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] set; }
    }
}
