/*
 * User levels with fixed values; mtNotAuthorized is 0, so a default or unset value reads as not
 * authorized.
 */
namespace Garletor.FenlaTra.TMO.Interop
{
    using System;
    using System.Runtime.InteropServices;

    [Guid("4B964A45-B355-41CE-979F-53A73D6DC15A"), TypeIdentifier("5962f652-71d8-427e-9d10-0216a24a8276", "Garletor.FenlaTra.TMO.Interop.MtUserType")]
    public enum MtUserType
    {
        mtNotAuthorized = 0,
        mtUser = 1,
        mtSuper = 2
    }
}
