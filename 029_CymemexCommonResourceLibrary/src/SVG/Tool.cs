using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;


namespace Cymemex.Common.ResourceLibrary.SVG
{
    /// <summary>
    /// Tool enumerates all members of an enumerated type. Used for build ToolBox entries.
    /// </summary>
    public enum Tool
    {
        /// <summary>
        /// None is the default value of a Tool field; Undefined is a separate member, so code
        /// checking for "no tool" must test the one it means.
        /// </summary>
        None,
        Linea,
        Polilinea,
        Ortolinea,
        Conexion,
        Pencil,
        ExtendedLine,
        Path,
        Polygon, 
        Elipse, 
        Rectangulo, 
        Texto, 
        Image,
        Figura,
        FiguraDeFichero,
        Group,
        Undefined,
        Ied,
        Button,
        LedsBlock,
        LedLine,
        Border,
        Grid
    }

}
