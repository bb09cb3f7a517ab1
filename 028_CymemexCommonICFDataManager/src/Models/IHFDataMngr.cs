/*
 * Loads IHF descriptions from XML and parses the "n" or "n-m" position ranges used by
 * FileNameChars. Failures are logged and reported as null, false or 0 rather than thrown, except
 * for an overflow in Int32.Parse inside GetRange.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Text.RegularExpressions;

namespace Cymemex.Common.ICFDataManager.Models
{
    public static class IHFDataMngr
    {
        /// <summary>
        /// Returns null when the file can't be read or deserialized, after logging the file name.
        /// </summary>
        public static IHFData LoadFile(string ihfFileName)
        {
            XmlSerializer dserializer = new XmlSerializer(typeof(IHFData));
            object res = null;

            try
            {
                XDocument myXdocument = XDocument.Load(ihfFileName);
                System.Xml.XmlReader reader = myXdocument.CreateReader();
                res = dserializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                CentralError.CentralConsoleAndErrorManager.AddError(CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR, CentralError.CentralConsoleAndErrorManager.ErrorDetails.FILE_ERROR,
                    ex.Message + " File: <" + ihfFileName + ">");
                return null;
            }

            return res as IHFData;
        }


        public static void SaveFile(IHFData data, string ihfFileName)
        {

        }


        /// <summary>
        /// Only digits and '-' pass. "7" gives min=max=7, and "3-5" gives 3 and 5. "-5", "3-" and
        /// "5-3" return false, the last one after min and max have already been written. "1-2-3" is
        /// logged and returns false. A digit run too long for int throws from Int32.Parse.
        /// </summary>
        public static bool GetRange(string val, ref int min, ref int max)
        {
            string[] tmparray;
            Regex r = new Regex("^[0-9-]+$");

            if (!r.IsMatch(val))
                return false;

            tmparray = val.Split('-');

            switch (tmparray.Length)
            {
                case 1:
                    max = min = Int32.Parse(tmparray[0]);
                    break;
                case 2:
                    if (tmparray[0].Length == 0 || tmparray[1].Length == 0)
                        return false;
                    min = Int32.Parse(tmparray[0]);
                    max = Int32.Parse(tmparray[1]);

                    if (max < min)
                        return false;
                    break;
                default:
                    CentralError.CentralConsoleAndErrorManager.AddErrorDeveloper(CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR, CentralError.CentralConsoleAndErrorManager.ErrorDetails.LOG_ERROR,
                        "TestRange: wrong values at <" + val + ">");
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Width of a range: "3-5" gives 5-(3-1)=3, and an invalid range gives 0.
        /// </summary>
        public static int GetLenght(string val)
        {
            int mymin = 0;
            int mymax = 0;
            if (!GetRange(val, ref mymin, ref mymax))
                return 0;
            return mymax - (mymin - 1);
        }
    }
}
