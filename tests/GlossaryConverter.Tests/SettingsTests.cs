/*
 * Tests ConversionSettings, a static store of settings addressed by XPath-like paths. Values and
 * field definitions are saved to a file and read back by Init, and the getters give defaults when
 * Init finds no file. Both tests share the one store, so each begins with Reset or Init.
 */
using System.IO;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using Xunit;
using T = Garletor.FenlaTra.Tools.GlossaryConverter.Core.FieldDefinition.tFieldType;
using S = Garletor.FenlaTra.Tools.GlossaryConverter.Helpers.ConversionSettings;

// One class: the settings store is static.
public class SettingsTests
{
    /// <summary>
    /// A random name in the temp folder, so Init finds no file unless Save has written one.
    /// </summary>
    static string TempFile() => Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");

    // ApplicationSettings.Save: Reset, SetField for each field, the Add*Setting calls, format
    // maps written counting down, Save(path); Load: Reset, Init(path), the Get*Setting calls.
    [Fact]
    public void SavedSettingsReadBack()
    {
        string path = TempFile();
        S.Reset();
        S.AddBoolSetting(S.XpathPlaySound, true);
        S.AddSetting(S.XpathSynonymsSeparator, "\\t");
        S.AddInt32Setting(S.XpathSdltmWaitMinutes, 5);
        // Map2 is added before Map1, and GetSubitems must return them in that order, not sorted by
        // name.
        S.AddSetting(S.XpathFormatMaps + "/Map2/Source", "Excel 2007 Workbook");
        S.AddSetting(S.XpathFormatMaps + "/Map1/Source", "TBX");
        var english = new FieldDefinition("English", T.Language) { LanguageCode = "EN-GB", LanguageName = "English (United Kingdom)" };
        var status = new FieldDefinition("Status", T.TermField, FieldDefinition.tFieldContent.Picklist) { Ignore = true };
        status.PicklistValues.AddRange(new[] { "new", "a & b" });
        status.SubFields.Add(new FieldDefinition("Note", T.SubField));
        // English is set twice. The later definition, with code and name, must replace the first
        // and keep its place ahead of Status.
        S.SetField(new FieldDefinition("English", T.Language));
        S.SetField(status);
        S.SetField(english);
        S.Save(path);

        // After Reset nothing is left in memory, so every value read below can only come from the
        // file.
        S.Reset();
        Assert.Empty(S.GetSubitems(S.XpathFormatMaps));
        S.Init(path);
        File.Delete(path);

        Assert.False(S.CreateNew);
        // Each getter's second argument is its default, chosen to differ from the saved value, so
        // a passing assert shows that the file was read.
        Assert.True(S.GetBoolSetting(S.XpathPlaySound, "false"));
        Assert.Equal("\\t", S.GetSetting(S.XpathSynonymsSeparator, "|"));
        Assert.Equal(5, S.GetInt32Setting(S.XpathSdltmWaitMinutes, 20));
        Assert.Equal(new[] { "Map2", "Map1" }, S.GetSubitems(S.XpathFormatMaps));
        Assert.Equal("TBX", S.GetSetting(S.XpathFormatMaps + "/Map1/Source", null));
        var fields = S.GetAllFields();
        Assert.Equal(new[] { "English", "Status" }, fields.Select(f => f.Name));
        Assert.Equal(("EN-GB", "English (United Kingdom)", T.Language), (fields[0].LanguageCode, fields[0].LanguageName, fields[0].FieldType));
        Assert.Equal((FieldDefinition.tFieldContent.Picklist, true), (fields[1].FieldContent, fields[1].Ignore));
        Assert.Equal(new[] { "new", "a & b" }, fields[1].PicklistValues);
        Assert.Equal(("Note", T.SubField), (fields[1].SubFields[0].Name, fields[1].SubFields[0].FieldType));
    }

    // A missing file (first start, -s: to a new file, the Reset button) gives every default.
    [Fact]
    public void MissingFileGivesDefaults()
    {
        S.Init(TempFile());

        // With no file, each getter returns the default it is given and the collections are empty.
        Assert.True(S.CreateNew);
        Assert.True(S.GetBoolSetting(S.XpathCheckForUpdates, "true"));
        Assert.Equal("Core", S.GetSetting(S.XpathTbxDialect, "Core"));
        Assert.Equal(20, S.GetInt32Setting(S.XpathSdltmWaitMinutes, 20));
        Assert.Empty(S.GetAllFields());
        Assert.Empty(S.GetSubitems(S.XpathWindows));
        S.AddSetting(S.XpathPlaySound, "yes");
        Assert.True(S.GetBoolSetting(S.XpathPlaySound, "true"));
    }
}
