/*
 * A WPF user control that shows a line of text and lets the user edit it in place, with its text,
 * colour, editability, edit mode and display format held in dependency properties. When the inner
 * text box loads, it collects the names of the other page-jump buttons on a "Panel" page as
 * temporary forbidden words, applies the length limit and selects all text. Return, Tab or losing
 * focus check the text through TestTextValue, which puts back the saved old text when the text is
 * empty or forbidden; Escape puts it back without checking. The saved old text is set only by
 * ClearModified and is null until that is called; IsModified compares against it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Interaction logic for EditableTextBlock.xaml
    /// </summary>
    public partial class EditableTextBlock : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(""));
        /// <summary>
        /// The Foreground wrapper of this class reads and writes this property, not the one
        /// inherited from Control.
        /// </summary>
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register("Foreground", typeof(Brush), typeof(EditableTextBlock), new PropertyMetadata(Brushes.White));
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(true));
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));
        public static readonly DependencyProperty TextFormatProperty =
            DependencyProperty.Register("TextFormat", typeof(string), typeof(EditableTextBlock), new PropertyMetadata("{0}"));
        /// <summary>
        /// Copied to the inner TextBox only when it loads, so a later change takes effect at the
        /// next load.
        /// </summary>
        private int _MaxLength = 40;
        private string oldText;
        private Brush _EditingForegroungBrush = null;
        private Brush _StandarForegroungBrush = null;
        /// <summary>
        /// Called with IsModified when edit mode really changes to false; its return value is
        /// ignored.
        /// </summary>
        private Func<bool, bool> _EndEditionCallback;
        private Func<bool> _LostFocusCallback;

        /// <summary>
        /// Permanent words go here; the temporary list is cleared and refilled on each load of a
        /// Panel page, and both lists are joined when the text is checked.
        /// </summary>
        private List<string> listForbiddenWords = null;
        private List<string> listTemporalForbiddenWords = null;

        public EditableTextBlock()
        {
            InitializeComponent();
            // Focusable lets the control take keyboard focus itself, and a null FocusVisualStyle
            // removes the focus rectangle.
            this.Focusable = true;
            this.FocusVisualStyle = null;
            _EndEditionCallback = null;
            _LostFocusCallback = null;
            listForbiddenWords = new List<string>();
            listTemporalForbiddenWords = new List<string>();
        }

        public Func<bool, bool> EndEditionCallback
        {
            set
            {
                _EndEditionCallback = value;
            }
        }
        public Func<bool> LostFocusCallback
        {
            set
            {
                _LostFocusCallback = value;
            }
        }
        public Brush StandarForegroungBrush
        {
            set
            {
                _StandarForegroungBrush = value;
            }
        }
        public Brush EditingForegroungBrush
        {
            set
            {
                _EditingForegroungBrush = value;
            }
        }


        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                // Writes the dependency property directly, past the IsInEditMode setter, so no
                // brush change or callback runs and the value always ends false. Any revert
                // through Text therefore also leaves edit mode at the property level.
                SetValue(IsInEditModeProperty, true);
                SetValue(IsInEditModeProperty, false);
            }
        }

        public string OldText
        {
            get { return oldText; }
        }


        public Brush Foreground
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }
        public bool IsInEditMode
        {
            get
            {
                // A control that is not editable always reports false, whatever the stored value.
                if (IsEditable) return (bool)GetValue(IsInEditModeProperty);
                return false;
            }
            set
            {
                // Brushes and the end callback react only to a real change; an unchanged or
                // non-editable set falls to the else branch and just restores the standard brush.
                if (IsEditable && value != (bool)GetValue(IsInEditModeProperty))
                {
                    SetValue(IsInEditModeProperty, value);
                    if (value)
                    {
                        if (_EditingForegroungBrush != null) Foreground = _EditingForegroungBrush;
                    }
                    else
                    {
                        if (_StandarForegroungBrush != null) Foreground = _StandarForegroungBrush;

                        if(_EndEditionCallback != null) _EndEditionCallback(IsModified);
                    }
                }
                else
                {
                    if (_StandarForegroungBrush != null) Foreground = _StandarForegroungBrush;
                }

                
                // Runs on every set, even when nothing changed.
                if (_LostFocusCallback != null)_LostFocusCallback();
            }
        }
        public string TextFormat
        {
            get { return (string)GetValue(TextFormatProperty); }
            set
            {
                // Only an empty string is replaced by "{0}"; null is stored as given.
                if (value == "") value = "{0}";
                SetValue(TextFormatProperty, value);
            }
        }
        public string FormattedText
        {
            get
            {
                // For example, TextFormat "Page {0}" with Text "A" gives "Page A".
                return string.Format(TextFormat, Text);
            }
        }

        public int MaxLength
        {
            get
            {
                return _MaxLength;
            }
            set
            {
                _MaxLength = value;
            }
        }
        public bool IsModified
        {
            get
            {
                // With oldText still null, even an empty Text counts as modified.
                if (Text == oldText)
                    return false;
                return true;
            }
        }

        //Este dummy para que salte antes el cambio color y sea durante la edición.
        public double BaselineOffset
        {
            set { }
        }


        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            //Cargar las palabras de los textos de los botones de paso a página para evitar nombres repetidos.
            ElemDibujo elem = this.Tag as ElemDibujo;
            // Only controls whose Tag is an ElemDibujo with an editor can see the active page.
            if (elem != null && elem.mainEditor != null)
            {
                DrawingPage curPage = elem.mainEditor.GetActivePage();
                if (curPage != null)
                {
                    if (curPage.pageSubType == "Panel")
                    {
                        // Cleared first so names from an earlier load do not remain forbidden.
                        listTemporalForbiddenWords.Clear();
                        foreach (var i in curPage.drSurface.Children)
                        {
                            if(i is FrameworkElement)
                            {
                                FrameworkElement fe = i as FrameworkElement;
                                if (GestionDibujos.EsBotonDeTipo(fe, Cymemex.Common.ResourceLibrary.Constants.BotonPasoA.Panel))
                                {
                                    PassButton2Page pt2page = fe as PassButton2Page;
                                    Cymemex.Common.TracerScreen.TracerScreen.WriteLine("pt2page.Text={0}", pt2page.Text);

                                    // Skips the button that owns this control, so the current name
                                    // is not forbidden against itself.
                                    if (pt2page.EditableText != mainControl)
                                        AddTemporalForbiddenText(pt2page.Text);
                                }
                            }
                        }
                    }
                }
            }
            
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("TextBox_Loaded()");
            var textBox = sender as TextBox;
            textBox.MaxLength = _MaxLength;
            textBox.Focus();
            textBox.ContextMenu = null;
            // Selecting everything makes the first keystroke replace the whole text.
            textBox.SelectAll();
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Taken before TestTextValue, because a revert through Text already sets the stored
            // edit mode to false.
            bool wasEditing = IsInEditMode;
            TestTextValue();

            if (wasEditing)
            {
                // Restores true after such a revert so the setter below sees a change and still
                // runs the brush switch and end callback. The setter also calls the lost-focus
                // callback, so it runs twice here.
                if (!IsInEditMode) SetValue(IsInEditModeProperty, true);
                IsInEditMode = false;

                if (_LostFocusCallback != null) _LostFocusCallback();
            }
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            Cymemex.Common.TracerScreen.TracerScreen.WriteLine("TextBox_KeyDown={0}", e.Key.ToString());
            if (e.Key == Key.Return || e.Key == Key.Tab)
            {
                // The result is ignored; if the text was reverted, edit mode is already false, the
                // next line changes nothing and the end callback does not run.
                TestTextValue();
                IsInEditMode = false;
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                // Same effect: the revert ends edit mode, so the end callback does not fire on
                // Escape.
                Text = oldText;
                IsInEditMode = false;
                e.Handled = true;
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        public void ClearModified()
        {
            // Sets the baseline used by IsModified and by every revert.
            oldText = Text;
        }

        public bool TestTextValue()
        {
            // Union drops duplicates from the two lists.
            List<string> fullListForbiddenWords = listForbiddenWords.Union(listTemporalForbiddenWords).ToList();
            // Null or empty text is rejected and the old text is restored.
            if (string.IsNullOrEmpty(Text))
            {
                Text = oldText;
                return false;
            }
            else
            {
                for(int i=0;i< fullListForbiddenWords.Count;i++)
                {
                    // Case-insensitive: a forbidden "Main" also rejects "main" or "MAIN".
                    if (string.Compare(fullListForbiddenWords[i], Text, true) == 0)
                    {
                        Text = oldText;
                        return false;
                    }
                }
            }

            return true;
        }

        public void AddForbiddenText(string word)
        {
            // Duplicates are kept here; Union removes them when the text is checked.
            listForbiddenWords.Add(word);
        }

        public void AddTemporalForbiddenText(string word)
        {
            // Duplicates are skipped, because each load can offer the same button name again.
            if(!listTemporalForbiddenWords.Contains(word))
                listTemporalForbiddenWords.Add(word);
        }
    }
}
