using System;
using System.Collections;

using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.ModelsCID;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;

using Cymemex.Common.CentralError;

using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using System.Net;

namespace LogicBuildSpace
{
    public partial class LogicBuild
    {

        #region Funciones HMI


        private string HazGetBinFileSize()
        {
            return (Convert.ToString(Cymemex.Common.ResourceLibrary.FileParsers.fileBin.GetSize()));
        }
        #endregion


        #region Funciones HMI

        /// <summary>
        /// Converts an IP string to its integer equivalent
        /// </summary>
        /// <param name="s">Input string</param>
        /// <returns> Return integer number as string type. Return "0" if IP is wrong. </returns>
        private string HazConvertFromIPToUInt32(string s)
        {
            s = EntreParent(s);

            IPAddress ipAddr;
            if (IPAddress.TryParse(ObtValor(s, 0, false), out ipAddr))
            {
                uint valToReturn;
                valToReturn = ((uint)(ipAddr.GetAddressBytes()[0]) << 24) |
                    ((uint)(ipAddr.GetAddressBytes()[1]) << 16) |
                    ((uint)(ipAddr.GetAddressBytes()[2]) << 8) |
                    ipAddr.GetAddressBytes()[3];

                return valToReturn.ToString();
            }
            else
            {
                return "0";
            }
        }


        /// <summary>
        /// Converts an UInt32 type to its IP string equivalent
        /// </summary>
        /// <param name="s">Input string</param>
        /// <returns> Return string with the IP. Return "0.0.0.0" if integer is wrong. </returns>
        private string HazConvertFromUInt32ToIpString(string s)
        {
            s = EntreParent(s);

            UInt32 source = 0;
            if (UInt32.TryParse(ObtValor(s, 0, false), out source))
            {
                string outIP;
                outIP = (source >> 24) + "." + ((source >> 16) & 0xff) + "." + ((source >> 8) & 0xff) + "." + (source & 0xff);

                return outIP;
            }
            else
            {
                return "0.0.0.0";
            }
        }

        /// <summary>
        /// Obtains the value of the CDC string name in logic building.
        /// MV --> 11
        /// SPS --> 1
        /// DPS --> 2
        /// INS --> 3
        /// CMV --> 12
        /// ACT --> 5
        /// Examples:
		///		local:HazGetValueOfCDC("SPS")
        /// </summary>
        /// <param name="cdcName">CDC strig name </param>
        /// <returns> Returns CDC value </returns>
        private string HazGetValueOfCDC(string cdcName)
        {
            // Documentation: Diagnosis_HMI_Operation.docx


            Dictionary<string, ushort> cdcDefines = new Dictionary<string, ushort>
            {
                /* CDCs Status */
                {"SPS",     1 },
                {"DPS",     2 },
                {"INS",     3 },
                {"ENS",     4 },
                {"ACT",     5 },
                {"ACD",     6 },
                {"SEC",     7 },
                {"BCR",     8 },
                {"HST",     9 },
                {"VSS",    10 },
                {"MV" ,    11 },
                {"CMV",    12 },
                {"SAV",    13 },
                {"WYE",    14 },
                {"DEL",    15 },
                {"SEQ",    16 },

                {"HMV",    17 },
                {"HWYE",   18 },
                {"HDEL",   19 },

                {"SPC",    20 },
                {"DPC",    21 },
                {"INC",    22 },
                {"ENC",    23 },
                {"BSC",    24 },
                {"ISC",    25 },
                {"APC",    26 },
                {"BAC",    27 },

                /* CDCs Controls/settings */
                {"SPG",    28 },
                {"ING",    29 },
                {"ENG",    30 },
                {"ORG",    31 },
                {"TSG",    32 },
                {"CUG",    33 },
                {"VSG",    34 },
                {"ASG",    35 },
                {"CURVE",  36 },
                {"CSG",    37 },

                /* CDCs Description */
                {"DPL",    38 },
                {"LPL",    39 },
                {"CSD",    40 },

                /* Single point behaviour */
                {"Beh_CDC",  41 }
            };

            cdcName = EntreParent(cdcName);
            cdcName = cdcName.Trim();

            // Is the entered CDC selected
            if (!cdcDefines.Keys.Contains(cdcName))
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazGetValueOfCDC: Invalid cdc name(" + cdcName + ")");
                UltimaOperFuncOK = false;
                return (string.Empty);
            }

            return (cdcDefines[cdcName].ToString());
        }


