/*
 * Turns HMI text and image elements into netDxf entities and wraps image references into
 * standalone DXF documents. Text is placed with a measured box, can get a coloured background
 * Solid, and has its colour remapped for the drawing. Raster images go through a file cache in the
 * temp images folder. Each is saved as a "_factor_1.bmp", reduced to a 16-colour or 1 bpp
 * "_colores_16.bmp", and split into one black-and-white bitmap per colour at eight times the size.
 * Each colour bitmap is traced with Potrace into a "_factor_8.svg". The SVG is then loaded as an
 * AnyFigure and handed to the AnyFigure overload of ObtenEntidadesFigure. Because each stage
 * returns early when its output file already exists, deleting a cached file forces only that stage
 * and the ones after it to run again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media.Imaging;

using netDxf;
using netDxf.Entities;
using netDxf.Tables;

using Cymemex.Common.TracerScreen;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Models;
using CYMEMEX_Common = Cymemex.Common.ResourceLibrary;
using Image = System.Drawing.Image;

namespace LorreTec {
	public static partial class EldeRo_dxf {

		#region Controller para añadir un textElement a la list de DXF entities en un archivo dente diente
		/// <summary>
		/// Adds the text and, if needed, a background Solid to list_entidades, and returns a box
		/// measured at a smaller font. DXF Y grows upward, so every Y is negated when it is
		/// written. Example of the centring: x=y=0.5, ancho_rec=100, alto_rec=20, and a measured
		/// size of 50×20 give t_ancho2=29 and t_alto2=8.4. The final position is then X=0.5+35.5=36
		/// and Y=0.5+8.4+5.8=14.7.
		/// </summary>
		static Rect SacaDXF_textElement_nue(List<EntityObject> list_entidades, int nivel_svg, 
                                                textElement t_element, double ancho_rec = 0, double alto_rec = 0, bool EsSVGDeRele = false, bool es_boton = false) {
			TracerScreen.WriteLine("t_element");

			double x = 0;
			double y = 0;
			// A value that fails to parse falls back to 0, which also makes the element count as
			// local below.
			if(!CYMEMEX_HMI_Parse.GetDouble(t_element._x, ref x)) {
				x = 0;
			}
			if(!CYMEMEX_HMI_Parse.GetDouble(t_element._y, ref y)) {
				y = 0;
			}

			System.Windows.Point pos_ini = new System.Windows.Point(0, 0);
			pos_ini.X += x;
			pos_ini.Y += y;

			bool es_local = false;
			// Both coordinates below 1 (negative ones included) mark the text as positioned
			// relative to the given rectangle, so it is centred inside ancho_rec × alto_rec.
			if(x < 1 && y < 1) {
				es_local = true;
			}

			double textFontSize = 0;
			// Font size 10 is used when _FontSize does not parse.
			if(!CYMEMEX_HMI_Parse.GetDouble(t_element._FontSize, ref textFontSize)) {		
				textFontSize = 10;
			}

			TracerScreen.WriteLine(4, "pos_ini={0}, t_element.TextData={1}", pos_ini, t_element.TextData);

			string textFontFamily = null;
			if(es_local) {
				textFontFamily = t_element._FontFamily;
			} else {
				textFontFamily = "ROMANS";
			}

			// The GDI measurement is scaled by 0.58 and 0.42 to estimate the footprint of the DXF
			// text, whose height is 0.68 of the font size with a width factor of 0.8.
			var sz0 = TracerScreen.MeasureString(t_element.TextData, new Font(textFontFamily, (float)(textFontSize)));
			double t_ancho2 = sz0.Width * 0.58;
			double t_alto2 = sz0.Height * 0.42;

			if(es_local) {
				// Adding t_alto2 first moves the insertion point to the baseline, because the DXF
				// text grows upward from its insertion point.
				pos_ini.Y += t_alto2;
				pos_ini.Y += (alto_rec - t_alto2) / 2;
				pos_ini.X += (ancho_rec - t_ancho2) / 2;
			}
			//---------------------------------------------------------- Relleno
			var b = CYMEMEX_HMI_Converters.GetBrushFromString(t_element._Background);
			if(b != null) {
				System.Windows.Media.SolidColorBrush scb_b = b;
				TracerScreen.WriteLine("scb_b.Color.ToString()={0}", scb_b.Color.ToString());
				TracerScreen.WriteLine("Colors.Transparent.ToString()={0}", System.Windows.Media.Colors.Transparent.ToString());

				// Transparent, black and white backgrounds get no Solid; only other colours
				// produce a filled rectangle behind the text.
				if(scb_b.Color != System.Windows.Media.Colors.Transparent && scb_b.Color != System.Windows.Media.Colors.Black && scb_b.Color != System.Windows.Media.Colors.White) {
					Vector2 v2_l_s = new Vector2(pos_ini.X, -pos_ini.Y);
					Vector2 v2_l_i = new Vector2(pos_ini.X, -pos_ini.Y + t_alto2);
					Vector2 v2_r_i = new Vector2(pos_ini.X + t_ancho2, -pos_ini.Y + t_alto2);
					Vector2 v2_r_s = new Vector2(pos_ini.X + t_ancho2, -pos_ini.Y);
					// The corners are passed in zigzag order (top-left, bottom-left, top-right,
					// bottom-right), which is how a DXF SOLID expects its third and fourth points
					// to avoid a crossed shape.
					var sld_2_list_entidades = new Solid(v2_l_s, v2_l_i, v2_r_s, v2_r_i);
					sld_2_list_entidades.Color = new AciColor(scb_b.Color.R, scb_b.Color.G, scb_b.Color.B);
					list_entidades.Add(sld_2_list_entidades);
				}
			}
			//---------------------------------------------------------- Letra
			var f = CYMEMEX_HMI_Converters.GetBrushFromString(t_element._Fill);
			System.Windows.Media.SolidColorBrush scb_f = f;
			// A fill that does not convert to a brush leaves the letter colour black.
			System.Windows.Media.Color c_letra = scb_f != null ? scb_f.Color : System.Windows.Media.Colors.Black;

			var t = new Text(t_element.TextData, new Vector2(pos_ini.X, -pos_ini.Y), textFontSize*0.68, new TextStyle("ROMANS"));
			// Relay SVGs always get black text. Otherwise pure black becomes white and pure white
			// becomes black, presumably so the text stays visible against a background of the
			// opposite colour, and any other colour is kept.
			if(EsSVGDeRele) {
				t.Color = new AciColor(System.Drawing.Color.Black);
			} else {
				if(c_letra.R == 0 && c_letra.G == 0 && c_letra.B == 0) {
					t.Color = new AciColor(System.Drawing.Color.White);
				} else if(c_letra.R == 255 && c_letra.G == 255 && c_letra.B == 255) { 
					t.Color = new AciColor(System.Drawing.Color.Black);
				} else {
					t.Color = new AciColor(c_letra.R, c_letra.G, c_letra.B);
				}
			}
			t.WidthFactor = 0.8;
			// Button text is blue whatever colour was chosen above.
			if(es_boton) {
				t.Color = new AciColor(System.Drawing.Color.Blue);
			}
			list_entidades.Add(t);
			//----------------------------------------------------------- Sacar la snzxe2 del texto para devolver la última posición en el rectangulo buffer
			var sz2 = TracerScreen.MeasureString(t_element.TextData, new Font("ROMANS", (float)(textFontSize * 0.45)));
			// The returned box starts at the insertion point and extends upward by the height
			// measured at 0.45 of the font size, with its width widened by 1.23.
			return new Rect(pos_ini.X, pos_ini.Y - sz2.Height, sz2.Width * 1.23, sz2.Height);
		}
		#endregion
		#region Controlador para añadir un img_Element a la list de DXF entities  en un archivo dente diente
		/// <summary>
		/// Resolves the image href to a full path, appends the entities of that image to
		/// list_entidades, and returns the figure size filled in by ObtenEntidadesFigure. The l_r
		/// list is not read here.
		/// </summary>
		static System.Windows.Size SacaDXF_imgElement_2(List<EntityObject> list_entidades, int nivel_svg, 
                                                                imgElement i_element, List<RectHMIDO> l_r, bool EsSVGDeRele = false) {
			//Por si acaso
			nivel_svg++;

			var fullFilename = CYMEMEX_Path.ConvertRelativeImagePath2FullFilename(i_element._href);


			TracerScreen.WriteLine("i_element._href={0}, fullFilename={1}", i_element._href, fullFilename);
			// These href checks only write trace lines and have no effect on the result.
			if(i_element._href == "image:file:s2piabna.svg") {
				TracerScreen.WriteLine("i_element._href={0}", i_element._href);
			}
			if(i_element._href == "image:file:LOCWCOFF.BMP") {
				TracerScreen.WriteLine("i_element._href={0}", i_element._href);
			}
			if(i_element._href.IndexOf("unknowncbr2.svg", StringComparison.OrdinalIgnoreCase) >= 0) {
				TracerScreen.WriteLine("i_element._href={0}", i_element._href);
			}
			if(i_element._href.IndexOf("ARROWUWH.svg", StringComparison.OrdinalIgnoreCase) >= 0) {
				TracerScreen.WriteLine("i_element._href={0}", i_element._href);
			}
			if(i_element._href.IndexOf("trahblbl_.svg", StringComparison.OrdinalIgnoreCase) >= 0) {
				TracerScreen.WriteLine("i_element._href={0}", i_element._href);
			}
			if(i_element._href.IndexOf("rel79_at.svg", StringComparison.OrdinalIgnoreCase) >= 0) {
				TracerScreen.WriteLine("i_element._href={0}", i_element._href);
			}
			System.Windows.Size sz = new System.Windows.Size();
			var entidades = ObtenEntidadesFigure(nivel_svg, fullFilename, ref sz, EsSVGDeRele);

			list_entidades.AddRange(entidades);
			return sz;
		}
		#endregion

		#region Funciones básicas para las transformacions de imagen a SVG
		/// <summary>
		/// Re-saves a PNG from the temp images folder in BMP format under the same base name with a
		/// ".bmp_wf" extension. It returns only that file name, not the full path, or null when the
		/// source is missing. The folder path is joined by plain concatenation, so it must already
		/// end in a separator.
		/// </summary>
		static string FromPNG_to_BMP(string FullFileName_png) {
			//Cargo el png
			var fname = GlobalVariables.IToolTempImagesFolderPath + FullFileName_png;
			if(!File.Exists(fname)) {
				return null;
			}
			Bitmap bmp = (Bitmap)Image.FromFile(fname);

			//Y lo grabo como bmp_wf
			string file_name__sin_extension = Path.GetFileNameWithoutExtension(FullFileName_png);
			var file_name_destino_bmp_wf = file_name__sin_extension + ".bmp_wf";
			var fname_destino = GlobalVariables.IToolTempImagesFolderPath + file_name_destino_bmp_wf;
			bmp.Save(fname_destino, System.Drawing.Imaging.ImageFormat.Bmp);

			return file_name_destino_bmp_wf;
		}
		#region BMP a SVG
		/// Trasforman un bmp a svg
		static string FromBMP_to_SVG(string FullFileName_bmp, string file_name_sin_extension, bool monocromo = false) {
			string file_name_destino_bmp_wf_dir = Path.GetDirectoryName(FullFileName_bmp) + @"\" + file_name_sin_extension;			
			string file_name_svg = file_name_destino_bmp_wf_dir + "_factor_8.svg";

			if(File.Exists(file_name_svg)) {
				return file_name_svg;
			}

			string fname_destino_16_bmp = file_name_destino_bmp_wf_dir + "_colores_16.bmp";

			if(!File.Exists(fname_destino_16_bmp)) {
				//--------------------------- 16 color bitmap
				if(!File.Exists(FullFileName_bmp)) {
					return null;
				}
				var img2 = Image.FromFile(FullFileName_bmp);

				Bitmap bmp = new Bitmap(img2, new System.Drawing.Size(img2.Width, img2.Height));
				Bitmap bmp_16 = null;
				// Cloning to Format4bppIndexed limits the image to at most 16 palette colours. The
				// monochrome path uses Format1bppIndexed, which leaves two colours and therefore
				// at most two colour layers in the SVG.
				if(!monocromo) {
					bmp_16 = bmp.Clone(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),
																				System.Drawing.Imaging.PixelFormat.Format4bppIndexed);
				} else {
					bmp_16 = bmp.Clone(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),
																			 System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
				}


				bmp_16.Save(fname_destino_16_bmp);
			}

			//--------------------------- 16 color bitmap to 16 bitmaps a factor 8
			var d = Bitmap_16cTo_BWs_x8((Bitmap)Image.FromFile(fname_destino_16_bmp));

			/// Y los meto en un svg
			string sb_xml = null;
			// Each colour bitmap is eight times the source size, so the 1/8 factor brings both the
			// SVG size and the traced paths back to the source pixel size.
			var factor = 1.0/8.0;
			int width_size = (int)(d.First().Value.m_bmp.Width * factor);
			int height = (int)(d.First().Value.m_bmp.Height * factor);
			sb_xml = "<svg id=\"svg\" version=\"1.1\" width=\"" + width_size.ToString() + "\" height=\"" + height.ToString() + "\" xmlns=\"http://www.w3.org/2000/svg\">";

			/// Recorro el diccionario generado en el bitmap a 16 colores 
			foreach(var p in d) {
				// Each per-colour bitmap is also saved as "<name>_<colour key>.bmp" beside the
				// SVG.
				p.Value.m_bmp.Save(file_name_destino_bmp_wf_dir + "_" + p.Key + ".bmp");

				/// Trazo la equis en el bitmap
				CsPotrace.Potrace.Clear();
				CsPotrace.Potrace.Potrace_Trace(p.Value.m_bmp, null);

				/// Meto el bitmap  vectorial en el svg
				sb_xml += CsPotrace.Potrace.getSVG(factor, p.Key);
			}
			sb_xml += "</svg>";

			StreamWriter sw = new StreamWriter(file_name_svg);
			sw.WriteLine(sb_xml);
			sw.Flush();
			sw.Close();

			return file_name_svg;
		}


		/// <summary>
		/// A partir de un bitmap fromado a 16 colores consigo generar un bitmap por cada uno de los 16 colores
		/// Como el diccionario esta basado en el nombre de los colores que están mal sacados entonces algunos colores están ausentes en la lista
		/// </summary>
		public static Dictionary<string, Bitmp_y_mas> Bitmap_16cTo_BWs_x8(Bitmap bmp_16c) {
			Dictionary<string, Bitmp_y_mas> d = new Dictionary<string, Bitmp_y_mas>();

			int length = bmp_16c.Width;
			int width = bmp_16c.Height;

			// All masks share the same size and pixel format, so the stride read from the first
			// one is valid for every mask.
			int the_stride = -1;

			for(int i = 0; i < length; i++) {
				for(int j = 0; j < width; j++) {
					var p = bmp_16c.GetPixel(i, j);

					string cName = GetColorName(p);
					if(cName == string.Empty) {
						cName = "#" + p.Name;
					}
					if(!d.ContainsKey(cName)) {
						Bitmp_y_mas bly = new Bitmp_y_mas();
						// The new mask starts all white, because every byte is set to 255 and 255
						// sets all eight 1 bpp pixels to palette index 1.
						bly.m_bmp = new Bitmap(8 * length, 8 * width, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
						Rectangle rect = new Rectangle(0, 0, 8 * length, 8 * width);
						bly.data = bly.m_bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);

						bly.mem_data_bmp = new byte[bly.data.Stride * 8 * width];
						for(int bm_i = 0; bm_i < bly.mem_data_bmp.Length; bm_i++) {
							bly.mem_data_bmp[bm_i] = 255;
						}

						d.Add(cName, bly);
						
						if(the_stride==-1) {
							the_stride = bly.data.Stride;
						}
						

					}

					// In 1 bpp one byte holds eight horizontal pixels, so byte column i covers
					// output pixels 8i to 8i+7. Writing 0 into eight consecutive rows starting at
					// row 8j fills the whole block. Example: a source width of 10 gives an
					// 80-pixel row of 10 bytes, padded to a stride of 12. Pixel (3,2) then writes
					// bytes 195, 207, and so on up to 279.
					int mem_pos = the_stride * 8 * j + i;
					for(int i_for = 0; i_for < 8; i_for++) {
						d[cName].mem_data_bmp[mem_pos] = 0; 
						mem_pos += the_stride;
					}
				}
			}
			//como se yo mismo los array de bd.data
			foreach(var r in d) {
				Marshal.Copy(r.Value.mem_data_bmp, 0, r.Value.data.Scan0, r.Value.mem_data_bmp.Length);
				r.Value.m_bmp.UnlockBits(r.Value.data);
			}

			return d;
		}
		#endregion		
		/// <summary>
		/// Ajusta el contraste de la imágen según el umbral indicado.
		/// </summary>
		public static Bitmap Contrast(this Bitmap sourceBitmap, int threshold) {
			BitmapData sourceData = sourceBitmap.LockBits(new System.Drawing.Rectangle(0, 0,
														sourceBitmap.Width, sourceBitmap.Height),
														ImageLockMode.ReadOnly,
														PixelFormat.Format32bppArgb);

			byte[] pixelBuffer = new byte[sourceData.Stride * sourceData.Height];

			Marshal.Copy(sourceData.Scan0, pixelBuffer, 0, pixelBuffer.Length);

			sourceBitmap.UnlockBits(sourceData);

			double contrastLevel = Math.Pow((100.0 + threshold) / 100.0, 2);

			double blue = 0;
			double green = 0;
			double red = 0;

			for(int k = 0; k + 4 < pixelBuffer.Length; k += 4) {
				blue = ((((pixelBuffer[k] / 255.0) - 0.5) *
																	contrastLevel) + 0.5) * 255.0;

				green = ((((pixelBuffer[k + 1] / 255.0) - 0.5) *
																		contrastLevel) + 0.5) * 255.0;

				red = ((((pixelBuffer[k + 2] / 255.0) - 0.5) *
																	contrastLevel) + 0.5) * 255.0;

				// Results are clamped to 0–255 before the byte cast, so strong contrast saturates
				// instead of wrapping around.
				if(blue > 255) { blue = 255; } else if(blue < 0) { blue = 0; }
				if(green > 255) { green = 255; } else if(green < 0) { green = 0; }
				if(red > 255) { red = 255; } else if(red < 0) { red = 0; }

				pixelBuffer[k] = (byte)blue;
				pixelBuffer[k + 1] = (byte)green;
				pixelBuffer[k + 2] = (byte)red;
			}


			Bitmap resultBitmap = new Bitmap(sourceBitmap.Width, sourceBitmap.Height);

			BitmapData resultData = resultBitmap.LockBits(new Rectangle(0, 0,
													  resultBitmap.Width, resultBitmap.Height),
													  ImageLockMode.WriteOnly,
													  PixelFormat.Format32bppArgb);

			Marshal.Copy(pixelBuffer, 0, resultData.Scan0, pixelBuffer.Length);
			resultBitmap.UnlockBits(resultData);

			return resultBitmap;
		}
		/// <summary>
		/// Produces an eight-times-larger 1 bpp bitmap using the same 8×8 byte-block layout as
		/// Bitmap_16cTo_BWs_x8. Pixels whose R, G and B are all above 208 become white, and all
		/// others become black.
		/// </summary>
		public static Bitmap BitmapTo1Bpp_fac_8(Bitmap img) {
			int length = img.Width;
			int width = img.Height;

			var bmp = new Bitmap(8 * length, 8 * width, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
			Rectangle rect = new Rectangle(0, 0, 8 * length, 8 * width);
			var bm_data = bmp.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);

			byte[] ArrayBytes = new byte[bm_data.Stride * 8 * width];

			byte Pixel_B;
			int the_stride = bm_data.Stride;


			for(int i = 0; i < length; i++) {
				for(int j = 0; j < width; j++) {
					var y = j;

					var mpixel = img.GetPixel(i, y);
					if(mpixel.R > 208 && mpixel.G > 208 && mpixel.B > 208) {
						Pixel_B = 255;
					} else {
						Pixel_B = 0;
					}

					//Escribo el pixel
					var offset = the_stride * 8 * y + i;
					//Escribo 8 veces porque tengo 
					for(int i_for = 0; i_for < 8; i_for++) {
						ArrayBytes[offset] = Pixel_B;
						offset += the_stride;
					}
				}
			}
			System.Runtime.InteropServices.Marshal.Copy(ArrayBytes, 0, bm_data.Scan0, ArrayBytes.Length);
			bmp.UnlockBits(bm_data);

			return bmp;
		}
		/// <summary>
		/// Converts a WPF BitmapSource into a GDI+ Bitmap by choosing a GDI pixel format from the
		/// bits per pixel, copying the palette, and copying the raw pixel rows into the locked
		/// bits.
		/// </summary>
		private static Bitmap GetBitmap(System.Windows.Media.Imaging.BitmapSource source) {
			System.Drawing.Imaging.PixelFormat pf = System.Drawing.Imaging.PixelFormat.Undefined;

			if(source.Format.BitsPerPixel == 1) { 
				pf = System.Drawing.Imaging.PixelFormat.Format1bppIndexed;
			} else if(source.Format.BitsPerPixel == 4) {
				pf = System.Drawing.Imaging.PixelFormat.Format4bppIndexed;
			} else if(source.Format.BitsPerPixel == 8) {
				pf = System.Drawing.Imaging.PixelFormat.Format8bppIndexed;
			} else if(source.Format.BitsPerPixel == 16) {
				pf = System.Drawing.Imaging.PixelFormat.Format16bppRgb565;
			} else if(source.Format.BitsPerPixel == 24) {
				pf = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
			} else if(source.Format.BitsPerPixel == 32) {
				pf = System.Drawing.Imaging.PixelFormat.Format32bppRgb;
			} else if(source.Format.BitsPerPixel == 64) {
				pf = System.Drawing.Imaging.PixelFormat.Format64bppArgb;
			}

			Bitmap bmp = new Bitmap(source.PixelWidth, source.PixelHeight, pf);
			if(source.Palette != null) {
				ColorPalette pal = bmp.Palette;
				// Only as many palette entries are copied as both palettes hold, so neither array
				// is indexed past its end.
				for(int i = 0; i < pal.Entries.Length && i < source.Palette.Colors.Count; i++) {
					var pc = source.Palette.Colors[i];
					pal.Entries[i] = System.Drawing.Color.FromArgb(pc.A, pc.R, pc.G, pc.B);
				}
				bmp.Palette = pal;
			}

			// Lock the bits.
			System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(
				new Rectangle(System.Drawing.Point.Empty, bmp.Size),
				System.Drawing.Imaging.ImageLockMode.WriteOnly, pf);

			// Int32Rect.Empty copies the whole source, and the buffer size and stride come from
			// the GDI lock so that the rows land with GDI's padding.
			source.CopyPixels(System.Windows.Int32Rect.Empty, bmpData.Scan0, bmpData.Height * bmpData.Stride, bmpData.Stride);

			bmp.UnlockBits(bmpData);
			return bmp;
		}
		#endregion
		#region Procesamiento del href para sacar el DXF para un nivel nue
		/// <summary>
		/// Builds a DxfDocument from an attribute's image. sacar_linea is set to false only for an
		/// empty tImage href or an enum value of "0". Other failures return null and leave it true.
		/// </summary>
		static DxfDocument Procesa_href(Attrib m_attrib, string current_dxf_file_dir, ref bool sacar_linea, ref System.Windows.Size sz, bool EsSVGDeRele) {
			sacar_linea = true;
			if(m_attrib.Stereotype == "tImage") {
				var href = m_attrib.Value.ToString();

				if(string.IsNullOrEmpty(href)) {
					sacar_linea = false;
					return null;
				}

				//Obtengo el img
				CYMEMEX_HMI_ImgMngr.imgType imgType = default(CYMEMEX_HMI_ImgMngr.imgType);
				CYMEMEX_HMI_ImgMngr.imgOrigen imgOrigen = default(CYMEMEX_HMI_ImgMngr.imgOrigen);
				string enumImageValAssocName = null;

				// An href that GetInfoFromRef does not recognise ends with null.
				var found = CYMEMEX_HMI_ImgMngr.GetInfoFromRef(href, out imgType, out imgOrigen, out enumImageValAssocName);
				if(!found) {
					return null;
				}

				List<EntityObject> entidades = new List<EntityObject>();
				switch(imgType) {
					case CYMEMEX_HMI_ImgMngr.imgType.enImagefile:
						var m2 = CYMEMEX_Path.ConvertRelativeImagePath2FullFilename(href);
						if(href == "image:file:LOCWCOFF.BMP") {
							TracerScreen.WriteLine("href={0}", href);
						}
						entidades = ObtenEntidadesFigure(0, m2, ref sz, EsSVGDeRele);
						if(entidades.Count == 0) {
							return null;
						}

						break;

					// Only images from the program's own default catalog are handled here. Any
					// other origin leaves entidades empty and still returns an empty document.
					case CYMEMEX_HMI_ImgMngr.imgType.enImageAtCatalog:

						if(imgOrigen == CYMEMEX_HMI_ImgMngr.imgOrigen.desdeCatalogoPropio) {
							//Cargo el catalogo
							CYMEMEX_Common.SVG.Catalog cat_ICFG = new CYMEMEX_Common.SVG.Catalog();
							var fname = Constants.DefaultCatalogFullName;
							if(!CYMEMEX_Common.SVG.Catalog_Mngr.ReadCatalog(cat_ICFG, fname)) {
								return null;
							}

							CYMEMEX_Common.SVG.AnyFigure vfig_1 = CYMEMEX_Common.SVG.Catalog_Mngr.SearchElementAtCatalog(cat_ICFG, enumImageValAssocName);
							if(vfig_1 == null) {
								return null;
							}


							entidades = ObtenEntidadesFigure(0, vfig_1, ref sz, EsSVGDeRele);
						}
						break;

				}

				DxfDocument doc2 = new DxfDocument();
				foreach(var e in entidades) {
					doc2.AddEntity(e);
				}

				return doc2;
			} else {
				//Si el definicion no es un tImage es el valor de la enumeración de imágenes de la unidad
				//Por ése motivo saco la definición gráfica de la unidad y devuelvo la definición gráfica en DXF
				var formattedText = m_attrib.Value as String;
				if(formattedText == "0") {
					sacar_linea = false;
					return null;
				}

				// First throws when no enum entry has an Ord equal to the attribute value. The
				// figure name is whatever follows the last ':' in the entry's value.
				var fnam = m_attrib.GetEnumImageVals.First(ev => ev.Ord == formattedText).Value;
				var enumVal = fnam.Split(new string[] { ":" }, StringSplitOptions.None);
				string name = enumVal[enumVal.Length - 1];
				var accessories = cur_svg.getHMI().Accessories;
				CYMEMEX_Common.SVG.Catalog sg = new CYMEMEX_Common.SVG.Catalog();
				// Every accessory of the current HMI is converted to an AnyFigure and added to a
				// temporary catalog so the name can be looked up in it.
				for(int i = 0; i < accessories.elemComp.Count; i++) {
					var gr = accessories.elemComp[i] as GraphDef;
					CYMEMEX_Common.SVG.AnyFigure af = CYMEMEX_Common.SVG.CYMEMEX_Converters.GetAnyFigureFromElementDef(gr);
					sg.AddElement2Catalog(gr._Class, gr._Id, af);
				}
				var svg_fig = CYMEMEX_Common.SVG.Catalog_Mngr.SearchElementAtCatalog(sg, name);

				var entidades = ObtenEntidadesFigure(0, svg_fig, ref sz);
				if(entidades.Count == 0) {
					return null;
				}
				DxfDocument doc2 = new DxfDocument();
				foreach(var e in entidades) {
					doc2.AddEntity(e);
				}

				return doc2;

			}
		}
		#endregion
		#region Cargo un dibujo en la list<EntityObject>
		/// <summary>
		/// Returns the DXF entities for an image file. SVG files are loaded directly. Any other
		/// format is first cached as "&lt;name&gt;_factor_1.bmp" in the temp images folder and then
		/// vectorised through FromBMP_to_SVG. EsSVGDeRele selects the monochrome path there.
		/// </summary>
		static List<EntityObject> ObtenEntidadesFigure(int nivel_svg, string uri_fullFileName, ref System.Windows.Size sz, bool EsSVGDeRele = false) {
			string archivo_svg_analizar = null;
			if(!CYMEMEX_HMI_ImgMngr.IsSVGFile(uri_fullFileName)) {
				//La conversión se hace con priorida al archivo bmp					
				Uri myUri = new Uri(uri_fullFileName);
				var file_name__sin_extension = Path.GetFileNameWithoutExtension(uri_fullFileName);

				string file_name_destino_bmp_wf = file_name__sin_extension + "_factor_1.bmp";
				var fname_destino_bmp_wf = GlobalVariables.IToolTempImagesFolderPath + "\\" + file_name_destino_bmp_wf;
				if(!File.Exists(fname_destino_bmp_wf)) {
					try {
						BitmapImage bmp0 = new BitmapImage();
						bmp0.BeginInit();
						bmp0.UriSource = myUri;
						// OnLoad reads the whole image during EndInit, so the source file is not
						// kept open after loading.
						bmp0.CacheOption = BitmapCacheOption.OnLoad;
						bmp0.EndInit();
						var bmp = GetBitmap(bmp0);

						if(EsSVGDeRele) {
							bmp.Save(fname_destino_bmp_wf);
						} else {
							bmp.Save(fname_destino_bmp_wf);
						}
					} catch(Exception) {
						return new List<EntityObject>();
					}
				}
				archivo_svg_analizar = FromBMP_to_SVG(fname_destino_bmp_wf, file_name__sin_extension, EsSVGDeRele);
			} else {
				archivo_svg_analizar = uri_fullFileName;
			}

			// The SVG loader takes the file name and its directory separately, with a trailing
			// backslash on the directory.
			CYMEMEX_Common.SVG.AnyFigure vfig = CYMEMEX_Common.SVG.SVG_Mngr.LoadSVGFile2AnyFig(Path.GetFileName(archivo_svg_analizar),
																Path.GetDirectoryName(archivo_svg_analizar) + @"\");
			var entidades = ObtenEntidadesFigure(nivel_svg, vfig, ref sz, EsSVGDeRele);
			return entidades;
		}
		#endregion
	}
}
