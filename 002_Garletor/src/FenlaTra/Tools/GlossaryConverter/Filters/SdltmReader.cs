/*
 * Reads an sdltm file by converting it to TMX at a temporary path and passing every read and field
 * query to a TmxReader opened on that file. Initialise must run first, since it reserves the path,
 * converts and opens the TmxReader; Finalise closes that reader and deletes the temporary file. A
 * non-zero result from the conversion is only logged, so reading goes on with whatever the
 * temporary path holds.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class SdltmReader : ReaderBase
    {
        TmxReader _tmxReader;
        string _tempFilePath;
        string _sdltmFilePath;

        public override void Initialise(string filePath)
        {
            _sdltmFilePath = filePath;

            // GetTempFileName creates an empty file with a unique name; that file is deleted and
            // ".tmx" is appended, giving the converter a fresh path with the TMX extension.
            _tempFilePath = Path.GetTempFileName();
            File.Delete(_tempFilePath);
            _tempFilePath += ".tmx";

            base.Initialise(_tempFilePath);
            ConvertSdltmToTmx();

            _tmxReader = new TmxReader();
            _tmxReader.Initialise(_tempFilePath);
        }

        public override GlossaryEntry Read()
        {
            return _tmxReader.Read();
        }

        public List<FieldDefinition> GetDefinitionFields()
        {
            return _tmxReader.GetDefinitionFields();
        }

        public void GetDefinitionField(XmlNode node, string parent, Dictionary<string, FieldDefinition> nodeFieldMap)
        {
            _tmxReader.GetDefinitionField(node, parent, nodeFieldMap);
        }

        public List<FieldDefinition> GetDefinitionLanguages()
        {
            return _tmxReader.GetDefinitionLanguages();
        }

        public override List<FieldDefinition> GetFields(IFilter filter)
        {
            _filter = filter;
            return _tmxReader.GetFields(filter);
        }

        public override void Finalise()
        {
            _tmxReader.Finalise();
            File.Delete(_tempFilePath);
        }

        public override int GetEntryNumber()
        {
            return _tmxReader.GetEntryNumber();
        }

        void ConvertSdltmToTmx()
        {
            // The command passes the sdltm path, the temporary TMX path and Log._path, each
            // wrapped in double quotes.
            int result = SystemHelpers.StudioFactory.InvokeStudio("FromSdltm \"" + _sdltmFilePath + "\" \"" + _tempFilePath + "\"" + "  \"" + Log._path + "\"");
            if (result != 0) 
                Log.Error("Conversion from sdltm failed, error code " + result);
        }
    }
}
