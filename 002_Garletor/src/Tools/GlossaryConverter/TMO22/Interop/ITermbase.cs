/*
 * Declares the COM termbase interface through which .NET code reads a termbase's entries,
 * definition, and import and export definitions, and asks the COM object to reorganise or close
 * it. ComImport with Guid and TypeIdentifier lets the runtime match this interface to the COM type
 * by its GUID. Calls go through COM interop, so member order and each DispId must stay as the COM
 * type defines them.
 */
namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Methods and properties of Termbase object
    /// </summary>
    [ComImport()]
    [Guid("09F8B04F-D0EE-4C79-B644-97031E0E1AD2")]
    [TypeIdentifier()]
    public interface ITermbase
    {
        
        [DispId(1)]
        Entries Entries
        {
            // The getter carries the same DispId as its property, and its result comes back as a
            // COM interface wrapper.
            [DispId(1)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [DispId(2)]
        TermbaseDefinition Definition
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [DispId(8)]
        ImportDefinitions ImportDefinitions
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(8)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [DispId(9)]
        ExportDefinitions ExportDefinitions
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(9)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Takes no arguments and returns nothing, so any COM failure shows up only as an
        /// exception.
        /// </summary>
        [DispId(18)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Reorganise();
        
        [DispId(25)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Close();
    }
}
