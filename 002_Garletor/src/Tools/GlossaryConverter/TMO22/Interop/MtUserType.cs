namespace Garletor.Tools.GlossaryConverter.TMO22.Interop
{
    using System;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Type of user
    /// </summary>
    [Guid("F9826454-73AF-419E-9A41-6FCEDE2E8D39")]
    [TypeIdentifier("76DBA48C-DA18-4FB2-BD45-32752C5BD73E", "Garletor.Tools.GlossaryConverter.TMO22.Interop.MtUserType")]
    public enum MtUserType
    {

        /// <summary>
        /// User not authorized
        /// </summary>
        mtNotAuthorized = 0,
        
        /// <summary>
        /// Normal user
        /// </summary>
        mtUser = 1,
        
        /// <summary>
        /// Super user (enables writing to disk)
        /// </summary>
        mtSuper = 2,
    }
}