        /// <summary>
        /// Checksum calculation for OT Checksum confirmation system.
        /// hazChecksumCalculateAndSave("myAttribute,true")
        /// </summary>
        /// <param name="s">String with structure [AttribName,InsertSettingGroupAndChildren] where InsertSettingGroupAndChildren receives "true" or "false".
        /// In case InsertSettingGroupAndChildren receives "true", indicates that the SettingGroup type Attribute and all its descendants, will be inserted
        /// in the checksum calculation and they will not be grayed out in the OT on the embedded</param>
        /// <returns> Return checksum (string) / String empty if error</returns>
        private string HazChecksumCalculateAndSave(string s)
        {
            string[] myparam;
            string myIICFElementString;

            DataUnit attCalculationOut = null;

            // Stays false unless the second parameter is exactly "true".
            bool settingGroupAndChildrenInsert = false; // This var only has effect when parameter has value "true"

            s = EntreParent(s);

            myparam = TextOperators.SplitCSV(s);

            // Checking if the Checksums group structure is present

            var myIICFElement1 = GetIICFElementFromString("#./Header/Info/Group[@id='0']/Group[@id='Checksums']#", IED_compilandose);
            // The model layout changed: newer headers nest the checksum list under a "Checksums"
            // group, older ones hang it directly under Group 0. Every path below picks its branch
            // from this same test.
            if (myIICFElement1 != null)
            {
                //a partir de v0.0.7
                myIICFElementString =
                    "#./Header/Info/Group[@id='0']/Group[@id='Checksums']/ComplexAttrib[@name='chkCmpAtt']/ListComplexAttrib[@name='chkListCmpAtt']#";
            }
            else
            {
                myIICFElementString =
                    "#./Header/Info/Group[@id='0']/ComplexAttrib[@name='chkCmpAtt']/ListComplexAttrib[@name='chkListCmpAtt']#";
            }

            // A missing or non-"true" second parameter leaves the flag false. The comparison is
            // exact, so "True" or " true" does not enable it.
            string AttribNom = myparam[0].Trim();

            if (myparam.Length > 1)
            {
                if (myparam[1] == "true") settingGroupAndChildrenInsert = true;
            }

            IICFElement insert = null;

            IICFElement myIICFElementOut = null;

            ushort calculatedCRC16 = 0;

            // Calculo Checksum CRC16.
            calculatedCRC16 = Checksum.OperacionCRC(FlujoBytesToChk);

            // Limpio flujo de bytes para siguiente paquete.
            FlujoBytesToChk.Clear();

            myIICFElementOut = GetIICFElementFromString(myIICFElementString, IED_compilandose);

            // A zero CRC means no bytes were collected since the last call, unless the flag forces
            // the attribute in. In that case an existing attribute with this name is removed
            // rather than stored as 0.
            if (calculatedCRC16 != 0 || settingGroupAndChildrenInsert)
            {
                if (myIICFElementOut == null)
                {
                    // Insert in order to use Checksum CRC16.


                    if (myIICFElement1 != null)
                    {
                        //a partir de v0.0.7
                        insert = AddNewObjectWithStereotype("#./Header/Info/Group[@id='0']/Group[@id='Checksums']#", "tchkCmpAtt");
                        (insert as DataUnit).ShowInWindow = "false";

                    }
                    else
                    {
                        insert = AddNewObjectWithStereotype("#./Header/Info/Group[@id='0']#", "tchkCmpAtt");
                    }

                    if (insert == null)
                    {
                        // The list nodes may be left half-built here. The error is reported
                        // against the current build line.
                        AñadeAListaAvisosDeveloper(
                            "ERROR - HazChecksumCalculateAndSave - Se intenta insertar un ComplexAttrib", ERROR,
                            CurrentBuildElement.Linea);
                        return "";
                    }
                    (insert as DataUnit).Desc = "trl:Control Checksum";

                    if (myIICFElement1 != null)
                    {
                        //a partir de v0.0.7
                        myIICFElementOut = AddNewObjectWithStereotype("#./Header/Info/Group[@id='0']/Group[@id='Checksums']/ComplexAttrib[@name='chkCmpAtt']#", "tchkListCmpAtt");
                    }
                    else
                    {
                        myIICFElementOut = AddNewObjectWithStereotype("#./Header/Info/Group[@id='0']/ComplexAttrib[@name='chkCmpAtt']#", "tchkListCmpAtt");
                    }

                    if (myIICFElementOut == null)
                    {
                        AñadeAListaAvisosDeveloper(
                            "ERROR - HazChecksumCalculateAndSave - Se intenta insertar un ComplexAttrib", ERROR,
                            CurrentBuildElement.Linea);
                        return "";
                    }
                    (myIICFElementOut as DataUnit).Desc = "trl:chkListCmpAtt";
                    AttribInfo infoDesc = new AttribInfo("desc", AttribNom);
                    AttribInfo infoName = new AttribInfo("name", AttribNom);
                    AttribInfo[] infoArray = { infoDesc, infoName };

                    attCalculationOut = DataOperators.AddDataUnit(myIICFElementOut as DataUnit, "tchkAtt", infoArray, null);
                    attCalculationOut.Desc = "trl:" + AttribNom;
                }
                else
                {
                    // Check if Checksum CRC16 Attrib already exists.
                    attCalculationOut = myIICFElementOut.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == AttribNom);
                }

                // Reached when the list node already existed but had no attribute with this name.
                // In that case it is appended here.
                if (attCalculationOut == null)
                {
                    // Insert Attrib with Checksum CRC16.
                    AttribInfo infoDesc = new AttribInfo("desc", AttribNom);
                    AttribInfo infoName = new AttribInfo("name", AttribNom);
                    AttribInfo[] infoArray = { infoDesc, infoName };
                    attCalculationOut = DataOperators.AddDataUnit(myIICFElementOut as DataUnit, "tchkAtt", infoArray, null);
                    attCalculationOut.Desc = "trl:" + AttribNom;
                }

                // Only an Attrib can hold the CRC value. Any other DataUnit type under that name
                // is reported as an error.
                if (attCalculationOut == null || attCalculationOut.GetType() != typeof(Attrib))
                {
                    AñadeAListaAvisosDeveloper(
                        "ERROR - LogicBuild - HazChecksumCalculateAndSave - Se intenta calcular checksum y guardar en su Attrib",
                        ERROR, CurrentBuildElement.Linea);
                    return "";
                }

                ((Attrib)attCalculationOut).Value = calculatedCRC16;
            }
            else if (myIICFElementOut != null)
            {
                // Remove Checksum CRC16.
                attCalculationOut = myIICFElementOut.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == AttribNom);

