/*
 * Handle to one TMO17 export definition: Name reads it, Delete removes it, and ProcessExport runs
 * it.
 */
namespace Garletor.Tools.GlossaryConverter.TMO17.Interop
{
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System;
  using System.Reflection;
  using System.Runtime.CompilerServices;


  [Guid("0A95FAC6-6409-4497-BCF1-16BF7BB381C9")]
  [ComImport]
  [TypeIdentifier]
  [DefaultMember("Name")]
  public interface IExportDefinition
  {
    [DispId(0)]
    string Name { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    [DispId(5)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Delete();

    /// <summary>
    /// SourceIndex and TargetIndex default to empty strings, so a caller passing only the task type
    /// sends two empty BStrs to the COM object.
    /// </summary>
    [DispId(6)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void ProcessExport([In] MtTaskType Value, [In][MarshalAs(UnmanagedType.BStr)] string SourceIndex = "", [In][MarshalAs(UnmanagedType.BStr)] string TargetIndex = "");
  }
}
