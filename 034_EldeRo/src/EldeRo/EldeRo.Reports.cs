using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using LorreTec;
using Excel = Microsoft.Office.Interop.Excel;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace EldeRo
{
    public partial class EldeRo
    {
        /// <summary>
        /// Lines of the progress text: 0 the kind of report, 1 the device, 2 to 8 what the
        /// generators write.
        /// </summary>
        private const int LineasTextoBusy = 9;

        /// <summary>
        /// Generates the XLS listings through one Excel session, one document per selected item,
        /// then the DXF drawings when there are any. The Ctrl+Alt+Z chord (control) also traces
        /// first-chance exceptions and lists the reasons for every document that was not fully
        /// generated.
        /// </summary>
        private void Reports_xls(string dir_current_listados_time, List<tp_ied> l_tp_ied_xls, List<tp_ied> l_tp_ied_dxf, bool control,
            Dictionary<int, string>[] m_dic_tp_ied)
        {
            if (control)
                AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
            Excel.Application app = null;
            System.Windows.Forms.Form ventana = null;
            try
            {
                app = new Excel.Application();
                app.Visible = false;
                TextoBusy text_busy_xls = new TextoBusy(Enumerable.Repeat(string.Empty, LineasTextoBusy).ToList());
                text_busy_xls.PonLinea(0, "XLS");
                ventana = AbreVentanaProgreso();
                for (int i = 0; i < l_tp_ied_xls.Count; i++)
                {
                    tp_ied t_i = l_tp_ied_xls[i];
                    // Each item starts as not generated; the generator marks it yes once saved, or
                    // partial when some value could not be resolved.
                    t_i.generado_documento = xbool.no;
                    text_busy_xls.PonLinea(1, string.Format("{0}/{1} {2}", i + 1, l_tp_ied_xls.Count, t_i.ied.Desc));
                    update(text_busy_xls.ToString());
                    try
                    {
                        AlneVio.EldeRo_xls.Reporte_xls(app, t_i, dir_current_listados_time, update, text_busy_xls);
                    }
                    catch (Exception ex)
                    {
                        t_i.generado_documento = xbool.no;
                        t_i.Informe += "\t" + ex.Message + "\n";
                        TracerScreen.WriteLine("Reporte_xls {0}: {1}", t_i.path_listado_destino, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Excel could not be started: nothing can be listed.
                MessageBox.Show(ex.Message, "XLS", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }
            finally
            {
                if (app != null)
                {
                    app.Quit();
                    if (Marshal.IsComObject(app))
                        Marshal.FinalReleaseComObject(app);
                }
                CierraVentanaProgreso(ventana);
                if (control)
                    AppDomain.CurrentDomain.FirstChanceException -= CurrentDomain_FirstChanceException;
            }

            string resultado = control ? ToErrorsAndWarningsVerbose(l_tp_ied_xls) : string.Join("\n", ToErrorsAndWarnings(l_tp_ied_xls));
            MessageBox.Show(resultado, "XLS", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

            if (l_tp_ied_dxf.Count != 0)
                Reports_dxf(dir_current_listados_time, l_tp_ied_dxf, control, m_dic_tp_ied);
        }

        /// <summary>
        /// Generates the DXF drawings of the items whose templates pass Filtra_templates_invalidos,
        /// each with the title-block data the user gave it (m_dic_tp_ied, in the order of
        /// l_tp_ied_dxf). Items go by device, family and page kind (Regular before Index before
        /// Cover), so each index page finds the entries of its regular pages. Ends listing every
        /// file generated and every item left out.
        /// </summary>
        private void Reports_dxf(string dir_current_listados_time, List<tp_ied> l_tp_ied_dxf, bool control, Dictionary<int, string>[] m_dic_tp_ied)
        {
            if (control)
                AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
            List<string> ficheros_generados = new List<string>();
            System.Windows.Forms.Form ventana = null;
            try
            {
                List<tp_ied> validos = Filtra_templates_invalidos(l_tp_ied_dxf, ficheros_generados);
                validos.Sort(Compare_tp_ied_by_ied_and_path_listado_destino);
                Dictionary<string, List<List<string>>> dicc_indices = new Dictionary<string, List<List<string>>>();
                TextoBusy text_busy_dxf = new TextoBusy(Enumerable.Repeat(string.Empty, LineasTextoBusy).ToList());
                text_busy_dxf.PonLinea(0, "DXF");
                ventana = AbreVentanaProgreso();
                for (int i = 0; i < validos.Count; i++)
                {
                    tp_ied t_i = validos[i];
                    text_busy_dxf.PonLinea(1, string.Format("{0}/{1} {2} {3}", i + 1, validos.Count, t_i.ied.Desc, t_i.path_listado_destino));
                    update(text_busy_dxf.ToString());
                    try
                    {
                        EldeRo_dxf.Reporte_dxf(dicc_indices, t_i, dir_current_listados_time, update, text_busy_dxf, ficheros_generados,
                            m_dic_tp_ied[l_tp_ied_dxf.IndexOf(t_i)]);
                    }
                    catch (Exception ex)
                    {
                        ficheros_generados.Add(UITextLookupConverter.Traduccion("MsgNotGenerated") + " " + t_i.path_listado_destino + ": " + ex.Message);
                        TracerScreen.WriteLine("Reporte_dxf {0}: {1}", t_i.path_listado_destino, control ? ex.ToString() : ex.Message);
                    }
                }
            }
            finally
            {
                CierraVentanaProgreso(ventana);
                if (control)
                    AppDomain.CurrentDomain.FirstChanceException -= CurrentDomain_FirstChanceException;
            }
            MessageBox.Show(string.Join("\n", ficheros_generados), "DXF", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// A small window over the main one showing the progress text; update writes into it.
        /// </summary>
        private static System.Windows.Forms.Form AbreVentanaProgreso()
        {
            System.Windows.Forms.Form ventana = new System.Windows.Forms.Form();
            ventana.Text = UITextLookupConverter.Traduccion("MsgData");
            ventana.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            ventana.ControlBox = false;
            ventana.ShowInTaskbar = false;
            ventana.ClientSize = new System.Drawing.Size(700, 220);
            System.Windows.Forms.Label texto = new System.Windows.Forms.Label();
            texto.Dock = System.Windows.Forms.DockStyle.Fill;
            texto.Parent = ventana;
            CustomDataDxf.SetOwner(ventana, System.Windows.Application.Current.MainWindow);
            ventana.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            ventana.Show();
            update = s =>
            {
                texto.Text = s;
                texto.Refresh();
            };
            return ventana;
        }

        private static void CierraVentanaProgreso(System.Windows.Forms.Form ventana)
        {
            update = s => { };
            if (ventana != null)
                ventana.Close();
        }
    }
}
