namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// A collection of entry IDs. It allows for iteration of entry IDs.
    /// </summary>
    [ComImport()]
    [Guid("088DC42F-FD87-4127-94E2-854BF41E726D")]
    [TypeIdentifier()]
    public interface IEntryIDs : IEnumerable
    {

        /// <summary>
        /// The indexer returns IDs as strings although Item in IEntries takes an int, so each ID
        /// must be parsed before an entry lookup.
        /// </summary>
        [DispId(0)]
        string this[[In()] int Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
