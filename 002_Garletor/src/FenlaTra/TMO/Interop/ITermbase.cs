/*
 * Declares the COM interface of one termbase. Four read-only properties return related COM objects
 * as interface pointers: entries, definition, import definitions and export definitions. Two void
 * methods, Reorganise and Close, act on the termbase itself.
 */
namespace Garletor.FenlaTra.TMO.Interop
{
    using Garletor.FenlaTra.TMO.Interop;
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// This is an embedded interop type matched by its Guid, so the Guid and the member signatures
    /// must match the registered interface for the binding to work.
    /// </summary>
    [TypeIdentifier, Guid("D475F5B2-F9C2-49D5-B237-708508551E04"), ComImport]
    public interface ITermbase
    {
                [DispId(1)]
        Entries Entries { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

                [DispId(2)]
        TermbaseDefinition Definition { [MethodImpl(MethodImplOptions.InternalCall), DispId(2)] [return: MarshalAs(UnmanagedType.Interface)] get; }

                [DispId(8)]
        ImportDefinitions ImportDefinitions { [MethodImpl(MethodImplOptions.InternalCall), DispId(8)] [return: MarshalAs(UnmanagedType.Interface)] get; }

                [DispId(9)]
        ExportDefinitions ExportDefinitions { [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

                /// <summary>
                /// The dispatch ids are fixed by the COM server. These void calls give no return
                /// value, so a failing HRESULT from the server reaches the caller as an exception.
                /// </summary>
                [MethodImpl(MethodImplOptions.InternalCall), DispId(0x12)]
        void Reorganise();
                [MethodImpl(MethodImplOptions.InternalCall), DispId(0x19)]
        void Close();
    }
}
