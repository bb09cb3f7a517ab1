using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using System.Xml.Serialization;


using Microsoft.Practices.Prism.UnityExtensions;

using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Utils;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;
using Microsoft.Win32;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Interaction logic for EditorConsola.xaml
    /// </summary>
    public partial class EditorConsola : UserControl
    {

        private static string ruta_para_dibujos = GlobalVariables.IToolTempImagesFolderPath;
        
        private static int offset_texto = 15;

        // __________________ inicio definiciones manejo de la paginacion ______________________

        private static int[] n_equs_pag = { 32, 40, 40, 40, 40 };
        private static double signalOpacity = 0.8111;
        private static int[] barras_prim_pag = { 159, 457, 159, 457 };
        private static int[] barras_resto_pag = { 10, 308, 457, 10, 457 };

        //  _____________________ fin definiciones manejo de la paginacion

        //____________________________ inicio definiciones estado canvas ___________________
        private enum CanvasState
        {
            Idle,
            Drawing,
            Dragging,
            Moving,
            Selecting,
            MultiSelecting,
            MovingGlifo,
            SelectingGlifo,
            Configuring,
			RelocatingLabel
        }
        //________________________ fin definiciones estado canvas ___________________

        // _____________ inicio definiciones de glifos ________________________
        public enum BasicRep
        {
            image,
            svg,
            text,
            color,
            line,
            barra,
            inttxt,
            decimaltxt,
            buttonSLD,
            buttonPOS,
            buttonLED,
            rectangle,
            ellipse,
            none
        }
        // ______________ fin definiciones de gifos ________________



        private static CanvasState canvasState = CanvasState.Idle;
        private static bool ignora_mouse_move = false;
        private static Point posMouse = new Point(-1, -1);
        private static bool flgUseStandardLine = true;
        private static bool showConnectionEstablished = false;
		
		
        // ---------------- inicio definiciones colocación de glifos con puntos ------------------
        // enumerado para estado de la polilínea
        private enum StatPolilinea
        {
            Indefinido, Vertical, Horizontal
        }
		// ------------------ fin definiciones colocacioón de glifos con puntos1 ------------------

        // menuContdown cuando se pulsa en el menú de debajo para editar el objeto que se referencia debajo.
        static ContextMenu menuCont_vie = null;
        static FrameworkElement fe_vie = null;

        static int posic_id_gr = -1;


        /// <summary>
        /// Maps a key to the references that share it and, through RefsValComun, to their common
        /// value, if any.
        /// </summary>
        private static SortedDictionary<string, RefsValComun> dicc_refs_val = null;

        public static List<List<DataUnit>> comunes = null;


        /// <summary>
        /// Holds several graphic elements that act as one component, shown or hidden together
        /// through visible.
        /// </summary>
        public class conjunto_sipco
        {
            // clase para combinar varios elementos gráficos distinto de linea que formen un único componente. P.e. el switch STC
            public List<FrameworkElement> elems;
            public bool visible;
            public conjunto_sipco()
            {
                // nothing to do here
            }
        }

#if false // repeat of RefsValComun in EditorConsola.CommonAttribs.cs (that copy builds: it keeps the first value, as RecalculaValor and AddListRec expect)
        /// <summary>
        /// This is a struct, so AddRef changes _value only on the instance it is called on. Copies
        /// share the same refs list, though, so an added reference shows up in every copy.
        /// </summary>
        private struct RefsValComun
        {
            public string _value;
            public List<RefVal> refs;

            /// <summary>
            /// Starts with one reference, so _value is that reference's value until a differing one
            /// is added.
            /// </summary>
            public RefsValComun(string ref_par, string _value_par)
            {
                _value = _value_par;
                refs = new List<RefVal>();
                refs.Add(new RefVal(ref_par, _value_par));
            }

            /// <summary>
            /// The common value survives only while every added reference carries the same non-null
            /// value. Once it becomes null it never returns to a value, whatever is added later.
            /// </summary>
            public void AddRef(string ref_par, string _value_par)
            {
                refs.Add(new RefVal(ref_par, _value_par));
                if (_value == null || _value_par == null)
                    _value = null;
                else if (_value != _value_par)
                    _value = null;
            }

            /// <summary>
            /// Same rule as AddRef: "5" and "5" give "5", while "5" and "6", or "5" and null, give
            /// null.
            /// </summary>
            private string ResuelveValue(string value_vie, string value_nue)
            {
                if (value_vie == null || value_nue == null)
                    return null;
                else if (value_vie != value_nue)
                    return null;
                else
                    return value_vie;
            }

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("\nvalue={0}", _value);
                foreach (RefVal rv in refs)
                    sb.Append("\n" + rv.m_ref + "," + rv.m_val + ",");
                return sb.ToString();
            }

            public struct RefVal
            {
                public string m_ref;
                public string m_val;

                public RefVal(string ref_par, string _value_par)
                {
                    m_ref = ref_par;
                    m_val = _value_par;
                }
            }
        }
