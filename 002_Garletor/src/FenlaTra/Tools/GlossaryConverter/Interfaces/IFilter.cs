/*
 * Describes one glossary format. It gives the format's name, readable file types, settable write
 * type, language encoding and layout flags such as tabular or XML. It also supplies the
 * IEntryReader and IEntryWriter that move entries in and out. IComparable lets a list of filters
 * be sorted.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces
{
    using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
    using System;
    using System.Collections.Generic;

    public interface IFilter : IComparable
    {
        System.Collections.Generic.List<string> Attributes { get; }
        bool CanHandleUnknownFields { get; }
        string FileWriteDialogString { get; }
        IFilter Instance { get; }
        bool KnowsFields { get; }
        bool KnowsLanguages { get; }
        Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces.tLanguageEncoding LanguageEncoding { get; }
        string Name { get; set; }
        List<FileType> ReadTypes { get; }
        string ReadTypesString { get; }
        Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces.IEntryReader Reader { get; }
        bool TabularFormat { get; }
        Garletor.FenlaTra.Tools.GlossaryConverter.Core.FileType WriteType { get; set; }
        Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces.IEntryWriter Writer { get; }
        bool XmlFormat { get; }
    }
}
