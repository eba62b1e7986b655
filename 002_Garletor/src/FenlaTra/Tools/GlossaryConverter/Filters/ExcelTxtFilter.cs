/*
 * Provides the "Excel TXT" filter, which registers .txt as its read and write type and creates its
 * writer lazily. The writer is wrapped in MultiBilingualWriter when ForceBilingual is set.
 * Instance returns a new filter, so each caller gets its own writer.
 */
using System;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	public class ExcelTxtFilter : ExcelFilter
	{
		public ExcelTxtFilter()
			: base()
		{
			Name = "Excel TXT";
			WriteType = new FileType("txt", "Excel TXT");
			_ReadTypes.Add(new FileType("txt", "Excel TXT"));
			if (ApplicationSettings.Instance.ForceBilingual == true)
			{
				_Writer = new Lazy<IEntryWriter>(delegate() { return new MultiBilingualWriter<ExcelWriter>(); });
			}
			else
			{
				_Writer = new Lazy<IEntryWriter>(delegate() { return new ExcelWriter(); });
			}
		}

		public override IFilter Instance
		{
			get { return new ExcelTxtFilter(); }
		}
	}
}
