namespace Garletor.Tools.GlossaryConverter.TMO11.Interop
{
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    /// <summary>
    /// Entry point for the FenlaTra COM application; the Guid must match the registered interface.
    /// </summary>
    [ComImport, TypeIdentifier, Guid("41D951C6-8811-4FB0-81D2-4DE0FCCE7922")]
    public interface IApplication
    {
                /// <summary>
                /// Gives access to termbases stored on the local machine.
                /// </summary>
                [DispId(1)]
        TermbaseRepository LocalRepository { [DispId(1), MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