#endif

        /// <summary>
        /// Only the SLD graphic is passed to FilterSVGs, so a null result there means nothing is
        /// inserted; the position graphic still goes to InsertDataObjectIntoPage.
        /// </summary>
        public void AddPosButton(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos) 
        {
            // FilterSVGs returns null when the object cannot be built from the given graphics.
            // Every Add method then returns without touching the page.
            HMIDataObject hmio = FilterSVGs(newSLDSVG, null, "tBUTTONPos");
            if(hmio == null) return;

            // The attributes are set before insertion, so the inserted object already carries
            // them.
            HMIDataObjMngr.SetAttribValueByName(hmio, PrgDef.TagAttrib_posOptions, PrgDef.posType.MsgReserved.ToString());
            HMIDataObjMngr.SetAttribValueByName(hmio, Constants.TagAttrib_linkedID, "%$.HMI.HMI_BLK_1.HMI_SCR_1%");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos); 
        }

        public void AddSLDButton(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos) 
        {
            HMIDataObject hmio = FilterSVGs(newSLDSVG, newPosSVG, "tBUTTONSld");
            if(hmio == null) return;
            
            HMIDataObjMngr.SetAttribValueByName(hmio, Constants.TagAttrib_linkedID, "%$.HMI.HMI_SLD_0%");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos); 
        }

        /// <summary>
        /// The LED button is the mirror case: only the position graphic is passed to FilterSVGs.
        /// </summary>
        public void AddLedButton(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos)
        {
            HMIDataObject hmio = FilterSVGs(null, newPosSVG, "tBUTTONLed");
            if(hmio == null) return;
            
            HMIDataObjMngr.SetAttribValueByName(hmio, Constants.TagAttrib_linkedID, "%$.HMI.Panels.HMI_SCR_1%");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos); 
        }

        /// <summary>
        /// Measures default to 3 decimals and show a side image. GreaterThan and LessThan pick
        /// catalog connector images.
        /// </summary>
        public void AddMedida(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos) 
        {
            HMIDataObject hmio = FilterSVGs(newSLDSVG, newPosSVG, "tMEASURE");
            if(hmio == null) return;

            HMIDataObjMngr.SetAttribValueByName(hmio, "Label", "medida");
            HMIDataObjMngr.SetAttribValueByName(hmio, "AnalogDecimals", "3");
            HMIDataObjMngr.SetAttribValueByName(hmio, "ShowSideImage", "True");
            HMIDataObjMngr.SetAttribValueByName(hmio, "Color_TextoFR", "#FFFF0000");
            // The side-image list attribute is added before GreaterThan and LessThan are set.
            HMIDataObjMngr.AddListComplexAttribByName(hmio, "tSideImage");
            HMIDataObjMngr.SetAttribValueByName(hmio, "GreaterThan", "SVG:Catalog:ConectorDown");
			HMIDataObjMngr.SetAttribValueByName(hmio, "LessThan", "SVG:Catalog:ConectorUp");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos);
        }

        /// <summary>
        /// Counters share the measure setup but default to 1 decimal.
        /// </summary>
        public void AddContador(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos) 
        {
            HMIDataObject hmio = FilterSVGs(newSLDSVG, newPosSVG, "tCOUNTER");
            if(hmio == null) return;
			
            HMIDataObjMngr.SetAttribValueByName(hmio, "Label", "contador");
            HMIDataObjMngr.SetAttribValueByName(hmio, "AnalogDecimals", "1");
            HMIDataObjMngr.SetAttribValueByName(hmio, "ShowSideImage", "True");
            HMIDataObjMngr.SetAttribValueByName(hmio, "Color_TextoFR", "#FFFF0000");
            HMIDataObjMngr.AddListComplexAttribByName(hmio, "tSideImage");
            HMIDataObjMngr.SetAttribValueByName(hmio, "GreaterThan", "SVG:Catalog:ConectorDown");
			HMIDataObjMngr.SetAttribValueByName(hmio, "LessThan", "SVG:Catalog:ConectorUp");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos); 
        }

        public void AddToma(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos) 
        {
            HMIDataObject hmio = FilterSVGs(newSLDSVG, newPosSVG, "tTOMA");
            if(hmio == null) return;

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos);
        }

        /// <summary>
        /// Setpoints get a label, 3 decimals and a text colour, but no side image.
        /// </summary>
        public void AddConsigna(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos) 
        {
            HMIDataObject hmio = FilterSVGs(newSLDSVG, newPosSVG, "tSETTING");
            if(hmio == null) return;
			
            HMIDataObjMngr.SetAttribValueByName(hmio, "Label", "consigna");
            HMIDataObjMngr.SetAttribValueByName(hmio, "AnalogDecimals", "3");
            HMIDataObjMngr.SetAttribValueByName(hmio, "Color_TextoFR", "#FFFF0000");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos); 
        }

        /// <summary>
        /// The bus bar is inserted with a null position graph, so it only gets a placement on the
        /// SLD page.
        /// </summary>
        public void AddBusBar(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos) 
        {
            HMIDataObject hmio = FilterSVGs(newSLDSVG, newPosSVG, "tBUSBAR");
            if(hmio == null) return;
				 
            HMIDataObjMngr.SetAttribValueByName(hmio, "Label", "busbar");
            HMIDataObjMngr.SetAttribValueByName(hmio, "Color_PresTension", "#FFFF00FF");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, null); 
        }

        public void AddBusBarRef(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos) 
        {
            HMIDataObject hmio = FilterSVGs(newSLDSVG, newPosSVG, "tBUSBARREF");
            if(hmio == null) return;

            HMIDataObjMngr.SetAttribValueByName(hmio, "Label", "busbar");
            HMIDataObjMngr.SetAttribValueByName(hmio, Constants.TagAttrib_linkedID, "%$.HMI.HMI_BLK_1.HMI_SCR_0.1%");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos);
        }

        /// <summary>
        /// orienta is stored as given in the "orientation" attribute, with no check.
        /// </summary>
        public void AddLineBar(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos, string orienta) 
        {
            HMIDataObject hmio = FilterSVGs(newSLDSVG, newPosSVG, "tLINE");
            if(hmio == null) return;

            HMIDataObjMngr.SetAttribValueByName(hmio, "orientation", orienta);
            HMIDataObjMngr.SetAttribValueByName(hmio, "Color_PresTension", "#FFFF00FF");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos); 
        }

        public void AddText(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos) 
        {
            HMIDataObject hmio = FilterSVGs(newSLDSVG, newPosSVG, "tTEXT");
            if(hmio == null) return;

            HMIDataObjMngr.SetAttribValueByName(hmio, "Text", "textolibre");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos); 
        }

        public void AddCircle(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos) 
        {
            HMIDataObject hmio = FilterSVGs(newSLDSVG, newPosSVG, "tCIRCLE");
            if(hmio == null) return;

            HMIDataObjMngr.SetAttribValueByName(hmio, "Color", "#FFFF00FF");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos); 
        }

        public void AddFrame(SVG newSLDSVG, SVG newPosSVG, graphPos gpSLD, graphPos gpPos) 
        {
            HMIDataObject hmio = FilterSVGs(newSLDSVG, newPosSVG, "tFRAME");
            if(hmio == null) return;

            HMIDataObjMngr.SetAttribValueByName(hmio, "Color", "#FFFFFF00");

            HMIDataObjMngr.InsertDataObjectIntoPage(hmio, newSLDSVG, newPosSVG, gpSLD, gpPos); 
        }

        private void cbBtnDummy2_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// X1/Y1 and X2/Y2 are relative to the Left/Top set on the canvas afterwards. snap controls
        /// SnapsToDevicePixels for crisp 1-pixel strokes.
        /// </summary>
        public void DrawTestLine(double x1, double y1, double x2, double y2, double thickness, double posX, double posY, 
            bool snap, Canvas cnv)
        {
            Line newLine = new Line();

            newLine.X1 = x1;
            newLine.Y1 = y1;
            newLine.X2 = x2;
            newLine.Y2 = y2;
            newLine.StrokeThickness = thickness;
            newLine.Stroke = Brushes.Black;
            newLine.SnapsToDevicePixels = snap;
            cnv.Children.Add(newLine);

            Canvas.SetLeft(newLine, posX);
            Canvas.SetTop(newLine, posY);
           
        }

        /// <summary>
        /// Pixel [0,0] is taken as the background colour. Every pixel with exactly that value
        /// becomes transparent white (alpha 0, RGB 255,255,255), which is 0x00FFFFFF.
        /// The recoloured bitmap is returned.
        /// </summary>
        private BitmapSource SetAlpha(string location)
        {
            BitmapSource initial = new BitmapImage(new Uri(location));

            int[] pixels = new int[initial.PixelWidth * initial.PixelHeight];

            // Stride is the bytes per row, rounded up to whole bytes. For example, 10 pixels at 32
            // bits per pixel give (320 + 7) / 8 = 40.
            int stride = ((initial.PixelWidth * initial.Format.BitsPerPixel) + 7) / 8;
            initial.CopyPixels(pixels, stride, 0);
            int color = pixels[0];
            var A = 0;
            var R = 255;
            var G = 255;
            var B = 255;
            var transparentWhite = (A << 24) | (R << 16) | (G << 8) | (B);
            // transparent white = 16777215


            for (int i = 0; i < initial.PixelWidth * initial.PixelHeight; i++)
            {
                if (pixels[i] == color)
                {
                    pixels[i] = transparentWhite;
                }
            }

            return BitmapSource.Create(initial.PixelWidth, initial.PixelHeight, initial.DpiX, initial.DpiY,
                initial.Format, initial.Palette, pixels, stride);
        }

        /// <summary>
        /// No keys are handled, so this always returns false.
        /// </summary>
        public bool TestKeys(KeyEventArgs args)
        {
            switch (args.Key)
            {
            
            }

            return false;
        }

        public void testZPath(PassButton2Page pb2p)
        {
        }

        /// <summary>
        /// Loads into a fresh ScreenDef; if the file cannot be read the empty instance is kept.
        /// </summary>
        private void TestSerializacion()
        {
            ScreenDef serializedDef = new ScreenDef();
            LoadSerializingFromFile(@"c:\temp\catalog.xml", ref serializedDef);	// esta nos vale
        }


        /// <summary>
        /// FileMode.Create truncates an existing file, so the previous contents are lost even if
        /// serialization fails midway. The file is locked with FileShare.None while it is written.
        /// </summary>
        public void SaveSerializing2File(string filename, ScreenDef obj2beSaved)
        {
            // create a serializer
            XmlSerializer serializer = new XmlSerializer(typeof(ScreenDef));

            FileStream myWriter = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None);
            // Writes UTF-8 without a byte order mark at the start of the file.
            UTF8Encoding utf8EncodingWithNoBOM = new UTF8Encoding(false); // sin byte order al principio
            StreamWriter streamWriter1 = new StreamWriter(myWriter, utf8EncodingWithNoBOM);

            serializer.Serialize(streamWriter1, obj2beSaved);

            streamWriter1.Close();
        }
        // Method for loading the XML file.
        public void LoadSerializingFromFile(string filename, ref ScreenDef obj2beLoaded)
        {
            try
            {
                // Open the file written above and read values from it.
                Stream reader = new FileStream(filename, FileMode.Open);
                XmlSerializer serializer = new XmlSerializer(obj2beLoaded.GetType());

                obj2beLoaded = (ScreenDef)serializer.Deserialize(reader);

                reader.Close();
            }
            catch
            {
                // if the file can't be read, keep the initial values
            }
        }


        /// <summary>
        /// Each configured colour string is normalised through GetBrushFromString().ToString().
        /// This lets names such as "black" and their hex form compare equal against the page's
        /// current colours.
        /// </summary>
        public void testPageProp()
        {
            int i;

            List<string> list_str_colorbackground = new List<string>{"#4BB340"};
            List<string> list_str_colorstroke = new List<string>{"black"};
            List<string> list_str_colorfill = new List<string>{"black", "transparent"};

            // averiguar el número de colores de cada tipo
            List<string> list_values_background = new List<string>();
            List<string> list_values_stroke = new List<string>();
            List<string> list_values_fill = new List<string>();

            for (i = 0; i < list_str_colorbackground.Count; i++)
            {
                string value_color = CYMEMEX_HMI_Converters.GetBrushFromString(list_str_colorbackground[i]).ToString();
                list_values_background.Add(value_color);
            }
            for (i = 0; i < list_str_colorstroke.Count; i++)
            {
                string value_color = CYMEMEX_HMI_Converters.GetBrushFromString(list_str_colorstroke[i]).ToString();
                list_values_stroke.Add(value_color);
                
            }
            for (i = 0; i < list_str_colorfill.Count; i++)
            {
                string value_color = CYMEMEX_HMI_Converters.GetBrushFromString(list_str_colorfill[i]).ToString();
                list_values_fill.Add(value_color);
            }

            superBlockPagesList.ActiveBlockPage.SetListAvailableColors(PrgConst.ListColor.background, list_values_background);
            superBlockPagesList.ActiveBlockPage.SetListAvailableColors(PrgConst.ListColor.stroke, list_values_stroke);
            superBlockPagesList.ActiveBlockPage.SetListAvailableColors(PrgConst.ListColor.fill, list_values_fill);

            // inicializar los valores por defecto

            superBlockPagesList.ActiveBlockPage.SettingRanges.colorFondoPag = CYMEMEX_HMI_Converters.GetBrushFromString("#4BB340");
            // A current colour is kept if either its raw string or its normalised form is in the
            // allowed list. Otherwise it is replaced by the first allowed entry, so each list must
            // have at least one entry.
            if (list_values_stroke.IndexOf(superBlockPagesList.ActiveBlockPage.SettingRanges.RectangleStrokeColor.ToString()) == -1)
                if (list_values_stroke.IndexOf(CYMEMEX_HMI_Converters.GetBrushFromString(
                    superBlockPagesList.ActiveBlockPage.SettingRanges.RectangleStrokeColor.ToString()).ToString()) == -1)
                        superBlockPagesList.ActiveBlockPage.SettingRanges.RectangleStrokeColor = CYMEMEX_HMI_Converters.GetBrushFromString(list_values_stroke[0]);
            if (list_values_fill.IndexOf(superBlockPagesList.ActiveBlockPage.SettingRanges.RectangleFillColor.ToString()) == -1)
                if (list_values_fill.IndexOf(CYMEMEX_HMI_Converters.GetBrushFromString(
                    superBlockPagesList.ActiveBlockPage.SettingRanges.RectangleFillColor.ToString()).ToString()) == -1)
                        superBlockPagesList.ActiveBlockPage.SettingRanges.RectangleFillColor = CYMEMEX_HMI_Converters.GetBrushFromString(list_values_fill[0]);

            if (list_values_stroke.IndexOf(superBlockPagesList.ActiveBlockPage.SettingRanges.ElipseStrokeColor.ToString()) == -1)
                if (list_values_stroke.IndexOf(CYMEMEX_HMI_Converters.GetBrushFromString(
                    superBlockPagesList.ActiveBlockPage.SettingRanges.ElipseStrokeColor.ToString()).ToString()) == -1)
                        superBlockPagesList.ActiveBlockPage.SettingRanges.ElipseStrokeColor = CYMEMEX_HMI_Converters.GetBrushFromString(list_values_stroke[0]);
            if (list_values_fill.IndexOf(superBlockPagesList.ActiveBlockPage.SettingRanges.ElipseFillColor.ToString()) == -1)
                if (list_values_fill.IndexOf(CYMEMEX_HMI_Converters.GetBrushFromString(
                    superBlockPagesList.ActiveBlockPage.SettingRanges.ElipseFillColor.ToString()).ToString()) == -1)
                        superBlockPagesList.ActiveBlockPage.SettingRanges.ElipseFillColor = CYMEMEX_HMI_Converters.GetBrushFromString(list_values_fill[0]);

            if (list_values_stroke.IndexOf(superBlockPagesList.ActiveBlockPage.SettingRanges.LineColor.ToString()) == -1)
                if (list_values_stroke.IndexOf(CYMEMEX_HMI_Converters.GetBrushFromString(
                    superBlockPagesList.ActiveBlockPage.SettingRanges.LineColor.ToString()).ToString()) == -1)
                        superBlockPagesList.ActiveBlockPage.SettingRanges.LineColor = CYMEMEX_HMI_Converters.GetBrushFromString(list_values_stroke[0]);

            // TextColor is stored as a string rather than a brush, hence the trailing ToString().
            if (list_values_stroke.IndexOf(superBlockPagesList.ActiveBlockPage.SettingRanges.TextColor.ToString()) == -1)
                if (list_values_stroke.IndexOf(CYMEMEX_HMI_Converters.GetBrushFromString(
                    superBlockPagesList.ActiveBlockPage.SettingRanges.TextColor.ToString()).ToString()) == -1)
                        superBlockPagesList.ActiveBlockPage.SettingRanges.TextColor = CYMEMEX_HMI_Converters.GetBrushFromString(list_values_stroke[0]).ToString();

            // The toolbar is refreshed last, after the page's colour lists and defaults have been
            // set.
            cbOnActivatePageForToolBarState();
        }

        private void Prueba1()
        {
            // header text
            TextBlock textBlock = new TextBlock();
            textBlock.Text = "Prueba";
            textBlock.Foreground = Brushes.Aqua;

            GetActivePage().drSurface.Children.Add(textBlock);

            GetActivePage().SetLeft(textBlock, 300);
            GetActivePage().SetTop(textBlock, 200);

            // header line
            Line headerLine = new Line();

            headerLine.X1 = 0;
            headerLine.X2 = 500 + 0;
            headerLine.Y1 = 0 + 0;
            headerLine.Y2 = 0 + 0;
            headerLine.StrokeThickness = 1;
            headerLine.Stroke = Brushes.Yellow;
            GetActivePage().drSurface.Children.Add(headerLine);

            GetActivePage().SetLeft(headerLine, 0);
            GetActivePage().SetTop(headerLine, 200 + 0);

            // footer line
            Line footerLine = new Line();

            footerLine.X1 = 0;
            footerLine.X2 = 500;
            footerLine.Y1 = 0 + 0;
            footerLine.Y2 = 0 + 0;
            footerLine.StrokeThickness = 1;
            footerLine.Stroke = Brushes.Yellow;

            GetActivePage().drSurface.Children.Add(footerLine);
            GetActivePage().SetLeft(footerLine, 0);
            GetActivePage().SetTop(footerLine, 210.31);
        }

        /// <summary>
        /// Prints the function-key help to the central console. Entries with no text have no action
        /// listed.
        /// </summary>
        private void ShowHelp()
        {
            CentralConsoleAndErrorManager.ToConsole("\n------------------------------------------------------------------------------------------------");
            CentralConsoleAndErrorManager.ToConsole(" F1. Ayuda");
            CentralConsoleAndErrorManager.ToConsole(" F2. Vacía la página");
            CentralConsoleAndErrorManager.ToConsole(" F3. Carga un fichero gráfico en la página");
            CentralConsoleAndErrorManager.ToConsole(" F4. ");
            CentralConsoleAndErrorManager.ToConsole(" F5. ");
            CentralConsoleAndErrorManager.ToConsole(" F6. Abre varios ficheros svg seleccionados por el usuario y los muestra en el canvas");
            CentralConsoleAndErrorManager.ToConsole(" F7. Abre un fichero svg seleccionado por el usuario; muestra en el canvas objeto y definición");
            CentralConsoleAndErrorManager.ToConsole(" F8. Abre un catálogo nuevo y vuelca su contenido en el canvas");
            CentralConsoleAndErrorManager.ToConsole(" F9. ");
            CentralConsoleAndErrorManager.ToConsole(" F10 ");
            CentralConsoleAndErrorManager.ToConsole(" F11 Vuelca el catálogo activo al canvas");
            CentralConsoleAndErrorManager.ToConsole(" F12 Muestra componentes del catálogo activo de uno en uno");
            CentralConsoleAndErrorManager.ToConsole("------------------------------------------------------------------------------------------------\n");
        }
    }
}
