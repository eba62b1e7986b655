extern alias prog;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using PS = prog::Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.ApplicationSettings;
using CS = Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.ConversionSettings;

// ApplicationSettings.Instance runs Init, which reads App.CommandLineMode (WPF: not under Mono).
// This does the rest of what Init and Load do for the readers and writers: the collections, then
// the program's own defaults (InitSettings) from a settings file that does not exist; the object
// is put where Instance finds it. Load's UI, window and filter parts stay out (WPF).
static class ProgramSettings
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static PS Fresh()
    {
        CS.SettingsFilePath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
        CS.Init(CS.SettingsFilePath);
        var settings = new PS();
        foreach (string name in new[] { "UiLanguages", "UiThemes", "FieldDefinitions", "FormatMaps", "AllFilters", "OutputFilters", "Advanced" })
        {
            PropertyInfo property = typeof(PS).GetProperty(name);
            property.SetValue(settings, Activator.CreateInstance(property.PropertyType));
        }
        typeof(PS).GetMethod("InitSettings", Any).Invoke(settings, null);
        settings.SelectedUiLanguage = CultureInfo.GetCultureInfo("en");
        typeof(PS).GetField("_instance", Any).SetValue(null, settings);
        return settings;
    }

    public static string TempFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
}
