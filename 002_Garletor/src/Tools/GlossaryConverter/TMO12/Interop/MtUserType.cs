/*
 * Authorisation levels as the COM server numbers them; default(MtUserType) is mtNotAuthorized
 * because that member is zero.
 */
namespace Garletor.Tools.GlossaryConverter.TMO12.Interop
{
  using System.Runtime;
  using System.Runtime.InteropServices;


  [Guid("61CE6D88-3098-4130-83BF-4BF20FB34B64")]
  [TypeIdentifier("89D889AB-A8E7-439B-95FF-0ED27FCA166D", "Garletor.Tools.GlossaryConverter.TMO12.Interop.MtUserType")]
  public enum MtUserType
  {
    mtNotAuthorized = 0,
    mtUser = 1,
    mtSuper = 2,
  }
}
