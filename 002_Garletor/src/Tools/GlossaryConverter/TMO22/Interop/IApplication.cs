/*
 * Declares the COM application interface. Its only member is a read-only getter that returns the
 * local TermbaseRepository as a COM interface.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
  [Guid("C2EC98FF-B41C-4F81-A7E5-7E6F3290C978")]
  [TypeIdentifier]
  [ComImport]
  public interface IApplication
  {
    [DispId(1)]
    TermbaseRepository LocalRepository
    {
      [MethodImpl(MethodImplOptions.InternalCall)]
      [DispId(1)]
      [return: MarshalAs(UnmanagedType.Interface)]
      get;
    }
  }
}
