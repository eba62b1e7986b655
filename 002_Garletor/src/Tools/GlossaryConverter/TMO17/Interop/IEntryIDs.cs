/*
 * Enumerable list of TMO17 entry IDs, read by position through a default indexer.
 */
namespace Garletor.Tools.GlossaryConverter.TMO17.Interop
{
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System.Collections;
  using System;
  using System.Runtime.CompilerServices;


  [Guid("76DCD068-3152-4A0B-93BD-1CB86D54E684")]
  [ComImport]
  [TypeIdentifier]
  public interface IEntryIDs : IEnumerable
  {
    /// <summary>
    /// Each ID comes back as a string, while IEntries.Item takes an int.
    /// </summary>
    [DispId(0)]
    string this[[In] int Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
  }
}
