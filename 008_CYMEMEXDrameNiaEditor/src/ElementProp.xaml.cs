/*
 * Shows a dialog that inspects and nudges one drawing element, and its attached label when it has
 * one, on a DrawingSurface page. The constructor records the element's starting position, size and
 * z-order, works out a movement step, builds a scaled preview clone and decides whether the label
 * controls appear. The arrow buttons and the X/Y text boxes move the live element and label on the
 * page at once, then refresh the shown coordinates and the editor's selector. OK turns the net
 * change into undo/redo entries and position/SLD visibility flags, while Cancel moves element and
 * label back to where they started.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Cymemex.Common.ResourceLibrary.SVG;

using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Operators;


namespace CYMEMEX.DrameNia.Editor
{
    public partial class ElementProp : Window
    {
        /// <summary>
        /// The live element being edited. The constructor clears it and AssignRealStep sets it, and
        /// every move handler and ValidatePositions reads it.
        /// </summary>
        FrameworkElement fmElement2Prop;
        /// <summary>
        /// Label attached to the element's ElemDibujo. It stays null unless the page is a position
        /// or SLD page and the label is in use, and every label branch checks it first.
        /// </summary>
        ElementLabel edLabel = null;

        /// <summary>
        /// Element position after the last move. OK compares it with orgElementXY to decide whether
        /// to record a move in undo/redo.
        /// </summary>
        private Point NewPos;
        /// <summary>
        /// Label position after the last move, compared with orgLabelXY when OK is pressed.
        /// </summary>
        private Point NewLabelPos;

        private DrawingSurface _canvasContainter;
        private EditorConsola _editorGeneral;

        /// <summary>
        /// Stays null unless SetVisibilityInfo is called. OK then skips the visibility flags and
        /// their undo entry.
        /// </summary>
        private PositionElementInfo orgElementPosElInfo=null;
        /// <summary>
        /// Element position when the dialog opened. Reset and Cancel restore it, and OK uses it as
        /// the "from" point of the undo entry.
        /// </summary>
        private Point orgElementXY;
        private Point orgLabelXY;
        private double orgElementZ;
        private Size orgElementSize;

        /// <summary>
        /// Index selected in Obj2MoveSelector, in the order SetVisibilityLabel adds the items: 0
        /// moves element and label together, 1 moves only the element, 2 moves only the label.
        /// </summary>
        private int optionMovement=0;
        /// <summary>
        /// Distance in canvas units for each arrow click, also used for the step checks. When it is
        /// 0, AssignRealStep locks the dialog.
        /// </summary>
        private int realStep=1;

        public ElementProp(FrameworkElement Element, Point ElementPos, DrawingSurface actCanvas, EditorConsola parEditorHMI)
        {
            // With a null element the constructor returns before InitializeComponent, so no
            // controls or fields are set up.
            if (Element == null) return;
            InitializeComponent();
            
            // Ties the dialog to the main window so it opens over the editor.
            Owner= Application.Current.MainWindow;

            TXT_PROPERTIES.Text = UITextLookupConverter.Traduccion("DrawingSizePosition");
            _canvasContainter = actCanvas;
            _editorGeneral = parEditorHMI;
            // Uniform stretch scales the preview clone to fit the view box without distorting it.
            elView.Stretch = Stretch.Uniform;
            try
            {
                Cymemex.Common.ICFDataManager.Models.HMIDataObjectDef hmiDataObjDef = GestionDibujos.GetDataObjectDef(Element);

                // A data object definition with fixedX locks horizontal movement. The left/right
                // buttons are disabled as well, and the focus handler is only hooked when the
                // field can be edited.
                if (hmiDataObjDef !=null && hmiDataObjDef.fixedX)
                {
                    POS_X.IsEnabled = false;
                    BUT_RG.IsEnabled = false;
                    BUT_LF.IsEnabled = false;
                }
                else
                {
                    POS_X.IsEnabled = true;
                    POS_X.LostKeyboardFocus += POS_LostFocus;
                }
                
                // Five characters is enough for coordinates up to 99999.
                POS_X.MaxLength = 5;

                if (hmiDataObjDef !=null && hmiDataObjDef.fixedY)
                {
                    POS_Y.IsEnabled = false;
                    BUT_UP.IsEnabled = false;
                    BUT_DN.IsEnabled = false;
                }
                else
                {
                    POS_Y.IsEnabled = true;
                    POS_Y.LostKeyboardFocus += POS_LostFocus;
                }
                
                POS_Y.MaxLength = 5;

                // Z-order and size are shown for information only and cannot be edited here.
                POS_Z.IsEnabled = false;
                SIZ_X.IsEnabled = false;
                SIZ_Y.IsEnabled = false;

                // Cleared here and then assigned by AssignRealStep two lines below.
                // ValidatePositions at the end reads fmElement2Prop.ActualWidth, so it must be set
                // by then.
                fmElement2Prop = null;

                orgElementXY = new Point(ElementPos.X, ElementPos.Y);
                NewPos = new Point(ElementPos.X, ElementPos.Y);
                // ActualWidth/ActualHeight give the rendered size. The down and right buttons
                // later use it to keep the element inside the canvas.
                orgElementSize = new Size(Element.ActualWidth, Element.ActualHeight);
                orgElementZ = Panel.GetZIndex(Element);
                AssignRealStep(Element, actCanvas, parEditorHMI);

                // Data objects show their description from HMIDataObjMngr. Other elements show
                // their Name, and the label stays empty when there is no name.
                if (GestionDibujos.IsDataObject(Element))
                    elName.Content = Cymemex.Common.ICFDataManager.Operators.HMIDataObjMngr.GetDesc(GestionDibujos.GetDataObject(Element));
                else
                {
                    if (!string.IsNullOrEmpty(Element.Name))
                        elName.Content = Element.Name;
                }
                UpdatePosMsg(orgElementXY, Panel.GetZIndex(Element));
                UpdateSizeMsg(orgElementSize);

                // The preview is a copy, so the live element never leaves the page. It stays empty
                // for types CreateClonnedViewOfFrameworkElement does not handle.
                elView.Child = CreateClonnedViewOfFrameworkElement(Element, actCanvas);

                // Label editing is offered only when the Tag is an ElemDibujo and the page is a
                // position or SLD page. Every other case hides the label controls.
                if (Element.Tag is ElemDibujo && (actCanvas.drPage.isPosition || actCanvas.drPage.isSLD))
                {
                    ElemDibujo _ed = Element.Tag as ElemDibujo;
                    if (_ed.elemLabel != null && _ed.elemLabel.inUse)
                    {
                        edLabel = _ed.elemLabel;
                        // Text blocks get only the "move all" option, so for them the label always
                        // moves together with the element.
                        SetVisibilityLabel(!(Element is ExtendedTextBlock));
                        orgLabelXY = new Point(Canvas.GetLeft(edLabel), Canvas.GetTop(edLabel));
                        NewLabelPos = new Point(orgLabelXY.X,orgLabelXY.Y);

                        // The starting label coordinates are shown truncated by the int cast.
                        // Later refreshes use F0 formatting, which rounds.
                        LabelX.Text = ((int)orgLabelXY.X).ToString();
                        LabelX.LostKeyboardFocus += POS_LostFocus;
                        LabelY.Text = ((int)orgLabelXY.Y).ToString();
                        LabelY.LostKeyboardFocus += POS_LostFocus;
                    }
                    else
                        SetInvisibleLabel();

                }
                else
                    SetInvisibleLabel();

                // Colours any out-of-range field red right away, so an element that starts outside
                // the limits is visible at once.
                ValidatePositions();
            }
            catch(Exception ex)
            {

                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ElementProp: " + ex.Message);
            }
        }

        /// <summary>
        /// Shows the Position and SLD checkboxes and loads their state from the given info. The
        /// same object is written back on OK.
        /// </summary>
        public void SetVisibilityInfo(PositionElementInfo orgPosElInfo)
        {
            orgElementPosElInfo = orgPosElInfo;
            CHKBOX_POSITION.Visibility=System.Windows.Visibility.Visible;
            CHKBOX_POSITION.IsChecked = orgElementPosElInfo.OnPosition;

            CHKBOX_SLD.Visibility = System.Windows.Visibility.Visible;
            CHKBOX_SLD.IsChecked = orgElementPosElInfo.OnSLD;
        }

        /// <summary>
        /// Fills the movement selector and shows the label coordinate fields. When
        /// allowDifferentMovement is false, only "MoveAll" is added and the combo is disabled, so
        /// optionMovement stays 0.
        /// </summary>
        public void SetVisibilityLabel(bool allowDifferentMovement)
        {
            Obj2MoveSelector.Visibility = System.Windows.Visibility.Visible;
            LabelLabel.Visibility= System.Windows.Visibility.Visible;
            
            LabelX.Visibility = System.Windows.Visibility.Visible;
            LabelXLabel.Visibility = System.Windows.Visibility.Visible;

            LabelYLabel.Visibility = System.Windows.Visibility.Visible;
            LabelY.Visibility = System.Windows.Visibility.Visible;

            // The order of adding matters: items 0, 1 and 2 map directly to the cases in the arrow
            // click handlers.
            ComboBoxItem cbi0 = new ComboBoxItem();
            cbi0.Content = UITextLookupConverter.Traduccion("MoveAll");
            Obj2MoveSelector.Items.Add(cbi0);

            if (allowDifferentMovement)
            {
                ComboBoxItem cbi1 = new ComboBoxItem();
                cbi1.Content = UITextLookupConverter.Traduccion("MoveElement");

                ComboBoxItem cbi2 = new ComboBoxItem();
                cbi2.Content = UITextLookupConverter.Traduccion("MoveLabel");

                Obj2MoveSelector.Items.Add(cbi1);
                Obj2MoveSelector.Items.Add(cbi2);
            }
            else
                Obj2MoveSelector.IsEnabled = false;

            Obj2MoveSelector.SelectedIndex = 0;

            // Moves the five arrow and reset buttons 15 units up, making room for the label
            // controls.
            var heightMoved = 15;

            Canvas.SetTop(BUT_UP, Canvas.GetTop(BUT_UP) - heightMoved);
            Canvas.SetTop(BUT_DN, Canvas.GetTop(BUT_DN) - heightMoved);
            Canvas.SetTop(BUT_RG, Canvas.GetTop(BUT_RG) - heightMoved);
            Canvas.SetTop(BUT_LF, Canvas.GetTop(BUT_LF) - heightMoved);
            Canvas.SetTop(BUT_RST, Canvas.GetTop(BUT_RST) - heightMoved);
        }

        public void SetInvisibleInfo()
        {
            CHKBOX_POSITION.Visibility = System.Windows.Visibility.Hidden;
            CHKBOX_SLD.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Without a label the selector gets no items, so optionMovement stays 0 and only the
        /// element moves.
        /// </summary>
        public void SetInvisibleLabel()
        {
            Obj2MoveSelector.Visibility = System.Windows.Visibility.Hidden;
            LabelLabel.Visibility = System.Windows.Visibility.Hidden;
            LabelX.Visibility = System.Windows.Visibility.Hidden;
            LabelXLabel.Visibility = System.Windows.Visibility.Hidden;
            LabelYLabel.Visibility = System.Windows.Visibility.Hidden;
            LabelY.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// F0 rounds the coordinates to whole numbers for display, for example 12.6 shows as "13".
        /// </summary>
        private void UpdatePosMsg(Point ElementPos, int zIndex)
        {
            POS_X.Text = ElementPos.X.ToString("F0");
            POS_Y.Text = ElementPos.Y.ToString("F0");
            POS_Z.Text = zIndex.ToString();
        }

        /// <summary>
        /// Reads the element's actual canvas position back into NewPos after a move, so the fields
        /// and the later OK comparison match what is on the page. It then moves the editor's
        /// selection marker when something is selected.
        /// </summary>
        private void UpdatePosMsgAndSelector()
        {
            NewPos.X = Canvas.GetLeft(fmElement2Prop);
            NewPos.Y = Canvas.GetTop(fmElement2Prop);
            POS_X.Text = NewPos.X.ToString("F0");
            POS_Y.Text = NewPos.Y.ToString("F0");
            POS_Z.Text = Panel.GetZIndex(fmElement2Prop).ToString();
            if (_editorGeneral.IsAnyItemSelected())
                if (fmElement2Prop != null)
                    _editorGeneral.UpdateSelectorPosition(fmElement2Prop, NewPos.X, NewPos.Y);
        }

        private void UpdateLabelPosMsg(Point labelPos)
        {
            LabelX.Text = labelPos.X.ToString("F0");
            LabelY.Text = labelPos.Y.ToString("F0");
        }

        /// <summary>
        /// Reads the label's actual canvas position back into NewLabelPos and the label text boxes.
        /// </summary>
        private void UpdateLabelPosMsgAndSelector()
        {
            NewLabelPos.X = Canvas.GetLeft(edLabel);
            NewLabelPos.Y = Canvas.GetTop(edLabel);
            LabelX.Text = NewLabelPos.X.ToString("F0");
            LabelY.Text = NewLabelPos.Y.ToString("F0");
        }

        private void UpdateSizeMsg(Size elemSize)
        {
            SIZ_X.Text = elemSize.Width.ToString("F0");
            SIZ_Y.Text = elemSize.Height.ToString("F0");
        }

        /// <summary>
        /// Puts the element and its label back at the coordinates saved when the dialog opened.
        /// Callers refresh the text fields afterwards.
        /// </summary>
        private void ResetToDefaultPosition()
        {
            try
            {
                if (fmElement2Prop != null)
                {

                    Canvas.SetLeft(fmElement2Prop, orgElementXY.X);
                    Canvas.SetTop(fmElement2Prop, orgElementXY.Y);
                    if (_editorGeneral.IsAnyItemSelected())
                        if (fmElement2Prop != null)
                            _editorGeneral.UpdateSelectorPosition(fmElement2Prop, orgElementXY.X, orgElementXY.Y);

                    if (edLabel != null)
                    {
                        Canvas.SetLeft(edLabel, orgLabelXY.X);
                        Canvas.SetTop(edLabel, orgLabelXY.Y);
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("ResetToDefaultPosition: " + ex.Message);
            }
        }

        /// <summary>
        /// Lets the borderless window be dragged with the mouse.
        /// </summary>
        private void MoveWindowMgr(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }


        /// <summary>
        /// Applies typed coordinates when a position field loses focus. Parsing happens only after
        /// ValidatePositions passes; that check uses Int32.TryParse, so the double.Parse calls then
        /// get integer text.
        /// </summary>
        void POS_LostFocus(object sender, RoutedEventArgs e)
        {
            if (ValidatePositions())
            {
                double newX = double.Parse(POS_X.Text);
                double newY = double.Parse(POS_Y.Text);
                _editorGeneral.GetActivePage().SetLeft(fmElement2Prop, newX);
                _editorGeneral.GetActivePage().SetTop(fmElement2Prop, newY);
                // The label fields are applied together with the element fields, even if only one
                // of the boxes changed.
                if (edLabel != null)
                {
                    double newLabelX = double.Parse(LabelX.Text);
                    double newLabelY = double.Parse(LabelY.Text);
                    _editorGeneral.GetActivePage().SetLeft(edLabel, newLabelX);
                    _editorGeneral.GetActivePage().SetTop(edLabel, newLabelY);
                    UpdateLabelPosMsgAndSelector();
                }
                UpdatePosMsgAndSelector();
            }
        }

        /// <summary>
        /// This handler and the next one keep at least one of SLD and Position checked. Unchecking
        /// the last one checks the other again.
        /// </summary>
        private void CHKBOX_SLD_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CHKBOX_POSITION.IsChecked == false)
                CHKBOX_POSITION.IsChecked = true;
        }

        private void CHKBOX_POSITION_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CHKBOX_SLD.IsChecked == false)
                CHKBOX_SLD.IsChecked = true;
        }

        /// <summary>
        /// Moves up by realStep. If the new Y fails the limit-and-step check, it is passed to
        /// Sync2Step by ref. A result above the top edge (negative Y) cancels the move.
        /// </summary>
        private void BUT_UP_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double newY = Canvas.GetTop(fmElement2Prop) - realStep;
                switch (optionMovement)
                {
                    case 0:
                        if (!CYMEMEX_Utils.ValidatePositionsWithLimitsAndStep(newY, fmElement2Prop.ActualHeight, _canvasContainter.Height, realStep))
                            CYMEMEX_Utils.Sync2Step(ref newY, realStep);

                        if (newY < 0)
                            return;
                        _editorGeneral.GetActivePage().SetTop(fmElement2Prop, newY);
                        UpdatePosMsgAndSelector();
                        ValidatePositions();
                        if (edLabel != null)
                        {
                            // In "move all" mode the label shifts by the same raw step as the
                            // element. The label gets no bounds or step check here.
                            _editorGeneral.GetActivePage().SetTop(edLabel, Canvas.GetTop(edLabel) - realStep);
                            UpdateLabelPosMsgAndSelector();
                        }
                        break;
                    case 1:
                        if (!CYMEMEX_Utils.ValidatePositionsWithLimitsAndStep(newY, fmElement2Prop.ActualHeight, _canvasContainter.Height, realStep))
                            CYMEMEX_Utils.Sync2Step(ref newY, realStep);

                        if (newY < 0)
                            return;
                        _editorGeneral.GetActivePage().SetTop(fmElement2Prop, newY);
                        UpdatePosMsgAndSelector();
                        ValidatePositions();
                        break;
                    case 2:
                        // Label-only mode stops the move when it would leave the top edge, for
                        // example top 3 with a step of 5 gives -2 and nothing moves.
                        if (edLabel != null)
                        {
                            double newLabelY = Canvas.GetTop(edLabel) - realStep;
                            if (newLabelY < 0)
                                return;
                            _editorGeneral.GetActivePage().SetTop(edLabel, newLabelY);
                            UpdateLabelPosMsgAndSelector();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("BUT_UP_Click: " + ex.Message);
            }
        }

        /// <summary>
        /// Moves down by realStep. The move is rejected when the element would pass the bottom
        /// edge: with ActualHeight 600 and element height 50, a new Y of 551 returns and 550 is
        /// applied.
        /// </summary>
        private void BUT_DN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double newY = Canvas.GetTop(fmElement2Prop) + realStep;
                switch (optionMovement)
                {
                    case 0:
                        if (!CYMEMEX_Utils.ValidatePositionsWithLimitsAndStep(newY, fmElement2Prop.ActualHeight, _canvasContainter.Height, realStep))
                            CYMEMEX_Utils.Sync2Step(ref newY, realStep);

                        // The limit uses the size saved when the dialog opened, not the element's
                        // current ActualHeight.
                        if (newY > _canvasContainter.ActualHeight - orgElementSize.Height)
                            return;
                        _editorGeneral.GetActivePage().SetTop(fmElement2Prop, newY);
                        UpdatePosMsgAndSelector();
                        ValidatePositions();
                        if (edLabel != null)
                        {
                            _editorGeneral.GetActivePage().SetTop(edLabel, Canvas.GetTop(edLabel) + realStep);
                            UpdateLabelPosMsgAndSelector();
                        }
                        break;
                    case 1:
                        if (!CYMEMEX_Utils.ValidatePositionsWithLimitsAndStep(newY, fmElement2Prop.ActualHeight, _canvasContainter.Height, realStep))
                            CYMEMEX_Utils.Sync2Step(ref newY, realStep);

                        if (newY > _canvasContainter.ActualHeight - orgElementSize.Height)
                            return;
                        _editorGeneral.GetActivePage().SetTop(fmElement2Prop, newY);
                        UpdatePosMsgAndSelector();
                        ValidatePositions();
                        break;

                    case 2:
                        if (edLabel != null)
                        {
                            double newLabelY = Canvas.GetTop(edLabel) + realStep;
                            // For the label only its top is checked, against the canvas Height: a
                            // new Y equal to Height is rejected.
                            if (newLabelY >= _canvasContainter.Height)
                                return;
                            _editorGeneral.GetActivePage().SetTop(edLabel, newLabelY);
                            UpdateLabelPosMsgAndSelector();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("BUT_DN_CLick: " + ex.Message);
            }
        }

        /// <summary>
        /// Moves left by realStep, with the same step sync and the same negative-X check as the up
        /// button.
        /// </summary>
        private void BUT_LF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                double newX = Canvas.GetLeft(fmElement2Prop) - realStep;
                switch (optionMovement)
                {
                    case 0:
                        if (!CYMEMEX_Utils.ValidatePositionsWithLimitsAndStep(newX, fmElement2Prop.ActualWidth, _canvasContainter.Width, realStep))
                            CYMEMEX_Utils.Sync2Step(ref newX, realStep);

                        if (newX < 0)
                            return;

                        // In both element modes this sets Canvas.Left directly, while the label
                        // goes through the active page's SetLeft.
                        Canvas.SetLeft(fmElement2Prop, newX);
                        UpdatePosMsgAndSelector();
                        ValidatePositions();
                        if (edLabel != null)
                        {
                            _editorGeneral.GetActivePage().SetLeft(edLabel, Canvas.GetLeft(edLabel) - realStep);
                            UpdateLabelPosMsgAndSelector();
                        }
                        break;
                    case 1:
                        if (!CYMEMEX_Utils.ValidatePositionsWithLimitsAndStep(newX, fmElement2Prop.ActualWidth, _canvasContainter.Width, realStep))
                            CYMEMEX_Utils.Sync2Step(ref newX, realStep);

                        if (newX < 0)
                            return;

                        Canvas.SetLeft(fmElement2Prop, newX);
                        UpdatePosMsgAndSelector();
                        ValidatePositions();
                        break;
                    case 2:
                        if (edLabel != null)
                        {
                            double newLabelX = Canvas.GetLeft(edLabel) - realStep;
                            if (newLabelX < 0)
                                return;
                            _editorGeneral.GetActivePage().SetLeft(edLabel, newLabelX);
                            UpdateLabelPosMsgAndSelector();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("BUT_LF_Click: " + ex.Message);
            }
        }

        /// <summary>
        /// Moves right by realStep. It stops when the new X passes ActualWidth minus the saved
        /// element width, for example 800 - 120 = 680 is the largest X allowed.
        /// </summary>
        private void BUT_RG_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                double newX = Canvas.GetLeft(fmElement2Prop) + realStep;
                switch (optionMovement)
                {
                    case 0:
                        if (!CYMEMEX_Utils.ValidatePositionsWithLimitsAndStep(newX, fmElement2Prop.ActualWidth, _canvasContainter.Width, realStep))
                            CYMEMEX_Utils.Sync2Step(ref newX, realStep);
                        
                        if (newX > _canvasContainter.ActualWidth - orgElementSize.Width)
                            return;

                        Canvas.SetLeft(fmElement2Prop, newX);
                        UpdatePosMsgAndSelector();
                        ValidatePositions();
                        if (edLabel != null)
                        {
                            double newLabelX = Canvas.GetLeft(edLabel) + realStep;
                            _editorGeneral.GetActivePage().SetLeft(edLabel, newLabelX);
                            UpdateLabelPosMsgAndSelector();
                        }
                        break;
                    case 1:
                        if (!CYMEMEX_Utils.ValidatePositionsWithLimitsAndStep(newX, fmElement2Prop.ActualWidth, _canvasContainter.Width, realStep))
                            CYMEMEX_Utils.Sync2Step(ref newX, realStep);

                        if (newX > _canvasContainter.ActualWidth - orgElementSize.Width)
                            return;

                        Canvas.SetLeft(fmElement2Prop, newX);
                        UpdatePosMsgAndSelector();
                        ValidatePositions();
                        break;
                    case 2:
                        if (edLabel != null)
                        {
                            double newLabelX = Canvas.GetLeft(edLabel) + realStep;
                            // The label's left edge must stay below the canvas Width. The label's
                            // own width is not considered.
                            if (newLabelX >= _canvasContainter.Width)
                                return;
                            _editorGeneral.GetActivePage().SetLeft(edLabel, newLabelX);
                            UpdateLabelPosMsgAndSelector();
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("BUT_RG_click: " + ex.Message);
            }
        }

        /// <summary>
        /// Restores the original positions. It then reads them back from the canvas, so NewPos
        /// equals orgElementXY again and OK records no move.
        /// </summary>
        private void BUT_RESET_Click(object sender, RoutedEventArgs e)
        {
            ResetToDefaultPosition();
            UpdatePosMsgAndSelector();
            if (edLabel != null)
                UpdateLabelPosMsgAndSelector();
            ValidatePositions();
        }

        /// <summary>
        /// OK is ignored while any field is invalid (red), so the dialog stays open.
        /// </summary>
        private void LBL_BUT_OK_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidatePositions())
                return;

            try
            {

                // Each undo entry gets the next offset: 1 for the element move, then the label
                // move, then visibility. Skipped entries do not use an offset.
                int indexOffset = 1;
                if (orgElementXY != NewPos)
                    if (fmElement2Prop != null)
                    {
                        ElemDibujo _elemDibujo = fmElement2Prop.Tag as ElemDibujo;
                        _editorGeneral.GetActivePage().undoObject.InsertInUnDoRedoForMoveDibujo(orgElementXY, NewPos, _elemDibujo, indexOffset, false);
                        indexOffset++;
                    }

                if (edLabel != null)
                    if (orgLabelXY != NewLabelPos)
                    {
                        _editorGeneral.GetActivePage().undoObject.InsertInUnDoRedoForMoveLabel(orgLabelXY, NewLabelPos, edLabel.eDib, indexOffset);
                        indexOffset++;
                    }

                // The visibility entry is recorded whenever the info object was supplied, with the
                // old and new flags, even if no checkbox changed.
                if (orgElementPosElInfo != null)
                {
                    bool orgIsSld = orgElementPosElInfo.OnSLD;
                    bool orgIsPos = orgElementPosElInfo.OnPosition;
                    
                    if (CHKBOX_SLD.IsChecked == true)
                        orgElementPosElInfo.OnSLD = true;
                    else
                        orgElementPosElInfo.OnSLD = false;

                    if (CHKBOX_POSITION.IsChecked == true)
                        orgElementPosElInfo.OnPosition = true;
                    else
                        orgElementPosElInfo.OnPosition = false;

                    if (fmElement2Prop != null)
                    {
                        ElemDibujo _elemDibujo = fmElement2Prop.Tag as ElemDibujo;
                        _editorGeneral.GetActivePage().undoObject.InsertInUnDoRedoForVisibility(_elemDibujo, indexOffset, orgIsSld, orgElementPosElInfo.OnSLD, orgIsPos, orgElementPosElInfo.OnPosition);
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("LBL_BUT_OK_Click: " + ex.Message);
            }

            // The dialog closes with a true result even after an exception was reported in the
            // block above.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Cancel moves the live element and label back, because the arrow buttons and text boxes
        /// already changed them on the page.
        /// </summary>
        private void LBL_BUT_CANCEL_Click(object sender, RoutedEventArgs e)
        {
            ResetToDefaultPosition();
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Resets all four fields to black, then marks each failing one red. It checks every field
        /// instead of stopping at the first error, so all bad values are shown at once, and it
        /// returns true only if none failed.
        /// </summary>
        private bool ValidatePositions()
        {
            bool error = false;

            POS_X.Foreground = Brushes.Black;
            POS_Y.Foreground = Brushes.Black;
            LabelX.Foreground = Brushes.Black;
            LabelY.Foreground = Brushes.Black;

            if (!ValidatePositions(POS_X, fmElement2Prop.ActualWidth, _canvasContainter.Width))
            {
                POS_X.Foreground = Brushes.Red;
                error = true;
            }
            if (!ValidatePositions(POS_Y, fmElement2Prop.ActualHeight, _canvasContainter.Height))
            {
                POS_Y.Foreground = Brushes.Red;
                error = true;
            }

            if (edLabel != null)
            {

                if (!ValidatePositions(LabelX, edLabel.ActualWidth, _canvasContainter.Width))
                {
                    LabelX.Foreground = Brushes.Red;
                    error = true;
                }
                if (!ValidatePositions(LabelY, edLabel.ActualHeight, _canvasContainter.Height))
                {
                    LabelY.Foreground = Brushes.Red;
                    error = true;
                }
            }
            return !error;
        }

        /// <summary>
        /// The text must parse as an Int32: empty text or "12.5" fails at once. Otherwise the value
        /// is passed with the element size, page size and realStep to
        /// ValidatePositionsWithLimitsAndStep.
        /// </summary>
        private bool ValidatePositions(TextBox tb, double elemSiz, double pageSiz)
        {
            int value;
            if (Int32.TryParse(tb.Text, out value))
                return CYMEMEX_Utils.ValidatePositionsWithLimitsAndStep(value, elemSiz, pageSiz, realStep);
            else
                return false;
        }

        /// <summary>
        /// Builds a preview copy by testing the element's type in a fixed order and using the first
        /// match. Labels and unknown types give null. If a clone helper throws, the error is
        /// reported and the newly created but unfilled element is still returned.
        /// </summary>
        public FrameworkElement CreateClonnedViewOfFrameworkElement(FrameworkElement el2BeClonned, DrawingSurface actCanvas)
        {
            FrameworkElement result = null;

            try
            {
                if (el2BeClonned is ElementLabel)
                    return null;

                if (el2BeClonned is Rectangle)
                {
                    result = new Rectangle();
                    CYMEMEX_Misc.CloneRectangle(el2BeClonned as Rectangle, result as Rectangle, true);
                    return result;
                }
                if (el2BeClonned is Ellipse)
                {
                    result = new Ellipse();
                    CYMEMEX_Misc.CloneEllipse(el2BeClonned as Ellipse, result as Ellipse);
                    return result;
                }
                if (el2BeClonned is Line)
                {
                    result = new Line();
                    result.SnapsToDevicePixels = true;
                    CYMEMEX_Misc.CloneLine(el2BeClonned as Line, result as Line, true);
                    return result;
                }
                if (el2BeClonned is ExtendedTextBlock)
                {
                    result = new ExtendedTextBlock();
                    CYMEMEX_Misc.CloneTextBlock(el2BeClonned as ExtendedTextBlock, result as ExtendedTextBlock);
                    return result;
                }

                if (el2BeClonned is System.Windows.Shapes.Path)
                {
                    result = new System.Windows.Shapes.Path();

                    CYMEMEX_Misc.ClonePath(el2BeClonned as System.Windows.Shapes.Path, result as System.Windows.Shapes.Path, true);
                    return result;
                }

                if (el2BeClonned is System.Windows.Controls.Image)
                {
                    result = new Image();
                    CYMEMEX_Misc.CloneImage(el2BeClonned as Image, result as Image);
                    return result;
                }

                // Graphs, polygons and symbol references are copied as a new DrawingSurface, using
                // the active block page and the canvas background.
                if (GestionDibujos.EsDeTipo(el2BeClonned, Tool.eCYMEMEXGraph)
                    || GestionDibujos.EsDeTipo(el2BeClonned, Tool.ePolygon))
                {
                    result = new DrawingSurface();
                    CYMEMEX_Misc.CloneDrawingSurface(_editorGeneral, actCanvas.drPage.parentTabPage.homeBlockContainer.ActiveBlockPage, (el2BeClonned as DrawingSurface), (result as DrawingSurface), actCanvas.Background);
                    return result;
                }
                if (GestionDibujos.EsDeTipo(el2BeClonned, Tool.eRefToSymbol))
                {
                    result = new DrawingSurface();
                    CYMEMEX_Misc.CloneDrawingSurface(_editorGeneral, actCanvas.drPage.parentTabPage.homeBlockContainer.ActiveBlockPage, (el2BeClonned as DrawingSurface), (result as DrawingSurface), actCanvas.Background);
                    return result;
                }


                // AnyGraphFigure is rebuilt from its figure definition instead of being copied
                // property by property.
                if (el2BeClonned is AnyGraphFigure)
                {
                    result = new AnyGraphFigure((el2BeClonned as AnyGraphFigure).DefFigure);
                    return result;
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("CreateClonnedViewOfFrameworkElement: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Stores the combo index; the next arrow click reads it to choose what moves.
        /// </summary>
        private void Obj2Move_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            optionMovement = (sender as ComboBox).SelectedIndex;
        }

        /// <summary>
        /// Stores the element and combines the page step with an element step. The element step
        /// stays 1 unless the element is a TextBlock, which uses the active block page's text step.
        /// </summary>
        private void AssignRealStep(FrameworkElement Element, DrawingSurface actCanvas, EditorConsola parEditorHMI)
        {
            double stepElement = 1;
            double stepActualCanvas = 1;

            fmElement2Prop = Element;

            if (Element is System.Windows.Controls.TextBlock)
                stepElement = parEditorHMI.superBlockPagesList.ActiveBlockPage.SettingRanges.textStep;
            
            stepActualCanvas = actCanvas.drPage.Step;
            realStep = CYMEMEX_Utils.GetSyncStep(stepActualCanvas, stepElement);
            // A step of 0 would make the arrows do nothing and the step checks meaningless. All
            // movement, reset, OK and coordinate controls are disabled, so the dialog can only be
            // cancelled.
            if (realStep == 0)
            {
                BUT_UP.IsEnabled = false;
                BUT_DN.IsEnabled = false;
                BUT_RG.IsEnabled = false;
                BUT_LF.IsEnabled = false;
                BUT_RST.IsEnabled = false;
                LBL_BUT_OK.IsEnabled = false;
                POS_X.IsEnabled = false;
                POS_Y.IsEnabled = false;
                LabelX.IsEnabled = false;
                LabelY.IsEnabled = false;
            }
        }


        
    }
}
