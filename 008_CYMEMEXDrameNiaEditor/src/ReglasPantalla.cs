/*
 * Draws screen rulers on a transparent canvas: ticks down the left edge and along the top every 10
 * px, with longer, labelled ticks every 50 px. Two short marker lines follow the pointer, one on
 * each ruler, while the rulers are shown. The ruler is the canvas returned by Get, not the
 * instance itself. Show redraws the ticks only when the size changes.
 */
#region Using directives

using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using Cymemex.Common.ResourceLibrary.SVG;

#endregion

namespace CYMEMEX.DrameNia.Editor
{
	public class ReglasPantalla : Canvas
	{
		/// <summary>
		/// Distance in pixels between ticks, and also the offset of the first tick.
		/// </summary>
		private double _PixelsMilestoneSep = 10;
		private Brush _ColorBackGround = Brushes.Transparent;
		private Brush _ColorTics = Brushes.YellowGreen;
		private Brush _ColorMarker = Brushes.White;
		private Line verticalMarker;
		private Line horizontalMarker;
		private Canvas _Regla;
		/// <summary>
		/// Set by Show and Hide; SetMarker does nothing while it is false.
		/// </summary>
		private bool IsVisibilityOn = false;

		public ReglasPantalla(Size sizPantalla)
		{
			// Initialize Components
			_Regla = new Canvas();
			_Regla.Background = _ColorBackGround;
			_Regla.Width = sizPantalla.Width;
			_Regla.Height = sizPantalla.Height;
			_Regla.Opacity = 0.7;
			_Regla.Focusable = false;
			_Regla.Name = "Ruler";
			// The ticks are drawn first because DrawRulerLines clears all children; the markers
			// are added after it.
			DrawRulerLines();

			verticalMarker = new Line();
			verticalMarker.SnapsToDevicePixels = true;
			verticalMarker.Name = "Ruler";
			verticalMarker.Stroke = _ColorMarker;
			verticalMarker.StrokeThickness = 1;
			verticalMarker.Y1 = verticalMarker.Y2 = 0.0;
			verticalMarker.X1 = 0.0;
			// A 15 px horizontal stroke on the left ruler, which SetMarker moves to the pointer's
			// Y.
			verticalMarker.X2 = 0+15;
			_Regla.Children.Add(verticalMarker);
			Canvas.SetTop(verticalMarker, 0.0);
			Canvas.SetLeft(verticalMarker, 0.0);

			horizontalMarker = new Line();
			horizontalMarker.SnapsToDevicePixels = true;
			horizontalMarker.Name = "Ruler";
			horizontalMarker.Stroke = _ColorMarker;
			horizontalMarker.StrokeThickness = 1;
			horizontalMarker.X1 = horizontalMarker.X2 = 0.0;
			horizontalMarker.Y1 = 0.0;
			// A 15 px vertical stroke on the top ruler, which SetMarker moves to the pointer's X.
			horizontalMarker.Y2 = 0 + 15;
			_Regla.Children.Add(horizontalMarker);
			Canvas.SetTop(horizontalMarker, 0.0);
			Canvas.SetLeft(horizontalMarker, 0.0);
		}

		private void DrawRulerLines()
		{
			// Clearing also removes the markers, which is why Show adds them back after redrawing.
			_Regla.Children.Clear();
			// Dibujar la regla vertical
			//
			for (double y = _PixelsMilestoneSep; y < _Regla.Height; y += _PixelsMilestoneSep)
			{
				Line nLinea = new Line();
				nLinea.SnapsToDevicePixels = true;
				nLinea.Name = "Ruler";
				nLinea.Stroke = _ColorTics;
				nLinea.StrokeThickness = 1;
				nLinea.X1 = 0.0;
				nLinea.Y1 = nLinea.Y2 = y;
				// Multiples of 50 get an 8 px tick and a number label 10 px from the edge, so y =
				// 50 is labelled "50" and y = 60 gets a plain 4 px tick. Adding 10 repeatedly
				// stays exact in double, so the modulo test hits each multiple.
				if ((y % 50) == 0)
				{
					// Linea mas larga
					//
					ExtendedTextBlock nTextBlock = new ExtendedTextBlock();
					nTextBlock.Name = "Ruler";
					nTextBlock.Foreground = _ColorTics;
					nTextBlock.Text = y.ToString();
					_Regla.Children.Add(nTextBlock);
					Canvas.SetTop(nTextBlock, y);
					Canvas.SetLeft(nTextBlock, 10);
					nLinea.X2 = 8;
				}
				else
					nLinea.X2 = 4;
				_Regla.Children.Add(nLinea);
			}

			// Dibujar la regla horizontal
			//
			for (double x = _PixelsMilestoneSep; x < _Regla.Width; x += _PixelsMilestoneSep)
			{
				Line nLinea = new Line();
				nLinea.SnapsToDevicePixels = true;
				nLinea.Name = "Ruler";
				nLinea.Stroke = _ColorTics;
				nLinea.StrokeThickness = 1;
				nLinea.X1 = nLinea.X2 = x;
				nLinea.Y1 = 0.0;
				// Same rule for the top ruler: x = 100 gets an 8 px tick and the label "100".
				if ((x % 50) == 0)
				{
					// Linea mas larga
					//
					ExtendedTextBlock nTextBlock = new ExtendedTextBlock();
					nTextBlock.Name = "Ruler";
					nTextBlock.Foreground = _ColorTics;
					nTextBlock.Text = x.ToString();
					_Regla.Children.Add(nTextBlock);
					Canvas.SetTop(nTextBlock, 10);
					Canvas.SetLeft(nTextBlock, x);
					nLinea.Y2 = 8;
				}
				else
					nLinea.Y2 = 4;
				_Regla.Children.Add(nLinea);
			}
		}

		public Canvas Get()
		{ return _Regla; }

		public void ToggleColors()
		{
			// Swaps the marker colour between white and black and applies it to both markers at
			// once.
			if (_ColorMarker == Brushes.White)
				_ColorMarker = Brushes.Black;
			else
				_ColorMarker = Brushes.White;
			verticalMarker.Stroke = _ColorMarker;
			horizontalMarker.Stroke = _ColorMarker;
		}

		public bool IsShown()
		{
			if (IsVisibilityOn)
				return true;
			else
				return false;
		}
		public void Show(double newWidth, double newHeight)
		{
			// Exact size comparison; the ticks are rebuilt only on a change, and the markers are
			// then added back because DrawRulerLines removed them.
			if ((newWidth != _Regla.Width) || (newHeight != _Regla.Height))
			{
				_Regla.Width = newWidth;
				_Regla.Height = newHeight;
				DrawRulerLines();
				_Regla.Children.Add(verticalMarker);
				_Regla.Children.Add(horizontalMarker);
			}
			_Regla.Visibility = Visibility.Visible;
			IsVisibilityOn = true;
		}
		public void Show(Size newSiz)
		{ Show(newSiz.Width, newSiz.Height); }
		public void Hide()
		{
			_Regla.Visibility = Visibility.Collapsed;
			IsVisibilityOn = false;
		}
		public void SetMarker(Point mousePosition)
		{
			if (IsVisibilityOn)
			{
				// The left-ruler marker moves to the pointer's Y and the top-ruler marker to the
				// pointer's X.
				Canvas.SetLeft(verticalMarker, 0);
				Canvas.SetTop(verticalMarker, mousePosition.Y);
				Canvas.SetLeft(horizontalMarker, mousePosition.X);
				Canvas.SetTop(horizontalMarker, 0);
			}
		}
	}
}
