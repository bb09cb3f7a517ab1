using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.Models
{
    public static partial class OnTrigger
    {
        /// <summary>
        /// Trigger handler. Params[0] is the ZPath to the attribs to update, Params[1] is the ZPath
        /// to the candidate source units, and Params[2] is an optional condition. Each attrib takes
        /// a reference to the source unit whose Name equals the attrib's parent name, and then
        /// becomes read-only. If there is no match, the reference is cleared and the attrib becomes
        /// settable.
        /// </summary>
        public static bool UpdateAttribsInListFromValuesInOtherList(DataUnit caller, string[] Params, string errorMessage,
            DataUnit RxUnit)
        {
            bool bResult = true;
            bool conditionResult = true;
            bool conditionAllowed = true;
            string refereceTypeID = "";
            try
            {
                // The two ZPaths are required. The condition is optional.
                if (Params.Length < 2)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                        "Trigger - UpdateAttribsInListFromValuesInList - Nº de parámetros incorrecto");
                    return false;
                }

                // A unit with no parent has been removed from the tree, so the trigger does
                // nothing and reports success rather than change references to a detached element.
                if (RxUnit.Parent == null) return true;

                // Placeholders in Params must be resolved before any index is read, because the
                // condition and paths below use the resolved text.
                ResolveParametersDependency(ref Params, caller, RxUnit);
                //EVALUACION CONDICIONES PARA EJECUCION TRIGGER
                if (Params.Count() > 2)
                {
                    String xString = Params[2];
                    if (!string.IsNullOrEmpty(xString))
                    {
                        // Each #Rel# marker is replaced by the caller's absolute path, so relative
                        // conditions are evaluated from the caller's position.
                        string absoluteRelPath = ZpathOperators.ZpathObtRutaAbsoluta(caller);
                        //Ponemos en la ruta absoluta por delante de las #Rel#=(xxxx)#Rel# del filtro
                        xString = xString.Replace("#Rel#", absoluteRelPath);
                        if (!string.IsNullOrEmpty(xString))
                        {
                            conditionResult = EvaluateConditions(xString, caller, ref conditionAllowed);
                        }
                    }
                }

                // When the condition fails, EvaluateConditions sets conditionAllowed to choose
                // between a silent skip (true) and a reported failure (false).
                if (!conditionResult)
                {
                    return conditionAllowed;
                }

                List<IICFElement> xListElementsAttrib = ZpathOperators.ZPathEvaluate(Params[0], RxUnit).ToList();
                List<IICFElement> xListElementsAssignAttrib = ZpathOperators.ZPathEvaluate(Params[1], RxUnit).ToList();

                // The foreach casts every element to Attrib, so the first ZPath must return only
                // Attribs. Any other element throws, and the catch block turns that into a false
                // result.
                foreach (Attrib att in xListElementsAttrib)
                {
                    if (ExtMethodsForDataunit.LaunchingTriggerAllowed(caller, att))
                    {
                        // The match is by name only, from each source unit's Name to the attrib's
                        // parent Name. If several units share a name, the first one wins.
                        IICFElement el = xListElementsAssignAttrib.Find(it =>
                            ((DataUnit) it).Name == att.Parent.Name);
                        string valkindToSet;
                        if (el != null)
                        {
                            refereceTypeID = DataOperators.GetReferenceToElement((DataUnit) el, null);
                            valkindToSet = "RO";
                        }
                        else
                        {
                            refereceTypeID = "";
                            valkindToSet = "Set";
                        }

                        //save old properties values for undo command
                        string oldValKind = att._valKind;
                        
                        //create backup for undo command with SimpleActionCommand
                        Attrib targetAtt = att;
                        // The undo entry restores only _valKind. The value written by
                        // ModifyValueInAttrib is not covered by this closure.
                        UndoActionsCommands.Push(new SimpleActionCommand(() =>
                        {
                            targetAtt._valKind = oldValKind;
                        }));

                        // bResult is overwritten on each iteration, so only the last processed
                        // attrib decides the return value.
                        bResult = ModifyValueInAttrib(refereceTypeID, att, RxUnit);
                        // The new valkind is set after the value is written. The reference is
                        // written while the attrib still has its previous valkind.
                        att._valKind = valkindToSet;
                    }
                }

                return bResult;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                    "OnTrigger - UpdateAttribsInListFromValuesInOtherList - Excepcion :" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// El trigger tiene la doble funcionalidad de escribir valores en los attribs por defecto del tap 7/6 del menú settings, de esta forma el usuario tiene accesible/editable los parámetros necesarios para
        /// progrmar el protocolo IEC y además, permite actualiza los attribs relacionados en los correspondientes tap 8 en función de la selección realizada por el usuario en la casilla de verificación del tap 7/6
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="Params"></param>
        /// <param name="errorMessage"></param>
        /// <param name="RxUnit"></param>
        /// <returns></returns>
        public static bool UpdateValueWithRelatedSettings(DataUnit caller, string[] Params, string errorMessage,
            DataUnit RxUnit)
        {
            // Params[0] is the setting name looked up in the IED's fileSetSettingsDicco. Params[1]
            // is an attrib pair list, and Params[2] is an optional condition.
            bool bResult = true;
            bool conditionResult = true;
            bool conditionAllowed = true;
            // The IED is resolved before the try block. A caller outside any IED gives null here,
            // and xIED is then dereferenced later inside the try.
            IED xIED = ExtMethodsForDataunit.GetParent<IED>(caller);
            // The current trigger state is captured so it can be restored after the write. The
            // write itself runs with triggers off to avoid cascading into other triggers.
            bool triggersEnabledInit = DataOperators.TriggersEnabled;

            try
            {
                // The caller is the attrib that receives the value. A non-Attrib caller makes
                // xAttrib null, and the assignment below then throws into the catch.
                Attrib xAttrib = caller as Attrib;
                if (Params.Length < 2)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                        "Trigger - UpdateValueWithRelatedSettings - Nº de parámetros incorrecto");
                    return false;
                }

                if (RxUnit.Parent == null) return true;

                ResolveParametersDependency(ref Params, caller, RxUnit);
                //EVALUACION CONDICIONES PARA EJECUCION TRIGGER
                if (Params.Count() > 2)
                {
                    String xString = Params[2];
                    if (!string.IsNullOrEmpty(xString))
                    {
                        string absoluteRelPath = ZpathOperators.ZpathObtRutaAbsoluta(caller);
                        //Ponemos en la ruta absoluta por delante de las #Rel#=(xxxx)#Rel# del filtro
                        xString = xString.Replace("#Rel#", absoluteRelPath);
                        if (!string.IsNullOrEmpty(xString))
                        {
                            conditionResult = EvaluateConditions(xString, caller, ref conditionAllowed);
                        }
                    }
                }

                if (!conditionResult)
                {
                    return conditionAllowed;
                }

                String sConfSignalName = Params[0];

                // When the name is not a file-set setting, nothing changes and the method still
                // returns true.
                if (xIED.fileSetSettingsDicco.ContainsKey(sConfSignalName))
                {
                    Setting.SettingInfoDM settingInfoDm = xIED.fileSetSettingsDicco[sConfSignalName].setting;
                    foreach (AttribInfo att in GetAttribPairList(Params[1]).ToList())
                    {
                        // Only the pair whose name equals the first entry of ValuesInZplusFormat
                        // is used. The loop stops at the first match.
                        if (att.Name == settingInfoDm.ValuesInZplusFormat[0])
                        {
                            // The value is read from the Item in the "AJS" feature group whose
                            // IntId equals the pair's value. SingleOrDefault throws when
                            // duplicates exist, and a missing group or item gives a null
                            // dereference. Both cases end in the catch.
                            string attribValueString = xIED.Features.Groups
                                .SingleOrDefault(c => c.Id == "AJS").GetAllChildrenDeep()
                                .OfType<Item>().SingleOrDefault(item => item.IntId == att.Value).
                                GetAttribValue("Value");
                            // Triggers are switched off only for this assignment, so setting the
                            // caller's Value does not fire its own triggers again.
                            DataOperators.TriggersEnabled = false;
                            xAttrib.Value = attribValueString;
                            break;
                        }
                    }

                    // The restore sits outside the loop, so it runs whether or not a pair matched;
                    // the catch restores it too.
                    DataOperators.TriggersEnabled = triggersEnabledInit;
                }
                //Fin de comprobación de tipo fileset

                return bResult;
            }
            catch (Exception ex)
            {
                DataOperators.TriggersEnabled = triggersEnabledInit;
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                    "OnTrigger - UpdateValueWithRelatedSettings - Excepcion :" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This is the same as UpdateValueWithRelatedSettings, but Params[0] is the IntId of the
        /// "AJS" item to copy directly, and the optional condition is Params[1].
        /// </summary>
        public static bool UpdateValueWithOtherAttribValue(DataUnit caller, string[] Params, string errorMessage,
            DataUnit RxUnit)
        {
            bool bResult = true;
            bool conditionResult = true;
            bool conditionAllowed = true;
            IED xIED = ExtMethodsForDataunit.GetParent<IED>(caller);
            bool triggersEnabledInit = DataOperators.TriggersEnabled;

            try
            {
                Attrib xAttrib = caller as Attrib;
                // Only the item IntId is required.
                if (Params.Length < 1)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                        "Trigger - UpdateValueWithOtherAttribValue - Nº de parámetros incorrecto");
                    return false;
                }

                if (RxUnit.Parent == null) return true;

                ResolveParametersDependency(ref Params, caller, RxUnit);
                //EVALUACION CONDICIONES PARA EJECUCION TRIGGER
                if (Params.Count() > 1)
                {
                    String xString = Params[1];
                    if (!string.IsNullOrEmpty(xString))
                    {
                        string absoluteRelPath = ZpathOperators.ZpathObtRutaAbsoluta(caller);
                        //Ponemos en la ruta absoluta por delante de las #Rel#=(xxxx)#Rel# del filtro
                        xString = xString.Replace("#Rel#", absoluteRelPath);
                        if (!string.IsNullOrEmpty(xString))
                        {
                            conditionResult = EvaluateConditions(xString, caller, ref conditionAllowed);
                        }
                    }
                }

                if (!conditionResult)
                {
                    return conditionAllowed;
                }

                String intIDSelector = Params[0];
                string attribValueString = xIED.Features.Groups
                    .SingleOrDefault(c => c.Id == "AJS").GetAllChildrenDeep()
                    .OfType<Item>().SingleOrDefault(item => item.IntId == intIDSelector).
                    GetAttribValue("Value");
                // Triggers are off while the caller's Value is set, so the write cannot
                // re-trigger. The catch restores the previous state too.
                DataOperators.TriggersEnabled = false;
                xAttrib.Value = attribValueString;
                DataOperators.TriggersEnabled = triggersEnabledInit;

                return bResult;
            }
            catch (Exception ex)
            {
                DataOperators.TriggersEnabled = triggersEnabledInit;
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                    "OnTrigger - UpdateValueWithRelatedSettings - Excepcion :" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This copies the bay-control signal status into each 61850 command-status attrib and
        /// marks that attrib read-only. Params[0] selects the target attribs, Params[1] the
        /// BayControl items, and Params[2] is an optional condition.
        /// </summary>
        public static bool Update61850CmdStatusWithCmdActionStatus(DataUnit caller, string[] Params, string errorMessage,
            DataUnit RxUnit)
        {
            bool conditionResult = true;
            bool conditionAllowed = true;
            string statusValue = string.Empty;
            Item xItem = null;
            int xStartIndex = 0;
            
            try
            {
                if (Params.Length < 2)
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                        "Trigger - Update61850CmdStatusWithCmdActionStatus - Nº de parámetros incorrecto");
                    return false;
                }

                if (RxUnit.Parent == null) return true;

                ResolveParametersDependency(ref Params, caller, RxUnit);
                //EVALUACION CONDICIONES PARA EJECUCION TRIGGER
                if (Params.Count() > 2)
                {
                    String xString = Params[2];
                    if (!string.IsNullOrEmpty(xString))
                    {
                        string absoluteRelPath = ZpathOperators.ZpathObtRutaAbsoluta(caller);
                        //Ponemos en la ruta absoluta por delante de las #Rel#=(xxxx)#Rel# del filtro
                        xString = xString.Replace("#Rel#", absoluteRelPath);
                        if (!string.IsNullOrEmpty(xString))
                        {
                            conditionResult = EvaluateConditions(xString, caller, ref conditionAllowed);
                        }
                    }

                    // Unlike the sibling handlers, the condition result is checked only when a
                    // third parameter exists. Without one, conditionResult stays true.
                    if (!conditionResult)
                    {
                        return conditionAllowed;
                    }
                }

                List<IICFElement> xListElementsAttrib = ZpathOperators.ZPathEvaluate(Params[0], RxUnit).ToList();
                List<IICFElement> xListElementsAssignAttrib = ZpathOperators.ZPathEvaluate(Params[1], RxUnit).ToList();

                foreach (Attrib att in xListElementsAttrib)
                {
                    if (ExtMethodsForDataunit.LaunchingTriggerAllowed(caller, att))
                    {
                        // The parent name is upper-cased and tested for a leading "ON", so
                        // any parent name starting with those letters takes the BayControlOn branch.
                        // Every other name uses BayControlOff.
                        if (att.Parent.Name.ToUpper().StartsWith("ON"))
                        {
                            // SingleOrDefault throws when more than one unit name contains the
                            // pattern. The exception is reported by the catch, and the method
                            // returns false.
                            xItem = xListElementsAssignAttrib.SingleOrDefault(attrib => ((DataUnit)attrib).Name.Contains("BayControlOn")) as Item;
                            // The offset skips the leading part of the parent name. Example: the
                            // parent "OnOpen" with offset 2 gives "Open", and the attrib looked
                            // for then contains "OpenSignal". An offset of 3 is used for names
                            // starting with "Off".
                            xStartIndex = 2;
                        }
                        else
                        {
                            xItem = xListElementsAssignAttrib.SingleOrDefault(attrib => ((DataUnit)attrib).Name.Contains("BayControlOff")) as Item;
                            xStartIndex = 3;
                        }

                        if (xItem != null)
                        {
                            // The Length > 7 filter excludes very short attribute names before the
                            // containment test. The Substring call throws when the parent name is
                            // shorter than the offset.
                            Attrib statusAttrib = xItem.Attributes.SingleOrDefault(at => at.Name.Length > 7 && at.Name.Contains(att.Parent.Name.Substring(xStartIndex) + "Signal"));
                            if (statusAttrib != null)
                            {
                                statusValue = statusAttrib._value;
                                // A null status leaves the attrib untouched and adds no undo
                                // entry.
                                if (statusValue != null)
                                {
                                    //save old properties values for undo command
                                    string oldValKind = att._valKind;

                                    //create backup for undo command with SimpleActionCommand
                                    Attrib targetAtt = att;
                                    UndoActionsCommands.Push(new SimpleActionCommand(() =>
                                    {
                                        targetAtt._valKind = oldValKind;
                                    }));

                                    ModifyValueInAttrib(statusValue, targetAtt, RxUnit);
                                    att._valKind = "RO";
                                }
                            }
                        }
                    }
                }

                // Per-attrib misses are skipped silently. The method returns false only through
                // the catch.
                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                    "OnTrigger - Update61850CmdStatusWithCmdActionStatus - Excepcion :" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This recomputes the selectable values of dynamic list and enum attribs. An attrib whose
        /// current value is no longer offered is cleared. Params[0] is a ZPath from the caller, and
        /// Params[1] is an optional condition.
        /// </summary>
        public static bool RefreshDynamicListValues(DataUnit caller, string[] Params, string errorMessage,
            DataUnit RxUnit)
        {
            try
            {
                bool allowed = true;
                string xqListZpath = Params[0];
                // The condition is evaluated before parameters are resolved, so Params[1] is used
                // exactly as written.
                if (Params.Count() > 1 && !EvaluateConditions(Params[1], caller, ref allowed,
                    "RefreshDynamicListValues: conditions are not accomplished to execute trigger"))
                {
                    return allowed;
                }

                // The targets are evaluated from the caller, not from RxUnit as in the other
                // handlers. This happens before the removal check and before placeholders are
                // resolved, so it uses the raw Params[0].
                IEnumerable<IICFElement> xDynamicListComplexAttributes = ZpathOperators.ZPathEvaluate(xqListZpath, caller);

                //Check in case of Element Removal, so result of trigger doesn't affect reference(triggerAffectedTo)
                if (RxUnit.Parent == null) return true;

                ResolveParametersDependency(ref Params, caller, RxUnit);

                foreach (IICFElement xDynamicListComplexAttribute in xDynamicListComplexAttributes)
                {
                    // An exact type comparison is used, so subclasses of these types are not
                    // handled by either branch.
                    if (xDynamicListComplexAttribute.GetType() == typeof(DynamicListComplexAttrib))
                    {
                        // Update DynamicListComplexAttribList
                        ExtMethodsVarios.UpdateComplexAttribList(xDynamicListComplexAttribute as DynamicListComplexAttrib);
                    }
                    else if (xDynamicListComplexAttribute.GetType() == typeof(Attrib))
                    {
                        // Update DynamicListAttrib or EnumListAttrib (dynamic or not)
                        Attrib dynamicListattrib = xDynamicListComplexAttribute as Attrib;
                        // This stays false unless a match is found. It also stays false for types
                        // other than DynamicEnumType and EnumType, so the value of such an attrib
                        // is cleared.
                        var containsOldValue = false; // Is the old value (the one we have now) in the new list?
                        object oldReferenceToDynamicEnum = null;
                        string oldValue = string.Empty;
                        if (dynamicListattrib._value != null)
                        {
                            oldValue = dynamicListattrib._value;
                        }

                        // A plain value is compared as a string. A %...% value is compared by the
                        // element it references, so both sides must be resolved the same way.
                        oldReferenceToDynamicEnum = oldValue;
                        if (oldValue.StartsWith("%") &&
                            oldValue.EndsWith("%"))
                        {
                            oldReferenceToDynamicEnum = DataOperators.GetReferencedElement(oldValue, dynamicListattrib, false, true);
                        }

                        string bType = ObtBType(dynamicListattrib);
                        string briefStereotype = ObtBriefStereoType(dynamicListattrib);

                        if (bType.Equals("DynamicEnumType"))
                        {
                            // When the stereotype is unknown, or the old reference does not
                            // resolve, no match is possible and the value is cleared below.
                            if (dynamicListattrib.ICF.Stereotypes.DynamicEnumtypes.ContainsKey(briefStereotype) &&
                                oldReferenceToDynamicEnum != null)
                            {
                                foreach (var enumItem in dynamicListattrib.ICF.Stereotypes.DynamicEnumtypes
                                    [briefStereotype].getListValues.GetElements(dynamicListattrib))
                                {
                                    if (enumItem is Attrib)
                                    {
                                        Attrib tmpAttrib = enumItem as Attrib;
                                        object newReferenceToDynamicEnum = null;
                                        // A null _value on a list entry throws here, which ends
                                        // the whole trigger in the catch.
                                        if (tmpAttrib._value.StartsWith("%") &&
                                            tmpAttrib._value.EndsWith("%"))
                                        {
                                            newReferenceToDynamicEnum = DataOperators.GetReferencedElement(tmpAttrib._value, tmpAttrib, false, true);
                                        }
                                        else
                                        {
                                            newReferenceToDynamicEnum = tmpAttrib._value;
                                        }

                                        // Check if the old value is in the new list
                                        if (oldReferenceToDynamicEnum.Equals(newReferenceToDynamicEnum))
                                        {
                                            containsOldValue = true;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        object newReferenceToDynamicEnum = enumItem;
                                        if (oldReferenceToDynamicEnum.Equals(newReferenceToDynamicEnum))
                                        {
                                            containsOldValue = true;
                                            break;
                                        }
                                    }
                                }
                            }

                            // This raises a change notification so the view re-reads the value
                            // list. It is raised even when the stereotype is missing.
                            dynamicListattrib.OnPropertyChanged("GetDynamicEnumValues");
                        }
                        else if (dynamicListattrib.bType.Equals("EnumType"))
                        {
                            if (dynamicListattrib.ICF.Stereotypes.Enumtypes.ContainsKey(briefStereotype))
                            {
                                foreach (string value in dynamicListattrib.ICF.Stereotypes.Enumtypes[briefStereotype].Values)
                                {
                                    // An enum value is compared as raw text, without resolving
                                    // references.
                                    if (value == oldValue)
                                    {
                                        containsOldValue = true;
                                        break;
                                    }
                                }
                            }

                            dynamicListattrib.OnPropertyChanged("GetEnumVals");
                        }

                        // Update attrib value if the old value is not in the new list
                        if (!containsOldValue)
                        {
                            // Setting Value goes through the property rather than _value, so the
                            // clearing can fire further triggers, and it is recorded by no undo
                            // entry here.
                            dynamicListattrib.Value = "";
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.SystemException,
                    "OnTrigger - RefreshDynamicListaValues - Exception : " + ex.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// This flags every HMIDataObject found at Params[0] for view refresh. Elements of other
        /// types are ignored.
        /// </summary>
        public static bool UpdateShowRef(DataUnit caller, string[] Params, string errorMessage, DataUnit RxUnit)
        {
            // Unlike most handlers, this method resolves and evaluates before the removal check
            // and runs outside any try block, so exceptions propagate to the caller.
            ResolveParametersDependency(ref Params, caller, RxUnit);
            IEnumerable<IICFElement> list = ZpathOperators.ZPathEvaluate(Params[0], RxUnit);

            //Check in case of Element Removal, so result of trigger doesn't affect reference(triggerAffectedTo)
            if (RxUnit.Parent == null) return true;

            if (list == null)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.Trigger, "ZPath error at UpdateShowRef trigger", RxUnit);
                return false;
            }

            // An empty result is treated as a configuration error rather than a no-op.
            if (!list.Any())
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                    "Trigger - UpdateShowRef - Not found any HMIDataObject with updateView = true");
                return false;
            }

            foreach (var item in list)
            {
                HMIDataObject attribute = item as HMIDataObject;
                if (attribute != null)
                {
                    if (ExtMethodsForDataunit.LaunchingTriggerAllowed(caller, attribute))
                    {
                        // The flag is not recorded for undo.
                        attribute.updateView = true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Updates the attribute 'use' with the value of other attribute.
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="Params"></param>
        /// <param name="errorMessage"></param>
        /// <param name="RxUnit"></param>
        /// <returns>true if the operation is performed right.</returns>
        /// <example>
        /// Example: <action op="4" params="#att1#, ../#att2#"/>
        /// 
        /// This would assign "required" to value of att2 if the value of att1 is "true", and would assign "optional" if the value of att1 is "false"
        /// 
        /// You can also use the char "!" before the first parameter, and it will assign att2 the value "required" if att1 is "false", and viceversa
        /// (It is the same behaviour as using "!" in Reference strings)
        /// </example>
        public static bool UpdateRequiredUse(DataUnit caller, string[] Params, string errorMessage, DataUnit RxUnit)
        {
            ResolveParametersDependency(ref Params, caller, RxUnit);

            // Exactly two parameters are accepted. That count is checked after resolution, so a
            // placeholder that changes the count is caught here.
            if (Params.Count() != 2)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.Trigger,
                    "Wrong number of parameters at UpdateRequiredUse trigger", RxUnit);

                return false;
            }

            // Check in case of Element Removal, so result of trigger doesn't affect reference(triggerAffectedTo)
            if (RxUnit.Parent == null)
                return true;

            // Parameters
            string valuepath = Params[0];
            // The ZPath in Params[1] selects the attribs whose Use is set. Params[0] is looked at
            // only for its first character.
            string itempath = Params[1];
            

            // Use editor value
            bool userValue;

            // Indicate if the user value is inverted (use with '!' before the parameter)
            bool invert = false;

            // The first character must be '!' (inverted) or '.' (a path). Any other character,
            // including an empty string which throws here, fails the call. The user value is
            // always read from RxUnit, never from the path.
            switch (valuepath[0])
            {
                // Example: "!./att1" with RxUnit.Value "false" gives userValue true, so the
                // targets become "required".
                case '!':
                case '.':
                    invert = valuepath[0] == '!';

                    IEnumerable<IICFElement> parameter = ZpathOperators.ZPathEvaluate(itempath, RxUnit);
                    if (parameter == null)
                    {
                        CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                            CentralConsoleAndErrorManager.ErrorDetails.Trigger, "ZPath error at UpdateRequiredUse trigger",
                            RxUnit);

                        return false;
                    }

                    if (!parameter.Any())
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                            "Trigger - UpdateRequiredUse - Not found any Attrib with use = \"required\" or \"optional\"");
                        return false;
                    }

                    // Get the user value as boolean
                    if (String.Compare(((Attrib)RxUnit).Value.ToString(), "true",
                        StringComparison.CurrentCultureIgnoreCase) == 0)
                        userValue = true;
                    else
                        userValue = false;

                    // In case of '!' invert the value
                    if (invert)
                        userValue = (!userValue);

                    // Get the use parameter value
                    string xUseValue = userValue ? "required" : "optional";

                    foreach (IICFElement param in parameter)
                    {
                        Attrib attrib = param as Attrib;
                        if (attrib != null)
                        {
                            if (ExtMethodsForDataunit.LaunchingTriggerAllowed(caller, attrib))
                            {
                                //save old properties values for undo command
                                string oldUse = attrib.Use;

                                //create backup for undo command with SimpleActionCommand
                                UndoActionsCommands.Push(new SimpleActionCommand(() =>
                                {
                                    // The lambda captures the loop variable attrib. C# 5+ gives
                                    // each foreach iteration its own variable, so each undo
                                    // restores its own attrib.
                                    attrib.Use = oldUse;
                                }));


                                attrib.Use = xUseValue;
                            }
                        }
                    }

                    // The switch returns from inside the case, so control reaches the error below
                    // only for an unrecognised first character.
                    return true;
            }

            CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                CentralConsoleAndErrorManager.ErrorDetails.Trigger, "Wrong parameter 1 at UpdateRequiredUse trigger",
                RxUnit);

            return false;
        }

        /// <summary>
        /// Updates the attribute 'valkind' of a data unit that are on the selected zpath location 
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="Params"></param>
        /// <param name="errorMessage"></param>
        /// <param name="RxUnit"></param>
        /// <returns>true if the operation was performed right.</returns>
        /// <example>
        /// Example: <action op="3" params="/SystemConfiguration/SelectionGroup, RO, #Rel#=(.../.../SelectionSwitch=0)#Rel#"/>
        /// </example>
        /// <example>
        /// Example: <action op="3" params="#Rel#=(AlarmGeneral/..) | #Rel#=(/SystemConfiguration/SelectionGroup), ../../lLEDNChReset, Set, #Rel#=(. = 1)#Rel#"/>
        /// Example where parameters are referencing types.
        /// </example>
        /// <example>
        /// Example: <action op="3" params="#Rel#=(AlarmGeneral/..) | /SystemConfiguration/SelectionGroup, #att2#, Set"/>
        /// Example where the last parameters are referencing the attribute 'att2'.
        /// </example>
        /// 
        public static bool UpdateValKind(DataUnit caller, string[] Params, string errorMessage, DataUnit RxUnit)
        {
            // Params[0] gives the target locations and Params[1] the valkind value. Params[2] is
            // an optional condition, and Params[3] is an optional per-element #...# condition.
            // Params[0] and Params[1] are indexed without a length check.
            ResolveParametersDependency(ref Params, caller, RxUnit);
            string zpath_locations = Params[0];
            string attribvalue = Params[1];
            string condition = null;
            bool condicionAllowed = true;

            // Check in case of Element Removal, so result of trigger doesn't affect reference(triggerAffectedTo)
            if (RxUnit.Parent == null) return true;

            // A null condition is passed through to EvaluateConditions when there are only two
            // parameters.
            if (Params.Length > 2) condition = Params[2];

            if (!EvaluateConditions(condition, caller, ref condicionAllowed,
                "OnTrigger - UpdateValKind - No se satisface la condición para actualizar el atributo valkind del elemento: "))
            {
                return condicionAllowed;
            }

            IEnumerable<IICFElement> list =
                DataOperators.GetListFromParentReferenceOrZpath(zpath_locations, RxUnit, false);

            if (list == null)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.Trigger, "Trigger - UpdateValKind- No element found to be Updated",
                    RxUnit);
                return false;
            }

            if (list.Any())
            {
                // A #...# or %...% valkind is resolved from the caller before the switch form is
                // checked, so a reference may itself resolve to a switch.
                if (attribvalue.StartsAndEndsWith("#") ||
                    attribvalue.StartsAndEndsWith("%"))
                {
                    attribvalue = DataOperators.GetValueFromAttribReferenceOrZpath(attribvalue, caller, false);
                }

                // Checks if the parameter is a switch
                if (attribvalue.StartsWith("{") && attribvalue.EndsWith("}"))
                {
                    // The switch form is {selector, count, case1, value1, ..., caseN, valueN[,
                    // else]}. Example: "{#att#,2,A,RO,B,Set,Hidden}" with att = "B" gives "Set",
                    // and any other att value gives "Hidden".
                    attribvalue = attribvalue.Substring(1, attribvalue.Length - 2);
                    string[] switchParameters = attribvalue.SpecialSplitCSVParam(false);
                    string valueToResolve = string.Empty;
                    string switchItemValue = string.Empty;
                    short length = 0;
                    // A count that fails to parse leaves length at 0, so no case is tested. The
                    // value then stays the whole inner text unless an else entry exists.
                    short.TryParse(switchParameters[1].Trim(), out length);

                    // Checks if there is an else value
                    if (switchParameters.Count() > (length * 2) + 2) attribvalue = switchParameters[length * 2 + 2];

                    // Checks if the first parameter references an attribute
                    if (switchParameters[0].StartsAndEndsWith("#"))
                    {
                        // A selector that is not a #...# reference is never used, so
                        // valueToResolve stays empty and matches only an empty case.
                        valueToResolve = ZpathOperators.ZpathObtResultado(switchParameters[0], caller);
                    }

                    // Loops all cases and compares the value to resolve with the reference of each case
                    for (var i = 0; i < length; i++)
                    {
                        if (switchParameters[(i * 2) + 2].StartsAndEndsWith("#"))
                        {
                            switchItemValue = ZpathOperators.ZpathObtResultado(switchParameters[(i * 2) + 2], caller);
                        }
                        else
                        {
                            switchItemValue = switchParameters[(i * 2) + 2];
                        }

                        if (switchItemValue == valueToResolve)
                        {
                            attribvalue = switchParameters[(i * 2) + 1 + 2];

                            // If the found value to equal to the value to resolve is not a reference, we break the for
                            if (!attribvalue.StartsAndEndsWith("#")) break;

                            attribvalue = ZpathOperators.ZpathObtResultado(attribvalue, caller);
                            break;
                        }
                    }
                }
            }

            // When the list is empty, the loop does nothing and the method still returns true.
            foreach (IICFElement element in list)
            {
                DataUnit xdataunit;
                xdataunit = element as DataUnit;
                var condition2 = "true";
                if (Params.Count() > 3 && Params[3].StartsAndEndsWith("#"))
                {
                    // The per-element condition is resolved against each target, not against the
                    // caller. Only a result of "true" (in any case) lets that element change.
                    condition2 = ZpathOperators.ZpathObtResultado(Params[3], xdataunit);
                }

                if (xdataunit != null && condition2 != null && condition2.ToLower() == "true")
                {
                    if (ExtMethodsForDataunit.LaunchingTriggerAllowed(caller, xdataunit))
                    {
                        //save old properties values for undo command
                        string oldValKind = xdataunit.ValKind;
                        
                        //create backup for undo command with SimpleActionCommand
                        UndoActionsCommands.Push(new SimpleActionCommand(() =>
                            {
                                // xdataunit is declared inside the loop body, so each undo closure
                                // restores its own element.
                                xdataunit.ValKind = oldValKind;
                            }));
                            xdataunit.ValKind = attribvalue;
                        
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Updates the attribute 'showEdit' of the data units to the 'showEdit' value parameter if meets the condition
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="Params"></param>
        /// <param name="errorMessage"></param>
        /// <param name="RxUnit"></param>
        /// <returns>true if the update is performed successfully.</returns>
        /// <example>
        /// Example: <action op="17" params="#att2#, &quot;true&quot;, &quot;#att1#=\&quot;value1\&quot;&quot; "/>
        /// </example>
        /// <example>
        /// Example: <action op="17" params="#Rel#=(AlarmGeneral/..) | #Rel#=(/SystemConfiguration/SelectionGroup), ../../lLEDNChReset">
        /// </example>
        public static bool UpdateShowEdit(DataUnit caller, string[] Params, string errorMessage, DataUnit RxUnit)
        {
            // Params[0] gives the targets, Params[1] the showEdit value (a literal or a #/%
            // reference), and Params[2] is an optional condition.
            IEnumerable<IICFElement> list;
            ResolveParametersDependency(ref Params, caller, RxUnit);
            string zpath_locations = Params[0];
            string show_Edit = Params[1];
            string condition = null;
            bool condicionAllowed = true;

            // Check in case of Element Removal, so result of trigger doesn't affect reference(triggerAffectedTo)
            if (RxUnit.Parent == null) return true;

            if (Params.Length > 2) condition = Params[2];
            
            if (!EvaluateConditions(condition, caller, ref condicionAllowed,
                "OnTrigger - UpdateShowEdit - No se satisface la condición para actualizar el atributo showEdit del elemento: "))
            {
                return condicionAllowed;
            }

            // Calcula el elemento donde se guardará el attributo.
            list = DataOperators.GetListFromParentReferenceOrZpath(zpath_locations, RxUnit, false);

            if (list == null)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.Trigger, "Trigger - UpdateValKind- No element found to be Updated",
                    RxUnit);
                return false;
            }

            if (show_Edit.StartsAndEndsWith("#") ||
                show_Edit.StartsAndEndsWith("%"))
            {
                // Calcula el valor a introducir
                show_Edit = DataOperators.GetValueFromAttribReferenceOrZpath(show_Edit, RxUnit, false);
            }

            foreach (IICFElement element in list)
            {
                DataUnit xdataunit;
                // Calcula el attrinbuto a modificar
                xdataunit = element as DataUnit;
                if (xdataunit != null && ExtMethodsForDataunit.LaunchingTriggerAllowed(caller, xdataunit))
                {
                    //save old properties values for undo command
                    string oldShowEdit = xdataunit.ShowEdit;

                    //create backup for undo command with SimpleActionCommand
                    UndoActionsCommands.Push(new SimpleActionCommand(() =>
                    {
                        xdataunit.ShowEdit = oldShowEdit;
                    }));
                            
                    xdataunit.ShowEdit = show_Edit;
                    
                }
            }

            return true;
        }

        /// <summary>
        /// This method updates the Desc attribute of the data units to the 'Desc' value parameter
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="Params">Parameters of the trigger.</param>
        /// <param name="errorMessage"></param>
        /// <param name="RxUnit"></param>
        /// <returns>true if the update is performed successfully.</returns>
        /// <example>
        /// Example: <action op="y" params="$ZPath de los elementos$, $zpath del valor a introducir$, $condición para establecer el desc$">
        /// </example>
        /// 
        /// <example>
        /// Example: <action op="6" params="#Rel#=(. = ../Zpaths/Zpaths[1]/Zpath) | #Rel#=(. = ../Zpaths/Zpaths[2]/Zpath), #Rel#=(. = ../.),
        ///  #Rel#=(../Ref/@intId = \&quot;S02cSIP\&quot; or ../Ref/@intId=\&quot;S03cSIP\&quot;)#Rel#"/>
        /// </example>
        public static bool UpdateDesc(DataUnit caller, string[] Params, string errorMessage, DataUnit RxUnit)
        {
            // Unlike the other handlers, the removal check runs before ResolveParametersDependency
            // here.
            bool conditionAllowed = true;
            // Check in case of Element Removal, so result of trigger doesn't affect reference(triggerAffectedTo)
            if (RxUnit.Parent == null) return true;

            ResolveParametersDependency(ref Params, caller, RxUnit);

            string sZpath_locations = Params[0];
            string sDescription = Params[1];
            string sCondition = null;
            
            if (Params.Length > 2) sCondition = Params[2];

            if (!EvaluateConditions(sCondition, caller, ref conditionAllowed,
                "OnTrigger - UpdateDesc - No se satisface la condición para actualizar el atributo Desc del elemento: "))
            {
                return conditionAllowed;
            }

            // Calculates the elements to assign the description.
            IEnumerable<IICFElement> list = ZpathOperators.ZPathEvaluate(sZpath_locations, RxUnit);

            if (list == null)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.Trigger, "ZPath error at UpdateDesc trigger", RxUnit);
                return false;
            }

            // Resolves the value of the description parameter.
            if (sDescription.StartsAndEndsWith("#"))
            {
                // Calculate the value to enter 
                sDescription = ZpathOperators.ZpathObtResultado(sDescription, caller);
            }

            foreach (IICFElement element in list)
            {
                DataUnit xdataunit;
                // Calculates the element if it's assigned a value.
                xdataunit = element as DataUnit;
                if (xdataunit != null && ExtMethodsForDataunit.LaunchingTriggerAllowed(caller, xdataunit))
                {
                    // An empty or failed description stops the whole trigger at the first allowed
                    // element. Elements already updated keep their new Desc and their undo
                    // entries.
                    if (string.IsNullOrEmpty(sDescription))
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper(
                            "UpdateDesc - Error when resolving the value to be assigned to attribute desc:\"\"" +
                            " in element: " + xdataunit.Name + ". Value to resolve: " + sDescription);

                        return false;
                    }

                    //save old properties values for undo command
                    string oldDesc = xdataunit.Desc;

                    //create backup for undo command with SimpleActionCommand
                    UndoActionsCommands.Push(new SimpleActionCommand(() =>
                    {
                        xdataunit.Desc = oldDesc;
                    }));

                    xdataunit.Desc = sDescription;
                }
            }

            return true;
        }
    }
}
