/*
 * Builds the three LED blocks of a drawing page and keeps them sharing one grid of columns and
 * lines on the page's canvas: status (STLED) at the top left, protections (PTLED) at the top right
 * and alarms (ALLED) at the bottom left, growing horizontally. The page size, margins and
 * separators give one cell width and height, and every block receives them. Blocks come from
 * LED-block data objects or from built-in defaults, and they are positioned once all three exist.
 * When elements are added, AdaptBlocks2NewElements moves columns between status and protections
 * and lines between the top pair and alarms, one step per recursive round. PanelButtonPos ties a
 * page button to a data object, copying its Text and Link attributes and binding them two-way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using System.Windows.Controls;
using System.Windows.Data;


using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary.Translation;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Most methods read all three block fields without null checks, so they rely on the
    /// constructors having filled them.
    /// </summary>
    public class LedBlockPage
    {
        /// <summary>
        /// Outer page margins in pixels. GetHPos and GetVPos keep blocks this far from the page
        /// edges, and the usable area is the page size minus twice these values.
        /// </summary>
        private int _horizontalMargins = 25;
        private int _verticalMargins = 10;

        /// <summary>
        /// Inner margins passed to each LedBlock. Four times each value is taken out of the usable
        /// area before it is divided into cells.
        /// </summary>
        private int _internalHorizontalMargins = 5;
        private int _internalVerticalMargins = 5;

        /// <summary>
        /// Gaps between neighbouring columns and lines. In GetHSize and GetVSize, n cells span n-1
        /// gaps.
        /// </summary>
        public int _columSep = 10;
        public int _lineSep = 3;

        /// <summary>
        /// Grid dimensions. The constructor's maxColumns and maxLines replace these defaults, and
        /// they drive the cell sizing and the full-size checks below.
        /// </summary>
        private int _maxColums = PrgDef.MaxColumns;
        private int _maxLines = PrgDef.MaxLines;  

        private EditorConsola _Editor;

        public DrawingPage drPage
        {
            get
            {
                return _drPage;
            }
        }
        public EditorConsola Editor
        {
            get
            {
                return _Editor;
            }
        }

        private DrawingPage _drPage;

        /// <summary>
        /// The status, protections and alarms blocks. When loading from data objects, only the
        /// first object found for each ID is kept.
        /// </summary>
        public LedBlock lbSt;
        public LedBlock lbPt;
        public LedBlock lbAl;

        /// <summary>
        /// _pageSize is the whole page. _realSize is the page minus the outer margins on both
        /// sides, the area taken by a full-width or full-height block.
        /// </summary>
        private Size _pageSize;
        private Size _realSize;

        /// <summary>
        /// Size of one grid cell, computed once in the constructor and handed to every block.
        /// </summary>
        public int columnWidth;
        public int lineHeight;

        public LedBlockPage(EditorConsola editor, 
                            DrawingPage refPage, 
                            ObservableCollection<HMIDataObject> listHMIDO,
                            Size ppageSize, 
                            int maxColumns, 
                            int maxLines)
        {
            TracerScreen.WriteLine("LedBlockPage()");

            _Editor = editor;
            _drPage = refPage;

            _pageSize = ppageSize;

            _maxColums = maxColumns;
            _maxLines = maxLines;

            // With an 800 x 600 page the usable area is 750 x 580.
            double RealWidth = _pageSize.Width - 2 * _horizontalMargins;
            double RealHeight = _pageSize.Height - 2 * _verticalMargins;
            _realSize = new Size( RealWidth, RealHeight);

            // Subtract the gaps between cells and four inner margins, then split evenly; the int
            // cast truncates. For 750 px and 4 columns: (750 - 30 - 20) / 4 = 175. For 580 px and
            // 5 lines: (580 - 12 - 20) / 5 = 109.6, stored as 109.
            columnWidth = (int)((RealWidth - (_columSep * (_maxColums - 1)) - (4 * _internalHorizontalMargins)) / _maxColums);
            lineHeight = (int)((RealHeight - (_lineSep * (_maxLines - 1)) - (4 * _internalVerticalMargins)) / _maxLines);

            try
            {
                if (listHMIDO != null)
                {
                    String id;

                    List<HMIDataObject> elemsSt = null;
                    List<HMIDataObject> elemsPt = null;
                    List<HMIDataObject> elemsAl = null;

                    // First pass: create one block per LED-block data object, keyed
                    // case-insensitively on its ID attribute. Objects with other stereotypes or
                    // unknown IDs are ignored.
                    for (int i = 0; i < listHMIDO.Count; i++)
                    {
                        if (String.Compare(listHMIDO[i].Stereotype, Constants.LedBlockStereotype, true) != 0) continue;

                        LedBlock thisLed = null;
                        id = HMIDataObjMngr.GetAttribValueByName(listHMIDO[i], "ID");

                        if (String.Compare(id, "STLED", true) == 0)
                        {
                            // A later object with the same ID is skipped here, so the first one
                            // defines the block.
                            if (lbSt != null) continue;

                            thisLed = lbSt = new LedBlock(this, listHMIDO[i], "STLED", PrgDef.MaxColumns, PrgDef.MaxLines, 
                                                            columnWidth, lineHeight, _internalHorizontalMargins, _internalVerticalMargins);

                            lbSt.FillLinesWithColumns = true;
                            lbSt.FillColumnWithLines = true;

                            lbSt.AlignLeft = true;
                            lbSt.AlignTop = true;

                            // The children are copied now but added only in the second pass, after
                            // positioning.
                            elemsSt = new List<HMIDataObject>(listHMIDO[i].HMIDataObjects);
                        }

                        if (String.Compare(id, "PTLED", true) == 0)
                        {
                            if (lbPt != null) continue;

                            // Protections is right-aligned so it sits opposite status on the top
                            // row.
                            thisLed = lbPt = new LedBlock(this, listHMIDO[i], "PTLED", PrgDef.MaxColumns, PrgDef.MaxLines, 
                                                            columnWidth, lineHeight, _internalHorizontalMargins, _internalVerticalMargins);

                            lbPt.FillLinesWithColumns = true;
                            lbPt.FillColumnWithLines = true;

                            lbPt.AlignLeft = false;
                            lbPt.AlignTop = true;

                            elemsPt = new List<HMIDataObject>(listHMIDO[i].HMIDataObjects);
                        }

                        if (String.Compare(id, "ALLED", true) == 0)
                        {
                            if (lbAl != null) continue;

                            // Alarms is bottom-aligned, does not fill its column with lines, and
                            // grows horizontally, forming the strip below the other two.
                            thisLed = lbAl = new LedBlock(this, listHMIDO[i], "ALLED", PrgDef.MaxColumns, PrgDef.MaxLines,
                                                            columnWidth, lineHeight, _internalHorizontalMargins, _internalVerticalMargins);

                            lbAl.FillLinesWithColumns = true;
                            lbAl.FillColumnWithLines = false;

                            lbAl.AlignLeft = true;
                            lbAl.AlignTop = false;
                            lbAl.HowToGrow = PrgConst.Grow.Horizontally;

                            elemsAl = new List<HMIDataObject>(listHMIDO[i].HMIDataObjects);
                        }

                        if (thisLed != null)
                        {
                            thisLed.Label = HMIDataObjMngr.GetAttribValueByName(listHMIDO[i], "Label");

                            // br is reused for both parses. Each brush is set only when GetBrush
                            // reports success, so an unparsable colour leaves the block's current
                            // brush.
                            Brush br = null;

                            thisLed.Show = false;

                            if (CYMEMEX_HMI_Parse.GetBrush(HMIDataObjMngr.GetAttribValueByName(listHMIDO[i], "Foreground"), ref br)) thisLed.Foreground = br;
                            if (CYMEMEX_HMI_Parse.GetBrush(HMIDataObjMngr.GetAttribValueByName(listHMIDO[i], "Background"), ref br)) thisLed.BackGround = br;

                            // The block is placed on the drawing surface canvas, where
                            // LocateDrawingElements later positions it.
                            _drPage.drSurface.Children.Add(thisLed);
                        }
                    }

                    // Any ID without a data object gets a default block, so all three exist before
                    // positioning.
                    if (lbSt == null) InitLedBlockByID("STLED", refPage);
                    if (lbPt == null) InitLedBlockByID("PTLED", refPage);
                    if (lbAl == null) InitLedBlockByID("ALLED", refPage);

                    // Positions depend on each block's Width and Height, so this runs after all
                    // three blocks are created and before elements are added.
                    LocateDrawingElements();

                    // Second pass: feed each block the LED-line children collected in the first
                    // pass. Children with any other stereotype are skipped.
                    for (int i = 0; i < listHMIDO.Count; i++)
                    {
                        if (String.Compare(listHMIDO[i].Stereotype, Constants.LedBlockStereotype, true) != 0) continue;

                        LedBlock thisLed = null;
                        List<HMIDataObject> hDO = null;

                        id = HMIDataObjMngr.GetAttribValueByName(listHMIDO[i], "ID");

                        if (String.Compare(id, "STLED", true) == 0)
                        {
                            thisLed = lbSt;
                            hDO = elemsSt;
                        }

                        if (String.Compare(id, "PTLED", true) == 0)
                        {
                            thisLed = lbPt;
                            hDO = elemsPt;
                        }

                        if (String.Compare(id, "ALLED", true) == 0)
                        {
                            thisLed = lbAl;
                            hDO = elemsAl;
                        }

                        if (thisLed != null)
                        {
                            // thisLed is non-null only for the three known IDs, and for those the
                            // first pass has already filled hDO.
                            for (int j = 0; j < hDO.Count; j++)
                            {
                                if (String.Compare(hDO[j].Stereotype, Constants.LedLineStereotype, true) != 0) continue;

                                thisLed.AddElement(hDO[j]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during loading is reported to the central error manager, and the
                // page keeps whatever blocks were created up to that point.
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                                                                CentralConsoleAndErrorManager.ErrorDetails.More,
                                                                "LedBlockPage - Exception : " + ex.Message);
            }
        }
        /// <summary>
        /// Builds a page with default blocks only. Given a null list, the chained constructor only
        /// computes the sizes, so this body creates and positions all three blocks.
        /// </summary>
        public LedBlockPage(EditorConsola editor, DrawingPage refPage, Size ppageSize, int maxColumns, int maxLines)
            : this(editor, refPage, null, ppageSize, maxColumns, maxLines)

        {
            TracerScreen.WriteLine("LedBlockPage()-2");

            InitLedBlockByID("STLED", refPage);
            InitLedBlockByID("PTLED", refPage);
            InitLedBlockByID("ALLED", refPage);

            LocateDrawingElements();

        }

        /// <summary>
        /// Pins status to the top-left corner, protections to the top right and alarms to the
        /// bottom left. The right and bottom placements use each block's current Width and Height.
        /// </summary>
        public void LocateDrawingElements()
        {
            Canvas.SetLeft(lbSt, GetHPos(true, lbSt.Width));
            Canvas.SetTop(lbSt, GetVPos(true, lbSt.Height));

            Canvas.SetLeft(lbPt, GetHPos(false, lbPt.Width));
            Canvas.SetTop(lbPt, GetVPos(true, lbPt.Height));

            Canvas.SetLeft(lbAl, GetHPos(true, lbAl.Width));
            Canvas.SetTop(lbAl, GetVPos(false, lbAl.Height));
        }
        /// <summary>
        /// Width of a block spanning numColumns cells. A full-width block takes the whole usable
        /// width, which also absorbs the inner margins and the truncation remainder. With the
        /// numbers above, 4 columns give 750 and 2 give 175*2 + 10 = 360.
        /// </summary>
        public int GetHSize(int numColumns)
        {
            if (numColumns == _maxColums) return (int)_realSize.Width;
            if (numColumns == 1) return columnWidth;

            return columnWidth*numColumns + _columSep * (numColumns - 1);
        }
        /// <summary>
        /// X position for a block of width horSiz: the left margin, or far enough from the right
        /// edge that the block ends at the right margin. An 800 px page and a 360 px block give 800
        /// - 360 - 25 = 415.
        /// </summary>
        public int GetHPos(bool Left, double horSiz)
        {
            if (Left) return _horizontalMargins;

            return (int)(_pageSize.Width - horSiz - _horizontalMargins);
        }
        /// <summary>
        /// Height for numLines lines, built like GetHSize. All lines give the full usable height
        /// (580 above), and 2 lines give 109*2 + 3 = 221.
        /// </summary>
        public int GetVSize(int numLines)
        {
            if (numLines == _maxLines) return (int)_realSize.Height;
            if (numLines == 1) return lineHeight;

            return lineHeight*numLines + _lineSep*(numLines - 1);
        }
        /// <summary>
        /// Y position: the top margin, or low enough that the block's bottom sits on the bottom
        /// margin.
        /// </summary>
        public int GetVPos(bool Top, double verSiz)
        {
            if (Top) return _verticalMargins;

            return (int)(_pageSize.Height - verSiz - _verticalMargins);
        }

        /// <summary>
        /// Creates a default block for a known ID, replaces the matching field and adds the block
        /// to the surface of _drPage. Other IDs return false and change nothing. The label is a
        /// translated default unless the drPage argument's SVGsGroup holds an LED-block entry with
        /// this ID and a Label value.
        /// </summary>
        public bool InitLedBlockByID(String ID, DrawingPage drPage)
        {
            if (String.Compare(ID, "STLED", true) == 0)
            {
                lbSt = new LedBlock(this, "STLED", PrgDef.MaxColumns, PrgDef.MaxLines,
                                                    columnWidth, lineHeight, _internalHorizontalMargins, _internalVerticalMargins);

                lbSt.Foreground = System.Windows.Media.Brushes.LightGreen;

                lbSt.Label = UITextLookupConverter.Traduccion("STATUS");

                String laux = (drPage.SVGsGroup as Panels).GetFirsValue(Constants.LedBlockStereotype, "ID", ID, "Label", null);
                if (laux != null) lbSt.Label = laux;

                lbSt.Show = false;

                lbSt.FillLinesWithColumns = true;
                lbSt.FillColumnWithLines = true;

                lbSt.AlignLeft = true;
                lbSt.AlignTop = true;

                _drPage.drSurface.Children.Add(lbSt);

                return true;
            }
            else if (String.Compare(ID, "PTLED", true) == 0)
            {
                lbPt = new LedBlock(this, "PTLED", PrgDef.MaxColumns, PrgDef.MaxLines,
                                                    columnWidth, lineHeight, _internalHorizontalMargins, _internalVerticalMargins);

                lbPt.Foreground = System.Windows.Media.Brushes.Blue;

                lbPt.Label = UITextLookupConverter.Traduccion("PROTECTIONS");
                String laux = (drPage.SVGsGroup as Panels).GetFirsValue(Constants.LedBlockStereotype, "ID", ID, "Label", null);
                if (laux != null) lbPt.Label = laux;


                lbPt.Show = false;

                lbPt.FillLinesWithColumns = true;
                lbPt.FillColumnWithLines = true;

                lbPt.AlignLeft = false;
                lbPt.AlignTop = true;

                _drPage.drSurface.Children.Add(lbPt);

                return true;
            }
            else if (String.Compare(ID, "ALLED", true) == 0)
            {
                lbAl = new LedBlock(this, "ALLED", PrgDef.MaxColumns, PrgDef.MaxLines,
                                                    columnWidth, lineHeight, _internalHorizontalMargins, _internalVerticalMargins);

                lbAl.Foreground = System.Windows.Media.Brushes.Red;
                lbAl.Label = UITextLookupConverter.Traduccion("ALARMS");
                String laux = (drPage.SVGsGroup as Panels).GetFirsValue(Constants.LedBlockStereotype, "ID", ID, "Label", null);
                if (laux != null) lbAl.Label = laux;

                lbAl.Show = false;

                lbAl.FillLinesWithColumns = true;
                lbAl.FillColumnWithLines = false;

                lbAl.AlignLeft = true;
                lbAl.AlignTop = false;
                lbAl.HowToGrow = PrgConst.Grow.Horizontally;

                _drPage.drSurface.Children.Add(lbAl);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Highest ZIndex among the three blocks, used by AdjustComposition as the base for
        /// ReAssignMaxZIndex.
        /// </summary>
        public int GetMaxZIndex()
        {
            int maxZIndex = Math.Max(Panel.GetZIndex(lbSt), Panel.GetZIndex(lbPt));
            maxZIndex = Math.Max(maxZIndex, Panel.GetZIndex(lbAl));

            return maxZIndex;
        }

        /// <summary>
        /// Raises every empty block to maxIndexZ + 1, above the non-empty ones, which keep their
        /// ZIndex. Several empty blocks share that value.
        /// </summary>
        public void ReAssignMaxZIndex(int maxIndexZ)
        {
            if (lbSt.IsEmpty) Panel.SetZIndex(lbSt, maxIndexZ+1);
            if (lbPt.IsEmpty) Panel.SetZIndex(lbPt, maxIndexZ+1);
            if (lbAl.IsEmpty) Panel.SetZIndex(lbAl, maxIndexZ+1);
        }

        /// <summary>
        /// Case-insensitive lookup against each block's ID, tried in the order alarms, protections,
        /// status. Returns null when none matches.
        /// </summary>
        public LedBlock GetLedBlockByID(String BlockID)
        {
            if (String.Compare(BlockID, lbAl.ID, true) == 0) return lbAl; else
            if (String.Compare(BlockID, lbPt.ID, true) == 0) return lbPt; else 
            if (String.Compare(BlockID, lbSt.ID, true) == 0) return lbSt;

            return null;
        }

        /// <summary>
        /// Unlike the lookup, every comparison runs, so each block whose ID matches gets the new
        /// label.
        /// </summary>
        public void SetBlockName( String BlockID, String name)
        {
            if (String.Compare(BlockID, lbAl.ID, true) == 0) lbAl.Label = name;
            if (String.Compare(BlockID, lbPt.ID, true) == 0) lbPt.Label = name;
            if (String.Compare(BlockID, lbSt.ID, true) == 0) lbSt.Label = name;
        }

        /// <summary>
        /// Rebalances after updatedBlock changed. Status plus protections columns must not exceed
        /// PrgDef.MaxColumns, and each top block's lines plus the alarms' lines must not exceed
        /// PrgDef.MaxLines. The updated block keeps its growth and the other blocks give way.
        /// </summary>
        public void AdjustComposition(LedBlock updatedBlock)
        {
            int maxIndexZ = GetMaxZIndex();
            ReAssignMaxZIndex(maxIndexZ);

            // Example with 4 columns: status 3 and protections 2 overflow. If status was updated
            // and protections is not empty, protections drops to 1 and status gets 4 - 1 = 3. An
            // empty neighbour is not shrunk.
            if (lbSt.MaxColumns + lbPt.MaxColumns > PrgDef.MaxColumns)
            {
                if (updatedBlock == lbSt)
                {
                    if (!lbPt.IsEmpty)
                    {
                        lbPt.SetMaxColumns( lbPt.MaxColumns - 1);
                        lbSt.SetMaxColumns( PrgDef.MaxColumns - lbPt.MaxColumns);
                    }
                }

                if (updatedBlock == lbPt)
                {
                    if (!lbSt.IsEmpty)
                    {
                        lbSt.SetMaxColumns(lbSt.MaxColumns - 1);
                        lbPt.SetMaxColumns( PrgDef.MaxColumns - lbSt.MaxColumns);
                    }
                }
            }

            if ((lbSt.MaxLines + lbAl.MaxLines > PrgDef.MaxLines) ||
                (lbPt.MaxLines + lbAl.MaxLines > PrgDef.MaxLines))
            {
                // Alarms first shrinks to the lines it actually uses. The branches below may
                // overwrite this when alarms is not the updated block.
                lbAl.SetMaxLines( lbAl.NumLines);

                if (updatedBlock == lbAl)
                {
                    // For example, updated alarms using 2 of 5 lines leave 3 lines to both top
                    // blocks.
                    lbSt.SetMaxLines( PrgDef.MaxLines - lbAl.NumLines);
                    lbPt.SetMaxLines(PrgDef.MaxLines - lbAl.NumLines);
                }
                if (updatedBlock == lbSt)
                {
                    // Protections takes status's used line count so the top row stays level, and
                    // alarms gets what remains.
                    lbPt.SetMaxLines(lbSt.NumLines);
                    lbAl.SetMaxLines( PrgDef.MaxLines - lbSt.NumLines);
                }
                if (updatedBlock == lbPt)
                {
                    lbSt.SetMaxLines( lbPt.NumLines);
                    lbAl.SetMaxLines( PrgDef.MaxLines - lbPt.NumLines);
                }
            }

        }
        /// <summary>
        /// Rebalances by emptiness alone, then lets each block resize to its elements. When both
        /// top blocks are empty, the second branch runs last, so status ends with all columns and
        /// protections with none. Empty alarms give all lines to both top blocks.
        /// </summary>
        public void AdjustComposition()
        {
            if (lbSt.IsEmpty)
            {
                lbSt.SetMaxColumns(0);
                lbPt.SetMaxColumns(PrgDef.MaxColumns);
            }
            if (lbPt.IsEmpty)
            {
                lbPt.SetMaxColumns(0);
                lbSt.SetMaxColumns(PrgDef.MaxColumns);
            }
            if (lbPt.IsEmpty && lbSt.IsEmpty) lbAl.SetMaxLines(PrgDef.MaxLines);
            if (lbAl.IsEmpty)
            {
                lbAl.SetMaxLines(0);
                lbSt.SetMaxLines(PrgDef.MaxLines);
                lbPt.SetMaxLines(PrgDef.MaxLines);
            }

            lbSt.AdaptBlock2NumberOfElements();
            lbPt.AdaptBlock2NumberOfElements();
            lbAl.AdaptBlock2NumberOfElements();
        }


        /// <summary>
        /// Tries to make room for numNewElems more elements in updatedBlock and returns whether it
        /// succeeded. Status and protections first borrow columns from each other, then lines from
        /// alarms; alarms can only borrow lines. The helpers change a neighbour by one column or
        /// line and call this method again, so the layout may change even when the result is false.
        /// </summary>
        public bool AdaptBlocks2NewElements(LedBlock updatedBlock, int numNewElems)
        {
            DoFirstAdjustment(updatedBlock);

            // Nothing needs to move if the current layout already fits the current elements plus
            // the new ones.
            if (updatedBlock.HasEnoughtSpaceForNewElements(updatedBlock.NumElems + numNewElems)) return true;

            if (updatedBlock == lbSt)
            {
	           if (TestColumnChanges(lbSt, lbPt, numNewElems)) return true;
	           if (TestRowChanges(lbSt, numNewElems)) return true;

                return false;
            }

            if (updatedBlock == lbPt)
            {
	           if (TestColumnChanges(lbPt, lbSt, numNewElems)) return true;
	           if (TestRowChanges(lbPt, numNewElems)) return true;

                return false;
            }

            if (updatedBlock == lbAl)
                if (TestRowChanges(lbAl, numNewElems)) return true;

            return false;

        }
        /// <summary>
        /// Widens updatedBlock at sidedBlock's expense. A block already at full width only checks.
        /// An empty neighbour gives up every column. A neighbour that can still hold its elements
        /// in one column fewer gives exactly one column, and then the whole adaptation is retried.
        /// </summary>
        private bool TestColumnChanges(LedBlock updatedBlock, LedBlock sidedBlock, int numNewElems)
        {
            if (updatedBlock.MaxColumns == _maxColums) 
                return updatedBlock.HasEnoughtSpaceForNewElements(updatedBlock.NumElems + numNewElems);
            
            if (sidedBlock.IsEmpty)
            {
                updatedBlock.SetMaxColumns(_maxColums);
                return updatedBlock.HasEnoughtSpaceForNewElements(updatedBlock.NumElems + numNewElems);
            }

            if (sidedBlock.CanContentElementsInNewLayout(sidedBlock.MaxLines, sidedBlock.MaxColumns-1))
            {
                sidedBlock.SetMaxColumns( sidedBlock.MaxColumns - 1);
                // After this step the two top blocks add up to the full grid width. With 4
                // columns, a neighbour going from 2 to 1 leaves 3 to updatedBlock.
                updatedBlock.SetMaxColumns( _maxColums - sidedBlock.MaxColumns);
                return AdaptBlocks2NewElements( updatedBlock, numNewElems);
            }

            return updatedBlock.HasEnoughtSpaceForNewElements(updatedBlock.NumElems + numNewElems);

        }
        /// <summary>
        /// Grows updatedBlock vertically. A block already at full height only checks; otherwise
        /// lines are traded between alarms and the top row.
        /// </summary>
        private bool TestRowChanges(LedBlock updatedBlock, int numNewElems)
        {
            if (updatedBlock.MaxLines == _maxLines) 
                return updatedBlock.HasEnoughtSpaceForNewElements(updatedBlock.NumElems + numNewElems);

            if (updatedBlock == lbAl)
            {
                // With neither top block in use, alarms takes every line.
                if (lbSt.IsEmpty && lbPt.IsEmpty)
                {
                    lbAl.SetMaxLines(_maxLines);
                    return lbAl.HasEnoughtSpaceForNewElements(lbAl.NumElems + numNewElems);
                }
                                    
                // Both top blocks must fit their elements in one line fewer, since alarms sits
                // below both of them.
                if (lbSt.CanContentElementsInNewLayout(lbSt.MaxLines - 1, lbSt.MaxColumns) &&
                    lbPt.CanContentElementsInNewLayout(lbPt.MaxLines - 1, lbPt.MaxColumns))
                {
                    lbSt.SetMaxLines(lbSt.MaxLines - 1);
                    lbPt.SetMaxLines(lbPt.MaxLines - 1);

                    // Alarms gets the lines left under status. For example, 5 lines with status
                    // shrunk to 3 give alarms 2.
                    lbAl.SetMaxLines(_maxLines - lbSt.MaxLines);

                    return AdaptBlocks2NewElements(updatedBlock, numNewElems);
                }

            }
            else
            {
                // Empty alarms let both top blocks take the full height.
                if (lbAl.IsEmpty)
                {
                    lbSt.SetMaxLines(_maxLines);
                    lbPt.SetMaxLines(_maxLines);

                    return updatedBlock.HasEnoughtSpaceForNewElements(updatedBlock.NumElems + numNewElems);
                }

                // The top blocks can grow only if alarms plus status's used lines leave a spare
                // line and updatedBlock is still below the height alarms leave free. Example with
                // 5 lines: alarms use 1, status uses 2 with a limit of 3. Both tests hold, so
                // status and protections become 4 and alarms stays at 1.
                if (lbAl.NumLines + lbSt.NumLines < _maxLines &&
                    updatedBlock.MaxLines < _maxLines - lbAl.NumLines)
                {
                    lbSt.SetMaxLines(_maxLines - lbAl.NumLines);
                    lbPt.SetMaxLines(_maxLines - lbAl.NumLines);
                    lbAl.SetMaxLines(lbAl.NumLines);

                    return AdaptBlocks2NewElements(updatedBlock, numNewElems);
                }
            }

            // No trade is possible, so report whether the current layout is enough.
            return updatedBlock.HasEnoughtSpaceForNewElements(updatedBlock.NumElems + numNewElems);
        }
        /// <summary>
        /// Prepares the layout before growth. If both top blocks are empty, the updated top block
        /// takes every column, the other takes none, and an empty alarms block collapses to zero
        /// lines. An updated alarms block instead sets both top blocks to zero lines.
        /// </summary>
        private void DoFirstAdjustment(LedBlock updatedBlock)
        {
            if (lbSt.IsEmpty && lbPt.IsEmpty)
            {
                if (updatedBlock == lbSt)
                {
                    lbSt.SetMaxColumns(_maxColums);
                    lbPt.SetMaxColumns(0);

                    if (lbAl.IsEmpty) lbAl.SetMaxLines(0);

                    return;
                }

                if (updatedBlock == lbPt)
                {
                    lbSt.SetMaxColumns(0);
                    lbPt.SetMaxColumns(_maxColums);

                    if (lbAl.IsEmpty) lbAl.SetMaxLines(0);

                    return;
                }

                if (updatedBlock == lbAl)
                {
                    lbSt.SetMaxLines(0);
                    lbPt.SetMaxLines(0);

                    return;
                }
            }
            // For an empty updated block, status re-applies its own line limit. Any other block
            // (protections or alarms) makes protections take status's line limit.
            if (updatedBlock.IsEmpty)
            {
                if (updatedBlock == lbSt) lbSt.SetMaxLines(lbSt.MaxLines); else lbPt.SetMaxLines(lbSt.MaxLines);
            }
        }

        /// <summary>
        /// Zeroes the unused neighbours the same way as DoFirstAdjustment when both top blocks are
        /// empty, but leaves the updated block's own column count unchanged.
        /// </summary>
        private void Adjustment(LedBlock updatedBlock)
        {
            if (lbSt.IsEmpty && lbPt.IsEmpty)
            {
                if (updatedBlock == lbSt)
                {
                    lbPt.SetMaxColumns(0);
                    if (lbAl.IsEmpty) lbAl.SetMaxLines(0);
                }

                else if (updatedBlock == lbPt)
                {
                    lbSt.SetMaxColumns(0);
                    if (lbAl.IsEmpty) lbAl.SetMaxLines(0);
                }

                else if (updatedBlock == lbAl)
                {
                    lbSt.SetMaxLines(0);
                    lbPt.SetMaxLines(0);
                }

            }
        }
    }

    /// <summary>
    /// Pairs a page button with the data object that stores its Text and Link attributes. Without a
    /// data object the button is neither linked nor initialized.
    /// </summary>
    public class PanelButtonPos
    {
        public PassButton2Page _relButton;
        public HMIDataObject _relDataObj;

        public PanelButtonPos(PassButton2Page pb)
        {
            TracerScreen.WriteLine("PanelButtonPos()-1");

            _relButton = pb;
            _relDataObj = null;
        }
        /// <summary>
        /// Copies the attributes into the button first. Then it binds the button's label and signal
        /// text blocks two-way to the Value of the Text and Link attribute objects, so edits on
        /// either side reach the other.
        /// </summary>
        public PanelButtonPos(PassButton2Page pb, HMIDataObject hDO)
        {
            TracerScreen.WriteLine("PanelButtonPos()-2");

            _relButton = pb;
            _relDataObj = hDO;

            SyncDO2Button();

            Binding myBin2  = new Binding("Value");
            myBin2.Mode = BindingMode.TwoWay;
            myBin2.Source = HMIDataObjMngr.GetAttribByName(hDO, "Text");
            _relButton.bindingLabel.SetBinding(TextBlock.TextProperty, myBin2);

            myBin2  = new Binding("Value");
            myBin2.Mode = BindingMode.TwoWay;
            myBin2.Source = HMIDataObjMngr.GetAttribByName(hDO, "Link");
            _relButton.bindingSignal.SetBinding(TextBlock.TextProperty, myBin2);

        }

        /// <summary>
        /// Copies only non-empty values, so a missing or blank attribute leaves the button's
        /// current text or linked page id.
        /// </summary>
        public void SyncDO2Button()
        {
            String linAtt = HMIDataObjMngr.GetAttribValueByName(_relDataObj, "Text");
            if (!String.IsNullOrEmpty(linAtt))  _relButton.Text =  linAtt;

            linAtt = HMIDataObjMngr.GetAttribValueByName(_relDataObj, "Link");
            if (!String.IsNullOrEmpty(linAtt)) _relButton.linkedPageId = linAtt;
        }

        /// <summary>
        /// True only with a data object whose Link attribute is non-empty.
        /// </summary>
        public Boolean IsLinked()
        {
            if (_relDataObj == null) return false;

            String linAtt = HMIDataObjMngr.GetAttribValueByName(_relDataObj, "Link");
            if (String.IsNullOrEmpty(linAtt)) return false;

            return true;
        }

        /// <summary>
        /// True only with a data object whose Text attribute is non-empty.
        /// </summary>
        public Boolean IsInitialized()
        {
            if (_relDataObj == null) return false;

            String linAtt = HMIDataObjMngr.GetAttribValueByName(_relDataObj, "Text");
            if (String.IsNullOrEmpty(linAtt)) return false;

            return true;
        }



    }

}
