/*
 * Generates one DXF sheet for a signal-panel SVG page. It fills a template's title-block tags,
 * draws LED panels grouped as status, protections and alarms beside an info box and an LED list,
 * and scales the group into the template's drawing area. SVGPanelDxf drives the work: it records a
 * row in the shared index, sets the class-level current_dxf_file_dir and cur_svg, then stacks
 * CajaDxfGenerica boxes (each its own DxfDocument with width and height) using InsertaDxfEnDxf.
 * The three panel builders share a 24-row, three-column grid, and ObtenPanel places each LED
 * through SacaLedEnPanel.
 */
namespace LorreTec
{
	using System;
	using System.Linq;
	using System.Net;
	using System.IO;
	using System.Collections.Generic;
	using System.Text;
	using System.Xml.XPath;
	using System.Windows;
	using System.Drawing;
	using Point = System.Windows.Point;

	using netDxf;
	using netDxf.Entities;

	using Cymemex.Common.TracerScreen;
	using Cymemex.Common.ResourceLibrary.Translation;
	using Cymemex.Common.Infrastructure;
	using Cymemex.Common.ICFDataManager.Models;
	using EldeRo;

	public static partial class EldeRo_dxf
	{
		/// <summary>
		/// Builds and saves one sheet, appends its row to index and a message to
		/// ficheros_generados, and returns 1. ind_hoja is the sheet number, and last marks the
		/// final sheet of the series.
		/// </summary>
		static int SVGPanelDxf(List<List<string>> index, IED ied, string Template_path_abs, string dir_current_listados_time_IEDName_path_listado_destino,
		                       SVG svg, int count_svgs, List<string> ficheros_generados, Dictionary<string, string> etiqueta_texto, string prefijo, int ind_hoja,
		                       global::EldeRo.EldeRo.UpdateDelegate update_dxf, TextoBusy text_busy_dxf, bool last)
		{
			List<string> linea_index = new List<string>();
			StringBuilder sb_SN = new StringBuilder();

			// The row starts with the serial "SN_" plus the current row count padded to two digits
			// (an index holding 3 rows gives "SN_03"), then a fixed revision and a timestamp that
			// is later overwritten with the listing folder name.
			sb_SN.AppendFormat("SN_{0}", index.Count.ToString().PadLeft(2, '0'));

			linea_index.Add(sb_SN.ToString());
			linea_index.Add("REV_00");
			linea_index.Add(DateTime.Now.ToString("yyyy_MM_dd HH_mm_ss"));

			TracerScreen.WriteLine("svg_pag.Name= {0}", svg.Name);

			Dictionary<string, string> etiqueta_texto_es_dynamico = new Dictionary<string, string>();
			#region rellenaEtiquetasDinamicas
			StringBuilder a26val = new StringBuilder();
			// a26 is prefijo, then the sheet number as three digits, then a trailing zero. With
			// prefijo "PX" and ind_hoja 7 it is "PX0070", which also names the file "PX0070.dxf".
			a26val.AppendFormat("{0}{1:d3}0", prefijo, ind_hoja);
			string current_dxf_file_name = a26val + ".dxf";
			etiqueta_texto_es_dynamico.Add("a26", a26val.ToString());
			
			etiqueta_texto_es_dynamico.Add("a19", svg.Name);
			etiqueta_texto_es_dynamico.Add("a20", svg.Desc);
			StringBuilder a22val = new StringBuilder();
			// a22 shows this sheet's number and a23 the next one, both two digits, so sheet 7
			// gives "07" and "08". On the last sheet a23 is "-" instead.
			a22val.AppendFormat("{0:d2}", ind_hoja); //Nhoja
			etiqueta_texto_es_dynamico.Add("a22", a22val.ToString());
			
			StringBuilder a23val = new StringBuilder();
			a23val.AppendFormat("{0:d2}", ind_hoja + 1); //NshFinal
			if (last)
				etiqueta_texto_es_dynamico.Add("a23", "-");
			else
				etiqueta_texto_es_dynamico.Add("a23", a23val.ToString());

			#endregion
			// These class-level fields are set before drawing, so helpers that read them see this
			// sheet's directory and page.
			current_dxf_file_dir = dir_current_listados_time_IEDName_path_listado_destino;
			cur_svg = svg;
			
			linea_index.Add(svg.Name);//el nombre lrnd
			
			// The path loses the path_dir_XLS_Listings prefix, its first segment becomes the row's
			// third column and the rest its last column. With prefix "C:\L\" and directory
			// "C:\L\run\IED" this yields "run" and "\IED\PX0070.dxf". A prefix without a trailing
			// backslash leaves an empty first segment.
			string f_rel = current_dxf_file_dir + "\\" + current_dxf_file_name;
			f_rel = f_rel.Remove(0, global::EldeRo.EldeRo.path_dir_XLS_Listings.Length);
			string n_path_listados = f_rel.Split(("\\").ToCharArray()).First();
			f_rel = f_rel.Remove(0, n_path_listados.Length);
			linea_index[2] = n_path_listados;
			linea_index.Add(f_rel);
			
			index.Add(linea_index);

			text_busy_dxf.PonLinea(3, "\t " + current_dxf_file_dir + "\\" + current_dxf_file_name); update_dxf(text_busy_dxf.ToString());
			System.IO.Directory.CreateDirectory(current_dxf_file_dir);
			TracerScreen.WriteLine("current_dxf_file_dir={0}", current_dxf_file_dir);
			TracerScreen.WriteLine("current_dxf_file_name={0}", current_dxf_file_name);
			TracerScreen.WriteLine("--------------------------svg_pag.svgListElements.Count={0}", svg.svgListElements.Count);
			TracerScreen.WriteLine("--------------------------svg_pag.HMIDataObjectList.Count={0}", svg.HMIDataObjectList.Count);

			netDxf.DxfDocument dxf = netDxf.DxfDocument.Load(Template_path_abs);
			// Union drops identical tag/value pairs. A tag present in both dictionaries with
			// different values survives twice, and ToDictionary then throws on the duplicate key,
			// so dynamic tags must not clash with etiqueta_texto.
			ReemplazaTextosDXF(dxf, etiqueta_texto.Union(etiqueta_texto_es_dynamico).ToDictionary(k => k.Key, v => v.Value), 0);
			#region dibuja cajoneras
			// The template's red diagonal marks the drawing area. Its bounding box gives the
			// corners whichever way the line was drawn, and the line is removed so it does not
			// appear in the output.
			Line diag_line = LocalizaDiagonalRoja(dxf);
			double x0 = Math.Min(diag_line.StartPoint.X, diag_line.EndPoint.X);
			double x1 = Math.Max(diag_line.StartPoint.X, diag_line.EndPoint.X);
			double y0 = Math.Min(diag_line.StartPoint.Y, diag_line.EndPoint.Y);
			double y1 = Math.Max(diag_line.StartPoint.Y, diag_line.EndPoint.Y);
			dxf.RemoveEntity(diag_line);

			// margin is half a percent of the area height, e.g. 1 unit for a 200-unit-tall area.
			double margin = (y1 - y0) / 200;

			#region cajonera mayor
			string t_style_name = "ROMANS";
			float f_size = 1.5f;

			netDxf.Tables.TextStyle t_style = new netDxf.Tables.TextStyle(t_style_name);
			Font m_font = new Font(t_style_name, f_size);
			float def_size = 1.5f * 2;

			// The grey frame is inset by margin on every side and anchored at its top-left (xa,
			// ya), the point where the panel group is later inserted.
			double wa = (x1 - margin - (x0 + margin));
			double ha = (y1 - margin - (y0 + margin));
			double xa = x0 + margin;
			double ya = y1 - margin;
			PonRectangle(dxf, xa, ya, wa, ha, Color.Gainsboro);
			#endregion

			//lo inicializo aqui para luego en este ambito tambien por el tema de la forma extrana del rectangulo, por la ‰
			double o_width_margin = TracerScreen.MeasureString("0", m_font).Width / 2;

			#region detalle de cada señalPaneles
			// wc lies just right of the frame's horizontal middle. ancho_forum = wc - xa - margin
			// works out to wa/2 - margin/2, the nominal width of the three-column panel grid
			// before scaling.
			double wc = xa + wa / 2 + margin / 2;

			// lineas_led is filled by ObtenCajetinListaLeds and then read by index: list 0 feeds
			// STATUS, 1 PROTECTIONS and 2 ALARMS, so it must hold at least three lists.
			List<List<LinLed>> lineas_led = new List<List<LinLed>>();

			var f_mini_tag_led_cajo_min = ObtenCajetinListaLeds(svg, m_font, o_width_margin, def_size, lineas_led); //generacion previa del cajetín de led's
			var f_mini_info_cajo_min = ObtenCajetinInicialLeds(svg, m_font, o_width_margin, def_size);


			double ancho_forum = wc - xa - margin;

			// Each panel builder returns null when its LED group is empty, and the placement below
			// checks for that.
			var f_status_cajo_min = ObtenPanelStatus(ancho_forum, lineas_led, m_font);
			var f_protect_cajo_min = ObtenPanelProteccion(ancho_forum, lineas_led, m_font);
			var f_alarm_cajo_min = ObtenPanelAlarmas(ancho_forum, lineas_led, m_font);

			// Panels are first assembled at nominal size in a separate document, so a single scale
			// factor can fit the whole group.
			DxfDocument dxfP = new DxfDocument();
			double xP = 0; double yP = 0;
			double max_width_paneles = 0;
			// Status sits at the origin and protection to its right, filling the column slots
			// status leaves free; with no status, protection starts at x 0. Alarms go below
			// status, or below protection when status is absent.
			if (f_status_cajo_min != null)
			{
				InsertaDxfEnDxf(dxfP, f_status_cajo_min.dxf_caja, new Point(xP, yP));
				xP = f_status_cajo_min.ancho;
				yP = 0;
				max_width_paneles += f_status_cajo_min.ancho;
			}
			if (f_protect_cajo_min != null)
			{
				InsertaDxfEnDxf(dxfP, f_protect_cajo_min.dxf_caja, new Point(xP, yP));
				xP = 0;
				yP = -f_protect_cajo_min.alto;
				max_width_paneles += f_protect_cajo_min.ancho;
			}
			if (f_alarm_cajo_min != null)
			{
				xP = 0;
				yP = 0;
				if (f_status_cajo_min != null)
				{
					yP -= f_status_cajo_min.alto;
				}
				else if (f_protect_cajo_min != null)
				{
					yP -= f_protect_cajo_min.alto;
				}

				InsertaDxfEnDxf(dxfP, f_alarm_cajo_min.dxf_caja, new Point(xP, yP));
				// Alarms span all three column slots, so their width replaces the running sum
				// instead of adding to it.
				max_width_paneles = f_alarm_cajo_min.ancho;
			}
			// The info box and the LED-list box form a right-hand column at x = max_width_paneles,
			// with the LED list directly under the info box.
			yP = 0;
			InsertaDxfEnDxf(dxfP, f_mini_info_cajo_min.dxf_caja, new Point(max_width_paneles, yP));
			yP -= f_mini_info_cajo_min.alto;
			InsertaDxfEnDxf(dxfP, f_mini_tag_led_cajo_min.dxf_caja, new Point(max_width_paneles, yP));
			max_width_paneles += f_mini_tag_led_cajo_min.ancho;
			// The scale makes the group's total width equal the frame width; for example, wa 380
			// over a 190-wide group gives 2.
			double frac_de_ancho_paneles_para_ajuste = (wa / max_width_paneles);
			//fin forum_tot

			InsertaDxfEnDxf(dxf, dxfP, new Point(xa, ya), new Vector3(frac_de_ancho_paneles_para_ajuste));
			ficheros_generados.Add("Generado " + current_dxf_file_dir + "\\" + current_dxf_file_name);

			#endregion
			#endregion


			dxf.Save(current_dxf_file_dir + "\\" + current_dxf_file_name, false);
			return 1;
		}
		/// <summary>
		/// Alarms use three columns filled row by row (en_vertical false). Alone they get all 24
		/// rows, otherwise one row per three alarms, rounded up. Their numbers continue after the
		/// status and protection LEDs.
		/// </summary>
		private static CajaDxfGenerica ObtenPanelAlarmas(double ancho_para_paneles, List<List<LinLed>> lineas_led, Font L0_font)
		{
			if (lineas_led[2].Count == 0)
				return null;
			if (lineas_led[0].Count == 0 && lineas_led[1].Count == 0)
				return ObtenPanel(3, 24, ancho_para_paneles, UITextLookupConverter.Traduccion("ALARMS"), Color.Red, lineas_led[0].Count + lineas_led[1].Count, lineas_led[2], L0_font, false);
			else
			{
				int alto_en_panel_alarmas = ObtenAltoPanelAlarmas(lineas_led[2].Count);
				return ObtenPanel(3, alto_en_panel_alarmas, ancho_para_paneles, UITextLookupConverter.Traduccion("ALARMS"), Color.Red, lineas_led[0].Count + lineas_led[1].Count, lineas_led[2], L0_font, false);
			}
		}
		/// <summary>
		/// Protection gets the 24 rows left after the alarm rows. Without status it takes all three
		/// columns; with status it takes two columns when its LEDs outnumber the remaining rows,
		/// otherwise one. Numbering starts after the status LEDs.
		/// </summary>
		private static CajaDxfGenerica ObtenPanelProteccion(double ancho_para_paneles, List<List<LinLed>> lineas_led, Font L0_font)
		{
			if (lineas_led[1].Count == 0)
				return null;
			if (lineas_led[0].Count == 0 && lineas_led[2].Count == 0)
				return ObtenPanel(3, 24, ancho_para_paneles, UITextLookupConverter.Traduccion("PROTECTIONS"), Color.Blue, lineas_led[0].Count, lineas_led[1], L0_font);
			else
			{
				int alto_en_panel_alarmas = ObtenAltoPanelAlarmas(lineas_led[2].Count);
				int alto_en_panel_prot = 24 - alto_en_panel_alarmas;
				int n_elems_ancho;
				if (lineas_led[0].Count == 0)
					n_elems_ancho = 3;
				else
				{
					if (lineas_led[1].Count > 24 - alto_en_panel_alarmas)
						n_elems_ancho = 2;
					else
						n_elems_ancho = 1;
				}
				return ObtenPanel(n_elems_ancho, alto_en_panel_prot, ancho_para_paneles, UITextLookupConverter.Traduccion("PROTECTIONS"), Color.Blue, lineas_led[0].Count, lineas_led[1], L0_font);
			}
		}
		/// <summary>
		/// Status mirrors protection so the two column counts add up to three: one column when
		/// protections outnumber the remaining rows, two otherwise, three without protections.
		/// Example: 7 alarms take 3 rows, leaving 21; 30 protections exceed 21, so protection takes
		/// 2 columns and status 1.
		/// </summary>
		private static CajaDxfGenerica ObtenPanelStatus(double ancho_para_paneles, List<List<LinLed>> lineas_led, Font L0_font)
		{
			if (lineas_led[0].Count == 0)
				return null;
			if (lineas_led[1].Count == 0 && lineas_led[2].Count == 0)
				return ObtenPanel(3, 24, ancho_para_paneles, UITextLookupConverter.Traduccion("STATUS"), Color.LightGreen, 0, lineas_led[0], L0_font);
			else
			{
				int alto_en_panel_alarmas = ObtenAltoPanelAlarmas(lineas_led[2].Count);
				int alto_en_panel_prot = 24 - alto_en_panel_alarmas;
				int n_elems_ancho;
				if (lineas_led[1].Count == 0)
					n_elems_ancho = 3;
				else
				{
					if (lineas_led[1].Count > 24 - alto_en_panel_alarmas)
						n_elems_ancho = 1;
					else
						n_elems_ancho = 2;
				}
				return ObtenPanel(n_elems_ancho, alto_en_panel_prot, ancho_para_paneles, UITextLookupConverter.Traduccion("STATUS"), Color.LightGreen, 0, lineas_led[0], L0_font);
			}
		}
		/// <summary>
		/// Divides by the three alarm columns, rounding up: 7 alarms make 2 full rows plus a
		/// partial one, giving 3; 0 gives 0.
		/// </summary>
		private static int ObtenAltoPanelAlarmas(int n_alarmas)
		{
			int calculo = n_alarmas / 3;
			if (n_alarmas % 3 == 0)
				return calculo;
			else
				return calculo + 1;
		}
		/// <summary>
		/// Width is n_elems_ancho/3 of ancho_para_paneles. Height is a 6-unit band above and below
		/// plus 4.5 per row, so 24 rows give 120. en_vertical fills columns top to bottom first;
		/// otherwise rows fill left to right.
		/// </summary>
		private static CajaDxfGenerica ObtenPanel(int n_elems_ancho, int n_elems_alto, double ancho_para_paneles, string titulo, Color color, int ind_base_XX, List<LinLed> lin_leds, Font m_font, bool en_vertical = true)
		{
			CajaDxfGenerica cj = new CajaDxfGenerica();
			double ancho = ancho_para_paneles * ((double)n_elems_ancho / 3);
			cj.dxf_caja = new DxfDocument();
			cj.ancho = ancho;
			float esp_leds = 2.25f;
			cj.alto = 6 + n_elems_alto * (esp_leds * 2) + 6;

			// Draws a purple outer border, then a border in the group colour inset by 2 units with
			// line weight gross.
			PonRectangle(cj.dxf_caja, 0, 0, cj.ancho, cj.alto, Color.Purple);
				double gross = 1;
				PonRectangle(cj.dxf_caja, 2*gross, -2*gross, cj.ancho-4*gross, cj.alto-4*gross, color, gross);

				List<LwPolylineVertex> list_vertex = new List<LwPolylineVertex>();
				list_vertex.Add(new LwPolylineVertex(16, -3, 0));
				list_vertex.Add(new LwPolylineVertex(126, -3, 0));
				LwPolyline lwp = new LwPolyline(list_vertex, false);
				lwp.SetConstantWidth(6);
				lwp.Color = new netDxf.AciColor(color);

				float titulo_h = 3f;
				Font otro_m_font = new Font("ROMANS", titulo_h);
				SizeF vs = TracerScreen.MeasureString(titulo, otro_m_font, 0);
				// A polyline as thick as the title font's height and as long as the measured title
				// sits behind the title text at the top-left.
				List<LwPolylineVertex> lw_vertex_titulo = new List<LwPolylineVertex>();
				lw_vertex_titulo.Add(new LwPolylineVertex(6, -titulo_h, 0));
				lw_vertex_titulo.Add(new LwPolylineVertex(6 + vs.Width* 1, -titulo_h, 0));
				LwPolyline ltitulo = new LwPolyline(lw_vertex_titulo, false);
				ltitulo.Color = AciColor.ByLayer;
				ltitulo.SetConstantWidth(otro_m_font.Height);
				cj.dxf_caja.AddEntity(ltitulo);

				PonLineaTextoEnDxf(cj.dxf_caja, titulo, new Point(6, -4), new netDxf.AciColor(color), 3, "ROMANS", 1, 0);

				double offset_y = 6;
				// LED columns start 4 units in (offset_y*2/3), and the usable width, ancho minus
				// 7, is shared evenly among the columns.
				double ancho_leds = -((offset_y * 2) / 3) + ancho - offset_y/2;

				double ancho_por_led = ancho_leds / n_elems_ancho;
				int fila=0;
				int columna=0;
				for (int i = 0; i < lin_leds.Count; i++)
				{
					if (en_vertical)
					{
						// In vertical mode the index wraps every n_elems_alto rows: with 20 rows,
						// i = 23 lands in row 3 of column 1. In horizontal mode with 3 columns, i
						// = 7 lands in row 2, column 1.
						fila = i % n_elems_alto;
						columna = i / n_elems_alto;
					}
					else
					{
						columna = i % n_elems_ancho;
						fila = i / n_elems_ancho;
					}
					double x = offset_y * 2 / 3 + columna * ancho_por_led;
					// Rows are 4.5 units apart (twice esp_leds), starting 6 units below the top.
					double y = -offset_y - fila * 2 * esp_leds;
					SacaLedEnPanel(cj.dxf_caja, x, y, esp_leds, lin_leds[i].etiqueta, ind_base_XX + i + 1);
				}
			return cj;
		}
		/// <summary>
		/// Draws one LED, using alto_fuente_leds as the unit: a filled dark-grey disc, a smaller
		/// filled red disc on top, then the label text and a fuchsia number box.
		/// </summary>
		static void SacaLedEnPanel(DxfDocument dxf, double offset_x, double offset_y, double alto_fuente_leds, string etiqueta, int num_xx)
		{
			// The LED centre sits one unit below and one unit right of the given corner; with
			// esp_leds 2.25 the discs have radii 1.8 and 1.35.
			offset_y -= alto_fuente_leds;
			Circle cir = new Circle(new Vector2(offset_x + alto_fuente_leds, offset_y), alto_fuente_leds *4/5);
			cir.Color = new AciColor(Color.DarkGray);
			List<HatchBoundaryPath> listHatchBoundaryPaths = new List<HatchBoundaryPath>
			{
				new HatchBoundaryPath(new List<EntityObject>
				{
					cir
				})
			};
			Hatch fillHatch = new Hatch(HatchPattern.Solid, listHatchBoundaryPaths, false);
			fillHatch.Color = AciColor.DarkGray;

			// The grey disc and its hatch are added before the red ones, so the red disc is drawn
			// over them.
			dxf.AddEntity(cir);
			dxf.AddEntity(fillHatch);

			cir = new Circle(new Vector2(offset_x + alto_fuente_leds, offset_y), alto_fuente_leds * 3 / 5);
			cir.Color = new AciColor(Color.Red);
			listHatchBoundaryPaths = new List<HatchBoundaryPath>
			{
				new HatchBoundaryPath(new List<EntityObject>
				{
					cir
				})
			};
			fillHatch = new Hatch(HatchPattern.Solid, listHatchBoundaryPaths, false);
			fillHatch.Color = AciColor.Red;
			dxf.AddEntity(cir);
			dxf.AddEntity(fillHatch);

			// The label starts two units plus 0.5 right of the corner and half a unit lower,
			// clearing the disc.
			offset_x += (alto_fuente_leds + alto_fuente_leds + 0.5);
			offset_y -= alto_fuente_leds / 2;
			SizeF ret_labview = PonLineaTextoEnDxf(dxf, etiqueta, new Point(offset_x, offset_y), null, alto_fuente_leds, "ROMANS", 1, 0);

			// The numeric tag follows the measured label width plus 0.5 and is raised 1.25 units
			// above the label baseline.
			CajaDxfGenerica index_xx = ObtenEtiquetaNumerica(num_xx, alto_fuente_leds, Color.Fuchsia, "ROMANS");
			InsertaDxfEnDxf(dxf, index_xx.dxf_caja, new Point(offset_x + ret_labview.Width + 0.5, offset_y + (alto_fuente_leds + alto_fuente_leds / 4)));
		}

		
		/// <summary>
		/// Lays out a text table from index. Each column is as wide as its widest cell plus
		/// margen_textos on both sides, and never narrower than two margins. index must be
		/// non-empty, and every row needs at least as many entries as the first.
		/// </summary>
		static CajaDxfGenerica ObtenCajaGenerica(Font font, double margen_textos, double alto_celda, double ancho_minimo, List<List<string>> index)
		{
			TracerScreen.WriteLine("+++ObtenCajaGenerica()");
			List<double> anchos = new List<double>();
			int n_cols = index[0].Count;
			for(int i=0; i< n_cols; i++)
				anchos.Add(margen_textos + 0 + margen_textos);//ancho minimo de cuerpo
			for (int i = 0; i < index.Count; i++)
			{
				var fila_act = index[i];
				for (int j = 0; j < n_cols; j++)
				{
					SizeF s = TracerScreen.MeasureString(fila_act[j], font);
					anchos[j] = Math.Max(anchos[j], margen_textos + s.Width + margen_textos);
				}
			}

			double ancho_uni = 0;
			for (int i = 0; i < n_cols; i++)
				ancho_uni += anchos[i];
			// Any shortfall against ancho_minimo goes to the last column, e.g. columns of 20 and
			// 30 with ancho_minimo 80 make the last column 60.
			if(ancho_uni < ancho_minimo)
				anchos[anchos.Count-1] += ancho_minimo - ancho_uni;

			CajaDxfGenerica cdg = new CajaDxfGenerica();//va poner en cada linea el alto que necesita 
			cdg.alto = index.Count * alto_celda;

			// Vertical rules go at x 0 and at each column's right edge, as the running ancho
			// accumulates.
			PonLineaRecta(cdg.dxf_caja, new Point(0, 0), new Point(0, -cdg.alto));
			for (int i = 0; i < n_cols; i++)
			{
				cdg.ancho += anchos[i];
				PonLineaRecta(cdg.dxf_caja, new Point(cdg.ancho, 0), new Point(cdg.ancho, -cdg.alto));
			}
			// Text sits a quarter cell above each row's bottom rule. The top rule is drawn first,
			// then one rule under each row.
			double tam_val = alto_celda / 4;
			double y = 0;
			PonLineaRecta(cdg.dxf_caja, new Point(0, y), new Point(cdg.ancho, y));
			y -= alto_celda;
			for (int j = 0; j < index.Count; j++)
			{
				var fila_act = index[j];
				double x = 0;
				for (int i = 0; i < n_cols; i++)
				{
					PonLineaTextoEnDxf(cdg.dxf_caja, fila_act[i], new Point(x + margen_textos, y + tam_val), null, 1.5, "ROMANS", 1, 0);
					x += anchos[i];
				}
				PonLineaRecta(cdg.dxf_caja, new Point(0, y), new Point(cdg.ancho, y));
				y -= alto_celda;
			}

			TracerScreen.WriteLine("---ObtenCajaGenerica()");
			return cdg;
		}
		/// <summary>
		/// Builds a fixed five-row info box, LinLed.offset_senial wide: a header, then
		/// configuration, version and checksum lines grouped between rules, then a name row.
		/// </summary>
		private static CajaDxfGenerica ObtenCajetinInicialLeds(SVG svg, Font font, double margen_textos, double alto_celda)
		{
			CajaDxfGenerica cd = new CajaDxfGenerica();
			cd.ancho = LinLed.offset_senial;
			cd.alto = 5 * alto_celda;
			cd.dxf_caja = new DxfDocument();

			PonRectangle(cd.dxf_caja, 0, 0, cd.ancho, cd.alto);

			double tam_val = alto_celda / 4;
			double y = 0;

			y -= alto_celda;
			PonLineaTextoEnDxf(cd.dxf_caja, "INFORMACIÓN GENERAL:", new Point(margen_textos, y + tam_val), null, 1.5, "ROMANS", 1, 0);

			// Rules fall under the header row, under the checksum row and under the name row, the
			// last one on the box's bottom edge.
			PonLineaRecta(cd.dxf_caja, new Point(0, y), new Point(cd.ancho, y));
			y -= alto_celda;
			PonLineaTextoEnDxf(cd.dxf_caja, "CONFIGURACIÓN:", new Point(margen_textos, y + tam_val), null, 1.5, "ROMANS", 1, 0);
			y -= alto_celda;
			PonLineaTextoEnDxf(cd.dxf_caja, "VERSIÓN:", new Point(margen_textos, y + tam_val), null, 1.5, "ROMANS", 1, 0);
			y -= alto_celda;
			PonLineaTextoEnDxf(cd.dxf_caja, "CHECKSUM:", new Point(margen_textos, y + tam_val), null, 1.5, "ROMANS", 1, 0);
			PonLineaRecta(cd.dxf_caja, new Point(0, y), new Point(cd.ancho, y));
			y -= alto_celda;
			PonLineaTextoEnDxf(cd.dxf_caja, "NOMBRE:", new Point(margen_textos, y + tam_val), null, 1.5, "ROMANS", 1, 0);
			PonLineaRecta(cd.dxf_caja, new Point(0, y), new Point(cd.ancho, y));
			y -= alto_celda;

			return cd;
		}
	}
}
