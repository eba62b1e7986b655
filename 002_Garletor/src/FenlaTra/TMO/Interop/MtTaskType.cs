/*
 * Two task kinds with values 1 and 2. No member has value 0, so default(MtTaskType) or an unset
 * field is not a named member.
 */
namespace Garletor.FenlaTra.TMO.Interop
{
    using Garletor.FenlaTra.TMO.Interop;
    using System;
    using System.CodeDom.Compiler;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    [Guid("4B915B84-0734-45A5-B975-343A6C197CD6"), TypeIdentifier("5962f652-71d8-427e-9d10-0216a24a8276", "Garletor.FenlaTra.TMO.Interop.MtTaskType")]
    public enum MtTaskType
    {
        mtWizard = 1,
        mtScript = 2
    }
}
