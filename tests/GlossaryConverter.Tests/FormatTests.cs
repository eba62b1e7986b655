using System.Collections.Generic;
using System.IO;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Filters;
using Xunit;
using T = Garletor.FenlaTra.Tools.GlossaryConverter.Core.FieldDefinition.tFieldType;

// The readers' GetFields goes through FieldResolver, which reads ApplicationSettings (WPF), so
// the formats are read here below that step: BglParser is what BglReader reads with.
public class FormatTests
{
    [Fact]
    public void BglWrittenFileParsesBack()
    {
        string path = Path.GetTempFileName();
        var writer = new BglWriter("EN", "DE");
        writer.Initialise(path, new List<FieldDefinition> { new FieldDefinition("English", T.Language) { LanguageCode = "EN" }, new FieldDefinition("German", T.Language) { LanguageCode = "DE" } }, new Dictionary<string, string>());
        var entry = new GlossaryEntry();
        entry.Languages.Add(new GlossaryLanguage("EN", "English") { Terms = { new GlossaryTerm("house"), new GlossaryTerm("home") } });
        entry.Languages.Add(new GlossaryLanguage("DE", "German") { Terms = { new GlossaryTerm("Haus") } });
        writer.Write(entry);
        writer.Finalise();

        var parser = new BglParser();
        parser.Init(path);
        BglContent block = parser.GetBlock();
        Assert.Equal(("English", "German", 1), (parser.SourceLng, parser.TargetLng, parser.EntryCount));
        Assert.Equal(("house", "Haus", "home"), (block.Source, block.Target, string.Join("|", block.Alternate)));
        Assert.Null(parser.GetBlock());
        parser.Exit();
        File.Delete(path);
    }

    // TbxV3StreamReader: TBX V3 elements are in a default namespace, its XPath has none; the
    // reader must stop on each entry's end so the next entry is seen.
    [Fact]
    public void TbxSubtreeDropsNamespacesAndKeepsTheNextEntry()
    {
        string xml = "<tbx xmlns='urn:iso:std:iso:30042:ed-2'><text><body><conceptEntry id='c1'>\n  <langSec xml:lang='en'>\n    <termSec><term>house</term></termSec>\n  </langSec>\n</conceptEntry><conceptEntry id='c2'/></body></text></tbx>";
        var ids = new List<string>();
        XmlNode first = null;
        using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            while (reader.Read())
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "conceptEntry")
                {
                    XmlNode entry = TbxTools.ReadSaneSubtree(reader).FirstChild;
                    first = first ?? entry;
                    ids.Add(entry.Attributes["id"].Value);
                }

        Assert.Equal(new[] { "c1", "c2" }, ids);
        XmlNode language = first.SelectSingleNode("langSec");
        Assert.Equal("en", language.Attributes["xml:lang"].Value);
        Assert.Equal("term", language.FirstChild.FirstChild.Name);
        Assert.Equal(1, language.ChildNodes.Count);
    }

    // TradosTmxWriter names a field "x-Name:Type"; TmxReader must see Name and its content type.
    [Fact]
    public void TmxPropsOfTheMemoryFormatGiveNameAndContent()
    {
        var doc = new XmlDocument();
        doc.LoadXml("<tu><prop type='x-Status:MultiplePicklist'>new</prop><prop type='x-Origin'>web</prop></tu>");
        var tools = new TmxTools();
        Assert.True(tools.GetFieldContent(doc.DocumentElement.FirstChild, out string name, out string value));
        Assert.Equal(("Status", "new"), (name, value));
        Assert.Equal(FieldDefinition.tFieldContent.Picklist, tools.FieldFromNode(doc.DocumentElement.FirstChild).FieldContent);
        Assert.Equal("MultiplePicklist", tools.TmType(FieldDefinition.tFieldContent.Picklist));
        FieldDefinition plain = tools.FieldFromNode(doc.DocumentElement.LastChild);
        Assert.Equal(("x-Origin", FieldDefinition.tFieldContent.Unknown), (plain.Name, plain.FieldContent));
    }
}
