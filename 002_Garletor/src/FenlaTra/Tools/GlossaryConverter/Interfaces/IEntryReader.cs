/*
 * Defines a glossary source. It is initialised from an input path and yields GlossaryEntry objects
 * through Read or SafeRead. It also reports field definitions for a given filter, attributes and
 * entry counts, and raises Progress with integer values.
 */
namespace Garletor.FenlaTra.Tools.GlossaryConverter.Interfaces
{
    using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
    using System;
    using System.Collections.Generic;

    public interface IEntryReader
    {
        event ProgressHandler Progress;

        void Finalise();
        System.Collections.Generic.Dictionary<string, string> GetAttributes();
        int GetEntryNumber();
        List<FieldDefinition> GetFields(IFilter filter);
        int GetProgressSteps();
        int GetSkippedEntryNumber();
        void Initialise(string inputPath);
        GlossaryEntry Read();
        GlossaryEntry SafeRead();
    }
}
