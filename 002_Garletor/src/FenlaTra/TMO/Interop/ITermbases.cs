/*
 * Declares the COM collection of termbases. It can be walked through IEnumerable and indexed to
 * fetch one termbase. New creates a termbase from optional name, description, definition file and
 * destination path strings. Add registers one from a path, name and description.
 */
namespace Garletor.FenlaTra.TMO.Interop
{
    using Garletor.FenlaTra.TMO.Interop;
    using System;
    using System.Collections;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [Guid("19D9CF32-70A8-4144-8917-A9364D029D98"), ComImport, TypeIdentifier]
    public interface ITermbases : IEnumerable
    {
                /// <summary>
                /// The index goes across as a VARIANT, so a number or a string can be passed; which
                /// keys are accepted is up to the server.
                /// </summary>
                [DispId(0)]
        Termbase this[[In, MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

                /// <summary>
                /// All four arguments carry Optional and travel as BSTRs; the created termbase
                /// comes back as an interface pointer.
                /// </summary>
                [DispId(4), MethodImpl(MethodImplOptions.InternalCall)]
                [return: MarshalAs(UnmanagedType.Interface)]
        Termbase New([Optional, MarshalAs(UnmanagedType.BStr), In] string TermbaseName, [Optional, In, MarshalAs(UnmanagedType.BStr)] string Description, [In, Optional, MarshalAs(UnmanagedType.BStr)] string TermbaseDefinitionFile, [Optional, MarshalAs(UnmanagedType.BStr), In] string TermbaseDestinationFilePath);
                /// <summary>
                /// Unlike New, Add has no Optional markers, so path, name and description must all
                /// be supplied.
                /// </summary>
                [DispId(6), MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In, MarshalAs(UnmanagedType.BStr)] string Path, [MarshalAs(UnmanagedType.BStr), In] string Name, [In, MarshalAs(UnmanagedType.BStr)] string Description);
    }
}
