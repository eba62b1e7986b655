/*
 * Entry point of the TMO17 interop set; its only member hands out the local termbase repository as
 * a COM interface through dispatch ID 1.
 */
namespace Garletor.Tools.GlossaryConverter.TMO17.Interop
{
  using System;
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System.Runtime.CompilerServices;


  [Guid("B8ECB73F-E125-4E2C-9E4E-4749BECEDFE7")]
  [ComImport]
  [TypeIdentifier]
  public interface IApplication
  {
    [DispId(1)]
    TermbaseRepository LocalRepository { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
  }
}
