/*
 * Gathers picklist values from imported field data and writes them into a MultiTerm-style database
 * inside an OleDb transaction. InitPicklists builds a static map of picklist fields that have no
 * values stored in the application settings. StorePicklistValue then adds the distinct trimmed
 * values it sees for those fields, keyed by field name. An instance created afterwards takes a
 * snapshot list of the map's definitions. UpdateCollectedFields writes their values into the
 * schema XML and the default input model XML stored in mtCatalogObjects, then into the settings
 * field definitions. InitPicklists must run before StorePicklistValue, which reads the static map
 * without a null check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Xml;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    class PicklistEditor
    {
        private OleDbConnection _oleConnector;
        private OleDbTransaction _oleTransaction;
        private List<FieldDefinition> _picklistFields;
        /// <summary>
        /// Static and shared by all instances, rebuilt on each InitPicklists call, and keyed by
        /// exact field name.
        /// </summary>
        static Dictionary<string, FieldDefinition> _picklistMap;

        /// <summary>
        /// A field enters the map when no settings field has the same name (ignoring case) at the
        /// same level, or when the matching one has no picklist values; a later field with the same
        /// name overwrites an earlier one.
        /// </summary>
        public static void InitPicklists(List<FieldDefinition> readFields)
        {
            var settingsFields = ApplicationSettings.Instance.FieldDefinitions;

            _picklistMap = new Dictionary<string,FieldDefinition>();

            // reviewed fields which are picklists
            foreach (var fd in readFields.Where(f=>f.FieldContent == FieldDefinition.tFieldContent.Picklist))
            {
                // only interested in picklists without stored values
                var existing = settingsFields.FirstOrDefault(f=>f.Name.Equals(fd.Name, StringComparison.CurrentCultureIgnoreCase) && fd.FieldType == f.FieldType);
                if (existing == null || existing.PicklistValues.Count == 0)
                    _picklistMap[fd.Name] = fd;
            }
        }

        /// <summary>
        /// The list holds the map's current definitions; values added later by StorePicklistValue
        /// are still seen, because the definition objects are shared, but fields added to the map
        /// by a later InitPicklists are not.
        /// </summary>
        public PicklistEditor(OleDbConnection oleConnector, OleDbTransaction oleTransaction)
        {
            _oleTransaction = oleTransaction;
            _oleConnector = oleConnector;
            // our local copy of the fields
            if (_picklistMap != null)
                _picklistFields = _picklistMap.Values.ToList<FieldDefinition>();
            else
                _picklistFields = new List<FieldDefinition>();
        }

        /// <summary>
        /// Example with a separator of ";": the value " red; blue ;red" adds red and blue, skipping
        /// the empty pieces and the duplicate red; fields not in the map are ignored.
        /// </summary>
        public static void StorePicklistValue(GlossaryField field)
        {
            if (_picklistMap.ContainsKey(field.Name))
            {
                var fd = _picklistMap[field.Name];
                var values = field.Value.Split(new string[] { ApplicationSettings.Instance.PicklistSeparator }, StringSplitOptions.None);
                foreach (var value in values)
                {
                    var trimmed = value.Trim();
                    if (!string.IsNullOrWhiteSpace(trimmed) && !fd.PicklistValues.Contains(trimmed))
                    {
                        fd.PicklistValues.Add(trimmed);
                    }
                }
            }
       }

        /// <summary>
        /// Both XML documents are read, edited and written back through the same transaction;
        /// committing or rolling back is left to the caller.
        /// </summary>
        public void UpdateCollectedFields()
        {
            // update the *.s file
            XmlDocument schemaDoc = ReadSchema();
            // The field element and the ElementType are updated for each field before the schema
            // is written back once.
            foreach (var fd in _picklistFields)
            {
                UpdateFieldDefinition(fd, schemaDoc);

                UpdateElementType(fd, schemaDoc);
            }
            WriteSchema(schemaDoc);

            // update the inputmodel
            XmlDocument inputDoc;
            int objectId;
            ReadInputModel(out inputDoc, out objectId);
            foreach (var fd in _picklistFields)
            {
                UpdateFieldDefinition(fd, inputDoc);

                UpdateElementType(fd, inputDoc);
            }

            WriteInputModel(inputDoc, objectId);

            // update field settings
            UpdateFieldSettings();
        }

        /// <summary>
        /// Matches settings entries by name, ignoring case and level, so one collected field can
        /// update several stored definitions.
        /// </summary>
        public void UpdateFieldSettings()
        {
            // update the stored field information
            var settingsFields = ApplicationSettings.Instance.FieldDefinitions;
            foreach (var field in _picklistFields)
            {
                foreach (var existing in settingsFields.Where(f=>f.Name.Equals(field.Name, StringComparison.CurrentCultureIgnoreCase)))
                {
                    var union = existing.PicklistValues.Union(field.PicklistValues);
                    existing.PicklistValues.Clear();
                    existing.PicklistValues.AddRange(union);
                }
            }
        }

        /// <summary>
        /// Returns false when no settings field matches the name (ignoring case) at the given
        /// level; otherwise the first match decides.
        /// </summary>
        public static bool IsPicklist(string name, FieldDefinition.tFieldType level)
        {
            var settingsFields = ApplicationSettings.Instance.FieldDefinitions;
            if (!settingsFields.Any(f => f.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase) && f.FieldType == level))
                return false;

            return settingsFields.First(f => f.Name.Equals(name, StringComparison.CurrentCultureIgnoreCase) && f.FieldType == level).FieldContent == FieldDefinition.tFieldContent.Picklist;
        }

        /// <summary>
        /// The selected TerminologyFields node must exist and contain a Structure child, because
        /// both are used without a null check.
        /// </summary>
        private void UpdateFieldDefinition(FieldDefinition field, XmlDocument schema)
        {
            // find the correct node
            XmlNode fieldDef;
            // XPath 1.0 string literals have no escape for quotes, so each quote becomes its own
            // argument: O'Neil gives concat('O', "'", 'Neil', ''), and the trailing '' keeps at
            // least two arguments when there is no quote.
            var selectField = "concat('" + (field.Name ?? string.Empty).Replace("'", "', \"'\", '") + "', '')";
            fieldDef = schema.SelectSingleNode(string.Format("/Output/Object/TerminologyFields/Node[TextChild={0}]", selectField));

            // add PicklistValue nodes
            foreach (var value in field.PicklistValues)
            {
                var selectName = "concat('" + value.Replace("'", "', \"'\", '") + "', '')";
                // A PicklistValue child is added only when the Structure has no element with the
                // same text, so repeated runs add no duplicates.
                if (fieldDef.SelectSingleNode(string.Format("Structure/PicklistValue[text()={0}]", selectName)) == null)
                {
                    // add a node
                    XmlNode structure = fieldDef.SelectSingleNode("Structure");
                    XmlNode newNode = schema.CreateElement("PicklistValue");
                    newNode.InnerText = value;
                    structure.AppendChild(newNode);
                }
            }
        }

        /// <summary>
        /// The values attribute read here is a '|' separated list; example: "a|b" with picklist
        /// values b and c becomes "a|b|c".
        /// </summary>
        private void UpdateElementType(FieldDefinition field, XmlDocument schema)
        {
            //  update the ElementType
            var selectField = "concat('" + (field.Name ?? string.Empty).Replace("'", "', \"'\", '") + "', '')";
            XmlNode elementNode = schema.SelectSingleNode(string.Format("//ElementType[AttributeType/@values={0}]", selectField));
            var attrs = elementNode.Attributes.GetNamedItem("values");
            // The split is taken once before the loop, so only values that were already in the
            // attribute are skipped.
            string[] attrValues = attrs.Value.Split(new[] { '|' });
            foreach (var value in field.PicklistValues)
            {
                if (attrValues.Contains(value))
                    continue;

                if (!string.IsNullOrEmpty(attrs.InnerText))
                    attrs.InnerText = attrs.InnerText + "|" + value;
                else
                    attrs.InnerText = value;
            }

            elementNode.Attributes.SetNamedItem(attrs);
        }

        /// <summary>
        /// OleDb requires commands on a connection with a pending local transaction to be given
        /// that transaction, which is why each command here sets it.
        /// </summary>
        private XmlDocument ReadSchema()
        {
            // get the table schema document
            OleDbCommand command = new OleDbCommand("SELECT Description from [mtCatalogObjects] WHERE ObjectID=-2", _oleConnector);
            command.Transaction = _oleTransaction;
            // The schema XML is kept as text in the Description column of the row with ObjectID
            // -2.
            string schemaDefinition = (string)command.ExecuteScalar();
            command.Dispose();

            // load it into an XML object for efficient editing
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(schemaDefinition);

            return doc;
        }

        private void WriteSchema(XmlDocument schema)
        {
            // write
            OleDbCommand command = new OleDbCommand("UPDATE [mtCatalogObjects] SET Description=? WHERE ObjectID=-2", _oleConnector);
            command.Parameters.AddWithValue("Description", schema.InnerXml);
            command.Transaction = _oleTransaction;
            command.ExecuteNonQuery();
            command.Dispose();
        }

        /// <summary>
        /// Finds the object by its catalog name and then loads that object's Description XML; the
        /// int cast needs the lookup to return a row.
        /// </summary>
        private void ReadInputModel(out XmlDocument inputModel, out int objectId)
        {
            inputModel = null;
            objectId = 0;

            // first get the ObjectID
            var command = new OleDbCommand("SELECT ObjectID from [mtCatalog] WHERE Name='Default input model'", _oleConnector);
            command.Transaction = _oleTransaction;
            objectId = (int)command.ExecuteScalar();
            command.Dispose();

            // get the table schema document
            command = new OleDbCommand("SELECT Description from [mtCatalogObjects] WHERE ObjectID=?", _oleConnector);
            command.Parameters.AddWithValue("ObjectID", objectId);
            command.Transaction = _oleTransaction;
            string docDefinition = (string)command.ExecuteScalar();
            command.Dispose();

            // load it into an XML object for efficient editing
            inputModel = new XmlDocument();
            inputModel.LoadXml(docDefinition);
        }

        private void WriteInputModel(XmlDocument inputModel, int objectId)
        {
            // write
            OleDbCommand command = new OleDbCommand("UPDATE [mtCatalogObjects] SET Description=? WHERE ObjectID=?", _oleConnector);
            command.Parameters.AddWithValue("Description", inputModel.InnerXml);
            command.Parameters.AddWithValue("ObjectID", objectId);
            command.Transaction = _oleTransaction;
            command.ExecuteNonQuery();
            command.Dispose();
        }

    }
}
