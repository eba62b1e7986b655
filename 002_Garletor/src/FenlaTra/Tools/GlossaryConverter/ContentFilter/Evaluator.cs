/*
 * Evaluates one condition of key, operator and value against a single glossary entry. The
 * constructor flattens the entry into a case-insensitive map from keys to value lists. Evaluate
 * chooses the comparison from the operator: = and != match the value as an anchored regular
 * expression ignoring case, == and !== match it with case, and > and < compare the first stored
 * value, as a date for the bare history date keys. The special values *any* and *none* test only
 * whether the key exists.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter
{
    class Evaluator
    {
        Dictionary<string, List<string>> _entry;
        private string[] _dateFields = new[] { "creationdate", "modificationdate" };
        public Evaluator(GlossaryEntry entry)
        {
            _entry = EntryToListMaker.EntryAsList(entry);
        }

        public bool Evaluate(string key, string operation, string val)
        {
            bool ignoreCase = true;
            // These defaults serve =. The != case sets the same values again, and the negation
            // comes later from the ! in the operator.
            StringComparison caseComparisonOption = StringComparison.CurrentCultureIgnoreCase;
            switch (operation)
            {
                case "=":
                    break;
                case "==":
                    ignoreCase = false;
                    caseComparisonOption = StringComparison.CurrentCulture;
                    break;
                case "!=":
                    ignoreCase = true;
                    caseComparisonOption = StringComparison.CurrentCultureIgnoreCase;
                    break;
                case "!==":
                    ignoreCase = false;
                    caseComparisonOption = StringComparison.CurrentCulture;
                    break;
                case ">":
                case "<":
                    // An entry without the key passes both > and <.
                    if (!_entry.ContainsKey(key))
                    {
                        return true;
                    }
                    return IsBigger(key, operation, val);
                default:
                    throw new Exception(string.Format(ResourceLibrary.GetString("FilterErrInvalidOperator"), operation));
            }
            
            // If the key is present, *any* passes = and ==, and *none* passes != and !==. If the
            // key is absent, the reverse holds, and any other value fails = but passes !=. The
            // special values use the operator's case rule, so with == only the exact spelling
            // counts.
            if (_entry.ContainsKey(key))
            {
                if (val.Equals("*any*", caseComparisonOption))
                {
                    return !operation.Contains('!');
                }
                if (val.Equals("*none*", caseComparisonOption))
                {
                    return operation.Contains('!');
                }
                bool res = Eq(val, _entry[key], ignoreCase);
                if (operation.Contains('!'))
                {
                    return !res;
                }
                return res;
            }
            else
            {
                if (val.Equals("*none*", caseComparisonOption))
                {
                    return !operation.Contains('!');
                }
                else if (val.Equals("*any*", caseComparisonOption))
                {
                    return operation.Contains('!');
                }
                return operation.Contains('!');
            }
        }

        private bool IsBigger(string key, string operation, string val)
        {
            bool isBigger;
            // Only the bare keys CreationDate and ModificationDate count as dates; prefixed term
            // history keys use string comparison. Only the first stored value is compared.
            if (_dateFields.Contains(key.ToLower()))
            {
                isBigger = IsBiggerDate(key, val);
            }
            else
            {
                isBigger = _entry[key][0].CompareTo(val) > 0;
            }

            // < is the negation of >, so equal values pass <. With a stored value b and a filter
            // value b, isBigger is false and < returns true.
            if (operation == "<")
            {
                return !isBigger;
            }
            return isBigger;
         }

        private bool IsBiggerDate(string key, string val)
        {
            DateTime setDate;
            // A bad filter date throws and stops filtering. A bad stored date is logged and
            // counted as bigger, so > passes and < fails for that entry.
            if (!DateTime.TryParse(val, out setDate))
            {
                throw new Exception(string.Format(ResourceLibrary.GetString("FilterErrInvalidDateFormat"), val));
            }
            DateTime entryDate;
            if (!DateTime.TryParse(_entry[key][0], out entryDate))
            {
                Log.Error(string.Format(ResourceLibrary.GetString("FilterErrInvalidDateFormatInTermbase"), _entry[key][0]));
                return true;
            }
            return entryDate > setDate;
        }

        private bool Eq(string pattern, List<string> data, bool ignoreCase)
        {
            // A multi-valued key matches if any one of its values matches.
            foreach (var item in data)
            {
                if (Eq(pattern, item, ignoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private bool Eq(string pattern, string data, bool ignoreCase)
        {
            // The filter value is a regular expression: car matches car but not cars, while car.*
            // matches both.
            pattern = "\\A" + pattern + "\\Z"; // Only allow full match (No substrings matches)
            Regex rgx;
            if (ignoreCase)
            {
                rgx = new Regex(pattern, RegexOptions.IgnoreCase);
            }
            else
            {
                rgx = new Regex(pattern);
            }
            return rgx.IsMatch(data);
        }
    }
}
