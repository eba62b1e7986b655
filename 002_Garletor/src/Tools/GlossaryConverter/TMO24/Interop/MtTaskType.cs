namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    using System;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Indicate how to perform tasks – interactive or not
    /// </summary>
    [Guid("E4903B8A-91F9-4FF9-BC27-78D53762771B")]
    [TypeIdentifier("5DDE2347-E6C0-4B6C-9780-DE9943C9351A", "Garletor.Tools.GlossaryConverter.TMO24.Interop.MtTaskType")]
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
