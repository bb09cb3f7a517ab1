/*
 * Provides the build-script handlers for one partial piece of the LogicBuild module. Each Haz*
 * method receives its argument text, strips the surrounding parentheses with EntreParent, parses
 * the values and returns a result string (RESULT_OK, RESULT_FAIL, generated text or a value). The
 * handlers share several pieces of state. IED_compilandose is the device model being compiled.
 * FlujoBytesTrabajo is the working byte stream; its current length is the position used for
 * variable info and the place CFG sections are appended. UltimaOperFuncOK is cleared on many
 * failures, and fileBin is the source for binary reads. Text writers build CFG text sections from
 * resource groups. The CMP handlers record variable positions in LogMap, and the reference
 * handlers resolve signals, positions and regex checks.
 */
using System;
using System.Collections;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Windows.Data;

using Microsoft.Practices.Prism.Modularity;

using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.CentralError;
using Cymemex.Common;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.FileParsers;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ICFDataManager.Operators;


namespace LogicBuildSpace
{
    /// <summary>
    /// From Prism interface
    /// </summary>
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// Appends one tab-indented CSV line to Texts for each item whose ShowEdit is "true", and
        /// records its index in "DigSigDiccoCFP". The index is 16384 plus the item's position in
        /// its group, written as 4-digit uppercase hex. Hidden items still consume a position, and
        /// i restarts at zero for every group. For example, item 3 gives 16387, which is "0x4003".
        /// With CanSetValue other than "true" and leveltype "1", that item produces
        /// "0x4003,0x4003,S,P,C" plus ",IntId" when IntId is set.
        /// </summary>
        private void WriteCFPUserDigitalSignals(ref string Texts, IEnumerable<RsGroup> RsGrp)
        {
            ushort TotalDigitsUpTo0000 = 16384;
            int SignalNumber = 0;
            string visible = "N";
            string activeLevel = "N";
            string Index = "0";

            foreach (RsGroup rsgroup in RsGrp)
            {
                for (int i = 0; i < rsgroup.Items.Count(); i++)
                {
                    if (rsgroup.Items[i].ShowEdit == "true")
                    {
                        // The index is the position within the item list, not a count of shown
                        // items, so the indices of shown items can have gaps.
                        SignalNumber = TotalDigitsUpTo0000 + i;
                        Index = "0x" + SignalNumber.ToString("X4").Trim();

                        // Visibility flag: "N" when the value can be set, otherwise "S".
                        if (rsgroup.Items[i].CanSetValue.Equals("true"))
                        {
                            visible = "N";
                        }
                        else
                        {
                            visible = "S";
                        }
                        // Single() throws unless the item has exactly one "leveltype" attribute. A
                        // value of "0" gives "N" and any other value gives "P".
                        if (rsgroup.Items[i].Attributes.Where(at => at.Name.ToString() == "leveltype").Single().Value.ToString().Equals("0"))
                        {
                            activeLevel = "N";
                        }
                        else
                        {
                            activeLevel = "P";
                        }

                        // The IntId column is only appended when IntId is present; otherwise the
                        // line ends after the "C" column.
                        if (rsgroup.Items[i].IntId != null)
                        {
                            Texts +=
                                            "\t\t\t" +
                                            Index + "," +
                                            Index + "," +
                                            visible + "," +
                                            activeLevel + "," +
                                            "C" + "," +
                                            rsgroup.Items[i].IntId + "\r\n";
                        }
                        else
                        {
                            Texts +=
                                "\t\t\t" +
                                Index + "," +
                                Index + "," +
                                visible + "," +
                                activeLevel + "," +
                                "C" + "\r\n";
                        }
                        // Each shown item stores its Index under its reference in "DigSigDiccoCFP".
                        AddNewElementToDicco(
                                        "DigSigDiccoCFP",
                                        DataOperators.GetReferenceToElement(rsgroup.Items[i], IED_compilandose),
                                        Index.ToString()
                                            );
                    }
                }
            }
        }

