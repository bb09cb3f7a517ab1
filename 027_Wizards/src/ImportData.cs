/*
 * Applies IEC 61850 configuration from a source or template IED to a target IED, and builds new
 * IEDs from model files. ImportIECData runs a DataUnit's Remove, Add and per-attribute Import
 * directives in that order, then calls InsertRelatedResources. The helpers copy or delete logical
 * nodes, control blocks, datasets and ExtRefs through one DataInsertIEC created per call. Two
 * static properties are shared state: TemplateIEDs must be filled by InitImportData before
 * AddGooseSmvSubscriptions can find a template. IedNameDefault holds the template name from the
 * latest ImportIECData call and is read later when a dataset import rewires subscribers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cymemex.Common.ICFDataManager.Data_Loader;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.Operation;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Math = System.Math;

namespace Wizards
{
    public partial class ImportData
    {
        /// <summary>
        /// Set on each ImportIECData call and read in ImportDatasetIfNecessary as the old publisher
        /// name. Because it is static, it always holds the value from the most recent call.
        /// </summary>
        private static string IedNameDefault { get; set; }
        /// <summary>
        /// Keyed by the value matched against IED.Template in AddGooseSmvSubscriptions. It stays
        /// null until InitImportData runs.
        /// </summary>
        private static Dictionary<string, IED> TemplateIEDs { get; set; }

        public static void InitImportData(Dictionary<string, IED> templateIEDs)
        {
            // The entries are copied into a new dictionary, so keys the caller adds or removes
            // later do not change this lookup. The IED objects themselves are shared.
            TemplateIEDs = new Dictionary<string, IED>(templateIEDs);
        }

        /// <summary>
        /// Removals run first, then additions, then attribute-driven imports and removals. Related
        /// resources gathered by IECInsert are inserted once, at the end.
        /// </summary>
        public static void ImportIECData(string iedNameTemplate, IED iedSource, IED iedTarget, DataUnit dataUnit, bool newIED = false)
        {
            // This is stored before any import starts, because ImportDatasetIfNecessary reads it
            // when it builds subscription tuples.
            IedNameDefault = iedNameTemplate;
            DataInsert dataInsert = new DataInsert(iedTarget, true);
            DataInsertIEC IECInsert = new DataInsertIEC(iedSource, iedTarget, dataInsert, null);

            // dataUnit must be an Item. If it is not, the as-cast yields null and this access
            // throws.
            if ((dataUnit as Item).Remove != null)
            {
                string removeCond = (dataUnit as Item).Remove.Condition;
                // On a new IED only directives marked "OnNew" run. On an existing IED every other
                // condition runs, including null or empty ones. For example, Condition "OnNew"
                // with newIED false is skipped.
                if ((!newIED && removeCond != "OnNew") || (newIED && removeCond == "OnNew"))
                {
                    foreach (Element element in (dataUnit as Item).Remove.Elements.WhereNotNull().Where(at => at.ObjRef != null).ToList())
                    {
                        // Remove references are resolved in the target, and only logical nodes are
                        // deleted. Other object kinds are ignored.
                        object referencedObj = DataOperators.GetReferencedObject(iedTarget, element.ObjRef);
                        if (referencedObj is tAnyLN)
                        {
                            RemoveLN(referencedObj as tAnyLN, iedTarget, IECInsert);
                        }
                    }
                }
            }

            if ((dataUnit as Item).Add != null)
            {
                string addCond = (dataUnit as Item).Add.Condition;
                if ((!newIED && addCond != "OnNew") || (newIED && addCond == "OnNew"))
                {
                    foreach (Element element in (dataUnit as Item).Add.Elements.WhereNotNull().Where(at => at.ObjRef != null).ToList())
                    {
                        // Add references are resolved in the source. The LN is copied only when
                        // the same reference does not already resolve in the target, so an
                        // existing LN is left alone.
                        object referencedObj = DataOperators.GetReferencedObject(iedSource, element.ObjRef);
                        if (referencedObj is tAnyLN)
                        {
                            if (DataOperators.GetReferencedObject(iedTarget, element.ObjRef) == null)
                            {
                                ImportLN(referencedObj as tAnyLN, iedSource, iedTarget, IECInsert);
                            }
                        }
                    }
                }
            }

            // The sort key is 0 for attributes that have a condition and 1 for those without one,
            // so conditioned attributes are processed first. OrderBy is stable, so document order
            // is kept inside each group.
            foreach (Attrib elem in dataUnit.GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Import != null).OrderBy(elem => string.IsNullOrEmpty(elem.Import.Condition) ? 1 : 0))
            {
                // Only references whose type in the source resolves to "SCL" are handled here.
                foreach (Element element in elem.Import.Elements.WhereNotNull().Where(at => at.ObjRef != null && DataOperators.GetTypeReferencedObject(iedSource, at.ObjRef) == "SCL").ToList())
                {
                    object referencedObj = DataOperators.GetReferencedObject(iedSource, element.ObjRef);
                    if (referencedObj is tAnyLN)
                    {
                        // The attribute value acts as a switch: true imports the LN, false removes
                        // it from the target. Convert.ToBoolean turns a null object into false.
                        if (Convert.ToBoolean(elem.Value))
                        {
                            if (DataOperators.GetReferencedObject(iedTarget, element.ObjRef) == null)
                            {
                                ImportLN(referencedObj as tAnyLN, iedSource, iedTarget, IECInsert);

                                // After the LN exists in the target, any source dataset that
                                // references it is merged into the target, and subscribers are
                                // rewired.
                                ImportDatasetIfNecessary(referencedObj as tAnyLN, iedSource, iedTarget, IECInsert);
                            }
                        }
                        else
                        {
                            // referencedObj is reassigned to the target's object here. The
                            // GSEControl and SampledValueControl checks below therefore test this
                            // target object, or null, on the removal path.
                            referencedObj = DataOperators.GetReferencedObject(iedTarget, element.ObjRef);
                            if (referencedObj != null)
                            {
                                RemoveLN(referencedObj as tAnyLN, iedTarget, IECInsert);
                            }
                        }
                    }

                    // A GOOSE control block is imported only when its reference does not yet
                    // resolve in the target.
                    if (referencedObj is tGSEControl)
                    {
                        if (DataOperators.GetReferencedObject(iedTarget, element.ObjRef) == null)
                        {
                            ImportGSEControl(referencedObj as tGSEControl, iedSource, iedTarget, IECInsert);
                        }
                    }

                    // A sampled value control block follows the same rule: it is imported only if
                    // the target lacks it.
                    if (referencedObj is tSampledValueControl)
                    {
                        if (DataOperators.GetReferencedObject(iedTarget, element.ObjRef) == null)
                        {
                            ImportSampledValueControl(referencedObj as tSampledValueControl, iedSource, iedTarget, IECInsert);
                        }
                    }
                }
            }

            // This call passes false. AddGooseSmvSubscriptions passes true after updating ExtRefs.
            IECInsert.InsertRelatedResources(false);
        }

        /// <summary>
        /// In both tuples, Item1 is an IED name, Item2 is a GOOSE control block name, Item3 is an
        /// SMV control block name and Item4 is an LN reference or instance. templatePublishInfo
        /// describes the publisher as the template names it, and publishInfo describes the real
        /// publisher. iedTarget is the subscriber.
        /// </summary>
        public static void AddGooseSmvSubscriptions(Tuple<string, string, string, string> templatePublishInfo, Tuple<string, string, string, string> publishInfo, IED iedTarget, IED iedpublish, bool isNeedRemoveFCDAs = true)
        {
            // The template is found by the target's Template key. If no entry matches, the lookup
            // yields null and there is nothing to rewire.
            IED iedsourceTemplate = TemplateIEDs.FirstOrDefault(at => at.Key == iedTarget.Template).Value;
            if (iedsourceTemplate == null)
            {
                return;
            }
            DataInsert dataInsert = new DataInsert(iedTarget, true);
            // The template is the copy source. The publisher's RelatedSCL is passed along so that
            // resources it references can be declared in the subscriber.
            DataInsertIEC IECInsert = new DataInsertIEC(iedsourceTemplate, iedTarget, dataInsert, iedpublish.RelatedSCL);
            if (isNeedRemoveFCDAs)
            {
                // Stale FCDAs are cleared from the publisher first, because ImportExtRefs drops
                // any ExtRef whose source FCDA cannot be found in the publisher's SCL.
                CIDOperators.RemoveInvalidFCDAs(iedpublish);
            }

            ImportExtRefs(iedsourceTemplate, iedpublish, templatePublishInfo, publishInfo, IECInsert);

            // Solo se actualizan los extRef, que es lo mismo que se hace al poner la columna readend a TRUE AddElementsToIEDIFNEcessary==true.
            // Declara los elementos referenciados edl CID (estan ya actualizados para la importacion en IECInsert)
            IECInsert.InsertRelatedResources(true);
        }

        /// <summary>
        /// Walks every LD of the template's first IED that has a server. Each LD is mapped to a
        /// target LD through IECInsert, and each LN with ExtRefs is matched by class, instance and
        /// prefix. The ExtRefs are filtered and rewritten on a clone before IECInsert copies them.
        /// </summary>
        public static void ImportExtRefs(IED iedsourceTemplate, IED iedPublish, Tuple<string, string, string, string> templatePublishInfo, Tuple<string, string, string, string> publishInfo, DataInsertIEC IECInsert)
        {
            // Only the first Server of each access point is read. Access points with no server are
            // skipped.
            foreach (tAccessPoint ap in iedsourceTemplate.SCL.IED[0].AccessPoint.Where(ap => (ap.Server != null) && ap.Server.AnyAndNotNull()))
            {
                foreach (tLDevice ld in ap.Server[0].LDevice)
                {
                    IEnumerable<tAnyLN> lns = ld.GetAllLNodes().Where(ln => ln.Inputs != null && ln.Inputs.ExtRef.AnyAndNotNull());
                    tLDevice targetLD = IECInsert.GetTargetLD(ld, ap.name);
                    // LDs and LNs that have no counterpart in the target are silently skipped.
                    if(targetLD != null)
                    {
                        foreach(tAnyLN ln in lns)
                        {
                            tAnyLN lntarget = targetLD.FindAnyLNode(ln.GetlnClass(), ln.GetLNodeInst(), ln.GetlnPrefix());
                            if(lntarget != null)
                            {
                                // Filtering and rewriting are applied to the clone, and that clone
                                // is what IECInsert receives.
                                tAnyLN lnClone = ln.CloneObject(false);
                                if (lnClone.Inputs != null && lnClone.Inputs.ExtRef.Any())
                                {
                                    #region Publish Source corresponde con IED distinto de IED añadido mediante plantilla

                                    // When no publisher is given, every ExtRef of the template LN
                                    // is passed on unchanged.
                                    if (iedPublish != null)
                                    {
                                        // Me quedo exclusivamente con los extRef que se corresponden a la publicacion vieja, para tenerlos para eliminarlos posteriormente en los casos que no corersponda.
                                        lnClone.Inputs.ExtRef = lnClone.Inputs.ExtRef.Where(at => at.iedName == templatePublishInfo.Item1).ToArray();

                                        // foreach evaluates the array once. Replacing
                                        // lnClone.Inputs.ExtRef inside the loop does not disturb
                                        // the iteration, which still visits every filtered ExtRef.
                                        foreach(tExtRef extref in lnClone.Inputs.ExtRef)
                                        {
                                            tExtRef upextRef = UpdateExtRef(extref, templatePublishInfo, publishInfo);
                                            // An ExtRef is dropped when it is invalid after
                                            // rewriting, or when the publisher's SCL has no FCDA
                                            // matching it.
                                            if (upextRef.InvalidExtRef() || upextRef.GetSourceFCDA(iedPublish.RelatedSCL) == null)
                                            {
                                                lnClone.Inputs.ExtRef = lnClone.Inputs.ExtRef.DeleteFromArray(upextRef);
                                            }
                                        }

                                    }
                                    #endregion Publish Source corresponde con IED distinto de IED añadido mediante plantilla

                                    IECInsert.ImportExtRefs(lnClone, lntarget);
                                }
                            }
                        }
                    }
                }
            }
        }

        // Todos los extRef que intervienen en una subscripcion estan incluidos
        private static tExtRef UpdateExtRef(tExtRef extref, Tuple<string, string, string, string> templatePublishInfo, Tuple<string, string, string, string> publishInfo)
        {
            // The ExtRef is changed in place, and the same instance is returned. The IED name is
            // always replaced. The control block name is replaced only for GOOSE or SMV service
            // types.
            extref.iedName = publishInfo.Item1;
            if (extref.serviceType == tServiceType.GOOSE)
            {
                extref.srcCBName = publishInfo.Item2;
            }

            if (extref.serviceType == tServiceType.SMV)
            {
                extref.srcCBName = publishInfo.Item3;
            }

            // A null prefix or instance is treated as empty, so the built string matches
            // references written without them.
            string ref_lnPrefix = string.IsNullOrEmpty(extref.prefix) ? "" : extref.prefix;
            string ref_lnInst = string.IsNullOrEmpty(extref.lnInst) ? "" : extref.lnInst;
            // Example: ldInst "LD1", no prefix, lnClass "PTOC" and lnInst "1" give "LD1/PTOC1". If
            // the template's Item4 equals that string, only lnInst becomes publishInfo.Item4. When
            // Item4 is null, nothing is rewritten.
            if (templatePublishInfo.Item4 != null && templatePublishInfo.Item4 == extref.ldInst + "/" + ref_lnPrefix + extref.lnClass + ref_lnInst)
            {
                extref.lnInst = publishInfo.Item4;
            }

            return extref;
        }

        /// <summary>
        /// Finds the source LD that holds ln, maps it to a target LD, then reuses or creates the
        /// matching LN and copies ln's data into it.
        /// </summary>
        public static void ImportLN(tAnyLN ln, IED iedSource, IED iedTarget, DataInsertIEC IECInsert)
        {
            foreach (tAccessPoint ap in iedSource.RelatedSCL.IED[0].AccessPoint.Where(ap => (ap.Server != null) && ap.Server.AnyAndNotNull()))
            {
                // Matching uses reference equality, so ln must be an object from this source SCL.
                // SingleOrDefault throws if two LDs contain it.
                tLDevice sourceLD = ap.Server[0].LDevice.SingleOrDefault(dev => dev.LN.Any(at => at == ln) || dev.LN0 == ln);
                if (sourceLD != null)
                {
                    tLDevice targetLD = IECInsert.GetTargetLD(sourceLD, ap.name);
                    if (targetLD != null)
                    {
                        string info = targetLD.inst + " - " + ln.desc + ": ";
                        tAnyLN found = null;
                        // An LD has a single LN0, so the target's own LN0 is used instead of a
                        // search.
                        if(ln is tLN0)
                        {
                            found = targetLD.LN0;
                        }
                        else
                        {
                            found = targetLD.FindAnyLNode(ln.GetlnClass(), ln.GetLNodeInst(), ln.GetlnPrefix());
                        }

                        if (found == null)
                        {
                            // The clone keeps the source prefix and instance, so later reference
                            // lookups by ObjRef find it.
                            found = IECInsert.CloneLN(ln, targetLD, ln.GetlnPrefix(), ln.GetLNodeInst());
                            IECInsert.AddMessage(true, info);
                        }
                        // Data is copied in both cases, so an LN already present in the target
                        // also receives the source contents.
                        IECInsert.CopyLNData(ln, found);
                        IECInsert.AddMessage(true, info);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the LD holding lnode by identity and removes the node from the SCL. It then drops
        /// the node's LNodeType if no LN uses it any more, and finally calls
        /// ExtMthdsICF.RemoveLNode.
        /// </summary>
        private static void RemoveLNode(tAnyLN lnode, IED targetIED, bool generalOperations = true)
        {
            tLDevice ld = null;
            foreach (tLDevice LD in targetIED.RelatedSCL.IED[0].GetAllLDevices())
            {
                if (lnode is tLN0 && LD.LN0 == lnode)
                {
                    ld = LD;
                }
                else if (Array.IndexOf(LD.LN.ToArray(), lnode as tLN) >= 0)
                {
                    ld = LD;
                }

                if (ld != null)
                {
                    break;
                }
            }

            if (ld != null)
            {
                #region eliminar el lnodo del scl

                if (lnode is tLN)
                {
                    ld.LN.Remove(lnode as tLN);
                }
                else if (lnode is tLN0)
                {
                    ld.LN0 = null;
                }

                // SingleOrDefault throws if two LNodeTypes share this id.
                tLNodeType lnodeType = targetIED.RelatedSCL.DataTypeTemplates.LNodeType.SingleOrDefault(at => at.id == lnode.lnType);
                if (lnodeType != null)
                {
                    // Si no hay otras LN que apunten al mismo tipo, pare el Type tambien.
                    if (!targetIED.RelatedSCL.IED[0].GetAllLDevices().SelectMany(dev => dev.GetAllLNodes()).ToList().Any(ln => ln.lnType == lnodeType.id))
                    {
                        targetIED.RelatedSCL.DataTypeTemplates.RemoveLNodeType(lnodeType.id);
                    }

                }

                #endregion eliminar el lnodo del scl

                // Runs only after the SCL changes, and only when the owning LD was found.
                ExtMthdsICF.RemoveLNode(lnode, ld, targetIED, true);
            }
        }

        /// <summary>
        /// User DOIs are linked to the LN through the IntId on each of its DOIs. They are deleted
        /// from IEC61850Config before the LN leaves the SCL.
        /// </summary>
        public static void RemoveLN(tAnyLN ln, IED targetIED, DataInsertIEC IECInsert)
        {
            foreach (tDOI doi in ln.DOI)
            {
                string intId = doi.GetIntId();
                if (intId != null)
                {
                    // SingleOrDefault throws if more than one user DOI shares the IntId.
                    Cymemex.Common.ICFDataManager.Models.DOI dOI = targetIED.IEC61850Config.UserDOIs.DOI.SingleOrDefault(d => d.IntId == intId);
                    if (dOI != null)
                    {
                        targetIED.IEC61850Config.UserDOIs.DOI.Remove(dOI);
                    }
                }
            }
            RemoveLNode(ln, targetIED);
        }

        /// <summary>
        /// The source LD is the one whose LN0 declares a GOOSE control block with this name. The
        /// target LD with the same inst is preferred, and GetTargetLD is used as the fallback.
        /// </summary>
        public static void ImportGSEControl(tGSEControl gseControl, IED iedSource, IED iedTarget, DataInsertIEC IECInsert)
        {
            foreach (tAccessPoint ap in iedSource.SCL.IED[0].AccessPoint.Where(ap => (ap.Server != null) && ap.Server.AnyAndNotNull()))
            {
                // SingleOrDefault throws if several LDs in one access point declare a control
                // block with this name.
                tLDevice sourceLD = ap.Server[0].LDevice.SingleOrDefault(at => at.LN0.GetGSEControl(gseControl.name) != null);
                if (sourceLD != null)
                {
                    tLDevice targetLD = iedTarget.RelatedSCL.IED[0].GetAllLDevices().SingleOrDefault(ld => ld.inst == sourceLD.inst);
                    if (targetLD == null)
                    {
                        targetLD = IECInsert.GetTargetLD(sourceLD, ap.name);
                    }

                    if (targetLD != null)
                    {
                        // Control blocks are always imported between the two LN0s, since they live
                        // there.
                        IECInsert.ImportGCBs(ap, sourceLD, sourceLD.LN0, targetLD.LN0);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors ImportGSEControl for sampled value control blocks, then imports through
        /// ImportSMVs.
        /// </summary>
        public static void ImportSampledValueControl(tSampledValueControl smvControl, IED iedSource, IED iedTarget, DataInsertIEC IECInsert)
        {
            foreach (tAccessPoint ap in iedSource.SCL.IED[0].AccessPoint.Where(ap => (ap.Server != null) && ap.Server.AnyAndNotNull()))
            {
                tLDevice sourceLD = ap.Server[0].LDevice.SingleOrDefault(at => at.LN0.GetSVControl(smvControl.name) != null);
                if (sourceLD != null)
                {
                    tLDevice targetLD = iedTarget.RelatedSCL.IED[0].GetAllLDevices().SingleOrDefault(ld => ld.inst == sourceLD.inst);
                    if (targetLD == null)
                    {
                        targetLD = IECInsert.GetTargetLD(sourceLD, ap.name);
                    }

                    if (targetLD != null)
                    {
                        IECInsert.ImportSMVs(ap, sourceLD, sourceLD.LN0, targetLD.LN0);
                    }
                }
            }
        }

        /// <summary>
        /// For each source dataset that has an FCDA pointing at ln, and for each control block
        /// using that dataset, the dataset is merged into the dataset behind the target LN0's first
        /// control block of the same kind. After the merge, subscribers of that target block in the
        /// loaded ICF are rewired.
        /// </summary>
        public static void ImportDatasetIfNecessary(tAnyLN ln, IED iedSource, IED iedTarget, DataInsertIEC IECInsert)
        {
            foreach (tAccessPoint ap in (iedSource.RelatedSCL.IED[0].AccessPoint.Where(ap => (ap.Server != null) && ap.Server.AnyAndNotNull())))
            {
                tLDevice sourceLD = ap.Server[0].LDevice.SingleOrDefault(dev => dev.LN.Any(at => at == ln) || dev.LN0 == ln);
                if (sourceLD != null)
                {
                    // An LD with the same inst in the target is tried first, then the IECInsert
                    // mapping.
                    tLDevice TargetLD = iedTarget.RelatedSCL.IED[0].GetLDevice(sourceLD.inst) ?? IECInsert.GetTargetLD(sourceLD, ap.name);
                    // The type pattern fails when LN0 or its DataSet array is null, so it doubles
                    // as a null check and binds the filtered datasets.
                    if (TargetLD != null && sourceLD.LN0?.DataSet?.Where(ds => ds.FCDA != null) is IEnumerable<tDataSet> dataSets)
                    {
                        foreach (tDataSet dataSet in dataSets)
                        {
                            // Null and empty are treated as equal on both sides. For example, an
                            // FCDA with prefix "" matches an LN whose prefix is null.
                            if (dataSet.FCDA.Any(fcda => (fcda.ldInst ?? string.Empty) == (sourceLD.inst ?? string.Empty) &&
                                                         (fcda.prefix ?? string.Empty) == (ln.GetlnPrefix() ?? string.Empty) &&
                                                         (fcda.lnClass ?? string.Empty) == (ln.GetlnClass() ?? string.Empty) &&
                                                         (fcda.lnInst ?? string.Empty) == (ln.GetLNodeInst() ?? string.Empty)))
                            {
                                //se busca el control block a importar que tenga este dataset
                                foreach (tControlWithIEDName cb in sourceLD.LN0.GetContainedCBs(dataSet.name).OfType<tControlWithIEDName>())
                                {
                                    tLN0 targetLN0 = TargetLD.LN0;
                                    string dataSetTargetName = string.Empty;
                                    string tControlName = string.Empty;
                                    // The default is GOOSE. It switches to SMV only when the
                                    // target LN0 has a sampled value control block. Any source
                                    // control block that is not a tGSEControl takes the SMV
                                    // branch.
                                    tServiceType serviceType = tServiceType.GOOSE;

                                    if (cb is tGSEControl)
                                    {
                                        if (targetLN0.GSEControl.AnyAndNotNull())
                                        {
                                            dataSetTargetName = targetLN0.GSEControl[0].datSet;
                                            tControlName = targetLN0.GSEControl[0].name;
                                        }
                                    }
                                    else
                                    {
                                        if (targetLN0.SampledValueControl.AnyAndNotNull())
                                        {
                                            dataSetTargetName = targetLN0.SampledValueControl[0].datSet;
                                            tControlName = targetLN0.SampledValueControl[0].name;
                                            serviceType = tServiceType.SMV;
                                        }
                                    }

                                    // If the target LN0 has no control block of the matching kind,
                                    // both names stay empty and this control block is skipped.
                                    if (!string.IsNullOrEmpty(dataSetTargetName) && !string.IsNullOrEmpty(tControlName))
                                    {
                                        // When the target dataset is not found, ImportDataset
                                        // keeps the source dataset's name.
                                        tDataSet dataSetTarget = targetLN0.DataSet?.SingleOrDefault(at => at.name == dataSetTargetName);
                                        ImportDataset(dataSet, dataSetTarget, iedSource, iedTarget, IECInsert);
                                        // Actualizar las FCDAs en src
                                        CIDOperators.RemoveInvalidFCDAs(iedTarget);

                                        // Every target control block that uses the merged dataset
                                        // is flagged, because the dataset's content has changed.
                                        targetLN0.GetContainedCBs(dataSetTargetName).ForEach(at => at.ConfRevUpdate = true);

                                        if (DataSource.ICF is ICFModel icf)
                                        {
                                            icf.IEDs.ForEach(ied =>
                                            {
                                                // An IED is a subscriber if its SCL has an access
                                                // point connected to the target IED's name, LD inst
                                                // and control block name. The target itself is
                                                // excluded.
                                                if (!ReferenceEquals(ied, iedTarget) && ied.RelatedSCL.GetConnectedAP(iedTarget.SCL.IED[0].name, TargetLD.inst, tControlName) != null)
                                                {
                                                    // The old side uses the template IED name and the
                                                    // source control block name, placed in the slot for
                                                    // its service type. Item4 is null, so UpdateExtRef
                                                    // does not change any lnInst.
                                                    Tuple<string, string, string, string> templatePublishInfo = new Tuple<string, string, string, string>(IedNameDefault, serviceType == tServiceType.GOOSE ? cb.name : null, serviceType == tServiceType.SMV ? cb.name : null, null);
                                                    Tuple<string, string, string, string> publishInfo = new Tuple<string, string, string, string>(iedTarget.RelatedSCL.IED[0].name, serviceType == tServiceType.GOOSE ? tControlName : null, serviceType == tServiceType.SMV ? tControlName : null, null);
                                                    // The subscriber becomes the target and iedTarget
                                                    // becomes the publisher. The subscriber's Template
                                                    // must be a key in TemplateIEDs, or the call returns
                                                    // without changes.
                                                    AddGooseSmvSubscriptions(templatePublishInfo, publishInfo, ied, iedTarget);
                                                }
                                            });
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clones the source dataset and locates the LD holding a dataset with that name. The clone
        /// is imported into the matching target LD's LN0.
        /// </summary>
        public static void ImportDataset(tDataSet dataSetSource, tDataSet dataSetTarget, IED iedSource, IED iedTarget, DataInsertIEC IECInsert)
        {
            tDataSet importedDataset = dataSetSource.CloneObject(false);
            string dataSetName = dataSetSource.name;
            foreach (tAccessPoint ap in (iedSource.SCL.IED[0].AccessPoint.Where(ap => (ap.Server != null) && ap.Server.AnyAndNotNull())))
            {
                // SingleOrDefault throws if two LDs of one access point hold a dataset with this
                // name.
                tLDevice sourceLD = ap.Server[0].LDevice.SingleOrDefault(at => at.LN0.DataSet != null && at.LN0.DataSet.Any(at1 => at1.name == dataSetName));
                if (sourceLD != null)
                {
                    tLDevice targetLD = iedTarget.RelatedSCL.IED[0].GetAllLDevices().SingleOrDefault(ld => ld.inst == sourceLD.inst);
                    if (targetLD == null)
                    {
                        targetLD = IECInsert.GetTargetLD(sourceLD, ap.name);
                    }

                    if (targetLD != null)
                    {
                        if (dataSetTarget != null)
                        {
                            // Taking the target dataset's name makes the import merge into that
                            // existing dataset instead of adding a second one.
                            importedDataset.name = dataSetTarget.name;
                        }
                        IECInsert.ImportDataset(importedDataset, targetLD.LN0, false);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an IED from the files of the "Model" attribute. It applies the "IEDName" and
        /// "Num" attributes, and the identifier is 100 when Num is absent. It returns null when
        /// there is no Model attribute, no IDF file or no loaded IED.
        /// </summary>
        public static IED AddIEDs(DataUnit dataUnit, IED iedTemplate)
        {
            try
            {
                int iedIdentifier = 100;
                string name = "";
                // SingleOrDefault throws when two attributes share the name. The catch below turns
                // that into a null result.
                if (dataUnit.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Model") is Attrib attrib_Model)
                {
                    string iedFilePath = ProfilesFunctions.GetIDFFile(attrib_Model.Value.ToString());
                    string iedCidPath = ProfilesFunctions.GetICDFile(attrib_Model.Value.ToString());
                    if (!string.IsNullOrEmpty(iedFilePath))
                    {
                        if (dataUnit.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "IEDName") is Attrib att_IEDName)
                        {
                            name = att_IEDName.Value.ToString();
                        }

                        if (dataUnit.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Num") is Attrib att_numIED)
                        {
                            iedIdentifier = Convert.ToInt32(att_numIED.Value);
                        }

                        IED workingIED = null;

                        // With no ICF open, the file is loaded as the ICF and its first IED is
                        // used. Otherwise the IED is imported separately and the open ICF is kept.
                        if (DataSource.ICF == null)
                        {
                            GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(() =>
                            {
                                if (ICF_Data.LoadFileFromPath(iedFilePath))
                                {
                                    workingIED = DataSource.ICF.IEDs[0];
                                }
                            });
                        }
                        else
                        {
                            GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(() =>
                            {
                                DataImport dataImport = new DataImport(iedFilePath);
                                if (dataImport.ImportIED() == Constants.IEDLoadOptions.Success)
                                {
                                    workingIED = dataImport.IED;
                                }
                            });
                        }

                        if (workingIED != null)
                        {
                            workingIED.IsNewConfig = true;

                            // Hay algun caso que no existe. //Plantillas que no se ha ido más alla de la primera pantalla y se ha validado un check.
                            if (File.Exists(iedCidPath))
                            {
                                // A CID file is applied only when it exists. InitializeCID runs
                                // either way.
                                CIDLoader.LoadCID(iedCidPath, workingIED);
                            }

                            workingIED.InitializeCID();
                            Attrib iedIdentifierAttrib = workingIED.GetIEDIdentifierAttrib_FromIED();
                            if (iedIdentifierAttrib != null)
                            {
                                // The identifier is written only when the IED exposes an
                                // identifier attribute.
                                iedIdentifierAttrib.Value = iedIdentifier;
                            }
                            workingIED.SetIEDName_InIED(name);
                            // Copying the template key lets AddGooseSmvSubscriptions find this
                            // IED's template in TemplateIEDs.
                            workingIED.Template = iedTemplate.Template;
                        }
                        return workingIED;
                    }
                }
                return null;
            }
            catch (Exception)
            {
                // Any failure returns null, including a Num value that Convert.ToInt32 cannot
                // parse.
                return null;
            }
        }

    }
}
