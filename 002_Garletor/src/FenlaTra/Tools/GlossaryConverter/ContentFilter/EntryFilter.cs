/*
 * Turns the configured content filter text into tokens, checks that every field name in it exists
 * in the glossary's field definitions, and decides for each entry whether it passes. PrepareFilter
 * must run first: it throws VerifyException with text positions on syntax errors or unknown names,
 * and its tokens are then passed to Matches for each entry. Known names come from a dummy entry
 * flattened by EntryToListMaker, the same flattening Evaluator applies to real entries, so the
 * keys line up.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter
{
    class EntryFilter
    {
        /// <summary>
        /// Returns null when the content filter is off; Matches then returns true without reading
        /// the tokens.
        /// </summary>
        public static List<Token> PrepareFilter(List<FieldDefinition> fields)
        {
            List<Token> filterTokens = null;
            if (ApplicationSettings.Instance.UseContentFilter)
            {
                Tokeniser tiser = new Tokeniser();
                filterTokens = tiser.Tokenise(ApplicationSettings.Instance.ContentFilterText);
                if (tiser.Error != null)
                {
                    throw new VerifyException(ResourceLibrary.GetString("ErrFilterSyntax") + tiser.Error.BaseMessage, tiser.Error.Positions);
                }
                // Verify that all supplied fields exists
                string filterText = ApplicationSettings.Instance.ContentFilterText.ToUpper();
                List<VerifyPosition> errorPositions = new List<VerifyPosition>();
                // Both the known names and the filter text are uppercased, so the name check
                // ignores case. For a language named English, the list holds keys such as
                // ENGLISH.TERM and ENGLISH.TERM.CREATIONDATE.
                var validFields = EntryToListMaker.FieldsAsList(fields).Keys.ToList().ConvertAll(d => d.ToUpper());
                int filterPos = 0;
                foreach (Token token in filterTokens.FindAll(t => t.Type == tTokenType.ATOM))
                {
                    // Takes the key part of an atom: the text before the first =, !, < or >,
                    // trimmed, uppercased and without quotes. For example, "English.Term" != car
                    // gives ENGLISH.TERM.
                    string str = token.Value.Split(new[] { '=', '!', '<', '>' })[0].Trim().ToUpper().Replace("\"", "");
                    if (!validFields.Contains(str))
                    {
                        // Finds where the unknown name appears in the filter text, searching from
                        // the running offset, and records its start and length for highlighting.
                        while (filterPos != -1)
                        {
                            filterPos = filterText.IndexOf(str, filterPos);
                            if (!errorPositions.Any(p => p.Start == filterPos))
                            {
                                errorPositions.Add(new VerifyPosition(filterPos, str.Length));
                                break;
                            }
                        }
                    }

                    // Advances the offset by the key length after every atom, so a later search
                    // for the same name starts past the occurrence just recorded.
                    filterPos += str.Length;
                }
                if (errorPositions.Count > 0)
                {
                    throw new VerifyException(ResourceLibrary.GetString("ErrFilterFields"), errorPositions);
                }
            }

            return filterTokens;
        }

        public static bool Matches(GlossaryEntry entry, List<Token> filterTokens)
        {
            if (!ApplicationSettings.Instance.UseContentFilter)
            {
                return true;
            }
            // A new Evaluator is built for each entry because it flattens that entry's fields
            // once, in its constructor.
            LogicParser lp = new LogicParser(new Evaluator(entry));
            return lp.Matches(filterTokens);
        }

        /// <summary>
        /// Every entry, language-index and term field gets the non-empty value dummy, because empty
        /// values are not indexed during flattening. Histories are added so that the date and name
        /// keys appear too.
        /// </summary>
        public static GlossaryEntry CreateDummyEntry(List<FieldDefinition> fields)
        {
            GlossaryEntry dummyEntry = new GlossaryEntry();
            dummyEntry.History = new GlossaryHistory();
            foreach(var field in fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.EntryField))
            {
                dummyEntry.Fields.Add(new GlossaryField(field.Name, "dummy"));
            }

            foreach(var language in fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.Language))
            {
                AddLanguage(dummyEntry, language, fields);
            }

            foreach(var language in dummyEntry.Languages)
            {
                foreach(var term in language.Terms)
                {
                    term.History = new GlossaryHistory();
                }
            }

            return dummyEntry;
        }

        private static void AddLanguage(GlossaryEntry entry, FieldDefinition languageDef, List<FieldDefinition> fields)
        {
            GlossaryLanguage language = new GlossaryLanguage(languageDef.LanguageCode, languageDef.Name);
            foreach(var field in fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.IndexField))
            {
                language.Fields.Add(new GlossaryField(field.Name, "dummy"));
            }

            // Each language gets one term, so the Term key and the term field and history keys are
            // produced for it.
            AddTerm(language, fields);
            entry.Languages.Add(language);
        }

        private static void AddTerm(GlossaryLanguage language, List<FieldDefinition> fields)
        {
            GlossaryTerm term = new GlossaryTerm("dummy");
            foreach(var field in fields.FindAll(f => f.FieldType == FieldDefinition.tFieldType.TermField))
            {
                term.Fields.Add(new GlossaryField(field.Name, "dummy"));
            }

            language.Terms.Add(term);
        }
    }
}
