/*
 * Prepares headers for a glossary laid out with one row per language, using the fixed column names
 * id, Language and term. AdjustHeaders turns on the Language and term columns and makes term a
 * language field. It then reads data rows and inserts a language field for each distinct value in
 * the Language column, stopping at the first repeat, and finally rewinds the reader.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters.Excel.Core
{
    class ExcelVerticalTools
    {
        public string IdColumn { get; set; }
        public string LanguageColumn { get; set; }
        public string TermColumn { get; set; }

        public IExcelReadCore Reader { get; set; }
        public IExcelWriteCore Writer { get; set; }

        public ExcelVerticalTools()
        {
            IdColumn = null;
            LanguageColumn = null;
            TermColumn = null;
        }
        public void AdjustHeaders(List<FieldDefinition> headers)
        {
            IdColumn = "id";
            LanguageColumn = "Language";
            TermColumn = "term";

            var langs = new List<string>();
            headers.Find(f => f.Name == LanguageColumn).Ignore = false;

            // change term to language
            var termHeader = headers.Find(f => f.Name == TermColumn);
            termHeader.Ignore = false;
            termHeader.FieldType = FieldDefinition.tFieldType.Language;

            var idx = headers.FindIndex(f => f.Name == LanguageColumn);

            Reader.GetRow(); // move to data
            for (var list = Reader.GetRow(); list != null; list = Reader.GetRow())
            {
                var s = list[idx];
                if (langs.Contains(s))
                    break;
                langs.Add(s);
                var f = new FieldDefinition(s, FieldDefinition.tFieldType.Language);
                // Each insert goes at the same index, so the list ends in reverse order: values
                // en, de, fr give fr, de, en before Language.
                headers.Insert(idx, f);
            }
            Reader.Rewind();
        }
        public GlossaryEntry GetEntry()
        {
            return new GlossaryEntry();
        }
    }
}
