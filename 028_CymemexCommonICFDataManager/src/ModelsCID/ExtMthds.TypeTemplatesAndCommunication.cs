/*
 * Extension methods over SCL data type templates and the communication section. Import copies a
 * DA's EnumType or DAType from an external template set into this one under an id prefix,
 * recursing into each typed BDA of a DAType, and rewrites the attribute's type to the prefixed id.
 * Removal works top down: deleting an LNodeType also deletes each DOType it referenced that
 * nothing else still names, which cascades to unused SDO types, DATypes and EnumTypes. The in-use
 * checks scan the current arrays, so each parent is deleted from its array before its children are
 * tested. Other helpers resolve an xpath item to the basic type of its leaf attribute, rename
 * IED-prefixed template ids, and look up connected access points, GSE and SMV entries and control
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.TracerScreen;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    /// <summary>
    /// Common extension methods for SCD UseCases
    /// </summary>
    public static partial class ExtMthds
    {

        #region dataTypeTemplates extension methods



        #region Import Methods
        #region ImportDAType
        /// <summary>
        /// Returns true when the DA has no type, or once its type exists locally under the prefixed
        /// id. Returns false after reporting an error if any step throws, for example when
        /// SingleOrDefault meets two entries with the same id.
        /// </summary>
        private static bool ImportDAType(this tDataTypeTemplates dataTypeTemplates, tDataTypeTemplates externalDataTypeTemplates, tAbstractDataAttribute tAbsDA, string newTypeIdModifier = "")
        {
            try
            {
                // A DA with an empty type is a basic type with no template entry, so nothing is
                // imported and the type is left untouched.
                if (string.IsNullOrEmpty(tAbsDA.type)) return true;

                // test for DA Enum type first (DA can be of type Enum in IED and many different IEDs have can have the Enum with different id)
                if (tAbsDA.bType == "Enum")
                {
                    // DA type EnumType
                    var tEnum = dataTypeTemplates.EnumType.SingleOrDefault(dty => dty.id == newTypeIdModifier + tAbsDA.type);
                    // The lookup uses the prefixed id, so a type imported earlier under the same
                    // prefix is reused instead of added twice. With prefix "X_" and type "T1", the
                    // local id searched is "X_T1".
                    if (tEnum == null)
                    {
                        // Importing EnumType
                        tEnum = externalDataTypeTemplates.EnumType.SingleOrDefault(en => en.id == tAbsDA.type).CloneObject(false);
                        tEnum.id = newTypeIdModifier + tAbsDA.type;
                        // The array returned by AddToArray replaces EnumType, so later calls with
                        // the same prefix find this entry.
                        dataTypeTemplates.EnumType = dataTypeTemplates.EnumType.AddToArray(tEnum);
                    }
                }
                else
                {
                    // DA type DAType
                    var tDAType = dataTypeTemplates.DAType.SingleOrDefault(dty => dty.id == newTypeIdModifier + tAbsDA.type);
                    // A new DAType is added before its BDAs are walked. A BDA that refers back to
                    // the same DAType then finds it locally and does not recurse again.
                    if (tDAType == null)
                    {
                        // Importing DAType
                        tDAType = externalDataTypeTemplates.DAType.SingleOrDefault(dot => dot.id == tAbsDA.type).CloneObject(false);
                        tDAType.id = newTypeIdModifier + tAbsDA.type;
                        dataTypeTemplates.DAType = dataTypeTemplates.DAType.AddToArray(tDAType);
                        // Each typed BDA of the added DAType is imported under the same prefix.
                        // The recursive call also rewrites that BDA's type to the prefixed id.
                        foreach (var tBDA in tDAType.BDA)
                        {
                            // A BDA with no type is basic and is skipped here; the recursive call
                            // would return true for it anyway.
                            if (string.IsNullOrEmpty(tBDA.type)) continue;
                            dataTypeTemplates.ImportDAType(externalDataTypeTemplates, tBDA, newTypeIdModifier);
                        }
                    }
                }
                // Update DA type with the id modifier
                tAbsDA.type = newTypeIdModifier + tAbsDA.type;

                // At this point the type is present locally and tAbsDA.type already carries the
                // prefix. Calling again with the same prefix would look for the prefix twice.
                return true;
            }
            catch (Exception ex)
            {
                // The type in the message is still unprefixed, because the rewrite happens only
                // after success.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem importing DAType: " + tAbsDA.type);
                return false;
            }
        }

        #endregion ImportDAType
        #endregion Import Methods

        #region Remove Methods
        #region RemoveLNodeType

        /// <summary>
        /// OJO: CUIDADO CON ESTA FUNCIÓN!!!.
        /// NO LLAMARIA A ESA FUNCIÓN DESDE UN USE CASE Y BASARME EN LA SIGUIENTE PREMISA "Esta LNodeType no está en uso".
        /// USAR SOLO PARA RESETAR COMPLETAMENTE UN IED, POR MODIFICAR SU ID O ALGO POR EL ESTILO
        /// </summary>
        /// <param name="dataTypeTemplates"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public static bool RemoveLNodeType(this tDataTypeTemplates dataTypeTemplates, string id)
        {
            try
            {
                // If two LNodeTypes share the id, SingleOrDefault throws and the method reports
                // and returns false. An unknown id is not an error and returns true.
                var lnType = dataTypeTemplates.LNodeType.SingleOrDefault(ln => ln.id == id);
                if (lnType != null)
                {
                    // The LNodeType is removed first so that IsDOTypeInUse no longer counts its
                    // own DO references. Otherwise every DOType it used would look in use and none
                    // would be removed.
                    dataTypeTemplates.LNodeType = dataTypeTemplates.LNodeType.DeleteFromArray(lnType);
                    foreach (var d in lnType.DO)
                    {
                        // A DOType still used by another LNodeType, or named as an SDO type, is
                        // kept. If two LNodeTypes both use DOType "D1", removing one leaves "D1"
                        // in place.
                        if (!dataTypeTemplates.IsDOTypeInUse(d.type))
                        {
                            dataTypeTemplates.RemoveDOType(d.type);
                        }

                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing LNodeType: " + id);
                return false;
            }
        }

        #endregion RemoveLNodeType

        #region RemoveDOType
        /// <summary>
        /// Mirrors RemoveLNodeType one level down: it deletes the DOType with this id, then removes
        /// each referenced type that is no longer used. An unknown id returns true with no change.
        /// </summary>
        private static bool RemoveDOType(this tDataTypeTemplates dataTypeTemplates, string id)
        {
            try
            {
                var doType = dataTypeTemplates.DOType.SingleOrDefault(dt => dt.id == id);
                if (doType != null)
                {
                    // The DOType is deleted before its items are checked, so its own DA and SDO
                    // references do not keep their types alive.
                    dataTypeTemplates.DOType = dataTypeTemplates.DOType.DeleteFromArray(doType);
                    foreach (var Item in doType.Items)
                    {
                        var da = Item as tDA;
                        // Items mixes DA and SDO entries. A DA with an empty type is basic and has
                        // no template to remove.
                        if (da != null && !string.IsNullOrEmpty(da.type))
                        {
                            if (!dataTypeTemplates.IsDATypeInUse(da.type))
                            {
                                // bType is passed along so RemoveDAType knows whether the type
                                // names an EnumType or a DAType.
                                dataTypeTemplates.RemoveDAType(da.type, da.bType);
                            }
                        }
                        else
                        {
                            var sdo = Item as tSDO;
                            if (sdo != null)
                            {
                                if (!dataTypeTemplates.IsDOTypeInUse(sdo.type))
                                {
                                    // Nested SDO types recurse through RemoveDOType, so a chain of
                                    // unused DOTypes is removed depth first.
                                    dataTypeTemplates.RemoveDOType(sdo.type);
                                }
                            }
                        }

                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing DOType: " + id);
                return false;
            }
        }


        #endregion RemoveDOType

        #region RemoveDAType

        /// <summary>
        /// Picks the EnumType or DAType array by bType, since both kinds are named through the same
        /// type field. Unused nested BDA types of a removed DAType are then removed recursively.
        /// </summary>
        private static bool RemoveDAType(this tDataTypeTemplates dataTypeTemplates, string type, string bType)
        {
            try
            {
                if (bType == "Enum")
                {
                    var enType = dataTypeTemplates.GetEnumtype(type);
                    if (enType != null)
                    {
                        dataTypeTemplates.EnumType = dataTypeTemplates.EnumType.DeleteFromArray(enType);
                    }
                }
                else
                {
                    var dat = dataTypeTemplates.GetDAType(type);
                    if (dat != null)
                    {
                        dataTypeTemplates.DAType = dataTypeTemplates.DAType.DeleteFromArray(dat);
                        // Typed BDAs are checked only after the DAType itself is deleted, so its
                        // own references do not count as use.
                        foreach (var tBDA in dat.BDA.Where(bda => !string.IsNullOrEmpty(bda.type)))
                        {
                            if (!dataTypeTemplates.IsDATypeInUse(tBDA.type))
                            {
                                dataTypeTemplates.RemoveDAType(tBDA.type, tBDA.bType);
                            }
                        }
                    }
                }


                return true;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Problem removing DAType: " + type);
                return false;
            }
        }

        #endregion RemoveDAType

        #region isInUse
        /// <summary>
        /// Is this id in use as tDO.type or tSDO.type in Template LNodeTypes or DOTypes
        /// </summary>
        /// <param name="dataTypeTemplates"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private static bool IsDOTypeInUse(this tDataTypeTemplates dataTypeTemplates, string type)
        {
            // A type counts as in use if any DO of any LNodeType or any SDO of any DOType names
            // it. The scan covers the whole current template set, so callers must delete the
            // parent entry before asking.
            if (!dataTypeTemplates.LNodeType.SelectMany(lnType => lnType.DO).Any(tDO => tDO.type == type))
            {
                if (!dataTypeTemplates.DOType.SelectMany(doType => doType.Items.OfType<tSDO>()).Any(sdo => sdo.type == type))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Is this id in use as tDA.type or tBDA.type in Template  DOTypes or DATypes
        /// </summary>
        /// <param name="dataTypeTemplates"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private static bool IsDATypeInUse(this tDataTypeTemplates dataTypeTemplates, string type)
        {
            // Checks the DA entries of every DOType and the BDA entries of every DAType. EnumType
            // ids are caught too, because enum-typed attributes store the enum id in the same type
            // field.
            if (!dataTypeTemplates.DOType.SelectMany(doType => doType.Items.OfType<tDA>()).Any(da => da.type == type))
            {
                if (!dataTypeTemplates.DAType.SelectMany(daType => daType.BDA).Any(bda => bda.type == type))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion  isInUse

        #endregion Remove Methods

        #region Helpers
        #region UpdateIed Helpers



        /// <summary>
        /// Walks the templates to find the bType of an xpath item's final attribute. The LN maps to
        /// an LNodeType id through the IED's dictionary and the DOI to a DOType. Each SDI then
        /// moves through SDOs until a name matches a DA, and later names follow BDAs of DATypes.
        /// Returns null when the LN cannot be resolved, and an empty string when a name below the
        /// DOI is not found. A DOI name missing from the LNodeType makes Single throw to the
        /// caller.
        /// </summary>
        public static string DataTypeFromXPath(this xpath_items items, Models.IED iedRef, tDataTypeTemplates dataTypeTemplates)
        {

            string lnType=string.Empty;
            bool resultsAllInDataLibrary = false;
            if(string.IsNullOrEmpty(items.prefix))
            {
                // Without a prefix, the dictionary key is the lnClass alone.
                resultsAllInDataLibrary = iedRef.LnClassLnTypeDicco.TryGetValue( items.lnClass, out lnType);

            }else
            {
                // The word prefix, equals signs and single quotes are stripped from the prefix
                // text, so prefix='P1' yields P1. The key is then P1 joined to the lnClass; for
                // example, with lnClass XCBR it is P1XCBR.
                string lnType_prefix_string = items.prefix.Replace("prefix", "").Replace("=", "").Replace("'","").Trim();
                resultsAllInDataLibrary = iedRef.LnClassLnTypeDicco.TryGetValue(lnType_prefix_string.Trim() + items.lnClass.Trim(), out lnType);
            }

            // Null, after a trace line, means the IED has no LNodeType id for this key. Callers
            // must tell this apart from the empty string returned for a missing element further
            // down.
            if(!resultsAllInDataLibrary)
            {
                TracerScreen.TracerScreen.WriteLine("DummyFunction() falla,xpath_items={0} WWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWW", items.ToString() );
                return null;
            }

            tLNodeType lnodetype;
            try
            {
                 // Single throws on no match or on duplicate ids; both cases are caught and become
                 // a null result.
                 lnodetype = dataTypeTemplates.LNodeType.Single(lnodetype_ele => lnodetype_ele.id == lnType);
            }
            catch (Exception ex)
            {
                TracerScreen.TracerScreen.WriteLine("Excepción (1)!!!:{0} en DummyFunction() WWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWWW", ex.Message);

                return null;
            }

            // Names run from the DOI through each SDI to the DAI. This order fixes the walk: index
            // 0 is always a DO of the LNodeType.
            var names = new List<string>();
            names.Add(items.DOI);
            names.AddRange(items.SDIs);
            names.Add(items.DAI);

            // findSDO stays true while names resolve to SDOs. Once a name matches a DA it turns
            // false, and every later name is looked up as a BDA of the current attribute's DAType.
            bool findSDO = true;
            tDOType dotype = null;
            tAbstractDataAttribute abdataAtt = null;
            for (int ind_name = 0; ind_name < names.Count; ++ind_name)
            {

                if (ind_name == 0)
                {
                    tDO tdo = lnodetype.DO.Single(d => d.name == names[ind_name]);

                    // dotype holds the DOType reached so far and is replaced at each SDO step.
                    dotype = dataTypeTemplates.DOType.Single(dotype_ele => dotype_ele.id == tdo.type);
                }
                else
                {
                    if (findSDO)
                    {
                        try
                        {
                        //DOI,SDI of the item dont allow overloading: cannot have two dois(SDI) with the same name,it is an error in the SCL format.
                            var tsdo = dotype.Items.OfType<tSDO>().SingleOrDefault(sdo => sdo.name == names[ind_name]);

                            if (tsdo != null)
                            {
                                // With names DOI, S1, DAI where S1 is an SDO, dotype moves to S1's
                                // DOType, and DAI is then matched as a DA of it.
                                dotype = dataTypeTemplates.DOType.Single(doType => doType.id == tsdo.type);
                            }
                            else
                            {
                                //when no SDO is found with that name then we are finding a DA.
                                abdataAtt = dotype.Items.OfType<tDA>().Single(da => da.name == names[ind_name]);
                                findSDO = false;
                            }
                        }
                        catch
                        {
                            // Any failure in the SDO or DA lookup, including a name that is
                            // neither, is added to the report with the current DOType's cdc and
                            // desc. The walk then ends with an empty string.
                            CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.AddToReport, "Element" + names[ind_name] + " not found in DOI :" + dotype.cdc + "," + dotype.desc, null);
                            return string.Empty;
                        }

                    }
                    else
                    {
                        var daid = abdataAtt.type;

                        // The BDA lookups sit outside the try, so a missing DAType or BDA name
                        // throws to the caller rather than being reported.
                        abdataAtt = dataTypeTemplates.DAType.Single(daty => daty.id == daid).BDA.Single(bda => bda.name == names[ind_name]);


                    }

                }
            }

            //It is a basic type

            return  abdataAtt.bType ;
        }
        #endregion UpdateIed Helpers


        #region ReportMethods

        /// <summary>
        /// Removes the namespace attruibutes from the data different to the IEC61870-7-4
        /// Why do we need to remove it? because the Xml Serializer gives naespace problems, two same namespace are being declared,
        /// the one declared in the underliying object inhertited from the class called by the SetConstructor and the one declared in the FATHER.
        /// CUIDADO: This is a function for cleaning your code, so that later, the Xml Serializer works correctly, new changes to the object wont be needed during the
        /// serialization, we are overwritting the object at FATHER level, because there we have consistent data, for sure correct as in the namespace iec61870-7-4
        /// we have already defined it with the xml chars such as  "DIR SBO" turned to "DIR_SBO" etc...
        /// </summary>
        /// <param name="sourceType"></param>
        public static void RemoveContentFromOtherNamespaces(this tIDNaming sourceType)
        {
            // Extra attributes on the type itself are always cleared. A DOType item loses its
            // extra attributes only when at least one of them has a non-empty prefix; items whose
            // extra attributes all lack a prefix keep them.
            sourceType.AnyAttr = null;//remove as well if there is something else not belonging to that class
            if (sourceType is tDOType && ((tDOType) sourceType).Items != null)
            {
                tUnNaming[] itemsArray = ((tDOType) sourceType).Items;
                for(int i=0;i<itemsArray.Length;++i)
                {
                    var unNaming = itemsArray[i];
                    if (unNaming.AnyAttr != null)
                    {
                        // The item is found again by reference, and its whole AnyAttr is set to
                        // null, so the first prefixed attribute clears every extra attribute on
                        // that item.
                        foreach (var att in unNaming.AnyAttr.Where(att => !string.IsNullOrEmpty(att.Prefix)))
                        {
                            ((tDOType) sourceType).Items.Single(it => it == unNaming).AnyAttr = null;
                        }
                    }
                }
                    ;
            }



        }

        /// <summary>
        /// Removes the LNodeTypes used by the tIED, and the data types they use, from the data type templates
        /// </summary>
        /// <param name="dataTypeTemplates"></param>
        /// <param name="tIed"></param>
        public static void RemoveDataTypeTemplatesFromtIED(this tDataTypeTemplates dataTypeTemplates, tIED tIed)
        {

            // Each LN's lnType is passed to RemoveLNodeType, which returns true for ids already
            // removed, so LNs sharing an LNodeType cause no error.
            foreach (var c in tIed.GetAllLDevices().SelectMany(ld => ld.GetAllLNodes()))
            {
                dataTypeTemplates.RemoveLNodeType(c.lnType);
            }
        }

        #endregion ReportMethods

        /// <summary>
        /// Renames template ids that start with the old IED name plus an underscore, along with the
        /// type references held inside the renamed entries and the lnType of the IED's LNs. For
        /// oldValue IED1 and newValue IED2, IED1_LLN0 becomes IED2_LLN0. Replace changes every
        /// occurrence of the text in a string, not only the leading one. DOType, DAType and
        /// EnumType ids are renamed only when at least one LNodeType carried the old prefix.
        /// </summary>
        public static void UpdateIedNameFromDataTypeTemplates(this tDataTypeTemplates dataTypeTemplates, tIED tIed, string oldValue,string newValue, Models.IED currentIED)
        {


            // The underscore is part of the match, so IED1 does not also match ids that begin with
            // IED10.
            var OldValue = oldValue + "_";
            var NewValue = newValue + "_";

            foreach (var c in tIed.GetAllLDevices().SelectMany(ld => ld.GetAllLNodes()))
            {
                if (c.lnType.StartsWith(OldValue))
                {
                    c.lnType = c.lnType.Replace(OldValue, NewValue);
                }
            }

            // The Where queries are lazy and are run again by each foreach. An id changes only
            // after its entry has been yielded, so each matching entry is visited once.
            var lnodetypeT = dataTypeTemplates.LNodeType.Where(at => at.id.StartsWith(OldValue));
            if (lnodetypeT.Any())
            {
                foreach (var lnodetype in lnodetypeT)
                {
                    lnodetype.id = lnodetype.id.Replace(OldValue, NewValue);
                    // Every DO type is passed through Replace; types that do not contain the old
                    // prefix text come back unchanged.
                    lnodetype.DO.ForEach(at =>
                    {
                        if (at.type != null)
                            at.type = at.type.Replace(OldValue, NewValue);
                    });
                }
                

                //we look for the entries in DOType in case something starts with that PREFIX
                var dot = dataTypeTemplates.DOType.Where(at => at.id.StartsWith(OldValue));
                if (dot.Any())
                {
                    foreach (var dotp in dot)
                    {
                        dotp.id = dotp.id.Replace(OldValue, NewValue);
                        //we just found DOT in DOType, let's look for SDO and DA if they have types in columns with the OldValue
                        dotp.Items.OfType<tSDO>().ForEach(at =>
                        {
                            if (at.type != null)
                                at.type = at.type.Replace(OldValue, NewValue);
                        });
                        // DA types can name DATypes or EnumTypes, and both are renamed below, so
                        // both kinds of reference stay matched.
                        dotp.Items.OfType<tDA>().ForEach(at =>
                        {
                            if (at.type != null)
                                at.type = at.type.Replace(OldValue, NewValue);
                        });

                    }
                }
                //we look for the entries in DAType in case something starts with that PREFEX
                var datype = dataTypeTemplates.DAType.Where(at => at.id.StartsWith(OldValue));
                if (datype.Any())
                {
                    foreach (var daty in datype)
                    {
                        daty.id = daty.id.Replace(OldValue, NewValue);
                        // BDA types are rewritten in the same way, keeping nested struct and enum
                        // references in step with the renamed ids.
                        daty.BDA.ForEach(at =>
                        {
                            if (at.type != null)
                                at.type = at.type.Replace(OldValue, NewValue);
                        });
                    }
                }
                var entype = dataTypeTemplates.EnumType.Where(at => at.id.StartsWith(OldValue));
                if (entype.Any())
                {
                    foreach (var entyp in entype)
                    {
                        // EnumTypes hold no nested type references, so only the id is renamed.
                        entyp.id = entyp.id.Replace(OldValue, NewValue);
                    }
                }
            }
            



        }



        #endregion Helpers

        #endregion dataTypeTemplates extension methods


        #region Communication Extension Methods

        /// <summary>
        /// Finds the one access point of the IED that holds a GSE or SMV entry for this LD instance
        /// and control block name. A null or empty apName matches any access point. Subnetworks
        /// without ConnectedAP are skipped, and SingleOrDefault throws if more than one access
        /// point matches.
        /// </summary>
        public static tConnectedAP GetConnectedAP(this SCL scl, string iedName, string LDInst, string CBName,
                                                  string apName = null)
        {
            return scl.Communication.SubNetwork.Where(sub => sub.ConnectedAP != null).
                SelectMany(sub => sub.ConnectedAP).
                SingleOrDefault(ap =>
                {
                    if (ap.iedName == iedName)
                    {
                        if (ap.apName == apName || string.IsNullOrEmpty(apName))
                        {
                            return (ap.GSE != null && ap.GSE.Any(gse => gse.ldInst == LDInst && gse.cbName == CBName)) ||
                                   (ap.SMV != null && ap.SMV.Any(smv => smv.ldInst == LDInst && smv.cbName == CBName));
                        }
                    }
                    return false;
                }
                    );
        }

        /// <summary>
        /// Same search as GetConnectedAP but limited to SMV entries; an access point with no SMV
        /// list never matches.
        /// </summary>
        public static tConnectedAP GetConnectedAPfromSMV(this SCL scl, string iedName, string LDInst, string SMVName,
                                                  string apName = null)
        {
            return scl.Communication.SubNetwork.Where(sub => sub.ConnectedAP != null).
                SelectMany(sub => sub.ConnectedAP).
                SingleOrDefault(ap =>
                {
                    if (ap.iedName == iedName)
                    {
                        if (ap.apName == apName || string.IsNullOrEmpty(apName))
                        {
                            if (ap.SMV != null)
                                return ap.SMV.Any(sm => sm.ldInst == LDInst && sm.cbName == SMVName);
                        }
                    }
                    return false;
                }
                    );
        }

        public static IEnumerable<tConnectedAP> GetConnectedAP(this SCL scl, string iedName)
        {
            // Subnetworks are first narrowed by GetSubnetworks to those that hold the IED, and the
            // resulting access points are ordered by apName.
            return scl.GetSubnetworks(iedName).SelectMany(s => s.ConnectedAP).Where(ap => ap.iedName == iedName).OrderBy(o => o.apName);
        }

        public static tConnectedAP GetConnectedAP(this SCL scl, string iedName, string apName)
        {
            // With a null or empty apName every access point of the IED matches. The call then
            // returns null only when the IED has none, and throws when it has more than one.
            return scl.GetConnectedAP(iedName).SingleOrDefault(ap => ap.apName == apName || string.IsNullOrEmpty(apName));
        }

        public static IEnumerable<tSubNetwork> GetSubnetworks(this SCL scl, string iedName)
        {
            // Subnetworks with no ConnectedAP list are excluded before the IED name is checked.
            return scl.Communication.SubNetwork.Where(sb => sb.ConnectedAP != null && sb.ConnectedAP.AnyAndNotNull(ap => ap.iedName == iedName));
        }

        public static IEnumerable<tSubNetwork> GetAllSubnetworks(this SCL scl)
        {
            return scl.Communication.SubNetwork;
        }

        public static tGSE GetGSE(this SCL scl, string iedName, string LDInst, string CBName, string apName = null)
        {
            // Each access point of the IED is searched through the GetGSE overload below, which
            // gives null on no match. At most one non-null result is allowed by SingleOrDefault.
            return scl.GetConnectedAP(iedName).Select(ap => ap.GetGSE(LDInst, CBName)).WhereNotNull().SingleOrDefault();
        }

        public static tGSE GetGSE(this tConnectedAP connectedAP, string LDInst, string CBName)
        {
            if (connectedAP == null || connectedAP.GSE == null)
                return null;
            // Both ldInst and cbName must match, because the same cbName can appear under
            // different ldInst values.
            return connectedAP.GSE.SingleOrDefault(gse => gse.ldInst == LDInst && gse.cbName == CBName);
        }

        public static tSMV GetSMV(this SCL scl, string iedName, string LDInst, string CBName, string apName = null)
        {
            // Works like the scl GetGSE overload, over the SMV entries of each access point.
            return
                scl.GetConnectedAP(iedName).Select(ap => ap.GetSMV(LDInst, CBName)).WhereNotNull().
                    SingleOrDefault();
        }

        public static tSMV GetSMV(this tConnectedAP connectedAP, string LDInst, string CBName)
        {
            if (connectedAP == null || connectedAP.SMV == null)
                return null;
            return connectedAP.SMV.SingleOrDefault(smv => smv.ldInst == LDInst && smv.cbName == CBName);
        }

        public static IEnumerable<tSMV> GetConnectedAPWithSMV(this SCL scl, string iedName, string apName = null)
        {
            // Returns the IED's SMV entries, not its access points, skipping entries without a
            // cbName.
            return scl.GetConnectedAP(iedName).Where(ap => ap.SMV != null).SelectMany(ap => ap.SMV.Where(g => g.cbName != null));
        }

        public static tGSEControl GetGSEControl(this tLN0 ln0, string cbName)
        {
            // A missing GSEControl list gives null, the same as a missing name. Duplicate names
            // make SingleOrDefault throw.
            if (ln0.GSEControl != null)
            {
                return ln0.GSEControl.SingleOrDefault(gsc => gsc.name == cbName);
            }
            else
            {
                return null;
            }
        }
        public static tSampledValueControl GetSVControl(this tLN0 ln0, string cbName)
        {
            // A missing SampledValueControl list gives null, the same as an unknown name.
            // Duplicate names make SingleOrDefault throw.
            if (ln0.SampledValueControl != null)
            {
                return ln0.SampledValueControl.SingleOrDefault(svc => svc.name == cbName);
            }
            else
            {
                return null;
            }
        }
        #endregion Communication Extension Methods

    }

}
