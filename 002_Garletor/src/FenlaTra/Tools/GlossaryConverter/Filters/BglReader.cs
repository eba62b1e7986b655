/*
 * Turns the entries from BglParser into glossary entries with a source and a target language.
 * GetFields must run before Read, because it builds the field definitions that Read indexes into.
 * On its first call, GetFields scans the file for optional fields and then restarts the parser, so
 * reading begins at the first entry.
 */
using System;
using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	class BglReader : ReaderBase
	{
		List<FieldDefinition> _allFields;
		BglParser _parser;

		public override void Initialise(string filePath)
		{
			base.Initialise(filePath);

			_parser = new BglParser();
			_parser.Init(_filePath);
		}

		public override void Finalise()
		{
			_parser.Exit();
		}

		public override GlossaryEntry Read()
		{
			var entry = new GlossaryEntry();

			var block = _parser.GetBlock();
			if (block == null)
				return null;
			// The headword becomes the first source term unless it already appears among the
			// alternates.
			if (!block.Alternate.Contains(block.Source))
				block.Alternate.Insert(0, block.Source);
			entry.Languages.Add(ReadLanguage(block.Alternate, _allFields[0]));
			entry.Languages.Add(ReadLanguage(new[] { block.Target }, _allFields[1]));
			// The transcription is attached to the first source term, while part of speech is set
			// on the source language.
			if (block.Fields != null && block.Fields.ContainsKey("Transcription"))
				entry.Languages[0].Terms[0].Fields.Add(new GlossaryField("Transcription", block.Fields["Transcription"]));
			if (block.Fields != null && block.Fields.ContainsKey("Part of Speech"))
				entry.Languages[0].Fields.Add(new GlossaryField("Part of Speech", block.Fields["Part of Speech"]));

			return entry;
		}

		private GlossaryLanguage ReadLanguage(IEnumerable<string> terms, FieldDefinition fieldDefinition)
		{
			var language = new GlossaryLanguage(fieldDefinition.LanguageCode, fieldDefinition.Name);
			foreach (string text in terms)
				language.Terms.Add(new GlossaryTerm(text));

			return language;
		}

		public override List<FieldDefinition> GetFields(IFilter filter)
		{
			_filter = filter;

			if (_allFields == null)
			{
				// Restarts the parser so the scan sees the file from its first block, regardless
				// of what Read has already consumed.
				_parser.Exit();
				_parser.Init(_filePath);

				var scanFields = new HashSet<string>();
				List<string> fields;
				do
				{
					fields = _parser.ScanFields();
					if (fields == null)
						break;
					foreach (string fld in fields)
						if (!scanFields.Contains(fld))
							scanFields.Add(fld);
				} while ((scanFields.Count != 2) && (fields != null));
				_allFields = new List<FieldDefinition>();
				_allFields.Add(
					new FieldDefinition(_parser.SourceLng,
						FieldDefinition.tFieldType.Language));
				_allFields.Add(
					new FieldDefinition(_parser.TargetLng,
						FieldDefinition.tFieldType.Language));
				// Restarts again so the next Read gets the first entry instead of continuing after
				// the scan.
				_parser.Exit();
				_parser.Init(_filePath);
				if (scanFields.Contains("Part of Speech"))
					_allFields.Add(new FieldDefinition("Part of Speech", FieldDefinition.tFieldType.IndexField) { FieldContent = FieldDefinition.tFieldContent.Text });
				if (scanFields.Contains("Transcription"))
					_allFields.Add(new FieldDefinition("Transcription", FieldDefinition.tFieldType.TermField) { FieldContent = FieldDefinition.tFieldContent.Text });
				_fieldResolver.ResolveFields(ref _allFields, filter);
			}

			// Definitions that the resolver marks Ignore are kept internally but not returned.
			return _allFields.FindAll(f => !f.Ignore);
		}

		public override int GetEntryNumber()
		{
			return _parser.EntryCount;
		}
	}
}
