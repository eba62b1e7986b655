/*
 * Builds and reconciles glossary creation and modification records. Missing dates default to the
 * current local time in a sortable text form. Missing names default to the configured creation
 * user, or else the OS user name. MergeHistory uses Newer to decide which record's date and name
 * to keep.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    class HistoryTools
	{
		public static string GetDefaultDate()
        {
			return DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        }

		public static string GetDefaultName()
        {
			return string.IsNullOrWhiteSpace(ApplicationSettings.Instance.CreationUser) ? Environment.UserName : ApplicationSettings.Instance.CreationUser;
        }

		static public GlossaryHistory CreateHistory()
        {
			return new GlossaryHistory
            {
				CreationDate = GetDefaultDate(),
				ModificationDate = GetDefaultDate(),
				CreationName = GetDefaultName(),
				ModificationName = GetDefaultName()
			};
        }

		static public GlossaryHistory CompleteHistory(GlossaryHistory history)
        {
			if (history == null)
            {
				history = new GlossaryHistory();
            }
			if (string.IsNullOrEmpty(history.CreationDate))
			{
				history.CreationDate = GetDefaultDate();
			}
			if (string.IsNullOrEmpty(history.ModificationDate))
			{
				history.ModificationDate = GetDefaultDate();
			}
			if (string.IsNullOrEmpty(history.CreationName))
			{
				history.CreationName = GetDefaultName();
			}
			if (string.IsNullOrEmpty(history.ModificationName))
			{
				history.ModificationName = GetDefaultName();
			}
			return history;
        }

		/// <summary>
		/// Blank or unparseable dates count as missing (DateTime.MinValue). If only date1 is
		/// missing the result is true, if only date2 is missing it is false, and two missing or
		/// equal dates give false.
		/// </summary>
		static public bool Newer(string date1, string date2)
        {
			DateTime dt1 = DateTime.MinValue;
			if (!string.IsNullOrWhiteSpace(date1))
            {
				DateTime.TryParse(date1, out dt1);
			}

			DateTime dt2 = DateTime.MinValue;
			if (!string.IsNullOrWhiteSpace(date2))
			{
				DateTime.TryParse(date2, out dt2);
			}

			if (dt1 == DateTime.MinValue && dt2 == DateTime.MinValue)
            {
				return false;
            }

			if (dt1 == DateTime.MinValue)
            {
				return true;
            }

			if (dt2 == DateTime.MinValue)
            {
				return false;
			}

			return dt1 > dt2;
        }

		static public void MergeHistory(ref GlossaryHistory existingH, ref GlossaryHistory newH)
		{
			if (existingH == null)
            {
				existingH = CreateHistory();
            }
			if (newH == null)
            {
				newH = CreateHistory();
            }
			// Creation takes the incoming values unless they are strictly newer. Ties and a
			// missing existing date therefore favour the incoming record, while a missing incoming
			// date keeps the existing one.
			if (!Newer(newH.CreationDate, existingH.CreationDate))
			{
				existingH.CreationDate = newH.CreationDate;
				existingH.CreationName = newH.CreationName;
			}

			// Modification takes the incoming values when the incoming date is strictly later, and
			// also when it is missing. A missing existing date with a present incoming one stays
			// as it is.
			if (Newer(newH.ModificationDate, existingH.ModificationDate))
			{
				existingH.ModificationDate = newH.ModificationDate;
				existingH.ModificationName = newH.ModificationName;
			}
		}
	}
}
