/*
 * Undo commands that add or remove drawing elements and cloned position pages. InsertCommand puts
 * an element onto its page's canvas on Execute and removes it on UnExecute; DeleteCommand does the
 * reverse and on undo also restores the element's child index and z-index. On a position page
 * whose linked position drawing is not loaded, DeleteCommand first activates that drawing, waits,
 * and works on its surface and element before reactivating the page that was active. Connection
 * elements are reconnected after being placed and disconnected before being removed, with
 * connection checks around those steps. ClonePosition inserts a cloned drawing into the data model
 * and links it to its source drawing; UnExecute removes the page and the link.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CYMEMEX.DrameNia.Editor {
    /// <summary>
    /// Command to record an element insertion
    /// </summary>
    class InsertCommand : ICommand {
        

        #region "Attributes"
        /// <summary>
        /// Element inserted and removed by this command; it is also the single entry of _elemts.
        /// </summary>
        public ElemDibujo _ed;
        private DrawingSurface _Container;
        /// <summary>
        /// Level returned by Execute and UnExecute.
        /// </summary>
        private Int32 _NumElem;
        /// <summary>
        /// When true, UnExecute passes _flgButtonInsertion as the last removal argument; when false
        /// that argument is always true.
        /// </summary>
        private bool _flgIsPosInsertion;
        private bool _flgButtonInsertion;
        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion

        #region "Constructor"
        public InsertCommand(ElemDibujo ed, Int32 numElem, Boolean flgIsPosInsertion, Boolean flgButtonInsertion, DrawingSurface container) {

            this._ed = ed;
            this._Container = container;
            this._NumElem = numElem;
            this._flgIsPosInsertion = flgIsPosInsertion;
            this._flgButtonInsertion = flgButtonInsertion;
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
            this._elemts.Add(ed);
        }
        #endregion

        #region "Methods"

        /// <summary>
        /// Puts the element on the page only if it is not already a child of the surface, so a
        /// repeated redo does not add it twice.
        /// </summary>
        public Int32 Execute() {

            FrameworkElement ee = _ed.elem;
            if (!_Container.Children.Contains(ee)) {
                // The page-level helper places the element, then the reorder runs on the same
                // page.
                GestionDibujos.PutElementOnCanvas(_Container.drPage, _ed);
                EditorConsola.ReordenaElementosEnCanvasSiProcede(_Container.drPage);

                // For connections the links are restored after the element is on the canvas, then
                // the surface's connections are checked.
                if (_ed.tipo_elem == Cymemex.Common.ResourceLibrary.SVG.Tool.Conexion) {
                    EditorConsola.ReconectarConexion(_ed);
                    GestionDibujos.VerificaConexiones(_Container);
                }
            }
            return _NumElem;
        }
        

        /// <summary>
        /// Order is the reverse of Execute: connections are checked and the connection is unlinked
        /// before the element leaves the canvas.
        /// </summary>
        public Int32 UnExecute() {
            if (_ed.tipo_elem == Cymemex.Common.ResourceLibrary.SVG.Tool.Conexion) {
                GestionDibujos.VerificaConexiones(_Container);
                EditorConsola.DesconectarConexion(_ed);
            }

            // Example: a position insertion made by a button passes true, one made otherwise
            // passes false; a non-position insertion always passes true.
            if (_flgIsPosInsertion)  GestionDibujos.RemoveElementFromCanvasNoUndoable(_Container.drPage, _ed, false, _flgButtonInsertion);
            else GestionDibujos.RemoveElementFromCanvasNoUndoable(_Container.drPage, _ed, false, true);

            EditorConsola.ReordenaElementosEnCanvasSiProcede(_Container.drPage);
            return _NumElem;
        }

        public string GetNameOp() {
            return this.GetType().Name + ", Insert";
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumElem = level;
        }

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
    /// Command to record an element deletion
    /// </summary>
    class DeleteCommand : ICommand {

        #region "Attributes"
        private ElemDibujo _ed;
        private DrawingSurface _Container;
        private Int32 _NumElem;
        /// <summary>
        /// Z-index recorded before deletion, written back on undo.
        /// </summary>
        private int _orgZ;
        /// <summary>
        /// Index among the surface's children recorded before deletion, restored on undo.
        /// </summary>
        private int _orgChildOrder;
        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion

        #region "Constructor"

        public DeleteCommand(ElemDibujo ed, Int32 orgZ, Int32 orgChildOrder, Int32 numElem, DrawingSurface container) {
            this._ed = ed;
            this._Container = container;
            this._NumElem = numElem;
            this._orgChildOrder = orgChildOrder;
            this._orgZ = orgZ;
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
            this._elemts.Add(ed);
        }

        #endregion


        #region "Methods for ICommand implementation"

        /// <summary>
        /// If the page is a position page and the element's position drawing is not loaded, the
        /// active page is remembered, the position drawing is activated, and both _Container and
        /// _ed are replaced by the surface and element on that page. The element is then removed as
        /// usual, and the remembered page is activated again.
        /// </summary>
        public Int32 Execute() {
            Cymemex.Common.ICFDataManager.Models.SVG _insertionPage = null;
            bool csfServerLoaded = false;
            if (_Container.drPage.isPosition) {
                if (_ed.positionConf?.positionPage != null) {
                    if (!DrawingPageMngr.IsSVGLoaded(_ed.mainEditor, _ed.positionConf.positionPage.Id)) {
                        _insertionPage = _ed.mainEditor.GetActivePage().Svg;
                        // Looks up the position drawing by ID in the data of the page active at
                        // this moment.
                        Cymemex.Common.ICFDataManager.Models.SVG posOrig = _ed.mainEditor.GetActivePage().Hmi.GetSVGByID(_ed.positionConf.positionPage.Id);
                        _ed.mainEditor.FuncActivatePageinBlock(_ed.mainEditor.GetActiveBlockPage(), posOrig, null);
                        //Sleep for 500ms
                        System.Threading.Thread.Sleep(500);
                        // The field is overwritten, so every later Execute and UnExecute works on
                        // this surface.
                        _Container = _ed.mainEditor.GetActivePage().drSurface;
                        csfServerLoaded = true;

                        //calculate new elemDib
                        var assoEl = Cymemex.Common.ICFDataManager.Operators.HMIDataObjMngr.GetElementoBaseDibujoByRefOBJ(posOrig, _ed.dataObject.Id);
                        // The element is found again on the newly loaded drawing by its data
                        // object ID and its linked ElemDibujo becomes _ed, which later calls keep
                        // using.
                        _ed = assoEl.linkedElemDibujo as ElemDibujo;

                    }
                }
            }

            if (_ed.tipo_elem == Cymemex.Common.ResourceLibrary.SVG.Tool.Conexion) {
                GestionDibujos.VerificaConexiones(_Container);
                EditorConsola.DesconectarConexion(_ed);
            }
            // Removal always passes true as the last argument, unlike InsertCommand's position
            // case.
            GestionDibujos.RemoveElementFromCanvasNoUndoable(_Container.drPage, _ed, false, true);
            EditorConsola.ReordenaElementosEnCanvasSiProcede(_Container.drPage);

            // Restores the page that was active before the switch, only when a switch happened.
            if (csfServerLoaded) {
                _ed.mainEditor.FuncActivatePageinBlock(_ed.mainEditor.GetActiveBlockPage(), _insertionPage, null);
            }

            return _NumElem;
        }

        /// <summary>
        /// Loads the position drawing under the same conditions as Execute but keeps the current
        /// _ed. After putting the element back it reorders, moves it to its recorded child index,
        /// sets its recorded z-index, and sorts the children by z-index. Example: an element
        /// deleted from index 3 with z 5 is reinserted at index 3 with z 5, then the sort can move
        /// it wherever z 5 belongs.
        /// </summary>
        public Int32 UnExecute() {
            Cymemex.Common.ICFDataManager.Models.SVG _insertionPage = null;
            bool csfServerLoaded = false;

            if (_Container.drPage.isPosition) {
                if (_ed.positionConf?.positionPage != null) {
                    if (!DrawingPageMngr.IsSVGLoaded(_ed.mainEditor, _ed.positionConf.positionPage.Id)) {
                        _insertionPage = _ed.mainEditor.GetActivePage().Svg;
                        Cymemex.Common.ICFDataManager.Models.SVG posOrig = _ed.mainEditor.GetActivePage().Hmi.GetSVGByID(_ed.positionConf.positionPage.Id);
                        _ed.mainEditor.FuncActivatePageinBlock(_ed.mainEditor.GetActiveBlockPage(), posOrig, null);
                        csfServerLoaded = true;
                        //Sleep for 500ms
                        System.Threading.Thread.Sleep(500);
                        _Container = _ed.mainEditor.GetActivePage().drSurface;

                    }
                }
            }

            // Puts the element back only when it is missing, and reconnects a connection only in
            // that case.
            if (!_Container.Children.Contains(_ed.elem)) {
                GestionDibujos.PutElementOnCanvas(_Container.drPage, _ed);
                if (_ed.tipo_elem == Cymemex.Common.ResourceLibrary.SVG.Tool.Conexion) {
                    EditorConsola.ReconectarConexion(_ed);
                    GestionDibujos.VerificaConexiones(_Container);
                }
            }
            EditorConsola.ReordenaElementosEnCanvasSiProcede(_Container.drPage);
            // Index and z-index are restored after the reorder, so the reorder does not overwrite
            // them.
            CYMEMEX_Misc.SetChildAtRealIndex(_Container, _ed.elem, _orgChildOrder);
            Panel.SetZIndex(_ed.elem, _orgZ);
            CYMEMEX_Misc.SortChildrenByZIndex(_Container);
            // Forces a layout pass so the restored order takes effect before any page switch
            // below.
            _Container.UpdateLayout();

            if (csfServerLoaded) {
                _ed.mainEditor.FuncActivatePageinBlock(_ed.mainEditor.GetActiveBlockPage(), _insertionPage, null);
            }
            return _NumElem;
        }

        public string GetNameOp() {
            return this.GetType().Name + ", Delete";
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumElem = level;
        }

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
    /// Command to clone a position
    /// </summary>
    class ClonePosition : ICommand {

        #region "Attributes"
        /// <summary>
        /// The editor, not a drawing element.
        /// </summary>
        private EditorConsola _ed;
        private PagesContainer _activeBlockPage;
        private PositionElementInfo _posele;
        /// <summary>
        /// Source drawing; its parent receives the clone and its linkedPosList holds the clone's
        /// ID.
        /// </summary>
        private Cymemex.Common.ICFDataManager.Models.SVG _pageSLDSVG;
        /// <summary>
        /// The cloned drawing that is inserted and later removed.
        /// </summary>
        private Cymemex.Common.ICFDataManager.Models.SVG _clonnedSVG;
        private Int32 _NumElem;
        /// <summary>
        /// Created empty; the command affects drawings, not canvas elements.
        /// </summary>
        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion

        #region "Constructor"

        public ClonePosition(EditorConsola ed, PagesContainer activeBlockPage, Cymemex.Common.ICFDataManager.Models.SVG pageSLDSVG, Cymemex.Common.ICFDataManager.Models.SVG pageBayPosSVG, PositionElementInfo poseled, Int32 numElem) {

            this._ed = ed;
            this._activeBlockPage = activeBlockPage;
            this._pageSLDSVG = pageSLDSVG;
            this._clonnedSVG = pageBayPosSVG;
            this._NumElem = numElem;
            this._posele = poseled;
            this._elemts = new System.Collections.Generic.List<ElemDibujo>();
        }
        #endregion

        #region "Methods"
        #region "Methods for ICommand implementation"

        /// <summary>
        /// Inserts the clone under the source drawing's parent, records the clone's ID on the
        /// source, then recomputes the hierarchy of the whole HMI so the new drawing gets its place
        /// there.
        /// </summary>
        public Int32 Execute() {

            Cymemex.Common.ICFDataManager.Models.Misc.Insert(_clonnedSVG, _pageSLDSVG.Parent);
            _pageSLDSVG.linkedPosList.Add(_clonnedSVG.Id);

            Cymemex.Common.ICFDataManager.Operators.DataOperators.SetHierarchy(_pageSLDSVG.getHMI());

            return _NumElem;
        }

        /// <summary>
        /// Removes the clone's page through the editor, drops its ID from the source's link list
        /// when that list exists, and, when the source has a drawing page, marks it modified and
        /// saves every modified page of the active block.
        /// </summary>
        public Int32 UnExecute() {
            PageOps.RemoveSVGPage(_ed, _activeBlockPage, _pageSLDSVG.getHMI(), _clonnedSVG.Id);
            if (_pageSLDSVG != null && _pageSLDSVG.linkedPosList != null) {
                _pageSLDSVG.linkedPosList.Remove(_clonnedSVG.Id);
            }

            if (_pageSLDSVG.linkedDrPage != null) {
                (_pageSLDSVG.linkedDrPage as DrawingPage).isModified = true;
                _ed.superBlockPagesList.SaveAllModifiedPagesActiveBlock2GlobalData();
            }

            return _NumElem;
        }

        public string GetNameOp() {
            return this.GetType().Name + ", ClonePosition";
        }

        #region "Methods interface"
        /// <summary>
        /// funcion que incrementa el nivel del comando y lo establece
        /// </summary>
        /// <param name="level">nivel de anidamiento</param>
        public void SetLevelInMultilevel(Int32 level) {
            this._NumElem = level;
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
}