        /// <summary>
        /// Returns a CFG text section chosen by the format code in the argument: "0" for analog set
        /// texts, "1" for event descriptions, "2" for digital set texts. Any other code returns an
        /// empty string. Each text line carries the signal number, the fixed value 128 and the
        /// quoted "Desc" attribute.
        /// </summary>
        private string HazWriteTextsInCFGTextos (string s)
        {
            s = EntreParent(s);
            string formatmodel = s.Trim();
            string Texts = "";
            ushort SignalNumber;
            short TotalDigitsUpTo0001 = -1;

            switch (formatmodel)
            {
                // Each analog "Set" group writes its own item count as a header. SignalNumber is
                // not reset between groups, so numbering continues. With two groups of 2 items,
                // the lines are numbered 2048, 2049, 2050 and 2051.
                case "0":
                    {
                        var bb = this.IED_compilandose
                            .Resources.getAllChildren
                            .OfType<ResourceGroup>().Single(el => el.Id == "Analog").getAllChildren
                                .OfType<RsGroup>().Where(rs => rs.ValKind == "Set");

                        SignalNumber = 0;
                        foreach (RsGroup rs in bb)
                        {
                            Texts +=
                                rs.Items.Count().ToString() + " #Number of analog signals texts" + Constants.NewLineLineFeedString;

                            foreach (Item mv in rs.Items)
                            {
                                // The analog number is written in decimal as 2048 plus the running
                                // counter. Single() requires exactly one "Desc" attribute per
                                // item.
                                Texts += "\t\t" + (SignalNumber + 2048) + "," + "128" + ",\"" + mv.Attributes.Where(at => at.Name.ToString() == "Desc").Single().Value + "\"" + "\r\n";
                                ++SignalNumber;
                            }
                        }
                        break;
                    }
                case "1":
                    {
                        // Event descriptions need a non-negative user digital signal offset. If
                        // the offset is negative, the section is just a zero count line.
                        if ((TotalDigitsUpTo0001 = GetUserDigitalSignalOffset_In_Relay()) > -1)
                        {
                            Texts = CFPData.WriteEventsDesc_In_CFPStream(TotalDigitsUpTo0001);
                        }
                        else
                        {
                            Texts += "0" + Constants.NewLineLineFeedString;
                        }
                        break;
                    }
                case "2":
                    {
                        // Single() requires exactly one "Set" group under the "Dig" resource
                        // group; otherwise this throws.
                        var items = (this.IED_compilandose
                            .Resources.getAllChildren.OfType<ResourceGroup>().Single(el => el.Id == "Dig")
                                .getAllChildren
                                    .OfType<RsGroup>().Where(rs => rs.ValKind == "Set").Single()
                                        .Items).ToList();

                        SignalNumber = 0;
                        // The header counts only shown items, but the counter below also advances
                        // for hidden items. With items [shown, hidden, shown], the header is 2 and
                        // the lines use 0x4000 and 0x4002. These match the indices that
                        // WriteCFPUserDigitalSignals assigns to a single group.
                        Texts +=
                            items.Where(it => it.ShowEdit == "true").Count().ToString() + " #Number of digital signals texts" + Constants.NewLineLineFeedString;

                        foreach (Item mv in items)
                        {
                            if (mv.ShowEdit == "true")
                            {
                                Texts += "\t\t" + "0x" + (SignalNumber + 16384).ToString("X4") + "," + "128" + ",\"" + mv.Attributes.Where(at => at.Name.ToString() == "Desc").Single().Value + "\"" + "\r\n";
                            }

                            ++SignalNumber;
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            return Texts;
        }

        /// <summary>
        /// Records where a variable lands in the CMP stream. The values are name, type, signed and
        /// an optional signed offset. The stored position is the current stream length plus the
        /// offset; for example, 120 bytes with offset 4 gives 124. The position is tagged with the
        /// current build action's block code and subcode and added to LogMap under the given type.
        /// </summary>
        private string HazAddCmpVarInfo(string s)
        {
            s = EntreParent(s);
            int VarOffset = 0;
            string[] values = s.SpecialSplitCSVParam(false);
            string Value = ObtValor(values[0].Trim(), 0, false);
            // A name that resolves to "-1" means there is no variable to record, and the call
            // still reports success.
            if (Value.Equals("-1"))
            {
                return RESULT_OK;
            }
            ushort varType = Convert.ToUInt16(ObtValor(values[1].Trim(), 0, false));
            bool varSigned = Convert.ToBoolean(ObtValor(values[2].Trim(), 0, false));
            // A fourth value is optional. Convert.ToInt16 limits it to -32768..32767, and a parse
            // failure is not caught here.
            if (values.Count() > 3)
            {
                VarOffset = Convert.ToInt16(ObtValor(values[3].Trim(), 0, false));
            }

            CMPVarInfo i = new CMPVarInfo(Convert.ToUInt32(FlujoBytesTrabajo.Count() + VarOffset), varSigned,
                                            Convert.ToUInt16(CurrentBuildAction.BlockCode),
                                            Convert.ToUInt16(CurrentBuildAction.BlockSubCode));

            LogMap.AddToCMPVarInfoDicco(Value, i, varType);
            return RESULT_OK;
        }

        /// <summary>
        /// Works like HazAddCmpVarInfo but also stores IEC 61850 addressing. The values are name,
        /// type, signed, logical node instance, three indexes, two reference strings and an
        /// optional tenth value as offset. Reference lengths are taken after trimming. Any
        /// conversion or index error is logged as a developer error, and the method still returns
        /// RESULT_OK without recording the variable.
        /// </summary>
        private string HazAdd61850CmpVarInfo(string s)
        {
            s = EntreParent(s);
            int VarOffset = 0;

            try
            {
                string[] values = s.SpecialSplitCSVParam(false);
                string Value = ObtValor(values[0], 0, false);
                if (Value.Equals("-1"))
                {
                    return RESULT_OK;
                }
                ushort varType = Convert.ToUInt16(ObtValor(values[1], 0, false));
                Boolean varSigned = Convert.ToBoolean(ObtValor(values[2], 0, false));
                String LnInst = ObtValor(values[3], 0, false);
                UInt16 iEDLogicalDeviceIndex = Convert.ToUInt16(ObtValor(values[4], 0, false));
                UInt16 logicalNodeIndex = Convert.ToUInt16(ObtValor(values[5], 0, false));
                UInt16 iECAttributeIndex = Convert.ToUInt16(ObtValor(values[6], 0, false));
                String ref1 = ObtValor(values[7], 0, false).Trim();
                UInt16 ref1Len = Convert.ToUInt16(ref1.Trim().Length);
                String ref2 = ObtValor(values[8], 0, false).Trim();
                UInt16 ref2Len = Convert.ToUInt16((ref2).Length);

                if (values.Count() > 9)
                {
                    VarOffset = Convert.ToInt16(ObtValor(values[9], 0, false));
                }

                // Here the stream position goes through Convert.ToUInt16, so a position above
                // 65535 or below zero throws and reaches the catch block.
                CMPVarInfo varInfo = new CMPVarInfo(Convert.ToUInt16(FlujoBytesTrabajo.Count() + VarOffset),
                                    varSigned,
                                    Convert.ToUInt16(CurrentBuildAction.BlockCode),
                                    Convert.ToUInt16(CurrentBuildAction.BlockSubCode),
                                    LnInst, iEDLogicalDeviceIndex, logicalNodeIndex, iECAttributeIndex,
                                    ref1, ref1Len, ref2, ref2Len);

                LogMap.AddToCMPVarInfoDicco(Value, varInfo, varType);

            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Info,
                                            "Unable to add information of the variable used in 61850 Logical Node " + e.Message);
            }

            return RESULT_OK;
        }

        /// <summary>
        /// The current stream length is returned as a decimal string, which is the position the
        /// next written byte will occupy.
        /// </summary>
        private string HazGetCurrentPositionInCMP()
        {
            return FlujoBytesTrabajo.Count().ToString();
        }

        /// <summary>
        /// Calls AddVarInfo for variable types 0, 2, 3 and 4, the types GetDicco maps to
        /// dictionaries, and returns true.
        /// </summary>
        public static bool CreateLogMap(BinaryWriter stream)
        {
            AddVarInfo(0, stream);
            AddVarInfo(2, stream);
            AddVarInfo(3, stream);
            AddVarInfo(4, stream);
            return true;
        }

        public static bool AddVarInfo(ushort VarType, BinaryWriter stream)
        {
            var dic = GetDicco(VarType);

            return true;
        }

        /// <summary>
        /// Maps a variable type to its dictionary: 0 to digital signals, 2 to analog signals, 3 to
        /// settings and 4 to constants. Any other type, including 1, yields null.
        /// </summary>
        private static Dictionary<string, string> GetDicco(ushort VarType)
        {
            switch (VarType)
            {
                case 0:
                    {
                        return diccos[DIGSIGDICCO];
                    }
                case 2:
                    {
                        return diccos[ANALOGSIGDICCO];
                    }
                case 3:
                    {
                        return diccos[SETTINGSDICCO];
                    }
                case 4:
                    {
                        return diccos[CTESDICCO];
                    }
                default:
                    {
                        return null;
                    }
            }
        }

        /// <summary>
        /// Parses seven values (output index, on event, off event, label index, ground distance,
        /// blocking type and description) and adds them to CFPData's user events list. A parse
        /// failure or too few values is logged and returns RESULT_FAIL; UltimaOperFuncOK is left
        /// unchanged.
        /// </summary>
        private string HazAddEventToList(string s)
        {
            s = EntreParent(s);
            try
            {
                string[] values = s.SpecialSplitCSVParam(false);
                ushort OutputIndex = Convert.ToUInt16(ObtValor(values[0], 0, false));
                bool OnEvent = Convert.ToBoolean(ObtValor(values[1], 0, false));
                bool OffEvent = Convert.ToBoolean(ObtValor(values[2], 0, false));
                ushort labelIndex = Convert.ToUInt16(ObtValor(values[3], 0, false));
                ushort groundDistance = Convert.ToUInt16(ObtValor(values[4], 0, false));
                ushort BlockingType = Convert.ToUInt16(ObtValor(values[5], 0, false));
                string Desc = ObtValor(values[6], 0, false);

                CFPData.AddToEventsList(OutputIndex, OnEvent, OffEvent, labelIndex, groundDistance, BlockingType, Desc);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.Info,
                                            "Unable to add the event to the list of user events " + e.Message);
                return RESULT_FAIL;
            }

            return RESULT_OK;
        }

        /// <summary>
        /// Appends the SUC configuration to the working stream. The &amp;&amp; short-circuits, so
        /// CFPData is only called when the user digital signal offset is non-negative. Either a
        /// negative offset or a failed write clears UltimaOperFuncOK and returns RESULT_FAIL.
        /// </summary>
        private string HazWriteCFG_SUC_In_CFPStream(string s)
        {
            s = EntreParent(s);

            short TotalDigitsUpTo0001 = -1;
            short UserDigSigOffset = GetUserDigitalSignalOffset_In_Relay();
            TotalDigitsUpTo0001 = UserDigSigOffset;
            if ((UserDigSigOffset > -1) && CFPData.WriteCFG_SUC_In_CFPStream(this.FlujoBytesTrabajo, TotalDigitsUpTo0001))
            {
                return RESULT_OK;
            }
            else
            {
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }
        /// <summary>
        /// Follows the same pattern as the SUC writer but for the SYSLOG section. It needs a
        /// non-negative offset and a successful CFPData write to return RESULT_OK.
        /// </summary>
        private string HazWriteCFG_SYSLOG_In_CFPStream(string s)
        {
            s = EntreParent(s);

            short TotalDigitsUpTo0001 = -1;

            short UserDigSigOffset = GetUserDigitalSignalOffset_In_Relay();
            TotalDigitsUpTo0001 = UserDigSigOffset;
            if ((UserDigSigOffset > -1) && CFPData.WriteCFG_SYSLOG_In_CFPStream(this.FlujoBytesTrabajo, TotalDigitsUpTo0001))
            {
                return RESULT_OK;
            }
            else
            {
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }
        /// <summary>
        /// Writes the CONVP30 SUC section with an optional retry count taken from the argument. An
        /// empty argument, or text that TryParse rejects, leaves MaximumRetries at 0. The user
        /// digital signal offset is passed as the semaphore offset and must be non-negative.
        /// </summary>
        private string HazWriteCFG_SUC_CONVP30(string s)
        {
            s = EntreParent(s);

            int MaximumRetries = 0;
            short SemaphoreDigOffset = -1;

            // read retries
            if (!String.IsNullOrEmpty(s.Trim()))
            {
                Int32.TryParse(ObtValor(s, 0, false), out MaximumRetries);
            }

            short UserDigSigOffset = GetUserDigitalSignalOffset_In_Relay();
            SemaphoreDigOffset = UserDigSigOffset;
            if ((UserDigSigOffset > -1) && CFPData.WriteCFG_SUC_CONVP30_In_CFPStream(this.FlujoBytesTrabajo, MaximumRetries, SemaphoreDigOffset))
            {
                return RESULT_OK;
            }
            else
            {
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }
        /// <summary>
        /// Writes SYSLOG file-set records for the output containers named in the argument. Each
        /// container's "idref" attribute is resolved to the referenced element, and its index is
        /// looked up in the digital signal dictionary. Record kind 2 is always written. Kinds 3, 4
        /// and 5 are added only when the argument names exactly one signal.
        /// </summary>
        private string HazWriteCFG_SYSLOG_FILESET(string s)
        {
            s = EntreParent(s);
            short TotalDigitsUpTo0001 = -1;

            TotalDigitsUpTo0001 = GetUserDigitalSignalOffset_In_Relay();
            // This check runs before anything is written, so a negative offset fails the call
            // without touching the stream.
            if (TotalDigitsUpTo0001 < 0)
            {
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }

            var idSignals = s.SplitCSV();

            // get all child ones
            var validOutputContainers = GetIICFElementListFromString(s, this.IED_compilandose);

            // percentages
            foreach (var item in validOutputContainers)
            {
                var idRefScr = ((item as Item).Attributes
                    .SingleOrDefault(at => at.Id == "idref"))._value;

                var elementOut = DataOperators.GetReferencedElement(idRefScr, this.IED_compilandose, false, true);
                var percentCFP = GetValueFromDicco(DIGSIGDICCO, idRefScr);

                // Containers whose reference cannot be resolved are skipped silently; the record
                // is written with the referenced item's IntId.
                if (elementOut != null)
                {
                    CFPData.WriteCFG_SYSLOG_FILESET_In_CFPStream(this.FlujoBytesTrabajo,
                                                                 2,
                                                                 TotalDigitsUpTo0001,
                                                                 percentCFP,
                                                                 (elementOut as Item).IntId.ToString());
                }
            }

            // line to line
            if (idSignals.Length == 1)
            {
                // percentages
                foreach (var item in validOutputContainers)
                {
                    var idRefScr = ((item as Item).Attributes
                       .SingleOrDefault(at => at.Id == "idref"))._value;

                    var elementOut = DataOperators.GetReferencedElement(idRefScr, this.IED_compilandose, false, true);
                    var percentCFP = GetValueFromDicco(DIGSIGDICCO, idRefScr);

                    if (elementOut != null)
                    {
                        CFPData.WriteCFG_SYSLOG_FILESET_In_CFPStream(this.FlujoBytesTrabajo,
                                                                     3,
                                                                     TotalDigitsUpTo0001,
                                                                     percentCFP,
                                                                     (elementOut as Item).IntId.ToString());
                    }
                }

                //VA
                foreach (var item in validOutputContainers)
                {
                    var idRefScr = ((item as Item).Attributes
                        .SingleOrDefault(at => at.Id == "idref"))._value;

                    var elementOut = DataOperators.GetReferencedElement(idRefScr, this.IED_compilandose, false, true);
                    var percentCFP = GetValueFromDicco(DIGSIGDICCO, idRefScr);

                    if (elementOut != null)
                    {
                        CFPData.WriteCFG_SYSLOG_FILESET_In_CFPStream(this.FlujoBytesTrabajo,
                                                                     4,
                                                                     TotalDigitsUpTo0001,
                                                                     percentCFP,
                                                                     (elementOut as Item).IntId.ToString());
                    }
                }

                //VABC
                foreach (var item in validOutputContainers)
                {
                    var idRefScr = ((item as Item).Attributes
                        .SingleOrDefault(at => at.Id == "idref"))._value;

                    var elementOut = DataOperators.GetReferencedElement(idRefScr, this.IED_compilandose, false, true);
                    var percentCFP = GetValueFromDicco(DIGSIGDICCO, idRefScr);

                    if (elementOut != null)
                    {
                        CFPData.WriteCFG_SYSLOG_FILESET_In_CFPStream(this.FlujoBytesTrabajo,
                                                                     5,
                                                                     TotalDigitsUpTo0001,
                                                                     percentCFP,
                                                                     (elementOut as Item).IntId.ToString());
                    }
                }
            }

            // Success is reported even when nothing was written.
            return RESULT_OK;
        }
        /// <summary>
        /// Appends P30 event records to the working stream. It needs a non-negative user digital
        /// signal offset and a successful CFPData write; otherwise it clears UltimaOperFuncOK and
        /// returns RESULT_FAIL.
        /// </summary>
        private string HazWriteCFG_SUC_P30(string s)
        {
            s = EntreParent(s);
            short TotalDigitsUpTo0001 = -1;

            short UserDigSigOffset = GetUserDigitalSignalOffset_In_Relay();
            TotalDigitsUpTo0001 = UserDigSigOffset;
            if ((UserDigSigOffset > -1) && CFPData.WriteEventsP30_In_CFPStream(this.FlujoBytesTrabajo, TotalDigitsUpTo0001))
            {
                return RESULT_OK;
            }
            else
            {
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }

        /// <summary>
        /// This function will be used for getting a sorted list of references to signals used for controlling Order button.
        /// </summary>
        /// <param name="s">
        /// s[0]: Metavariable for single referenced position,
        /// s[1]: List of positions that can be chosen are addressed using metavariables; if no list is found then s[1] must have a value of "\"\"", 
        /// s[2]: Attribute within svg signal containing position numbers
        /// s[3]: Path used for moving within XML nodes in IED file 
        /// </param>
        private string HazOrderButtonPosListAndSetRefList(string s)
        {
            // Values are split with SpecialSplitCSVParam; value 1 is not resolved here but passed
            // to GetIICFElementListFromString as a list.
            s = EntreParent(s);

            try
            {
                List<IICFElement> refPosList = new List<IICFElement>();

                string[] values = s.SpecialSplitCSVParam(false);

                string Position = ObtValor(values[0], 0, false);
                string AttribName = ObtValor(values[2], 0, false);


                IICFElement SvgList = this.GetIICFElementFromString(values[3], this.IED_compilandose);
                IEnumerable<IICFElement> PosList = GetIICFElementListFromString(values[1], this.IED_compilandose);

                // Only SVG children whose screen type is "Position" take part, and
                // DataUnitOrderComparer sets their order through the view's CustomSort.
                var sortedSignalList = SvgList.getAllChildren
                                                     .OfType<SVG>()
                                                     .Where(svg => svg._screenType == "Position").ToList();

                ListCollectionView collectionView = new System.Windows.Data.ListCollectionView(sortedSignalList);
                collectionView.CustomSort = new DataUnitOrderComparer();

                // For each sorted SVG, the position element whose AttribName attribute equals the
                // SVG's reference is added. When none matches, SingleOrDefault adds null, so the
                // list stays aligned one-to-one with the sorted SVGs. A second match makes
                // SingleOrDefault throw.
                foreach (DataUnit svg in collectionView)
                {
                    var AttribValue = DataOperators.GetReferenceToElement(svg, this.IED_compilandose);

                    refPosList.Add(PosList.SingleOrDefault(pos =>
                                                    pos.getAllChildren
                                                       .OfType<Attrib>()
                                                       .SingleOrDefault(at => at.Name == AttribName && at._value == AttribValue) != null));
                }

                // The ordered list is stored under the Position metavariable for later use. The
                // handler itself returns an empty string.
                BuildRefList.Set(Position, refPosList);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("HazOrderButtonPosListAndSetRefList: " + e.Message);
            }


            return "";
        }

        /// <summary>
        /// Builds a resource reference string from index, I/O type, signal class and a usage
        /// description. It returns the string only if the element exists in the device model.
        /// Otherwise it warns the user, naming the usage, and returns empty. An empty index or
        /// type, or index "-1", returns empty without a warning.
        /// </summary>
        private string HazGetIRVsSignalReference(string s)
        {
            s = EntreParent(s);
            var parameters = s.Split(',');

            // Parameters are split on plain commas, so at least four pieces are required.
            if (parameters.Count() < 4)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetIRVsSignalReference missing parameters: " + s);
                return string.Empty;
            }

            try
            {
                var signalClass = parameters[2].Trim();

                var index = parameters[0].Trim();
                var ioType = parameters[1].Trim();

                if (string.IsNullOrEmpty(index) || string.IsNullOrEmpty(ioType) || (index == "-1"))
                    return string.Empty;

                string ioTypestr;

                switch (signalClass)
                {
                    // For analog signals, "C" becomes type "1" and keeps its index. Any other type
                    // becomes "0" with the index prefixed "0xf2" in 4-digit lowercase hex. For
                    // example, index "5" with type "X" gives "%$.Resources.Analog.0.0xf20005%".
                    case "A":
                        if (ioType.Trim().Equals("C"))
                        {
                            ioType = "1";
                        }
                        else
                        {
                            ioType = "0";
                            // Convert.ToInt64 needs a decimal index; a hex or non-numeric index
                            // throws and is handled by the catch block.
                            index = "0xf2" + Convert.ToInt64(index).ToString("x4").Trim();
                        }

                        ioTypestr = "Analog" + "." + ioType;
                        break;
                    // Any class other than "A" is treated as digital. "C" becomes type "0" and
                    // keeps its index. Other types keep their value, and the index is prefixed
                    // "0xf0"; for example, "12,1,D" gives "%$.Resources.Dig.1.0xf0000c%".
                    case "D":
                    default:
                        if (ioType.Trim().Equals("C"))
                        {
                            ioType = "0";
                        }
                        else
                        {
                            index = "0xf0" + Convert.ToInt64(index).ToString("x4").Trim();
                        }

                        ioTypestr = "Dig" + "." + ioType;
                        break;
                }

                var sig = "%$.Resources." + ioTypestr + "." + index + "%";

                if (DataOperators.GetReferencedElement(sig, this.IED_compilandose, false, true) != null)
                {
                    return sig;
                }
                else
                {
                    AñadeAvisoUsuario(UITextLookupConverter.Traduccion("Referenced signal does not exist") + " " + sig + ". " + UITextLookupConverter.Traduccion("Signal used in") + " " + parameters[3], UITextLookupConverter.Traduccion("Warning"));
                    return string.Empty;
                }

            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetIRVsSignalReference Exception: " + e.Message + " Input parameter: " + s);
                UltimaOperFuncOK = false;
                return string.Empty;
            }
        }

        /// <summary>
        /// Checks whether a target string matches a regex and returns "true" or "false" in
        /// lowercase. The argument must split into exactly two parts on
        /// DataOperators.LlaveComaLlave. Metavariables are resolved in the pattern part only, not
        /// in the target. Invalid input or an exception returns "false" and clears
        /// UltimaOperFuncOK.
        /// </summary>
        private string HazCheckString(string s)
        {
            s = EntreParent(s);

            try
            {
                string[] parameters = s.Split(DataOperators.LlaveComaLlave, StringSplitOptions.None);
                if ((parameters != null) && parameters.Count() == 2)
                {
                    // Brace characters around the pattern and target are removed with RightOf and
                    // LeftOf before matching.
                    string strRegex = parameters[0].RightOf('{').RightOf('{');

                    if (strRegex.Contains(BuildMetaVar.strStartMetavar))
                    {
                        strRegex = BuildMetaVar.ResolveMetaVars(strRegex, true);
                    }

                    var strTarget = parameters[1].LeftOf('}').LeftOf('}');

                    var coincidence = strRegex.CheckRegexMatch(strTarget);

                    return coincidence.ToString().ToLower();
                }
                else
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("CheckString Invalid Input parameters: " + s);
                    UltimaOperFuncOK = false;
                    return "false";
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("CheckString Exception: " + e.Message + " Input parameters: " + s);
                UltimaOperFuncOK = false;
                return "false";
            }
        }

        /// <summary>
        /// Reads one value from fileBin according to a type name, matched without regard to case,
        /// and returns it as a string. Names containing "uchararray" read text of the fixed length
        /// taken from the name. An unsupported type warns the user, clears UltimaOperFuncOK and
        /// returns empty. Exceptions are reported and also clear the flag.
        /// </summary>
        private string HazReadBinElement(string s)
        {
            s = EntreParent(s);

            string ret = string.Empty;

            try
            {
                string[] parameters = s.SpecialSplitCSVParam(false);

                // Any parameter count other than one returns an empty string without a warning and
                // without clearing UltimaOperFuncOK.
                if ((parameters != null) && parameters.Count() == 1)
                {
                    var elementType = ObtValor(parameters[0], 0, false);

                    // The array check runs before the switch because array type names carry a
                    // length and would not match any fixed case.
                    if (elementType.ToLower().Contains("uchararray"))
                    {
                        int len = elementType.GetFixedLengthForArray();

                        return fileBin.ReadText(len);
                    }

                    switch (elementType.ToLower())
                    {
                        case "bool": { return fileBin.ReadBool(); }
                        case "byte": { return fileBin.ReadByte(); }
                        case "char": { return fileBin.ReadChar(); }
                        case "int16": { return fileBin.ReadInt16(); }
                        case "int32": { return fileBin.ReadInt32(); }
                        case "int64": { return fileBin.ReadInt64(); }
                        case "uint16": { return fileBin.ReadUInt16(); }
                        case "uint32": { return fileBin.ReadUInt32(); }
                        case "uint64": { return fileBin.ReadUInt64(); }
                        case "float32": { return fileBin.ReadFloat32(); }
                        case "float64": { return fileBin.ReadFloat64(); }
                        default:
                            {
                                AñadeAvisoUsuario(UITextLookupConverter.Traduccion("DataTypeNotSupported"), "Error");
                                
                                UltimaOperFuncOK = false;
                                
                                return string.Empty;
                            }
                    }
                }
                else
                {
                    return ret;
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ReadBinData Exception: " + e.Message + " Input parameters: " + s);
                UltimaOperFuncOK = false;
                return string.Empty;
            }
        }
    }
}
