/*
 * Collects, across every logical device of the IED, the data object instances that carry
 * configuration attributes for one CF type and shows them as grid rows. Loading walks devices,
 * nodes and object instances, recursing into sub-instances. It keeps CurrentLD and CurrentLN as a
 * cursor that each new CFDOVM reads during construction. For analog command types the constructor
 * first adds an AutoRangeC switch linked to a device setting. After the rows are built, a Dummy
 * row is made from one representative child per display position.
 */
using GongSolutions.Wpf.DragDrop;
using IECConfig.Views;
using IECDynamicModel;
using Microsoft.Practices.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.ExtMethodsForComplexAttribs;
using static Cymemex.Common.ICFDataManager.Models.ExtMethodsForDataunit;
using static Cymemex.Common.ICFDataManager.Models.ExtMethodsForItems;
using static Cymemex.Common.ICFDataManager.Models.Setting;
using Cymemex.Common.ICFDataManager.ModelsCID;
using static Cymemex.Common.ICFDataManager.ModelsCID.CIDOperators;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using static Cymemex.Common.ICFDataManager.ModelsCID.ExtMthds;


namespace IECConfig.ViewModels
{
    public class CFVM : IECDataGridVM
    {
        public IECAttributeVM CRangeValue { get; set; }

        /// <summary>
        /// Filled in LoadCF before any row is created, because CFDOVM.UsedInFCDAs reads it during
        /// construction.
        /// </summary>
        public List<tFCDA> ListAllFCDAs { get; protected set; }
        public tIED Model { get; protected set; }
        public override bool CanDeleteItems => false;

        public override bool CanReorderItems => false;
        public override IList ItemsList => CFDOs;

        private List<IECItemVM> CFDOs;

        IList<Cymemex.Common.ICFDataManager.Models.Item> resourceList;

        private tDataTypeTemplates dataTypeTemplates;

        /// <summary>
        /// Cursor written by LoadCF just before the CFDOVM objects for that device and node are
        /// built; its value is meaningful only during loading.
        /// </summary>
        public tLDevice CurrentLD;

        public tAnyLN CurrentLN;


        public CFVM(tIED IED, CIDOperators.CFType type, string desc)
        {
            Model = IED;
            _desc = desc;

            // Only analog command grids get the AutoRangeC switch, and only when the referenced
            // setting exists in the settings dictionary and already holds values.
            if (type == CIDOperators.CFType.CFCommandAnalog)
            {
                string autoRangeCIntId = (string.Empty);
                Attrib autoRangeIDAttrib = DataOperators.GetReferencedElement("%$.Features.61850Limits.AutoRangeSettingId%", MainViewModel.IED, false, true) as Attrib;

                if (autoRangeIDAttrib != null)
                {
                    string autoRangeCSettingID = autoRangeIDAttrib.Value.ToString();

                    var tmpIed = MainViewModel.IED;
                    if (tmpIed.fileSetSettingsDicco != null
                        && tmpIed.fileSetSettingsDicco.ContainsKey(autoRangeCSettingID))
                    {
                        SettingInfoDM autoRangeCSetting = tmpIed.fileSetSettingsDicco[autoRangeCSettingID].setting;
                        if (autoRangeCSetting.ValuesInZplusFormat.AnyAndNotNull())
                        {
                            autoRangeCIntId = tmpIed.IEC61850Config?.PredefinedDOIs?.GetIntIDWithReference(autoRangeCSettingID);
                            if (string.IsNullOrEmpty(autoRangeCIntId))
                            {
                                // When no predefined instance references the setting, the user
                                // instance whose single DAI has exactly this one reference is
                                // used; more than one match makes SingleOrDefault throw.
                                autoRangeCIntId = tmpIed.IEC61850Config?.UserDOIs?.DOI?.SingleOrDefault(doi => doi.DAI.AnyAndNotNull() && doi.DAI.Count == 1 && doi.DAI.Any(at => at.References.AnyAndNotNull() && at.References.Count == 1 && at.References.Contains(autoRangeCSettingID)))?.IntId;
                            }
                            tDAI autoRangeCDAI = null;
                            if (!string.IsNullOrEmpty(autoRangeCIntId))
                            {
                                autoRangeCDAI = IED.GetDOIDictionary()[autoRangeCIntId].FirstOrDefault()?.GetDAI("setVal");
                            }

                            string[] Params = { Consts.AnalogResources, Consts.MeaType, null };
                            // Writes the lowercase bool text to setVal (when found), stores "1" or
                            // "0" as the setting value, then lets the range C trigger react to the
                            // new value.
                            SetValue SetterAutoRangeC = val =>
                            {
                                autoRangeCDAI?.SetValue(val.ToString().ToLower());
                                autoRangeCSetting.ValuesInZplusFormat = new List<string>() { val.ToString().ToLower() == "true" ? "1" : "0" };
                                OnTrigger.UpdateRangeCFromAutoRange(autoRangeCSetting.ValuesInZplusFormat[0], Params, MainViewModel.IED);
                            };

                            Attributes.Add(CRangeValue = new IECAttributeVM("AutoRangeC",
                                () =>
                                {
                                    // Reads the first stored value, so "1" shows as true and
                                    // anything else, including a missing list, as false.
                                    return bool.Parse((autoRangeCSetting.ValuesInZplusFormat?[0] == "1") ? "true" : "false");
                                },
                                SetterAutoRangeC));
                        }
                    }
                }
            }
            
            LoadCF(type);
        }

