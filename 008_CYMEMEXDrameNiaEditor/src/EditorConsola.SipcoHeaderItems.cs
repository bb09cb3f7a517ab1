using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Windows.Data;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Documents;
using Microsoft.Win32;

using ApplicationOptionsManager;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.CentralError;

using Cymemex.Common.Infrastructure;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl
    {
#if false // repeat of conjunto_sipco in EditorConsola.StatesAndAddButtons.cs (that copy compiles)
        public class conjunto_sipco
        {
            public bool visible;
            public List<FrameworkElement> elems;
        }
#endif

        /////////////////////////////////////////////////////////////////////////
        ///// métodos privados

        private void PonGPS(HMIDataObject cab_sipco)
        {
            gps = new conjunto_sipco();
            if (cab_sipco.GetAttribValueByName("GPS_visible") != null)
            {
                if (!Boolean.TryParse(cab_sipco.GetAttribValueByName("GPS_visible"), out gps.visible))
                    gps.visible = true;
            }
            else gps.visible = true;
            gps.elems = new List<FrameworkElement>();

            bool rabo_corto = false;
            Point pos_bloque = CalculaPosicionBloque(3, out rabo_corto);
            double pos_ini_x;
            pos_ini_x = pos_bloque.X;
            double pos_ini_y;
            pos_ini_y = pos_bloque.Y;

            // Horizontal connector 118 wide, drawn 60 above the block anchor and running from +59
            // to -59; its X2/Y2 end is where the GPS icon gets centred below.
            Line ele_drag = new Line();
            ele_drag.X1 = +59;
            ele_drag.Y1 = -60;
            ele_drag.X2 = -59;
            ele_drag.Y2 = -60;
            ele_drag.StrokeThickness = 3;
            ele_drag.Stroke = Brushes.White;
            PonElemento(Tool.Line, ele_drag, new Point(pos_ini_x, pos_ini_y), dp_prim.drSurface);
            // Z-index -1 keeps the connector behind the icons so clicks on an overlapping icon
            // reach the image handlers, not the line.
            Canvas.SetZIndex(ele_drag, -1);
            (ele_drag.Tag as ElemDibujo).cnj_sipco = gps;
            gps.elems.Add(ele_drag);

            int ancho_image = 0, alto_image = 0;
            Image gps_image = GetImage(cab_sipco, "GPSImage", "GPS_visible", ref ancho_image, ref alto_image, gps, true, true);
            // Centres the image on the line's (X2, Y2) end; for a 40x30 image at anchor (200, 300)
            // the top-left is (200-59-20, 300-60-15) = (121, 225).
            pos_ini_x = pos_ini_x + ele_drag.X2 - ancho_image / 2;
            pos_ini_y = pos_ini_y + ele_drag.Y2 - alto_image / 2;
            PonElemento(Tool.BResourceImage, gps_image, new Point(pos_ini_x, pos_ini_y), dp_prim.drSurface);
            // The label sits 20 above the image's top edge, shifted right by offset_texto.
            pos_ini_y -= 20;

            string text2blk = cab_sipco.GetAttribValueByName("TextoGPS");
            ExtendedTextBlock aux_etb = GetTextBlock(null, cab_sipco, text2blk, "TextoGPS", null, null, true);
            PonElemento(Tool.BResourceTEXTEDITABLE, aux_etb, new Point(pos_ini_x + offset_texto, pos_ini_y), dp_prim.drSurface);
            gps.elems.Add(aux_etb);
            // Must run after every element is in gps.elems, otherwise the ones added later keep
            // full opacity when the group is hidden.
            ActivaGrupo(gps);
        }


        /// <summary>
        /// Chain built left to right from the same block anchor as the GPS: line, modem image,
        /// line, remote console image, label.
        /// </summary>
        private void PonCONSOLAREMOTA(HMIDataObject cab_sipco)
        {
            consola_remota = new conjunto_sipco();
            if (cab_sipco.GetAttribValueByName("CONSOLAREMOTA_visible") != null)
            {
                if (!Boolean.TryParse(cab_sipco.GetAttribValueByName("CONSOLAREMOTA_visible"), out consola_remota.visible))
                    consola_remota.visible = true;
            }
            else consola_remota.visible = true;
            consola_remota.elems = new List<FrameworkElement>();

            bool rabo_corto = false;
            Point pos_bloque = CalculaPosicionBloque(3, out rabo_corto);
            double pos_ini_x;
            pos_ini_x = pos_bloque.X;
            double pos_ini_y;
            pos_ini_y = pos_bloque.Y;

            // Raises the chain to the GPS line's height (-60) and starts it at +118, one line
            // length right of the anchor.
            pos_ini_y -= 60;
            pos_ini_x += 118;

            Line aux_drag = new Line();
            aux_drag.X1 = 0;
            aux_drag.Y1 = 0;
            aux_drag.X2 = 118;
            aux_drag.Y2 = 0; 
            aux_drag.StrokeThickness = 3;
            aux_drag.Stroke = Brushes.White;
            PonElemento(Tool.Line, aux_drag, new Point(pos_ini_x, pos_ini_y), dp_prim.drSurface);
            Canvas.SetZIndex(aux_drag, -1);
            (aux_drag.Tag as ElemDibujo).cnj_sipco = consola_remota;
            consola_remota.elems.Add(aux_drag);
            // pos_ini_x now marks the right end of the first line, where the modem image is
            // placed.
            pos_ini_x += 118;

            int ancho_image = 0, alto_image = 0;
            // The modem image is passed no visibility attribute and cannot be hidden, yet it is
            // still added to consola_remota, so it fades along with the group.
            Image cr_image = GetImage(cab_sipco, "MODEMREMOTOImage", null, ref ancho_image, ref alto_image, consola_remota, true, false);
            pos_ini_x -= 10;
            // Puts the image's bottom edge 16 above the line, so its top is at line_y - alto_image
            // + 16; the next step adds 30 to come back to 14 below the line.
            pos_ini_y = pos_ini_y - alto_image + 10 +6;

            PonElemento(Tool.BResourceImage, cr_image, new Point(pos_ini_x, pos_ini_y), dp_prim.drSurface);
            // The second line starts 10 short of the modem image's right edge, which cancels the
            // earlier -10, so it begins at the image's right side.
            pos_ini_x += ancho_image - 10;
            pos_ini_y += 30;

            //Line aux_drag es del tamaño lo que necesita el Image de centro
            aux_drag = new Line();
            aux_drag.X1 = 0;
            aux_drag.Y1 = 0;
            aux_drag.X2 = 118;
            aux_drag.Y2 = 0;
            aux_drag.StrokeThickness = 3;
            aux_drag.Stroke = Brushes.White;
            PonElemento(Tool.Line, aux_drag, new Point(pos_ini_x, pos_ini_y), dp_prim.drSurface);
            Canvas.SetZIndex(aux_drag, -1);
            (aux_drag.Tag as ElemDibujo).cnj_sipco = consola_remota;
            consola_remota.elems.Add(aux_drag);
            pos_ini_x += 118;

            // ancho_image and alto_image are overwritten here, so from this point the offsets
            // refer to the remote console image, not the modem.
            cr_image = GetImage(cab_sipco, "CONSOLAREMOTAImage", "CONSOLAREMOTA_visible", ref ancho_image, ref alto_image, consola_remota, true, true);
            // Centres the remote console image on the right end of the second line.
            pos_ini_x = pos_ini_x - ancho_image / 2;
            pos_ini_y = pos_ini_y - alto_image / 2;
            PonElemento(Tool.BResourceImage, cr_image, new Point(pos_ini_x, pos_ini_y), dp_prim.drSurface);
            pos_ini_y -= 20;

            string text2blk = cab_sipco.GetAttribValueByName("TextoCONSOLAREMOTA");
            ExtendedTextBlock aux_etb = GetTextBlock(null, cab_sipco, text2blk, "TextoCONSOLAREMOTA", null, null, true);
            PonElemento(Tool.BResourceTEXTEDITABLE, aux_etb, new Point(pos_ini_x + offset_texto, pos_ini_y), dp_prim.drSurface);
            consola_remota.elems.Add(aux_etb);
            ActivaGrupo(consola_remota);
        }


        /// <summary>
        /// Block index 1, unlike the GPS and remote console, which use 3; the printer reuses this
        /// same anchor.
        /// </summary>
        private void PonCONSOLA(HMIDataObject cab_sipco)
        {
            consola = new conjunto_sipco();
            if (cab_sipco.GetAttribValueByName("CONSOLA_visible") != null)
            {
                if (!Boolean.TryParse(cab_sipco.GetAttribValueByName("CONSOLA_visible"), out consola.visible))
                    consola.visible = true;
            }
            else consola.visible = true;
            consola.elems = new List<FrameworkElement>();

            bool rabo_corto = false;
            Point pos_bloque = CalculaPosicionBloque(1, out rabo_corto);
            double pos_ini_x;
            pos_ini_x = pos_bloque.X;
            double pos_ini_y;
            pos_ini_y = pos_bloque.Y;

            // Point 59 above the anchor, where the console image's lower part meets the vertical
            // line that goes down to the bus.
            pos_ini_y -= 59;

            int ancho_image = 0, alto_image = 0;
            Image c_image = GetImage(cab_sipco, "CONSOLAImage", "CONSOLA_visible", ref ancho_image, ref alto_image, consola, true, true);
            // The image is placed so that this point lies three quarters of the way down it, e.g.
            // 80 high gives a top at pos_ini_y - 60.
            PonElemento(Tool.BResourceImage, c_image, new Point(pos_ini_x - ancho_image / 2, pos_ini_y - (3 * alto_image / 4)), dp_prim.drSurface);

            string text2blk = cab_sipco.GetAttribValueByName("TextoCONSOLA");
            ExtendedTextBlock aux_etb = GetTextBlock(null, cab_sipco, text2blk, "TextoCONSOLA", null, null, true);
            // The label goes 20 above the image's top edge; its X offset matches the image's left
            // edge plus offset_texto.
            PonElemento(Tool.BResourceTEXTEDITABLE, aux_etb, new Point(pos_ini_x - ancho_image / 2 + offset_texto, pos_ini_y - (3 * alto_image / 4) - 10 - 10), dp_prim.drSurface);
            // The label is listed before the lines; order makes no difference because ActivaGrupo
            // only runs once the list is complete.
            consola.elems.Add(aux_etb);            

            // Path of 39 down, 279 right, then 25 up; every segment starts where the one before it
            // ends, and pos_ini_x/pos_ini_y follow the pen.
            Line aux_drag = new Line();
            aux_drag.X1 = 0;
            aux_drag.Y1 = 0;
            aux_drag.X2 = 0;
            aux_drag.Y2 = 39;
            aux_drag.StrokeThickness = 3;
            aux_drag.Stroke = Brushes.White;
            PonElemento(Tool.Line, aux_drag, new Point(pos_ini_x, pos_ini_y), dp_prim.drSurface);
            Canvas.SetZIndex(aux_drag, -1);
            (aux_drag.Tag as ElemDibujo).cnj_sipco = consola;
            consola.elems.Add(aux_drag);

            pos_ini_y += 39;
            aux_drag = new Line();
            aux_drag.X1 = 0;
            aux_drag.Y1 = 0;
            aux_drag.X2 = 279;
            aux_drag.Y2 = 0;
            aux_drag.StrokeThickness = 3;
            aux_drag.Stroke = Brushes.White;
            PonElemento(Tool.Line, aux_drag, new Point(pos_ini_x, pos_ini_y), dp_prim.drSurface);
            Canvas.SetZIndex(aux_drag, -1);
            (aux_drag.Tag as ElemDibujo).cnj_sipco = consola;
            consola.elems.Add(aux_drag);

            pos_ini_x += 279;
            aux_drag = new Line();
            aux_drag.X1 = 0;
            aux_drag.Y1 = 0;
            aux_drag.X2 = 0;
            aux_drag.Y2 = -25;
            aux_drag.StrokeThickness = 3;
            aux_drag.Stroke = Brushes.White;
            PonElemento(Tool.Line, aux_drag, new Point(pos_ini_x, pos_ini_y), dp_prim.drSurface);
            Canvas.SetZIndex(aux_drag, -1);
            (aux_drag.Tag as ElemDibujo).cnj_sipco = consola;
            consola.elems.Add(aux_drag);

            ActivaGrupo(consola);            
        }


        /// <summary>
        /// Shares the console's block anchor and the same -59 height, so the printer connects to
        /// the console's drop point through an 88-wide line to the left.
        /// </summary>
        private void PonIMPRESORA(HMIDataObject cab_sipco)
        {
            impresora = new conjunto_sipco();
            if (cab_sipco.GetAttribValueByName("IMPRESORA_visible") != null)
            {
                if (!Boolean.TryParse(cab_sipco.GetAttribValueByName("IMPRESORA_visible"), out impresora.visible))
                    impresora.visible = true;
            }
            else impresora.visible = true;
            impresora.elems = new List<FrameworkElement>();

            bool rabo_corto = false;
            Point pos_bloque = CalculaPosicionBloque(1, out rabo_corto);
            double pos_ini_x;
            pos_ini_x = pos_bloque.X;
            double pos_ini_y;
            pos_ini_y = pos_bloque.Y;

            pos_ini_y -= 59;
            Line aux_drag = new Line();
            aux_drag.X1 = -88;
            aux_drag.Y1 = 0;
            aux_drag.X2 = 0;
            aux_drag.Y2 = 0;
            aux_drag.StrokeThickness = 3;
            aux_drag.Stroke = Brushes.White;
            PonElemento(Tool.Line, aux_drag, new Point(pos_ini_x, pos_ini_y), dp_prim.drSurface);
            Canvas.SetZIndex(aux_drag, -1);

            (aux_drag.Tag as ElemDibujo).cnj_sipco = impresora;
            impresora.elems.Add(aux_drag);
            // The printer image is centred on the line's left end.
            pos_ini_x = pos_ini_x - 88;

            int ancho_image = 0, alto_image = 0;
            Image i_image = GetImage(cab_sipco, "IMPRESORAImage", "IMPRESORA_visible", ref ancho_image, ref alto_image, impresora, true, true);
            PonElemento(Tool.BResourceImage, i_image, new Point(pos_ini_x - ancho_image / 2, pos_ini_y - alto_image / 2), dp_prim.drSurface);

            ActivaGrupo(impresora);
        }


        /// <summary>
        /// Replaces the clicked image with a file the user picks. The file is copied to the temp
        /// image folder, only its bare name is stored in the attribute, and the page is marked
        /// modified.
        /// </summary>
        private void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TracerScreen.WriteLine("image_MouseLeftButtonDown");
            Image clicked_image = sender as Image;
            ElemDibujo e_dibujo = clicked_image.Tag as ElemDibujo;
            Image padre_image = clicked_image;
            string sipco_imagen = e_dibujo.dataObject.GetAttribValueByName(e_dibujo.attrib_name);

            OpenFileDialog OPF;
            OPF = new OpenFileDialog();
            OPF.DefaultExt = Constants.SIPCO_DefaultDialogFileExt;
            OPF.Filter = Constants.SIPCO_DialogFileExt;

            OPF.InitialDirectory = ApplicationOptionsManager.AppOptionsManager.PathForImages;
            OPF.AddExtension = true;
            OPF.CheckFileExists = true;
            OPF.CheckPathExists = true;
            
            if (CYMEMEX_Path.IsValidFilename(sipco_imagen))
                 OPF.FileName = sipco_imagen;
            OPF.Title = UITextLookupConverter.Traduccion("WinTitleSelectImage");
            bool? dialog_res;
            // When the first ShowDialog throws, it is tried once more; a second exception goes to
            // the caller.
            try
            {
                dialog_res = OPF.ShowDialog();
                if (dialog_res == false)
                    return;
            }
            catch
            {
                dialog_res = OPF.ShowDialog();
                if (dialog_res == false)
                    return;
            }
            if (OPF.FileName == null) return;

            // Stores the chosen folder so the next dialog opens there.
            ApplicationOptionsManager.AppOptionsManager.PathForImages = CYMEMEX_Path.ExtractPathFromFullPath(OPF.FileName);
            TracerScreen.WriteLine("Path FileName={0}", OPF.FileName);
            if (OPF.SafeFileName == null) 
                return;
            TracerScreen.WriteLine("FileName={0}", OPF.SafeFileName);

            Point pos = new Point(Canvas.GetLeft(padre_image), Canvas.GetTop(padre_image));
            Size ps = new Size(padre_image.ActualWidth, padre_image.ActualHeight);
            // The old image's centre, taken before the element is replaced so its ActualWidth and
            // ActualHeight are still available.
            Point new_pos = new Point(pos.X + ps.Width / 2, pos.Y + ps.Height / 2);

            // Copia el fichero del sipco de su sitio a la carpeta de imágenes del proyecto
            string inic_path_sipco_imagen = CYMEMEX_Path.CopyImageFile2TempDir(OPF.FileName);
            string fin_path_sipco_imagen = CYMEMEX_Path.ExtractFilenameFromFullPath(inic_path_sipco_imagen);
            e_dibujo.dataObject.SetAttribValueByName(e_dibujo.attrib_name, fin_path_sipco_imagen);
            superBlockPagesList.ActiveBlockPage.ActivePage.isModified = true;

            int ancho_image = 0, alto_image = 0;
            // Coge la imagen del sipco copiado al directorio de imágenes del proyecto
            Image nueva_image = ObtenImagenDeIed(inic_path_sipco_imagen, ref ancho_image, ref alto_image);
            GestionDibujos.ReplaceElemAtCanvas(e_dibujo, nueva_image);

            // The new image takes the group's current opacity and takes over the old image's place
            // in elems, so later toggles reach it.
            if (e_dibujo.cnj_sipco != null)
            {
                if (e_dibujo.cnj_sipco.visible)
                    nueva_image.Opacity = 1;
                else
                    nueva_image.Opacity = 0.4;

                e_dibujo.cnj_sipco.elems.Remove(padre_image);
                e_dibujo.cnj_sipco.elems.Add(nueva_image);

            }
            // Only Left is recomputed, using the old image's width; Top is left to
            // ReplaceElemAtCanvas.
            Canvas.SetLeft(nueva_image, new_pos.X - padre_image.ActualWidth / 2);
            GestionDibujos.UpdateScale(e_dibujo, false);
            e_dibujo.elem.UpdateLayout();

            // Left-click is always reattached. The listed attributes stop here without the
            // right-click hide toggle or the hover handlers, matching GetImage's canBeHidden=false
            // for the modem.
            nueva_image.MouseLeftButtonDown += new MouseButtonEventHandler(image_MouseLeftButtonDown);
            if (e_dibujo.attrib_name == "IEDImage")
                return;
            if (e_dibujo.attrib_name == "UCSImage")
                return;
            if (e_dibujo.attrib_name == "MODEMImage")
                return;
            if (e_dibujo.attrib_name == "MODEMREMOTOImage")
                return;
            nueva_image.MouseRightButtonDown += new MouseButtonEventHandler(image_MouseRigthButtonDown);
            nueva_image.MouseEnter += new MouseEventHandler(image_MouseEnter);
            nueva_image.MouseLeave += new MouseEventHandler(image_MouseLeave);
        }

        /// <summary>
        /// Toggles the visibility of the whole group and writes the new value as "True"/"False"
        /// into attrib_name_2, the same format that Boolean.TryParse in the Pon* methods reads
        /// back.
        /// </summary>
        private void image_MouseRigthButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement clicked_element = sender as FrameworkElement;
            ElemDibujo e_dibujo = clicked_element.Tag as ElemDibujo;

            conjunto_sipco cnj_sipco;
            cnj_sipco = e_dibujo.cnj_sipco;

            // cnj_sipco must be set; only images created with canBeHidden get this handler.
            cnj_sipco.visible = !cnj_sipco.visible;

            e_dibujo.dataObject.SetAttribValueByName(e_dibujo.attrib_name_2, cnj_sipco.visible.ToString());
            ActivaGrupo(cnj_sipco);

            e.Handled = true;
        }

        /// <summary>
        /// Opens a modal editor next to the label, writes the result to both the label and its
        /// attribute, and records an undo entry.
        /// </summary>
        private void etb_aux_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ExtendedTextBlock clicked_textblock = sender as ExtendedTextBlock;
            ElemDibujo e_dibujo = clicked_textblock.Tag as ElemDibujo;
            string text2edit;
            text2edit = clicked_textblock.Text;

            // Calculo posición del textEditor
            int longitud_maxima = clicked_textblock.MaxChars;

            Point pos = new Point(Canvas.GetLeft(clicked_textblock), Canvas.GetTop(clicked_textblock));
            // Keeps a 310 x 110 editor inside the page: shifted left at the right edge, opened 120
            // above the label near the bottom, otherwise 15 below it.
            if (pos.X + 310 > GetActivePage().drawingSize.Width)
                pos.X = GetActivePage().drawingSize.Width - 310;
            if (pos.Y + 110 > GetActivePage().drawingSize.Height)
                pos.Y = pos.Y - 120;
            else
                pos.Y += 15;

            // The dialog takes screen coordinates, so the conversion happens after clamping in
            // page coordinates.
            pos = GetActivePage().drSurface.PointToScreen(pos);

            TextEditor editor = new TextEditor(clicked_textblock.Text, pos, longitud_maxima, "");
            editor.ShowDialog();

            Nullable<bool> dialog_res;
            string edited_text;
            dialog_res = editor.DialogResult;
            if (dialog_res == false)
                return;
            edited_text = editor.GetText();

            // An empty label shrinks to at most 10 "W" widths so it can still be clicked; max 255
            // chars at 7 px per W gives 70 px.
            if (editor.IsTextEmpty())
            {
                int aux_longitud = clicked_textblock.MaxChars;
                if (aux_longitud > 10)
                    aux_longitud = 10;
                Size ts = CYMEMEX_HMI.GetTextSize("W", clicked_textblock.FontFamily.ToString(), clicked_textblock.FontSize, Brushes.Transparent);
                clicked_textblock.Width =
                clicked_textblock.MaxWidth = aux_longitud * ts.Width;
                edited_text = "";
            }
            else
                edited_text = editor.GetText();

            // No change, so no undo entry and the page is not marked modified.
            if (text2edit == edited_text)
                return;

            string old_Text2Blk;
            old_Text2Blk = clicked_textblock.Text;

            //Cambio de texto
            clicked_textblock.Text = edited_text;
            e_dibujo.dataObject.SetAttribValueByName(e_dibujo.attrib_name, edited_text);
            // Takes the old text saved before the assignment together with the new one, so undo
            // restores the earlier value.
            GetActivePage().undoObject.InsertInUnDoRedoForTextEdition(old_Text2Blk, clicked_textblock.Text, clicked_textblock);
            this.UpdateLayout();
            GetActivePage().isModified = true;

            // The label now holds typed text instead of bound data, so the undo/redo path must not
            // treat it as bound.
            clicked_textblock.bindingStat = false;
        }

        private void txt_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement fw_element = sender as FrameworkElement;
            ElemDibujo e_dibujo = fw_element.Tag as ElemDibujo;
            FuncActivatePageinBlock(e_dibujo.mainEditor.GetActiveBlockPage(), e_dibujo.homeSVG, null);
            e.Handled = true;
        }

        /// <summary>
        /// Takes the maximum length from the attribute's stereotype; 0 or an unreadable stereotype
        /// means 255.
        /// </summary>
        public ExtendedTextBlock GetTextBlock(IED ied, HMIDataObject hdo, string text2blk, string attrName,
            string tooltip, string bindingRef, bool isEditable)
        {
            int maxChars = 0;
            object res = HMIDataObjMngr.GetAttribByName(hdo, attrName);
            if ((null != res) && (res is Attrib))
                maxChars = CYMEMEXStrings.GetMaxCharsFromString((res as Attrib).Stereotype);
            if (0 == maxChars)
                maxChars = 255;
            return GetTextBlock(ied, hdo, text2blk, attrName, tooltip, bindingRef, isEditable, maxChars);
        }


        public ExtendedTextBlock GetTextBlock(IED ied, HMIDataObject hdo, string text2blk, string attrName,
            string tooltip, string bindingRef, bool isEditable, int MaxChars)
        {
            ExtendedTextBlock tb_sipco_aux = new ExtendedTextBlock();
            tb_sipco_aux.Name = "TEXTBOX";

            // With a positive limit, longer text is cut to MaxChars; a limit of zero or less keeps
            // the text unset and stores 255.
            if (MaxChars > 0)
            {
                if (text2blk != null && text2blk.Length > MaxChars)
                
                    tb_sipco_aux.Text = text2blk.ToString().Substring(0, MaxChars);
                else
                    tb_sipco_aux.Text = text2blk;
                tb_sipco_aux.MaxChars = MaxChars;
            }
            else
                tb_sipco_aux.MaxChars = 255;
            // The box width shows at most 11 "W" widths, however large the limit is, so long texts
            // get clipped visually.
            int longitud = MaxChars;
            if (longitud > 11)
                longitud = 11;
            else
                if (longitud <= 0)
                    longitud = 255;
            Size ts = CYMEMEX_HMI.GetTextSize("W", tb_sipco_aux.FontFamily.ToString(), tb_sipco_aux.FontSize, Brushes.Transparent);
            tb_sipco_aux.Width =
                tb_sipco_aux.MaxWidth = longitud * ts.Width;

            tb_sipco_aux.Foreground = Brushes.White;
            // No tocar el color de fondo del TextBlock para que no ande activándose ni desactivándose el "Hit Test"
            // Cuando el foreground es "Transparente" no salta el mouseon ni el mouseleft
            tb_sipco_aux.Background = Brushes.Transparent;
            
            if (string.IsNullOrEmpty(tooltip))
                tb_sipco_aux.ToolTip = null;
            else
            {
                Binding b_ttip = UITextLookupConverter.CreateBinding(tooltip);
                tb_sipco_aux.SetBinding(TextBlock.ToolTipProperty, b_ttip);
            }

            Binding conf_tb_bd = null;
            if (CYMEMEX_Utils.IsReference(bindingRef))
            {
                conf_tb_bd = new Binding("Value");
                // Bound values go through the same length cap as typed ones.
                if (MaxChars > 0)
                {
                    conf_tb_bd.Converter = new Str2StrWithSizeConverter();
                    conf_tb_bd.ConverterParameter = MaxChars;
                }
                //Si el binding queda en TwoWay, el origen de datos únicamente puede escribir en "Value", nada más
                conf_tb_bd.Mode = BindingMode.OneWay;
                // Busca la referencia seleccionada
                object ed = DataOperators.GetReferencedElement(bindingRef, hdo, false, true);
                // Only an Attrib reference gets a source; for anything else the binding has no
                // source and the text comes out empty.
                if (ed is Attrib)
                    conf_tb_bd.Source = ed as Attrib;
                // hay que guardar el binding porque en el undo redo no se extraen bien los de tipo phasor y se cuelga
                tb_sipco_aux.bindingStat = true;
                tb_sipco_aux.SetBinding(TextBlock.TextProperty, conf_tb_bd);

            }
            
            ElemDibujo e_dibujo = new ElemDibujo(this, Tool.BResourceTEXTEDITABLE, tb_sipco_aux);

            // Always true after a constructor; the fields are set unconditionally.
            if (null != e_dibujo)
            {
                e_dibujo.comsConn.ied = ied;                
                e_dibujo.dataObject = hdo;
                e_dibujo.attrib_name = attrName;
            }
            if (isEditable)
            {
                tb_sipco_aux.MouseLeftButtonDown += new MouseButtonEventHandler(etb_aux_MouseLeftButtonDown);
                tb_sipco_aux.MouseEnter += new System.Windows.Input.MouseEventHandler(tb_aux_MouseEnter);
                tb_sipco_aux.MouseLeave += new System.Windows.Input.MouseEventHandler(tb_aux_MouseLeave);
            }
            return tb_sipco_aux;
        }

        void tb_aux_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ExtendedTextBlock clicked_image = sender as ExtendedTextBlock;
            clicked_image.Background = Brushes.Transparent;
        }

        void tb_aux_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ExtendedTextBlock clicked_image = sender as ExtendedTextBlock;
            clicked_image.Background = Brushes.DarkGray;
        }


        /// <summary>
        /// Returns null on any exception, and the caller then hands null to PonElemento. An empty
        /// attribute shows "empty.gif" while the attribute keeps the empty value.
        /// </summary>
        public Image GetImage(HMIDataObject hdo, string attrName, string attrName2, ref int ancho, ref int alto, conjunto_sipco cs = null, bool isEditable = true, bool canBeHidden = false)
        {
            Image image;
            string ima;
            try
            {
                ima = hdo.GetAttribValueByName(attrName);
                String old_ima = ima;

                if (string.IsNullOrEmpty(ima))
                    ima = "empty.gif";

                string sipco_imagen = GlobalVariables.IToolTempImagesFolderPath + ima;

                // Writes back the original value and sets isModified only when ima was replaced by
                // "empty.gif", so loading a page without images already flags it as changed.
                if (old_ima != ima)
                {
                    hdo.SetAttribValueByName(attrName, old_ima);
                    superBlockPagesList.ActiveBlockPage.ActivePage.isModified = true;
                }

                image = ObtenImagenDeIed(sipco_imagen, ref ancho, ref alto);

                ElemDibujo e_dibujo = new ElemDibujo(this, Tool.BResourceImage, image);
                if (null != e_dibujo)
                {
                    e_dibujo.comsConn.ied = null;
                    e_dibujo.cnj_sipco = cs;
                    e_dibujo.dataObject = hdo;
                    e_dibujo.attrib_name = attrName;
                    e_dibujo.attrib_name_2 = attrName2;
                }
                // Adding to cs here means every Pon* caller gets the image in its group with no
                // separate Add call.
                if (null != cs)
                    cs.elems.Add(image);
                if (isEditable)
                {
                    image.MouseLeftButtonDown += new MouseButtonEventHandler(image_MouseLeftButtonDown);
                    image.MouseEnter += new MouseEventHandler(image_MouseEnter);
                    image.MouseLeave += new MouseEventHandler(image_MouseLeave);
                }

                // Only these images get the right-click that toggles the group; attrName2 has to
                // be non-null for that toggle to store a value.
                if (canBeHidden)
                    image.MouseRightButtonDown += new MouseButtonEventHandler(image_MouseRigthButtonDown);
            }
            catch
            {
                return null;
            }
            return image;
        }

        private void image_MouseEnter(object sender, MouseEventArgs e)
        {
            Image clicked_image = sender as Image;
            // Hover dims only fully opaque images, and leaving restores only that exact dimmed
            // value, so the 0.4 of hidden groups is never touched by hover.
            if (clicked_image.Opacity == 1.0d)
                clicked_image.Opacity = signalOpacity;
        }

        private void image_MouseLeave(object sender, MouseEventArgs e)
        {
            Image clicked_image = sender as Image;
            if (clicked_image.Opacity == signalOpacity)
                clicked_image.Opacity = 1.0d;
        }


        /// <summary>
        /// ancho/alto come from the bitmap's DIP size, truncated to int. OnLoad reads the file
        /// straight away, so the file can be replaced afterwards. A missing file logs a warning and
        /// returns the not-found placeholder.
        /// </summary>
        private Image ObtenImagenDeIed(string sipco_imagen, ref int ancho, ref int alto)
        {
            Image nueva_image = null;
            if (File.Exists(sipco_imagen))
            {
                nueva_image = new Image();
                BitmapImage sipco_src = new BitmapImage();
                sipco_src.BeginInit();
                sipco_src.UriSource = new Uri(sipco_imagen);
                sipco_src.CacheOption = BitmapCacheOption.OnLoad;
                sipco_src.EndInit();
                ancho = (int)sipco_src.Width;
                alto = (int)sipco_src.Height;

                nueva_image.Source = sipco_src;
            }
            else
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(
                    CentralConsoleAndErrorManager.ErrorType.WARNING, CentralConsoleAndErrorManager.ErrorDetails.FILE_NOT_FOUND,
                    "ObtenImagenDeIed: File not found: <" + sipco_imagen + ">", null);
                nueva_image = CYMEMEX_HMI_ImgMngr.GetImageForImageNotFound();
                ancho = (int)nueva_image.Source.Width;
                alto = (int)nueva_image.Source.Height;
            }
            return nueva_image;
        }

        /// <summary>
        /// Finds the page for an item index through the per-page counts: counts {4,4} with index 5
        /// give page 1. An index past the total runs off the end of n_equs_pag.
        /// </summary>
        private int ObtenIndPagDeIndEqu(int ind_equ)
        {
            int ind_pag = 0;
            while (true)
            {
                if ((ind_equ - n_equs_pag[ind_pag]) < 0)
                    return ind_pag;
                ind_equ = ind_equ - n_equs_pag[ind_pag];
                ind_pag++;
            }
        }

        /// <summary>
        /// 0.4 for hidden groups matches the opacity set in image_MouseLeftButtonDown; the two must
        /// change together.
        /// </summary>
        private void ActivaGrupo(conjunto_sipco cnj_sipco)
        {
            double opacidad;
            if (cnj_sipco.visible)
                opacidad = 1.0;
            else
                opacidad = 0.4;
            foreach (FrameworkElement ele in cnj_sipco.elems)
                ele.Opacity = opacidad;
        }

        /////////////////////////////////////////////////////////////////////
        ///// public functions

        public void SetDragAndDropFunctions(DrawingPage dPage)
        {
            // Only HMI pages accept drops; handlers are added on every call, so calling this twice
            // for one page fires each handler twice.
            switch (dPage.pageType)
            {
                case PrgDef.TipoDePagina.tipo_HMI:
                    dPage.drSurface.AllowDrop = true;
                    dPage.drSurface.PreviewDragEnter += new DragEventHandler(this.drSurface_DragEnter);
                    dPage.drSurface.PreviewDragOver += new DragEventHandler(this.drSurface_DragOver);
                    dPage.drSurface.PreviewDragLeave += new DragEventHandler(this.drSurface_DragLeave);
                    dPage.drSurface.PreviewDrop += new DragEventHandler(this.drSurface_Drop);
                    break;
                case PrgDef.TipoDePagina.tipo_Comms:
                case PrgDef.TipoDePagina.tipo_PANEL:
                case PrgDef.TipoDePagina.tipo_SIPCO:
                    break;
                default:
                    CentralConsoleAndErrorManager.AddError(
                        CentralConsoleAndErrorManager.ErrorType.ERROR, CentralConsoleAndErrorManager.ErrorDetails.FILE_NOT_FOUND,
                        "Page type " + dPage.pageType.ToString() + " not found", null);
                    break;
            }
        }
    }
}
