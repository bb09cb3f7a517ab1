using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary;
using static Cymemex.Common.ResourceLibrary.Constants;

namespace CYMEMEX.DrameNia.Editor
{
    //----------------------------------------------------------------------------
    // Manage UnDo-ReDo operations
    //----------------------------------------------------------------------------
    public class UnDoRedo
    {
        private DrawingSurface _Container;
        public DrawingSurface Container { get { return _Container; } set { _Container = value; } }

        //----------------------------------------------------------------------------
        // UnDo-Redo Stacks
        //----------------------------------------------------------------------------
        private SemiStack<ICommand> _Undocommands = new SemiStack<ICommand>();
        private SemiStack<ICommand> _Redocommands = new SemiStack<ICommand>();
        private Button _UndoButton = null;
        private Button _RedoButton = null;

        //----------------------------------------------------------------------------
        public void Clear()
        {
            EmptyUndoRedoQueues();
            // After this call the stacks are null, so any further Undo, Redo or Insert call on
            // this instance throws; the object is not meant to be reused.
            _Undocommands = null;
            _Redocommands = null;
            _Container = null;
            _UndoButton = null;
            _RedoButton = null;
        }

        //----------------------------------------------------------------------------
        public void Bind2Buttons(Button undo, Button redo)
        {
            _UndoButton = undo;
            _RedoButton = redo;
            // Both buttons start disabled because a freshly bound editor has no history to move
            // through.
            DisableRedoButton();
            DisableUndoButton();
        }

        //----------------------------------------------------------------------------
        // Habilita-Deshabillita botones Redo-Undo
        //----------------------------------------------------------------------------
        public void DisableRedoButton()
        {
            if (_RedoButton != null)
            {
                // Lowered opacity gives a visible disabled look on top of IsEnabled, which alone
                // may not change the custom button's appearance.
                _RedoButton.Opacity = 0.40;
                _RedoButton.IsEnabled = false;
            }
        }

        //----------------------------------------------------------------------------
        public void EnableRedoButton()
        {
            if (_RedoButton != null)
            {
                _RedoButton.Opacity = 1.0;
                _RedoButton.IsEnabled = true;
            }
        }

        //----------------------------------------------------------------------------
        public void DisableUndoButton()
        {
            if (_UndoButton != null)
            {
                _UndoButton.Opacity = 0.40;
                _UndoButton.IsEnabled = false;
            }
        }

        //----------------------------------------------------------------------------
        public void EnableUndoButton()
        {
            if (_UndoButton != null)
            {
                _UndoButton.Opacity = 1.0;
                _UndoButton.IsEnabled = true;
            }
        }
        
        //----------------------------------------------------------------------------
        // Efectua la primera de las operaciones en la cola Redo (Top : LIFO)
        //----------------------------------------------------------------------------
        public void Redo(int levels)
        {
            int ret;
            int i;
            // Each pass undoes or redoes one user-level step, which may itself be a linked group
            // of several commands.
            for (i=1; i<= levels ; i++)
            {
                if (_Redocommands.Count() != 0)
                {
                    // cmdGrupos holds the group size taken from the first command in the group
                    // that returns more than 1; it is reset for each level.
                    int cmdGrupos = 0;
                    do
                    {
                        ICommand command = _Redocommands.Pop(); //obtenemos el comando
                        ret = command.Execute(); //ejecutamos la operación correspondiente guardada en el comando
                        // A return of -1 stops the current group; the failed command has already
                        // been popped and is not pushed to the other stack, so it leaves the
                        // history.
                        if (ret == -1)
                        {
                            if (command.Elemts != null && command.Elemts.Count()>0)
                                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unable to redo Command: " + command.GetNameOp() + " Object: " + command.Elemts[0].elem.Name);
                            break;
                        }
                        if (ret != 1)
                            if (cmdGrupos == 0)
                                cmdGrupos = ret;
                        // Stores the position from the other end of the group so the same walk
                        // works in the opposite direction. Example: a group of 3 returns 3, 2, 1
                        // while being redone, giving levels 1, 2, 3 on the undo stack, so undo
                        // meets 3 first and again walks the whole group.
                        command.SetLevelInMultilevel(cmdGrupos - ret +1);
                        _Undocommands.Push(command); //pasamos el comando a la cola de UnDos
                    } while (ret > 1 && _Redocommands.Count()>=1);
                }
                else
                {
                    // An empty stack only beeps; the remaining levels still loop and beep again.
                    System.Media.SystemSounds.Beep.Play(); //señal de alarma no hay ReDos
                }                
            }
            if (_Redocommands.Count() == 0)
                DisableRedoButton();
            if (_Undocommands.Count() != 0)
                EnableUndoButton();
            // The page is marked modified even when nothing was redone, and _Container must be set
            // or this line throws.
            _Container.drPage.isModified = true;
            TracerScreen.WriteLine("]]Redo");

        }

