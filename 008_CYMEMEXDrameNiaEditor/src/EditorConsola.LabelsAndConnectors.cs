/*
 * Attaches data-bound labels, warning indicators and side-image flags to drawn elements, links
 * pass buttons to position pages, and moves the connectors of a grouped element along its north
 * and south edges. Label creation first picks colors and a position, then binds the label text to
 * the Value of the data object's "label" attribute. A connector's place is the side (N or S) and
 * index stored in its node. A move changes those values and calls ColocaConector to put the
 * connector and its alias text at the matching point. Each move records its changes as
 * origin/destination pairs in the page's undo object. Moves act on the page's current connector,
 * which GestionaCursorConector sets or clears, and a move that is not allowed beeps and changes
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Media;
using System.Windows.Media.TextFormatting;
using System.Windows.Data;

using Cymemex.Common.TracerScreen;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.Infrastructure;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;

namespace CYMEMEX.DrameNia.Editor
{
    public partial class EditorConsola : UserControl 
    { 
        #region Funciones generales
        #region Labels
        /// <summary>
        /// Works out the label's colors and position, sets its font, then hands everything to the
        /// overload below. The position stays at (-1, -1) unless the text branch or the
        /// reference-element branch sets it, and that value is passed on unchanged.
        /// </summary>
        public void CreateElementLabel(DrawingPage drPage, ElemDibujo elemDib, HMIDataObject dataObj)
        {
            double posX = -1;
            double posY = -1;

            try
            {
                // Red on transparent is the fallback when neither branch below supplies a color.
                Brush foreground = Brushes.Red;
                Brush background = Brushes.Transparent;


                // A text element's label takes the text's own colors and sits just right of the
                // measured text. For example, Left 100 and text width 40 give posX 147 on a
                // position page and 145 otherwise, and the label keeps the text's Top.
                if (elemDib.elem is ExtendedTextBlock) // Es texto, cogemos los anteriores
                {
                    foreground = (elemDib.elem as ExtendedTextBlock).Foreground;
                    background = (elemDib.elem as ExtendedTextBlock).Background;
                    Size size = MiscText.GetTextSize((elemDib.elem as ExtendedTextBlock));
                    if (drPage.isPosition)
                        posX = Canvas.GetLeft(elemDib.elem) + size.Width + 7;
                    else
                        posX = Canvas.GetLeft(elemDib.elem) + size.Width + 5;
                    posY = Canvas.GetTop(elemDib.elem);
                }
                else
                {
                    // Non-text elements take their colors from the editor's border and fill
                    // selectors, and fall back to red and transparent when a selector returns
                    // null.
                    foreground = elemDib.mainEditor.GetSelectedColorBordeFromCBox();
                    if (foreground == null)
                        foreground = Brushes.Red;

                    background = elemDib.mainEditor.GetSelectedColorFondoFromCBox();
                    if (background == null)
                        background = Brushes.Transparent;
                }

                // For a non-text element with a reference element that is not yet at its position,
                // the label copies the reference label's colors and keeps the same offset from the
                // element that the reference label has from its own element, divided by the
                // reference scale. Example: the reference element is at Left 200, its label at 260
                // and escalaX is 2, so the offset is 30, and an element at Left 50 gets posX 80.
                if (elemDib.positionConf != null)
                {
                    if (elemDib.IsAtPosition == false)
                    {
                        if (!(elemDib.elem is ExtendedTextBlock) && elemDib.positionConf.refElemDib != null) // No lo es, cogemos los de la referencia
                        {
                            if (elemDib.positionConf.refElemDib != null)
                            {
                                background = elemDib.positionConf.refElemDib.elemLabel.Background;
                                foreground = elemDib.positionConf.refElemDib.elemLabel.Foreground;
                            }

                            posX = Canvas.GetLeft(elemDib.elem) + Math.Round((Canvas.GetLeft(elemDib.positionConf.refElemDib.elemLabel) - Canvas.GetLeft(elemDib.positionConf.refElemDib.elem)) / elemDib.positionConf.refElemDib.escalaX);
                            posY = Canvas.GetTop(elemDib.elem) + Math.Round((Canvas.GetTop(elemDib.positionConf.refElemDib.elemLabel) - Canvas.GetTop(elemDib.positionConf.refElemDib.elem)) / elemDib.positionConf.refElemDib.escalaY);
                            // A NaN Width means no explicit width is set. When both widths are
                            // set, the width difference is subtracted. Example: a reference width
                            // of 40 and an element width of 30 turn posX 80 into 70.
                            if (!Double.IsNaN(elemDib.positionConf.refElemDib.elem.Width) && !Double.IsNaN(elemDib.elem.Width))
                                posX -= (elemDib.positionConf.refElemDib.elem.Width - elemDib.elem.Width);
                        }
                    }
                }

                // Defaults of 15 pt and unit scale are passed by ref, so the SVG page settings can
                // replace them before the font is applied.
                double defFontSize = 15d;
                FontFamily fontFamily = null;
                double escalaX = 1d, escalaY = 1d;
                SVGManager.GetFontFamilyAndSizeForSVGPage(drPage.Svg, ref fontFamily, ref defFontSize, ref escalaX, ref escalaY);

                // The font is set before delegating, so the label already has its final font when
                // ShowLabel places it.
                elemDib.elemLabel.FontSize = defFontSize;
                elemDib.elemLabel.FontFamily = fontFamily;
                CreateElementLabel(drPage, elemDib, dataObj, posX, posY, background, foreground);
            }
            catch (Exception e)
            { CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Alarm, CentralConsoleAndErrorManager.ErrorDetails.HMIHerlpMessage, "CreateElementLabel (1) - Exception : " + e.Message, null); }
        }
                
        /// <summary>
        /// Binds the label's text one-way to the Value of the "label" attribute, so the label
        /// follows later attribute changes, and then shows the label with the given colors and
        /// position. When the attribute is missing, only basic text elements get their label colors
        /// set, and the position arguments are not used.
        /// </summary>
        public void CreateElementLabel(DrawingPage drPage, ElemDibujo elemDib, HMIDataObject dataObj, double PosX, double PosY, Brush bkColor, Brush fgColor)
        {
            try
            {
                // A null result means the data object has no "label" attribute.
                object o = dataObj.GetAttribByName("label");
                if (o != null)
                {
                    Binding b = new Binding("Value");

                    // Basic text elements pass their Value through Str2StrConverter, with the
                    // element itself as the converter parameter.
                    if (GestionDibujos.EsDeTipo(elemDib.elem, Tool.textobasico))
                    {
                        b.Converter = new Str2StrConverter();
                        b.ConverterParameter = elemDib;
                    }

                    b.Mode = BindingMode.OneWay;
                    b.Source = o;

                    elemDib.elemLabel.SetBinding(TextBlock.TextProperty, b);
                    // Shown after the binding is in place, so the label appears with its bound
                    // text.
                    GestionDibujos.ShowLabel(elemDib, true, bkColor, fgColor, PosX, PosY);
                }
                else
                {
                    //Caso de textos sin label (aún no mapeados)
                    //Cuando es de tipo char, tiene un textblock dummy por etiqueta
                    if (GestionDibujos.EsDeTipo(elemDib.elem, Tool.textobasico))
                        GestionDibujos.SetLabelColor(elemDib, bkColor, fgColor);
                }
            }
            catch (Exception e)
            { CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Alarm, CentralConsoleAndErrorManager.ErrorDetails.HMIHerlpMessage, "CreateElementLabel - Exception : " + e.Message, null); }
        }
        #endregion

        #region Indicadores de warning
        /// <summary>
        /// Binds the indicator's Visibility to the data object's isFullyConfig through
        /// Str2BoolConverter, then places the indicator 10 units right of and below the element's
        /// corner. Example: Left 100 and Top 50 give (110, 60). No try/catch here, so exceptions
        /// reach the caller.
        /// </summary>
        private void CreateElementWarningIndicator(DrawingPage drPage, ElemDibujo elemDib, HMIDataObject dataObj)
        {
            Binding b = new Binding("isFullyConfig");
            b.Converter = new Str2BoolConverter();
            b.Mode = BindingMode.OneWay;
            b.Source = dataObj;

            elemDib.warningIndic.SetBinding(FrameworkElement.VisibilityProperty, b);
            // Forces a layout pass on the drawing surface before the element's position is read
            // and the indicator is placed.
            drPage.drSurface.UpdateLayout();
            Point pos = new Point(Canvas.GetLeft(elemDib.elem) + 10, Canvas.GetTop(elemDib.elem) + 10);

            GestionDibujos.ShowIndicator(elemDib, false, pos);
        }
                
        #endregion
        
        #region Avatar
        /// <summary>
        /// Gestiona la imagen lateral del elemento a partir del atributo "ShowSideImage" que viene del objeto HMIDataObject dataobj
        /// </summary>
        public void CreateElementSideImageFlag(DrawingPage drPage, ElemDibujo elemDib, HMIDataObject dataObj)
          
        { 
            // A null data object, or one without a "ShowSideImage" attribute, leaves the element
            // unchanged. Exceptions from the cast or the binding are logged and swallowed.
            if (dataObj != null)
            {
                object o = dataObj.GetAttribByName("ShowSideImage");
                TextBlock hiddenLabel = new TextBlock();
                try
                {
                    if (o != null)
                    {
                        // The attribute object is cast to Attrib; if the cast fails, control goes
                        // to the catch below.
                        Attrib imgFlag = (Attrib)o;
                        Binding b = new Binding("Value");

                        b.Converter = new Str2SideImageFlagConverter();
                        b.Mode = BindingMode.OneWay;
                        b.Source = imgFlag;
                        b.ConverterParameter = elemDib;
                        // The binding is also kept in the element's avatarBindingList, next to
                        // being applied to the dummy text block.
                        elemDib.avatarBindingList.Add(b);
                        hiddenLabel = GestionDibujos.AddDummyTextBlock(elemDib);
                        //Llamada a la logica de converter para el renderizado de SI o NO
                        hiddenLabel.SetBinding(TextBlock.TextProperty, b);
                    }
                }
                catch (Exception e)
                { CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Alarm, CentralConsoleAndErrorManager.ErrorDetails.HMIHerlpMessage, "CreateElementSideImageFlag - Exception : " + e.Message + ">", null); }
            }
        }

        #endregion

        /// <summary>
        /// Builds the position info from the position page's SVG and the linked data of the
        /// button's ElemDibujo, which is read from Tag. It stores the target page id and the
        /// page-type option on the button before linking, so the button already carries them when
        /// AddLink2Position2SLDPage runs.
        /// </summary>
        public void LinkButton2Position(PassButton2Page pb, DrawingPage insertionPage, Point insertPoint, DrawingPage posDrPage, PrgDef.posType posPageType)
        {
           
            PositionElementInfo pelemInfo = new PositionElementInfo(posDrPage.Svg, (pb.Tag as ElemDibujo).linkedEBD);
            pb.linkedPageId = posDrPage.pageID;
            pb.SetPassButtonOption(posPageType);
            AddLink2Position2SLDPage(insertionPage, posDrPage, pb, insertPoint, pelemInfo);
        }

        /// <summary>
        /// Places the button on the insertion page, ties it to the position, registers the page
        /// link, and inserts the position into the SLD page at the same point.
        /// </summary>
        public void AddLink2Position2SLDPage(DrawingPage insertionPage,DrawingPage refPositionPage, PassButton2Page pb, Point insertPoint, PositionElementInfo pelemInfo)
        {
            // Placement is skipped when the button is already a child of the surface, so linking
            // an existing button again does not place it a second time.
            if (insertionPage.drSurface.Children.Contains(pb) == false)
                pb.PutInPage(insertionPage, new Point(insertPoint.X, insertPoint.Y));
            pb.Link2Position(insertionPage, pelemInfo);
            PosMngr.AddPosition2LinkedList(refPositionPage, insertionPage);
            PosMngr.InsertPositionAtSLD(this, refPositionPage.Svg, insertionPage.Svg, insertPoint);
        }

        #region Gestion de ventana de propiedades
              
        /// <summary>
        /// Opens the properties view on a left or right click, but only when the clicked element is
        /// not already selected. Other mouse buttons are ignored.
        /// </summary>
        private void DataObject_ShowProp(object sender, MouseButtonEventArgs e)
        {
            TracerScreen.WriteLineTime("DataObject_ShowProp()");
            if ((e.ChangedButton == MouseButton.Left) || (e.ChangedButton == MouseButton.Right))
            {
                FrameworkElement senderElem = sender as FrameworkElement;
                if (GestionDibujos.IsItemSelected(senderElem) == false)
                    ShowDataObjectProperties(GetActivePage(), senderElem);
            }
        }
        #endregion

        /// <summary>
        /// Looks up the data object that belongs to the element on the given page and passes it to
        /// the properties view.
        /// </summary>
        private void ShowDataObjectProperties(DrawingPage drPage, FrameworkElement fmElem)
        {
            TracerScreen.WriteLineTime("ShowDataObjectProperties()");
            Comm2PropertiesView.OpenPropertiesView(drPage.GetDataObject(fmElem));
        }
        #region TMP_ para añadir foto a la pagina de inicio
                
        /// <summary>
        /// Saves the page's static content as a bitmap, using the ruler, warning-icon and
        /// monochrome flags, and points the "image:file:" reference of a background data object at
        /// that bitmap. An empty file name clears the image instead. The first data object with the
        /// given stereotype is updated. When there is none and the stereotype exists in the ICF
        /// dictionary, a new object is created. An unknown stereotype changes nothing.
        /// </summary>
        public void TMP_AddSpecialObjectBackGround(DrawingPage drPage, string bckGrndStereotype)
        {
            // The returned name only decides between clearing the image and setting it. The stored
            // reference is always built from pageFullID plus the lower-case bitmap extension.
            string strBmpPngName = drPage.SaveStaticData2BMP(superBlockPagesList.ActiveBlockPage.ActivePageRuler.IsShown(), drPage.parentTabPage.WarningIconsActive, superBlockPagesList.ActiveBlockPage.IsMonoChrome);

            foreach (HMIDataObject data in drPage.Svg.HMIDataObjectList)
            {
                if (data.Stereotype == bckGrndStereotype)
                {
                    Attrib atrBackgrImgFlag = data.GetAttribByName("Image");
                    //Si no hay foto de fondo, vaciamos la imagen
                    if (string.IsNullOrEmpty(strBmpPngName))
                        atrBackgrImgFlag.Value = string.Empty;
                    else
                        atrBackgrImgFlag.Value = "image:file:" + drPage.pageFullID + Constants.lowerBMPFileDotExtension;
                    // Only the first matching object is updated; the method stops here.
                    return;
                }
            }

            if (DataSource.ICF.Stereotypes.StereotypesDictionary.ContainsKey(bckGrndStereotype))
            {
                // In the new object, the image reference is written to the first attribute, not
                // looked up by name.
                HMIDataObject hmiD = (HMIDataObject)DataOperators.AddDataUnit(drPage.Svg, bckGrndStereotype, null, null);

                //Si no hay foto de fondo, vaciamos la imagen
                if (string.IsNullOrEmpty(strBmpPngName))
                    hmiD.Attributes[0].Value = string.Empty;
                else
                    hmiD.Attributes[0].Value = "image:file:" + drPage.pageFullID + Constants.lowerBMPFileDotExtension;
                // The stereotype backing field is copied from the property, and the order is set
                // to the base order for elements in the SVG.
                hmiD._stereotype = hmiD.Stereotype;
                hmiD.Order = Constants.baseOrderElementsAtSVG;
            }
        }
        #endregion

        #region Miscelanea
        /// <summary>
        /// Only moves an element that is already on a canvas. The public overload below also adds
        /// the element.
        /// </summary>
        private static void PonElemento(FrameworkElement f_e, Point pos)
        {
            Canvas.SetLeft(f_e, pos.X);
            Canvas.SetTop(f_e, pos.Y);
        }
        #endregion

        /// <summary>
        /// Reuses the ElemDibujo stored in the element's Tag, or wraps the element in a new one.
        /// The element is then added to the canvas and positioned. WPF does not allow adding an
        /// element that already has a parent panel, so f_e must not be in one.
        /// </summary>
        public ElemDibujo PonElemento(Tool tipo_tool, FrameworkElement f_e, Point pos, Canvas canvas)
        {
            ElemDibujo nelemDibujo = null;
            if ((f_e.Tag != null) && (f_e.Tag is ElemDibujo))
                nelemDibujo = f_e.Tag as ElemDibujo;
            else
                nelemDibujo = new ElemDibujo(this, tipo_tool, f_e);

            canvas.Children.Add(f_e);
            Canvas.SetLeft(f_e, pos.X);
            Canvas.SetTop(f_e, pos.Y);
            return nelemDibujo;
        }

        #region Conectores
        /// <summary>
        /// Recomputes a connector's point from its side, index and the group canvas height, and
        /// moves the connector and its alias text there. When mueve_conexion is set and the
        /// connector has a connection end, the shift is passed on to that end. The old corner is
        /// read before the move. Example: a move from (0, 10) to (0, 30) passes on (0, 20).
        /// </summary>
        public static void ColocaConector(ElemDibujo e_d, Canvas miniCanvasGrupo, bool mueve_conexion)
        {
            Point op = new Point(Canvas.GetLeft(e_d.elem), Canvas.GetTop(e_d.elem));
            Point pos_conector = CommsMngr.GetConnectorPos(e_d.comsConn.con_node.n_s_e_w, e_d.comsConn.con_node.ind_n_s_e_w, (int)miniCanvasGrupo.Height);

            Point pos_texto_conector = CommsMngr.GetConnectorTextPos(pos_conector);

            PonElemento(e_d.elem, pos_conector);
            PonElemento(e_d.comsConn.alias.elem, pos_texto_conector);

            if (mueve_conexion)
            {
                if (e_d.comsConn.extremo != null)
                {
                    Point m_overPoint = new Point(pos_conector.X - op.X, pos_conector.Y - op.Y);
                    GlifosMisc.TransmiteMovimiento(e_d.comsConn.extremo, m_overPoint);
                }
            }
        }

        /// <summary>
        /// Turns the connector's highlight border on or off. The element is treated as a Rectangle.
        /// </summary>
        public static void ActualizaConector(ElemDibujo conector, bool poner)
        {
            Rectangle rectAux = null;
            rectAux = conector.elem as Rectangle;

            CommsMngr.SetRectagleBorderForConnector(rectAux, poner);
        }

        /// <summary>
        /// Swaps the current connector with its neighbour at index - 1 on the same side. Example: N
        /// index 2 becomes 1, and the N connector at 1 becomes 2. Index 0 beeps and returns. The
        /// side never changes, so at most one of the two blocks runs. A connector on neither N nor
        /// S moves nothing, and an empty list is recorded.
        /// </summary>
        private void MueveConectorIzquierda(DrawingPage activePage)
        {
            ElemDibujo currelem = GetActivePage().cur_conector;

            // Connector positions are relative to the outermost container, so its connectors are
            // collected to find the neighbour.
            FrameworkElement contenedormaximo = SelectorMngr.ObtenContenedorMaximo(currelem.elem);            
            List<ElemDibujo> elementos = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(contenedormaximo as Canvas, elementos, true, GestionDibujos.EsConector);

            int n_N, n_S;
            ConnectionMngr.Obten_nN_y_nS(elementos, out n_N, out n_S);
            
            int X_Izda = currelem.comsConn.con_node.ind_n_s_e_w;

            List<ConectorInicFin> listaorigen_destino = new List<ConectorInicFin>();

            if (currelem.comsConn.con_node.n_s_e_w == nsew.N)
            {
                if (X_Izda == 0)
                {
                    System.Media.SystemSounds.Beep.Play();
                    return;
                }

                ElemDibujo otro_elemento = null;
                for (int i = 0; i < elementos.Count; i++)
                {
                    if (elementos[i].comsConn.con_node.n_s_e_w == nsew.N)
                    {
                        if (elementos[i].comsConn.con_node.ind_n_s_e_w == X_Izda - 1)
                        {
                            otro_elemento = elementos[i];
                            break;
                        }
                    }
                }

                // Each pair is recorded before the index changes, so the undo entry holds the old
                // and the new index.
                listaorigen_destino.Add(new ConectorInicFin(currelem, nsew.N, currelem.comsConn.con_node.ind_n_s_e_w, nsew.N, currelem.comsConn.con_node.ind_n_s_e_w - 1));
                currelem.comsConn.con_node.ind_n_s_e_w--;
                ColocaConector(currelem, contenedormaximo as Canvas, true);
                // Only the moved current connector is highlighted; the neighbour only gets
                // repositioned.
                ActualizaConector(currelem, true);
                listaorigen_destino.Add(new ConectorInicFin(otro_elemento, nsew.N, otro_elemento.comsConn.con_node.ind_n_s_e_w, nsew.N, otro_elemento.comsConn.con_node.ind_n_s_e_w + 1));
                otro_elemento.comsConn.con_node.ind_n_s_e_w++;
                ColocaConector(otro_elemento, contenedormaximo as Canvas, true);
            }

            if (currelem.comsConn.con_node.n_s_e_w == nsew.S)
            {
                if (X_Izda == 0)
                {
                    System.Media.SystemSounds.Beep.Play();
                    return;
                }

                ElemDibujo otro_elemento = null;
                for (int i = 0; i < elementos.Count; i++)
                {
                    if (elementos[i].comsConn.con_node.n_s_e_w == nsew.S)
                    {
                        if (elementos[i].comsConn.con_node.ind_n_s_e_w == X_Izda - 1)
                        {
                            otro_elemento = elementos[i];
                            break;
                        }
                    }
                }

                listaorigen_destino.Add(new ConectorInicFin(currelem, nsew.S, currelem.comsConn.con_node.ind_n_s_e_w, nsew.S, currelem.comsConn.con_node.ind_n_s_e_w - 1));
                currelem.comsConn.con_node.ind_n_s_e_w--;
                ColocaConector(currelem, contenedormaximo as Canvas, true);
                ActualizaConector(currelem, true);
                listaorigen_destino.Add(new ConectorInicFin(otro_elemento, nsew.S, otro_elemento.comsConn.con_node.ind_n_s_e_w, nsew.S, otro_elemento.comsConn.con_node.ind_n_s_e_w + 1));
                otro_elemento.comsConn.con_node.ind_n_s_e_w++;
                ColocaConector(otro_elemento, contenedormaximo as Canvas, true);
            }

            activePage.undoObject.InsertInUnDoRedoForConectores(listaorigen_destino, this);
        }

        /// <summary>
        /// Mirror of the left move: swaps with the neighbour at index + 1. The last index on a side
        /// is n_N - 1 or n_S - 1, taken from the connector counts. Example: with four N connectors,
        /// index 3 beeps.
        /// </summary>
        private void MueveConectorDerecha(DrawingPage activePage)
        {
            ElemDibujo currelem = activePage.cur_conector;
            FrameworkElement contenedor = SelectorMngr.ObtenContenedorMaximo(currelem.elem);            
            
            List<ElemDibujo> elementos = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(contenedor as Canvas, elementos, true, GestionDibujos.EsConector);

            int n_N, n_S;
            ConnectionMngr.Obten_nN_y_nS(elementos, out n_N, out n_S);
            
            int X_Derecha = currelem.comsConn.con_node.ind_n_s_e_w;

            List<ConectorInicFin> listaorigen_destino = new List<ConectorInicFin>();

            if (currelem.comsConn.con_node.n_s_e_w == nsew.N)
            {
                if (X_Derecha == (n_N - 1))
                {
                    System.Media.SystemSounds.Beep.Play();
                    return;
                }

                ElemDibujo otro_elemento = null;
                for (int i = 0; i < elementos.Count; i++)
                {
                    if (elementos[i].comsConn.con_node.n_s_e_w == nsew.N)
                    {
                        if (elementos[i].comsConn.con_node.ind_n_s_e_w == X_Derecha + 1)
                        {
                            otro_elemento = elementos[i];
                            break;
                        }
                    }
                }

                listaorigen_destino.Add(new ConectorInicFin(currelem, nsew.N, currelem.comsConn.con_node.ind_n_s_e_w, nsew.N, currelem.comsConn.con_node.ind_n_s_e_w + 1));
                // Trace output logs the connector's corner before placement, after placement and
                // after the border update.
                TracerScreen.WriteLine("1-L={0},T={1}" , Canvas.GetLeft(currelem.elem),Canvas.GetTop(currelem.elem));
                currelem.comsConn.con_node.ind_n_s_e_w++;
                ColocaConector(currelem, contenedor as Canvas, true);
                TracerScreen.WriteLine("2-L={0},T={1}", Canvas.GetLeft(currelem.elem), Canvas.GetTop(currelem.elem));
                ActualizaConector(currelem, true);
                TracerScreen.WriteLine("3-L={0},T={1}", Canvas.GetLeft(currelem.elem), Canvas.GetTop(currelem.elem));
                listaorigen_destino.Add(new ConectorInicFin(otro_elemento, nsew.N, otro_elemento.comsConn.con_node.ind_n_s_e_w, nsew.N, otro_elemento.comsConn.con_node.ind_n_s_e_w - 1));
                otro_elemento.comsConn.con_node.ind_n_s_e_w--;
                ColocaConector(otro_elemento, contenedor as Canvas, true);
            }
            if (currelem.comsConn.con_node.n_s_e_w == nsew.S)
            {
                if (X_Derecha == (n_S - 1))
                {
                    System.Media.SystemSounds.Beep.Play();
                    return;
                }

                ElemDibujo otro_elemento = null;
                for (int i = 0; i < elementos.Count; i++)
                {
                    if (elementos[i].comsConn.con_node.n_s_e_w == nsew.S)
                    {
                        if (elementos[i].comsConn.con_node.ind_n_s_e_w == X_Derecha + 1)
                        {
                            otro_elemento = elementos[i];
                            break;
                        }
                    }
                }

                listaorigen_destino.Add(new ConectorInicFin(currelem, nsew.S, currelem.comsConn.con_node.ind_n_s_e_w, nsew.S, currelem.comsConn.con_node.ind_n_s_e_w + 1));
                currelem.comsConn.con_node.ind_n_s_e_w++;
                ColocaConector(currelem, contenedor as Canvas, true);
                ActualizaConector(currelem, true);
                listaorigen_destino.Add(new ConectorInicFin(otro_elemento, nsew.S, otro_elemento.comsConn.con_node.ind_n_s_e_w, nsew.S, otro_elemento.comsConn.con_node.ind_n_s_e_w - 1));
                otro_elemento.comsConn.con_node.ind_n_s_e_w--;
                ColocaConector(otro_elemento, contenedor as Canvas, true);
            }

            activePage.undoObject.InsertInUnDoRedoForConectores(listaorigen_destino, this);
        }

        /// <summary>
        /// Moves a south connector to the north side. It gets index n_N, the slot after the
        /// existing north connectors; for example, three N connectors at 0 to 2 give index 3.
        /// Connectors on N cannot move up and cause a beep.
        /// </summary>
        private void MueveConectorArriba(DrawingPage activePage)
        {
            ElemDibujo currelem = activePage.cur_conector;            
            if (currelem.comsConn.con_node.n_s_e_w == nsew.S)
            {
                FrameworkElement contenedor = SelectorMngr.ObtenContenedorMaximo(currelem.elem);                

                List<ElemDibujo> elementos = new List<ElemDibujo>();
                GestionDibujos.ObtenElementosEnCanvas(contenedor as Canvas, elementos, true, GestionDibujos.EsConector);

                List<ConectorInicFin> listaorigen_destino = new List<ConectorInicFin>();

                int n_N, n_S, X_Abajo;

                ConnectionMngr.Obten_nN_y_nS(elementos, out n_N, out n_S);
                
                listaorigen_destino.Add(new ConectorInicFin(currelem, nsew.S, currelem.comsConn.con_node.ind_n_s_e_w, nsew.N, n_N));

                currelem.comsConn.con_node.n_s_e_w = nsew.N;
                // The old south index is kept so the gap it leaves can be closed below.
                X_Abajo = currelem.comsConn.con_node.ind_n_s_e_w;
                currelem.comsConn.con_node.ind_n_s_e_w = n_N;
                ColocaConector(currelem, contenedor as Canvas, true);
                ActualizaConector(currelem, true);

                // South connectors past the old index shift down by one. Example: S indices 0 to 3
                // with 1 moved leave 2 and 3 as 1 and 2. The moved connector is already on N here,
                // so the loop skips it.
                for (int i = 0; i < elementos.Count; i++)
                {
                    if (elementos[i].comsConn.con_node.n_s_e_w == nsew.S)
                    {
                        if (elementos[i].comsConn.con_node.ind_n_s_e_w > X_Abajo)
                        {
                            listaorigen_destino.Add(new ConectorInicFin(elementos[i], nsew.S, elementos[i].comsConn.con_node.ind_n_s_e_w, nsew.S, elementos[i].comsConn.con_node.ind_n_s_e_w - 1));
                            elementos[i].comsConn.con_node.ind_n_s_e_w--;
                            ColocaConector(elementos[i], contenedor as Canvas, true);
                        }
                    }
                }
                // The container is resized for the new connector counts before the undo entry is
                // stored.
                ConnectionMngr.SetNewSize(contenedor as Canvas, elementos);
                activePage.undoObject.InsertInUnDoRedoForConectores(listaorigen_destino, this);
            }
            else
            { 
                System.Media.SystemSounds.Beep.Play();
                return;
            }            
        }
                
        /// <summary>
        /// Mirror of the upward move: a north connector goes to index n_S on the south side, and
        /// the north connectors after its old index close the gap. South connectors beep.
        /// </summary>
        private void MueveConectorAbajo(DrawingPage activePage)
        {
            ElemDibujo currelem = activePage.cur_conector;
            if (currelem.comsConn.con_node.n_s_e_w == nsew.N)
            {
                FrameworkElement contenedor = SelectorMngr.ObtenContenedorMaximo(currelem.elem);                

                List<ElemDibujo> elementos = new List<ElemDibujo>();
                GestionDibujos.ObtenElementosEnCanvas(contenedor as Canvas, elementos, true, GestionDibujos.EsConector);

                List<ConectorInicFin> listaorigen_destino = new List<ConectorInicFin>();

                int n_N, n_S, X_Arriba;
                
                ConnectionMngr.Obten_nN_y_nS(elementos, out n_N, out n_S);
                
                listaorigen_destino.Add(new ConectorInicFin(currelem, nsew.N, currelem.comsConn.con_node.ind_n_s_e_w, nsew.S, n_S));
                
                currelem.comsConn.con_node.n_s_e_w = nsew.S;
                X_Arriba = currelem.comsConn.con_node.ind_n_s_e_w;
                currelem.comsConn.con_node.ind_n_s_e_w = n_S;
                ColocaConector(currelem, contenedor as Canvas, true);
                ActualizaConector(currelem, true);

                for (int i = 0; i < elementos.Count; i++)
                {
                    if (elementos[i].comsConn.con_node.n_s_e_w == nsew.N)
                    {
                        if (elementos[i].comsConn.con_node.ind_n_s_e_w > X_Arriba)
                        {
                            listaorigen_destino.Add(new ConectorInicFin(elementos[i], nsew.N, elementos[i].comsConn.con_node.ind_n_s_e_w, nsew.N, elementos[i].comsConn.con_node.ind_n_s_e_w - 1));
                            elementos[i].comsConn.con_node.ind_n_s_e_w--;
                            ColocaConector(elementos[i], contenedor as Canvas, true);
                        }
                    }
                }
                ConnectionMngr.SetNewSize(contenedor as Canvas, elementos);
                activePage.undoObject.InsertInUnDoRedoForConectores(listaorigen_destino, this);
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
                return;
            }
        }
                
        /// <summary>
        /// Selects or deselects a connector as the page's current connector. With Ctrl held and any
        /// IEDs selected, it beeps and does nothing. Clicking the current connector again clears
        /// the selection. Selecting a different one highlights it and removes all other selections.
        /// Either way, the properties are refreshed and the previous and new current connectors are
        /// recorded for undo.
        /// </summary>
        private void GestionaCursorConector(ElemDibujo cur_conector_nuevo)
        {
            bool bControl = false;
            bControl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            if (bControl)
            {
                if (GestionDibujos.GetNumIEDsSel(GetActivePage()) != 0)
                {
                    System.Media.SystemSounds.Beep.Play();
                    return;
                }
            }

            ElemDibujo prevConectorSelected = GetActivePage().cur_conector;
            // The old highlight is always removed first. When the same connector is clicked again,
            // it is not highlighted again, which makes the click a toggle.
            if (GetActivePage().cur_conector != null)
                ActualizaConector(GetActivePage().cur_conector, false);
            if (GetActivePage().cur_conector != cur_conector_nuevo)
            {
                ActualizaConector(cur_conector_nuevo, true);
                GetActivePage().cur_conector = cur_conector_nuevo;
                RemoveAllSelections(GetActivePage(),false);                
            }
            else
                GetActivePage().cur_conector = null;

            GetActivePage().RefrescaProperties();

            GetActivePage().undoObject.InsertInUnDoRedoForCursorConector(this, prevConectorSelected, GetActivePage().cur_conector);
        }

        /// <summary>
        /// Links a connection element to its two connectors in both directions. Each connector gets
        /// an Extremo that points back to the element, with the origin or destination role. The
        /// element gets the connector pair and copies both connectivity node paths as its source
        /// and destination.
        /// </summary>
        private void SetConnectionExtremos(ElemDibujo elemInUse, ref ElemDibujo cnOrigen, ref ElemDibujo cnDestino)
        {
            cnOrigen.comsConn.extremo = new Extremo();
            cnOrigen.comsConn.extremo.t_c = TipoConector.Origen;
            cnOrigen.comsConn.extremo.e_conexion = elemInUse;

            cnDestino.comsConn.extremo = new Extremo();
            cnDestino.comsConn.extremo.t_c = TipoConector.Destino;
            cnDestino.comsConn.extremo.e_conexion = elemInUse;

            Conectores conectores = new Conectores();
            conectores.e_conector_origen = cnOrigen;
            conectores.e_conector_destino = cnDestino;

            elemInUse.comsConn.conectores = conectores;

            elemInUse.comsConn.SourceNodePath = cnOrigen.comsConn.con_node.ConnectivityNodePath;
            elemInUse.comsConn.DestNodePath = cnDestino.comsConn.con_node.ConnectivityNodePath;
        }

        #endregion
        #endregion Funciones generales
    }
}
