/*
 * Finds user settings that more than one 61850 element references and rewrites the configuration
 * so each setting keeps a single reference. AddToSettingsUsedIn61850Dicco fills a shared map from
 * setting key to referencing element paths, and the first IED it receives becomes currentIED.
 * ReassignSettingsUsedInDifferentNodes then walks that map. It moves each shared setting into a
 * free SignalRef slot of a SETGGIO node when one can be found or created, and blanks the other
 * references while warning the user. ResetVariables empties the map and currentIED, so it is
 * called between build passes.
 */
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;

using System.Windows;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Cymemex.Common.ResourceLibrary;
using Translation = Cymemex.Common.ResourceLibrary.Translation;

namespace LogicBuildSpace
{
    public static class CFPConfigAdapter
    {
        // key = podkeyName
        // valor = Lista de "Nodo61850.LNPrefixOrName.rx.DoName (rx where x es el numero entregado por el 0-n en la variable desde donde se llama - en este caso s1). 
        private static Dictionary<string, List<string>> SettingsUsedIn61850Dicco = new Dictionary<string, List<string>>();

        /// <summary>
        /// Appends Element61850 to the list for settingKey, creating the list the first time that
        /// key is seen. The method always returns true. currentIED is taken from the first call
        /// that finds it null, and later IED arguments are ignored until ResetVariables.
        /// </summary>
        public static bool AddToSettingsUsedIn61850Dicco(string settingKey, string Element61850, DataUnit IED)
        {
            if (CFPConfigAdapter.currentIED == null)
            {
                CFPConfigAdapter.currentIED = IED;
            }

            // si existe ya elemento con la clave añadir a lista sin más.

            List<string> itemList;
            if (CFPConfigAdapter.SettingsUsedIn61850Dicco.TryGetValue(settingKey, out itemList))
            {
                itemList.Add(Element61850);
            }
            else
            {
                itemList = new List<string> { Element61850 };
                SettingsUsedIn61850Dicco.Add(settingKey, itemList);
            }

            return true;
        }

