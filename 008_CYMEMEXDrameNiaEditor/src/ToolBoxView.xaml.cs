/*
 * Runs a WPF toolbox of toggle buttons, one per drawing tool, and keeps exactly one of them
 * pressed. Each Checked handler first unchecks the other buttons and then assigns SelectedTool.
 * The SelectedTool setter stores the tool, writes a trace line, presses the matching button and
 * sends the translated tool name to the status view. The constructor fills every button with a
 * small canvas holding an icon and a translated label.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Media.Animation;
using Cymemex.Common.Infrastructure.Gui;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.ResourceLibrary.Translation;
using CYMEMEX.DrameNia.Editor.Interfaces;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Interaction logic for ToolBoxView.xaml
    /// </summary>
    public partial class ToolBoxView : ViewControl, IEditorConsolaView
    {
        #region PRIVATE DATA
        /// <summary>
        /// Starts on the cursor tool, but the setter side effects (trace, button, status bar) do
        /// not run for this initial value.
        /// </summary>
        private Tool _SelectedTool = Tool.Tool_Cursor;
        public Tool SelectedTool 
        {   get
            {
                return _SelectedTool;
            }
            // The setter order matters: the field is stored first, so anything reacting to the
            // button or status update sees the new tool. Assigning the same tool again still
            // repeats the trace and status update.
            set
            {
                _SelectedTool = value;
                TracerScreen.WriteLine("_SelectedTool={0}", _SelectedTool.ToString());
                SetButton_Checked(value);
                // The enum name, for example "Tool_Draw_Line", is the lookup key. Its translated
                // text becomes the status-bar tool name.
                EditorConsola.statView.UpdateToolAtStatus(UITextLookupConverter.Traduccion(_SelectedTool.ToString()));
            }
        }///< Herramienta seleccionada
        #endregion

        public bool tool_contagiada = false;

        #region CONSTRUCTORS
        /// <summary>
        /// ctor
        /// </summary>
        public ToolBoxView()
        {
            // The DataContext is set before InitializeComponent, so bindings created while the
            // XAML loads resolve against ViewModel.
            this.DataContext = ViewModel;
            InitializeComponent();

            // The second argument is a translation key, not display text. The label shows whatever
            // the key translates to.
            buttonCursor.Content = CreateCanvasWithContent("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/Cursor.png", "Cursor");
            buttonLinea.Content = CreateCanvasWithContent("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/SelectLine.png","DrawingLine");
            buttonPolilinea.Content = CreateCanvasWithContent("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/SelectPolyline.png", "DrawingPolyline");
            buttonOrtolinea.Content = CreateCanvasWithContent("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/SelectOrtoline.png", "DrawingOrtoline");
            buttonLapiz.Content = CreateCanvasWithContent("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/SelectPencil.png", "DrawingPencil");
            buttonRectangulo.Content = CreateCanvasWithContent("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/SelectRectangle.png","DrawingRectangle");
            buttonElipse.Content = CreateCanvasWithContent("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/SelectEllipse.png","DrawingEllipse");
            buttonImagen.Content = CreateCanvasWithContent("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/SelectImage.png", "DrawingImage");
            buttonTexto.Content = CreateCanvasWithContent("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/SelectText.png", "DrawingText");
        }

        /// <summary>
        /// UnCheckAlmostAllButtons
        /// Todos los botones menos el indicado dejan de estar pulsados
        /// </summary>
        public void UnCheckAlmostAllButtons(ToggleButton exceptoTB)
        {
            // Buttons are compared by reference. If exceptoTB is null, for example when a sender
            // is not a ToggleButton, all nine buttons are unchecked.
            if (exceptoTB != buttonCursor)      buttonCursor.IsChecked = false;
            if (exceptoTB != buttonLinea)       buttonLinea.IsChecked = false;
            if (exceptoTB != buttonPolilinea)   buttonPolilinea.IsChecked = false;
            if (exceptoTB != buttonOrtolinea)   buttonOrtolinea.IsChecked = false;
            if (exceptoTB != buttonLapiz)       buttonLapiz.IsChecked = false;
            if (exceptoTB != buttonRectangulo)  buttonRectangulo.IsChecked = false;
            if (exceptoTB != buttonElipse)      buttonElipse.IsChecked = false;
            if (exceptoTB != buttonTexto)       buttonTexto.IsChecked = false;
            if (exceptoTB != buttonImagen)      buttonImagen.IsChecked = false;
        }

        /// <summary>
        /// ResetToolButtons
        /// Reset a todos los botones menos Cursor, que sigue pulsado
        /// </summary>
        public void ResetToolButtons()
        {
            // Clears every tool button except the cursor. The setter then makes sure the cursor is
            // pressed and that the status bar shows it.
            UnCheckAlmostAllButtons(buttonCursor);
            SelectedTool = Tool.Tool_Cursor;
        }

        /// <summary>
        /// Builds a fixed 80 by 20 canvas that is clipped to its bounds. The icon sits at the
        /// canvas origin, and the label sits 15 pixels to its right and 3 pixels up, so text that
        /// is too long is cut off at the right edge.
        /// </summary>
        public Canvas CreateCanvasWithContent(string uriImage, string labelTag)
        {
            Canvas myCanvasContent = new Canvas();
            myCanvasContent.Background = Brushes.Transparent;
            myCanvasContent.Height = 20;
            myCanvasContent.Width = 80;
            myCanvasContent.VerticalAlignment = VerticalAlignment.Stretch;
            myCanvasContent.AllowDrop = true;
            myCanvasContent.ClipToBounds = true;

            Image myImage = new Image();
            myImage.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri(uriImage));
            myCanvasContent.Children.Add(myImage);
            // These attached properties are set on the canvas itself. They only take effect if
            // that canvas is placed inside another Canvas, and they do not move the image.
            Canvas.SetLeft(myCanvasContent, 0);
            Canvas.SetTop(myCanvasContent, 0);

            Label myLabel = new Label();
            // The label content comes from a binding built from labelTag, so its text follows the
            // translation lookup rather than being fixed here.
            Binding myBinding = UITextLookupConverter.CreateBinding(labelTag);
            myLabel.SetBinding(Label.ContentProperty, myBinding);
            myCanvasContent.Children.Add(myLabel);
            Canvas.SetLeft(myLabel, 15);
            Canvas.SetTop(myLabel, -3);

            return myCanvasContent;
        }
        
        /// <summary>
        /// When a tool button is released, the toolbox falls back to the cursor. Every other button
        /// is unchecked, and then the setter presses buttonCursor.
        /// </summary>
        private void button_Unchecked(object sender, RoutedEventArgs e)
        {
            UnCheckAlmostAllButtons(sender as ToggleButton);
            SelectedTool = Tool.Tool_Cursor;
        }
        /// <summary>
        /// Does nothing, so releasing the cursor button neither restores it nor selects another
        /// tool.
        /// </summary>
        private void buttonCursor_Unchecked(object sender, RoutedEventArgs e)
        {
        }
        private void buttonCursor_Checked(object sender, RoutedEventArgs e)
        {
            // If the cursor is checked while SelectedTool is already Tool_Cursor, the setter still
            // runs and repeats the trace and status update.
            UnCheckAlmostAllButtons(sender as ToggleButton);
            SelectedTool = Tool.Tool_Cursor;
        }

        private void buttonLinea_Checked(object sender, RoutedEventArgs e)
        {
            // The other buttons are released before the tool changes. The setter then sets
            // IsChecked to true on this already checked button, and WPF raises no second Checked
            // event for an unchanged value.
            UnCheckAlmostAllButtons(sender as ToggleButton);
            SelectedTool = Tool.Tool_Draw_Line;
        }

        private void buttonPolilinea_Checked(object sender, RoutedEventArgs e)
        {
            UnCheckAlmostAllButtons(sender as ToggleButton);
            SelectedTool = Tool.Tool_Draw_Polyline;
        }

        private void buttonOrtolinea_Checked(object sender, RoutedEventArgs e)
        {
            UnCheckAlmostAllButtons(sender as ToggleButton);
            SelectedTool = Tool.Tool_Draw_Ortoline;
        }

        private void buttonLapiz_Checked(object sender, RoutedEventArgs e)
        {
            UnCheckAlmostAllButtons(sender as ToggleButton);
            SelectedTool = Tool.Tool_Draw_Pencil;
        }

        private void buttonRectangulo_Checked(object sender, RoutedEventArgs e)
        {
            UnCheckAlmostAllButtons(sender as ToggleButton);
            SelectedTool = Tool.Tool_Draw_Rectangle;
        }

        private void buttonElipse_Checked(object sender, RoutedEventArgs e)
        {
            UnCheckAlmostAllButtons(sender as ToggleButton);
            SelectedTool = Tool.Tool_Draw_Ellipse;
        }

        private void buttonTexto_Checked(object sender, RoutedEventArgs e)
        {
            UnCheckAlmostAllButtons(sender as ToggleButton);
            // The button named Texto selects Tool_Draw_Text. Each handler pairs one button with
            // one Tool value, and SetButton_Checked must keep the reverse mapping in step.
            SelectedTool = Tool.Tool_Draw_Text;
        }
        private void buttonImagen_Checked(object sender, RoutedEventArgs e)
        {
            UnCheckAlmostAllButtons(sender as ToggleButton);
            SelectedTool = Tool.Tool_Draw_Image;
        }


        /// <summary>
        /// SetButton_Checked 
        /// Marcamos la herramienta activa
        /// </summary>
        private void SetButton_Checked(Tool newSelectedTool)
        {
            // Only presses a button and never releases the others. Tool values without a case
            // leave every button unchanged.
            switch (newSelectedTool)
            {
                case Tool.Tool_Cursor: buttonCursor.IsChecked = true; break;
                case Tool.Tool_Draw_Line: buttonLinea.IsChecked = true; break;
                case Tool.Tool_Draw_Polyline: buttonPolilinea.IsChecked = true; break;
                case Tool.Tool_Draw_Ortoline: buttonOrtolinea.IsChecked = true; break;
                case Tool.Tool_Draw_Pencil: buttonLapiz.IsChecked = true; break;
                case Tool.Tool_Draw_Rectangle: buttonRectangulo.IsChecked = true; break;
                case Tool.Tool_Draw_Ellipse: buttonElipse.IsChecked = true; break;
                case Tool.Tool_Draw_Text: buttonTexto.IsChecked = true; break;
                case Tool.Tool_Draw_Image: buttonImagen.IsChecked = true; break;
            }
        }
        #endregion
    }
}
