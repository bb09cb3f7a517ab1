/*
 * Holds fixed names for the editor module, its services, its toggle buttons and the kinds of
 * graphical component, plus the list of page subtypes and the position of the default subtype.
 */
using System.Collections.Generic;
using System.Windows.Media.Animation;

namespace Cymemex.Common.ResourceLibrary.SVG
{
    static class HMIConstants
    {
        // Modules' names
        public const string ModuleName = "HMIEditor";

        // Services' names
        public const string CanvasName = "CYMEMEXCanvas";
        public const string SelectorName = "CYMEMEXSelector";

        // ToggleButtons's names
        public const string HorizontalGridName   = "HGRID";
        public const string VerticalGridName     = "VGRID";
        public const string RulerName            = "Ruler";

        // Name of the graphical components
        public const string NameElipseObject     = "ELIPSE";
        public const string NameRectangleObject  = "RECTANGLE";
        public const string NameLineObject       = "LINE";
        public const string NameText             = "TEXTBOX";
        public const string NameElemLabel        = "LABEL";
        public const string NameSideElem         = "SIDEELEM";
        public const string NameTextElem         = "TEXTELEM";
        public const string DefText              = "TEXT";
        public const string NameMultipleSelectorRect = "MULTIITEMSELECTOR";
        public const string NameTrafo2           = "TRAFO2";
        public const string NameImage            = "IMAGE";
        public const string NamePathObject       = "PATH";
        public const string NamePolygonObject    = "POLYGON";
        public const string NamePolylineObject   = "POLYLINE";
        public const string NameOrtolineObject   = "ORTOLINE";
        public const string NameConexionObject   = "CONEXION";
        public const string NamePencilObject     = "PENCIL";

        /// <summary>
        /// A public, mutable list; entries are looked up by their text.
        /// </summary>
        public static List<string> pageSubtypeList = new List<string>() { "Generic", "IED", "Position", "SLD", "Leds", "Panel" };
        /// <summary>
        /// Computed once when the type initialises, giving 0 because "Generic" is first. Later
        /// changes to the list do not update it.
        /// </summary>
        public static int DefIdxPageSubtypeList = pageSubtypeList.IndexOf("Generic");
    }
}
