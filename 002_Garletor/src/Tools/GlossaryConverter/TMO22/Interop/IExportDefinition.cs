/*
 * Declares the COM interface that names, deletes and runs an export definition. It parallels
 * IImportDefinition but uses its own Guid and its own dispatch IDs for Delete and ProcessExport.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
  [Guid("7F5E5A06-63D4-4F41-856C-8B9F8FFDD4B9")]
  [TypeIdentifier]
  [DefaultMember("Name")]
  [ComImport]
  public interface IExportDefinition
  {
    [DispId(0)]
    string Name
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(0)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    [DispId(5)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Delete();

    /// <summary>
    /// MtTaskType selects the task type, and both index arguments are optional BSTRs.
    /// </summary>
    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(6)]
    void ProcessExport([In] MtTaskType Value, [In] [MarshalAs(UnmanagedType.BStr)] string SourceIndex = "", [In] [MarshalAs(UnmanagedType.BStr)] string TargetIndex = "");
  }
}
