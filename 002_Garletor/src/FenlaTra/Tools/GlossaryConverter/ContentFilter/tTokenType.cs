/*
 * Six token kinds numbered 0 to 5 in declaration order; OPEN_PAREN is the default value.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter
{
    public enum tTokenType
    {
        OPEN_PAREN,
        CLOSE_PAREN,
        UNARY_OP,
        BINARY_OP,
        ATOM,
        EXPR_END
    }
}
