/*
 * Defines user levels whose implicit values run from 0 to 2 in declaration order. Inserting or
 * reordering members would shift the values the native side sees.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Garletor.Tools.GlossaryConverter.TMO21.Interop
{
  [Guid("94FD6261-CAEC-4437-A19A-70A44248E567")]
  [TypeIdentifier("097C7838-FD7C-4771-9CC5-A48BA52B3FC3", "Garletor.Tools.GlossaryConverter.TMO21.Interop.MtUserType")]
  public enum MtUserType
  {
    mtNotAuthorized,
    mtUser,
    mtSuper,
  }
}
