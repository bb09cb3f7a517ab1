/*
 * Shows a titled, bordered grid of LedLine controls, and each line is backed by a child data
 * object under the block's own HMIDataObject. Lines arrive by drag-drop from the reference tree,
 * by existing data objects or by Item. Each addition asks the owning page to adapt, appends to
 * _listItems, recomputes the used column and line counts, resizes the border, places the line in
 * the next grid cell and renumbers Order. A line's cell comes from its list index and the grow
 * direction when it is added; swaps and relative moves read the cell back from canvas coordinates.
 * Appearance setters copy their values into named attributes of the data object and mark the page
 * modified, and the label text is two-way bound to the "Label" attribute.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Data;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.CentralError;
using Xceed.Wpf.Toolkit;

using CYMEMEX.DrameNia.Editor;
using HMIEditor;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Models;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Cymemex.Common.ResourceLibrary.Translation;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Child visuals (the border, the label and every LedLine) are positioned with Canvas.SetLeft
    /// and Canvas.SetTop relative to this control.
    /// </summary>
    public class LedBlock : DrawingSurface
    {
        #region - - - - - - Attributes - - - - - - 
        /// <summary>
        /// Copied into the "ID" attribute by the second constructor and used by cbEndEdition to
        /// find the blocks on other pages that share this block's label.
        /// </summary>
        string _ID = null;

        /// <summary>
        /// Supplies Editor, drPage and the layout and positioning calls; almost every setter and
        /// handler dereferences it, so it must not be null.
        /// </summary>
        LedBlockPage _homeLedsBlockPage;

        Border _BorderLedBlock = null;
        EditableTextBlock _LabelLedBlock = null;
        
        ElemDibujo _ElemDibujoLedBlock;
        HMIDataObject _relHMIDataObject;

        /// <summary>
        /// Insertion order is meaningful: SetElemPosAtTheEnd derives a new line's cell from its
        /// index, and SyncOrder writes the index into each data object's Order.
        /// </summary>
        List<LedLine> _listItems = null;

        /// <summary>
        /// _MaxColumns and _MaxLines are the capacity (MaxElems is their product); _NumColumns and
        /// _NumLines are the extent in use, as set by UpdateBlockLayout.
        /// </summary>
        int _MaxColumns = 0;
        int _MaxLines = 0;
        int _NumColumns = 0;

        int _NumLines = 0;

        /// <summary>
        /// These keep the constructor capacity, so an empty block keeps its default size after
        /// SetMaxColumns or SetMaxLines change the capacity.
        /// </summary>
        int _DefColumns = 0;
        int _DefLines = 0;
        /// <summary>
        /// Measured label size; its height pushes every row down in Row2Y and Y2Row and is added to
        /// the border height.
        /// </summary>
        Size _LabelSZ;
        int _ColumsWidth = 260;
        int _LinesHeight = 30;

        int _BorderThickness = 3;
        Brush _foregroundColor;
        int _topMargin = 5;
        int _labelLeftMargin = 30;
        int _elementLeftMargin = 30;
        int _elementTopMargin = 10;

        /// <summary>
        /// When set, these force the full line or column extent in UpdateBlockLayout regardless of
        /// how many elements exist.
        /// </summary>
        bool _FillLinesWithColumns = false;
        bool _FillColumnWithLines = false;
        bool _AlignLeft = true;
        bool _AlignTop = true;

        /// <summary>
        /// Vertical growth fills a column top to bottom before starting the next column; horizontal
        /// growth fills a row left to right.
        /// </summary>
        PrgConst.Grow _growLine = PrgConst.Grow.Vertically;
        /// <summary>
        /// Only stored and returned through IsLedLineSelected; nothing else in the class reads it.
        /// </summary>
        bool _IsContextualMenuOpenAtLedLine;

        #endregion

        #region - - - - - - Properties - - - - - -

        public string ID { get { return _ID; } }

        /// <summary>
        /// Kept so the two-way link between the label text and the "Label" attribute stays
        /// reachable after SetDataObjectBindings.
        /// </summary>
        Binding titleBinding = null;

        public LedBlockPage homeLedsBlockPage
        {
            get { return _homeLedsBlockPage; }
        }

        public List<LedLine> listItems
        {
            get { return _listItems; }
        }
        /// <summary>
        /// Setting the label also writes the attribute and resizes, because the measured label
        /// height is part of the border height.
        /// </summary>
        public string Label
        {
            get { return _LabelLedBlock.Text; }
            set
            {
                _LabelLedBlock.Text = value;
                SetLEDBlockInfo2DO("Label", _LabelLedBlock.Text);
                UpdateBlockSize();
                _homeLedsBlockPage.drPage.isModified = true;
            }
        }
        public HMIDataObject relHMIDataObject
        {
            get { return _relHMIDataObject; }
        }
        /// <summary>
        /// One brush is applied to the canvas, border and label together, and its string form is
        /// stored in the "Background" attribute.
        /// </summary>
        public Brush BackGround { get { return Background; } set { _BorderLedBlock.Background = _LabelLedBlock.Background = Background = value; SetLEDBlockInfo2DO("Background", Background.ToString()); _homeLedsBlockPage.drPage.isModified = true; } }
        public Brush Foreground
        {
            get { return _foregroundColor; }
            // The brush is also kept in _foregroundColor so Show can restore it after the disabled
            // brush has been applied.
            set { _foregroundColor = _BorderLedBlock.BorderBrush = _LabelLedBlock.Foreground = value; SetLEDBlockInfo2DO("Foreground", _foregroundColor.ToString()); _homeLedsBlockPage.drPage.isModified = true; }
        }
        public int BorderThickness
        {
            get
            {
                // Thickness is always set uniformly, so reading Left is enough; the double is
                // truncated to int.
                return (int)_BorderLedBlock.BorderThickness.Left;
            }
            set
            {
                _BorderLedBlock.BorderThickness = new Thickness(value);
                SetLEDBlockInfo2DO("Border", _BorderLedBlock.BorderThickness.Left.ToString());

                _homeLedsBlockPage.drPage.isModified = true;
            }
        }

        /// <summary>
        /// These write-only flags take effect only the next time UpdateBlockLayout runs; setting
        /// them does not re-layout by itself.
        /// </summary>
        public bool FillLinesWithColumns
        {
            set { _FillLinesWithColumns = value; _homeLedsBlockPage.drPage.isModified = true; }
        }
        public bool FillColumnWithLines
        {
            set { _FillColumnWithLines = value; _homeLedsBlockPage.drPage.isModified = true; }
        }
        public bool AlignLeft
        {
            set { _AlignLeft = value; _homeLedsBlockPage.drPage.isModified = true; }
        }
        public bool AlignTop
        {
            set { _AlignTop = value; _homeLedsBlockPage.drPage.isModified = true; }
        }

        /// <summary>
        /// Changes only the placement of later additions and the next layout; lines already placed
        /// keep their cells.
        /// </summary>
        public PrgConst.Grow HowToGrow
        {
            set { _growLine = value; }
        }

        public bool IsLedLineSelected
        {
            get { return _IsContextualMenuOpenAtLedLine; }
            set { _IsContextualMenuOpenAtLedLine = value; }
        }
        #endregion 

        #region - - - - - - local properties - - - - - -
        public bool IsFull
        {
            get
            {
                // Uses equality, while AddElement refuses any addition once the count reaches
                // MaxElems or more.
                if (_listItems.Count == MaxElems)
                    return true;
                else return false;
            }
        }
        public bool IsEmpty
        {
            get
            {
                if (_listItems.Count == 0)
                    return true;
                else return false;
            }
        }

        public int MaxElems
        {
            // Example: 3 columns by 8 lines gives 24 elements.
            get { return _MaxColumns * _MaxLines; }
        }
        public int NumElems
        {
            get { return _listItems.Count(); }
        }

        public int MaxColumns
        {
            get { return _MaxColumns; }
        }

        public int MaxLines
        {
            get { return _MaxLines; }
        }

        public int NumColumns
        {
            get { return _NumColumns; }
        }
        public int NumLines
        {
            get { return _NumLines; }
        }
        /// <summary>
        /// Dimming swaps in the disabled brush; re-enabling restores the stored foreground, not the
        /// current border brush.
        /// </summary>
        public bool Show
        {
            set
            {
                if (value)
                {
                    Opacity = PanelsDef._opacityEnabled; ;
                    _LabelLedBlock.Foreground = _BorderLedBlock.BorderBrush = _foregroundColor;
                }
                else
                {
                    Opacity = PanelsDef._opacityDisabled;
                    _LabelLedBlock.Foreground = _BorderLedBlock.BorderBrush = PanelsDef._brushForegroundDisabled;
                }
            }
        }

        public bool Highlight
        {//con canvas no va, ya que recubre a todos los que estan debajo
            set
            {
                // Turning highlight off falls back to this control's Background, which is the
                // brush that BackGround sets.
                if (value)
                    _LabelLedBlock.Background = _BorderLedBlock.Background = PanelsDef._brushBackGroundDrop;
                else
                    _LabelLedBlock.Background = _BorderLedBlock.Background = Background;
            }
        }



        #endregion

        #region - - - - - - init - - - - - - 
        //no van bien las text editions a no ser que las datas se obtengan en el evento onloaded
        public LedBlock(LedBlockPage parentBlockPage, HMIDataObject relHMIDO, string BlockID, int maxColums, int maxLines, int ColumnW, int LineH, int intXSep, int intYSep)
        {
            TracerScreen.WriteLine("LedBlock()");
            _ID = BlockID;
            _homeLedsBlockPage = parentBlockPage;
            _listItems = new List<LedLine>(MaxElems);
            // The Def values keep the initial capacity for sizing the block while it has no
            // elements.
            _DefLines = _MaxLines = maxLines;
            _DefColumns = _MaxColumns = maxColums;
            _NumLines = 0;
            _NumColumns = 0;
            _elementLeftMargin = intXSep;
            _elementTopMargin = intYSep;
            _ColumsWidth = ColumnW;
            _LinesHeight = LineH;
            Background = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(Cymemex.Common.ResourceLibrary.Constants.DefBackground);
            Background = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(Cymemex.Common.ResourceLibrary.Constants.DefBackground);

            _foregroundColor = PanelsDef._DefForeground;

            AllowDrop = true;

            // Preview events are used so the block handles drag and drop before its child lines
            // can see the events.
            this.PreviewDragEnter += new DragEventHandler(LedBlock_DragEnter);
            this.PreviewDragLeave += new DragEventHandler(LedBlock_DragLeave);
            this.PreviewDrop += new DragEventHandler(LedBlock_Drop);
            this.MouseEnter += new MouseEventHandler(LedBlock_MouseEnter);
            this.MouseLeftButtonDown += new MouseButtonEventHandler(LedBlock_MouseLeftButtonDown);
            this.KeyDown += new KeyEventHandler(LedBlock_KeyDown);

            _BorderLedBlock = new Border();
            _BorderLedBlock.Background = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(Cymemex.Common.ResourceLibrary.Constants.DefBackground);
            _BorderLedBlock.BorderBrush = _foregroundColor;
            _BorderLedBlock.BorderThickness = new Thickness(_BorderThickness);
            ElemDibujo _bordereDibujoLedBlock = new ElemDibujo(homeLedsBlockPage.Editor, Cymemex.Common.ResourceLibrary.SVG.Tool.LedBlockBorder, _BorderLedBlock);
            this.Children.Add(_BorderLedBlock);
            Canvas.SetLeft(_BorderLedBlock, 2);
            Canvas.SetTop(_BorderLedBlock, _topMargin);

            _LabelLedBlock = new EditableTextBlock();
            _LabelLedBlock.FontFamily = new FontFamily(PanelsDef._FontFam);
            _LabelLedBlock.FontSize = PanelsDef._FontSize;
            _LabelLedBlock.Background = Background ;
            _LabelLedBlock.Foreground = _foregroundColor;
            _LabelLedBlock.IsEnabled = true;
            _LabelLedBlock.BaselineOffset = 0;
            _LabelLedBlock.VerticalAlignment = VerticalAlignment.Center;
            _LabelLedBlock.HorizontalAlignment = HorizontalAlignment.Center;
            _LabelLedBlock.Text = "LABEL";
            _LabelLedBlock.EndEditionCallback = this.cbEndEdition;
            _LabelLedBlock.LostFocusCallback = this.cbLostFocus;

            _LabelLedBlock.MouseEnter += _LabelLedBlock_MouseEnter;
            _LabelLedBlock.MouseLeave += _LabelLedBlock_MouseLeave;
            _LabelLedBlock.MouseLeftButtonDown += _LabelLedBlock_MouseLeftButtonDown;
            // The label is measured before any row position is computed, since rows are offset by
            // its height.
            _LabelSZ = MiscText.GetTextSize(_LabelLedBlock);
            ElemDibujo _labelElemDibujoLedBlock = new ElemDibujo(homeLedsBlockPage.Editor, Cymemex.Common.ResourceLibrary.SVG.Tool.LedBlockLabel, _LabelLedBlock);
            this.Children.Add(_LabelLedBlock);
            Canvas.SetLeft(_LabelLedBlock, _labelLeftMargin);
            Canvas.SetTop(_LabelLedBlock, 0);

            // Both counts are still zero here, so this produces the default empty-block size.
            UpdateBlockSize();
            _ElemDibujoLedBlock = new ElemDibujo(homeLedsBlockPage.Editor, Cymemex.Common.ResourceLibrary.SVG.Tool.LedBlock, this);
            // The data object must be set before SetDataObjectBindings, which looks up its "Label"
            // attribute.
            _relHMIDataObject = relHMIDO;
            SetDataObjectBindings();
        }

      
 
        private void LedBlock_KeyDown(object sender, KeyEventArgs e)
        {

        }
        /// <summary>
        /// Used when a new block is created in the editor: a fresh data object of the LED block
        /// stereotype is made in the page's Svg, and then the ID and current look are copied to its
        /// attributes.
        /// </summary>
        public LedBlock(LedBlockPage parentBlockPage, string BlockID, int maxColums, int maxLines, int ColumnW, int LineH, int intXSep, int intYSep)
            : this(parentBlockPage, HMIDataObjMngr.CreateDataObject(Cymemex.Common.ResourceLibrary.Constants.LedBlockStereotype, parentBlockPage.drPage.Svg), BlockID, maxColums, maxLines, ColumnW, LineH, intXSep, intYSep)
        {
            // Each write is skipped silently if the data object lacks an attribute with that name.
            SetLEDBlockInfo2DO("ID", _ID);
            SetLEDBlockInfo2DO("Border", _BorderLedBlock.BorderThickness.Left.ToString());
            SetLEDBlockInfo2DO("Background", _BorderLedBlock.Background.ToString());
            SetLEDBlockInfo2DO("Foreground", _BorderLedBlock.BorderBrush.ToString());
        }
        #endregion

        #region - - - - - - basic functions - - - - - -

        /// <summary>
        /// Rebuilds a line from an existing data object by resolving its associated-signal
        /// reference. If no Item is found, only a warning is logged and the line is still created
        /// with a null item. On success the block is repositioned, shown and the page recomposed.
        /// </summary>
        public bool AddElement(HMIDataObject hmiDO)
        {
            string referencedElement = HMIDataObjMngr.GetAttribValueByName(hmiDO, PrgTags.ledLineAssociatedSignal);
            Item itemRef = (DataOperators.GetReferencedElement(referencedElement, hmiDO, false, true) as Item);
            if (null == itemRef)
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Warning, CentralConsoleAndErrorManager.ErrorDetails.infoMsg, "LedBlock.AddElement item <" + referencedElement + "> not found");
            LedLine _elementLedLine = new LedLine(_homeLedsBlockPage, this, hmiDO, itemRef, new Size(_ColumsWidth, _LinesHeight));
            if (AddElement(_elementLedLine))
            {
                UpdateBlockPosition();
                Show = true;
                _homeLedsBlockPage.AdjustComposition();
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Creates a new child data object whose associated-signal attribute references the item.
        /// Returns false if creation fails or if the item's stereotype chain does not accept the
        /// attribute's reference type.
        /// </summary>
        public bool AddElement(Item basedItem) //es el que van asociados los digital y analogicos en el registro de digital o analogicos
        {
            List<AttribInfo> _attribInfoList = new List<AttribInfo>();
            string stringReferenceToItem = DataOperators.GetReferenceToElement(basedItem, _relHMIDataObject);
            _attribInfoList.Add(new AttribInfo(PrgTags.ledLineAssociatedSignal, stringReferenceToItem));

            HMIDataObject _dObject = HMIDataObjMngr.CreateDataObject(Cymemex.Common.ResourceLibrary.Constants.LedLineStereotype, _relHMIDataObject, null, _attribInfoList);
            if (_dObject == null)
                return false;

            if (!IsAllowed2DropItemOnHMIDataObject(basedItem, _dObject))
                return false;

            LedLine _elementLedLine = new LedLine(_homeLedsBlockPage, this, _dObject, basedItem, new Size(_ColumsWidth, _LinesHeight));
            return AddElement(_elementLedLine);
        }
        /// <summary>
        /// Returns false when the page does not adapt or when the block already holds MaxElems
        /// lines.
        /// </summary>
        public bool AddElement(LedLine elementLedLine)
        {
            // The page is asked to make room first; only after it agrees is the block's own
            // capacity checked.
            if (homeLedsBlockPage.AdaptBlocks2NewElements(this, 1))
            {
                if (_listItems.Count >= MaxElems)
                    return false;

                _listItems.Add(elementLedLine);
                // The data object is attached only when it is not already a child. This lets
                // CompactLedLines re-add lines whose data objects ClearBlock detached, without
                // adding duplicates.
                if (elementLedLine.dataObject != null)
                    if (!_relHMIDataObject.HMIDataObjects.Contains(elementLedLine.dataObject))
                    {
                        HMIDataObjMngr.AddHDO2HDO(elementLedLine.dataObject, _relHMIDataObject);
                        ((DataUnit)elementLedLine.dataObject).UpdateID();
                    }
                // The counts are computed from the new total before sizing, and the cell is
                // derived from the new last index, so this order matters.
                UpdateBlockLayout(_listItems.Count);
                UpdateBlockSize();
                Children.Add(elementLedLine);
                SetElemPosAtTheEnd(elementLedLine);
                SyncOrder();
            }
            else
                return false;
            return true;
        }

        /// <summary>
        /// Removing the last line resets the counts, recomposes the page and dims the block;
        /// otherwise CompactLedLines re-adds the rest to close the gap.
        /// </summary>
        public void RemoveLedLine(LedLine elementLedLine)
        {
            Children.Remove(elementLedLine);
            _listItems.Remove(elementLedLine);
            HMIDataObjMngr.RemoveHDOFromHDO(elementLedLine.dataObject, _relHMIDataObject);
            if (_listItems.Count == 0)
            {
                _NumColumns = 0;
                _NumLines = 0;
                _homeLedsBlockPage.AdjustComposition();
                Show = false;
            }
            else  
                CompactLedLines();
            _homeLedsBlockPage.drPage.isModified = true;
        }
        /// <summary>
        /// Detaches every line visually and every child data object, but neither hides, resizes nor
        /// marks the page modified; CompactLedLines relies on that.
        /// </summary>
        public void ClearBlock()
        {
            for (int i = 0; i < _listItems.Count; i++)
            {
                Children.Remove(_listItems[i]);
            }
            _listItems.Clear();
            HMIDataObjMngr.ClearAllHDOFromHDO(_relHMIDataObject);
            _NumColumns = 0;
            _NumLines = 0;
        }
        public void ClearAll()
        {
            ClearBlock();
            Show = false;
            _homeLedsBlockPage.drPage.isModified = true;
            _homeLedsBlockPage.AdjustComposition();
            _homeLedsBlockPage.Editor.RemoveAllSelections(_homeLedsBlockPage.drPage);
        }

        /// <summary>
        /// Lines without a data object are skipped but still use up an index, so Order values can
        /// have gaps.
        /// </summary>
        public void SyncOrder()
        {
            for (int count = 0; count < _listItems.Count; count++)
            {
                if (_listItems[count].dataObject != null)
                    _listItems[count].dataObject.Order = count;
            }
        }
        #endregion

        #region - - - - - - Posiciones - - - - - -
        public int Column2X(int idxColumn)
        {
            // Example: left margin 30 and column width 260 put column 2 at x = 30 + 520 = 550.
            return _elementLeftMargin + idxColumn * _ColumsWidth;
        }
        public int X2Column(int x)
        {
            // A quarter column of tolerance rounds near positions to the nearest column: x = 550
            // gives (550 - 30 + 65) / 260 = 2 in integer division.
            return (x - _elementLeftMargin + _ColumsWidth / 4) / _ColumsWidth;
        }

        public int Row2Y(int idxRow)
        {
            // Example: top margin 10, line height 30 and label height 20 put row 3 at y = 10 + 90
            // + 20 = 120.
            return (int)(_elementTopMargin + idxRow * _LinesHeight + _LabelSZ.Height);
        }

        public int Y2Row(int y)
        {
            // Inverse of Row2Y with a quarter-line tolerance: y = 120 gives (120 - 10 - 20 + 7) /
            // 30 = 3.23, truncated to 3.
            return (int)((y - _elementTopMargin - _LabelSZ.Height + _LinesHeight / 4) / _LinesHeight);
        }
        #endregion

        #region - - - - - - Mov - - - - - -

        /// <summary>
        /// Places the element at the cell for the last list index, so it must be called after the
        /// element is appended. Vertical growth needs _MaxLines above zero here, and horizontal
        /// growth needs _MaxColumns above zero, since DivRem throws on zero.
        /// </summary>
        public void SetElemPosAtTheEnd(FrameworkElement fmEl)
        {
            int idxRow, idxColumn;
            // Example with _MaxLines 8: the 10th element (index 9) goes to column 1, row 1.
            // Horizontally with _MaxColumns 2, index 9 goes to row 4, column 1.
            if (_growLine == PrgConst.Grow.Vertically)
                idxColumn = Math.DivRem((listItems.Count - 1), _MaxLines, out idxRow);
            else
                idxRow = Math.DivRem((listItems.Count - 1), _MaxColumns, out idxColumn);
            SetElemPosAtRowColumn(fmEl, idxRow, idxColumn);
        }
        public void SetElemPosAtRowColumn(FrameworkElement fmEl, int idxRow, int idxColumn)
        {

            Canvas.SetLeft(fmEl, Column2X(idxColumn));
            Canvas.SetTop(fmEl, Row2Y(idxRow));
        }
        /// <summary>
        /// Returns -1 for both outputs and false when the element is not in this block; otherwise
        /// the cell is read back from its canvas position.
        /// </summary>
        public bool GetPosRowColumnForElem(FrameworkElement fmEl, out int idxRow, out int idxColumn)
        {
            idxRow = idxColumn = -1;
            for (int i = 0; i < listItems.Count; i++)
                if (listItems[i] == fmEl)
                {
                    idxColumn = X2Column((int)Canvas.GetLeft(fmEl));
                    idxRow = Y2Row((int)Canvas.GetTop(fmEl));
                    return true;
                }
            return false;
        }
        /// <summary>
        /// Searches linearly, comparing each line's derived cell; returns null when no line
        /// occupies the cell.
        /// </summary>
        public FrameworkElement GetElemFromRowColumn(int idxRow, int idxColumn)
        {
            int xIdxColumn, xIdxRow;
            for (int i = 0; i < listItems.Count; i++)
            {
                xIdxColumn = X2Column((int)Canvas.GetLeft(listItems[i]));
                xIdxRow = Y2Row((int)Canvas.GetTop(listItems[i]));
                if (xIdxColumn == idxColumn && xIdxRow == idxRow)
                    return listItems[i];
            }
            return null;

        }

        /// <summary>
        /// Acts only when both elements belong to this block: positions are exchanged, and then the
        /// list and both lines are passed to PanelLedsFunc.Swap. SyncOrder is not called here.
        /// </summary>
        public void SwapElemsPos(FrameworkElement fmEl1, FrameworkElement fmEl2)
        {
            int fmEl1_Row, fmEl1_Column, fmEl2_Row, fmEl2_Column;
            if (GetPosRowColumnForElem(fmEl1, out fmEl1_Row, out fmEl1_Column) && GetPosRowColumnForElem(fmEl2, out fmEl2_Row, out fmEl2_Column))
            {
                SetElemPosAtRowColumn(fmEl1, fmEl2_Row, fmEl2_Column);
                SetElemPosAtRowColumn(fmEl2, fmEl1_Row, fmEl1_Column);
                PanelLedsFunc.Swap(listItems, fmEl1 as LedLine, fmEl2 as LedLine);
            }

        }
        /// <summary>
        /// Moves an element one cell by swapping it with its neighbour; nothing happens when there
        /// is no neighbour.
        /// </summary>
        public void SwapElemsPos(FrameworkElement fmEl1, PrgDef.relMovement movement)
        {
            int fmEl1_Row, fmEl1_Column, fmEl2_Row, fmEl2_Column;
            FrameworkElement fmEl2;
            bool Exito;
            Exito = GetPosRowColumnForElem(fmEl1, out fmEl1_Row, out fmEl1_Column);
            if (Exito)
            {
                switch (movement)
                {
                    case PrgDef.relMovement.Right:
                        fmEl2 = GetElemFromRowColumn(fmEl1_Row, fmEl1_Column + 1);
                        if (fmEl2 != null)
                            SwapElemsPos(fmEl1, fmEl2);
                        break;
                    case PrgDef.relMovement.Left:
                        // Left and Top check for index zero first, because a negative cell cannot
                        // be looked up; Right and Bottom rely on the lookup returning null past
                        // the filled cells.
                        if (fmEl1_Column > 0)
                        {
                            fmEl2 = GetElemFromRowColumn(fmEl1_Row, fmEl1_Column - 1);
                            if (fmEl2 != null)
                                SwapElemsPos(fmEl1, fmEl2);
                        }
                        break;
                    case PrgDef.relMovement.Bottom:
                        fmEl2 = GetElemFromRowColumn(fmEl1_Row + 1, fmEl1_Column);
                        if (fmEl2 != null)
                            SwapElemsPos(fmEl1, fmEl2);
                        break;
                    case PrgDef.relMovement.Top:
                        if (fmEl1_Row > 0)
                        {
                            fmEl2 = GetElemFromRowColumn(fmEl1_Row - 1, fmEl1_Column);
                            if (fmEl2 != null)
                                SwapElemsPos(fmEl1, fmEl2);
                        }
                        break;
                }
            }
        }

        #endregion

        #region - - - - - - data Layout - - - - - -
        /// <summary>
        /// Neither setter validates or re-lays out and both always return true;
        /// AdaptBlock2NumberOfElements is what applies the new capacity.
        /// </summary>
        public bool SetMaxColumns(int newMaxColumns)
        {
            _MaxColumns = newMaxColumns;
            return true;
        }

        public bool SetMaxLines(int newMaxLines)
        {
            _MaxLines = newMaxLines;
            return true;
        }
        public void AdaptBlock2NumberOfElements()
        {
            AdaptBlock2NumberOfElements(_listItems.Count());
        }
        /// <summary>
        /// The order is: counts, then re-adding every line into its cell, then border size, then
        /// page position, which depends on the new size.
        /// </summary>
        public void AdaptBlock2NumberOfElements(int numElems)
        {
            UpdateBlockLayout(numElems);
            CompactLedLines();
            UpdateBlockSize();
            UpdateBlockPosition();
        }
        /// <summary>
        /// Computes how many columns and lines are used for numElems elements. Vertically with
        /// _MaxLines 8: 10 elements give Div 1 and remainder 2, so 8 lines and 2 columns; 5
        /// elements give 5 lines and 1 column. With 0 elements and no fill flags, both counts are
        /// 0, which UpdateBlockSize treats as empty.
        /// </summary>
        public void UpdateBlockLayout(int numElems)
        {
            int remainder = 0;
            if (_growLine == PrgConst.Grow.Vertically)
            {
                if (_MaxLines == 0)
                {
                    _NumColumns = 0;
                    _NumLines = 1;
                }
                else
                {
                    int Div = 0;
                    Div = Math.DivRem(numElems, _MaxLines, out remainder);
                    if (Div >= 1 || _FillColumnWithLines)
                        _NumLines = _MaxLines;
                    else
                        _NumLines = remainder;
                    if (_FillLinesWithColumns)
                        _NumColumns = _MaxColumns;
                    else
                    {
                        _NumColumns = Div;
                        if (remainder > 0)
                            _NumColumns++;
                    }
                }
            }
            else
            {
                // Horizontally with _MaxColumns 3: 7 elements give Div 2 and remainder 1, so 3
                // lines and 3 columns; 2 elements give 1 line and 2 columns.
                if (_MaxColumns == 0)
                {
                    _NumColumns = 1;
                    _NumLines = 0;
                }
                else
                {
                    int Div = 0;
                    Div = Math.DivRem(numElems, _MaxColumns, out remainder);
                    if (_FillColumnWithLines)
                        _NumLines = _MaxLines;
                    else
                    {
                        _NumLines = Div;
                        if (remainder > 0)
                            _NumLines++;
                    }
                    if (Div >= 1 || _FillLinesWithColumns)
                        _NumColumns = _MaxColumns;
                    else
                        _NumColumns = remainder;
                }

            }
        }
        public void UpdateBlockSize()
        {
            // The label is re-measured because its text may have changed through Label or the
            // binding.
            _LabelSZ = MiscText.GetTextSize(_LabelLedBlock);
            if (_NumColumns == 0 || _NumLines == 0)
            {
                // When empty, the border uses half the default extent: default columns 2, width
                // 260 and margin 30 give 60 + 260 = 320.
                _BorderLedBlock.Width = 2 * _elementLeftMargin + _DefColumns * _ColumsWidth / 2;
                _BorderLedBlock.Height = 2 * _elementTopMargin + _DefLines * _LinesHeight / 2 + _LabelSZ.Height;
            }
            else
            {
                _BorderLedBlock.Width = 2 * _elementLeftMargin + _NumColumns * _ColumsWidth;
                _BorderLedBlock.Height = 2 * _elementTopMargin + _NumLines * _LinesHeight + _LabelSZ.Height; ;
            }
            // The extra canvas space covers the border's offsets of 2 on the left and _topMargin
            // on top.
            Width = _BorderLedBlock.Width + 4;
            Height = _BorderLedBlock.Height + 6;
        }
        public void UpdateBlockPosition()
        {
            // Asks the page for coordinates from the alignment flags and the current size, so this
            // must follow UpdateBlockSize.
            Canvas.SetLeft(this, homeLedsBlockPage.GetHPos(_AlignLeft, Width));
            Canvas.SetTop(this, homeLedsBlockPage.GetVPos(_AlignTop, Height));
        }

        /// <summary>
        /// Rebuilds the grid by copying the list, clearing the block and re-adding each line in
        /// order, so every line lands in the next free cell. Each re-add goes through the page
        /// check and the capacity check, and a line that is refused is not put back.
        /// </summary>
        public void CompactLedLines()
        {
            List<LedLine> listAux = new List<LedLine>();
            listAux.AddRange(_listItems);
            ClearBlock();
            for (int i = 0; i < listAux.Count; i++)
                AddElement(listAux[i]);
            SyncOrder();
        }

        #endregion
        #region - - - - - - funcion callbacks - - - - - -

        /// <summary>
        /// Compares the capacity with the given count alone, not with the current count plus the
        /// new elements.
        /// </summary>
        public bool HasEnoughtSpaceForNewElements(int numElems)
        {
            if (MaxElems >= numElems)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks whether a candidate grid holds the current lines: 2 rows by 3 columns holds 5
        /// lines, but not 7.
        /// </summary>
        public bool CanContentElementsInNewLayout(int numRows, int numColums)
        {
            if (numRows * numColums >= NumElems)
                return true;
            else
                return false;
        }


        /// <summary>
        /// Runs when label editing ends, and acts only on a real text change on a page whose group
        /// is Panels. With more than one LED page the user must confirm, since SetName2AllBlocks
        /// renames every block with this ID. Cancelling restores the old text and returns false
        /// without moving focus.
        /// </summary>
        public bool cbEndEdition(bool modified)
        {
            if (modified)
            {
                if (this._homeLedsBlockPage != null && _homeLedsBlockPage.drPage != null && _homeLedsBlockPage.drPage.SVGsGroup is Panels)
                {
                    if (String.Compare(_LabelLedBlock.Text, _LabelLedBlock.OldText) != 0)
                    {
                        Panels _Panel = (_homeLedsBlockPage.drPage.SVGsGroup as Panels);
                        int numSvgs = 0;
                        for (int i = 0; i < _Panel.SVGs.Count; i++)
                            if (_Panel.SVGs[i].IsLEDPage)
                                numSvgs++;
                        if (numSvgs > 1)
                        {
                            MessageBoxResult messageBoxResult = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("MsgNewNameAtAllpages") + Cymemex.Common.ResourceLibrary.Constants.NewLineString + UITextLookupConverter.Traduccion("QueryContinue"), "", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                            if (messageBoxResult != MessageBoxResult.OK)
                            {
                                _LabelLedBlock.Text = _LabelLedBlock.OldText;
                                return false;
                            }
                        }
                        _homeLedsBlockPage.drPage.isModified = true;
                        _Panel.SetName2AllBlocks(Cymemex.Common.ResourceLibrary.Constants.LedBlockStereotype, "ID", this.ID, "Label", _LabelLedBlock.Text, _relHMIDataObject);

                        // When exactly one element is selected, its selector is resized to fit the
                        // changed label; any exception from this is ignored.
                        if (_homeLedsBlockPage.Editor.GetNumberOfSelectedItems() == 1)
                        {
                            try
                            {
                                FrameworkElement uiE = _homeLedsBlockPage.Editor.GetElementFromSelectionAtIndex(0);
                                _homeLedsBlockPage.Editor.UpdateSelectorSize(uiE, new Size(uiE.ActualWidth, uiE.ActualHeight));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            // Focus goes back to the drawing surface and viewer so that keys no longer reach the
            // label.
            _homeLedsBlockPage.drPage.drSurface.Focus();
            _homeLedsBlockPage.drPage.parentTabPage.drawingViewer.Focus();
            return true;
        }
        /// <summary>
        /// Same focus hand-back as at the end of cbEndEdition, with a layout update after each
        /// focus change.
        /// </summary>
        public bool cbLostFocus()
        {
            _homeLedsBlockPage.drPage.drSurface.Focus();
            _homeLedsBlockPage.drPage.drSurface.UpdateLayout();
            _homeLedsBlockPage.drPage.parentTabPage.drawingViewer.Focus();
            _homeLedsBlockPage.drPage.parentTabPage.drawingViewer.UpdateLayout();
            return true;
        }
        private void _LabelLedBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // Marking these events handled keeps label hover events from reaching the block.
            e.Handled = true;
        }

        private void _LabelLedBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// A click while editing is already active is ignored. Editing starts only when the block
        /// has lines; the modified flag is reset first so cbEndEdition reacts only to this edit.
        /// </summary>
        private void _LabelLedBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (LedBlockMngr.IsInEdition(_LabelLedBlock))
            {
                return;
            }
            
            if (_listItems.Count > 0)
            {
                _homeLedsBlockPage.Editor.RemoveAllSelections(_homeLedsBlockPage.drPage);
                _LabelLedBlock.ClearModified();
                EnableTextEdition();
                _homeLedsBlockPage.Editor.AddItem2SelectionGroup(_homeLedsBlockPage.drPage.drSurface, _LabelLedBlock, Canvas.GetLeft(_LabelLedBlock), Canvas.GetTop(_LabelLedBlock));
            }
            e.Handled = true;
        }
        /// <summary>
        /// Brings the block above the page's highest z-index and ends any edit on the selected
        /// lines or labels before clearing the selection, then selects the block and clears the
        /// properties view.
        /// </summary>
        private void LedBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LedBlock _ledBlock = sender as LedBlock;
            int maxZIndex = _ledBlock._homeLedsBlockPage.GetMaxZIndex();
            Panel.SetZIndex(_ledBlock, maxZIndex + 1);

            for (int i = 0; i < _homeLedsBlockPage.Editor.GetNumberOfSelectedItems(); i++)
            {
                FrameworkElement _uiIE = _homeLedsBlockPage.Editor.GetElementFromSelectionAtIndex(i);
                if (GestionDibujos.IsLedLine(_uiIE))
                {
                    LedLineMngr.DisableEdition(_uiIE as LedLine);
                }
                else if (_uiIE is EditableTextBlock)
                {
                    LedBlockMngr.DisableEdition(_uiIE as EditableTextBlock);
                }
            }
            _ledBlock._homeLedsBlockPage.Editor.RemoveAllSelections(_ledBlock._homeLedsBlockPage.Editor.GetActivePage());
            _homeLedsBlockPage.Editor.AddItem2SelectionGroup(_homeLedsBlockPage.drPage.drSurface,_ledBlock, Canvas.GetLeft(_ledBlock), Canvas.GetTop(_ledBlock));
            Comm2PropertiesView.ClearPropertiesView();
            e.Handled = true;
        }
        private void LedBlock_MouseEnter(object sender, MouseEventArgs e)
        {
        }
        private void LedBlock_DragEnter(object sender, DragEventArgs e)
        {
            // Only data in the "FromRefTree" format is reacted to; other drags are still marked
            // handled.
            if (e.Data.GetDataPresent("FromRefTree"))
            {
                homeLedsBlockPage.Editor.RemoveAllSelections(homeLedsBlockPage.Editor.GetActivePage());
                Show = true;
                Highlight = true;//necesario mover todo el layout para q se quite, creo q no merece tanta pena ya q se va a quedar highlight si entra una ledline
            }
            e.Handled = true;
        }
        private void LedBlock_DragLeave(object sender, DragEventArgs e)
        {
            // highlight
            if (_listItems.Count == 0)
                Show = false;
            Highlight = false;
            e.Handled = true;
        }
        private void LedBlock_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent("FromRefTree"))
            {
                IEnumerable<DataUnit> itemDragged = e.Data.GetData("FromRefTree") as IEnumerable<DataUnit>;
                // The page must accept all dragged items at once before any of them are added.
                if (!homeLedsBlockPage.AdaptBlocks2NewElements(this, itemDragged.Count()))
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ErrorNoMoreSignalsAllowed"), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
                else
                {
                    for (int i = 0; i < itemDragged.Count(); i++)
                    {
                        // Each dragged DataUnit is cast to Item, and after every successful add
                        // the layout is recomputed for the new count.
                        Item hmiDO = (Item)itemDragged.ElementAt(i);
                        if (AddElement(hmiDO))
                            AdaptBlock2NumberOfElements(listItems.Count);
                    }
                    homeLedsBlockPage.AdjustComposition();
                }
            }
            // An empty block is dimmed again, for example when every dragged item was rejected.
            if (_listItems.Count == 0)
                Show = false;
            Highlight = false;
            e.Handled = true;
        }

        #endregion

        #region - - - - - - basic funcions - - - - - -

        /// <summary>
        /// Editable, enabled and edit mode are all set, and DisableTextEdition clears only the last
        /// two.
        /// </summary>
        void EnableTextEdition()
        {
            _LabelLedBlock.IsEditable = true;
            _LabelLedBlock.IsEnabled = true;
            _LabelLedBlock.IsInEditMode = true;
        }
        void DisableTextEdition()
        {
            _LabelLedBlock.IsEnabled = false;
            _LabelLedBlock.IsInEditMode = false;

        }
        /// <summary>
        /// Allows the item when any entry of its StereotypeChain matches the reference type of the
        /// associated-signal attribute, compared without case. Null inputs, a null chain or no
        /// match are logged and return false.
        /// </summary>
        public bool IsAllowed2DropItemOnHMIDataObject(Item basedItem, HMIDataObject _dObject)
        {
            if (_dObject == null || basedItem == null)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.InformativeMsg, CentralConsoleAndErrorManager.ErrorDetails.informativeMsg, "Trying 2 add null elements."); return false;
            }
            Attrib absAtrrRefendedItem = (Attrib)HMIDataObjMngr.GetAttribByName(_dObject, PrgTags.ledLineAssociatedSignal);
            string[] allowedStereotypeList = basedItem.StereotypeChain;
            if (allowedStereotypeList != null)
                for (int i = 0; i < allowedStereotypeList.Count(); i++)
                    if (String.Compare(absAtrrRefendedItem.reftype, allowedStereotypeList[i], true) == 0)
                        return true;
            CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.InformativeMsg, CentralConsoleAndErrorManager.ErrorDetails.informativeMsg, "Trying to add not allowed signals");
            return false;
        }
        
        /// <summary>
        /// Binds the label text two-way to the Value of the "Label" attribute through a converter
        /// that receives the label itself.
        /// </summary>
        public void SetDataObjectBindings()
        {
            titleBinding = new Binding("Value");
            titleBinding.Source = HMIDataObjMngr.GetAttribByName(_relHMIDataObject, "Label");
            titleBinding.Mode = BindingMode.TwoWay;
            titleBinding.Converter = new Str2EditableTextBoxConverter();
            titleBinding.ConverterParameter = _LabelLedBlock;

            _LabelLedBlock.SetBinding(EditableTextBlock.TextProperty, titleBinding);
            if (titleBinding.Source is Attrib)
            {
                string stereotype = (titleBinding.Source as Attrib).Stereotype;
                // A stereotype such as "VisString64" limits the label to 64 characters; the number
                // is parsed from what follows the first nine characters, so it works only when the
                // stereotype starts with "VisString".
                if ((stereotype != null) && (stereotype.Contains("VisString")))
                {
                    int long_VisString = 0;
                    if (int.TryParse(stereotype.Substring("VisString".Length), out long_VisString))
                        _LabelLedBlock.MaxLength = long_VisString;
                }
            }
        }
        #endregion
        #region - - - - - - clone functions - - - - - -
        /// <summary>
        /// Renumbers Order first so the cloned lines carry the current order. The clone gets a new
        /// data object through the second constructor with default colours and border; only ID,
        /// capacity, sizes and margins are passed on. Cloned lines are added to the list only, not
        /// as children, and without layout.
        /// </summary>
        public LedBlock GetClon() //Solo busca para copiar, push /pop
        {
            SyncOrder();
            LedBlock _clonLedblock = new LedBlock(_homeLedsBlockPage, ID, _MaxColumns, _MaxLines, _ColumsWidth, _LinesHeight, _elementLeftMargin, _elementTopMargin);
            for (int i = 0; i < _listItems.Count; i++)
                _clonLedblock._listItems.Add(_listItems[i].GetClon());
            return _clonLedblock;
        }
        #endregion
        #region - - - - - - basic function - - - - - -
        /// <summary>
        /// The parameter is an attribute name; the value is written only when the data object has
        /// such an attribute, otherwise the call does nothing.
        /// </summary>
        void SetLEDBlockInfo2DO(string stereotype, string newVal)
        {
            Attrib ledLadDO_Label = (Attrib)(HMIDataObjMngr.GetAttribByName(_relHMIDataObject, stereotype));
            if (ledLadDO_Label != null)
                ledLadDO_Label.Value = newVal;
        }
        #endregion
    }
}
