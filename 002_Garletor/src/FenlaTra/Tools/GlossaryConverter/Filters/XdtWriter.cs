/*
 * Writes entries as a termbase definition plus an XML import file beside it. Initialise builds the
 * definition document in memory from the field list. It then starts ImportFileCreator on a .xml
 * path with the output's base name, passing a temporary dummy definition path. Write hands each
 * entry to ImportFileCreator. Finalise completes the import file, saves the definition to the
 * output path, deletes the dummy file and updates the picklist settings.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    internal class XdtWriter : BilingualWriterBase
    {
        XmlDocument _definitionDoc;

        TermbaseDefinitionGenerator _definitionGenerator;
        ImportFileCreator _mtfGenerator;

        /// <summary>
        /// Temporary definition path passed to ImportFileCreator and deleted in Finalise.
        /// </summary>
        private readonly string _dummyPath = ConversionSettings.TempPath("DummyImportDefinition.xdi");

        public XdtWriter() : base()
        {

        }

        public XdtWriter(string source, string target): base(source, target)
        {


        }

        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);

            _definitionGenerator = new TermbaseDefinitionGenerator();
            _definitionGenerator.Attributes = _attributes;

            _mtfGenerator = new ImportFileCreator();

            //generate definition and init MTF at the same time
            _definitionDoc = new XmlDocument();
            _definitionGenerator.CreateTermbaseDefinition(fields, _definitionDoc);

            // For example, the output C:\out\Tb.xdt gives the import file C:\out\Tb.xml.
            string mtfPath = Path.Combine(Path.GetDirectoryName(outputPath), Path.GetFileNameWithoutExtension(outputPath) + ".xml");

            _mtfGenerator.Initialise(_dummyPath, mtfPath, fields);
        }

        public override void Write(GlossaryEntry entry)
        {
            _mtfGenerator.ProcessEntry(entry);

            
        }

        public override void Finalise()
        {
            // The import file is completed before the definition file is written.
            _mtfGenerator.Finalise();

            FileStream fsOut = new FileStream(_outputPath, FileMode.Create);
            // Encoding.Unicode writes the definition as UTF-16 little-endian with a byte-order
            // mark.
            _definitionDoc.Save(new StreamWriter(fsOut, Encoding.Unicode));
            fsOut.Close();

            System.IO.File.Delete(_dummyPath);

            PicklistEditor editor = new PicklistEditor(null, null);
            editor.UpdateFieldSettings();
        }

    }
}