        internal void LoadCF(CIDOperators.CFType cfType)
        {
            CFDOs = new List<IECItemVM>();
            dataTypeTemplates = MainViewModel.IED.RelatedSCL.DataTypeTemplates;
            var listLDs = Model.GetAllLDevices().ToList();
            // The FCDAs, the resource items and the templates are refreshed on each load, before
            // the first row is built.
            ListAllFCDAs = Model.GetAllFCDAs();

            // Only resource items with a non-empty IntId are kept, since matching in AddNewCF
            // compares IntIds.
            resourceList = MainViewModel.IED.Resources.GetAllChildrenDeep().OfType<Cymemex.Common.ICFDataManager.Models.Item>().Where(it => !string.IsNullOrEmpty(it.IntId)).ToList();

            foreach (tLDevice LD in listLDs)
            {
                CurrentLD = LD;
                foreach (tAnyLN anyln in LD.GetAllLNodes().Where(ln => ln.DOI != null))
                {
                    CurrentLN = anyln;
                    tLNodeType lNodeType = dataTypeTemplates.GetLNodeType(anyln.lnType);
                    foreach (tDOI doi in anyln.DOI)
                    {
                        // Single throws unless the node type defines exactly one DO with the
                        // instance's name.
                        tDO DO = lNodeType.DO.Single(tdo => tdo.name == doi.name);
                        tDOType doType = dataTypeTemplates.GetDOType(DO.type);

                        AddNewCF(cfType, doType, doi);
                    }
                }
            }            

            OnPropertyChanged("ItemsList");

            Dummy = new Dummy(this);
            // Flattens the children of every row, sorts them by ShowOrder and keeps the first
            // child at each position; for example, if two command rows both have ShowOrder 3 for
            // ControlMode, only the first one stands for position 3.
            foreach (IECDataViewModel field in CFDOs.SelectMany(da => da.Children).OrderBy(at => at.ShowOrder).GroupBy(grp => grp.ShowOrder).Select(grp => grp.First()).ToList())
            {
                if (field is IECAttributeVM)
                {
                    // A plain attribute gets a column only if some row with the same description
                    // shows data or is editable; the copy uses a fresh tDAI with the original DA
                    // and checker.
                    if (CFDOs.SelectMany(da => da.Children).OfType<IECAttributeVM>().Any(at => at.Desc == field.Desc && (at.IsShowData || !at.IsReadOnly)))
                    {
                        Dummy.Children.Add(new IECAttributeVM(field.Desc, new tDAI(), (field as IECAttributeVM).DA, 1, (field as IECAttributeVM).valChecker));
                    }
                }
                else
                {
                    // Among complex entries with the same description that have children, the one
                    // with the most children is copied, so the Dummy covers the widest shape.
                    List<IECComplexAttribVM> ComplexAttribs = CFDOs.SelectMany(da => da.Children).OfType<IECComplexAttribVM>().Where(at => at.Desc == field.Desc && at.HasChildren).OrderByDescending(da => da.Children.Count()).ToList();
                    if (ComplexAttribs.Any())
                    {
                        Dummy.Children.Add(new IECComplexAttribVM(ComplexAttribs.First()));
                    }
                }
            }
        }

