/*
 * Four dialects numbered 0 to 3; Unknown is 0 and so the default.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    public enum tDialect
    {
        Unknown,
        Core,
        Min,
        Basic
    }
}
