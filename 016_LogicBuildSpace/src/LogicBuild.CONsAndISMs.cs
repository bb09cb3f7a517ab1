/*
 * Builds text configuration blocks for CON and ISM entries and writes them into two StringWriters.
 * The writes to dataCFG happen only when toDBase is set, while dataCFGEq always gets the CON
 * entries. WriteCONs and WriteISMs walk slot numbers from zero up to the declared count. They
 * advance a single cursor through an item list that must already be sorted by its Index attribute.
 * The Haz methods take a parameter string, reduce it with EntreParent, split it and hand the
 * values to GetDirSignalInCPTs or WriteISCs.
 */
using Microsoft.Practices.Prism.Modularity;
using System;
using System.Collections.Generic;
using Cymemex.Common.Infrastructure;
using System.IO;
using System.Linq;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.IComparers;
using Cymemex.Common.ResourceLibrary.Translation;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        /// <summary>
        /// The cursor only advances on a match, so the list must hold ascending, unique Index
        /// values. For example, with Indexes 1 and 3 and four slots, slots 0 and 2 become reserve
        /// entries and slots 1 and 3 use the items. An item whose Index is at or above the count is
        /// never written.
        /// </summary>
        private void WriteCONs(string numCONs, ref StringWriter dataCFG, ref StringWriter dataCFGEq, List<Item> CONsList, bool toDBase)
        {
            string TextoAux = "# " + UITextLookupConverter.Traduccion("Configuracion de las CONs");
            dataCFGEq.WriteLine(TextoAux);

            if (toDBase)
            {
                dataCFG.WriteLine(TextoAux);
                dataCFG.WriteLine("# " + UITextLookupConverter.Traduccion("CON * FACTOR = Valor real"));
                dataCFG.WriteLine(numCONs + ",  //" + UITextLookupConverter.Traduccion("Num CONs en el equipo "));
                dataCFG.WriteLine("# " + UITextLookupConverter.Traduccion("Factor Conversion") + "," + UITextLookupConverter.Traduccion("Origen"));
            }

            var icon = 0;

            // numCONs is parsed as a 16-bit integer on each pass, so a non-numeric count throws.
            for (var i = 0; i < Convert.ToInt16(numCONs); i++)
            {

                // The match is a string comparison, so an Index stored as "01" does not match slot
                // 1.
                if (icon < CONsList.Count && CONsList[icon].Attributes.SingleOrDefault(at => at.Id == "Index").Value.ToString() == i.ToString())
                {
                    string signalN = CONsList[icon].Attributes.SingleOrDefault(at => at.Id == "Desc_red").Value.ToString();
                    string factorC = CONsList[icon].Attributes.SingleOrDefault(at => at.Id == "FactorConversion").Value.ToString();
                    string origen = CONsList[icon].Attributes.SingleOrDefault(at => at.Id == "Origen").Value.ToString();

                    if (toDBase)
                    {
                        dataCFG.WriteLine("# " + CONsList[icon].Tag);
                        dataCFG.WriteLine(factorC + "," + origen + ",");
                    }
                    dataCFGEq.WriteLine(i.ToString() + "," + signalN + ",");
                    dataCFGEq.WriteLine(factorC + "," + origen + ",");

                    icon++;
                }
                else
                {

                    if (toDBase)
                    {
                        // Reserve slots get factor 1.0 and origin 0.0 so every slot index still
                        // has a line pair.
                        dataCFG.WriteLine("1.0,0.0,");
                    }
                    dataCFGEq.WriteLine(i.ToString() + ",RESERVA CON " + i.ToString() + ",");
                    dataCFGEq.WriteLine("1.0,0.0,");
                }

            }
        }


        private void WriteISMs(string numISMs, ref StringWriter dataCFG, ref StringWriter dataCFGEq, List<Item> ISMsList, string dirEq, bool toDBase)
        {

            // If the database format is off or the count is zero, nothing is written to either
            // writer, not even the header.
            if (!toDBase || Convert.ToInt16(numISMs)==0)
            {
                return;
            }
            string TextoAux = "# " + UITextLookupConverter.Traduccion("Configuracion de las ISMs");

            dataCFG.WriteLine(TextoAux);
            dataCFGEq.WriteLine(TextoAux);

            dataCFG.WriteLine(numISMs + ",  //" + UITextLookupConverter.Traduccion("Num ISMs en el equipo "));
            dataCFG.WriteLine("# " + UITextLookupConverter.Traduccion("ism, dir, mea"));

            var icon = 0;
            var DirAndCTPEntrada = dirEq + ",-1";
            for (var i = 0; i < Convert.ToInt16(numISMs); i++)
            {

                if (icon < ISMsList.Count && ISMsList[icon].Attributes.SingleOrDefault(at => at.Id == "Index").Value.ToString() == i.ToString())
                {
                    dataCFG.WriteLine("# " + ISMsList[icon].Tag);

                    // Resolves the item's SignalISM reference into an "address,index" pair, using
                    // dirEq as the fallback address.
                    DirAndCTPEntrada = GetDirSignalInCPTs(ISMsList[icon].ComplexAttributes.SingleOrDefault(cp => cp.Name == "SignalISM").Attributes.SingleOrDefault(at => at.Name == "IEDSignalISMRef")._value, dirEq);

                    dataCFG.WriteLine(i.ToString() + "," + DirAndCTPEntrada + ",");
                    icon++;
                }
                else
                {
                    // A slot with no item keeps the equipment address and uses -1 as its input
                    // index.
                    dataCFG.WriteLine(i.ToString() + "," + dirEq + ",-1,");
                }

            }


        }

        /// <summary>
        /// The comparison ignores case, so "True" gives "1". Any other text returns defaultValue.
        /// When defaultValue is empty, the method instead returns "??", logs an error at the
        /// current build line and clears UltimaOperFuncOK.
        /// </summary>
        private string ConvertFromBoolStringToNum(string boolString, string defaultValue)
        {
            if (boolString.ToLower().Equals("true"))
            {
                return "1";
            }
            else if (boolString.ToLower().Equals("false"))
            {
                return "0";
            }
            else
            {
                if (defaultValue.Length == 0)
                {
                    AñadeAListaAvisosDeveloper("No se encontro ni 'true' ni 'false': " + boolString, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return "??";
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// Same as ConvertFromBoolStringToNum with the mapping inverted, so "false" gives "1" and
        /// "true" gives "0".
        /// </summary>
        private string ConvertFromBoolStringToNumNeg(string boolString, string defaultValue)
        {
            if (boolString.ToLower().Equals("false"))
            {
                return "1";
            }
            else if (boolString.ToLower().Equals("true"))
            {
                return "0";
            }
            else
            {
                if (defaultValue.Length == 0)
                {
                    AñadeAListaAvisosDeveloper("No se encontro ni 'true' ni 'false': " + boolString, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return "??";
                }
                else
                {
                    return defaultValue;
                }
            }
        }

        /// <summary>
        /// Returns "address,index". The address comes from the ListIEDs dictionary entry keyed by
        /// the parent Tag of the referenced Item, or from currentIEDdir when there is no entry. A
        /// reference that does not resolve to an Item yields currentIEDdir and -1, for example
        /// "256,-1" with the default.
        /// </summary>
        public string GetDirSignalInCPTs(string IEDSignalRef, string currentIEDdir = "256")
        {
            DataUnit IEDSelected = DataOperators.GetReferencedElement(IEDSignalRef, IED_compilandose);
            var dirIED = currentIEDdir;
            var indexCPT = "-1";

            if (IEDSelected!= null && IEDSelected is Item)
            {
                var nameIED = IEDSelected.Parent.Tag;
                dirIED = GetValueFromDicco("ListIEDs", nameIED);
                if (string.IsNullOrEmpty(dirIED)) {
                    dirIED = currentIEDdir;
                }
                indexCPT = ((IEDSelected as Item).Attributes.SingleOrDefault(at => at.Id == "Index").Value).ToString();

                // An empty Index falls back to -1 so the pair always has two fields.
                if (string.IsNullOrEmpty(indexCPT))
                {
                    indexCPT = "-1";
                }

            }


            return dirIED + ","+ indexCPT;
        }

        public string HazGetDirAndSignalInCPT(string s)
        {
            // The first parameter is the signal reference and the second is the fallback address.
            // Both are passed through ObtValor before use.
            s = EntreParent(s);
            var listaParams = s.SpecialSplitCSVParam();

            var DirAndSignalInCPT = GetDirSignalInCPTs(
                                                        ObtValor(listaParams[0]),
                                                        ObtValor(listaParams[1])
                                                      );


            return DirAndSignalInCPT;
        }

        public string HazWriteISCsInDBaseFormat(string s)
        {
            s = EntreParent(s);
             var writeThreshold = true;
                var listaParams = s.SpecialSplitCSVParam();
            var IICFElementFound = GetIICFElementFromString(listaParams[0], IED_compilandose);
            if (IICFElementFound != null)
            {
                var dataCFG = new StringWriter();
                var dataCFGEq = new StringWriter();
                // Only "false", in any case, turns thresholds off. Any other value keeps them on.
                if (listaParams[1].ToLower() == "false")
                {
                    writeThreshold = false;
                }

                // The natural comparer sorts Index "10" after "2", not before it.
                var ISCList = (IICFElementFound as DataUnit).getAllChildren.OfType<Item>().OrderBy(it => it.Attributes.SingleOrDefault(at => at.Id == "Index").Value.ToString(), new NaturalStringComparer()).ToList();
                // The value passed on is the highest Index as text, not the item count, so Indexes
                // 0, 1 and 2 give "2".
                var numISCs = (ISCList.Count() == 0 ? "0" : ISCList.Last().Attributes.SingleOrDefault(at => at.Id == "Index").Value.ToString());
                WriteISCs(numISCs, ref dataCFG, ref dataCFGEq, ISCList, writeThreshold);
                
                
                // Only the database-format text is returned, and the equipment writer's content is
                // dropped.
                return dataCFG.ToString();

            }
            // An empty string is returned when the first parameter does not resolve to an element.
            return "";
        }
    }
}
