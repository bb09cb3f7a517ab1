/*
 * MaskedTextBox that can paint its border in a custom colour with native drawing. Setting
 * BorderColor forces an immediate frame redraw. WndProc, after the default handling, draws a
 * one-pixel rectangle on the whole-window device context: on WM_NCPAINT for Fixed3D borders and on
 * WM_PAINT for both border styles. Black, the initial colour, and Transparent leave the standard
 * border untouched.
 */
using System.Drawing;
using System.Windows.Forms;
using System;
using System.Runtime.InteropServices;
using Cymemex.Common.TracerScreen;


/*
* Custom controls that implementes borderColor for a TextBox Control whith Borderstyle Fixed3D or FixedSingle
*/
public class ExMaskedTextBox : System.Windows.Forms.MaskedTextBox
{
  #region Managed methods
  const int WM_NCPAINT = 0x85;
  const int WM_PAINT = 0x000F;

  const uint RDW_INVALIDATE = 0x0001;
  const uint RDW_IUPDATENOW = 0x0100;
  const uint RDW_FRAME = 0x0400;
  #endregion managed methods

  private Color borderColor = Color.Black;
  [DllImport("user32.dll", CharSet = CharSet.Auto)]
  static extern IntPtr GetWindowDC(IntPtr hWnd);

  [DllImport("user32.dll")]
  static extern Int32 ReleaseDC(IntPtr hWnd, IntPtr hDC);

  [DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
  static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprc, IntPtr hrgn, uint flags);
  public ExMaskedTextBox(string cad) : base(cad)
  {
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
      // Reading Handle creates the native window if needed; RDW_FRAME includes the non-client
      // border in the invalidation and RDW_IUPDATENOW repaints before returning.
      _ = RedrawWindow(this.Handle, IntPtr.Zero, IntPtr.Zero, RDW_FRAME | RDW_INVALIDATE | RDW_IUPDATENOW);
    }
  }


  protected override void WndProc(ref Message m)
  {
    base.WndProc(ref m);

    if ((this.BorderColor == Color.Transparent) || (this.BorderColor == Color.Black))
    {
      return;
    }
    if (this.BorderStyle == BorderStyle.None)
    {
      return;
    }

    if ((m.Msg == WM_NCPAINT) && (this.BorderStyle == BorderStyle.Fixed3D))
    {

      // GetWindowDC covers the non-client area, so (0, 0) is the outer corner of the border; the
      // DC is given back with ReleaseDC after drawing.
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
