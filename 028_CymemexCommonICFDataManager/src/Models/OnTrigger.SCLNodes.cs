using Xceed.Wpf.Toolkit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// 
    /// Functions to be called from the Dataunit modifier property 'OnTrigger'
    /// 
    /// </summary>
    public static partial class OnTrigger
    {
        #region Adding elements

        /// <summary>
        /// Called from OnTrigger property: adds a new element to the CID
        /// </summary>
        /// <param name="Params">parameters to set to the new element</param>
        /// <returns> True if process goes well, false otherwise</returns>
        public static bool AddSCLNode(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            //Avoiding being called by the ZIA edition
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type"))
                return true;

            IED ied = caller.GetParent<IED>();

            DataUnit conf61850Feature = DataOperators.GetReferencedElement(REF_IS61850, ied);

            // A missing 61850 feature counts as enabled. Only the exact string "false" switches
            // these triggers off, and then they report success without touching the CID.
            if (conf61850Feature != null && (conf61850Feature as Attrib).Value.Equals("false"))
                return true;

            // Without a CID the user gets a warning, but true is returned so the configuration
            // edit itself still goes ahead.
            if (ied.RelatedSCL == null)
            {
                CentralConsoleAndErrorManager.ThrowWarning("trl:No CID assigned to the configuration");
                return true;
            }

            // Units that have a TopMostParent are skipped and reported as successful.
            if (caller.TopMostParent != null)
                return true;

            try
            {
                string sClPath = caller.SolveSCLPath(false);

                //Don't create the element the SCL node already exists
                if (CIDOperators.FindEquivalentInSCL(caller, sClPath, false) != null)
                    return true;

                // The parent path is the new element's path minus its last segment: "A/B/C" gives
                // "A/B". A path with no '/' makes Remove throw, which the catch below turns into
                // false.
                string parentSclPath = sClPath.Remove(sClPath.LastIndexOf('/'));
                object parentNode = CIDOperators.FindEquivalentInSCL(caller, parentSclPath, true);

                //Type based on SCL
                Type objectType = Type.GetType("t" + sClPath.Split('/').Last().Split('[').First());

                // The type name is "t" plus the last path segment with any bracketed part dropped,
                // so ".../LDevice/LN[...]" resolves to "tLN". The type needs a public
                // parameterless constructor for Activator.CreateInstance.
                object node = Activator.CreateInstance(objectType);

                char[] chSplt = new char[] { '=' };
                //Go over the configured attribs
                foreach (string param in Params)
                {
                    //Split to separate name and value
                    string[] nameVal = param.Split(chSplt, 2);

                    string strNameAttr = nameVal[0].Trim();
                    object value;
                    //1st try to get it as attrib
                    Attrib zpathRef = ZpathOperators.ZPathEvaluateGetFirst(nameVal[1], caller) as Attrib;
                    if (zpathRef != null)
                    {
                        value = zpathRef.Value;

                        // Attributes with this stereotype hold the function constraint as text. It
                        // is parsed into tFCEnum so the enum-typed property accepts it. If parsing
                        // fails, the raw value is kept.
                        if (zpathRef.Stereotype == "tFCEnum")
                        {
                            tFCEnum fcValue;
                            if (Enum.TryParse(value.ToString(), out fcValue))
                                value = fcValue;
                        }
                    }
                    //otherwise, try to solve as any other ZPATH
                    else
                        value = caller.ProcessZpathOrDictionary(nameVal[1].Trim());
                    //Para que no se guarden los valores vacios
                    if (value is string && (string)value == string.Empty)
                        value = null;
                    // A name that matches no property on the new node makes GetProperty return
                    // null. The resulting exception is caught and the method returns false.
                    objectType.GetProperty(strNameAttr).SetValue(node, value);
                }

                // The undo command is pushed only when the element was actually added, so a failed
                // add leaves nothing to undo.
                if (CIDOperators.AddSCLElement(node, parentNode))
                {
                    UndoActionsCommands.Push(new SimpleActionCommand(() =>
                        {
                            CIDOperators.DeleteSCLElement(node, parentNode);
                        }));

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                    CentralConsoleAndErrorManager.ErrorDetails.Low, "OnTrigger - AddSCLNode " + ex.Message, caller);
                return false;
            }
        }

        #endregion

        #region Deleting elements

        /// <summary>
        /// Called from OnTrigger property:
        /// 
        /// to delete an element from the CID
        /// </summary>
        /// <param name="Params">parameters</param>
        /// <returns> True if process goes well, false otherwise</returns>
        public static bool DeleteSCLNode(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            // This defaults to "false", so a node missing from the CID counts as success unless
            // Params[2] is exactly "true".
            string iWarnInfo = "false";

            //Avoiding being called by the ZIA edition
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type"))
                return true;

            IED ied = caller.GetParent<IED>();

            DataUnit conf61850Feature = DataOperators.GetReferencedElement(REF_IS61850, ied);

            if (conf61850Feature != null && (conf61850Feature as Attrib).Value.Equals("false"))
                return true;

            if (ied.RelatedSCL == null)
            {
                CentralConsoleAndErrorManager.ThrowWarning("trl:No CID assigned to the configuration");
                return true;
            }

            if (caller.TopMostParent != null)
                return true;

            try
            {
                // A null path makes the lookup use the caller's own SCL path.
                object nodeToDelete = CIDOperators.FindEquivalentInSCL(caller, null, true);

                //If the node exists
                if (nodeToDelete != null)
                {
                    string sClPath = caller.SolveSCLPath(true);
                    string parentSclPath = sClPath.Remove(sClPath.LastIndexOf('/'));
                    object parent;
                    tLN lNode;

                    lNode = nodeToDelete as tLN;
                    if (lNode != null)
                    {
                        //Check the FCDAs used in the LN and check if are used in datasets. If so, inform and ask for confirmation to delete
                        //We also want to remove them from the datasets
                        List<Item> fcdas = new List<Item>();
                        List<string> datsets = new List<string>();
                        foreach (ReferenceGroup datset in ied.GetDatasets())
                        {
                            // Single throws if a dataset has no "datsetName" attribute or more
                            // than one. The catch below then returns false before anything has
                            // been removed.
                            string datname = datset.Features.Attributes.Single(at => at.Name == "datsetName").Value.ToString();
                            foreach (Item fcda in datset.GetFCDAs())
                            {
                                // FCDAs are matched on lnClass, prefix and lnInst only. Every FCDA
                                // in every dataset of this IED with the same three values is
                                // collected, whichever logical device it names.
                                if (fcda.GetAttribValue("lnClass") == lNode.lnClass &&
                                    fcda.GetAttribValue("prefix") == lNode.prefix &&
                                    fcda.GetAttribValue("lnInst") == lNode.inst)
                                {
                                    fcdas.Add(fcda);
                                    // AddUnique lists each affected dataset only once in the
                                    // confirmation text.
                                    datsets.AddUnique<string>(datname);
                                }
                            }
                        }
                        if (datsets.Any())
                        {
                            string datsetList = string.Empty;
                            datsets.ForEach(ds => datsetList = datsetList + "   - " + ds + Constants.NewLineString);
                            // A null override cursor shows the normal pointer while the dialog is
                            // open. Cancelling returns false before any FCDA or LN has been
                            // removed.
                            using (new OverrideCursor(null))
                            {
                                if (Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("UsedFCDAs") + Constants.NewLineString + Constants.NewLineString + 
                                    UITextLookupConverter.Traduccion("DatasetsAffected") + Constants.NewLineString + 
                                    datsetList, UITextLookupConverter.Traduccion("Warning"), MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                                    return false;
                            }
                            foreach (Item fcda in fcdas)
                            {
                                //Remove the FCDA element
                                DataOperators.RemoveDataUnit(fcda);
                            }
                        }

                        //Get Parent LDevice
                        tLDevice parentLD = CIDOperators.FindEquivalentInSCL(caller, parentSclPath, true) as tLDevice;
                        // Logical nodes are taken straight out of the parent LDevice's LN list
                        // instead of going through DeleteSCLElement. If the parent lookup does not
                        // return a tLDevice, this throws and the method returns false.
                        parentLD.LN.Remove(lNode);

                        //Update ConfigRev value of LN0
                        bool oldConfigRev = parentLD.LN0.ConfigRevUpdate;
                        // The previous flag is kept so undo can put it back exactly, whether or
                        // not it was already set.
                        parentLD.LN0.ConfigRevUpdate = true;

                        // Two separate commands are pushed: one puts the LN back and one restores
                        // the ConfigRev flag. Undoing the removal needs both.
                        UndoActionsCommands.Push(new SimpleActionCommand(() =>
                        {
                            parentLD.LN.Add(lNode);
                        }));

                        UndoActionsCommands.Push(new SimpleActionCommand(() =>
                        {
                            parentLD.LN0.ConfigRevUpdate = oldConfigRev;
                        }));

                        return true;
                    }
                    else
                    {
                        // Nodes other than logical nodes are deleted through CIDOperators, and the
                        // same parent is captured so undo can re-add the node in the same place.
                        parent = CIDOperators.FindEquivalentInSCL(caller, parentSclPath, true);

                        if (CIDOperators.DeleteSCLElement(nodeToDelete, parent))
                        {
                            UndoActionsCommands.Push(new SimpleActionCommand(() =>
                            {
                                CIDOperators.AddSCLElement(nodeToDelete, parent);
                            }));
                            return true;
                        }

                        return false;
                    }
                }
                else
                {
                    // For DeleteSCLNode, Params[2] is the warning switch for a node that is not
                    // found.
                    if (Params.Length > 2)
                        iWarnInfo = Params[2];

                    if (iWarnInfo == "true")
                    {
                        CentralConsoleAndErrorManager.ThrowWarning("trl: Unabled to delete element from CID. trl:Element not found");
                        return false;
                    }
                    else
                        return true;
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                   CentralConsoleAndErrorManager.ErrorDetails.Low, "OnTrigger - DeleteSCLNode " + ex.Message, caller);
                return false;
            }
            
        }

        #endregion

        #region SCL attributes

        /// <summary>
        /// Called from OnTrigger property: updates an attribute of the CID
        /// </summary>
        /// <param name="Params">parameters</param>
        /// <remarks>
        /// Params [0]  The sclpath can be modified by appending the parameter to the path
        /// Params [1]  The element should be updated only if the condition is satisfied
        /// Params [2]  warning info
        ///             Indicates if a warning message should be displayed if the field cannot be updated in the CID. 
        ///             If the attribute is not to be generated in the CID because the field is just an infomation field (i.e a name), 
        ///             warning info should be deactivated (the info that the CID does not exist should be enough information for the end user)
        ///             If the field always needs to be updated in the CID (i.e for validation issues)
        ///             warning info should be activated instead and a corresponding message displayed
        ///                 Possible values:  'true' (default)  
        ///                                   'false-> Also used to indicate that the element should not be updated when the Params[1] condition is not satisfied
        /// </remarks>
        /// <returns> True if process goes well, false otherwise</returns>
        public static bool UpdateSCLAttrib(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            // The defaults are no condition and warnings on. result is set by EvaluateConditions
            // and is what gets returned when the condition is not met.
            string shouldBeUpdatedCondition = null;
            bool result = true;
            string showWarningInfo = "true";

            //Avoiding being called by the ZIA edition
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type"))
                return true;

            if (caller.TopMostParent != null)
                return true;

            IED ied = caller.GetParent<IED>();

            DataUnit conf61850Feature = DataOperators.GetReferencedElement(REF_IS61850, ied);

            if (conf61850Feature != null && (conf61850Feature as Attrib).Value.Equals("false"))
                return true;

            if (Params.Length > 1)
                shouldBeUpdatedCondition = Params[1];

            // The condition is checked before the CID check. An unmet condition therefore returns
            // quietly even when no CID is assigned.
            if (!string.IsNullOrEmpty(shouldBeUpdatedCondition) && !EvaluateConditions(
                shouldBeUpdatedCondition, caller, ref result, "OnTrigger - UpdateSCLAttrib - No se satisface la condición para el elemento: "))
                return result;

            if (Params.Length > 2)
                showWarningInfo = Params[2];

            if (ied.RelatedSCL == null)
            {
                if (showWarningInfo == "true")
                    CentralConsoleAndErrorManager.ThrowWarning("trl:No CID assigned to the configuration");
                return true;
            }

            try
            {
                Attrib att = caller as Attrib;
                //If the attribute does not have an sclPath do nothing
                string strSclPath = att.Sclpath;
                if (string.IsNullOrEmpty(strSclPath))
                    return true;

                // Params[0] has three forms. "{new,old}" replaces text in the solved path. Any
                // other non-empty value, either literal or resolved from a #zpath#, replaces the
                // "_#$(.)#_" placeholder. Empty or missing means the path is simply solved.
                if (Params != null && Params.Length > 0 && !string.IsNullOrEmpty(Params[0]))
                {

                    if (Params[0].StartsWith("{") && Params[0].EndsWith("}"))
                    {
                        // The braces are stripped before splitting. At least two items are needed.
                        // With fewer, the path is only passed through contained-zpath evaluation.
                        string[] ChangeThatText = Params[0].Substring(1, Params[0].Length - 2).SpecialSplitCSVParam();
                        if (ChangeThatText != null && ChangeThatText.Count() > 1)
                        {
                            string NewText = ChangeThatText[0];
                            if (NewText.StartsAndEndsWith("#"))
                                NewText = ZpathOperators.ZpathObtResultado(NewText, att);
                            var ToChangeText = ChangeThatText[1];
                            if (ChangeThatText[1].StartsAndEndsWith("#"))
                                ToChangeText = ZpathOperators.ZpathObtResultado(ChangeThatText[1], att);
                            strSclPath = att.SolveSCLPath(strSclPath, true);
                            // Replace changes every occurrence of the old text in the path, not
                            // just the first one.
                            strSclPath = strSclPath.Replace(ToChangeText, NewText);
                        }
                    }

                    //Check if a ZPATH contributes to the SCL path
                    else
                    {
                        string param = Params[0];
                        if (param.StartsAndEndsWith("#"))
                            param = ZpathOperators.ZpathObtResultado(param, att);

                        strSclPath = strSclPath.Replace("_#$(.)#_", param);
                    }

                    strSclPath = ZpathOperators.EvaluateContainedZpath(strSclPath, att, true);

                }
                else
                {
                    strSclPath = att.SolveSCLPath(true);
                }

                string[] separators = new string[] { "/" };
                string[] sPaths = strSclPath.Split(separators, StringSplitOptions.None);
                // The last segment names the attribute. For "LD/LN0/DOI/@desc", sclAttribName is
                // "desc" and the element path is "LD/LN0/DOI".
                string sclAttribName = sPaths.Last().TrimStart('@');
                string clSameElemSCLPath = strSclPath.Replace("/@" + sclAttribName, "");

                //Find equivalent element in the SCL and update
                object newNode = CIDOperators.FindEquivalentInSCL(att, clSameElemSCLPath, Convert.ToBoolean(showWarningInfo));

                if (newNode != null)
                {
                    object newValue = att.SCLConvToCID();
                    // The old value is read before the change so the undo command can restore it.
                    object oldValue = GetSCLAttribValue(newNode, sclAttribName);
                    ChangeSCLAttribValue(newNode, sclAttribName, newValue);

                    UndoActionsCommands.Push(new SimpleActionCommand(() =>
                    {
                        ChangeSCLAttribValue(newNode, sclAttribName, oldValue);
                    }));
                }
                else
                {
                    // A missing element fails the trigger only when warnings are on. With "false"
                    // it is treated as intentionally absent.
                    if (showWarningInfo == "true")
                    {
                        CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                        CentralConsoleAndErrorManager.ErrorDetails.None, "OnTrigger - UpdateSCLAttrib: Element not found. SclPath " + " <" + clSameElemSCLPath + ">", caller);
                        return false;
                    }
                    else
                        return true;
                }
                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                CentralConsoleAndErrorManager.ErrorDetails.Low, "OnTrigger - UpdateSCLAttrib " + ex.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Called from OnTrigger property:
        /// This function will be used to update the IED name when the corresponding config attribute is modified
        /// </summary>
        /// <param name="caller">Name attribute</param>
        /// <param name="Params">NAA</param>
        /// <param name="errorMessage">NAA</param>
        /// <param name="rxUnit">NAA</param>
        /// <returns>True if OK</returns>
        public static bool SCLUpdateIEDName(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            IED ied = caller.GetParent<IED>();

            try
            {
                // Unlike the other triggers, this one runs without the 61850 feature check, the
                // rxUnit check or the TopMostParent check. It also returns silently when there is
                // no CID.
                if (ied.RelatedSCL == null)
                    return true;

                Attrib att = caller as Attrib;
                tIED sclIEDoriginal = ied.SCLNav.SelectedObject("IED") as tIED;
                if (sclIEDoriginal != null)
                {
                    string oldIEDName = sclIEDoriginal.name;
                    string newIEDName = att.SCLConvToCID().ToString();
                    // When the name is unchanged, no references are touched and no undo entry is
                    // recorded.
                    if (oldIEDName != newIEDName)
                    {
                        CIDOperators.UpdateIEDNameReferences(oldIEDName, newIEDName, ied);

                        //Only add the command to restore the old name, since detecting all the references done before and undoing them all would be too complex
                        UndoActionsCommands.Push(new SimpleActionCommand(() =>
                        {
                            sclIEDoriginal.name = oldIEDName;
                        }));
                    }
                }
                else
                    return true;
                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                CentralConsoleAndErrorManager.ErrorDetails.Low, "OnTrigger - SCLUpdateIEDName " + ex.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Changes a property value of the object received using reflection
        /// </summary>
        /// <param name="node">Object to modify</param>
        /// <param name="sclAttribName">Property name</param>
        /// <param name="newValue">New value to set</param>
        private static void ChangeSCLAttribValue(object node, string sclAttribName, object newValue)
        {
            // SingleOrDefault throws if the type exposes two public properties with this name. A
            // name with no matching property leaves the node unchanged.
            PropertyInfo prop = node.GetType().GetProperties().SingleOrDefault(pr => pr.Name == sclAttribName);
            if (prop != null)
            {
                // The value is converted to the property's type by type name. Convert maps null to
                // false or 0 for these types. Enums and all other types receive the value as
                // given.
                switch (prop.PropertyType.Name.ToLower())
                {
                    case "boolean":
                        prop.SetValue(node, Convert.ToBoolean(newValue));
                        break;
                    case "uint16":
                        prop.SetValue(node, Convert.ToUInt16(newValue));
                        break;
                    case "uint32":
                        prop.SetValue(node, Convert.ToUInt32(newValue));
                        break;
                    case "decimal":
                        prop.SetValue(node, Convert.ToDecimal(newValue));
                        break;
                    case "string":
                    default:
                        prop.SetValue(node, newValue);
                        break;                        
                }
            }
        }

        /// <summary>
        /// Gets a property value of the object received using reflection
        /// </summary>
        /// <param name="node">Object to read</param>
        /// <param name="sclAttribName">Property name</param>
        public static object GetSCLAttribValue(object node, string sclAttribName)
        {
            PropertyInfo prop = node.GetType().GetProperties().SingleOrDefault(pr => pr.Name == sclAttribName);
            if (prop != null)
            {
                // Every case returns the raw property value. No conversion is done on read, so
                // undo later passes that value back through ChangeSCLAttribValue.
                switch (prop.PropertyType.Name.ToLower())
                {
                    case "boolean":
                    case "uint16":
                    case "uint32":
                    case "decimal":
                    case "string":
                    default:
                        return prop.GetValue(node);
                }
            }
            return null;
        }

        #endregion

        #region DAIs

        /// <summary>
        /// Called from OnTrigger property: updates the DAI value in the CID
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="Params">parameters to evaluate to update the dai Value</param>
        /// <remarks>
        /// Params [0]  The element should be updated only if the condition is satisfied
        /// Params [1]  warning info
        ///             Indicates if a warning message should be displayed if the field cannot be updated in the CID. 
        ///             If the attribute is not to be generated in the CID because the field is just an infomation field (i.e a name), 
        ///             warning info should be deactivated (the info that the CID does not exist should be enough information for the end user)
        ///             If the field always needs to be updated in the CID (i.e for validation issues)
        ///             warning info should be activated instead and a corresponding message displayed
        ///                 Possible values:  'true' (default)  
        ///                                   'false-> Also used to indicate that the element should not be updated when the Params[0] condition is not satisfied
        /// Params [2]  index of the value to update
        /// </remarks>
        /// <returns> True if process goes well, false otherwise</returns>
        public static bool UpdateSCLDAIValue(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {

            // Params may be rewritten here, so every index below refers to the resolved array.
            ResolveParametersDependency(ref Params, caller, rxUnit);

            string shouldBeUpdatedCondition = null;
            bool result = true;
            string showWarningInfo = "true";

            //Avoid being called if the rxUnit doesn't have a parent yet 
            if (rxUnit.Parent == null)
                return true;

            //Avoiding being called by the ZIA edition
            if (caller.TopMostParent != null)
                return true;

            IED ied = caller.GetParent<IED>();

            DataUnit conf61850Feature = DataOperators.GetReferencedElement(REF_IS61850, ied);

            if (conf61850Feature != null && (conf61850Feature as Attrib).Value.Equals("false"))
                return true;

            if (Params.Length > 0)
                shouldBeUpdatedCondition = Params[0];

            if (!string.IsNullOrEmpty(shouldBeUpdatedCondition) && !EvaluateConditions(
                shouldBeUpdatedCondition, caller, ref result, "OnTrigger - UpdateSCLDAIValue - No se satisface la condición para el elemento: "))
                return result;

            //Avoiding being called by the ZIA edition
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type"))
                return true;

            if (Params.Length > 1)
                showWarningInfo = Params[1];

            if (ied.RelatedSCL == null)
            {
                if (showWarningInfo == "true")
                    CentralConsoleAndErrorManager.ThrowWarning("trl:No CID assigned to the configuration");
                return true;
            }

            try
            {
                //Find its SCL node
                Attrib att = caller as Attrib;

                string strSclPath = att.SolveSCLPath(true);

                //Look for it dynamically from the daname instead of static as the 61850 config stores the original Name
                Item item = att.GetParent<Item>();

                if (item != null && !string.IsNullOrEmpty(item.IntId) && ied.IEC61850Config != null)
                {
                    // Only the first IED in the CID is searched.
                    var specDOIsDict = ied.RelatedSCL.IED[0].GetDOIDictionary();
                    //Update associated DAI nodes for the configdoi
                    var DOIsToProcess = ied.IEC61850Config.UserDOIs.DOI.Where(doi => doi.DAI.Any(dai => dai.References.Contains(item.IntId)));
                    foreach (DOI anndoi in DOIsToProcess)
                    {
                        // The dictionary indexer throws if a configured DOI has no entry. The
                        // catch then returns false, possibly after some DOIs were already updated,
                        // and those changes keep their undo entries.
                        foreach (tDOI sclDOI in specDOIsDict[anndoi.IntId])
                        {
                            UpdateDAIValue(att, sclDOI);
                        }
                    }
                    // This branch reports success even when no DOI references the item, and it
                    // does not use strSclPath.
                    return true;
                }
                else
                {
                    if (string.IsNullOrEmpty(strSclPath))
                        return true;

                    DAIHandler daiHandler = new DAIHandler(att, strSclPath, Convert.ToBoolean(showWarningInfo));
                    int iIndex = 0;

                    // An invalid handler falls through to the warning block after the else.
                    if (daiHandler.Valid)
                    {
                        if (Params.Count() > 2)
                            iIndex = Convert.ToInt16(Params[2]);

                        object newValue = att.SCLConvToCID();
                        if (newValue != null)
                        {
                            var oldValue = daiHandler.GetValue(iIndex);
                            // Undo and the ParamRev update happen only when SetValue reports that
                            // the value was written.
                            if (daiHandler.SetValue(newValue.ToString(), iIndex))
                            {
                                //Only update the ParamRev if the value is updated, which means that the value has also been changed
                                UndoActionsCommands.Push(new SimpleActionCommand(() =>
                                {
                                    daiHandler.DAI.SetValue(oldValue, iIndex);
                                }));
                                UpdateParamRevIfRequired(caller, strSclPath);
                            }
                        }
                        return true;
                    }
                }
                // This is reached only when the DAI handler is not valid.
                if (showWarningInfo == "true")
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("OnTrigger - UpdateSCLDAIValue " + strSclPath);
                    return false;
                }
                else
                    return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                CentralConsoleAndErrorManager.ErrorDetails.Low, "OnTrigger - UpdateSCLDAIValue " + ex.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// Updates the target DOI passed
        /// </summary>
        /// <param name="attrib">Source attribute</param>
        /// <param name="targetDOI">DOI to find and update</param>
        /// <param name="undoable">True to save commands for undoing</param>
        public static void UpdateDAIValue(Attrib attrib, tDOI targetDOI, bool undoable = true)
        {
            //Look for the DAI children
            string daiDesc = GetDAIEquivalent(attrib.Name);
            if (!string.IsNullOrEmpty(daiDesc))
            {
                string oldValue;
                //We take the first DAI found, but there may be more than 1 with the same name only with different FC and we don't know which is the correct one
                //For instance for the catalog references updated to DOUle config we should take the only one that is entered ('DO_MX_q' name could be with FC ST or FC DC)
                tDAI targetDAI = daiDesc.Split(';').Select(name => targetDOI.GetDAI(name)).FirstOrDefault(dai => dai != null);
                if (targetDAI != null)
                {
                    //Get the value and update it (in case of enum)
                    oldValue = targetDAI.GetValue();
                    // Enum attributes write their enum text value rather than Value.
                    string value = attrib.bType == "EnumType" ? attrib.GetEnumValue : attrib.Value.ToString();

                    // With undoable false the value is still written, but no undo command is
                    // recorded.
                    if (targetDAI.SetValue(value) && undoable)
                    {
                        UndoActionsCommands.Push(new SimpleActionCommand(() =>
                        {
                            targetDAI.SetValue(oldValue);
                        }));
                    }
                }
            }
        }


        /// <summary>
        /// 
        /// Called from OnTrigger property:
        /// 
        /// This function is to be used from DOI level items to empty all its DAIs
        /// 
        /// </summary>
        /// <param name="caller"></param>
        /// <returns> True if process goes well, false otherwise</returns>

        public static bool ClearDAIs(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            //Avoiding being called by the ZIA edition
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type"))
                return true;

            IED ied = caller.GetParent<IED>();

            DataUnit conf61850Feature = DataOperators.GetReferencedElement(REF_IS61850, ied);

            if (conf61850Feature != null && ((conf61850Feature as Attrib).Value.Equals("false")))
                return true;

            if (ied.RelatedSCL == null)
            {
                CentralConsoleAndErrorManager.ThrowWarning("trl:No CID assigned to the configuration");
                return true;
            }

            try
            {
                tDOI doi = CIDOperators.FindEquivalentInSCL(caller, null, true) as tDOI;
                if (doi != null)
                {
                    //Save the values for undoind
                    Dictionary<tDAI, string> daiValDict = doi.DAI.ToDictionary(dai => dai, dai => dai.GetValue());

                    // DAIs are set to an empty string rather than removed, so the DAI nodes stay
                    // in the DOI.
                    doi.DAI.ForEach(dai => dai.SetValue(string.Empty));

                    UndoActionsCommands.Push(new SimpleActionCommand(() =>
                    {
                        daiValDict.ForEach(d => d.Key.SetValue(d.Value));
                    }));
                }
                // A caller with no matching DOI still reports success.
                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                CentralConsoleAndErrorManager.ErrorDetails.Low, "OnTrigger - ClearDAIs " + ex.Message, caller);
                return false;
            }
        }

        /// <summary>
        /// To be used with a DDNameAtt. Updates the SCL Value with the value of the element
        /// </summary>
        /// <param name="caller"></param>
        /// <param name="Params"></param>
        /// <param name="errorMessage"></param>
        /// <param name="rxUnit"></param>
        /// <returns></returns>
        public static bool UpdateSCLText(DataUnit caller, string[] Params, string errorMessage, DataUnit rxUnit)
        {
            //Avoiding being called by the ZIA edition
            if (!caller.Equals(rxUnit) && !rxUnit.GetType().ToString().EndsWith("Type"))
                return true;

            IED ied = caller.GetParent<IED>();

            DataUnit conf61850Feature = DataOperators.GetReferencedElement(REF_IS61850, ied);

            if (conf61850Feature != null && ((conf61850Feature as Attrib).Value.Equals("false")))
                return true;

            if (ied.RelatedSCL == null)
            {
                CentralConsoleAndErrorManager.ThrowWarning("trl:No CID assigned to the configuration");
                return true;
            }

            if (caller.TopMostParent != null)
                return true;

            try
            {
                Attrib att = caller as Attrib;
                object sclElem = CIDOperators.FindEquivalentInSCL(att, null, true);
                if (sclElem != null)
                {
                    object value;
                    //Get the equivalent SCL node/att and update its value
                    if (att.sclconv == null)
                        value = att.Value.ToString();
                    else
                        value = att.SCLConvToCID();

                    object oldValue = GetSCLAttribValue(sclElem, "Value");
                    ChangeSCLAttribValue(sclElem, "Value", value);

                    UndoActionsCommands.Push(new SimpleActionCommand(() =>
                    {
                        ChangeSCLAttribValue(sclElem, "Value", oldValue);
                    }));

                    return true;
                }

                // An element missing from the CID fails the trigger without any warning.
                return false;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                CentralConsoleAndErrorManager.ErrorDetails.Low, "OnTrigger - UpdateSCLText " + ex.Message, caller);
                return false;
            }
        }
        #endregion
    }
}
