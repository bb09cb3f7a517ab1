/*
 * Turns lists of configured ISE, ISS and MEA items into comma-separated text in two writers: a
 * configuration stream (dataCFG), written only when toDBase is true, and an editor stream
 * (dataCFGEq), which is always written. Each method walks slot numbers from 0 to a count given as
 * a string, with a cursor into an item list that must be sorted by ascending "Index". A slot whose
 * index matches the cursor item is filled from that item's attributes; any other slot gets a fixed
 * reserve record. Calls append in order, so the caller sets the section order in the output.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;


namespace LogicBuildSpace
{
	public partial class LogicBuild
        {
        #region Crear stream writers
        /// <summary>
        /// Writes one ISE record per slot to each writer; numISE must parse as an Int16, and zero
        /// or a negative count writes only the headers.
        /// </summary>
        private void WriteISEs(string numISE, ref StringWriter dataCFG, ref StringWriter dataCFGEq, List<Item> ISEsList, string dirEq, bool toDBase)
        {
            // The same translated "# " header opens the section in both streams, but the count and
            // column legend go only to the configuration stream.
            string ISE_TEXT = "# " + UITextLookupConverter.Traduccion("Configuracion de las ISEs");
            dataCFGEq.WriteLine(ISE_TEXT);
            if (toDBase)
            {
                dataCFG.WriteLine(ISE_TEXT);
                dataCFG.WriteLine(numISE + ",  //" + UITextLookupConverter.Traduccion("Num ISEs en el equipo "));
                dataCFG.WriteLine("# " + UITextLookupConverter.Traduccion("ise, isc Est (dir,isc), time, neg, isc OK (dir, isc), isc Fail (dir, isc)"));
                dataCFG.WriteLine("# " + UITextLookupConverter.Traduccion("doble, num blqs..."));
            }


            // n advances only when an item is consumed, so items out of Index order, or with a
            // duplicate Index, stop matching and leave every later slot as reserve.
            int n = 0;
            // These defaults are overwritten only in the toDBase branch, which is also the only
            // place they are read.
            string DirSPSd = dirEq + ",-1";
            string DirCircRd = DirSPSd; ;
            string DirCircFd = DirSPSd; ;


            for (int i = 0; i < Convert.ToInt16(numISE); i++)
            {
                // Index is compared as text, so an item with Index "2" fills slot 2 only after
                // slots 0 and 1 were handled; an Index at or above numISE is never written.
                if (n < ISEsList.Count && ISEsList[n].Attributes.SingleOrDefault(at => at.Id == "Index").Value.ToString() == i.ToString())
                {
                    if (toDBase)
                    {
                        dataCFG.WriteLine("# " + ISEsList[n].Tag);
                        // Each SingleOrDefault lookup here expects exactly one match; a missing or
                        // repeated attribute name makes the chained member access throw.
                        DirSPSd = GetDirSignalInCPTs(ISEsList[n].ComplexAttributes.SingleOrDefault(cp => cp.Name == "SignalEstadoMando").Attributes.SingleOrDefault(at => at.Name == "IEDSignalEstadoRef")._value, dirEq);


                        string AuxTimer = ISEsList[n].Attributes.SingleOrDefault(at => at.Name == "TiempoFallo").Value.ToString();
                        string AuxNeg = ConvertFromBoolStringToNum(ISEsList[n].ComplexAttributes.SingleOrDefault(cp => cp.Name == "SignalEstadoMando").Attributes.SingleOrDefault(at => at.Id == "Negado").Value.ToString(), "0");


                        DirCircRd = GetDirSignalInCPTs(ISEsList[n].ComplexAttributes.SingleOrDefault(cp => cp.Name == "SignalMandoOK").Attributes.SingleOrDefault(at => at.Name == "IEDSignalOKRef")._value, dirEq);
                        DirCircFd = GetDirSignalInCPTs(ISEsList[n].ComplexAttributes.SingleOrDefault(cp => cp.Name == "SignalMandoFallo").Attributes.SingleOrDefault(at => at.Name == "IEDSignalFalloRef")._value, dirEq);
                        string AuxDble = ConvertFromBoolStringToNum(ISEsList[n].Attributes.SingleOrDefault(at => at.Id == "Doble").Value.ToString(), "0");
                        // GenerateBlocks holds both GenerateBlock complex children, used here, and
                        // a TituloVentana attribute, read further down for the editor stream.
                        System.Collections.Generic.List<ComplexAttrib> listOfComplexAttributes = ISEsList[n].ListComplexAttributes.SingleOrDefault(lc => lc.Name == "GenerateBlocks").getAllChildren.OfType<ComplexAttrib>().Where(ca => ca.Name == "GenerateBlock").ToList<ComplexAttrib>();
                        string AuxResp = ISEsList[n].Attributes.SingleOrDefault(at => at.Id == "TipoRespuesta").Value.ToString();
                        string AuxNumGen = "0";
                        // The block count is written before the address and negation pairs, so a
                        // reader can tell how many pairs follow.
                        if (listOfComplexAttributes != null && listOfComplexAttributes.Count() > 0)
                        {
                            int temp = listOfComplexAttributes.Count();
                            AuxNumGen = temp.ToString();
                            string aux = string.Empty;
                            for (int j = 0; j < listOfComplexAttributes.Count(); j++)
                            {
                                string Aux1 = GetDirSignalInCPTs(listOfComplexAttributes[j].Attributes.SingleOrDefault(at => at.Name == "IEDGenBlockRef")._value, dirEq);
                                string Aux2 = ConvertFromBoolStringToNum(listOfComplexAttributes[j].Attributes.SingleOrDefault(at => at.Id == "Negado").Value.ToString(), "0");
                                aux = aux + Aux1 + "," + Aux2 + ",";
                            }

                            // For two blocks the line reads "i,<state addr>,timer,neg,<ok
                            // addr>,<fail addr>,doble,2,a1,n1,a2,n2,resp," and keeps the trailing
                            // comma.
                            dataCFG.WriteLine(i.ToString() + "," + DirSPSd + "," + AuxTimer + "," + AuxNeg + "," + DirCircRd + "," + DirCircFd + "," + AuxDble + "," + AuxNumGen + "," + aux + AuxResp + ",");
                        }
                        else
                        {
                            // With no blocks the count field is "0" and the response type follows
                            // it directly.
                            dataCFG.WriteLine(i.ToString() + "," + DirSPSd + "," + AuxTimer + "," + AuxNeg + "," + DirCircRd + "," + DirCircFd + "," + AuxDble + "," + AuxNumGen + "," + AuxResp + ",");
                        }
                    }

                    //write HMIEditor File

                    string AuxTxtseE = ISEsList[n].Attributes.SingleOrDefault(at => at.Id == "Desc_red").Value.ToString();
                    // This and the BlockSignals lookup run even when toDBase is false, so both
                    // lists must exist on every ISE item.
                    string AuxTxtmE = ISEsList[n].ListComplexAttributes.SingleOrDefault(lc => lc.Name == "GenerateBlocks").getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "TituloVentana").Value.ToString();

                    System.Collections.Generic.List<ComplexAttrib> TOtherSignals = ISEsList[n].ListComplexAttributes.SingleOrDefault(lc => lc.Name == "BlockSignals").getAllChildren.OfType<ComplexAttrib>().Where(ca => ca.Name == "BlockSignal").ToList<ComplexAttrib>();

                    //HMIEditor ise
                    dataCFGEq.WriteLine(i.ToString() + "," + AuxTxtseE + ",");
                    dataCFGEq.WriteLine(AuxTxtmE + ",");
                    // Each block signal adds one "address,negation,text," line after the count.
                    if (TOtherSignals != null && TOtherSignals.Count() > 0)
                    {
                        int temp = TOtherSignals.Count();
                        dataCFGEq.WriteLine(temp.ToString() + ",");
                        for (int j = 0; j < TOtherSignals.Count(); j++)
                        {
                            string Aux1 = GetDirSignalInCPTs(TOtherSignals[j].Attributes.SingleOrDefault(at => at.Name == "IEDSignalBlockRef")._value, dirEq);
                            string Aux2 = ConvertFromBoolStringToNum(TOtherSignals[j].Attributes.SingleOrDefault(at => at.Id == "Negado").Value.ToString(), "0");
                            string Aux3 = TOtherSignals[j].Attributes.SingleOrDefault(at => at.Id == "Texto").Value.ToString();
                            dataCFGEq.WriteLine(Aux1 + "," + Aux2 + "," + Aux3 + ",");
                        }
                    }
                    else
                    {
                        dataCFGEq.WriteLine("0,");
                    }


                    // The cursor moves only after both streams have been written for this item.
                    n++;
                }
                else
                {
                    // The reserve line keeps the same field positions as a configured ISE:
                    // dirEq,-1 in all three address fields, 500 in the timer field, doble 1, zero
                    // blocks and response 0.
                    if (toDBase)
                        dataCFG.WriteLine(i.ToString() + "," + dirEq + ",-1,500,0," + dirEq + ",-1," + dirEq + ",-1,1,0,0,");
                    // Reserve editor records keep the three-line shape, with a zero block-signal
                    // count.
                    dataCFGEq.WriteLine(i.ToString() + ",RESERVA ISE " + (i).ToString() + ",");
                    dataCFGEq.WriteLine("MANDO RESERVA ISE,");
                    dataCFGEq.WriteLine("0,");
                }
            }

        }



        /// <summary>
        /// Follows the same cursor-and-reserve pattern as WriteISEs, but writes one configuration
        /// line and one editor line per slot.
        /// </summary>
        private void WriteISSs(string numISS, ref StringWriter dataCFG, ref StringWriter dataCFGEq, List<Item> ISSsList, string dirEq, bool toDBase)
        {
            string ISS_TEXT = "# " + UITextLookupConverter.Traduccion("Configuracion de las ISSs");
            dataCFGEq.WriteLine(ISS_TEXT);
            if (toDBase)
            {
                dataCFG.WriteLine(ISS_TEXT);
                dataCFG.WriteLine(numISS + ",  //" + UITextLookupConverter.Traduccion("Num ISSs en el equipo "));
                dataCFG.WriteLine("# " + UITextLookupConverter.Traduccion("escritura de salida,señal dig(equipo,nº señal),tiempo,negada,analog"));
            }




            int n = 0;
            // dirSPSd is not reset per index. A reserve slot always writes "dirEq,-1" instead of
            // the last configured signal address.
            string dirSPSd = dirEq + ",-1";
            for (int i = 0; i < Convert.ToInt16(numISS); i++)
            {
                // Items must be sorted by Index in the same way; any item that fails to match
                // leaves all later slots as reserve.
                if (n < ISSsList.Count && ISSsList[n].Attributes.SingleOrDefault(at => at.Id == "Index").Value.ToString() == i.ToString())
                {

                    if (toDBase)
                    {
                        dataCFG.WriteLine("# " + ISSsList[n].Tag);
                        dirSPSd = GetDirSignalInCPTs(ISSsList[n].ComplexAttributes.SingleOrDefault(cp => cp.Name == "SignalISS").Attributes.SingleOrDefault(at => at.Name == "IEDSignalISSRef")._value, dirEq);

                        //SPSVariables de cfg 
                        string AuxTimer = ISSsList[n].Attributes.SingleOrDefault(at => at.Id == "Timeout").Value.ToString();
                        string AuxNeg = ConvertFromBoolStringToNum(ISSsList[n].ComplexAttributes.SingleOrDefault(cp => cp.Name == "SignalISS").Attributes.SingleOrDefault(at => at.Id == "Negado").Value.ToString(), "0");
                        string AuxAnalog = "0";
                        // The analog field is always "0", so each record reads
                        // "i,<addr>,timeout,neg,0,".
                        dataCFG.WriteLine(i.ToString() + "," + dirSPSd + "," + AuxTimer + "," + AuxNeg + "," + AuxAnalog + ",");
                    }

                    //HMIEditor iss
                    string AuxTxtssE = ISSsList[n].Attributes.SingleOrDefault(at => at.Id == "Desc_red").Value.ToString();
                    dataCFGEq.WriteLine(i.ToString() + "," + AuxTxtssE + ",");

                    n++;
                }
                else
                {
                    // The reserve line puts dirEq,-1 in the address fields, 500 in the timeout
                    // field, then 0 for both negation and analog.
                    if (toDBase)
                        dataCFG.WriteLine(i.ToString() + "," + dirEq + ",-1,500,0,0,");
                    dataCFGEq.WriteLine(i.ToString() + ",RESERVA ISS " + i.ToString() + ",");
                }
            }
        }

        /// <summary>
        /// Unlike the other two writers, this takes no equipment address, and its configuration
        /// lines carry no slot index, so a record's position alone identifies its MEA.
        /// </summary>
        private void WriteMEAs(string numMEAs, ref StringWriter dataCFG, ref StringWriter dataCFGEq, List<Item> MEAsList, bool toDBase)
        {
            string MEA_TEXT = "# " + UITextLookupConverter.Traduccion("Configuracion de las MEAs");
            dataCFGEq.WriteLine(MEA_TEXT);
            if (toDBase)
            {
                dataCFG.WriteLine(MEA_TEXT);
                dataCFG.WriteLine("# " + UITextLookupConverter.Traduccion("MEA * FACTOR = Valor real"));
                // Here the legend comes before the count, which is the reverse of the ISE and ISS
                // sections.
                dataCFG.WriteLine(numMEAs + ",  //" + UITextLookupConverter.Traduccion("Num MEAs en el equipo "));
                dataCFG.WriteLine("# " + UITextLookupConverter.Traduccion("Factor Conversion") + "," + UITextLookupConverter.Traduccion("Origen"));
            }

            int n = 0;

            for (int i = 0; i < Convert.ToInt16(numMEAs); i++)
            {
                if (n < MEAsList.Count && MEAsList[n].Attributes.SingleOrDefault(at => at.Id == "Index").Value.ToString() == i.ToString())
                {
                    // All five attributes are read before the toDBase check, so every configured
                    // MEA needs them even when only the editor stream is written.
                    string AuxDir = MEAsList[n].Attributes.SingleOrDefault(at => at.Id == "FactorConversion").Value.ToString();
                    string AuxOrg = MEAsList[n].Attributes.SingleOrDefault(at => at.Id == "Origen").Value.ToString();
                    string AuxTxt = MEAsList[n].Attributes.SingleOrDefault(at => at.Id == "Desc_red").Value.ToString();
                    string AuxLimInf = MEAsList[n].Attributes.SingleOrDefault(at => at.Id == "Limite_Inferior").Value.ToString();
                    string AuxLimSup = MEAsList[n].Attributes.SingleOrDefault(at => at.Id == "Limite_Superior").Value.ToString();

                    if (toDBase)
                    {
                        dataCFG.WriteLine("# " + MEAsList[n].Tag);
                        // Each configured MEA adds a "# tag" comment line and then
                        // "factor,origin,".
                        dataCFG.WriteLine(AuxDir + "," + AuxOrg + ",");
                    }
                    dataCFGEq.WriteLine(i.ToString() + "," + AuxTxt + ",");


                    // The limits are parsed as doubles with the current culture; only when both
                    // are zero are they left out, so "0" and "100" gives "factor,origin,0,100,".
                    if (Convert.ToDouble(AuxLimInf) == 0 && Convert.ToDouble(AuxLimSup) == 0)
                    {
                        dataCFGEq.WriteLine(AuxDir + "," + AuxOrg + ",");
                    }
                    else
                    {
                        dataCFGEq.WriteLine(AuxDir + "," + AuxOrg + "," + AuxLimInf + "," + AuxLimSup + ",");
                    }
                    n++;
                }
                else
                {
                    // Reserve MEAs get factor 1.0 and origin 0.0 in both streams, and their editor
                    // record keeps the same two-line shape.
                    if (toDBase)
                        dataCFG.WriteLine("1.0,0.0,");
                    dataCFGEq.WriteLine(i.ToString() + ",RESERVA MEA " + i.ToString() + ",");
                    dataCFGEq.WriteLine("1.0,0.0,");
                }
            }
        }




        #endregion

    }
}
