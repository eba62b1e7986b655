/*
 * Reads a GC Termbase file by parsing the whole JSON document into memory on Initialise, then
 * hands out its entries one at a time; Initialise must run before any other member.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;
using Topten.JsonKit;


namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class GCTermbaseReader : ReaderBase
    {
        private GCTermbase _termbase;
        /// <summary>
        /// Index of the next entry Read returns; reset to zero on every Initialise.
        /// </summary>
        private int _counter;


        public override void Initialise(string filePath)
        {
            base.Initialise(filePath);
            // The stream is closed as soon as the text is read, which is why Finalise has nothing
            // to release.
            using (StreamReader sr = new StreamReader(filePath))
            {
                string json = sr.ReadToEnd();
                _termbase = Json.Parse<GCTermbase>(json);
            }
            _counter = 0;
        }

        public override void Finalise()
        {
        }

        public override Dictionary<string, string> GetAttributes()
        {
            return _termbase.Attributes;
        }

        public override int GetEntryNumber()
        {
            return _termbase.Entries.Count;
        }

        /// <summary>
        /// The filter argument is ignored; the field definitions come straight from the file.
        /// </summary>
        public override List<FieldDefinition> GetFields(IFilter filter)
        {
            return _termbase.Fields;
        }


        /// <summary>
        /// Returns entries in file order and then null; with three entries, the fourth and every
        /// later call return null.
        /// </summary>
        public override GlossaryEntry Read()
        {
            if (_counter < _termbase.Entries.Count)
                return _termbase.Entries[_counter++];
            else
                return null;
        }

    }
}
