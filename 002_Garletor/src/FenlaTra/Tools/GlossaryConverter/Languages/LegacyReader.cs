/*
 * Builds a LanguageMaps lookup set from a JSON list of language records and an XML list of legacy
 * language code changes. ReadGlobal streams the JSON with Utf8JsonReader, filling one LanguageInfo
 * per object through ReadProperty, ReadProducts and ReadProductCode, which all advance the same
 * reader by ref. Each finished record goes to MapInfo, which indexes it by lowercased language
 * code and fills the name and product-code maps that ReadLegacy later consults.
 */
using System;
using System.Text.Json;
using System.Xml;
using Garletor.FenlaTra.Tools.GlossaryConverter.Languages.Model;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Languages
{
	internal class LegacyReader
	{
		private LanguageMaps _maps;

		public LegacyReader()
		{
			_maps = new LanguageMaps();
		} 


		/// <summary>
		/// Order matters: ReadGlobal starts a fresh map set, and ReadLegacy only keeps legacy codes
		/// that the FenlaTra map does not already hold.
		/// </summary>
		public LanguageMaps Read(string globalPath, string legacyPath)
		{
			ReadGlobal(globalPath);
			ReadLegacy(legacyPath);
			return _maps;
		}


		public void ReadGlobal(string globalPath)
		{
			Init(globalPath, out Utf8JsonReader reader);

			// info is replaced at every StartObject; this first instance only gives the variable a
			// value before the loop.
			LanguageInfo info = new LanguageInfo();

			while (reader.Read())
			{
				switch (reader.TokenType)
				{
					case JsonTokenType.StartObject:
						info = new LanguageInfo();
						break;
					case JsonTokenType.PropertyName:
						ReadProperty(ref reader, info);
						break;
					// Each closing brace maps the current info. Nested object values are read or
					// skipped by ReadProperty, so only a language's own end reaches MapInfo.
					case JsonTokenType.EndObject:
						MapInfo(info);
						break;
				}
			}
		}


		public void ReadLegacy(string legacyPath)
		{
			XmlDocument document = new XmlDocument();
			document.Load(legacyPath);
			
			// Only LanguageChange elements directly under a cultureSettings root are read, and
			// their codes are stored as written, without lowercasing.
			XmlNodeList nodes = document.SelectNodes("/cultureSettings/LanguageChange");

			if (nodes != null)
			{
				foreach (XmlNode node in nodes)
				{
					if (node.Attributes != null)
					{
						XmlNode oldNode = node.Attributes.GetNamedItem("oldLanguage");
						XmlNode newNode = node.Attributes.GetNamedItem("newLanguage");
						if (oldNode != null && newNode != null && oldNode.Value != null && newNode.Value != null)
						{
							// Legacy codes already known as current FenlaTra codes are never
							// remapped.
							if (!_maps.FenlaTraCodeMap.ContainsKey(oldNode.Value))
							{
								_maps.LegacyCodeMap[oldNode.Value] = newNode.Value;
							}
						}
					}
				}
			}
		}

		private void Init(string path, out Utf8JsonReader reader)
		{
			ReadOnlySpan<byte> utf8Bom = new byte[] { 0xEF, 0xBB, 0xBF };

			_maps = new LanguageMaps();
			JsonReaderOptions options = new JsonReaderOptions
			{
				AllowTrailingCommas = true,
				CommentHandling = JsonCommentHandling.Skip,
			};

			// The whole file is read into memory and a leading UTF-8 byte order mark is sliced
			// off, because Utf8JsonReader does not accept one.
			ReadOnlySpan<byte> span = System.IO.File.ReadAllBytes(path);

			if (span.StartsWith(utf8Bom))
			{
				span = span.Slice(utf8Bom.Length);
			}

			reader = new Utf8JsonReader(span, options);
		}

		public void ReadProperty(ref Utf8JsonReader reader, LanguageInfo info)
		{
			// Called with the reader on a property name; the single Read below moves to the value
			// and every branch returns, so the loop body runs at most once.
			string property = reader.GetString();

			// Moves from the property name to its value. Unknown properties skip their value,
			// so an object or array value is passed over whole.
			while (reader.Read())
			{
				switch (property)
				{
					case "LanguageCode":
						info.LanguageCode = reader.GetString();
						return;
					case "EnglishName":
						info.EnglishName = reader.GetString();
						return;
					case "IsNeutral":
						// GetBoolean throws unless IsNeutral is JSON true or false, while the
						// string properties accept a JSON null and store null.
						info.IsNeutral = reader.GetBoolean();
						return;
					case "Direction":
						info.Direction = reader.GetString();
						return;
					case "ParentLanguageCode":
						info.ParentLanguageCode = reader.GetString();
						return;
					case "DefaultSpecificLanguageCode":
						info.DefaultSpecificLanguageCode = reader.GetString();
						return;
					case "Script":
						info.Script = reader.GetString();
						return;
					case "SupportedProducts":
						// The reader is left on the value's StartObject, and ReadProducts reads on
						// from there.
						ReadProducts(ref reader, info);
						return;
					default:
						reader.Skip();
						return;
				}
			}
		}

		public void ReadProducts(ref Utf8JsonReader reader, LanguageInfo info)
		{

			// Product names are expected as property names with arrays of codes as values. For
			// example, "fenlatra": ["en-us"] gives Name "fenlatra" and Code "en-us".
			Product product = new Product();

			while (reader.Read())
			{
				switch (reader.TokenType)
				{
					case JsonTokenType.PropertyName:
						product.Name = reader.GetString();
						break;
					case JsonTokenType.StartArray:
						ReadProductCode(ref reader, product);
						// A product is added only after its code array is read, then a fresh one
						// starts for the next property.
						info.SupportedProducts.Add(product);
						product = new Product();
						break;
					case JsonTokenType.EndObject:
						return;
				}
			}
		}

		public void ReadProductCode(ref Utf8JsonReader reader, Product product)
		{
			while (reader.Read())
			{
				switch (reader.TokenType)
				{
					case JsonTokenType.EndArray:
						return;
					case JsonTokenType.String:
						// With several strings the last one wins, so ["a", "b"] leaves Code "b".
						product.Code = reader.GetString();
						break;
				}
			}
		}

		private void MapInfo(LanguageInfo info)
		{
			// A record without a LanguageCode fails here with a null reference.
			string key = info.LanguageCode.ToLower();

			_maps.LanguageInfos.Add(key, info);

			if (info.EnglishName != null)
			{
				_maps.NameCodeMap[info.EnglishName] = key;
			}

			// Product names are matched exactly, case included, and each matched code maps back to
			// the lowercased language code.
			Product product = info.SupportedProducts.Find(s => s.Name == "GARLETOR MT");

			if (product != null && product.Code != null)
			{
				_maps.LwCodeMap[product.Code] = key;
			}

			product = info.SupportedProducts.Find(s => s.Name == "fenlatra");

			if (product != null && product.Code != null)
			{
				_maps.FenlaTraCodeMap[product.Code] = key;
			}
		}
	}
}
