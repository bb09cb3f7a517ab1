/*
 * Converts a figure's drawing components and referenced images into netDxf entities, and builds
 * the text boxes that describe a page, a single-line diagram or a relay page. ObtenEntidadesFigure
 * turns each component into an SVG-style element whose numbers are strings with a dot decimal
 * separator, then hands it to a SacaDXF_* helper that appends the resulting entities to a shared
 * list. SacaDXF_imgElement renders an image to bitmap files beside the DXF output, flips its
 * position from downward-growing SVG Y to upward-growing DXF Y, and adds an Image entity to the
 * document. The ObtenCajetin* builders draw rows downward from Y = 0, and each row adds to the
 * Caja's offset_vert. ObtenSupercaja then stacks several Caja objects into one by summing those
 * heights.
 */
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.TracerScreen;
using EldeRo;
using Color = System.Drawing.Color;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;
using MessageBox = System.Windows.Forms.MessageBox;

namespace LorreTec
{
    public static partial class EldeRo_dxf
    {
        /// <summary>
        /// Walks the figure's components in list order and appends the DXF entities produced for
        /// paths, lines, rectangles, ellipses, texts and images to a new list. Through the ref
        /// parameter it also returns the figure's size.
        /// </summary>
        private static List<EntityObject> ObtenEntidadesFigure(int nivel_svg, AnyFigure anyFig, ref Size sz, bool EsSVGDeRele = false)
        {
            var dxf_entidades = new List<EntityObject>();

            // A null figure yields an empty list and leaves sz exactly as the caller passed it.
            if (anyFig == null)
            {
                return dxf_entidades;
            }

            // The size is set before any component is read, so the caller gets it even when the
            // component list is empty.
            sz = anyFig.Siz;
            // Starts at -1 so that the first component gets index 0 after the increment. Only the
            // line helper receives this index.
            var contador_comp = -1;
            foreach (var comp in anyFig.ListaComponentes)
            {
                contador_comp++;

                // Components of any type not matched by these branches are skipped and add no
                // entity.
                if (comp is Comp_Path)
                {
                    var path_comp = comp as Comp_Path;
                    var path_el = new pathElement();


                    // Stroke color and Fill color.
                    path_el._stroke = CYMEMEX_HMI_Converters.StringColor2StringSVG(path_comp.GraphStrokeBrush.ToString());

                    // Stroke Width.
                    path_el._StrokeWidth = path_comp.GraphStrokeWidth.ToString("0.##").Replace(",", ".");

                    // Color de relleno
                    path_el._fill = CYMEMEX_HMI_Converters.StringColor2StringSVG(path_comp.FillColor.ToString());

                    // The geometry string is written with the invariant culture: dots for
                    // decimals and commas between coordinates, whatever the current culture is.
                    path_el._data = path_comp.Geom.ToString(System.Globalization.CultureInfo.InvariantCulture);

                    // The helper converts the path data and style strings into entities and
                    // appends them to dxf_entidades.
                    SacaDXF_pathElement(dxf_entidades, nivel_svg, path_el, EsSVGDeRele);
                }
                else if (comp is Comp_Linea)
                {
                    var line_comp = comp as Comp_Linea;
                    var line_el = new lineElement();

                    // "0.##" keeps at most two decimals and drops trailing zeros, and the Replace
                    // turns a comma decimal separator into a dot. For example, 12.345 under a
                    // comma-decimal culture formats as "12,35" and is stored as "12.35", while 7.0
                    // is stored as "7".
                    line_el._X1 = line_comp.PosIni.X.ToString("0.##").Replace(",", ".");
                    line_el._Y1 = line_comp.PosIni.Y.ToString("0.##").Replace(",", ".");
                    line_el._X2 = line_comp.PosFin.X.ToString("0.##").Replace(",", ".");
                    line_el._Y2 = line_comp.PosFin.Y.ToString("0.##").Replace(",", ".");

                    // Stroke color and Fill color.
                    line_el._stroke = CYMEMEX_HMI_Converters.StringColor2StringSVG(line_comp.GraphStrokeBrush.ToString());

                    // Stroke Width.
                    line_el._StrokeWidth = line_comp.GraphStrokeWidth.ToString("0.##").Replace(",", ".");

                    // Unlike the other shapes, a line also passes its position in the component
                    // list to its helper.
                    SacaDXF_lineElement_nue(dxf_entidades, nivel_svg, line_el, EsSVGDeRele, contador_comp);
                }
                else if (comp is Comp_Rectangulo)
                {
                    var rect_comp = comp as Comp_Rectangulo;
                    var rect_el = new rectElement();

                    // Position
                    rect_el._posX = rect_comp.Location.X.ToString("0.##").Replace(",", ".");
                    rect_el._posY = rect_comp.Location.Y.ToString("0.##").Replace(",", ".");

                    // Siz
                    rect_el._width = rect_comp.Width.ToString("0.##").Replace(",", ".");
                    rect_el._height = rect_comp.Height.ToString("0.##").Replace(",", ".");

                    // Color de relleno
                    rect_el._fill = CYMEMEX_HMI_Converters.StringColor2StringSVG(rect_comp.FillColor.ToString());

                    // Stroke color and Fill color.
                    rect_el._stroke = CYMEMEX_HMI_Converters.StringColor2StringSVG(rect_comp.GraphStrokeBrush.ToString());

                    // Stroke Width.
                    rect_el._StrokeWidth = rect_comp.GraphStrokeWidth.ToString("0.##").Replace(",", ".");

                    // The rectangle's position and size are passed as corner plus width and height
                    // strings. The last argument is always false from this method.
                    SacaDXF_rectElement_nue(dxf_entidades, nivel_svg, rect_el, EsSVGDeRele, false);
                }
                else if (comp is Comp_Elipse)
                {
                    var eli_comp = comp as Comp_Elipse;
                    var eli_el = new eliElement();

                    // Position
                    eli_el._cx = eli_comp.Center.X.ToString("0.##").Replace(",", ".");
                    eli_el._cy = eli_comp.Center.Y.ToString("0.##").Replace(",", ".");

                    // Siz
                    eli_el._rx = eli_comp.Rx.ToString("0.##").Replace(",", ".");
                    eli_el._ry = eli_comp.Ry.ToString("0.##").Replace(",", ".");

                    // Color de relleno
                    eli_el._fill = CYMEMEX_HMI_Converters.StringColor2StringSVG(eli_comp.FillColor.ToString());

                    // Stroke color and Fill color.
                    eli_el._stroke = CYMEMEX_HMI_Converters.StringColor2StringSVG(eli_comp.GraphStrokeBrush.ToString());

                    // Stroke Width.
                    eli_el._StrokeWidth = eli_comp.GraphStrokeWidth.ToString("0.##").Replace(",", ".");

                    // The ellipse is described by its centre and its two radii, formatted in the
                    // same two-decimal, dot-separated way.
                    SacaDXF_eliElement_nue(dxf_entidades, nivel_svg, eli_el, EsSVGDeRele);
                }
                else if (comp is Comp_Texto)
                {
                    var text = comp as Comp_Texto;
                    var text_el = new textElement();

                    // Replacing the char has the same effect as the string Replace used for the
                    // other shapes.
                    text_el._x = text.TextPos.X.ToString("0.##").Replace(',', '.');
                    text_el._y = text.TextPos.Y.ToString("0.##").Replace(',', '.');

                    // These strings follow the SVG/CSS values for font style, weight and
                    // decoration, with "normal" or "none" when the flag is off.
                    text_el._FontStyle = text.TextItalic ? "italic" : "normal";
                    text_el._FontWeight = text.TextBold ? "bold" : "normal";
                    text_el._TextDecoration = text.TextUnderscore ? "underline" : "none";
                    text_el._FontFamily = text.TextFontFamily;
                    // The cast truncates rather than rounds, so a font size of 11.8 is written as
                    // "11".
                    text_el._FontSize = ((int)text.TextFontSize).ToString("0");
                    text_el._Fill = CYMEMEX_HMI_Converters.StringColor2StringSVG(text.FillColor.ToString());
                    // Only the text of the FormText is carried over. Alignment and other layout of
                    // that control are not copied.
                    text_el.TextData = text.FormText.Text;

                    // Text is placed with zero offsets and both flags false, and it does not
                    // receive EsSVGDeRele, unlike the other shapes.
                    SacaDXF_textElement_nue(dxf_entidades, nivel_svg, text_el, 0, 0, false, false);
                }
                else if (comp is Comp_Image)
                {
                    var img = comp as Comp_Image;
                    var img_el = new imgElement();

                    // pongo el nombre de la imagen completo con la ruta, no es igual que en el otro caso.
                    var full_img_fname = GlobalVariables.IToolTempImagesFolderPath + img.Source;

                    // The folder and the source name are joined by plain concatenation, so the
                    // folder path must already end with a separator.
                    img_el._href = full_img_fname;

                    // Null is passed as the fourth argument, and the helper receives the full path
                    // built above instead of the relative source.
                    SacaDXF_imgElement_2(dxf_entidades, nivel_svg, img_el, null, EsSVGDeRele);
                }
            }

            return dxf_entidades;
        }

