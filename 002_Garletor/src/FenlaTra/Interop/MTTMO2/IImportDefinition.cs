/*
 * Declares the COM interface for a stored import definition: its Name is the default value member,
 * Delete removes it, and ProcessImport runs it for a given MtTaskType.
 */
namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5BF-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Reflection.DefaultMember("Name")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IImportDefinition
    {
        [global::System.Runtime.InteropServices.DispId(0)]
        string Name { [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(0)][return: global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] get; }

        /// <summary>
        /// Delete takes no arguments and returns nothing, so a failing result from the native side
        /// reaches managed callers as an exception from this call.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(3)]
        void Delete();

        /// <summary>
        /// Value is passed in only; SourceIndex and TargetIndex are optional BSTR arguments, so
        /// callers may leave them out and the defaults declared here are sent instead.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(4)]
        void ProcessImport([global::System.Runtime.InteropServices.In] MtTaskType Value, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr), global::System.Runtime.InteropServices.In] string SourceIndex = "", [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr), global::System.Runtime.InteropServices.In] string TargetIndex = "");
    }
}
