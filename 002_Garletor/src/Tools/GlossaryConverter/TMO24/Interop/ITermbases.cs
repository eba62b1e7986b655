namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Collection of all termbases defined in the system. When one Termbase is added, changed or
    /// deleted in the Termbase Management System, this information is passed in the TermbaseChanged event.
    /// </summary>
    [ComImport()]
    [Guid("1E3F4868-342D-4171-8DEB-546044A9BC0E")]
    [TypeIdentifier()]
    public interface ITermbases : IEnumerable
    {

        /// <summary>
        /// The VARIANT index lets the caller pass either a position or a name; which one is valid
        /// is decided by the server.
        /// </summary>
        [DispId(0)]
        Termbase this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// All four arguments are optional BSTRs, so New can be called with any subset of them.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Termbase New([In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string TermbaseName, [In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string Description, [In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string TermbaseDefinitionFile, [In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string TermbaseDestinationFilePath);

        /// <summary>
        /// Unlike New, Add requires all three strings.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In()] [MarshalAs(UnmanagedType.BStr)] string Path, [In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.BStr)] string Description);
    }
}
