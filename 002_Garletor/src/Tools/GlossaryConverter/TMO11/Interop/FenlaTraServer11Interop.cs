/*
 * Declares the COM contracts of a terminology server as embedded interop types, so the program
 * calls the server's dispatch members without a separate interop assembly. ITermbases hands out
 * Termbase objects and can create or register them. ITermbase exposes entries, definition, import
 * and export definitions, and Reorganise and Close. IEntries yields EntryIDs and single Entry
 * objects. Each call reaches the COM object through its DispId, so those numbers must match the
 * server's type library whatever the declaration order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO11.Interop
{
    /// <summary>
    /// TypeIdentifier ties this enum to the server's type by scope GUID and name string, which is
    /// how it is matched as equivalent to the same embedded enum elsewhere. Changing either string
    /// breaks that match.
    /// </summary>
    [Guid("2F6556A1-36A5-4657-A348-ADB399653553")]
    [TypeIdentifier("7B06127D-6D41-4E20-8AB5-229BFD0E0EB6", "Garletor.Tools.GlossaryConverter.TMO11.Interop.MtTaskType")]
    public enum MtTaskType
    {
        /// <summary>
        /// The values travel to the server as numbers: mtWizard is 1 and mtScript follows as 2.
        /// Inserting a member here would change what ProcessImport and ProcessExport send.
        /// </summary>
        mtWizard = 1,
        mtScript,
    }

    [Guid("5B31125D-8E1B-4670-BD3A-9E3E8FD16399")]
    [TypeIdentifier("7B06127D-6D41-4E20-8AB5-229BFD0E0EB6", "Garletor.Tools.GlossaryConverter.TMO11.Interop.MtUserType")]
    public enum MtUserType
    {
        /// <summary>
        /// Numbering starts at 0, so mtUser is 1 and mtSuper is 2.
        /// </summary>
        mtNotAuthorized,
        mtUser,
        mtSuper,
    }

    /// <summary>
    /// DefaultMember Item together with DispId 0 makes Item the default member for late-bound
    /// callers.
    /// </summary>
    [ComImport]
    [DefaultMember("Item")]
    [Guid("92DEAEF6-82F3-44C4-9CC4-966FBFDEFD89")]
    [TypeIdentifier]
    public interface IEntries
    {
        [DispId(3)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall)][DispId(3)] get; }
        /// <summary>
        /// InternalCall means there is no managed body; the runtime forwards the call to the COM
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Entry Item([In] int EntryID);

        /// <summary>
        /// The IEntryIDs indexer below returns IDs as strings, while Item here takes an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        EntryIDs GetEntryIDs();
    }

    [ComImport]
    [Guid("7F79B4A5-0EAF-4869-BF2B-68D1870EFE86")]
    [TypeIdentifier]
    public interface IEntryIDs : IEnumerable
    {
        /// <summary>
        /// The int index is passed in and the returned BSTR is marshalled to a managed string.
        /// </summary>
        [DispId(0)]
        string this[[In] int Index] { [MethodImpl(MethodImplOptions.InternalCall)][DispId(0)][return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport]
    [DefaultMember("Name")]
    [Guid("B76F979F-816C-46FC-9741-14B037C38CC8")]
    [TypeIdentifier]
    public interface IExportDefinition
    {
        [DispId(0)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall)][DispId(0)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)] [DispId(5)] void Delete();
        /// <summary>
        /// SourceIndex and TargetIndex default to empty strings, so a call that gives only the task
        /// type sends two empty BSTRs.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)] 
        [DispId(6)] 
        void ProcessExport([In] MtTaskType Value, [In][MarshalAs(UnmanagedType.BStr)] string SourceIndex = "", [In][MarshalAs(UnmanagedType.BStr)] string TargetIndex = "");
    }

    [ComImport]
    [DefaultMember("Name")]
    [Guid("BA1E1BAF-DCE0-4DBB-ADC2-54A4AF7B192B")]
    [TypeIdentifier]
    public interface IImportDefinition
    {
        [DispId(0)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall)][DispId(0)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)] [DispId(3)] void Delete();
        /// <summary>
        /// Takes the same optional index pair as ProcessExport, but at DispId 4 rather than 6.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void ProcessImport([In] MtTaskType Value, [In][MarshalAs(UnmanagedType.BStr)] string SourceIndex = "", [In][MarshalAs(UnmanagedType.BStr)] string TargetIndex = "");
    }

    /// <summary>
    /// Label is the default member through DispId 0. Fields and TermFields are separate properties,
    /// each returning its own DescriptiveFields collection.
    /// </summary>
    [ComImport]
    [DefaultMember("Label")]
    [Guid("AA516013-B77E-4D4E-BC0C-B0CB803A601C")]
    [TypeIdentifier]
    public interface IIndex
    {
        [DispId(0)]
        string Label { [MethodImpl(MethodImplOptions.InternalCall)][DispId(0)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(2)]
        string Locale { [MethodImpl(MethodImplOptions.InternalCall)][DispId(2)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [DispId(5)]
        DescriptiveFields Fields { [MethodImpl(MethodImplOptions.InternalCall)][DispId(5)][return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(6)]
        DescriptiveFields TermFields { [MethodImpl(MethodImplOptions.InternalCall)][DispId(6)][return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    [ComImport]
    [Guid("C7B723EE-0599-4DCC-98C8-13F87D8BD01A")]
    [TypeIdentifier]
    public interface ITermbase
    {
        [DispId(1)]
        Entries Entries { [MethodImpl(MethodImplOptions.InternalCall)][DispId(1)][return: MarshalAs(UnmanagedType.Interface)]get; }
        [DispId(2)]
        TermbaseDefinition Definition { [MethodImpl(MethodImplOptions.InternalCall)][DispId(2)][return: MarshalAs(UnmanagedType.Interface)]get; }
        [DispId(8)]
        ImportDefinitions ImportDefinitions { [MethodImpl(MethodImplOptions.InternalCall)][DispId(8)][return: MarshalAs(UnmanagedType.Interface)]get; }
        [DispId(9)]
        ExportDefinitions ExportDefinitions { [MethodImpl(MethodImplOptions.InternalCall)][DispId(9)][return: MarshalAs(UnmanagedType.Interface)]get; }
        [MethodImpl(MethodImplOptions.InternalCall)] [DispId(18)] void Reorganise();
        [MethodImpl(MethodImplOptions.InternalCall)] [DispId(25)] void Close();
    }
        

    [ComImport]
    [Guid("1B0AEF26-1A3B-49CB-A6B9-8D678C93321A")]
    [TypeIdentifier]
    public interface ITermbases : IEnumerable
    {
        /// <summary>
        /// UnmanagedType.Struct marshals the object index as a VARIANT, so the key may be any value
        /// a VARIANT can carry.
        /// </summary>
        [DispId(0)]
        Termbase this[[In][MarshalAs(UnmanagedType.Struct)] object Index] { [MethodImpl(MethodImplOptions.InternalCall)][DispId(0)][return: MarshalAs(UnmanagedType.Interface)]get; }

        /// <summary>
        /// All four arguments are marked Optional, so callers may omit any of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Termbase New(
            [In][Optional][MarshalAs(UnmanagedType.BStr)] string TermbaseName,
            [In][Optional][MarshalAs(UnmanagedType.BStr)] string Description,
            [In][Optional][MarshalAs(UnmanagedType.BStr)] string TermbaseDefinitionFile,
            [In][Optional][MarshalAs(UnmanagedType.BStr)] string TermbaseDestinationFilePath);

        /// <summary>
        /// Unlike New, Add takes all three strings as required arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)] [DispId(6)] void Add([In][MarshalAs(UnmanagedType.BStr)] string Path, [In][MarshalAs(UnmanagedType.BStr)] string Name, [In][MarshalAs(UnmanagedType.BStr)] string Description);
    }
}
