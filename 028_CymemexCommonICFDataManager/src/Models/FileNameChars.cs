/*
 * Rewrites one range of characters in a file name, using a model text and rules loaded from XML.
 * GenerateFilenameFromModel parses the target range once and takes a starting text from
 * GetNewValue. It then runs over that text each ReplaceFileNameChars rule that matches the
 * file-name index, and splices the result into the name. The Condition, IfCase and CharPos classes
 * only carry the data those rules test.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;

namespace Cymemex.Common.ICFDataManager.Models
{

    /// <summary>
    /// Positions in pos and in "$Model[...]" values are 1-based and inclusive, written as "n" or
    /// "n-m".
    /// </summary>
    [Serializable]
    public class FileNameChars
    {

        [XmlAttribute("pos")]
        public string pos { get; set; }


        [XmlElement("Value")]
        public string value { get; set; }

        [XmlElement("Replace")]
        public List<ReplaceFileNameChars> replaceFilenameDesc  { get; set; }

        #region Constructor
        /// <summary>
        /// replaceFilenameDesc is left null here; if it is still null when
        /// GenerateFilenameFromModel runs, that method's loop throws into its own catch.
        /// </summary>
        public FileNameChars()
        {
            pos = "";
            value = "";
        }
        #endregion

        #region Private variables
        /// <summary>
        /// Target range parsed from pos and kept across calls; -1 means not yet parsed, so a failed
        /// parse is tried again on the next call.
        /// </summary>
        [XmlIgnore]
        int minPos = -1;
        [XmlIgnore]
        int maxPos = -1;
        [XmlIgnore]
        int minPosOrg = -1;
        [XmlIgnore]
        int maxPosOrg = -1;
        [XmlIgnore]
        string tmpval = "";
        #endregion

        #region Public methods

        /// <summary>
        /// Filename is assigned only after all rules have run, so an exception, reported through
        /// ThrowErrorDeveloper, leaves it as it was. Rules run in list order on the same tmpval,
        /// each one seeing the previous result.
        /// </summary>
        public void GenerateFilenameFromModel(string modeltxt, ref string Filename, int nfileName)
        {
            try
            {
                int numWord = 0;
                // generate val
                if (minPos < 0)
                    IHFDataMngr.GetRange(pos, ref minPos, ref maxPos);
                tmpval = GetNewValue(modeltxt);

                // condition
                for (int i = 0; i < replaceFilenameDesc.Count; i++)
                {
                    // A numFileName of 0 is turned into the current index, so such a rule applies
                    // to every file name.
                    if (replaceFilenameDesc[i].numFileName == 0)
                        numWord = (short)nfileName;
                    else
                        numWord = replaceFilenameDesc[i].numFileName;
                    // A conditional rule overwrites tmpval as a whole with a condition's newVal,
                    // and the last passing condition wins. A plain rule requires orgVal, newVal
                    // and tmpval to share one length, so Replace only changes tmpval when tmpval
                    // equals orgVal: tmpval "01", org "01", new "1A" gives "1A", and any other
                    // tmpval stays as it is.
                    if (numWord == nfileName)  
                    {
                        if (replaceFilenameDesc[i].underCondition)
                        {
                            // Check Conditions
                            for (int j = 0; j < replaceFilenameDesc[i].Conditions.Count; j++)
                            {
                                // A condition whose newVal is null or not exactly as wide as the
                                // target range is logged and skipped, and tmpval keeps its value.
                                if (replaceFilenameDesc[i].Conditions[j].newVal == null)
                                    CentralError.CentralConsoleAndErrorManager.AddErrorDeveloper(CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR, CentralError.CentralConsoleAndErrorManager.ErrorDetails.LOG_ERROR,
                                        "GenerateFilenameFromModel: newVal cannot be null");
                                else if ((maxPos - minPos + 1) != replaceFilenameDesc[i].Conditions[j].newVal.Length)
                                    CentralError.CentralConsoleAndErrorManager.AddErrorDeveloper(CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR, CentralError.CentralConsoleAndErrorManager.ErrorDetails.LOG_ERROR,
                                        "GenerateFilenameFromModel: newVal must have the same size as the number of chars to replace");
                                else
                                {
                                    if (replaceFilenameDesc[i].Conditions[j].IfCases == null)
                                        tmpval = replaceFilenameDesc[i].Conditions[j].newVal;
                                    else
                                    {
                                        // The same check of the whole IfCases list is repeated
                                        // once per entry, so the outcome is the same as a single
                                        // call.
                                        for (int con = 0; con < replaceFilenameDesc[i].Conditions[j].IfCases.Count; con++)
                                        {
                                            if (CheckIfConditionsAreFulFilled(replaceFilenameDesc[i].Conditions[j].IfCases, modeltxt))
                                            {
                                                tmpval = replaceFilenameDesc[i].Conditions[j].newVal;

                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // check size
                            if (string.IsNullOrEmpty(replaceFilenameDesc[i].orgVal) || string.IsNullOrEmpty(replaceFilenameDesc[i].newVal))
                                CentralError.CentralConsoleAndErrorManager.AddErrorDeveloper(CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR, CentralError.CentralConsoleAndErrorManager.ErrorDetails.LOG_ERROR,
                                    "GenerateFilenameFromModel: orgVal and newVal cannot be null");
                            else if ((replaceFilenameDesc[i].orgVal.Length != replaceFilenameDesc[i].newVal.Length) || (replaceFilenameDesc[i].newVal.Length != tmpval.Length))
                                CentralError.CentralConsoleAndErrorManager.AddErrorDeveloper(CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR, CentralError.CentralConsoleAndErrorManager.ErrorDetails.LOG_ERROR,
                                    "GenerateFilenameFromModel: orgVal, newVal and value must have the same size");
                            else
                                tmpval = tmpval.Replace(replaceFilenameDesc[i].orgVal, replaceFilenameDesc[i].newVal);
                        }
                    }
                }                    
                    

                // replace value in original file
                StringBuilder mysb = new StringBuilder(Filename);
                // minPos > 0 rules out an unparsed range and one that GetRange rejected after
                // writing max below min. With pos "3-5", Filename "ABCDEFG" and tmpval "xyz",
                // three chars are removed from index 2 and "xyz" is inserted, giving "ABxyzFG". A
                // tmpval of a different length makes the name grow or shrink.
                if (minPos > 0 && maxPos - minPos > -1)
                {
                    mysb.Remove(minPos - 1, maxPos - minPos + 1);
                    mysb.Insert(minPos - 1, tmpval);
                }
                Filename = mysb.ToString();

            }
            catch (Exception ec)
            {
                CentralError.CentralConsoleAndErrorManager.ThrowErrorDeveloper("Invalid ihf File Information to extract the FileName has some errors" + ResourceLibrary.Constants.NewLineLineFeedString + ec.Message);

            }

        }



        #endregion


        #region Private Auxiliary Methods

        /// <summary>
        /// A value starting with "$Model[" names a range between its first "[" and first "]", and
        /// that slice of the model text is returned with no width check: "$Model[4-6]" on
        /// "ABCDEFGH" gives "DEF". Any other value is returned only when it is exactly as wide as
        /// the target range; otherwise the error is logged and "" is returned.
        /// </summary>
        string GetNewValue(string model2test)
        {
            //In the case that it starts with $Model[ replace with model position value
            if (value.IndexOf("$Model[") == 0)
            {
                int init = 1 + value.IndexOf("[");
                int end = value.IndexOf("]");
                IHFDataMngr.GetRange(value.Substring(init, end - init), ref minPosOrg, ref maxPosOrg);
                // If GetRange rejects the text, the earlier or -1 bounds are used, and a bad slice
                // throws into the caller's catch.
                return model2test.Substring(minPosOrg - 1, (maxPosOrg - minPosOrg + 1));
            }
            else
            {
                //new string must be correct size, otherwise give error and return empty string
                if (value.Length != maxPos - minPos + 1)
                {
                    CentralError.CentralConsoleAndErrorManager.AddErrorDeveloper(CentralError.CentralConsoleAndErrorManager.ErrorType.ERROR, CentralError.CentralConsoleAndErrorManager.ErrorDetails.LOG_ERROR,
                        "GetNewValue: error in size");
                    return "";
                }
                else
                    return value;
            }

        }

        /// <summary>
        /// res is reset for every IfCase, so only the last one decides the result. "AND" starts
        /// true and needs every CharPos to match. Any other type starts false and only "OR" can
        /// make it true. An empty list gives false.
        /// </summary>
        bool CheckIfConditionsAreFulFilled(List<IfCase> ifCases, string modeltxt)
        {
            string type = "AND";
            bool isConditionOK = false;
            bool res = false;

            for (int z = 0; z < ifCases.Count; z++)
            {
                type = ifCases[z].type;
                if (type == "AND")
                    res = true;
                else
                    res = false;
                for (int c = 0; c < ifCases[z].chars.Count; c++)
                {
                    // pos "2" reads modeltxt[1]; a position past the end throws into
                    // GenerateFilenameFromModel's catch.
                    char modelchar = modeltxt[Convert.ToInt16(ifCases[z].chars[c].pos) - 1];
                    // values is split on commas and compared with the single character, so "A,B"
                    // matches 'A' or 'B'.
                    isConditionOK = ifCases[z].chars[c].values.Split(',').Contains(modelchar.ToString());

                    switch (type)
                    {
                        case "AND":
                            res &= isConditionOK;
                            break;
                        case "OR":
                            res |= isConditionOK;
                            break;
                    }

                }
            }

            return res;
        }
        #endregion

    }

#region OtherClasses Needed
    /// <summary>
    /// One Replace rule: either a plain orgVal-to-newVal swap or, when underCondition is set, a
    /// list of conditions; a numFileName of 0 applies it to every file-name index.
    /// </summary>
    [Serializable]
    public class ReplaceFileNameChars
    {
        [XmlAttribute("org")]
        public string orgVal { get; set; }

        [XmlAttribute("new")]
        public string newVal { get; set; }

        [XmlAttribute("underCondition")]
        public bool underCondition { get; set; }

        [XmlAttribute("numFileName")]
        public short numFileName { get; set; }

        [XmlElement("Condition")]
        public List<Condition> Conditions { get; set; }


    }


    /// <summary>
    /// newVal is read from the "newChar" attribute and must be as wide as the target range.
    /// </summary>
    [Serializable]
    public class Condition
    {
        [XmlAttribute("org")]
        public string orgVal { get; set; }

        [XmlAttribute("newChar")]
        public string newVal { get; set; }

        [XmlAttribute("numFileName")]
        public short numFileName { get; set; }

        [XmlElement("If")]
        public List<IfCase> IfCases { get; set; }

    }

    [Serializable]
    public class IfCase
    {
        [XmlAttribute("type")]
        public string type { get; set; }

        [XmlElement("CharPos")]
        public List<CharPos> chars { get; set; }
    }

    [Serializable]
    public class CharPos
    {
        [XmlAttribute("pos")]
        public string pos { get; set; }
        [XmlAttribute("values")]
        public string values { get; set; }
    }

#endregion

}
