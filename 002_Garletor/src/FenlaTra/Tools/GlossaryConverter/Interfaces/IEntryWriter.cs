/*
 * Defines a glossary target. It is initialised with an output path, field definitions and
 * attributes, and accepts entries one at a time through Write. It raises Progress and derives its
 * step count from an entry number.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces
{
    using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
    using System;
    using System.Collections.Generic;

    public interface IEntryWriter
    {
        event ProgressHandler Progress;

        void Finalise();
        int GetProgressSteps(int entryNumber);
        void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes);
        void Write(GlossaryEntry entry);

        string OutputPath { get; set; }
        string Source { get; set; }
        string Target { get; set; }
    }
}
