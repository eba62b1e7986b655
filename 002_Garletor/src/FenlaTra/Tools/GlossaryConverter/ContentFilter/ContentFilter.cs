/*
 * Checks a content-filter expression and turns it into a flat list of tokens. Tokeniser runs a
 * parentheses check and then SyntaxVerifier, and returns either the tokens or null with the
 * failure kept in Error. SyntaxVerifier walks the string once with a shared cursor, _start, and a
 * state that records the kind of the last token read; at each character it decides whether a group
 * may open or close, whether a comparison atom or NOT may begin, or whether only AND or OR may
 * follow. An atom is read as key, comparison operator and value, and each of these readers
 * advances the cursor and then skips the whitespace after it. Every rejection is raised as a
 * VerifyException carrying a resource message and the offending range.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter
{
    class SyntaxVerifier
    {
        enum tState
        {
			start,
			openingParenthesis,
			closingParenthesis,
			atom,
			binaryBoolean,
			unaryBoolean,
			end
		}

        /// <summary>
        /// Keyed by the kind about to be read, each list holds the kinds it may directly follow.
        /// Verify reads it for parentheses, so '(' is allowed at the start or after '(', AND, OR or
        /// NOT, and ')' only after an atom or another ')'.
        /// </summary>
        Dictionary<tState, List<tState> > _canFollow = new Dictionary<tState, List<tState>>
        {
            { tState.openingParenthesis, new List<tState>{ tState.openingParenthesis, tState.start, tState.unaryBoolean, tState.binaryBoolean } },
            { tState.closingParenthesis, new List<tState>{ tState.closingParenthesis, tState.atom } },
            { tState.atom,               new List<tState>{ tState.start, tState.openingParenthesis, tState.unaryBoolean, tState.binaryBoolean } },
            { tState.binaryBoolean,      new List<tState>{ tState.closingParenthesis, tState.atom } },
            { tState.unaryBoolean,       new List<tState>{ tState.start, tState.unaryBoolean, tState.binaryBoolean } }
        };


		/// <summary>
		/// The whole run of operator characters must match an entry exactly, so '&lt;=' or '&gt;='
		/// is rejected even though each of its characters is allowed.
		/// </summary>
		private List<string> _compareOperators    = new List<string>{ "=", "==", "!=", "!==", "<", ">" };
		/// <summary>
		/// Words are upper-cased before they are compared, so 'and' or 'Not' is accepted as well.
		/// </summary>
		private List<string> _binaryBooleanOperators = new List<string>{ "AND", "OR" };
		private List<string> _unaryBooleanOperators  = new List<string>{ "NOT" };

		/// <summary>
		/// Cursor into _str shared by all readers; each reader leaves it on the first character it
		/// has not consumed.
		/// </summary>
		private int      _start;
        private string   _str;

        public List<Token> Tokens { get; private set; }

        /// <summary>
        /// Resets the cursor and Tokens on entry, so one instance can verify several strings in
        /// turn; after a failure Tokens holds only what was read before it.
        /// </summary>
        public  void Verify(string str)
        {
            _start   = 0;
            _str     = str; 
            Tokens   = new List<Token>();
            tState initialState = tState.start;

            while (_start < _str.Length)
            {
                switch (_str[_start])
                {
                    case '\t':
                    case '\n':
                    case '\r':
                    case ' ':
                        ++_start;
                        break;
                    case '(' :
                        if (_canFollow[tState.openingParenthesis].Contains(initialState))
                        {
                            ++_start;
                            initialState = tState.openingParenthesis;
                            Tokens.Add(new Token(tTokenType.OPEN_PAREN, "("));
                        }
                        else
                        {
                            throw new VerifyException(ResourceLibrary.GetString("FilterErrOpenParanthesis"), _start, 1);
                        }
                        break;
                    case ')' :
                        if (_canFollow[tState.closingParenthesis].Contains(initialState))
                        {
                            ++_start;
                            initialState = tState.closingParenthesis;
                            Tokens.Add(new Token(tTokenType.CLOSE_PAREN, ")"));
                        }
                        else
                        {
                            throw new VerifyException(ResourceLibrary.GetString("FilterErrCloseParanthesis"), _start, 1);
                        }
                        break;
                    default:
                        // An operand is expected here, so the text is first read as a comparison
                        // and, if that fails, as NOT.
                        if(initialState == tState.start || 
                        initialState == tState.openingParenthesis || 
                        initialState == tState.binaryBoolean || 
                        initialState == tState.unaryBoolean)
                        {
                            // Saved so the cursor can be rewound; VerifyAtom adds its token only
                            // after key, operator and value have all been read, so a failed
                            // attempt leaves Tokens unchanged.
                            var tryStart = _start;
                            try
                            {
                                VerifyAtom();
                                initialState = tState.atom;

                            } 
                            catch (Exception ex) 
                            {
                                // A bad regular expression means the text did parse as a
                                // comparison, so it is reported at once instead of being retried
                                // as NOT.
                                if (ex.Message.StartsWith(ResourceLibrary.GetString("FilterErrInvalidRegex"))) throw;
                                _start = tryStart;
                                try
                                {
                                    VerifyUnaryBoolean();
                                    initialState = tState.unaryBoolean;
                                }
                                catch (VerifyException ex2)
                                {
                                    // If the NOT attempt only ran off the end of the string, the
                                    // comparison's own error is reported; for 'abc' both readers
                                    // reach the end and the atom's message is thrown. Any other
                                    // NOT failure is reported as is: for 'a b' the atom fails on
                                    // its missing operator, then 'A' is not NOT.
                                    if (ex2.BaseMessage == ResourceLibrary.GetString("FilterErrNoRightHand") ||
                                      ex2.BaseMessage == ResourceLibrary.GetString("FilterErrLeftHand")) throw ex;
                                    throw;
                                }                                
                            }
                        }
                        else if(initialState == tState.closingParenthesis || initialState == tState.atom)
                        {
                            VerifyBinaryBoolean();
                            initialState = tState.binaryBoolean;
                        }
                        else
                        {
                            throw new VerifyException(ResourceLibrary.GetString("FilterErrText"), (int)_str[_start], 1);
                        }

                        break;
                }
            }

            // A trailing operator with whitespace after it ends up here, because its reader did
            // not reach the end of the string; 'a = b AND ' reads AND, skips the space and stops
            // in the binary state.
            if (initialState == tState.binaryBoolean || initialState == tState.unaryBoolean)
            {
                throw new VerifyException(ResourceLibrary.GetString("FilterErrEndsWithOperator"), _start, 0);
            }
        }

        public void VerifyUnaryBoolean()
        {
            int start = _start;
            // Reads one word up to the next whitespace, so a '(' written directly after the word
            // becomes part of that word.
            while( _start < _str.Length && !char.IsWhiteSpace(_str[_start]) )
            {
                ++_start;
            }

            // Reaching the end means nothing can follow the word, so HandleEndOfString always
            // throws here.
            if( _start == _str.Length)
            {
                HandleEndOfString(start);
            }

            string s = _str.Substring(start, _start - start).Trim().ToUpper();
            if( !_unaryBooleanOperators.Contains(s) )
            {
                throw new VerifyException(string.Format(ResourceLibrary.GetString("FilterErrUnaryBoolean"), s ), start, _start - start );
            }
            Tokens.Add(new Token(tTokenType.UNARY_OP, s));
        }

        public void VerifyBinaryBoolean()
        {
            int start = _start;
            string whiteSpace = " \t\r\n";
            // Same word rule as for NOT, but only space, tab, CR and LF end the word.
            while (_start < _str.Length && !whiteSpace.Contains(_str[_start].ToString()))
            {
                ++_start;
            }

            if (_start == _str.Length)
            {
                HandleEndOfString(start);
            }

            string s = _str.Substring(start, _start - start).Trim().ToUpper();
            if( !_binaryBooleanOperators.Contains(s) )
            {
                throw new VerifyException(string.Format(ResourceLibrary.GetString("FilterErrBinaryBoolean"), s ), start, _start - start );
            }
            Tokens.Add(new Token(tTokenType.BINARY_OP, s));

        }

        public void VerifyAtom()
        {
            // For the input "Subject" = "Law" the key keeps its quotes and the token text becomes
            // "Subject" = Law; Trim strips every quote at either end of the value, not just one
            // pair.
            string key = VerifyKey();
            string compareOp = VerifyCompareOperator();
            string value = VerifyValue();
            // We don't want the value to be put in quotes again when its added to Tokens, so we remove the quotes now
            Tokens.Add(new Token(tTokenType.ATOM, key + " " + compareOp + " " + value.Trim(new char[]{'"'})));
        }

        private string VerifyKey()
        {
            int start = _start;
            if( _str[_start] == '"' )
            {
                // SkipQuoted stops on the closing quote and the increment steps past it, so the
                // key keeps both quotes.
                SkipQuoted();
                ++_start;
            }
            else
            {
                // An unquoted key ends at whitespace or at the first operator character, so 'a=b'
                // splits correctly without spaces.
                string whiteSpace = " \t\r\n!=<>";
                while (_start < _str.Length && !whiteSpace.Contains(_str[_start].ToString()))
                {
                    ++_start;
                }

            }

            // A key that runs to the end of the string has no operator after it, so this always
            // throws.
            if( _start == _str.Length)
            {
                HandleEndOfString(start);
            }

            // Nothing was read, as when the text starts with an operator, for example '= b'.
            if( _start == start )
            {
                throw new VerifyException (ResourceLibrary.GetString("FilterErrOrphanedComparison"), start, 1 );
            }

            string s = _str.Substring(start, _start - start);
            while( _start < _str.Length && char.IsWhiteSpace(_str[_start]) )
            {
                ++_start;
            }
            return s;
        }

        private string VerifyCompareOperator()
        {
            int start = _start;
            string compOps = "!=<>";
            // Takes the whole run of operator characters, so 'a=!b' reads '=!' and then fails the
            // list check.
            while (_start < _str.Length && compOps.Contains(_str[_start].ToString()))
            {
                ++_start;
            }

            if( _start == _str.Length)
            {
                throw new VerifyException(ResourceLibrary.GetString("FilterErrEndsWithOperator"), start, _start - start );
            }

            string s = _str.Substring(start, _start - start);
            // A missing operator, as in 'a b', also fails this check.
            if( !_compareOperators.Contains(s) )
            {
                throw new VerifyException(string.Format(ResourceLibrary.GetString("FilterErrInvalidOperator"), s )
                    , start, _start - start );
            }

            s = _str.Substring(start, _start - start);
            while( _start < _str.Length && char.IsWhiteSpace(_str[_start]) )
            {
                ++_start;
            }

            return s;
        }

        private string VerifyValue()
        {
            int start = _start;
            string value;
            // A quoted value keeps its quotes here and loses them only in VerifyAtom, so the regex
            // check below sees the quotes.
            if( _str[_start] == '"' )
            {
                SkipQuoted();
                ++_start;
            }
            else
            {
                // An unquoted value also stops at ')', so in '(a=b)' the group can close without a
                // space.
                string whiteSpace = " \t\r\n)";
                while (_start < _str.Length && !whiteSpace.Contains(_str[_start].ToString()))
                {
                    ++_start;
                }
            }

            // Empty when a ')' follows the operator directly, as in '(a = )'.
            if( _start == start)
            {
                throw new VerifyException(ResourceLibrary.GetString("FilterErrEndsWithOperator"), start, _start - start);
            }

            value = _str.Substring(start, _start - start);
            while( _start < _str.Length && char.IsWhiteSpace(_str[_start]) )
            {
                ++_start;
            }

            // When RegexContentFilter is set, every value except the keywords *any* and *none*
            // must compile as a .NET regular expression; the Regex object is built only to test
            // this.
            if (ApplicationSettings.Instance.RegexContentFilter && value != "*any*" && value != "*none*")
            {
                try
                {
                    var regEx = new System.Text.RegularExpressions.Regex(value);
                }
                catch (Exception ex)
                {
                    // The message starts with the FilterErrInvalidRegex text, which Verify checks
                    // in order to skip the NOT retry.
                    throw new VerifyException(ResourceLibrary.GetString("FilterErrInvalidRegex") + " - " + ex.Message, start, _start - start);
                }
            }

            return value;
        }

        private void SkipQuoted()
        {
            // Kept so that an unclosed quote is reported at its opening position.
            var start = _start;
            _start++;
            while (_start < _str.Length)
            {
                switch (_str[_start])
                {
                    case '"':
                        return;
                    // A backslash skips the next character only when it is a quote, so an escaped
                    // quote stays inside the string; any other character after the backslash is
                    // read normally.
                    case '\\':
                        _start++;
                        if (_start < _str.Length && _str[_start] == '"')
                            _start++;
                        break;
                    default:
                        _start++;
                        break;
                }
            }

            throw new VerifyException(ResourceLibrary.GetString("FilterErrUnbalancedQuote"), start, 1);
        }

        /// <summary>
        /// Always throws. If the word that reached the end is NOT, the operator has no operand;
        /// otherwise the text lacks what should follow it. Verify compares these two messages when
        /// it decides which error to report.
        /// </summary>
        private void HandleEndOfString(int start)
        {
            string s = _str.Substring(start, _start - start).ToUpper();
            if(_unaryBooleanOperators.Contains(s))
            {   
                throw new VerifyException(ResourceLibrary.GetString("FilterErrNoRightHand"), start, _start - start);
            }
            else
            {
                throw new VerifyException(ResourceLibrary.GetString("FilterErrLeftHand"), start, _start - start);
            }
        }
    }

    /// <summary>
    /// Pairs a token kind with its text; for atoms the text is the key, operator and value rebuilt
    /// by VerifyAtom with single spaces between them.
    /// </summary>
    class Token
    {
        private List<string> booleanOperators   = new List<string>{ "AND", "OR", "NOT" };
        private List<string> comparisonOperators = new List<string>{ "=", "==", "!=", "!==", ">", "<" };

        public tTokenType Type   {get; set;}

        public string  Value  {get; set;}
        public Token(tTokenType type, string value)
        {
            Type = type; Value = value;
        }
    }

    class Tokeniser
    {
        /// <summary>
        /// Set only when a call fails and not cleared by a later call that succeeds, so check the
        /// returned list for null before reading this.
        /// </summary>
        public VerifyException Error;

        public List<Token> Tokenise( string str )
        {
            try
            {
                // Runs before the syntax check, so a VerifyException from it ends the call before
                // the syntax check runs.
                ParenthesesVerifier paren = new ParenthesesVerifier();
                paren.Verify(str);

                // syntax verifier check
                SyntaxVerifier syntax = new SyntaxVerifier();
                syntax.Verify(str);

                return syntax.Tokens;
            }
            catch (VerifyException e)
            {
                Error = e;
                // Only VerifyException is caught here; any other exception type reaches the
                // caller.
                return null;
            }
        }
    }
}
