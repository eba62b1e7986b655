/*
 * Declares the COM interface that names, deletes and runs an import definition. The runtime binds
 * calls to the native object identified by the Guid, and DispId 0 together with DefaultMember
 * makes Name the default member.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO21.Interop
{
  [Guid("91E53329-70EE-402B-884C-E37434B09D34")]
  [DefaultMember("Name")]
  [TypeIdentifier]
  [ComImport]
  public interface IImportDefinition
  {
    [DispId(0)]
    string Name
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(0)]
      [return: MarshalAs(UnmanagedType.BStr)]
      get;
    }

    [DispId(3)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void Delete();

    /// <summary>
    /// Value selects the task type from MtTaskType, and callers may omit both index arguments.
    /// </summary>
    [DispId(4)]
    [MethodImpl(MethodImplOptions.InternalCall)]
    void ProcessImport([In] MtTaskType Value, [In] [MarshalAs(UnmanagedType.BStr)] string SourceIndex = "", [In] [MarshalAs(UnmanagedType.BStr)] string TargetIndex = "");
  }
}
