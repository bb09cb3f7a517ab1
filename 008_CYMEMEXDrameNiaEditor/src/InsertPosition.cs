/*
 * Records linking or unlinking of a position page with the page it is inserted in. Insertion adds
 * each page to the other's link lists through PosMngr, removal takes them out, and UnExecute runs
 * the opposite branch of Execute. Both directions mark both pages modified.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace CYMEMEX.DrameNia.Editor {
    /// <summary>
    /// Command to record a position insertion or removal
    /// </summary>
    class InsertPosition : ICommand {

        #region "Attributes"
        private EditorConsola _Editor;
        /// <summary>
        /// Surface of the insertion page, taken from it in the constructor.
        /// </summary>
        private DrawingSurface _Container;
        private PassButton2Page _passButton;

        /// <summary>
        /// Page that holds the position.
        /// </summary>
        private DrawingPage _InsertionPage;
        /// <summary>
        /// The position page linked to or unlinked from _InsertionPage.
        /// </summary>
        private DrawingPage _PosPage;
        private PositionElementInfo _PelemInfo;

        /// <summary>
        /// true records an insertion, false a removal; it chooses the branch in Execute, UnExecute
        /// and GetNameOp.
        /// </summary>
        private Boolean _FlgInsert;
        private Int32 _NumLevel;
        /// <summary>
        /// Not assigned by the constructor, so Elemts returns null until set.
        /// </summary>
        private System.Collections.Generic.List<ElemDibujo> _elemts;
        #endregion

        #region "Constructor"
        public InsertPosition(EditorConsola editor, DrawingPage insertionPage, DrawingPage posPage, PositionElementInfo pelemInfo, PassButton2Page pb, Boolean flgInsert, Int32 numLevel) {

            this._NumLevel = numLevel;

            this._Editor = editor;
            this._Container = insertionPage.drSurface;
            this._InsertionPage = insertionPage;
            this._PosPage = posPage;
            this._passButton = pb;
            this._PelemInfo = pelemInfo;
            this._FlgInsert = flgInsert;
        }

        /// <summary>
        /// A removal unlinks both pages on Execute, and its UnExecute links them both ways again,
        /// so undoing a removal restores the links.
        /// </summary>
        public Int32 Execute() {

            if (_FlgInsert) {
                PosMngr.AddPosition2LinkedList(_PosPage, _InsertionPage);
                PosMngr.AddPage2LinkingList(_InsertionPage, _PosPage);

                _InsertionPage.isModified = true;
                _PosPage.isModified = true;
            } else {
                // Removal identifies the other page by pageID, while adding passes the page
                // object.
                PosMngr.RemovePositionFromLinkedList(_PosPage.pageID, _InsertionPage);
                PosMngr.RemovePageFromLinkingList(_InsertionPage.pageID, _PosPage);
                _InsertionPage.isModified = true;
                _PosPage.isModified = true;
            }

            return _NumLevel;
        }

        public Int32 UnExecute() {
            // For an insertion, undo unlinks both pages; both pages stay marked modified.
            if (_FlgInsert) {
                PosMngr.RemovePositionFromLinkedList(_PosPage.pageID, _InsertionPage);
                PosMngr.RemovePageFromLinkingList(_InsertionPage.pageID, _PosPage);
                _InsertionPage.isModified = true;
                _PosPage.isModified = true;
            } else {
                PosMngr.AddPosition2LinkedList(_PosPage, _InsertionPage);
                PosMngr.AddPage2LinkingList(_InsertionPage, _PosPage);
                _InsertionPage.isModified = true;
                _PosPage.isModified = true;
            }

            return _NumLevel;
        }

        public string GetNameOp() {
            if (_FlgInsert) return this.GetType().Name + ", Insert position";
            else return this.GetType().Name + ", Remove position";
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

        #region "Properties"
        public System.Collections.Generic.List<ElemDibujo> Elemts {
            get { return this._elemts; }
            set {
                this._elemts = value;
            }
        }
        public DrawingPage PosPage {
            get { return _PosPage; }
        }
        public DrawingPage InsertionPage {
            get { return _InsertionPage; }
        }
        /// <summary>
        /// Writable level, as an alternative to SetLevelInMultilevel.
        /// </summary>
        public Int32 NumLevel {
            get { return _NumLevel; }
            set {
                _NumLevel = value;
            }
        }
        #endregion
    }
}
