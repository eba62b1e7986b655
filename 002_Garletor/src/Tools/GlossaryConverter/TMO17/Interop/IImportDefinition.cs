/*
 * Handle to one TMO17 import definition, shaped like the export definition but with its own GUID
 * and dispatch IDs, 3 and 4 rather than 5 and 6.
 */
namespace Garletor.Tools.GlossaryConverter.TMO17.Interop
{
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System;
  using System.Reflection;
  using System.Runtime.CompilerServices;


  [Guid("8F0D4414-8C04-49F6-8C6B-5E7BCB5CD1D0")]
  [ComImport]
  [DefaultMember("Name")]
  [TypeIdentifier]
  public interface IImportDefinition
  {
    [DispId(0)]
    string Name { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    [DispId(3)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Delete();

    /// <summary>
    /// Both index arguments default to empty strings, so ProcessImport(MtTaskType.mtScript) sends
    /// two empty BStrs together with the script task value, 2.
    /// </summary>
    [DispId(4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void ProcessImport([In] MtTaskType Value, [In][MarshalAs(UnmanagedType.BStr)] string SourceIndex = "", [In][MarshalAs(UnmanagedType.BStr)] string TargetIndex = "");
  }
}
