/*
 * Converts between Passolo language codes, written as two space-separated numbers, and culture
 * names. A fixed table is loaded on first use into two case-insensitive dictionaries, one for each
 * direction. Codes not in the table are converted through Windows LCIDs using .NET cultures, and
 * null is returned when that fails.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Filters
{
	internal class PassoloLanguageMapper
	{
		/// <summary>
		/// Each row holds a Passolo code in the first column and a culture name in the second; a
		/// culture name may appear in more than one row.
		/// </summary>
		private static string[,] _passoloTradosTable =
{
			{"54 1","af"},
			{"28 1","sq"},
			{"1 1","ar-SA"},
			{"1 2","ar-IQ"},
			{"1 3","ar-EG"},
			{"1 4","ar-LY"},
			{"1 5","ar-DZ"},
			{"1 6","ar-MA"},
			{"1 7","ar-TN"},
			{"1 8","ar-OM"},
			{"1 9","ar-YE"},
			{"1 10","ar-SY"},
			{"1 11","ar-JO"},
			{"1 12","ar-LB"},
			{"1 13","ar-KW"},
			{"1 14","ar-AE"},
			{"1 15","ar-BH"},
			{"1 16","ar-QA"},
			{"43 1","hy"},
			{"77 1","as"},
			{"44 1","AZ-CY"},
			{"44 2","AZ-LT"},
			{"45 1","eu"},
			{"35 1","BE"},
			{"69 1","BN"},
			{"2 1","bg"},
			{"3 1","ca"},
			{"4 1","ZH-TW"},
			{"4 2","ZH-CN"},
			{"4 3","ZH-HK"},
			{"4 4","ZH-SG"},
			{"4 5","ZH-MO"},
			{"5 1","cs"},
			{"6 1","da"},
			{"19 1","nl-NL"},
			{"19 2","nl-BE"},
			{"9 1","EN-US"},
			{"9 2","EN-GB"},
			{"9 3","en-AU"},
			{"9 4","en-CA"},
			{"9 5","en-NZ"},
			{"9 6","en-IE"},
			{"9 7","en-ZA"},
			{"9 8","en-JM"},
			{"9 9","en-029"},
			{"9 10","en-BZ"},
			{"9 11","en-TT"},
			{"9 12","en-ZW"},
			{"9 13","en-PH"},
			{"37 1","et"},
			{"56 1","FO"},
			{"41 1","FA"},
			{"11 1","fi"},
			{"12 1","fr"},
			{"12 2","fr-BE"},
			{"12 3","fr-CA"},
			{"12 4","fr-CH"},
			{"12 5","fr-LU"},
			{"12 6","fr-MC"},
			{"55 1","ka"},
			{"7 1","de"},
			{"7 2","de-CH"},
			{"7 3","de-AT"},
			{"7 4","de-LU"},
			{"7 5","de-LI"},
			{"8 1","el"},
			{"71 1","gu"},
			{"13 1","he"},
			{"57 1","hi"},
			{"14 1","hu"},
			{"15 1","is"},
			{"33 1","id"},
			{"16 1","it"},
			{"16 2","it-CH"},
			{"17 1","ja"},
			{"75 1","kn"},
			{"96 2","KS"},
			{"63 1","KK"},
			{"87 1","kok"},
			{"18 1","ko"},
			{"38 1","lv"},
			{"39 1","lt"},
			{"39 2","lt"},
			{"47 1","mk"},
			{"62 1","MS-MY"},
			{"62 2","MS-BN"},
			{"76 1","ml"},
			{"88 1","mni"},
			{"78 1","mr"},
			{"97 2","NEP"},
			{"20 1","No-NO"},
			{"20 2","NO-NY"},
			{"72 1","OR"},
			{"21 1","pl"},
			{"22 2","pt"},
			{"22 1","pt-BR"},
			{"70 1","pa"},
			{"24 1","ro"},
			{"25 1","ru"},
			{"79 1","sa"},
			{"26 2","SH-SR"},
			{"26 3","SH-YU"},
			{"89 1","sd"},
			{"27 1","sk"},
			{"36 1","sl"},
			{"10 1","es-ES"},
			{"10 2","es-MX"},
			{"10 3","es-EM"},
			{"10 4","es-GT"},
			{"10 5","es-CR"},
			{"10 6","es-PA"},
			{"10 7","es-DO"},
			{"10 8","es-VE"},
			{"10 9","es-CO"},
			{"10 10","es-PE"},
			{"10 11","es-AR"},
			{"10 12","es-EC"},
			{"10 13","es-CL"},
			{"10 14","es-UY"},
			{"10 15","es-PY"},
			{"10 16","es-BO"},
			{"10 17","es-SV"},
			{"10 18","es-HN"},
			{"10 19","es-NI"},
			{"10 20","es-PR"},
			{"65 1","SW"},
			{"29 1","sv"},
			{"29 2","sv-FI"},
			{"73 1","ta"},
			{"68 1","tt"},
			{"74 1","te"},
			{"30 1","th"},
			{"31 1","tr"},
			{"34 1","uk"},
			{"32 1","ur-PK"},
			{"32 2","ur-IN"},
			{"67 1","uz-Latn"},
			{"67 2","uz-Cyrl"},
			{"42 1","vi"}
			
		};


		private static Dictionary<string, string> _passoloTradosMap;
		private static Dictionary<string, string> _tradosPassoloMap;

		public static string PassoloToTrados(string code)
		{
			Init();

			if (_passoloTradosMap.Keys.Contains(code))
			{
				return _passoloTradosMap[code];
			}

			try
			{
				string[] parts = code.Split(' ');

				// The first number becomes the low bits of an LCID and the second is shifted left
				// by 10: "12 7" gives 12 | 7168 = 7180. A code without a space, a non-numeric part
				// or an unknown LCID throws and ends in the catch.
				return CultureInfo.GetCultureInfo(int.Parse(parts[0]) | (int.Parse(parts[1]) << 10)).Name;
			}
			catch
			{
				return null;
			}
		}

		public static string TradosToPassolo(string code)
		{
			Init();

			if (_tradosPassoloMap.Keys.Contains(code))
			{
				return _tradosPassoloMap[code];
			}

			// try via .NET
			try
			{
				//at least language
				CultureInfo ci = CultureInfo.CreateSpecificCulture(code);
				// The number after the space comes from LCID bits 10 and up, and the one before it
				// from the low 8 bits: "de" becomes de-DE, LCID 0x407, so "7 1".
				int country = ci.LCID >> 10;
				int language = ci.LCID & 0xFF;

				return language.ToString() + " " + country.ToString();
			}
			catch
			{
				return null;
			}


		}

		/// <summary>
		/// Builds both maps only once, the first time either lookup runs, by checking whether
		/// _passoloTradosMap is already set.
		/// </summary>
		private static void Init()
		{
			if (_passoloTradosMap != null)
			{
				// already init'ed
				return;
			}


			_passoloTradosMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_tradosPassoloMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			for(int n=0; n < _passoloTradosTable.GetLength(0) ; n++ )
			{
				// Add throws on a duplicate key, so each Passolo code may appear only once in the
				// table.
				_passoloTradosMap.Add(_passoloTradosTable[n, 0], _passoloTradosTable[n, 1]);
				AddNeutralPassolo(_passoloTradosTable[n, 0], _passoloTradosTable[n, 1]);

				// For a repeated culture name, the first row wins: "lt" maps back to "39 1", not
				// "39 2".
				if (!_tradosPassoloMap.ContainsKey(_passoloTradosTable[n, 1]))
				{
					_tradosPassoloMap.Add(_passoloTradosTable[n, 1], _passoloTradosTable[n, 0]);
				}
			}

			// special case: in Passolo English is 9 1, but by LCID this is the default (US)

			_tradosPassoloMap.Add("en", "9 1");

			// special case: Chinese CN in Passolo
			_passoloTradosMap.Add("4 30", "zh-CN"); // by LCID this is just Chinese
		}

		/// <summary>
		/// Only rows whose second number is "1" also get a code ending in " 0": "7 1" → "de" adds
		/// "7 0" → "de".
		/// </summary>
		private static void AddNeutralPassolo(string passolo, string trados)
		{
			string[] pas = passolo.Split(' ');
			
			if(pas[1] != "1")
			{
				return;
			}

			// neutral .NET code is just language
			_passoloTradosMap.Add(pas[0] + " 0", trados);
 
		}
	}
}
