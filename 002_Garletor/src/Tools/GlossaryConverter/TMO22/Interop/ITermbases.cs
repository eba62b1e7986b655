namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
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
    [Guid("D4352A5D-256A-4DEF-9262-4DCB48134F35")]
    [TypeIdentifier()]
    public interface ITermbases : IEnumerable
    {
        /// <summary>
        /// The index is marshalled as a VARIANT, so the caller can pass either a number or a name
        /// and the server decides how to look it up.
        /// </summary>
        [DispId(0)]
        Termbase this[[In()] [MarshalAs(UnmanagedType.Struct)] object Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Every argument is optional and marshalled as a BSTR; omitted ones reach the server as
        /// missing values rather than empty strings.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Termbase New([In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string TermbaseName, [In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string Description, [In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string TermbaseDefinitionFile, [In()] [Optional()] [MarshalAs(UnmanagedType.BStr)] string TermbaseDestinationFilePath);

        /// <summary>
        /// All three strings are required here, unlike New, which can be called with none.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In()] [MarshalAs(UnmanagedType.BStr)] string Path, [In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.BStr)] string Description);
    }
}
