using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using System.Collections.Generic;
using System.Linq;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.ContentFilter
{
	/// <summary>
	/// Parses and evaluates a list of Token with an AND-OR logic
	/// </summary>
	class LogicParser
	{
		Evaluator _evaluator;

		public LogicParser(Evaluator entryEvaluator)
		{
			_evaluator = entryEvaluator;
		}

		/// <summary>
		/// The expression is evaluated left to right, with no precedence between and and or. The or
		/// operator takes the whole rest of the expression as its right side. An empty token list
		/// matches.
		/// </summary>
		public bool Matches(List<Token> tokens)
		{
			if (tokens.Count == 0)
			{
				return true;
			}
			if (tokens[0].Type == tTokenType.UNARY_OP)
			{
				return ReduceNot(tokens);
			}
			if (tokens.Count == 1 && tokens[0].Type == tTokenType.ATOM)
			{
				return EvaluateAtom(tokens[0].Value);
			}

			List<Token> remaining;
			List<Token> element = GetElement(tokens, out remaining);

			if (remaining.Count == 0)
			{
				return Matches(element);
			}

			return ReduceOperation(element, remaining[0], remaining.GetRange(1, remaining.Count - 1));
		}

		public bool ReduceNot(List<Token> expression)
		{
			// First item is known to be ! because of the if in Matches
			List<Token> remaining = expression.GetRange(1, expression.Count -1);
			List<Token> element = GetElement(remaining, out remaining);

			// A not applies only to the element that follows it. The result is then joined to
			// whatever comes after.
			return ContinueParsing(!Matches(element), remaining);
		}

		public bool ReduceOperation(List<Token> left, Token operation, List<Token> remaining)
		{
			bool left_val;
			if (operation.Value.ToLower() == "and")
			{
				List<Token> right = GetElement(remaining, out remaining);
				left_val = Matches(left);
				if (!left_val)
				{
					return ContinueParsing(false, remaining);
				}
				// The right element is always taken off the list, even when the left side is
				// false, so parsing continues at the correct token.
				return ContinueParsing(left_val && Matches(right), remaining);
			}
			else
			{
				// Only operator left is OR
				left_val = Matches(left);
				if (left_val)
				{
					return true;
				}
				return left_val || Matches(remaining);
			}
		}

		/// <summary>
		/// Folds an intermediate result back in as a literal True or False atom, so ReduceOperation
		/// can chain onto the next operator.
		/// </summary>
		public bool ContinueParsing(bool operationResult, List<Token> remaining)
		{
			List<Token> element = GetElement(remaining, out remaining);
			if (element.Count == 0)
			{
				return operationResult;
			}
			List<Token> left = new List<Token>();
			left.Add(new Token(tTokenType.ATOM, operationResult.ToString()));
			return ReduceOperation(left, element[0], remaining);
		}

		/// <summary>
		/// Gets the next element, and returns the remaining tokens
		/// An element is either:
		/// A atom
		/// An Unary operator with the following element
		/// A parenthesized expression
		/// </summary>
		public List<Token> GetElement(List<Token> tokens, out List<Token> remaining)
		{
			remaining = tokens;
			if (tokens.Count == 0)
			{
				return tokens;
			}
			if (tokens[0].Type == tTokenType.UNARY_OP)
			{
				List<Token> element = GetElement(tokens.GetRange(1, tokens.Count - 1), out remaining);
				element.Insert(0, tokens[0]);
				// A not followed by a parenthesized group loses its parentheses inside GetElement,
				// so they are added back. This keeps the not applying to the whole group.
				if (tokens[1].Type == tTokenType.OPEN_PAREN)
				{
					element.Insert(1, tokens[1]);
					element.Add(new Token(tTokenType.CLOSE_PAREN, ")"));
				}
				return element;
			}
			else if (tokens[0].Type == tTokenType.OPEN_PAREN)
			{
				// Relies on the parentheses having already been balanced by the verifier. Without
				// that, indexing could run past the end of the list.
				int endPos = ReadToBracketEnd(tokens);
				remaining = tokens.GetRange(endPos + 1, tokens.Count - (endPos + 1));
				return tokens.GetRange(1, endPos - 1);
			}
			remaining = tokens.GetRange(1, tokens.Count - 1);
			return tokens.GetRange(0, 1);
		}
        
		/// <summary>
		/// Tokens validated to have balanced parentheses so special checking weren't needed.
		/// </summary>
		private int ReadToBracketEnd(List<Token> tokens)
		{
			int i = 1;
			int depth = 1;
			while (depth > 0)
			{
				switch (tokens[i].Type)
				{
				case tTokenType.OPEN_PAREN:
					depth++;
					break;
				case tTokenType.CLOSE_PAREN:
					depth--;
					break;
				default: 
					break;
				}
				i++;
			}
			// For "( a )", i ends at 3 and the method returns 2, the index of ")". The caller then
			// takes the tokens from 1 up to but not including that index.
			return i -1; // Remove last ")" from result
		}

		/// <summary>
		/// Parses atom into key operator value and evaluates it.
		/// Parsing is based on the specialized needs of the filter function.
		/// Switch to use regex based parsing if generalized needs arise
		/// </summary>
		private bool EvaluateAtom(string atom)
		{
			// These are the literals that ContinueParsing puts in place of results it has already
			// worked out.
			if (atom.Equals("True", System.StringComparison.CurrentCultureIgnoreCase))
			{
				return true;
			}
			if (atom.Equals("False", System.StringComparison.CurrentCultureIgnoreCase))
			{
				return false;
			}
			string key;
			// A quoted key may contain spaces. The length plus 2 skips both quote marks. Inside
			// the key, escapes are kept exactly as written.
			if (atom[0] == '"')
			{
				key = ReadQuoted(atom);
				atom = atom.Substring(key.Length + 2).Trim();
			}
			else
			{
				key = ReadPlain(atom);
				atom = atom.Substring(key.Length).Trim();
			}
			string operation = ReadPlain(atom);
			// The value is everything after the operator, trimmed, so it may itself contain
			// spaces.
			string val = atom.Substring(operation.Length).Trim();
			return _evaluator.Evaluate(key, operation, val);
		}

		/// <summary>
		/// Reads chars from str until whitespace is reached
		/// </summary>
		private string ReadPlain(string str)
		{
			int len = 0;
			while (len < str.Length && !char.IsWhiteSpace(str[len]))
			{
				len++;
			}
			return str.Substring(0,len);
		}

		/// <summary>
		/// Reads characters from str until " is reached. \" is skipped by the method
		/// </summary>
		private string ReadQuoted(string str)
		{
			// Returns an empty string when no closing quote is found. The verifier has already
			// rejected an unclosed quote.
			int end = 1;
			while (end < str.Length)
			{
				switch (str[end])
				{
				case '"':
					return str.Substring(1, end - 1);
				case '\\':
					end++;
					if (end >= str.Length || str[end] != '"')
						continue; // Makes it possible to read \\" correctly. assuming that another \ will appear if it's to really escape a "
					end++; // Skip the "
					continue;
				default:
					break;
				}
				end++;
			}
			return "";
		}
	}
}
