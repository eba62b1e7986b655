/*
 * Declares the COM contracts of a later server version as embedded interop types, starting from
 * IApplication. The entry, ID and definition interfaces repeat the TMO11 members and DispIds but
 * carry different GUIDs. Type equivalence therefore treats them as distinct types, and code typed
 * against one set cannot take objects typed by the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.CustomMarshalers;
using Garletor.Tools.GlossaryConverter.Interop;

namespace Garletor.Tools.GlossaryConverter.TMO12.Interop
{
    /// <summary>
    /// LocalRepository at DispId 1 is the only member declared here and returns a
    /// TermbaseRepository object.
    /// </summary>
    [ComImport]
    [Guid("1B6AD00F-31D7-45BB-88E9-EE596BC81A9A")]
    [TypeIdentifier]
    public interface IApplication
    {
        [DispId(1)]
        TermbaseRepository LocalRepository { [MethodImpl(MethodImplOptions.InternalCall)][DispId(1)][return: MarshalAs(UnmanagedType.Interface)]get; }
    }

    /// <summary>
    /// Inherits IEnumerable but redeclares GetEnumerator below so that enumeration goes through the
    /// COM enumerator.
    /// </summary>
    [ComImport]
    [DefaultMember("Item")]
    [Guid("69E3442D-6C33-4276-9EA9-0390F135EF43")]
    [TypeIdentifier]
    public interface IDescriptiveFields : IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard new-enumerator slot. EnumeratorToEnumVariantMarshaler wraps
        /// the returned IEnumVARIANT as an IEnumerator, which lets foreach walk the fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();
    }

    /// <summary>
    /// Same shape as the TMO11 IEntries, down to DispIds 0, 3 and 6, but under its own GUID.
    /// </summary>
    [ComImport]
    [DefaultMember("Item")]
    [Guid("602F4B00-405F-4623-B6AE-F9609C1E2F6E")]
    [TypeIdentifier]
    public interface IEntries
    {
        [DispId(3)]
        int Count { [MethodImpl(MethodImplOptions.InternalCall)][DispId(3)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Entry Item([In] int EntryID);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        EntryIDs GetEntryIDs();
    }


    [ComImport]
    [Guid("836B3244-78A6-4F68-B03D-B0E09687C6ED")]
    [TypeIdentifier]
    public interface IEntryIDs : IEnumerable
    {
        [DispId(0)]
        string this[[In] int Index] { [MethodImpl(MethodImplOptions.InternalCall)][DispId(0)][return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport]
    [DefaultMember("Name")]
    [Guid("DAB3AD12-0525-4FB2-AC5C-18E8C0F52B56")]
    [TypeIdentifier]
    public interface IExportDefinition
    {
        [DispId(0)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall)][DispId(0)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)] [DispId(5)] void Delete();
        /// <summary>
        /// The empty-string defaults are compiled into each call site, so changing them affects
        /// only code rebuilt against this declaration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        void ProcessExport([In] MtTaskType Value, [In][MarshalAs(UnmanagedType.BStr)] string SourceIndex = "", [In][MarshalAs(UnmanagedType.BStr)] string TargetIndex = "");
    }

    /// <summary>
    /// Mirrors the TMO11 IImportDefinition member for member, including DispIds 0, 3 and 4.
    /// </summary>
    [ComImport]
    [DefaultMember("Name")]
    [Guid("BE6798AB-2169-4FF3-AD56-0E269B3E1EA6")]
    [TypeIdentifier]
    public interface IImportDefinition
    {
        [DispId(0)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall)][DispId(0)][return: MarshalAs(UnmanagedType.BStr)] get; }
        [MethodImpl(MethodImplOptions.InternalCall)] [DispId(3)] void Delete();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void ProcessImport([In] MtTaskType Value, [In][MarshalAs(UnmanagedType.BStr)] string SourceIndex = "", [In][MarshalAs(UnmanagedType.BStr)] string TargetIndex = "");
    }
}
