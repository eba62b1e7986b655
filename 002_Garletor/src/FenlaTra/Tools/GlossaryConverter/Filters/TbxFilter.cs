/*
 * Describes the TBX glossary format: .tbx and .xml files are read through a lazily created stream
 * reader, and .tbx files are written through a writer picked once, at construction, from the
 * bilingual setting.
 */
using System;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters;

public class TbxFilter : FilterBase
{
	/// <summary>
	/// Each access builds a new filter, so callers never share one instance's reader or writer.
	/// </summary>
	public override IFilter Instance => new TbxFilter();

	public override bool XmlFormat => true;

	public override bool KnowsLanguages => false;

	public override bool KnowsFields => true;

	public override tLanguageEncoding LanguageEncoding => tLanguageEncoding.PlainText;

	public TbxFilter()
	{
		Name = "Term Base eXchange V2";
		WriteType = new FileType("tbx", "TBX (Term Base eXchange V2)");
		_ReadTypes.Add(new FileType("tbx", "TBX (Term Base eXchange V2)"));
		_ReadTypes.Add(new FileType("xml", "TBX (Term Base eXchange V2)"));
		_Reader = new Lazy<IEntryReader>(() => new TbxStreamReader());
		// The setting is checked only here, so changing it later does not affect filters already
		// constructed.
		if (ApplicationSettings.Instance.ForceBilingual)
		{
			_Writer = new Lazy<IEntryWriter>(() => new MultiBilingualWriter<TbxWriter>());
		}
		else
		{
			_Writer = new Lazy<IEntryWriter>(() => new TbxWriter());
		}
	}
}
