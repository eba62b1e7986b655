/*
 * Detects and merges duplicate glossary entries by staging them in a temporary SQLite database,
 * where Entries holds serialized entries by id and Lookup maps sync keys to those ids. AddEntry
 * derives keys from the sync field, looks up entries sharing a key, and either inserts the entry
 * or merges it into each match. Afterwards StartEntryRetrieval and GetNextEntry stream the stored
 * entries back. Close ends any open transaction and deletes the database; it must follow
 * StartEntryRetrieval, because it closes that reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Core {
	internal class DuplicateHandler {
		private SQLiteConnection _dbConnection;
		private string _dbPath;
		public bool MasterTermbase { get; set; }
		private int _entryCount;
		private SQLiteDataReader _entryReader;
		private FieldDefinition _syncField;
		private bool _syncOnLanguage;
		private Merger _merger;
		private bool _transactionOpen;
		/// <summary>
		/// Number of inserted entries per SQLite transaction, so inserts are committed in batches
		/// rather than one by one.
		/// </summary>
		private const int _entriesPerTransaction = 1000;

		public void Open(FieldDefinition syncField) {
			_merger = new Merger(false);
			_entryCount = 0;
			_syncField = syncField;
			_syncOnLanguage = _syncField.FieldType == FieldDefinition.tFieldType.Language;

			_transactionOpen = false;
			_dbPath = CreateSqliteTermbase();
		}

		public void Close() {
			if (_transactionOpen)
				using (SQLiteCommand c = new SQLiteCommand("end transaction", _dbConnection))
					c.ExecuteNonQuery();

			RemoveSqliteTermbase(_dbPath);
		}

		public void AddEntry(GlossaryEntry entry) {
			// The counter grows only on inserts. With 1000 per batch, the first call opens a
			// transaction and the call after the 1000th insert commits it and opens the next.
			// While merges leave the counter on a multiple of 1000, each call commits and reopens.
			if (_entryCount % _entriesPerTransaction == 0) {
				if (_transactionOpen)
					using (SQLiteCommand c = new SQLiteCommand("end transaction", _dbConnection))
						c.ExecuteNonQuery();

				using (SQLiteCommand c = new SQLiteCommand("begin transaction", _dbConnection))
					c.ExecuteNonQuery();
				_transactionOpen = true;
			}
			List<string> keys = GetKeys(entry);
			List<int> ids = GetIdsForKeys(keys);

			// A master termbase keeps every entry as its own record even when keys match; its keys
			// are still indexed, so later entries merge into it.
			if (MasterTermbase || ids.Count == 0) { // add entry when there's no duplicate or this is the master.
				// Ids start at 1 because the counter is incremented before use, and the Lookup
				// rows below reuse that same id.
				AddEntry(++_entryCount, entry);
				foreach (string key in keys)
					using (SQLiteCommand c = new SQLiteCommand("insert into Lookup (term, id) values (@term, @id)", _dbConnection)) {
						c.Parameters.Add(new SQLiteParameter("@term", key));
						c.Parameters.Add(new SQLiteParameter("@id", _entryCount));
						c.ExecuteNonQuery();
					}
			} else { // update existing entry
				// When a key is shared by several stored entries, the new entry is merged into
				// each of them separately.
				foreach (int id in ids) {
					GlossaryEntry existing = GetExistingEntry(id);
					GlossaryEntry merged = _merger.MergeEntries(existing, entry);
					ReplaceEntry(id, merged);
				}
			}
		}

		public void StartEntryRetrieval() {
			using (SQLiteCommand c = new SQLiteCommand("select entry from Entries", _dbConnection))
				_entryReader = c.ExecuteReader();
		}

		public GlossaryEntry GetNextEntry() {
			if (_entryReader.Read())
				return GlossaryEntry.DeSerialize((string)_entryReader["entry"]);
			return null;
		}

		private GlossaryEntry GetExistingEntry(int id) {
			string entryXml;
			using (SQLiteCommand c = new SQLiteCommand("select * from Entries where id = @id", _dbConnection)) {
				c.Parameters.Add(new SQLiteParameter("@id", id));
				using (SQLiteDataReader reader = c.ExecuteReader()) {
					reader.Read();
					entryXml = (string)reader["entry"];
				}
			}
			return GlossaryEntry.DeSerialize(entryXml);
		}

		private void AddEntry(int id, GlossaryEntry entry) {
			using (SQLiteCommand c = new SQLiteCommand("insert into Entries (id, entry) values (@id, @entry)", _dbConnection)) {
				c.Parameters.Add(new SQLiteParameter("@id", id));
				c.Parameters.Add(new SQLiteParameter("@entry", entry.Serialize()));
				c.ExecuteNonQuery();
			}
		}

		private void ReplaceEntry(int id, GlossaryEntry entry) {
			using (SQLiteCommand c = new SQLiteCommand("update Entries set entry=@entry where id=@id", _dbConnection)) {
				c.Parameters.Add(new SQLiteParameter("@id", id));
				c.Parameters.Add(new SQLiteParameter("@entry", entry.Serialize()));
				c.ExecuteNonQuery();
			}
		}

		private List<int> GetIdsForKeys(List<string> keys) {
			List<int> set = new List<int>();
			foreach (string key in keys)
				using (SQLiteCommand c = new SQLiteCommand("select id from Lookup where term=@term", _dbConnection)) {
					c.Parameters.Add(new SQLiteParameter("@term", key));
					using (SQLiteDataReader reader = c.ExecuteReader()) {
						while (reader.Read()) {
							set.Add((int)reader["id"]);
						}
					}
				}
			return set;
		}

		/// <summary>
		/// An entry with no matching language, no terms or no matching field yields no keys, so it
		/// never finds a duplicate and is inserted without Lookup rows.
		/// </summary>
		private List<string> GetKeys(GlossaryEntry entry) {
			List<string> keys = new List<string>();
			if (_syncOnLanguage) {
				GlossaryLanguage language = entry.Languages.Find(l => l.Name == _syncField.Name);
				if (language == null || language.Terms.Count == 0) {
					return keys;
				}
				foreach (GlossaryTerm term in language.Terms)
					keys.Add(term.Text);
			} else {
				GlossaryField field = entry.Fields.Find(l => l.Name == _syncField.Name);
				if (field == null)
					return keys;
				keys.Add(field.Value);
			}
			return keys;
		}

		private string CreateSqliteTermbase() {
			string path = IO.GetTmpPath("tmpTermbase.sqlite");
			SQLiteConnection.CreateFile(path);
			_dbConnection = new SQLiteConnection("Data Source=" + path + ";Version=3;");
			_dbConnection.Open();

			using (SQLiteCommand c = new SQLiteCommand("create table Entries (id int primary key, entry text)", _dbConnection))
				c.ExecuteNonQuery();

			// Lookup has no key or uniqueness rule, so one term may map to several ids.
			using (SQLiteCommand c = new SQLiteCommand("create table Lookup (term text, id int)", _dbConnection))
				c.ExecuteNonQuery();

			return path;
		}

		private void RemoveSqliteTermbase(string path) {
			// The reader opened by StartEntryRetrieval is closed before the connection it reads
			// from.
			_entryReader.Close();
			_entryReader.Dispose();
			_dbConnection.Close();
			_dbConnection.Dispose();
			IO.SafeFileDelete(path);
		}
	}
}
