/*
 * Declares the COM index interface of the TMO12 interop set as read-only getters. The runtime
 * binds it to the COM type by its GUID and forwards each getter to the COM object, and each BStr
 * return arrives as a managed string.
 */
namespace Garletor.Tools.GlossaryConverter.TMO12.Interop
{
  using System.Runtime;
  using System.Runtime.InteropServices;
  using System.Reflection;
  using System.Runtime.CompilerServices;


  [Guid("25D84BF1-DAB5-4DA4-BD64-42E658A5A3BA")]
  [ComImport]
  [DefaultMember("Label")]
  [TypeIdentifier]
  public interface IIndex
  {
    /// <summary>
    /// DispId 0 together with DefaultMember makes Label the value a late-bound caller gets when it
    /// reads the index object itself.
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
