/*
 * Four layouts numbered 0 to 3; None is the default value.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces
{
    public enum tExcelSynonymSupport
    {
        None,
        OneLine,
        MultiLine,
        MultiColumn
    }
}
