/*
 * Undo and redo commands for single edits on a drawing surface. Each class stores the before and
 * after values of one change when it is built; Execute applies the after value and UnExecute
 * applies the before value. Grouping moves elements between the surface's Children and a
 * DrawingGroup canvas. The other commands write their stored z-order, color, stroke, geometry,
 * scale, rotation, flip or image onto the element held by an ElemDibujo. Rotate-path undo applies
 * the negated angle and flip undo repeats the same flip, so those two only restore state when
 * Execute and UnExecute alternate.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.ResourceLibrary;



namespace CYMEMEX.DrameNia.Editor {
    /// <summary>
    /// Command to record group and ungroup an element
    /// </summary>
    class EditRedoForGroupUngroup : ICommand {
        #region "Attributes"
        /// <summary>
        /// Receives the snapshot elements in SetGroup and is dissolved back into _Container by
        /// Ungroup2Canvas, so one instance serves both directions.
        /// </summary>
        private DrawingGroup _drGroup;
        /// <summary>
        /// Surface whose Children list elements are taken from when grouping and returned to when
        /// ungrouping.
        /// </summary>
        private DrawingSurface _Container;
        /// <summary>
        /// Filled by CopyTo in the constructor, so adding to or removing from the caller's list
        /// afterwards does not change which elements a redo regroups.
        /// </summary>
        private FrameworkElement[] _ArrayEl;
        /// <summary>
        /// Canvas Left/Top given to the group canvas each time SetGroup runs, so a regrouped block
        /// reappears where it was first recorded.
        /// </summary>
        private Point _PosGrupoAtCanvas;
        /// <summary>
        /// 'G' makes Execute group and UnExecute ungroup; any other character swaps the two, so one
        /// class records both operations.
        /// </summary>
        private Char _Option;
        private Int32 _NumLevel;
        /// <summary>
        /// Built from each element's Tag in the constructor; an element whose Tag is not an
        /// ElemDibujo adds a null entry, because the as cast yields null.
        /// </summary>
        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion


        #region "Constructor"
        /// <summary>
        /// constructor for de Call Method of EdiRedo class
        /// </summary>
        /// <param name="Option">'G' for group, any other value for ungroup operation</param>
        /// <param name="group">Group correlated</param>
        /// <param name="listaElementos">List of elements</param>
        public EditRedoForGroupUngroup(Char Option, DrawingGroup group, System.Collections.Generic.List<FrameworkElement> listaElementos, Point orgPos, DrawingSurface container) {

            _Option = Option;
            // Array sized to the list count so the CopyTo below fills it exactly; an empty list
            // gives an empty array and SetGroup then groups nothing.
            _ArrayEl = new FrameworkElement[listaElementos.Count];
            // Copies only X and Y from the point passed in, which fixes the group's recorded
            // location at construction time.
            _PosGrupoAtCanvas = new Point(orgPos.X, orgPos.Y);
            _Container = container;
            _drGroup = group;
            _NumLevel = 1;
            listaElementos.CopyTo(_ArrayEl);
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
            // One entry per element, in the same order as _ArrayEl.
            foreach (var el in listaElementos) this._elemts.Add(el.Tag as ElemDibujo);
        }
        #endregion


        #region "Methods"
        /// <summary>
        /// Rebuilds the group from the snapshot. For each element it reads the element's current
        /// index in _Container, hands element and index to the group, and only then removes it,
        /// because Remove shifts every later child down by one. Example: elements at indices 2 and
        /// 5 are passed as 2, then 4, since the first removal moved the second element from 5 to 4.
        /// After the loop the group is finalized and its canvas is appended to the surface at the
        /// stored position.
        /// </summary>
        private void SetGroup() {

            // Clears members left from an earlier grouping, so a regroup after an ungroup does not
            // add the same elements twice.
            _drGroup.EmptyGroup();
            foreach (FrameworkElement el in _ArrayEl) {
                // IndexOf is read before the Remove on the next line; reversing the two would pass
                // -1 for an element that is no longer a child.
                _drGroup.Add2Group(el, _Container.Children.IndexOf(el));
                _Container.Children.Remove(el);
                // Each moved element is re-enabled as it enters the group.
                el.IsEnabled = true;
            }

            // Runs only after every member has been added and taken off the surface.
            _drGroup.SetGroup();
            _drGroup.Unselect();

            // The group canvas is appended after all remaining children.
            _Container.Children.Add(_drGroup.canvas);
            // Left and Top are attached properties, so setting them after the canvas is added is
            // enough for the surface to lay it out there.
            Canvas.SetLeft(_drGroup.canvas, _PosGrupoAtCanvas.X);
            Canvas.SetTop(_drGroup.canvas, _PosGrupoAtCanvas.Y);
        }


        #region "Methods for ICommand implementation"


        /// <summary>
        /// Chooses the direction from _Option and returns the constant 1.
        /// </summary>
        public Int32 Execute() {

            if (_Option == 'G') SetGroup();
            else _drGroup.Ungroup2Canvas(_Container);
            return 1;
        }

        /// <summary>
        /// Mirror of Execute: for 'G' it dissolves the group onto _Container, otherwise it rebuilds
        /// the group from the snapshot.
        /// </summary>
        public Int32 UnExecute() {

            if (_Option == 'G') {
                _drGroup.Ungroup2Canvas(_Container);
            } else SetGroup();
            return 1;
        }

        /// <summary>
        /// Label made from the runtime class name plus a fixed description.
        /// </summary>
        public string GetNameOp() {
            return this.GetType().Name + ", Group/ungroup";
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumLevel = level;
        }

        #endregion

        #endregion

        #endregion


        #region "Properties"
        /// <summary>
        /// Elements affected by this command; the setter replaces the list built in the
        /// constructor.
        /// </summary>
        public System.Collections.Generic.List<ElemDibujo> Elemts {
            get { return _elemts; }
            set {
                _elemts = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Command to record a change in the Z-index of an element
    /// </summary>
    class ChangeZIndexCommand : ICommand {
        #region "Attributes"
        /// <summary>
        /// Element that served as the reference position before the change; UnExecute places the
        /// element relative to it with the direction inverted.
        /// </summary>
        private FrameworkElement _origNeighbour;
        /// <summary>
        /// Reference element that Execute places _UiElement against.
        /// </summary>
        private FrameworkElement _elemDibTarget;
        /// <summary>
        /// The element whose position among the container's children is changed.
        /// </summary>
        private FrameworkElement _UiElement;
        private DrawingSurface _Container;

        /// <summary>
        /// Direction passed to SetChildAtPosition on Execute; UnExecute passes its negation, so the
        /// undo moves back past _origNeighbour from the other side.
        /// </summary>
        private Boolean _toFront;
        /// <summary>
        /// Returned by both Execute and UnExecute.
        /// </summary>
        private Int32 _NumLevel;

        /// <summary>
        /// Not assigned by the constructor, so Elemts returns null until a caller sets it.
        /// </summary>
        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion

        #region "Constructor"
        /// <summary>
        /// numElem becomes the level returned by Execute and UnExecute.
        /// </summary>
        public ChangeZIndexCommand(FrameworkElement origNeighbour, FrameworkElement elemDibTarget, FrameworkElement uiElement, Boolean toFront, DrawingSurface container, Int32 numElem) {

            this._UiElement = uiElement;
            this._Container = container;
            this._toFront = toFront;
            this._origNeighbour = origNeighbour;
            this._elemDibTarget = elemDibTarget;
            this._NumLevel = numElem;
        }
        #endregion

        #region "Methods"
        #region "Methods for ICommand implementation"

        public Int32 Execute() {

            // Reapplies the move using the target neighbour and the recorded direction.
            CYMEMEX_Misc.SetChildAtPosition(_Container, _UiElement, _elemDibTarget, this._toFront);
            return _NumLevel;
        }
        public Int32 UnExecute() {

            // Restores the old place by using the original neighbour with the opposite direction
            // flag.
            CYMEMEX_Misc.SetChildAtPosition(_Container, _UiElement, _origNeighbour, !this._toFront);
            return _NumLevel;
        }
        public string GetNameOp() {
            return this.GetType().Name + ", Z Index change";
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumLevel = level;
        }

        #endregion

        #endregion

        #endregion
        #region "Properties"
        public System.Collections.Generic.List<ElemDibujo> Elemts {
            get { return _elemts; }
            set {
                _elemts = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Command to record a change in the color of an element
    /// </summary>
    class ChangeColorCommand : ICommand {

        #region "Attributes"

        /// <summary>
        /// Passed through to ColorMngr on every call.
        /// </summary>
        private EditorConsola _editor;

        /// <summary>
        /// Colors are kept as strings and handed to ColorMngr unchanged.
        /// </summary>
        private string _InitialColor;
        private string _FinalColor;

        /// <summary>
        /// A null value means the command changes the page background instead of one element.
        /// </summary>
        private ElemDibujo _ed;
        private DrawingSurface _Container;
        private Int32 _NumLevel;
        /// <summary>
        /// true writes the element's background color, false its foreground color; ignored when _ed
        /// is null.
        /// </summary>
        private Boolean _FlgBackGround;

        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion

        #region "Constructor"
        /// <summary>
        /// The list always gets one entry, which is null for a page color change.
        /// </summary>
        public ChangeColorCommand(string initialColor, string finalColor, Boolean flgBackGround, ElemDibujo ed, Int32 numElem, DrawingSurface container, EditorConsola Editor) {
            this._InitialColor = initialColor;
            this._FinalColor = finalColor;
            this._ed = ed;
            this._Container = container;
            this._NumLevel = numElem;
            this._FlgBackGround = flgBackGround;
            this._editor = Editor;
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
            this._elemts.Add(ed);
        }
        #endregion

        #region "Methods"
        #region "Methods for ICommand implementation"

        /// <summary>
        /// A null _ed updates the page background color and returns at once; otherwise the final
        /// color goes to the element's background or foreground, depending on _FlgBackGround.
        /// </summary>
        public Int32 Execute() {

            if (_ed == null) {
                ColorMngr.UpdateColorBackGroundAtPages(_editor, _Container.drPage, _FinalColor);
                return _NumLevel;
            }

            // The trailing 0 is passed to ColorMngr in both branches.
            if (_FlgBackGround) ColorMngr.SetBackgroundColor(_editor, _Container.drPage, _ed.elem, _FinalColor, 0);
            else ColorMngr.SetForegroundColor(_editor, _Container.drPage, _ed.elem, _FinalColor, 0);

            return _NumLevel;
        }
        /// <summary>
        /// Same branching as Execute, writing the initial color.
        /// </summary>
        public Int32 UnExecute() {
            if (_ed == null) {
                ColorMngr.UpdateColorBackGroundAtPages(_editor, _Container.drPage, _InitialColor);
                return _NumLevel;
            }


            if (_FlgBackGround) ColorMngr.SetBackgroundColor(_editor, _Container.drPage, _ed.elem, _InitialColor, 0);
            else ColorMngr.SetForegroundColor(_editor, _Container.drPage, _ed.elem, _InitialColor, 0);

            return _NumLevel;
        }
        /// <summary>
        /// The label follows the same three cases as Execute: page, element background, element
        /// foreground.
        /// </summary>
        public string GetNameOp() {
            if (_ed == null) {
                return this.GetType().Name + ", Page color change";
            } else if (_FlgBackGround) {
                return this.GetType().Name + ", Element background color change";
            } else {
                return this.GetType().Name + ", Element fore color change";
            }
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumLevel = level;
        }

        #endregion

        #endregion

        #endregion

        #region "Properties"
        public System.Collections.Generic.List<ElemDibujo> Elemts {
            get { return _elemts; }
            set {
                _elemts = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Command to record a change in the border thickness
    /// </summary>
    class BorderThicknessChangeCommand : ICommand {
        #region "Attributes"

        /// <summary>
        /// Stroke thickness written back by UnExecute.
        /// </summary>
        private Double _InitialThickness;
        /// <summary>
        /// Stroke thickness written by Execute.
        /// </summary>
        private Double _FinalThickness;

        private ElemDibujo _ed;
        private DrawingSurface _Container;
        private Int32 _NumLevel;

        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion

        #region "Constructor"
        /// <summary>
        /// numElem becomes the level returned by Execute and UnExecute.
        /// </summary>
        public BorderThicknessChangeCommand(Double initialThickness, Double finalThickness, ElemDibujo ed, Int32 numElem, DrawingSurface container) {
            this._InitialThickness = initialThickness;
            this._FinalThickness = finalThickness;
            this._ed = ed;
            this._Container = container;
            this._NumLevel = numElem;
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
            this._elemts.Add(ed);
        }


        #endregion

        #region "Methods"
        #region "Methods for ICommand implementation"

        /// <summary>
        /// Expects _ed.elem to be a Shape and sets its StrokeThickness to the final value.
        /// </summary>
        public Int32 Execute() {
            var dibuj = (this._ed.elem as System.Windows.Shapes.Shape);
            dibuj.StrokeThickness = _FinalThickness;
            return _NumLevel;
        }
        /// <summary>
        /// Writes the initial thickness back onto the same Shape.
        /// </summary>
        public Int32 UnExecute() {
            var dibuj = (this._ed.elem as System.Windows.Shapes.Shape);
            dibuj.StrokeThickness = _InitialThickness;
            return _NumLevel;
        }
        public string GetNameOp() {
            return this.GetType().Name + ", Stroke thickness change";
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumLevel = level;
        }

        #endregion

        #endregion

        #endregion

        #region "Properties"
        public System.Collections.Generic.List<ElemDibujo> Elemts {
            get { return _elemts; }
            set {
                _elemts = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Command to record a location and size change of an element
    /// </summary>
    class ElemPosAndSizeChangeCommand : ICommand {
        #region "Attributes"

        private ElemDibujo _ed;
        /// <summary>
        /// Canvas Left/Top before the change, restored by UnExecute.
        /// </summary>
        private Point _pointIni;
        /// <summary>
        /// Canvas Left/Top after the change, applied by Execute.
        /// </summary>
        private Point _pointFin;
        /// <summary>
        /// Width and height before the change.
        /// </summary>
        private Size _sizIni;
        /// <summary>
        /// Width and height after the change.
        /// </summary>
        private Size _sizFin;
        private DrawingSurface _Container;
        private Int32 _NumLevel;

        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion

        #region "Constructor"
        /// <summary>
        /// The level starts at 1 and can be changed only through SetLevelInMultilevel.
        /// </summary>
        public ElemPosAndSizeChangeCommand(ElemDibujo ed, Point posIni, Point posFin, Size sizIni, Size sizFin, DrawingSurface container) {
            this._NumLevel = 1;
            this._ed = ed;
            this._pointIni = posIni;
            this._pointFin = posFin;
            this._sizIni = sizIni;
            this._sizFin = sizFin;
            this._Container = container;
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
            this._elemts.Add(ed);
        }

        #endregion


        #region "Methods"


        #region "Methods for ICommand implementation"
        /// <summary>
        /// Sets Left, Top, Height and Width to the final values, then reorders the page's elements;
        /// the return value is the constant 1.
        /// </summary>
        public Int32 Execute() {
            FrameworkElement ee = _ed.elem;
            Canvas.SetLeft(ee, _pointFin.X);
            Canvas.SetTop(ee, _pointFin.Y);
            ee.Height = _sizFin.Height;
            ee.Width = _sizFin.Width;

            // Runs after all four values are written, so the reorder sees the element's final
            // geometry.
            EditorConsola.ReordenaElementosEnCanvasSiProcede(_Container.drPage);

            return 1;
        }

        /// <summary>
        /// Restores the four initial values, reorders the page again and returns 1.
        /// </summary>
        public Int32 UnExecute() {
            FrameworkElement ee = _ed.elem;
            Canvas.SetLeft(ee, _pointIni.X);
            Canvas.SetTop(ee, _pointIni.Y);
            ee.Height = _sizIni.Height;
            ee.Width = _sizIni.Width;

            EditorConsola.ReordenaElementosEnCanvasSiProcede(_Container.drPage);

            return 1;
        }

        public string GetNameOp() {
            return this.GetType().Name + ", Pos and size change element properties";
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumLevel = level;
        }

        #endregion

        #endregion

        #endregion


        #region "Properties"
        public System.Collections.Generic.List<ElemDibujo> Elemts {
            get { return _elemts; }
            set {
                _elemts = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Command to record a scale change of an element
    /// </summary>
    class ElemScaleChangeCommand : ICommand {

        #region "Attributes"

        private ElemDibujo _ed;
        /// <summary>
        /// Scale factors per axis: Ini values are restored by UnExecute, Fin values applied by
        /// Execute.
        /// </summary>
        private Double _scaleIniX, _scaleFinX, _scaleIniY, _scaleFinY;
        private DrawingSurface _Container;
        private Int32 _NumLevel;

        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion


        #region "Constructor"
        /// <summary>
        /// Parameter order is old X, old Y, new X, new Y; they are stored under matching Ini and
        /// Fin names.
        /// </summary>
        public ElemScaleChangeCommand(ElemDibujo ed, Double oldScaleX, Double oldScaleY, Double newScaleX, Double newScaleY, DrawingSurface container, Int32 numElem) {
            this._NumLevel = numElem;
            this._ed = ed;
            this._scaleIniX = oldScaleX;
            this._scaleFinX = newScaleX;
            this._scaleIniY = oldScaleY;
            this._scaleFinY = newScaleY;
            this._Container = container;
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
            this._elemts.Add(ed);
        }
        #endregion


        #region "Methods"
        #region "Methods for ICommand implementation"

        /// <summary>
        /// Applies the final scale. Only at level 1 does it mark the page modified and save every
        /// modified page of the active block, so a command run inside a group with another level
        /// leaves saving to its caller. The reorder is then called with the element itself, not the
        /// page.
        /// </summary>
        public Int32 Execute() {
            var uiEl = _ed.elem;
            GestionDibujos.SetScale2FrameWorkElement(uiEl, _scaleFinX, _scaleFinY);
            // Example: a command run at level 1 saves at once; the same command after
            // SetLevelInMultilevel(2) skips this block.
            if (this._NumLevel == 1) {
                this._Container.drPage.isModified = true;
                this._Container.drPage.parentTabPage.homeBlockContainer.SaveAllModifiedPagesActiveBlock2GlobalData();
            }

            EditorConsola.ReordenaElementosEnCanvasSiProcede(_ed.elem);
            return _NumLevel;
        }

        /// <summary>
        /// Same steps as Execute, applying the initial scale.
        /// </summary>
        public Int32 UnExecute() {
            var uiEl = _ed.elem;
            GestionDibujos.SetScale2FrameWorkElement(uiEl, _scaleIniX, _scaleIniY);
            if (this._NumLevel == 1) {
                this._Container.drPage.isModified = true;
                this._Container.drPage.parentTabPage.homeBlockContainer.SaveAllModifiedPagesActiveBlock2GlobalData();
            }
            EditorConsola.ReordenaElementosEnCanvasSiProcede(_ed.elem);

            return _NumLevel;
        }
        public string GetNameOp() {
            return this.GetType().Name + ", Change element scale";
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumLevel = level;
        }

        #endregion

        #endregion

        #endregion
        #region "Properties"
        public System.Collections.Generic.List<ElemDibujo> Elemts {
            get { return _elemts; }
            set {
                _elemts = value;
            }
        }
        #endregion


    }

    /// <summary>
    /// Command to record a text rotate angle change of an element
    /// </summary>
    class RotateTextCommand : ICommand {
        #region "Attributes"

        private ElemDibujo _ed;
        private Double _oldAngle;
        private Double _newAngle;
        private Int32 _NumLevel;

        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion

        #region "Constructor"
        /// <summary>
        /// The level starts at 1; no container is stored because the rotation is written only onto
        /// the element.
        /// </summary>
        public RotateTextCommand(ElemDibujo ed, Double oldAngle, Double newAngle) {
            this._NumLevel = 1;
            this._ed = ed;
            this._oldAngle = oldAngle;
            this._newAngle = newAngle;
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
            this._elemts.Add(ed);
        }

        #region "Methods"
        #region "Methods for ICommand implementation"
        /// <summary>
        /// Expects an ExtendedTextBlock and replaces its whole RenderTransform with a rotation by
        /// the absolute new angle, so any earlier render transform on it is dropped.
        /// </summary>
        public Int32 Execute() {
            var uiEl = _ed.elem;

            var el = uiEl as ExtendedTextBlock;
            el.RenderTransform = new System.Windows.Media.RotateTransform(_newAngle);

            return _NumLevel;
        }

        /// <summary>
        /// Because the stored angles are absolute, undo simply sets a rotation by the old angle and
        /// does not depend on the current state.
        /// </summary>
        public Int32 UnExecute() {
            var uiEl = _ed.elem;

            var el = uiEl as ExtendedTextBlock;
            el.RenderTransform = new System.Windows.Media.RotateTransform(_oldAngle);

            return _NumLevel;
        }
        public string GetNameOp() {
            return this.GetType().Name + ", Rotate Text";
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumLevel = level;
        }

        #endregion

        #endregion

        #endregion


        #endregion
        #region "Properties"
        public System.Collections.Generic.List<ElemDibujo> Elemts {
            get { return _elemts; }
            set {
                _elemts = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Command to record a path rotate angle change of an element
    /// </summary>
    class RotatePathCommand : ICommand {

        #region "Attributes"
        private ElemDibujo _ed;
        /// <summary>
        /// Relative rotation in the editor's units; UnExecute rotates by its negation. Example: 30
        /// on Execute, then -30 on UnExecute.
        /// </summary>
        private Double _angGirado;
        private DrawingSurface _Container;
        private Int32 _NumLevel;
        private EditorConsola _editor;

        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion

        #region "Constructor"
        /// <summary>
        /// The level starts at 1.
        /// </summary>
        public RotatePathCommand(ElemDibujo ed, Double ang, DrawingSurface container, EditorConsola editor) {
            this._NumLevel = 1;
            this._ed = ed;
            this._angGirado = ang;
            this._Container = container;
            this._editor = editor;
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
            this._elemts.Add(ed);
        }

        #region "Methods"
        #region "Methods for ICommand implementation"
        /// <summary>
        /// Works only when the element is a Path; any other element is left unchanged and the level
        /// is still returned. After rotating, Width and Height are reset from the new geometry
        /// bounds, multiplied by the ScaleTransform factors when RenderTransform is one. Example:
        /// bounds 40 by 20 with ScaleX 1.5 and ScaleY 2 give 60 by 40.
        /// </summary>
        public Int32 Execute() {
            var uiEl = _ed.elem;

            if (uiEl is System.Windows.Shapes.Path) {
                var path = uiEl as System.Windows.Shapes.Path;
                _editor.GirarPath(path, _angGirado);
                path.InvalidateVisual();
                // A RenderTransform of any other type is ignored, and the raw bounds are used in
                // the else branch.
                if (path.RenderTransform is System.Windows.Media.ScaleTransform) {
                    uiEl.Width = path.Data.Bounds.Width * (path.RenderTransform as System.Windows.Media.ScaleTransform).ScaleX;
                    uiEl.Height = path.Data.Bounds.Height * (path.RenderTransform as System.Windows.Media.ScaleTransform).ScaleY;
                } else {
                    uiEl.Width = path.Data.Bounds.Width;
                    uiEl.Height = path.Data.Bounds.Height;
                }
            }
            return _NumLevel;
        }

        /// <summary>
        /// Same as Execute but with the negated angle, so the element is sized from the geometry
        /// restored by that rotation.
        /// </summary>
        public Int32 UnExecute() {
            var uiEl = _ed.elem;

            if (uiEl is System.Windows.Shapes.Path) {
                var path = uiEl as System.Windows.Shapes.Path;
                _editor.GirarPath(path, -_angGirado);
                path.InvalidateVisual();
                if (path.RenderTransform is System.Windows.Media.ScaleTransform) {
                    uiEl.Width = path.Data.Bounds.Width * (path.RenderTransform as System.Windows.Media.ScaleTransform).ScaleX;
                    uiEl.Height = path.Data.Bounds.Height * (path.RenderTransform as System.Windows.Media.ScaleTransform).ScaleY;
                } else {
                    uiEl.Width = path.Data.Bounds.Width;
                    uiEl.Height = path.Data.Bounds.Height;
                }
            }
            return _NumLevel;
        }
        public string GetNameOp() {
            return this.GetType().Name + ", Rotate Path";
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumLevel = level;
        }

        #endregion

        #endregion

        #endregion


        #endregion
        #region "Properties"
        public System.Collections.Generic.List<ElemDibujo> Elemts {
            get { return _elemts; }
            set {
                _elemts = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Command to record a flip of path element
    /// </summary>
    class FlipPathCommand : ICommand {
        #region "Attributes"
        private ElemDibujo _ed;
        /// <summary>
        /// Chooses the axis: Horz flips horizontally, every other value vertically.
        /// </summary>
        private Cymemex.Common.ResourceLibrary.Constants.Flip _orientacion;
        private DrawingSurface _Container;
        private Int32 _NumLevel;
        private EditorConsola _editor;

        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion

        #region "Constructor"
        /// <param name="orientacion">Horizontal or vertical flip</param>
        public FlipPathCommand(ElemDibujo ed, Cymemex.Common.ResourceLibrary.Constants.Flip orientacion, DrawingSurface container, EditorConsola editor) {
            // The level starts at 1.
            this._NumLevel = 1;
            this._ed = ed;
            this._orientacion = orientacion;
            this._Container = container;
            this._editor = editor;
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
            this._elemts.Add(ed);

        }

        #region "Methods"
        #region "Methods for ICommand implementation"

        /// <summary>
        /// Only a Path is flipped; other elements are left untouched.
        /// </summary>
        public Int32 Execute() {
            var uiEl = _ed.elem;

            if (uiEl is System.Windows.Shapes.Path) {
                var path = uiEl as System.Windows.Shapes.Path;
                if (_orientacion == Constants.Flip.Horz) Graph.HorizontalFlipPath(_Container.drPage, path);
                else Graph.VerticalFlipPath(_Container.drPage, path);

                path.InvalidateVisual();
            }
            return _NumLevel;
        }

        /// <summary>
        /// Repeats the exact call made by Execute, on the basis that flipping the same axis a
        /// second time restores the original path.
        /// </summary>
        public Int32 UnExecute() {
            var uiEl = _ed.elem;

            if (uiEl is System.Windows.Shapes.Path) {
                var path = uiEl as System.Windows.Shapes.Path;
                if (_orientacion == Constants.Flip.Horz) Graph.HorizontalFlipPath(_Container.drPage, path);
                else Graph.VerticalFlipPath(_Container.drPage, path);

                path.InvalidateVisual();
            }
            return _NumLevel;
        }
        public string GetNameOp() {
            return this.GetType().Name + ", element flipped";
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumLevel = level;
        }

        #endregion

        #endregion

        #endregion


        #endregion
        #region "Properties"
        public System.Collections.Generic.List<ElemDibujo> Elemts {
            get { return _elemts; }
            set {
                _elemts = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Command to record an image change in a element
    /// </summary>
    class ImgChangeCommand : ICommand {

        #region "Attributes"
        /// <summary>
        /// Image control whose source is replaced.
        /// </summary>
        private System.Windows.Controls.Image _FmElement;
        /// <summary>
        /// Source restored by UnExecute.
        /// </summary>
        private Uri _oldUri;
        /// <summary>
        /// Source applied by Execute.
        /// </summary>
        private Uri _newUri;
        private DrawingSurface _Container;        
        private Int32 _NumLevel;
        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion


        #region "Constructor"
        /// <summary>
        /// The affected-elements list is created empty; the image is not tied to an ElemDibujo
        /// here.
        /// </summary>
        public ImgChangeCommand(Image img, Uri oldUri, Uri newUri, DrawingSurface container) {
            this._NumLevel = 1;
            this._FmElement = img;
            this._oldUri = oldUri;
            this._newUri = newUri;
            this._Container = container;            
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
           
        }
        #region "Methods"
        #region "Methods for ICommand implementation"
        /// <summary>
        /// Loads the new image, passing the page's color flag so the image manager can choose color
        /// or monochrome rendering; the trailing false is passed unchanged.
        /// </summary>
        public Int32 Execute() {
            CYMEMEX_HMI_ImgMngr.SetBitmapImageTestingMonochrome(_Container.drPage.flgColor, _newUri, _FmElement, false);
            return _NumLevel;
        }
        /// <summary>
        /// Loads the old image under the same page color flag.
        /// </summary>
        public Int32 UnExecute() {
            CYMEMEX_HMI_ImgMngr.SetBitmapImageTestingMonochrome(_Container.drPage.flgColor, _oldUri, _FmElement, false);
            return _NumLevel;
        }
        public string GetNameOp() {
            return this.GetType().Name + ", image changed";
        }
        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumLevel = level;
        }

        #endregion

        #endregion
        #endregion

        #endregion
        #region "Properties"
        public System.Collections.Generic.List<ElemDibujo> Elemts {
            get { return _elemts; }
            set {
                _elemts = value;
            }
        }
        #endregion
    }
}
