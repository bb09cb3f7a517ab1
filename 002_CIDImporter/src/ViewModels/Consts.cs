/*
 * Holds fixed lookup data for the importer as const and static readonly members of a struct that
 * has no instance state. The data falls into four kinds: groups of common data class (CDC) names,
 * per-CDC lists of attribute paths that are valid or preselected, default value selections, and
 * enumeration tables that pair an ordinal string with a text value. Attribute paths use dots for
 * nested parts, as in "cVal.mag.f".
 */
using System.Collections.Generic;

namespace CIDImporter.ViewModels
{
	public struct Consts
	{
		public const string CILONode = "CILO";

		/// <summary>
		/// The name "d" is kept as a constant under the name DescriptionAttribute.
		/// </summary>
		public const string DescriptionAttribute = "d";

		public const string Origin = "origin";

		/// <summary>
		/// CustomOrCatEnumType below supplies the values for the enum type named here.
		/// </summary>
		public const string OrCatEnumType = "orCategory";

		public const string MultipliersEnumType = "multiplier";

		public const string UnitsEnumType = "SIUnit";

		/// <summary>
		/// The order is "True", then "False".
		/// </summary>
		public static readonly string[] BoolValues = new string[2] { "True", "False" };

		public const string DAstVal = "stVal";

		/// <summary>
		/// These CDC groups overlap: BSC is in both CDCMapToMEA and CDCMapToISE, and APC is in both
		/// CDCMapToMEA and CDCMapToISM, so one CDC can match more than one group.
		/// </summary>
		public static readonly string[] CDCMapToCON = new string[3] { "BCR", "INS", "INC" };

		public static readonly string[] CDCMapToMEA = new string[5] { "MV", "CMV", "BSC", "ISC", "APC" };

		public static readonly string[] CDCMapToISE = new string[3] { "SPC", "DPC", "BSC" };

		public static readonly string[] CDCMapToISM = new string[1] { "APC" };

		/// <summary>
		/// These two entries equal the Quality and Timestamp constants declared further down.
		/// </summary>
		public static readonly string[] NonConfigurableTypes = new string[2] { "Quality", "Timestamp" };

		public static readonly string[] InvalidTypesForMEA = new string[1] { "Timestamp" };

		public static readonly string[] StructDAbTypes = new string[1] { "Struct" };

		/// <summary>
		/// EnumDAbTypes is BasicEnumTypes plus the generic "Enum". Each of the three basic types
		/// has its own value table at the end of this struct.
		/// </summary>
		public static readonly string[] EnumDAbTypes = new string[4] { "Enum", "Dbpos", "Check", "Tcmd" };

		public static readonly string[] BasicEnumTypes = new string[3] { "Dbpos", "Check", "Tcmd" };

		/// <summary>
		/// Only the ST and MX functional constraints are listed.
		/// </summary>
		public static readonly tFCEnum[] ValidFCDAsFC = new tFCEnum[2]
		{
			tFCEnum.ST,
			tFCEnum.MX
		};

		/// <summary>
		/// The keys cover only some CDCs. SPS, for example, has no entry, so the indexer throws
		/// KeyNotFoundException for it; TryGetValue or ContainsKey avoids this. DEL and WYE have
		/// entries but are in none of the CDCMapTo groups.
		/// </summary>
		public static readonly Dictionary<string, string[]> ValidDAs = new Dictionary<string, string[]>
		{
			{
				"BCR",
				new string[4] { "actVal", "frVal", "q", "t" }
			},
			{
				"INS",
				new string[3] { "stVal", "q", "t" }
			},
			{
				"INC",
				new string[3] { "stVal", "q", "t" }
			},
			{
				"MV",
				new string[3] { "mag.f", "instMag.f", "q" }
			},
			{
				"CMV",
				new string[6] { "ang.f", "cVal.ang.f", "cVal.mag.f", "instCVal.ang.f", "instCVal.mag.f", "q" }
			},
			{
				"DEL",
				new string[6] { "ang.f", "cVal.ang.f", "cVal.mag.f", "instCVal.ang.f", "instCVal.mag.f", "q" }
			},
			{
				"WYE",
				new string[6] { "ang.f", "cVal.ang.f", "cVal.mag.f", "instCVal.ang.f", "instCVal.mag.f", "q" }
			},
			{
				"BSC",
				new string[2] { "valWTr.posVal", "q" }
			},
			{
				"ISC",
				new string[2] { "valWTr.posVal", "q" }
			},
			{
				"APC",
				new string[2] { "mxVal.f", "q" }
			}
		};

		public const string Quality = "Quality";

		public const string Timestamp = "Timestamp";

