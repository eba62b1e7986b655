// Stands in for the Studio TM API's core types (Garletor.LanguagePlatform.Core and .Core.Tokenization):
// a segment of text in one language, and the tokenizer settings a TM is created with.
using System;
using System.Globalization;
using System.Text;

namespace Garletor.LanguagePlatform.Core
{
    public class Segment
    {
        private readonly StringBuilder _text = new StringBuilder();

        public Segment(CultureInfo culture)
        {
            Culture = culture;
        }

        public CultureInfo Culture { get; }

        public void Add(string text)
        {
            _text.Append(text);
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}

namespace Garletor.LanguagePlatform.Core.Tokenization
{
    [Flags]
    public enum TokenizerFlags
    {
        DefaultFlags = 1
    }

    [Flags]
    public enum WordCountFlags
    {
        BreakOnApostrophe = 1
    }

    [Flags]
    public enum BuiltinRecognizers
    {
        RecognizeDates = 1,
        RecognizeTimes = 2,
        RecognizeNumbers = 4,
        RecognizeAcronyms = 8,
        RecognizeVariables = 16,
        RecognizeMeasurements = 32
    }
}
