/*
 * Turns one HMI screen page into one or more DXF sheets built on a template drawing. SVGDxf first
 * draws the page into a scratch DxfDocument through SacaDXF_groupNode, which also collects a
 * rectangle and data object for each labelled element. It then numbers those rectangles on the
 * drawing, scales the drawing into the area that the template's diagonal marks, and stacks
 * information boxes in columns. Whenever the columns run out, it saves the sheet and starts again
 * on a fresh copy of the template. Each saved sheet adds a row to the index list and a line to the
 * list of generated files. The three helpers below decide, for SLD pages, which elements are drawn
 * or labelled, and SVGDxf sets the shared statics current_dxf_file_dir, cur_svg and
 * margen_por_cada_nivel for the drawing routines it calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using netDxf;
using netDxf.Tables;
using netDxf.Blocks;
using netDxf.Entities;
using System.Linq;

using EldeRo;

using Cymemex.Common.TracerScreen;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;

using System.Windows;
using System.Windows.Controls;

namespace LorreTec
{
	public static partial class EldeRo_dxf
	{
		/// <summary>
		/// Returns how many sheets it saved for this page. Sheet numbers start at ind_hoja and grow
		/// by one per saved sheet. Each file is named prefijo, then the three-digit sheet number,
		/// then a trailing "0", so prefijo "X" with ind_hoja 12 gives X0120.dxf, then X0130.dxf.
		/// The caller's lists index_svgs and ficheros_generados are appended to, and text_busy_dxf
		/// lines ind_lin to ind_lin+3 are rewritten for progress.
		/// </summary>
		private static int SVGDxf( List<List<string>> index_svgs, 
			IED ied,
			string Template_path_abs, 
			string dir_current_listados_time_IEDName_path_listado_destino,
			SVG svg_pag,
			int count_svgs,
			List<string> ficheros_generados,
			Dictionary<string, string> etiqueta_texto,
			string prefijo, int ind_hoja,
			EldeRo.EldeRo.UpdateDelegate update_dxf, TextoBusy text_busy_dxf, int ind_lin,
			bool ultimo)
		{
			// Count of sheets saved so far; every sheet number and tag value below is ind_hoja
			// plus this offset.
			int veces = 0;

			// SLD and position pages take a whole sheet for the drawing, and their boxes then
			// start on the next sheet; the flag is also handed to SacaDXF_groupNode.
			bool bOrienatcionPagina_en_fase_si_es_posible = true;
			if( svg_pag.IsSLD || svg_pag.IsPosition ) {
				bOrienatcionPagina_en_fase_si_es_posible = false;
			}

			// Placeholder handed to the relay box when no IRV background object on the page
			// supplies an image name.
			string IRV_image = "<<bmp_wf base>>";

			TracerScreen.WriteLine(2, "svg_pag.PageName={0}, svg_pag.PageId={1}, svg_pag.PageDesc={2}, [W={3},H={4}]", svg_pag.PageName, svg_pag.PageId, svg_pag.PageDesc, svg_pag.Width, svg_pag.Height);

			//==================
			TracerScreen.WriteLine(3, "svg_pag.HMIDataObjectList.Count={0}", svg_pag.HMIDataObjectList.Count);
			// Trace output only, at level 3, listing the page's data objects and the types of
			// their linked drawing elements.
			foreach( HMIDataObject hmi_do in svg_pag.HMIDataObjectList) {
				TracerScreen.WriteLine(3, "hmi_do.Name={0}", hmi_do.Name);
				if( hmi_do.linkedElemDib != null ) {
					TracerScreen.WriteLine(3, "type={0}", hmi_do.linkedElemDib.GetType().ToString() );
				}
			}
			TracerScreen.WriteLine(3, "-------------------------------------------------------------");
			TracerScreen.WriteLine(3, "svg_pag.svgListElements.Count={0}", svg_pag.svgListElements.Count);
			for (int ind_elem = 0; ind_elem < svg_pag.svgListElements.Count; ind_elem++) {
				TracerScreen.WriteLine(3, "tipo={0}", svg_pag.svgListElements[ind_elem].GetType().ToString() );
			}

			//==================
            List<string> text_celda0 = new List<string>( );
            // Index row layout: [0] serial "SN_nn" taken from the current row count, [1] "REV_00",
            // [2] a timestamp that is later overwritten, [3] page description, [4] path of the
            // sheet.
            StringBuilder content_cel_0 = new StringBuilder( );
            content_cel_0.Clear();

            content_cel_0.AppendFormat("SN_{0}", index_svgs.Count.ToString().PadLeft( 2, '0') ); //Ejemplo: SN_03
            text_celda0.Add(content_cel_0.ToString() );

            text_celda0.Add("REV_00");
            text_celda0.Add( System.DateTime.Now.ToString("yyyy_MM_dd HH_mm_ss") );

            // The page name is made into a valid directory name, then passed through
            // Obten_current_dxf_file_dir_unico, and the result is kept in the static
            // current_dxf_file_dir for the rest of the run.
            string sPage = EldeRo.DN.ValidDirFileName(svg_pag.PageName);
			current_dxf_file_dir = dir_current_listados_time_IEDName_path_listado_destino +"\\"+sPage;
			current_dxf_file_dir = Obten_current_dxf_file_dir_unico(current_dxf_file_dir);
			

            text_celda0.Add(svg_pag.PageDesc);
			// Static copy of the page, read by drawing routines that don't take it as a parameter.
			cur_svg = svg_pag;

            Dictionary<string, string> map_etiq_texto = new Dictionary<string, string>( );
            StringBuilder content_map_etiq_texto = new StringBuilder( );
            content_map_etiq_texto.Clear();
            // The "{1:d3}" format pads the sheet number to three digits, so ind_hoja 7 with veces
            // 0 gives prefijo + "0070".
            content_map_etiq_texto.AppendFormat("{0}{1:d3}0", prefijo, ind_hoja+veces);
            string current_dxf_file_name = content_map_etiq_texto+".dxf";

            // Template tags filled per sheet: a26 gets the sheet name, a19 the page name and a20
            // the page description; only a26 changes on later sheets.
            map_etiq_texto.Add("a26", content_map_etiq_texto.ToString() );

            map_etiq_texto.Add("a19", svg_pag.Name );
            map_etiq_texto.Add("a20", svg_pag.PageDesc );

            Dictionary<string, string> map_etiq_texto_ciclico = new Dictionary<string, string>();

            // The listings root is cut from the full path. If the root ends with a backslash and
            // the rest is T1\IED\Page\X0120.dxf, the first segment is "T1" and cell5_value becomes
            // \IED\Page\X0120.dxf. Without that trailing backslash the first segment is empty.
            string cell5_value = current_dxf_file_dir + @"\"+current_dxf_file_name;
            cell5_value = cell5_value.Remove( 0, EldeRo.EldeRo.path_dir_XLS_Listings.Length);

            string absorvibles_1erNivel_ruta = cell5_value.Split(@"\".ToCharArray()).First();
            cell5_value = cell5_value.Remove( 0, absorvibles_1erNivel_ruta.Length);

            // The first path segment replaces the timestamp at index 2 of the row.
            text_celda0[2] = absorvibles_1erNivel_ruta;

            text_celda0.Add(cell5_value);

            // The row is added before any drawing, and continuation sheets copy it, so they share
            // its fields 1 to 3.
            index_svgs.Add(text_celda0);

            //=====================
            StringBuilder texto_busy_svg_file_name = new StringBuilder();
            // Order is zero-based and is shown one-based, so the third of ten pages reads "3/10".
            texto_busy_svg_file_name.AppendFormat( "{0}/{1}", (svg_pag.Order+1).ToString(), count_svgs );
            text_busy_dxf.PonLinea(ind_lin,"\t\t "+texto_busy_svg_file_name.ToString()+" "+sPage);
            text_busy_dxf.PonLinea(ind_lin+1,"\t\t "+current_dxf_file_dir + @"\"+current_dxf_file_name);
            text_busy_dxf.PonLinea(ind_lin+2,"");
            text_busy_dxf.PonLinea(ind_lin+3,"");
            update_dxf(text_busy_dxf.ToString());

            // Does nothing if the directory already exists.
            Directory.CreateDirectory(current_dxf_file_dir);

            TracerScreen.WriteLine("current_dxf_file_dir={0}", current_dxf_file_dir);
            TracerScreen.WriteLine("current_dxf_file_name={0}", current_dxf_file_name);

            TracerScreen.WriteLine("--------------------------svg_pag.svgListElements.Count={0}", svg_pag.svgListElements.Count);
            TracerScreen.WriteLine("--------------------------svg_pag.HMIDataObjectList.Count={0}", svg_pag.HMIDataObjectList.Count);

			// Finds the IRV background object and keeps the text after the last colon of its Image
			// attribute, so "a:b:c.bmp" gives "c.bmp". If there are several such objects, the last
			// one wins.
			for (int ind_hmido = 0; ind_hmido < svg_pag.HMIDataObjectList.Count; ind_hmido++) {
				CYMEMEX_Test.TrazahmidoDXF( svg_pag.HMIDataObjectList[ind_hmido], ind_hmido );
                HMIDataObject hmido = svg_pag.HMIDataObjectList[ind_hmido];
                //IRV_image
                if (hmido.Stereotype == Constants.bckGrndStereotypeIRV) {
                    IRV_image = hmido.GetAttribByName( "Image" ).Value as string;
                    IRV_image = IRV_image.Split(':').Last();
				}
			}

//==================
            System.Windows.Point pt_0_0 = new System.Windows.Point( 0d, 0d );
			// Scratch document that receives the page graphics; it is later turned into a block
			// and inserted into the template.
			DxfDocument dxfDoc = new DxfDocument();


			// Filled by SacaDXF_groupNode. Its order fixes both the label numbers and the order in
			// which tables are placed.
			List<RectHMIDO> r_hmido = new List<RectHMIDO>();

            SacaDXF_groupNode( 0, dxfDoc, svg_pag, 
                    pt_0_0,
					0,
					svg_pag.svgListElements, 
					update_dxf, text_busy_dxf,
                    current_dxf_file_name, r_hmido,
                    bOrienatcionPagina_en_fase_si_es_posible, false);

			// The template's diagonal line marks the drawing area. Its bounding box is read and
			// the line is removed so it doesn't appear on the sheet.
			DxfDocument dxfDoc2 = DxfDocument.Load(Template_path_abs);   

            Line lin = LocalizaDiagonalRoja(dxfDoc2);

            double xi = Math.Min(lin.StartPoint.X, lin.EndPoint.X);
            double xf = Math.Max(lin.StartPoint.X, lin.EndPoint.X);
            double yi = Math.Min(lin.StartPoint.Y, lin.EndPoint.Y);
            double yf = Math.Max(lin.StartPoint.Y, lin.EndPoint.Y);
			dxfDoc2.RemoveEntity( lin );

			// One two-hundredth of the area height, used as the margin, the gap between columns
			// and the gap between stacked boxes; a height of 400 gives 2.
			double incremento = (yf - yi) / 200;
			margen_por_cada_nivel = incremento;
			double wd = (xf - incremento) - (xi + incremento);
			double ht = (yf - incremento) - (yi + incremento);
			//=================================================
			bool rotar_dxf_para_encajar_en_fase = false;
			// dxf_di = dxf drawing dimension = dxf file dimension without border
			// svg_di = svg_pag dimension
			double R_dxf_di = ht / wd;
			// Compares the height-to-width ratios to pick the axis that limits the fit; despite
			// the flag's name, nothing is rotated here. An area of 400 by 280 (0.7) against a page
			// of 1000 by 500 (0.5) leaves the flag false, so the width rules and the scale is 0.4,
			// giving a drawing of 400 by 200.
			double R_svg_di = svg_pag.Height / svg_pag.Width;
			if (R_dxf_di > R_svg_di) {
				rotar_dxf_para_encajar_en_fase = false;
			} else {
				rotar_dxf_para_encajar_en_fase = true;
			}

			//=================================================
			double dxf_scale = 0.0;
			if( rotar_dxf_para_encajar_en_fase ) {
				dxf_scale = ( ht / svg_pag.Height );
            } else {
				dxf_scale = ( wd / svg_pag.Width );
            }
			// Label text is sized in page units so that it comes out 2.5 drawing units high after
			// scaling; a scale of 0.4 gives 6.25.
			float letras_pt = 2.5f/(float)dxf_scale;

			//======================
			List<Rect> marcos = new List<Rect>( );
			// Page bounds passed to ColocaEtiquetaNumerica together with marcos, which collects
			// the rectangles of labels already placed.
			Rect r_marco = new Rect(0,0,svg_pag.Width,svg_pag.Height);

			TracerScreen.WriteLine("[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[[");
			TracerScreen.WriteLine("r_marco={0}", r_marco.ToString() );
			for (int ind_rect = 0; ind_rect < r_hmido.Count; ind_rect++) {
				TracerScreen.WriteLine("\t {0} rec={1}", ind_rect+1, r_hmido[ind_rect].ToString() );
            }
			TracerScreen.WriteLine("]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]]");

			// Label n marks r_hmido[n-1], which matches the one-based numbering the tables get
			// from ind_hmido below.
			for (int ind_rect = 0; ind_rect < r_hmido.Count; ind_rect++) {
				CajaDxfGenerica letras_caja_ind_hoja = ObtenEtiquetaNumerica( ind_rect+1, letras_pt, System.Drawing.Color.Fuchsia, "ROMANS" );
				ColocaEtiquetaNumerica( dxfDoc, letras_caja_ind_hoja, r_marco, r_hmido[ind_rect].m_r, r_hmido, marcos );
			}
            //==================
			//Se recoloca el svg en fase
			LwPolylineVertex p0 = new LwPolylineVertex( 0+0, 0+0 );
			// Closed outline of the page bounds, drawn into the scratch document so that the block
			// spans the full page.
			LwPolylineVertex p1 = new LwPolylineVertex( 0+0, 0+svg_pag.Height );
			LwPolylineVertex p2 = new LwPolylineVertex( 0+svg_pag.Width, 0+svg_pag.Height );
			LwPolylineVertex p3 = new LwPolylineVertex( 0+svg_pag.Width, 0+0 );
			LwPolylineVertex p4 = new LwPolylineVertex( 0+0, 0+0 );

			List<LwPolylineVertex> l = new List<LwPolylineVertex>();
			l.Add( p0 );
			l.Add( p1 );
			l.Add( p2 );
			l.Add( p3 );
			l.Add( p4 );
			LwPolyline lwp = new LwPolyline( l, false );
			dxfDoc.AddEntity( lwp );

			// The whole scratch document becomes one block; its insert is scaled and positioned
			// below.
			Insert ins2 = new Insert( Block.Create( dxfDoc, BlockName.UniqueBlockName() ) );

			// General tags are applied first, then the page tags with veces+1.
			ReemplazaTextosDXF( dxfDoc2, etiqueta_texto, 0);
            ReemplazaTextosDXF( dxfDoc2, map_etiq_texto, veces+1);

			int linea_top_to_ins = 0;
			double posicion_H_comienza_a_insertar = 0;

			// SLD and position pages are centred along the axis with slack room. In the 400 by 280
			// example the drawing is 200 high, so the 80 left over is split into 40 above and 40
			// below. The sheet is then saved at once, and its boxes go on a fresh sheet with six
			// full-width columns.
			if( svg_pag.IsSLD || svg_pag.IsPosition ) {
                ins2.Scale = new Vector3( dxf_scale, dxf_scale, 1 );

				if( rotar_dxf_para_encajar_en_fase == false) {
					double diff_y1 = ht - ( svg_pag.Height * dxf_scale );
					ins2.Position = new Vector3( xi + incremento, yi + incremento + diff_y1/2, 0 );
				} else {
					double diff_x = wd - ( svg_pag.Width * dxf_scale );
					ins2.Position = new Vector3( xi + incremento + diff_x/2, yi + incremento, 0 );
				}
				dxfDoc2.AddEntity(ins2);


				// a22 is this sheet's number and a23 the next one's.
				map_etiq_texto_ciclico.Add("a22", (ind_hoja+veces).ToString() );
				map_etiq_texto_ciclico.Add("a23", (ind_hoja+veces+1).ToString() );
	            ReemplazaTextosDXF( dxfDoc2, map_etiq_texto_ciclico, 0 );

				dxfDoc2.Save( current_dxf_file_dir +@"\"+ current_dxf_file_name );
				ficheros_generados.Add( "Generado "+ current_dxf_file_dir +@"\"+ current_dxf_file_name) ;
				veces++;

				// A fresh template is loaded for the next sheet and its diagonal removed; the tags
				// are then refilled with the new sheet name.
				dxfDoc2 = DxfDocument.Load(Template_path_abs);   
				dxfDoc2.RemoveEntity( LocalizaDiagonalRoja(dxfDoc2) );

				content_map_etiq_texto.Clear();
				content_map_etiq_texto.AppendFormat("{0}{1:d3}0", prefijo, ind_hoja+veces);
				current_dxf_file_name = content_map_etiq_texto+".dxf";
				map_etiq_texto["a26"] = content_map_etiq_texto.ToString() ;

	            ReemplazaTextosDXF( dxfDoc2, etiqueta_texto, 0);
	            ReemplazaTextosDXF( dxfDoc2, map_etiq_texto, veces+1);

				// Copy of the page row for the new sheet, with its own serial. Index 4 is set
				// after the row is added, which still takes effect because the list object is
				// shared.
				List<string> lt_index_svg = new List<string>(text_celda0);
				content_cel_0.Clear();
				content_cel_0.AppendFormat("SN_{0}", index_svgs.Count.ToString().PadLeft( 2, '0') ); //Ejemplo: SN_03
				lt_index_svg[0] = content_cel_0.ToString();
				index_svgs.Add(lt_index_svg);

				cell5_value = current_dxf_file_dir + @"\"+current_dxf_file_name;
				cell5_value = cell5_value.Remove( 0, EldeRo.EldeRo.path_dir_XLS_Listings.Length);
                absorvibles_1erNivel_ruta = cell5_value.Split(@"\".ToCharArray()).First();
	            cell5_value = cell5_value.Remove( 0, absorvibles_1erNivel_ruta.Length);
				lt_index_svg[4] = cell5_value;

	            TracerScreen.WriteLine("2-current_dxf_file_name={0}", current_dxf_file_name);
	            text_busy_dxf.PonLinea(ind_lin+1,"\t\t "+current_dxf_file_dir + @"\"+current_dxf_file_name);
	            text_busy_dxf.PonLinea(ind_lin+2,"");
	            text_busy_dxf.PonLinea(ind_lin+3,"");
	            update_dxf(text_busy_dxf.ToString());

				// Number of box columns on the current sheet, and the x where the first column
				// starts.
				linea_top_to_ins = 6;
                posicion_H_comienza_a_insertar=xi+incremento;
			} else {
                // Other pages are placed at the bottom-left margin with no centring. Their boxes
                // use four columns to the right of the drawing, starting one gap past its scaled
                // width.
                ins2.Scale = new Vector3( dxf_scale, dxf_scale, 1 );

                ins2.Position = new Vector3( xi + incremento, yi + incremento, 0 );
				dxfDoc2.AddEntity(ins2);
				linea_top_to_ins = 4;
                posicion_H_comienza_a_insertar=xi+incremento+svg_pag.Width*dxf_scale+incremento;
			}

			string FONT = "ROMANS";
			float old_font = 1.5f;
			TextStyle ts = new TextStyle( FONT );
            System.Drawing.Font font = new System.Drawing.Font(FONT, old_font);
			// Character width handed to every box builder; it comes to 3.0.
			double avg_char_width3 = old_font*2; 

			// Column width is the remaining width divided by the column count, less one gap. A
			// remaining width of 240 with four columns and a gap of 2 gives 58.
			double ancho_rest = xf-posicion_H_comienza_a_insertar;
			double alto_rest = (yf-incremento-(yi+incremento));

			double ancho_caja_hoja_procesandose = ancho_rest / linea_top_to_ins;
			ancho_caja_hoja_procesandose -= incremento; //Espacio entre columnas

			double pos_x_caja = posicion_H_comienza_a_insertar;
			double acc = 0;
			int ind_columna = 0;
			Insert ins_caja = null;

			// Header boxes stack down the first column. Each one sits at top minus acc, and acc
			// then grows by the box height plus a gap. The common box always comes first, then the
			// relay, SLD and position boxes where they apply.
			Caja caja = ObtenCajetinInicialComunDXFGrafico( ObtenDatosGen( ied ), avg_char_width3, ancho_caja_hoja_procesandose );
			ins_caja = new Insert( Block.Create( caja.dxf_caja, BlockName.UniqueBlockName() ) );
			ins_caja.Position = new Vector3( pos_x_caja, yi+incremento+alto_rest-acc, 0 );
			dxfDoc2.AddEntity(ins_caja);
			acc += caja.offset_vert + incremento;

			if( ied.IEDType == "Relay") {
				caja = ObtenCajetinInicialReleDXFGrafico( svg_pag, avg_char_width3, ancho_caja_hoja_procesandose, count_svgs, IRV_image );
				ins_caja = new Insert( Block.Create( caja.dxf_caja, BlockName.UniqueBlockName() ) );
				ins_caja.Position = new Vector3( pos_x_caja, yi+incremento+alto_rest-acc, 0 );
				dxfDoc2.AddEntity(ins_caja);
				acc += caja.offset_vert + incremento;
			}
			if( svg_pag.IsSLD ) {
				caja = ObtenCajetinInicialSLDDXFGrafico( svg_pag, avg_char_width3, ancho_caja_hoja_procesandose );
				ins_caja = new Insert( Block.Create( caja.dxf_caja, BlockName.UniqueBlockName() ) );
				ins_caja.Position = new Vector3( pos_x_caja, yi+incremento+alto_rest-acc, 0 );
				dxfDoc2.AddEntity(ins_caja);
				acc += caja.offset_vert + incremento;
			}
			if( svg_pag.IsPosition ) {
				caja = ObtenCajetinInicialPositionDXFGrafico( svg_pag, avg_char_width3, ancho_caja_hoja_procesandose );
				ins_caja = new Insert( Block.Create( caja.dxf_caja, BlockName.UniqueBlockName() ) );
				ins_caja.Position = new Vector3( pos_x_caja, yi+incremento+alto_rest-acc, 0 );
				dxfDoc2.AddEntity(ins_caja);
				acc += caja.offset_vert + incremento;
			}

			StringBuilder content_n_j = new StringBuilder();
			TracerScreen.WriteLine("XXL-svgs count={0}, hmidos count={1}", r_hmido.Count, svg_pag.HMIDataObjectList.Count);
            // Places a table for each collected data object, in label order.
            for( int ind_hmido = 0; ind_hmido < r_hmido.Count; ind_hmido++) {
				HMIDataObject hmido = r_hmido[ind_hmido].m_hmido;

				//====
				content_n_j.Clear();
				content_n_j.AppendFormat("({0}/{1}) ", (ind_hmido+1).ToString(), r_hmido.Count);
				text_busy_dxf.PonLinea(ind_lin+1,"\t\t\t"+content_n_j.ToString()+" cajetín en "+current_dxf_file_name);
				//====

	            TracerScreen.WriteLine("======"+"svg_pag.HMIDataObjectList[ind_hmido={0}]", ind_hmido);

				// Hidden objects are skipped, but they keep the label number already assigned to
				// them, so numbering can have gaps in the tables.
				if( hmido.ShowEdit == "false") {
					continue;//no sale en svg => no sale en DXF
				}

				//======
				int indent=0;
				List<string> sorted_fields = new List<string>();

				// Trace only; it dumps the object's attributes at indent 0.
				CYMEMEX_Test.TrazaNivelDXFTextoBruto(indent, 
					hmido.Attributes.ToList<Attrib>(),
					hmido.ComplexAttributes.ToList<ComplexAttrib>(),
					hmido.ListComplexAttributes.ToList<ListComplexAttrib>( ),
					hmido.DynamicListComplexAttribs.ToList<DynamicListComplexAttrib>(),
					sorted_fields);
				//======


				List<Caja> tabla_z = ObtenTablaDXFGrafico( hmido, ind_hmido, avg_char_width3, ancho_caja_hoja_procesandose, alto_rest );
				// Tables in several parts take one full column per part, top-aligned. On a
				// four-column sheet, if the parts won't fit in the remaining columns, the sheet is
				// saved, a six-column sheet is started and the parts are rebuilt for the new
				// width. Otherwise the placing moves one column right, leaving the column in use.
				if( tabla_z.Count > 1 ) {
					if( ind_columna + tabla_z.Count >= linea_top_to_ins && linea_top_to_ins == 4 ) {
						map_etiq_texto_ciclico["a22"] = (ind_hoja+veces).ToString() ;
						map_etiq_texto_ciclico["a23"] = (ind_hoja+veces+1).ToString();
			            ReemplazaTextosDXF( dxfDoc2, map_etiq_texto_ciclico, 0 );

						dxfDoc2.Save( current_dxf_file_dir +@"\"+ current_dxf_file_name );
						ficheros_generados.Add( "Generado "+ current_dxf_file_dir +@"\"+ current_dxf_file_name );
						veces++;

						dxfDoc2 = DxfDocument.Load(Template_path_abs);   

						content_map_etiq_texto.Clear();
						content_map_etiq_texto.AppendFormat("{0}{1:d3}0", prefijo, ind_hoja+veces);
						current_dxf_file_name = content_map_etiq_texto+".dxf";
						map_etiq_texto["a26"] = content_map_etiq_texto.ToString();
			            ReemplazaTextosDXF( dxfDoc2, etiqueta_texto, 0);
			            ReemplazaTextosDXF( dxfDoc2, map_etiq_texto, veces+1);

                        dxfDoc2.RemoveEntity( LocalizaDiagonalRoja(dxfDoc2) );

						List<string> lt_index_svg = new List<string>(text_celda0);
						content_cel_0.Clear();
						content_cel_0.AppendFormat("SN_{0}", index_svgs.Count.ToString().PadLeft( 2, '0') ); //Ejemplo: SN_03
						lt_index_svg[0] = content_cel_0.ToString();
						index_svgs.Add(lt_index_svg);

						cell5_value = current_dxf_file_dir + @"\"+current_dxf_file_name;
						cell5_value = cell5_value.Remove( 0, EldeRo.EldeRo.path_dir_XLS_Listings.Length);
			            absorvibles_1erNivel_ruta = cell5_value.Split(@"\".ToCharArray()).First();
			            cell5_value = cell5_value.Remove( 0, absorvibles_1erNivel_ruta.Length);
						lt_index_svg[4] = cell5_value;

			            text_busy_dxf.PonLinea( ind_lin+1, "\t\t "+current_dxf_file_dir + @"\"+current_dxf_file_name);
			            text_busy_dxf.PonLinea( ind_lin+2, "");
			            text_busy_dxf.PonLinea( ind_lin+3, "");
			            update_dxf( text_busy_dxf.ToString() );

						linea_top_to_ins = 6;
						posicion_H_comienza_a_insertar = xi+incremento;
						ancho_caja_hoja_procesandose = ( xf - posicion_H_comienza_a_insertar ) / linea_top_to_ins;
						ancho_caja_hoja_procesandose -= incremento; //Espacio entre columnas
						ind_columna = 0;
						pos_x_caja = posicion_H_comienza_a_insertar;

						tabla_z = ObtenTablaDXFGrafico( hmido, ind_hmido, avg_char_width3, ancho_caja_hoja_procesandose, alto_rest );
					} else {
						pos_x_caja += ancho_caja_hoja_procesandose+incremento;
						ind_columna++;
					}

					// Each part goes in its own column, and a new sheet is started whenever the
					// column index reaches the column count.
					for( int ind_sel_caja = 0; ind_sel_caja < tabla_z.Count; ind_sel_caja++) {
						if( ind_columna == linea_top_to_ins ) {
							map_etiq_texto_ciclico["a22"] = (ind_hoja+veces).ToString() ;
							map_etiq_texto_ciclico["a23"] = (ind_hoja+veces+1).ToString();
				            ReemplazaTextosDXF( dxfDoc2, map_etiq_texto_ciclico, 0 );

							dxfDoc2.Save( current_dxf_file_dir +@"\"+ current_dxf_file_name );
							ficheros_generados.Add( "Generado "+ current_dxf_file_dir +@"\"+ current_dxf_file_name );
							veces++;

							dxfDoc2 = DxfDocument.Load(Template_path_abs);   

							content_map_etiq_texto.Clear();
							content_map_etiq_texto.AppendFormat("{0}{1:d3}0", prefijo, ind_hoja+veces);
							current_dxf_file_name = content_map_etiq_texto+".dxf";
							map_etiq_texto["a26"] = content_map_etiq_texto.ToString() ;

				            ReemplazaTextosDXF( dxfDoc2, etiqueta_texto, 0);
				            ReemplazaTextosDXF( dxfDoc2, map_etiq_texto, veces+1);

                            dxfDoc2.RemoveEntity( LocalizaDiagonalRoja(dxfDoc2) );

							List<string> lt_index_svg = new List<string>(text_celda0);
							content_cel_0.Clear();
							content_cel_0.AppendFormat("SN_{0}", index_svgs.Count.ToString().PadLeft( 2, '0') ); //Ejemplo: SN_03
							lt_index_svg[0] = content_cel_0.ToString();
							index_svgs.Add(lt_index_svg);

							cell5_value = current_dxf_file_dir + @"\"+current_dxf_file_name;
							cell5_value = cell5_value.Remove( 0, EldeRo.EldeRo.path_dir_XLS_Listings.Length);
				            absorvibles_1erNivel_ruta = cell5_value.Split(@"\".ToCharArray()).First();
				            cell5_value = cell5_value.Remove( 0, absorvibles_1erNivel_ruta.Length);
							lt_index_svg[4] = cell5_value;

				            text_busy_dxf.PonLinea( ind_lin+1, "\t\t "+current_dxf_file_dir + @"\"+current_dxf_file_name);
				            text_busy_dxf.PonLinea( ind_lin+2, "");
				            text_busy_dxf.PonLinea( ind_lin+3, "");
				            update_dxf( text_busy_dxf.ToString() );

							linea_top_to_ins = 6;
							posicion_H_comienza_a_insertar = xi+incremento;
							ancho_caja_hoja_procesandose = ( xf - posicion_H_comienza_a_insertar ) / linea_top_to_ins;
							ancho_caja_hoja_procesandose -= incremento; //Espacio entre columnas
							ind_columna = 0;
							pos_x_caja = posicion_H_comienza_a_insertar;
						}

						ins_caja = new Insert( Block.Create( tabla_z[ind_sel_caja].dxf_caja, BlockName.UniqueBlockName() ) );
						ins_caja.Position = new Vector3( pos_x_caja, yi+incremento+alto_rest, 0 );

						dxfDoc2.AddEntity(ins_caja);
						pos_x_caja += ancho_caja_hoja_procesandose+incremento;
						// acc becomes the height of the last part placed, so a single box that
						// follows stacks below it in that same column.
						acc = tabla_z[ind_sel_caja].offset_vert + incremento;
						ind_columna++;
					}

					// Steps back to the column holding the last part, which the single-box branch
					// continues from.
					pos_x_caja -= ancho_caja_hoja_procesandose+incremento;
					ind_columna--;
				} else {
					// A single box moves to the next column when it won't fit below what is
					// stacked. Past the last column, the sheet is saved and the table is rebuilt
					// for the wider six-column layout.
					if(acc+tabla_z[0].offset_vert > alto_rest) {
						ind_columna++;
						if( ind_columna == linea_top_to_ins ) {
							map_etiq_texto_ciclico["a22"] = (ind_hoja+veces).ToString() ;
							map_etiq_texto_ciclico["a23"] = (ind_hoja+veces+1).ToString();
				            ReemplazaTextosDXF( dxfDoc2, map_etiq_texto_ciclico, 0 );

							dxfDoc2.Save( current_dxf_file_dir +@"\"+ current_dxf_file_name );
							ficheros_generados.Add( "Generado "+ current_dxf_file_dir+ @"\"+ current_dxf_file_name );
							veces++;

							dxfDoc2 = DxfDocument.Load(Template_path_abs);   

							content_map_etiq_texto.Clear();
							content_map_etiq_texto.AppendFormat("{0}{1:d3}0", prefijo, ind_hoja+veces);
							current_dxf_file_name = content_map_etiq_texto+".dxf";
							map_etiq_texto["a26"] = content_map_etiq_texto.ToString();
				            ReemplazaTextosDXF( dxfDoc2, etiqueta_texto, 0);
				            ReemplazaTextosDXF( dxfDoc2, map_etiq_texto, veces+1);

                            dxfDoc2.RemoveEntity( LocalizaDiagonalRoja(dxfDoc2) );

							List<string> lt_index_svg = new List<string>(text_celda0);
							content_cel_0.Clear();
							content_cel_0.AppendFormat("SN_{0}", index_svgs.Count.ToString().PadLeft( 2, '0') ); //Ejemplo: SN_03
							lt_index_svg[0] = content_cel_0.ToString();
							index_svgs.Add(lt_index_svg);

							cell5_value = current_dxf_file_dir + @"\"+current_dxf_file_name;
							cell5_value = cell5_value.Remove( 0, EldeRo.EldeRo.path_dir_XLS_Listings.Length);
				            absorvibles_1erNivel_ruta = cell5_value.Split(@"\".ToCharArray()).First();
				            cell5_value = cell5_value.Remove( 0, absorvibles_1erNivel_ruta.Length);
							lt_index_svg[4] = cell5_value;


				            text_busy_dxf.PonLinea( ind_lin+1, "\t\t "+current_dxf_file_dir + @"\"+current_dxf_file_name);
				            text_busy_dxf.PonLinea( ind_lin+2, "");
				            text_busy_dxf.PonLinea( ind_lin+3, "");
				            update_dxf( text_busy_dxf.ToString() );

							linea_top_to_ins = 6;
							posicion_H_comienza_a_insertar = xi+incremento;
							ancho_caja_hoja_procesandose = ( xf - posicion_H_comienza_a_insertar ) / linea_top_to_ins;
							ancho_caja_hoja_procesandose -= incremento; //Espacio entre columnas
							pos_x_caja = posicion_H_comienza_a_insertar;
							acc = 0;
							ind_columna = 0;

							tabla_z = ObtenTablaDXFGrafico( hmido, ind_hmido, avg_char_width3, ancho_caja_hoja_procesandose, alto_rest );
						} else {
							acc = 0;
							pos_x_caja += ancho_caja_hoja_procesandose+incremento;
						}
					}

					// The single box sits at the top of the column, lowered by the height already
					// stacked there.
					ins_caja = new Insert( Block.Create( tabla_z[0].dxf_caja, BlockName.UniqueBlockName() ) );
					ins_caja.Position = new Vector3( pos_x_caja, yi+incremento+alto_rest-acc, 0 );

					dxfDoc2.AddEntity(ins_caja);

					acc += tabla_z[0].offset_vert + incremento;
				}
			}

			// On the final sheet, a23 shows "-" when this is the last page, and the next sheet
			// number otherwise.
			map_etiq_texto_ciclico["a22"] = (ind_hoja+veces).ToString() ;
            if( ultimo  ) {
    			map_etiq_texto_ciclico["a23"] = "-";
            } else {
    			map_etiq_texto_ciclico["a23"] = (ind_hoja+veces+1).ToString();
            }
            ReemplazaTextosDXF( dxfDoc2, map_etiq_texto_ciclico, 0 );

			dxfDoc2.Save( current_dxf_file_dir +@"\"+ current_dxf_file_name );
			ficheros_generados.Add( "Generado "+ current_dxf_file_dir+ @"\"+ current_dxf_file_name );
			veces++;

			// Counts every sheet saved, including the drawing-only sheet of SLD and position
			// pages.
			return veces;
		}



		/// <summary>
		/// True only when the element has an objId, that id resolves to a data object on the page,
		/// and the object's stereotype contains "tBUTTON".
		/// </summary>
		static private bool EsBoton( SVG svg_pag, ElementoBaseDibujo ebd ) {
			if( String.IsNullOrEmpty ( ebd.objId ) == true) {
				return false;
			}
			HMIDataObject hmido = HMIDataObjMngr.GetHMIDataObjectByID( svg_pag, ebd.objId );
			if( hmido == null) {
				return false;
			}
			if( hmido.Stereotype.Contains ( "tBUTTON" ) == true ) {
				return true;
			}
			return false;
		}



		/// <summary>
		/// Returns the data object whose element gets a number label, or null. Elements without an
		/// id or without an object get no label, and neither does the IRV background. On SLD pages,
		/// only elements whose id gives no first part under SplitHMIDOReference are labelled.
		/// </summary>
		static private HMIDataObject EsElementoAEtiquetar( SVG svg_pag, ElementoBaseDibujo ebd ) {
			if( String.IsNullOrEmpty ( ebd.objId ) == true) {
				return null;
			}
			HMIDataObject hmido = HMIDataObjMngr.GetHMIDataObjectByID( svg_pag, ebd.objId );
			if( hmido == null) {
				return null;
			}

			if( hmido.Stereotype == Constants.bckGrndStereotypeIRV) {
                return null;
			}

			if( svg_pag.IsSLD == false) { // Si no es SLD todos elementos entran
				return hmido;
			}

			string hmi_do_name_part0 = null;
			string hmi_do_name_part1 = null;
			CYMEMEX_HMI_Misc.SplitHMIDOReference( ebd.objId, ref hmi_do_name_part0, ref hmi_do_name_part1 );
			if( hmi_do_name_part0 == null ) { // Si es SLD y el elemento no es dinámico, este entra porque es del diagrama
				return hmido;
			}

			return null;
		}



		/// <summary>
		/// Non-SLD pages draw every element. On SLD pages an element is drawn when its id gives no
		/// first part. Otherwise the first part selects another SVG of the same HMI, the second
		/// part selects an element in it, and the element is drawn only if that element's onSLD is
		/// the string "true"; excluded elements are traced.
		/// </summary>
		static private bool EsElementoADibujar( SVG svg, ElementoBaseDibujo ebd ) {
			string hmi_do_name_part0 = null;
			string hmi_do_name_part1 = null;
			CYMEMEX_HMI_Misc.SplitHMIDOReference( ebd.objId, ref hmi_do_name_part0, ref hmi_do_name_part1 );

			if( svg.IsSLD == false) {
				return true;
			}

			if( hmi_do_name_part0 == null ) {
				return true;
			}

			if( HMIDataObjMngr.GetElementoBaseDibujoByRefOBJ( svg.getHMI().GetSVGByID( hmi_do_name_part0 ), hmi_do_name_part1 ).onSLD == "true" )
			{
				return true;
			}
			TracerScreen.WriteLine("EXCLUIDO de SLD ElementoBaseDibujo.ID={0}", ebd.objId );
			return false;
		}
	}
}
