namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.OleDb;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using System.Xml;
	using Core;
	using Exceptions;
	using Helpers;
	using Workflow;
	using Dialogs;

	/// <summary>
	/// Writes glossary entries straight into a new termbase database file. Entries go into
	/// mtConcepts and media into mtBlobs over one OLE DB connection, and the UniqueIDs counters are
	/// set at the end.
	/// </summary>
	class GarletorTbWriter : BilingualWriterBase
    {
        private TermbaseHandler _termbaseHandler;
        private OleDbConnection _oleConnector;
        private OleDbTransaction _oleTransaction;

        private int _termCounter;
        private long _entryCounter;
        private int _mediaCounter;

        private List<string> _mediaFields;
        private List<FieldDefinition> _templateFields;
        private GlossaryHistory _currentEntryHistory;
        private Helpers.IdVerifier _idVerifier;

        private Regex _hyperlinkRegex;
        private Regex _hyperlinkRegexWrapped;
        private Regex _hyperlinkRegexEscaped;


        [DllImport("kernel32.dll", EntryPoint = "GetShortPathName", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint GetShortPathName(string lpszLongPath, char[] lpszShortPath, int cchBuffer);

        /// <summary>
        /// Converts a long path to its short form through GetShortPathName. The returned length is
        /// used to cut the result out of the fixed 1024-character buffer.
        /// </summary>
        private string ShortFileName(string longName)
        {
            char[] buffer = new char[1024];
            long length = GetShortPathName(longName, buffer, buffer.Length);
            string shortName = new string(buffer);
            return shortName.Substring(0, (int)length);
        }

        private string _templateFilePath = null;

        private int _transactionCounter = 0;

        #region Public Functions    ****************************************

        public GarletorTbWriter()
            : base()
        {
            InitTemplate();
        }

        public GarletorTbWriter(string source, string target)
            : base(source, target)
        {
            InitTemplate();
        }

        /// <summary>
        /// Initialising the class, which involves creating the termbase and filling it with configured languages.
        /// </summary>
        /// <param name="outputPath">Path to FenlaTra database file.</param>
        /// <param name="fields">The list of data fields.</param>
        /// <param name="attributes">Further configuration settings that may be required for specific filters.</param>
        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            // Duplicates have to be removed before the base class and the termbase creation see
            // the list, or the same field would be defined twice.
            fields = CleanDuplicateFields(fields);
            base.Initialise(outputPath, fields, attributes);

            _transactionCounter = 0;

            _termbaseHandler = new TermbaseHandler();
            _termbaseHandler.Initialise();
            _termbaseHandler.Attributes = attributes;

            // The termbase is created and its handler released before the OLE DB connection opens
            // on the same file.
            CreateTermbase(outputPath, fields);
            _termbaseHandler.Finalise();

            // These counters start at 1 and are written back to UniqueIDs in Finalise, so their
            // final values must be one past the last id used.
            _termCounter = 1;
            _entryCounter = 1;
            _mediaCounter = 1;
            _idVerifier = new Helpers.IdVerifier();

            // Matches bare web addresses that start with http, https, ftp or www and end in a
            // dotted suffix of 2 to 15 letters, optionally followed by a path and a query.
            _hyperlinkRegex = new Regex(@"(http[s]?:\/\/(www\.)?|ftp:\/\/(www\.)?|www\.){1}([0-9A-Za-z-\.@:%_\+~#=]+)+((\.[a-zA-Z]{2,15})+)(\/[^\s]*)?(\?[^\s]*)?");
            // These two patterns find links that are already wrapped in xref markup, either as raw
            // tags or as escaped text, so the same link is not wrapped a second time.
            _hyperlinkRegexWrapped = new Regex(@"<xref Ulink *=.+?<\/xref>");
            _hyperlinkRegexEscaped = new Regex(@"&lt;xref Ulink *=.+?&lt;\/xref&gt;");

            _mediaFields = new List<string>();
            // Only the names of fields whose content is Media are kept, because ProcessMedia
            // checks field names against this list.
            _mediaFields = fields.FindAll(delegate(FieldDefinition f)
            {
                return f.FieldContent == FieldDefinition.tFieldContent.Media;
            }).Select(ff => ff.Name).ToList();


            // The connection stays open with one running transaction until Finalise commits it.
            OpenDbConnection(outputPath);
        }


        /// <summary>
        /// Create one multilingual entry.
        /// </summary>
        /// <param name="entry">The entry containing the data.</param>
        public override void Write(GlossaryEntry entry)
        {
            base.Write(entry);

            // Every 1000th call commits the running transaction and starts a new one, so the
            // inserts are stored in batches of about 1000.
            _transactionCounter++;
            if (_transactionCounter % 1000 == 0)
            {
                _oleTransaction.Commit();
                _oleTransaction = _oleConnector.BeginTransaction();
            }

            string entryXml = CreateEntryXml(entry);

            // In raw mode the text is not escaped, so the entry is parsed here only to make
            // malformed XML throw before it is inserted.
            if (ApplicationSettings.Instance.UseRawMode && entryXml != null)//do not escape xml tags symbols if u use raw mode
            {
                var xml = new System.Xml.XmlDocument();
                xml.LoadXml(entryXml);//to make sure that the XML is correct
            }

            // A null result means the entry had no accepted language, so nothing is stored for it.
            if (entryXml != null)
                AddEntryToDatabase(entryXml);
        }

        /// <summary>
        /// Closing any open files and resetting variables, ready for starting the next conversion.
        /// </summary>
        public override void Finalise()
        {
            // Returns at once if the connection was never opened or is already closed, so a
            // repeated call does nothing.
            if (_oleConnector == null || _oleConnector.State == ConnectionState.Closed)
                return;

            // The counters are written and the picklists updated inside the open transaction,
            // before the commit.
            UpdateUniqueIDs();

            PicklistEditor pickEditor = new PicklistEditor(_oleConnector, _oleTransaction);
            pickEditor.UpdateCollectedFields();

            // The OLE DB connection is closed before the termbase handler reopens the same file
            // for reorganising.
            _oleTransaction.Commit();
            _oleConnector.Close();
            _oleConnector.Dispose();

            _termbaseHandler = new TermbaseHandler();
            _termbaseHandler.Initialise();
            _termbaseHandler.OpenLocalTermbase(_outputPath);

            if (!ApplicationSettings.Instance.SkipReorgTermbase)
            {
                if (MainWindow.ProgressReporter != null)
                {
                    MainWindow.ProgressReporter.SetProgressMessage(ResourceLibrary.GetString("Reorganising") + " " + Path.GetFileName(_outputPath) + "...");
                    MainWindow.ProgressReporter.SetProgressIndeterminate(true);
                }

                if (!Coordinator.Cancelled)
                    _termbaseHandler.ReorganizeTermbase();
            }
           
            _termbaseHandler.Finalise();

            // On cancel the partly written termbase file is deleted after the handler has released
            // it.
            if (Coordinator.Cancelled)
                File.Delete(_outputPath);

            if (MainWindow.ProgressReporter != null)
                MainWindow.ProgressReporter.SetProgressIndeterminate(false);
        }

        #endregion  ****************************************

        private void ReorgThreadFunction()
        {
            _termbaseHandler.ReorganizeTermbase();
        }


        /// <summary>
        /// Function to craft the xml snippet that will be blobbed into the termbase's mtConcepts table.
        /// </summary>
        /// <param name="entry">The entry containing the config data.</param>
        /// <returns>The xml string.</returns>
        private string CreateEntryXml(GlossaryEntry entry)
        {
            // Terms without their own history fall back to this entry history while the entry is
            // being built.
            _currentEntryHistory = entry.History;

            int languageCounter = 0;

            StringBuilder sb = new StringBuilder();
            // The entry id may come from an id field of the entry. Otherwise the running counter
            // is used.
            _entryCounter = _idVerifier.UniqueIdFromField(entry.Fields, _entryCounter);
            sb.Append(string.Format("<cG><c>{0}</c>", _entryCounter));

            sb.Append(CreateTransactionXml(entry.History));

            foreach (GlossaryField f in entry.Fields)
            {
                // The id field has already been used as the concept id, so it is not written again
                // as an entry field.
                if (f.Name == ApplicationSettings.EntryIdLabel)
                    continue;

                // When a template is used, only fields that the template defines as entry fields
                // are written. With no template, every field is written.
                if (_templateFields == null || _templateFields.Find(
                    delegate(FieldDefinition fd) 
                    { 
                        return f.Name == fd.Name && fd.FieldType == FieldDefinition.tFieldType.EntryField;
                    }) != null)
                {
                    sb.Append(CreateFieldXml(f));
                }
            }

            foreach (GlossaryLanguage language in entry.Languages)
            {
                if (_templateFields == null || _templateFields.Find(
                    delegate(FieldDefinition f)
                    {
                        return f.Name == language.Name && f.FieldType == FieldDefinition.tFieldType.Language;
                    }) != null)
                {
                    languageCounter++;
                    sb.Append(CreateLanguageXml(language));
                }
            }

            _currentEntryHistory = null;

            // An entry with no language that passes the template check is dropped. The counter is
            // not advanced in that case, so the next entry can reuse the id.
            if (languageCounter == 0)
                return null;

            sb.Append("</cG>");

            // The counter is advanced after the XML is built. AddEntryToDatabase therefore inserts
            // with the counter minus 1. For example, id 5 is built here, the counter becomes 6,
            // and 5 is stored.
            _entryCounter += 1;

            return sb.ToString();
        }


        /// <summary>
        /// Creates the language section of the xml that will be blobbed into the mtConcepts table.
        /// </summary>
        /// <param name="language">The language object containing the data.</param>
        /// <returns>The xml content.</returns>
        private string CreateLanguageXml(GlossaryLanguage language)
        {
            StringBuilder sb = new StringBuilder();
            // The language code is transcoded to FenlaTra encoding for lang, and the language
            // name is stored as type.
            sb.Append(string.Format("<lG><l lang=\"{0}\" type=\"{1}\"></l>", 
                Languages.LanguageFinder.Transcode(language.Code, Interfaces.tLanguageEncoding.FenlaTra), language.Name));

            foreach (GlossaryField f in language.Fields)
            {
                if (_templateFields == null || _templateFields.Find(
                    delegate(FieldDefinition fd) 
                    { 
                        return f.Name == fd.Name && fd.FieldType == FieldDefinition.tFieldType.IndexField; 
                    }) != null)
                {
                    sb.Append(CreateFieldXml(f));
                }
            }

            foreach (GlossaryTerm term in language.Terms)
            {
                sb.Append(CreateTermXml(term));
            }

            sb.Append("</lG>");

            return sb.ToString();
        }

        /// <summary>
        /// Create the xml content for a single term.
        /// </summary>
        /// <param name="term">Term object with the data.</param>
        /// <returns>The requested xml.</returns>
        private string CreateTermXml(GlossaryTerm term)
        {
            StringBuilder sb = new StringBuilder();

            // An empty term produces no tG element, but the term counter is still advanced.
            if (!string.IsNullOrEmpty(term.Text))
            {
                string termText = ApplicationSettings.Instance.UseRawMode ? term.Text : ImportFileCreator.EscapeXml(term.Text);
                sb.Append(string.Format("<tG><t>{0}</t>", termText));

                if (term.History == null)
                    sb.Append(CreateTransactionXml(_currentEntryHistory));
                else
                    sb.Append(CreateTransactionXml(term.History));

                foreach (GlossaryField f in term.Fields)
                {
                    if (_templateFields == null || _templateFields.Find(
                        delegate(FieldDefinition fd)
                        {
                            return f.Name == fd.Name && fd.FieldType == FieldDefinition.tFieldType.TermField;
                        }) != null)
                    {
                        sb.Append(CreateFieldXml(f));
                    }
                }

                sb.Append("</tG>");
            }

           _termCounter += 1;
           return sb.ToString();
        }


        /// <summary>
        /// Create the xml content for a single field.
        /// </summary>
        /// <param name="field">Field object containing the data.</param>
        /// <returns>The requested xml.</returns>
        private string CreateFieldXml(GlossaryField field)
        {
            bool hasMedia = ProcessMedia(field);

            StringBuilder sb = new StringBuilder();

            // Empty fields are skipped unless CreateEmptyFields is set. A media blob may already
            // have been stored for the field at this point.
            if (!string.IsNullOrEmpty(field.Value) || ApplicationSettings.Instance.CreateEmptyFields)
            {
                string media = "";

                // The multimedia attribute takes the current media counter, which is the objectid
                // just used in AddMediaToDatabase. The counter is then advanced to the next id.
                if (hasMedia)
                    media = string.Format(" multimedia=\"{0}\"", _mediaCounter++);

                string fieldValue = ApplicationSettings.Instance.UseRawMode ? field.Value : ImportFileCreator.EscapeXml(field.Value);

                //first look up to configuration picklist setting
                if (_fields.Any(f => f.Name == field.Name && f.FieldContent == FieldDefinition.tFieldContent.Picklist))
                {
                    // Picklist values are stored separated by "|", so the configured separator is
                    // replaced with it.
                    fieldValue = fieldValue.Replace(ApplicationSettings.Instance.PicklistSeparator, "|");
                }

                if (ApplicationSettings.Instance.DetectWebLinks)
                    fieldValue = DetectHyperlinks(fieldValue);

                sb.Append(string.Format("<dG{0}><d type=\"{1}\">{2}</d>", media, field.Name, fieldValue));

                // Nested subfields are written recursively inside the same dG.
                foreach (GlossaryField f in field.Fields)
                {
                    sb.Append(CreateFieldXml(f));
                }

                sb.Append("</dG>");
            }

            return sb.ToString();
        }


        /// <summary>
        /// Method finds hyperlinks in the field content and creates markup to make them hyperlinks in the database.
        /// </summary>
        /// <param name="fieldContent">The current field content.</param>
        /// <returns>Content enriched with xml markup to establish hyperlinks.</returns>
        private string DetectHyperlinks(string fieldContent)
        {
            // Trimming happens before matching, so the match indexes refer to the trimmed text.
            fieldContent = fieldContent.Trim();
            MatchCollection matches = _hyperlinkRegex.Matches(fieldContent);

            Dictionary<string, string> replacements = new Dictionary<string, string>();
            foreach (Match item in matches)
            {
                //Do not process urls which have already processed
                if (IsWebLinkUrlWrapped(_hyperlinkRegexWrapped, item, fieldContent) || IsWebLinkUrlWrapped(_hyperlinkRegexEscaped, item, fieldContent))
                    continue;

                var text = item.Value;
                // Trailing commas, quotes and whitespace are cut from the link target, while the
                // visible text keeps the full match.
                var cleanText = text.Trim(',', '"', ' ', '\t', '\r','\n');//Url address can contain some special symbols at the end. Like ',' or '"'. We trim them
                var wrappedText = string.Format("<xref Ulink = \"{0}\">{1}</xref>", cleanText, text);
                // Keying by the matched text collapses repeated links, so each distinct link is
                // replaced only once.
                replacements[text] = wrappedText;
            }

            foreach (var replacement in replacements)
            {
                // Replace changes every occurrence of the key, including any occurrences inside
                // other, longer matches.
                fieldContent = fieldContent.Replace(replacement.Key, replacement.Value);
            }

            return fieldContent;
        }

        /// <summary>
        /// The method checks that the matched hyperlink is already an url by processing before. Like xref Ulink entity
        /// </summary>
        /// <param name="matcher">Regex with the expression</param>
        /// <param name="webMatch">The matched hyperlink</param>
        /// <param name="text">Field content which is analized</param>
        /// <returns>True if the hyperlink is already wrapped to an url</returns>
        private bool IsWebLinkUrlWrapped(Regex matcher, Match webMatch, string text)
        {
            var ulinkMatches = matcher.Matches(text);
            foreach (Match ulinkMatch in ulinkMatches)
            {
                int begin = ulinkMatch.Index;
                int end = begin + ulinkMatch.Length;
                // The end bound is inclusive, so a match that starts right after a wrapped link is
                // also treated as inside it.
                bool isInside = webMatch.Index >= begin && webMatch.Index <= end;
                if (isInside)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Method finds all the data for the history element and formats it for inclusion in the output xml file.
        /// </summary>
        /// <param name="history">The history element that is to be converted.</param>
        /// <returns>The requested xml fragment..</returns>
        private string CreateTransactionXml(GlossaryHistory history)
        {
            // The history is completed first, so the names and dates used below are filled in.
            history = Helpers.HistoryTools.CompleteHistory(history);

            return string.Format("<trG><tr type=\"origination\">" + history.CreationName + "</tr>" + "<dt>" + history.CreationDate + "</dt>" + "</trG>" +
                                 "<trG><tr type=\"modification\">" + history.ModificationName + "</tr>" + "<dt>" + history.ModificationDate + "</dt>" + "</trG>");
        }


        /// <summary>
        /// Function checks if given field represents media type and if so, adds the record to the database.
        /// </summary>
        /// <param name="field">Object to inspect.</param>
        /// <returns>Returns true if the field contains any media.</returns>
        private bool ProcessMedia(GlossaryField field)
        {
            if (!_mediaFields.Contains(field.Name))
                return false;
            
            string tbname = Path.GetFileNameWithoutExtension(_outputPath);
            // Media files are expected in a folder named media_ followed by the termbase name,
            // next to the output file, with the field value as the file name.
            var mediaPath = Path.GetDirectoryName(_outputPath) + "\\media_" + tbname + "\\" + field.Value;
            // A missing file is not stored as media. The field is then written as plain text.
            if (!File.Exists(mediaPath))
                return false;

            // The blob type is the file extension without its dot. A file with no extension would
            // make Substring throw.
            AddMediaToDatabase(CreateXmlBlob((mediaPath)), Path.GetExtension(mediaPath).Substring(1));
            return true;
        }

        /// <summary>
        /// Function creates the xml that takes the place of the tMediaXML blob in the mtBlobs table.
        /// </summary>
        /// <param name="mediaPath"> Path to file of the field.</param>
        private string CreateXmlBlob(string mediaPath)
        {
            // The file bytes are embedded as base64 in the bin.base64 element.
            string result = "<?xml version=\"1.0\"?>\n<root xmlns:dt=\"urn:schemas-microsoft-com:datatypes\"><file1 dt:dt=\"bin.base64\">";
            FileStream file = new FileStream(mediaPath, FileMode.Open);

            using (MemoryStream ms = new MemoryStream())
            {
                file.CopyTo(ms);
                result += Convert.ToBase64String(ms.ToArray());
            }
            file.Close();
            result += "\n</file1></root>";

            return result;
        }

        /// <summary>
        /// Opening a database connector object and a transaction ready for use.
        /// </summary>
        /// <param name="path"> Path to database.</param>
        private void OpenDbConnection(string path)
        {
            // The Jet 4.0 OLE DB provider is used to open the database file.
            string dbProvider = "Provider=Microsoft.Jet.OLEDB.4.0;";
            string dataSource = "Data Source=" + path;
            _oleConnector = new OleDbConnection(dbProvider + dataSource);

            _oleConnector.Open();

            _oleTransaction = _oleConnector.BeginTransaction();
        }

        /// <summary>
        /// Updates internal database ID related values.
        /// </summary>
        private void UpdateUniqueIDs()
        {
            OleDbCommand command = new OleDbCommand("UPDATE UniqueIDs SET theID=? WHERE theName='concept'", _oleConnector);
            // The counters here are the next free ids, because every counter is advanced after
            // use.
            command.Parameters.AddWithValue("theID", _entryCounter);
            command.Transaction = _oleTransaction;

            command.ExecuteNonQuery();
            command.Dispose();

            var termCommand = new OleDbCommand("UPDATE UniqueIDs SET theID=? WHERE theName='term'", _oleConnector);
            termCommand.Transaction = _oleTransaction;
            termCommand.Parameters.AddWithValue("theID", _termCounter);

            termCommand.ExecuteNonQuery();
            termCommand.Dispose();

            var blobCommand = new OleDbCommand("UPDATE UniqueIDs SET theID=? WHERE theName='blob'", _oleConnector);
            blobCommand.Transaction = _oleTransaction;
            blobCommand.Parameters.AddWithValue("theID", _mediaCounter);

            blobCommand.ExecuteNonQuery();
            blobCommand.Dispose();
        }

        /// <summary>
        /// Adds a single concept record to Termbase during creation step.
        /// </summary>
        /// <param name="entryXml">Blob representing entry in xml format.</param>
         private void AddEntryToDatabase(string entryXml)
        {
            OleDbCommand command = new OleDbCommand("INSERT INTO [mtConcepts] ([conceptid], [text], [incomplete]) values (?, ?, '0')", _oleConnector);
            command.Transaction = _oleTransaction;
            // The entry counter was already advanced in CreateEntryXml, so subtracting 1 gives the
            // id of this entry.
            command.Parameters.AddWithValue("conceptid", _entryCounter - 1);
            command.Parameters.AddWithValue("text", entryXml);

            try
            {
                command.ExecuteNonQuery();
            }
            finally
            {
                command.Dispose();
            }
        }

        /// <summary>
        /// Adds a mediafield record to Termbase during creation step.
        /// </summary>
        /// <param name="blob"> Blob representing media field of entry.</param>
        /// <param name="name">Name of field.</param>
        private void AddMediaToDatabase(string blob, string name)
        {
            OleDbCommand command = new OleDbCommand("INSERT INTO [mtBlobs] ([objectid], [conceptid], [blob], [name]) values (?, ?, ?, ?)", _oleConnector);
            command.Transaction = _oleTransaction;
            command.Parameters.AddWithValue("objectid", _mediaCounter);
            // Media is stored while the entry XML is still being built, before the counter is
            // advanced. This value is therefore the id of the current entry.
            command.Parameters.AddWithValue("conceptid", _entryCounter);
            command.Parameters.AddWithValue("blob", blob);
            command.Parameters.AddWithValue("name", name);

            command.ExecuteNonQuery();
            command.Dispose();
        }

        /// <summary>
        /// Prepares the template and checks the fields described within.
        /// </summary>
        private void InitTemplate()
        {
            bool useTemplate = ConversionSettings.GetBoolSetting(ConversionSettings.XpathUseTermbaseTemplate, "false");
            string templatePath = ConversionSettings.GetSetting(ConversionSettings.XpathTermbaseTemplate, null);

            // Both the template flag and a non-empty path are needed before a template path is
            // kept.
            if (useTemplate & !string.IsNullOrEmpty(templatePath))
            {
                _templateFilePath = templatePath;
                
            }
            else
                _templateFilePath = null;
        }


        private void CreateTermbase(string outputPath, List<FieldDefinition> orgfields)
        {
            List<FieldDefinition> newFields = new List<FieldDefinition>();
            foreach (var fd in orgfields)
            { 
                //Remove unsupported languages
                if (fd.FieldType == FieldDefinition.tFieldType.Language)
                {
                    if (_languages.Any(l => l.Name == fd.Name))
                    {
                        newFields.Add(fd);
                    }
                    else
                        continue;
                }
                else
                    newFields.Add(fd);
            }

            // This setting replaces any template path that was chosen in InitTemplate.
            if (ApplicationSettings.Instance.UseTermbaseTemplate)
                _templateFilePath = ApplicationSettings.Instance.TermbaseTemplate;
            else
                _templateFilePath = null;

            if (string.IsNullOrWhiteSpace(_templateFilePath))
                _termbaseHandler.CreateTermbase(outputPath, newFields);
            else
            {
                // The verification can throw NoFieldsException to stop the conversion. Its
                // returned list is not used here.
                VerifyFields(newFields); //need terbase template, so check fields
                _termbaseHandler.CreateTermbase(outputPath, _templateFilePath);

                GarletorTbReader reader = new GarletorTbReader();
                // The template field list is what the Create*Xml methods use to filter fields. It
                // stays null when no template is used.
                _templateFields = reader.GetFieldsFromTemplate(_templateFilePath);
            }
        }

        /// <summary>
        /// Verifies the given data fields against termbase template
        /// </summary>
        /// <param name="dataFields">List of field definitions that describe the data content.</param>
        /// <returns>List of data fields that exist in the template.</returns>
        private List<FieldDefinition> VerifyFields(List<FieldDefinition> dataFields)
        {
            string templatePath = _templateFilePath;
            GarletorTbReader reader = new GarletorTbReader();
            List<FieldDefinition> termbaseFields = reader.GetFieldsFromTemplate(templatePath);

            // Trim the data fields to include only those that already exist in the template
            List<FieldDefinition> correctFields = dataFields.FindAll(delegate(FieldDefinition f)
            {
                // Contains relies on the equality that FieldDefinition defines.
                return termbaseFields.Contains(f);
            });

            // A template that shares no language with the data makes the conversion fail.
            if (correctFields.Find(delegate(FieldDefinition def) { return def.FieldType == FieldDefinition.tFieldType.Language; }) == null)
            {
                Reports.Error(ResourceLibrary.GetString("ErrorTemplateNoLanguages"));
                throw new NoFieldsException();
            }

            // When dialogs are hidden, skipped fields are dropped without asking.
            if (!ApplicationSettings.Instance.HideDialogs && correctFields.Count < dataFields.Count)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(ResourceLibrary.GetString("WarningTemplateSkipFields") + "\n");

                foreach (FieldDefinition fd in dataFields.Except(correctFields))
                {
                    sb.Append("\n" + fd.Name);
                }

                sb.Append("\n\n" + ResourceLibrary.GetString("AskContinueConversion"));

                if (Reports.AskYesNo(sb.ToString(), ResourceLibrary.GetString("TitleDataLoss")) == DialogResult.No)
                    throw new NoFieldsException();
            }

            return correctFields;
        }

        /// <summary>
        /// Returns field list without duplicated field names (ignoring case).
        /// </summary>
        /// <param name="fields">Field list required cleaning.</param>
        private List<FieldDefinition> CleanDuplicateFields(List<FieldDefinition> fields)
        {
            List<FieldDefinition> result = new List<FieldDefinition>();
            foreach (var f in fields)
            {
                // Two fields count as duplicates only if their names match regardless of case and
                // their field types are the same. The first one found is kept.
                if (!result.Any(sf => f.Name.Equals(sf.Name, StringComparison.CurrentCultureIgnoreCase) && f.FieldType == sf.FieldType))
                    result.Add(f);
            }
            return result;
        }
    }
}
