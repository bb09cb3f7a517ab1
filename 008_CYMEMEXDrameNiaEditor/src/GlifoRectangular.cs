/*
 * GlifoRectangular is a drag handle placed at one of eight compass points (GlifoRect) around a
 * rectangular drawing element. PosicionaGlifo works out the handle's point from the element's
 * size, swapping and offsetting it for rotated ExtendedTextBlocks, and hands it to
 * CentraElementoVisualEnPunto. GestionaDesplazamiento turns each drag offset into changes of the
 * element's Width, Height and Canvas Left/Top, makes it square while Shift is held, then refits
 * the selector rectangle and repositions all the handles. InicMovingGlifo and FinMovingGlifo must
 * bracket a drag: the first saves position and size in static fields, the second records the old
 * and new values in the page's undo history. Because those fields are static, all instances share
 * them, so only one drag at a time is tracked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.TracerScreen;

namespace CYMEMEX.DrameNia.Editor
{
    class GlifoRectangular : Glifo
    {
        /// <summary>
        /// The element this handle resizes; the constructor sets both its alignments to Stretch.
        /// </summary>
        private FrameworkElement fe_rectangular;
        /// <summary>
        /// Static: written by InicMovingGlifo and read by FinMovingGlifo of whichever instance is
        /// dragged.
        /// </summary>
        private static System.Windows.Point point_viejo = new Point(0, 0);
        private static System.Windows.Size size_viejo = new Size(0, 0);
        private GlifoRect gr;

        /// <summary>
        /// The base receives the ElemDibujo taken from the element's Tag by an as-cast, a cursor
        /// chosen for gr, and gr.
        /// </summary>
        public GlifoRectangular(ref FrameworkElement fe_rectangular, GlifoRect gr)
            : base(fe_rectangular.Tag as ElemDibujo, GlifosMisc.CursorParaGlifoRect(gr), gr)
        {
            fe_rectangular.HorizontalAlignment = HorizontalAlignment.Stretch;
            fe_rectangular.VerticalAlignment = VerticalAlignment.Stretch;
            this.fe_rectangular = fe_rectangular;
            this.gr = gr;
        }

        public override Canvas ObtenCanvasParaGlifo()
        {
            // The handle canvas is rotated by the angle chosen for this compass point.
            return GlifosMisc.ObtenCanvasGlifoNormal(this, angulo_de_glifo(gr));
        }

        /// <summary>
        /// Edge midpoints (Norte, Este, Sur, Oeste) get 45 degrees; corners and any other value get
        /// 0.
        /// </summary>
        public static double angulo_de_glifo(GlifoRect gr)
        {
            switch (gr)
            {
                case GlifoRect.Norte:
                case GlifoRect.Este:
                case GlifoRect.Sur:
                case GlifoRect.Oeste:
                    return 45;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// DarkGray for the listed element types and White for all others.
        /// </summary>
        public static Color color_de_glifo(ElemDibujo e_d)
        {
            switch (e_d.tipo_elem)
            {
                case Tool.TextBlock:
                case Tool.Image:
                case Tool.Triangle:
                case Tool.Rhombus:
                case Tool.Rectangle:
                case Tool.Display:
                case Tool.Button:
                    return Colors.DarkGray;
                default:
                    return Colors.White;
            }
        }

        public override void PosicionaGlifo()
        {
            Point px;
            double width = fe_rectangular.ActualWidth;
            double height = fe_rectangular.ActualHeight;
            double offsetXCanvas = 0;
            double offsetYCanvas = 0;

            // Rectangle, Display and Button use the Width/Height that GestionaDesplazamiento sets
            // directly, since ActualWidth/ActualHeight only change after a layout pass.
            if (e_d.tipo_elem == Tool.Rectangle || e_d.tipo_elem == Tool.Display || e_d.tipo_elem == Tool.Button) //Excepcion
            {
                width = fe_rectangular.Width;
                height = fe_rectangular.Height;
            }
            else if (e_d.tipo_elem == Tool.TextBlock)
            {
                // Only an ExtendedTextBlock gets the adjustments below; a plain TextBlock keeps
                // the ActualWidth/ActualHeight read at the start with no offset.
                bool bExceptionTB = false;
                if (e_d.elem is ExtendedTextBlock) bExceptionTB = true;
                if (bExceptionTB == true)
                {
                    ExtendedTextBlock ETB = e_d.elem as ExtendedTextBlock;

                    if (ETB.RenderTransform != null)
                    {
                        if (ETB.RenderTransform is RotateTransform)
                        {
                            RotateTransform RT = ETB.RenderTransform as RotateTransform;
                            // The angle is truncated to int, so 90.5 matches 90 while 45 falls to
                            // the default branch, which keeps the actual size and a zero offset.
                            switch ((int)RT.Angle)
                            {
                                case 0:
                                case 360:
                                    {
                                        offsetXCanvas = 0;
                                        offsetYCanvas = 0;
                                        width = fe_rectangular.ActualWidth;
                                        height = fe_rectangular.ActualHeight;
                                    }
                                    break;
                                // Rotating 90 degrees about the origin swaps the sides and puts
                                // the box left of it: ActualWidth 100 and ActualHeight 20 give
                                // width 20, height 100 and offset (-20, 0), so the Este point (20,
                                // 50) lands at (0, 50).
                                case 90:
                                case -270:
                                    {
                                        offsetXCanvas = -fe_rectangular.ActualHeight;
                                        offsetYCanvas = 0;
                                        width = fe_rectangular.ActualHeight;
                                        height = fe_rectangular.ActualWidth;
                                    }
                                    break;
                                // At 180 degrees the box lies up and to the left of the origin, so
                                // both sizes stay and both offsets are negative.
                                case 180:
                                case -180:
                                    {
                                        offsetXCanvas = -fe_rectangular.ActualWidth;
                                        offsetYCanvas = -fe_rectangular.ActualHeight;
                                        width = fe_rectangular.ActualWidth;
                                        height = fe_rectangular.ActualHeight;
                                    }
                                    break;
                                // At 270 degrees the sides swap and the box lies above the origin:
                                // ActualWidth 100 gives offset (0, -100).
                                case 270:
                                case -90:
                                    {
                                        offsetXCanvas = 0;
                                        offsetYCanvas = -fe_rectangular.ActualWidth;
                                        width = fe_rectangular.ActualHeight;
                                        height = fe_rectangular.ActualWidth;
                                    }
                                    break;
                                default:
                                    {
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // Any other transform is treated as a scale, multiplying the actual
                            // size by escalaX and escalaY with no offset.
                            width = fe_rectangular.ActualWidth * e_d.escalaX;
                            height = fe_rectangular.ActualHeight * e_d.escalaY;
                        }
                    }
                    else
                    {
                        width = fe_rectangular.ActualWidth;
                        height = fe_rectangular.ActualHeight;
                    }
                }
            }
            else
            {
                width = fe_rectangular.ActualWidth;
                height = fe_rectangular.ActualHeight;
            }

            // The point is relative to the element's top-left; with width 100 and height 40, Sur
            // gives (50, 40) and NorEste gives (100, 0).
            switch (gr)
            {
                case GlifoRect.NorOeste:
                    px = new Point(0, 0);
                    break;
                case GlifoRect.Norte:
                    px = new Point(width / 2, 0);
                    break;
                case GlifoRect.NorEste:
                    px = new Point(width, 0);
                    break;
                case GlifoRect.Este:
                    px = new Point(width, height / 2);
                    break;
                case GlifoRect.SurEste:
                    px = new Point(width, height);
                    break;
                case GlifoRect.Sur:
                    px = new Point(width / 2, height);
                    break;
                case GlifoRect.SurOeste:
                    px = new Point(0, height);
                    break;
                case GlifoRect.Oeste:
                    px = new Point(0, height / 2);
                    break;
                default:
                    px = new Point(0, 0);
                    break;
            }

            px.Offset(offsetXCanvas, offsetYCanvas);

            CYMEMEX_Misc.CentraElementoVisualEnPunto(this.Local_canvas, e_d.elem, px);
        }

        public override System.Windows.Point GestionaDesplazamiento(System.Windows.Point offsetMove)
        {
            // Square and Circle elements, and elements that are not resizable, are not resized
            // here; they get a zero result and no change.
            if (e_d.tipo_elem == Tool.Square || e_d.tipo_elem == Tool.Circle) return new Point(0, 0);
            else if (!e_d.resizable) return new Point(0, 0);
            else
            {
                // Corner handles set only hor_resized, so with Shift held the height follows the
                // width.
                bool hor_resized = false, ver_resized = false;
                bool shift_pressed = false;
                // Shift is read again on every drag step, so pressing or releasing it mid-drag
                // takes effect at once.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift)) shift_pressed = true;
                switch (this.gr)
                {
                    case GlifoRect.NorOeste: {
                            // West and north edges shrink by the offset and move Left/Top by the
                            // same amount so the opposite edge stays put: Width 80 at Left 100
                            // dragged +20 becomes Width 60 at Left 120, right edge still at 180.
                            // If the size would go below zero, that axis's offset is set to 0 and
                            // nothing changes on it.
                            if ((this.fe_rectangular.Width - offsetMove.X) < 0) offsetMove.X = 0;
                            this.fe_rectangular.Width -= offsetMove.X;
                            Canvas.SetLeft(this.fe_rectangular, Canvas.GetLeft(this.fe_rectangular) + offsetMove.X);
                            if ((this.fe_rectangular.Height - offsetMove.Y) < 0) offsetMove.Y = 0;
                            this.fe_rectangular.Height -= offsetMove.Y;
                            Canvas.SetTop(this.fe_rectangular, Canvas.GetTop(this.fe_rectangular) + offsetMove.Y);
                            hor_resized = true;
                        } break;
                    case GlifoRect.Norte: {
                            if ((this.fe_rectangular.Height - offsetMove.Y) < 0) offsetMove.Y = 0;
                            this.fe_rectangular.Height -= offsetMove.Y;
                            Canvas.SetTop(this.fe_rectangular, Canvas.GetTop(this.fe_rectangular) + offsetMove.Y);
                            ver_resized = true;
                        } break;
                    case GlifoRect.NorEste: {
                            // East and south edges only grow or shrink by the offset, clamped at
                            // 0, without moving Left/Top.
                            this.fe_rectangular.Width = Math.Max(this.fe_rectangular.Width + offsetMove.X, 0);
                            if ((this.fe_rectangular.Height - offsetMove.Y) < 0) offsetMove.Y = 0;
                            this.fe_rectangular.Height -= offsetMove.Y;
                            Canvas.SetTop(this.fe_rectangular, Canvas.GetTop(this.fe_rectangular) + offsetMove.Y);
                            hor_resized = true;
                        } break;
                    case GlifoRect.Este: {
                            this.fe_rectangular.Width = Math.Max(this.fe_rectangular.Width + offsetMove.X, 0);
                            hor_resized = true;
                        } break;
                    case GlifoRect.SurEste: {
                            this.fe_rectangular.Width = Math.Max(this.fe_rectangular.Width + offsetMove.X, 0);
                            this.fe_rectangular.Height = Math.Max(this.fe_rectangular.Height + offsetMove.Y, 0);
                            hor_resized = true;
                        } break;
                    case GlifoRect.Sur: {
                            this.fe_rectangular.Height = Math.Max(this.fe_rectangular.Height + offsetMove.Y, 0);
                            ver_resized = true;
                        } break;
                    case GlifoRect.SurOeste: {
                            if ((this.fe_rectangular.Width - offsetMove.X) < 0) offsetMove.X = 0;
                            this.fe_rectangular.Width -= offsetMove.X;
                            Canvas.SetLeft(this.fe_rectangular, Canvas.GetLeft(this.fe_rectangular) + offsetMove.X);
                            this.fe_rectangular.Height = Math.Max(this.fe_rectangular.Height + offsetMove.Y, 0);
                            hor_resized = true;
                        } break;
                    case GlifoRect.Oeste: {
                            if ((this.fe_rectangular.Width - offsetMove.X) < 0) offsetMove.X = 0;
                            this.fe_rectangular.Width -= offsetMove.X;
                            Canvas.SetLeft(this.fe_rectangular, Canvas.GetLeft(this.fe_rectangular) + offsetMove.X);
                            hor_resized = true;
                        } break;
                    default:{
                        }break;
                }
                // With Shift held a horizontal or corner drag sets Height to Width, and a Norte or
                // Sur drag sets Width to Height; e.g. an Este drag to Width 120 makes Height 120.
                if (shift_pressed)
                {
                    if (hor_resized)
                        this.fe_rectangular.Height = this.fe_rectangular.Width;
                    if (ver_resized)
                        this.fe_rectangular.Width = this.fe_rectangular.Height;
                }
                if (e_d.tipo_elem == Tool.Image)
                {
                    Image ib = e_d.elem as Image;
                    // Only a Fill-stretched image is resized to the element's actual size; other
                    // stretch modes keep their own size.
                    if (ib.Stretch == Stretch.Fill)
                    {
                        ib.Width = fe_rectangular.ActualWidth;
                        ib.Height = fe_rectangular.ActualHeight;
                    }
                }
                Rectangle sel_rect = e_d.Selector;
                // The selector frames the element with a 2-pixel margin on each side: 4 added to
                // each size and Left/Top moved back by 2.
                sel_rect.Width = fe_rectangular.ActualWidth + 4;
                sel_rect.Height = fe_rectangular.ActualHeight + 4;

                Canvas.SetLeft(sel_rect, Canvas.GetLeft(fe_rectangular) - 2);
                Canvas.SetTop(sel_rect, Canvas.GetTop(fe_rectangular) - 2);

                // Every handle of the element is repositioned for the new size.
                GlifosMisc.PosicionaGlifos(e_d);

                // The result is always a zero offset; all changes have already been applied to the
                // element.
                return new Point(0, 0);

            }
        }

        public override bool InicMovingGlifo(Point offsetMove) {
            TracerScreen.WriteLine($"offsetMove={offsetMove}");
            TracerScreen.WriteLine($"InicMovingGlifo, e_d.tipo_elem={e_d.tipo_elem.ToString()}");
            // Position and size are read from e_d.elem; FinMovingGlifo compares them with the same
            // properties at the end of the drag.
            point_viejo = new Point(Canvas.GetLeft(e_d.elem), Canvas.GetTop(e_d.elem));
            size_viejo = new Size(e_d.elem.Width, e_d.elem.Height);
            // Always returns false.
            return false;
        }

        public override void FinMovingGlifo(DrawingPage drPage)
        {
            Point point_nuevo = new Point(Canvas.GetLeft(e_d.elem), Canvas.GetTop(e_d.elem));
            Size size_nuevo = new Size(e_d.elem.Width, e_d.elem.Height);
            // The undo entry pairs the position and size saved at drag start with the current
            // ones.
            drPage.undoObject.InsertInUnDoRedoForElemPosAndSizeChangeProperties(e_d, point_viejo, point_nuevo, size_viejo, size_nuevo, 1);
            // Only the saved point is reset; size_viejo keeps its value until the next
            // InicMovingGlifo.
            point_viejo = new Point(0, 0);
        }
    }  
}
