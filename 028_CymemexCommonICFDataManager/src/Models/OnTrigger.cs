/*
 * Keeps configuration data units consistent when a caller attribute changes, using static trigger
 * methods that all take the caller, a parameter array, an error message and the receiving unit,
 * and that all return a bool. The SNMP trigger grows or shrinks four related lists as a port count
 * changes, while briefly switching off the global DataOperators.ConstraintsEnabled flag and
 * driving the shared GenericAppStatusInfo progress bar. The related-attribute triggers first
 * resolve dependent parameters and replace #Rel# with the caller's absolute zpath. They then test
 * an optional condition through EvaluateConditions and write values through ModifyValueInAttrib or
 * ModifyValueInXmlAttrib. Errors go to CentralConsoleAndErrorManager, and each method turns any
 * exception into a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;


namespace Cymemex.Common.ICFDataManager.Models
{
	public static partial class OnTrigger
	{
        #region SNMP

        /// <summary>
        /// Keeps the SNMP lists sized to the port count held in the caller attribute. Params[0] to
        /// Params[3] are zpaths, evaluated from RxUnit, to the ISC list, the MEA list, the OIDISC
        /// list and the OIDMEA list. Growing adds 13 ISC/OIDISC entries per new port, plus an
        /// MEA/OIDMEA pair for each table row whose MEA index column is not empty. Shrinking
        /// removes entries by Id.
        /// </summary>
        public static bool UpdateISCsMEAsOIDsforSNMP(DataUnit caller, string[] Params, string errorMessage, DataUnit RxUnit)
        {
            string informationMessage = "";
            int i = 0;
            int ndx = 0;
            // Despite its name, this flag becomes true when constraints were already off on entry.
            // It decides at the end whether constraints get switched back on, so the global
            // setting is left as it was found.
            bool ConstraintsEnabled = false;
            // Set only when this call made the progress bar visible, so only the owner of the bar
            // resets it at the end.
            bool BarEnabled = false;
            // Used only as the divisor in the default progress factor.
            int numAttribs = 7;

            try
            { 
                // The four list zpaths are required; any extra entries are ignored by this method.
                if (Params.Length < 4)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - UpdateISCsMEAsOIDsforSNMP - Faltan parámetros");
                    return false;
                }

                // When a different unit receives the trigger, work is done only if its runtime
                // type name ends in "Type". Otherwise the method returns true, so the chain
                // continues with no changes.
                if (!caller.Equals(RxUnit) && !RxUnit.GetType().ToString().EndsWith("Type"))
                {
                    return true; 
                }
                
                    //Resolver parametros dependientes
                ResolveParametersDependency(ref Params, caller, RxUnit);

                 //Extraction of params of caller
                int p_newQty = 0;
                // Both quantities default to 0, so an empty old value counts as no ports before,
                // and ports are created starting from port 1.
                int p_oldQty = 0;
                try
                {
                    // A caller that is not an Attrib makes the cast null and the member access
                    // throws. Convert.ToInt16 also throws on text outside the short range. The
                    // catch below turns both cases into false.
                    if ((caller as Attrib).Value != null)
                    {
                        p_newQty = Convert.ToInt16((caller as Attrib).Value);
                    }
                    if (!string.IsNullOrEmpty((caller as Attrib).Old_value))
                    {
                        p_oldQty = Convert.ToInt16((caller as Attrib).Old_value);
                    }
                }

                catch (Exception)
                {
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.All, "OnTrigger - UpdateISCsMEAsOIDsforSNMP - Error in argument : " + informationMessage, caller);
                    return false;
                }

                // ElementAt(0) throws when a zpath matches nothing, which lands in the outer catch
                // and returns false. Only the first match of each zpath is used.
                DataUnit isclist = (DataUnit)ZpathOperators.ZPathEvaluate(Params[0], RxUnit).ElementAt(0);
                DataUnit measlist = (DataUnit)ZpathOperators.ZPathEvaluate(Params[1], RxUnit).ElementAt(0);
                DataUnit oidisclist = (DataUnit)ZpathOperators.ZPathEvaluate(Params[2], RxUnit).ElementAt(0);
                DataUnit oidmealist = (DataUnit)ZpathOperators.ZPathEvaluate(Params[3], RxUnit).ElementAt(0);

                // Passed as config attributes to every new ISC and MEA; OID entries get null
                // instead.
                List<AttribInfo> configAuto = new List<AttribInfo>();
                configAuto.Add(new AttribInfo("config", "Auto"));

                #region Add ISC, MEA and OIDs for each port

                // Equal quantities skip both regions, and the method returns true with nothing
                // changed.
                if (p_newQty > p_oldQty)
                {
                    //disable constraints
                    if (!DataOperators.ConstraintsEnabled)
                    {
                        // Example: if constraints are off on entry, this flag becomes true,
                        // nothing is switched, and the restore step at the end leaves them off.
                        ConstraintsEnabled = true;
                    }
                    // Constraints stay off for the whole add loop and are switched back only
                    // through the flag above.
                    if (DataOperators.ConstraintsEnabled)
                    {
                        DataOperators.ConstraintsEnabled = false;
                    }
                    //incialitzacion progress bar
                    int diffValue = p_newQty - p_oldQty;
                    // 100 / numAttribs is integer division and gives 14, so with 2 new ports the
                    // factor is 7.0 per port.
                    double progressBarFactor = (double)(100 / numAttribs) / diffValue; // una linea por cada parametro modificado

                    // If another operation already shows the bar, this call only adds increments
                    // to it, using the smaller factor. Otherwise it takes over the bar and spreads
                    // 100 over the new ports; for example, 4 new ports give 25 per port.
                    if (GenericAppStatusInfo.Instance.ProgressBarVisibility == "Hidden")
                    {
                        GenericAppStatusInfo.Instance.Reset();
                        GenericAppStatusInfo.Instance.UpdateBarVisibility("Visible");
                        GenericAppStatusInfo.Instance.UpdateProgressBar(1);
                        progressBarFactor = (double)(100 /(double) diffValue);
                        BarEnabled = true;
                    }

                    string statusMessage;
                    string resultstatus=String.Empty;
                    double newTruncBarValue = 0;
                    double oldTruncBarValue = 0;
                    int attribCounter = 0;

                    // These counts of existing children decide below whether entries are reused or
                    // created.
                    int nISC = isclist.getAllChildren.Count;
                    int nOIDISC = oidisclist.getAllChildren.Count;

                    //check if necessary to delete ISCs/MEAs
                    int maxBoolISC = (p_newQty * 13);
                    // Example: 3 ports need 39 entries, so if both lists already hold at least 39,
                    // nothing is added. A list with exactly 39 ISCs but fewer OIDISCs reuses those
                    // ISCs and only adds OID entries.
                    if (maxBoolISC > nISC || maxBoolISC > nOIDISC)
                    {
                        // These attribute arrays are built once, and their values are overwritten
                        // on each pass before every AddDataUnit call. Ubic and Limite_Inferior are
                        // never reassigned, so they keep their initial values for every element.
                        AttribInfo at1_elem = new AttribInfo("Ubic", "SWITCH");
                        AttribInfo at2_elem = new AttribInfo("Desc_red", "Digital Signal");
                        AttribInfo at6_elem = new AttribInfo("OnStatedesc", "ON");
                        AttribInfo[] at_elemElemList = { at1_elem, at2_elem, at6_elem };

                        AttribInfo at3_elem = new AttribInfo("OIDName", ".1.3.6.1.2.1.2.2.1.8.");
                        AttribInfo at4_elem = new AttribInfo("MappedValue", "-1");
                        AttribInfo at5_elem = new AttribInfo("ISCISC", "");
                        AttribInfo[] at_configElemList = { at3_elem, at4_elem, at5_elem };

                        AttribInfo at7_elem = new AttribInfo("Desc_red", "INTERFACE STATE");
                        AttribInfo at8_elem = new AttribInfo("Desc", "SWITCH-INTERFACE STATE");
                        AttribInfo at9_elem = new AttribInfo("Limite_Inferior", "1");
                        AttribInfo at10_elem = new AttribInfo("Limite_Superior", "7");
                        AttribInfo[] at_meaElemList = { at7_elem, at8_elem, at9_elem, at10_elem };

                        AttribInfo at11_elem = new AttribInfo("OIDName", ".1.3.6.1.2.1.2.2.1.8.");
                        AttribInfo at12_elem = new AttribInfo("MEA", "");
                        AttribInfo[] at_oidmeaElemList = { at11_elem, at12_elem };

                        // pn runs only over the added ports, so existing ports are untouched. i is
                        // the 1-based port number used in names and in the Index arithmetic.
                        for (int pn = p_oldQty; pn < p_newQty; pn++)
                        {
                            i = pn + 1;
                            statusMessage = "Update SNMP: Port " + i;
                            // Computed before attribCounter is increased, so the first port adds
                            // nothing. Each later port adds the gain in the truncated total since
                            // the previous port.
                            newTruncBarValue = Math.Truncate(attribCounter * progressBarFactor);

                            string refIsc = String.Empty;

                            // Each port gets one entry per row j of SNMPISCs. Columns 2 and 3
                            // supply the OID name prefix and the mapped value, and columns 0 and 1
                            // the translated description parts. Column 4 holds the MEA index,
                            // where empty means no MEA, and column 5 the upper limit.
                            for (int j = 0; j < 13; j++)
                            {
                                #region Create ISCs

                                // The port number is appended to the row's OID prefix, so each
                                // port gets its own OID name.
                                at_configElemList[0].Value = SNMPISCs[j][2] + i;
                                at_configElemList[1].Value = SNMPISCs[j][3];

                                // Existing ISCs are reused only when the ISC count equals the
                                // target exactly. A match is found by its Index attribute; for
                                // example, port 2, row 3 expects Index 3 + 13 * 1 = 16.
                                if (maxBoolISC == nISC)
                                {
                                    // SingleOrDefault throws if two items share that Index, and an
                                    // item with no Index attribute causes a null access. Both end
                                    // in the outer catch with false.
                                    Item singleISC = isclist.getAllChildren.OfType<Item>().SingleOrDefault(it => (Convert.ToInt16(it.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Index").Value) == j + (13 * (i - 1))));
                                    if (singleISC != null)
                                    {
                                        Attrib singleIndexISC = singleISC.getAllChildren.OfType<Attrib>().Single(at => (at.Name == "Index"));
                                        if (singleIndexISC != null)
                                            singleIndexISC._valKind = "RO"; //asi nunca se modifica
                                        // The reference is expressed relative to the caller and is
                                        // stored below in the OIDISC's ISCISC attribute.
                                        refIsc = DataOperators.GetReferenceToElement(singleISC, caller);
                                    }
                                }
                                else
                                {

                                    // The description is the translated word for PORT, then the
                                    // port number, then the translated row label.
                                    at_elemElemList[1].Value = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("PORT") + " " + i + " " + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion(SNMPISCs[j][0]);
                                    at_elemElemList[2].Value = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion(SNMPISCs[j][1]);

                                    // New ISCs are added with config Auto. The new unit's Index
                                    // attribute is then fetched with Single, which throws if it is
                                    // absent, and locked like the reused ones.
                                    DataUnit newElemDu = DataOperators.AddDataUnit(isclist, "tUCSComsSingleDig::tSubstSingleDigSig", configAuto, at_elemElemList.ToList());
                                    Attrib singleIndexDU = newElemDu.getAllChildren.OfType<Attrib>().Single(at => (at.Name == "Index"));
                                    if (singleIndexDU != null)
                                        singleIndexDU._valKind = "RO"; //asi nunca se modifica
                                    refIsc = DataOperators.GetReferenceToElement(newElemDu, caller);
                                }

                                at_configElemList[2].Value = refIsc;
                                // One OIDISC is added per row for every new port, whether its ISC
                                // was reused or created.
                                DataOperators.AddDataUnit(oidisclist, "tOIDISC", null, at_configElemList.ToList());
                                GenericAppStatusInfo.Instance.UpdateDetail(statusMessage + " OIDISC " + at_configElemList[0].Value);
                                #endregion

                                #region Create MEAs

                                // Rows with an empty column 4 get only an ISC and an OIDISC.
                                if (SNMPISCs[j][4] != "")
                                {
                                    string refMea = string.Empty;

                                    at_meaElemList[0].Value = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("PORT") + " " + i + " " + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion(SNMPISCs[j][0]);
                                    // Desc combines the Ubic value, which stays "SWITCH", with the
                                    // port description just built.
                                    at_meaElemList[1].Value = at_elemElemList[0].Value + "-" + at_meaElemList[0].Value;
                                    at_meaElemList[3].Value = SNMPISCs[j][5];

                                    if (maxBoolISC == nISC)
                                    {
                                        // An existing MEA is found at the row index plus two per
                                        // earlier port; for example, column 4 "1" on port 3 gives
                                        // Index 1 + 2 * 2 = 5. Whether to reuse depends on the ISC
                                        // count, not the MEA count.
                                        int index = Convert.ToInt16(SNMPISCs[j][4]);
                                        Item singleMEA = measlist.getAllChildren.OfType<Item>().SingleOrDefault(it => (Convert.ToInt16(it.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Index").Value) == index + 2 * (i - 1)));

                                        if (singleMEA != null)
                                        {
                                            refMea = DataOperators.GetReferenceToElement(singleMEA, caller);
                                            Attrib singleIndexMEA = singleMEA.getAllChildren.OfType<Attrib>().Single(at => (at.Name == "Index"));
                                            if (singleIndexMEA != null)
                                                singleIndexMEA._valKind = "RO"; //asi nunca se modifica
                                        }
                                    }
                                    else
                                    {
                                        // New MEAs get the same Auto config, and their Index is
                                        // locked like the ISCs.
                                        DataUnit newMEADu = DataOperators.AddDataUnit(measlist, "tUCSComsAnalog::tSubstMEA", configAuto, at_meaElemList.ToList());
                                        var singleIndex = newMEADu.getAllChildren.OfType<Attrib>().Single(at => (at.Name == "Index"));
                                        refMea = DataOperators.GetReferenceToElement(newMEADu, caller);
                                        if (singleIndex != null)
                                            singleIndex._valKind = "RO"; //asi nunca se modifica
                                    }

                                    // The OIDMEA shares the per-port OID name of the row's OIDISC
                                    // and points at the MEA through a caller-relative reference.
                                    at_oidmeaElemList[0].Value = SNMPISCs[j][2] + i;
                                    at_oidmeaElemList[1].Value = refMea;
                                    DataOperators.AddDataUnit(oidmealist, "tOIDMEA", null, at_oidmeaElemList.ToList());
                                    resultstatus = "OIDMEA " + at_oidmeaElemList[0].Value;
                                    GenericAppStatusInfo.Instance.UpdateDetail(statusMessage + " " + resultstatus);
                                }
                                #endregion
                            }

                            // Only whole-number gains are sent, because IncrementProgressBar takes
                            // an int.
                            if (newTruncBarValue > oldTruncBarValue)
                            {
                                GenericAppStatusInfo.Instance.IncrementProgressBar((int)(newTruncBarValue - oldTruncBarValue));
                            }
                            oldTruncBarValue = newTruncBarValue;
                            attribCounter++;
                        }
                    }
                    // The reset runs after the adds, even when the add loop was skipped because
                    // the lists were already large enough.
                    if (BarEnabled)
                    {
                        GenericAppStatusInfo.Instance.Reset();
                    }
                    // Constraints are switched back on only when they were on at entry.
                    if (!ConstraintsEnabled)
                    {
                        DataOperators.ConstraintsEnabled = true;
                    }
                }

                #endregion

                #region Delete ISC, MEA and OIDs for unused ports

                // Shrinking deletes by child Id, not by Index. Port slot pn owns ISC and OIDISC
                // Ids pn*13 to pn*13+12, and MEA and OIDMEA Ids pn*2 and pn*2+1. For example,
                // going from 3 to 2 ports removes ISC Ids "26" to "38" and MEA Ids "4" and "5".
                if (p_newQty < p_oldQty)
                {
                    for (int pn = p_newQty; pn < p_oldQty; pn++)
                    {
                        //Delete all ISC elements
                        for (int j = 0; j < 13; j++)
                        {
                            i = (pn * 13) + j;

                            // Single throws when no child, or more than one, has the Id. That ends
                            // the trigger with false, although earlier removals have already
                            // happened.
                            DataOperators.RemoveDataUnit((isclist.getAllChildren.Single(el => el.Id == i.ToString())));
                            DataOperators.RemoveDataUnit((oidisclist.getAllChildren.Single(el => el.Id == i.ToString())));
                        }
                        //Delete all MEA elements
                        for (int j = 0; j < 2; j++)
                        {
                            ndx = (pn * 2) + j;
                            DataOperators.RemoveDataUnit((measlist.getAllChildren.Single(el => el.Id == ndx.ToString())));
                            DataOperators.RemoveDataUnit((oidmealist.getAllChildren.Single(el => el.Id == ndx.ToString())));
                        }
                    }
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including those from the lookups and casts above, is reported and
                // turned into false.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - UpdateISCsMEAsOIDsforSNMP - Excepcion : " + ex.Message);
                return false;
            }
        }
        #endregion

        #region Generic_Modif_RelatedAttribs

        // Se utiliza cuando el atributo referenciado del Caller es Nulo o vacio el atributo Relacionado se usa el valor del Caller si no es nulo el atributo Relacionado se setea el valor del caller y se le ponen los # al valor
        public static bool UpdateRelatedAttribsRef(DataUnit caller, string[] Params, string errorMessage, DataUnit RxUnit)
        {
            // Behaves like the IfExists variant, except that a zpath matching nothing is reported
            // as an error.
            return Generic_UpdateRelatedAttribsRef(caller, Params, errorMessage, RxUnit, false);
        }

        //UpdateRelatedAttribsNewRef_and_OldRef : se utiliza el atributo referenciado del caller, si es vacio o nulo se usa el anterior si este es vacio o nulo se actualiza el elemento relacionado exactamente igual el valor, el segundo caso es cuando tenemos que modificar 2 relacionados diferents según si el ref és nulo o no, en este caso se debe poner "" en vez del atributo o valor, el valor puede contener #
        public static bool UpdateRelatedAttribsNewRef_and_OldRef(DataUnit caller, string[] Params, string errorMessage, DataUnit RxUnit)
        {
            // Params: [0] is the value written to elements reached through the new reference, and
            // [1] is the zpath applied to each referenced element. [2] is the value written to
            // elements reached through the old reference. An optional [3] holds a condition, and
            // an optional [4] holds a zpath from the caller to the attribute holding the
            // reference.
            String condition = String.Empty;
            String[] attributesOptional = new string[] { "", "true" };
            // Stays true when no condition is given, so the update goes ahead.
            bool validatioCondition = true;
            bool resultCond = true;
            try
            {
                if (Params.Length < 2)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - UpdateRelatedAttribsNewRef_and_OldRef - Faltan 2 parametros");
                    return false;
                }
                // A unit with no parent is skipped and reported as success.
                if (RxUnit.Parent == null)
                {
                    return true;
                }
                //Resolver parametros dependientes
                ResolveParametersDependency(ref Params, caller, RxUnit);

                // The caller's absolute path replaces every #Rel# in the condition and in both
                // zpaths, so one parameter set can address elements relative to whichever
                // attribute fired.
                string rutaAbsolutaRelativa = ZpathOperators.ZpathObtRutaAbsoluta(caller);
                if (Params.Count() > 3) // son 3 los parámetros que siempre existen, el 4to es optativo
                {
                    condition = Params[3];
                    // An empty fourth parameter means no condition.
                    if (!string.IsNullOrEmpty(condition))
                    {
                        condition = condition.Replace("#Rel#", rutaAbsolutaRelativa);
                        if (!string.IsNullOrEmpty(condition))
                            validatioCondition = EvaluateConditions(condition, caller, ref resultCond);
                    }
                    // When the condition fails, an error is raised with errorMessage plus the
                    // caller's descriptive path. The method then returns whatever
                    // EvaluateConditions put into resultCond.
                    if (!validatioCondition)
                    {
                        if (attributesOptional[1] == "false" && string.IsNullOrEmpty(errorMessage))
                            errorMessage = "OnTrigger - UpdateRelatedAttribsNewRef_and_OldRef - No se satisface la condición para modificar el elemento: " + condition;

                        CentralConsoleAndErrorManager.ThrowErrorDeveloper(errorMessage + "Elemento origen: " + ZpathOperators.ObtRutaDescriptivaObjeto(caller));
                        return resultCond;
                    }
                }
                string zpathval = Params[0];
                string zpathref = Params[1];
                string value = Params[2];

                DataUnit callerElement;
                if (Params.Count() > 4) // el quinto participa solo si existe
                {
                    // FirstOrDefault with an as-cast gives null when nothing matches or the match
                    // is not a DataUnit. Null fails the Attrib test below, so no reference is
                    // resolved and the method returns true.
                    callerElement = ZpathOperators.ZPathEvaluate(Params[4], caller).FirstOrDefault() as DataUnit;
                }
                else
                {
                    callerElement = caller;
                }

                DataUnit referenceElement = null;
                DataUnit referenceOldElem = null;
                zpathval = zpathval.Replace("#Rel#", rutaAbsolutaRelativa);
                zpathref = zpathref.Replace("#Rel#", rutaAbsolutaRelativa);

                // Only an Attrib carries references. For any other element both reference units
                // stay null, and nothing is modified.
                if (callerElement is Attrib)
                {
                    // The current value and Old_value are resolved independently: the new target
                    // receives Params[0] and the old target receives Params[2].
                    string eref = (callerElement as Attrib)._value;
                    if (!string.IsNullOrEmpty(eref))
                    {
                        //aqui se le quita el envolvimiento a la referencia de la variable
                        if (eref.Trim(new[] { '%' }).Split('.')[0] == "$")
                        {
                            referenceElement = DataOperators.GetReferencedElement(eref, callerElement, false, true);
                        }
                        else
                        {
                            referenceElement = DataOperators.GetReferencedElement(eref, null, false, true);
                        }
                    }

                    string eref_old = (callerElement as Attrib).Old_value;
                    if (!string.IsNullOrEmpty(eref_old))
                    {
                        //aqui se le quita el envolvimiento a la referencia de la variable
                        if (eref_old.Trim(new[] { '%' }).Split('.')[0] == "$")
                        {
                            referenceOldElem = DataOperators.GetReferencedElement(eref_old, callerElement, false, true);
                        }
                        else
                        {
                            referenceOldElem = DataOperators.GetReferencedElement(eref_old, null, false, true);
                        }
                    }
                }

                String myAttrIndex = String.Empty; //El atribut a modificar sense claudators,p.e. '_Index'
                // The last zpath segment names the target attribute when it starts with "@", so
                // ".../@Index#" gives "Index". Without "@" the name stays empty, and Attrib
                // targets get their value written directly.
                String myAttrIndexComplete = zpathref.Split('/').Last();
                if (myAttrIndexComplete.StartsWith("@"))
                {
                    myAttrIndex = myAttrIndexComplete.Substring(1); //Nom de l'attribut per covrir l'object després pel _value
                }
                if (myAttrIndex.EndsWith("#")) // aqui se quitan los hash al final en caso q se usen
                {
                    myAttrIndex = myAttrIndex.Substring(0, myAttrIndex.Length - 1);
                }

                IEnumerable<IICFElement> rels = null;
                if (referenceElement != null)
                {
                    //Get the elements referenced by the new reference
                    rels = ZpathOperators.ZPathEvaluate(zpathref, referenceElement);
                    // A new reference whose zpath finds nothing is an error, unlike the old
                    // reference below, where an empty result returns true.
                    if (rels == null)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - UpdateRelatedAttribsNewRef_and_OldRef - Zpath not found :\"" + zpathref + "\"  \r\n over \"" + ZpathOperators.ZpathObtRutaAbsoluta(referenceElement) + "\"");
                        return false;
                    }
                    if (rels.Count() == 0)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - UpdateRelatedAttribsNewRef_and_OldRef - Zpath not found :\"" + zpathref + "\"  \r\n over \"" + ZpathOperators.ZpathObtRutaAbsoluta(referenceElement) + "\"");
                        return false; // asi devuelve el error de falso, porque si es una concatenacion el error no lo devuelve en el trigger padre
                    }

                    //For all element in the list
                    foreach (DataUnit ele in rels)
                    {
                        // A null entry stops the method with true, so the old-reference part is
                        // never reached.
                        if (ele == null)
                        {
                            CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - UpdateRelatedAttribsNewRef_and_OldRef - Object from Zpath NULL - \"" + zpathref + "\"  \r\n over \"" + ZpathOperators.ZpathObtRutaAbsoluta(referenceElement) + "\"");
                            return true;
                        }
                        // LaunchingTriggerAllowed on the caller decides for each element whether
                        // it may be written; refused elements are skipped silently.
                        if (caller.LaunchingTriggerAllowed(ele))
                        {
                            //If the element is the attribute of vlt
                            if (ele is Attrib && String.IsNullOrEmpty(myAttrIndex)) //If the attribute is labeled as #AttribName# it must be modified
                            {
                                // Elements reached through the new reference get Params[0], with
                                // callerElement as the context.
                                ModifyValueInAttrib(zpathval, ele as Attrib, callerElement);
                            }
                            //Treatment for when is a complete element it checks if it is in the lits of AttribElemisInLits
                            else
                            {
                                // Other elements get the named XML attribute with an underscore
                                // prepended, so "Index" becomes "_Index".
                                ModifyValueInXmlAttrib(zpathval, ele, "_" + myAttrIndex, callerElement);
                            }
                        }
                    }
                }

                // Runs after the new-reference updates, so where both references reach the same
                // element, the value from Params[2] is the one that remains.
                if (referenceOldElem != null)
                {
                    //Get the elements referenced by the old reference
                    rels = ZpathOperators.ZPathEvaluate(zpathref, referenceOldElem);
                    if (rels == null)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - UpdateRelatedAttribsNewRef_and_OldRef - Zpath not found :\"" + zpathref + "\"  \r\n over \"" + ZpathOperators.ZpathObtRutaAbsoluta(RxUnit) + "\"");
                        return false;
                    }
                    // No match on the old reference is not an error.
                    if (rels.Count() == 0)
                    {
                        return true;
                    }

                    //For all element in the list
                    foreach (DataUnit ele in rels)
                    {
                        //If the element is the attribute of vlt
                        if (ele is Attrib && String.IsNullOrEmpty(myAttrIndex)) //If the attribute is labeled as #AttribName# it must be modified
                        {
                            if (ele == null)
                            {
                                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - UpdateRelatedAttribsNewRef_and_OldRef - Object from Zpath NULL - \"" + zpathref + "\"  \r\n over \"" + ZpathOperators.ZpathObtRutaAbsoluta(RxUnit) + "\"");
                                return true;
                            }
                            if (caller.LaunchingTriggerAllowed(ele))
                            {
                                // Old-reference elements get Params[2] instead of Params[0].
                                ModifyValueInAttrib(value, ele as Attrib, callerElement);
                            }
                        }
                        //Treatment for when is a complete element it checks if it is in the lits of AttribElemisInLits
                        else
                        {
                            if (caller.LaunchingTriggerAllowed(ele))
                            {
                                ModifyValueInXmlAttrib(value, ele, "_" + myAttrIndex, callerElement);
                            }
                        }
                    }
                }


                return true;
            }
            catch (Exception ex)
            {
                // Any exception, for example from indexing Params or from the zpath calls, is
                // reported and returns false.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("OnTrigger - UpdateRelatedAttribsNewRef_and_OldRef - Excepcion :" + ex.Message);
                return false;
            }
        }

        // Se utiliza cuando el atributo referenciado del Caller es Nulo o vacio el atributo Relacionado se usa el valor del Caller si no es nulo el atributo Relacionado se setea el valor del caller y se le ponen los # al valor y se le añade una condición que se debe cumplir para llevar a cabo la modificación
        public static bool UpdateRelatedAttribsRefIfExists(DataUnit caller, string[] Params, string errorMessage, DataUnit RxUnit)
        {
            // Passes ifexists as true, so a zpath that matches nothing counts as success.
            return Generic_UpdateRelatedAttribsRef(caller, Params, errorMessage, RxUnit, true);
        }

        /// <summary>
        /// Shared body: Params[0] is the value to write, with null treated as empty; [1] is the
        /// zpath from RxUnit to the targets; an optional [2] is a condition. Targets are found
        /// directly from RxUnit, not through a reference held in the caller, and a failed condition
        /// returns without raising an error.
        /// </summary>
        private static bool Generic_UpdateRelatedAttribsRef(DataUnit caller, string[] Params, string errorMessage, DataUnit RxUnit, bool ifexists)
        {
            // resultCon stays true when there is no condition. resultCond holds the result
            // EvaluateConditions asks to return when the condition fails.
            bool resultCon = true;
            bool resultCond = true;
            String myAttrIndex = String.Empty;

            try
            {
                if (Params.Length < 2)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - Generic_UpdateRelatedAttribsRef - Faltan 2 parametros");
                    return false;
                }
                if (RxUnit.Parent == null)
                {
                    return true;
                }

                //Resolver parametros dependientes
                ResolveParametersDependency(ref Params, caller, RxUnit);

                string v_attr = Params[0];
                string refer = Params[1];

                string rutaAbsolutaRelativa = ZpathOperators.ZpathObtRutaAbsoluta(caller);
                // Only v_attr is guarded against null; refer must be present, or Replace throws
                // and the catch returns false.
                if (v_attr == null) v_attr = string.Empty;
                v_attr = v_attr.Replace("#Rel#", rutaAbsolutaRelativa);
                refer = refer.Replace("#Rel#", rutaAbsolutaRelativa);

                if (Params.Count() > 2 && !string.IsNullOrEmpty(Params[2]))
                {
                    String condition = Params[2].Replace("#Rel#", rutaAbsolutaRelativa);
                    if (!string.IsNullOrEmpty(condition))
                    {
                        if (!string.IsNullOrEmpty(condition))
                            resultCon = EvaluateConditions(condition, caller, ref resultCond);
                    }
                }
                if (!resultCon)
                {
                    return resultCond;
                }

                // Evaluated on RxUnit, the unit that received the trigger, not on the caller.
                IEnumerable<IICFElement> eleIICF = ZpathOperators.ZPathEvaluate(refer, RxUnit);
                //If the element is Null/Empty it doesnt exists
                if (eleIICF == null)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - Generic_UpdateRelatedAttribsRef - Zpath not found :\"" + refer + "\"  \r\n over \"" + ZpathOperators.ZpathObtRutaAbsoluta(RxUnit) + "\"");
                    return false;
                }

                // Materialised once, so the emptiness test and the loop do not enumerate the zpath
                // result twice.
                List<IICFElement> eles = eleIICF.ToList();

                if (eles.Any() == false)
                {
                    // ifexists decides whether no match means success or an error.
                    if (ifexists)
                    {
                        return true;
                    }
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - Generic_UpdateRelatedAttribsRef - Zpath not found :\"" + refer + "\"  \r\n over \"" + ZpathOperators.ZpathObtRutaAbsoluta(RxUnit) + "\"");
                    return false;
                }

                //Cojemos el nombre del atributo en caso q hayan claudátores para cambiar la variable (_Index, _Alias, _Desc...) para el make copy
                String myAttrIndexComplete = refer.Split('/').Last();
                if (myAttrIndexComplete.StartsWith("@"))
                {
                    myAttrIndex = myAttrIndexComplete.Substring(1); //Nom de l'attribut per covrir l'object després pel _value
                }
                if (myAttrIndex.EndsWith("#")) // aqui se quitan los hash al final en caso q se usen
                {
                    myAttrIndex = myAttrIndex.Substring(0, myAttrIndex.Length - 1);
                }
                //For all element in the list
                foreach (IICFElement eleObj in eles)
                {
                    // A hard cast, so an element that is not a DataUnit throws and the catch
                    // returns false. A null element stops the loop with true.
                    DataUnit ele = ((DataUnit)eleObj);
                    if (ele == null)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - Generic_UpdateRelatedAttribsRef - Object from Zpath NULL - \"" + refer + "\"  \r\n over \"" + ZpathOperators.ZpathObtRutaAbsoluta(RxUnit) + "\"");
                        return true;
                    }
                    if (caller.LaunchingTriggerAllowed(ele))
                    {
                        //If the element is the attribute of vlt
                        if (ele is Attrib && String.IsNullOrEmpty(myAttrIndex)) //If the attribute is labeled as #AttribName# it must be modified
                        {
                            // Attrib targets with no attribute name get v_attr as their value,
                            // with the caller as the context.
                            ModifyValueInAttrib(v_attr, ele as Attrib, caller);
                        }
                        else //Treatment for when is a complete element it checks if it is in the list of AttribElemisInLits
                        {
                            ModifyValueInXmlAttrib(v_attr, ele, myAttrIndex, caller);
                        }
                    }
                    // Set for every element, including those LaunchingTriggerAllowed refused, so
                    // after the loop the shared LastAddedElement holds the last element of the
                    // list.
                    LastAddedElement = ele;
                }

                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("OnTrigger - Generic_UpdateRelatedAttribsRef - Excepcion :" + ex.Message);
                return false;
            }
        }
        //  Si se cumple la condición se aplica la fórmula sino no hay modificación
        public static bool UpdateMultipleRelatedAttribsRef(DataUnit caller, string[] Params, string errorMessage, DataUnit RxUnit)
        {
            // resModif starts true, so when LaunchingTriggerAllowed refuses RxUnit, nothing is
            // modified and the method still returns true.
            bool resModif = true;
            bool resultCon = true;
            bool resCond = true;
            try
            {
                // Only the formula in Params[0] is required. Params[1] is an optional condition,
                // with #Rel# resolved against the caller's absolute path.
                if (Params.Length < 1)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - UpdateRelatedAttribsRef - Falta 1 parámetro");
                    return false;
                }
                if (RxUnit.Parent == null)
                {
                    return true;
                }

                //Resolver parametros dependientes
                ResolveParametersDependency(ref Params, caller, RxUnit);

                if (Params.Count() > 1) // son 1 los parámetros que siempre existen, el 2do es optativo
                {
                    String condition = Params[1];
                    if (!string.IsNullOrEmpty(condition))
                    {
                        string rutaAbsolutaRelativa = ZpathOperators.ZpathObtRutaAbsoluta(caller);
                        condition = condition.Replace("#Rel#", rutaAbsolutaRelativa);
                        if (!string.IsNullOrEmpty(condition))
                            resultCon = EvaluateConditions(condition, caller, ref resCond);
                    }
                }

                // A failed condition returns resCond without raising an error.
                if (!resultCon)
                {
                    return resCond;
                }
                if (caller.LaunchingTriggerAllowed(RxUnit))
                {
                    // The formula is applied to RxUnit, with the caller as the context.
                    resModif = ModifyDataInDataUnit(Params[0], RxUnit, caller); // Modifica las listas referenciadas recorriendo todas las "referencias hijo" de la lista que hacen referencia a IEDs.
                }
                // A false from ModifyDataInDataUnit is reported with RxUnit's absolute path and
                // passed on as false.
                if (!resModif)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("Trigger - UpdateMultipleRelatedAttribsRef    \r\n over \"" + ZpathOperators.ZpathObtRutaAbsoluta(RxUnit) + "\"");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is reported with its message and turned into false.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("OnTrigger - UpdateMultipleRelatedAttribsRef - Excepcion :" + ex.Message);
                return false;
            }
        }
        #endregion
    }
}
