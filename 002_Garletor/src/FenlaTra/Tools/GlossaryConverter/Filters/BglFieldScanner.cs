/*
 * Walks the field bytes after a 0x14 marker and collects only the names of the fields present,
 * without decoding their values. It steps through the data by the same sizes BglFields.Process
 * uses. A read past the end of the array ends the scan silently, and the names gathered so far are
 * returned.
 */
using System.Collections.Generic;
using System.Text;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	class BglFieldScanner
	{
		/// <summary>
		/// ScanFields returns this same list instance, and the next ScanFields call clears it.
		/// </summary>
		public List<string> _foundFields = new List<string>();

		public List<string> ScanFields (byte[] data, int offset, int length, Encoding enc)
		{
			_foundFields.Clear();
			try
			{
				while (length > 0)
					ScanField(data, ref offset, ref length, enc);
			}
			catch
			{
			}
			return _foundFields;
		}

		void ScanField(byte[] data, ref int offset, ref int length, Encoding enc)
		{
			if (length == 0)
				return;

			// An unknown code leaves pos equal to the remaining length, so the rest is skipped and
			// the loop ends.
			int pos = length;
			switch (data[offset])
			{
				case 0x02:
					if (!_foundFields.Contains("Part of Speech"))
						_foundFields.Add("Part of Speech");
					pos = 2;
					break;

				case 0x06:
					pos = 2;
					break;

				case 0x07:
					pos = 3;
					break;

				case 0x18:
					// One length byte follows the code, so the step is that length plus two.
					pos = data[offset + 1] + 2;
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
				case 0x50:
				case 0x60:
					pos = ScanTranscription(data, ref offset, length, enc);
					break;

				case 0x1A:
					pos = data[offset + 1] + 1;
					break;
			}

			offset = offset + pos;
			length = length - pos;
		}

		/// <summary>
		/// Always returns the whole remaining length, so a transcription ends the scan. This method
		/// only decides whether a transcription is present.
		/// </summary>
		int ScanTranscription(byte[] data, ref int offset, int length, Encoding enc)
		{
			if ((data[offset + 1] == 0x18 && length < 8))
			{
				return length;
			}

			if ((data[offset + 1] == 0x10))
			{
				return length;
			}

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

					default:
						datalen = 3;
						break;
				}
			}
			else
			{
				// Without the 0x1B marker, a letter from A to P or a backquote at the
				// code-specific offset marks a transcription.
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
				if (!_foundFields.Contains("Transcription"))
					_foundFields.Add("Transcription");
			}

			return length;
		}
	}
}
