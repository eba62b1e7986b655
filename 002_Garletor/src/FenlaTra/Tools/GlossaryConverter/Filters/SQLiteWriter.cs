/*
 * Writes each glossary entry as a serialized text row into a new SQLite file with a single Entries
 * table, the same layout SQLiteReader reads. Inserts are grouped into transactions of
 * _entriesPerTransaction rows. Finalise must run to end the last group and close the connection.
 */
using System.Data.SQLite;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Collections.Generic;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
    internal class SQLiteWriter : WriterBase
    {
        private SQLiteConnection _dbConnection = null;
        private int _entryCount;
        private bool _transactionOpen;
        private const int _entriesPerTransaction = 1000;

        public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
        {
            base.Initialise(outputPath, fields, attributes);
            _entryCount = 0;
            _transactionOpen = false;
            CreateSqliteTermbase(outputPath);
        }

        public override void Finalise()
        {
            // No transaction is open when no entry was written, so Finalise then ends nothing.
            if (_transactionOpen)
            {
                using (SQLiteCommand command = new SQLiteCommand("end transaction", _dbConnection))
                {
                    command.ExecuteNonQuery();
                    command.Dispose();
                }
            }
            _dbConnection.Close();
            _dbConnection.Dispose();
        }

        public override void Write(GlossaryEntry entry)
        {
            // A new transaction starts before entries 0, 1000, 2000 and so on. For 2500 entries
            // this gives groups of 1000, 1000 and 500, and Finalise ends the last one.
            if (_entryCount % _entriesPerTransaction == 0)
            {
                if (_transactionOpen)
                {
                    using (SQLiteCommand command = new SQLiteCommand("end transaction", _dbConnection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand("begin transaction", _dbConnection))
                {
                    command.ExecuteNonQuery();
                }
                _transactionOpen = true;
            }
            using (SQLiteCommand command = new SQLiteCommand("insert into Entries (entry) values (@entry)", _dbConnection))
            {
                // The serialized entry is bound as a parameter rather than placed in the SQL text.
                command.Parameters.Add(new SQLiteParameter("@entry", entry.Serialize()));
                command.ExecuteNonQuery();
            }
            _entryCount++;
        }

        private void CreateSqliteTermbase(string path)
        {
            // Creates the database file at the output path before the connection opens it.
            SQLiteConnection.CreateFile(path);
            _dbConnection = new SQLiteConnection($"Data Source={path};Version=3;");
            _dbConnection.Open();
            using (SQLiteCommand command = new SQLiteCommand("create table Entries (entry text)", _dbConnection))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
