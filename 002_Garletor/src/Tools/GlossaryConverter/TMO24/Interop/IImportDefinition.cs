namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A filtering criteria definition object for importing data from an exchange file into Tools.
    /// </summary>
    [ComImport()]
    [Guid("7C958FB9-F00C-488D-845C-EF78F061F0E0")]
    [TypeIdentifier()]
    [DefaultMember("Name")]
    public interface IImportDefinition
    {

        /// <summary>
        /// Name indicates the name displayed in the Import Definition list in the Tools Termbase Management system.
        /// </summary>
        [DispId(0)]
        string Name
        {
            // As the default member, Name is what a late-bound caller gets when it reads the
            // object itself.
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Removes the stored definition in the server; the object reference should not be used for
        /// anything else afterwards.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();
        
        /// <summary>
        /// Passing mtScript runs the import with no dialogs; mtWizard needs an interactive session.
        /// The index names default to empty strings when omitted.
        /// </summary>
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ProcessImport([In()] MtTaskType Value, [In()] [MarshalAs(UnmanagedType.BStr)] string SourceIndex = "", [In()] [MarshalAs(UnmanagedType.BStr)] string TargetIndex = "");
    }
}
