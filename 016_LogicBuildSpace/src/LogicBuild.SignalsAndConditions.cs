/*
 * Implements script functions for the logic build. Each Haz* method takes the raw call text,
 * strips the outer parentheses with EntreParent, resolves its arguments against the IED being
 * compiled (IED_compilandose) through Zpath or reference lookups, and returns its result as a
 * string. Several methods return only a status such as "array:OK" and leave their real output in
 * the shared IntMemBlock or Uint32MemBlock fields as 16-bit signal masks, for later build steps to
 * read. Most failures are logged with AñadeAListaAvisosDeveloper and flagged by setting
 * UltimaOperFuncOK to false. The condition functions compare values resolved by ObtValor and
 * return "true" or "false" as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Diagnostics;

using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using Xceed.Wpf.Toolkit;
using ICSharpCode.SharpZipLib;

using Cymemex.Common.Infrastructure;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.TracerScreen;
using ProgrammableLogicModule;
using Microsoft.Practices.Prism.Events;

using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

using System.Security.Cryptography;


using System.IO.Compression;

namespace LogicBuildSpace
{
    public partial class LogicBuild : IModule
    {
        #region Funciones del nuevo sistema en el que el parámetro de entrada es

        /// <summary>
        /// Builds a contact mask in a fresh 128-word IntMemBlock from the attributes matched by the
        /// Zpath argument. Each match whose value is not "true" gets a bit; the mask moves two
        /// positions left per match. After 16 matches it resets to 0x8000 and moves to the next
        /// word. Each match is cast to Attrib, so a match of any other type throws into the catch.
        /// </summary>
        String HazGetConnectArray(String s)
        {
            try
            {

                s = EntreParent(s);

                IEnumerable<IICFElement> matches;

                matches = ZpathOperators.ZPathEvaluate(s, IED_compilandose);

                // With no matches the method returns before IntMemBlock is replaced. The previous
                // buffer stays in place and UltimaOperFuncOK is left unchanged.
                if (matches == null || matches.Count() == 0)
                {
                    return "array:FAIL";
                }

                IntMemBlock = new UInt32[128];

                int ixIntMemBlock = 0;
                uint Mask = 0x8000;
                int nbitsorden = 0;

                //Clear memory
                for (int ix = 0; ix < 128; ix++)
                {
                    IntMemBlock[ix] = 0;
                }


                foreach (IICFElement item in matches)
                {
                    // A null Value makes the whole null-conditional chain null, which is not
                    // "true", so a missing value is treated like a contact at 0 and sets the bit.
                    if (((Attrib)item).Value?.ToString().Trim() != "true")
                    {
                        //Contact is set to 0
                        IntMemBlock[ixIntMemBlock] |= Mask;
                    }

                    Mask = Mask << 2;
                    nbitsorden++;

                    // A word is logged only when its 16th match completes it, so the last, partly
                    // filled word is never logged here.
                    if (nbitsorden > 15)
                    {
                        PrintIndentLogLastBlock("Mask " + ixIntMemBlock + ": 0x" + IntMemBlock[ixIntMemBlock].ToString("X4"));
                        nbitsorden = 0;
                        Mask = 0x8000;
                        ixIntMemBlock++;
                    }
                }
                return "array:OK";


            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazGetConnectArray - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);

                UltimaOperFuncOK = false;
                return "array:FAIL";
            }
        }

        /// <summary>
        /// Builds a signal bit mask in IntMemBlock. The arguments are a reference path and an
        /// optional word count, which defaults to 128. Every descendant Item of the referenced
        /// element whose CanSetValue is not "true" is looked up in DIGSIGDICCO to get its numeric
        /// identifier. The identifier sets bit id % 16 in word id / 16. For example, identifier 37
        /// sets bit 5 of word 2.
        /// </summary>
        String HazGetSignalsWithValue(String s)
        {
            try
            {
                s = EntreParent(s);

                int NumElements = 128;

                string value = string.Empty;

                int Element = 0;
                int Bit = 0;


                string[] PArray = s.SpecialSplitCSVParam(false);
                string ref32path = PArray[0];
                if (PArray.Count() > 1)
                {
                    // The count must parse as Int16, or the conversion throws into the catch.
                    NumElements = Convert.ToInt16(PArray[1]);
                }

                IntMemBlock = new UInt32[NumElements];
                System.Array.Clear(IntMemBlock, 0, IntMemBlock.Length);


                IEnumerable<Item> items = DataOperators.GetReferencedElement(ref32path, IED_compilandose)
                    .GetAllChildrenDeep()
                    .OfType<Item>()
                    .Where(it => it.CanSetValue != "true");

                foreach (var item in items)
                {
                    value = GetValueFromDicco(DIGSIGDICCO, DataOperators.GetReferenceToElement(item, IED_compilandose));

                    // Items that get no value from the lookup are skipped and leave the mask
                    // unchanged.
                    if (value != null)
                    {
                        Element = Math.DivRem(Convert.ToInt16(value), 16, out Bit);

                        // This guards the upper bound. An identifier of NumElements * 16 or more
                        // logs an error and fails the whole call, leaving the mask only partly
                        // filled.
                        if (Element >= IntMemBlock.Length)
                        {
                            AñadeAListaAvisosDeveloper("Signal's private identifier is greater than expected. Id signal:" + value + "  Max expected value: " + IntMemBlock.Length * 16, ERROR, this.CurrentBuildElement.Linea);

                            UltimaOperFuncOK = false;
                            return "array:FAIL";
                        }

                        // The word is converted to UInt16 before BitInt is applied, so each word
                        // must stay within 16 bits. A larger value makes Convert throw into the
                        // catch.
                        IntMemBlock[Element] = BitInt(System.Convert.ToUInt16(IntMemBlock[Element]), Bit, 1);
                        PrintIndentLogLastBlock("Signal " + value + " Mask: " + Element + " Bit: " + Bit + "\r\n");
                    }
                }

                for (int ix = 0; ix < NumElements; ix++)
                {
                    PrintIndentLogLastBlock("Mask " + ix + ": 0x" + IntMemBlock[ix].ToString("X4") + "\r\n");
                }
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazGetConnectArray - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);

                UltimaOperFuncOK = false;
                return "array:FAIL";
            }

            return "array:OK";
        }


        /// <summary>
        /// Returns the numeric identifier of an analog signal. The three quoted arguments are a
        /// base path, a relative path to the identifier text and a relative path to the type text.
        /// The identifier is read as hexadecimal. Bit 15 is added when the type is not "FLOAT32":
        /// "1A2B" with another type gives 6699 | 32768 = 39467.
        /// </summary>
        string HazGetAnalogId(string s)
        {
            int Return = 0;

            try
            {
                // Reset on every call so that only this call's syntax errors are reported.
                // Exceptions caught below do not set this flag.
                ErrorSintacticoParamFunc = false;

                if (!CheckParentesisLlaves(s))
                {
                    ErrorSintacticoParamFunc = true;
                    UltimaOperFuncOK = false;
                    return "";
                }

                s = EntreParent(s);

                string[] Params = TextOperators.SplitCSV(s);

                if (Params.Length != 3)
                {
                    ErrorSintacticoParamFunc = true;
                    UltimaOperFuncOK = false;
                    return "";
                }

                Params[0] = Params[0].Trim();
                Params[1] = Params[1].Trim();
                Params[2] = Params[2].Trim();

                // Drops the first and last character of each argument, which are the enclosing
                // quotes. An argument shorter than two characters throws into the catch.
                Params[0] = Params[0].Substring(1, Params[0].Length - 2);
                Params[1] = Params[1].Substring(1, Params[1].Length - 2);
                Params[2] = Params[2].Substring(1, Params[2].Length - 2);

                // Drops the first two characters of the resolved text. IntermediateValue keeps the
                // text at this stage with a leading space, before any further trimming.
                string analogId = ZpathOperators.ZpathObtResultado("#" + Params[0] + "/" + Params[1] + "#").Trim().Substring(2);
                IntermediateValue = " " + analogId;
                // Text longer than four characters loses two more leading characters, so "001A2B"
                // is parsed as "1A2B".
                if (analogId.Length > 4)
                {
                    analogId = analogId.Substring(2);
                }

                Return = Convert.ToInt32(analogId, 16);

                if (!ZpathOperators.ZpathObtResultado("#" + Params[0] + "/" + Params[2] + "#").Trim().Equals("FLOAT32"))
                {
                    Return |= 1 << 15;
                }

                return Return.ToString();

            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - AnalogId - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }


        /// <summary>
        /// Returns the zero-based position of an element among its parent's children. An optional
        /// second argument, used only when there are exactly two, picks the order: "order", "desc"
        /// or "intID", matched exactly. Any other value keeps the parent's own order. LINQ OrderBy
        /// is stable, so ties keep their original relative order.
        /// </summary>
        string HazGetIdIndirectByPos(String s)
        {
            DataUnit du;
            int position = 0;

            try
            {
                s = EntreParent(s);

                string[] PArray = s.SpecialSplitCSVParam(false);
                string mode = PArray.Count() == 2 ? PArray[1] : string.Empty;

                IICFElement elem = GetIICFElementFromString(PArray[0], IED_compilandose);

                // An unresolved element returns "0", which cannot be told apart from a
                // first-position result. An element that is not a DataUnit leaves du null, and
                // reading du.Parent throws into the catch.
                if (elem != null)
                {
                    du = elem as DataUnit;

                    IEnumerable<DataUnit> orderElements = new List<DataUnit>();

                    switch (mode)
                    {
                        case "order":
                            orderElements = du.Parent.getAllChildren.OrderBy(node => node.Order).ToList();
                            break;

                        case "desc":
                            orderElements = du.Parent.getAllChildren.OrderBy(at => at.Desc).ToList();
                            break;

                        case "intID":
                            orderElements = du.Parent.getAllChildren.OrderBy(node => node.IntId).ToList();
                            break;

                        default:
                            orderElements = du.Parent.getAllChildren;
                            break;
                    }

                    // If the element is not found among the siblings, the loop runs to the end and
                    // the result equals the sibling count.
                    foreach (var item in orderElements)
                    {
                        if (item.Equals(elem))
                        {
                            break;
                        }
                        position++;
                    }
                }

                return position.ToString();
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazGetIdIndirectByPos - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }


        /// <summary>
        /// Returns how many earlier siblings share the exact runtime type of the first Zpath match.
        /// An optional second argument restricts the siblings to those with that Stereotype. For
        /// siblings [A:T1, B:T2, C:T1] and item C the result is 1, because B is skipped.
        /// </summary>
        String HazGetPositionInBrothersSameKind(String z)
        {

            try
            {
                z = EntreParent(z);

                string stereotype = "";
                IEnumerable<DataUnit> dataUnits = null;

                string[] dataParams = z.SpecialSplitCSVParam(true);

                if (dataParams.Length == 2)
                {
                    stereotype = dataParams[1].Trim();
                }


                string path = dataParams[0].Trim();


                IEnumerable<IICFElement> matches = ZpathOperators.ZPathEvaluate(path, IED_compilandose);

                // An empty match logs an error but leaves UltimaOperFuncOK unchanged, so callers
                // see only the empty result.
                if (matches == null || matches.Count() == 0)
                {
                    AñadeAListaAvisosDeveloper("Build - HazGetPositionBetweenBrothersSameKind - No se encuentra nada en la ruta: \"" + path +"\"", ERROR, this.CurrentBuildElement.Linea);
                    return "";
                }

                IICFElement item = matches.ElementAt(0);


                if (string.IsNullOrEmpty(stereotype))
                {
                    dataUnits = (item as DataUnit).Parent.getAllChildren;
                }
                else
                {
                    dataUnits = (item as DataUnit).Parent.getAllChildren.Where(att => att.Stereotype == stereotype);
                }

                int nElems = dataUnits.Count();
                int r = 0;

                for (int i = 0; i < nElems; i++)
                {
                    // Siblings of another type are skipped without being counted. If the item
                    // itself is filtered out by the stereotype, the result is the count of all
                    // matching siblings of its type.
                    if (dataUnits.ElementAt(i).GetType() != item.GetType())
                    {
                        continue;
                    }

                    if (dataUnits.ElementAt(i).Equals(item))
                    {
                        break;
                    }
                    r++;
                }
                return r.ToString();
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazGetPositionBetweenBrothersSameKind - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + z, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }


        /// <summary>
        /// Removes every '%' character from the argument; nothing is resolved.
        /// </summary>
        String HazCleanPercentMarks(String s)
        {
            try
            {
                s = EntreParent(s);
                s = s.Replace("%", "");
                return s;
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazCleanPercentMarks - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }


        /// <summary>
        /// Writes the accumulated byte list FlujoBytesTrabajo through GuardaListBytes, using
        /// RutaSalidaCFG and the argument. It returns "" in every case, so failure is visible only
        /// through UltimaOperFuncOK.
        /// </summary>
        String HazWriteBufferToFile(String s)
        {
            try
            {
                s = EntreParent(s);

                //Guardamos como un objeto en binario el contenido de la lista con los bytes generados:
                GuardaListBytes(FlujoBytesTrabajo, RutaSalidaCFG, s);

                // Emptying the list after a successful write makes the next write start from an
                // empty buffer. After an exception the bytes are kept.
                FlujoBytesTrabajo.Clear();

            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazWriteBufferToFile - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
            return "";
        }


        /// <summary>
        /// The argument is ignored; every meta variable held by BuildMetaVar is cleared.
        /// </summary>
        String HazClearMetaVars(String s)
        {
            try
            {
                //Clear metas
                BuildMetaVar.ClearAll();

            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazClearMetaVars - Exception : " + ex.Message + "\r\n" + ex.StackTrace, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
            return "";

        }


        /// <summary>
        /// The argument is ignored; every meta reference held by BuildMetaRef is cleared.
        /// </summary>
        String HazClearMetaRefs(String s)
        {

            try
            {
                //Clear metas
                BuildMetaRef.ClearAll();

            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazClearMetaRefs - Exception : " + ex.Message + "\r\n" + ex.StackTrace, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
            return "";
        }




        /// <summary>
        /// [TCT]
        /// Return the activation mask for activating the COT in the Identifier element 
        /// This implementation is for [COT_MSK] element in program.logic 
        /// </summary>
        /// <param name="s">
        /// Zpath to the identifier element
        /// </param>
        /// <returns>unsigned mask</returns>
        String HazGetCOTMask(String s)
        {
            // Fills Uint32MemBlock, sized by the optional second argument with a default of 2048.
            // Each matched element's idref is looked up in DIGSIGDICCO, and elements whose lookup
            // is not an integer are skipped. The element's MskAssociatedCOT entries map to bits in
            // list order, so Activate values [true, false, true] give 1 | 4 = 5. The mask is
            // stored at the identifier's index, and success returns "true" rather than "array:OK".
            try
            {
                // Get the parameters
                s = EntreParent(s);

                string[] PArray = s.SpecialSplitCSVParam(false);
                int NumElements = 2048;
                string refPath = PArray[0];
                if (PArray.Count() > 1)
                {
                    NumElements = Convert.ToInt16(PArray[1]);
                }

                // Initializations
                Uint32MemBlock = new UInt32[NumElements];

                for (int ix = 0; ix < NumElements; ix++)
                {
                    Uint32MemBlock[ix] = 0;
                }

                IEnumerable<IICFElement> matches = ZpathOperators.ZPathEvaluate(refPath, IED_compilandose);
                uint MskAssociatedCOT = 0;
                string idRefValue2 = string.Empty;

                int identifier_int = -1;

                // Loop 
                foreach (IICFElement item in matches)
                {
                    idRefValue2 = ZpathOperators.ZpathObtResultado("#./Attrib[@name='idref']#", item);
                    if (int.TryParse(GetValueFromDicco(DIGSIGDICCO, idRefValue2), out identifier_int))
                    {
                        IEnumerable<IICFElement> matchesofmyTSE = ZpathOperators.ZPathEvaluate("#./DynamicListComplexAttrib[@name='MskAssociatedCOTList']/ComplexAttrib[@name='MskAssociatedCOT']#", item);

                        uint cotIdentifier = 1;
                        MskAssociatedCOT = 0;

                        foreach (IICFElement item1 in matchesofmyTSE)
                        {
                            // bool.Parse accepts only true or false text, ignoring case. Any other
                            // Activate value throws into the catch.
                            if (bool.Parse(ZpathOperators.ZpathObtResultado("#./Attrib[@name='Activate']#", item1)))
                            {
                                MskAssociatedCOT = MskAssociatedCOT | cotIdentifier;
                            }
                            cotIdentifier = cotIdentifier * 2;
                        }

                        Uint32MemBlock[identifier_int] = MskAssociatedCOT;
                    }
                }
                return "true";
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - GetCOTMask - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }

        }


        // Obtiene la máscara con los bits que coincidan asociados a HMIEvents de diferentes HMIDataObjects

        String HazGetHMIEvents(String s)
        {
            // Has no try/catch, so any exception propagates to the caller, and UltimaOperFuncOK is
            // left unchanged. The first two arguments are element lists whose attribute values are
            // looked up in DIGSIGDICCO. The optional third argument is the word count, which
            // defaults to 128. Identifier 37 sets bit 5 of word 2.
            s = EntreParent(s);
            int NumElements = 128;
            int EltSize = 16;

            string Interm = "";
            //convert to bit mask
            ushort Element = 0;

            int ixBit = 0;
            uint Valor = 1;

            string[] Params = s.SpecialSplitCSVParam(false);

            if (Params.Count() > 2)
            {
                NumElements = Convert.ToInt16(Params[2]);
            }

            //Initialize buffer with zeroes
            IntMemBlock = new UInt32[NumElements];

            IEnumerable<IICFElement> InElements1;

            InElements1 = GetIICFElementListFromString(Params[0], IED_compilandose);


            IEnumerable<IICFElement> InElements2;

            InElements2 = GetIICFElementListFromString(Params[1], IED_compilandose);

            // The lists are joined when both resolve, or whichever one resolves is used. If both
            // are null, the foreach below throws.
            if (InElements1 != null)
            {
                if (InElements2 != null)
                {
                    InElements1 = InElements1.Concat(InElements2);
                }
            }
            else if (InElements2 != null)
            {
                InElements1 = InElements2;
            }


            foreach (IICFElement elem in InElements1)
            {
                Interm = GetValueFromDicco(DIGSIGDICCO, ((Attrib)elem)._value);
                // Elements with an empty or null lookup result set no bit.
                if (!string.IsNullOrEmpty(Interm))
                {
                    Element = Convert.ToUInt16(Math.Abs(Math.DivRem(Convert.ToInt16(Interm), EltSize, out ixBit)));
                    IntMemBlock[Element] = Convert.ToUInt16(BitInt(Convert.ToUInt32(IntMemBlock[Element]), ixBit, Valor));
                }

            }

            return "array:OK";
        }


        /// <summary>
        /// Usado para dar valores iniciales del buffer.
        /// Parámetros : "tamaño_en_uint16", "valor_inicial"
        /// </summary>
        String HazInitializeIntMemBlock(String s)
        {

            // EntreParent runs outside the try, so its exceptions propagate. Without arguments the
            // buffer is 128 zero words. A second argument, parsed as UInt16 (0 to 65535), is
            // written into every word.
            s = EntreParent(s);

            int NumElements = 128;
            uint InitValue = 0;


            try
            {
                string[] PArray = s.SpecialSplitCSVParam(false);
                if (PArray.Count() > 0)
                {
                    NumElements = Convert.ToInt16(PArray[0]);
                }

                IntMemBlock = new UInt32[NumElements];

                if (PArray.Count() > 1)
                {
                    InitValue = Convert.ToUInt16(PArray[1]);
                    for (int ix = 0; ix < IntMemBlock.Length; ix++)
                    {
                        IntMemBlock[ix] = InitValue;
                    }
                }

            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("InitializeIntMemBlock - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);

                UltimaOperFuncOK = false;
                // The failure text is upper case, unlike the lower-case success text, so callers
                // comparing case-sensitively must match it exactly.
                return "ARRAY:FAIL";
            }

            return "array:OK";
        }



        String HazGetCOTIdentifiers(String s)
        {

            try
            {

                s = EntreParent(s);

                IEnumerable<IICFElement> matches;

                matches = ZpathOperators.ZPathEvaluate(s, IED_compilandose);

                char[] bytecli = new char[32]; //Vector to C string
                uint idValueConv;

                int ix = 0;

                foreach (IICFElement item in matches)
                {

                    idValueConv = UInt16.Parse(ZpathOperators.ZpathObtResultado("#./Attrib[@name='Identifier']#", item).Trim());
                    bytecli[ix++] = Convert.ToChar(idValueConv);
                }
                return new String(bytecli);

            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazGetCOTIdentifiers - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);

                UltimaOperFuncOK = false;
                return "ARRAY:FAIL";
            }
        }


        /// <summary>
        /// Counts the enabled events across all Zpath matches. Each match adds one for an
        /// Activation of "true" and one for a Deactivation of "true", ignoring case. Two matches
        /// with (true, true) and (false, true) give 3.
        /// </summary>
        String HazGetNumberActDeactEvents(String s)
        {
            try
            {
                s = EntreParent(s);

                IEnumerable<IICFElement> matches;

                matches = ZpathOperators.ZPathEvaluate(s, IED_compilandose);


                int numEvents = 0;
                string valueact = "";
                string valuedeact = "";

                foreach (IICFElement item in matches)
                {
                    valueact = ZpathOperators.ZpathObtResultado("#$(./Attrib[@name='Activation'])#", item).Trim().ToLower();
                    valuedeact = ZpathOperators.ZpathObtResultado("#$(./Attrib[@name='Deactivation'])#", item).Trim().ToLower();

                    if (valueact.Equals("true"))
                    {
                        numEvents++;
                    }

                    if (valuedeact.Equals("true"))
                    {
                        numEvents++;
                    }
                }
                return numEvents.ToString();
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - GetNumberActDeactEvents - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);

                UltimaOperFuncOK = false;
                return "";
            }

        }

        /// <summary>
        /// Resolves both arguments with ObtValor and returns "true" when they match exactly,
        /// case-sensitively. Only the first resolved value is trimmed before the comparison. With
        /// fewer than two arguments the indexing throws and the result is "".
        /// </summary>
        String HazIsSet(String s)
        {
            try
            {
                s = EntreParent(s);


                string[] Params = TextOperators.SplitCSV(s);

                //quitamos blancos:
                Params[0] = Params[0].Trim();
                Params[1] = Params[1].Trim();

                string Value1 = ObtValor(Params[0], 0);
                string Comparar = ObtValor(Params[1], 0);

                if (Value1.Trim().Equals(Comparar))
                    return "true";

                return "false";
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazIsSet - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }

        }

        /// <summary>
        /// Mirrors HazIsSet with the results swapped. An error still returns "", not "true".
        /// </summary>
        String HazIsNotSet(String s)
        {
            try
            {
                s = EntreParent(s);


                string[] Params = TextOperators.SplitCSV(s);

                //quitamos blancos:
                Params[0] = Params[0].Trim();
                Params[1] = Params[1].Trim();

                string Value1 = ObtValor(Params[0], 0);
                string Comparar = ObtValor(Params[1], 0);

                if (Value1.Trim().Equals(Comparar))
                    return "false";

                return "true";
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazIsNotSet - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }


        #region TSE

        /// <summary>
        /// Expects exactly one argument, otherwise it reports a developer error and returns
        /// "false". It returns "true" only when the argument resolves to an HMIDataObject with
        /// isFullyConfig set. Every other case reports the object as skipped. There is no
        /// try/catch, so lookup exceptions propagate.
        /// </summary>
        String HazIsFullyConfigured(String s)
        {
            s = EntreParent(s);

            string[] Params;
            Params = TextOperators.SplitCSV(s);

            DataUnit du;

            if (Params.Length != 1)
            {
                string Salida = "LogicBuild - HazIsFullyConfigured - La funcion no tiene 1 parametro ! :";

                foreach (string p in Params)
                {
                    Salida += "\r\n" + p;
                }

                CentralConsoleAndErrorManager.ThrowErrorDeveloper(Salida);
                return "false";
            }

            Params[0] = Params[0].Trim();

            du = GetIICFElementFromString(Params[0], IED_compilandose) as DataUnit;

            if (du != null && du is HMIDataObject && ((HMIDataObject)du).isFullyConfig)
            {
                return "true";
            }

            CentralConsoleAndErrorManager.ThrowErrorDeveloper("HMIDataObject <" + Params[0] + "> is not fully configured. Skipped");


            return "false";
        }

        /// <summary>
        /// Fires the OnModify trigger of the referenced DataUnit even while triggers are globally
        /// off. The saved DataOperators.TriggersEnabled is restored on both the success and the
        /// failure path. An unresolved reference leaves du null and throws inside the try, so the
        /// flag is still restored.
        /// </summary>
        String HazForceTriggerOnModify(String s)
        {
            s = EntreParent(s);

            bool prev = DataOperators.TriggersEnabled;

            DataUnit du;
            du = GetIICFElementFromString(s, IED_compilandose) as DataUnit;

            DataOperators.TriggersEnabled = true; //Need to enable here

            try
            {
                du.FireTrigger("OnModify", null, null);
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazForceTriggerOnModify - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                DataOperators.TriggersEnabled = prev;
                UltimaOperFuncOK = false;
                return "";
            }


            DataOperators.TriggersEnabled = prev;

            return "true";
        }

        /// <summary>
        /// Sets DataOperators.ConstraintsEnabled from the argument. It returns the previous value
        /// in lower case, so a later call can pass it back to restore the flag. Convert.ToBoolean
        /// accepts only true or false text, ignoring case and surrounding spaces. Any other text
        /// throws uncaught and leaves the flag unchanged.
        /// </summary>
        String HazEnableConstraint(String s)
        {
            string param = EntreParent(s);
            string prev = DataOperators.ConstraintsEnabled.ToString().ToLower();
            DataOperators.ConstraintsEnabled = Convert.ToBoolean(param);
            return prev;
        }
        #endregion


        /// <summary>
        /// Splits at the first comma only, so the second argument may itself contain commas. Text
        /// without a comma makes Substring throw into the catch. It returns "true" when the second
        /// resolved value contains the trimmed first one. With strictcase false both are
        /// lower-cased, so "ab" is found in "xAbc". An empty first value is always contained.
        /// </summary>
        String IsContained(String s, bool strictcase)
        {
            try
            {
                String[] Params = new String[] { "", "" };

                int Indice = s.IndexOf(',');

                Params[0] = s.Substring(0, Indice).Trim();
                Params[1] = s.Substring(Indice + 1).Trim();

                string Value1 = ObtValor(Params[0], 0);
                string Value2 = ObtValor(Params[1], 0);

                if (strictcase)
                {
                    if (Value2.Contains(Value1.Trim()))
                        return "true";
                }
                else
                {
                    if (Value2.ToLower().Contains(Value1.ToLower().Trim()))
                        return "true";
                }
                return "false";
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - IsContainedStrictCase - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }

        /// <summary>
        /// Has no try/catch of its own; exceptions from EntreParent propagate, while those inside
        /// IsContained are caught there.
        /// </summary>
        String HazIsContainedStrictCase(String s)
        {
            s = EntreParent(s);

            return IsContained(s, true);
        }

        String HazIsContained(String s)
        {
            try
            {
                s = EntreParent(s);

                return IsContained(s, false);
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazIsContained - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }

        }

        /// <summary>
        /// Passes the raw text on, because HazIsContained strips the parentheses itself. Any result
        /// other than "false", including the "" returned on error, becomes "false".
        /// </summary>
        String HazIsNotContained(String s)
        {
            try
            {
                string res = HazIsContained(s);

                if (res == "false")
                {
                    res = "true";
                }
                else
                {
                    res = "false";
                }

                return res;
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("Build - HazIsNotContained - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }

        }


        /// <summary>
        /// Only the first brace group returned by ObtListasParamLlaves is used. Each pair's two
        /// sides are resolved, and the trimmed left side is compared exactly with the right. The
        /// result is "true" only when every pair matches, so an empty group gives "true". Errors
        /// return RESULT_FAIL.
        /// </summary>
        String HazCheckValuesAndExecuteAND(String s)
        {
            try
            {
                s = EntreParent(s);
                string Incognita = "";

                List<List<TextOperators.parString>> Tokens = new List<List<TextOperators.parString>>();

                Tokens = TextOperators.ObtListasParamLlaves(s);

                for (int ix = 0; ix < Tokens[0].Count; ix++)
                {
                    string Value1 = ObtValor(Tokens[0][ix].a.Trim(), 0);
                    Incognita = ObtValor(Tokens[0][ix].b.Trim(), 0);

                    if (!Value1.Trim().Equals(Incognita))
                    {
                        return "false";

                    }
                }

                return "true";
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("HazCheckValuesAndExecuteAND - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }


        /// <summary>
        /// Returns "true" at the first matching pair in the first brace group. An empty group gives
        /// "false".
        /// </summary>
        String HazCheckValuesAndExecuteOR(String s)
        {
            try
            {
                s = EntreParent(s);
                string Incognita = "";


                List<List<TextOperators.parString>> Tokens = new List<List<TextOperators.parString>>();

                Tokens = TextOperators.ObtListasParamLlaves(s);


                for (int ix = 0; ix < Tokens[0].Count; ix++)
                {
                    string Value1 = ObtValor(Tokens[0][ix].a.Trim(), 0);
                    Incognita = ObtValor(Tokens[0][ix].b.Trim(), 0);

                    if (Value1.Trim().Equals(Incognita))
                    {
                        return "true";
                    }
                }

                return "false";
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("HazCheckValuesAndExecuteOR - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }


        /// <summary>
        /// Returns "false" at the first matching pair, so the result is "true" only when no pair
        /// matches. An empty group gives "true".
        /// </summary>
        String HazCheckValuesAndExecuteNOR(String s)
        {
            try
            {
                s = EntreParent(s);
                string Incognita = "";
                List<List<TextOperators.parString>> Tokens = new List<List<TextOperators.parString>>();

                Tokens = TextOperators.ObtListasParamLlaves(s);


                for (int ix = 0; ix < Tokens[0].Count; ix++)
                {
                    string Value1 = ObtValor(Tokens[0][ix].a.Trim(), 0);
                    Incognita = ObtValor(Tokens[0][ix].b.Trim(), 0);

                    if (Value1.Trim().Equals(Incognita))
                    {
                        return "false";
                    }
                }

                return "true";
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("HazCheckValuesAndExecuteNOR - Exception : " + ex.Message + "\r\n" + ex.StackTrace + "\r\n" + "Cadena entrada:" + s, ERROR, this.CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }




        #endregion


    }
}
