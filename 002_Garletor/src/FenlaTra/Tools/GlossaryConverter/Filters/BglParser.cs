/*
 * Opens a BGL file and reads its gzip-compressed block stream in three passes, all starting from
 * the same offset. The first pass reads metadata (languages and encodings), the second counts
 * entries, and the third stays open for GetBlock or ScanFields. Init must run before any other
 * call, and Exit closes the streams; to read from the start again, call Exit and then Init. Each
 * entry block is split into headword, definition with fields, and alternate forms, and each part
 * is cleaned through BglContent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	class BglParser
	{
		private const int TM_TYPE_END_OF_FILE = 10;
		/// <summary>
		/// These are the block types GetBlock hands out as entries.
		/// </summary>
		private readonly int[] _entryBlocks = { 1, 7, 11, 13, 0xa };
		private GZipStream _zipStream;
		private Stream _stream;

		public string DefCharset { get; set; }
		public string SourceEncodingName { get; set; }
		public string TargetEncodingName { get; set; }
		public string SourceLng { get; set; }
		public string TargetLng { get; set; }
		public int EntryCount { get; set; }
		internal Encoding SourceEncoding { get; private set; }
		internal Encoding TargetEncoding { get; private set; }

		public void Init(string file)
		{
			this._stream = new FileStream(file, FileMode.Open, FileAccess.Read);
			var header = new byte[6];
			this._stream.Read(header, 0, header.Length);
			// Bytes 4 and 5 of the header give the big-endian offset of the compressed data.
			int dataOffset = (header[4] << 8) | header[5];
			this._stream.Seek(dataOffset, SeekOrigin.Begin);

			this.parseMetaData(new GZipStream(this._stream, CompressionMode.Decompress));
			// Each pass needs a new GZipStream because decompression cannot be rewound, so the
			// file stream is moved back to the offset first.
			this._stream.Seek(dataOffset, SeekOrigin.Begin);
			this.EntryCount = this.Count(new GZipStream(this._stream, CompressionMode.Decompress));

			this._stream.Seek(dataOffset, SeekOrigin.Begin);
			this._zipStream = new GZipStream(this._stream, CompressionMode.Decompress);
		}

		public void Exit()
		{
			this._zipStream.Close();
			this._stream.Close();
		}

		private void parseMetaData(Stream s)
		{
			bool unicodeFlag = false;
			int charsetNumber = -1;
			while (true)
			{
				var block = BglBlock.Read(s);
				if (block == null)
					break;

				if ((block.Type == 0) && (block.Data[0] == 8))
				{
					charsetNumber = block.Data[1];
					// Codes above 64 are shifted down by 65 before the table lookup; for example,
					// 66 becomes 1.
					if (charsetNumber > 64)
						charsetNumber -= 65;
					DefCharset = BglConsts.Bgl_charset[charsetNumber];
				}
				else if (block.Type == 3)
				{
					// The second payload byte selects which property a type-3 block holds.
					switch (block.Data[1])
					{
						case 0x07:
							SourceLng = BglConsts.Bgl_language[block.Data[5]];
							break;

						case 0x08:
							TargetLng = BglConsts.Bgl_language[block.Data[5]];
							break;

						case 0x11:
							charsetNumber = block.Data[2];
							var flags = 0;
							for (int i = 2; i < block.Data.Length; i++)
							{
								// Folds the bytes from index 2 onward into an int, big-endian;
								// with more than four bytes only the last four remain. If bit
								// 0x8000 is set, both encodings switch to UTF-8 after the loop.
								flags = flags << 8 | block.Data[i];
							}
							unicodeFlag = (flags & 0x8000) != 0;
							break;

						case 0x1A:
							charsetNumber = block.Data[2];
							if (charsetNumber > 64)
								charsetNumber -= 65;
							SourceEncodingName = BglConsts.Bgl_charset[charsetNumber];
							SourceEncoding = Encoding.GetEncoding(SourceEncodingName);
							break;

						case 0x1B:
							charsetNumber = block.Data[2];
							if (charsetNumber > 64)
								charsetNumber -= 65;
							TargetEncodingName = BglConsts.Bgl_charset[charsetNumber];
							TargetEncoding = Encoding.GetEncoding(TargetEncodingName);
							break;
					}
				}
				else if (block.Type == TM_TYPE_END_OF_FILE)
					break;
			}
			// This runs after all blocks, so it overrides any encodings set by 0x1A and 0x1B
			// blocks.
			if (unicodeFlag)
			{
				SourceEncoding = Encoding.UTF8;
				TargetEncoding = Encoding.UTF8;
			}
		}

		private int Count(Stream s)
		{
			int count = 0;
			while (true)
			{
				var block = BglBlock.Read(s);
				if (block == null)
					break;

				// Types 1 and 10 both count as entries here.
				if ((block.Type == 1) || (block.Type == TM_TYPE_END_OF_FILE))
					count++;
			}

			return count;
		}

		public BglContent GetBlock()
		{
			BglBlock block;
			do
			{
				block = BglBlock.Read(_zipStream);

				if (block == null)
					return null;
			} while (!_entryBlocks.Contains(block.Type));

			return ParseBlock(block);
		}

		public List<string> ScanFields()
		{
			BglBlock block;
			do
			{
				block = BglBlock.Read(_zipStream);

				if (block == null)
					return null;
			} while ((block.Type != 1) && (block.Type != TM_TYPE_END_OF_FILE));

			// Skips the one-byte length and the headword, then reads the two-byte big-endian
			// definition length.
			int pos = block.Data[0] + 1;
			int length = (block.Data[pos++] << 8) | block.Data[pos++];
			var scanFields = block.ScanFields(pos, length, TargetEncoding);
			// If both language names are equal, the target name gets a trailing underscore once,
			// so the two language field definitions built from them differ.
			if (SourceLng == TargetLng)
				TargetLng += "_";
			return scanFields;
		}

		private BglContent ParseBlock(BglBlock block)
		{
			// Type 11 blocks use wider length prefixes and are handled by ParseBlock11.
			if (block.Type == 0xb)
				return ParseBlock11(block);

			var ct = new BglContent();
			int pos = 0;

			// The layout is: one length byte and the headword, two length bytes and the
			// definition, then alternates, each with one length byte, until a zero length or the
			// end of the block.
			int length = block.Data[pos++];
			ct.Source = BglContent.CleanSource(block.GetString(pos, length, SourceEncoding));
			pos += length;

			length = (block.Data[pos++] << 8) | block.Data[pos++];
			Dictionary<string, string> fields = null;
			ct.Target = BglContent.CleanTarget(block.GetTargetAndFields(pos, length, TargetEncoding, ref fields));
			// GetTargetAndFields always assigns a dictionary, so fields is not null here; an empty
			// one leaves Fields null.
			if (fields.Count > 0)
				ct.Fields = fields;
			pos += length;

			while (pos < block.Length)
			{
				length = block.Data[pos++];
				if (length == 0)
					break;
				string text = BglContent.CleanAlternate(block.GetString(pos, length, SourceEncoding));
				pos += length;
				if (!ct.Alternate.Contains(text))
					ct.Alternate.Add(text);
			}

			CleanupContent(ct);

			return ct;
		}

		private BglContent ParseBlock11(BglBlock block)
		{
			var ct = new BglContent();
			int pos = 0;

			// Lengths here are read over 5 bytes; in a 32-bit int the first byte is shifted out.
			int length = GetBinNumber(block.Data, pos, 5);
			pos += 5;
			ct.Source = BglContent.CleanSource(block.GetString(pos, length, SourceEncoding));
			pos += length;

			length = GetBinNumber(block.Data, pos, 5);
			// The second length's 5 bytes, 3 more bytes and that many data bytes are skipped
			// without being read.
			pos += 8;
			pos += length;

			// The definition, with a 4-byte length, is read only if data remains.
			if (pos < block.Length)
			{
				length = GetBinNumber(block.Data, pos, 4);
				pos += 4;
				Dictionary<string, string> fields = null;
				ct.Target = BglContent.CleanTarget(block.GetTargetAndFields(pos, length, TargetEncoding, ref fields));
				if (fields.Count > 0)
					ct.Fields = fields;
				pos += length;
			}
			while (pos < block.Length)
			{
				length = block.Data[pos++];
				if (length == 0)
					break;
				string text = BglContent.CleanAlternate(block.GetString(pos, length, SourceEncoding));
				pos += length;
				if (!ct.Alternate.Contains(text))
					ct.Alternate.Add(text);
			}

			CleanupContent(ct);

			return ct;
		}

		/// <summary>
		/// A full form found among the fields becomes an extra alternate form instead of a field.
		/// </summary>
		private void CleanupContent(BglContent content)
		{
			if (content.Fields != null && content.Fields.ContainsKey("full form"))
			{
				content.Alternate.Add(content.Fields["full form"]);
				content.Fields.Remove("full form");
			}
		}

		/// <summary>
		/// Reads a big-endian number; for example, bytes 00 01 00 give 256.
		/// </summary>
		private int GetBinNumber(byte[] buffer, int from, int len)
		{
			int r = 0;

			for (int i = 0; i < len; i++)
			{
				r = r << 8 | buffer[from + i];
			}

			return r;
		}
	}
}
