/*
 * Holds shared static state and small data types for the EldeRo_xls partial class: a dictionary
 * from tag keys to lists of ElemXls entries, file name strings, a two-dimensional cell array with
 * row and column counters, and small records for positions, row increments, sized strings and
 * per-language text groups. ElemXls checks, when built, that its additional-info list has at least
 * the number of entries its kind needs, and reports the outcome through out parameters instead of
 * throwing. IMS reads an IED's type, model family and manufacturer, and writes a translated
 * message into the tp_ied report when the manufacturer cannot be read.
 */
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using sdf.XPath;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Resources;
using Cymemex.Common.ResourceLibrary.Translation;
using Translation = Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using Environment = System.Environment;
using FontStyle = System.Drawing.FontStyle;
using Path = System.IO.Path;
using Size = System.Drawing.Size;

namespace AlneVio
{
    public static partial class EldeRo_xls
    {
        public static string dicc_csv = "diccionario.csv";
        /// <summary>
        /// One dictionary entry: a key, a kind, an optional directory and a private copy of the
        /// extra info strings, which are checked against a minimum count for the kind.
        /// </summary>
        public class ElemXls
        {
            public string clave;
            public string path_dir;
            public TipoElemXls tipo_xls;
            public List<string> inf_adic;

            /// <summary>
            /// All fields are assigned before the count check, so even a failing entry is fully
            /// populated and callers must test res. For example, LIST_TEXT_N with three extra
            /// strings gives expected 5 and res false. A null l_inf_adic throws
            /// ArgumentNullException when the list is copied.
            /// </summary>
            public ElemXls(string clave, string path_dir, TipoElemXls tipo_xls, List<string> l_inf_adic, out bool res, out int expected)
            {
                // Stays -1 only for a kind that the switch does not list, because the default
                // branch never sets it.
                expected = -1;
                this.clave = clave;
                this.path_dir = path_dir;        // puede ser nulo si no interesa
                this.tipo_xls = tipo_xls;
                // The list is copied, so later changes to the caller's list do not reach this
                // entry.
                inf_adic = new List<string>(l_inf_adic);
                int a = l_inf_adic.Count;
                res = true;
                switch (tipo_xls)
                {
                    // These kinds and INSTANCE need no extra strings, so res stays true whatever
                    // the count.
                    case TipoElemXls.INDEX:
                    case TipoElemXls.FILENAME:
                    case TipoElemXls.DATE:
                        {
                            expected = 0;
                        }
                        break;
                    case TipoElemXls.INSTANCE:
                        expected = 0;
                        break;
                    case TipoElemXls.VALUE:
                    case TipoElemXls.BLOCK_IED_TEXT_FIELD:
                        {
                            expected = 1;
                            // Fewer strings than expected fails and returns at once. Extra strings
                            // beyond the minimum are accepted and kept.
                            if (a < expected)
                            {
                                res = false;
                                return;
                            }
                        }
                        break;
                    case TipoElemXls.ITEM_TEXT:
                    case TipoElemXls.LIST_TEXT:
                        {
                            expected = 2;
                            if (a < expected)
                            {
                                res = false;
                                return;
                            }
                        }
                        break;
                    case TipoElemXls.LIST_TEXT_N:
                        {
                            expected = 5;
                            if (a < expected)
                            {
                                res = false;
                                return;
                            }
                        }
                        break;
                    case TipoElemXls.LIST_IED_TEXT:
                        {
                            expected = 5;
                            if (a < expected)
                            {
                                res = false;
                                return;
                            }
                        }
                        break;
                    case TipoElemXls.LIST_IED_TEXT_ITEM:
                        {
                            expected = 2;
                            if (a < expected)
                            {
                                res = false;
                                return;
                            }
                        }
                        break;
                    case TipoElemXls.LIST_IED_TEXT_ITEM_N:
                        {
                            expected = 5;
                            if (a < expected)
                            {
                                res = false;
                                return;
                            }
                        }
                        break;
                    case TipoElemXls.BLOCK_IED_TEXT:
                        {
                            expected = 3;
                            if (a < expected)
                            {
                                res = false;
                                return;
                            }
                        }
                        break;
                    case TipoElemXls.LIST_LN_TEXT:
                        {
                            expected = 3;
                            if (a < expected)
                            {
                                res = false;
                                return;
                            }
                        }
                        break;
                    case TipoElemXls.BLOCK_LIST_IED_TEXT:
                        {
                            expected = 2;
                            if (a < expected)
                            {
                                res = false;
                                return;
                            }
                        }
                        break;
                    // A kind not listed above is logged by its enum name, and expected is left at
                    // -1.
                    default:
                        {
                            res = false;
                            TracerScreen.WriteLine("enum {0} desconocido", System.Enum.GetName(typeof(TipoElemXls), tipo_xls));
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Starts as null, so any reader has to check for null before using it.
        /// </summary>
        public static Dictionary<string, List<ElemXls>> dicc_etiquetas_xls = null;
        public enum FormatoXML { formato_viejo, formato_nuevo };
        public static string XPath = "";
        public static string PathDiccionaryOld = "";
        public static string ied_id_Old = "";
        private class IMS
        {
            public string IEDType;
            private string Manufacturer;
            private string ModelFamily;
            /// <summary>
            /// res is only ever set to false here, so the caller has to pass it in as true. On
            /// failure the constructor returns before the trace line, and Manufacturer may be left
            /// unset.
            /// </summary>
            public IMS(EldeRo.tp_ied tp_ied, ref bool res)
            {
                // ModelFamily is written back into this same IED object, so the "CPT" default is
                // visible to anyone else holding it.
                Cymemex.Common.ICFDataManager.Models.IED ied = tp_ied.ied;
                string path = "%$.Header.Info.IEDInfo.TechnicalData.Identification.Manufacturer%";
                IEDType = ied.IEDType;
                if (string.IsNullOrEmpty(ied.ModelFamily))
                {
                    ied.ModelFamily = "CPT";
                }
                ModelFamily = ied.ModelFamily;
                try
                {
                    // A missing element gives a null cast result, and reading _value from it
                    // throws. That case, a wrong element type and any lookup error all land in the
                    // catch block below.
                    Manufacturer = ((Attrib)DataOperators.GetReferencedElement(path, ied, false, true))._value;
                }
                catch (System.Exception)
                {
                    tp_ied.Informe = string.Format(Translation.UITextLookupConverter.Traduccion("ManufacturerNotValid"));
                    res = false;
                    return;
                }
                // A manufacturer that is present but empty fails separately from one that cannot
                // be read, and gets a different translated message.
                if (string.IsNullOrEmpty(Manufacturer))
                {
                    tp_ied.Informe = string.Format(Translation.UITextLookupConverter.Traduccion("ManufacturerNullOrEmpty") + Constants.NewLineLineFeedString + " " + Translation.UITextLookupConverter.Traduccion("Manufacturer") + ":");
                    res = false;
                    return;
                }
                TracerScreen.WriteLine("ims={0}", ToString());
            }

            /// <summary>
            /// Joins the three fields with backslashes: type "A", manufacturer "B" and family "C"
            /// give A\B\C. A null field becomes an empty segment.
            /// </summary>
            public override string ToString()
            {
                return IEDType + "\\"
					+ Manufacturer + "\\"
                + ModelFamily;
            }
        }
        /// <summary>
        /// Starts as null, and the two counters start at zero.
        /// </summary>
        private static object[,] cellValues = null;
        private static int n_rows = 0;
        private static int n_columns = 0;
        private static string resources_todos_xls = "Resources_todos_los_idiomas.xls";
        private static string textosrelay_todos_xls = "RelayTexts_todos_los_idiomas.xls";
        private static string todos_00nn_d_idm_xls = "todos_00nn_d_idm.xls";
        private static string todos_00nn_e_idm_xls = "todos_00nn_e_idm.xls";

        private class ied_id_name
        {
            public string ied_id;
            public string ied_name;

            public ied_id_name(string id, string name)
            {
                ied_id = id;
                ied_name = name;
            }
        }
        /// <summary>
        /// A struct, so assigning it or passing it copies all four floats.
        /// </summary>
        private struct top_left
        {
            public float top;
            public float left;
            public float height;
            public float width;
            public top_left(float top, float left, float height, float width)
            {
                this.top = top;
                this.left = left;
                this.height = height;
                this.width = width;
            }
        }
        private class incrs
        {
            public int incr_filas_origen;
            public int incr_filas_destino;
            public incrs(int incr_filas_origen, int incr_filas_destino)
            {
                this.incr_filas_origen = incr_filas_origen;
                this.incr_filas_destino = incr_filas_destino;
            }
        }
        /// <summary>
        /// The one-argument constructor uses "*" for both family and sub-family.
        /// </summary>
        private class efs
        {
            string etiqueta;
            string familia;
            string sub_familia;

            public efs(string etiqueta)
            {
                this.etiqueta = etiqueta;
                this.familia = "*";
                this.sub_familia = "*";
            }
            public efs(string etiqueta, string familia, string sub_familia)
            {
                this.etiqueta = etiqueta;
                this.familia = familia;
                this.sub_familia = sub_familia;
            }
        }
        /// <summary>
        /// tam defaults to -1 when the caller gives no size.
        /// </summary>
        private class string_tam
        {
            public string m_str;
            public int tam;
            public string_tam(string m_str, int tam = -1)
            {
                this.m_str = m_str;
                this.tam = tam;
            }
        }
        /// <summary>
        /// Orders by m_str only, using the culture-sensitive string CompareTo, and ignores tam. It
        /// throws if x or x.m_str is null.
        /// </summary>
        private class string_tam_comparer : IComparer<string_tam>
        {
            public int Compare(string_tam x, string_tam y)
            {
                return x.m_str.CompareTo(y.m_str);
            }
        }
        private class int_tam
        {
            public int m_int;
            public int tam;
            public int_tam(int m_int, int tam = -1)
            {
                this.m_int = m_int;
                this.tam = tam;
            }
        }
        /// <summary>
        /// Orders by m_int only and ignores tam. The sign of the difference gives the order, for
        /// example 3 against 7 gives -4, so 3 sorts first.
        /// </summary>
        private class int_tam_comparer : IComparer<int_tam>
        {
            public int Compare(int_tam x, int_tam y)
            {
                return x.m_int - y.m_int;
            }
        }

        /// <summary>
        /// A struct holding a key, a text value and a size. Copies are independent.
        /// </summary>
        private struct Terna
        {
            public string clave;
            public string valor;
            public int tamanio;
            public Terna(string clave, string valor, int tamanio)
            {
                this.clave = clave;
                this.valor = valor;
                this.tamanio = tamanio;
            }
        }
        /// <summary>
        /// The constructor creates the five lists empty, and linea_final stays null until it is
        /// set.
        /// </summary>
        private class Midioma_d
        {
            public string nombre_idioma;
            public string linea_final;
            public List<Terna> textos_generales;
            public List<Terna> magnitudes;
            public List<Terna> sucesos;
            public List<Terna> seniales;
            public List<Terna> textos_mmi;

            public Midioma_d(string nombre_idioma)
            {
                this.nombre_idioma = nombre_idioma;
                textos_generales = new List<Terna>();
                magnitudes = new List<Terna>();
                sucesos = new List<Terna>();
                seniales = new List<Terna>();
                textos_mmi = new List<Terna>();
            }
        }

        /// <summary>
        /// The constructor creates the three text lists empty, and linea_final stays null until it
        /// is set.
        /// </summary>
        private class Midioma_e
        {
            public string nombre_idioma;
            public string linea_final;
            public List<Terna> textos_e_zivercom_plus;
            public List<Terna> textos_e_minolio;
            public List<Terna> textos_e_lm;

            public Midioma_e(string nombre_idioma)
            {
                this.nombre_idioma = nombre_idioma;
                textos_e_zivercom_plus = new List<Terna>();
                textos_e_minolio = new List<Terna>();
                textos_e_lm = new List<Terna>();
            }
        }
    }
}
