using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	public class ExcelReader : ReaderBase
	{
		int _row;
		int _currentWorksheet;

		// The total number of rows in the spreadsheet
		int _totalRows;
		tExcelSynonymSupport _synonymSupport;
		int _syncColumn;
		Merger _merger;
		IExcelReadCore _core;
		List<FieldDefinition> _sheetHeaders;
		List<FieldDefinition> _allFields;


		public override void Initialise(string filePath)
		{
			base.Initialise(filePath);
			// Editor setting can change between exports so it must be checked every time initialisation happens.
			_synonymSupport = ApplicationSettings.Instance.ExcelSynonymSupport;

			_core = ExcelFactory.GetExcelReadCore(filePath);
			try
			{
				_core.Open(filePath);
			}
			catch
			{
				// If an error happens during _core.Open don't leave the file stream open.
				// This allows a CSV filter to fail on an Excel file cleanly.
				_core.Close();
				// The exception is rethrown after closing, so the caller still sees the failure.
				throw;
			}

			// Determines if the excel file is being read in fenlatras mode
			bool singleMergerMode = !(ApplicationSettings.Instance.ExcelSynonymSupport == tExcelSynonymSupport.MultiLine);
			_merger = new Merger(singleMergerMode);

			_currentWorksheet = 0;
			_syncColumn = -1;
		}

		public override void Finalise()
		{
			_core.Close();
		}

		public override int GetEntryNumber()
		{
			// Deducts one row per sheet from the used-row total to account for each sheet's header
			// row.
			return _totalRows - _core.GetSheetCount();
		}

		private List<string> _lineBuffer;

		public override GlossaryEntry Read()
		{
			if (_currentWorksheet == 0)
			{
				NextWorksheet();
			}

			GlossaryEntry e;
			if (_synonymSupport == tExcelSynonymSupport.MultiLine)
			{
				e = ReadSynced();
			}
			else
			{
				e = ReadSingle();
			}

			return e;
		}

		public GlossaryEntry ReadSynced()
		{
			// Read the entry from whatever is stored as current in _lineBuffer
			GlossaryEntry e;
			string syncTerm;
			e = ReadSingle(out syncTerm);

			// Check the next line and see if it is the same entry
			while (_lineBuffer != null && (_lineBuffer[_syncColumn] == syncTerm || string.IsNullOrEmpty(_lineBuffer[_syncColumn])))
			{
				// In case it's empty, fill the next row entry with this row's
				if (string.IsNullOrEmpty(_lineBuffer[_syncColumn]))
				{
					// Filling the blank cell keeps the merged row consistent with the sync term of
					// the entry it is merged into.
					_lineBuffer[_syncColumn] = syncTerm;
				}

				// Yes it's the same entry on the next line - read it in
				GlossaryEntry e2 = ReadSingle();
				// The merged row shares the first row's history, so merging does not bring in a
				// second history.
				e2.History = e.History;
				_merger.MergeEntries(e, e2);
			}

			return e;
		}

		public GlossaryEntry ReadSingle(out string syncTerm)
		{
			// Default value you aren't doing sync
			syncTerm = null;

			List<string> rowCells = ReadCleanedRow();
			if (rowCells == null)
			{
				if (NextWorksheet())
				{
					rowCells = ReadCleanedRow();
				}
				if (rowCells == null)
				{
					return null;
				}
			}

			for (int i = rowCells.Count; i < _sheetHeaders.Count; i++)
			{
				rowCells.Add("");
			}

			if (_synonymSupport == tExcelSynonymSupport.MultiLine && _syncColumn > -1)
			{
				syncTerm = rowCells[_syncColumn];
			}

			GlossaryEntry entry = new GlossaryEntry();
			AddLanguages(entry, rowCells);
			// Add any history fields that also have language fields to move themselves too
			ExcelHistory.AddEntryHistory(entry, rowCells, _sheetHeaders);
			return entry;
		}

		public GlossaryEntry ReadSingle()
		{
			List<string> rowCells = ReadCleanedRow();
			if (rowCells == null)
			{
				if (NextWorksheet())
				{
					rowCells = ReadCleanedRow();
				}
				if (rowCells == null)
				{
					return null;
				}
			}

			// Short rows are padded to the header count, so CountFields can index every header
			// column of the row.
			for (int i = rowCells.Count; i < _sheetHeaders.Count; i++)
			{
				rowCells.Add("");
			}

			GlossaryEntry entry = new GlossaryEntry();
			AddLanguages(entry, rowCells);
			// Add any history fields that also have language fields to move themselves too
			ExcelHistory.AddEntryHistory(entry, rowCells, _sheetHeaders);
			return entry;
		}

		private bool NextWorksheet()
		{
			// Loop through all the Worksheets, but stop just incase there are none with data in
			do
			{
				// If it's on the last one - return false, because no more exist
				if (_currentWorksheet == _core.GetSheetCount())
				{
					return false;
				}
				_currentWorksheet++;

				// Skip over hidden sheets
				if (_core.IsSheetHidden(_currentWorksheet))
				{
					continue;
				}

				// Skip over empty sheets
				if (_core.GetRowsPerSheet(_currentWorksheet) == 0)
				{
					continue;
				}

				break;
			} while (_currentWorksheet <= _core.GetSheetCount());

			_row = 1;
			_sheetHeaders = GetHeaders(_currentWorksheet, true);
			// The header row of the new sheet is consumed here so the next read returns data.
			ReadCleanedRow(); // To skip over the headers

			foreach (FieldDefinition field in _sheetHeaders)
			{
				// Find matching field in file and reconcile name to ensure correct
				// capitalisation.
				FieldDefinition fileField = _allFields.Find(
					item => String.Compare(item.Name, field.Name, true) == 0 && (item.FieldType == field.FieldType || field.FieldType == FieldDefinition.tFieldType.Unknown));
				if (fileField != null)
				{
					field.Set(fileField);
				}
			}

			return true;
		}

		private List<string> ReadCleanedRow()
		{
			// Move to the next worksheet when this one is empty
			if (_row > _core.GetRowsPerSheet(_currentWorksheet))
			{
				return null;
			}

			List<string> result;
			if (_lineBuffer == null)
			{
				result = _core.GetRow();
			}
			else
			{
				result = _lineBuffer;
			}

			// Read the next line to figure out if the file has ended
			_lineBuffer = _core.GetRow();
			if (result == null)
			{
				return null;
			}

			_row++;
			for (int i = 0; i < result.Count; i++)
			{
				if (result[i] == null)
				{
					result[i] = "";
				}
				// Lone LF line breaks inside a cell become CRLF, so "a\nb" becomes "a\r\nb". A
				// cell that already holds any CRLF is left as it is, so its existing CRLF pairs
				// are not doubled.
				if (result[i].Contains('\n') && !result[i].Contains("\r\n"))
				{
					result[i] = result[i].Replace("\n", "\r\n");
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the largest synonym count found in the columns after a language column, up to
		/// the next language column. PadTerms uses it so every term field value has a term to
		/// attach to.
		/// </summary>
		private int CountFields(int firstFieldColumn, List<string> fields)
		{
			int max = 0;
			for (int i = firstFieldColumn; i < _sheetHeaders.Count; i++)
			{
				if (_sheetHeaders[i].FieldType == FieldDefinition.tFieldType.Language)
				{
					break;
				}
				if (fields[i] == null)
				{
					continue;
				}

				string[] synonyms = SplitSynonyms(fields[i]);
				if (synonyms.Length > max)
				{
					max = synonyms.Length;
				}
			}
			return max;
		}

		/// <summary>
		/// Pads a language's synonym list to max entries, using the first non-empty term. With ";"
		/// as separator and max 4, "a;;b" gives "a;a;b;a". First() throws when every part is empty,
		/// for example a cell holding only ";".
		/// </summary>
		private string PadTerms(string termString, int max)
		{
			string[] terms = SplitSynonyms(termString);
			string first = terms.First(t => t != "");
			List<string> list = new List<string>(max);
			int i = 0;
			for (; i < terms.Length; i++)
			{
				if (terms[i] == "")
				{
					list.Add(first);
				}
				else
				{
					list.Add(terms[i]);
				}
			}
			for (; i < max; i++)
			{
				list.Add(first);
			}

			return string.Join(ApplicationSettings.Instance.SynonymSeparator, list);
		}

		void AddLanguages(GlossaryEntry entry, List<string> rowCells)
		{
			// Stays true until the first language column is reached. Until then, entry-level
			// fields are taken without a current language. After that, non-language fields are
			// dropped when no language is current.
			bool firstLanguageFound = true;

			int fieldIndex = 0;
			GlossaryLanguage currentLanguage = null;
			List<List<GlossaryField>> subFields = new List<List<GlossaryField>>();
			foreach (FieldDefinition header in _sheetHeaders)
			{
				string fieldValue = null;
				if (fieldIndex < rowCells.Count)
				{
					fieldValue = rowCells[fieldIndex];
				}
				fieldIndex++;

				if (string.IsNullOrWhiteSpace(fieldValue))
				{
					fieldValue = null;
				}

				// Empty non-language cells are skipped unless empty fields are wanted. Language
				// columns always go through, so the current language is still updated.
				if (!ApplicationSettings.Instance.CreateEmptyFields && header.FieldType != FieldDefinition.tFieldType.Language && String.IsNullOrEmpty(fieldValue))
				{
					continue;
				}

				if (header.FieldType == FieldDefinition.tFieldType.Language)
				{
					// Flags when the first language is processed so the lack of language definition knows the parent entry has
					// been defined.
					firstLanguageFound = false;
				}

				if (header.Ignore)
				{
					// Process a history field if it is set as ignore in the field definition.
					if (header.FieldType == FieldDefinition.tFieldType.TermField && ExcelHistory.IsHistory(header.Name))
					{
						// Do nothing
					}
					else
					{
						if (header.FieldType == FieldDefinition.tFieldType.Language)
						{
							// Clearing the language makes the ignored language's following term
							// and index fields be skipped.
							currentLanguage = null;
						}

						continue;
					}
				}

				if (!firstLanguageFound && 
					header.FieldType != FieldDefinition.tFieldType.Language && 
					currentLanguage == null)
				{
					continue;
				}

				switch (header.FieldType)
				{
					case FieldDefinition.tFieldType.Language:
						{
							if (fieldValue == null)
							{
								currentLanguage = null;
								break;
							}

							string lName = FieldResolver.MakeNameSafe(header.Name);
							currentLanguage = entry.Languages.Find(l => l.Name == lName);

							if (currentLanguage == null)
							{
								currentLanguage = new GlossaryLanguage(header.LanguageCode, FieldResolver.MakeNameSafe(header.Name));
								entry.Languages.Add(currentLanguage);
							}

							if (ApplicationSettings.Instance.MultiFieldMode == tMultiFieldMode.MultipleTerms)
							{
								int maxCountFromOneCell = CountFields(fieldIndex, rowCells);
								fieldValue = PadTerms(fieldValue, maxCountFromOneCell);
							}

							AddTerms(currentLanguage, fieldValue);
							break;
						}
					case FieldDefinition.tFieldType.EntryField:
						// A fresh sub-field target list, so following S columns attach to this
						// field and not to an earlier one.
						subFields = new List<List<GlossaryField>>();
						AddAllFields(entry.Fields, subFields, header.Name, fieldValue ?? "");
						break;

					case FieldDefinition.tFieldType.IndexField:
						if (currentLanguage == null)
						{
							break;
						}
						subFields = new List<List<GlossaryField>>();
						AddAllFields(currentLanguage.Fields, subFields, header.Name, fieldValue ?? "");
						break;

					case FieldDefinition.tFieldType.TermField:
						if (currentLanguage == null)
						{
							break;
						}
						subFields = AddTermFields(currentLanguage, header.Name, fieldValue);
						break;

					case FieldDefinition.tFieldType.SubField:
						AddSubFields(subFields, header.Name, fieldValue ?? "");
						break;
				}
			}
		}

		private void AddTerms(GlossaryLanguage language, string term)
		{
			if (_synonymSupport == tExcelSynonymSupport.OneLine)
			{
				foreach (string t in SplitSynonyms(term))
				{
					language.Terms.Add(new GlossaryTerm(t.Trim()));
				}
			}
			else
			{
				language.Terms.Add(new GlossaryTerm(term));
			}
		}

		private void AddTermFieldsOneLine(GlossaryLanguage language, string header, ref string fieldValue, List<List<GlossaryField>> subFields)
		{
			string[] values = SplitSynonyms(fieldValue);

			if (ApplicationSettings.Instance.MultiFieldMode == tMultiFieldMode.MergeValues)
			{
				// Have to join up the arrays then redo them when they should merge
				for (int i = 0; i < values.Length; i++)
				{
					List<string> preList = values[i].Split(new string[] { ApplicationSettings.Instance.MultiFieldSeparator }, StringSplitOptions.RemoveEmptyEntries).ToList();
					values[i] = String.Join(ApplicationSettings.Instance.PicklistSeparator, preList.Distinct());
				}

				// If there's less terms than values, combine the extra values into one picklist val
				if (language.Terms.Count < values.Length)
				{
					for (int i = language.Terms.Count; i < values.Length; i++)
					{
						// In MergeValues mode, values beyond the term count are appended to the
						// last term's value. With 2 terms and values [x, y, z], the result is [x,
						// y|z], where "|" is the picklist separator.
						values[language.Terms.Count - 1] += ApplicationSettings.Instance.PicklistSeparator + values[i];
					}
					values = values.ToList().GetRange(0, language.Terms.Count).ToArray();
				}
			}

			int currentTerm = 0;
			foreach (string val in values)
			{
				if (currentTerm >= language.Terms.Count)
				{
					if (ApplicationSettings.Instance.MultiFieldMode == tMultiFieldMode.MultipleTerms)
					{
						break;
					}
					else
					{
						// Outside MultipleTerms mode, extra values keep landing on the last term.
						currentTerm -= 1;
					}
				}
				if (ApplicationSettings.Instance.ExcelSynonymSupport == tExcelSynonymSupport.MultiColumn)
				{
					// Ensure that you're always adding to the most recent term
					currentTerm = language.Terms.Count() - 1;
				}
				if (language.Terms.Count > 0)
				{
					if (ExcelHistory.IsHistory(header))
					{
						ExcelHistory.AddTermHistory(language.Terms[currentTerm], header, val.Trim());
					}
					else
					{
						AddAllFields(language.Terms[currentTerm].Fields, subFields, header, val);
					}
				}

				currentTerm++;
			}
		}

		private void AddTermFieldsMultiLine(GlossaryLanguage language, string header, ref string fieldValue, List<List<GlossaryField>> subFields)
		{
			if (language.Terms.Count > 0)
			{
				if (ExcelHistory.IsHistory(header))
				{
					ExcelHistory.AddTermHistory(language.Terms[0], header, fieldValue.Trim());
				}
				else
				{
					AddFields(language.Terms[0].Fields, header, fieldValue.Trim(), false);
					subFields.Add(language.Terms[0].Fields);
				}
			}
		}

		private List<List<GlossaryField>> AddTermFields(GlossaryLanguage language, string header, string fieldValue)
		{
			if (fieldValue == null)
			{
				fieldValue = "";
			}
			List<List<GlossaryField>> subFields = new List<List<GlossaryField>>();

			switch (_synonymSupport)
			{
				case tExcelSynonymSupport.None:
				case tExcelSynonymSupport.OneLine:
				case tExcelSynonymSupport.MultiColumn:
					AddTermFieldsOneLine(language, header, ref fieldValue, subFields);
					break;

				case tExcelSynonymSupport.MultiLine:
					AddTermFieldsMultiLine(language, header, ref fieldValue, subFields);
					break;
			}
			return subFields;
		}

		private string[] SplitSynonyms(string val)
		{
			if (ApplicationSettings.Instance.ExcelSynonymSupport == tExcelSynonymSupport.OneLine)
			{
				return val.Split(new string[] { ApplicationSettings.Instance.SynonymSeparator }, System.StringSplitOptions.None);
			}
			else
			{
				return new string[] { val };
			}
		}

		private void AddFields(List<GlossaryField> fields, string name, string value, bool subMode)
		{
			// Change Synonyms into Fenlatras when mixed existing fields are in use
			if (_synonymSupport == tExcelSynonymSupport.OneLine)
			{
				value = value.Replace(ApplicationSettings.Instance.SynonymSeparator, ApplicationSettings.Instance.MultiFieldSeparator);
			}

			if (ApplicationSettings.Instance.MultiFieldMode == tMultiFieldMode.MergeValues)
			{
				value = value.Replace(ApplicationSettings.Instance.MultiFieldSeparator, ApplicationSettings.Instance.PicklistSeparator);
			}

			int fieldValueIndex = 0; // For subfield iteration support
			List<List<GlossaryField>> listArray = new List<List<GlossaryField>>();
			if (subMode == true)
			{
				foreach (GlossaryField field in fields)
				{
					// Insert(0) reverses the order, so the most recently added parent field's
					// sub-list comes first.
					listArray.Insert(0, field.Fields);
				}
			}
			else
			{
				listArray.Add(fields);
			}

			foreach (string fieldValue in value.Split(new string[] { ApplicationSettings.Instance.MultiFieldSeparator }, System.StringSplitOptions.None))
			{
				GlossaryField newField = new GlossaryField(name, fieldValue);
				PicklistEditor.StorePicklistValue(newField);

				if (newField.IsInList(listArray[fieldValueIndex]) == false)
				{
					listArray[fieldValueIndex].Add(newField);
				}

				// The index stops at the last list, so surplus values all go to the last parent.
				if (fieldValueIndex < listArray.Count - 1) fieldValueIndex++;

				if (ApplicationSettings.Instance.MultiFieldMode == tMultiFieldMode.MergeValues)
				{
					// In MergeValues mode the separators have already been turned into picklist
					// separators, so only the single merged value is stored.
					break;
				}
			}
		}

		private void AddAllFields(List<GlossaryField> parentFields, List<List<GlossaryField>> previousSubFields, string header, string fieldValue)
		{
			AddFields(parentFields, header, fieldValue, false);
			List<GlossaryField> subFields = parentFields.FindAll(f => f.Name == header);

			previousSubFields.Add(subFields);
		}

		private void AddSubFields(List<List<GlossaryField>> previousSubFields, string name, string value)
		{
			string[] values;
			if (ApplicationSettings.Instance.MultiFieldMode == tMultiFieldMode.MergeValues)
			{
				values = new string[] { value };
			}
			else
			{
				values = value.Split(new string[] { ApplicationSettings.Instance.SynonymSeparator }, System.StringSplitOptions.None);
			}
			int listIndex = 0;
			for (int v = 0; v < values.Length; v++)
			{
				AddFields(previousSubFields[listIndex], name, values[v], true);
				// The index stops at the last parent list, so extra sub-values go to the last one.
				if (listIndex < previousSubFields.Count - 1) listIndex++;
			}
		}

		public override List<FieldDefinition> GetFields(IFilter filter)
		{
			_filter = filter;
			_allFields = GetAllHeaders();
			List<FieldDefinition> updatedNames = _allFields;
			List<FieldDefinition> allHistory = new List<FieldDefinition>();

			// History fields are kept out of field resolution and appended again afterwards.
			updatedNames = ExcelHistory.GetNonHistoryFields(_allFields);
			allHistory = ExcelHistory.GetHistoryFields(_allFields);

			// Only resolve fields when there is some (could all have been deleted as old history)
			if (_allFields.Count > 0)
			{
				_fieldResolver.ResolveFields(ref updatedNames, filter);
			}
			updatedNames.AddRange(allHistory);
			_allFields = updatedNames;

			_totalRows = GetUsedRows(_allFields);

			// on multiline mode you need to pick the appropriate sync key -- again rows are read from file and checks are made in code
			// to add multiple lines in one term entry
			if (_synonymSupport == tExcelSynonymSupport.MultiLine)
			{
				// MultiLine mode opens the first usable sheet now so the sync column can be chosen
				// from its headers. _currentWorksheet is then non-zero, so Read does not advance
				// again.
				NextWorksheet();
				SyncLanguageHandler _multisyncUI = new SyncLanguageHandler(_sheetHeaders);
				_syncColumn = _multisyncUI.SelectedIndex;
			}

			return _allFields.FindAll(f => !f.Ignore);
		}

		private int GetUsedRows(List<FieldDefinition> allFields)
		{
			int usedRows = 0;
			// Only sheets whose headers name a known, non-ignored language count toward the row
			// total.
			List<string> knownLanguages = allFields.FindAll((field) => field.FieldType == FieldDefinition.tFieldType.Language && !field.Ignore).ConvertAll((f) => f.Name.ToLower());
			// Only work out the number of rows for sheets visible to the user and have data
			for (int i = 1; i <= _core.GetSheetCount(); i++)
			{
				if (_core.IsSheetHidden(i))
				{
					continue;
				}

				if (_core.GetRowsPerSheet(i) == 0)
				{
					continue;
				}

				// Only process this worksheet if it contains one of our known languages
				foreach (FieldDefinition header in GetHeaders(i, false))
				{
					if (knownLanguages.Contains(header.Name.ToLower()))
					{
						usedRows += _core.GetRowsPerSheet(i);
						break;
					}
				}
			}
			return usedRows;
		}

		private List<FieldDefinition> GetAllHeaders()
		{
			List<FieldDefinition> allHeaders = new List<FieldDefinition>();
			// Only get the headers for sheets visible to the user and have data
			for (int i = 1; i <= _core.GetSheetCount(); i++)
			{
				if (_core.IsSheetHidden(i))
				{
					continue;
				}

				if (_core.GetRowsPerSheet(i) == 0)
				{
					continue;
				}

				// Headers are merged across sheets by name, ignoring case. The first sheet's
				// spelling and type win.
				allHeaders.AddRange(GetHeaders(i, false).FindAll(header => !allHeaders.Any(item => item.Name.Equals(header.Name, StringComparison.OrdinalIgnoreCase))));
			}

			// Set the column position so that the set fields can be determined - needed for multiline fields
			// When working with the converter app, the list of fields is compared to the written file and written back into a field definition
			// That all happens based on entire file, not sheet. So letting the setting happen after the sheet is processed won't be able to be
			// Re-written out confidently. This sets the position once - from the entire written sheet
			for (int i = 0; i < allHeaders.Count; i++)
			{
				// Positions are numbered across the merged header list of the whole file, not per
				// sheet.
				allHeaders[i].TabPosition = i;
			}

			return allHeaders;
		}

		List<FieldDefinition> GetHeaders(int sheet, bool allowDuplicates)
		{
			List<string> headers = _core.GetSheetHeaders(sheet);
			return GetHeadersFromColumnNames(headers, allowDuplicates);
		}

		List<FieldDefinition> GetHeadersFromColumnNames(List<string> headers, bool allowDuplicates)
		{
			// Trailing blank header cells are removed so they create no columns.
			for (int i = headers.Count - 1; i >= 0; i--)
			{
				if (!string.IsNullOrWhiteSpace(headers[i]))
				{
					break;
				}
				headers.RemoveAt(i);
			}

			FieldDefinition lastField = null;
			List<FieldDefinition> normalisedHeaders = new List<FieldDefinition>();
			foreach (string header in headers)
			{
				string normalisedHeader = FieldResolver.MakeTaggedNameSafe(header.Trim());

				if (String.IsNullOrEmpty(normalisedHeader))
				{
					if (allowDuplicates)
					{
						// The empty placeholder keeps header positions aligned with row cell
						// indices when reading rows.
						normalisedHeaders.Add(new FieldDefinition(""));
					}
					continue;
				}

				FieldDefinition field = CreateDefinition(lastField, normalisedHeader, allowDuplicates, normalisedHeaders);

				if (field != null)
				{
					normalisedHeaders.Add(field);
				}

				// Sub-field headers never become lastField, so consecutive S columns all attach to
				// the same parent.
				if (field == null || field.FieldType != FieldDefinition.tFieldType.SubField)
				{
					lastField = field;
				}
			}

			return normalisedHeaders;
		}

		FieldDefinition CreateDefinition(FieldDefinition previousField, string header, bool allowDuplicates, List<FieldDefinition> normalisedHeaders)
		{
			FieldDefinition field = new FieldDefinition(header);

			// Parse field headers specified in the tagged format
			if (header.StartsWith(">>") && header.Contains("<<"))
			{
				// Tagged headers look like ">>flags<<Name". The character just before "<<" gives
				// the type, and header[2] set to 'X' marks the field as ignored. ">>T<<Note" gives
				// TermField "Note". ">>XL<<English" gives an ignored Language "English".
				int pos = header.IndexOf("<<") + 2;
				field.Name = header.Substring(pos);

				// We have the closing delimiter (if not then just use as
				// entered by user for now)
				switch (header[pos - 3])
				{
					case 'E':
						field.FieldType = FieldDefinition.tFieldType.EntryField;
						break;
					case 'I':
						field.FieldType = FieldDefinition.tFieldType.IndexField;
						break;
					case 'T':
						field.FieldType = FieldDefinition.tFieldType.TermField;
						break;
					case 'S':
						field.FieldType = FieldDefinition.tFieldType.SubField;
						// The sub-field is attached to the most recent non-sub-field header.
						if (previousField != null)
						{
							previousField.SubFields.Add(field);
						}
						break;
					case 'L':
						field.FieldType = FieldDefinition.tFieldType.Language;
						break;
					case 'X':
					default:
						break;
				}

				// Check to see if the field needs to be ignored.
				if (header[2] == 'X')
				{
					field.Ignore = true;
				}
			}

			if (!allowDuplicates)
			{
				// Without duplicates allowed, a second header with the same name (ignoring case)
				// and the same type is dropped.
				if (normalisedHeaders.Find(item => String.Compare(item.Name, field.Name, true) == 0 && item.FieldType == field.FieldType) != null)
				{
					field = null;
				}
			}
			return field;
		}
	}
}
