/*
 * Declares a COM interface for an index. It is read-only: two string properties, marshalled as
 * BSTRs, give its label and locale. Two properties return DescriptiveFields collections, one for
 * the index and one for its terms. Each getter calls straight into unmanaged code.
 */
namespace Garletor.FenlaTra.TMO.Interop
{
    using Garletor.FenlaTra.TMO.Interop;
    using System;
    using System.CodeDom.Compiler;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// TypeIdentifier and ComImport let this local declaration stand in for the library's interface
    /// by matching the Guid, so the Guid must stay exactly as it is or the COM object will not cast
    /// to it.
    /// </summary>
    [TypeIdentifier, ComImport, DefaultMember("Label"), Guid("3D6E18A8-8351-4376-92D3-F523E65D24C5")]
    public interface IIndex
    {
        /// <summary>
        /// DispId 0 is the COM default value member and DefaultMember names the same property, so
        /// late-bound reads of the object itself yield Label.
        /// </summary>
        [DispId(0)]
        string Label { [MethodImpl(MethodImplOptions.InternalCall), DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(2)]
        string Locale { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

        [DispId(5)]
        Garletor.FenlaTra.TMO.Interop.DescriptiveFields Fields { [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(6)]
        Garletor.FenlaTra.TMO.Interop.DescriptiveFields TermFields { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