        //----------------------------------------------------------------------------
        // Deshace la primera de las operaciones en la cola Undo (Top : LIFO)
        //----------------------------------------------------------------------------
        public void Undo(int levels)
        {
            TracerScreen.WriteLine("[[Undo");
            TracerScreen.WriteLine("\tlevels={0}", levels);

            int ret;
            int i;
            for (i=1; i<= levels ; i++)
            {
                TracerScreen.WriteLine("\t_Undocommands.Count()={0}", _Undocommands.Count());
                if (_Undocommands.Count() != 0)
                {
                    int cmdGrupos = 0;
                    do
                    {
                        ICommand command = _Undocommands.Pop(); //obtenemos el comando
                        // Stores the name only for tracing; the same name is also asked for again
                        // in the log lines.
                        string ss = command.GetNameOp();
                        TracerScreen.WriteLine("\t[command.GetNameOp()={0}", command.GetNameOp());
                        // Returns the command's place in its linked group: 1 for the last or a
                        // single command, more than 1 while more commands of the group remain
                        // below it, -1 on failure.
                        ret = command.UnExecute(); //deshacemos la última operacion guardada en el comando
                        TracerScreen.WriteLine("\t]{0}, cmdGrupos={1}", command.GetNameOp(), ret);
                        if (ret == -1)
                        {
                            if (command.Elemts != null && command.Elemts.Count()>0)
                                CentralConsoleAndErrorManager.ThrowErrorDeveloper("Unable to redo Command: " + command.GetNameOp() + " Object: " + command.Elemts[0].elem.Name);
                            break;
                        }
                        if (ret != 1)
                            if (cmdGrupos == 0)
                                cmdGrupos = ret;
                        // Same reversal as in Redo: example, undo returns 3, 2, 1 and the redo
                        // stack gets levels 1, 2, 3, so redo finds the group size on top.
                        command.SetLevelInMultilevel(cmdGrupos - ret +1);
                        _Redocommands.Push(command); //pasamos el comando a la cola de ReDos
                    } while (ret > 1 && _Undocommands.Count() >= 1);
                }
                else
                {
                    System.Media.SystemSounds.Beep.Play(); //señal de alarma no hay UnDos
                }
            }
            // Button state is set only once after all levels, from the final stack sizes.
            if (_Undocommands.Count() == 0)
                DisableUndoButton();

            if (_Redocommands.Count() != 0)
                EnableRedoButton();

            _Container.drPage.isModified = true;
            TracerScreen.WriteLine("]]Undo");

        }
        //----------------------------------------------------------------------------
        // Vacía las colas de UnDos-ReDos
        //----------------------------------------------------------------------------
        public void EmptyUndoRedoQueues()
        {
            TracerScreen.WriteLine("EmptyUndoRedoQueues ");

            // The stacks must still exist; calling this after Clear throws because both are then
            // null.
            _Undocommands.Clear();
            _Redocommands.Clear();
            // Los botones Redo-Undo se deshabilitan
            DisableRedoButton();
            DisableUndoButton();
        }