        /// <summary>
        /// Each setting with two or more references is looked up under curIED, or currentIED when
        /// curIED is null. Its dataType is read and FindFirstFreeAttribInSetGGIO is asked for a
        /// free slot. Example: for key S with [A, B], if a slot is found S is written into it and
        /// both A and B are blanked; if none is found, A is dropped from the list and so kept, and
        /// only B is blanked. The map's lists are changed in place. Any exception, including a
        /// missing or repeated dataType attribute, is caught and reported.
        /// </summary>
        public static void ReassignSettingsUsedInDifferentNodes(DataUnit curIED = null)
        {
            List<string> itemList;
            string setting;
            DataUnit settingElement;
            DataUnit attribElement;
            DataUnit free61850Setting = null;
            DataUnit setGGIO_RG = null;

            bool thereKeyUSedIn61850 = false;

            try
            {
   
	
                // Indexing Keys by position is workable because the loop changes only the lists,
                // never the dictionary's set of keys.
                for (int index = 0; index < CFPConfigAdapter.SettingsUsedIn61850Dicco.Count(); index++)
                {
                    setting = CFPConfigAdapter.SettingsUsedIn61850Dicco.Keys.ElementAt(index);
                    itemList = CFPConfigAdapter.SettingsUsedIn61850Dicco[setting];

                    thereKeyUSedIn61850 = false;
                    if (itemList.Count() > 1)
                    {
                        LogicBuild.AñadeAvisoUsuario(Translation.UITextLookupConverter.Traduccion("MsgSingleUserSettingReferenceAllowedIn61850") + " " + Translation.UITextLookupConverter.Traduccion("MSgConfigWillBeModified"), "WARNING");

                        if (curIED == null)
                        {
                            settingElement = DataOperators.GetReferencedElement(setting, CFPConfigAdapter.currentIED, false, true);
                            free61850Setting = CFPConfigAdapter.FindFirstFreeAttribInSetGGIO(Convert.ToInt16(settingElement.getAllChildren.OfType<Attrib>().Where(at => at.Id=="dataType").Single().Value), out setGGIO_RG);
                        }
                        else
                        {
                            settingElement = DataOperators.GetReferencedElement(setting, curIED, false, true);
                            free61850Setting = CFPConfigAdapter.FindFirstFreeAttribInSetGGIO(Convert.ToInt16(settingElement.getAllChildren.OfType<Attrib>().Where(at => at.Id=="dataType").Single().Value), out setGGIO_RG, curIED);
                        }
                        
                        if (free61850Setting != null)
                        {
                            (free61850Setting as Attrib).Value = setting;
                            // The slot's sibling UserDesc attribute receives the setting's Desc,
                            // so the new reference carries the setting's description in its node.
                            free61850Setting.Parent.getAllChildren.OfType<Attrib>().Where(at => at.Name == "UserDesc").SingleOrDefault().Value = settingElement.getAllChildren.OfType<Attrib>().Where(at => at.Name == "Desc").SingleOrDefault().Value;
                            LogicBuild.AñadeAvisoUsuario(Translation.UITextLookupConverter.Traduccion("MsgAddedReferenceToSetting") + " '" + settingElement.getAllChildren.OfType<Attrib>().Where(at => at.Name == "Desc").SingleOrDefault().Value + "' " + Translation.UITextLookupConverter.Traduccion("InNode") + " '" + setGGIO_RG.Desc + "'", "WARNING");
                            thereKeyUSedIn61850 = true;
                        }

                        // With no slot, the first existing reference survives: it is removed from
                        // the list before the blanking loop runs.
                        if (!thereKeyUSedIn61850)
                        {
                            itemList.RemoveAt(0);
                        }

                        foreach (var attribRef in itemList)
                        {
                            if (curIED == null)
                            {
                                attribElement = DataOperators.GetReferencedElement(attribRef, CFPConfigAdapter.currentIED, false, true);
                            }
                            else
                            {
                                attribElement = DataOperators.GetReferencedElement(attribRef, curIED, false, true);
                            }

                            (attribElement as Attrib).Value = "";
                            
                            // Climbs ReferenceGroup ancestors to one whose stereotype starts with
                            // t61850LNode::. That ancestor's Desc names the logical node in the
                            // warning.
                            DataUnit ReferenceGroup = DataOperators.GetParent(attribElement, typeof(ReferenceGroup));

                            while ((ReferenceGroup.Stereotype.StartsWith("t61850LNode::") == false) || ReferenceGroup.GetType() == typeof(Cymemex.Common.ICFDataManager.Models.IED))
                            {
                                ReferenceGroup = DataOperators.GetParent(ReferenceGroup, typeof(ReferenceGroup));
                            }
                            

                            LogicBuild.AñadeAvisoUsuario(Translation.UITextLookupConverter.Traduccion("MsgDeletedReferenceToSetting") + " '" + settingElement.getAllChildren.OfType<Attrib>().Where(at => at.Name == "Desc").SingleOrDefault().Value + "' " + Translation.UITextLookupConverter.Traduccion("InElement") + " '" + attribElement.Parent.Desc + "' " + Translation.UITextLookupConverter.Traduccion("InNode") + " '" + ReferenceGroup.Desc + "'", "WARNING");

                        }

                    }
                }

			}
			catch (Exception ex)
			{
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ReassignSettingsUsedInDifferentNodes - Excepcion: " + ex.Message);
            }
        }


