using System;
using System.Collections.Generic;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    /// <summary>
    /// Base of every filter. A filter sets its Name, read types, write type and lazy reader and
    /// writer in its constructor; the reader and writer are built on first use and then kept.
    /// A filter without a write type is read-only. FilterVerifier finds the concrete subclasses
    /// by reflection and builds them through their parameterless constructors.
    /// </summary>
    public abstract class FilterBase : IFilter
    {
        protected Lazy<IEntryReader> _Reader;
        protected Lazy<IEntryWriter> _Writer;
        protected List<FileType> _ReadTypes = new List<FileType>();

        public List<string> Attributes { get; } = new List<string>();

        public virtual bool CanHandleUnknownFields => true;

        /// <summary>
        /// Filter string for a save dialog, e.g. "Excel 2007 Workbook (*.xlsx)|*.xlsx".
        /// </summary>
        public virtual string FileWriteDialogString =>
            WriteType == null ? "" : string.Format("{0} (*.{1})|*.{1}", WriteType.Description, WriteType.Extension);

        public abstract IFilter Instance { get; }

        public virtual bool KnowsFields => true;

        public virtual bool KnowsLanguages => true;

        public virtual tLanguageEncoding LanguageEncoding => tLanguageEncoding.PlainText;

        public string Name { get; set; }

        public List<FileType> ReadTypes => _ReadTypes;

        /// <summary>
        /// The read extensions as a dialog pattern, e.g. "*.tbx;*.xml".
        /// </summary>
        public string ReadTypesString => string.Join(";", _ReadTypes.Select(t => "*." + t.Extension).Distinct());

        public virtual IEntryReader Reader => _Reader?.Value;

        public virtual bool TabularFormat => false;

        public FileType WriteType { get; set; }

        public virtual IEntryWriter Writer => _Writer?.Value;

        public virtual bool XmlFormat => false;

        public int CompareTo(object o)
        {
            return string.Compare(Name, (o as IFilter)?.Name);
        }

        public override string ToString() => Name;
    }
}
