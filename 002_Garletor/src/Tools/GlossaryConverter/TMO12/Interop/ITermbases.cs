/*
 * Exposes the TMO12 collection of termbases: items are looked up through the default indexer,
 * created with New or registered from a path with Add. Because it extends IEnumerable, foreach can
 * walk the collection.
 */
namespace Garletor.Tools.GlossaryConverter.TMO12.Interop
{
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System.Collections;
  using System.Runtime.CompilerServices;


  [Guid("C11F5A47-53F7-4F7A-AB63-AAF05DEA763E")]
  [ComImport]
  [TypeIdentifier]
  public interface ITermbases : IEnumerable
  {
    /// <summary>
    /// The index travels as a VARIANT, so both an int and a string reach the COM collection
    /// unchanged, and the collection decides how to match it.
    /// </summary>
    [DispId(0)]
    Termbase this[[In][MarshalAs(UnmanagedType.Struct)] object Index] { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    /// <summary>
    /// Each of the four BStr arguments is marked Optional, so a caller may omit any of them and
    /// leave the default to the COM object.
    /// </summary>
    [DispId(4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    [return: MarshalAs(UnmanagedType.Interface)]
    Termbase New([In][Optional][MarshalAs(UnmanagedType.BStr)] string TermbaseName, [In][Optional][MarshalAs(UnmanagedType.BStr)] string Description, [In][Optional][MarshalAs(UnmanagedType.BStr)] string TermbaseDefinitionFile, [In][Optional][MarshalAs(UnmanagedType.BStr)] string TermbaseDestinationFilePath);

    /// <summary>
    /// Unlike New, all three arguments are required.
    /// </summary>
    [DispId(6)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Add([In][MarshalAs(UnmanagedType.BStr)] string Path, [In][MarshalAs(UnmanagedType.BStr)] string Name, [In][MarshalAs(UnmanagedType.BStr)] string Description);
  }
}
