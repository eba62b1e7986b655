/*
 * Hands out entry IDs that are unique within one instance, keeping the suggested ID while it is
 * still free and otherwise drawing a random free one. Free IDs sit in a pool filled in blocks of
 * 10000 from 1 upward. Suggestions beyond the next block are pooled one at a time and remembered,
 * so a later block skips them.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    public class IdVerifier
    {
        private static long _chunkSize = 10000L;

        private HashSet<long> _unusedIds = new HashSet<long>();

        private Random _rnd = new Random();

        private long _max;

        private HashSet<long> _outsideRange = new HashSet<long>();

        public long UniqueIdFromField(List<GlossaryField> fields, long id) //If the fields hold an entry ID field, get the ID from it.
        {
            // The entry-id field is taken out of the caller's list. A value that is not a number
            // becomes 0, which is never in the pool and so always gets a random ID.
            if (fields.Any(f => f.Name == ApplicationSettings.EntryIdLabel))
            {
                GlossaryField field = fields.First(f => f.Name == ApplicationSettings.EntryIdLabel);
                if (field != null && !long.TryParse(field.Value, out id))
                {
                    id = 0L;
                }
                fields.Remove(field);
            }
            return GetUniqueId(id);
        }

        public long GetUniqueId(long suggested) //If the ID is taken, get another one.
        {
            //If there are IDs not taken yet, then if the suggested ID is taken, get another ID.
            AdjustSet(suggested);

            long result = suggested;
            if (_unusedIds.Contains(suggested))
            {
                _unusedIds.Remove(suggested);
            }
            else
            {
                result = _unusedIds.ElementAt(_rnd.Next(0, _unusedIds.Count));
                _unusedIds.Remove(result);
                Log.Info(string.Format("{0} Id {1} --> {2}", ResourceLibrary.GetString("Entry"), suggested, result), true);
            }
            return result;
        }

        private void AdjustSet(long suggested)
        {
            // Example: with _max at 0, suggestion 5 adds 1 to 10000 and is kept. Suggestion 50000
            // is then pooled alone, and the block that later reaches it drops it from
            // _outsideRange instead of pooling it again.
            long maxVal = _max + _chunkSize;
            if (suggested > maxVal)
            {
                if (_outsideRange.Add(suggested))
                {
                    _unusedIds.Add(suggested);
                }
            }

            if ((suggested > _max && suggested <= maxVal) || _unusedIds.Count == 0) //Add 10000 more.
            {
                long blockStart = _max + 1L;

                for (long i = blockStart; i <= maxVal; i++)
                {
                    if (!_outsideRange.Remove(i))
                    {
                        _unusedIds.Add(i);
                    }
                }
                _max = maxVal;
            }
        }
    }
}
