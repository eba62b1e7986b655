/*
 * Describes the Passolo glossary format to the converter: one file type, "glo", for both reading
 * and writing, a tabular layout, ISO language codes, and no language or field metadata.
 */
using System;
using System.Windows.Forms;
using System.Windows;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	/// <summary>
	/// Represents the Passolo filter
	/// </summary>
	public class PassoloFilter : FilterBase
	{
		public PassoloFilter() : base()
		{
			// Lazy defers creating the reader or writer until first use.
			_Reader = new Lazy<IEntryReader>(() => { return new PassoloReader(); });

			// The setting is read once, when the filter is built; with ForceBilingual on,
			// PassoloWriter is wrapped in MultiBilingualWriter.
			if (ApplicationSettings.Instance.ForceBilingual)
			{
				_Writer = new Lazy<IEntryWriter>(() => { return new MultiBilingualWriter<PassoloWriter>(); });
			}
			else
			{
				_Writer = new Lazy<IEntryWriter>(() => { return new PassoloWriter(); });
			}

			Name = "Passolo Glossary";

			WriteType = new FileType("glo", "Passolo Glossary");

			_ReadTypes.Add(new FileType("glo", "Passolo Glossary"));
		}

		public override IFilter Instance
		{
			// Each call returns a new filter, so instances share no reader or writer.
			get { return new PassoloFilter(); }
		}

		public override bool KnowsLanguages
		{
			get { return false; }
		}

		public override bool KnowsFields
		{
			get { return false; }
		}

		public override bool TabularFormat
		{
			get { return true; }
		}


		public override tLanguageEncoding LanguageEncoding
		{
			get { return tLanguageEncoding.Iso; }
		}

	}

}
