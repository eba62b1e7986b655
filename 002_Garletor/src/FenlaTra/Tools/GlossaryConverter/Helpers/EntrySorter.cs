/*
 * Reorders field definitions, either in a plain list or in an observable collection that others
 * may observe. SetTopLanguage moves a chosen language field ahead of the current first language.
 * SortFields rebuilds a list in the order of the application's configured field definitions,
 * languages first. SortObservableFields puts undefined fields ahead of defined ones, sorting
 * alphabetically first through Sort when that mode is set.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
    public static class EntrySorter
    {
        /// <summary>
        /// Requires at least one Language field, since First throws otherwise. Example: for [A, B,
        /// N] with A and B as languages and newTop B, the result is [B, A, N].
        /// </summary>
        public static void SetTopLanguage(List<FieldDefinition> fields, FieldDefinition newTop)
        {
            FieldDefinition oldTop = fields.First(f => f.FieldType == FieldDefinition.tFieldType.Language);
            if (newTop.Equivalent(oldTop))
            {
                return;
            }
            FieldDefinition found = fields.Find(f => f.Name == newTop.Name && f.FieldType == newTop.FieldType);
            // Remove before inserting: newTop is usually the very object found, so removing after
            // the insert would take out the inserted copy again.
            fields.Remove(found);
            // The index of oldTop is read after the removal, so newTop lands directly in front of
            // it.
            fields.Insert(fields.IndexOf(oldTop), newTop);
        }

        public static void SortFields(List<FieldDefinition> fields)
        {
            // Fields are matched by name and type, and any list field absent from the settings is
            // dropped from the result.
            List<FieldDefinition> temp = new List<FieldDefinition>();
            foreach (FieldDefinition fd in ApplicationSettings.Instance.FieldDefinitions.Where(f => f.FieldType == FieldDefinition.tFieldType.Language))
            {
                FieldDefinition found = fields.Find(f => f.Name == fd.Name && f.FieldType == fd.FieldType);
                if (found != null)
                {
                    temp.Add(found);
                }
            }
            foreach (FieldDefinition fd in ApplicationSettings.Instance.FieldDefinitions.Where(f => f.FieldType != FieldDefinition.tFieldType.Language))
            {
                if (fd.FieldType != FieldDefinition.tFieldType.Language)
                {
                    FieldDefinition found = fields.Find(f => f.Name == fd.Name && f.FieldType == fd.FieldType);
                    if (found != null)
                    {
                        temp.Add(found);
                    }
                }
            }
            fields.Clear();
            fields.AddRange(temp);
        }

        public static void Sort<T>(ObservableCollection<T> collection, IComparer<FieldDefinition> comparer)
        {
            // Sorts a copy, then moves each element to its sorted index, so the same collection
            // instance is kept and observers get move notifications.
            List<T> sorted = new List<T>(collection);
            sorted.Sort((IComparer<T>)comparer);
            for (int i = 0; i < sorted.Count; i++)
            {
                collection.Move(collection.IndexOf(sorted[i]), i);
            }
        }

        public static void SortObservableFields(ObservableCollection<FieldDefinition> all)
        {
            List<FieldDefinition> fields = new List<FieldDefinition>();
            // Alphabet mode sorts first and then splits into undefined and defined fields, each
            // group alphabetical. Otherwise the current order is kept inside the groups undefined,
            // defined languages, and defined others.
            if (ApplicationSettings.Instance.SortMode == Interfaces.tSortMode.Alphabet)
            {
                Sort(all, new FieldDefinition.FieldDefinitionSorter());
                fields.AddRange(all.Where(f => !f.IsDefined));
                fields.AddRange(all.Where(f => f.IsDefined));
            }
            else
            {
                fields.AddRange(all.Where(f => !f.IsDefined));
                fields.AddRange(all.Where(f => f.IsDefined && f.FieldType == FieldDefinition.tFieldType.Language));
                fields.AddRange(all.Where(f => f.IsDefined && f.FieldType != FieldDefinition.tFieldType.Language));
            }
            all.Clear();
            foreach (FieldDefinition fd in fields)
            {
                all.Add(fd);
            }
        }
    }
}
