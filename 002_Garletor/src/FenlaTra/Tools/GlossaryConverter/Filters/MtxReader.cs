/*
 * Reads glossary entries from a tagged text file where each entry begins with a "*" source-term
 * line, target terms sit on "{1}", "{2}", "{3}" lines and other values follow "{name}" tags, with
 * "." meaning empty. Initialise counts the entries, consumes the header up to the "-----" line to
 * get the language pair, and parses the first entry as a template whose tag names become the field
 * definitions. Read then parses one entry per call until the "@!" line or the end of the stream.
 * The field definitions and the last template field name are shared state, so Initialise must run
 * before Read or GetFields. A second parser, ReadWithFixedTags, instead maps a fixed set of tags
 * to named fields.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using System.Text.RegularExpressions;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class MtxReader : ReaderBase
    {
        private StreamReader _reader;
        private List<FieldDefinition> _allFields;
        private HashSet<char> _tagEndList;
        /// <summary>
        /// Number of lines starting with "*", counted in a first pass; a template entry's
        /// "*&amp;template0" line is counted too.
        /// </summary>
        private int _entryNumber;
        private string _source;
        private string _target;
        /// <summary>
        /// True while the template entry is parsed: "." values are then kept so every tag name is
        /// recorded, and languages come from the raw header names.
        /// </summary>
        private bool _readTemplate;
        /// <summary>
        /// Name of the last field definition, which ends an entry's field block in AddFields; it is
        /// still null while the template is read, so that read ends only at the next "*", "@" or
        /// end of stream.
        /// </summary>
        private string _lastField;
        private Regex _targetRegex = new Regex(@"\{\d+\}");

        public override void Initialise(string filePath)
        {
            base.Initialise(filePath);
            _allFields = new List<FieldDefinition>();
            // A separate counting pass; the parsing reader below reopens the file from its start.
            using (var sr = new StreamReader(filePath))
            {
                string line;
                while ((line = sr.ReadLine()) != null)
                {
                    if(line.StartsWith("*"))
                        _entryNumber++;
                }
            }
            _reader = new StreamReader(new FileStream(filePath, FileMode.Open), Encoding.Default);
            // The header must be consumed first, leaving the reader at the template entry that
            // GetDefinitionFields reads next.
            ProcessHeader();
            _allFields.AddRange(GetDefinitionFields());
        }

        private void ProcessHeader()
        {
            string line;
            while((line = ReadNextNonEmptyLine()) != null)
            {
                if (line.StartsWith("{LN}"))
                {
                    // For "{LN} EN/DE" the text after the first "}" is " EN/DE", giving " EN" and
                    // "DE"; a value with no "/" makes terms[1] throw.
                    line = line.Substring(line.IndexOf('}') + 1);
                    var terms = line.Split(new char[] { '/' });
                    _source = terms[0];
                    _target = terms[1];
                }
                else if (line.StartsWith("-----"))
                {
                    // Stops at the separator line, so the next read starts at the template entry.
                    break;
                }
            }
        }
        /// <summary>
        /// Builds definitions in a fixed order: source and target languages, then one term field
        /// per field of the template's first target term, then one entry field per template entry
        /// field; for the template MtxWriter writes this gives term field SRC and entry fields
        /// 0DEF, SRC, 0GRM, RL:FLD and DAT.
        /// </summary>
        private List<FieldDefinition> GetDefinitionFields()
        {
            var definitions = new List<FieldDefinition>();
            definitions.Add(new FieldDefinition(_source, FieldDefinition.tFieldType.Language));
            definitions.Add(new FieldDefinition(_target, FieldDefinition.tFieldType.Language));

            var template = ReadTemplate();
            // Needs at least one "{1}" line in the template; template mode keeps that term even
            // when its value is ".".
            foreach (var field in template.Languages[1].Terms[0].Fields)
            {
                var name = field.Name;
                definitions.Add(new FieldDefinition(name, FieldDefinition.tFieldType.TermField, FieldDefinition.tFieldContent.Text));
            }
            foreach (var field in template.Fields)
            {
                var name = field.Name;
                definitions.Add(new FieldDefinition(name, FieldDefinition.tFieldType.EntryField, FieldDefinition.tFieldContent.Text));
            }
            // For that template this is DAT, the tag that then closes each entry's field block.
            _lastField = definitions[definitions.Count - 1].Name;
            return definitions;
        }

        public override GlossaryEntry Read()
        {
            _readTemplate = false;
            return ReadInternal();
        }

        private GlossaryEntry ReadTemplate()
        {
            _readTemplate = true;
            return ReadInternal();
        }
        /// <summary>
        /// Returns null once the "@!" terminator line or the end of the stream is reached. In
        /// template mode, fields whose value is "." are still recorded so that their names are known.
        /// </summary>
        private GlossaryEntry ReadInternal()
        {
            var entry = new GlossaryEntry();

            var line = ReadNextNonEmptyLine();
            if (line == null || line == "@!")
            {
                return null;
            }

            // Only a "*" line creates the two languages and the source term that AddTarget later
            // adds to.
            if (line.StartsWith("*"))
            {
                ReadLanguages(line, entry);
            }
            // One pass per block of up to three target lines plus the field lines after it; an
            // entry with more than three targets has several blocks.
            var done = false;
            while (!done)
            {
                line = ReadTargets(entry);
                if (line != null)
                {
                    done = ReadFields(line, entry);
                }
                else
                {
                    done = true;
                }
            }
            return entry;
        }

        private string ReadTargets(GlossaryEntry entry)
        {
            string line = null;
            var index = 1;
            while ((line = _reader.ReadLine()) != null)
            {
                // Target lines must be numbered in sequence from {1}; the first line not starting
                // with the next number, such as "   {0DEF} ." after "{3}", is returned for
                // ReadFields, and null means the stream ended.
                var target = string.Format("{{{0}}}", index);
                if (!line.StartsWith(target))
                {
                    return line;
                }
                AddTarget(line, entry);
                index++;
            }
            return line;
        }

        private bool ReadFields(string line, GlossaryEntry entry)
        {
            while (line != null)
            {
                bool done = AddFields(line, entry.Fields);
                // Skips characters up to the next "*", "{" or "@", or up to the end of the
                // stream.
                while (_reader.Peek() != -1 && _reader.Peek() != '*' && _reader.Peek() != '{' && _reader.Peek() != '@')
                {
                    _reader.Read();
                }
                var n = _reader.Peek();
                var c = (char)n;
                if (c == '*' || c == '@')
                {
                    return true; // new term
                }
                else if (done)
                {
                    // Returning false makes ReadInternal read another target block for the same
                    // entry, which happens once the last field was seen and the next tag is "{".
                    return false; // all done
                }
                // The skip loop left the reader on the "{", so this reads the rest of that line
                // from the tag, dropping any indentation before it.
                line = _reader.ReadLine();
            }
            // Reached only when the stream ends before the last field or another entry is found.
            return true;
        }
        private void AddTarget(string line, GlossaryEntry entry)
        {
            // For "{1} Haus   {SRC} ." the text before the second "{" is "1} Haus", which splits
            // into ["1", "Haus"].
            var elements = line.Split(new char[] { '{' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList()[0].Split(new char[] { '}' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList();

            if (!_readTemplate)
            {
                // Outside template mode a missing or "." target term is not added, and its own
                // fields are dropped with it.
                if (elements.Count < 2 || elements[1] == ".")
                {
                    return;
                }
            }

            // strip off first part
            var term = new GlossaryTerm(elements[1]);
            // Cuts to the first tag after the number, e.g. "{SRC} .", so the term's fields go to
            // term.Fields; a target line with no later "{" makes IndexOf return -1 and Substring
            // throw.
            line = line.Substring(line.IndexOf('}') + 1);
            line = line.Substring(line.IndexOf('{'));
            AddFields(line, term.Fields);
            entry.Languages[1].Terms.Add(term);
        }
        private bool AddFields(string line, List<GlossaryField> fields)
        {
            // "{RL:FLD}  .  {DAT} {()} ." splits into "RL:FLD}  .", "DAT}" and "()} ."; pieces
            // that are only spaces trim to empty and are skipped below.
            var parts = line.Split(new char[] { '{' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim());
            var done = false;
            foreach (var part in parts)
            {
                if (!string.IsNullOrEmpty(part))
                {
                    var elements = part.Split(new char[] { '}' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToList();
                    // Seeing the last definition's name sets the result even when that tag has no
                    // value, as with "DAT}".
                    if (elements[0] == _lastField)
                    {
                        done = true;
                    }
                    // Outside template mode a tag with no value or with "." adds nothing.
                    if (_readTemplate || ((elements.Count >= 2) && !(elements[1] == ".")))
                    {
                        // A field tagged "()" is stored under the name DAT.
                        if (elements[0] == "()")
                        {
                            fields.Add(new GlossaryField("DAT", elements[1]));
                        }
                        else
                        {
                            fields.Add(new GlossaryField(elements[0], elements[1]));
                        }
                    }
                }
            }
            return done;
        }

        private void ReadLanguages(string line, GlossaryEntry entry)
        {
            if (_readTemplate)
            {
                // The template uses the raw header names with no code, since the language
                // definitions are not built yet.
                entry.Languages.Add(new GlossaryLanguage(null, _source));
                entry.Languages.Add(new GlossaryLanguage(null, _target));
            }
            else
            {
                // Later entries take code and name from the first two Language definitions in
                // _allFields.
                var langs = _allFields.Where(f => f.FieldType == FieldDefinition.tFieldType.Language).ToList();
                var source = langs[0];
                var target = langs[1];
                entry.Languages.Add(new GlossaryLanguage(source.LanguageCode, source.LanguageName));
                entry.Languages.Add(new GlossaryLanguage(target.LanguageCode, target.LanguageName));
            }
            // The source term is the line without its "*", e.g. "*Haus" gives "Haus".
            entry.Languages[0].Terms.Add(new GlossaryTerm(line.Substring(1)));
        }

        /// <summary>
        /// Reads one entry by tag name rather than by line layout; it relies on _tagEndList, which
        /// only GetFixedTagDefinitionFields assigns, so that method must run first.
        /// </summary>
        public GlossaryEntry ReadWithFixedTags()
        {
            var entry = new GlossaryEntry();
            if (!ReadLanguages(entry))
            {
                return null;
            }
            do
            {
                ReadTargetTerms(entry);
                ReadEntryFields(entry);
                ReadTo(_tagEndList, false);
            }
            while (_reader.Peek() == '{' && _reader.EndOfStream == false);
            return entry;
        }

        /// <summary>
        /// Skips blank or whitespace-only lines; returns null when no line remains.
        /// </summary>
        private string ReadNextNonEmptyLine()
        {
            string line = null;
            while (!_reader.EndOfStream && string.IsNullOrWhiteSpace(line = _reader.ReadLine()))
            { }
            return line;
        }

        public override List<FieldDefinition> GetFields(Interfaces.IFilter filter)
        {
            // Passed by ref, so the resolver can replace the list that later reads take their
            // languages from.
            _fieldResolver.ResolveFields(ref _allFields, filter);
            var fields = new List<FieldDefinition>(_allFields.Count);
            foreach (var field in _allFields.FindAll(f => f.Ignore == false))
            {
                var f = new FieldDefinition(field);
                if (f.FieldType == FieldDefinition.tFieldType.Language)
                {
                    // Language definitions are listed under their language name; the rename
                    // applies to the new object, not to the stored definition.
                    f.Name = f.LanguageName;
                }
                fields.Add(f);
            }
            return fields;
        }
        public override void Finalise()
        {
            _reader.Close();
            _reader.Dispose();
        }

        public override int GetEntryNumber()
        {
            return _entryNumber;
        }

        List<FieldDefinition> GetDefinitionLanguages()
        {
            return _allFields.Where(f => f.FieldType == FieldDefinition.tFieldType.Language).ToList();
        }
        List<FieldDefinition> GetFixedTagDefinitionFields()
        {
            var definitions = new List<FieldDefinition>();

            // Tag values end at the next "{" or "*", which ReadTag and the loop in
            // ReadWithFixedTags depend on.
            _tagEndList = new HashSet<char>();
            _tagEndList.Add('{');
            _tagEndList.Add('*');

            // Each name in the LN value split on "/" becomes a Language definition; six fixed
            // field names follow.
            var tag = ReadTag("LN");
            var langs = tag.Split(new char[] { '/' });
            foreach (var lang in langs)
            {                
                definitions.Add(new FieldDefinition(lang, FieldDefinition.tFieldType.Language));
            }
            definitions.Add(new FieldDefinition("Definition", FieldDefinition.tFieldType.EntryField, FieldDefinition.tFieldContent.Text));
            definitions.Add(new FieldDefinition("Definition Source", FieldDefinition.tFieldType.EntryField, FieldDefinition.tFieldContent.Text));
            definitions.Add(new FieldDefinition("Grammar", FieldDefinition.tFieldType.EntryField, FieldDefinition.tFieldContent.Text));
            definitions.Add(new FieldDefinition("Domain", FieldDefinition.tFieldType.EntryField, FieldDefinition.tFieldContent.Text));
            definitions.Add(new FieldDefinition("Change", FieldDefinition.tFieldType.EntryField, FieldDefinition.tFieldContent.Text));
            definitions.Add(new FieldDefinition("Source", FieldDefinition.tFieldType.TermField, FieldDefinition.tFieldContent.Text));

            return definitions;
        }
        private bool ReadLanguages(GlossaryEntry entry)
        {
            // Needs at least two Language definitions; only the first two are used.
            var langs = _allFields.Where(f => f.FieldType == FieldDefinition.tFieldType.Language).ToList();
            var source = langs[0];
            var target = langs[1];
            entry.Languages.Add(new GlossaryLanguage(source.LanguageCode, source.LanguageName));
            entry.Languages.Add(new GlossaryLanguage(target.LanguageCode, target.LanguageName));

            string line = ReadTermSource();
            // Skips a template entry so it is never returned as data.
            if (line == "&template0")
            {
                line = ReadTermSource();
            }
            // No further "*" line means no more entries.
            if (line == null)
            {
                return false;
            }
            entry.Languages[0].Terms.Add(new GlossaryTerm(line));

            return true;
        }

        void ReadTargetTerms(GlossaryEntry entry)
        {
            // At most three target terms per group; outside template mode the first "." target
            // ends the group early, and the tags left unread are passed over by the next ReadTag,
            // which scans past any tag it is not looking for.
            for (int i = 1; i <= 3; i++)
            {
                string tag = ReadTag(string.Format("{0}",i));
                if (!_readTemplate && tag == ".")
                {
                    return;
                }
                var term = new GlossaryTerm(tag);

                // Each target's SRC value becomes its Source field.
                tag = ReadTag("SRC");
                if (tag != ".")
                {
                    term.Fields.Add(new GlossaryField("Source", tag));
                }

                entry.Languages[1].Terms.Add(term);
            }
        }

        void ReadEntryFields(GlossaryEntry entry)
        {
            // Tags are searched in this order, so the first SRC after 0DEF is taken as the
            // definition source.
            string text = ReadTag("0DEF");

            if (text != ".")
            {
                entry.Fields.Add(new GlossaryField("Definition", text));
            }
            text = ReadTag("SRC");
            if (text != ".")
            {
                entry.Fields.Add(new GlossaryField("Definition Source", text));
            }
            text = ReadTag("0GRM");
            if (text != ".")
            {
                entry.Fields.Add(new GlossaryField("Grammar", text));
            }
            text = ReadTag("RL:FLD");
            if (text != ".")
            {
                entry.Fields.Add(new GlossaryField("Domain", text));
            }
            // The DAT value is read and discarded; the value after "()" is stored as Change.
            text = ReadTag("DAT");
            text = ReadTag("()");
            if (text != ".")
            {
                entry.Fields.Add(new GlossaryField("Change", text));
            }
        }

        private string ReadTag(string tag)
        {
            // Scans tag by tag: consumes through "{", takes the name up to "}", and on a match
            // returns the trimmed value up to the next end character, leaving that character
            // unread; for "{0GRM} noun {RL:FLD}", ReadTag("0GRM") returns "noun". Null is returned
            // at end of stream and also for an empty value.
            while (!_reader.EndOfStream)
            {
                ReadTo('{');
                if (ReadTo('}') == tag)
                {
                    return ReadTo(_tagEndList, false);
                }
            }
            return null;
        }

        private string ReadTermSource()
        {
            // Consumes through the next "*", then returns the term text up to a carriage return,
            // which is consumed too.
            ReadTo('*');
            return ReadTo('\r');
        }

        private string ReadTo(char stopChar)
        {
            return ReadTo(stopChar, true);
        }

        String ReadTo(char stopChar, Boolean consumeStopChar)
        {
            HashSet<char> stopChars = new HashSet<char>();
            stopChars.Add(stopChar);

            return ReadTo(stopChars, consumeStopChar);
        }

        private string ReadTo(HashSet<char> stopChars)
        {
            return ReadTo(stopChars, true);
        }

        String ReadTo(HashSet<char> stopChars, Boolean consumeStopChar)
        {
            // With consumeStopChar true, characters are read one by one and the stop character is
            // consumed but not returned; with false, each kept character is consumed and reading
            // stops with the stop character still unread. An empty result gives null, otherwise
            // the text is trimmed.
            StringBuilder sb = new StringBuilder();
            char a;
            if (consumeStopChar)
            {
                a = (char)_reader.Read();
            }
            else
            {
                a = (char)_reader.Peek();
            }
            // The loop also ends when the stream reports its end.
            while (!_reader.EndOfStream && !stopChars.Contains(a))
            {
                sb.Append(a);
                if (consumeStopChar)
                {
                    a = (char)_reader.Read();
                }
                else
                {
                    if (!stopChars.Contains(a))
                    {
                        _reader.Read();
                    }
                    a = (char)_reader.Peek();
                }
            }

            if (sb.Length == 0)
            {
                return null;
            }

            return sb.ToString().Trim();
        }
    }
}
