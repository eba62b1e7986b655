/*
 * Writes a bilingual sdltm file by sending entries to a TradosTmxWriter on a temporary TMX path
 * and converting that file to sdltm when Finalise runs. Initialise sets up the temporary path and
 * the TMX writer. Write trims each entry to the source and target languages. Finalise completes
 * the TMX, converts it using both language codes and deletes the temporary file.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.SystemHelpers;
using System.Collections.Generic;
using System.IO;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class SdltmWriter : BilingualWriterBase
    {
        TradosTmxWriter _tmxWriter;
        string _tempFilePath;
        public bool AddFields { get; set; }

        public SdltmWriter() : base() { }

        public SdltmWriter (string source, string target): base (source, target) { }

        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);
            // ConvertTmxToSdltm reads OutputPath, so it is copied from _outputPath once
            // base.Initialise has run.
            OutputPath = _outputPath;

            _tempFilePath = Path.GetTempFileName();
            File.Delete(_tempFilePath);
            _tempFilePath += ".tmx";

            _tmxWriter = new TradosTmxWriter();
            _tmxWriter.Initialise(_tempFilePath, fields, attributes);

            AddFields = false;
        }

        public override void Write(GlossaryEntry entry)
        {
            List<GlossaryLanguage> removed = new List<GlossaryLanguage>();
            // Walks backwards so RemoveAt does not shift items not yet visited. For [en, de, fr,
            // es] with source en and target de, removed becomes [es, fr], and after AddRange the
            // entry holds [en, de, es, fr], so the other languages come back at the end.
            for (int i = entry.Languages.Count - 1; i >= 0; i--)
            {
                if (!entry.Languages[i].Code.Equals(_sourceDefinition.LanguageCode, System.StringComparison.CurrentCultureIgnoreCase)
                    && !entry.Languages[i].Code.Equals(_targetDefinition.LanguageCode, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    removed.Add(entry.Languages[i]);
                    entry.Languages.RemoveAt(i);
                }
            }
            _tmxWriter.Write(entry);
            entry.Languages.AddRange(removed);
        }

        public override void Finalise()
        {
            _tmxWriter.Finalise();
            ConvertTmxToSdltm();
            File.Delete(_tempFilePath);
        }

        void ConvertTmxToSdltm()
        {
            int result = StudioFactory.InvokeStudio("ToSdltm \"" + _tempFilePath + "\" \"" + OutputPath + "\" \"" + OutputPath + ".log\"" + " " +  _sourceDefinition.LanguageCode + " " + _targetDefinition.LanguageCode);
            if (result != 0) 
                Log.Error("Conversion to sdltm failed, error code " + result);
        }
    }
}
