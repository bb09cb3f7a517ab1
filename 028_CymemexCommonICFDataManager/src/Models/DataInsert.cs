/*
 * Copies chosen data units, programmable-logic POUs and an SoE_FR set from a source IED model into
 * one destination IED, and records for each source unit the reference string of the target unit it
 * became. PartialInsertSync is the entry point. Units that IsInsertable accepts are cloned through
 * InsertElement; other units are matched to an existing target and have their values copied
 * through CopyElement. Both paths go through ProcessValues, which recurses into children and
 * resolves "%...%" references by inserting or copying the referenced unit. The equivalence
 * dictionaries and addedParents are shared state that lets a repeated visit return the earlier
 * result. Auto-configured items wait in reprocessCopies until the main pass is done, and IntIds
 * are synchronised at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Reflection;
using System.IO;
using System.Windows.Threading;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Xceed.Wpf.Toolkit;
using Translation = Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Holds state for a single destination IED. No method empties the equivalence dictionaries as
    /// a whole, so every public call on the same instance reuses what earlier calls recorded.
    /// </summary>
    public class DataInsert
    {
        /// <summary>
        /// Names of reflected DataUnit fields that CopyXMLAttribs must not copy. They are matched
        /// against the keys of DataUnitFieldInfos when xmlAttribs is built.
        /// </summary>
        private static readonly string[] UnprocessableXMLAttribs = { "order", "cansetvalue", "valkind", "showedit", "sclpath", "sclconv" };

        /// <summary>
        /// Source units reached through a "%...%" value, mapped to the destination reference they
        /// resolved to. InsertReference fills it. InsertElement's rollback reads entries by
        /// position beyond a count it saved before the attempt.
        /// </summary>
        private readonly Dictionary<DataUnit, string> referenceEquivalences = new Dictionary<DataUnit, string>();
        /// <summary>
        /// Source units that InsertElement or GetTargetParentOfInsertingElement cloned or adopted,
        /// mapped to the destination reference. It is filled through AddToInsertedEquivalences,
        /// whose Dictionary.Add throws on a repeated key. LookForSourceElementInProcessDictionaries
        /// checks it first.
        /// </summary>
        private readonly Dictionary<DataUnit, string> insertedEquivalences = new Dictionary<DataUnit, string>();
        /// <summary>
        /// Source units whose values were written onto an already existing target unit, mapped to
        /// that target's reference. ProcessValues removes a child's entry again if processing that
        /// child fails.
        /// </summary>
        private readonly Dictionary<DataUnit, string> copiedEquivalences = new Dictionary<DataUnit, string>();
        /// <summary>
        /// Source ancestors, mapped to the destination unit that GetTargetParentOfInsertingElement
        /// found or created for them. Later siblings under the same ancestor then reuse that target
        /// instead of searching or adding again.
        /// </summary>
        private readonly Dictionary<DataUnit, DataUnit> addedParents = new Dictionary<DataUnit, DataUnit>();
        /// <summary>
        /// Deferred work for Auto-configured units. Each entry holds the source unit, the target
        /// parent (null means look it up later) and an attrib to receive the copied unit's
        /// reference (null if none). ProcessConfigAutoElements consumes it once every direct
        /// insertion is finished.
        /// </summary>
        private readonly List<Tuple<DataUnit, DataUnit, Attrib>> reprocessCopies = new List<Tuple<DataUnit, DataUnit, Attrib>>();
        /// <summary>
        /// Every AddMessage call appends its text here on UIDispatcher.
        /// </summary>
        public readonly ObservableCollection<string> ListaAvisosUsuario = new ObservableCollection<string>();

        /// <summary>
        /// Snapshot of the external temp images folder, taken in the constructor. It stays null
        /// unless the source IED is external and the folder exists; in that case CopyImageFile only
        /// serves names already in copiedImages.
        /// </summary>
        private readonly string[] tempImagesFolderFiles;
        /// <summary>
        /// Captures the dispatcher of the thread that constructs the object. AddMessage runs each
        /// list update synchronously on it.
        /// </summary>
        public Dispatcher UIDispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Destination of every lookup. References stored in the dictionaries come from
        /// GetReferenceToElement relative to this IED.
        /// </summary>
        private IED destIED;
        /// <summary>
        /// Optional. When set, every ProcessingItem assignment shows the text in it.
        /// </summary>
        public BusyIndicator BusyIndicator;
        private string processingItem;

        /// <summary>
        /// Per-instance list of reflected DataUnit fields, without the excluded names.
        /// AddXMLAttribException therefore changes only this instance.
        /// </summary>
        private readonly List<KeyValuePair<string, FieldInfo>> xmlAttribs = DataUnit.DataUnitFieldInfos.Where(fi => !UnprocessableXMLAttribs.Contains(fi.Key)).ToList();
        /// <summary>
        /// Turns on HMI pre-processing and image-file copying for values of tImage attribs.
        /// </summary>
        private readonly bool isExternalIED;

        /// <summary>
        /// Maps a lower-cased image file name to the rewritten attrib value, so each file is copied
        /// to the temp directory at most once per instance.
        /// </summary>
        private readonly Dictionary<string, string> copiedImages = new Dictionary<string, string>();
        /// <summary>
        /// Suffix added to item names in progress messages; the text is looked up once, at
        /// construction.
        /// </summary>
        private string processedText = " - " + Translation.UITextLookupConverter.Traduccion("Processed");

        /// <summary>
        /// The folder listing is read only here, so files that appear in the folder later are not
        /// found by CopyImageFile.
        /// </summary>
        public DataInsert(IED targetIED, bool externalIED)
        {
            destIED = targetIED;
            isExternalIED = externalIED;
            if (isExternalIED && Directory.Exists(GlobalVariables.IToolExternalTempImagesFolderPath))
                tempImagesFolderFiles = Directory.GetFiles(GlobalVariables.IToolExternalTempImagesFolderPath);
        }

        public string ProcessingItem
        {
            get { return this.processingItem; }
            set
            {
                this.processingItem = value;
                // Pushes the new text to the status bar only when a BusyIndicator has been
                // assigned.
                if (BusyIndicator != null) ResourceLibrary.Views.StatusBar.SetBusyContent(BusyIndicator, processingItem);
            }
        }

        /// <summary>
        /// Proceso de inserción sincronizado con interfaz
        /// </summary>
        public void PartialInsertSync(List<DataUnit> elemsToInsert, Dictionary<Pou, IED> pousToInsert)
        {
            // First pass: each selected unit is either cloned into the destination or copied onto
            // its existing equivalent, in list order.
            foreach (DataUnit elemToInsert in elemsToInsert)
            {
                // DataSource.ExternalSCL is set from each unit's own parent IED before that unit
                // is processed.
                DataSource.ExternalSCL = elemToInsert.GetParent<IED>().RelatedSCL;
                string elemToInsertDesc = elemToInsert.Desc;
                ProcessingItem = elemToInsertDesc;
                if (isExternalIED)
                {
                    // HMI units, and units under an HMI, are pre-processed before insertion. Their
                    // image files are copied, and HMI data objects the destination does not allow
                    // are removed from the source SVGs.
                    if (elemToInsert is HMI || elemToInsert.GetParent<HMI>() != null)
                        ProcessHMIData(elemToInsert);
                }

                // Insertable units get a new clone; all others can only have their values written
                // onto a matching unit that already exists.
                if (IsInsertable(elemToInsert))
                {
                    // A null result means the insertion was rolled back. Its own error message is
                    // followed by a cancellation message.
                    if (InsertElement(elemToInsert) == null)
                        AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsCancelIns"), elemToInsert);
                }
                else
                {
                    // tryToInsertChildren is true, so insertable children of the copied unit are
                    // cloned rather than matched.
                    CopyElement(elemToInsert, true);
                }
                AddMessage(elemToInsertDesc + processedText + "\r\n");
            }
            
            // POUs are handled after the data units, so var-box references to units inserted above
            // resolve through the dictionaries to the same targets.
            foreach (KeyValuePair<Pou, IED> pouToInsert in pousToInsert)
            {
                string pouName = pouToInsert.Key.Name;
                ProcessingItem = pouName;
                ProcessLogic(pouToInsert.Key, pouToInsert.Value);
                AddMessage(pouName + processedText);
            }
            // Deferred Auto items run only now, when the destination structure they depend on is
            // complete; IntIds are updated after that.
            ProcessConfigAutoElements();
            UpdateElementsIntID();
            // Post-check: for every selected unit that ended up in a dictionary, each descendant
            // Attrib with Use "required" and an empty _value is listed as a warning.
            foreach (DataUnit elemToInsert in elemsToInsert)
            {
                string targetElementRef = LookForSourceElementInProcessDictionaries(elemToInsert);
                if (targetElementRef != null)
                {
                    List<Attrib> requiredNoConfigured = DataOperators.GetReferencedElement(targetElementRef, destIED).GetAllChildrenDeep().OfType<Attrib>().Where(at => at.Use == "required" && at._value == string.Empty).ToList();
                    if (requiredNoConfigured.Any())
                    {
                        AddMessage(Translation.UITextLookupConverter.Traduccion("WARNING") + " " + Translation.UITextLookupConverter.Traduccion("RequiredAttribsNotConfigured") + " :");
                        foreach (Attrib attrib in requiredNoConfigured)
                            AddMessage(" - ", attrib);
                    }
                }
            }
            // After everything else, RemoveInvalidFCDAs runs on the destination, and the
            // description of each entry it returns is reported.
            var invalidFCDAs = CIDOperators.RemoveInvalidFCDAs(destIED);
            foreach (string fcdaDesc in invalidFCDAs)
                AddMessage(Translation.UITextLookupConverter.Traduccion("RemoveInvalidFCDA") + fcdaDesc);
        }

        public void ProcessConfigAutoElements()
        {
            // An index loop that re-reads Count each time is used because CopyElement, through
            // ProcessValues, can append new entries to reprocessCopies while it runs. The loop
            // picks those up too; a foreach would throw on the change.
            for (int i = 0; i < reprocessCopies.Count; i++)
            {
                var reprocessCopy = reprocessCopies[i];
                DataUnit sourceElement = reprocessCopy.Item1;
                // Entries queued from an attrib reference carry no parent, so the target parent is
                // found or created here.
                DataUnit targetParentForCopy = reprocessCopy.Item2 ?? GetTargetParentOfInsertingElement(sourceElement);
                DataUnit targetElementForCopy = GetEquivalentChild(sourceElement, targetParentForCopy);
                if (targetElementForCopy != null)
                {
                    // When no equivalent target exists, nothing is copied and this method adds no
                    // message.
                    CopyElement(sourceElement, true, targetElementForCopy);
                }
                Attrib auxAttribForRef = reprocessCopy.Item3;
                // The attrib only gets the copied unit's destination reference if the copy was
                // recorded and the attrib is not read-only ("RO").
                if (auxAttribForRef != null && auxAttribForRef.ValKind != "RO" && copiedEquivalences.ContainsKey(sourceElement))
                {
                    auxAttribForRef.Value = copiedEquivalences[sourceElement];
                }
            }
        }

        public void PartialInsertSync(SoE_FR soEFRToInsert, string desc)
        {
            // A null SoE_FR does nothing. Otherwise the destination's SoE_FR is replaced whole,
            // validated, and each error text is added as a message.
            if (soEFRToInsert != null)
            {
                ProcessingItem = desc;
                destIED.SoE_FR = soEFRToInsert;
                List<Tuple<string, Constants.ErrorType>> errores = new List<Tuple<string, Constants.ErrorType>>();
                destIED.SoE_FR.ValidateSoE_FR(errores, true);
                errores.ForEach(err => AddMessage(err.Item1));
                AddMessage(desc + processedText + "\r\n");
            }
        }

        /// <summary>
        /// Inserta el elemento sourceElement en la estructura del equipo destino. Inserta tanto sus ancestros como los hijos necesarios recursivamente con proceso en profundidad.
        /// </summary>
        public DataUnit InsertElement(DataUnit element, DataUnit targetParent = null)
        {
            // Returns the destination unit for element, or null after undoing what this attempt
            // added. Each source is registered before its values are processed, so recursive
            // references back to it end at the first registration.
            DataUnit targetUnit;
            // Si el elemento actual ya ha sido insertado previamente al proceso 
            string processedTargetElemReference = LookForSourceElementInProcessDictionaries(element);
            // Already handled in this session: the same target is returned, which also ends
            // reference cycles.
            if (processedTargetElemReference != null)
            {
                return DataOperators.GetReferencedElement(processedTargetElemReference, destIED);
            }

            // Si el elemento actual es un padre añadido para poder insertar su hijo previamente
            if (addedParents.ContainsKey(element))
            {
                // The element was first added as a bare ancestor for one of its children and is
                // now inserted itself. Its children are inserted under that target, unless it is
                // indivisible; an indivisible ancestor was already inserted whole by
                // InsertElement.
                targetUnit = addedParents[element];
                if (targetUnit.Indivisible != "true")
                {
                    // Inserta los hijos del padre añadido
                    element.getAllChildren.ForEach(child => InsertElement(child, targetUnit));
                    AddToInsertedEquivalences(element, targetUnit);
                }
                return targetUnit;
            }

            // Snapshot used by the rollback below to find the references this attempt added.
            int anteriorNumeroReferencias = referenceEquivalences.Count();
            targetParent = targetParent ?? GetTargetParentOfInsertingElement(element);
            if (targetParent == null)
            {
                AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsEquivNotFound"), element);
                return null;
            }

            // A matching existing child is reused instead of cloned. structureChildrenClonned
            // (reuse of a divisible element) becomes tryToInsertChildren, and isElementCloned
            // marks a fresh clone.
            DataUnit targetElementClone = GetEquivalentChild(element, targetParent);
            bool structureChildrenClonned = targetElementClone != null && element.Indivisible != "true";
            bool isElementCloned = targetElementClone == null;
            if (isElementCloned)
            {
                // Clones one copy, children included. SingleOrDefault throws if more than one unit
                // comes back.
                IList<DataUnit> cloneResult = DataOperators.CloneDataUnit(element, targetParent, 1, true, true, true);
                if (cloneResult != null)
                {
                    targetElementClone = cloneResult.SingleOrDefault();
                }
                if (targetElementClone == null)
                {
                    AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsErrCloning"), element);
                    return null;
                }
            }
            // Registered before ProcessValues, so references inside the subtree that point back at
            // this element resolve to the new target instead of recursing.
            AddToInsertedEquivalences(element, targetElementClone);
            // Elimina los children dinámicos del elemento clonado que no deben estar aún antes de procesar los valores para no generar elementos Auto
            if (element.Indivisible != "true")
            {
                // For divisible elements, every non-Attrib descendant with Config "Auto" is
                // removed from the target before values are written. This applies to a reused
                // existing target as well as to a clone.
                targetElementClone.GetAllChildrenDeep().Where(ch => !(ch is Attrib) && ch.Config == "Auto").ToList().ForEach(ch => DataOperators.RemoveDataUnit(ch));
            }

            // Success needs ProcessValues to return true and every writable attrib under the
            // target to satisfy its constraints.
            if (ProcessValues(element, targetElementClone, structureChildrenClonned, isElementCloned))
            {
                if (!targetElementClone.GetAllChildrenDeep().OfType<Attrib>().Any(at => at.ValKind != "RO" && !at.ConstraintsOK))
                {
                    return targetElementClone;
                }
            }
            AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsValuesError"), element);

            // Limpiar referencias añadidas del elemento que se ha cancelado la inserción
            insertedEquivalences.Remove(element);
            // Rollback walks backwards over the references added since the snapshot. For each one
            // also present in insertedEquivalences, the inserted destination unit is removed and
            // both dictionary entries are dropped.
            if (anteriorNumeroReferencias != referenceEquivalences.Count())
            {
                for (int i = referenceEquivalences.Count(); i > anteriorNumeroReferencias; i--)
                {
                    var referenceAdded = referenceEquivalences.ElementAt(i - 1);
                    if (insertedEquivalences.ContainsKey(referenceAdded.Key))
                    {
                        DataUnit referenceDataUnit = DataOperators.GetReferencedElement(referenceAdded.Value, destIED);
                        if (referenceDataUnit != null) DataOperators.RemoveDataUnit(referenceDataUnit, true, false);

                        // Eliminar del diccionario de referencias añadidas las que no se han podido procesar
                        referenceEquivalences.Remove(referenceAdded.Key);
                        insertedEquivalences.Remove(referenceAdded.Key);
                    }
                }
            }
            
            // Eliminar copia no procesada correctamente
            if (isElementCloned)
                DataOperators.RemoveDataUnit(targetElementClone, true, false);
            // Only a fresh clone is removed; a reused existing target keeps whatever values were
            // already written to it.
            return null;
        }

        public bool CopyElement(DataUnit sourceElement, bool tryToInsertChildren, DataUnit targetElement = null, bool showWarning = true)
        {
            // Returns true at once for a unit already copied, which ends reference cycles between
            // copied units.
            if (copiedEquivalences.ContainsKey(sourceElement)) return true;
            if (targetElement == null)
            {
                // With no explicit target, the destination parent is found (and its ancestors
                // added if needed). If the source parent was itself inserted and this unit is one
                // of its structural children, the target is matched by Id alone; otherwise
                // GetEquivalentChild decides.
                DataUnit destParent = GetTargetParentOfInsertingElement(sourceElement);
                if (destParent == null)
                {
                    if (showWarning)
                        AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsEquivNotFound"), sourceElement);
                    return false;
                }
                else if (insertedEquivalences.ContainsKey(sourceElement.Parent) && StructChildren(sourceElement.Parent).Contains(sourceElement))
                {
                    // Elementos que tienen el padre insertado, es un miembro de la organización
                    targetElement = destParent.getAllChildren.SingleOrDefault(child => child.Id == sourceElement.Id);
                }
                // Buscar el elemento equivalente
                else
                    targetElement = GetEquivalentChild(sourceElement, destParent);
            }
            // showWarning is false when ProcessValues copies a referenced unit, so a missing
            // equivalent there is silent.
            if (targetElement == null)
            {
                if (showWarning)
                    AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsEquivNotFound"), sourceElement);
                return false;
            }
            // Checked again because GetTargetParentOfInsertingElement can run ProcessValues on an
            // added ancestor, and that can copy this unit in the meantime.
            if (copiedEquivalences.ContainsKey(sourceElement)) return true;
            string newRef = DataOperators.GetReferenceToElement(targetElement, destIED);
            // Recorded before values are processed, so a reference inside the subtree that points
            // back at this unit resolves instead of recursing.
            copiedEquivalences.Add(sourceElement, newRef);
            if (!ProcessValues(sourceElement, targetElement, tryToInsertChildren))
            {
                AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsCopyError"), sourceElement);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Writes the source's values onto the target, recursing through children. Returns false on
        /// failure, and every exception is caught and becomes false. The root references are
        /// computed once at the top call and passed down unchanged.
        /// </summary>
        private bool ProcessValues(DataUnit source, DataUnit target, bool tryToInsertChildren, bool isClonedElement = false, string rootSourceRef = null, string rootTargetRef = null)
        {
            try
            {
                // The trailing '%' is trimmed so the root reference can be used as a prefix test
                // for values that point inside the copied subtree.
                rootSourceRef = rootSourceRef ?? DataOperators.GetReferenceToElement(source, source).TrimEnd('%');
                rootTargetRef = rootTargetRef ?? DataOperators.GetReferenceToElement(target, target).TrimEnd('%');
                // Reflected XML fields are copied for every unit, Attrib or not, before any other
                // step.
                CopyXMLAttribs(source, target);
                if (source is Attrib && target is Attrib)
                {
                    var attribSource = source as Attrib;
                    var attribDest = target as Attrib;
                    string valorOrigen = attribSource._value;
                    string valorDestino = valorOrigen;
                    bool valueIsRef = false;
                    bool destConfigIsAuto = attribDest.Config == "Auto";

                    // For an external source, a tImage value may be replaced by the copied image's
                    // value. A null result keeps the original value.
                    if (isExternalIED)
                    {
                        valorDestino = ProcessExternalFiles(attribSource, out valueIsRef, rootSourceRef, rootTargetRef) ?? valorOrigen;
                    }

                    // Si el valor del attrib contiene una referencia a otro Dataunit configurado
                    if (valorOrigen.StartsAndEndsWith("%") && !(valorOrigen.StartsWith(rootSourceRef) &&
                        (valorOrigen[rootSourceRef.Length] == DataOperators.IdsSeparator || valorOrigen[rootSourceRef.Length] == DataOperators.referencesDelimiter)))
                    {
                        // The value is wrapped in '%' and does not point inside the subtree being
                        // copied, that is, it is not the root prefix followed by IdsSeparator or
                        // referencesDelimiter. It is therefore a reference elsewhere; references
                        // inside the subtree are copied verbatim.
                        valueIsRef = true;
                        // A reference to exactly this PLC-root string is cleared on the target and
                        // counts as success.
                        if (valorOrigen == "%$.0.Programs%")
                        {
                            // En caso de referenciar al elemento raiz del PLC, no se realizará la copia.
                            attribDest.ResetAttrib();
                            return true;
                        }
                        // Any other reference that does not begin with "%$" is cleared and
                        // reported. It counts as a failure only when the attrib's Use is
                        // "required".
                        if (!valorOrigen.StartsWith("%$"))
                        {
                            AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsErrAddRef"), attribDest);
                            attribDest.ResetAttrib();
                            return attribDest.Use != "required";
                        }
                        // When the reference cannot be resolved in the source, a message is
                        // already added; the result is success only if the destination attrib is
                        // Auto.
                        var referenceUnitInSource = GetReferencedInSource(attribSource, valorOrigen);
                        if (referenceUnitInSource == null)
                        {
                            return destConfigIsAuto;
                        }
                        else
                        {
                            // The referenced unit is inserted, or an earlier result is reused, and
                            // its destination reference becomes the value. A failure here fails
                            // the whole unit.
                            if (IsInsertable(referenceUnitInSource))
                            {
                                if (!InsertReference(referenceUnitInSource, out valorDestino))
                                    return false;
                            }
                            else
                            {
                                // For an Auto destination attrib, the referenced unit goes into
                                // reprocessCopies together with this attrib.
                                // ProcessConfigAutoElements then copies it and writes its
                                // reference later.
                                if (destConfigIsAuto)
                                {
                                    // El attrib destino es auto, su valor dependerá de ciertos elementos dynamicos de este mismo equipo. No es interesante crear los elementos ahora, porque no se sabe si será necesario y mucho menos si su nombre es correcto sin mirar toda la estructura
                                    reprocessCopies.AddUnique(new Tuple<DataUnit, DataUnit, Attrib>(referenceUnitInSource, null, attribDest));
                                    return true;
                                }
                                else
                                {
                                    // Hay que crear una copia del elemento referenciado, ya que podría ser un elemento Fix o ser una categoria que no se puede añadir 
                                    CopyElement(referenceUnitInSource, false, null, false);
                                    // Takes whatever reference was recorded for the copied unit;
                                    // this is null if the copy found no equivalent.
                                    valorDestino = LookForSourceElementInProcessDictionaries(referenceUnitInSource);
                                }
                            }
                        }
                    }
                    // Writable attribs always receive the value. Read-only ("RO") ones are written
                    // only when the value was a reference (including a rewritten image path) and
                    // the destination attrib is not Auto.
                    if (attribDest.ValKind != "RO" || (valueIsRef && !destConfigIsAuto))
                    {
                        attribDest.Value = valorDestino;
                    }
                    return true;
                }
                // Non-attrib case: each child not yet copied is inserted, deferred or copied, and
                // a child's failure aborts the remaining siblings.
                foreach (DataUnit sourceChild in source.getAllChildren)
                {
                    if (!copiedEquivalences.ContainsKey(sourceChild))
                    {
                        // Insertar hijo
                        if (tryToInsertChildren && IsInsertable(sourceChild))
                        {
                            // The result is not checked, because InsertElement reports and rolls
                            // back its own failures.
                            InsertElement(sourceChild, target);
                        }
                        // Procesar hijos en diferido
                        else if (sourceChild.Config == "Auto")
                        {
                            // El valor es auto, dependerá de la estructura
                            reprocessCopies.AddUnique(new Tuple<DataUnit, DataUnit, Attrib>(sourceChild, target, null));
                        }
                        // Copiar hijo
                        else
                        {
                            // Copy path for a child that is neither inserted nor Auto.
                            DataUnit targetChildClone;
                            if (isClonedElement)
                            {
                                // En caso de elementos clonados (por tanto elementos que se han tenido que añadir completamente porque son Auto) se busca su equivalente por su nombre ya que este se ha modificado sin cambiar el Id del elemento 
                                DataUnit[] posibleClones = target.getAllChildren.Where(child => child.Name == sourceChild.Name).ToArray();
                                // A single child with the same name is taken directly. With
                                // several same-name children the Id decides; with none the result
                                // is null.
                                targetChildClone = posibleClones.Count() == 1 ? posibleClones.Single() : posibleClones.SingleOrDefault(child => child.Id == sourceChild.Id);
                            }
                            else
                            {
                                targetChildClone = GetEquivalentChild(sourceChild, target);
                            }
                            // The missing equivalent is reported unless the child is insertable
                            // and inserting was disabled; either way the child is skipped.
                            if (targetChildClone == null)
                            {
                                if (tryToInsertChildren || !IsInsertable(sourceChild))
                                {
                                    AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsErrEquivChild") + sourceChild.Id + " -> ", target);
                                }
                                continue;
                            }
                            // Recorded before recursing and removed again if the child fails, and
                            // that failure then propagates to the caller.
                            copiedEquivalences.Add(sourceChild, DataOperators.GetReferenceToElement(targetChildClone, destIED));
                            if (!ProcessValues(sourceChild, targetChildClone, tryToInsertChildren, isClonedElement, rootSourceRef, rootTargetRef))
                            {
                                copiedEquivalences.Remove(sourceChild);
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void ProcessHMIData(DataUnit element)
        {
            // Procesado previo al resto del equipo con el objetivo de detectar que ficheros de HMI deberán incluirse en el equipo destino
            element.GetAllChildrenDeep().OfType<Attrib>().ForEach(at => ProcessExternalFiles(at, out bool valuesAreRefs));
            // The units processed include the element itself, not only its descendants.
            foreach (var svg in element.GetAllChildrenDeep().ConcatSingle(element).OfType<SVG>())
            {
                if (svg.svgListElements != null)
                    svg.svgListElements.OfType<imgElement>().ForEach(im => CopyImageFile(im._href));

                // Every HMI data object whose name does not start with "HMIBackGround" is tested
                // against the stereotypes the destination HMI allows.
                var invalidHDOs = svg.HMIDataObjectList.Where(hmiDO=>!hmiDO.Name.StartsWith("HMIBackGround")).ToList();
                foreach (var hmiDO in invalidHDOs)
                {
                    if (!HMIDataObjMngr.TestStereotypeAllowed(destIED.HMI.HMIDataObjectsDesc, hmiDO.Stereotype, null))
                    {
                        // Removal changes the source SVG in place, before it is inserted or
                        // copied.
                        HMIDataObjMngr.RemoveHDOFromSvg(hmiDO, svg);

                        if (svg.svgListElements != null)
                        {
                            // ToList takes a snapshot, so items can be removed from
                            // svgListElements inside the loop.
                            foreach (var useEl in svg.svgListElements.OfType<useElement>().Where(useEl => useEl.objId == hmiDO.Id).ToList())
                            {
                                svg.svgListElements.Remove(useEl);
                            }
                        }
                        AddMessage(svg.Desc + " - Removed invalid HMI object: " + hmiDO.Desc);
                    }
                }
            }
        }

        private string ProcessExternalFiles(Attrib sourceAtt, out bool valueIsRef, string rootRefSource = null, string rootRefTarget = null)
        {
            // Only tImage attribs are handled. Every other attrib returns null, which tells
            // callers to keep the original value.
            valueIsRef = false;
            string finalValue = null;
            if (sourceAtt.Stereotype == "tImage")
            {
                try
                {
                    finalValue = CopyImageFile(sourceAtt._value);
                    if (finalValue != null && rootRefSource != null && rootRefTarget != null && rootRefSource != rootRefTarget)
                    {
                        // TrimStart with a char array strips any leading run of '%' and '$', so
                        // "%$abc" becomes "abc". If the copied value contains the source root,
                        // that part is replaced by the target root, and the value is then treated
                        // as a reference.
                        string sourceImageZIP = rootRefSource.TrimStart("%$".ToArray());
                        if (finalValue.Contains(sourceImageZIP))
                        {
                            string imageZIP = rootRefTarget.TrimStart("%$".ToArray());
                            finalValue = finalValue.Replace(sourceImageZIP, imageZIP);
                            valueIsRef = true;
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure is reported, and the caller falls back to the original value if
                    // nothing was produced.
                    AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsCopyError") + " " + sourceAtt._value);
                }
            }
            return finalValue;
        }

        private string CopyImageFile(string pathValue)
        {
            string finalValue = null;
            if (!string.IsNullOrEmpty(pathValue))
            {
                // The value is split on ':' and the last segment is the file name, matched without
                // regard to case. For example "a:b:Pic.PNG" looks up "pic.png". A found file is
                // copied to the temp directory, and the last segment is replaced by the copy's
                // file name, giving "a:b:<copy name>".
                string[] valueArray = pathValue.Split(':');
                int imageNameIndex = valueArray.Length - 1;
                string fileName = valueArray[imageNameIndex].ToLower();
                if (copiedImages.ContainsKey(fileName))
                {
                    finalValue = copiedImages[fileName];
                }
                else if (tempImagesFolderFiles != null)
                {
                    // SingleOrDefault throws if two listed files share the name ignoring case. A
                    // null or empty match leaves the result null.
                    string copyPath = tempImagesFolderFiles.SingleOrDefault(f => Path.GetFileName(f).ToLower() == fileName);
                    if (!string.IsNullOrEmpty(copyPath))
                    {
                        valueArray[imageNameIndex] = CYMEMEX_Path.ExtractFilenameFromFullPath(CYMEMEX_Path.CopyImageFile2TempDir(copyPath));
                        finalValue = string.Join(":", valueArray);
                        copiedImages.Add(fileName, finalValue);
                    }
                }
            }
            return finalValue;
        }

        private bool InsertReference(DataUnit sourceReferenced, out string targetRef)
        {
            // An earlier result from any dictionary wins; otherwise an existing equivalent is
            // searched, and only then is the unit inserted.
            targetRef = LookForSourceElementInProcessDictionaries(sourceReferenced);
            if (targetRef != null) return true;

            DataUnit foundTargetReferenced = null;
            DataUnit destParent = GetTargetParentOfInsertingElement(sourceReferenced);
            if (destParent != null)
            {
                foundTargetReferenced = GetEquivalentChild(sourceReferenced, destParent);
            }
            if (foundTargetReferenced == null)
            {
                // destParent may be null here, in which case InsertElement looks the parent up
                // again itself.
                foundTargetReferenced = InsertElement(sourceReferenced, destParent);
                if (foundTargetReferenced == null)
                {
                    AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsErrRefAdd"), sourceReferenced);
                    return false;
                }
            }
            targetRef = DataOperators.GetReferenceToElement(foundTargetReferenced, destIED);
            // Only reached when no dictionary held the unit, so this Add never sees a key it
            // already has.
            referenceEquivalences.Add(sourceReferenced, targetRef);
            
            return true;
        }

        private string LookForSourceElementInProcessDictionaries(DataUnit sourceReferenced)
        {
            // Precedence is inserted, then reference, then copied; null means the unit has not
            // been processed in this session.
            string targetRef = null;
            if (insertedEquivalences.ContainsKey(sourceReferenced))
            {
                targetRef = insertedEquivalences[sourceReferenced];
            }
            else if (referenceEquivalences.ContainsKey(sourceReferenced))
            {
                targetRef = referenceEquivalences[sourceReferenced];
            }
            else if (copiedEquivalences.ContainsKey(sourceReferenced))
            {
                targetRef = copiedEquivalences[sourceReferenced];
            }
            return targetRef;
        }

        /// <summary>
        /// Actualiza los atributos IntId con los valores de IntId y els del elemento target equivalente en el equipo destino
        /// </summary>
        public void UpdateElementsIntID()
        {
            // Does nothing unless the destination uses a dynamic model.
            if (!ExtMthdsICF.DynamicModel(destIED))
                return;

            insertedEquivalences.ForEach(res =>
            {
                if (!string.IsNullOrEmpty(res.Value))
                {
                    if (!string.IsNullOrEmpty(res.Key?.IntId))
                    {
                        DataUnit unitInserted = DataOperators.GetReferencedElement(res.Value, destIED);
                        // Passes the source IntId and the target's current IntId to SetIntID for
                        // each inserted pair with a non-empty reference and source IntId.
                        unitInserted?.SetIntID(res.Key.IntId, unitInserted.IntId);
                    }
                }
            });
            
            // DOIs de Generic ICF no tiene Id, se copian todas con el mismo IntId, las copias están ya en la lista principal de DOIs
            if (destIED.IEC61850Config?.UserDOIs != null)
            {
                // GroupBy keeps groups in first-seen order, and only the first DOI of each IntId
                // remains. For example, DOIs with IntIds 5, 5 and 7 become two: the first 5 and
                // the 7.
                destIED.IEC61850Config.UserDOIs.DOI = destIED.IEC61850Config.UserDOIs.DOI.GroupBy(x => x.IntId).
                    Select(at => at.First()).ToList();
            }
        }

        private DataUnit GetReferencedInSource(DataUnit source, string sourceRef)
        {
            // The reference is resolved relative to the given source unit; a failed lookup is
            // reported along with the reference text.
            DataUnit foundReferenced = DataOperators.GetReferencedElement(sourceRef, source);
            if (foundReferenced == null)
            {
                AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsErrRefInOrig") + sourceRef );
            }
            return foundReferenced;
        }

        /// <summary>
        /// Devuelve el elemento equivalente con el mismo Id que el elemento sourceElement dentro del nuevo árbol en el elemento destino establecido
        /// </summary>
        private static DataUnit GetElementWithSameID(DataUnit element, IED targetIED)
        {
            // Takes the element's reference relative to its own IED and resolves that same
            // reference in the target IED, so the result sits at the same path.
            IED sourceIED = ExtMethodsForDataunit.GetParent<IED>(element);
            DataUnit parentInTarget = DataOperators.GetReferencedElement(DataOperators.GetReferenceToElement(element, sourceIED), targetIED);
            return parentInTarget;
        }

        /// <summary>
        /// Busca el nodo padre equivalente en el equipo target asociado al padre del elemento proporcionado que será insertado. Inserta de forma recursiva los padres hasta encontrar el punto de insercion
        /// </summary>
        private DataUnit GetTargetParentOfInsertingElement(DataUnit sourceElement)
        {
            try
            {
                // Siblings of an already handled element reuse the target parent stored for their
                // shared source parent.
                if (addedParents.ContainsKey(sourceElement.Parent))
                    return addedParents[sourceElement.Parent];
                // The source ancestors up to the IED are stacked, with the one nearest the IED on
                // top. For example, with IED > A > B > C > element, the stack reads A, B, C from
                // the top.
                Stack<DataUnit> findPath = new Stack<DataUnit>();
                DataUnit auxSourceParent = sourceElement.Parent;
                while (!(auxSourceParent is IED))
                {
                    findPath.Push(auxSourceParent);
                    auxSourceParent = auxSourceParent.Parent;
                }
                // Leading ancestors with no Stereotype are fixed structure expected at the same
                // path in the target. In the example, A and B are popped, and B becomes the anchor
                // that GetElementWithSameID finds.
                while (findPath.Count > 0 && string.IsNullOrEmpty(findPath.Peek().Stereotype))
                {
                    auxSourceParent = findPath.Pop();
                }
                DataUnit modelParentInTarget = auxSourceParent.Parent is IED ? destIED : GetElementWithSameID(auxSourceParent.Parent, destIED);
                DataUnit auxParentClone = auxSourceParent is IED ? destIED : string.IsNullOrEmpty(auxSourceParent.Stereotype) ? GetElementWithSameID(auxSourceParent, destIED) : GetEquivalentChild(auxSourceParent, modelParentInTarget);

                // The remaining ancestors (C in the example) are each matched under the previous
                // target, or else added, and every result goes into addedParents.
                while (findPath.Count > 0)
                {
                    modelParentInTarget = auxParentClone;
                    auxSourceParent = findPath.Pop();
                    if (addedParents.ContainsKey(auxSourceParent))
                    {
                        auxParentClone = addedParents[auxSourceParent];
                    }
                    else
                    {
                        auxParentClone = GetEquivalentChild(auxSourceParent, modelParentInTarget);
                        if (auxParentClone == null)
                        {
                            // An insertable missing ancestor is added. An indivisible one is
                            // inserted whole; a divisible one is added bare with its stereotype,
                            // given its own values without children, and registered as inserted.
                            if (IsInsertable(auxSourceParent))
                            {
                                if (auxSourceParent.Indivisible == "true")
                                {
                                    auxParentClone = InsertElement(auxSourceParent, modelParentInTarget);
                                }
                                else
                                {
                                    auxParentClone = DataOperators.AddDataUnit(modelParentInTarget, auxSourceParent.Stereotype);
                                    if (auxParentClone != null)
                                    {
                                        ProcessValues(auxSourceParent, auxParentClone, false, true);
                                        AddToInsertedEquivalences(auxSourceParent, auxParentClone);
                                    }
                                }
                                if (auxParentClone == null)
                                {
                                    AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsErrAddParent"), sourceElement);
                                    return null;
                                }
                                auxParentClone.Desc = auxSourceParent.Desc;
                            }
                            else
                            {
                                // Es una organización base del Equipo Destino, como ALL o RACK, por lo que ya tiene que estar configurado en el equipo
                                auxParentClone = modelParentInTarget.getAllChildren.SingleOrDefault(child => child.Id == auxSourceParent.Id);
                            }
                        }
                        addedParents.Add(auxSourceParent, auxParentClone);
                    }
                }
                return auxParentClone;
            }
            catch (Exception)
            {
                // Any exception along the way becomes null, and callers report this as a missing
                // equivalent.
                return null;
            }
        }

        public static bool IsInsertable(DataUnit element)
        {
            // The unit must be user data and not Auto, and its parent must either have ValKind
            // "Set" or be user data itself. Parent must not be null.
            return IsUserData(element) && element.Config != "Auto" && (element.Parent.ValKind == "Set" || element.Parent.Userdata == "true");
        }

        private static bool IsUserData(DataUnit element)
        {
            return element.Userdata == "true";
        }

        private void ProcessLogic(Pou pou, IED ied)
        {
            if (CanAdmitPou(pou, destIED))
            {
                // A POU whose task Id is not among the destination's tasks is still inserted, with
                // a warning.
                if (destIED.ProgrammableLogic.ProgrammableLogicDef.Tasks.Tareas.All(tarea => tarea.Id != pou.Ztask))
                {
                    AddMessage(Translation.UITextLookupConverter.Traduccion("WARNING") + " " + Translation.UITextLookupConverter.Traduccion("ProgrammableLogicWrongTask") + " : " + pou.Name);
                }
                // Se formatean las entradas/salidas del POU para apuntar al elemento de lógica correspondiente del Equipo Destino
                FBDline[] fbdLines = pou.SourceFBD.FBDList.OfType<FBDline>().ToArray();
                // Only var boxes whose symbol is wrapped in '%' are rewritten; any that cannot be
                // resolved get the symbol "???".
                FBDvarbox[] varBoxs = pou.SourceFBD.FBDList.OfType<FBDvarbox>().Where(@var => @var.Symbol.StartsAndEndsWith("%")).ToArray();
                for (int i = 0; i < varBoxs.Length; i++)
                {
                    FBDvarbox varBox = varBoxs[i];
                    string varTargetRef = "???";
                    // Symbols are resolved relative to the IED paired with this POU.
                    DataUnit referencedTarget = GetReferencedInSource(ied, varBox.Symbol);
                    if (referencedTarget != null)
                    {
                        if (IsInsertable(referencedTarget))
                        {
                            if (!InsertReference(referencedTarget, out varTargetRef))
                                varTargetRef = "???";
                        }
                        else
                        {
                            // CopyElement also returns true for a unit copied earlier, so its
                            // recorded reference is reused.
                            varTargetRef = CopyElement(referencedTarget, false) ? copiedEquivalences[referencedTarget] : "???";
                        }
                    }
                    varBox.Symbol = varTargetRef;
                    // A var box is an output when some FBD line ends at it (its IdTo equals the
                    // box Id).
                    if (fbdLines.Any(line => line.IdTo == varBox.Id) && !varTargetRef.Equals("???")) // Es una salida del POU
                    {
                        DataUnit fbOutput = DataOperators.GetReferencedElement(varTargetRef, destIED);
                        // An output whose target has CanSetValue "false" is only reported;
                        // otherwise CanSetValue is set to the PLC-root reference string.
                        if (fbOutput.CanSetValue == "false")
                        {
                            string desc = string.Empty;
                            if (fbOutput is Item) desc = DataOperators.GetAttribByName_FromItem(fbOutput as Item, "Desc").Value.ToString();
                            else desc = fbOutput.Desc;
                            AddMessage(desc + " " + Translation.UITextLookupConverter.Traduccion("CannotBeAssignedToFBoutput"));
                        }
                        else
                        {
                            fbOutput.CanSetValue = "%$.0.Programs%";
                        }
                    }
                }

                // Si el POU ya existe entre los POUs del Equipo Destino, se renombra con una barra baja al final. Si se continua con esta problemática se ira añadiendo tantas barras bajas como sean necesarias.
                while (destIED.ProgrammableLogic.Programs.Pous.Any(p => p.Name == pou.Name))
                {
                    // The name gets a '_' added until it is unique. If "Main" and "Main_" already
                    // exist, the POU becomes "Main__", with one message per rename.
                    AddMessage(pou.Name + Translation.UITextLookupConverter.Traduccion("PartInsPouRenamed") + pou.Name + "_");
                    pou.Name += "_";
                }
                // The POU object itself, with its rewritten symbols and name, is added to the
                // destination.
                destIED.ProgrammableLogic.Programs.Pous.Add(pou);
            }
            else
            {
                AddMessage(Translation.UITextLookupConverter.Traduccion("PartInsErrOpcodes") + pou.Name);
            }
        }

        private static bool CanAdmitPou(Pou pou, IED iedDest)
        {
            // Allowed types come from each opcode's StratonName, with braces removed and the name
            // split on commas and trimmed, so "{ADD, SUB}" yields "ADD" and "SUB".
            List<string> listaAdmisibles = new List<string>();
            foreach (var opcode in iedDest.ProgrammableLogic.ProgrammableLogicDef.SupportedOpcodes.Opcodes)
            {
                string tipoFBD = opcode.StratonName;
                if (tipoFBD != null)
                {
                    tipoFBD = tipoFBD.Replace("{", "");
                    tipoFBD = tipoFBD.Replace("}", "");
                    string[] tipoFBDsSeparados = tipoFBD.Split(',');
                    listaAdmisibles.AddRange(tipoFBDsSeparados.Select(s => s.Trim()));
                }
            }
            // Every FBDbox type, trimmed, must match exactly, so a POU without boxes is always
            // admitted.
            return pou.SourceFBD.FBDList.OfType<FBDbox>().All(unFBD => listaAdmisibles.Contains(unFBD.Type.Trim()));
        }

        public static DataUnit GetEquivalentChild(DataUnit sourceElement, DataUnit targetParent, bool? isIndivisible = null)
        {
            // Returns the target child that corresponds to sourceElement, or null. Any exception
            // also gives null, for example from an Indivisible value that bool.Parse rejects or
            // from duplicate Ids in SingleOrDefault.
            try
            {
                DataUnit equivalent = null;
                if (sourceElement is Attrib)
                {
                    // Attribs match by Id. If the matched target attrib is an identifying element
                    // (IdElement not "false"), its identifying values must also match.
                    equivalent = targetParent.getAllChildren.OfType<Attrib>().SingleOrDefault(ch => ch.Id == sourceElement.Id);
                    if (equivalent != null && equivalent.IdElement != "false")
                    {
                        equivalent = CompareElements(sourceElement, equivalent) ? equivalent : null;
                    }
                    return equivalent;
                }
                // The indivisibility decided at the top call is forwarded to every recursive child
                // check.
                bool isFinalIndivisible = isIndivisible ?? bool.Parse(sourceElement.Indivisible);
                bool elementHasIdElements = isFinalIndivisible == false;
                List<DataUnit> possibleEquivalents = new List<DataUnit>();

                // A unit with a Stereotype can match any target child of that stereotype; a unit
                // without one can only match the child with the same Id.
                if (!string.IsNullOrEmpty(sourceElement.Stereotype))
                {
                    possibleEquivalents = targetParent.getAllChildren.Where(ch => ch.Stereotype == sourceElement.Stereotype).ToList();
                }
                else
                {
                    DataUnit sameIdChild = targetParent.getAllChildren.SingleOrDefault(child => child.Id == sourceElement.Id);
                    if (sameIdChild != null)
                    {
                        possibleEquivalents.Add(sameIdChild);
                    }
                }

                // Only the first candidate is checked for identifying elements. When it has none,
                // the Id alone decides among the candidates.
                if (possibleEquivalents.Any() && ContainsIdElement(possibleEquivalents.First(), elementHasIdElements))
                {
                    // existen varios candidatos a equivalente, o existen elementos IdElement en la lista
                    foreach (DataUnit possibleEquiv in possibleEquivalents)
                    {
                        // Buscar que el candidato a equivalente sea coincidente, tenga el mismo ID o igual valor de algunos de sus XML attribs de identificación.
                        if ((possibleEquiv.IdElement == "false") || CompareElements(possibleEquiv, sourceElement))
                        {
                            // Comprobar que todos los elementos de la jerarquía esten también en la jerarquía del target
                            var descendantToCheck = elementHasIdElements ? StructChildren(sourceElement) : sourceElement.getAllChildren;
                            // A candidate is accepted only if every child checked (structural
                            // children for divisible units, all children otherwise) has an
                            // equivalent under it; the first such candidate wins.
                            if (descendantToCheck.All(ch => GetEquivalentChild(ch, possibleEquiv, isFinalIndivisible) != null))
                            {
                                equivalent = possibleEquiv;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    equivalent = possibleEquivalents.SingleOrDefault(child => child.Id == sourceElement.Id);
                }
                return equivalent;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        ///     Función que comprueba si la unidad de información indicada es equivalente a esta comparando los elementos que se
        ///     ocupen de la identificación del elemento
        /// </summary>
        private static bool CompareElements(DataUnit element1, DataUnit element2)
        {
            // Identifying XML attribute names come from element1, or from element2 if element1 has
            // none, and all of them must have equal values. Without such names, two Attribs
            // compare values trimmed and without regard to case, so " abc" equals "ABC". Anything
            // else is not equal.
            string[] xmlAttribs = element1.IdElementXmlAttribs() ?? element2.IdElementXmlAttribs();
            if (xmlAttribs != null)
            {
                // Se compara con los atributos XML
                return xmlAttribs.All(attribName => element1.GetXmlPropertyValue(attribName) == element2.GetXmlPropertyValue(attribName));
            }
            var at1 = element1 as Attrib;
            if (at1 != null)
            {
                Attrib at2 = element2 as Attrib;
                if (at2 != null)
                {
                    return at1.Value.ToString().ToUpper().Trim().Equals(at2.Value.ToString().ToUpper().Trim());
                }
            }
            return false;
        }

        private static bool ContainsIdElement(DataUnit element, bool onlyStructureChildren)
        {
            // The element itself always counts, together with either its deep structural children
            // or all descendants.
            IEnumerable<DataUnit> children = onlyStructureChildren ? StructChildren(element, true) : element.GetAllChildrenDeep();
            return element.AsEnumerable().Concat(children).Any(ch => ch.IdElement != "false");
        }

        /// <summary>
        ///     Función que devuelve los hijos de esta unidad de información que lo atañen estructuralmente
        /// </summary>
        private static IEnumerable<DataUnit> StructChildren(DataUnit dataUnit, bool deep = false)
        {
            // With a structured stereotype model, only children whose Id also appears among the
            // model's children count, sorted by Id. Without a model, all children count except
            // user-data SVGs, and deep mode recurses the same way.
            var structElement = dataUnit.StructuredStereotypeModel();
            if (structElement != null)
            {
                // Obtiene los hijos de este campo que no tendrán un doble atrás en su modelo (ya que este será añadido más adelante)
                var fixedChildrenIds = structElement.getAllChildren.Select(ch => ch.Id).ToArray();
                var structChildren = dataUnit.getAllChildren.Where(ch => fixedChildrenIds.Contains(ch.Id)).OrderBy(ch => ch.Id).ToList();
                return deep ? structChildren.Concat(structChildren.SelectMany(ch => StructChildren(ch, true))) : structChildren;
            }
            return deep ? dataUnit.getAllChildren.Concat(dataUnit.getAllChildren.SelectMany(ch => StructChildren(ch, true))).Where(ch => !(ch is SVG) || ch.Userdata != "true") :
                dataUnit.getAllChildren.Where(ch => !(ch is SVG) || ch.Userdata != "true");
        }

        /// <summary>
        ///     Función que copia los atributos XML que no dependen de la inserción
        /// </summary>
        private void CopyXMLAttribs(DataUnit sourceDU, DataUnit targetDU)
        {
            // Reflection copies each listed field; a null value in the source leaves the target's
            // field as it was.
            foreach (var pair in xmlAttribs)
            {
                var value = pair.Value.GetValue(sourceDU);
                if (value != null)
                    pair.Value.SetValue(targetDU, value);
            }
        }

        /// <summary>
        ///     Función que elimina un attrib XML de la compartición
        /// </summary>
        /// <param name="attrib"></param>
        public void AddXMLAttribException(string attrib)
        {
            // Single throws if the name is not a DataUnit field or was already removed. Only
            // insertions made after the call are affected.
            xmlAttribs.Remove(DataUnit.DataUnitFieldInfos.Single(fi => fi.Key == attrib));
        }

        /// <summary>
        ///     Función que añade una equivalencia de inserción para el DataunitSource dado
        /// </summary>
        /// <param name="sourceDataUnit"></param>
        /// <param name="targetDataUnit"></param>
        public void AddToInsertedEquivalences(DataUnit sourceDataUnit, DataUnit targetDataUnit)
        {
            // Stores the target's reference relative to the destination IED; Dictionary.Add throws
            // if the source is already registered.
            insertedEquivalences.Add(sourceDataUnit, DataOperators.GetReferenceToElement(targetDataUnit, destIED));
        }

        public void AddMessage(string message, DataUnit element)
        {
            // The element's chained parent descriptions are appended, so the message shows where
            // the unit sits.
            AddMessage(message + DataOperators.GetChainedParentsDesc(element));
        }

        public void AddMessage(string message)
        {
            // Invoke blocks the caller until the UI thread has added the text.
            UIDispatcher.Invoke(() =>
            {
                ListaAvisosUsuario.Add(message);
            });
        }
    }
}