        //----------------------------------------------------------------------------
        public bool IsUndoPossible()
        {
            if (_Undocommands.Count() != 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// comprueba que se pueda hacer la operacion redo
        /// </summary>
        /// <returns></returns>
        //----------------------------------------------------------------------------
        public bool IsRedoPossible()
        {
            if (_Redocommands.Count() != 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Quita el ultimo comando insertar de la pila Undo
        ///requerido cuando el usuario pincha en insertar elemento
        ///"rollea back" para no generar comandos de insert
        /// no se debe usar en otro contexto
        ///forbidden for the life
        ///caveat emptor
        /// </summary>
        //----------------------------------------------------------------------------
        public void UnPushInsertCommand(System.Windows.FrameworkElement fe)
        {
            
            // Meant to pop the InsertCommand pushed just before for the element fe, so that a
            // placement done through the insert button leaves no history entry.
            if (_Undocommands.Count() != 0)
            {
                ICommand ic = _Undocommands.Pop();
                // A popped command that is not an InsertCommand or belongs to another element is
                // traced and pushed back.
                if (ic is InsertCommand)
                {
                    InsertCommand ic2 = ic as InsertCommand;
                    if (ic2._ed.elem != fe)
                    {
                        TracerScreen.WriteLine("(1) UnPushInsertCommand falla");
                        _Undocommands.Push(ic);
                    }
                }
                else
                {
                    TracerScreen.WriteLine("(2) UnPushInsertCommand falla, {0}",ic.GetNameOp());
                    _Undocommands.Push(ic);
                }
            }
        }

        /// <summary>
        /// Drops every command that refers to the element from both stacks, so no later undo or
        /// redo acts on a removed element; button state is not refreshed here.
        /// </summary>
        public void RemoveCommand(ElemDibujo elDib)
        {
            if(_Undocommands.Count() != 0)
                _Undocommands.RemoveCommand(elDib);
            if(_Redocommands.Count() != 0)
                _Redocommands.RemoveCommand(elDib);
        }

        public void InsertElemInInsertPositionGroupCommand(ElemDibujo elDib, DrawingPage position)
        {
            List<ICommand> lista = null;
            int countFound = 0;
            int indexInitSearch = 0;
            // indexInitSearch stays 0, so every search starts from the bottom of the stack.
            int refToPos = -1;

            //undoStack
            if (_Undocommands.Count() != 0)
            {
                //obtenemos los InsertPosition que apliquen a la pagina que se esta comentando
                countFound = _Undocommands.CheckExistance(position, ref lista);
                if (countFound > 0)
                {
                    foreach (ICommand ic in lista)
                    {
                        if (ic is InsertPosition)
                        {
                            // A new InsertCommand with the InsertPosition's current level goes at the index of the
                            // InsertPosition, which moves the InsertPosition up by one; its level
                            // is then raised by one so the group walk in Undo/Redo also reaches
                            // the added insert.
                            refToPos=_Undocommands.GetIndex(ic,indexInitSearch);
                            // The InsertCommand is built for the surface of the page where the
                            // position was inserted, not for the page passed in.
                            ICommand command = new InsertCommand(elDib, (ic as InsertPosition).NumLevel, true, false,((ic as InsertPosition).InsertionPage.drSurface));
                            _Undocommands.Insert(refToPos,command);
                            ic.SetLevelInMultilevel((ic as InsertPosition).NumLevel + 1);
                        }
                    }
                }
            }
            //redoStack
            if (_Redocommands.Count() != 0)
            {
                //obtenemos los InsertPosition que apliquen a la pagina que se esta comentando
                countFound = _Redocommands.CheckExistance(position, ref lista);
                if (countFound > 0)
                {
                    foreach (ICommand ic in lista)
                    {
                        if (ic is InsertPosition)
                        {
                            // Same as for the undo stack: each matching InsertPosition gets one
                            // extra insert added below it, and its group size goes up by one.
                            refToPos=_Redocommands.GetIndex(ic,indexInitSearch);
                            ICommand command = new InsertCommand(elDib, 1, true,false, ((ic as InsertPosition).InsertionPage.drSurface));
                            _Redocommands.Insert(refToPos, command);
                            ic.SetLevelInMultilevel((ic as InsertPosition).NumLevel + 1);
                        }
                    }
                }
            }
        }

        //----------------------------------------------------------------------------
        // Add a visibility command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForVisibility(ElemDibujo ed, int numElem,bool OnSLD_vie,bool OnSLD_nue,bool OnPos_vie,bool OnPos_nue)
        {
            // Every recording method below follows the same rule: push onto Undo, then empty Redo,
            // because a new edit makes the undone branch impossible to replay.
            ICommand command = new VisibilityCommand(ed, numElem, OnSLD_vie, OnSLD_nue, OnPos_vie, OnPos_nue);
            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            // The trace text names the SVG insert method, not this one.
            TracerScreen.WriteLine("InsertInUnDoRedoForInsertInSVG()");
        }

        //----------------------------------------------------------------------------
        // Add an insert command to the UnDo queue
        // numElem: the number of elements to be inserted in a batch
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForInsert(System.Windows.FrameworkElement ApbOrDevice, int numElem,bool flgIsInsertionFromPosition=false,bool flgInsertButton=false)
        {
            ICommand command = null;
            // The element's Tag must hold an ElemDibujo; if it does not, ed is null and the next
            // line throws.
            ElemDibujo ed = ApbOrDevice.Tag as ElemDibujo;
            // Ignoramos la colocación de etiquetas
            if (ed.tipo_elem == Tool.LABEL)
                return;

            // The canvas is reordered before recording, even when the insert is then skipped as a
            // duplicate.
            EditorConsola.ReordenaElementosEnCanvasSiProcede(ApbOrDevice);

            int numCommands = _Undocommands.Count();
            if (numCommands == 0)
            {
            }    
            //si no existe en este page lo metemos
            else
            {
                // If the element already has any command on the undo stack, no insert is recorded,
                // so one element gets at most one insert entry while earlier commands for it are
                // still in the history.
                if (_Undocommands.CheckExistance(ed))
                return;
            }

            command = new InsertCommand(ed, numElem, flgIsInsertionFromPosition,flgInsertButton, ApbOrDevice.Parent as DrawingSurface);
            _Undocommands.Push(command);
            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForInsert()");
        }

        public void InsertInUnDoRedoForInsertInSVG(EditorConsola ec, SVG destSVG, ElementoBaseDibujo ebd, HMIDataObject hdo, int numElem)
        {
            ICommand command = new InsertInSVGCommand(ec, destSVG, ebd, hdo, numElem);
            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForInsertInSVG()");
        }

        //----------------------------------------------------------------------------
        // Add a delete command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForDelete(ElemDibujo ed, DrawingSurface objContainer, int orgZ, int orgChild, int numElem)
        {
            ICommand command = new DeleteCommand(ed, orgZ, orgChild, numElem, objContainer);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            // Reordering runs after the stacks are updated and uses the container's page, so
            // objContainer must not be null.
            EditorConsola.ReordenaElementosEnCanvasSiProcede(objContainer.drPage);
            TracerScreen.WriteLine("InsertInUnDoRedoForDelete()");
        }


        public void InsertInUnDoRedoForClonePosition(EditorConsola ed, PagesContainer activeBlockPage, SVG SLDDestSVG,SVG bayPosSVG ,PositionElementInfo posele, int numElem)
        {
            ICommand command = new ClonePosition(ed, activeBlockPage, SLDDestSVG,bayPosSVG ,posele, numElem);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForClonePosition()");
        }

        /// <summary>
        /// meter conector en UnDo y metera accion redo vacia
        /// </summary>
        /// <param name="lista_c_i_f"></param>
        //----------------------------------------------------------------------------
        // Insert a change command to the UnDo queue.
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForConectores(List<ConectorInicFin> lista_c_i_f,EditorConsola editor )
        {
            ICommand command;
            // Container is read when the command is built, so it must be set before connectors are
            // recorded.
            command = new MoveConectorCommand(lista_c_i_f, Container, editor);

            _Undocommands.Push(command);

            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForConectores()");
        }

        //----------------------------------------------------------------------------
        // Add to the Undo stack a change command for moving a path Glifo.
        //posFinOr es dont-care si no es OrSLD
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForMoveGlifoPath(System.Windows.Point initPoint, 
            System.Windows.Shapes.Path initPath, System.Windows.Point finPoint, 
            System.Windows.Shapes.Path finPath)
        {
            ICommand command;
            command = new MoveGlifoPathCommand(initPoint, initPath, finPoint, finPath, Container);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForMoveGlifoPath()");
        }

        //----------------------------------------------------------------------------
        // add a Cursor Conector command to the UnDo button
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForCursorConector(EditorConsola editor,ElemDibujo ed_inic,ElemDibujo ed_fin)
        {
            ICommand command;
            command = new CursorConectorCommand(editor, ed_inic, ed_fin, Container);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForCursorConector()");
        }

        //----------------------------------------------------------------------------
        // Insert a move command to the UnDo queue
        // numElem = num of elements involved in the change..., a group of elements should be
        // changed from one single user action.
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForMoveDibujo(System.Windows.Point initPoint, System.Windows.Point endPoint, ElemDibujo ed, int numElem,bool movelabel)
        {
            ICommand command;
            command = new MoveDibujoCommand(initPoint, endPoint, ed, numElem, Container,movelabel);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForMoveDibujo()");
        }

        //----------------------------------------------------------------------------
        // Insert a move command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForMoveLabel(System.Windows.Point initPoint, System.Windows.Point endPoint, ElemDibujo ed, int numElem)
        {
            ICommand command;
            command = new MoveLabelCommand(initPoint, endPoint, ed, numElem, Container);

            _Undocommands.Push(command);
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForMoveLabel()");
        }

        //----------------------------------------------------------------------------
        // Insert an text change command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForTextEdition(string initText, string endText, ExtendedTextBlock txtElement)
        {
            ICommand command;
            command = new EditTextCommand(initText, endText, txtElement, Container);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForTextEdition()");
        }

        //----------------------------------------------------------------------------
        // Insert an text Properties change command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForTextProperties(char Property, bool iniState, ExtendedTextBlock txtElement)
        {
            ICommand command;
            command = new EditTextPropertiesCommand( Property, iniState, txtElement, Container);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForTextProperties()");
        }

        //----------------------------------------------------------------------------
        // Insert an text Properties change font and size command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForTextFontAndSize(char Property, string iniState, string finalState, ExtendedTextBlock txtElement)
        {
            ICommand command;
            command = new EditTextFontAndSize(Property, iniState, finalState, txtElement, Container);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForTextFontAndSize()");
        }

        //----------------------------------------------------------------------------
        // Insert an lineExtremePos change command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForLineExtremes(ElemDibujo e_d, System.Windows.Point CanvasPosIni, System.Windows.Point CanvasPosFin, System.Windows.Point posIni1, System.Windows.Point posFin1, System.Windows.Point posIni2, System.Windows.Point posFin2)
        {
            ICommand command;
            command = new EditLinePropertiesCommand( e_d, CanvasPosIni, CanvasPosFin, posIni1, posFin1, posIni2, posFin2, Container);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            EditorConsola.ReordenaElementosEnCanvasSiProcede(e_d.elem);
            TracerScreen.WriteLine("InsertInUnDoRedoForLineExtremes()");
        }
        
    //----------------------------------------------------------------------------
    // Insert a group/Ungroup command to the UnDo queue
    //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForGroupUngroup(char Option, DrawingGroup grupoSelector, List<System.Windows.FrameworkElement> listaElementos, System.Windows.Point posicion)
        {
            ICommand command;
            command = new EditRedoForGroupUngroup(Option, grupoSelector, listaElementos, posicion, Container);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForGroupUngroup()");
        }

        //----------------------------------------------------------------------------
        // Insert a color change command to the UnDo queue
        // numElem = num of elements involved in the change..., a group of elements should be
        // changed from one single user action.
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForColorChange(string initialColor, string finalColor, bool flgBackGround, ElemDibujo ed, int numElem, EditorConsola editor)
        {
            ICommand command;
            command = new ChangeColorCommand(initialColor, finalColor, flgBackGround, ed, numElem, Container,editor);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForColorChange()");
        }

        //----------------------------------------------------------------------------
        // Insert a border change command to the UnDo queue
        // numElem = num of elements involved in the change..., a group of elements should be
        // changed from one single user action.
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForBorderThicknessChange(double iniThickness, double finThickness, ElemDibujo ed, int numElem)
        {
            ICommand command;
            command = new BorderThicknessChangeCommand(iniThickness, finThickness, ed, numElem, Container);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForBorderThicknessChange()");
        }

        //----------------------------------------------------------------------------
        // Insert a z-index change command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForZIndexChange(System.Windows.FrameworkElement origNeighbour, System.Windows.FrameworkElement elemDibTarget, System.Windows.FrameworkElement uIelement, bool toFront, int numElem)
        {
            ICommand command;
            command = new ChangeZIndexCommand(origNeighbour, elemDibTarget,uIelement,toFront, Container,numElem);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForZIndexChange()");
        }

        //----------------------------------------------------------------------------
        // Insert a element postion change command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForElemPosAndSizeChangeProperties(
            ElemDibujo ed, System.Windows.Point posIni,
            System.Windows.Point posFin, System.Windows.Size sizIni,
            System.Windows.Size sizFin, int numElem)  
        {
            ICommand command;
            command = new ElemPosAndSizeChangeCommand(ed, posIni, posFin, sizIni, sizFin, Container);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            EditorConsola.ReordenaElementosEnCanvasSiProcede(ed.elem);
            TracerScreen.WriteLine("InsertInUnDoRedoForElemPosAndSizeChangeProperties()");
        }

        //----------------------------------------------------------------------------
        // Insert a element Scale change command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForScaleElement(ElemDibujo ed, double oldScaleX, double oldScaleY, double newScaleX, double newScaleY, int numElem) 
        {
            // An unchanged scale records nothing, so a click without drag leaves Undo as it was;
            // the Redo stack is also kept.
            if (oldScaleX == newScaleX && oldScaleY == newScaleY)
                return;

            ICommand command;
            command = new ElemScaleChangeCommand(ed, oldScaleX, oldScaleY, newScaleX, newScaleY, Container, numElem);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForScaleElement()");

        }

        //----------------------------------------------------------------------------
        // Insert a text rotate change command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForRotateText(ElemDibujo ed, double oldAngle, double newAngle)
        {
            ICommand command;
            command = new RotateTextCommand(ed, oldAngle, newAngle);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForRotateText()");
        }

        //----------------------------------------------------------------------------
        // Insert a path rotate change command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForRotatePath(ElemDibujo ed, double ang, int numElem, EditorConsola editor)
        {
            ICommand command;
            command = new RotatePathCommand(ed, ang, Container, editor);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForRotatePath()");
        }

        //----------------------------------------------------------------------------
        // Insert a path Flip change command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForFlipPath(ElemDibujo ed, Flip orientacion, int numElem, EditorConsola editor)
        {
            ICommand command;
            command = new FlipPathCommand(ed, orientacion, Container, editor);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForFlipPath()");

        }

        //----------------------------------------------------------------------------
        // Insert a image change command to the UnDo queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForImgChange(System.Windows.Controls.Image img, System.Uri oldUri, System.Uri newUri)
        {
            ICommand command;
            command = new ImgChangeCommand(img, oldUri, newUri, Container);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            // The whole page is reordered after the image change, not just the image.
            EditorConsola.ReordenaElementosEnCanvasSiProcede(Container.drPage);
            TracerScreen.WriteLine("InsertInUnDoRedoForImgChange()");

        }

        //----------------------------------------------------------------------------
        // Insert to the UnDo Queue a Command for inserting a position from another page
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForInsertPosition(EditorConsola editor, DrawingPage insertionPage,  DrawingPage posPage, PositionElementInfo pei, PassButton2Page pb, int numOper)
        {
            ICommand command;
            // The command starts as part of a group of numOper;
            // InsertElemInInsertPositionGroupCommand may later raise this size as elements are
            // added to the page.
            command = new InsertPosition(editor, insertionPage, posPage, pei, pb, true, numOper);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForInsertPosition()");
            CYMEMEXConsole.WriteLine("InsertInUnDoRedoForInsertPosition()");
        }

        //----------------------------------------------------------------------------
        // Removing a position is not recorded in the UnDo Queue
        //----------------------------------------------------------------------------
        public void InsertInUnDoRedoForRemovePosition(EditorConsola editor, DrawingPage insertionPage, DrawingSurface container, object refPosition, PositionElementInfo pei, PassButton2Page pb, int numOper)
        {
        }
    //-------------------------------------------------------------
    // Inserta en la Cola de UnDo. El parametro ind_oper se utiliza
    //para el caso de que desehacer esta operacion necesiten que desehagamos
    //varios niveles. Esto se utiliza p.e. cuando metemos personalizaciones en una posicion de sv
    //
        //-------------------------------------------------------------
        public void InsertInUnDoRedoForReplaceAttribsValue(List<Attrib> modifs, int ind_oper)
        {
            ICommand command;
            // ind_oper above 1 makes Undo and Redo carry on to the commands pushed just before
            // this one, so they are handled as one step.
            command = new ReplaceAttribsValue(modifs,ind_oper);

            _Undocommands.Push(command);

            // Reset the Redo queue & enable the Undo button
            EnableUndoButton();
            _Redocommands.Clear();
            DisableRedoButton();
            TracerScreen.WriteLine("InsertInUnDoRedoForReplaceAttribsValue()");
            CYMEMEXConsole.WriteLine("InsertInUnDoRedoForReplaceAttribsValue()");
        }

    }
}
