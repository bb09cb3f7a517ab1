/*
 * Builds one editable LED line for a LED block page: a red LED icon followed by an in-place
 * editable caption, laid out on its own drawing surface. The full constructor binds two hidden
 * TextBlocks to the data object's Label and associated-signal attributes, and caption edits are
 * copied into the label one. Clicking the icon or caption updates the editor's selection. A plain
 * click makes this line the only selection and opens its caption for editing, while Ctrl+click
 * toggles it in the selection. The caption's end-of-edit and lost-focus callbacks mark the page
 * modified and return focus to the drawing surface and viewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.TracerScreen;


namespace CYMEMEX.DrameNia.Editor
    {
    /// <summary>
    /// A DrawingSurface whose only visible children are the icon and the caption; the line itself
    /// is wrapped in an ElemDibujo and registered with the editor on construction.
    /// </summary>
    public class LedLine : DrawingSurface
        {
        Image _Icon;
        EditableTextBlock _Text;
        ElemDibujo _eDib;

        /// <summary>
        /// Never added to Children: these two TextBlocks exist only as targets of the data bindings
        /// set up by the full constructor.
        /// </summary>
        TextBlock _bindingLabel;
        TextBlock _bindingSignal;

        Item _relatedItem;
        HMIDataObject _relatedHMIDataObject;
        LedBlock _homeLedsBlock;
        LedBlockPage _homeLedsBlockPage;

        public EditableTextBlock TextEditor
            { get { return _Text; } }

        /// <summary>
        /// Setting Text writes both the visible caption and the hidden _bindingLabel, which is
        /// bound to the Label attribute; reading returns the caption only.
        /// </summary>
        public string Text
            {
            get { return _Text.Text; }

            set { _Text.Text = _bindingLabel.Text = value; }
            }

        public Item dataItem
            {
            get { return _relatedItem; }
            set { _relatedItem = value; }
            }

        public HMIDataObject dataObject
            {
            get { return _relatedHMIDataObject; }
            set { _relatedHMIDataObject = value; }
            }


        public LedBlock homeLedsBlock
            {
            get { return _homeLedsBlock; }
            set { _homeLedsBlock = value; }
            }

        public LedBlockPage homeLedsBlockPage
            {
            get { return _homeLedsBlockPage; }
            set { _homeLedsBlockPage = value; }
            }


        /// <summary>
        /// Horizontal gaps: before the icon, and between the icon and the caption.
        /// </summary>
        int _sepLeft = 3;
        int _sepIconText = 5;
        /// <summary>
        /// Measured once from the default "LED LINE" caption and never remeasured, so layout keeps
        /// this size even after Text changes.
        /// </summary>
        Size _TextSize;

        public LedLine(LedBlockPage homeLedsBlockPage, LedBlock homeLedsBlock) : base()
            {
            TracerScreen.WriteLine("LedLine()");

            Background = Brushes.Transparent;

            _bindingLabel = new TextBlock();
            _bindingSignal = new TextBlock();


            _homeLedsBlockPage = homeLedsBlockPage;
            _homeLedsBlock = homeLedsBlock;

            _Icon = new Image();
            _Icon.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/RedLed.png"));
            // The icon and the caption share the same down and up handlers; the caption uses the
            // Preview events, so they run before the EditableTextBlock's own handling.
            _Icon.MouseLeftButtonDown += new MouseButtonEventHandler(_LabelLedLine_MouseLeftButtonDown);
            _Icon.MouseLeftButtonUp += new MouseButtonEventHandler(_LabelLedLine_MouseLeftButtonUp);

            ElemDibujo eDibImg = new ElemDibujo(homeLedsBlockPage.Editor, Cymemex.Common.ResourceLibrary.SVG.Tool.LedLineImg, _Icon);


            _Text = new EditableTextBlock();
            _Text.FontFamily = new FontFamily(PanelsDef._FontFam);
            _Text.FontSize = PanelsDef._FontSize;
            _Text.Background = Brushes.Transparent;
            _Text.Foreground = PanelsDef._DefForeground;
            _Text.StandarForegroungBrush = PanelsDef._DefForeground;
            _Text.EditingForegroungBrush = PanelsDef._DefEditionForeground;
            _Text.IsEnabled = true;
            _Text.BaselineOffset = 0;
            _Text.VerticalAlignment = VerticalAlignment.Center;
            _Text.HorizontalAlignment = HorizontalAlignment.Center;
            _Text.EndEditionCallback = cbEndEdition;
            _Text.LostFocusCallback = cbLostFocus;
            _Text.MouseEnter += new MouseEventHandler(_LabelLedLine_MouseEnter);
            _Text.MouseLeave += new MouseEventHandler(_LabelLedLine_MouseLeave);
            _Text.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(_LabelLedLine_MouseLeftButtonDown);
            _Text.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(_LabelLedLine_MouseLeftButtonUp);
            

            _Text.Text = "LED LINE";
            _TextSize = MiscText.GetTextSize(_Text);

            ElemDibujo eDibText = new ElemDibujo(homeLedsBlockPage.Editor, Cymemex.Common.ResourceLibrary.SVG.Tool.LedLineDesc,_Text);

            
            Children.Add(_Icon);
            Children.Add(_Text);

            // Example: with a 16-wide icon and a 60-wide caption, Width = 3 + 16 + 5 + 60 = 84,
            // and Height is the icon's height.
            Width = _sepLeft + _Icon.Source.Width + _sepIconText + _TextSize.Width;
            Height = _Icon.Source.Height;

            LocateElements();

            _eDib = new ElemDibujo(homeLedsBlockPage.Editor, Cymemex.Common.ResourceLibrary.SVG.Tool.PanelLedLine, this);
            // Registers the finished line with the editor through AddMenuContextual2LedLine.
            _homeLedsBlockPage.Editor.AddMenuContextual2LedLine(this);
            }

        /// <summary>
        /// Overrides the computed size but does not call LocateElements again, so the children keep
        /// the positions worked out for the icon height; the full constructor repositions them.
        /// </summary>
        public LedLine(LedBlockPage homeLedsBlockPage, LedBlock homeLedsBlock, Size lineSize) : this(homeLedsBlockPage, homeLedsBlock)
            {
            Width = lineSize.Width;
            Height = lineSize.Height;
            }
            

        /// <summary>
        /// Runs both other constructors first, so icon, caption and size are already in place
        /// before the parameters are checked.
        /// </summary>
        public LedLine(LedBlockPage homeLedsBlockPage, LedBlock homeLedsBlock, HMIDataObject dObject, Item relItem, Size lineSize) : this(homeLedsBlockPage, homeLedsBlock, lineSize)
            {
            // On any null argument the error is reported, and the line keeps its default caption
            // with no data object, item or binding.
            if((homeLedsBlockPage == null) || (homeLedsBlock == null) || (dObject == null) || (relItem == null))
                {
                Cymemex.Common.CentralError.CentralConsoleAndErrorManager.AddErrorDeveloper(Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorType.Error, Cymemex.Common.CentralError.CentralConsoleAndErrorManager.ErrorDetails.EmptyParameter,
                    "LedLine: empty parameters not allowed.");
                return;
                }

            _relatedItem = relItem;
            _relatedHMIDataObject = dObject;

            // Bindings: binding the label attribute to the LedLine text
            Binding myBinding = new Binding("Value");
            myBinding.Converter = new Str2StrConverter();
            myBinding.ConverterParameter = _Text;
            myBinding.Mode = BindingMode.TwoWay;
            // The Label attribute's stereotype may carry a length limit. For example,
            // "VisString32" yields 32, which becomes the caption's MaxLength and is stored in
            // _bindingLabel.Tag.
            Attrib attrib = (Attrib)HMIDataObjMngr.GetAttribByName(dObject, "Label");
            string stereoType = attrib.Stereotype;
            string attribLabelValue = HMIDataObjMngr.GetAttribValueByName(dObject, "Label");
            // Stays 0 when the stereotype lacks VisString or its suffix is not a number, since
            // TryParse also yields 0 on failure; this value is still handed to the signal
            // converter.
            int maxLength = 0;
            if (stereoType != null && stereoType.Contains("VisString"))
                {
                if (int.TryParse(stereoType.Substring("VisString".Length), out maxLength))
                    {
                    _Text.MaxLength = maxLength;
                    _bindingLabel.Tag = maxLength;
                    }
                }

            // The Label binding is two-way, with the caption passed as the converter parameter.
            myBinding.Source = HMIDataObjMngr.GetAttribByName(dObject, "Label");
            _bindingLabel.SetBinding(TextBlock.TextProperty, myBinding);

            // Bindings: binding the AssociatedSignal attribute to the binding textBlock
            myBinding = new Binding("Value");
            myBinding.Converter = new Str2StrConverter();

            // The signal converter receives the signal attribute, the length limit, the label
            // TextBlock and the caption together as one list.
            myBinding.ConverterParameter = new List<object>() 
                {
                HMIDataObjMngr.GetAttribByName(dObject, PrgTags.ledLineAssociatedSignal),
                maxLength,
                _bindingLabel,
                _Text
                };

            myBinding.Mode = BindingMode.TwoWay;
            myBinding.Source = HMIDataObjMngr.GetAttribByName(dObject, PrgTags.ledLineAssociatedSignal);
            _bindingSignal.SetBinding(TextBlock.TextProperty, myBinding);
            // After binding, the signal text is set to the reference DataOperators computes for
            // the related item.
            _bindingSignal.Text = DataOperators.GetReferenceToElement(_relatedItem, _relatedItem);

            // An empty or missing Label value becomes an empty caption rather than the default
            // "LED LINE".
            if (string.IsNullOrEmpty(attribLabelValue))
                Text = string.Empty;
            else
                Text = attribLabelValue;

            // Repositions the children now that the size from lineSize is in effect.
            LocateElements();
            }

        /// <summary>
        /// Places the icon at x = 3 and the caption 5 units after the icon, both centred vertically
        /// in Height, with the caption raised 2 units. Example: Height 24 with a 16-high icon puts
        /// the icon at y = 4.
        /// </summary>
        void LocateElements()
            {
            Canvas.SetLeft(_Icon, _sepLeft);
            Canvas.SetTop(_Icon, (Height - _Icon.Source.Height)/2);

            Canvas.SetLeft(_Text, _sepLeft + _Icon.Source.Width + _sepIconText);
            Canvas.SetTop(_Text, (Height - _TextSize.Height)/2 - 2);
            }

        /// <summary>
        /// Copies the line onto the same page and block with a cloned data object but the same
        /// related Item, size and caption; it needs a data object, which only the full constructor
        /// or the dataObject setter provides.
        /// </summary>
        public LedLine GetClon()
            {
            LedLine newLed = new LedLine(_homeLedsBlockPage, _homeLedsBlock, _relatedHMIDataObject.Clone(), _relatedItem, new Size(Width, Height));
            newLed.Text = Text;
            return newLed;
            }


        /// <summary>
        /// Marking mouse enter, leave and button-up as handled stops them from bubbling to the
        /// elements beneath the line.
        /// </summary>
        void _LabelLedLine_MouseEnter(object sender, MouseEventArgs e)
            {
            e.Handled = true;
            }

        void _LabelLedLine_MouseLeave(object sender, MouseEventArgs e)
            {
            e.Handled = true;
            }

        void _LabelLedLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
            {
            // While the caption is being edited, clicks are left to the text editor and the
            // selection is not touched.
            if (LedLineMngr.IsInEdition(this))
                return;

            // Before this line is selected, other selected LED lines and block labels leave edit
            // mode, and block labels and LED blocks are dropped from the selection.
            for (int i = 0; i < _homeLedsBlockPage.Editor.GetNumberOfSelectedItems(); i++)
                {
                FrameworkElement el = _homeLedsBlockPage.Editor.GetElementFromSelectionAtIndex(i);

                if (GestionDibujos.IsLedLine(el))
                    {
                    LedLineMngr.DisableEdition(el as LedLine); // prev selected ledline is disabled.
                    }
                else if (el is EditableTextBlock)
                    {
                    LedBlockMngr.DisableEdition(el as EditableTextBlock); // prev selected led block label is disabled.
                    _homeLedsBlockPage.Editor.RemoveItemFromSelectionGroup(_homeLedsBlockPage.Editor.GetActivePage(), el);
                    }
                else if (el is LedBlock) // prev selected led block has to be removed from selection
                    {
                    _homeLedsBlockPage.Editor.RemoveItemFromSelectionGroup(_homeLedsBlockPage.Editor.GetActivePage(), el);
                    }
                }

            // Ctrl+click toggles this line in the selection without entering edit mode, then hands
            // focus back to the drawing surface and its viewer.
            if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
                {
                if (GestionDibujos.IsItemSelected(this))
                    {
                    _homeLedsBlockPage.Editor.RemoveItemFromSelectionGroup(_homeLedsBlockPage.Editor.GetActivePage(), this);
                    }
                else
                    {
                    _homeLedsBlockPage.Editor.AddItem2SelectionGroup(_homeLedsBlock, this, Canvas.GetLeft(this), Canvas.GetTop(this));
                    Comm2PropertiesView.OpenPropertiesView((HMIDataObject)null); // collapsed properties view when clicking at LedLine.
                    }

                _homeLedsBlockPage.drPage.drSurface.Focus();
                _homeLedsBlockPage.drPage.parentTabPage.drawingViewer.Focus();

                e.Handled = true;
                }
            else
                {
                // A plain click replaces the whole selection with this line and opens its caption
                // for editing, clearing the caption's modified state first.
                if (_homeLedsBlockPage.Editor.IsAnyItemSelected())
                    _homeLedsBlockPage.Editor.RemoveAllSelections(_homeLedsBlockPage.drPage, false);

                _homeLedsBlockPage.Editor.AddItem2SelectionGroup(_homeLedsBlock, this, Canvas.GetLeft(this), Canvas.GetTop(this));

                    _Text.ClearModified();
                _Text.IsEditable = true;
                _Text.IsEnabled = true;
                _Text.IsInEditMode = true;
                
                e.Handled = true;
                // Lines built without a data object still select and edit, but leave the
                // properties view unchanged.
                if (_relatedHMIDataObject != null)
                    Comm2PropertiesView.OpenPropertiesView(_relatedHMIDataObject);
                }
            }

        void _LabelLedLine_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
            e.Handled = true;
            }

        /// <summary>
        /// Called when caption editing ends. A modification marks the page modified and copies the
        /// new text into _bindingLabel; focus then returns to the surface and viewer, and true is
        /// returned in every case.
        /// </summary>
        public bool cbEndEdition(bool modified)
            {
            if (modified)
                if (_homeLedsBlockPage != null)
                    {
                    _homeLedsBlockPage.drPage.isModified = true;
                    _bindingLabel.Text = _Text.Text;
                    }

            _homeLedsBlockPage.drPage.drSurface.Focus();
            _homeLedsBlockPage.drPage.parentTabPage.drawingViewer.Focus();
            return true;
            }

        /// <summary>
        /// Called when the caption loses focus: it refreshes layout and focus on the surface,
        /// blocks the calling thread for 100 ms, then does the same for the viewer, and always
        /// returns true.
        /// </summary>
        public bool cbLostFocus()
            {
            _homeLedsBlockPage.drPage.drSurface.UpdateLayout();
            _homeLedsBlockPage.drPage.drSurface.Focus();
            System.Threading.Thread.Sleep(100);

            _homeLedsBlockPage.drPage.parentTabPage.drawingViewer.UpdateLayout();
            _homeLedsBlockPage.drPage.parentTabPage.drawingViewer.Focus();

            return true;
            }
        }
    }
