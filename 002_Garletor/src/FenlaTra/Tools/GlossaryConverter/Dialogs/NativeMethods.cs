/*
 * Wraps the Windows shell file dialog through COM. SHCreateItemFromParsingName turns a path string
 * into an IShellItem. IFileDialog configures and shows the dialog and hands back the chosen item
 * as another IShellItem. IShellItem.GetDisplayName then yields its path. The constants supply
 * option bits for SetOptions, the path form for GetDisplayName and the S_OK success code for
 * HRESULT checks.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs
{
    using System;
    using System.Runtime.InteropServices;

    internal static class NativeMethods
    {
        /// <summary>
        /// Each FOS_ value is a single bit, so options combine with bitwise OR, usually onto the
        /// value read by GetOptions so existing flags are kept.
        /// </summary>
        public const uint FOS_DONTADDTORECENT = 33554432;
        public const uint FOS_FORCEFILESYSTEM = 0x40;
        public const uint FOS_NOTESTFILECREATE = 0x10000;
        public const uint FOS_NOVALIDATE = 0x100;
        public const uint FOS_PICKFOLDERS = 0x20;
        /// <summary>
        /// S_OK is the zero HRESULT meaning success; any other result from Show or
        /// SHCreateItemFromParsingName, a cancelled dialog included, is not success.
        /// </summary>
        public const uint S_OK = 0;
        public const uint SIGDN_FILESYSPATH = 2147844096;

        /// <summary>
        /// Builds an IShellItem from a path. riid must be the IShellItem Guid passed by reference,
        /// and the int result is an HRESULT to compare with S_OK rather than a thrown exception.
        /// </summary>
        [DllImport("shell32.dll", SetLastError=true, CharSet=CharSet.Unicode)]
        internal static extern int SHCreateItemFromParsingName([MarshalAs(UnmanagedType.LPWStr)] string pszPath, IntPtr pbc, ref Guid riid, [Out, MarshalAs(UnmanagedType.Interface)] out IShellItem ppv);

        /// <summary>
        /// InterfaceIsIUnknown means calls go through vtable slots in declaration order, so every
        /// member must stay in place, unused ones too, or later calls reach the wrong native
        /// method.
        /// </summary>
        [Guid("42F85136-DB7E-439C-85F1-E4075D135FC8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComImport]
        internal interface IFileDialog
        {
            /// <summary>
            /// PreserveSig hands back the raw HRESULT, so a cancel shows up as a non-zero value
            /// instead of an exception.
            /// </summary>
            [PreserveSig]
            uint Show([In, Optional] IntPtr hwndOwner);
            uint SetFileTypes([In] uint cFileTypes, [MarshalAs(UnmanagedType.LPArray), In] IntPtr rgFilterSpec);
            uint SetFileTypeIndex([In] uint iFileType);
            uint GetFileTypeIndex(out uint piFileType);
            uint Advise([In, MarshalAs(UnmanagedType.Interface)] IntPtr pfde, out uint pdwCookie);
            uint Unadvise([In] uint dwCookie);
            uint SetOptions([In] uint fos);
            uint GetOptions(out uint fos);
            void SetDefaultFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            uint SetFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            uint GetFolder([MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);
            uint GetCurrentSelection([MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);
            uint SetFileName([In, MarshalAs(UnmanagedType.LPWStr)] string pszName);
            uint GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
            uint SetTitle([In, MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
            uint SetOkButtonLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszText);
            uint SetFileNameLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
            uint GetResult([MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);
            uint AddPlace([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, uint fdap);
            uint SetDefaultExtension([In, MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
            uint Close([MarshalAs(UnmanagedType.Error)] uint hr);
            uint SetClientGuid([In] ref Guid guid);
            uint ClearClientData();
            uint SetFilter([MarshalAs(UnmanagedType.Interface)] IntPtr pFilter);
        }

        /// <summary>
        /// Same vtable rule as IFileDialog: these five members must keep their native order.
        /// </summary>
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE"), ComImport]
        internal interface IShellItem
        {
            uint BindToHandler([In] IntPtr pbc, [In] ref Guid rbhid, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface)] out IntPtr ppvOut);
            uint GetParent([MarshalAs(UnmanagedType.Interface)] out NativeMethods.IShellItem ppsi);
            /// <summary>
            /// With SIGDN_FILESYSPATH this writes a pointer to a shell-allocated Unicode string;
            /// read it with Marshal.PtrToStringUni and release it with Marshal.FreeCoTaskMem.
            /// </summary>
            uint GetDisplayName([In] uint sigdnName, out IntPtr ppszName);
            uint GetAttributes([In] uint sfgaoMask, out uint psfgaoAttribs);
            uint Compare([In, MarshalAs(UnmanagedType.Interface)] NativeMethods.IShellItem psi, [In] uint hint, out int piOrder);
        }
    }
}
