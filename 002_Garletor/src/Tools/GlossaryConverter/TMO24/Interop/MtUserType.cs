namespace Garletor.Tools.GlossaryConverter.TMO24.Interop
{
    using System;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// Type of user
    /// </summary>
    [Guid("CC1CB16E-7E89-42D1-8695-A0C216775779")]
    [TypeIdentifier("5DDE2347-E6C0-4B6C-9780-DE9943C9351A", "Garletor.Tools.GlossaryConverter.TMO24.Interop.MtUserType")]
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
