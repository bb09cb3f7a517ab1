/*
 * Static helpers that turn image reference strings into WPF elements and render WPF visuals into
 * bitmaps for the editor. A reference string is built by joining the type, origin and path
 * prefixes held in the static fields. CYMEMEX_HMI_ImgMngr.GetInfoFromRef parses it back into a
 * type, an origin and a path, and GetFrameworkElementFromRef and AreSVGsSameSize use those to
 * decide how the figure is loaded. Canvas rendering goes through CanvasToBitmapFile.
 * PreviewPageOnOldPDC uses it to write a temporary BMP and lay that over a device frame image in a
 * modal, borderless window. Failures that the code checks for are reported to
 * CentralConsoleAndErrorManager and come back as a false result or as the erroneous-reference
 * element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Cymemex.Common.CentralError;
using Xceed.Wpf.Toolkit;
using Cymemex.Common.ResourceLibrary;
using System.IO;
using Cymemex.Common.ResourceLibrary.SVG;
using System.Windows.Media.Effects;
using Cymemex.Common.ResourceLibrary.Translation;
using static Cymemex.Common.ResourceLibrary.CymemexAssistantMessageBox;
using System.Resources;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The class keeps no instance state; the only shared values are the four prefix strings, which
    /// nothing in this class reassigns.
    /// </summary>
    public static class CYMEMEX_ImgMngr
    {

        /// <summary>
        /// Prefixes are joined in a fixed order, type first and then origin, so an SVG from the
        /// catalog becomes "svg:catalog:" followed by the catalog ID.
        /// </summary>
        static string SVGCOMP = "svg:";
        static string IMAGECOMP = "image:";
        static string CATALOGCOMP = "catalog:";
        static string FILECOMP = "file:";
        /// <summary>
        /// Actualiza la referencia de un SVG con la información del nuevo SVG seleccionado
        /// </summary>
        /// <param name="fullRef"></param>
        /// <param name="newSVGRef"></param>
        public static void UpdateSVGReference (ref string fullRef, string newSVGRef)
        {
            // The old value is discarded entirely, so any previous origin or path is replaced; for
            // newSVGRef "Pump" the result is "svg:catalog:Pump".
            fullRef = SVGCOMP + CATALOGCOMP + newSVGRef;
        }

        /// <summary>
        /// Actualiza la referencia de una imagen con la información del nuevo SVG seleccionado
        /// </summary>
        /// <param name="fullRef"></param>
        /// <param name="newImageRef"></param>
        public static void UpdateImageReference(ref string fullRef, string newImageRef)
        {
            // Only the text after the last '/' is kept, so "lib/icons/pump.png" yields
            // "image:file:pump.png"; a reference with no '/' is used whole, and backslash
            // separators are not stripped.
            int index = newImageRef.LastIndexOf('/');
            if (index >= 0)
                fullRef = IMAGECOMP + FILECOMP + newImageRef.Substring(index + 1);
            else
                fullRef = IMAGECOMP + FILECOMP + newImageRef;
        }

        /// <summary>
        /// Obtiene un Elemento a partir de un arrastre de elemento desde la Barra de Catalogo
        /// </summary>
        public static FrameworkElement GetFrameworkElementDropFromCatalog(DragEventArgs e, out string Ref)
        {
            FrameworkElement drOriginalFrElem = null;
            Ref = "";

            // A drop carrying any other data format skips this block and returns null with Ref
            // left empty.
            if (e.Data.GetDataPresent("catalogElementFormat"))
            {
                // A catalog drop is accepted only when the event source is a Canvas; otherwise
                // null is returned before Ref is built.
                if (!(e.Source is Canvas)) // target canvas
                    return null;
                AnyFigure anyFig = e.Data.GetData("catalogElementFormat") as AnyFigure;

                // The catalog ID is wrapped in the same svg:catalog: form that UpdateSVGReference
                // writes, so the stored reference and the element built from it match.
                Ref = SVGCOMP + CATALOGCOMP + anyFig.ID;
                drOriginalFrElem = GetFrameworkElementFromRef(Ref);
            }
            return drOriginalFrElem;
        }

        /// <summary>
        /// Obtiene el FrameworkElement correspondiente a una información almacenada en el campo ImageRef (página, Editor SL...)
        /// </summary>
        public static FrameworkElement GetFrameworkElementFromRef(string Ref)
        {
            // Uses a black background brush, a white foreground brush, no monochrome conversion
            // and no Defs container, so a reference whose origin is Defs is logged as a
            // development error and yields the erroneous-reference element.
            return GetFrameworkElementFromRef (Ref, Brushes.Black, Brushes.White, false, null);
        }

        /// <summary>
        /// Obtiene el FrameworkElement correspondiente a una información almacenada en el campo ImageRef (página, Editor SL...)
        /// </summary>
        public static FrameworkElement GetFrameworkElementFromRef(string Ref, Brush bkColor, Brush fgColor, bool flgMono, Cymemex.Common.ICFDataManager.Models.Defs storingDef)
        {
            CYMEMEX_HMI_ImgMngr.imgOrigen fOrg;
            CYMEMEX_HMI_ImgMngr.imgType fType;
            string path;
            // An unparsable reference goes straight to the placeholder element without entering
            // the switch.
            if (!CYMEMEX_HMI_ImgMngr.GetInfoFromRef(Ref, out fType, out fOrg, out path))
            {
                return CYMEMEX_HMI_ImgMngr.GetImageForErroneousRef();
            }

            try
            {
                switch (fType)
                {
                    case CYMEMEX_HMI_ImgMngr.imgType.fileSVG:
                        switch (fOrg)
                        {
                            case CYMEMEX_HMI_ImgMngr.imgOrigen.Page:
                                // Page SVGs are resolved against the accessories catalog of the
                                // currently active block page, so the result depends on which page
                                // is active at call time.
                                return CYMEMEX_HMI_ImgMngr.GetSVGAsFrameworkElement(EditorConsolaModule.Editor.superBlockPagesList.ActiveBlockPage.catAccesories, path, bkColor, fgColor, flgMono);
                            case CYMEMEX_HMI_ImgMngr.imgOrigen.Catalog:
                                // Catalog SVGs come from the editor's shared component catalog
                                // instead.
                                return CYMEMEX_HMI_ImgMngr.GetSVGAsFrameworkElement(EditorConsola.ComponentCatalog, path, bkColor, fgColor, flgMono);
                            case CYMEMEX_HMI_ImgMngr.imgOrigen.Defs:
                                if (storingDef == null)
                                {
                                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                                        CentralConsoleAndErrorManager.ErrorDetails.DevelopmentError,
                                        "GetFrameworkElementFromRef storingDef cannot be null for <" + Ref + ">");
                                }
                                else
                                {
                                    // The Defs lookup is keyed by the whole Ref string, not by the
                                    // parsed path.
                                    Cymemex.Common.ICFDataManager.Models.GraphDef graph = storingDef.GetGraphDefByID(Ref);
                                    if (graph != null)
                                    {
                                        AnyFigure fig = CYMEMEX_Converters.GetAnyFigureFromElementDef(graph);
                                        if (fig != null)
                                        {
                                            AnyGraphFigure anyF = new AnyGraphFigure(fig, bkColor, fgColor, flgMono)
                                            {
                                                ToolTip = Ref,
                                                Name = Ref
                                            };
                                            return anyF;
                                        }
                                    }
                                    // Reached when the graph definition is missing or cannot be
                                    // converted to a figure; control then reaches the placeholder
                                    // return after the switch.
                                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                                        CentralConsoleAndErrorManager.ErrorDetails.DevelopmentError,
                                        "GetFrameworkElementFromRef error creating <" + Ref + "> from Defs");
                                }
                                break;
                            case CYMEMEX_HMI_ImgMngr.imgOrigen.Arrow:
                            case CYMEMEX_HMI_ImgMngr.imgOrigen.Geometry:
                            case CYMEMEX_HMI_ImgMngr.imgOrigen.Icon:
                            case CYMEMEX_HMI_ImgMngr.imgOrigen.SingleLine:
                            // Arrow, Geometry, Icon, SingleLine and any other origin are not
                            // resolved as file SVGs here and end at the placeholder.
                            default:
                                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                                    CentralConsoleAndErrorManager.ErrorDetails.DevelopmentError,
                                    "GetFrameworkElementFromRef unable to proccess <" + Ref + ">");
                                break;
                        }
                        break;
                    case CYMEMEX_HMI_ImgMngr.imgType.svgText:
                        // Text-based SVG references are passed whole to the HMI image manager,
                        // ignoring the parsed origin and path.
                        return CYMEMEX_HMI_ImgMngr.GetFrameworkElementFromReference(Ref, bkColor, fgColor, flgMono);
                }
                // Every combination that did not return above ends here, including image types
                // other than the two handled.
                return CYMEMEX_HMI_ImgMngr.GetImageForErroneousRef();
            }
            catch
            {
                // Any exception raised while building the element is swallowed and replaced by the
                // placeholder.
                return CYMEMEX_HMI_ImgMngr.GetImageForErroneousRef();
            }
        }

        /// <summary>
        /// Wraps the reference text itself in an ExtendedTextBlock, with no parsing or lookup.
        /// </summary>
        public static FrameworkElement GetFrameworkElementFromText(string Ref)
        {
            ExtendedTextBlock textBlock = new ExtendedTextBlock
            {
                Text = Ref
            };
            return textBlock;
        }

    



        /// <summary>
        /// Convierten el contenido de la zona de dibujo (el contenido de MainCanvas) a un archivo de imagen temporal
        /// </summary>
        /// <param name="cnv2Convert">Zona a convertir (contenido del editor o del CymemexSLDEditor)</param>
        /// <param name="exitFilename">Archivo de salida</param>
        /// <param name="flgMono">Conversion a escala de grises</param>
        public static bool CanvasToBitmapFile(Canvas cnv2Convert, string exitFilename, bool flgMono)
        {
            

            // An unset Width or Height (NaN) is treated as 0 for the measure and arrange pass.
            Size newsize = new Size(double.IsNaN(cnv2Convert.Width) ? 0 : cnv2Convert.Width, double.IsNaN(cnv2Convert.Height) ? 0 : cnv2Convert.Height);
            cnv2Convert.Measure(newsize);
            cnv2Convert.Arrange(new Rect(newsize));
            // Forcing layout here gives a canvas that is not on screen real ActualWidth and
            // ActualHeight values before they are checked and rendered.
            cnv2Convert.UpdateLayout();

            if ((cnv2Convert.ActualWidth <= 0) || (cnv2Convert.ActualHeight <= 0))
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                  CentralConsoleAndErrorManager.ErrorDetails.DevelopmentError,
                  "CanvasToBitmapFile: Actual size error: " + cnv2Convert.ActualWidth + "x" + cnv2Convert.ActualHeight);
                return false;
            }
            // Pixel size is the laid-out size minus the margins, truncated to int. An 800x600
            // canvas with a margin of 10 on every side gives a 780x580 bitmap. It is rendered at
            // 96 DPI, so one pixel equals one device-independent unit.
            int wd = (int) (cnv2Convert.ActualWidth - cnv2Convert.Margin.Left - cnv2Convert.Margin.Right);
            int hg = (int) (cnv2Convert.ActualHeight - cnv2Convert.Margin.Top - cnv2Convert.Margin.Bottom);
            RenderTargetBitmap bmp = new RenderTargetBitmap (wd, hg, 96, 96, PixelFormats.Default);

            RenderOptions.SetBitmapScalingMode(bmp, BitmapScalingMode.HighQuality);
            bmp.Render(cnv2Convert);

            // The frame is encoded as BMP whatever extension exitFilename has.
            BmpBitmapEncoder savetofile = new BmpBitmapEncoder();
            savetofile.Frames.Add(BitmapFrame.Create(bmp));
            try
            {
                // File.OpenWrite opens an existing file without truncating it, or creates the file
                // if it does not exist.
                using (FileStream fs = File.OpenWrite(exitFilename))
                {
                    savetofile.Save(fs);
                }
            }
            catch(IOException e)
            {
                // I/O errors and any other write failure are both logged as file format errors and
                // return false, so the black-and-white step is skipped.
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                  CentralConsoleAndErrorManager.ErrorDetails.FileFormatError,
                  "Opening :" +exitFilename+" "+ e.Message);
                return false;
            }
            catch(Exception e)
            {
                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                  CentralConsoleAndErrorManager.ErrorDetails.FileFormatError,
                  "Opening or writting:" + exitFilename + " " + e.Message);
                return false;
            }

            // For monochrome output, the written file is converted to black and white and that
            // conversion's result becomes the return value. The ref argument is the local
            // parameter, so the caller's string is not changed.
            if(flgMono) 
                return CYMEMEX_HMI_ImgMngr.ConvertFile2BW(exitFilename,true, ref exitFilename);
            else
                return true;
        }

        // The element is temporarily moved to 0,0 on the canvas and rendered
        // as a bitmap; afterwards it is returned to its original position.
        public static bool ToImage(Canvas cnv, FrameworkElement drFig, out Image repFig)
        {
            // The original Canvas.Left and Canvas.Top are saved first. They are NaN if they were
            // never set, and NaN is written back at the end.
            Point src = new Point(Canvas.GetLeft(drFig), Canvas.GetTop(drFig));

            drFig.SnapsToDevicePixels = true;
            Canvas.SetLeft(drFig, 0);
            Canvas.SetTop(drFig, 0);

            cnv.SnapsToDevicePixels = true;
            // UpdateLayout makes the move to 0,0 take effect before the snapshot is taken.
            cnv.UpdateLayout();

            repFig = new Image();
            repFig.HorizontalAlignment = HorizontalAlignment.Center;
            repFig.Stretch = Stretch.Uniform;
            repFig.VerticalAlignment = VerticalAlignment.Center;
            repFig.Source = drFig.BitmapSource();

            Canvas.SetLeft(drFig, src.X);
            Canvas.SetTop(drFig, src.Y);

            // Layout is refreshed again so the canvas reflects the restored position; every path
            // returns true.
            cnv.UpdateLayout();
            drFig.SnapsToDevicePixels = true;
            return true;
        }

        /// <summary>
        /// import a bitmap/svg/png file (select a new figure)
        /// </summary>
        public static bool SelectImageSourceFromFile (ref Image inOutImage, out Uri imgUri, PrgDef.GraphFileFormat filesFormat, bool flgMonochrome)
        {
            inOutImage.SnapsToDevicePixels = true;

            // A null Uri means no file was obtained, and false is returned with the image's Source
            // untouched; only SnapsToDevicePixels has been set.
            imgUri = HMIFileManager.GetGraphFileUri(filesFormat);
            if (imgUri == null)
                return false;

			// Stretch.None shows the image at its natural size instead of scaling it to the
			// control.
			inOutImage.Stretch = Stretch.None;

			// The HMI image manager fills inOutImage from imgUri, with flgMonochrome passed
			// through.
			CYMEMEX_HMI_ImgMngr.SetBitmapImageTestingMonochrome(flgMonochrome, imgUri, inOutImage, true);

            return true;
        }

        /// <summary>
        /// import a bitmap/svg/png file (select a new figure)
        /// </summary>
        /// DEPRECATED
        public static bool SelectImageSourceFromFile2(ref Image inOutImage, out Uri imgUri, PrgDef.GraphFileFormat filesFormat, bool flgMonochrome)
        {
            imgUri = HMIFileManager.GetGraphFileUri(filesFormat);
            if (imgUri == null)
                return false;

            // --- comprobar el formato de la imagen
            BitmapImage bmpImage = CYMEMEX_HMI_ImgMngr.BitmapFromUri(imgUri) as BitmapImage;

            // Created empty and filled only when the user accepts colour conversion.
            FormatConvertedBitmap formConvImg = new FormatConvertedBitmap();

            // If the image needs format conversion, ask for user.
            if (CYMEMEX_HMI_ImgMngr.IsImgColorConversionNeeded(flgMonochrome, bmpImage))
            {
                // The assistant box result is mapped onto MessageBoxResult. Declining returns
                // false before inOutImage changes, though imgUri already holds the chosen file.
                var taExiste = (CymemexAssistantMessageBox.ShowYesNo(Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("ErrorMsgBMPColorNotSupported")
                    + Constants.NewLineString
                    + Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("QueryConvert2Monochrome"),
                    parentWindow: Application.Current.MainWindow) == CymemexAssistantMessageBoxResult.Yes ? MessageBoxResult.Yes : MessageBoxResult.No);
                if (taExiste == MessageBoxResult.No) 
                    return false;

                CYMEMEX_HMI_ImgMngr.ImgColorConversion(bmpImage, ref formConvImg);

                inOutImage.Source = formConvImg;
            }
            else // converted image
            {
                inOutImage.Source = bmpImage;  // use visible content

                // Stride is one bit per pixel rounded up to whole bytes: a 20-pixel row gives 20/8
                // = 2, plus one byte for the 4 remaining pixels, for a total of 3.
                int xStride = (bmpImage.PixelWidth / 8);
                if ((bmpImage.PixelWidth % 8) != 0)
                    xStride++;

                // The buffer holds one stride-sized row for each pixel row.
                byte[] monopixels = new byte[bmpImage.PixelHeight * xStride];
                bmpImage.CopyPixels(monopixels, xStride, 0);

                // Rebuilt with the same pixels, format and palette but fixed at 96 DPI.
                BitmapSource newSource =
                  BitmapSource.Create(bmpImage.PixelWidth, bmpImage.PixelHeight,
                  96, 96, bmpImage.Format, bmpImage.Palette,
                  monopixels, xStride);

                BmpBitmapEncoder bmpEnc = new BmpBitmapEncoder();
                bmpEnc.Frames.Add(BitmapFrame.Create(newSource));

                // The visible source is cleared before the sidecar file is rewritten.
                inOutImage.Source = null;
                try
                {
                    // The output is written next to the source as its local path plus
                    // "_DPI96.bmp", so "a.bmp" becomes "a.bmp_DPI96.bmp"; any earlier copy is
                    // deleted first.
                    File.Delete(imgUri.LocalPath + "_DPI96.bmp");
                    FileStream encoderStream = new FileStream(imgUri.LocalPath + "_DPI96.bmp", FileMode.Create);
                    bmpEnc.Save(encoderStream);
                    encoderStream.Close();
                }
                catch(System.Exception e)
                {
                    // A write failure only raises a developer warning; execution continues, and
                    // imgUri is still switched to the sidecar path and loaded from it.
                    CentralConsoleAndErrorManager.ThrowWarningDeveloper("HMI - EditorCanvasMouse - Imagen temporal no puede recrearse : " + imgUri.LocalPath + " Excepcion:" + e.Message);
                }
                // Callers receive the sidecar Uri rather than the file originally chosen.
                imgUri = new Uri(imgUri.LocalPath + "_DPI96.bmp");

                inOutImage.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(imgUri);
            }

            // Nearest-neighbour scaling keeps pixels sharp instead of blending them when the image
            // is resized.
            RenderOptions.SetBitmapScalingMode(inOutImage, BitmapScalingMode.NearestNeighbor);

            return true;
        }


        /// <summary>
        /// Opens a 600x600 window with a blue drawing surface and places two user-selected images
        /// at (1,1) and (201,1). If either selection returns false, the method stops and the window
        /// is never shown.
        /// </summary>
        public static void TestWindowElem()
        {
            Window w = new Window();
            w.WindowStyle = WindowStyle.SingleBorderWindow;
            w.SnapsToDevicePixels = true;
            w.Height = w.Width = 600;

            DrawingSurface cv = new DrawingSurface();
            cv.Height = cv.Width = 600;
            cv.SnapsToDevicePixels = true;

            w.Content = cv;

            RenderOptions.SetBitmapScalingMode(cv, BitmapScalingMode.NearestNeighbor);

            w.Content = cv;

            RenderOptions.SetBitmapScalingMode(cv, BitmapScalingMode.NearestNeighbor);

            Uri imgUri;
            Image image0_1 = new Image();

			if (!CYMEMEX_ImgMngr.SelectImageSourceFromFile(ref image0_1, out imgUri, PrgDef.GraphFileFormat.All,true)) return;

            cv.Children.Add(image0_1);
            Canvas.SetLeft(image0_1, 1);
            Canvas.SetTop(image0_1, 1);

            cv.UpdateLayout();
            image0_1.UpdateLayout();

            cv.Background = Brushes.Blue;

            Image image1_1 = new Image();

            if (!CYMEMEX_ImgMngr.SelectImageSourceFromFile(ref image1_1, out imgUri, PrgDef.GraphFileFormat.All,true)) return;
            image1_1.SnapsToDevicePixels = true;
            cv.Children.Add(image1_1);
            Canvas.SetLeft(image1_1, 201);
            Canvas.SetTop(image1_1, 1);

            cv.UpdateLayout();
            image1_1.UpdateLayout();

            cv.Background = Brushes.Blue;

            w.Show();
        }



 



        /// <summary>
        /// Shows a modal preview of drSurface inside a device frame picture. The frame image fills
        /// an 800x600 surface, the canvas is rendered to a temporary BMP through
        /// CanvasToBitmapFile, and that bitmap is placed over the frame.
        /// </summary>
        public static void PreviewPageOnOldPDC(DrawingSurface drSurface, bool monochrome)
        {

            Window msgBox = new Window();

            msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            msgBox.WindowStyle = WindowStyle.None;
            msgBox.SnapsToDevicePixels = true;
            // The window sizes itself to the 800x600 surface and has no border, so it is moved and
            // closed only through the handlers attached below.
            msgBox.SizeToContent = SizeToContent.WidthAndHeight;

            DrawingSurface drSurf = new DrawingSurface();
            drSurf.Width = 800;
            drSurf.Height = 600;
            drSurf.SnapsToDevicePixels = true;
            msgBox.Content = drSurf;

            Image imgFRM = new Image();
            imgFRM.Name = "IMAGE";
            imgFRM.Stretch = System.Windows.Media.Stretch.Uniform;
            imgFRM.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/LayoutOldPCD.png"));
            imgFRM.HorizontalAlignment = HorizontalAlignment.Center;
            imgFRM.VerticalAlignment = VerticalAlignment.Center;

            drSurf.Children.Add(imgFRM);
            Canvas.SetLeft(imgFRM, 0);
            Canvas.SetTop(imgFRM, 0);

            // this is in fact two images: the device layout and the page content
            string fileTmp = GlobalVariables.LocalAppDataTempFolder + "tmpimg.bmp";
            // Rendering goes through a file, so the monochrome conversion in CanvasToBitmapFile
            // also applies to the preview.
            CanvasToBitmapFile(drSurface, fileTmp, monochrome);

            imgFRM = new Image();
            // Stretch.None inside a fixed 796x480 box shows the page bitmap at one pixel per unit,
            // cropped to that box and offset by (4,73) into the frame.
            imgFRM.Stretch = System.Windows.Media.Stretch.None;
            imgFRM.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri(fileTmp));
            imgFRM.Width = 796;
            imgFRM.Height = 480;
            imgFRM.HorizontalAlignment = HorizontalAlignment.Left;
            imgFRM.VerticalAlignment = VerticalAlignment.Top;
            drSurf.Children.Add(imgFRM);

            Canvas.SetLeft(imgFRM, 4);
            Canvas.SetTop(imgFRM, 73);

            TextBlock exitBoton = new TextBlock();
            exitBoton.Text = ">> EXIT <<";
            exitBoton.TextAlignment = TextAlignment.Center;
            exitBoton.VerticalAlignment = VerticalAlignment.Bottom;
            exitBoton.Width = 112;
            exitBoton.Height = 21;
            exitBoton.Background = System.Windows.Media.Brushes.LightGray;
            exitBoton.Foreground = System.Windows.Media.Brushes.Red;
            // Clicking the text closes the window through r_MouseDown.
            exitBoton.MouseDown += new System.Windows.Input.MouseButtonEventHandler(r_MouseDown);

            drSurf.Children.Add(exitBoton);
            Canvas.SetLeft(exitBoton, 685);
            Canvas.SetTop(exitBoton, 25);

            // A left-button press anywhere on the surface starts a window drag.
            drSurf.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(MoveWindowMgr);

            // ShowDialog blocks until the window is closed.
            msgBox.ShowDialog();
        }

        /// <summary>
        /// Walks from TextBlock to DrawingSurface to Window, which requires exactly the element
        /// tree built in PreviewPageOnOldPDC; with any other parent chain the casts yield null and
        /// the call throws.
        /// </summary>
        static private void r_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        { // close editor window
            ((((sender as TextBlock).Parent as DrawingSurface).Parent as Window)).Close();
        }

        /// <summary>
        /// DragMove works only while the left button is held, which matches the MouseLeftButtonDown
        /// subscription; the surface must be the window's direct content.
        /// </summary>
        static private void MoveWindowMgr(object sender, System.Windows.Input.MouseButtonEventArgs e)
        { // drag editor window
            (((sender as DrawingSurface).Parent as Window)).DragMove();
        }

        /// <summary>
        /// Both references must parse and share the same type and origin. Only file SVGs from a
        /// page or from the catalog are compared; any other pair logs "unhandled types" and returns
        /// false.
        /// </summary>
        public static bool AreSVGsSameSize(Catalog componentCatalog, Catalog cat, string ID1, string ID2)
        {
            CYMEMEX_HMI_ImgMngr.imgType fType1, fType2;
            CYMEMEX_HMI_ImgMngr.imgOrigen fOrg1, fOrg2;
            string path1, path2;

            if ((!CYMEMEX_HMI_ImgMngr.GetInfoFromRef(ID1, out fType1, out fOrg1, out path1)) || (!CYMEMEX_HMI_ImgMngr.GetInfoFromRef(ID2, out fType2, out fOrg2, out path2)))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                   CentralConsoleAndErrorManager.ErrorDetails.BasicGrafics,
                   "Elements ID <" + ID1 + "> <" + ID2 + "> not found at catalog");
                return false;
            }

            if ((fType1 != fType2) || (fOrg1 != fOrg2))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                   CentralConsoleAndErrorManager.ErrorDetails.BasicGrafics,
                   "AreSVGsSameSize: different types");
                return false;
            }


            if ((fType1 == CYMEMEX_HMI_ImgMngr.imgType.fileSVG) && (fOrg1 == CYMEMEX_HMI_ImgMngr.imgOrigen.Page))
            {
                // Page SVGs are loaded from disk by their parsed paths; a file that fails to load
                // returns false without logging here.
                AnyFigure drF1 = SVG_Mngr.LoadSVGFile2AnyFig(path1);
                if (drF1 == null)
                    return false;
                AnyGraphFigure anyF1 = new AnyGraphFigure(drF1);
                AnyFigure drF2 = SVG_Mngr.LoadSVGFile2AnyFig(path2);
                if (drF2 == null)
                    return false;
                AnyGraphFigure anyF2 = new AnyGraphFigure(drF2);

                // Sizes must match exactly as doubles: 40x20 against 40x20 returns true, while
                // 40x20 against 40x30 logs a translated size-mismatch message and returns false.
                if ((anyF1.DefFigure.Siz.Width == anyF2.DefFigure.Siz.Width) && (anyF1.DefFigure.Siz.Height == anyF2.DefFigure.Siz.Height))
                    return true;

                CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                   CentralConsoleAndErrorManager.ErrorDetails.BasicGrafics,
                   UITextLookupConverter.Traduccion("ElementsID") + " <" + path1 + "> <" + path2 + "> " + UITextLookupConverter.Traduccion("WithDifferentSizesSP") + anyF1.DefFigure.Siz.ToString() + " <> " + anyF2.DefFigure.Siz.ToString());
                return false;
            }
            else if ((fType1 == CYMEMEX_HMI_ImgMngr.imgType.fileSVG) && (fOrg1 == CYMEMEX_HMI_ImgMngr.imgOrigen.Catalog))
            {
                // Catalog SVGs are looked up by parsed path in componentCatalog; if either is
                // missing, an error is logged and false is returned.
                AnyFigure anyF1 = Catalog_Mngr.SearchElementAtCatalog(componentCatalog, path1);
                AnyFigure anyF2 = Catalog_Mngr.SearchElementAtCatalog(componentCatalog, path2);
                if (anyF1 == null || anyF2 == null)
                {
                    CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                       CentralConsoleAndErrorManager.ErrorDetails.BasicGrafics,
                       "Elements ID <" + path1 + "> <" + path2 + "> not found at catalog");
                    return false;
                }

                // The catalog figures' own Siz is compared directly, with the same exact-equality
                // rule as for page SVGs.
                if ((anyF1.Siz.Width == anyF2.Siz.Width) && (anyF1.Siz.Height == anyF2.Siz.Height))
                    return true;
                else
                {
                    CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.Error,
                       CentralConsoleAndErrorManager.ErrorDetails.BasicGrafics,
                       "Elements ID <" + ID1 + "> <" + ID2 + "> with different sizes (" + anyF1.Siz.Width.ToString() + "x" + anyF1.Siz.Height.ToString() + ") <> (" + anyF2.Siz.Width.ToString() + "x" + anyF2.Siz.Height.ToString() + ")");
                    return false;
                }
            }
            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
                   CentralConsoleAndErrorManager.ErrorDetails.BasicGrafics,
                   "AreSVGsSameSize: unhandled types");
            return false;
        }

    }


}
