/*
 * Declares an enumerable COM collection of import definitions whose Add creates a definition from
 * a name, a description and a file name.
 */
using System.Collections;
using System.Runtime.InteropServices;

namespace Garletor.FenlaTra.Interop.MTTMO2
{
    [global::System.Runtime.InteropServices.ComImport]
    [global::System.Runtime.InteropServices.Guid("EA16A5BE-20DA-4A61-82C8-D224AC2F4073")]
    [global::System.Reflection.DefaultMember("Item")]
    [global::System.Runtime.InteropServices.TypeIdentifier]
    public interface IImportDefinitions : IEnumerable
    {
        /// <summary>
        /// All three strings are passed in as BSTRs, and the new ImportDefinition comes back as an
        /// interface pointer under dispatch ID 4.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall), global::System.Runtime.InteropServices.DispId(4)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ImportDefinition Add([In][MarshalAs(UnmanagedType.BStr)] string Name, [In][MarshalAs(UnmanagedType.BStr)] string Description, [In][MarshalAs(UnmanagedType.BStr)] string FileName);
    }
}
