/*
 * Three modes numbered 0 to 2; Source is the default value.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces
{
    public enum tSortMode
    {
        Source,
        Alphabet,
        KnownFields
    }
}
