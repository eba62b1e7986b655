/*
 * Task kinds passed to the COM import and export calls; the explicit values must match the COM
 * server, and none of them is zero.
 */
namespace Garletor.Tools.GlossaryConverter.TMO12.Interop
{
  using System.Runtime;
  using System.Runtime.InteropServices;


  [Guid("28766A11-D5C4-470A-8AAE-5354044FFA4F")]
  [TypeIdentifier("89D889AB-A8E7-439B-95FF-0ED27FCA166D", "Garletor.Tools.GlossaryConverter.TMO12.Interop.MtTaskType")]
  public enum MtTaskType
  {
    mtWizard = 1,
    mtScript = 2,
  }
}
