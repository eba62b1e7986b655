/*
 * Declares a COM interface with one read-only text property, Label, for a descriptive field.
 */
namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5B5-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IDescriptiveField
    {
        /// <summary>
        /// The label crosses the boundary as a BSTR and arrives as a managed string; dispatch ID 2
        /// is what late-bound callers use.
        /// </summary>
        [global::System.Runtime.InteropServices.DispId(2)]
        string Label { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(2)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] get; }
    }
}
