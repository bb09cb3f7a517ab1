/*
 * Turns the configuration items of one physical IED into text for two writers, dataCFG and
 * dataCFGEq. WritePhysIEDData orders each signal group's items by their Index attribute and
 * derives each group's count as the highest index plus one. When not targeting the database, it
 * first writes a summary line of those counts. It then calls the per-group writers in a fixed
 * order, so their sections follow one another in the output. WriteISCs walks every index up to its
 * count and fills gaps with reserved placeholder entries, and GetNumPort maps a port type code and
 * a port symbol to a numeric port text.
 */
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;
using ICF = Cymemex.Common.ICFDataManager;
using IComparers = Cymemex.Common.Infrastructure.IComparers;
using System.Data;
using Color = System.Windows.Media.Color;
using ProgrammableLogicModule;
using System.IO.Ports;
using ICSharpCode.SharpZipLib.Zip.Compression;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using ICSharpCode.SharpZipLib.GZip;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        #region __ Physical IED Data _______________________________________________________

        /// <summary>
        /// Either ied or iscRsGrp must be non-null, because the IED code is read from one of them.
        /// Any group argument may be null, which yields a count of "0" for that group. The method
        /// always returns true.
        /// </summary>
        private bool WritePhysIEDData(ref StringWriter dataCFG, ref StringWriter dataCFGEq, Item ied,
            DataUnit iscRsGrp, DataUnit iseRsGrp, DataUnit issRsGrp, DataUnit ismRsGrp, DataUnit meaRsGrp, DataUnit conRsGrp, bool toDBase)
        {
            List<Item> iscItemList = null;
            List<Item> iseItemList = null;
            List<Item> issItemList = null;
            List<Item> meaItemList = null;
            List<Item> conItemList = null;
            List<Item> ismItemList = null;
            string IedCode = string.Empty;

            // The IED code selects the measurement rule below and is handed to the ISE, ISS and
            // ISM writers.
            if (ied != null)
            {
                IedCode = ICF.Operators.DataOperators.GetAttribByName_FromItem(ied, "IED_id").Value.ToString();
            }
            else
            {
                IedCode = iscRsGrp.Id;  // When Import from Original Cfg Files IED is null (CFG 's are comming from previously compilation )
            }


            #region ISC list preparation

            // Each list is sorted by its Index text with the natural string comparer, and the
            // count derivation below takes the last element's Index as the highest. An item
            // lacking an Index attribute makes the key selector throw.
            if (iscRsGrp != null)
            {
                iscItemList = iscRsGrp.getAllChildren.OfType<Item>().OrderBy(i => (i.Attributes.SingleOrDefault(at => at.Id == "Index")).Value.ToString(), new IComparers.NaturalStringComparer()).ToList();
            }
            if (iseRsGrp != null)
            {
                iseItemList = iseRsGrp.getAllChildren.OfType<Item>().OrderBy(i => (i.Attributes.SingleOrDefault(at => at.Id == "Index")).Value.ToString(), new IComparers.NaturalStringComparer()).ToList();
            }
            if (issRsGrp != null)
            {
                issItemList = issRsGrp.getAllChildren.OfType<Item>().OrderBy(i => (i.Attributes.SingleOrDefault(at => at.Id == "Index")).Value.ToString(), new IComparers.NaturalStringComparer()).ToList();
            }
            if (meaRsGrp != null)
            {
                meaItemList = meaRsGrp.getAllChildren.OfType<Item>().OrderBy(i => (i.Attributes.SingleOrDefault(at => at.Id == "Index")).Value.ToString(), new IComparers.NaturalStringComparer()).ToList();
            }
            if (conRsGrp != null)
            {
                conItemList = conRsGrp.getAllChildren.OfType<Item>().OrderBy(i => (i.Attributes.SingleOrDefault(at => at.Id == "Index")).Value.ToString(), new IComparers.NaturalStringComparer()).ToList();
            }
            if (ismRsGrp != null)
            {
                ismItemList = ismRsGrp.getAllChildren.OfType<Item>().OrderBy(i => (i.Attributes.SingleOrDefault(at => at.Id == "Index")).Value.ToString(), new IComparers.NaturalStringComparer()).ToList();
            }

            #endregion


            // Counts are the highest Index plus one, not the number of items, so gaps in the
            // numbering are covered: items with indexes 0, 1 and 5 give numISC "6". A null group
            // or an empty list gives "0", and because the null test comes first, a null list is
            // never dereferenced.
            string numISC = iscRsGrp == null || iscItemList.Count() == 0 ? "0" : (Convert.ToInt16(iscItemList.Last().Attributes.SingleOrDefault(at => at.Id == "Index").Value) + 1).ToString();
            string numISE = iseRsGrp == null || iseItemList.Count() == 0 ? "0" : (Convert.ToInt16(iseItemList.Last().Attributes.SingleOrDefault(at => at.Id == "Index").Value) + 1).ToString();
            string numISS = issRsGrp == null || issItemList.Count() == 0 ? "0" : (Convert.ToInt16(issItemList.Last().Attributes.SingleOrDefault(at => at.Id == "Index").Value) + 1).ToString();
            string numMEA = meaRsGrp == null || meaItemList.Count() == 0 ? "0" : (Convert.ToInt16(meaItemList.Last().Attributes.SingleOrDefault(at => at.Id == "Index").Value) + 1).ToString();
            string numCON = conRsGrp == null || conItemList.Count() == 0 ? "0" : (Convert.ToInt16(conItemList.Last().Attributes.SingleOrDefault(at => at.Id == "Index").Value) + 1).ToString();
            string numISM = ismRsGrp == null || ismItemList.Count() == 0 ? "0" : (Convert.ToInt16(ismItemList.Last().Attributes.SingleOrDefault(at => at.Id == "Index").Value) + 1).ToString();
            // Measurement output stays enabled unless the referenced PortCycleTimeMeasEnable
            // attribute exists with the exact text "false" and the IED code is "257". Any other
            // value, a missing attribute or another IED code keeps it on.
            bool PortCycleTimeMeasEnable = true;
            Attrib at_PortCycleTimeMeasEnable = ICF.Operators.DataOperators.GetReferencedElement("%$.Features.GenericSettings.PortCycleTimeMeasEnable%", IED_compilandose, false, true) as Attrib;
            if (at_PortCycleTimeMeasEnable != null && at_PortCycleTimeMeasEnable._value == "false")
            {
                if (IedCode == "257")
                {
                    PortCycleTimeMeasEnable=false;
                }
            }


            // The summary line is written to the equipment writer only outside database mode,
            // before any section text, so it heads that output.
            if (!toDBase)
            {
                // lastISC stays "0" unless GetMultiple returns a positive value; it then becomes
                // the highest ISC index, e.g. numISC "12" gives lastISC "11".
                string lastISC = "0";
                int auxlastISCBit = Convert.ToInt16(numISC);
                int numISC_8;
                numISC_8 = GetMultiple(Convert.ToInt16(numISC), 8);
                if (numISC_8 > 0)
                {
                    lastISC = (auxlastISCBit - 1).ToString();
                }
                // With measurement disabled, the MEA field is forced to 0 so the summary line
                // agrees with the MEA section skipped below. The two branches differ only in that
                // fourth field.
                if (PortCycleTimeMeasEnable == false)
                {
                    dataCFGEq.WriteLine(numISC + "," + numISE + "," + numISS + ",0," + numCON + "," + numISC_8.ToString() + "," + lastISC + ",");
                } else
                {
                    dataCFGEq.WriteLine(numISC + "," + numISE + "," + numISS + "," + numMEA + "," + numCON + "," + numISC_8.ToString() + "," + lastISC + ",");
                }
            }

            // Sections are written in the order ISC, ISE, ISS, MEA, CON, ISM, each receiving its
            // count string and sorted list. The MEA section is omitted under the same condition
            // that zeroed its count.
            WriteISCs(numISC, ref dataCFG, ref dataCFGEq, iscItemList, toDBase);
            WriteISEs(numISE, ref dataCFG, ref dataCFGEq, iseItemList, IedCode, toDBase);
            WriteISSs(numISS, ref dataCFG, ref dataCFGEq, issItemList, IedCode, toDBase);
            if (PortCycleTimeMeasEnable == true)
            {
                WriteMEAs(numMEA, ref dataCFG, ref dataCFGEq, meaItemList, toDBase);
            }
            WriteCONs(numCON, ref dataCFG, ref dataCFGEq, conItemList, toDBase);
            WriteISMs(numISM, ref dataCFG, ref dataCFGEq, ismItemList, IedCode, toDBase);


            return true;
        }

        /// <summary>
        /// Returns the numeric port text for a port type code from "0" to "3" and a symbol such as
        /// "Port2" or "X.4". An unmatched code or symbol returns an empty string, and within a case
        /// the tests stop at the first Contains match.
        /// </summary>
        private string GetNumPort(string port, string portSymbol)
        {
            string portText = string.Empty;

            switch (port)
            {
                case "0":  // Port_COMM
                    {
                        if (portSymbol.Contains("Port1"))
                            portText = "101";
                        else if (portSymbol.Contains("Port2"))
                            portText = "102";
                        else if (portSymbol.Contains("Port3"))
                            portText = "1";
                        else if (portSymbol.Contains("Port4"))
                            portText = "2";
                        break;
                    }
                case "1":  // Port_LON
                    {
                        portText = "200";
                        break;
                    }
                // Inputs map to 201 through 209 and outputs, below, to 211 through 219, by the
                // digit after the dot. For example, port "2" with symbol "DI.3" gives "204", and
                // port "3" with the same symbol gives "214".
                case "2":  // Port_COFR --> DigitalInputs
                    {
                        if (portSymbol.Contains(".0"))
                            portText = "201";
                        else if (portSymbol.Contains(".1"))
                            portText = "202";
                        else if (portSymbol.Contains(".2"))
                            portText = "203";
                        else if (portSymbol.Contains(".3"))
                            portText = "204";
                        else if (portSymbol.Contains(".4"))
                            portText = "205";
                        else if (portSymbol.Contains(".5"))
                            portText = "206";
                        else if (portSymbol.Contains(".6"))
                            portText = "207";
                        else if (portSymbol.Contains(".7"))
                            portText = "208";
                        else if (portSymbol.Contains(".8"))
                            portText = "209";
                        break;
                    }
                case "3":  // Port_COFR --> DigitalOutputs
                    {
                        if (portSymbol.Contains(".0"))
                            portText = "211";
                        else if (portSymbol.Contains(".1"))
                            portText = "212";
                        else if (portSymbol.Contains(".2"))
                            portText = "213";
                        else if (portSymbol.Contains(".3"))
                            portText = "214";
                        else if (portSymbol.Contains(".4"))
                            portText = "215";
                        else if (portSymbol.Contains(".5"))
                            portText = "216";
                        else if (portSymbol.Contains(".6"))
                            portText = "217";
                        else if (portSymbol.Contains(".7"))
                            portText = "218";
                        else if (portSymbol.Contains(".8"))
                            portText = "219";
                        break;
                    }
            }

            return portText;
        }

        #endregion


        #region __ WriteCFGFile _____________________________________________________________

        /// <summary>
        /// Writes the ISC section: the translated heading always goes to dataCFGEq, and in database
        /// mode dataCFG gets the heading plus one row per index. Entries run from 0 to numISC minus
        /// 1. ISCsList must be sorted ascending by Index, as WritePhysIEDData supplies it.
        /// </summary>
        private void WriteISCs(string numISC, ref StringWriter dataCFG, ref StringWriter dataCFGEq, List<Item> ISCsList, bool toDBase)
        {
            string text;

            text = "# " + UITextLookupConverter.Traduccion("Configuracion de las ISCs");

            dataCFGEq.WriteLine(text);

            // In database mode, dataCFG also gets the count with a translated trailing note, and a
            // column header for the rows that follow.
            if (toDBase)
            {
                dataCFG.WriteLine(text);
                dataCFG.WriteLine(numISC + ",  //" + UITextLookupConverter.Traduccion("Num ISCs en el equipo "));
                dataCFG.WriteLine("# " +  UITextLookupConverter.Traduccion("isc, alarma, filtra act., filtra desact, negada, bocina"));
            }

            // j tracks the next unconsumed item in the sorted list while i runs over every index,
            // and an item is consumed only when its Index text equals i. With numISC "0" the loop
            // never runs, so a null list is never read.
            int j = 0;

            for (int i = 0; i < Convert.ToInt16(numISC); i++)
            {
                // Example: indexes 0, 1 and 3 with numISC "4" write the items for 0 and 1, a
                // reserved entry for 2, then the item for 3.
                if ((ISCsList[j].Attributes.SingleOrDefault(at => at.Id == "Index")).Value.ToString() == i.ToString())
                {
                    string aux_alarm = (ConvertFromBoolStringToNum(ISCsList[j].Attributes.SingleOrDefault(at => at.Id == "Alarm").Value.ToString(), "0"));
                    string aux_descRed = (ISCsList[j].Attributes.SingleOrDefault(at => at.Id == "Desc_red").Value.ToString());
                    string aux_descAct = (ISCsList[j].Attributes.SingleOrDefault(at => at.Id == "OnStatedesc").Value.ToString());
                    string aux_descDes = (ISCsList[j].Attributes.SingleOrDefault(at => at.Id == "OffStatedesc").Value.ToString());
                    string aux_subs = (ISCsList[j].Attributes.SingleOrDefault(at => at.Id == "Ubic").Value.ToString());

                    // Only database mode reads the event filter, negation and sound attributes.
                    // The filters use the negating conversion with "1" as its second argument,
                    // while alarm and sound use the plain one with "0".
                    if (toDBase)
                    {
                        string aux_filtAct = (ConvertFromBoolStringToNumNeg(ISCsList[j].Attributes.SingleOrDefault(at => at.Id == "OnStateEvent").Value.ToString(), "1"));
                        string aux_filtDes = (ConvertFromBoolStringToNumNeg(ISCsList[j].Attributes.SingleOrDefault(at => at.Id == "OffStateEvent").Value.ToString(), "1"));
                        string aux_negada = (ISCsList[j].Attributes.SingleOrDefault(at => at.Id == "Negated").Value.ToString());
                        string aux_bocina = (ConvertFromBoolStringToNum(ISCsList[j].Attributes.SingleOrDefault(at => at.Id == "Sound").Value.ToString(), "0"));

                        dataCFG.WriteLine("# " + ISCsList[j].Tag);
                        dataCFG.WriteLine(i + "," + aux_alarm + "," + aux_filtAct + "," + aux_filtDes + "," + aux_negada + "," + aux_bocina + ",   //" + aux_descRed);
                    }
                    // Each ISC contributes four lines to the equipment writer: index with the
                    // Desc_red text, the on and off state texts, the alarm value, and the Ubic
                    // value.
                    dataCFGEq.WriteLine(i + "," + aux_descRed + ",");
                    dataCFGEq.WriteLine(aux_descAct + "," + aux_descDes + ",");
                    dataCFGEq.WriteLine(aux_alarm + ",");
                    dataCFGEq.WriteLine(aux_subs + ",");
                    j++;
                }
                else
                {
                    // A missing index gets a zero row in database mode and a four-line reserved
                    // entry in the equipment output, so every index, present or not, occupies the
                    // same number of lines.
                    if (toDBase)
                    {
                        dataCFG.WriteLine(i + ",0,0,0,0,0,");
                    }
                    dataCFGEq.WriteLine(i + ",RESERVA ISC " + i + ",");
                    dataCFGEq.WriteLine("ON,OFF,");
                    dataCFGEq.WriteLine("0,");
                    dataCFGEq.WriteLine("POS_EQ,");
                }
            }
        }
        #endregion
    }
}
