/*
 * Writes glossary entries to a spreadsheet through an IExcelWriteCore that ExcelFactory creates
 * for the output path: a header row, then one or more rows per entry. Initialise sorts the field
 * definitions into entry, index, term and sub-fields and computes every column position. Each
 * Write fills the _tmpRow buffer, CommitRow passes it to the core, and Finalise sizes the columns
 * and closes the core. In MultiColumn synonym mode the work runs in two phases. In the first
 * phase, Initialise and Write only hand data to a MultiColumnHandler. Finalise then calls
 * Initialise again with the buffered path, fields and attributes, and passes this writer to the
 * handler's Finalise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System.Windows.Controls;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	class ExcelWriter : BilingualWriterBase
	{
		protected IExcelWriteCore _core;
		/// <summary>
		/// _languageColumnMap maps a lowercased language name to the absolute column of its first
		/// term cell. The three field maps give a field's 1-based position within its own group:
		/// used as-is for entry fields, and added to a language column for index and term fields.
		/// </summary>
		protected Dictionary<string, int> _languageColumnMap;
		protected Dictionary<string, int> _entryFieldColumnMap;
		protected Dictionary<string, int> _indexFieldColumnMap;
		protected Dictionary<string, int> _termFieldColumnMap;
		/// <summary>
		/// The 1-based sheet row that CommitRow writes to. WriteSingleLine advances it before each
		/// commit.
		/// </summary>
		protected int _row;
		protected tExcelSynonymSupport _synonymSupport;
		protected string _synomymColumn;
		private List<FieldDefinition> _entryFields;
		private List<FieldDefinition> _indexFields;
		private List<FieldDefinition> _termFields;
		private List<FieldDefinition> _subFields;
		/// <summary>
		/// Start column of each language block, in the same order as _languages;
		/// InitMulticolumnHandler pairs the two lists by index.
		/// </summary>
		protected List<int> _languageColumns;
		/// <summary>
		/// Width of every row buffer, and the number of cells CommitRow sends for each row.
		/// </summary>
		protected int _totalColumns;
		/// <summary>
		/// Buffer for the row being built; AddCell stores column n at index n - 1, and cells that
		/// are never set stay null.
		/// </summary>
		private string[] _tmpRow;
		protected MultiColumnHandler _multiColumnHandler;
		protected char _delimiter;
		protected ExcelNPOIHandler _excelHandler;

		/// <summary>
		/// Header prefixes for entry, index, language, term and sub-field columns. WriteHeader
		/// resets all five, either to these values or to empty strings, depending on ExcelTags.
		/// </summary>
		private string _eTag = ">>E<<";
		private string _iTag = ">>I<<";
		private string _lTag = ">>L<<";
		private string _tTag = ">>T<<";
		private string _sTag = ">>S<<";

		public ExcelWriter()
			: base()
		{}

		public ExcelWriter(string source, string target)
			: base(source, target)
		{}

		public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
		{
            base.Initialise(outputPath, fields, attributes);
            _synonymSupport = ApplicationSettings.Instance.ExcelSynonymSupport;
            // The first MultiColumn call only creates the buffering handler and returns. The full
            // setup runs when FinaliseMultiColumn calls Initialise again, because by then the
            // handler already exists.
            if (InitMultiColumn(outputPath, fields, attributes))
            {
                return;
            }

            ExcelHistory.AddHistoryFields(fields);
			base.Initialise(outputPath, fields, attributes);
			_languageColumnMap = new Dictionary<string, int>();
			_entryFieldColumnMap = new Dictionary<string, int>();
			_indexFieldColumnMap = new Dictionary<string, int>();
			_termFieldColumnMap = new Dictionary<string, int>();
			_entryFields = new List<FieldDefinition>();
			_indexFields = new List<FieldDefinition>();
			_termFields = new List<FieldDefinition>();
			_subFields = new List<FieldDefinition>();
			if (_synonymSupport == tExcelSynonymSupport.MultiLine)
			{
				_synomymColumn = new SyncLanguageHandler(fields).SelectedColumn;
			}
			_totalColumns = 0;
			// Must run before InitHandler and WriteHeader, because it fills the field lists and
			// column maps and sets _totalColumns, all of which those two use.
			_languageColumns = GetLanguageColumns();
			if(_synonymSupport == tExcelSynonymSupport.MultiColumn)
			{
				_multiColumnHandler.InitFields(CountFields(_indexFields), CountFields(_termFields));
			}
			InitHandler();
			// If the header fails, Finalise closes the core that InitHandler has just opened, and
			// then the exception is rethrown.
			try
			{
				WriteHeader();
			}
			catch
			{
				Finalise();
				throw;
			}

			// The row counter advances before each commit, so data starts on row 2 after a header
			// and on row 1 when no header is written.
			if (ApplicationSettings.Instance.ForceBilingual == true && ApplicationSettings.Instance.ForceBilingualHeader == false)
				_row = 0;
			else
				_row = 1;
		}

        protected bool InitMultiColumn(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            // Returns true only on the first MultiColumn call, while no handler exists yet.
            if (_synonymSupport == tExcelSynonymSupport.MultiColumn && _multiColumnHandler == null)
            {
                _multiColumnHandler = new MultiColumnHandler(outputPath, fields, attributes);
                _multiColumnHandler.InitWriter();
                return true;
            }

            return false;
        }

        protected virtual void InitHandler()
        {
            // The core gets its term columns and total width before the spreadsheet is opened and
            // created.
            _core  = ExcelFactory.GetExcelWriteCore(_outputPath);
            _core.TermColumns = _languageColumns;
            _core.TotalColumns = _totalColumns;
			if (_synonymSupport == tExcelSynonymSupport.MultiColumn)
			{
                InitMulticolumnHandler();
            }
			_core.Open(_outputPath);
            _core.CreateSpreadSheet();
        }

        protected virtual void InitMulticolumnHandler()
        {
            // Rebuilds the term column list with one column per synonym, placing repetition j at
            // start + j * LanguageWidth; a language starting at column 3 with width 3 and two
            // synonyms gets columns 3 and 6.
            _core.TermColumns = new List<int>();
            int width = _multiColumnHandler.LanguageWidth;
            for (int i = 0; i < _languages.Count; i++)
            {
                int count = _multiColumnHandler.GetSynonymCount(_languages[i].Name);
                for (int j = 0; j < count; j++)
                {
                    _core.TermColumns.Add(_languageColumns.ElementAt(i) + j * width);
                }
            }
        }

		public override void Finalise()
		{
			if (_synonymSupport == tExcelSynonymSupport.MultiColumn)
			{
				// In phase 1 nothing has reached the sheet yet, so the second phase runs here,
				// before the core is closed.
				if (_multiColumnHandler.Phase1)
				{
					this.FinaliseMultiColumn();

					// All data has been processed, update spreadsheet to set correct columns widths so that
					// everything fits.
					if (_core != null)
						_core.AutoAdjustColumnWidth();
				}
			}

			// The null check covers a Finalise call made before InitHandler has created a core.
			if (_core != null)
			{
				_core.AutoAdjustColumnWidth();
				_core.Close();
				// After the core is closed, field settings are refreshed through a PicklistEditor
				// constructed with null arguments.
				PicklistEditor instance = new PicklistEditor(null, null);
				instance.UpdateFieldSettings();
			}
		}

		protected void FinaliseMultiColumn()
		{
			if (_synonymSupport != tExcelSynonymSupport.MultiColumn)
				return;

			// Phase1 is cleared before Initialise so that InitMultiColumn, which now sees an
			// existing handler, lets the full setup run, and so that later Write calls reach the
			// sheet.
			_multiColumnHandler.Phase1 = false;
			Initialise(_multiColumnHandler.BufferedOutputPath, _multiColumnHandler.BufferedFields, _multiColumnHandler.BufferedAttributes);
			_multiColumnHandler.Finalise(this);
		}

		private void WriteHeader()
		{
			// The header uses the same column order as GetLanguageColumns: entry fields first,
			// then each language block. Because of this, header positions match the stored maps.
			int column = 1;

			if (ApplicationSettings.Instance.ExcelTags)
			{
				_eTag = ">>E<<";
				_iTag = ">>I<<";
				_lTag = ">>L<<";
				_tTag = ">>T<<";
				_sTag = ">>S<<";
			}
			else
			{
				_eTag = "";
				_iTag = "";
				_lTag = "";
				_tTag = "";
				_sTag = "";
			}

			// With ForceBilingual and no bilingual header, no header row is started or committed.
			// Columns are still counted, so _languageColumnMap is still filled.
			if (ApplicationSettings.Instance.ForceBilingual == false || ApplicationSettings.Instance.ForceBilingualHeader == true)
				StartRow(_totalColumns);

			_tmpRow = new string[_totalColumns];

			//Entry fields
			foreach (FieldDefinition entryField in _entryFields)
			{
				column = AddField(column, _eTag, entryField);
			}

			//Separate fields per language
			foreach (FieldDefinition language in _languages)
			{
                // Every repetition of a language block gets its own header cells, but
                // _languageColumnMap keeps only the first repetition's column.
                int terms = 1;
                if (_multiColumnHandler != null)
                {
                    terms = _multiColumnHandler.Repetitions(language.Name);
                }
                for (int i = 0; i < terms; i++)
                {
                    if (!_languageColumnMap.Keys.Contains(language.Name.ToLower()))
                        _languageColumnMap[language.Name.ToLower()] = column;
                    if (ApplicationSettings.Instance.ForceBilingual == true && ApplicationSettings.Instance.ForceBilingualHeader == false)
                        column++;
                    else
                        AddCell(1, column++, _lTag + language.Name);

                    foreach (FieldDefinition indexField in _indexFields)
                    {
                        column = AddField(column, _iTag, indexField);
                    }

                    foreach (FieldDefinition termField in _termFields)
                    {
                        column = AddField(column, _tTag, termField);
                    }
                }
			}

			if (ApplicationSettings.Instance.ForceBilingual == true && ApplicationSettings.Instance.ForceBilingualHeader == false)
				return;

			// The header is row 1.
			_row = 1;
			CommitRow();

			if (_core != null && ApplicationSettings.Instance.PlainExcelMode == false)
			{
				_core.FormatHeader();
			}
		}

		/// <summary>
		/// Writes the field's header cell, then its sub-fields depth-first in the following
		/// columns, and returns the next free column. When there is no header, it only advances the
		/// column.
		/// </summary>
		private int AddField(int column, string tag, FieldDefinition field)
		{
			if (ApplicationSettings.Instance.ForceBilingual == true && ApplicationSettings.Instance.ForceBilingualHeader == false)
				column++;
			else
				AddCell(1, column++, tag + field.Name);
			foreach (FieldDefinition subfield in field.SubFields)
			{
				column = AddField(column++, _sTag, subfield);
			}

			return column;
		}

		/// <summary>
		/// Sorts the definitions into groups, records each field's position within its group, and
		/// returns each language's start column. A position is the group's running width minus the
		/// new field's sub-fields: with entry field A (two sub-fields) and then B, A gets 3 - 2 = 1
		/// and B gets 4 - 0 = 4. Dictionary.Add throws if a name appears twice in one group.
		/// </summary>
		private List<int> GetLanguageColumns()
		{
			List<int> start = new List<int>();
			int column = 1;
			foreach (FieldDefinition field in _fields)
			{
				switch (field.FieldType)
				{
					case FieldDefinition.tFieldType.IndexField:
						_indexFields.Add(field);
						_indexFieldColumnMap.Add(field.Name, CountFields(_indexFields) - CountSubFields(_indexFields[_indexFields.Count - 1]));
						break;
					case FieldDefinition.tFieldType.EntryField:
						_entryFields.Add(field);
						_entryFieldColumnMap.Add(field.Name, CountFields(_entryFields) - CountSubFields(_entryFields[_entryFields.Count - 1]));
						break;
					case FieldDefinition.tFieldType.TermField:
						_termFields.Add(field);
						_termFieldColumnMap.Add(field.Name, CountFields(_termFields) - CountSubFields(_termFields[_termFields.Count - 1]));
						break;
					case FieldDefinition.tFieldType.SubField:
						_subFields.Add(field);
						break;
				}
			}

			column += CountFields(_entryFields);
			// Moves the synonym language into the first language block. This reorders _languages
			// itself, and both the header and the row writers read that list.
			if (_synonymSupport == tExcelSynonymSupport.MultiLine)
			{
				int index = _languages.FindIndex(f => f.Name == _synomymColumn);
				if (index != -1)
				{
					FieldDefinition synonymLanguage = _languages[index];
					_languages.RemoveAt(index);
					_languages.Insert(0, synonymLanguage);
				}
			}
			// A block is one term column plus its index and term field columns, repeated once per
			// MultiColumn repetition. With two entry columns, two languages, one index field and
			// one term field, the starts are 3 and 6 and _totalColumns becomes 8.
			foreach (FieldDefinition language in _languages)
			{
                int terms = 1;
                if (_multiColumnHandler != null)
                {
                    terms = _multiColumnHandler.Repetitions(language.Name);
                }

                start.Add(column);
                for (int i = 0; i < terms; i++)
                {
                    column++;
                    column += CountFields(_indexFields);
                    column += CountFields(_termFields);
                }
			}

			_totalColumns = column - 1;
            return start;
		}

		/// <summary>
		/// Counts the columns a field list occupies: one per field plus every nested sub-field.
		/// </summary>
		private int CountFields(List<FieldDefinition> fields)
		{
			int count = 0;
			foreach (FieldDefinition field in fields)
			{
				count++;
				count += CountSubFields(field);
			}
			return count;
		}

		private int CountSubFields(FieldDefinition field)
		{
			int count = 0;
			foreach (FieldDefinition subField in field.SubFields)
			{
				count++;
				count += CountSubFields(subField);
			}
			return count;
		}
		
		public override void Write(GlossaryEntry entry)
		{
            // During MultiColumn phase 1 the entry only goes to the handler, and nothing is
            // written to the sheet here.
            if (_synonymSupport == tExcelSynonymSupport.MultiColumn && _multiColumnHandler.Phase1)
            {
                _multiColumnHandler.AddEntry(entry);
                return;
            }
			ExcelHistory.AddHistoryContent(entry.History, entry.Fields);
			if (ApplicationSettings.Instance.ExcelSynonymSupport == tExcelSynonymSupport.MultiLine)
			{
				WriteMultiLine(entry);
				return;
			}

			WriteSingleLine(entry);
		}

		private void WriteMultiLine(GlossaryEntry entry)
		{
			// If the synonym language is not an output language, rows are split by term index
			// across all languages; otherwise the synonym language's terms drive the rows.
			if (_languages.Find(l => l.Name == _synomymColumn) == null)
			{
				WriteMultiLineField(entry);
				return;
			}

			WriteMultiLineLanguage(entry);
		}

		private void WriteMultiLineLanguage(GlossaryEntry entry)
		{
			// maxTerms is the highest term count among the other languages, with a minimum of 1.
			// Each synonym term gets that many rows: two synonym terms and another language with
			// three terms give six rows, with all three of that language's terms repeated under
			// each synonym term.
			int maxTerms = 1;
			GlossaryLanguage synLang = entry.Languages.Find(l => l.Name == _synomymColumn);
			// If the entry has no synonym language, one is built from the field definition with a
			// single empty term, so the entry still produces rows.
			if (synLang == null)
			{
				FieldDefinition field = _languages.Find(l => l.Name == _synomymColumn);
				synLang = new GlossaryLanguage(field.LanguageCode, field.LanguageName);
				synLang.Terms.Add(new GlossaryTerm(""));
			}
			foreach (GlossaryLanguage language in entry.Languages)
			{
				if (!language.Name.Equals(_synomymColumn, System.StringComparison.CurrentCulture))
				{
					if (language.Terms.Count > maxTerms)
						maxTerms = language.Terms.Count;
				}
			}

			List<GlossaryLanguage> otherLanguages = entry.Languages.FindAll(l => l.Name != _synomymColumn);
			foreach (GlossaryTerm term in synLang.Terms)
			{
				for (int index = 0; index < maxTerms; index++)
				{
					GlossaryEntry tmp = new GlossaryEntry();
					// Entry fields and the synonym term go only into the first row of each group
					// unless SynonymRepeat is set; otherwise later rows leave those cells empty.
					if (index == 0 || ApplicationSettings.Instance.SynonymRepeat)
					{
						tmp.Fields.AddRange(entry.Fields);
						AddSingleTerm(tmp, synLang, term, true);
					}
                    foreach (GlossaryLanguage templateLanguage in otherLanguages)
                    {
                        if (index < templateLanguage.Terms.Count)
                        {
                            AddSingleTerm(tmp, templateLanguage, templateLanguage.Terms[index], index == 0);
                        }
                    }
					WriteSingleLine(tmp);
				}
			}
		}

		private void WriteMultiLineField(GlossaryEntry entry)
		{
			// Writes one row per term index, for as many rows as the language with the most terms.
			// With EN at two terms and DE at one, the second row holds only EN's second term, and
			// it has entry fields only if SynonymRepeat is set.
			int maxTerms = 1;
			foreach (GlossaryLanguage language in entry.Languages)
			{
				if (language.Terms.Count > maxTerms)
					maxTerms = language.Terms.Count;
			}

			for (int index = 0; index < maxTerms; index++)
			{
				GlossaryEntry tmp = new GlossaryEntry();
				if (index == 0 || ApplicationSettings.Instance.SynonymRepeat)
				{
					tmp.Fields.AddRange(entry.Fields);
				}
				foreach (GlossaryLanguage templateLanguage in entry.Languages)
				{
					if (index < templateLanguage.Terms.Count)
					{
						AddSingleTerm(tmp, templateLanguage, templateLanguage.Terms[index], index == 0);
					}
				}
				WriteSingleLine(tmp);
			}
		}
		
		/// <summary>
		/// Adds to the entry a new language built from the template, holding only the given term.
		/// Language fields are copied on the first row, outside MultiLine mode, or when
		/// SynonymRepeat is set.
		/// </summary>
		private void AddSingleTerm(GlossaryEntry entry, GlossaryLanguage templateLanguage, GlossaryTerm term, bool first = true)
		{
			GlossaryLanguage newLanguage = new GlossaryLanguage(templateLanguage);
			if (first == true || ApplicationSettings.Instance.ExcelSynonymSupport != tExcelSynonymSupport.MultiLine || ApplicationSettings.Instance.SynonymRepeat == true)
			{
				newLanguage.Fields.AddRange(templateLanguage.Fields);
			}
			newLanguage.Terms.Add(term);

			entry.Languages.Add(newLanguage);
		}

		private void WriteSingleLine(GlossaryEntry entry)
		{
			// A new buffer for each row keeps the previous row's cells from carrying over.
			_tmpRow = new string[_totalColumns];
			StartRow(_totalColumns);

			// CombineFields returns every defined entry field, with an empty value when the entry
			// lacks it, so each defined column is written on every row.
			Dictionary<string, string> foundValues = CombineFields(entry.Fields, _entryFields);
			foreach (string key in foundValues.Keys)
			{
				WriteField(_row, _entryFieldColumnMap[key], key, foundValues[key], entry.Fields, _entryFields);
			}

			foreach (GlossaryLanguage language in entry.Languages)
			{
                // Languages without a header column are skipped. The lookup uses the lowercased
                // name, matching the keys WriteHeader stored.
                if (_languageColumnMap.ContainsKey(language.Name.ToLower()))
                {
                    int fieldIndex = _languageColumnMap[language.Name.ToLower()];
                    // OneLine and MultiColumn write all terms; the other modes write only the
                    // first term, which fits MultiLine rows because they hold one term per
                    // language.
                    if (_synonymSupport == tExcelSynonymSupport.OneLine || _synonymSupport == tExcelSynonymSupport.MultiColumn)
                    {
                        AddTermsWithSynonyms(language, fieldIndex);
                    }
                    else
                    {
                        AddTermsNoSynonyms(language, fieldIndex);
                    }
                    foundValues = CombineFields(language.Fields, _indexFields);
                    // With MultiColumn and SynonymRepeat, each index field value is written into
                    // every term repetition, LanguageWidth columns apart; otherwise it is written
                    // once.
                    bool repeat = (ApplicationSettings.Instance.ExcelSynonymSupport == tExcelSynonymSupport.MultiColumn &&
                        ApplicationSettings.Instance.SynonymRepeat == true);
                    int offset = 0;
                    if (repeat)
                    {
                        offset = _multiColumnHandler.LanguageWidth;
                    }

                    foreach (string key in foundValues.Keys)
                    {
                        for (int j = repeat ? language.Terms.Count : 1, i = 0; i < j; i++)
                            WriteField(_row, fieldIndex + _indexFieldColumnMap[key] + i * offset, key, foundValues[key], language.Fields, _indexFields);
                    }
                }
			}

            _row++;
            CommitRow();
		}

		/// <summary>
		/// Writes the value, then each sub-field of its definition in the following columns. A
		/// sub-field's text joins every matching sub-field of the same-named fields, scanned from
		/// last to first, using MultiFieldSeparator; no separator is added after text that ends in
		/// "|". For example, sub-values a and b of one field with separator ";" give "a;b".
		/// </summary>
		private void WriteField(int row, int column, string name, string value, List<GlossaryField> fields, List<FieldDefinition> defs)
		{
			AddCell(row, column, value);
			FieldDefinition field = defs.Find(f => f.Name == name);

			for (int i = 0; i < field.SubFields.Count; i++)
			{
				FieldDefinition subdef = field.SubFields[i];
				List<GlossaryField> subfields = new List<GlossaryField>();
				string subfieldValue = "";
                for (int k = fields.Count - 1; k >= 0; k--)
                {
                    GlossaryField gf = fields[k];
                    if (gf.Name == name)
                    {
                        foreach (GlossaryField gfsub in gf.Fields.FindAll(f => f.Name == subdef.Name))
                        {
                            if (subfieldValue != "" && !subfieldValue.EndsWith("|"))
                                subfieldValue += ApplicationSettings.Instance.MultiFieldSeparator;
                            subfieldValue += gfsub.Value;
                        }
                    }
                }
				WriteField(row, ++column, subdef.Name, subfieldValue, subfields, field.SubFields);
			}
		}

		/// <summary>
		/// Writes only the first term, and leaves the cells empty when the language has no terms.
		/// </summary>
		private void AddTermsNoSynonyms(GlossaryLanguage language, int column)
		{
			if (language.Terms.Count == 0)
				return;
			List<GlossaryTerm> terms = new List<GlossaryTerm>() { language.Terms[0] };
			AddTerms(terms, column);
		}

		private void AddTermsWithSynonyms(GlossaryLanguage language, int column)
		{
            if (_synonymSupport == tExcelSynonymSupport.MultiColumn)
            {
                AddTermColumns(language.Terms, column);
                return;
            }
			AddTerms(language.Terms, column);
		}

        /// <summary>
        /// Each term and its fields go into their own repetition, LanguageWidth columns after the
        /// previous one. Term field columns follow that repetition's index field columns.
        /// </summary>
        private void AddTermColumns(List<GlossaryTerm> terms, int column)
        {
            int offset = _multiColumnHandler.LanguageWidth;
            foreach (GlossaryTerm term in terms)
            {
                AddCell(_row, column, term.Text);
                foreach (var field in term.Fields)
                {
                    WriteField(_row, column + CountFields(_indexFields) + _termFieldColumnMap[field.Name], field.Name, field.Value, term.Fields, _termFields);
                }
                column += offset;
            }
        }

		private void AddTerms(List<GlossaryTerm> terms, int column)
		{
			// All terms are merged into one term built from the term field definitions, with only
			// the first Merge call flagged. The result is written as a single cell plus its field
			// cells.
			GlossaryTerm newTerm = new GlossaryTerm(_termFields);
			bool first = true;
			foreach (GlossaryTerm term in terms)
			{
				newTerm.Merge(term, first);
				first = false;
			}

			AddCell(_row, column, newTerm.Text);
			foreach (var field in newTerm.Fields)
			{
				WriteField(_row, column + CountFields(_indexFields) + _termFieldColumnMap[field.Name], field.Name, field.Value, newTerm.Fields, _termFields);
			}
		}

		/// <summary>
		/// Starts every defined name with an empty value, then fills in the entry's values.
		/// Repeated names are joined: two fields "x" and "y" with separator ";" give "x;y". A name
		/// whose value is still empty is overwritten rather than joined, and names outside the
		/// definitions are kept as well.
		/// </summary>
		private Dictionary<string, string> CombineFields(List<GlossaryField> fields, List<FieldDefinition> allFields)
		{
			Dictionary<string,string> combined = new Dictionary<string,string>();
			foreach (var field in allFields)
			{
				combined[field.Name] = "";
			}
			foreach (var field in fields)
				if (combined.ContainsKey(field.Name) && combined[field.Name] != "")
					combined[field.Name] += ApplicationSettings.Instance.MultiFieldSeparator + field.Value;
				else
					combined[field.Name] = field.Value;

			return combined;
		}

		protected virtual void StartRow(int columns) => _core.StartRow(columns);

		/// <summary>
		/// Only fills the buffer; the row argument is unused here, and the sheet row is taken from
		/// _row when CommitRow runs.
		/// </summary>
		protected virtual void AddCell(int row, int column, string text)
		{
			_tmpRow[column - 1] = text;
		}

        /// <summary>
        /// Sends every buffered column, null cells included, to the core at _row, formats each
        /// cell, and then commits the row.
        /// </summary>
        protected virtual void CommitRow()
        {
            for (int u = 1; u <= _totalColumns; u++)
            {
                _core.AddCell(_row, u, _tmpRow[u - 1]);
                _core.FormatCell(_row, u);
            }
            _core.CommitRow();
        }
	}
}
