/*
 * Writes the glossary as an Excel workbook through the shared writer base. On finishing, it sizes
 * the columns and names sheet 1 "Glossary" before the base finalisation runs.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System.Collections.Generic;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class Excel200xWriter : ExcelWriter
    {
        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            _outputPath = outputPath;
            base.Initialise(outputPath, fields, attributes);
        }

		public override void Finalise()
        {
			var handler = _excelHandler;

			try
			{
				if (handler != null)
                {
					handler.AutoAdjustColumnWidth();
					handler.NameSheet(1, "Glossary");
				}
			}
			catch
			{
				throw;
			}
			finally
			{
				// Base finalisation runs whether or not the sizing or naming step throws.
				base.Finalise();
			}
		}
    }
}
