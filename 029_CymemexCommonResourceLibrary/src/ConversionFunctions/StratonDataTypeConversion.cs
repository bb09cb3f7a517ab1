/*
 * Maps a loose data type name to a Straton type name: the input is trimmed and upper-cased,
 * recognized names pass through unchanged, aliases are translated, and any other name yields an
 * empty string.
 */
using System;

namespace Cymemex.Common.ResourceLibrary.ConversionFunctions
{
    public static class StratonDataTypeConversion
    {
        public static string ConvertDataTypeToStratonDataType(string dataType)
        {
            string sDataType = "";
            // Normalizing first makes " bool " match BOOL; a null argument throws here before any
            // case is tested.
            switch (dataType.ToUpper().Trim())
            {
                case "BOOL":
                case "DINT":
                case "INT":
                case "SINT":
                case "LINT":
                case "USINT":
                case "UINT":
                case "UDINT":
                case "ULINT":
                case "REAL":
                case "LREAL":
                case "STRING":
                    sDataType = dataType.ToUpper().Trim();
                    break;
                // Aliases: "integer" becomes DINT, and "Float32" or "float" becomes REAL.
                case "INTEGER":
                    sDataType = "DINT";
                    break;
                case "FLOAT":
                case "FLOAT32":
                    sDataType = "REAL";
                    break;
            }

            return sDataType;
        }
    }
}
