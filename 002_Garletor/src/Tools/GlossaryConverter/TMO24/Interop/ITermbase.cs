/*
 * Declares the COM termbase interface for the TMO24 namespace, with the same members and dispatch
 * ids as the TMO22 version but a different interface GUID. A caller reaches entries, definition
 * and import or export definitions through interface-typed getters, then can reorganise or close
 * the termbase. InternalCall marks each member as supplied by the runtime's COM binding rather
 * than by C# code. Changing the GUID, a DispId or the member order breaks the link to the COM
 * type.
 */
namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Methods and properties of Termbase object
    /// </summary>
    [ComImport()]
    [Guid("8687B8F0-4D59-4DFB-919A-CA58CFFBBA34")]
    [TypeIdentifier()]
    public interface ITermbase
    {

        /// <summary>
        /// The Entries collection contains a collection of terms describing one concept.
        /// </summary>
        [DispId(1)]
        Entries Entries
        {
            // MarshalAs Interface returns the COM object's Entries pointer wrapped for managed
            // use.
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(2)]
        TermbaseDefinition Definition
        {
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(8)]
        ImportDefinitions ImportDefinitions
        {
            [DispId(8)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(9)]
        ExportDefinitions ExportDefinitions
        {
            [DispId(9)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [DispId(18)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Reorganise();

        /// <summary>
        /// Uses DispId 25, as in the TMO22 interface, so the same dispatch id reaches Close on
        /// either version.
        /// </summary>
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Close();
    }
}
