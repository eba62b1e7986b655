using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Base of every writer. Initialise keeps the output path, the fields that are not ignored,
    /// the attributes and the languages among the fields; writers call it first.
    /// </summary>
    public abstract class WriterBase : IEntryWriter
    {
        protected string _outputPath;
        protected List<FieldDefinition> _fields;
        protected Dictionary<string, string> _attributes;
        protected List<FieldDefinition> _languages;

        public event ProgressHandler Progress;

        public string OutputPath { get; set; }
        public string Source { get; set; }
        public string Target { get; set; }

        protected void PassOnProgressValue(int val)
        {
            Progress?.Invoke(val);
        }

        public virtual void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            _outputPath = outputPath;
            OutputPath = outputPath;
            _fields = fields.FindAll(f => !f.Ignore);
            _attributes = attributes;
            _languages = _fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.Language);
        }

        public virtual void Write(GlossaryEntry entry)
        {
        }

        public virtual void Finalise()
        {
        }

        /// <summary>
        /// Extra progress steps the writer reports beyond one per entry.
        /// </summary>
        public virtual int GetProgressSteps(int entryNumber)
        {
            return 0;
        }
    }
}
