/*
 * Writes glossary entries as a tagged text file in the layout MtxReader parses. Initialise creates
 * the output, chooses the language pair and writes a header that ends in a "-----" line and a
 * "*&template0" entry; Write adds each entry as a "*" source line followed by blocks of three
 * target lines with "." placeholders; Finalise appends the "@!" terminator and closes the file.
 * Initialise must run first, since it creates the writer the other methods share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Dialogs;
using Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Workflow;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class MtxWriter : WriterBase
    {
        private StreamWriter _outputStreamWriter;

        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);

            // FileMode.Create replaces any existing file at the path.
            _outputStreamWriter = new StreamWriter(new FileStream(outputPath, FileMode.Create), Encoding.Default);

            // Exactly two languages write the header directly; fewer than two write no header at
            // all.
            var langs = fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.Language).ToList();

            // When more than two languages are present the user picks the pair for the header.
            // The result string holds the source and target names separated by a tab.
            if (langs.Count > 2)
            {
                var languages = langs.Select(fielddef => fielddef.Name).ToList();

                var uiItem = new UiHandlerItem("ChooseLanguageWindow", languages, true);
                MainWindow.Instance.ProcessUiItem(uiItem);
                // A null result means the user cancelled, which aborts the conversion.
                if (uiItem.Result == null)
                {
                    throw new ConversionCancelledException();
                }
                string lngs = (string)uiItem.Result;
                var srcField = langs.Find(f => f.Name == lngs.Split(new char[] { '\t' })[0]);
                var tgtField = langs.Find(f => f.Name == lngs.Split(new char[] { '\t' })[1]);

                var src = srcField.Name;
                // The chosen source name must match a language, else srcField.Name throws; an
                // unmatched target is written as "-".
                var tgt = tgtField != null ? tgtField.Name : "-";
                WriteHeader(src, tgt, Path.GetFileNameWithoutExtension(outputPath));
            }
            else if (langs.Count == 2)
            {
                WriteHeader(langs[0].Name, langs[1].Name, Path.GetFileNameWithoutExtension(outputPath));
            }

        }

        public override void Write(GlossaryEntry entry)
        {
            // Entries with no source term are skipped; only the first source term is written.
            if (entry.Languages[0].Terms.Count == 0)
            {
                return;
            }
            _outputStreamWriter.WriteLine(string.Format("*{0}", entry.Languages[0].Terms[0].Text));
            int termCount = 0;
            if (entry.Languages.Count > 1)
            {
                termCount = entry.Languages[1].Terms.Count;
            }
            // Targets go out in blocks of three; e.g. 5 terms give tripleCount 1 and remainder 2,
            // so the blocks are [t0, t1, t2] and [t3, t4, "."].
            int tripleCount = termCount / 3;
            int remainder = termCount % 3;

            List<string> lineContent = new List<string>();
            for (int i = 0; i < tripleCount; i++)
            {
                lineContent.Clear();
                for (int j = 0; j < 3; j++)
                {
                    lineContent.Add(entry.Languages[1].Terms[j + i * 3].Text);
                }
                WriteTargets(lineContent);
            }
            // An entry with no target terms still gets one block of three "." lines, keeping the
            // layout the reader expects.
            if (remainder > 0 || termCount == 0)
            {
                lineContent = new List<string>() { ".", ".", "." };
                for (int i = 0; i < remainder; i++)
                {
                    lineContent[i] = entry.Languages[1].Terms[i + tripleCount * 3].Text;
                }
                WriteTargets(lineContent);
            }
        }
        public override void Finalise()
        {
            WriteFooter();
            _outputStreamWriter.Close();
        }
        private void WriteTargets(List<string> targets)
        {
            // Every block has the same tag layout with every value except the target terms written
            // as "."; the DAT tag on the last line is the reader's last template field, which
            // closes the block's field list.
            for (int i = 0; i < 3; i++)
            {
                _outputStreamWriter.WriteLine(string.Format("{{{0}}} {1}   {{SRC}} .", i + 1, targets[i]));
            }
            _outputStreamWriter.WriteLine(string.Format("   {{0DEF}} .  {{SRC}} ."));
            _outputStreamWriter.WriteLine(string.Format("   {{0GRM}} ."));
            _outputStreamWriter.WriteLine(string.Format("{{RL:FLD}}  .  {{DAT}} {{()}} ."));
            _outputStreamWriter.WriteLine(string.Format(""));
        }
        private void WriteHeader(string source, string target, string name)
        {
            // The reader takes the language pair from the LN line and stops its header scan at
            // "-----".
            _outputStreamWriter.WriteLine("{MM} 2");
            _outputStreamWriter.WriteLine(string.Format("{{LDN}} {0}", name));
            _outputStreamWriter.WriteLine(string.Format("{{LN}} {0}/{1}", source, target));
            _outputStreamWriter.WriteLine("{CSQ} MTX Euro Standard v2.05");
            _outputStreamWriter.WriteLine("");
            _outputStreamWriter.WriteLine("-----");
            _outputStreamWriter.WriteLine("");
            _outputStreamWriter.WriteLine("");
            // This template supplies the tag names the reader turns into field definitions: SRC as
            // a term field, and 0DEF, SRC, 0GRM, RL:FLD and DAT as entry fields.
            _outputStreamWriter.WriteLine("*&template0");
            _outputStreamWriter.WriteLine("{1} .   {SRC} .");
            _outputStreamWriter.WriteLine("{2} .   {SRC} .");
            _outputStreamWriter.WriteLine("{3} .   {SRC} .");
            _outputStreamWriter.WriteLine("   {0DEF} .  {SRC} .");
            _outputStreamWriter.WriteLine("   {0GRM} .");
            _outputStreamWriter.WriteLine("{RL:FLD}  .  {DAT} .");
            _outputStreamWriter.WriteLine("");
        }
        private void WriteFooter()
        {
            _outputStreamWriter.WriteLine("");
            // The reader stops at this line.
            _outputStreamWriter.WriteLine("@!");
        }
    }
}