        /// <summary>
        /// Parses the image element's position and size, renders its source file to a bitmap,
        /// writes it to disk as a 24-bit BMP, and adds a DXF Image entity at the flipped position.
        /// When the element has labelling data, it also records the image's rectangle in l_r.
        /// </summary>
        private static void SacaDXF_imgElement(int nivel_svg, DxfDocument dxf_unifilar, SVG svg_pag, Point pos_ini, short transparency, imgElement i_element, System.Windows.Threading.Dispatcher dispTranHistory, TextoBusy text_busy_dxf, string current_dxf_file_name, List<RectHMIDO> l_r)
        {
            // Extraer los datos del image
            Point posImg;
            Size ImgSize;

            posImg = new Point();
            ImgSize = new Size();

            // Scale factors come from the element itself. Only the position is multiplied by them,
            // and width and height are used exactly as parsed.
            var scaleX = SVGOperators.GetScaleX(i_element);
            var scaleY = SVGOperators.GetScaleY(i_element);

            var _pos_x = 0.0;
            var _pos_y = 0.0;

            // If a string does not parse, the value stays at its 0.0 starting value, assuming
            // GetDouble leaves the ref value untouched on failure.
            CYMEMEX_HMI_Parse.GetDouble(i_element._x, ref _pos_x);
            CYMEMEX_HMI_Parse.GetDouble(i_element._y, ref _pos_y);

            if (scaleX != 1.0)
            {
                _pos_x *= scaleX;
            }

            if (scaleY != 1.0)
            {
                _pos_y *= scaleY;
            }

            // The caller's origin offset is added after scaling, so it is itself never scaled.
            _pos_x += pos_ini.X;
            _pos_y += pos_ini.Y;

            posImg.X = _pos_x;
            // Flips SVG's downward Y into DXF's upward Y. For example, page height 600, y = 100,
            // scale 1 and pos_ini.Y = 0 give posImg.Y = 500, which is the image's top edge.
            posImg.Y = svg_pag.Height - _pos_y;

            var _width = 0.0;
            var _height = 0.0;

            CYMEMEX_HMI_Parse.GetDouble(i_element._width, ref _width);
            CYMEMEX_HMI_Parse.GetDouble(i_element._height, ref _height);

            ImgSize.Width = _width;
            ImgSize.Height = _height;

            // The element's href may be relative, so it is resolved to a full file name before the
            // file type is checked and the file is loaded.
            var fullFilename = CYMEMEX_Path.ConvertRelativeImagePath2FullFilename(i_element._href);


            TracerScreen.WriteLine("imgEl._href={0}, fullFilename={1}", i_element._href, fullFilename);

            // SVG and raster files are first turned into a FrameworkElement, and that element is
            // then rendered to a bitmap source.
            var imgSource = CYMEMEX_HMI_ImgMngr.AnyGraphFigureElement2BitmapSource(ObtenFWElementFromPath(fullFilename, svg_pag, ImgSize.Width, ImgSize.Height, scaleX));

            // When nothing could be rendered, no entity is added and no labelling rectangle is
            // recorded.
            if (imgSource == null)
            {
                return;
            }

            var bmp_imgSource = imgSource as BitmapSource;

            // File names come only from the source's base name, so images with the same base name
            // in different folders map to the same pair of files.
            var dxf_nombre_base_wf = Path.GetFileNameWithoutExtension(fullFilename);

            var dxf_nombre_img_wf_32bits = dxf_nombre_base_wf + "_32.bmp_wf";
            var dxf_nombre_img_wf_24bits = dxf_nombre_base_wf + "_24.bmp_wf";

            var full_img_wf_filename_32 = current_dxf_file_dir + @"\" + dxf_nombre_img_wf_32bits;
            var full_img_wf_filename_24 = current_dxf_file_dir + @"\" + dxf_nombre_img_wf_24bits;
            // An existing 32-bit file is reused as is, so later images with the same base name do
            // not rewrite it. Its content is PNG data despite the extension.
            if (!File.Exists(full_img_wf_filename_32))
            {
                using (var fileStream = new FileStream(full_img_wf_filename_32, FileMode.Create))
                {
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bmp_imgSource));
                    encoder.Save(fileStream);
                    fileStream.Close();
                }
            }
            // The 32-bit file is read back and converted to 24 bits per pixel before it is saved
            // as a BMP for the image definition.
            var FROM = System.Drawing.Image.FromFile(full_img_wf_filename_32);
            var dxf_img_wf_filename_24 = ConvertTo24bpp(FROM);

