namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
    using System;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Indicate how to perform tasks – interactive or not
    /// </summary>
    [Guid("DB6B5D56-823C-41D8-AF3F-EA8134FCFC5B")]
    [TypeIdentifier("76DBA48C-DA18-4FB2-BD45-32752C5BD73E", "Garletor.Tools.GlossaryConverter.TMO22.Interop.MtTaskType")]
    public enum MtTaskType
    {

        /// <summary>
        /// Tasks (import or export) are performed with interactive dialogs
        /// </summary>
        mtWizard = 1,
        
        /// <summary>
        /// Tasks (import or export) are performed with no interaction
        /// </summary>
        mtScript = 2,
    }
}
