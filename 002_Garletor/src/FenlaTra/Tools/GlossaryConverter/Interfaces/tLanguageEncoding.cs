/*
 * Five encodings numbered 0 to 4; PlainText is the default value.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces
{
    public enum tLanguageEncoding
    {
        PlainText,
        Iso,
        Trados,
        LanguageWeaver,
        FenlaTra
    }
}
