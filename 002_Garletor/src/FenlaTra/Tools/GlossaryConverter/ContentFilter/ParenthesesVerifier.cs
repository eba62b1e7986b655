/*
 * Checks a filter string for unbalanced parentheses and unterminated quotes, ignoring parentheses
 * inside double-quoted text. Verify scans the string character by character. It keeps the
 * positions of openings still awaiting a match and of closings with none. HandleErrors then throws
 * one VerifyException marking all of them, and SkipQuoted moves the shared cursor across quoted
 * sections.
 */
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter
{
	class ParenthesesVerifier
	{
		private int _start;
		private string _str;

		public void Verify(string str)
		{
			_start = 0;
			_str = str;
			int depth = 0;
			// Each ) closes the most recent open (, so whatever remains on this stack after the
			// scan are the unmatched openings.
			Stack<int> unclosedOpenings = new Stack<int>();
            Stack<int> orphanedClosingParentheses = new Stack<int>();
			while (_start < _str.Length)
			{
				switch(_str[_start])
				{
				case '(':
					unclosedOpenings.Push(_start);
					depth++;
					break;
				case ')':
					if (unclosedOpenings.Count > 0)
					{
						unclosedOpenings.Pop();
						depth--;
					}
					else
					{
						orphanedClosingParentheses.Push(_start);
					}
					break;
				case '"':
					SkipQuoted();
					break;
				default:
					break;
				}
				_start++;
			}
            HandleErrors(unclosedOpenings, orphanedClosingParentheses);
		}

        private void HandleErrors(Stack<int> openingParentheses, Stack<int> orphanedClosingParentheses)
        {
            var errorPositions = new List<int>();
            string errorText = "";
            if (openingParentheses.Count > 0)
            {
                errorText = "(";
                errorPositions = openingParentheses.ToList();
            }
            if (orphanedClosingParentheses.Count > 0)
            {
                if (errorText != "")
                {
                    errorText += ", ";
                }
                errorText += ")";
                errorPositions.AddRange(orphanedClosingParentheses);
            }

            if (errorText != "")
            {
                List<VerifyPosition> verifyPositions = new List<VerifyPosition>();
                // Both stacks list positions newest first, so walking the combined list backwards
                // gives the closings and then the openings, each in ascending order. For a) (b
                // this reports 1, then 3.
                for (int i = errorPositions.Count - 1; i >= 0;--i)
                {
                    verifyPositions.Add(new VerifyPosition(errorPositions[i], 1));
                }
                throw new VerifyException(string.Format(ResourceLibrary.GetString("FilterErrUnbalancedParanthesis"), errorText), verifyPositions);
            }
        }

		/// <summary>
		/// Stops with the cursor on the closing quote, which the increment in Verify then steps
		/// past. A backslash followed by a quote skips both characters, and a missing closing quote
		/// throws at the position of the opening quote.
		/// </summary>
		private void SkipQuoted()
		{
			int quoteStart = _start;
			_start++;
			while (_start < _str.Length)
			{
				switch (_str[_start])
				{
				case '"':
					return;
				case '\\':
					_start++;
					if (_start >= _str.Length || _str[_start] != '"')
						continue; // Makes it possible to read \\" correctly. assuming that another \ will appear if it's to really escape a "
					_start++;
					continue;
				default:
					break;
				}
				_start++;
			}
			throw new VerifyException(ResourceLibrary.GetString("FilterErrUnbalancedQuote"), quoteStart, 1);
		}
	}
}
