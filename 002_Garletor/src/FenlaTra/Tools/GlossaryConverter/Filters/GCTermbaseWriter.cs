/*
 * Buffers glossary entries in memory and writes them out as one indented JSON termbase when
 * finalised, so calls must run Initialise, then Write, then Finalise.
 */
using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Topten.JsonKit;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class GCTermbaseWriter : BilingualWriterBase
    {
        GCTermbase _termbase;
        public GCTermbaseWriter() : base() { }

        public GCTermbaseWriter(string source, string target) : base(source, target) { }

        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);
            // The termbase exists only after Initialise, so Write or Finalise called earlier finds
            // it null.
            _termbase = new GCTermbase(fields, attributes);
        }

        public override void Write(GlossaryEntry entry)
        {
            _termbase.Entries.Add(entry);
        }

        public override void Finalise()
        {
            // Nothing reaches the file before this point.
            Json.WriteFile(_outputPath, _termbase, JsonOptions.WriteWhitespace);
        }
    }
}
