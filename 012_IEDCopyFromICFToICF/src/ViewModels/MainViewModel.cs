/*
 * Copies selected IED positions from an external ICF model into the IED group of a target UCS. The
 * constructor resolves the target's IED group and signal groups and collects one IEDVM per IED
 * found under each SCU of the external model. StartCopyCommand runs the copy on a
 * BackgroundWorker. For each selected position, the worker clones the IED, copies its signal items
 * and copies its protocol references through a shared DataInsert. The worker records the outcome
 * in the success and messageError fields, which FinishOPeration reads on completion to report the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Wpf.Commands;
using Cymemex.Common.Infrastructure.UIHelpers;
using Cymemex.Common.Infrastructure;
using System.ComponentModel;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Operators;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary.Translation;
using Translation = Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.Views;
using ConfigToolCommons;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace IEDCopyFromICFToICF.ViewModels
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Reference paths resolved with DataOperators.GetReferencedElement against either the
        /// target UCS or a source position.
        /// </summary>
        public struct Consts
        {
            public const string IEDNameAttrib = "IED_name";
            public const string IEDIdAttrib = "IED_id";
            public const string TagIEDAttrib = "Tag_IED";
            public const string IEDControlAttrib = "IED_control";

            public const string RefToDBData = "%$.Resources.SubstDataBase";

            /// <summary>
            /// Seven signal-group paths in a fixed order. The constructor resolves them against the
            /// target UCS and CopySignalGroups resolves them against each source position, so
            /// groups from both sides are paired by Name.
            /// </summary>
            public static readonly string[] SubstSignalGroupsRefs = { Consts.RefToDBData + ".SubstDigSig.SubstSingleDig%",
                                                                       Consts.RefToDBData + ".SubstMEAs.SubstMEAs%",
                                                                       Consts.RefToDBData + ".SubstDigCounters.SubstDigCounters%",
                                                                       Consts.RefToDBData + ".SubstDigCmds.SubstDigCmdsResGrp%",
                                                                       Consts.RefToDBData + ".SubstISSs.SubstISSs%",
                                                                       Consts.RefToDBData + ".SubstISMs.SubstISMs%",
                                                                       Consts.RefToDBData + ".EscriturasMandosRefGrp.EscriturasMandosResGrp%" };

        }

        private bool _busy = false;

        private string _busyContent;

        private DelegateCommand startCopyCommand;

        /// <summary>
        /// One entry per path in SubstSignalGroupsRefs, in the same order. CopySignalGroups finds
        /// the receiving subgroup for each copied signal group here.
        /// </summary>
        private readonly IList<ResourceGroup> targetSubstSignals;

        /// <summary>
        /// IED group of the target UCS. Every cloned position is created in this group, and new Ids
        /// are drawn from it.
        /// </summary>
        public RsGroup iedsGroup;

        private IED targetUCS;

        /// <summary>
        /// Written by the worker thread in CopyIEDsDataSinc and read in RunWorkerCompleted.
        /// Together with messageError it is the only channel for the outcome.
        /// </summary>
        private bool success = false;

        /// <summary>
        /// A single DataInsert built for the target UCS and shared by all positions copied in this
        /// instance, so equivalences registered in CopyPosition are still available to the later
        /// signal and reference copies.
        /// </summary>
        private readonly DataInsert inserter;

        /// <summary>
        /// Collects one "\r\n"-prefixed line per position that could not be added. A non-empty
        /// value turns a success report into an incomplete-operation report.
        /// </summary>
        private string messageError = string.Empty;


        /// <summary>
        /// Builds the position list from every SCU in icfExterno. If there are no SCUs,
        /// IEDPositions stays null, and CanCopyIED treats that as nothing to copy.
        /// </summary>
        public MainViewModel(ICFModel icfExterno, IED targetIED, string fileName)
        {
            targetUCS = targetIED;

            // Both Single calls throw unless the header has exactly one ConfigInfo group with
            // exactly one configName attribute.
            this.ConfigName = fileName + "  -  " + icfExterno.Header.Info.Groups.Single(grp => grp.Name == "ConfigInfo").Attributes.Single(at => at.Id == "configName").Value;

            this.iedsGroup = DataOperators.GetReferencedElement("%$.References.IEDRefGrp.IEDs.IEDGrp%", targetUCS, false, true) as RsGroup;
            // The cast with "as" yields null entries for paths that do not resolve to a
            // ResourceGroup.
            this.targetSubstSignals = MainViewModel.Consts.SubstSignalGroupsRefs.Select(rf => DataOperators.GetReferencedElement(rf, targetUCS, false, true) as ResourceGroup).ToList();
            
            // Localizaicón de porciciones de IEDs del UCS
            var icfIeds = icfExterno.IEDs.Where(ied => ied.IEDType == "SCU");
            // Each SCU contributes its own IED group items, tagged with that SCU's Desc. For
            // example, SCUs with 3 and 2 positions give a list of 5 positions in SCU order.
            foreach (var scu in icfIeds)
            {

                // Todas las posiciones deben tener un Name y un Id diferente del resto que ya existen en el ICF destino
                var posiciones = ((DataOperators.GetReferencedElement("%$.References.IEDRefGrp.IEDs.IEDGrp%", scu, false, true) as RsGroup).Items).Select(it => new IEDVM(it, this, scu.Desc));

                // Se cargan las Posiciones en una colección
                if (IEDPositions == null || IEDPositions.Count == 0)
                {
                    // primera carga
                    this.IEDPositions = posiciones.ToList();
                } else {
                    // segunda o sucesiva carga
                    this.IEDPositions = IEDPositions.Concat(posiciones).ToList();
                }
            }

            // Created after the positions are loaded. Its second argument is true.
            this.inserter = new DataInsert(targetUCS, true);

        }


        /// <summary>
        /// Null until the first SCU is processed. The list is replaced, not mutated, on each SCU.
        /// </summary>
        public IList<IEDVM> IEDPositions { get; private set; }

        public string ConfigName { get; private set; }


        public bool Busy
        {
            get { return _busy; }
            set
            {
                _busy = value;
                OnPropertyChanged("Busy");
            }
        }

        public string BusyContent
        {
            get { return _busyContent; }
            set
            {
                _busyContent = value;
                OnPropertyChanged("BusyContent");
            }
        }

        public ICommand StartCopyCommand
        {
            // Created lazily on first access, so the same command instance and its CanCopyIED
            // predicate are reused.
            get { return startCopyCommand ?? (startCopyCommand = new DelegateCommand(CopyIEDsData, CanCopyIED)); }
        }

        private bool CanCopyIED()
        {
            // Enabled only when at least one position is selected and, for every selected
            // position, the NewName and NewID lookups through the IEDVM string indexer return null
            // or empty.
            return IEDPositions != null && IEDPositions.Any(pos => pos.IsSelected) && IEDPositions.Where(pos => pos.IsSelected).All(pos => string.IsNullOrEmpty(pos["NewName"]) && string.IsNullOrEmpty(pos["NewID"]));
        }

        /// <summary>
        /// Runs on the UI thread. It disables the main window and sets Busy before starting the
        /// worker, and FinishOPeration undoes both.
        /// </summary>
        private void CopyIEDsData()
        {
            // Desktop View Swapping
            GlobalCommands.EnableWindow(GlobalVariables.GetAppWindowHandler(), false);

            BackgroundWorker bwkr = new BackgroundWorker();
            bwkr.DoWork += (o, ea) =>
            {
                // Runs off the UI thread. This is why CopyIEDsDataSinc marshals its warning dialog
                // through the Dispatcher.
                CopyIEDsDataSinc();
            };
            bwkr.RunWorkerCompleted += (o, ea) =>
            {
                // Passes the shared fields as they were left by the worker.
                FinishOPeration(this.success, this.messageError);
            };
            this.Busy = true;
            bwkr.RunWorkerAsync();
        }

        /// <summary>
        /// Does the copy for all selected positions. A failure on one position is recorded in
        /// messageError and the loop moves on. Any exception outside the per-position handling
        /// makes the whole run unsuccessful.
        /// </summary>
        private void CopyIEDsDataSinc()
        {
            // Reset here so that a second run does not report the previous run's errors.
            success = false;
            messageError = string.Empty;
            var oldCursor = MouseExt.SafeOverrideCursor();
            MouseExt.SafeOverrideCursor(Cursors.Wait);

            // Constraint checks and reference checks on removal are turned off for the bulk copy
            // and turned back on in the finally block. This holds whether or not the copy throws.
            DataOperators.ConstraintsEnabled = false;
            DataOperators.CheckReferencesOnRemoveDataUnitEnabled = false;

            // Posiciones seleccionadas
            var selectedPositions = IEDPositions.Where(pos => pos.IsSelected).ToList();

            // para poder acceder class scope
            var insertedPositions = new List<Item>();

            try
            {
                GenericAppStatusInfo.Instance.UpdateAppStatusW("Copy IED");
                GenericAppStatusInfo.Instance.UpdateBarVisibilityW("Visible");

                // For each position: save NewName, set a fixed name on the source model's
                // IED_name, clone, copy signals and references, and then put the source name back
                // to pos.Name.
                foreach (var pos in selectedPositions) // (Cada posición en undata.IED_128(D))
                {
                    //Guarda valores a restaurar
                    GenericAppStatusInfo.Instance.UpdateProgressBarW(0);
                    GenericAppStatusInfo.Instance.UpdateDetailW(pos.Name);
                    string oldName = pos.NewName;
                    // The new value is written to the source model on the next line before
                    // cloning, so the clone starts with it.
                    pos.NewName = "casdckncadj"; // evitar repetido cuando se copia la posición pues será 
                                                 //    insertido directamante en (1) para
                                                 // evitar !posible! problema por nombre repetido
                    pos.ModelIED.GetAttribByName(MainViewModel.Consts.IEDNameAttrib).Value = pos.NewName;

                    Item newPos;

                    // When cloning fails, newPos may still have been assigned. The else branch
                    // removes it if so.
                    if (CopyPosition(pos, out newPos))
                    {
                        try
                        {
                            GenericAppStatusInfo.Instance.UpdateDetailW(pos.Name + " - References");
                            // Short-circuit evaluation means references are copied only after
                            // every signal group has been copied. If either step fails, the clone
                            // is removed.
                            if (CopySignalGroups(pos) && InsertReferenceInstance(pos, newPos))
                            {
                                insertedPositions.Add(newPos);
                                // Restaura el nuevo nombre de la posición en la ICF copiada
                                newPos.GetAttribByName(MainViewModel.Consts.IEDNameAttrib).Value = oldName;
                            }
                            else
                            {
                                messageError += "\r\n" + Translation.UITextLookupConverter.Traduccion("UnableToAddPosition") + ": " + pos.Name + "." +
                                        Translation.UITextLookupConverter.Traduccion("ProblemsInsertingReferencedElement");
                                DataOperators.RemoveDataUnit(newPos, true);
                            }
                        }
                        catch
                        {
                            // An exception from the signal or reference copy discards the clone
                            // and records the position as not added.
                            if (newPos != null)
                            {
                                DataOperators.RemoveDataUnit(newPos, true);
                                messageError += "\r\n" + Translation.UITextLookupConverter.Traduccion("UnableToAddPosition") + ": " + pos.Name;
                            }
                        }
                    }
                    else
                    {
                        if (newPos != null)
                        {
                            DataOperators.RemoveDataUnit(newPos, true);
                        }
                        messageError += "\r\n" + Translation.UITextLookupConverter.Traduccion("UnableToAddPosition") + ": " + pos.Name;
                    }
                    //restaura valores a original pos
                    pos.ModelIED.GetAttribByName(MainViewModel.Consts.IEDNameAttrib).Value = pos.Name;
                }


                //actualiza routings, datapoints, iedconnections y grafos
                SIPCOMngr.UpdateSIPCOHMIDataObjects();
                // Run once after all positions rather than once per position.
                SVGManager.UpdateSIPCOGraph();

               
                success = true;
            }
            catch (Exception)
            {
                success = false;
                // error tratado centralmente
            }
            finally
            {
                DataOperators.ConstraintsEnabled = true;
                DataOperators.CheckReferencesOnRemoveDataUnitEnabled = true;

                MouseExt.SafeOverrideCursor(oldCursor);

                if (success)
                {
                    var warnings = new List<string>();

                    foreach (var newPosicionInsertada in insertedPositions)
                    {
                        // Error entries added to ContErrores after this count belong to the
                        // position being checked. For example, a count of 10 rising to 12 gives
                        // two warnings prefixed with that position's IED_name.
                        int cont = CentralConsoleAndErrorManager.ContErrores.Count;
                        var posName = newPosicionInsertada.GetAttribByName(MainViewModel.Consts.IEDNameAttrib).Value;

                        // Evaluating ConstraintsOK on every child whose ValKind is not "RO" is the
                        // step that adds any new entries to ContErrores.
                        bool errores = newPosicionInsertada.GetAllChildrenDeep().Where(child => child.ValKind != "RO").Count(child => !child.ConstraintsOK) > 0;

                        for (int i = cont; i < CentralConsoleAndErrorManager.ContErrores.Count; i++)
                        {
                            CentralConsoleAndErrorManager.privateErrorSet warn = CentralConsoleAndErrorManager.ContErrores[i];
                            warnings.Add(posName + " - " + warn.Message);
                        }
                    }

                    if (warnings.Any())
                    {
                        // The summary line is appended after the warnings. Three warnings give a
                        // four-entry list ending with "3 " followed by the translated "Warnings".
                        var warnsTitle = warnings.Count.ToString() + " " + Translation.UITextLookupConverter.Traduccion("Warnings");
                        warnings.Add(warnsTitle);
                        // The worker thread cannot create windows for the UI, so the dialog is
                        // shown through the application Dispatcher, which blocks the worker until
                        // it closes.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            var vi = new VentAvisoImport("IEDCopyWindow", warnings, false, null);
                            vi.Owner = Application.Current.MainWindow;
                            vi.ShowDialog();
                        }));
                    }
                }
            }

        }

        /// <summary>
        /// Returns false only when the clone is not an Item. CloneDataUnit must return exactly one
        /// element, or Single throws to the caller's catch.
        /// </summary>
        private bool CopyPosition(IEDVM position, out Item newPos)
        {
            // Posición origen 
            // Se crea una copia de la posición encontrada
             newPos = DataOperators.CloneDataUnit(position.ModelIED, iedsGroup, 1, false, false, false).Single() as Item;
            if (newPos == null)
                return false;

            // Se le asigna un nuevo Id y un nuevo orden a la nueva posición dentro del IEDitem.GetParent<RsGroup>()
            newPos.Id = DataOperators.GetNextID(iedsGroup);
            DataOperators.SetNextOrderNumber(newPos);

            // Atributo IED_id
            newPos.GetAttribByName(Consts.IEDIdAttrib)._value = position.NewID.ToString();

            // Clonación de elementos referenciados a elementos del IEDUnderTest
            // se elimina el atributo para que el proceso siguiente lo reinserte 
            newPos.ComplexAttributes.SingleOrDefault(cat => cat.Name == "ReferencesList")?.Attributes.ToList().ForEach(at => { DataOperators.RemoveDataUnit(at); });

            // Insertar objeto (siempre a nivel 1 en la clase IEDs), genera resúmenes y recoloca nuevo elemento
            DataOperators.InsertDataUnit(newPos, true);

            // Actualiza valores en el inserter para que referencien a elementos insertados
            inserter.AddToInsertedEquivalences(position.ModelIED, newPos);

            return true;
        }

        /// <summary>
        /// For each signal-group path, finds the source subgroup and the target subgroup whose Tag
        /// equals position.NewName and inserts every item of the source into the target. Any
        /// exception, such as a Single finding zero or several matches, returns false.
        /// </summary>
        private bool CopySignalGroups(IEDVM position)
        {
            try
            {
                // Se realiza la copia de cada grupo señales y de los grupos Lógicos si lo hubiera, evitando repetidos
                var signalResGroups = MainViewModel.Consts.SubstSignalGroupsRefs.Select(rf => DataOperators.GetReferencedElement(rf, position.ModelIED, false, true) as ResourceGroup).ToList();
                foreach (ResourceGroup signalResGroup in signalResGroups)
                {
                    GenericAppStatusInfo.Instance.UpdateDetailW(position.Name + " - " + signalResGroup.Desc);

                    var IEDInUCS = targetSubstSignals.Single(grp => grp.Name == signalResGroup.Name).getAllChildren.Single(gr => gr.Tag == position.NewName);
                    var SUBSInUCS = signalResGroup.Groups.Single(gr => gr.Tag == position.NewName);

                    int i = 1;
                    int count = SUBSInUCS.Items.Count;

                    foreach (Item li in SUBSInUCS.Items)
                    {
                        // The progress uses integer division. With 4 items it reports 25, 50, 75
                        // and 100. An empty subgroup skips the loop, so count is never used as a
                        // divisor.
                        GenericAppStatusInfo.Instance.UpdateProgressBarW((i++ * 100) / count);
                        inserter.InsertElement(li, IEDInUCS);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Pairs each ReferencesList attribute of the source IED with the attribute of the same Id
        /// in newPosition. It resolves both references and copies the source element's content into
        /// the element the copy references. A source without a ReferencesList needs nothing and
        /// succeeds.
        /// </summary>
        private bool InsertReferenceInstance(IEDVM position, Item newPosition)
        {
            try
            {
                var refs_Orig = position.ModelIED.ComplexAttributes.SingleOrDefault(at => at.Name == "ReferencesList");

                if (refs_Orig == null)
                    return true;

                var refs_Copia = newPosition.ComplexAttributes.SingleOrDefault(at => at.Name == "ReferencesList");

                foreach (var protocoloRefAttr in refs_Orig.Attributes)
                {
                    var elementoReferenciado = DataOperators.GetReferencedElement(protocoloRefAttr._value, position.ModelIED, false, true);
                    var elementoReferenciadoCopia = DataOperators.GetReferencedElement(refs_Copia.Attributes.SingleOrDefault(at => at.Id == protocoloRefAttr.Id)._value, newPosition, false, true);

                    //Genérico (también al inserter) para listEditor que use Protocolos en otro apartado de EXP o con otras referencias
                     inserter.CopyElement(elementoReferenciado, true, elementoReferenciadoCopia, true);

                    // Analizado caso EXP (exTechnology, ex103ProtocolClient, ex104ProtocolClient, exDnp3ProtocolClient) y no tiene derivador de señal ni referencias
                    // En caso de que hubiera que tenerlo, estudiar caso a caso si copa a los protocolos directamente o sólo a references derivados a protocolos


                    if (elementoReferenciadoCopia == null)
                    {
                        // Stops at the first reference that resolves to nothing in the copy. The
                        // caller then removes the whole clone.
                        return false;
                    }

                }
            }
            catch (Exception)
            {
                // Reports to the central error manager before returning false, so the caller
                // discards the clone.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error copying protocol references for position: " + position.Name);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on the UI thread. Message selects between four dialogs: plain success, success with
        /// the listed positions that failed, a plain error, and an error showing the collected
        /// message.
        /// </summary>
        private void FinishOPeration(bool success, string Message = "")
        {
            GlobalCommands.EnableWindow(GlobalVariables.GetAppWindowHandler(), true);
            GenericAppStatusInfo.Instance.Reset();

            this.Busy = false;

            if (success)
            {
                if (string.IsNullOrEmpty(Message))
                    MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("OperationSuccess"), "", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                else
                    MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("OperationSuccess") + " " + UITextLookupConverter.Traduccion("ExceptFor") + ": \r\n" + Message,
                                                                    UITextLookupConverter.Traduccion("OperationIncomplete"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                if (string.IsNullOrEmpty(Message))
                    MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("OperationError"), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                else
                    MessageBox.Show(Application.Current.MainWindow, Message, UITextLookupConverter.Traduccion("OperationError"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
    }
}
