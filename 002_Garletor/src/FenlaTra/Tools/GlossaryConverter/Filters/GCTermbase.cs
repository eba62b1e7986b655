/*
 * Defines the GC Termbase format as two types. One is a JSON document object holding header
 * attributes, field definitions and entries. The other is a filter that pairs a reader and a
 * writer for .gct files. The filter creates its reader and writer lazily and decides at
 * construction whether output goes through a bilingual wrapper.
 */
using System;
using System.Collections.Generic;
using Topten.JsonKit;

using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    #region Data Object

    class GCTermbase
    {
        [Json("Attributes")]
        public Dictionary<string, string> Attributes { get; set; }

        [Json("Fields")]
        public List<FieldDefinition> Fields { get; set; }

        [Json("Entries")]
        public List<GlossaryEntry> Entries { get; set; }


        /// <summary>
        /// JsonKit uses this parameterless constructor to create the object before filling the
        /// tagged properties.
        /// </summary>
        public GCTermbase() {}    // For JSON

        /// <summary>
        /// Starts with an empty entry list so a writer can append entries; the fields and
        /// attributes passed in are stored by reference.
        /// </summary>
        public GCTermbase(List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            Entries = new List<GlossaryEntry>();
            Attributes = attributes;
            Fields = fields;
        }

    }
    #endregion

    #region Filter
    class GCTermbaseFilter : FilterBase
    {
        #region "Constructor"

        public GCTermbaseFilter()
        {
            _Reader = new Lazy<IEntryReader>(() => { return new GCTermbaseReader(); });
            // The setting is read once here, so changing ForceBilingual later only affects filters
            // created afterwards, such as those returned by Instance.
            if (ApplicationSettings.Instance.ForceBilingual)
            {
                _Writer = new Lazy<IEntryWriter>(() => { return new MultiBilingualWriter<GCTermbaseWriter>(); });
            }
            else
            {
                _Writer = new Lazy<IEntryWriter>(() => { return new GCTermbaseWriter(); });
            }
            this.Name = "GC Termbase";
            WriteType = new FileType("gct", "GCT (GC Termbase)");
            _ReadTypes.Add(new FileType("gct", "GCT (GC Termbase)"));
        }
        #endregion

        #region "Overrides"
        public override IFilter Instance
        {
            get
            {
                // Returns a new filter on every access rather than this one, so each caller gets
                // its own lazy reader and writer.
                return new GCTermbaseFilter();
            }
        }

        public override bool KnowsLanguages { get { return true; } }
        public override bool KnowsFields { get { return true; } }


        public override tLanguageEncoding LanguageEncoding
        {
            get
            {
                return tLanguageEncoding.Trados;
            }
        }
        #endregion

    }
    #endregion
}