                if (attCalculationOut != null)
                {
                    DataOperators.RemoveDataUnit(attCalculationOut, true, false);
                }
            }

            return calculatedCRC16.ToString();
        }


        /// <summary>
        /// Gets the value to be chk.
        /// Examples:
		///		local:hazGetValueToChkAndWrite("AutoReclosing=[0]{activationState=active&hspcShortName=AR&hSupShortName=}.instCBOpen.general[0]{stVal=OPEN&t=rp:02~tUint32}&q=new")		
        /// </summary>
        /// <param name="s">Entry to be written in logic.</param>
        /// <returns> String value</returns>
        private string HazGetValueToChkAndWrite(string s)
        {
            string stringToWrite = string.Empty;

            try
            {
                // Eliminar paréntesis, por ejemplo HazWriteOneByte(<local:HazCalcOffset($0,64)>) --> HazWriteOneByte(local:HazCalcOffset($0,64))
                s = EntreParent(s);
                if (s.Length == 0)
                {
                    return "";
                }

                // Lower-casing here means values that differ only in case produce the same
                // checksum bytes.
                stringToWrite = s.ToLower();


                stringToWrite = stringToWrite ?? string.Empty;

                // Appends the lower-cased text to FlujoBytesToChk. This is what the next
                // HazChecksumCalculateAndSave call hashes, so call order in the logic decides
                // which values fall under which checksum.
                WriteInListFunctions.WriteUcharArray(FlujoBytesToChk, stringToWrite, SacarArrayEnCols, stringToWrite.Length);

                return (stringToWrite);
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("Build - HazGetValueToChkAndWrite - Exception : " + e.Message + "\r\n" + e.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }


        /// <summary>
        /// Checksum resume calculation from all the write in list operations for OT Checksum confirmation system.
        /// hazChecksumResumeCalculate()
        /// </summary>
        /// <param name="s">String empty</param>
        /// <returns> Return checksum (string) / String empty if error</returns>
        public string HazChecksumResumeCalculate(string s)
        {
            s = EntreParent(s);

            string myIICFElementString = string.Empty;

            try
            {
                DataUnit checksumsNode = null;
                DataUnit checksumsNodeParent = null;

                // Grab checksums pos
                //a partir verion 0.0.7
                myIICFElementString = "#./Header/Info/Group[@id='0']/Group[@id='Checksums']#";
                checksumsNodeParent = GetIICFElementFromString(myIICFElementString, IED_compilandose) as DataUnit;
                // Older layouts have no "Checksums" group, and the node is then looked up with the
                // path passed in the input text.
                if (checksumsNodeParent != null)
                {
                    //a partir verion 0.0.7
                    s =
                        "#./Header/Info/Group[@id='0']/Group[@id='Checksums']/ComplexAttrib[@name='chkCmpAtt']#";
                    checksumsNode = GetIICFElementFromString(s, IED_compilandose) as DataUnit;
                }
                else
                {
                    checksumsNode = GetIICFElementFromString(s, IED_compilandose) as DataUnit;
                }

                DataUnit CAResumeCmpAttNode = null;
                ComplexAttrib CAResumeOfSoE_FR = null;


                // No checksum node means there is nothing to summarise, so "0" is returned and
                // nothing is written to the model.
                if (checksumsNode == null)
                {
                    return "0";
                }

                // Busco atributos con valor para incluirlos en el CRC final.
                IEnumerable<Attrib> attrDataList = checksumsNode.GetAllChildrenDeep().OfType<Attrib>().Where(chl => chl.Name != "ResumeCmp" && chl._value != null);

                ushort CAResumeCmpChkSumCRC16 = 0;

                IEnumerator<Attrib> attrEnumerable = attrDataList.GetEnumerator();

                while (attrEnumerable.MoveNext())
                {
                    // The per-attribute CRCs are summed as ushort, so the total wraps modulo
                    // 65536. For example, 40000 + 30000 gives 4464. The result depends on which
                    // attributes are present, not on their order.
                    CAResumeCmpChkSumCRC16 += Checksum.OperacionCRC(attrEnumerable.Current.Value.ToString());
                }

                // Insert Attrib with Resume CRC16.
                CAResumeCmpAttNode = checksumsNode.getAllChildren.SingleOrDefault(chl => chl.Name.Trim() == "ResumeCmp"); ;

                if (CAResumeCmpAttNode == null)
                {
                    // Insert Attrib with Checksum CRC16.
                    AttribInfo infoDesc = new AttribInfo("desc", "ResumeCmp");
                    AttribInfo infoName = new AttribInfo("name", "ResumeCmp");
                    AttribInfo[] infoArray = { infoDesc, infoName };
                    CAResumeCmpAttNode = DataOperators.AddDataUnit(checksumsNode, "tchkAtt", infoArray, null);
                    CAResumeCmpAttNode.Desc = "trl:ResumeCmp";
                }

                Attrib resumeAttribNode = (Attrib)CAResumeCmpAttNode;
                resumeAttribNode.Value = CAResumeCmpChkSumCRC16;
                resumeAttribNode.Desc = "trl:ResumeCmp";

                // checksumsNodeParent is only set for the newer layout. The SoE_FR summary
                // is therefore only written when the "Checksums" group exists.
                if (IED_compilandose.SoE_FR != null && checksumsNodeParent != null)
                {
                    CAResumeOfSoE_FR = checksumsNodeParent.getAllChildren.SingleOrDefault(chl => chl.Stereotype.Trim() == "tCAChkSoE_FR") as ComplexAttrib;

                    if (CAResumeOfSoE_FR == null)
                    {
                        CAResumeOfSoE_FR = AddNewObjectWithStereotype("#./Header/Info/Group[@id='0']/Group[@id='Checksums']#", "tCAChkSoE_FR") as ComplexAttrib;
                        CAResumeOfSoE_FR.Desc = "SoE_FR";
                    }


                    Attrib chksumNodeAttrib = CAResumeOfSoE_FR.GetAttribByName("ChkSoE_FR");
                    chksumNodeAttrib.Value = IED_compilandose.SoE_FR.ChkSum;
                    chksumNodeAttrib.Desc = "trl:Checksum";
                }

                return CAResumeCmpChkSumCRC16.ToString();
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("Build - HazChecksumResumeCalculate - Exception : " + e.Message + "\r\n" + e.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }


        /// <summary>
        /// Obtains the functional cdc value of the CDC string name in logic building.
        /// This function is used for HMI purposes only. 
        /// ENS --> ENS
        /// HST --> NOTSUPPORTED
        /// VSS --> NOTSUPPORTED
        /// MV --> SPS		??? Why not MV
        /// CMV --> CMV
        /// SAV --> NOTSUPPORTED	
        /// WYE --> NOTSUPPORTED
        /// DEL --> NOTSUPPORTED
        /// HMV --> NOTSUPPORTED	
        /// HWYE --> NOTSUPPORTED
        /// HDEL --> NOTSUPPORTED	
        /// SPC --> SPC
        /// INC --> INC
        /// APC --> NOTSUPPORTED
        /// ISC --> NOTSUPPORTED
        /// BAC --> BSC
        /// DPC --> DPC
        /// SPG --> SPS
        /// ING --> SPS
        /// ENG --> NOTSUPPORTED
        /// ORG --> NOTSUPPORTED
        /// TSG --> NOTSUPPORTED
        /// CUG --> NOTSUPPORTED
        /// VSG --> NOTSUPPORTED
        /// ASG --> SPS
        /// CURVE --> NOTSUPPORTED
        /// CSG --> NOTSUPPORTED
        /// DPL --> NOTSUPPORTED
        /// LPL --> NOTSUPPORTED
        /// CSD --> NOTSUPPORTED
        /// SEC --> NOTSUPPORTED
        /// SPS --> SPS
        /// <![CDATA[
        /// BCR --> SPS
        /// SEQ --> SEQ
        /// DPS --> DPS
        /// BSC --> BSC
        /// Beh --> Beh

		///		local:HazGetFunctionalCDCofCDC("BCR")
        /// ]]>
        /// </summary>
        /// <param name="cdcName">cdc string name </param>
        /// <returns> cdc functional cdc value</returns>
        private string HazGetFunctionalCDCofCDC(string cdcName)
        {
            /* Documentation: Diagnosis_HMI_Operation.docx */

            Dictionary<string, string> cdcDefines = new Dictionary<string, string>
            {
                /* CDCs Status */
                {"SPS",     "SPS" }, /* Single Point Position 															  */
				{"DPS",     "DPS" }, /* Double Point Position 															  */
				{"INS",     "SPS" }, /* Integer status 																	  */
				{"ENS",     "ENS" }, /* Enumerated status 																  */
				{"ACT",     "ACT" }, /* Protection activation information 												  */
				{"ACD",     "ACD" }, /* Directional protection activation information 									  */
				{"SEC",     "NOTSUPPORTED" }, /* Security violation counting 													  */
				{"BCR",     "SPS" }, /* Binary Counter Reading 															  */
				{"HST",     "NOTSUPPORTED" }, /* Histogram 																		  */
				{"VSS",     "NOTSUPPORTED" },  /* Visible String Status 															  */
				{"MV" ,     "SPS" }, /* Measured value 																	  */
				{"CMV",     "CMV" }, /* Measured Value 																	  */
				{"SAV",     "NOTSUPPORTED" }, /* Sampled Value  																  */
				{"WYE",     "NOTSUPPORTED" }, /* phase to neutral 																  */
				{"DEL",     "NOTSUPPORTED" }, /* phase to phase 																	  */
				{"SEQ",     "SEQ" }, /* Sequence 																		  */

				{"HMV",     "NOTSUPPORTED" }, /* Harmonic or inter-harmonic Value 												  */
				{"HWYE",    "NOTSUPPORTED" }, /* Harmonic or inter-harmonic Value for WYE 										  */
				{"HDEL",    "NOTSUPPORTED" }, /* Harmonic or inter-harmonic Value for DEL 										  */

				{"SPC",     "SPC" }, /* Controllable single point 														  */
				{"DPC",     "DPC" }, /* Controllable double point 														  */
				{"INC",     "INC" }, /* Controllable enumerated 															  */
				{"ENC",     "NOTSUPPORTED" }, /* Controllable enumerated 														  */
				{"BSC",     "BSC" }, /* Binary Controlled Step 															  */
				{"ISC",     "NOTSUPPORTED" }, /* Integer Controlled Step 														  */
				{"APC",     "NOTSUPPORTED" }, /* Controllable Analogue Set point Information 									  */
				{"BAC",     "BSC" }, /* Binary Controlled Step 															  */

				/* CDCs Controls/settings */
				{"SPG",     "SPS" }, /* Single Point Setting 															  */
				{"ING",     "SPS" }, /* Integer Status Setting 															  */
				{"ENG",     "NOTSUPPORTED" }, /* Enumerated status setting 														  */
				{"ORG",     "NOTSUPPORTED" }, /* Object reference setting 														  */
				{"TSG",     "NOTSUPPORTED" }, /* Time setting group 																  */
				{"CUG",     "NOTSUPPORTED" }, /* Currency (money) setting group 													  */
				{"VSG",     "NOTSUPPORTED" }, /* Visible String setting 															  */
				{"ASG",     "SPS" }, /* Analogue Setting 																  */
				{"CURVE",   "NOTSUPPORTED" }, /* Setting curve 																	  */
				{"CSG",     "NOTSUPPORTED" }, /* Curve shape Setting 															  */

				/* CDCs Description */
				{"DPL",     "NOTSUPPORTED" }, /* Device name plate 																  */
				{"LPL",     "NOTSUPPORTED" }, /* Logical node name plate 														  */
				{"CSD",     "NOTSUPPORTED" },  /* Curve shape Description 														  */

                {"Beh_CDC",     "Beh" }, /* Single point behavior */

            };

            cdcName = EntreParent(cdcName);
            cdcName = cdcName.Trim();

            // Is the entered CDC selected
            if (!cdcDefines.Keys.Contains(cdcName))
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazGetFunctionalCDCofCDC: Invalid cdc name(" + cdcName + ")");
                UltimaOperFuncOK = false;
                return (string.Empty);
            }

            return (cdcDefines[cdcName]);
        }

        /// <summary>
        /// Obtains the data name (data attribute) of the CDC string name in logic building.
        /// This function is used for HMI purposes only
        /// 
        /// <![CDATA[
		///		hazGetDataNameFromCDC("SPS")
        /// ]]>
        /// </summary>
        /// <param name="cdcName">cdc string name </param>
        /// <returns> data attribute of the CDC </returns>
        private string HazGetDataNameFromCDC(string cdcName)
        {
            /* Documentation: Diagnosis_HMI_Operation.docx */

            Dictionary<string, string> cdcDefines = new Dictionary<string, string>
            {
                /* CDCs Status */
                {"SPS",    "stVal" }, /* Single Point Position 															  */
				{"DPS",    "stVal" }, /* Double Point Position 															  */
				{"INS",    "stVal" }, /* Integer status 																	  */
				{"ENS",    "fix" }, /* Enumerated status 																  */
				{"ACT",    "general" }, /* Protection activation information 												  */
				{"ACD",    "general" }, /* Directional protection activation information 									  */
				{"SEC",    "NOTSUPPORTED" }, /* Security violation counting 													  */
				{"BCR",    "actVal" }, /* Binary Counter Reading 															  */
				{"HST",    "NOTSUPPORTED" }, /* Histogram 																		  */
				{"VSS",    "NOTSUPPORTED" }, /* Visible String Status 															  */
				{"MV",     "instMag.f" }, /* Measured value 																	  */
				{"CMV",    "cVal.mag" }, /* Measured Value 																	  */
				{"SAV",    "NOTSUPPORTED" }, /* Sampled Value  																  */
				{"WYE",    "NOTSUPPORTED" }, /* phase to neutral 																  */
				{"DEL",    "NOTSUPPORTED" }, /* phase to phase 																	  */
				{"SEQ",    "seqT" }, /* Sequence 																		  */

				{"HMV",    "NOTSUPPORTED" }, /* Harmonic or inter-harmonic Value 												  */
				{"HWYE",   "NOTSUPPORTED" }, /* Harmonic or inter-harmonic Value for WYE 										  */
				{"HDEL",   "NOTSUPPORTED" }, /* Harmonic or inter-harmonic Value for DEL 										  */

				{"SPC",    "command" }, /* Controllable single point 														  */
				{"DPC",    "command" }, /* Controllable double point 														  */
				{"INC",    "command" }, /* Controllable enumerated 															  */
				{"ENC",    "NOTSUPPORTED" }, /* Controllable enumerated 														  */
				{"BSC",    "valWTr.posVal" }, /* Binary Controlled Step 															  */
				{"ISC",    "NOTSUPPORTED" }, /* Integer Controlled Step 														  */
				{"APC",    "NOTSUPPORTED" }, /* Controllable Analogue Set point Information 									  */
				{"BAC",    "mxVal.f" }, /* Binary Controlled Step 															  */

				/* CDCs Controls/settings */
				{"SPG",    "setVal" }, /* Single Point Setting 															  */
				{"ING",    "setVal" }, /* Integer Status Setting 															  */
				{"ENG",    "NOTSUPPORTED" }, /* Enumerated status setting 														  */
				{"ORG",    "NOTSUPPORTED" }, /* Object reference setting 														  */
				{"TSG",    "NOTSUPPORTED" }, /* Time setting group 																  */
				{"CUG",    "NOTSUPPORTED" }, /* Currency (money) setting group 													  */
				{"VSG",    "NOTSUPPORTED" }, /* Visible String setting 															  */
				{"ASG",    "setMag.f" }, /* Analogue Setting 																  */
				{"CURVE",  "NOTSUPPORTED" }, /* Setting curve 																	  */
				{"CSG",    "NOTSUPPORTED" }, /* Curve shape Setting 															  */

				/* CDCs Description */
				{"DPL",    "NOTSUPPORTED" }, /* Device name plate 																  */
				{"LPL",    "NOTSUPPORTED" }, /* Logical node name plate 														  */
				{"CSD",    "NOTSUPPORTED" },  /* Curve shape Description 														  */

                /* Beh_CDC */
                {"Beh",    "doiRefs" }, /* Single behavior */


            };

            cdcName = EntreParent(cdcName);
            cdcName = cdcName.Trim();

            // Is the entered CDC selected
            if (!cdcDefines.Keys.Contains(cdcName))
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazGetDataNameFromCDC: Invalid cdc name(" + cdcName + ")");
                UltimaOperFuncOK = false;
                return (string.Empty);
            }

            return (cdcDefines[cdcName]);
        }

        /// <summary>
        /// Convert string from hexadecimal to uint .
        /// Text without hexadecimal prefixes(format "010a").
        /// string num = hazConvertToUIntFromHexadecimal("0x56")
        /// </summary>
        /// <param name="number">Text without hexadecimal prefixes(example ("010a")</param>
        /// <returns> String number </returns>
        private string HazConvertToUIntFromHexadecimal(string number)
        {
            try
            {
                number = EntreParent(number);
                number = number.Trim();
                // Only a lower-case "0x" prefix is removed. A "0X" prefix is still accepted,
                // because Convert.ToUInt64 with base 16 also accepts it.
                if (number.StartsWith("0x"))
                {
                    number = number.Substring(2);
                }

                // Accepts up to 16 hex digits. For example, "010a" gives 266. Empty input or
                // overflow lands in the catch block.
                ulong result = Convert.ToUInt64(number, 16);


                return result.ToString();
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("HazConvertToUIntFromHexadecimal - Exception : " + e.Message + "\r\n" + e.StackTrace + "\r\nCadena entrada:" + number, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }



        /// <summary>
        /// Gets the attribute value from user node selected in the reference combobox in the System Spec.
        /// String must has reference and attribute name in CSV.
        /// Example:
		///		local:hazGetAttributeValueFromUserNode("myRefName,cdc")
		///		local:hazGetAttributeValueFromUserNode("myRefName,value")
        /// </summary>
        /// <param name="s">String with pattern: RefName,AttrName</param>
        /// <returns> Sttring with the value</returns>
        private string GetAttributeValueFromUserNode(string s)
        {
            try
            {
                // Diccionario de tipos de elementos y operaciones a realizar sobre ellos.
                Dictionary<Type, int> typesSelector = new Dictionary<Type, int>
                {
                    // DOI.
                    [typeof(DOI)] = 0,

                    // DAI.
                    [typeof(DAI)] = 1
                };

                DAI elementDAI = null; // Data Attribute.

                DOI elementDOI = null; // Data Object.

                s = EntreParent(s);

                string[] parameters = s.SpecialSplitCSVParam();

                if (parameters.Length < 2)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetAttributeValueFromUserNode : Wrong number of parameters (" + parameters.Length + "). Format: GetAttributeValueFromUserNode(nodeRef, attrName)");
                    UltimaOperFuncOK = false;
                    return (string.Empty);
                }

                string userNodeStr = parameters[0].Trim();
                string attrNameStr = parameters[1].Trim();

                // Single throws when the reference name is missing or duplicated, so that case
                // goes to the catch block rather than the null check below.
                IICFElement userNode = BuildMetaRef.Refs.Single(refer => refer.Key == userNodeStr).Value;

                if (userNode == null)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetAttributeValueFromUserNode : Unknown reference object (" + userNodeStr + ")");
                    UltimaOperFuncOK = false;
                    return (string.Empty);
                }

                // The dictionary indexer throws for any type other than DOI or DAI, subclasses
                // included. The default branch is therefore reached only through that exception
                // path.
                switch (typesSelector[userNode.GetType()])
                {
                    // DOI.
                    case 0:
                        elementDOI = userNode as DOI;
                        break;
                    // DAI.

                    case 1:
                        elementDAI = userNode as DAI;
                        break;

                    // Default.
                    default:
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetAttributeValueFromUserNode : Received reference object belongs to an unknown type (" + userNode.GetType() + "). The only types allowed are DOI and DAI.");
                        UltimaOperFuncOK = false;
                        return (string.Empty);
                }

                // Data object
                if (elementDOI != null)
                {
                    switch (attrNameStr)
                    {
                        case "cdc":
                            return (elementDOI.CDC);

                        case "intId":
                            return elementDOI.IntId;

                        default:
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetAttributeValueFromUserNode : Unknown attribute: '" + attrNameStr + "' in DOI node.");
                            UltimaOperFuncOK = false;
                            return (string.Empty);
                    }
                }

                // Data Attribute.
                if (elementDAI != null)
                {
                    switch (attrNameStr)
                    {
                        case "references":
                            return elementDAI._references;
                        case "value":
                            return elementDAI.value;

                        default:
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetAttributeValueFromUserNode : Unknown attribute: '" + attrNameStr + "' in DAI node.");
                            UltimaOperFuncOK = false;
                            return (string.Empty);
                    }
                }

                return (string.Empty);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetAttributeValueFromUserNode Exception: " + e.Message + " Input parameters: " + s);
                UltimaOperFuncOK = false;
                return (string.Empty);
            }
        }


        /// <summary>
        /// Gets the signal (Analog, Digital or Protection) intId from a reference intId and the type of the signal required.
        /// Example:
		///		local:hazGetSignalIntIdFromReferenceIntId('s290.41.43','Analog','cmd')
		///		local:hazGetSignalIntIdFromReferenceIntId('s290.41.43','Digital','tSPSCmd',1,2)
        /// </summary>
        /// <param name="s">Intid reference String</param>
        /// <returns> Intid of the signal</returns>
        private string HazGetSignalIntIdFromReferenceIntId(string s)
        {
            try
            {
                s = EntreParent(s);

                string[] parameters = s.SpecialSplitCSVParam();
                string referenceIntIdStr;
                string signalTypeStr;
                string signalStereotypeStr;
                string resultNumIdxStr = string.Empty;

                // Expected format: reference intId, type, stereotype, optional child Id, optional
                // index. Analog uses only the first three parameters.
                if (parameters.Length < 3 || parameters.Length > 5)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetSignalIntIdFromReferenceIntId : Wrong number of parameters (" + parameters.Length + "). Format: GetSignalIntIdFromReferenceIntId(intId, type, command_id, result_index)");
                    UltimaOperFuncOK = false;
                    return (string.Empty);
                }

                referenceIntIdStr = parameters[0].Trim();
                signalTypeStr = parameters[1].Trim();
                signalStereotypeStr = parameters[2].Trim();

                if (parameters.Length > 3)
                {
                    resultNumIdxStr = parameters[3].Trim();
                }

                int resultIdx = 0;
                if (parameters.Length == 5)
                {
                    string resultStr = parameters[4].Trim();
                    resultIdx = Convert.ToInt32(resultStr);
                }

                // The comparison is case-sensitive. Any type other than "Analog" is handled as a
                // digital signal.
                if (signalTypeStr == "Analog")
                {
                    ReferenceGroup analogGroup = DataOperators.GetReferencedElement("%$.Resources.AnalogCmds%", IED_compilandose, false, true).getAllChildren.Single(du => du.IntId == referenceIntIdStr) as ReferenceGroup;
                    Attrib command = analogGroup.Features.Attributes.Single(at => at.Id == signalStereotypeStr);
                    return (command.ReferencedElement.IntId);
                }

                // This only reports the problem and does not return. With an empty child Id, the
                // Single lookup below then fails and goes to the catch block.
                if (parameters.Length < 4)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetSignalIntIdFromReferenceIntId Wrong number of parameters.\n");
                }

                ReferenceGroup digitalGroup = DataOperators.GetReferencedElement("%$.Resources.DigCmds%", IED_compilandose, false, true).getAllChildren.Single(du => du.IntId == referenceIntIdStr) as ReferenceGroup;

                // resultIdx selects the nth descendant, counted from zero, that carries the
                // stereotype. Its child with the given Id must exist exactly once.
                Attrib signal = digitalGroup.GetAllChildrenDeep().Where(ch => ch.Stereotype == signalStereotypeStr).ToList()[resultIdx].getAllChildren.Single(at => at.Id == resultNumIdxStr) as Attrib;

                return (signal.ReferencedElement.IntId);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetSignalIntIdFromReferenceIntId Exception: " + e.Message + " Input parameters: " + s);
                UltimaOperFuncOK = false;
                return (string.Empty);
            }
        }

        /// <summary>
        /// Obtain the DOI mapping from data model.
        /// </summary>
        /// <returns>The DOI mapping.</returns>
        private string HazGetDOIMapping(string s)
        {
            try
            {
                // Stores the mapping in doiMapping for later calls such as HazGetCountDOIMapping.
                // The input text is ignored.
                doiMapping = ExtMthdsICF.GetDOIMapping(IED_compilandose);
                return ("OK");
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetDOIMapping Exception: " + e.Message);
                UltimaOperFuncOK = false;
                return (string.Empty);
            }
        }

        private string HazGetCountDOIMapping(string s)
        {
            // An empty string, rather than "0", is returned when the mapping was never loaded or
            // holds no entries.
            if (doiMapping.AnyAndNotNull())
            {
                return doiMapping.Count().ToString();
            }
            else
            {
                return string.Empty;
            }

        }
        #endregion

    }
}
