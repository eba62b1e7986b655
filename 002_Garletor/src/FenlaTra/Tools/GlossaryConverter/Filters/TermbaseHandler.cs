/*
 * Drives termbase creation, import and export through a TermbaseProxy, preparing the XML
 * definition files those operations take. Initialise must run first, since it creates the proxy
 * and the document that field-based creation fills; Finalise closes the proxy and deletes any
 * generated definition file. A termbase is created from an existing template, used directly when
 * it is an .xdt and otherwise opened so its definition can be exported, or from a field list via
 * TermbaseDefinitionGenerator. Import and export definitions are built from embedded templates
 * with their file and log paths filled in.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    public class TermbaseHandler
    {
        private string _importTemplateName = "ImportDefinitionTemplate.xdi";
        private string _exportTemplateName = "ExportDefinitionTemplate.xdx";
        /// <summary>
        /// Path of the definition passed to the proxy. When it points at a generated temp file,
        /// Finalise deletes it.
        /// </summary>
        private string _xdtPath;
        private string _fixedXdtPath;

        private TermbaseProxy _fenlaTraProxy;

        private XmlDocument _doc;

        public Dictionary<string, string> Attributes
        {
            get; set;
        }

        public void Initialise()
        {
            _doc = new XmlDocument();
            _fenlaTraProxy = new TermbaseProxy();
        }

        public void Finalise()
        {
            _fenlaTraProxy.Finalise();

            if (_xdtPath != null)
            {
                File.Delete(_xdtPath);
            }
        }

        public void CreateTermbase(string path, string templatePath)
        {
            string templateExtension = Path.GetExtension(templatePath).ToLower();

            if (templateExtension == ".xdt")
            {
                _xdtPath = templatePath;

                // When XmlCleaner reports that it wrote a fixed copy, that copy is used instead of
                // the caller's file.
                if (XmlCleaner.Instance.FixFile(_xdtPath, out _fixedXdtPath))
                {
                    _xdtPath = _fixedXdtPath;
                }
            }
            else
            {
                _xdtPath = ConversionSettings.TempPath("GeneratedTermbaseDefinition.xdt");

                //Create the template xdt
                _fenlaTraProxy.OpenLocalTermbase(templatePath);
                _fenlaTraProxy.ExportDefinition(_xdtPath);
                _fenlaTraProxy.CloseTermbase();
            }

            try
            {
                CreateTermbaseInternal(path);
            }
            finally
            {
                // For .xdt templates only the fixed copy is deleted and _xdtPath is cleared, so
                // Finalise never deletes the caller's template. A generated temp file is left for
                // Finalise.
                if (templateExtension == ".xdt")
                {
                    if (_fixedXdtPath != null)
                    {
                        File.Delete(_fixedXdtPath);
                    }
                    _xdtPath = null;
                }
            }
        }

        public void CreateTermbase(string path, List<FieldDefinition> fields)
        {
            TermbaseDefinitionGenerator definition = new TermbaseDefinitionGenerator
            {
                Attributes = Attributes
            };

            _xdtPath = ConversionSettings.TempPath("GeneratedTermbaseDefinition.xdt");

            // Fills the shared _doc, so Initialise must have run before this call.
            definition.CreateTermbaseDefinition(fields, _doc);
            _doc.Save(_xdtPath);

            CreateTermbaseInternal(path);
        }

        private void CreateTermbaseInternal(string path)
        {
            string directory = Path.GetDirectoryName(path);
            string name = Path.GetFileNameWithoutExtension(path);
            // Always names an .sdltb file beside the requested path with its base name; for
            // example out\glossary.xml gives out\glossary.sdltb.
            string termbasePath = directory + @"\" + name + ".sdltb";

            _fenlaTraProxy.Attributes = Attributes;

            _fenlaTraProxy.CreateLocalTermbase(termbasePath, name, _xdtPath);
        }

        public void OpenLocalTermbase(string path)
        {
            _fenlaTraProxy.OpenLocalTermbase(path);
        }

        public void ReorganizeTermbase()
        {
            _fenlaTraProxy.ReorganizeTermbase();
        }

        public void CreateImportDefinitionFile(string importDefinitionFilePath, string importFilePath)
        {
            XmlDocument importDoc = new XmlDocument();

            LoadDocFromTemplate(_importTemplateName, importDoc);

            importDoc.SelectSingleNode("//XMLFile").InnerText = importFilePath;
            // The error log sits beside the import file; for example terms.xml logs to
            // terms.xml.import.log.
            importDoc.SelectSingleNode("//ErrorFile").InnerText = importFilePath + ".import.log";

            importDoc.Save(importDefinitionFilePath);
        }

        public void ImportFile(string importDefinitionFilePath)
        {
            _fenlaTraProxy.ImportFile(importDefinitionFilePath);
        }

        public void CreateExportDefinitionFile(string exportDefinitionFilePath, string exportFilePath)
        {
            XmlDocument exportDoc = new XmlDocument();

            LoadDocFromTemplate(_exportTemplateName, exportDoc);

            exportDoc.SelectSingleNode("//Output").InnerText = exportFilePath;
            exportDoc.SelectSingleNode("//Log").InnerText = exportFilePath + ".export.log";

            exportDoc.Save(exportDefinitionFilePath);
        }

        public void ExportFile(string exportDefinitionFilePath)
        {
            _fenlaTraProxy.ExportFile(exportDefinitionFilePath);
        }

        public static void LoadDocFromTemplate(string filename, XmlDocument doc)
        {
            // The instance exists only to reach this assembly. Templates are embedded resources
            // named by the datatemplates prefix plus the file name.
            TermbaseHandler handler = new TermbaseHandler();
            StreamReader reader = new StreamReader(handler.GetType().Assembly.GetManifestResourceStream("Garletor.FenlaTra.Tools.GlossaryConverter.Resources.datatemplates." + filename));

            doc.Load(reader);

            reader.Close();
        }
    }
}
