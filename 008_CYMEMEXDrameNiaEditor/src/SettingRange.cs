/*
 * Holds the editor's default drawing and text settings: the sizes, stroke widths and brushes for
 * rectangles, ellipses, lines and paths, plus image output formats, font options and text length
 * limits. The constructor sets every field, taking colors, fonts and character limits from PrgDef
 * and using fixed numbers for sizes, strokes and steps. The properties only read and write their
 * backing fields. They do no checks, so callers can store zero, negative sizes or null brushes.
 * GetGraphFiles turns the current ImgFormatList contents into a PrgDef.GraphFileFormat value.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;
using System.Windows.Media;
using System.Windows.Controls;


namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The ellipse, line and path backing fields are public, so those settings can be changed
    /// directly or through their properties. The rectangle fields are private and only reachable
    /// through properties.
    /// </summary>
    public class SettingRange
    {
        /// <summary>
        /// Assigned from PrgDef.colorFondo in the constructor; nothing else in this class reads or
        /// changes it.
        /// </summary>
        public System.Windows.Media.Brush colorFondoPag;
        /// <summary>
        /// Private backing fields for the rectangle properties below.
        /// </summary>
        private Double _RectangleVSize;
        private Double _RectangleHSize;
        private System.Windows.Media.Brush _RectangleFillColor;
        private System.Windows.Media.Brush _RectangleStrokeColor;
        private Double _RectangleStrokeSize;
        /// <summary>
        /// Public backing fields; writing one is the same as writing the matching property.
        /// </summary>
        public Double _ElipseVSize;
        public Double _ElipseHSize;
        public Double _ElipseStrokeSize;
        public System.Windows.Media.Brush _ElipseFillColor;
        public System.Windows.Media.Brush _ElipseStrokeColor;
        public Double _LineStrokeSize;
        public System.Windows.Media.Brush _LineColor;
        public System.Windows.Media.Brush _PathColor;

		//*************************************
		//Character Options
		//*************************************
        public List<string> ImgFormatList;
        public Boolean ImgColor;
        public Boolean ImgUse;

        /// <summary>
        /// Filled in the constructor with one entry per font family in PrgDef.listFontFam.
        /// </summary>
        public List<FontOptions> fontOptList;

        /// <summary>
        /// A Brush, while TextColor below is kept as a string.
        /// </summary>
        public System.Windows.Media.Brush TextBackgroundColor;

        public string TextColor;
        public string DefFontFamily;
        public double DefFontSize;

		//*********************************
		//TEXT Size
		//********************************
		public int maxChars;
        /// <summary>
        /// Copied from PrgDef.MinChars, alongside maxChars from PrgDef.MaxChars.
        /// </summary>
        public int minChars;

        /// <summary>
        /// All three step values start at 1 in the constructor.
        /// </summary>
        public int textStep;
        public int textStepx;
        public int textStepy;

        //*************************************
        /// <summary>
        /// Propiedad
        /// </summary>
        public Double RectangleVSize
        {
            // Plain pass-through to _RectangleVSize. Every property below follows the same pattern
            // with no validation, so any double, including zero or negative, is stored as given.
            get
            {
                return _RectangleVSize;
            }
            set
            {
                _RectangleVSize = value;
            }
        }
        /// <summary>
        /// Propiedad
        /// </summary>
        public Double RectangleHSize
        {
            get
            {
                return _RectangleHSize;
            }
            set
            {
                _RectangleHSize = value;
            }
        }

        /// <summary>
        /// Propiedad
        /// </summary>
        public Double RectangleStrokeSize
        {
            get
            {
                return _RectangleStrokeSize;
            }
            set
            {
                _RectangleStrokeSize = value;
            }
        }
        /// <summary>
        /// Propiedad
        /// </summary>
        public System.Windows.Media.Brush RectangleFillColor
        {
            get
            {
                return _RectangleFillColor;
            }
            set
            {
                _RectangleFillColor = value;
            }
        }
        /// <summary>
        /// Propiedad
        /// </summary>
        public System.Windows.Media.Brush RectangleStrokeColor
        {
            get
            {
                return _RectangleStrokeColor;
            }
            set
            {
                _RectangleStrokeColor = value;
            }
        }
        /// <summary>
        /// Propiedad
        /// </summary>
        public Double ElipseVSize
        {
            // Reads and writes the public _ElipseVSize field, so a change made through either is
            // seen through both.
            get
            {
                return _ElipseVSize;
            }
            set
            {
                _ElipseVSize = value;
            }
        }
        /// <summary>
        /// Propiedad
        /// </summary>
        public Double ElipseHSize
        {
            get
            {
                return _ElipseHSize;
            }
            set
            {
                _ElipseHSize = value;
            }
        }
        /// <summary>
        /// Propiedad
        /// </summary>
        public Double ElipseStrokeSize
        {
            get
            {
                return _ElipseStrokeSize;
            }
            set
            {
                _ElipseStrokeSize = value;
            }
        }
        /// <summary>
        /// Propiedad
        /// </summary>
        public System.Windows.Media.Brush ElipseFillColor
        {
            get
            {
                return _ElipseFillColor;
            }
            set
            {
                _ElipseFillColor = value;
            }
        }
        /// <summary>
        /// Propiedad
        /// </summary>
        public System.Windows.Media.Brush ElipseStrokeColor
        {
            get
            {
                return _ElipseStrokeColor;
            }
            set
            {
                _ElipseStrokeColor = value;
            }
        }
        /// <summary>
        /// Propiedad
        /// </summary>
        public Double LineStrokeSize
        {
            get
            {
                return _LineStrokeSize;
            }
            set
            {
                _LineStrokeSize = value;
            }
        }
        /// <summary>
        /// Propiedad
        /// </summary>
        public System.Windows.Media.Brush LineColor
        {
            get
            {
                return _LineColor;
            }
            set
            {
                _LineColor = value;
            }
        }
        /// <summary>
        /// Propiedad
        /// </summary>
        public System.Windows.Media.Brush PathColor
        {
            get
            {
                return _PathColor;
            }
            set
            {
                _PathColor = value;
            }
        }

       
        //*************************************
		//Contructor
		//*************************************
        public SettingRange()
        {
            // Copies the reference held in PrgDef.colorFondo at construction time.
            colorFondoPag = PrgDef.colorFondo;

			//*******************************
			//RECTANGLE
			//*******************************
			this._RectangleVSize = 25;
            // Rectangles and ellipses both default to 25 by 25 with a stroke width of 2; only
            // their brushes come from PrgDef.
            this._RectangleHSize = 25;
            this._RectangleFillColor = PrgDef.RectangleFillColor;
            this._RectangleStrokeColor = PrgDef.RectangleStrokeColor;
            this._RectangleStrokeSize = 2;

            //******************************
            //ELIPSE
            //******************************
            this._ElipseVSize = 25;
            this._ElipseHSize = 25;
            this._ElipseStrokeSize = 2;
            this._ElipseFillColor = PrgDef.ElipseFillColor;
            this._ElipseStrokeColor = PrgDef.ElipseStrokeColor;

            //**********************
            //LINE
            //**********************
            this._LineStrokeSize = 2;
            this._LineColor = PrgDef.LineColor;

			//**********************
			//PATH
			//**********************
			this._PathColor = PrgDef.PathColor;
            //*************************
            //CHAR OPTIONS
            //************************
            ImgFormatList = new List<string>();
            // The default list holds "PNG" and "JPG", which GetGraphFiles maps to PNGsJGPs.
            ImgFormatList.Add("PNG");
            ImgFormatList.Add("JPG");
            ImgColor = true;
            // Both image flags start as true.
            ImgUse = true;

            TextBackgroundColor = PrgDef.TextBackgroundColorBrush;
 
            TextColor = PrgDef.TextColor;
            // Default font family, size and text color are all taken from PrgDef.
            DefFontFamily = PrgDef.FontFamily;
            DefFontSize = PrgDef.FontSize;

            fontOptList = new List<FontOptions>();
            
            // Adds one FontOptions per family in PrgDef.listFontFam, each given the same
            // PrgDef.listFontSiz argument and three true flags. An empty family list leaves
            // fontOptList empty.
            for (int i = 0; i < PrgDef.listFontFam.Count; i++)
            {
                fontOptList.Add(new FontOptions(PrgDef.listFontFam[i], 
                                                PrgDef.listFontSiz, 
                                                true, true, true));
            }

            //*************************
            //TEXT SIZE
            //***********************
            maxChars = PrgDef.MaxChars;
            // Limits come straight from PrgDef; this class doesn't compare minChars with maxChars.
            minChars = PrgDef.MinChars;
            
            textStep = 1;
            textStepx = 1;
            textStepy = 1;
        }

        /// <summary>
        /// Indica que formatos de Imagenes debo generar, 
        /// solo png°s, jpg°s ambos.
        /// </summary>
        public PrgDef.GraphFileFormat GetGraphFiles()
        {
            // Only exact lists match. A list holding just "BMP" gives BMPs. A two-item list
            // holding "JPG" and "PNG" in either order gives PNGsJGPs. Anything else falls through
            // to All: an empty list, ["PNG"] alone, a duplicate pair such as ["PNG","PNG"], or
            // three items. List.Contains compares strings case-sensitively, so "png" doesn't
            // match. If ImgFormatList has been set to null, reading Count throws.
            if (ImgFormatList.Count == 1 && ImgFormatList.Contains("BMP"))
                return PrgDef.GraphFileFormat.BMPs;
            else if (ImgFormatList.Count == 2 && ImgFormatList.Contains("JPG") && ImgFormatList.Contains("PNG"))
                return PrgDef.GraphFileFormat.PNGsJGPs;
            else
                return PrgDef.GraphFileFormat.All;
        }
    }
}
