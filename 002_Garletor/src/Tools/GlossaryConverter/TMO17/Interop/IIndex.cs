/*
 * TMO17 copy of the index interface with the same members and dispatch IDs as the TMO12 one. It
 * has its own GUID, so the runtime binds it to a different COM type, and the two cannot be used in
 * place of each other.
 */
namespace Garletor.Tools.GlossaryConverter.TMO17.Interop
{
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System;
  using System.Reflection;
  using System.Runtime.CompilerServices;


  [Guid("A6EA9A45-47CC-4C5B-8EAC-8AB9B470DB8C")]
  [ComImport]
  [TypeIdentifier]
  [DefaultMember("Label")]
  public interface IIndex
  {
    /// <summary>
    /// Label is the DefaultMember with DispId 0, the value returned when the index is read as a
    /// plain value.
    /// </summary>
    [DispId(0)]
    string Label { [DispId(0), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    [DispId(2)]
    string Locale { [DispId(2), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    [DispId(5)]
    DescriptiveFields Fields { [DispId(5), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }

    [DispId(6)]
    DescriptiveFields TermFields { [DispId(6), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }
}