        /// <summary>
        /// Adds a row only when the type's CDC belongs to the CDC set for this CF type and the type
        /// has a CF attribute. It then recurses into sub-instances even when the parent itself has
        /// no CF attribute.
        /// </summary>
        void AddNewCF(Cymemex.Common.ICFDataManager.ModelsCID.CIDOperators.CFType cfType, tDOType tDOType, tDOI tDoi, string parentName = "")
        {
            if (CIDOperators.CDCCF[cfType].Contains(tDOType.cdc))
            {
                if (tDOType.Items.OfType<tDA>().Any(da => da.fc == tFCEnum.CF))
                {
                    Cymemex.Common.ICFDataManager.Models.Item itemToValidate = null;
                    string meaType = string.Empty;
                    if (cfType == CIDOperators.CFType.CFCommandAnalog)
                    {
                        // The measurement type comes from the first resource referenced by the
                        // predefined instance, or else by a user instance DAI, through
                        // VNRTSettings.TM; with no match meaType stays empty.
                        var doiFound = MainViewModel.IED.IEC61850Config.PredefinedDOIs.DOI.SingleOrDefault(d => d.intId == tDoi.GetIntId());
                        var doiUserDOIFound = MainViewModel.IED.IEC61850Config.UserDOIs.DOI.SingleOrDefault(d => d.IntId == tDoi.GetIntId());
                        if (doiFound != null)
                        {
                            itemToValidate = resourceList.FirstOrDefault(res => doiFound.references.Contains(res.IntId));
                        }
                        else if(doiUserDOIFound != null)
                        {
                            itemToValidate = resourceList.FirstOrDefault(res => doiUserDOIFound.DAI.AnyAndNotNull() && doiUserDOIFound.DAI.Any(dai => dai.References.AnyAndNotNull() && dai.References.Contains(res.IntId)));
                        }
                        
                        ComplexAttrib VNRTSettings = itemToValidate?.GetCompAttribByName("VNRTSettings");
                        if (VNRTSettings != null)
                        {
                            meaType = (VNRTSettings.GetAttribByName("TM").Value).ToString();
                        }
                    }
                    // The row is always built, but status-only commands are dropped from the list.
                    CFDOVM cf = new CFDOVM(this, tDoi, tDOType, cfType, meaType, parentName);
                    if (!cf.CtlModelStatusOnlyValue)
                    {
                        CFDOs.Add(cf);
                    }
                }
                // Each sub-instance with a matching SDO whose CDC is in the set is handled the
                // same way, with parentName equal to this instance's name plus a dot, for example
                // "Pos." so the sub-row path ends in "Pos.name".
                if (tDoi.SDI.AnyAndNotNull())
                {
                    foreach (tSDI sdi in tDoi.SDI)
                    {
                        tSDO sdo = tDOType.Items.OfType<tSDO>().SingleOrDefault(tdo => tdo.name == sdi.name);
                        if (sdo != null)
                        {
                            tDOType sdoType = dataTypeTemplates.GetDOType(sdo.type);
                            if (CIDOperators.CDCCF[cfType].Contains(sdoType.cdc))
                            {
                                AddNewCF(cfType, sdoType, sdi, tDoi.name + ".");
                            }
                        }
                    }
                }
            }
        }
    }
}
