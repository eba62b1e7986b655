/*
 * Builds a termbase file by copying a template database to the output path and filling it through
 * a Jet OLE DB connection. Calls must come in the order Initialise, CreateTermbase, Finalise. The
 * connection and the single transaction opened in Initialise are shared by every command, and
 * nothing is committed until Finalise. CreateTermbase writes the language indexes first, then the
 * ordinary fields, then the XML schema definition, each into the template's tables.
 */
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System.Linq;
using System.Windows.Forms;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
  class GarletorTbJetCreator
  {
    private OleDbConnection _oleConnector;

    private OleDbTransaction _oleTransaction;

    public void Initialise(string outputPath)
    {
      CopyTemplate(outputPath);
      OpenDbConnection(outputPath);
    }

    public void Finalise()
    {
      CloseDbConnection();
    }

    public void CreateTermbase(List<FieldDefinition> fields)
    {
      // Language entries become index tables and every other entry becomes a row in mtFields; the
      // full list, languages included, goes into the schema.
      AddLanguages(fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.Language));
      AddFields(fields.FindAll(f => f.FieldType != FieldDefinition.tFieldType.Language));
      AddSchema(fields);
    }

    private void AddLanguages(List<FieldDefinition> languages)
    {
      foreach (FieldDefinition language in languages)
      {
        AddLanguage(language.Name, language.LanguageCode);
      }

      // This runs after all the copies because each new index table is built from I_English; the
      // template's English table is kept only when a language is named exactly English.
      if (languages.Any(f => f.Name == "English") == false)
      {
        // Remove the English collection as it is not required
        Execute("DROP TABLE I_English");
      }
    }

    private void AddLanguage(string name, string locale)
    {
      if (name != "English")
      {
        // SELECT INTO copies I_English's structure and rows into a new table for each language.
        // Square brackets are stripped so the name cannot end the bracketed identifier early, and
        // a null name gives the table I_.
        Execute("SELECT * INTO [I_" + (name ?? string.Empty).Replace("[", string.Empty).Replace("]", string.Empty) + "] FROM I_English");
      }

      OleDbCommand cmd = new OleDbCommand("INSERT INTO [mtIndexes] ([name], [locale]) values (?, ?)", _oleConnector);
      cmd.Transaction = _oleTransaction;
      cmd.Parameters.AddWithValue("name", name);
      cmd.Parameters.AddWithValue("locale", locale);
      Execute(cmd);
    }

    private void AddFields(List<FieldDefinition> fields)
    {
      // We're storing these fields as ordinary fields in mtFields
      foreach (FieldDefinition langField in fields)
      {
        AddField(langField.Name, langField.FieldContent);
      }
    }

    private void AddField(string name, FieldDefinition.tFieldContent contentType)
    {
      // Content kinds that have no case below keep code 4; for example, Number is stored as 3.
      int dbType = 4; // FIELD_TYPE_UNDETERMINED 
      switch (contentType)
      {
        case FieldDefinition.tFieldContent.Bool:
          dbType = 5; // FIELD_TYPE_LIST_BOOLEAN
          break;
        case FieldDefinition.tFieldContent.Date:
          dbType = 2; // FIELD_TYPE_DATE
          break;
        case FieldDefinition.tFieldContent.Media:
          dbType = 6; // FIELD_TYPE_MEDIASTRING
          break;
        case FieldDefinition.tFieldContent.Number:
          dbType = 3; // FIELD_TYPE_NUMBER
          break;
        case FieldDefinition.tFieldContent.Picklist:
          dbType = 1; // FIELD_TYPE_LIST
          break;
      }

      OleDbCommand cmd = new OleDbCommand("INSERT INTO [mtFields] ([name], [type]) values (?, ?)", _oleConnector);
      cmd.Transaction = _oleTransaction;
      cmd.Parameters.AddWithValue("name", name);
      cmd.Parameters.AddWithValue("type", dbType);
      Execute(cmd);
    }

    private void AddSchema(List<FieldDefinition> fields)
    {
      TermbaseDefinitionGenerator schemaGen = new TermbaseDefinitionGenerator();
      // Build the xml tree    
      XmlDocument xml = new XmlDocument();
      schemaGen.CreateTermbaseDefinition(fields, xml);
      // Only the first Schema element nested directly in another Schema is stored; if the
      // generated document has none, schema is null and reading OuterXml throws.
      XmlNode schema = xml.SelectSingleNode("//Schema/Schema");
      OleDbCommand cmd = new OleDbCommand("INSERT INTO [mtSystem] ([name], [value]) values (?, ?)", _oleConnector);
      cmd.Transaction = _oleTransaction;
      cmd.Parameters.AddWithValue("name", "definition");
      cmd.Parameters.AddWithValue("value", schema.OuterXml);
      Execute(cmd);

    }

    private void CopyTemplate(string outputPath)
    {
      // Overwrites any file at outputPath with the template from the Template folder beside the
      // executable.
      File.Copy(Path.GetDirectoryName(Application.ExecutablePath) + @"\Template\template.sdltb", outputPath, true);
    }

    private void OpenDbConnection(string path)
    {
      _oleConnector = new OleDbConnection(@"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path);
      _oleConnector.Open();
      _oleTransaction = _oleConnector.BeginTransaction();
    }

    private void CloseDbConnection()
    {
      // Commits every command run since Initialise in one step, before the connection is closed.
      _oleTransaction.Commit();
      _oleConnector.Close();
      _oleConnector.Dispose();
    }

    private void Execute(string commandText)
    {
      OleDbCommand cmd = new OleDbCommand(commandText, _oleConnector);
      cmd.Transaction = _oleTransaction;
      Execute(cmd);
    }

    /// <summary>
    /// Disposes the command whether or not ExecuteNonQuery throws; any exception still reaches the
    /// caller.
    /// </summary>
    private void Execute(OleDbCommand cmd)
    {
      try
      {
        cmd.ExecuteNonQuery();
      }
      finally
      {
        cmd.Dispose();
      }
    }

  }
}
