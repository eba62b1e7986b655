/*
 * Declares the COM interface that names, deletes and runs an import definition. It matches the
 * TMO21 interface member for member, but its different Guid makes the two separate COM interfaces.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
  [Guid("6B82985D-D195-4822-B868-2163C7855AA0")]
  [TypeIdentifier]
  [DefaultMember("Name")]
  [ComImport]
  public interface IImportDefinition
  {
    /// <summary>
    /// The getter has DispId 0, which matches DefaultMember.
    /// </summary>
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

    [MethodImpl(MethodImplOptions.InternalCall)]
    [DispId(4)]
    void ProcessImport([In] MtTaskType Value, [In] [MarshalAs(UnmanagedType.BStr)] string SourceIndex = "", [In] [MarshalAs(UnmanagedType.BStr)] string TargetIndex = "");
  }
}
