/*
 * Nested data types for the DXF drawing generator: boxes that carry a DXF fragment with either a
 * size or a vertical offset, one output page built from a template, an attribute classifier, a
 * block-name counter and small record types. A DxfDocPath constructor loads the template, fills
 * title-block tags, reads the bounds of the line returned by LocalizaDiagonalRoja as the drawing
 * area, then removes that line. It also sets the shared current_dxf_file_dir, so code running
 * afterwards sees the folder of the most recently built page.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using netDxf;
using netDxf.Tables;
using netDxf.Blocks;
using System.Runtime.CompilerServices;
using Point = System.Windows.Point;
using Line = netDxf.Entities.Line;
using Image = System.Drawing.Image;
using Cymemex.Common.ICFDataManager;
using Microsoft.Win32;
using Cymemex.Common.ICFDataManager.Models;
using HMIDO = Cymemex.Common.ICFDataManager.Models.HMIDataObject;
using Color = System.Drawing.Color;
using Cymemex.Common.TracerScreen;
using System.ComponentModel.Design;
using Application = System.Windows.Application;
using Brushes = System.Windows.Media.Brushes;
using WinMessageBox = System.Windows.MessageBox;
using System.Windows.Documents;

#endregion

namespace LorreTec {
    public static partial class EldeRo_dxf {
        #region Estructuras de datos

        public partial struct LinLed {
            /// <summary>
            /// Column header strings for a LinLed table; as static fields they are shared, and
            /// since they are not readonly, any code can change them for all users.
            /// </summary>
            public static string cab_numero = "Nº";
            public static string cab_etiqueta = "ETIQUETA";
            public static string cab_nombre_id = "NOMBRE_ID";
            public static string cab_senial = "SENIAL";
            public static string cab_alarma = "ALARMA";
            public static string cab_negada = "NEGADA";
        }


        // Caja genérica, aporta un dxf (trozo de dibujo) y el ancho y alto que ocupa
        private class CajaDxfGenerica {
            public DxfDocument dxf_caja;

            public double ancho;
            public double alto;

            /// <summary>
            /// Starts with an empty document and zero width and height; these keep those values
            /// until other code assigns them.
            /// </summary>
            public CajaDxfGenerica() {
                dxf_caja = new DxfDocument();
                ancho = 0;
                alto = 0;
            }
        }

        private class DxfDocPath {
            public System.Drawing.Size size_canvas; // en píxeles, depende donde está el fichero de explorador de windows que se usa en SIPCO
            public DxfDocument dxf_canvas;
            public Rect rect_diag_roja;
            public DxfDocument dxf_completo;
            public string desc;
            public string path_dxf;

            /// <summary>
            /// Works out the page's file name and its tag texts from ind_pag and tot_pags before
            /// loading the template, so that all replacements are done in one pass.
            /// </summary>
            public DxfDocPath(string Template_path_abs, string dir_current_listados_time_IEDName_path_listado_destino,
                              int ind_pag, int tot_pags, string prefijo, Dictionary<string, string> etiqueta_texto) {
                // With ind_pag 0, i is 2, so the first diagram page is numbered 02.
                int i = ind_pag + 2; // añade 2 porque las 02 y 01 son la portada y el indice

                Dictionary<string, string> etiqueta_texto_moremore =
                    new Dictionary<string, string>();

                StringBuilder sb = new StringBuilder();
                // With prefix "P" and i = 2, this gives "P0020" and the file "P0020.dxf"; the
                // trailing 0 is literal, not part of the number.
                sb.AppendFormat("{0}{1:d3}0", prefijo, i);
                
                string name_dxf = sb?.ToString() + ".dxf";

                // Tag a26 receives the same name without the extension.
                etiqueta_texto_moremore.Add("a26", sb.ToString());

                string nombre_esquema = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgSIPCO");
                desc = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgSIPCODiagram");
                // The first page keeps the plain texts; with ind_pag 1, the name and description
                // get the suffix " #1".
                if (ind_pag != 0) {
                    nombre_esquema = nombre_esquema + " #" + ind_pag;
                    desc = desc + " #" + ind_pag;
                }

                etiqueta_texto_moremore.Add("a19", nombre_esquema); // "SIPCO"
                etiqueta_texto_moremore.Add("a20",
                                            desc); // "Diagrama unifilar de subestación para posiciones de líneas y transformadores"

                StringBuilder sb1 = new StringBuilder();
                // a22 holds this page's two-digit number, such as "02" for ind_pag 0.
                sb1.AppendFormat("{0:d2}", i);
                etiqueta_texto_moremore.Add("a22", sb1.ToString());

                StringBuilder sb2 = new StringBuilder();
                sb2.AppendFormat("{0:d2}", (i + 1));
                // a23 holds the next page number, or "-" on the last page; with tot_pags 3,
                // ind_pag 2 gets "-" and ind_pag 1 gets "04".
                if (ind_pag == tot_pags - 1)
                    etiqueta_texto_moremore.Add("a23", "-");
                else
                    etiqueta_texto_moremore.Add("a23", sb2.ToString());

                current_dxf_file_dir = dir_current_listados_time_IEDName_path_listado_destino;
                dxf_completo = DxfDocument.Load(Template_path_abs);
                // Union drops only identical key and value pairs, so a caller tag that reuses a26,
                // a19, a20, a22 or a23 with different text makes ToDictionary throw on the
                // duplicate key.
                ReemplazaTextosDXF(dxf_completo,
                                   Enumerable.ToDictionary(Enumerable.Union(etiqueta_texto, etiqueta_texto_moremore), k => k.Key, v => v.Value), 0);

                Line dl_roja = LocalizaDiagonalRoja(dxf_completo);
                // The endpoints may run in either direction; taking the min and max gives a
                // rectangle with non-negative width and height.
                double min_x = Math.Min(dl_roja.StartPoint.X, dl_roja.EndPoint.X);
                double max_x = Math.Max(dl_roja.StartPoint.X, dl_roja.EndPoint.X);
                double min_y = Math.Min(dl_roja.StartPoint.Y, dl_roja.EndPoint.Y);
                double max_y = Math.Max(dl_roja.StartPoint.Y, dl_roja.EndPoint.Y);

                rect_diag_roja = new Rect(min_x, min_y, max_x - min_x, max_y - min_y);

                // The line is removed only after its bounds have been read into rect_diag_roja.
                dxf_completo.RemoveEntity(dl_roja);

                // The prefix is added after the tags are filled, so a20 keeps the text without the
                // prefix.
                desc = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgSIPCO") + "-" + desc;

                path_dxf = current_dxf_file_dir + "\\" + name_dxf;

                // The canvas size is fixed at 1024 by 768 regardless of the template, and the
                // canvas document starts empty.
                size_canvas = new System.Drawing.Size(1024, 768);
                dxf_canvas = new DxfDocument();
            }
        }

        private struct RectHMIDO {
            public Rect m_r;
            public HMIDO m_hmido;

            public RectHMIDO(Rect r, HMIDO hmido) {
                m_r = r;
                m_hmido = hmido;
            }
        }


        // Caja class, aporta un dxf (trozo de dibujo) y un offset vertical para permitir
        // dejar un buen espacio entre las cajas dxf. Todo ello para
        // hacer posible el encaje de puzles
        private class Caja {
            public DxfDocument dxf_caja;

            public double offset_vert;

            public Caja() {
                dxf_caja = new DxfDocument();
                offset_vert = 0;
            }
        }

        private static class BlockName {
            private static int number;

            /// <summary>
            /// Returns the current count and then increments it, giving "0_bloque", "1_bloque" and
            /// so on; the counter is shared by all callers and restarts at 0 with each process.
            /// </summary>
            public static string UniqueBlockName() {
                string name = number.ToString() + "_bloque";
                number++;
                return name;
            }
        }

        private class AttribInfo {
            private double ancho;
            private string desc;
            private string value;

            public TipoAttribInfo? t_a_i;

            private bool es_imagen;
            private bool es_color;

            public Attrib attrib_local;
            public List<string> cads_desc = new List<string>();
            public List<string> cads_val = new List<string>();

            /// <summary>
            /// Sorts the attribute into a layout kind: image and colour stereotypes decide alone;
            /// otherwise text that splits into several pieces, or whose single line is wider than
            /// the block, becomes MultiplesLineas.
            /// </summary>
            public AttribInfo(Attrib attrib, double ancho) {
                this.attrib_local = attrib;
                this.ancho
                    = ancho; // ancho en metros del ancho del bloque que va a contener a este Attrib, para que quepa todo bien y no se sobreponga nada

                // A tImage stereotype, or one beginning with EnumImageType, marks an image; a null
                // Stereotype would throw at StartsWith.
                if (attrib.Stereotype == "tImage" || attrib.Stereotype.StartsWith("EnumImageType")) es_imagen = true;
                if (attrib.Stereotype == "tColor") es_color = true;

                desc = attrib.Desc + ":";
                value = EldeRo.EldeRo.TextFromAttrib(attrib);

                // The description and the value are each split against the block width; the
                // results replace the empty initial lists.
                desc = ReplicaCadena(desc, 1);
                cads_desc = TroceaCadena(desc, ancho, 0);
                value = ReplicaCadena(value, 1);
                cads_val = TroceaCadena(value, ancho, 0);

                if (es_imagen) {
                    t_a_i = TipoAttribInfo.UnaLineaConImagen;
                } else if (es_color) {
                    t_a_i = TipoAttribInfo.UnaLineaConColor;
                } else if (cads_desc.Count > 1 || cads_val.Count > 1) {
                    t_a_i = TipoAttribInfo.MultiplesLineas;
                } else {
                    // Relies on both lists having at least one piece. For example, with ancho 40,
                    // a width of 25 is more than 20, giving UnaLinea; a width of 15 gives
                    // MediaLinea.
                    SizeF sf = TracerScreen.MeasureString(cads_desc[0] + " " + cads_val[0],
                                                          new System.Drawing.Font("ROMANS", 1.5f), 0);
                    if (sf.Width > ancho) {
                        t_a_i = TipoAttribInfo.MultiplesLineas;
                    } else if (sf.Width > ancho / 2) {
                        t_a_i = TipoAttribInfo.UnaLinea;
                    } else {
                        t_a_i = TipoAttribInfo.MediaLinea;
                    }
                }
            }
        }

        public enum ICD {
            izq,
            centro,
            der
        }

        /// <summary>
        /// Set by AttribInfo: the image and colour kinds come from the stereotype alone, and the
        /// other kinds come from the measured text width.
        /// </summary>
        public enum TipoAttribInfo {
            MediaLinea,
            UnaLinea,
            UnaLineaConImagen,
            UnaLineaConColor,
            MultiplesLineas
        }

        /// <summary>
        /// Being a struct, a copy duplicates these fields but still refers to the same Bitmap,
        /// BitmapData and byte array.
        /// </summary>
        public struct Bitmp_y_mas {
            public Bitmap m_bmp;
            public BitmapData data;
            public byte[] mem_data_bmp;
        }

        private struct DatosGen {
            public string ConfigName;
            public string ConfigVersion;
            public string ConfigChecksum;
        }

        #endregion
    }
}
