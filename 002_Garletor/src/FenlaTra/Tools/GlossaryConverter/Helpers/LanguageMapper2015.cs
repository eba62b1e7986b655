/*
 * Translates between Trados language codes, .NET culture names, English language names and the
 * localized and native names that .NET reports, all driven by two static tables. On first use,
 * Init builds a set of case-insensitive lookup dictionaries and a list of GlossaryLanguage
 * entries. It reads _tradosCultureTable first and then _TradosLanguages, and it uses CultureInfo
 * data to add the .NET display and native names. Every public member that reads these maps calls
 * Init first, either directly or through AllLanguages. Code conversion in both directions goes
 * only through _tradosCultureTable. In the ISO-to-Trados direction, unmatched codes are returned
 * unchanged; in the Trados-to-ISO direction, they are passed to LanguageMapper.NormaliseCodeCase.
 * Name lookups return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Garletor.FenlaTra.Tools.GlossaryConverter.Core;



namespace Garletor.FenlaTra.Tools.GlossaryConverter.Helpers
{
	/// <summary>
	/// Class that provides functionality to map:
	/// ISO Language codes
	/// Trados language codes
	/// English language names
	/// native language names
	/// </summary>
	public class LanguageMapper2015
	{
		/// <summary>
		/// One GlossaryLanguage per row of _TradosLanguages, kept in table order, including rows
		/// that repeat a code. It stays null until the first lookup, and Init treats a non-null
		/// value as the sign that every map has already been built.
		/// </summary>
		private static List<GlossaryLanguage> _allLanguages;
		/// <summary>
		/// Holds exactly the rows of _tradosCultureTable, keyed by Trados code and ignoring case,
		/// for example "SH-B2" to "bs-BA".
		/// </summary>
		private static Dictionary<string, string> _tradosCodeToIsoMap;
		/// <summary>
		/// Reverse of _tradosCodeToIsoMap. Where several Trados codes share one culture name, the
		/// first table row wins, so "az" gives "AZ-CY" rather than "AZ-LT", and "sr-SP" gives
		/// "SH-YU" rather than "SH-SR".
		/// </summary>
		private static Dictionary<string, string> _isoToTradosCodeMap;
		

		// Languages not supported by Trados
		private static string[,] _UnsupportedLanguages =
		{
			{"Arabic (World)", "ar-001"},
			{"Bemba (Zambia)", "bem-ZM"},
			{"Bemba", "bem"},
			{"Central Atlas Tamazight (Tifinagh, Morocco)", "tzm-Tfng-MA"},
			{"Chinese (Simplified Han, Hong Kong SAR China)", "zh-Hans-HK"},
			{"Chinese (Simplified Han, Macau SAR China)", "zh-Hans-MO"},
			{"Chinese (Simplified) Legacy", "zh-CHS"},
			{"Chinese (Traditional) Legacy", "zh-CHT"},
			{"Congo Swahili (Congo DRC)", "swc-CD"},
			{"Congo Swahili", "swc"},
			{"Hausa (Latin, Niger)", "ha-Latn-NE"},
			{"Serbian", "sr"},
			{"Spanish (Equatorial Guinea)", "es-GQ"},
		};


		/// <summary>
		/// Each row is {English name, Trados code}. A code is either already a .NET-style culture
		/// name or a Trados-specific code that _tradosCultureTable translates before the
		/// CultureInfo search. Row order matters, because Init keeps the first row whenever an
		/// English name or a code repeats.
		/// </summary>
		private static string[,] _TradosLanguages =
		{
			{"Afar", "aa"}, {"Afar (Djibouti)", "aa-DJ"}, {"Afar (Eritrea)", "aa-ER"}, {"Afar (Ethiopia)", "aa-ET"}, {"Afrikaans (Namibia)", "af-NA"}, {"Afrikaans (South Africa)", "af-ZA"}, {"Afrikaans", "af"}, {"Aghem (Cameroon)", "agq-CM"}, {"Aghem", "agq"}, {"Akan (Ghana)", "ak-GH"},
			{"Akan", "ak"}, {"Albanian (Albania)", "sq-AL"}, {"Albanian (Kosovo)", "sq-XK"}, {"Albanian (Macedonia, FYRO)", "sq-MK"}, {"Albanian", "sq"}, {"Alsatian (France)", "gsw-FR"}, {"Alsatian (Liechtenstein)", "gsw-LI"}, {"Alsatian (Switzerland)", "gsw-CH"}, {"Alsatian", "gsw"}, {"Amharic (Ethiopia)", "AMH-ET"},
			{"Amharic", "am"}, {"Arabic (Algeria)", "ar-DZ"}, {"Arabic (Bahrain)", "ar-BH"}, {"Arabic (Chad)", "ar-TD"}, {"Arabic (Comoros)", "ar-KM"}, {"Arabic (Djibouti)", "ar-DJ"}, {"Arabic (Egypt)", "ar-EG"}, {"Arabic (Eritrea)", "ar-ER"}, {"Arabic (Iraq)", "ar-IQ"},
			{"Arabic (Israel)", "ar-IL"}, {"Arabic (Jordan)", "ar-JO"}, {"Arabic (Kuwait)", "ar-KW"}, {"Arabic (Lebanon)", "ar-LB"}, {"Arabic (Libya)", "ar-LY"}, {"Arabic (Mauritania)", "ar-MR"}, {"Arabic (Morocco)", "ar-MA"}, {"Arabic (Oman)", "ar-OM"},
			{"Arabic (Palestinian Authority)", "ar-PS"}, {"Arabic (Qatar)", "ar-QA"}, {"Arabic (Saudi Arabia)", "ar-SA"}, {"Arabic (Somalia)", "ar-SO"}, {"Arabic (South Sudan)", "ar-SS"}, {"Arabic (Sudan)", "ar-SD"}, {"Arabic (Syria)", "ar-SY"}, {"Arabic (Tunisia)", "ar-TN"},
			{"Arabic (United Arab Emirates)", "ar-AE"}, {"Arabic (Yemen)", "ar-YE"}, {"Arabic", "ar"}, {"Armenian (Armenia)", "AM-AM"}, {"Armenian", "AM"}, {"Assamese (India)", "as-IN"}, {"Assamese", "as"}, {"Asturian (Spain)", "ast-ES"}, {"Asturian", "ast"},
			{"Asu (Tanzania)", "asa-TZ"}, {"Asu", "asa"}, {"Azerbaijani (Cyrillic)", "AZ-CY"}, {"Azerbaijani (Cyrillic, Azerbaijan)", "az-Cyrl-AZ"}, {"Azerbaijani (Latin)", "AZ-LT"}, {"Azerbaijani (Latin, Azerbaijan)", "az-Latn-AZ"}, {"Azerbaijani", "az"},
			{"Bafia (Cameroon)", "ksf-CM"}, {"Bafia", "ksf"}, {"Bambara (Latin)", "bm-Latn"}, {"Bambara (Latin, Mali)", "bm-Latn-ML"}, {"Bambara", "bm"}, {"Bangla (Bangladesh)", "bn-BD"}, {"Bangla (India)", "bn-IN"}, {"Bangla", "bn"}, {"Basaa (Cameroon)", "bas-CM"},
			{"Basaa", "bas"}, {"Bashkir (Russia)", "ba-RU"}, {"Bashkir", "ba"}, {"Basque (Basque)", "eu-ES"}, {"Basque", "eu"}, {"Belarusian (Belarus)", "be-BY"}, {"Belarusian", "be"}, {"Bena (Tanzania)", "bez-TZ"}, {"Bena", "bez"}, {"Blin (Eritrea)", "byn-ER"},
			{"Blin", "byn"}, {"Bodo (India)", "brx-IN"}, {"Bodo", "brx"}, {"Bosnian (Cyrillic)", "SH-BCY"}, {"Bosnian (Cyrillic, Bosnia and Herzegovina)", "SH-CYRL-BA"}, {"Bosnian (Latin)", "SH-BLT"}, {"Bosnian (Latin, Bosnia and Herzegovina)", "SH-B2"}, {"Bosnian", "SH-B2"},
			{"Breton (France)", "br-FR"}, {"Breton", "br"}, {"Bulgarian (Bulgaria)", "bg-BG"}, {"Bulgarian", "bg"}, {"Burmese (Myanmar)", "my-MM"}, {"Burmese", "my"}, {"Catalan (Andorra)", "ca-AD"}, {"Catalan (Catalan)", "ca-ES"}, {"Catalan (France)", "ca-FR"},
			{"Catalan (Italy)", "ca-IT"}, {"Catalan", "ca"}, {"Central Atlas Tamazight (Latin)", "tzm-Latn"}, {"Central Atlas Tamazight (Latin, Algeria)", "TZM-LAT-DZ"}, {"Central Atlas Tamazight (Latin, Morocco)", "TZM-TFN-MA"}, {"Central Atlas Tamazight (Tifinagh)", "tzm-Tfng"}, {"Central Kurdish", "ku"},
			{"Central Kurdish (Iraq)", "ku-Arab-IQ"}, {"Central Kurdish", "ku-Arab"}, {"Cherokee", "chr"}, {"Cherokee (Cherokee)", "chr-Cher"}, {"Cherokee (Cherokee, United States)", "CHR-CHE-US"}, {"Chiga (Uganda)", "cgg-UG"}, {"Chiga", "cgg"}, {"Chinese (Simplified, China)", "zh-CN"},
			{"Chinese (Simplified, Singapore)", "zh-SG"}, {"Chinese (Traditional)", "zh-Hant"}, {"Chinese (Traditional, Hong Kong SAR)", "zh-HK"}, {"Chinese (Traditional, Macao SAR)", "zh-MO"}, {"Chinese (Traditional, Taiwan)", "zh-TW"}, {"Chinese", "zh"},
			{"Colognian", "ksh"}, {"Cornish (United Kingdom)", "kw-GB"}, {"Cornish", "kw"}, {"Corsican (France)", "co-FR"}, {"Corsican", "co"}, {"Croatian (Bosnia and Herzegovina)", "SH-B1"}, {"Croatian (Croatia)", "SH-HR"}, {"Croatian", "SH"}, {"Czech (Czech Republic)", "cs-CZ"},
			{"Czech", "cs"}, {"Danish (Denmark)", "da-DK"}, {"Danish (Greenland)", "da-GL"}, {"Danish", "da"}, {"Dari (Afghanistan)", "prs-AF"}, {"Dari", "prs"}, {"Divehi (Maldives)", "DIV-MV"}, {"Divehi", "DIV"}, {"Duala (Cameroon)", "dua-CM"}, {"Duala", "dua"},
			{"Dutch", "nl"}, {"Dutch (Aruba)", "nl-AW"}, {"Dutch (Belgium)", "nl-BE"}, {"Dutch (Bonaire, Sint Eustatius and Saba)", "nl-BQ"}, {"Dutch (Curaçao)", "nl-CW"}, {"Dutch (Netherlands)", "nl-NL"}, {"Dutch (Sint Maarten)", "nl-SX"}, {"Dutch (Suriname)", "nl-SR"},
			{"Dzongkha (Bhutan)", "dz-BT"}, {"Dzongkha", "dz"}, {"Embu (Kenya)", "ebu-KE"}, {"Embu", "ebu"}, {"English (Australia)", "en-AU"}, {"English (Bahamas)", "en-BS"}, {"English (Belgium)", "en-BE"}, {"English (Belize)", "en-BZ"}, {"English (Botswana)", "en-BW"},
			{"English (British Indian Ocean Territory)", "en-IO"}, {"English (British Virgin Islands)", "en-VG"}, {"English (Cameroon)", "en-CM"}, {"English (Canada)", "en-CA"}, {"English (Caribbean)", "EN-CB"}, {"English (Cayman Islands)", "en-KY"}, {"English (Eritrea)", "en-ER"},
			{"English (Europe)", "en-150"}, {"English (Falkland Islands)", "en-FK"}, {"English (Fiji)", "en-FJ"}, {"English (Gambia)", "en-GM"}, {"English (Ghana)", "en-GH"}, {"English (Gibraltar)", "en-GI"}, {"English (Guam)", "en-GU"}, {"English (Guyana)", "en-GY"}, {"English (Hong Kong SAR)", "en-HK"},
			{"English (India)", "en-IN"}, {"English (Ireland)", "en-IE"}, {"English (Jamaica)", "en-JM"}, {"English (Kenya)", "en-KE"}, {"English (Lesotho)", "en-LS"}, {"English (Liberia)", "en-LR"}, {"English (Macao SAR)", "en-MO"}, {"English (Madagascar)", "en-MG"},
			{"English (Malawi)", "en-MW"}, {"English (Malaysia)", "en-MY"}, {"English (Malta)", "en-MT"}, {"English (Mauritius)", "en-MU"}, {"English (Namibia)", "en-NA"}, {"English (New Zealand)", "en-NZ"}, {"English (Nigeria)", "en-NG"}, {"English (Pakistan)", "en-PK"},
			{"English (Papua New Guinea)", "en-PG"}, {"English (Philippines)", "en-PH"}, {"English (Puerto Rico)", "en-PR"}, {"English (Rwanda)", "en-RW"}, {"English (Samoa)", "en-WS"}, {"English (Seychelles)", "en-SC"}, {"English (Sierra Leone)", "en-SL"}, {"English (Singapore)", "en-SG"},
			{"English (South Africa)", "en-ZA"}, {"English (South Sudan)", "en-SS"}, {"English (Sudan)", "en-SD"}, {"English (Swaziland)", "en-SZ"}, {"English (Tanzania)", "en-TZ"}, {"English (Tokelau)", "en-TK"}, {"English (Tonga)", "en-TO"}, {"English (Trinidad and Tobago)", "en-TT"},
			{"English (Tuvalu)", "en-TV"}, {"English (Uganda)", "en-UG"}, {"English (United Kingdom)", "en-GB"}, {"English (United States)", "en-US"}, {"English (Vanuatu)", "en-VU"}, {"English (World)", "en-001"}, {"English (Zambia)", "en-ZM"}, {"English (Zimbabwe)", "en-ZW"}, {"English", "en"},
			{"Esperanto (World)", "eo-001"}, {"Esperanto", "eo"}, {"Estonian (Estonia)", "et-EE"}, {"Estonian", "et"}, {"Ewe (Ghana)", "ee-GH"}, {"Ewe (Togo)", "ee-TG"}, {"Ewe", "ee"}, {"Ewondo (Cameroon)", "ewo-CM"}, {"Ewondo", "ewo"}, {"Faroese (Faroe Islands)", "fo-FO"},
			{"Faroese", "fo"}, {"Filipino (Philippines)", "TL-PH"}, {"Filipino", "TL"}, {"Finnish (Finland)", "fi-FI"}, {"Finnish", "fi"}, {"French (Algeria)", "fr-DZ"}, {"French (Belgium)", "fr-BE"}, {"French (Benin)", "fr-BJ"}, {"French (Burkina Faso)", "fr-BF"},
			{"French (Burundi)", "fr-BI"}, {"French (Cameroon)", "fr-CM"}, {"French (Canada)", "fr-CA"}, {"French (Central African Republic)", "fr-CF"}, {"French (Chad)", "fr-TD"}, {"French (Comoros)", "fr-KM"}, {"French (Congo DRC)", "fr-CD"}, {"French (Congo)", "fr-CG"},
			{"French (Côte d’Ivoire)", "fr-CI"}, {"French (Djibouti)", "fr-DJ"}, {"French (Equatorial Guinea)", "fr-GQ"}, {"French (France)", "fr-FR"}, {"French (French Guiana)", "fr-GF"}, {"French (French Polynesia)", "fr-PF"}, {"French (Gabon)", "fr-GA"}, {"French (Guadeloupe)", "fr-GP"},
			{"French (Guinea)", "fr-GN"}, {"French (Haiti)", "fr-HT"}, {"French (Luxembourg)", "fr-LU"}, {"French (Madagascar)", "fr-MG"}, {"French (Mali)", "fr-ML"}, {"French (Martinique)", "fr-MQ"}, {"French (Mauritania)", "fr-MR"}, {"French (Mauritius)", "fr-MU"},
			{"French (Mayotte)", "fr-YT"}, {"French (Monaco)", "fr-MC"}, {"French (Morocco)", "fr-MA"}, {"French (New Caledonia)", "fr-NC"}, {"French (Niger)", "fr-NE"}, {"French (Reunion)", "fr-RE"}, {"French (Rwanda)", "fr-RW"}, {"French (Saint Barthélemy)", "fr-BL"},
			{"French (Saint Martin)", "fr-MF"}, {"French (Saint Pierre and Miquelon)", "fr-PM"}, {"French (Senegal)", "fr-SN"}, {"French (Seychelles)", "fr-SC"}, {"French (Switzerland)", "fr-CH"}, {"French (Syria)", "fr-SY"}, {"French (Togo)", "fr-TG"}, {"French (Tunisia)", "fr-TN"},
			{"French (Vanuatu)", "fr-VU"}, {"French (Wallis and Futuna)", "fr-WF"}, {"French", "fr"}, {"Frisian (Netherlands)", "fy-NL"}, {"Frisian", "fy"}, {"Friulian (Italy)", "fur-IT"}, {"Friulian", "fur"}, {"Fulah (Cameroon)", "ff-CM"}, {"Fulah (Guinea)", "ff-GN"},
			{"Fulah (Latin, Senegal)", "ff-Latn-SN"}, {"Fulah (Mauritania)", "ff-MR"}, {"Fulah", "ff"}, {"Fulah (Latin)", "ff-Latn"}, {"Galician (Galician)", "gl-ES"}, {"Galician", "gl"}, {"Ganda (Uganda)", "lg-UG"}, {"Ganda", "lg"}, {"Georgian (Georgia)", "ka-GE"},
			{"Georgian", "ka"}, {"German (Austria)", "de-AT"}, {"German (Belgium)", "de-BE"}, {"German (Germany)", "de-DE"}, {"German (Liechtenstein)", "de-LI"}, {"German (Luxembourg)", "de-LU"}, {"German (Switzerland)", "de-CH"}, {"German", "de"}, {"Greek (Cyprus)", "el-CY"},
			{"Greek (Greece)", "el-GR"}, {"Greek", "el"}, {"Greenlandic (Greenland)", "kl-GL"}, {"Greenlandic", "kl"}, {"Guarani (Paraguay)", "gn-PY"}, {"Guarani", "gn"}, {"Gujarati (India)", "gu-IN"}, {"Gujarati", "gu"}, {"Gusii (Kenya)", "guz-KE"}, {"Gusii", "guz"},
			{"Hausa (Latin)", "ha-Latn"}, {"Hausa (Latin, Ghana)", "ha-Latn-GH"}, {"Hausa (Latin, Nigeria)", "ha-Latn-NG"}, {"Hausa", "ha"}, {"Hawaiian (United States)", "haw-US"}, {"Hawaiian", "haw"}, {"Hebrew (Israel)", "he-IL"}, {"Hebrew", "he"}, {"Hindi (India)", "hi-IN"},
			{"Hindi", "hi"}, {"Hungarian (Hungary)", "hu-HU"}, {"Hungarian", "hu"}, {"Icelandic (Iceland)", "is-IS"}, {"Icelandic", "is"}, {"Igbo (Nigeria)", "ig-NG"}, {"Igbo", "ig"}, {"Indonesian (Indonesia)", "id-ID"}, {"Indonesian", "id"},
			{"Interlingua (France)", "ia-FR"}, {"Interlingua (World)", "ia-001"}, {"Interlingua", "ia"}, {"Inuktitut (Latin)", "iu-Latn"}, {"Inuktitut (Latin, Canada)", "iu-Latn-CA"}, {"Inuktitut (Syllabics)", "iu-Cans"}, {"Inuktitut (Syllabics, Canada)", "iu-Cans-CA"}, {"Inuktitut", "iu"},
			{"Irish (Ireland)", "ga-IE"}, {"Irish", "ga"}, {"Italian (Italy)", "it-IT"}, {"Italian (San Marino)", "it-SM"}, {"Italian (Switzerland)", "it-CH"}, {"Italian", "it"}, {"Japanese (Japan)", "ja-JP"}, {"Japanese", "ja"}, {"Javanese (Indonesia)", "jv-Latn-ID"},
			{"Javanese", "jv"}, {"Javanese (Latin)", "jv-Latn"}, {"Jola-Fonyi (Senegal)", "dyo-SN"}, {"Jola-Fonyi", "dyo"}, {"Kabuverdianu (Cabo Verde)", "kea-CV"}, {"Kabuverdianu", "kea"}, {"Kabyle (Algeria)", "kab-DZ"}, {"Kabyle", "kab"}, {"Kako (Cameroon)", "kkj-CM"},
			{"Kako", "kkj"}, {"Kalenjin (Kenya)", "kln-KE"}, {"Kalenjin", "kln"}, {"Kamba (Kenya)", "kam-KE"}, {"Kamba", "kam"}, {"Kannada (India)", "kn-IN"}, {"Kannada", "kn"}, {"Kashmiri (Perso-Arabic)", "ks-Arab"}, {"Kashmiri (Perso-Arabic, India)", "ks-Arab-IN"},
			{"Kashmiri", "ks"}, {"Kazakh (Kazakhstan)", "kk-KZ"}, {"Kazakh", "kk"}, {"Khmer (Cambodia)", "km-KH"}, {"Khmer", "km"}, {"K'iche' (Guatemala)", "QUT-GT"}, {"K'iche'", "QUT"}, {"Kikuyu (Kenya)", "ki-KE"}, {"Kikuyu", "ki"}, {"Kinyarwanda (Rwanda)", "rw-RW"},
			{"Kinyarwanda", "rw"}, {"Kiswahili (Kenya)", "sw-KE"}, {"Kiswahili (Tanzania)", "sw-TZ"}, {"Kiswahili (Uganda)", "sw-UG"}, {"Kiswahili", "sw"}, {"Konkani (India)", "kok-IN"}, {"Konkani", "kok"}, {"Korean (Johab)", "ko-JH"}, {"Korean (Korea)", "ko-KR"},
			{"Korean", "ko"}, {"Koyra Chiini (Mali)", "khq-ML"}, {"Koyra Chiini", "khq"}, {"Koyraboro Senni (Mali)", "ses-ML"}, {"Koyraboro Senni", "ses"}, {"Kwasio (Cameroon)", "nmg-CM"}, {"Kwasio", "nmg"}, {"Kyrgyz (Kyrgyzstan)", "ky-KG"}, {"Kyrgyz", "ky"},
			{"Lakota (United States)", "lkt-US"}, {"Lakota", "lkt"}, {"Langi (Tanzania)", "lag-TZ"}, {"Langi", "lag"}, {"Lao (Laos)", "lo-LA"}, {"Lao", "lo"}, {"Latvian (Latvia)", "lv-LV"}, {"Latvian", "lv"}, {"Lingala (Angola)", "ln-AO"},
			{"Lingala (Central African Republic)", "ln-CF"}, {"Lingala (Congo DRC)", "ln-CD"}, {"Lingala (Congo)", "ln-CG"}, {"Lingala", "ln"}, {"Lithuanian (Lithuania)", "lt-LT"}, {"Lithuanian", "lt"}, {"Lower Sorbian", "SO-DDE"}, {"Luba-Katanga (Congo DRC)", "lu-CD"},
			{"Luba-Katanga", "lu"}, {"Luo (Kenya)", "luo-KE"}, {"Luo", "luo"}, {"Luxembourgish (Luxembourg)", "lb-LU"}, {"Luxembourgish", "lb"}, {"Luyia (Kenya)", "luy-KE"}, {"Luyia", "luy"}, {"Macedonian (Macedonia, FYRO)", "mk-MK"}, {"Macedonian", "mk"}, {"Machame (Tanzania)", "jmc-TZ"},
			{"Machame", "jmc"}, {"Makhuwa-Meetto (Mozambique)", "mgh-MZ"}, {"Makhuwa-Meetto", "mgh"}, {"Makonde (Tanzania)", "kde-TZ"}, {"Makonde", "kde"}, {"Malagasy (Madagascar)", "mg-MG"}, {"Malagasy", "mg"}, {"Malay (Latin)", "ms"}, {"Malay (Latin, Brunei)", "ms-BN"},
			{"Malay (Latin, Malaysia)", "ms-MY"}, {"Malay (Latin, Singapore)", "ms-SG"}, {"Malayalam (India)", "ml-IN"}, {"Malayalam", "ml"}, {"Maltese (Malta)", "mt-MT"}, {"Maltese", "mt"}, {"Manx (Isle of Man)", "gv-IM"}, {"Manx", "gv"}, {"Maori (New Zealand)", "mi-NZ"},
			{"Maori", "mi"}, {"Mapudungun (Chile)", "arn-CL"}, {"Mapudungun", "arn"}, {"Marathi (India)", "mr-IN"}, {"Marathi", "mr"}, {"Masai (Kenya)", "mas-KE"}, {"Masai (Tanzania)", "mas-TZ"}, {"Masai", "mas"}, {"Meru (Kenya)", "mer-KE"}, {"Meru", "mer"},
			{"Meta' (Cameroon)", "mgo-CM"}, {"Meta'", "mgo"}, {"Mohawk (Mohawk)", "moh-CA"}, {"Mohawk", "moh"}, {"Mongolian (Cyrillic)", "mn-Cyrl"}, {"Mongolian (Cyrillic, Mongolia)", "mn-MN"}, {"Mongolian (Traditional Mongolian)", "mn-Mong"},
			{"Mongolian (Traditional Mongolian, China)", "mn-Mong-CN"}, {"Mongolian (Traditional Mongolian, Mongolia)", "mn-Mong-MN"}, {"Mongolian", "mn"}, {"Morisyen (Mauritius)", "mfe-MU"}, {"Morisyen", "mfe"}, {"Mundang (Cameroon)", "mua-CM"}, {"Mundang", "mua"},
			{"Nama (Namibia)", "naq-NA"}, {"Nama", "naq"}, {"Nepali (India)", "NEP-IN"}, {"Nepali (Nepal)", "NEP-NP"}, {"Nepali", "ne"}, {"Ngiemboon (Cameroon)", "nnh-CM"}, {"Ngiemboon", "nnh"}, {"Ngomba (Cameroon)", "jgo-CM"}, {"Ngomba", "jgo"},
			{"N'ko (Guinea)", "nqo-GN"}, {"N'ko", "nqo"}, {"North Ndebele (Zimbabwe)", "nd-ZW"}, {"North Ndebele", "nd"}, {"Northern Sami (Norway)", "se-NO"}, {"Northern Sami", "se"}, {"Northern Sotho (South Africa)", "NS-ZA"}, {"Northern Sotho", "NS"},
			{"Norwegian Bokmål (Norway)", "NO-NO"}, {"Norwegian Bokmål (Svalbard and Jan Mayen)", "NO-SJ"}, {"Norwegian Bokmål", "NO-NO"}, {"Norwegian Nynorsk (Norway)", "NO-NY"}, {"Norwegian Nynorsk", "NO-NY"}, {"Norwegian", "no"}, {"Nuer (Sudan)", "nus-SD"}, {"Nuer", "nus"},
			{"Nyankole (Uganda)", "nyn-UG"}, {"Nyankole", "nyn"}, {"Occitan (France)", "oc-FR"}, {"Occitan", "oc"}, {"Odia (India)", "or-IN"}, {"Odia", "or"}, {"Oromo (Ethiopia)", "om-ET"}, {"Oromo (Kenya)", "om-KE"}, {"Oromo", "om"}, {"Ossetian (Cyrillic, Georgia)", "os-GE"},
			{"Ossetian (Cyrillic, Russia)", "os-RU"}, {"Ossetic", "os"}, {"Pashto (Afghanistan)", "ps-AF"}, {"Pashto", "ps"}, {"Persian (Afghanistan)", "fa-AF"}, {"Persian", "fa"}, {"Persian (Iran)", "fa-IR"}, {"Polish (Poland)", "pl-PL"}, {"Polish", "pl"},
			{"Portuguese (Angola)", "pt-AO"}, {"Portuguese (Brazil)", "pt-BR"}, {"Portuguese (Cabo Verde)", "pt-CV"}, {"Portuguese (Guinea-Bissau)", "pt-GW"}, {"Portuguese (Macao SAR)", "pt-MO"}, {"Portuguese (Mozambique)", "pt-MZ"}, {"Portuguese (Portugal)", "pt-PT"},
			{"Portuguese (São Tomé and Príncipe)", "pt-ST"}, {"Portuguese (Timor-Leste)", "pt-TL"}, {"Portuguese", "pt"}, {"Punjabi", "pa"}, {"Punjabi (India)", "pa-IN"}, {"Punjabi (Pakistan)", "pa-Arab-PK"}, {"Punjabi", "pa-Arab"}, {"Quechua (Bolivia)", "QU-BO"},
			{"Quechua (Peru)", "QU-PE"}, {"Quechua", "QU"}, {"Quichua (Ecuador)", "QU-EC"}, {"Ripuarian (Germany)", "ksh-DE"}, {"Romanian (Moldova)", "ro-MD"}, {"Romanian (Romania)", "ro-RO"}, {"Romanian", "ro"}, {"Romansh (Switzerland)", "rm-CH"}, {"Romansh", "rm"},
			{"Rombo (Tanzania)", "rof-TZ"}, {"Rombo", "rof"}, {"Rundi (Burundi)", "rn-BI"}, {"Rundi", "rn"}, {"Russian (Belarus)", "ru-BY"}, {"Russian (Kazakhstan)", "ru-KZ"}, {"Russian (Kyrgyzstan)", "ru-KG"}, {"Russian (Moldova)", "ru-MD"}, {"Russian (Russia)", "ru-RU"},
			{"Russian (Ukraine)", "ru-UA"}, {"Russian", "ru"}, {"Rwa (Tanzania)", "rwk-TZ"}, {"Rwa", "rwk"}, {"Saho (Eritrea)", "ssy-ER"}, {"Saho", "ssy"}, {"Sakha (Russia)", "sah-RU"}, {"Sakha", "sah"}, {"Samburu (Kenya)", "saq-KE"}, {"Samburu", "saq"},
			{"Sami (Inari)", "SE-SMN"}, {"Sami (Lule)", "SE-SMJ"}, {"Sami (Skolt)", "SE-SMS"}, {"Sami (Southern)", "SE-SMA"}, {"Sami, Inari (Finland)", "SE-NFI"}, {"Sami, Lule (Norway)", "SE-JNO"}, {"Sami, Lule (Sweden)", "SE-JSE"}, {"Sami, Northern (Finland)", "se-FI"},
			{"Sami, Northern (Sweden)", "se-SE"}, {"Sami, Skolt (Finland)", "SE-SFI"}, {"Sami, Southern (Norway)", "SE-ANO"}, {"Sami, Southern (Sweden)", "SE-ASE"}, {"Sango (Central African Republic)", "sg-CF"}, {"Sango", "sg"}, {"Sangu (Tanzania)", "sbp-TZ"}, {"Sangu", "sbp"},
			{"Sanskrit (India)", "sa-IN"}, {"Sanskrit", "sa"}, {"Scottish Gaelic (United Kingdom)", "gd-GB"}, {"Scottish Gaelic", "gd"}, {"Sena (Mozambique)", "seh-MZ"}, {"Sena", "seh"}, {"Serbian (Cyrillic)", "SH-YU"}, {"Serbian (Cyrillic, Bosnia and Herzegovina)", "SH-B4"},
			{"Serbian (Cyrillic, Kosovo)", "SH-CYRL-XK"}, {"Serbian (Cyrillic, Montenegro)", "SH-CYRL-ME"}, {"Serbian (Cyrillic, Serbia and Montenegro (Former))", "SH-YU"}, {"Serbian (Cyrillic, Serbia)", "SH-CYRL-RS"}, {"Serbian (Latin)", "SH-SR"}, {"Serbian (Latin, Bosnia and Herzegovina)", "SH-B3"},
			{"Serbian (Latin, Kosovo)", "SH-LATN-XK"}, {"Serbian (Latin, Montenegro)", "SH-LATN-ME"}, {"Serbian (Latin, Serbia and Montenegro (Former))", "SH-SR"}, {"Serbian (Latin, Serbia)", "SH-LATN-RS"}, {"Sesotho (Lesotho)", "st-LS"}, {"Setswana (Botswana)", "tn-BW"},
			{"Shambala (Tanzania)", "ksb-TZ"}, {"Shambala", "ksb"}, {"Shona (Latin)", "sn-Latn"}, {"Shona (Latin, Zimbabwe)", "sn-Latn-ZW"}, {"Shona", "sn"}, {"Sindhi", "sd"}, {"Sindhi (Sindhi)", "sd-Arab"}, {"Sindhi (Pakistan)", "sd-Arab-PK"}, {"Sinhala (Sri Lanka)", "si-LK"},
			{"Sinhala", "si"}, {"Slovak (Slovakia)", "sk-SK"}, {"Slovak", "sk"}, {"Slovenian (Slovenia)", "sl-SI"}, {"Slovenian", "sl"}, {"Soga (Uganda)", "xog-UG"}, {"Soga", "xog"}, {"Somali (Djibouti)", "SOM-DJ"}, {"Somali (Ethiopia)", "SOM-ET"}, {"Somali (Kenya)", "SOM-KE"},
			{"Somali (Somalia)", "SOM-SO"}, {"Somali", "so"}, {"South Ndebele (South Africa)", "nr-ZA"}, {"South Ndebele", "nr"}, {"Southern Sotho (South Africa)", "st-ZA"}, {"Southern Sotho", "st"}, {"Spanish (Argentina)", "es-AR"}, {"Spanish (Bolivia)", "es-BO"}, {"Spanish (Chile)", "es-CL"},
			{"Spanish (Colombia)", "es-CO"}, {"Spanish (Costa Rica)", "es-CR"}, {"Spanish (Cuba)", "es-CU"}, {"Spanish (Dominican Republic)", "es-DO"}, {"Spanish (Ecuador)", "es-EC"}, {"Spanish (El Salvador)", "es-SV"}, {"Spanish (Guatemala)", "es-GT"}, {"Spanish (Honduras)", "es-HN"},
			{"Spanish (Latin America)", "es-419"}, {"Spanish (Mexico)", "es-MX"}, {"Spanish (Nicaragua)", "es-NI"}, {"Spanish (Panama)", "es-PA"}, {"Spanish (Paraguay)", "es-PY"}, {"Spanish (Peru)", "es-PE"}, {"Spanish (Philippines)", "es-PH"}, {"Spanish (Puerto Rico)", "es-PR"},
			{"Spanish (Modern)", "es-EM"}, {"Spanish (Spain, International Sort)", "es-ES"}, {"Spanish (United States)", "es-US"}, {"Spanish (Uruguay)", "es-UY"}, {"Spanish (Venezuela)", "es-VE"}, {"Spanish", "es"}, {"Standard Moroccan Tamazight (Tifinagh)", "zgh-Tfng"}, {"Standard Moroccan Tamazight (Tifinagh, Morocco)", "TZM-TFN-MA"},
			{"Standard Moroccan Tamazight", "zgh"}, {"Swati (South Africa)", "ss-ZA"}, {"Swati (Swaziland)", "ss-SZ"}, {"Swati", "ss"}, {"Swedish (Åland Islands)", "sv-AX"}, {"Swedish (Finland)", "sv-FI"}, {"Swedish (Sweden)", "sv-SE"}, {"Swedish", "sv"}, {"Syriac (Syria)", "syr-SY"},
			{"Syriac", "syr"}, {"Tachelhit (Latin)", "shi-Latn"}, {"Tachelhit (Latin, Morocco)", "SHI-LAT-MA"}, {"Tachelhit (Tifinagh)", "shi-Tfng"}, {"Tachelhit (Tifinagh, Morocco)", "SHI-TFN-MA"}, {"Tachelhit", "shi"}, {"Taita (Kenya)", "dav-KE"}, {"Taita", "dav"},
			{"Tajik (Cyrillic)", "tg-Cyrl"}, {"Tajik (Cyrillic, Tajikistan)", "tg-Cyrl-TJ"}, {"Tajik", "tg"}, {"Tamazight", "tzm"}, {"Tamil (India)", "ta-IN"}, {"Tamil (Malaysia)", "ta-MY"}, {"Tamil (Singapore)", "ta-SG"}, {"Tamil (Sri Lanka)", "ta-LK"}, {"Tamil", "ta"},
			{"Tasawaq (Niger)", "twq-NE"}, {"Tasawaq", "twq"}, {"Tatar (Russia)", "tt-RU"}, {"Tatar", "tt"}, {"Telugu (India)", "te-IN"}, {"Telugu", "te"}, {"Teso (Kenya)", "teo-KE"}, {"Teso (Uganda)", "teo-UG"}, {"Teso", "teo"}, {"Thai (Thailand)", "th-TH"},
			{"Thai", "th"}, {"Tibetan (China)", "bo-CN"}, {"Tibetan (India)", "bo-IN"}, {"Tibetan", "bo"}, {"Tigre (Eritrea)", "tig-ER"}, {"Tigre", "tig"}, {"Tigrinya (Eritrea)", "ti-ER"}, {"Tigrinya (Ethiopia)", "ti-ET"}, {"Tigrinya", "ti"}, {"Tongan (Tonga)", "to-TO"},
			{"Tongan", "to"}, {"Tsonga (South Africa)", "ts-ZA"}, {"Tsonga", "ts"}, {"Tswana (South Africa)", "tn-ZA"}, {"Tswana", "tn"}, {"Turkish (Cyprus)", "tr-CY"}, {"Turkish (Turkey)", "tr-TR"}, {"Turkish", "tr"}, {"Turkmen (Turkmenistan)", "tk-TM"}, {"Turkmen", "tk"},
			{"Ukrainian (Ukraine)", "uk-UA"}, {"Ukrainian", "uk"}, {"Upper Sorbian (Germany)", "SO-HDE"}, {"Upper Sorbian", "SO"}, {"Urdu (India)", "ur-IN"}, {"Urdu (Pakistan)", "ur-PK"}, {"Urdu", "ur"}, {"Uyghur (China)", "ug-CN"}, {"Uyghur", "ug"}, {"Uzbek (Cyrillic)", "UZ-CY"},
			{"Uzbek (Cyrillic, Uzbekistan)", "UZ-CY"}, {"Uzbek (Latin)", "UZ-LT"}, {"Uzbek (Latin, Uzbekistan)", "UZ-LT"}, {"Uzbek (Perso-Arabic)", "uz-Arab"}, {"Uzbek (Perso-Arabic, Afghanistan)", "uz-Arab-AF"}, {"Uzbek", "uz"}, {"Vai (Latin)", "vai-Latn"}, {"Vai (Latin, Liberia)", "VAI-LAT-LR"},
			{"Vai (Vai)", "vai-Vaii"}, {"Vai (Vai, Liberia)", "VAI-VAI-LR"}, {"Vai", "vai"}, {"Valencian (Spain)", "CA-ES-VALE"}, {"Venda (South Africa)", "ve-ZA"}, {"Venda", "ve"}, {"Vietnamese (Vietnam)", "vi-VN"}, {"Vietnamese", "vi"}, {"Volapük (World)", "vo-001"},
			{"Volapük", "vo"}, {"Vunjo (Tanzania)", "vun-TZ"}, {"Vunjo", "vun"}, {"Walser (Switzerland)", "wae-CH"}, {"Walser", "wae"}, {"Welsh (United Kingdom)", "cy-GB"}, {"Welsh", "cy"}, {"Wolaytta (Ethiopia)", "wal-ET"}, {"Wolaytta", "wal"}, {"Wolof (Senegal)", "wo-SN"},
			{"Wolof", "wo"}, {"Xhosa (South Africa)", "xh-ZA"}, {"Xhosa", "xh"}, {"Yangben (Cameroon)", "yav-CM"}, {"Yangben", "yav"}, {"Yi (China)", "ii-CN"}, {"Yi", "ii"}, {"Yiddish (World)", "yi-001"}, {"Yiddish", "yi"}, {"Yoruba (Benin)", "yo-BJ"},
			{"Yoruba (Nigeria)", "yo-NG"}, {"Yoruba", "yo"}, {"Zarma (Niger)", "dje-NE"}, {"Zarma", "dje"}, {"Zulu (South Africa)", "zu-ZA"}, {"Zulu", "zu"}
		};

		/// <summary>
		/// Each row is {Trados code, culture name} for Trados codes whose form differs from .NET
		/// culture names. Keys must stay unique, ignoring case, because Init loads them with
		/// Dictionary.Add, which throws on a duplicate key. Values may repeat.
		/// </summary>
		private static string[,] _tradosCultureTable =
		{
			{"AZ-CY", "az"}, {"AZ-LT", "az"}, {"SH-B2", "bs-BA"}, {"SH-B1", "hr-BA"}, {"SH-HR", "hr-HR"}, {"SH", "hr"}, {"DIV", "dv"}, {"IW", "he"}, {"NO-NO", "nb"}, {"NO-NY", "nn-NO"}, {"GA-CT", "gd"}, {"SH-YU", "sr-SP"}, {"SH-B4", "sr-BA"}, {"SH-SR", "sr-SP"},
			{"SH-B3", "sr-BA"}, {"SO", "hsb"}, {"ES-EM", "es-ES"}, {"UZ-CY", "uz"}, {"UZ-LT", "uz"}
		};

		/// <summary>
		/// Filled by Init, these four maps go from English table names, CultureInfo.DisplayName and
		/// CultureInfo.NativeName to Trados codes, and from Trados codes to English names. All four
		/// ignore case and keep the first entry for each key.
		/// </summary>
		private static Dictionary<string, string> _englishNameToTradosCodeMap = null;
		private static Dictionary<string, string> _localNameToTradosCodeMap = null;
		private static Dictionary<string, string> _nativeNameToTradosCodeMap = null;
		private static Dictionary<string, string> _tradosCodeToEnglishNameMap = null;


		/// <summary>
		/// Returns the static array itself, not a copy, so a change made through it by one caller
		/// is seen by every later caller. The Init call leaves the array untouched and only makes
		/// sure the maps are built.
		/// </summary>
		public static string[,] TradosLanguages
		{
			get
			{
				Init();

				return _TradosLanguages;
			}
		}


		/// <summary>
		/// Reading this property triggers the one-time build, so IsValidTradosCode can scan the
		/// list without calling Init itself.
		/// </summary>
		private static List<GlossaryLanguage> AllLanguages
		{
			get
			{
				Init();

				return _allLanguages;
			}
		}

		/// <summary>
		/// does the given locale string correspond to a valid trados Code - do we support this language?
		/// </summary>
		/// <param name="localeString"></param>
		/// <returns>true if a valid trados code, false if not.</returns>
		public static bool IsValidTradosCode(string localeString)
		{
			// A null code is rejected before the build is triggered.
			if (localeString == null)
			{
				return false;
			}
			// A linear, ordinal, case-insensitive scan over the codes in _TradosLanguages only. So
			// "en-us" and "SH-B2" are valid, while "bs-BA", which appears only as a value in
			// _tradosCultureTable, is not.
			return AllLanguages.Any(language => language.Code.Equals(localeString, StringComparison.OrdinalIgnoreCase));

		}

		/// <summary>
		/// Translates a Trados code into a culture name only through _tradosCultureTable, for
		/// example "sh-b2" to "bs-BA" and "NO-NO" to "nb". Any other code, such as "AMH-ET", is
		/// handed to LanguageMapper.NormaliseCodeCase instead. A null input returns null before
		/// Init runs.
		/// </summary>
		public static string TradosCodeToIso(string code)
		{
			if (code == null)
			{
				return null;
			}

			Init();

			// The keys are scanned with CurrentCultureIgnoreCase instead of using the dictionary's
			// own lookup. The key found by First is then passed to the indexer, which resolves it
			// through the OrdinalIgnoreCase comparer.
			if (_tradosCodeToIsoMap.Keys.Any(k => k.Equals(code, StringComparison.CurrentCultureIgnoreCase)))
			{
				return _tradosCodeToIsoMap[_tradosCodeToIsoMap.Keys.First(k => k.Equals(code, StringComparison.CurrentCultureIgnoreCase))];
			}

			// Normalize the case, we can't rely on the users entering the correct codes in Trados
			return LanguageMapper.NormaliseCodeCase(code);
		}


		/// <summary>
		/// Reverse of TradosCodeToIso. A culture name found in _isoToTradosCodeMap becomes its
		/// Trados code, for example "nb" to "NO-NO", "hr" to "SH" and "es-ES" to "ES-EM". Any other
		/// code, such as "en-US", is returned exactly as given, so the result is not checked
		/// against _TradosLanguages.
		/// </summary>
		public static string IsoToTradosCode(string code)
		{
			// "sr" is not a value in _tradosCultureTable, which only has "sr-SP" and "sr-BA", so
			// without this case it would be returned unchanged. The check runs before the null
			// test, and string.Equals returns false for null, so null still reaches that test.
			if (string.Equals(code, "sr", StringComparison.CurrentCultureIgnoreCase))
			{
				return "SH-SR";
			}

			if (code == null)
			{
				return null;
			}

			// Init runs only after both early returns, so "sr" and null are answered without
			// building the maps.
			Init();

			// The map's OrdinalIgnoreCase comparer lets "NB" find the same entry as "nb", and both
			// give "NO-NO".
			if (_isoToTradosCodeMap.ContainsKey(code))
			{
				code = _isoToTradosCodeMap[code];
			}

			return code;
		}


		/// <summary>
		/// Returns the English name of the first _TradosLanguages row with this code, ignoring
		/// case; for example, "SH-YU" gives "Serbian (Cyrillic)". Codes that are not in the table,
		/// including culture names that appear only in _tradosCultureTable such as "hr-BA", give
		/// null.
		/// </summary>
		public static string TradosCodeToEnglishName(string code)
		{
			if (code == null)
			{
				return null;
			}

			Init();

			if (_tradosCodeToEnglishNameMap.ContainsKey(code))
			{
				return _tradosCodeToEnglishNameMap[code];
			}

			return null;
		}


		/// <summary>
		/// Tries three maps in a fixed order and returns the first hit: English names from
		/// _TradosLanguages, then .NET DisplayName, then .NET NativeName. An English table name
		/// therefore always wins over a .NET name spelled the same way. Every map ignores case, so
		/// "bosnian" gives "SH-B2", and a name found in none of them gives null.
		/// </summary>
		public static string NameToTradosCode(string name)
		{
			if (name == null)
			{
				return null;
			}

			Init();

			if (_englishNameToTradosCodeMap.ContainsKey(name))
			{
				return _englishNameToTradosCodeMap[name];
			}

			// DisplayName entries exist only for rows whose culture was found on this machine, so
			// this step's result can differ between systems with different culture data.
			if (_localNameToTradosCodeMap.ContainsKey(name))
			{
				return _localNameToTradosCodeMap[name];
			}

			if (_nativeNameToTradosCodeMap.ContainsKey(name))
			{
				return _nativeNameToTradosCodeMap[name];
			}

			return null;
		}

		/// <summary>
		/// Chains IsoToTradosCode and TradosCodeToEnglishName; for example, "nb" becomes "NO-NO"
		/// and then "Norwegian Bokmål (Norway)". A null input gives null. A culture name with no
		/// table entry is passed through unchanged and then gives null unless it is itself a code
		/// in _TradosLanguages.
		/// </summary>
		public static string IsoToEnglishName(string code)
		{
			Init();

			return TradosCodeToEnglishName(IsoToTradosCode(code));
		}


		/// <summary>
		/// Builds every lookup once. The early return on a non-null _allLanguages is the only
		/// guard, so the first call from any member fills the maps and later calls reuse them.
		/// </summary>
		private static void Init()
		{
			if (_allLanguages != null)
			{
				return;
			}

			// Every map compares keys with OrdinalIgnoreCase, and that is what makes the public
			// lookups case-insensitive.
			_englishNameToTradosCodeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_localNameToTradosCodeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_nativeNameToTradosCodeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_tradosCodeToEnglishNameMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			// _allLanguages is assigned here, before the loop fills it, so from this point on the
			// guard at the top of Init treats the build as done.
			_allLanguages = new List<GlossaryLanguage>();
			_tradosCodeToIsoMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			_isoToTradosCodeMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			// The culture table is loaded first because the loop over _TradosLanguages below reads
			// _tradosCodeToIsoMap to turn Trados codes into .NET culture names.
			for (int i = 0; i < _tradosCultureTable.GetLength(0); i++)
			{
				_tradosCodeToIsoMap.Add(_tradosCultureTable[i, 0], _tradosCultureTable[i, 1]);
				// Several Trados codes can share one culture name ("AZ-CY" and "AZ-LT" both give
				// "az"), so only the first of them becomes the reverse mapping.
				if (!_isoToTradosCodeMap.ContainsKey(_tradosCultureTable[i, 1]))
				{
					_isoToTradosCodeMap.Add(_tradosCultureTable[i, 1], _tradosCultureTable[i, 0]);
				}
			}

			// Fetched once and scanned for every row. AllCultures includes neutral and specific
			// cultures, so both "de" and "de-DE" can match; which names exist depends on the
			// culture data of the running system.
			CultureInfo[] allCultures = CultureInfo.GetCultures(CultureTypes.AllCultures);

			for (int i = 0; i < _TradosLanguages.GetLength(0); i++)
			{
				// Holds the name used for the CultureInfo search. The original Trados code in
				// _TradosLanguages[i, 1] is what every map stores as its result.
				string isoCode = _TradosLanguages[i, 1];

				// Translates a Trados-specific code before the search, for example "SH-B1" to
				// "hr-BA". A code with no entry, such as "AMH-ET", is searched as it is.
				if (_tradosCodeToIsoMap.ContainsKey(isoCode))
				{
					isoCode = _tradosCodeToIsoMap[isoCode];
				}

				// Matches CultureInfo.Name ignoring case. When no culture has that name, the row
				// still gets its English-name entries and its GlossaryLanguage but no DisplayName
				// or NativeName entry.
				IEnumerable<CultureInfo> cultures = allCultures.Where(c => c.Name.Equals(isoCode, StringComparison.OrdinalIgnoreCase));

				// Count and ElementAt each run the Where query again, and only the first matching
				// culture is used.
				if (cultures.Count() > 0)
				{
					CultureInfo culture = cultures.ElementAt(0);

					// DisplayName is given in the current UI language of .NET. Several rows can
					// share one culture: "Azerbaijani (Cyrillic)", "Azerbaijani (Latin)" and
					// "Azerbaijani" all search for "az", and the first of them, "AZ-CY", keeps the
					// name.
					if (!_localNameToTradosCodeMap.ContainsKey(culture.DisplayName))
					{
						_localNameToTradosCodeMap.Add(culture.DisplayName, _TradosLanguages[i, 1]);
					}

					// Applies the same first-row-wins rule to the culture's name in its own
					// language.
					if (!_nativeNameToTradosCodeMap.ContainsKey(culture.NativeName))
					{
						_nativeNameToTradosCodeMap.Add(culture.NativeName, _TradosLanguages[i, 1]);
					}
				}

				// For duplicate English names the first code is kept; for example, "Central
				// Kurdish" appears for "ku" and for "ku-Arab", and resolves to "ku".
				if (!_englishNameToTradosCodeMap.ContainsKey(_TradosLanguages[i, 0]))
				{
					_englishNameToTradosCodeMap.Add(_TradosLanguages[i, 0], _TradosLanguages[i, 1]);
				}

				// For duplicate codes the first English name is kept; for example, "SH-B2" belongs
				// to two Bosnian rows and maps to "Bosnian (Latin, Bosnia and Herzegovina)".
				if (!_tradosCodeToEnglishNameMap.ContainsKey(_TradosLanguages[i, 1]))
				{
					_tradosCodeToEnglishNameMap.Add(_TradosLanguages[i, 1], _TradosLanguages[i, 0]);
				}
				// Every row is added, including repeats of a code, so IsValidTradosCode sees every
				// code in the table.
				_allLanguages.Add(new GlossaryLanguage(_TradosLanguages[i, 1], _TradosLanguages[i, 0]));
			}
		}

	}
}
