/*
 * Decodes the field data that follows a 0x14 byte in a definition into named values for part of
 * speech, full form and transcription. Process steps through coded records, and each handler
 * returns how many bytes it consumed. An unknown code or a transcription consumes everything that
 * remains. Any exception stops processing and keeps the fields read so far; this includes a
 * duplicate key from Dictionary.Add and an index past the array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	internal class BglFields
	{
		/// <summary>
		/// Fields returns this same dictionary, which the next Process call clears.
		/// </summary>
		public Dictionary<string, string> _foundFields = new Dictionary<string, string>();
		public Dictionary<string, string> Fields
		{
			get { return _foundFields; }
		}
		public void Process(byte[] data, int offset, int length, Encoding enc)
		{
			_foundFields.Clear();
			try
			{
				while (length > 0)
					ProcessField(data, ref offset, ref length, enc);
			}
			catch (Exception)
			{
			}
		}

		void ProcessField(byte[] data, ref int offset, ref int length, Encoding enc)
		{
			enc.GetString(data, offset, length);
			enc.GetString(data, 0, data.Length);
			if (length == 0)
				return;

			int dummy;
			string text;

			int pos = length;
			switch (data[offset])
			{
				case 0x02:
					// The byte after the code is looked up in the part-of-speech table. An unknown
					// code adds nothing but still consumes two bytes.
					byte pc = data[offset + 1];
					if (BglConsts.Bgl_posCodes.ContainsKey(pc))
					{
						_foundFields.Add("Part of Speech", BglConsts.Bgl_posCodes[pc]);
					}
					pos = 2;
					break;

				case 0x06:
					pos = 2;
					break;

				case 0x07:
					pos = 3;
					break;

				case 0x18:
					dummy = data[offset + 1];
					text = enc.GetString(data, offset + 2, dummy);
					pos = dummy + 2;

					// Keeps the text between the first '(' and the last ')'; for example, "ab
					// (cd)" gives "cd". With no '(' the start is 0, and with no ')' the end is the
					// end of the string.
					int fromIndex = text.IndexOf('(') + 1;
					int endIndex = text.LastIndexOf(')');
					if (endIndex == -1)
						endIndex = text.Length;
					text = text.Substring(fromIndex, endIndex - fromIndex);
					_foundFields.Add("full form", text);
					break;

				case 0x13:
				case 0x40:
				case 0x41:
				case 0x42:
				case 0x43:
				case 0x44:
				case 0x45:
				case 0x46:
				case 0x47:
				case 0x48:
				case 0x49:
				case 0x4A:
				case 0x4B:
				case 0x4D:
				case 0x4E:
				case 0x4F:
				case 0x50:
				case 0x60:
					pos = ProcessTranscription(data, ref offset, length, enc);
					break;

				case 0x1A:
					dummy = data[offset + 1];
					pos = dummy + 1;
					break;

				case 0x28:
					// A two-byte big-endian length follows the code, so the step is that length
					// plus two.
					dummy = data[offset + 1] << 8 | data[offset + 2];
					pos = dummy + 2;
					break;

			}

			offset = offset + pos;
			length = length - pos;
		}

		int ProcessTranscription(byte[] data, ref int offset, int length, Encoding enc)
		{
			// Returning the full length here, as at the end of the method, makes a transcription
			// the last field processed.
			if ((data[offset + 1] == 0x18 && length < 8) || (data[offset + 1] == 0x10))
				return length;

			int offs = 0;
			int datalen;
			byte t = data[offset];
			switch (t)
			{
				case 0x40:
					offs = 3;
					break;

				case 0x41:
				case 0x13:
					offs = 4;
					break;

				case 0x42:
					offs = 5;
					break;

				case 0x44:
					offs = 7;
					break;

				case 0x46:
					offs = 9;
					break;

				default:
					offs = 0;
					break;
			}

			datalen = 0;
			if (data[offset + 1] == 0x1B)
			{
				t = data[offset];
				switch (t)
				{
					case 0x43:
					case 0x48:
					case 0x49:
					case 0x4A:
					case 0x4B:
						datalen = 2;
						break;

					case 0x4D:
					case 0x4E:
					case 0x4F:
						// Rewrites 0xB7 bytes to 0x09 inside the caller's array, so the block's
						// Data itself changes. The loop stops two bytes before the end. The tabs
						// are removed from the decoded text further down.
						for (int i = offset + 2; i < offset + length - 2; i++)
						{
							if (data[i] == 0xB7)
							{
								data[i] = 0x09;
							}
						}
						datalen = 2;
						break;

					default:
						datalen = 3;
						break;
				}
			}
			else
			{
				var c = (char)data[offset + offs];
				if (c >= 'A' && c <= 'P')
				{
					datalen = offs + 3;
				}
				else if (c == '`')
				{
					datalen = offs + 4;
				}
			}

			if (datalen > 0)
			{
				// The text starts after the datalen header bytes and runs to the end of the field
				// data.
				var text = enc.GetString(data, offset + datalen, length - datalen);
				// Codes 0x4D to 0x4F skip markup resolution and only lose their tabs.
				if (data[offset] < 0x4D || data[offset] > 0x4F)
				{
					text = ResolveTranscription(text);
				}
				else
				{
					text = text.Replace("\x09", "");
				}

				_foundFields.Add("Transcription", text);
			}

			return length;
		}

        string ResolveTranscription(string text)
		{
			text = ResolveUnclear(text);
			text = ResolveCharset(text);
			return BglContent.ResolveEntity(text);
		}

		/// <summary>
		/// Drops every "&amp;#0130;" and, if "||" occurs, keeps only the trimmed text after its
		/// first occurrence; for example, "x||  y " gives "y".
		/// </summary>
		string ResolveUnclear(string text)
		{
			text = text.Replace("&#0130;", "");

			if (!text.Contains("||"))
				return text;

			return text.Substring(text.IndexOf("||") + 2).Trim();
		}

		string ResolveCharset(string text)
		{
			if (!text.Contains("<charset c=T>"))
				return text;

			const string pattern = @"(<charset c=T>\s*)([\da-fA-F]{4})(;\s*</charset>)";
			const RegexOptions options = RegexOptions.None;
			var regex = new Regex(pattern, options);
			// Replaces each "<charset c=T>XXXX;</charset>" holding four hex digits with that
			// UTF-16 character, so 0041 gives 'A'. HTML entities are decoded afterwards.
			return BglContent.ResolveEntity(regex.Replace(text, m => ((char)short.Parse(m.Groups[2].Value, System.Globalization.NumberStyles.HexNumber)).ToString()));
		}
	}
}
