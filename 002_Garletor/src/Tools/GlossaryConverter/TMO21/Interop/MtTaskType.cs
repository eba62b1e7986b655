/*
 * Lists the task types passed to ProcessImport. The scope and name in TypeIdentifier let this enum
 * match the equivalent embedded type.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO21.Interop
{
  [Guid("66BAE712-3B95-48A5-B2A1-2838C8AE0DE0")]
  [TypeIdentifier("097C7838-FD7C-4771-9CC5-A48BA52B3FC3", "Garletor.Tools.GlossaryConverter.TMO21.Interop.MtTaskType")]
  public enum MtTaskType
  {
    /// <summary>
    /// No member has the value zero, so default(MtTaskType) names none of them.
    /// </summary>
    mtWizard = 1,
    mtScript = 2,
  }
}
