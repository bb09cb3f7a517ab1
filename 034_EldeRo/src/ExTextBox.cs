/*
 * TextBox with the same custom border painting as ExMaskedTextBox, plus the character limit passed
 * to its constructor, kept as a number and as text. CustomDataDxf shows str_num_cars in its
 * tooltip and sets MaxLength separately to the same value.
 */
using System.Drawing;
using System.Windows.Forms;
using System;
using System.Runtime.InteropServices;
using Cymemex.Common.TracerScreen;


/*
* Custom controls that implementes borderColor for a TextBox Control whith Borderstyle Fixed3D or FixedSingle
*/
public class ExTextBox : System.Windows.Forms.TextBox
{
  #region Managed methods
  const int WM_NCPAINT = 0x85;
  const int WM_PAINT = 0x000F;

  const uint RDW_INVALIDATE = 0x0001;
  const uint RDW_IUPDATENOW = 0x0100;
  const uint RDW_FRAME = 0x0400;
  #endregion managed methods

  private Color borderColor = Color.Black;

  // num max de caracteres que puede contener el control
  public int num_cars;

  // representacion en cadena del numero de caracteres
  public string str_num_cars = "0";
  [DllImport("user32.dll", CharSet = CharSet.Auto)]
  static extern IntPtr GetWindowDC(IntPtr hWnd);

  [DllImport("user32.dll")]
  static extern Int32 ReleaseDC(IntPtr hWnd, IntPtr hDC);

  [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprc, IntPtr hrgn, uint flags);
  /// <summary>
  /// Constructor
  /// </summary>
  public ExTextBox(int num_cars)
  {
    this.num_cars = num_cars;
    // Computed once here; changing num_cars later does not update it.
    this.str_num_cars = this.num_cars.ToString();

  }


  public Color BorderColor
  {
    get
    {
      return this.borderColor;
    }
    set
    {
      this.borderColor = value;
      // Forces the frame to repaint at once so the new colour shows; reading Handle creates the
      // native window if needed.
      _ = RedrawWindow(this.Handle, IntPtr.Zero, IntPtr.Zero, RDW_FRAME | RDW_INVALIDATE | RDW_IUPDATENOW);
    }
  }


  protected override void WndProc(ref Message m)
  {
    base.WndProc(ref m);

    // Black is the initial value, so no custom drawing happens until BorderColor is set to another
    // colour; Transparent also keeps the standard border.
    if ((this.BorderColor == Color.Transparent) || (this.BorderColor == Color.Black))
    {
      return;
    }
    if (this.BorderStyle == BorderStyle.None)
    {
      return;
    }

    // The non-client border is drawn by hand only for Fixed3D; FixedSingle is drawn on WM_PAINT.
    if ((m.Msg == WM_NCPAINT) && (this.BorderStyle == BorderStyle.Fixed3D))
    {

      // GetWindowDC covers the whole window including the border, so every acquired DC must be
      // released with ReleaseDC.
      IntPtr m_IntPtr = GetWindowDC(this.Handle);
      using (Graphics graphics = Graphics.FromHdcInternal(m_IntPtr))
      {
        using (Pen borderPen = new Pen(this.BorderColor))
        {
          graphics.DrawRectangle(borderPen, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
        }
      }

      _ = ReleaseDC(Handle, m_IntPtr);

    }
    if (m.Msg == WM_PAINT)
    {
      IntPtr m_IntPtr = GetWindowDC(this.Handle);
      using (Graphics graphics = Graphics.FromHdcInternal(m_IntPtr))
      {
        using (Pen borderPen = new Pen(this.BorderColor))
        {
          if (this.BorderStyle == BorderStyle.FixedSingle)
          {
            graphics.DrawRectangle(borderPen, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
          }
          else
          {
            // For Fixed3D the rectangle is inset one pixel on every side, inside the 3D edge.
            graphics.DrawRectangle(borderPen, new Rectangle(1, 1, this.Width - 3, this.Height - 3));
          }
        }
      }
      _ = ReleaseDC(Handle, m_IntPtr);
    }
  }

};
