namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Collection of all Entries recorded in the Termbase. Entries are distinguished by a unique ID.
    /// </summary>
    [ComImport()]
    [Guid("AA7CF8D7-F582-435D-9127-220EA8AED048")]
    [TypeIdentifier()]
    [DefaultMember("Item")]
    public interface IEntries
    {

        /// <summary>
        /// Number of Entries in the collection.
        /// </summary>
        [DispId(3)]
        int Count
        {
            // Count comes from the server on every read, so cache it before a loop rather than
            // query it each pass.
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Returns a single entry, given its entry ID.
        /// Entries are stored in a particular termbase and are uniquely identified by an ID.
        /// </summary>
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Entry Item([In()] int EntryID);

        /// <summary>
        /// Get the Entry IDs as a collection of IDs
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        EntryIDs GetEntryIDs();
    }
}
