/*
 * TMO17 termbase interface with the same members and dispatch IDs as the TMO12 termbase. A
 * different GUID ties it to its own COM type, and its getters return the TMO17 interop types.
 */
namespace Garletor.Tools.GlossaryConverter.TMO17.Interop
{
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System.Runtime.CompilerServices;


  [Guid("EBE98762-9620-46B0-8305-A20CDB0BB433")]
  [ComImport]
  [TypeIdentifier]
  public interface ITermbase
  {
    [DispId(1)]
    Entries Entries { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(2)]
    TermbaseDefinition Definition { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(8)]
    ImportDefinitions ImportDefinitions { [DispId(8), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(9)]
    ExportDefinitions ExportDefinitions { [DispId(9), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(18)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Reorganise();

    /// <summary>
    /// Objects obtained earlier from this termbase, such as entries or definitions, still refer to
    /// the COM object, so they should be released or left unused after closing.
    /// </summary>
    [DispId(25)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Close();
  }
}
