/*
 * Four modes numbered 0 to 3 in order; FirstOnly is the default value.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    public enum tMultiFieldMode
    {
        FirstOnly,
        MultipleTerms,
        MultipleFields,
        MergeValues
    }
}
