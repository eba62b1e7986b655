/*
 * Describes a TMO12 termbase COM object: getters hand out its entries, definition and import and
 * export definition collections as COM interfaces, and two calls act on the whole termbase. Every
 * member is routed to the COM object through its dispatch ID, so those IDs must keep matching the
 * server.
 */
namespace Garletor.Tools.GlossaryConverter.TMO12.Interop
{
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System.Runtime.CompilerServices;


  [Guid("5396C387-3589-4EA6-9F34-750A270D42BA")]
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

    /// <summary>
    /// Takes no arguments and returns nothing, so any failure can only reach the caller as a COM
    /// exception.
    /// </summary>
    [DispId(18)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Reorganise();

    /// <summary>
    /// Entries and definitions fetched earlier still point into this COM object, so they should not
    /// be used once it is closed.
    /// </summary>
    [DispId(25)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Close();
  }
}