            try
            {
                // A save failure only shows a message box and the method continues, so the
                // definition below uses whatever file already exists at that path.
                dxf_img_wf_filename_24.Save(full_img_wf_filename_24, System.Drawing.Imaging.ImageFormat.Bmp);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            using (var fileStream = new FileStream(dxf_nombre_img_wf_24bits, FileMode.Create))
            {
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp_imgSource));
                encoder.Save(fileStream);
                fileStream.Close();
            }

            // The DXF image definition refers to the 24-bit BMP file, not to the original source.
            var ImgDef = m_ImageDef(full_img_wf_filename_24);

            TracerScreen.WriteLine(4, "posImg={0}", posImg);
            TracerScreen.WriteLine(4, "ImgSiz={0}", ImgSize);
            // netDxf places an image by its lower-left corner, so the height is subtracted from
            // the top edge. With top 500 and height 50, the image is inserted at Y = 450.
            var wf_img_line= new netDxf.Entities.Image(ImgDef, new Vector2(posImg.X, posImg.Y - ImgSize.Height), ImgSize.Width, ImgSize.Height);
            // The image is shown even when it is not aligned with the view, and clipping is turned
            // off with no boundary, so the whole bitmap is displayed.
            wf_img_line.DisplayOptions = ImageDisplayFlags.ShowImage | ImageDisplayFlags.ShowImageWhenNotAligned;
            wf_img_line.Clipping = false;
            wf_img_line.ClippingBoundary = null;
            dxf_unifilar.AddEntity(wf_img_line);

            // Returns the data that marks this element for labelling, or null when the element
            // needs no label.
            var dato_op = EsElementoAEtiquetar(svg_pag, i_element);

            if (dato_op != null)
            {
                // The recorded rectangle starts at posImg, that is, at the top edge after the
                // flip, not at the lower-left insertion point of the entity.
                l_r.Add(new EldeRo_dxf.RectHMIDO(new System.Windows.Rect(posImg.X, posImg.Y, ImgSize.Width, ImgSize.Height), dato_op));
            }
        }

        /// <summary>
        /// Fills the configuration name, version and checksum from the device's header info, each
        /// found through an id or stereotype reference string.
        /// </summary>
        private static DatosGen ObtenDatosGen(IED ied)
        {
            DatosGen dg;
            dg = new DatosGen();

            Attrib atr = null;

            // The "as" cast yields null when the reference resolves to something that is not an
            // Attrib, and that null is then passed to TextFromAttrib.
            atr = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes("%$.Header.Info.0.configName%", ied) as Attrib;
            dg.ConfigName = EldeRo.EldeRo.TextFromAttrib(atr);

            atr = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes("%$.Header.Info.0.configVersion%", ied) as Attrib;
            dg.ConfigVersion = EldeRo.EldeRo.TextFromAttrib(atr);

            atr = EldeRo.EldeRo.GetReferencedElement_Via_Idss_or_stereotypes("%$.Header.Info.0.Checksum%", ied) as Attrib;
            dg.ConfigChecksum = EldeRo.EldeRo.TextFromAttrib(atr);

            return dg;
        }

        /// <summary>
        /// Stacks boxes top to bottom into one Caja by inserting each as its own block below the
        /// previous ones. For heights 10, 25 and 5, the boxes go to Y = 0, -10 and -35, and the
        /// result's offset_vert is 40. An empty list yields a Caja with offset_vert set to 0.
        /// </summary>
        private static Caja ObtenSupercaja(List<Caja> cajas)
        {
            var c = new Caja();
            var acum = 0.0;
            for (var x = 0; x < cajas.Count; x++)
            {
                // Each box becomes a block with a generated unique name, so boxes that are alike
                // do not collide in the block table.
                var supercajas = new Insert(Block.Create(cajas[x].dxf_caja, BlockName.UniqueBlockName()));
                // Every box is flat, in the XY plane, and is inserted at unit scale.
                supercajas.Scale = new Vector3(1, 1, 1);
                // The offset is negated because boxes grow downward from Y = 0.
                supercajas.Position = new Vector3(0, -acum, 0);
                c.dxf_caja.AddEntity(supercajas);
                // The offset grows only after placement, so each box's own height pushes down the
                // next box, not itself.
                acum += cajas[x].offset_vert;
            }

            // The combined height lets the caller stack this super-box in turn, or place it
            // further.
            c.offset_vert = acum;
            return c;
        }

        /// <summary>
        /// Picks the loader by file type. SVG files become a figure scaled by ScaleX, and other
        /// files become an image named "IMAGE" sized to the given width and height.
        /// </summary>
        private static FrameworkElement ObtenFWElementFromPath(string fullFilename, SVG svg, double Width, double Height, double ScaleX)
        {
            TracerScreen.WriteLine("wwwwwwwww-ObtenFWElementFromPath()");

            if (!CYMEMEX_HMI_ImgMngr.IsSVGFile(fullFilename))
            {
                TracerScreen.WriteLine("wwwwwwwww-GetImageFromFullPath()");
                return CYMEMEX_HMI_ImgMngr.GetImageFromFullPath(fullFilename, "IMAGE", false, Width, Height);
            }
            else
            {
                TracerScreen.WriteLine("wwwwwwwww-GetImageFrom_SVG_FullPath(()");
                // On the SVG route the given width and height are not used, and only the
                // horizontal scale reaches the figure.
                return GetImageFrom_SVG_FullPath(fullFilename, svg, ScaleX);
            }
        }

        /// <summary>
        /// Loads an SVG file into a drawable figure whose stroke colour comes from the page's HMI
        /// screen properties. Returns null when the file does not load, and a warning image when it
        /// holds no components.
        /// </summary>
        private static FrameworkElement GetImageFrom_SVG_FullPath(string fullFilename, SVG svg, double ScaleX)
        {
            FrameworkElement retf;
            var uri_fullFileName = CYMEMEX_Path.ExtractFilenameFromFullPath(fullFilename);
            var urlName = Path.GetFileNameWithoutExtension(fullFilename);
            // The loader receives the name extracted from the full path, not the full path itself.
            var anyFig = SVG_Mngr.LoadSVGFile2AnyFig(uri_fullFileName, null);
            if (anyFig == null)
            {
                TracerScreen.WriteLine("uri_fullFileName={0}, fullFilename={1} no carga??!!", uri_fullFileName, fullFilename);
                return null;
            }

            // An SVG that parses to no components is replaced by the warning bitmap at half its
            // natural size, with a tooltip naming the file.
            if (anyFig.ListaComponentes.Count == 0)
            {
                // El editor no se bloqueaba al no encontrar la imagen
                retf = new Image
                {
                    Name = "IMAGE",
                    Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(CYMEMEX_HMI_ImgMngr.GetUriForWarning())
                };
                ((Image)retf).Width = ((Image)retf).Source.Width / 2;
                ((Image)retf).Height = ((Image)retf).Source.Height / 2;
                retf.ToolTip = "ErrorParsingFile" + fullFilename;
                return retf;
            }

            var Main_hmi = svg.getHMI();
            var StrokeColores = "transparent";

            // Each link of the property chain is checked, so a page without stroke colours falls
            // back to "transparent".
            if (Main_hmi.screenProp != null &&
                Main_hmi.screenProp.Colors != null &&
                Main_hmi.screenProp.Colors.StrokeColors != null &&
                Main_hmi.screenProp.Colors.StrokeColors._ColorList != null &&
                Main_hmi.screenProp.Colors.StrokeColors._ColorList.Count > 0)
            {
                // Only the first configured stroke colour is used.
                StrokeColores = Main_hmi.screenProp.Colors.StrokeColors._ColorList[0];
            }

            var StrokeColor = CYMEMEX_HMI_Converters.GetBrushFromString(StrokeColores);

            // The figure is drawn with a blue brush and the chosen stroke colour, at the
            // horizontal scale of the element.
            retf = new AnyGraphFigure(anyFig, System.Windows.Media.Brushes.Blue, StrokeColor, false)
            {
                Scale = ScaleX
            };
            return retf;
        }

        /// <summary>
        /// Builds the general-information box for a position page. It holds a title row followed by
        /// name, description, width, height and background-colour rows, and is framed by lines as
        /// wide as ancho_por_caja.
        /// </summary>
        private static Caja ObtenCajetinInicialPositionDXFGrafico(SVG svg, double alto_celda, double ancho_por_caja)
        {
            var c = new Caja();

            Line dxf_line = null;
            // The top border and the line under the title row are drawn first. The title row is
            // always exactly one cell high.
            dxf_line = new Line(new Vector2(0, -c.offset_vert), new Vector2(ancho_por_caja, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);
            dxf_line = new Line(new Vector2(0, -c.offset_vert - alto_celda), new Vector2(ancho_por_caja, -c.offset_vert - alto_celda));
            c.dxf_caja.AddEntity(dxf_line);

            var texto = "INFORMACIÓN GENERAL POSICIÓN";
            // The text baseline sits three quarters of a cell below the row's top. With alto_celda
            // = 4 and offset_vert = 4, the text goes to Y = -7.
            var pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            PonLineaTextoEnDxf(c.dxf_caja, texto, pos_texto, null, 1.5, "ROMANS", 1, 0);
            c.offset_vert += alto_celda;
            
            texto = "NOMBRE: " + svg.Name;
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            // PonLineaMultipleTextoEnDxf returns the number of cell-height lines it used, so a
            // value that wraps onto two lines advances offset_vert by 2 × alto_celda.
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);
            
            texto = "DESC: " + svg.Desc;
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);
            
            texto = "ANCHURA: " + svg.Width.ToString();
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda,null,"Romans",ancho_por_caja);

            texto = "ALTURA: " + svg.Height.ToString();
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);

            // The background colour is read from the fill of the rect in the "BackGround" group of
            // the page's defs, as text.
            var FillColor = SVGOperators.SVGGet("defs/g[@id='BackGround']/rect/@fill", svg).ToString();
            var colorfill = ColorFrom_xHHHHHHHH(FillColor);
            var colorfill_name = "";
            // A colour that cannot be parsed is labelled "Transparent". Otherwise the label is
            // whatever name GetColorName returns.
            if (colorfill == null) {
                colorfill_name = "Transparent";
            } else {
                colorfill_name = GetColorName(colorfill.ToColor());
            }
            // The label is appended in parentheses only when it is not null, so a colour with no
            // name keeps the raw fill string alone.
            if (colorfill_name != null)
            {
                FillColor = FillColor + " (" + colorfill_name + ")";
            }
            texto = "COLOR FONDO: " + FillColor;
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);

            // The bottom border and both sides are drawn last, because only now does offset_vert
            // hold the full height of the box.
            dxf_line = new Line(new Vector2(0, -c.offset_vert), new Vector2(ancho_por_caja, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);
            dxf_line = new Line(new Vector2(0, 0), new Vector2(0, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);
            dxf_line = new Line(new Vector2(ancho_por_caja, 0), new Vector2(ancho_por_caja, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);

            return c;
        }

        /// <summary>
        /// Builds the general-information box for a single-line diagram page. It shows the
        /// diagram's short name and group description, then the page name, size and background
        /// colour, with the same row layout as the position box.
        /// </summary>
        private static Caja ObtenCajetinInicialSLDDXFGrafico(SVG svg, double alto_celda, double ancho_por_caja)
        {
            var c = new Caja();

            Line dxf_line = null;
            dxf_line = new Line(new Vector2(0, -c.offset_vert), new Vector2(ancho_por_caja, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);
            dxf_line = new Line(new Vector2(0, -c.offset_vert - alto_celda), new Vector2(ancho_por_caja, -c.offset_vert - alto_celda));
            c.dxf_caja.AddEntity(dxf_line);

            // Datos del SLDiagram
            var sld=svg.Parent as SLDiagram;
            
            var texto = "INFORMACIÓN GENERAL UNIFILAR";
            var pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            PonLineaTextoEnDxf(c.dxf_caja, texto, pos_texto, null, 1.5, "ROMANS", 1, 0);
            c.offset_vert += alto_celda;

            // The page's parent must be an SLDiagram. Otherwise sld is null and this first access
            // to it throws.
            texto = "NOMBRE: " + sld._shortname;
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);
            
            texto = "DESC: " + sld.GrpDesc;
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);

            // Datos de la página
            texto = "NOMBRE DE PÁGINA: " + svg.PageName;
            // The page rows follow the diagram rows and use the same wrapping and offset rules.
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);
            
            texto = "ANCHURA: " + svg.Width.ToString();
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);

            texto = "ALTURA: " + svg.Height.ToString();
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);

            // The background-colour row is built in the same way as in the position box.
            var FillColor = SVGOperators.SVGGet("defs/g[@id='BackGround']/rect/@fill", svg).ToString();
            var colorfill = ColorFrom_xHHHHHHHH(FillColor);
            var colorfill_name = "";
            if (colorfill == null) {
                colorfill_name = "Transparent";
            } else {
                colorfill_name = GetColorName(colorfill.ToColor());
            }
            if (colorfill_name != null) {
                FillColor = FillColor + " (" + colorfill_name + ")";
            }
            texto = "COLOR FONDO: " + FillColor;
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);


            // The frame is closed only after the last row, so its sides span the full height.
            dxf_line = new Line(new Vector2(0, -c.offset_vert), new Vector2(ancho_por_caja, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);
            dxf_line = new Line(new Vector2(0, 0), new Vector2(0, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);
            dxf_line = new Line(new Vector2(ancho_por_caja, 0), new Vector2(ancho_por_caja, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);

            return c;
        }

        /// <summary>
        /// Builds the information box for a relay page. It shows name, description, base and the
        /// page's place in the display order, and has no background-colour row.
        /// </summary>
        private static Caja ObtenCajetinInicialReleDXFGrafico(SVG svg, double alto_celda, double ancho_por_caja, int count_svgs, string m_base)
        {
            var c = new Caja();

            Line dxf_line = null;
            dxf_line = new Line(new Vector2(0, -c.offset_vert), new Vector2(ancho_por_caja, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);
            dxf_line = new Line(new Vector2(0, -c.offset_vert - alto_celda), new Vector2(ancho_por_caja, -c.offset_vert - alto_celda));
            c.dxf_caja.AddEntity(dxf_line);

            // The title text is the same as in the single-line diagram box.
            var texto = "INFORMACIÓN GENERAL UNIFILAR";
            var pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            PonLineaTextoEnDxf(c.dxf_caja, texto, pos_texto, null, 1.5, "ROMANS", 1, 0);
            c.offset_vert += alto_celda;

            texto = "NOMBRE: " + svg.Name;
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);

            texto = "DESC: " + svg.Desc;
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);

            // The base text comes from the caller unchanged.
            texto = "BASE: " + m_base;
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, null, "Romans", ancho_por_caja);

            // Order is zero-based, so the first of five pages shows "1/5".
            texto = "ORDEN VISUALIZACiÖN: " + (svg.Order + 1).ToString() + "/" + count_svgs.ToString();
            pos_texto = new System.Windows.Point(0, -c.offset_vert - (alto_celda * 3 / 4));
            // Only this row passes an explicit colour, black from RGB 0,0,0. The other rows pass
            // null.
            c.offset_vert += alto_celda * PonLineaMultipleTextoEnDxf(c.dxf_caja, texto, pos_texto, 1.5, alto_celda, new netDxf.AciColor(0, 0, 0), "Romans", ancho_por_caja);

            // The frame is closed in the same way as in the other boxes, after all rows have
            // advanced offset_vert.
            dxf_line = new Line(new Vector2(0, -c.offset_vert), new Vector2(ancho_por_caja, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);
            dxf_line = new Line(new Vector2(0, 0), new Vector2(0, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);
            dxf_line = new Line(new Vector2(ancho_por_caja, 0), new Vector2(ancho_por_caja, -c.offset_vert));
            c.dxf_caja.AddEntity(dxf_line);
            return c;
        }
    }
}