		/// <summary>
		/// The defaults are often a subset of ValidDAs. BCR drops "frVal" (actVal, q, t), and MV
		/// keeps only "mag.f" and "q". Some keys, such as SPS, ING and SPC, appear here but not in
		/// ValidDAs. SPC and DPC also preselect opOpnOr and opClsOr, which no ValidDAs list
		/// contains.
		/// </summary>
		public static readonly Dictionary<string, string[]> SelectedDAsByDefault = new Dictionary<string, string[]>
		{
			{
				"INS",
				new string[3] { "stVal", "q", "t" }
			},
			{
				"INC",
				new string[3] { "stVal", "q", "t" }
			},
			{
				"ING",
				new string[1] { "setVal" }
			},
			{
				"SPG",
				new string[1] { "setVal" }
			},
			{
				"SPS",
				new string[3] { "stVal", "q", "t" }
			},
			{
				"DPS",
				new string[3] { "stVal", "q", "t" }
			},
			{
				"ACT",
				new string[3] { "general", "q", "t" }
			},
			{
				"ACD",
				new string[3] { "general", "q", "t" }
			},
			{
				"BCR",
				new string[3] { "actVal", "q", "t" }
			},
			{
				"MV",
				new string[2] { "mag.f", "q" }
			},
			{
				"CMV",
				new string[2] { "cVal.mag.f", "q" }
			},
			{
				"DEL",
				new string[2] { "cVal.mag.f", "q" }
			},
			{
				"WYE",
				new string[2] { "cVal.mag.f", "q" }
			},
			{
				"SPC",
				new string[5] { "stVal", "q", "t", "opOpnOr", "opClsOr" }
			},
			{
				"DPC",
				new string[5] { "stVal", "q", "t", "opOpnOr", "opClsOr" }
			},
			{
				"BSC",
				new string[2] { "valWTr.posVal", "q" }
			},
			{
				"ISC",
				new string[2] { "valWTr.posVal", "q" }
			},
			{
				"APC",
				new string[2] { "mxVal.f", "q" }
			}
		};

		/// <summary>
		/// The lookup goes from CDC to attribute name to a set of value texts. SPC and DPC give the
		/// same three texts for both opOpnOr and opClsOr.
		/// </summary>
		public static readonly Dictionary<string, Dictionary<string, string[]>> SelectedValuesByDefault = new Dictionary<string, Dictionary<string, string[]>>
		{
			{
				"SPC",
				new Dictionary<string, string[]>
				{
					{
						"opOpnOr",
						new string[3] { "in progress", "successful", "unsuccessful" }
					},
					{
						"opClsOr",
						new string[3] { "in progress", "successful", "unsuccessful" }
					}
				}
			},
			{
				"DPC",
				new Dictionary<string, string[]>
				{
					{
						"opOpnOr",
						new string[3] { "in progress", "successful", "unsuccessful" }
					},
					{
						"opClsOr",
						new string[3] { "in progress", "successful", "unsuccessful" }
					}
				}
			}
		};

		/// <summary>
		/// The lookup goes from CDC to value text to a set of integers. Only "in progress" has an
		/// entry, holding 1 through 5.
		/// </summary>
		public static readonly Dictionary<string, Dictionary<string, int[]>> OrCatSelectedValues = new Dictionary<string, Dictionary<string, int[]>>
		{
			{
				"SPC",
				new Dictionary<string, int[]>
				{
					{
						"in progress",
						new int[5] { 1, 2, 3, 4, 5 }
					}
				}
			},
			{
				"DPC",
				new Dictionary<string, int[]>
				{
					{
						"in progress",
						new int[5] { 1, 2, 3, 4, 5 }
					}
				}
			}
		};

		/// <summary>
		/// Nine entries with ord "0" to "8", stored as strings, in ascending order, so the array
		/// index equals the numeric ord; for example, index 3 is "remote".
		/// </summary>
		public static readonly tEnumVal[] CustomOrCatEnumType = new tEnumVal[9]
		{
			new tEnumVal
			{
				ord = "0",
				Value = "not-supported"
			},
			new tEnumVal
			{
				ord = "1",
				Value = "bay-control"
			},
			new tEnumVal
			{
				ord = "2",
				Value = "station"
			},
			new tEnumVal
			{
				ord = "3",
				Value = "remote"
			},
			new tEnumVal
			{
				ord = "4",
				Value = "auto-bay"
			},
			new tEnumVal
			{
				ord = "5",
				Value = "auto-station"
			},
			new tEnumVal
			{
				ord = "6",
				Value = "auto-remote"
			},
			new tEnumVal
			{
				ord = "7",
				Value = "maintenance"
			},
			new tEnumVal
			{
				ord = "8",
				Value = "process"
			}
		};

		/// <summary>
		/// Four entries with ord "0" to "3" in index order; for example, index 2 holds "on".
		/// </summary>
		public static readonly tEnumVal[] DbposEnumType = new tEnumVal[4]
		{
			new tEnumVal
			{
				ord = "0",
				Value = "intermediate"
			},
			new tEnumVal
			{
				ord = "1",
				Value = "off"
			},
			new tEnumVal
			{
				ord = "2",
				Value = "on"
			},
			new tEnumVal
			{
				ord = "3",
				Value = "bad"
			}
		};

		/// <summary>
		/// Uses the same layout as DbposEnumType, with ord equal to the index; "both" is ord "3".
		/// </summary>
		public static readonly tEnumVal[] CheckEnumType = new tEnumVal[4]
		{
			new tEnumVal
			{
				ord = "0",
				Value = "no-check"
			},
			new tEnumVal
			{
				ord = "1",
				Value = "synchrocheck"
			},
			new tEnumVal
			{
				ord = "2",
				Value = "interlocking-check"
			},
			new tEnumVal
			{
				ord = "3",
				Value = "both"
			}
		};

		/// <summary>
		/// Uses the same layout again: ord "0" to "3" match the indexes, and "higher" is ord "2".
		/// </summary>
		public static readonly tEnumVal[] TcmdEnumType = new tEnumVal[4]
		{
			new tEnumVal
			{
				ord = "0",
				Value = "stop"
			},
			new tEnumVal
			{
				ord = "1",
				Value = "lower"
			},
			new tEnumVal
			{
				ord = "2",
				Value = "higher"
			},
			new tEnumVal
			{
				ord = "3",
				Value = "reserved"
			}
		};
	}
}
