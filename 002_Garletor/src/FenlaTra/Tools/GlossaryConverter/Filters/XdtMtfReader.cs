/*
 * Reads a termbase exported as XML, where conceptGrp contains languageGrp and languageGrp contains
 * termGrp, and turns each conceptGrp into a GlossaryEntry. Initialise accepts either the .xml
 * export itself, taking field definitions from it through MtfFieldReader, or a definition file.
 * With a definition file, the definitions come from GarletorTbReader and the sibling .xml with the
 * same base name is read. In both cases XmlCleaner may write a repaired copy, which is read
 * instead and deleted by Finalise. Initialise counts the conceptGrp elements in a separate pass
 * before it opens the streaming reader. Read then moves that reader forward one entry per call.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    internal class XdtMtfReader : ReaderBase
    {
        /// <summary>
        /// Field definitions that decide which descripGrp and languageGrp elements are kept. An
        /// element whose definition is missing or ignored is dropped.
        /// </summary>
        private List<FieldDefinition> _allFields;
        /// <summary>
        /// Total number of conceptGrp elements, filled in by InitEntryNumber.
        /// </summary>
        private int _entryNumber;
        private XmlReader _reader;
        /// <summary>
        /// Path set by XmlCleaner.FixFile. When it is not null, Finalise deletes that file.
        /// </summary>
        private string _fixedPath;
        /// <summary>
        /// Running count of entries read. It starts at 1 and drives the progress reports in Read.
        /// </summary>
        private int _counter = 1;

        public override void Initialise(string filePath)
        {
            base.Initialise(filePath);

            // Cleared first, so Finalise deletes only a copy made by this call.
            _fixedPath = null;

            // Input ending in .xml is the export itself. Any other input is treated as a
            // definition file.
            if (filePath.EndsWith(".xml", StringComparison.CurrentCultureIgnoreCase))
            {
                if (XmlCleaner.Instance.FixFile(filePath, out _fixedPath))
                {
                    filePath = _fixedPath;
                }

                GetFieldsFromXml(filePath);
                // Replaces _filePath with the path actually read, which can be the repaired copy.
                _filePath = filePath;
            }
            else
            {
                _allFields = new GarletorTbReader().GetFieldsFromDefinitionFile(filePath);
                // Ignored fields are removed here. For this branch, the !f.Ignore checks in
                // ReadFields and ReadLanguages therefore change nothing.
                _allFields = _allFields.FindAll(f => !f.Ignore);

                // For example, C:\tb\Terms.xdt gives C:\tb\Terms.xml.
                _filePath = Path.Combine(Path.GetDirectoryName(filePath), Path.GetFileNameWithoutExtension(filePath) + ".xml");

                // Cleaning is tried only when the export exists.
                if (File.Exists(_filePath) && XmlCleaner.Instance.FixFile(_filePath, out _fixedPath))
                {
                    _filePath = _fixedPath;
                }
            }

            // When no export file exists, _reader stays null, so Read returns null at once.
            // _entryNumber keeps its earlier value, which is 0 on a new instance.
            if (File.Exists(_filePath))
            {
                this.InitEntryNumber();
                // Opened after the count, because InitEntryNumber reads its own reader to the end.
                _reader = Helpers.IO.GetSaneReader(_filePath);  //we need a fresh reader
            }

        }
        public override List<FieldDefinition> GetFields(IFilter filter)
        {
            // Keeps the filter in _filter. It returns the internal list itself rather than a copy,
            // so a caller that edits it changes which fields ReadFields keeps.
            this._filter = filter;
            return _allFields;
        }

        public override void Finalise()
        {
            if (_reader != null)
            {
                _reader.Close();
            }

            // Removes the temporary repaired copy.
            if (_fixedPath != null)
                File.Delete(_fixedPath);

        }

        public override int GetEntryNumber()
        {
            return _entryNumber;
        }

        public override int GetProgressSteps()
        {
            // For example, 250 entries give 2 steps, matching the progress reports fired at the
            // 100th and 200th entries.
            return _entryNumber / 100;
        }

        /// <summary>
        /// Read an Xml file in XDT format (which is similar to XDX format) and convert it into GlossaryEntry objects
        /// </summary>
        /// <returns></returns>
        public override GlossaryEntry Read()
        {
            if (_reader == null)
                return null;

            // Scans forward to the next conceptGrp start tag. ReadEntry reads that element's
            // content through ReadSubtree, so the next call continues from where the subtree
            // ended.
            while (_reader.Read())
            {
                if (_reader.NodeType == XmlNodeType.Element)
                {
                    if (_reader.Name == "conceptGrp")
                    {
                        // Because the post-increment starts at 1, the test sees 1, 2, 3 and so on.
                        // Progress fires on the 100th, 200th, ... entry and passes the value
                        // already incremented (101, 201, ...).
                        if (_counter++ % 100 == 0)
                        {
                            this.PassOnProgressValue(_counter);
                        }
                        return this.ReadEntry();
                    }
                }
            }

            // Null tells the caller the end of the file was reached.
            return null;
        }

        /// <summary>
        /// Counts every element named conceptGrp in a full pass, including any nested ones, so the
        /// file is parsed twice.
        /// </summary>
        private int InitEntryNumber()
        {
            _entryNumber = 0;

            //we need to use a separate reader, because the main one will be starting at the top
            FileStream fs = new FileStream(_filePath, FileMode.Open);


            // And read the file
            XmlReader reader = new XmlTextReader(fs) { XmlResolver = null };

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    if (reader.Name == "conceptGrp")
                    {
                        _entryNumber++;
                    }
                }
            }
            fs.Close();
            reader.Close();

            return _entryNumber;
        }

        private void GetFieldsFromXml(string path)
        {
            MtfFieldReader mtfReader = new MtfFieldReader();
            mtfReader.Initialise(path);
            _allFields = mtfReader.GetFields();
            // Only the field list is kept from MtfFieldReader, so it is finalised straight away.
            mtfReader.Finalise();
        }

        private GlossaryEntry ReadEntry()
        {
            GlossaryEntry entry = new GlossaryEntry();
            XmlDocument doc = new XmlDocument();
            // Loads only the current conceptGrp into a small document. The XPath queries below are
            // relative to it, and doc.FirstChild is that conceptGrp element.
            doc.Load(_reader.ReadSubtree());

            if (ApplicationSettings.Instance.ExportEntryNumber)
            {
                // The concept child holds the entry number. When it is absent, no id field is
                // added.
                XmlNode numberNode = doc.SelectSingleNode("conceptGrp/concept");
                if (numberNode != null)
                {
                    entry.Fields.Add(new GlossaryField(ApplicationSettings.EntryIdLabel, numberNode.InnerText));                    
                }
            }

            // Entry-level history and fields come only from direct children of conceptGrp. The
            // language and term levels are read separately.
            entry.History = ReadHistory(doc.FirstChild);
            ReadFields(doc.FirstChild, entry.Fields, FieldDefinition.tFieldType.EntryField);
            ReadLanguages(doc.FirstChild, entry.Languages);

            return entry;
        }

        private GlossaryHistory ReadHistory(XmlNode parent)
        {
            GlossaryHistory history = new GlossaryHistory();

            // Only direct transacGrp children are selected, so a term's history is not mixed into
            // the entry's history.
            XmlNodeList transactions = parent.SelectNodes("transacGrp");

            // When there is no transacGrp, the result is null rather than an empty history.
            if (transactions.Count == 0)
                return null;

            foreach (XmlNode node in transactions)
            {
                // Each transacGrp needs a transac element with a type attribute and a date child,
                // otherwise these lines throw NullReferenceException.
                string type = node.SelectSingleNode("transac").Attributes.GetNamedItem("type").InnerText;
                string name = node.SelectSingleNode("transac").InnerText;
                string date = node.SelectSingleNode("date").InnerText;

                // Other types are ignored. When one type appears more than once, the last one
                // wins.
                switch (type)
                {
                    case "origination":
                        history.CreationDate = date;
                        history.CreationName = name;
                        break;
                    case "modification":
                        history.ModificationDate = date;
                        history.ModificationName = name;
                        break;
                }
            }

            return history;
        }

        private void ReadFields(XmlNode parent, List<GlossaryField> fields, FieldDefinition.tFieldType type)
        {
            var descripGrps = parent.SelectNodes("descripGrp");
            foreach (XmlNode descripGrp in descripGrps)
            {
                XmlNode descrip = descripGrp.SelectSingleNode("descrip");
                string name = descrip.Attributes.GetNamedItem("type").InnerText;

                // A descrip is kept only if a non-ignored definition at this level has the same
                // name.
                if (_allFields.Any(f => f.FieldType == type && f.Name == name && !f.Ignore))
                {
                    FieldDefinition def;
                    if (type == FieldDefinition.tFieldType.SubField)
                        def = _allFields.Find(f => f.Name == name);
                    else def = _allFields.Find(f => f.Name == name && f.FieldType == type);

                    // Raw mode keeps the inner markup. Otherwise the tags are removed and only the
                    // text remains.
                    string innerText = ApplicationSettings.Instance.UseRawMode ? descrip.InnerXml : descrip.InnerText;

                    if (def != null && def.FieldContent == FieldDefinition.tFieldContent.Picklist)
                    {                        
                        // Picklist values separated by | in the file are joined again with the
                        // configured separator. For example, a|b with the separator ; becomes a;b.
                        innerText = innerText.Replace("|", ApplicationSettings.Instance.PicklistSeparator);
                    }

                    var field = new GlossaryField(name, innerText);

                    // Every kept field value is passed to PicklistEditor, whether or not its
                    // definition is a picklist.
                    PicklistEditor.StorePicklistValue(field);

                    fields.Add(field);
                }
            }
        }

        private void ReadLanguages(XmlNode parent, List<GlossaryLanguage> languages)
        {
            var languageGrps= parent.SelectNodes("languageGrp");
            foreach (XmlNode languageGrp in languageGrps)
            {
                XmlNode node = languageGrp.SelectSingleNode("language");
                string name = node.Attributes.GetNamedItem("type").InnerText;
                // The lang attribute is transcoded from Trados encoding. The type attribute is the
                // name used to filter languages.
                string code = LanguageFinder.Transcode(node.Attributes.GetNamedItem("lang").InnerText, tLanguageEncoding.Trados);

                // A language with no non-ignored Language definition of that name is dropped,
                // together with all its terms.
                if (_allFields.Any(f => f.FieldType == FieldDefinition.tFieldType.Language && f.Name == name && !f.Ignore))
                {
                    GlossaryLanguage language = new GlossaryLanguage(code, name);
                    // Fields directly under languageGrp are read as index-level fields.
                    this.ReadFields(languageGrp, language.Fields, FieldDefinition.tFieldType.IndexField);
                    ReadTerms(languageGrp, language.Terms);

                    languages.Add(language);
                }
            }
        }

        private void ReadTerms(XmlNode parent, List<GlossaryTerm> terms)
        {
            XmlNodeList termGrps = parent.SelectNodes("termGrp");
            

            if (termGrps == null)
                return;
            foreach(XmlNode termGrp in termGrps)
            {
                XmlNode termNode = termGrp.SelectSingleNode("term");

                if (termNode == null)
                    return;

                var term = new GlossaryTerm() { Text = ApplicationSettings.Instance.UseRawMode ? termNode.InnerXml : termNode.InnerText };

                // Term history and term fields come from the termGrp's own children.
                term.History = ReadHistory(termGrp);

                ReadFields(termGrp, term.Fields, FieldDefinition.tFieldType.TermField);

                terms.Add(term);
            }
            
        }
    }
}
