/*
 * Opens the file-based translation memory at sdltmPath and exports its language direction to a TMX
 * file at tmxPath in one call.
 */
using Garletor.LanguagePlatform.TranslationMemoryApi;

namespace GarletorTmConverter
{
    internal class GarletorTmConvertReader
    {
        public void CreateTmxTm(string sdltmPath, string tmxPath)
        {
            var tm = new FileBasedTranslationMemory(sdltmPath);
            var exporter = new TranslationMemoryExporter(tm.LanguageDirection);
            exporter.Export(tmxPath, true);
        }
    }
}
