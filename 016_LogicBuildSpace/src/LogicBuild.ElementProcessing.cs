/*
 * Turns a logic-build description into configuration text and drives the build engine that walks
 * it. The HMI writers resolve each command, interlock or signal reference through
 * GetDirSignalInCPTs and append comma-separated lines to a StringWriter. They stop at the first
 * reference that cannot be resolved. ProcessElements and ProcessElement dispatch each buildElement
 * by its Tipo, and ProcessRepeat re-runs a child list once per resolved element. The members share
 * build state: IED_compilandose, CurrentBuildElement, RutaDesc, UltDataUnit, LogIndent and the
 * UltimaOperFuncOK/Abortar flags. ProcessElements checks ChkSyntax and Abortar after every
 * element, so a writer that sets Abortar stops the rest of the build.
 */
using System;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CSharp;
using Microsoft.Practices.Prism.Modularity;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using System.Diagnostics;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.TracerScreen;
using Cymemex.Comon.XMLLibrary;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.CentralError;

namespace LogicBuildSpace
{
  public partial class LogicBuild :  IModule 
    {
        #region Cosas generales

        /// <summary>
        /// Writes one command block per command list: a header, the resolved command line, the
        /// interlock count, then each interlock's message, signal and activation edge. The first
        /// unresolvable signal writes a placeholder line, flags the build as failed and aborted,
        /// and returns without writing the remaining commands.
        /// </summary>
        private void WriteHMIObjectISEs(StringWriter dataCFG, DataUnit commandList)
        {
            // Each ListComplexAttrib child of commandList is treated as one command definition.
            var lstCommands = commandList.getAllChildren.OfType<ListComplexAttrib>();
            foreach (var cList in lstCommands)
            {
                string SignalCP = string.Empty;
                string SignalCP_Neg = "1";
                string CommandName__ = string.Empty;
                int enclavamientos = 0;
                string signalCPInterLock = string.Empty;
                dataCFG.WriteLine("#\t\t\t\t\tMANDO");
                // SingleOrDefault returns null when the title block is absent, so no command line
                // is written. It throws if two blocks share the name.
                var CMDTitle = cList.getAllChildren.OfType<ComplexAttrib>().SingleOrDefault(cmp => cmp.Name == "CommandConfTitleAndSignal");
                if (CMDTitle != null)
                {
                    var CMD = CMDTitle.Attributes.SingleOrDefault(at => at.Name == "Command");
                    if (CMD != null)
                    {
                        SignalCP = GetDirSignalInCPTs(CMD._value);
                        SignalCP_Neg = CMDTitle.Attributes.SingleOrDefault(at => at.Name == "DCO").Value.ToString();
                        CommandName__ = CMDTitle.Attributes.SingleOrDefault(at => at.Name == "CommandName").Value.ToString();
                        // A resolved address containing ",-1" is how GetDirSignalInCPTs marks a
                        // signal that was not found.
                        if (SignalCP.Contains(",-1"))
                        {
                            AñadeAvisoUsuario(Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Page") + ": " + CMDTitle.GetParent<SVG>().Desc +  ". " +
                                            CMDTitle.GetParent<HMIDataObject>().Desc + ". " +
                                            Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Command") + ": " + CommandName__, "ERROR");
                            // The placeholder line goes out before returning, so the partial
                            // output shows the command where generation stopped.
                            dataCFG.WriteLine("??, -1,//Etiqueta PROCOME del mando");
                            UltimaOperFuncOK = false;
                            // Abortar makes ProcessElements return false after the current
                            // element, so the whole build halts, not just this command list.
                            Abortar = true;
                            return;
                        }
                        // The line holds the resolved signal text, the DCO value and the command
                        // name, comma separated, followed by the inline comment text.
                        dataCFG.WriteLine(SignalCP + "," + SignalCP_Neg + "," + CommandName__ + ",//Etiqueta PROCOME del mando");
                    }
                }
                // The interlock list is optional. Without it, the else branch still writes a zero
                // count so every command block keeps the same layout.
                var InterLockList = cList.getAllChildren.OfType<ListComplexAttrib>().SingleOrDefault(lst => lst.Name == "InterLockConfList");
                
                if ( InterLockList!=null)
                { 
                    var interLockCmpLst = InterLockList.getAllChildren.OfType<ComplexAttrib>().Where(cmp => cmp.Name == "InterLockConf");
                    if (interLockCmpLst.Any())
                    {
                        // Only children named InterLockConf are counted. Other ComplexAttrib
                        // children of the list are ignored for both the count and the loop below.
                        enclavamientos = interLockCmpLst.Count();
                    }
                    // The count line and the section header are written even when the count is
                    // zero. A reader of the file can rely on both being present.
                    dataCFG.WriteLine(enclavamientos + ",//Enclavamientos asociados al mando");
                    dataCFG.WriteLine("#\t\t\t\t\t\tEnclavamientos");
                    if (enclavamientos > 0)
                    {
                        foreach (var c in interLockCmpLst)
                        {
                            dataCFG.WriteLine("#\t\t\t\t\tENCLAVAMIENTO");
                            dataCFG.WriteLine(c.Attributes.SingleOrDefault(at => at.Name == "InterlockName").Value + ",//Mensaje del enclavamiento");
                            signalCPInterLock = GetDirSignalInCPTs(c.Attributes.SingleOrDefault(at => at.Name == "SignalToInterLock")._value);
                            // An unresolved interlock signal is handled exactly like an unresolved
                            // command: warning, placeholder line, failure and abort flags, return.
                            if (signalCPInterLock.Contains(",-1"))
                            {
                                AñadeAvisoUsuario(Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Page") + ": " + CMDTitle.GetParent<SVG>().Desc + ". " +
                                CMDTitle.GetParent<HMIDataObject>().Desc + ". " +
                                Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Command") + ": " + CommandName__, "ERROR");
                                dataCFG.WriteLine("??, -1,//Etiq. PROCOME del enclavamiento");
                                UltimaOperFuncOK = false;
                                Abortar = true;
                                return;
                            }
                            dataCFG.WriteLine(signalCPInterLock + ",//Etiq. PROCOME del enclavamiento");
                            // SignalNegated is parsed with Convert.ToBoolean. A value of true
                            // writes edge 1 and false writes edge 0, and text that is not a
                            // boolean throws.
                            if (Convert.ToBoolean(c.Attributes.SingleOrDefault(at => at.Name == "SignalNegated").Value.ToString()))
                            {
                                dataCFG.WriteLine("1,//Flanco de activación");
                            }
                            else
                            {
                                dataCFG.WriteLine("0,//Flanco de activación");
                            }
                        }
                    }
                }
                else
                {
                    // Same two lines as the interlock branch, with enclavamientos still 0.
                    dataCFG.WriteLine(enclavamientos + ",//Enclavamientos asociados al mando");
                    dataCFG.WriteLine("#\t\t\t\t\t\tEnclavamientos");

                }
            }
        }

        #region signalsAttribOnTriggerFilters
        /// <summary>
        /// Writes one signal line per definition. isComplex decides whether a SignalNeg attribute
        /// is read, and isMultiple decides whether every child of signalList is a definition or
        /// signalList is itself the definition. On an unresolved signal, StringReturn becomes
        /// "DirSignalNotFound" and the method returns. Abortar is not touched, so the caller must
        /// check StringReturn. Lines already written stay in the writer.
        /// </summary>
        void WriteHMIObjectSignals(StringWriter dataCFG, DataUnit signalList, string DigSignalAttribName, Boolean isComplex, Boolean isMultiple, ref string StringReturn)
        {
            string SignalCP = string.Empty;
           
            if (isComplex)
            {
                if (isMultiple)
                {
                    foreach (DataUnit CMPX in signalList.getAllChildren)
                    {
                        SignalCP = GetDirSignalInCPTs(CMPX.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == DigSignalAttribName)._value);
                        // Only the exact text "true" maps to "1". "True" or any other value gives
                        // "0".
                        string SignalCP_Neg = ((CMPX.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "SignalNeg"))._value == "true" ? "1" : "0");

                        if (SignalCP.Contains(",-1"))
                        {
                            StringReturn = "DirSignalNotFound";
                            return;
                        }
                        dataCFG.WriteLine(SignalCP + "," + SignalCP_Neg + ",//Nº de ISC o MEA o CON asociada");
                    }
                }
                else
                {
                    SignalCP = GetDirSignalInCPTs(signalList.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == DigSignalAttribName)._value);
                    string SignalCP_Neg = ((signalList.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "SignalNeg"))._value == "true" ? "1" : "0");
                    if (SignalCP.Contains(",-1"))
                    {
                        StringReturn = "DirSignalNotFound";
                        return;
                    }
                    dataCFG.WriteLine(SignalCP + "," + SignalCP_Neg + ",//Nº de ISC o MEA o CON asociada");
                }
            }
            else
            {
                // Simple signals carry no negation attribute, so the negation column is always
                // written as 0.
                SignalCP = GetDirSignalInCPTs(signalList.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == DigSignalAttribName)._value);
                if (SignalCP.Contains(",-1"))
                {
                    StringReturn = "DirSignalNotFound";
                    return;
                }
                dataCFG.WriteLine(SignalCP + ",0,//Nº de ISC o MEA o CON asociada");
            }
        }
        #endregion

        #endregion
        #region Base Tools
        /// <summary>
        /// Returns Parent's children ordered by the value of the child attribute AttribName, using
        /// DataUnitChildAttribValueComparer as the view's custom sort. Returns null after reporting
        /// a developer error if sorting throws.
        /// </summary>
        List<IICFElement> SortElementsInListByAttribValue(IICFElement Parent, string AttribName)
        {
            try
            {
                // The view wraps a new list produced by ToList, so sorting never reorders Parent's
                // own children.
                ListCollectionView lcv = new ListCollectionView(Parent.getAllChildren.ToList());
                DataUnitChildAttribValueComparer xnv = new DataUnitChildAttribValueComparer(AttribName);
                lcv.CustomSort = xnv;
                List<IICFElement> sortedList = new List<IICFElement>();
                // Enumerating the view yields the items in CustomSort order, which is copied into
                // a plain list.
                foreach (var v in lcv)
                {
                    sortedList.Add(v as IICFElement);
                }
                return sortedList;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SortElementsInListByAttribValue: " + e.Message);
                return null;
            }
        }

        // Añade a una referencia de DataUnit un nuevo objeto
        DataUnit AddNewObjectWithStereotype(string refToParent, string stereotype)
        {
            // The Zpath reference is resolved relative to the IED currently being compiled.
            IICFElement Parent = GetIICFElementFromString(refToParent, IED_compilandose);

            if (Parent == null)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - AddNewObjectWithStereotype - El elemento apuntado mediante Zpath no se encuentra", ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return null;
            }
            // An alias registered in AliasStereotypesIns replaces the requested stereotype before
            // creation. Any other name is used unchanged.
            if (DataSource.AliasStereotypesIns.ContainsKey(stereotype))
                stereotype = DataSource.AliasStereotypesIns[stereotype];

            // The explicit cast throws if the resolved element is not a DataUnit, instead of
            // taking the null path.
            DataUnit NewObj = DataOperators.AddDataUnit((DataUnit)Parent, stereotype, null, null);

            if (NewObj == null)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - AddNewObjectWithStereotype - No se ha podido crear el nuevo objecto", ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return null;
            }
            return NewObj;
        }

        #endregion

        #region Common tools

        /// <summary>
        /// Reads the user digital-signal offset of the IED being compiled. Returns -1 when the
        /// reference is missing or is not an Attrib. Also returns -1 when the conversion throws,
        /// for example when the value is outside the range of a 16-bit short.
        /// </summary>
        short GetUserDigitalSignalOffset_In_Relay()
        {
            try
            {
                // The reference text is fixed, so the same offset attribute is read for every IED.
                DataUnit _commonUserSignalsOffset = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferencedElement(
                "%$.Features.ResourcesOffset.UserSD_Offset%", IED_compilandose, false, true);
                if (_commonUserSignalsOffset != null && _commonUserSignalsOffset is Cymemex.Common.ICFDataManager.Models.Attrib)
                    return Convert.ToInt16((_commonUserSignalsOffset as Cymemex.Common.ICFDataManager.Models.Attrib).Value);
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Exception in GetUserDigitalSignalOffset_In_Relay " + ex.Message);
            }
            return -1;
        }
        #endregion


        #region Engine

        /// <summary>
        /// Evaluates a two-argument function "IED name, address type" and returns the matching
        /// Address value of that IED's first ConnectedAP across all subnetworks. Returns "" when
        /// the IED or type is absent, or on any exception, such as a missing second argument.
        /// </summary>
        string HazGetValueFromConnectedAp(string s)
        {
            s = EntreParent(s);
            try
            {
                string[] sAux = TextOperators.SplitCSV(s);
                string IED_name = sAux[0].Trim();
                string Value = sAux[1].Trim();

                // SelectMany flattens every subnetwork's access points, and FirstOrDefault takes
                // the first one whose iedName matches.
                tConnectedAP connectedAp = IED_compilandose.SCL.Communication.SubNetwork.SelectMany(sub => sub.ConnectedAP).FirstOrDefault(cAP => cAP.iedName == IED_name);
                if (connectedAp != null)
                {
                    // SingleOrDefault throws if two P entries share the type. The catch turns that
                    // into a developer warning and "".
                    tP address = connectedAp.Address.SingleOrDefault(c => c.type == Value);
                    if (address != null)
                        return address.Value.ToString();
                    else
                        return "";
                }
                else
                    return "";

            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("ERROR - HazGetValueFromConnectedAp - Exception : " + ex.Message + "\r\n" + ex.StackTrace, ERROR, CurrentBuildElement.Linea);
                return "";
            }
        }
        /// <summary>
        /// Returns the text "true" or "false" depending on whether the named IED appears as a
        /// ConnectedAP in any subnetwork. The result is text so it can be used directly as an
        /// evaluated value such as repeatIf.
        /// </summary>
        string HazIEDNameMatchs(string s)
        {
            s = EntreParent(s);
            try
            {
                string[] sAux = TextOperators.SplitCSV(s);
                string IED_name = sAux[0].Trim();

                // An IED connected to more than one subnetwork matches on its first ConnectedAP.
                // Missing arguments end up in the catch, which returns "".
                tConnectedAP connectedAp = IED_compilandose.SCL.Communication.SubNetwork.SelectMany(sub => sub.ConnectedAP).FirstOrDefault(cAP => cAP.iedName == IED_name);
                if (connectedAp != null)
                    return "true";
                else
                    return "false";
            }
            catch (Exception ex)
            {
                AñadeAListaAvisosDeveloper("ERROR - HazIEDNameMatchsFromConnectedAp - Exception : " + ex.Message + "\r\n" + ex.StackTrace, ERROR, CurrentBuildElement.Linea);
                return "";
            }
        }

        #region Build operator

        /// <summary>
        /// Runs the build elements in order and returns false at the first element that fails, or
        /// when ChkSyntax is off, or once Abortar is set. An empty list returns true.
        /// </summary>
        private Boolean ProcessElements(List<buildElement> ListaElem, int nivel = 0)
        {
            // nivel 0 means no tracing and stays 0. A non-zero level is traced and incremented so
            // nested calls indent one step deeper.
            if (nivel != 0)
            {
                TracerScreen.WriteLine(nivel, "ProcessElements()");
                nivel++;
            }
            foreach (buildElement lEl in ListaElem)
            {
                if (!string.IsNullOrEmpty(lEl.logDesc))
                    UpdateStatusBar(ObtValor(lEl.logDesc), NOCHANGE);
                // Failure of one element stops the rest of this list. The false result propagates
                // up through ProcessRepeat to the outer build.
                if (!ProcessElement(lEl, nivel))
                    return false;
                // With ChkSyntax false, this returns false after the first element even when that
                // element succeeded.
                if (!ChkSyntax)
                    return false; // En caso de no ChkSyntax parar inmediatamente las pruebas
                if (Abortar)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Dispatches one build element by Tipo and returns the handler's success flag. The status
        /// bar is refreshed from logDesc before dispatch.
        /// </summary>
        private Boolean ProcessElement(buildElement Elem, int nivel = 0)
        {
            if (nivel != 0)
            {
                TracerScreen.WriteLine(nivel, "ProcessElement(),{0}", Elem.ToString());
                nivel++;
            }
            Boolean OperFuncOK = true;
            if (!string.IsNullOrEmpty(Elem.logDesc))
                UpdateStatusBar(ObtValor(Elem.logDesc), NOCHANGE);
            switch (Elem.Tipo)
            {
                case 0: // Regular object
                    OperFuncOK = ProcessObject(Elem, nivel);
                    break;
                case 1: // Repeat operator
                    OperFuncOK = ProcessRepeat(Elem, nivel);
                    break;
                case 2: // NoWrite operator
                    OperFuncOK = ProcessNoWrite(Elem, nivel);
                    break;
                case 3: // break operator
                    OperFuncOK = ProcessBreak(Elem, nivel);
                    break;
                // An unknown Tipo only logs a developer warning. OperFuncOK stays true, so the
                // surrounding list keeps running.
                default:
                    AñadeAListaAvisosDeveloper(Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("Export - Unknown Build element"), ERROR, CurrentBuildElement.Linea);
                    break;
            }
            return OperFuncOK;
        }
        /// <summary>
        /// Runs Elem.Elements once per iteration. The count comes from times, or from the size of
        /// the element list resolved from OverElementPath when times is absent or not an integer.
        /// repeatIf equal to "false" skips the whole operator. On any failure it logs the
        /// operator's settings, passes the element to ProcessBreak and returns false.
        /// </summary>
        private Boolean ProcessRepeat(buildElement Elem, int nivel = 0)
        {
            if (nivel != 0)
            {
                TracerScreen.WriteLine(nivel, "ProcessRepeat()");
                nivel++;
            }
            string sTimes = "";
            int numberOfLoops = 0;
            IEnumerable<IICFElement> OverElementList = null;

            // CurrentBuildElement is set first so warnings raised while evaluating repeatIf and
            // times report this element's line.
            CurrentBuildElement = Elem;
            try
            {
                #region repeatIf
                string sRepeatIf = "";
                if (Elem.repeatIf != null)
                {
                    sRepeatIf = ObtValor(Elem.repeatIf, nivel);
                }

                // This comparison lowercases the value, so "FALSE" also skips. The check below is
                // case-sensitive, so a value like "True" gets a warning but still repeats.
                if ((sRepeatIf != null) && sRepeatIf.ToLower().Equals("false"))
                {
                    return true;
                }

                if ((Elem.repeatIf != null) && (!sRepeatIf.Equals("false")) && (!sRepeatIf.Equals("true")))
                {
                    AñadeAListaAvisosDeveloper("Build - ProcessRepeat - repeatIf no es ni 'true' ni 'false' " + Elem.repeatIf, ERROR, CurrentBuildElement.Linea);
                }

                #endregion

                #region Numero de veces a repetir
                if (ModoLog == (int)EM_ModoTraza.TRACE)
                    PrintIndentLogLastBlock("<repeat> ");
                // LogIndent is raised here and lowered after the loop only on the normal path. The
                // early return above happens before it changes.
                LogIndent += 2;

                if (Elem.times != null)
                {
                    sTimes = ObtValor(Elem.times, nivel);
                    sTimes = sTimes.Trim();
                }
                // Missing or non-numeric times gives -1, meaning "one iteration per resolved
                // element". For example, times "abc" over a path resolving to 4 elements runs 4
                // times.
                if (!int.TryParse(sTimes, out numberOfLoops))
                {
                    numberOfLoops = -1;     // en este caso hay que usar el numero de elementos.
                }
                #endregion
                #region OverElementPath
                string RutaDescAnterior = RutaDesc;
                RutaDesc += "\\" + ObtDesc(Elem);

                // With neither a positive times nor a path, numberOfLoops stays at 0 or -1 and the
                // loop body never runs.
                if (numberOfLoops > 0 ||
                    (Elem.OverElementPath != null && Elem.OverElementPath.Length > 0))
                {
                    if (Elem.OverElementPath != null && Elem.OverElementPath.Length > 0)
                    {
                        string sxxx = BuildMetaVar.ResolveMetaVars(Elem.OverElementPath);     // tratar variable de trabajo universal
                        if (BuildMetaVar.IsMetaVarAndNoExists)
                            AñadeAListaAvisosDeveloper("Build - ProcessRepeat - MetaVariable no existente [2]: " + Elem.OverElementPath, ERROR, CurrentBuildElement.Linea);
                        sxxx = BuildMetaRef.ResolveMetaRefsInText(sxxx);
                        // For "Ordered(X.Y)", the inner text is taken between the first '(' and
                        // the last ')', giving "X.Y". That path is resolved and the result is then
                        // reordered by Order.
                        if (sxxx.StartsWith("Ordered("))
                        {
                            string s2 = sxxx.Substring(sxxx.IndexOf('(') + 1);
                            s2 = s2.Substring(0, s2.LastIndexOf(')'));
                            OverElementList = GetIICFElementListFromString(s2, IED_compilandose);
                            OverElementList = ZpathOperators.OrdenaListaIICFelementsPor_Order(OverElementList);
                        }
                        else
                        {
                            OverElementList = GetIICFElementListFromString(sxxx, IED_compilandose);
                        }
                    }
                    // Only a non-numeric or missing times is replaced by the list size. A positive
                    // times wins even if the list is longer, so only the first elements are
                    // visited.
                    if (numberOfLoops < 0)
                        numberOfLoops = OverElementList.Count();
                }
                if (ModoLog == (int)EM_ModoTraza.TRACE)
                {
                    PrintLogLastBlock(" times=\"" + Elem.times + "\"  -> " + numberOfLoops.ToString());
                    PrintLogLastBlock("  indexElemRef=\"" + Elem.indexElemRef + "\"  ");
                }
                #endregion

                string RutaDescAnterior2 = RutaDesc;
                // ElementAt(j) is used for each iteration. If times exceeds the resolved list, it
                // throws and the catch reports the operator.
                for (int j = 0; j < numberOfLoops; j++)
                {
                    if (ModoLog == (int)EM_ModoTraza.TRACE)
                        PrintIndentLogLastBlock("  -- time=" + j.ToString() + " --");
                    #region Gestion de las referencias IED Logico a la actual
                    if (Elem.indexElemRef != null)
                    {
                        // Binds the meta-reference name in indexElemRef to the current element so
                        // references inside the body resolve to it.
                        BuildMetaRef.Set(Elem.indexElemRef, OverElementList.ElementAt(j));
                    }
                    #endregion
                    #region Gestion de las ZPAth-Variables
                    if (OverElementList != null)
                    {
                        // Adds the element's description and a progress marker to the path shown
                        // in messages. For example, the second of five elements adds "( 2/5 )".
                        RutaDesc += "\\" + ObtDescDeDataUnit(OverElementList.ElementAt(j) as DataUnit) + " ( " + (j + 1).ToString() + "/" + numberOfLoops.ToString() + " ) ";
                        UltDataUnit = OverElementList.ElementAt(j) as DataUnit;
                    }
                    #endregion
                    // The body runs with the default nivel 0, so nested elements are not traced
                    // even when this repeat is.
                    if (!ProcessElements(Elem.Elements))
                    {
                        AñadeAListaAvisosDeveloper("ProcessRepeat :  Iteración n: " + j.ToString() + "\r\n" +
                                                   "\r\n" +
                                                   "indexElemRef: " + Elem.indexElemRef + "\r\n" +
                                                   "OverElementPath: " + Elem.OverElementPath + "\r\n" +
                                                   "repeatIf: " + Elem.repeatIf + "\r\n" +
                                                   "times: " + Elem.times + "\r\n"
                                                   , ERROR, Elem.Linea);
                        // The throw routes a body failure into the catch below, which logs the
                        // operator again and calls ProcessBreak.
                        throw new Exception();
                    }
                    // Restoring the path after each iteration keeps the element descriptions from
                    // accumulating across iterations.
                    RutaDesc = RutaDescAnterior2;
                }
                LogIndent -= 2;
                if (ModoLog == (int)EM_ModoTraza.TRACE)
                    PrintIndentLogLastBlock("\n\r</repeat> ");
                // Puts RutaDesc back to its value before this operator so sibling elements see the
                // outer path.
                RutaDesc = RutaDescAnterior;
                return true;
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("Build - ProcessRepeat - Exception : " + e.Message + "\r\n" + e.StackTrace + "\r\n" +
                                           "indexElemRef: " + Elem.indexElemRef + "\r\n" +
                                           "OverElementPath: " + Elem.OverElementPath + "\r\n" +
                                           "repeatIf: " + Elem.repeatIf + "\r\n" +
                                           "times: " + Elem.times + "\r\n"
                                           , ERROR, Elem.Linea);
                // ProcessBreak is called with nivel 0 before returning false to the enclosing
                // ProcessElements.
                ProcessBreak(Elem);
                return false;
            }
        }
        #endregion
        #endregion
    }
}
