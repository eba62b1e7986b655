/*
 * Holds one parsed entry (headword, definition, alternate forms and decoded fields) plus static
 * helpers that strip markup from each part.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	class BglContent
	{
		public string Source { get; set; }
		public string Target { get; set; }
		public List<string> Alternate { get; set; }
		public Dictionary<string, string> Fields { get; set; }

        public BglContent()
		{
			Alternate = new List<string>();
		}

		#region RegEx

		private static Regex reSlash = new Regex(@"\/");
		/// <summary>
		/// Non-greedy, so "a$x$b$y$c" loses both $…$ spans and becomes "abc".
		/// </summary>
		private static Regex reDollar = new Regex(@"\$.*?\$");
		private static Regex reTags = new Regex(@"<[^>]*>");
		private static Regex reSpaces = new Regex(@"[ ]{2,}");

		#endregion

		public static string CleanSource(string text)
		{
			if (text == null)
				return null;

			text = reDollar.Replace(text, "");
			text = reTags.Replace(text, "");
			return text;
		}

		/// <summary>
		/// Example: "a&lt;b&gt;\r\nc" loses the tag, turns both line breaks into spaces and
		/// collapses them, giving "a c".
		/// </summary>
		public static string CleanTarget(string text)
		{
			if (text == null)
				return null;

			text = reTags.Replace(text, "");
			text = text.Replace("\x0B", "");
			text = text.Replace("\r", " ");
			text = text.Replace("\n", " ");
			text = reSpaces.Replace(text, " ");
			text = ResolveEntity(text);

			return text;
		}

		public static string CleanAlternate(string text)
		{
			if (text == null)
				return null;

			text = CleanSource(text);
			// Alternates also lose every '/' character.
			text = reSlash.Replace(text, "");
			return text;
		}

		public static string ResolveEntity(string text)
		{
			// Skips HTML decoding when no '&' is present.
			if (!text.Contains("&"))
				return text;

			return WebUtility.HtmlDecode(text);
		}
	}
}
