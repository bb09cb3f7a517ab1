/*
 * Implements a Prism module that reacts to a report event by letting the user pick report items in
 * a dialog, flattening the chosen group tree into tp_ied entries and splitting them by template
 * extension into spreadsheet and drawing jobs for Reports_xls or Reports_dxf. The constructor
 * subscribes Reportes to ConfigReportEvent on the UI thread. Reportes calls ShowMainWindow, which
 * calls TrazaGrupo recursively to build each entry's destination path. Static helpers resolve
 * '%'-wrapped reference paths to DataUnit elements and turn attributes into text, recording
 * failures in a tp_ied's generado_documento and Informe when one is passed. Folder paths and the
 * random generator are static, shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cymemex.Common.TracerScreen;
using Microsoft.Practices.Prism.Events;
using System.Windows;

using EldeRo.ViewModels;
using EldeRo.Views;

using Cymemex.Common.Infrastructure.DependencyInjection;

using Microsoft.Practices.Prism.Modularity;

using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary;
using Microsoft.Practices.Unity;
using System.IO;
using Cymemex.Common.ICFDataManager.Operators;

using Bitmap = System.Drawing.Bitmap;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Graphics = System.Drawing.Graphics;

using MessageBox = Xceed.Wpf.Toolkit.MessageBox;
using LorreTec;
using AlneVio;

using System.Media; //for SystemSounds

using Keyboard = System.Windows.Input.Keyboard;
using System.Runtime.ExceptionServices;

namespace EldeRo
{
    [Module(ModuleName = "EldeRo", OnDemand = true)]
    public partial class EldeRo : IModule
    {
        /// <summary>
        /// One generator shared by every CreateString call, so successive calls continue a single
        /// sequence instead of each seeding its own.
        /// </summary>
        private static Random rd = new Random();

        /// <summary>
        /// Elige un string de longitud definida aleatoriamente.
        /// </summary>
        /// <param name="stringLength"></param>
        /// <returns></returns>
        private static string CreateString(int stringLength)
        {
            // Each output character is drawn uniformly by index from this set, with repetition
            // allowed.
            const string allowedChars = "ABCabcfghij0123!@$?_-ÜÇ}";
            // A length of 0 yields an empty string; a negative length makes the array allocation
            // throw.
            char[] chars = new char[stringLength];

            for (int i = 0; i < stringLength; i++)
            {
                // Next's upper bound is exclusive, so the index always stays within the set.
                chars[i] = allowedChars[rd.Next(0, allowedChars.Length)];
            }

            return new string(chars);
        }

        /// <summary>
        /// Resolved once in the constructor from the Unity container and kept for the module's
        /// lifetime.
        /// </summary>
        IEventAggregator eventAggregator;

        /// <summary>
        /// These paths are computed once when the type is initialised, from Constants; changing
        /// Constants at run time does not update them.
        /// </summary>
        public static string path_dir_Dictionaries = Constants.ModelsDatabaseFolder;
        /// <summary>
        /// Template folder, built as the models folder plus the common and lists subfolders;
        /// Reportes creates it if it is missing.
        /// </summary>
        public static string path_dir_Templates = Constants.ModelsDatabaseFolder + Constants.CommonFolderNameStr + "\\" + Constants.ListsFolderNameStr;
        public static string path_dir_Templates_DXFs = Constants.ModelsDatabaseFolder + Constants.CommonFolderNameStr + "\\" + Constants.DXFsFolderNameStr;

        /// <summary>
        /// Root for report output; each run of Reportes writes under a timestamped subfolder of it.
        /// </summary>
        public static string path_dir_XLS_Listings = Constants.MyDocumentsDataFolder + "XLS_listing\\";

        public EldeRo()
        {
            TracerScreen.WriteLine("1-EldeRo()");
            // The aggregator must be resolved before the subscription below can be made.
            this.eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();

            // Reportes runs on the UI thread because it opens modal dialogs and reads keyboard
            // state; passing true keeps a strong reference, so the module instance is not
            // collected while the subscription lasts.
            this.eventAggregator.GetEvent<ConfigReportEvent>().Subscribe(Reportes, ThreadOption.UIThread, true);
            TracerScreen.WriteLine("2-EldeRo()");
        }


        /// <summary>
        /// Deliberately empty; all wiring happens in the constructor, which runs when the module is
        /// created.
        /// </summary>
        public void Initialize()
        {

        }

        public delegate void UpdateDelegate(string s);

        /// <summary>
        /// Static status callback taking a message; it starts out null, so any caller has to check
        /// before invoking it.
        /// </summary>
        public static UpdateDelegate update = null;

        /// <summary>
        /// Gives the literal text "null" for trace output instead of an empty string.
        /// </summary>
        private static string NullableStringToString(string m_s)
        {
          if (m_s == null)
          {
            return "null";
          }
          return m_s.ToString();
        }

        /// <summary>
        /// Orders entries by IED Id, then by the third segment of path_listado_destino ascending,
        /// then by the fourth segment descending. For "\Graphics\Logic\Regular" the split gives "",
        /// "Graphics", "Logic", "Regular", so within one IED and one diagram kind the order is
        /// Regular, Index, Cover. Paths with fewer than four segments make the indexing throw.
        /// </summary>
        private static int Compare_tp_ied_by_ied_and_path_listado_destino(tp_ied tp_ied_1,
                                                                          tp_ied tp_ied_2)
        {
          int res1 = string.Compare(tp_ied_1.ied.Id, tp_ied_2.ied.Id, StringComparison.CurrentCulture);
          if (res1 != 0) {
            return res1;
          }

          string[] elems1 = tp_ied_1.path_listado_destino.Split("\\".ToArray());
          string[] elems2 = tp_ied_2.path_listado_destino.Split("\\".ToArray());
          res1 = string.Compare(elems1[2], elems2[2], StringComparison.CurrentCulture);
          if (res1 != 0) {
            return res1;
          }
          int res2 = string.Compare(elems1[3], elems2[3], StringComparison.CurrentCulture);
          return -res2;
        }

        /// <summary>
        /// Same idea as NullableStringToString, used for the nullable IsSelected flags in tracing.
        /// </summary>
        private static string NullableBoolToString(bool? m_bool)
        {
          if (m_bool == null)
          {
            return "null";
          }
          return m_bool.ToString();
        }

        /// <summary>
        /// Mensajes de ambos excels
        /// </summary>
        /// <param name="l_tp_ied"></param>
        /// <returns></returns>
        private static List<string> ToErrorsAndWarnings(List<tp_ied> l_tp_ied)
        {
          // Builds one line per entry: a translated status prefix followed by the destination
          // path. Entries whose generado_documento is none of yes, no or partial add nothing.
          List<string> errors = new List<string>();
          for (int i = 0; i < l_tp_ied.Count; i++) {
            switch (l_tp_ied[i].generado_documento) {
              case xbool.yes:
                errors.Add(UITextLookupConverter.Traduccion("Generated") + " " + l_tp_ied[i].path_listado_destino);
                break;
              case xbool.no:
                errors.Add(UITextLookupConverter.Traduccion("MsgNotGenerated") + " " + l_tp_ied[i].path_listado_destino);
                break;
              case xbool.partial:
                errors.Add(UITextLookupConverter.Traduccion("MsgPartiallyGenerated") + " " + l_tp_ied[i].path_listado_destino);
                break;
              default:
                break;
            }
          }
          return errors;
        }

        /// <summary>
        /// Verbose form of ToErrorsAndWarnings as a single string. Failed and partial entries also
        /// carry their accumulated Informe, and every reported entry is closed by a separator line.
        /// </summary>
        private string ToErrorsAndWarningsVerbose(List<tp_ied> l_tp_ied)
        {
          StringBuilder sb = new StringBuilder();
          for (int i = 0; i < l_tp_ied.Count; i++) {
            switch (l_tp_ied[i].generado_documento) {
              case xbool.yes:
                sb.AppendFormat(UITextLookupConverter.Traduccion("Generated") + " " + l_tp_ied[i].path_listado_destino);
                sb.Append("\n");
                sb.Append("------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------\n");
                break;
              case xbool.no:
                sb.AppendFormat(UITextLookupConverter.Traduccion("MsgNotGenerated") + " " + l_tp_ied[i].path_listado_destino);
                sb.Append("\n");
                sb.Append(l_tp_ied[i].Informe);
                sb.Append("------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------\n");
                break;
              case xbool.partial:
                sb.AppendFormat(UITextLookupConverter.Traduccion("MsgPartiallyGenerated") + " " + l_tp_ied[i].path_listado_destino);
                sb.Append("\n");
                sb.Append(l_tp_ied[i].Informe);
                sb.Append("------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------\n");
                break;
              default:
                break;
            }
          }
          return sb.ToString();
        }

        /// <summary>
        /// The ref argument carries the proposed output folder in and, only when the dialog is
        /// accepted, the folder chosen in the dialog back out. The result is null when the view
        /// model cannot be built or the dialog returns false. Otherwise it is the list of selected
        /// items, which may be empty.
        /// </summary>
        private List<tp_ied> ShowMainWindow(ref string dir_current_listados_time)
        {

          TracerScreen.WriteLine("1-ShowMainWindow()");
          MainViewModel vm;

          try {
            // Building the view model can throw on badly formatted input; the user is warned and
            // the caller receives null.
            vm = new MainViewModel();
          } catch (Exception exception) {
            MessageBox.Show(UITextLookupConverter.Traduccion("ErrorDeFormato") + "\r\n" + exception.Message, "",
                               System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            return null;
          }
          vm.DestinationFolder = dir_current_listados_time;

          MainView view = new MainView(vm);


          // ShowDialog returns bool?; only an explicit false ends here, so a null result still
          // proceeds.
          if (view.ShowDialog() == false)
          {
            return null;
          }
          List<tp_ied> l_tp_ied = new List<tp_ied>();

          TracerScreen.WriteLine("DestinationFolder={0}", vm.DestinationFolder);
          dir_current_listados_time = vm.DestinationFolder;

          // Each ReportData tuple supplies the IED in Item2 and its root group in Item3; each
          // group tree starts at level 0 with an empty path prefix.
          foreach (var t in vm.ReportData)
          {
            IED ied = t.Item2;
            IHFGroup ihf_data = t.Item3;
            l_tp_ied.AddRange(TrazaGrupo(0, ihf_data, ied, ""));
          }

          TracerScreen.WriteLine("---------------------------------------------------------------------------------------------------------");
          foreach (var t_i in l_tp_ied)
          {
            TracerScreen.WriteLine("1-t_i.path_listado_destino={0, -70}, t_i.Template_path_abs={1}", t_i.path_listado_destino, t_i.Template_path_abs);
          }
          TracerScreen.WriteLine("---------------------------------------------------------------------------------------------------------");
          // Every entry is traced before and after this filter so the log shows what was dropped;
          // only entries whose IsSelected equals true are kept.
          l_tp_ied = l_tp_ied.Where(x => x.IsSelected == true).ToList();
          foreach (var t_i in l_tp_ied)
          {
            TracerScreen.WriteLine("3-t_i.path_listado_destino={0, -70}, t_i.Template_path_abs={1}", t_i.path_listado_destino, t_i.Template_path_abs);
          }
          TracerScreen.WriteLine("---------------------------------------------------------------------------------------------------------");
          return l_tp_ied;
        }

/// <summary>
/// Walks one group depth first and returns one tp_ied per item. Items of this group come before
/// those of its subgroups. The destination path is the accumulated group Ids, then the items-group
/// Id, then the item Id, joined by backslashes. For example, a root group with Id "" and a child
/// group "Graphics" gives child items paths such as "\Graphics\Logic\Regular". nivel sets the trace
/// indentation and is stored in each entry.
/// </summary>
private List<tp_ied> TrazaGrupo(int nivel, IHFGroup ihf_data, IED ied, string path_Ids)
        {

          TracerScreen.WriteLine(nivel, "1-IHFGroup:" + ihf_data.Id + "," + ihf_data.desc + "," + NullableBoolToString(ihf_data.IsSelected));

          // A local copy of the string is extended, so sibling calls are unaffected.
          path_Ids += ihf_data.Id;

          List<tp_ied> l_tp_ied = new List<tp_ied>();

          foreach (IHFItemsGroup itemsGroup in ihf_data.ItemsGroups)
          {

            TracerScreen.WriteLine(nivel + 1, "2-IHFItemsGroup:" + itemsGroup.Id + "," + NullableStringToString(itemsGroup.DataSource) + "," + itemsGroup.Desc + "," + NullableBoolToString(itemsGroup.IsSelected));

            foreach (IHFItem ihf_item in itemsGroup.Items)
            {

              tp_ied t_i = new tp_ied(nivel, ihf_item.Template, ied, path_Ids + "\\" + itemsGroup.Id + "\\" + ihf_item.Id,
                                        ihf_item.IsSelected, itemsGroup.DataSource);

              l_tp_ied.Add(t_i);
              TracerScreen.WriteLine(nivel + 2, "3-IHFItem:{0, -20}, CurrentTemplate={1, -50}, ied.Desc={2}, path_desc={3}, IsSelected={4}", ihf_item.Desc, ihf_item.Template, ied.Desc, t_i.path_listado_destino, NullableBoolToString(ihf_item.IsSelected));
            }
          }

          foreach (IHFGroup sub_ihf_data in ihf_data.Groups)
          {
            // A backslash is added before the recursion so the child group's Id becomes the next
            // segment.
            l_tp_ied.AddRange(TrazaGrupo(nivel + 1, sub_ihf_data, ied, path_Ids + "\\"));
          }

          return l_tp_ied;
        }

        /// <summary>
        /// Entry point for ConfigReportEvent. A null payload opens the XML/Excel import-export
        /// window instead of building reports. With no ICF data loaded it only beeps.
        /// </summary>
        private void Reportes(InfoSource obj)
        {
          if (obj == null) {
            AlneVio.ExportImport_XML_Excel mw = new AlneVio.ExportImport_XML_Excel();
            mw.ShowDialog();
            return;
          }

          if (DataSource.ICF == null)
          {
            SystemSounds.Beep.Play();
            return;
          }
          // The folder name uses year_month_day hour_minute_second, so runs started in different
          // seconds write to separate folders.
          String dir_current_listados_time = path_dir_XLS_Listings + DateTime.Now.ToString("yyyy_MM_dd HH_mm_ss");
          // The dialog works on a copy, and the chosen folder is adopted further down only once
          // the selection is known to be non-empty.
          string dir_current_listados_time2 = dir_current_listados_time;


          var l_tp_ied = ShowMainWindow(ref dir_current_listados_time2);

          // True only when Ctrl, Alt and Z are all held while this check runs, just after the
          // dialog closes; the flag goes to the report routines unchanged.
          bool control = false;

              // CTRL, ALT y Z pulsadas
              if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) ||
                  Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
          {
              if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt) ||
              Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt))
              {
              if (Keyboard.IsKeyDown(System.Windows.Input.Key.Z))
                  control = true;
              }
          }

          // Null means the dialog was cancelled or failed, and the user has already been told, so
          // nothing more is shown.
          if (l_tp_ied == null)
          {
            return;
          }
          if (l_tp_ied.Count == 0)
          {
            System.Windows.Forms.MessageBox.Show(@"Ningún elemento válido seleccionado.");
            return;
          }

      dir_current_listados_time = dir_current_listados_time2;


          if (!Directory.Exists(path_dir_Templates))
          {
            Directory.CreateDirectory(path_dir_Templates);
            TracerScreen.WriteLine("Creado {0}??!!", path_dir_Templates);
          }

          TracerScreen.WriteLine("\n\n\n\n\n\n\n\n\n");
          TracerScreen.WriteLine("+r");
          TracerScreen.WriteLine("==================");
          TracerScreen.WriteLine("=====REPORTS()====");
          TracerScreen.WriteLine("==================");

      //---------------------------------------------
      // XLS!
      AlneVio.EldeRo_xls.dicc_etiquetas_xls = new Dictionary<string, List<AlneVio.EldeRo_xls.ElemXls>>();
      // The static label dictionary in EldeRo_xls is replaced by a new, empty one before
      // InicDiccEtiquetasXLS runs on every report run.
      TracerScreen.WriteLineTime("+InicDiccEtiquetasXLS()");
      AlneVio.EldeRo_xls.InicDiccEtiquetasXLS();
      TracerScreen.WriteLineTime("-InicDiccEtiquetasXLS()");

      // The extension test is exact and case-sensitive, so a template ending in ".XLS" lands in
      // neither list, and templates with any other extension are not processed.
      var l_tp_ied_xls = l_tp_ied.Where(x => Path.GetExtension(x.Template_path_abs) == ".xls").ToList();
      TracerScreen.WriteLine("+++Xls---------------------------------------------------------------------------------------------------");
      foreach (var t_i in l_tp_ied_xls)
      {
        TracerScreen.WriteLine("xls: t_i.ied.Name={0, -12}, t_i.verbose_desc_path={1, -70}, t_i.Template_path_abs={2}", t_i.ied.Name, t_i.path_listado_destino, t_i.Template_path_abs);
      }
      TracerScreen.WriteLine("---------------------------------------------------------------------------------------------------------");
      //dxf!

      var l_tp_ied_dxf = l_tp_ied.Where(x => Path.GetExtension(x.Template_path_abs) == ".dxf").ToList();
      TracerScreen.WriteLine("+++Dxf---------------------------------------------------------------------------------------------------");
      foreach (var t_i in l_tp_ied_dxf)
      {
        TracerScreen.WriteLine("dxf: t_i.ied.Name={0, -12}, t_i.verbose_desc_path={1, -70}, t_i.Template_path_abs={2}", t_i.ied.Name, t_i.path_listado_destino, t_i.Template_path_abs);
      }
      TracerScreen.WriteLine("---------------------------------------------------------------------------------------------------------");
         // Both stay null when there are no drawing templates, which is the case where only the
         // spreadsheet branch below can run.
         Dictionary<int, string>[] m_dic_tp_ied = null;
         CustomDataDxf custom_data_dxf = null;

          if (l_tp_ied_dxf.Count != 0) {
            // The modal CustomDataDxf dialog collects per-entry data; after it closes, its
            // dictionaries are copied into new ones for the spreadsheet path.
            custom_data_dxf = new CustomDataDxf(l_tp_ied_dxf);

            custom_data_dxf.ShowDialog();

            m_dic_tp_ied = new Dictionary<int, string>[(custom_data_dxf.m_dic_tp_ied.Count<Dictionary<int, string>>())];
            for (int i = 0; i < m_dic_tp_ied.Length;i++) {
              m_dic_tp_ied[i] = new Dictionary<int, string>(custom_data_dxf.m_dic_tp_ied[i]);
            }
          }



          // Spreadsheet items take priority: Reports_xls receives both lists plus the copied
          // dictionaries. Only when there are no spreadsheet items does Reports_dxf run, and it
          // gets the dialog's own dictionaries. In that branch the drawing list is non-empty, so
          // custom_data_dxf has been created.
          if (l_tp_ied_xls.Count != 0)
           Reports_xls(dir_current_listados_time, l_tp_ied_xls, l_tp_ied_dxf, control, m_dic_tp_ied);
         else if(l_tp_ied_dxf.Count != 0)
          Reports_dxf(dir_current_listados_time, l_tp_ied_dxf, control, custom_data_dxf.m_dic_tp_ied);
      }


        /// <summary>
        /// Replaces every pixel whose red, green and blue match origen with destino; alpha is
        /// ignored when comparing. It reads and writes pixel by pixel, so the cost grows with width
        /// times height.
        /// </summary>
        private static void TransformaColor(Bitmap bmp, Color origen, Color destino)
        {
          for (int x = 0; x<bmp.Width; x++)
          {
            for (int y = 0; y < bmp.Height; y++)
            {
              Color my_c = bmp.GetPixel(x, y);
              if(my_c.R == origen.R && my_c.G == origen.G && my_c.B== origen.B)
                bmp.SetPixel(x, y, destino);
            }
          }
        }

        private void TransformaColor( System.Drawing.Graphics graphics, System.Drawing.Color origen, System.Drawing.Color destino)
        {
            int x = 0;
            while (x < graphics.ClipBounds.Width)
            {
              int y = 0;
              while (y < graphics.ClipBounds.Height)
              {
                y++;
              }
              x++;
            }

      graphics.ReleaseHdc();
      }

      private void CambiaColor(Bitmap bmp, Color from, Color to)
      {
        Color c;
        for (int i = 0;i < bmp.Width;i++)
          for (int j = 0;j < bmp.Height; j++)
            {
              c = bmp.GetPixel(i, j);
              if (c.R == 255)
              {
                bmp.SetPixel(i, j, to);
              }
            }
      }

      /// <summary>
      /// Renders txt in red on a white background in a bitmap sized to the measured text. A
      /// throwaway 1x1 bitmap supplies a Graphics object for MeasureString. The font size is in
      /// points, which is the Font constructor's default unit.
      /// </summary>
      private static Bitmap Convert_Text_to_Image(string txt, string fontname, int fontsize)
      {
        //create a bitmap object for temporary image
        Bitmap bitmap = new Bitmap(1, 1);

        //create a graphics object from the image in bitmap object
        Graphics graphics = Graphics.FromImage(bitmap);

        // Declare a new font function
        Font font = new System.Drawing.Font(fontname, fontsize);

        //define a property to measure the string size
        System.Drawing.SizeF stringsize = graphics.MeasureString(txt, font);

        // The measured size is truncated to whole pixels. The 1x1 source is only scaled up here,
        // because its content is wiped by Clear below.
        Bitmap newBitmap = new Bitmap(bitmap,(int)stringsize.Width, (int)stringsize.Height);

        graphics = Graphics.FromImage(newBitmap);

        //set background color as white
        graphics.Clear(Color.White);

        //draw the text on temporary image
        graphics.DrawString(txt, font, System.Drawing.Brushes.Red, 0, 0);

        //close the font object
        font.Dispose();

        //flush the graphics and  release the resources
        graphics.Flush();
        // The returned bitmap belongs to the caller, who has to dispose it.
        graphics.Dispose();
        //retun the image as bitmap
        return (newBitmap);
      }

      /// <summary>
      /// todos los templates dxf de l_tp_ied_dxf pasan por estas validaciones:
      /// rutas cortas y, para Index y Regular, diagonal roja.
      /// </summary>
      /// <param name="l_tp_ied_dxf"></param>
      /// <param name="ficheros_generados"></param>
      /// <returns></returns>
      public static List<tp_ied> Filtra_templates_invalidos(List<tp_ied> l_tp_ied_dxf, List<String> ficheros_generados)
      {
        // Returns the subset of drawing entries that pass every check and appends one message per
        // rejected entry to ficheros_generados. A path must split into exactly four segments: an
        // empty one, "Graphics", one of five diagram kinds, and Cover, Index or Regular.
        // "\Graphics\Logic\Index" has this shape, for example. The template must then load as a
        // DXF document.
        var l_result = new List<tp_ied>();
        foreach (var i in l_tp_ied_dxf)
        {
          String[] elems = i.path_listado_destino.Split("\\".ToArray());
          //Graphics\IEDSingleLineDiagram\Regular
          if (elems.Length != 4) {
            ficheros_generados.Add(i.path_listado_destino + " unknown");
            continue;
          }
          if (elems[0] != "" || elems[1] != "Graphics") {
            ficheros_generados.Add(i.path_listado_destino + " unknown");
            continue;
          }
          if (elems[2] != "SCUSingleLineDiagram" && elems[2] != "IEDSingleLineDiagram"
                && elems[2] != "SignalPanels" && elems[2] != "Logic" && elems[2] != "SIPCO")
          {
            ficheros_generados.Add(i.path_listado_destino + " unknown");
            continue;
          }

          if (elems[3] != "Cover" && elems[3] != "Index" && elems[3] != "Regular")
          {
            ficheros_generados.Add(i.path_listado_destino + " unknown");
            continue;
          }

          netDxf.DxfDocument dxf=null;
          try
          {
            // A load exception adds only its message, without the path, and the entry is skipped.
            dxf = netDxf.DxfDocument.Load(i.Template_path_abs);
          }
          catch(Exception e)
          {
            ficheros_generados.Add(e.Message);
            continue;
          }
          if (dxf == null)
          {
            ficheros_generados.Add(i.Template_path_abs + " returns null. Bad Format?");
            continue;
          }
          // Cover pages skip this check. Index and Regular templates must contain the red diagonal
          // that EldeRo_dxf.LocalizaDiagonalRoja finds, or they are rejected.
          if (elems[3] == "Index" || elems[3] == "Regular")
          {
            if (EldeRo_dxf.LocalizaDiagonalRoja(dxf) == null)
            {
              ficheros_generados.Add(i.Template_path_abs + " no tiene línea roja");
              continue;
            }
          }

          l_result.Add(i);
        }
        return l_result;
      }
      /// <summary>
      /// Logs each exception when it is first thrown, even if it is later caught, to standard error
      /// and to the tracer.
      /// </summary>
      private void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
      {
        if(e!=null && e.Exception !=null)
        {
          System.Console.Error.WriteLine("First-chance {0}: {1}", e.Exception.GetType(), e.Exception.Message);
          TracerScreen.WriteLine("+++++FirstChanceException: " + e.Exception.Message);
        }
      }

      /// <summary>
      /// Category:DataAcces, abstract
      /// Gets an element contained or referenced by ancestor through a '%'-delimited path of ids or {stereotypes}.
      /// A leading '$' starts the path at the IED of ancestor.
      /// </summary>
      /// <param name="idss"></param>
      /// <param name="ancestor"></param>
      /// <returns>The referenced element, or null if it cannot be resolved.</returns>
      public static DataUnit GetReferencedElement_Via_Idss_or_stereotypes(String idss, DataUnit ancestor)
      {
        // Returns null for a null ancestor or path, a path not both starting and ending with '%',
        // or one of two characters or fewer. Inside the '%' marks, segments are separated by '.'.
        // For example, "%$.{IEDType}.X1%" becomes "$", "{IEDType}", "X1".
        if (ancestor == null)
          return null;
        if(idss == null) {
          return null;
        }
        if (AlneVio.EldeRo_xls.StartsAndEndsWith(idss, "%") == false)
        {
          return null;
        }
        if(idss.Length <=2) {
          return null;
        }
        int startIdRefs = 0;
        // Trim strips every leading and trailing '%' character, not just one on each side.
        string[] Elefe = idss.Trim("%".ToArray()).Split(".".ToCharArray());
        DataUnit resultado = ancestor;

        // A leading "$" first moves to the IED: the ancestor itself if it is an IED, otherwise its
        // IED parent. A path of just "%$%" therefore returns that IED.
        if (Elefe[0]=="$")
        {
          if (ancestor as IED != null)
          {
            resultado = ancestor as IED;
          }
          else{
            resultado=ancestor.GetParent<IED>();
          }
          startIdRefs++;
        }
        // Each segment is looked up under the previous result, so the path descends one level per
        // segment; the first segment that fails to resolve makes the whole lookup null.
        for (int index = startIdRefs; index < Elefe.Count<string>(); index++)
        {
            var newElem = GetElementWithIdOrStereotype(Elefe[index], resultado);
            if (newElem == null)
            {
                return null;
            }
            resultado = newElem;
        }
        return resultado;
      }



      public static DataUnit GetElementWithIdOrStereotype(String str_loc, DataUnit currentElement)
      {
        // A segment in braces is a stereotype lookup, so "{A|B}" is passed on as "A|B"; any other
        // segment is matched by Id through DataOperators.
        if (str_loc.StartsWith("{") && str_loc.EndsWith("}"))
        {
            str_loc = str_loc.Trim("{}".ToCharArray());
            return GetElementWithStereotype(str_loc, currentElement);
        }
        return DataOperators.GetElementWithId(str_loc, currentElement, true);
      }

      /// <summary>
      ///
      /// </summary>
      /// <param name="stereotype"> "TransformerUnitType", "OtherType|TransformerUnitType", "IEDType|{IEDType2|{IEDType3}}"</param>
      /// <param name="rootElement"></param>
      /// <returns></returns>
      public static DataUnit GetElementWithStereotype(String stereotype, DataUnit rootElement)
      {
        // Alternatives separated by '|' are tried in order. The first alternative matched by
        // exactly one element of getAllChildren wins: for "OtherType|TransformerUnitType" with no
        // OtherType child, the single TransformerUnitType child is returned. More than one match
        // makes SingleOrDefault throw, and the catch treats that as not found. A null rootElement
        // also ends in null this way.
        string[] stts = stereotype.Split("|".ToCharArray());

        for (int ind_stts = 0; ind_stts < stts.Length; ind_stts++)
        {
          try
          {
            var el = rootElement.getAllChildren.SingleOrDefault((DataUnit pEl) => pEl.Stereotype == stts[ind_stts]);
            if (el == null)
              continue;
            return el;
          }catch {
          }
        }
        return null;
      }

      public static string TextFromAttrib(DataUnit attribFinal, tp_ied tp_ied)
      {
        // Returns the attribute's text, or a marker showing what failed: "*" no element, "**" not
        // an Attrib, "****" null value, "*****" value not a string. When tp_ied is given, each
        // failure also marks it partial and appends a line to its Informe.
        StringBuilder s_s=new StringBuilder();
        if (attribFinal == null) {
          if(tp_ied != null) {
            tp_ied.generado_documento = xbool.partial;
            tp_ied.Informe +="\t*\n";
          }
          return "*";
        }

        if((attribFinal as Attrib) == null) {
          if (tp_ied != null) {
            tp_ied.generado_documento = xbool.partial;
            tp_ied.Informe = tp_ied.Informe + string.Format("err_attrib=**,{0}", DataOperators.GetReferenceToElement(attribFinal)) + "\n";

            tp_ied.Informe += "\t**\n";
          }
          return "**";
        }
        Attrib attDesc = attribFinal as Attrib;

        if(attDesc ==null) {
          return "***";
        }
        if (attDesc.Value == null) {
          if (tp_ied != null)
          {
            tp_ied.generado_documento = xbool.partial;
            tp_ied.Informe = tp_ied.Informe +
              string.Format("attrib {0} has attDesc.Value = null", DataOperators.GetReferenceToElement(attDesc));
            tp_ied.Informe = tp_ied.Informe + "\n";
          }
          return "****";
        }

        if ((attDesc.Value is string) == false) {
          if (tp_ied != null)
          {
            tp_ied.generado_documento = xbool.partial;
            tp_ied.Informe = tp_ied.Informe +
              string.Format("attrib {0} attDesc.Value is not a string", DataOperators.GetReferenceToElement(attDesc));
            tp_ied.Informe = tp_ied.Informe + "\n";
          }
          return "*****";
        }

        string elem_lista = attDesc.Value as string; // trata lo que sea
        // An empty value is returned as a quoted space rather than an empty string, and it is not
        // reported.
        if (String.IsNullOrEmpty(elem_lista) == true) {
          return "\" \"";
        }

        if (attDesc.Stereotype != null) {
          if (attDesc.Stereotype.StartsWith("EnumType")) {
            TracerScreen.WriteLine("EnumType={0}", attDesc.Stereotype);
            try {
              // Finds the single EnumVal whose Ord equals the stored value. For a stored "2" and
              // an EnumVal with Ord "2" and Value "Open", the result is "Open". Duplicate ordinals
              // make SingleOrDefault throw, which leads to the "*ex*" result below.
              var enumvaldef_obj_s = attDesc.GetEnumVals.SingleOrDefault((EnumVal enumval) => enumval.Ord == attDesc.Value.ToString());
          if(enumvaldef_obj_s == null)
          {
            if (tp_ied != null) {
                  tp_ied.generado_documento = xbool.partial;
                  tp_ied.Informe +="\t" + string.Format("elem_lista={0}",elem_lista);
                  s_s.Clear();
                  s_s.AppendFormat("{0}, Stereotype={1}, -*-, {2}", "fails TextFromAttrib EnumType", attDesc.Stereotype, DataOperators.GetReferenceToElement(attDesc));
                  tp_ied.Informe += "\t" + s_s.ToString() + "\n";
                }
            return "-*-";
          }

          var text = enumvaldef_obj_s.Value;
          if (text == null)
          {
            if (tp_ied != null)
            {
                  tp_ied.generado_documento = xbool.partial;
                  tp_ied.Informe +="\t" + string.Format("elem_lista={0}",elem_lista);
                  s_s.Clear();
                  s_s.AppendFormat("{0}, Stereotype={1}, -**-, {2}", "fails TextFromAttrib EnumType", attDesc.Stereotype, DataOperators.GetReferenceToElement(attDesc));
                  tp_ied.Informe +="\t" + s_s.ToString() + "\n";

                }
          return "-**-";
        }
        return text;

        }catch (Exception ex) {
        // TracerScreen.WriteLine returns the formatted line, which is reused here as the Informe
        // entry.
        String temp_string = TracerScreen.WriteLine("fails TextFromAttrib EnumType, ex={0}, path={1}", ex.Message, DataOperators.GetReferenceToElement(attDesc)) +"\n";
        if (tp_ied !=null) {
          tp_ied.generado_documento = xbool.partial;
          tp_ied.Informe += "\t" + string.Format("elem_lista={0}",elem_lista);
          tp_ied.Informe +=  "\t" +temp_string;
      }
          return "*ex*"+elem_lista;
        }}
      }
      // Attributes without an EnumType stereotype return their raw string value.
      return elem_lista;
    }

      public static string TextFromAttrib(Attrib attrib)
      {
        // Reporting-free overload: null, non-string and empty values and failed lookups all give
        // "". Only an exception during a lookup gives "*ex*" followed by the raw value.
        if (attrib == null) {
          return "";
        }

        if (attrib.Value == null) {
          return "";
        }

        if (!(attrib.Value is string)) {
          return "";
        }

        String elem_lista = attrib.Value as String; // trata lo que sea

        if (String.IsNullOrEmpty(elem_lista) == true) {
          return "";
        }

        if (attrib.Stereotype != null) {
        // "DynamicEnumType" does not start with "EnumType", so the two enum branches never
        // overlap.
        if (attrib.Stereotype.StartsWith("EnumType")) {
          TracerScreen.WriteLine("EnumType={0}", attrib.Stereotype);
          try {
            var enumvaldef_obj_s = attrib.GetEnumVals.SingleOrDefault((EnumVal enumval) => enumval.Ord == attrib.Value.ToString());
            if(enumvaldef_obj_s == null)
            {
              return "";
            }
            var text = enumvaldef_obj_s.Value;
            if (text == null)
            {
              return "";
            }
            return text;
          }
          catch (Exception) {
            return "*ex*" + elem_lista;
        }
      }

        if(attrib.Stereotype.StartsWith("DynamicEnumType")) {
      TracerScreen.WriteLine("DynamicEnumType={0}", attrib.Stereotype);
        try {
            // The stored value is taken as a reference to an element. The single entry whose
            // RefToElement matches supplies its ElementDesc as the text, and duplicates throw into
            // the catch below.
            var dynamicenumval_obj_s = attrib.GetDynamicEnumValues.SingleOrDefault((Attrib.DynamicEnum enumval) => enumval.RefToElement == attrib.Value.ToString());
          if(dynamicenumval_obj_s == null)
          {
            return "";
          }
          var text = dynamicenumval_obj_s.ElementDesc;
          if (text == null)
          {
            return "";
          }
          return text;
          }
          catch (Exception) {
            return "*ex*" + elem_lista;
          }
        }
        }
        // Any other stereotype, or none, returns the raw string value.
        return elem_lista;
        }
    }
}
