using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Base of every reader: keeps the input path, the filter the fields are read for and a field
    /// resolver, raises progress, and offers SafeRead, which passes over empty entries.
    /// </summary>
    public abstract class ReaderBase : IEntryReader
    {
        protected string _filePath;
        protected Dictionary<string, string> _attributes;
        protected FieldResolver _fieldResolver = new FieldResolver();
        protected IFilter _filter;
        private int _skipped;

        public event ProgressHandler Progress;

        protected void PassOnProgressValue(int val)
        {
            Progress?.Invoke(val);
        }

        public virtual void Initialise(string inputPath)
        {
            _filePath = inputPath;
            _skipped = 0;
        }

        public virtual void Finalise()
        {
        }

        public virtual Dictionary<string, string> GetAttributes()
        {
            return _attributes ?? new Dictionary<string, string>();
        }

        public abstract int GetEntryNumber();

        public abstract List<FieldDefinition> GetFields(IFilter filter);

        /// <summary>
        /// Extra progress steps beyond one per entry.
        /// </summary>
        public virtual int GetProgressSteps()
        {
            return 0;
        }

        public virtual int GetSkippedEntryNumber()
        {
            return _skipped;
        }

        public abstract GlossaryEntry Read();

        /// <summary>
        /// Reads the next entry that holds a field or a term; empty ones are logged and counted.
        /// </summary>
        public virtual GlossaryEntry SafeRead()
        {
            GlossaryEntry entry;
            while ((entry = Read()) != null && entry.Fields.Count == 0 && !entry.Languages.Exists(l => l.Terms.Count > 0))
            {
                _skipped++;
                Log.Info(ResourceLibrary.GetString("LogSkipEmptyEntry"), true);
            }
            return entry;
        }
    }
}
