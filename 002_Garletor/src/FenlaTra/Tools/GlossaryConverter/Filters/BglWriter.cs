/*
 * Writes glossary entries as a BGL file: a fixed header goes straight to the file, and everything
 * after it passes through a gzip stream over the same file. Initialise must run first to open both
 * streams and write the headers and the two language codes. Write then adds one length-prefixed
 * record per entry, and Finalise writes a closing byte and closes the streams.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;
using Garletor.FenlaTra.Tools.GlossaryConverter.Helpers;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	/// <summary>
	/// Class for the BGL glossary writer
	/// </summary>
	class BglWriter : BilingualWriterBase
	{
		/// <summary>
		/// Compresses into _stream; both are opened in Initialise and closed in Finalise, so Write
		/// works only between those two calls.
		/// </summary>
		private GZipStream _zipStream;
		private Stream _stream;

		public bool AddFields
		{
			get;
			set;
		}


		public BglWriter() : base()
		{ 
		}

		public BglWriter(string source, string target) : base(source, target)
		{
		}

	
		public override void Initialise(string outputPath, List<FieldDefinition> fields, Dictionary<string, string> attributes)
		{
			base.Initialise(outputPath, fields, attributes);

			AddFields = true;

			// FileMode.Create replaces any existing file at outputPath.
			_stream = new FileStream(outputPath, FileMode.Create, FileAccess.Write);

			_zipStream = new GZipStream(_stream, CompressionMode.Compress);

			// .bgl header:  =================================================
			byte[] Bgl_Header = new byte[] { 0x12, 0x34, 0x00, 0x02, 0x00, 0x69 };

			// These bytes go to the file itself, not through _zipStream, so they must be written
			// before any compressed output or they would not sit at the start of the file.
			_stream.Write(Bgl_Header, 0, 6);

			for (int i = 0; i < 99; i++)
			{
				_stream.WriteByte(BglConsts.Bgl_dummyHeader[i]);
			}

			_zipStream.Write(new byte[] { 0x60, 0x08, 0x42 }, 0, 3);

			// FenlaTra header
			_zipStream.Write(new byte[] { 0x73, 0x00, 0x1A, 0x42 }, 0, 4);
			_zipStream.Write(new byte[] { 0x73, 0x00, 0x1B, 0x42 }, 0, 4);
			_zipStream.Write(new byte[] { 0xA3, 0x00, 0x11, 0x00, 0x19, 0x80, 0x00 }, 0, 7);

			// Language headers
			WriteLanguageHeaders(fields);

		}


		private void WriteLanguageHeaders(List<FieldDefinition> fields)
		{
			// Source and target each get a fixed 7-byte record whose last byte is the mapped
			// language.
			_zipStream.Write(new byte[] { 0xA3, 0x00, 0x07, 0, 0, 0, MapLanguage(_source) }, 0, 7);
			_zipStream.Write(new byte[] { 0xA3, 0x00, 0x08, 0, 0, 0, MapLanguage(_target) }, 0, 7);
		}

		private byte MapLanguage(string garletorCode)
		{
			string[] codeParts = garletorCode.Split('-');
			// Other codes keep only the part before the first hyphen ("de-CH" looks up "de"), but
			// a "ZH-" code is looked up whole ("ZH-TW").
			if (garletorCode.StartsWith("ZH-"))
			{
				codeParts[0] = garletorCode;
			}

			string bglName = "Other";
			if (BglConsts.Bgl_languageMap.ContainsKey(codeParts[0]))
			{
				//may contain the whole code or just the language part
				bglName = BglConsts.Bgl_languageMap[codeParts[0]];
			}

			// the binary BGL code is simply the index of the .NET code in the language array
			return (byte)Array.FindIndex(BglConsts.Bgl_language, w => w == bglName);
		}

		public override void Write(GlossaryEntry entry)
		{
			int totalsize;

			List<byte[]> sources = PrepareSources(entry.Languages.Find(l => l.Code == _source), out totalsize);

			// An entry without source terms writes nothing, so no empty record reaches the file.
			if (sources == null || sources.Count == 0)
			{
				// missing source
				return;
			}

			byte[] targets = PrepareTargets(entry.Languages.Find(l => l.Code == _target));

			_zipStream.WriteByte(0x1A);

			// totalsize already counts one length byte per source, and 2 covers the target length;
			// sources "cat" and "feline" (11) plus target "Katze" (5) give 18.
			int blocksize = totalsize + targets.Length + 2;

			WriteNumber(blocksize);

			// write the source blocks

			_zipStream.WriteByte((byte)sources[0].Length);
			// The length fits one byte because PrepareSources caps each source at 255 bytes.
			_zipStream.Write(sources[0], 0, sources[0].Length);

			WriteNumber(targets.Length);

			_zipStream.Write(targets, 0, targets.Length);


			for (int n = 1; n < sources.Count; n++)
			{
				_zipStream.WriteByte((byte)sources[n].Length);
				_zipStream.Write(sources[n], 0, sources[n].Length);

			}

		}

		public override void Finalise()
		{
			// Without this call the compressed data is not flushed and the file stays incomplete.
			_zipStream.WriteByte(0x44);
			_zipStream.Close();
			_stream.Close();
		}

		private List<byte[]> PrepareSources(GlossaryLanguage language, out int totalSize)
		{
			totalSize = 0;
			if (language == null)
			{
				return null;
			}

			List<byte[]> sources = new List<byte[]>();

			foreach (GlossaryTerm term in language.Terms)
			{
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(term.Text);

				if (bytes.Length > 255)
				{
					byte[] limited = new byte[255];

					Array.Copy(bytes, limited, 255);

					bytes = limited;
				}

				sources.Add(bytes);

				// The 1 is the length byte written before each source in Write.
				totalSize += bytes.Length + 1;
			}

			return sources;
		}

		private byte[] PrepareTargets(GlossaryLanguage language)
		{
			if (language == null)
			{
				// A missing target language still yields a record, with a target length of 0.
				return System.Text.Encoding.UTF8.GetBytes("");
			}

			// we concatenate all the strings...
			StringBuilder target = new StringBuilder();

			foreach (var term in language.Terms)
			{
				//...putting a slash between them
				if (target.Length > 0)
				{
					target.Append('/');
				}

				target.Append(term.Text);
			}

			return System.Text.Encoding.UTF8.GetBytes(target.ToString());
		}

		/// <summary>
		/// Writes the value as two bytes, high byte first: 300 becomes 0x01 then 0x2C; only the low
		/// 16 bits are kept.
		/// </summary>
		private void WriteNumber(int number)
		{
			byte high = (byte)((number >> 8) & 0xFF);
			byte low = (byte)(number & 0xFF);

			_zipStream.WriteByte(high);
			_zipStream.WriteByte(low);
		}


	}
}
