// Stands in for the settings and string table of the WPF program (ApplicationSettings,
// ResourceLibrary, Log), with only the members the ContentFilter sources call: the real ones
// start the WPF application's settings and windows, which do not load under Mono.
using System.Collections.Generic;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    class ApplicationSettings
    {
        public static ApplicationSettings Instance { get; } = new ApplicationSettings();
        public bool UseContentFilter;
        public string ContentFilterText = "";
        public bool RegexContentFilter;
    }

    class Log
    {
        public static List<string> Errors = new List<string>();
        public static void Error(string message) => Errors.Add(message);
    }
}

namespace Garletor.FenlaTra.Tools.GlossaryConverter
{
    // Gives the string id back, as the message text.
    class ResourceLibrary
    {
        public static string GetString(string id) => id;
    }
}
