namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    using System;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A filtering criteria definition object for exporting data from Tools to an exchange file.
    /// </summary>
    [ComImport()]
    [Guid("F4184FD4-E677-4666-80E4-4F8544ACAD2F")]
    [TypeIdentifier()]
    [DefaultMember("Name")]
    public interface IExportDefinition
    {

        /// <summary>
        /// Name indicates the name displayed in the Export Definition list in the Tools Termbase Management system.
        /// </summary>
        [DispId(0)]
        string Name
        {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// Removes the definition in the server, not just this wrapper; later calls through the
        /// same object should not be relied on.
        /// </summary>
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Delete();

        /// <summary>
        /// mtWizard shows the export dialogs and mtScript runs without them; the empty-string
        /// defaults leave the index choice to the definition itself.
        /// </summary>
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void ProcessExport([In()] MtTaskType Value, [In()] [MarshalAs(UnmanagedType.BStr)] string SourceIndex = "", [In()] [MarshalAs(UnmanagedType.BStr)] string TargetIndex = "");
    }
}
