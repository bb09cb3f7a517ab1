using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Cymemex.Common.ResourceLibrary;
using System.Windows.Controls.Primitives;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// TextBlock with placeholder text, a zero rotation about its top-left corner, and a MaxChars
    /// value that travels with clones.
    /// </summary>
    public class ExtendedTextBlock : TextBlock
    { 
        public ExtendedTextBlock()
        {
            this.Text = "TEXT";
            this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.TextWrapping = System.Windows.TextWrapping.NoWrap;

            this.RenderTransformOrigin = new Point(0.0, 0.0);
            this.RenderTransform = new RotateTransform(0.0);
            this.Name = "TEXTBOX";
            {
                this.ToolTip = "Text";
            }
            this._MaxChars = 255; //valor máximo para TextBox relativo a un LineField
            bindingStat = false;
        }
                 
        private double _ActualHeight;

        /// <summary>
        /// This private member hides FrameworkElement.ActualHeight inside this class. Here it is a
        /// stored value copied by clones, not the rendered height.
        /// </summary>
        private double ActualHeight 
        {
            get
            {
                return _ActualHeight;
            }
            set
            {
                _ActualHeight = value;
            }
        }

        private int _MaxChars;

        public int MaxChars
        {
            get
            {
                return _MaxChars;
            }
            set
            {
                _MaxChars = value;
            }
        }

        private bool _dummy;

        /// <summary>
        /// Only stores a flag. Its one use shown here is being copied into clones.
        /// </summary>
        public bool bindingStat
        {
            get
            {
                return _dummy;
            }
            set
            {
                _dummy = value;
            }
        }

        /// <summary>
        /// copies the template and puts it into the template supplied to the function.
        /// </summary>
        /// <param name="newTextBlock"></param>
        public void CloneExtendedTextBlock2(ExtendedTextBlock newTextBlock)
        {
            // Copies formatting, name, tooltip and MaxChars onto the target. Text and
            // RenderTransform are not copied. A null target is ignored.
            if (newTextBlock == null) return;
            
            newTextBlock.Background = this.Background;
            newTextBlock.BaselineOffset = this.BaselineOffset;
            newTextBlock.FontFamily = this.FontFamily;
            newTextBlock.FontSize = this.FontSize;
            newTextBlock.FontStretch = this.FontStretch;
            newTextBlock.FontStyle = this.FontStyle;
            newTextBlock.FontWeight = this.FontWeight;
            newTextBlock.Margin = this.Margin;
            newTextBlock.Name = this.Name;
            // Drawing info is copied only when both Tags are ElemDibujo.
            if (newTextBlock.Tag is ElemDibujo && this.Tag is ElemDibujo ) GestionDibujos.CloneInfoFrom(newTextBlock.Tag as ElemDibujo, this.Tag as ElemDibujo);
            newTextBlock.TextAlignment = this.TextAlignment;
            newTextBlock.TextDecorations = TextDecorations;
            newTextBlock.TextEffects = this.TextEffects;
            newTextBlock.ToolTip = this.ToolTip;
            newTextBlock.MaxChars = this.MaxChars; 
            newTextBlock.bindingStat = this.bindingStat;
            newTextBlock._ActualHeight = this._ActualHeight;
        }
    }
 
    //----------------------------------------------------------------------------------------------

    public class ElementLabel : ExtendedTextBlock
    {
        public bool inUse;     //Estado que representa la utilización de la Label
        
        public Point posLabel;       //Valor absoluto de la posición en UC
        public ElemDibujo eDib;      //Elemento relacionado
        /// <summary>
        /// This is the relative position to the owner block, taking into account its movements and rotations.
        /// valor que se guarda o envia como XmlElement.Atribute al crear la etiqueta
        /// </summary>
        public Point relPosLabel;
        
        /// <summary>
        /// Label tied to one drawing element. It starts unused, with empty text and both positions
        /// at (-1,-1).
        /// </summary>
        public ElementLabel(ElemDibujo relatedEDib)
            : base()
        {
            Name = "LABEL";
            // Clears the "Text" tooltip set by the base constructor.
            ToolTip = null;
            Background = PrgDef.TextBackgroundColorBrush;
            Foreground = CYMEMEX_HMI_Converters.GetBrushFromString(PrgDef.TextColor);
            FontFamily = LabelText.FontFamily();
            FontSize = LabelText.FontSize();
            eDib = relatedEDib;
            inUse = false;
            Text = "";
            posLabel = new Point(-1, -1);
            relPosLabel = new Point(-1, -1);
        }

        /// <summary>
        /// Copies the essential label parameters of the passed label to the instantiated one
        /// </summary>
        /// <param name="eLabel"></param>
        public void CloneInfoFrom(ElementLabel eLabel)
        {
            // Unlike CloneExtendedTextBlock2, this copies Text, but not eDib, so the label stays
            // tied to its own element.
            Name = eLabel.Name;
            ToolTip = eLabel.ToolTip;
            Background = eLabel.Background;
            Foreground = eLabel.Foreground;
            FontFamily = eLabel.FontFamily;
            FontSize = eLabel.FontSize;
            inUse = eLabel.inUse;
            Text = eLabel.Text;
            posLabel = eLabel.posLabel;
            relPosLabel.X = eLabel.relPosLabel.X;
            relPosLabel.Y = eLabel.relPosLabel.Y;
        }

        /// <summary>
        /// set the coordinates relative to the origin of the block
        /// </summary>
        public void SetRelativePosition(double x, double y)
        {
            relPosLabel.X = x;
            relPosLabel.Y = y;
        }
        
        /// <summary>
        /// Gets the coordinates of the position relative to the owner block from the active position
        /// </summary>
        public Point GetRelativePosition ()
        {
            // Label position minus the element's Canvas Left and Top. A label at (150,80) on an
            // element at (100,50) gives (50,30). Gives (0,0) when no element is set, and NaN if
            // the element has no Canvas position. relPosLabel is not updated.
            Point r = new Point(0,0);
            if ( eDib != null && eDib.elem != null )
            {
                double x = Canvas.GetLeft(eDib.elem);
                r.X = posLabel.X - x;
                double y = Canvas.GetTop(eDib.elem);
                r.Y = posLabel.Y - y;
            }
            return r;
        }
    }
}
