/*
 * Reads one length-prefixed block at a time from the decompressed BGL stream and decodes slices of
 * its payload. Read returns null when input ends, when a header or length is cut short, or on a
 * type-4 header; callers treat null as the end of the block sequence. GetTargetAndFields splits a
 * definition into its text and the field data after a 0x14 byte, which BglFields decodes.
 * ScanFields only lists which fields occur, using BglFieldScanner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	class BglBlock
	{
		public int Type;
		public int Length;

		/// <summary>
		/// Starts as an empty array, so a zero-length block still exposes a usable Data.
		/// </summary>
		public byte[] Data = new byte[0];

		public static BglBlock Read(Stream s)
		{
			var dataBlock = new BglBlock();

			int block = ReadNum(s, 1);
			if (block == -1)
				return null;
			// The low nibble is the type. In the high nibble, a value below 4 is the number of
			// big-endian length bytes minus one; a value of 4 or more is the length itself plus 4.
			// Example: header 0x21 is type 1 with a 3-byte length field, and header 0x71 is type 1
			// with length 3.
			dataBlock.Type = block & 0x0F;
			if (dataBlock.Type == 4)
				return null;
			block = (byte)(block >> 4);
			dataBlock.Length = block < 4 ? ReadNum(s, block + 1) : block - 4;
			if (dataBlock.Length == -1)
				return null;

			if (dataBlock.Length > 0)
			{
				dataBlock.Data = new byte[dataBlock.Length];
				int read = 0, n;
				// Loops because Stream.Read may return fewer bytes than asked for; if the input
				// ends early, the tail of Data stays zero.
				while (read < dataBlock.Data.Length && (n = s.Read(dataBlock.Data, read, dataBlock.Data.Length - read)) > 0)
					read += n;
			}

			return dataBlock;
		}

		public string GetString(int offset, int length, Encoding enc)
		{
			var ms = new MemoryStream();

			ms.Write(Data, offset, length);

			return GetString(ms, enc);
		}

		static string GetString(MemoryStream ms, Encoding enc)
		{
			ms.Seek(0, SeekOrigin.Begin);
			using (var sr = new StreamReader(ms, enc))
				return sr.ReadToEnd();
		}

		public string GetTargetAndFields(int offset, int length, Encoding enc, ref Dictionary<string, string> fields)
		{
			var ms = new MemoryStream();
			var bglFields = new BglFields();

			for (int i = offset; i < offset + length; i++)
			{
				byte b = Data[i];
				if (b == 0x0A)
				{
					ms.WriteByte(0x0A);
					continue;
				}

				// A control byte that is not whitespace ends the text, and only 0x14 starts field
				// data.
				if (Data[i] < 0x20 && !Char.IsWhiteSpace((char)Data[i]))
				{
					if (Data[i] != 0x14) break;

					bglFields.Process(Data, i + 1, offset + length - (i + 1), enc);
					break;
				}

				ms.WriteByte(b);
			}

			fields = bglFields.Fields;
			return GetString(ms, enc);
		}

		public List<string> ScanFields(int offset, int length, Encoding enc)
		{
			var scanner = new BglFieldScanner();
			for (int i = offset; i < offset + length; i++)
			{
				if (Data[i] == 0x14)
				{
					return scanner.ScanFields(Data, i + 1, offset + length - (i + 1), enc);
				}
			}
			return null;
		}

		/// <summary>
		/// Reads at most 4 bytes as a big-endian number and returns -1 if the stream ends first.
		/// Example: bytes 01 02 give 258.
		/// </summary>
		static int ReadNum(Stream s, int bytes)
		{
			var data = new byte[4];
			int read = 0, n;
			while (read < bytes && (n = s.Read(data, read, bytes - read)) > 0)
				read += n;
			if (read != bytes)
				return -1;

			int num = 0;
			for (int i = 0; i < bytes; i++)
				num = (num << 8) | data[i];
			return num;
		}
	}
}
