/*
 * Trigger handlers for IEC 61850 SCL (CID) data, each taking the changed unit (caller), text
 * parameters, an error message and the unit that raised the change (rxUnit), and returning a bool.
 * Four of the five handlers run the same guard sequence first. That sequence returns true without
 * changes for a foreign rxUnit, for an IED whose referenced is61850 attribute is "false", for an
 * IED without a related SCL, and for a caller that has a TopMostParent. After the guards, a
 * handler resolves an SCL path through SolveSCLPath, ZPath evaluation and FindEquivalentInSCL,
 * then edits the SCL model objects: DAI values, node properties, ClientLN entries or ExtRef
 * inputs. Some of these edits push a restoring command onto the shared UndoActionsCommands stack.
 * An exception inside a handler body is logged as a developer coding error, and the handler
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;

namespace Cymemex.Common.ICFDataManager.Models
{
    public static partial class OnTrigger
    {
        #region CID
        /// <summary>
        /// Modifica el valor en el SCL en base a una ruta especificada por parametro. 
        /// Params [0] = XmlText|XmlAttrib : tipo de elemento xml
        /// Params [1] = Información a buscar (Xpath, solo con predicado) esto ultimo sí debe tener corchetes [].
        /// Params [2] = Valor a actualizar
        /// Params [3] = Tipo dataUnit [TYPE 44] Si se indica, la ruta relativa en el segundo parámetro es absoluta, por lo tanto debe empezar por "/". 
        /// </summary>
        public static bool UpdateSCLGivenSclPath(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            // The handler proceeds only when the caller raised the change itself, or when rxUnit's
            // runtime type name ends in "Type". Any other rxUnit returns true without touching the
            // SCL.
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type")) // Indicamos que el rxUnit no sea el tipo
                return true;

            IED ied = caller.GetParent<IED>();

            // REF_IS61850 is looked up on the owning IED. If that element exists and its Attrib
            // value is exactly "false", the IED is not treated as 61850 and the handler exits with
            // true. If the element is absent, the handler carries on.
            DataUnit @is61850 = DataOperators.GetReferencedElement(REF_IS61850, ied, false, true);
            if (@is61850 != null && (@is61850 as Attrib).Value.Equals("false")) { return true; }

            // An IED without a related SCL only raises a warning. The handler then returns true,
            // so a missing CID does not count as a failure.
            if (ied.RelatedSCL == null)
            {
                CentralConsoleAndErrorManager.ThrowWarning("trl:No CID assigned to the configuration");
                return true;
            }

            // Only a caller with no TopMostParent goes on to edit the SCL.
            if (caller.TopMostParent != null) // indicamos que el rxUnit no sea el operation
                return true;

            try
            {
                string NodeProperty = string.Empty, Result = string.Empty;
                string TagName = Params[0];
                DataUnit RefSclPathElement = null;
                string matchConditions = string.Empty;
                bool stateContinue = true;
                // This "true" default is what the DAIHandler below receives. Params[5] can replace
                // it only in the branch where the node is not found.
                string RemoveEmptyAttributes = "true";
                // Params[4] is optional match conditions. When EvaluateConditions fails, the
                // handler returns whatever that call left in stateContinue.
                if (Params.Length > 4)
                {
                    matchConditions = Params[4];
                }
                if (!EvaluateConditions(matchConditions, caller, ref stateContinue, "OnTrigger - UpdateSCLDAIValue - No se satisface la condición para el elemento: "))
                {
                    return stateContinue;
                }

                // Resolvemos si tenemos algún ZPath,
                // en cuyo caso actualiza de Params[1] la referencia para tener el valor 
                //y localizar el nodo en el icd                
                if (Params[1].StartsAndEndsWith("#"))
                {
                    // A search wrapped in '#' is a ZPath expression, and its evaluated text
                    // becomes the path. Note that this call gets no caller context, unlike the
                    // value evaluation further down.
                    Result = ZpathOperators.ZpathObtResultado(Params[1].Trim());
                }
                else
                {
                    Result = Params[1] == null ? string.Empty : Params[1].Trim();
                }

                // Si nos indican como tercer parámetro el tipo de dataUnit, quiere decir que
                // el segundo parámetro (la búsqueda) está definido en base a una ruta absoluta y, por lo tanto,
                // debe comenzar por "/" y no debemos anexar el sclPath del dataunit al path final

                if (Params.Count() > 3 && !string.IsNullOrEmpty(Params[3]))
                {
                    // Params[3] is evaluated as a ZPath from the caller. The first result anchors
                    // the search, so its Sclpath is prepended instead of the caller's. If no
                    // element comes back, a developer error is logged and the handler returns
                    // false.
                    RefSclPathElement = ZpathOperators.ZPathEvaluateGetFirst(Params[3], caller) as DataUnit;
                    if (RefSclPathElement == null)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Zpath Error. Unable to obtain Reference Element: " + Params[3]);
                        return false;
                    }
                }
                else
                {
                    // Without Params[3], the caller's own Sclpath anchors the search.
                    RefSclPathElement = caller;
                }

                //El path se convirtio en absoluto entonces se añade el sclpath al comienzo de la ruta
                if (Result.StartsWith("/") && RefSclPathElement.Sclpath != null ||
                    string.IsNullOrEmpty(Result) && RefSclPathElement.Sclpath != null)
                {
                    // The anchor path is prepended only to an absolute search or an empty search.
                    // For example, anchor "/SCL/IED[@name='A']" plus "/LDevice[@inst='LD0']/@desc"
                    // gives one concatenated path. An empty search selects the anchor itself, and
                    // a relative search is left as it is.
                    Result = RefSclPathElement.Sclpath + Result;
                }

                //** Por si en la cadena hay parámetros entre {}, buscamos en toda la lista de Dataunits el parámetro para sustituirlo
                Result = RefSclPathElement.SolveSCLPath(Result, true);

                switch (TagName)
                {
                    // For XmlAttrib, the text after the last '/' minus its '@' names the property
                    // to set. With ".../DAI[@name='x']/@desc", NodeProperty becomes "desc" and
                    // every "/@desc" is removed from the path. The navigator therefore selects the
                    // element, and the property is written through reflection further down.
                    case "XmlAttrib":

                        /// Xml: El ultimo atributo del path siempre contendra el @, posteriormente se cortara para substraer solo el valor 
                        NodeProperty = Result.Split('/').Last().TrimStart('@');
                        Result = Result.Replace("/@" + NodeProperty, ""); // Se remueve el atributo de la ruta del xml
                        break;
                    case "XmlText":
                        // Mantiene la ruta completa solo el Value.
                        break;
                    case "DAIValue":
                        // Mantiene la ruta completa solo el Value.
                        break;
                    // Any other tag name also leaves NodeProperty empty. That empty value later
                    // becomes "Value", so XmlText and unknown tags both write the node's Value
                    // property.
                    default:
                        break;
                }

                // A path that identifies an LN by lnClass but has no prefix predicate is rewritten
                // by ReplaceLnClassWithLnTypeInSclPath, using the IED, before navigation.
                if (Result.Contains("@lnClass") && !Result.Contains("@prefix"))
                {
                    Result = ExtMthds.ReplaceLnClassWithLnTypeInSclPath(Result, ied);
                }

                // Each "/SDI[" segment is turned into "/DAI[", so structured data instances are
                // looked up as DAI steps.
                Result = Result.Replace("/SDI[", "/DAI[");

                //Obtenemos la informacion del metodo navegado con el sctripy defenidio al inicio.
                object node = ied.SCLNav.SelectedObject(Result);

                // A found node is written. A missing node is either reported or ignored, depending
                // on Params[5].
                if (node != null)
                {
                    // Params[2] holds the new value. A value wrapped in '#' is first evaluated as
                    // a ZPath relative to the caller.
                    string Valor = Params[2];
                    if (Valor.StartsAndEndsWith("#"))
                        Valor = ZpathOperators.ZpathObtResultado(Valor, caller);

                    if (string.IsNullOrEmpty(NodeProperty))
                    {
                        // DAIValue writes index 0 through a DAIHandler built from the caller and
                        // the resolved path. The undo entry and UpdateParamRevIfRequired happen
                        // only when the handler is valid and SetValue reports success.
                        // NodeProperty stays empty here, so the reflection block below is skipped.
                        if (TagName.Equals("DAIValue"))
                        {
                            tDAI dai = node as tDAI;
                            DAIHandler theDai = new DAIHandler(caller, Result, Convert.ToBoolean(RemoveEmptyAttributes));
                            if (theDai.Valid)
                            {
                                var oldValue = theDai.GetValue(0);
                                if (theDai.SetValue(Valor, 0, false))
                                {
                                    UndoActionsCommands.Push(new SimpleActionCommand(() => dai.SetValue(oldValue, 0)));
                                    UpdateParamRevIfRequired(caller, Result);
                                }
                            }
                        }
                        else
                            NodeProperty = "Value";
                    }
                    //Si pudimos obtener la información, sea el Value o el atributo del xml
                    if (!string.IsNullOrEmpty(NodeProperty))
                    {
                        // Single throws if the node type has no property with that exact name.
                        // Convert.ChangeType throws if the text cannot become the property type,
                        // for example "abc" for an int. Both exceptions land in the catch and the
                        // handler returns false. The undo closure captures the node, the property
                        // and the previous value.
                        PropertyInfo prop = node.GetType().GetProperties().Single(member => member.Name == NodeProperty);
                        var oldValue = prop.GetValue(node, null);
                        dynamic p = Convert.ChangeType(Valor, prop.PropertyType);
                        prop.SetValue(node, p, null);
                        UndoActionsCommands.Push(new SimpleActionCommand(() => prop.SetValue(node, oldValue, null)));
                    }
                    // Any found node returns true, even when the DAIHandler was invalid or its
                    // SetValue declined the value.
                    return true;
                }
                else
                {
                    // Params[5] decides whether a missing node is an error. Only the exact text
                    // "true", which is also the default, logs and returns false. Any other text
                    // returns true silently.
                    if (Params.Length > 5)
                    {
                        RemoveEmptyAttributes = Params[5];
                    }
                    if (RemoveEmptyAttributes.Equals("true"))
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("OnTrigger - UpdateSCLGivenSclPath " + Result + " element not found in SCL");
                        return false;
                    }
                    return true;
                }

            }
            catch (Exception e)
            {
                // Exceptions from path resolution, navigation or conversion are logged against the
                // caller, and the handler reports failure.
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR,
                    CentralConsoleAndErrorManager.ErrorDetails.CODING, "OnTrigger - UpdateSCLGivenSclPath " + e.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Actualiza LN del SCL de un GSEDEF o GOOSEDEF
        /// </summary>
        public static bool UpdateClientLNInSCL(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            string valor, iedName, ldinst, lnClass = string.Empty, prefix = string.Empty, lnInst = string.Empty, doName = string.Empty, daName = string.Empty;
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type")) // Indicamos que el rxUnit no sea el tipo
                return true;

            IED ied = caller.GetParent<IED>();

            DataUnit @is61850 = DataOperators.GetReferencedElement(REF_IS61850, ied, false, true);
            if (@is61850 != null && (@is61850 as Attrib).Value.Equals("false")) { return true; }

            if (ied.RelatedSCL == null)
            {
                CentralConsoleAndErrorManager.ThrowWarning("trl:No CID assigned to the configuration");
                return true;
            }

            if (caller.TopMostParent != null) // indicamos que el rxUnit no sea el operation
                return true;

            // The caller is cast to Attrib. A non-empty Old_value means a ClientLN was written
            // earlier. The parent's path locates that ClientLN, and the path minus its last
            // segment locates the owning RptEnabled, so the old entry can be removed before the
            // new value is applied.
            Attrib attrib = caller as Attrib;
            if (!string.IsNullOrEmpty(attrib.Old_value))
            {
                valor = attrib.Old_value;
                if (string.IsNullOrEmpty(valor)) { return false; }
                string scl = caller.Parent.SolveSCLPath(true);
                tClientLN client = CIDOperators.FindEquivalentInSCL(caller, scl, true) as tClientLN;
                string rptEnabledScl = scl.Remove(scl.LastIndexOf('/'));
                tRptEnabled rptEnabled = CIDOperators.FindEquivalentInSCL(caller, rptEnabledScl, true) as tRptEnabled;
                ExtMthds.RemoveClientLN(rptEnabled, client, ied.RelatedSCL);
            }
            // An empty new value completes the removal that was just done and returns true.
            if (string.IsNullOrEmpty(attrib.Value.ToString()))
            { //Solo es eliminar, no procede realizar nada)
                return true;
            }
            // Params[0] is evaluated as a ZPath, and the result is passed to UpdateClientLNValue
            // right after the IED name.
            string elementName = ZpathOperators.ZpathObtResultado(Params[0], caller);
            try
            {
                valor = attrib.Value.ToString();
                if (string.IsNullOrEmpty(valor))
                    return false;
                // The value has the form "iedName/ldInst/LN". Fewer than three segments throw an
                // index exception, which leads to false. "LLN0" is stored as is. Any other LN is
                // split by SplitLNode into three parts, stored as prefix, doName and lnInst.
                string[] RptEnabledPathNode = valor.Split('/');
                iedName = RptEnabledPathNode[0];
                ldinst = RptEnabledPathNode[1];
                string LN = RptEnabledPathNode[2];
                if (LN == "LLN0")
                {
                    doName = LN;
                }
                else
                {
                    string[] lNodeValues = LN.SplitLNode();
                    prefix = lNodeValues[0];
                    doName = lNodeValues[1];
                    lnInst = lNodeValues[2];
                }

                // If no ClientLN exists at the parent's path, a new one is created. It is appended
                // to the RptEnabled one level up, or, when that is missing, placed in a new
                // RptEnabled on the ReportControl two levels up.
                string scl = caller.Parent.SolveSCLPath(true);
                tClientLN client = CIDOperators.FindEquivalentInSCL(caller, scl, true) as tClientLN;
                if (client == null)
                {
                    client = new tClientLN();
                    string rptEnabledScl = scl.Remove(scl.LastIndexOf('/'));
                    tRptEnabled rptEnabled = CIDOperators.FindEquivalentInSCL(caller, rptEnabledScl, true) as tRptEnabled;
                    if (rptEnabled != null)
                        rptEnabled.ClientLN = rptEnabled.ClientLN == null ? new[] { client } : rptEnabled.ClientLN.AddToArray(client);
                    else
                    {
                        string reportControlScl = rptEnabledScl.Remove(rptEnabledScl.LastIndexOf('/'));
                        tReportControl reportControl = CIDOperators.FindEquivalentInSCL(caller, reportControlScl, true) as tReportControl;
                        if (reportControl != null)
                        {
                            reportControl.RptEnabled = new tRptEnabled();
                            reportControl.RptEnabled.ClientLN = new[] { client };
                        }
                    }
                }
                // After the client is filled, the attribute's backing _value is set to the text
                // rebuilt from that client, so the attribute holds the SCL form of the reference.
                ExtMthds.UpdateClientLNValue(client, iedName, elementName, ldinst, doName, prefix, lnInst, ied);
                attrib._value = ExtMthds.GetClientLNValue(client);
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.CODING, "OnTrigger - UpdateClientLNInSCL " + e.Message, caller);
            }
            // This is reached only after an exception has been logged.
            return false;
        }

        /// <summary>
        /// A partir del valor de un atributo seleccionado del NPCP añade un elemento ExtRef en el SCL.
        /// </summary>
        public static bool AddExtRefToSCL(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            string valor, iedName, ldinst, lnClass = string.Empty, prefix = string.Empty, lnInst = string.Empty, doName = string.Empty, daName = string.Empty;
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type")) // Indicamos que el rxUnit no sea el tipo
                return true;

            IED ied = caller.GetParent<IED>();

            Attrib @is61850 = DataOperators.GetReferencedElement(REF_IS61850, ied, false, true) as Attrib;
            if (@is61850 != null && @is61850.Value.Equals("false")) { return true; }

            if (ied.RelatedSCL == null)
            {
                CentralConsoleAndErrorManager.ThrowWarning("trl:No CID assigned to the configuration");
                return true;
            }

            if (caller.TopMostParent != null) // indicamos que el rxUnit no sea el operation
                return true;

            // The parameters are ZPath expressions evaluated from the caller. [1] is the IED name,
            // [2] the name handed to AddPublisherReference, [3] the GSE reference text, [4] the
            // intAddr base, [5] the "false" flag, [6] the intAddr suffix and [7] the DO name. An
            // empty suffix falls back to the parent's Tag.
            string intAddr = ZpathOperators.ZpathObtResultado(Params[6], caller);
            if (intAddr == string.Empty)
                intAddr = caller.Parent.Tag;

            string iedNameParam = ZpathOperators.ZpathObtResultado(Params[1], caller);
            string iedDaiValue = ZpathOperators.ZpathObtResultado(Params[3], caller);

            string doName2 = ZpathOperators.ZpathObtResultado(Params[7], caller);
            string daName2 = ZpathOperators.ZpathObtResultado(Params[2], caller);
            string daValue2 = ZpathOperators.ZpathObtResultado(Params[4], caller);
            string removeAttributego = ZpathOperators.ZpathObtResultado(Params[5], caller);

            try
            {
                // Take the value "IED1/LD0/XCBR1.Pos.stVal". It gives iedName "IED1", ldinst
                // "LD0", LN "XCBR1.Pos.stVal" and node part "XCBR1", which is passed to
                // SplitLNode. "LLN0" is kept as the lnClass without a split.
                valor = ((Attrib)caller).Value.ToString();
                if (string.IsNullOrEmpty(valor))
                    return true;

                string[] RptEnabledPathNode = valor.Split('/');
                iedName = RptEnabledPathNode[0];
                ldinst = RptEnabledPathNode[1];
                string LN = RptEnabledPathNode[2];
                string[] lnParts = LN.Split('.');
                string prefixLNClass = lnParts[0];

                if (prefixLNClass == "LLN0")
                {
                    lnClass = prefixLNClass;
                }
                else
                {
                    string[] lNodeValues = prefixLNClass.SplitLNode();
                    prefix = lNodeValues[0];
                    lnClass = lNodeValues[1];
                    lnInst = lNodeValues[2];
                }
                // A value with no '.' after the node part names no data attribute, so the handler
                // returns false.
                if (lnParts.Count() < 2)
                {
                    return false;
                }
                // Continuing the example, dataPath is "Pos.stVal". With Params[7] equal to "Pos",
                // daName skips "Pos." and becomes "stVal". A DO name longer than dataPath makes
                // Substring throw, which leads to false.
                string dataPath = LN.Substring(prefixLNClass.Length + 1);
                doName = doName2;
                daName = dataPath.Substring(doName.Length + 1);

                ReferenceGroup parent = caller.GetParent<ReferenceGroup>();
                // ExtRefs are added only for reference groups whose stereotype contains this GOOSE
                // input marker. Any other group returns false.
                if (!parent.Stereotype.Contains("tGOOSESIN_NPCP_Ed2_CYMEMEX"))
                {
                    return false;
                }
                string gsePath = string.Empty;
                // The IED name prefix is removed from the GSE reference when present. For example,
                // name "IED2" and reference "IED2LD0/LLN0.gcb1" leave "LD0/LLN0.gcb1", which gives
                // srcLDInst "LD0" and srcCBName "gcb1", the text after the first '.'.
                if (iedDaiValue.StartsWith(iedNameParam))
                {
                    gsePath = iedDaiValue.Substring(iedNameParam.Length);
                }
                else
                {
                    gsePath = iedDaiValue;
                }
                string[] gsePathNodes = gsePath.Split('/');
                string srcLDInst = gsePathNodes[0];
                string srcCBName = gsePathNodes[1].Split('.')[1];
                string referenceGroupScl = parent.SolveSCLPath(true);
                // The Inputs element is looked up directly under the LN that the reference group
                // maps to.
                string inputZip = referenceGroupScl + "/Inputs";
                tInputs inputs = CIDOperators.FindEquivalentInSCL(parent, inputZip, true) as tInputs;

                tExtRef theExtRef = new tExtRef();

                theExtRef.iedName = iedName;
                theExtRef.ldInst = ldinst;
                theExtRef.lnClass = lnClass;
                // An empty lnInst becomes null instead of an empty string. serviceTypeSpecified is
                // set together with serviceType, following the XmlSerializer "Specified" pattern,
                // so the GOOSE service type is emitted.
                theExtRef.lnInst = string.IsNullOrEmpty(lnInst) ? null : lnInst;
                theExtRef.prefix = prefix;
                theExtRef.srcLDInst = srcLDInst;
                theExtRef.srcCBName = srcCBName;
                theExtRef.doName = doName;
                theExtRef.daName = daName;
                theExtRef.serviceTypeSpecified = true;
                theExtRef.serviceType = tServiceType.GOOSE;
                tLN nodeLN = CIDOperators.FindEquivalentInSCL(parent, referenceGroupScl, true) as tLN;
                // intAddr is the base alone only when the flag is exactly "false". Otherwise the
                // base and suffix are joined, for example "Ind" plus "3" gives "Ind3".
                if (removeAttributego == "false")
                {
                    theExtRef.intAddr = daValue2;
                }
                else
                {
                    theExtRef.intAddr = daValue2 + intAddr;
                }
                // When the LN has no Inputs yet, an empty one is created on the LN found at the
                // group's own path. If that LN is not found, the assignment throws and the handler
                // returns false.
                if (inputs == null)
                {
                    string InputsScl = inputZip.Remove(inputZip.LastIndexOf('/'));
                    nodeLN = CIDOperators.FindEquivalentInSCL(parent, InputsScl, true) as tLN;

                    nodeLN.Inputs = new tInputs();
                    nodeLN.Inputs.ExtRef = new tExtRef[0];
                    inputs = nodeLN.Inputs;
                }
                // CompareExtRef with both flags false decides whether an equal ExtRef already
                // exists. A duplicate is neither appended nor given an undo entry.
                if (!inputs.ExtRef.Any(extref => ExtMthds.CompareExtRef(theExtRef, extref, false, false)))
                {
                    inputs.ExtRef = inputs.ExtRef.AddToArray(theExtRef);
                    // The undo acts on the LN holding the ExtRef.
                    UndoActionsCommands.Push(new SimpleActionCommand(() => ExtMthds.RemoveExtRef(nodeLN, theExtRef.intAddr, ied.RelatedSCL)));
                }

                // The handler's result comes from AddPublisherReference with Params[2]. That call
                // runs even when the ExtRef was already present.
                return ExtMthds.AddPublisherReference(theExtRef, ied, daName2);
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.CODING, "OnTrigger - AddExtRefToSCL " + e.Message, caller);
            }
            return false;
        }

        /// <summary>
        /// A partir del valor de un elemento del NPCP a eliminar un elemento ExtRef en el SCL.
        /// </summary>
        public static bool RemoveExtRefFromSCL(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            // Uses the same rxUnit filter as the other handlers.
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type")) // Indicamos que el rxUnit no sea el tipo
                return true;

            // The caller is cast to Attrib. Only an attribute that previously held a value can
            // have an ExtRef to remove, so an empty Old_value exits with true before any IED
            // checks.
            string oldValue = ((Attrib)caller).Old_value;
            if (string.IsNullOrEmpty(oldValue)) return true;

            IED ied = caller.GetParent<IED>();

            Attrib @is61850 = DataOperators.GetReferencedElement(REF_IS61850, ied, false, true) as Attrib;
            if (@is61850 != null && @is61850.Value.Equals("false")) { return true; }

            if (ied.RelatedSCL == null)
            {
                CentralConsoleAndErrorManager.ThrowWarning("trl:No CID assigned to the configuration");
                return true;
            }

            if (caller.TopMostParent != null) // indicamos que el rxUnit no sea el operation
                return true;

            // intAddr is built the same way as in AddExtRefToSCL: [0] is the base, [1] the "false"
            // flag and [2] the suffix, falling back to the parent's Tag. The removal therefore
            // targets an ExtRef created with the same parameters.
            string intAddr = ZpathOperators.ZpathObtResultado(Params[2], caller);
            if (intAddr == string.Empty)
                intAddr = caller.Parent.Tag;

            string intAddr2 = ZpathOperators.ZpathObtResultado(Params[0], caller);
            string removeAttributego = ZpathOperators.ZpathObtResultado(Params[1], caller);

            try
            {
                ReferenceGroup parent = caller.GetParent<ReferenceGroup>();
                // Only reference groups with this GOOSE input stereotype are handled. Any other
                // group returns false.
                if (!parent.Stereotype.Contains("tGOOSESIN_NPCP_Ed2_CYMEMEX"))
                {
                    return false;
                }
                string referenceGroupScl = parent.SolveSCLPath(true);
                string inputZip = referenceGroupScl + "/Inputs";
                tInputs inputs = CIDOperators.FindEquivalentInSCL(parent, inputZip, true) as tInputs;

                tLN nodeLN = CIDOperators.FindEquivalentInSCL(parent, referenceGroupScl, true) as tLN;

                tExtRef theExtRef = new tExtRef();

                if (removeAttributego == "false")
                {
                    theExtRef.intAddr = intAddr2;
                }
                else
                {
                    theExtRef.intAddr = intAddr2 + intAddr;
                }
                // RemoveExtRef matches by intAddr on the LN mapped to the group. When the LN is
                // not found, nothing is removed but true is still returned. No undo entry is
                // pushed for a removal.
                if (nodeLN != null)
                {
                    ExtMthds.RemoveExtRef(nodeLN, theExtRef.intAddr, ied.RelatedSCL);
                }
                return true;
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.CODING, "OnTrigger - RemoveExtRefFromSCL " + e.Message, caller);
            }
            return false;
        }

        ///<summary>Método que elimina los elementos LGOS originales de referencia de las sugerencias automáticas que no correspondan con las seleccionadas y configuradas por el usuario.</summary>
        public static bool RemoveLGOSRefGrp(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            // Params[0] is resolved against the caller and rxUnit into the reference group that
            // holds one child group per suggested LGOS reference. It is passed by ref, so the
            // parameter array entry can change.
            ReferenceGroup ReferenceReact = GetZpathOrigin(ref Params[0], caller, rxUnit) as ReferenceGroup; //Obtenemos el contenedor de las referencias de los LGOST
            List<ReferenceGroup> referencesToBeRemoved = new List<ReferenceGroup>();
            IED ied = caller.GetParent<IED>();
            // Params[1] holds the conditions. When they fail, the handler returns what
            // EvaluateConditions placed in stateContinue.
            string condition = Params[1];
            bool stateContinue = true;
            if (!EvaluateConditions(condition, caller, ref stateContinue, "OnTrigger - AddElement - No se satisface la condición para dar de alta el elemento: "))
            {
                return stateContinue;
            }
            try
            {
                // For each child group, the "GoCBToCID" attribute is read from the one descendant
                // Item with Id "GoCB". A group with no such Item or attribute throws, and so does
                // one with two matching Items; either way the handler returns false. A non-empty
                // value is resolved by FindsrcGSE, and a group whose value resolves to nothing is
                // marked for removal. A group with an empty value is kept.
                foreach (ReferenceGroup LGOSReference in ReferenceReact.ReferenceGroups)
                {
                    string goseValue = LGOSReference.GetAllChildrenDeep().OfType<Item>().SingleOrDefault(ch => ch.Id == "GoCB").Attributes.Single(at => at.Name == "GoCBToCID").Value.ToString();
                    if (!string.IsNullOrEmpty(goseValue))
                    {
                        string Gse = goseValue;
                        string srcGse = ExtMthdsICF.FindsrcGSE(ied, Gse);
                        if (string.IsNullOrEmpty(srcGse))
                        {
                            referencesToBeRemoved.Add(LGOSReference);
                        }
                    }
                }

                // Groups are removed in a second pass, so the collection enumerated in the first
                // loop is not changed while it is being walked.
                foreach (ReferenceGroup referenceRemoved in referencesToBeRemoved)
                {
                    DataOperators.RemoveDataUnit(referenceRemoved);
                }
                return true;
            }
            catch (Exception e)
            {
                // An exception from the scan or the removal is logged, and the handler returns
                // false.
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.CODING, "OnTrigger - RemoveExtRefFromSCL " + e.Message, caller);
            }
            return false;
        }

        #endregion
    }
}