        /// <summary>
        /// IED used whenever a curIED argument is null. It is set by AddToSettingsUsedIn61850Dicco
        /// and cleared by ResetVariables.
        /// </summary>
        public static DataUnit currentIED;
        // dataType 0 analog, 1 integer, 3 logic.
        private static DataUnit FindFirstFreeAttribInSetGGIO(int dataType, out DataUnit setGGIO_RG, DataUnit curIED = null)
        {
            int maxInstancesValue = 0;
            setGGIO_RG = null;

            if (curIED == null)
            {
                curIED = CFPConfigAdapter.currentIED;
            }

            // NodosLogicosRefGrp Es el nombre desde LDEditor CT856. En el S1 los nombres son diferentes (aunque data set ref igual).
            DataUnit SetGGIOXX = DataOperators.GetReferencedElement("%$.Reference.61850.LD1.NodosLogicosRefGrp.SETGGIO%", curIED, false, true) ?? DataOperators.GetReferencedElement("%$.References.61850.NodosLogicosRefGrp.SETGGIO%", curIED, false, true);

            Attrib limits = DataOperators.GetReferencedElement("%$.Features.61850Limits.S1.LD1.SETGGIO.maxInstances%", curIED, false,
                        true) as Attrib;

            if (limits != null)
            {
                maxInstancesValue = limits.Value != null ? Convert.ToInt16(limits.Value) : 0;
            }

            // If the container is missing, or maxInstances is missing, null or 0, no slot can be
            // searched for or created.
            if (SetGGIOXX == null || maxInstancesValue == 0)
            {
                return null;
            }

            var setGGIORefGrps = SetGGIOXX.getAllChildren.OfType<ReferenceGroup>();

            IEnumerable<DataUnit> SetGGIOXX_ElementsofThisDataType;
            foreach (var setGGIOXXInstance in setGGIORefGrps)
            {
                SetGGIOXX_ElementsofThisDataType = GetListOfOtemsOfTypeInSetGGIO(setGGIOXXInstance, dataType);
                if (SetGGIOXX_ElementsofThisDataType != null)
                {
                    var freeAttrib = SetGGIOXX_ElementsofThisDataType.FirstOrDefault(it => (it.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Id == "SignalRef")).Value.ToString() == string.Empty);
                    if (freeAttrib != null)
                    {
                        setGGIO_RG = setGGIOXXInstance;
                        return freeAttrib.getAllChildren.OfType<Attrib>().Single(at => at.Id == "SignalRef");
                    }
                }
            }

            if (setGGIORefGrps.Count() < maxInstancesValue)    // An empty group has to be created
            {
                var newRefGrp = DataOperators.AddDataUnit(SetGGIOXX, "t61850LNode::tSETGGIO_IRV");
                SetGGIOXX_ElementsofThisDataType = GetListOfOtemsOfTypeInSetGGIO(newRefGrp, dataType);
                if (SetGGIOXX_ElementsofThisDataType != null)
                {
                    setGGIO_RG = newRefGrp;
                    return SetGGIOXX_ElementsofThisDataType.First().getAllChildren.OfType<Attrib>().Single(at => at.Id == "SignalRef");
                }
            }

            return null;
        }

        // dataType 0 analog, 1 integer, 3 logic.
        private static IEnumerable<DataUnit> GetListOfOtemsOfTypeInSetGGIO(DataUnit setGGIORefGrp, int dataType)
        {
            // fixed rg for analoue, integer and logic inputs in SETGGIO_IRV
            switch (dataType)
            {
                case 0: // analog
                    return setGGIORefGrp.getAllChildren.OfType<ReferenceGroup>().Single(rg => rg.Id == "AnalogueSettingsRefGrp").ResourceGroups[0].Groups[0].getAllChildren;
                case 1: // integer
                    return setGGIORefGrp.getAllChildren.OfType<ReferenceGroup>().Single(rg => rg.Id == "IntegerSettingsRefGrp").ResourceGroups[0].Groups[0].getAllChildren;
                case 3: // logic
                    return setGGIORefGrp.getAllChildren.OfType<ReferenceGroup>().Single(rg => rg.Id == "LogicSettingsRefGrp").ResourceGroups[0].Groups[0].getAllChildren;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Empties the shared map and currentIED so the next pass starts fresh and the next Add
        /// call adopts its IED.
        /// </summary>
        public static void ResetVariables()
        {
            SettingsUsedIn61850Dicco.Clear();
            CFPConfigAdapter.currentIED = null;
        }
    }
}
