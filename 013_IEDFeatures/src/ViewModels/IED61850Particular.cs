/*
 * Extension methods for IEC 61850 configuration view models. AddFCDAItem adds one item per FCDA to
 * the group currently selected in a StereotypedGroup, reports duplicates and records all additions
 * as one undo entry. CanAddGoose decides whether a data attribute's basic type may be bound to a
 * target attribute, picking its rule from the IED type, the SCL edition and the target's
 * stereotype.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Collections;

namespace IEDFeatures.ViewModels
{
    public static class IED61850Particular
    {

        public static void AddFCDAItem(this StereotypedGroup stereotypedGroup, IEnumerable<IFCDA> fcdas)
        {
            List<DataUnit> modifiedDataUnits = new List<DataUnit>();
            foreach (var fcda in fcdas)
            {
                // An FCDA counts as a duplicate when an existing item has the same trimmed
                // FCDAPath and the same FC text; a duplicate is reported through the central error
                // manager and is not added.
                if ((stereotypedGroup.SelectedGroup.Model as RsGroup).Items.Any(it => it.GetAttribByName("FCDAPath").Value.ToString().Trim() == fcda.FCDAPath &&
                                                                                    it.GetAttribByName("FC").Value.ToString().Trim() == fcda.FC.ToString()))
                {
                    CentralConsoleAndErrorManager.ThrowError("FCDA: " + fcda.FCDAPath + "[" + fcda.FC + "] " + UITextLookupConverter.Traduccion("MsgAlreadyExists"));
                    continue;
                }
                
                // The attribute names given here include FCDAPath and FC, the same names the
                // duplicate check reads back from existing items.
                OnTrigger.AttribInfo FC = new OnTrigger.AttribInfo("FC", fcda.FC.ToString());
                OnTrigger.AttribInfo path = new OnTrigger.AttribInfo("FCDAPath", fcda.FCDAPath);
                OnTrigger.AttribInfo LDInst = new OnTrigger.AttribInfo("ldInst", fcda.LDInst);
                OnTrigger.AttribInfo prefix = new OnTrigger.AttribInfo("prefix", fcda.Prefix);
                OnTrigger.AttribInfo lnClass = new OnTrigger.AttribInfo("lnClass", fcda.LNClass);
                OnTrigger.AttribInfo inst = new OnTrigger.AttribInfo("lnInst", fcda.Inst);
                OnTrigger.AttribInfo doName = new OnTrigger.AttribInfo("doName", fcda.DOName);
                OnTrigger.AttribInfo daName = new OnTrigger.AttribInfo("daName", fcda.DAName);
                OnTrigger.AttribInfo description = new OnTrigger.AttribInfo("Description", fcda.Description);

                OnTrigger.AttribInfo[] attribsToSet = { FC, path, LDInst, prefix, lnClass, inst, doName, daName, description };

                // The new item goes under the selected group's model and takes the stereotype of
                // the group's DummyItem.
                Item addedItem=(DataOperators.AddDataUnit(stereotypedGroup.SelectedGroup.Model, stereotypedGroup.DummyItem.Model.Stereotype, null, attribsToSet) as Item);
                modifiedDataUnits.Add(addedItem);
            }

            // All items added in one call form a single undo entry, and no entry is made when
            // every FCDA was a duplicate.
            if (modifiedDataUnits.Any())
            {
                MainViewModel.UndoRedo.InsertInUnDoRedoForAddElements(modifiedDataUnits);
            }
        }

        public static bool CanAddGoose(this AttributeVM targetAttrib, string bType)
        {
            // A null or empty bType is never accepted.
            if (!string.IsNullOrEmpty(bType))
            {
                var targetStereoType = targetAttrib.GetParent<StereotypedGroup>();
                var stereotype = targetStereoType.Stereotype;
                var ied = targetStereoType.Model.GetParent<IED>();

                // For an SCU, only stereotypes containing tGOOSEINResGrp accept anything, and only
                // BOOLEAN; every other target returns false.
                if (ied.IEDType == "SCU") //Only the IED type is checked for GOOSEs
                {                    
                    if (stereotype.Contains("tGOOSEINResGrp"))
                        return bType == "BOOLEAN";
                }
                else
                {
                    if (ied.RelatedSCL.IsVersion2()) //ED2
                    {
                        // In edition 2 the Id checks come before the stereotype checks, so
                        // publisherQuality accepts only Quality whatever its group; the stereotype
                        // checks use Contains, and the first match decides.
                        if (targetAttrib.Id == "publisherQuality")
                            return bType == "Quality";

                        if (targetAttrib.Id == "publisherTime")
                            return bType == "Timestamp";

                        if (stereotype.Contains("tGIGGIOInIndsResGrp_NPCP_Ed2_CYMEMEX"))
                            return bType == "BOOLEAN";
                        if (stereotype.Contains("tGIGGIODPInsResGrp_NPCP_Ed2_CYMEMEX"))
                            return (bType == "Dbpos");
                        if (stereotype.Contains("tGIGGIOIntInResGrp_NPCP_Ed2_CYMEMEX"))
                            return (bType == "Enum" || bType.StartsWith("INT"));
                        if (stereotype.Contains("tGIGGIOAnInsResGrp_NPCP_Ed2_CYMEMEX"))
                            return bType.StartsWith("FLOAT");
                    }
                    else
                    {
                        // In the older edition, Quality fits any target, even before the
                        // stereotype is looked at.
                        if (bType == "Quality")
                            return true;
                        if (stereotype.Contains("tGOOSEINSinglesResGrp"))
                            return bType == "BOOLEAN";
                        if (stereotype.Contains("tGOOSEINDoublesResGrp"))
                            return bType == "Dbpos";
                        // A prefix test: a bType of "INT32U" passes because it starts with "INT",
                        // and so does "Enum".
                        if (stereotype.Contains("tGOOSEINIntegersResGrp"))
                            return bType == "Enum" || bType.StartsWith("INT");
                        if (stereotype.Contains("tGOOSEINAnaloguesResGrp"))
                            return bType.StartsWith("FLOAT");
                    }
                }
            }

            // Reached for an empty bType or when no stereotype rule matched.
            return false;
        }
    }
}
