using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary;

namespace Cymemex.Common.ICFDataManager.Operators
{
    /// <summary>
    /// Operadores para la manipulaciones de archivos SVG.
    /// </summary>
    public static class SVGOperators
    {
        /// <summary>
        /// Obtiene el valor solicitado a un objeto SVG "Ref"
        /// a partir de una expresion con sintaxis Xpath "Exp".
        /// </summary>
        /// <param name="Exp"></param>
        /// <param name="Ref"></param>
        /// <returns></returns>
        public static object SVGGet(string Exp, object Ref)
        {
            // When set, the caller asked for a count, so the method returns the number of matches
            // as a string instead of the matches themselves.
            bool flgContarResultados = false;

            // Empty or null expressions and a null reference are reported and answered with an
            // empty string rather than null, so callers can tell bad input apart from "nothing
            // found".
            if (string.IsNullOrEmpty(Exp))
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SVGOperators - SVGGet - parameter Exp cannot be empty or null.");
                return "";
            }
            if (Ref == null)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SVGOperators - SVGGet - Ref cannot be null. Evaluating Exp <" + Exp + ">");
                return "";
            }

            try
            {
                // Only an exact SVG instance is accepted as the root; a derived type fails this
                // check as well.
                if (Ref.GetType() != typeof(SVG))
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("SVGOperators - SVGGet - El objeto de referencia no es un SVG");
                    return null;
                }


                // "count(x)" is unwrapped by dropping the prefix and the last character, for
                // example "count(g/rect)" becomes "g/rect". The closing parenthesis is assumed to
                // be the final character.
                if (Exp.StartsWith("count("))
                {
                    int inicio = "count(".Length;

                    Exp = Exp.Substring(inicio, Exp.Length - 1 - "count(".Length);
                    flgContarResultados = true;
                }
                // Each '/' segment is one step down the tree, and the last step may be an "@attr"
                // to read a value instead of selecting elements.
                string[] exps = Exp.Split(new char[] { '/' });


                if (!flgContarResultados)
                {
                    object hijos = SVGGetChildren(Ref, exps, 0);
                    // Both a null result and an empty list count as no match and return null.
                    if (hijos == null || (hijos.GetType() == typeof(List<object>) && (hijos as List<object>).Count() == 0))
                    {
                        return null;
                    }
                    // A string here is an attribute value, produced when the path ended in
                    // "@attr".
                    if (hijos.GetType() == typeof(string))
                    {
                        return (string)hijos;
                    }
                    else if (hijos.GetType() == typeof(List<object>))
                    {
                        return hijos;
                    }
                    else
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("SVGOperators - SVGGet - No se encontro ningun elemento SVG del tipo correcto en la expresion.\r\nExpresion: " + Exp + "\r\nsobre nodo " + ZpathOperators.ZpathObtRutaAbsoluta((DataUnit)Ref) + "<");
                        return null;
                    }
                }
                else
                {
                    // Count mode reports the number of matches; an attribute value or an error
                    // string gives an empty string rather than a number.
                    var rdo = SVGGetChildren(Ref, exps, 0);
                    if (rdo is List<object>)
                        return (rdo as List<object>).Count.ToString();
                    else if (rdo is System.Collections.ArrayList)
                        return (rdo as System.Collections.ArrayList).Count.ToString();
                    else
                        return "";
                }
            }
            catch (Exception ex)
            {
                // Any failure while evaluating is reported and answered with an empty string, the
                // same as bad input.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SVGOperators - SVGGet - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
                return "";
            }
        }


        /// <summary>
        /// Metodo recursivo de mapeo de SVGs a partir de un string en formato xpath.
        /// </summary>
        /// <param name="Parent"></param>
        /// <param name="Nodos"></param>
        /// <param name="Niv"></param>
        /// <returns></returns>
        public static object SVGGetChildren(object Parent, string[] Nodos, int Niv)
        {
            // Walks one path segment per call. It returns a List<object> of matches on the last
            // segment, an attribute string for "@attr", the first linking page, or "" on
            // exception. Callers check the type of the result.
            try
            {
                // Any other parent type keeps this empty list, so no child can match beneath it.
                System.Collections.ArrayList arrNodos = new System.Collections.ArrayList();

                if (Parent.GetType() == typeof(groupNode))
                    arrNodos = (Parent as groupNode).nodeDesc;
                else if (Parent.GetType() == typeof(GraphDef))
                    arrNodos = (Parent as GraphDef).defDesc;
                else if (Parent.GetType() == typeof(SVG))
                    arrNodos = (Parent as SVG).svgListElements;
                else if (Parent.GetType() == typeof(Defs))
                    arrNodos = (Parent as Defs).elemComp;

                string nodo = Nodos[Niv];
                string at = "";
                string atVal = "";

                // An "@attr" segment ends the walk at this level; whatever follows it in the path
                // is ignored.
                if (nodo.StartsWith("@"))
                {
                    //Xpath es un atributo de Parent, no un nodo!!
                    at = nodo.Substring(1);
                    return ObtValorAtributo(Parent, at);
                }
                // Parses a filter written as name[@attr="value"]. For rect[@isl:id="7"] this gives
                // at = isl:id, atVal = 7 and nodo = rect. The first '=' is taken, and one quote
                // and the closing "]" are trimmed from each end of the value.
                if (nodo.Contains("[@"))
                {
                    //hay atributo para acotar
                    int i1 = nodo.IndexOf("[@");
                    int i2 = nodo.IndexOf("=");
                    at = nodo.Substring(i1 + 2, i2 - i1 - 2);
                    atVal = nodo.Substring(i2 + 2, nodo.Length - i2 - 4);
                    nodo = nodo.Substring(0, i1);
                }


                // El formato nodo es:
                // nodo[@at="atVal"]
                // El puntero es:
                // Nodos[niv]
                List<object> rdo = new List<object>();


                #region LinkingPages
                // "linkingPages" is a special segment valid only directly under an SVG. It returns
                // just the first linking page, or null when there is none.
                if (nodo.Equals("linkingPages"))
                {
                    if (Parent is SVG && (Parent as SVG).linkingPagesList.Any())
                        return (Parent as SVG).linkingPagesList[0];
                    else
                        return null;
                }
                #endregion

                foreach (object svg in arrNodos)
                {
                    Type t = svg.GetType();
                    bool flgTipoEncontrado = false;


                    // The owning SVG is resolved from the parent so that each child visited can be
                    // given it.
                    SVG parSVG = null;
                    if (Parent is SVG)
                        parSVG = Parent as SVG;
                    else if (Parent is ElementoBaseDibujo)
                        parSVG = (Parent as ElementoBaseDibujo).parentSVG;
                    else if (Parent is Defs)
                        parSVG = (Parent as Defs).parentSVG;
                    else if (Parent is GraphDef)
                        parSVG = (Parent as GraphDef).parentSVG;

                    // Me aseguro de que en la cadena hacia arriba haya siempre un padre definido (en particular para los "use-href").
                    if (svg is ElementoBaseDibujo)
                        (svg as ElementoBaseDibujo).parentSVG = parSVG;

                    else if (svg is Defs)
                        (svg as Defs).parentSVG = parSVG;

                    else if (svg is GraphDef)
                        (svg as GraphDef).parentSVG = parSVG;

                    // Path names are matched against the exact runtime type. "g" matches both
                    // groupNode and GraphDef, and elements of any other type are never selected.
                    if (t == typeof(Defs) && nodo.Equals("defs"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(lineElement) && nodo.Equals("line"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(rectElement) && nodo.Equals("rect"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(eliElement) && nodo.Equals("ellipse"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(circleElement) && nodo.Equals("circle"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(imgElement) && nodo.Equals("image"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(textElement) && nodo.Equals("text"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(pathElement) && nodo.Equals("path"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(polylineElement) && nodo.Equals("polyline"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(polygonElement) && nodo.Equals("polygon"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(useElement) && nodo.Equals("use"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(groupNode) && nodo.Equals("g"))
                        flgTipoEncontrado = true;
                    else if (t == typeof(GraphDef) && nodo.Equals("g"))
                        flgTipoEncontrado = true;
                    else
                        flgTipoEncontrado = false;

                    // With no filter, CoincideNodoAttrib always returns true, so every child of
                    // the right type matches.
                    if (flgTipoEncontrado && CoincideNodoAttrib(svg, at, atVal))
                    {
                        // The last segment collects every match. Any earlier segment descends
                        // into each matching child and gathers the matches found beneath them.
                        if (Niv == (Nodos.Length - 1))
                        {
                            //FIN DE LA CADENA XPATH: AGREGO A LA LISTA DE RESPUESTA
                            rdo.Add(svg);
                        }
                        else
                        {
                            // LLAMO RECURSIVO PARA SEGUIR PROCESANDO LAS CADENAS XPATH
                            object sub = SVGGetChildren(svg, Nodos, Niv + 1);
                            if (sub is List<object>)
                                rdo.AddRange(sub as List<object>);
                            else if (sub != null)
                                return sub;
                        }
                    }
                }
                return rdo;


            }
            catch (Exception ex)
            {
                // The error value is a string, so SVGGet sees it as an attribute value rather than
                // a list.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SVGOperators - SVGGetChildren - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
                return "";
            }
        }

        /// <summary>
        /// Devuelve un bool de si el objeto tiene el atributo especificado y si coincide con el valor dado en atVal
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="At"></param>
        /// <param name="AtVal"></param>
        /// <returns></returns>
        static private bool CoincideNodoAttrib(object Obj, string At, string AtVal)
        {
            string atValue = "";
            try
            {
                // An empty filter name and value mean no filter was given.
                if (At.Length == 0 && AtVal.Length == 0) return true;

                atValue = ObtValorAtributo(Obj, At);

                if (atValue == null) return false;
                // The comparison is exact and case-sensitive. Types that ObtValorAtributo does not
                // handle yield "", so they can only match an empty value.
                return atValue.Equals(AtVal);
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("SVGOperators - CoincideNodoAttrib - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Devuelve el valor del atributo solicitado.
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="At"></param>
        /// <returns></returns>
        static private string ObtValorAtributo(object Obj, string At)
        {
            // Dispatches on the exact type. Types without a handler, such as circle or path, give
            // an empty string for every attribute.
            if (Obj.GetType() == typeof(groupNode))
                return SVGGet_g_Attrib(Obj, At);
            else if (Obj.GetType() == typeof(useElement))
                return SVGGet_Use_Attrib(Obj, At);
            else if (Obj.GetType() == typeof(rectElement))
                return SVGGet_Rect_Attrib(Obj, At);
            else if (Obj.GetType() == typeof(GraphDef))
                return SVGGet_GrafDef_Attrib(Obj, At);
            else if (Obj.GetType() == typeof(lineElement))
                return SVGGet_Line_Attrib(Obj, At);
            else if (Obj.GetType() == typeof(imgElement))
                return SVGGet_Image_Attrib(Obj, At);
            else if (Obj.GetType() == typeof(textElement))
                return SVGGet_Text_Attrib(Obj, At);
            else if (Obj.GetType() == typeof(eliElement))
                return SVGGet_Ellipse_Attrib(Obj, At);
            else
                return "";
        }





        /// <summary>
        /// Obtiene el valor del atributo solicitado "a* en el objeto SVG.gp
        /// Estructura: (g.SVG)
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="At"></param>
        /// <returns></returns>
        public static string SVGGet_g_Attrib(object Obj, string At)
        {
            // Throws InvalidCastException for anything that is not a groupNode.
            groupNode objSVG = (groupNode)Obj;
            string rdo = "";

            switch (At)
            {
                case "isl:id": return objSVG.objId;
                case "isl:subtype": return objSVG._subtype;
                case "name": return objSVG.Name;
                case "visibility": return objSVG._visibility;
                case "transform":
                    // A missing transform is returned as an empty string rather than null.
                    if (objSVG._transform != null)
                    {
                        rdo = objSVG._transform;
                        return rdo;
                    }
                    else
                        return "";
                case "transform:translate:x":
                    // This reads _transform without a null check, so a group without a transform
                    // throws here. The value is expected to be exactly "translate(x,y)".
                    rdo = objSVG._transform;
                    if (rdo.Contains("translate("))
                    {
                        // Strips "translate(" and the final ")" and splits on ',', so
                        // "translate(10,20)" gives "10" for x and "20" for y. A space-separated
                        // pair has no index 1 and throws.
                        rdo = objSVG._transform.Substring("translate(".Length);
                        rdo = rdo.Substring(0, rdo.Length - 1);
                        return rdo.Split(new char[] { ',' })[0];
                    }
                    else
                        return "";
                case "transform:translate:y":
                    rdo = objSVG._transform;
                    if (rdo.Contains("translate("))
                    {
                        rdo = objSVG._transform.Substring("translate(".Length);
                        rdo = rdo.Substring(0, rdo.Length - 1);
                        return rdo.Split(new char[] { ',' })[1];
                    }
                    else
                        return "";

                default: return "";
            }
        }

        /// <summary>
        /// Obtiene el valor del atributo solicitado "a* en el objeto SVG.GraphDef
        /// Estructura: (g.SVG)
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="At"></param>
        /// <returns></returns>
        public static string SVGGet_GrafDef_Attrib(object Obj, string At)
        {
            // Only id, visibility and opacity are available on a GraphDef; anything else gives "".
            GraphDef objGraph = (GraphDef)Obj;
            switch (At)
            {
                case "id": return objGraph._Id;
                case "visibility": return objGraph._Visibility;
                case "opacity": return objGraph._Opacity;
                default: return "";
            }
        }

        /// <summary>
        /// Obtiene el valor del atributo solicitado "a* en el objeto SVG.image
        /// Estructura: (g.SVG.image)
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="At"></param>
        /// <returns></returns>
        public static string SVGGet_Image_Attrib(object Obj, string At)
        {
            imgElement objImg = (imgElement)Obj;
            switch (At)
            {
                case "isl:id": return objImg.objId;
                case "x": return objImg._x;
                case "y": return objImg._y;
                case "isl:OnPos": return objImg.onPos;
                case "isl:OnSLD": return objImg.onSLD;
                case "isl:label_x": return objImg.label_x;
                case "isl:label_y": return objImg.label_y;
                case "isl:label_bgcolor": return objImg.label_bgcolor;
                case "isl:label_fgcolor": return objImg.label_fgcolor;

                // The value is read from the "scale(...)" part of the transform, wherever it stands.
                // For "scale(0.5)" the result is "0.5", and a missing scale counts as "1".
                case "transform:scale":

                    if ((objImg._transform != null) && (objImg._transform.Contains("scale(")))
                    {
                        string r = objImg._transform.Substring(objImg._transform.IndexOf("scale(") + "scale(".Length);
                        r = r.Split(')')[0];
                        return r;
                    }
                    else
                        return "1";

                default: return "";
            }
        }

        /// <summary>
        /// Obtiene el valor del atributo solicitado "a* en el objeto SVG.use
        /// Estructura: (g.SVG.use)
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="At"></param>
        /// <returns></returns>
        public static string SVGGet_Use_Attrib(object Obj, string At)
        {
            useElement objUse = (useElement)Obj;
            switch (At)
            {
                case "x": return objUse._x;
                case "y": return objUse._y;
                case "xlink:href": return objUse.href;
                case "isl:id": return objUse.objId;
                case "isl:label_x": return objUse.label_x;
                case "isl:label_y": return objUse.label_y;
                case "isl:OnPos": return objUse.onPos;
                case "isl:OnSLD": return objUse.onSLD;
                case "isl:label_bgcolor": return objUse.label_bgcolor;
                case "isl:label_fgcolor": return objUse.label_fgcolor;
                // Works the same way as for images: for "scale(2)" the result is "2", and without
                // a scale it is "1".
                case "transform:scale":
                    if ((objUse._transform != null) && (objUse._transform.Contains("scale(")))
                    {
                        string r = objUse._transform.Substring(objUse._transform.IndexOf("scale(") + "scale(".Length);
                        r = r.Split(')')[0];
                        return r;
                    }
                    else
                        return "1";

                default: return "";
            }
        }

        /// <summary>
        /// Obtiene el valor del atributo solicitado "a* en el objeto SVG.line
        /// Estructura: (g.SVG.line)
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="At"></param>
        /// <returns></returns>
        public static string SVGGet_Line_Attrib(object Obj, string At)
        {
            // Line coordinates and stroke are passed through as raw strings, without conversion.
            lineElement objLine = (lineElement)Obj;
            switch (At)
            {
                case "stroke": return objLine._stroke;
                case "stroke-width": return objLine._StrokeWidth;
                case "transform": return objLine._transform;
                case "x1": return objLine._X1;
                case "x2": return objLine._X2;
                case "y1": return objLine._Y1;
                case "y2": return objLine._Y2;
                case "isl:id": return objLine.objId;
                case "isl:OnPos": return objLine.onPos;
                case "isl:OnSLD": return objLine.onSLD;
                case "isl:label_x": return objLine.label_x;
                case "isl:label_y": return objLine.label_y;
                case "isl:label_bgcolor": return objLine.label_bgcolor;
                case "isl:label_fgcolor": return objLine.label_fgcolor;
                default: return "";
            }
        }

        /// <summary>
        /// Obtiene el valor del atributo solicitado "a* en el objeto SVG.rect
        /// Estructura: (g.SVG.rect)
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="At"></param>
        /// <returns></returns>
        public static string SVGGet_Rect_Attrib(object Obj, string At)
        {
            rectElement objRect = (rectElement)Obj;

            // -1 marks the canvas size as unknown when the rect has no parentSVG, which is why
            // SVGGetChildren sets parentSVG before attributes are read.
            double strokeWidth = 0.0, x = 0.0, y = 0.0, width = 0.0, height = 0.0, maxey = -1.0, maxex = -1.0;
            if (objRect.parentSVG != null)
            {
                maxey = objRect.parentSVG.Height;
                maxex = objRect.parentSVG.Width;
            }
            // The conversion runs for every attribute, even those that ignore the result, so
            // geometry values come back converted and not as raw SVG text.
            CYMEMEX_HMI_Converters.ConvertRectangleFromSVG2Console(objRect._posX, objRect._posY, objRect._width, objRect._height, objRect._StrokeWidth, ref x, ref y, ref width, ref height, ref strokeWidth, maxex, maxey);


            switch (At)
            {
                case "isl:id": return objRect.objId;
                case "isl:OnPos": return objRect.onPos;
                case "isl:OnSLD": return objRect.onSLD;
                case "isl:label_x": return objRect.label_x;
                case "isl:label_y": return objRect.label_y;
                case "isl:label_bgcolor": return objRect.label_bgcolor;
                case "isl:label_fgcolor": return objRect.label_fgcolor;
                case "fill": return objRect._fill;
                // Converted geometry is formatted with two decimals; rx, ry, fill, stroke and
                // style stay as raw strings.
                case "height": return CYMEMEX_HMI_Parse.GetDoubleAsString(height, 2);
                case "width": return CYMEMEX_HMI_Parse.GetDoubleAsString(width, 2);
                case "x": return CYMEMEX_HMI_Parse.GetDoubleAsString(x, 2);
                case "y": return CYMEMEX_HMI_Parse.GetDoubleAsString(y, 2);
                case "stroke-width": return CYMEMEX_HMI_Parse.GetDoubleAsString(strokeWidth, 2);
                case "rx": return objRect._rx;
                case "ry": return objRect._ry;
                case "stroke": return objRect._stroke;
                case "style": return objRect._style;
                case "transform:scale":

                    // Unlike images and uses, a rect with no scale returns "" instead of "1".
                    if ((objRect._transform != null) && (objRect._transform.Contains("scale(")))
                    {
                        string r = objRect._transform.Substring(objRect._transform.IndexOf("scale(") + "scale(".Length);
                        r = r.Split(')')[0];
                        return r;
                    }
                    else
                        return "";

                default: return "";

            }
        }




        /// <summary>
        /// Obtiene el valor del atributo solicitado "a* en el objeto SVG.text
        /// Estructura: (g.SVG.text)
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="At"></param>
        /// <returns></returns>
        public static string SVGGet_Text_Attrib(object Obj, string At)
        {
            textElement objText = (textElement)Obj;


            switch (At)
            {
                case "isl:id": return objText.objId;
                case "fill": return objText._Fill;
                case "isl:background": return objText._Background;
                case "x": return objText._x;

                case "y":
                    // The y value is converted using the text content, font family and font size,
                    // and the brush passed is fixed at white. The result has two decimals, while x
                    // stays raw.
                    double auxY = 0.0;
                    CYMEMEX_HMI_Converters.ConvertTextYFromSVG2Console(TextOperators.ParseaNumero(objText._y), objText.TextData, objText._FontFamily, TextOperators.ParseaNumero(objText._FontSize), Brushes.White, ref auxY);
                    return CYMEMEX_HMI_Parse.GetDoubleAsString(auxY, 2);


                case "isl:OnPos": return objText.onPos;
                case "isl:OnSLD": return objText.onSLD;
                // A missing text label position comes back as "??" rather than an empty string.
                case "isl:label_x":
                    if (objText.label_x != null)
                        return objText.label_x;
                    else return "??";
                case "isl:label_y":
                    if (objText.label_y != null)
                        return objText.label_y;
                    else return "??";
                case "isl:label_bgcolor": return objText.label_bgcolor;
                case "isl:label_fgcolor": return objText.label_fgcolor;

                case "transform:scale":
                    // Text never reports a scale from its transform; the constant is always
                    // returned.
                    return "1.000000"; //siempre tiene q devolver scale 1, la escala se setea a mano
                default: return "";
            }
        }



        /// <summary>
        /// Obtiene el valor del atributo solicitado "a* en el objeto SVG.ellipse
        /// Estructura: (g.SVG.ellipse)
        /// </summary>
        /// <param name="Obj"></param>
        /// <param name="At"></param>
        /// <returns></returns>
        public static string SVGGet_Ellipse_Attrib(object Obj, string At)
        {
            eliElement objEllipse = (eliElement)Obj;
            double rx, ry, strw;
            switch (At)
            {
                case "isl:id": return objEllipse.objId;
                case "rx": return objEllipse._rx;
                case "ry": return objEllipse._ry;
                case "cx": return objEllipse._cx;
                case "cy": return objEllipse._cy;
                // For an ellipse, a missing transform is reported as "1".
                case "transform":
                    if (objEllipse._transform != null)
                        return objEllipse._transform;
                    else
                        return "1";
                case "isl:label_x":
                    if (objEllipse.label_x != null)
                        return objEllipse.label_x;
                    else return "0";
                case "isl:label_y":
                    if (objEllipse.label_y != null)
                        return objEllipse.label_y;
                    else return "0";
                case "isl:label_bgcolor":
                    // The label colours test label_y rather than the colour itself. A null label_y
                    // gives "0", and otherwise the colour is returned even if it is null.
                    if (objEllipse.label_y != null)
                        return objEllipse.label_bgcolor;
                    else return "0";
                case "isl:label_fgcolor":
                    if (objEllipse.label_y != null)
                        return objEllipse.label_fgcolor;
                    else return "0";
                // Converts centre and radius to the outer bounding box, including half the stroke.
                // For example, cx=50, rx=10, stroke 2 gives 50 - 10 - 1 = 39.
                case "x":
                    //Para que las cordenadas sean las del rectangulo circundante (en vez del centro y el radio de la elipse)
                    double cx = TextOperators.ParseaNumero(objEllipse._cx);
                    rx = TextOperators.ParseaNumero(objEllipse._rx);
                    strw = TextOperators.ParseaNumero(objEllipse._StrokeWidth);
                    return CYMEMEX_HMI_Parse.GetDoubleAsString(cx - rx - strw / 2.0, 2);

                case "y":
                    //Para que las cordenadas sean las del rectangulo circundante (en vez del centro y el radio de la elipse)
                    double cy = TextOperators.ParseaNumero(objEllipse._cy);
                    ry = TextOperators.ParseaNumero(objEllipse._ry);
                    strw = TextOperators.ParseaNumero(objEllipse._StrokeWidth);
                    return CYMEMEX_HMI_Parse.GetDoubleAsString(cy - ry - strw / 2.0, 2);

                // Width is 2 * (rx + stroke/2). For rx=10 and stroke 2 that is 22.
                case "width":
                    //Para que las cordenadas sean las del rectangulo circundante (en vez del centro y el radio de la elipse)
                    rx = TextOperators.ParseaNumero(objEllipse._rx);
                    strw = TextOperators.ParseaNumero(objEllipse._StrokeWidth);
                    return CYMEMEX_HMI_Parse.GetDoubleAsString(2.0 * (rx + strw / 2.0), 2);

                case "height":
                    //Para que las cordenadas sean las del rectangulo circundante (en vez del centro y el radio de la elipse)
                    ry = TextOperators.ParseaNumero(objEllipse._ry);
                    strw = TextOperators.ParseaNumero(objEllipse._StrokeWidth);
                    // Height is formatted to two decimals, the same as width.
                    return CYMEMEX_HMI_Parse.GetDoubleAsString(2.0 * (ry + strw / 2.0), 2);

                default: return "";

            }
        }

        /// <summary>
        /// Obtiene el valor del Scale en X del elemento a partir del transform
        /// </summary>
        /// <param name="eBase"></param>
        /// <returns></returns>
        public static double GetScaleX(ElementoBaseDibujo eBase)
        {
            // Any failure while reading the transform falls back to scale 1.
            double fScaleH = 1.0;
            try
            {
                fScaleH = CYMEMEX_HMI.GetScaleFromTransform(eBase._transform, Constants.Coordenates.X);
            }
            catch
            { }
            return fScaleH;
        }

        /// <summary>
        /// Obtiene el valor del Scale en X a partir del transform
        /// </summary>
        /// <param name="_transform"></param>
        /// <returns></returns>
        public static double GetScaleX(string _transform)
        {
            double fScaleH = 1.0;
            try
            {
                fScaleH = CYMEMEX_HMI.GetScaleFromTransform(_transform, Constants.Coordenates.X);
            }
            catch
            { }
            return fScaleH;
        }

        /// <summary>
        /// Obtiene el valor del Scale en Y del elemento a partir del transform
        /// </summary>
        /// <param name="eBase"></param>
        /// <returns></returns>
        public static double GetScaleY(ElementoBaseDibujo eBase)
        {
            // Falls back to 1 when the vertical scale cannot be read.
            double fScaleV = 1;
            try
            {
                fScaleV = CYMEMEX_HMI.GetScaleFromTransform(eBase._transform, Constants.Coordenates.Y);
            }
            catch
            { }
            return fScaleV;
        }

        /// <summary>
        /// Obtiene el valor del Scale en Y a partir del transform
        /// </summary>
        /// <param name="_transform"></param>
        /// <returns></returns>
        public static double GetScaleY(string _transform)
        {
            double fScaleV = 1;
            try
            {
                fScaleV = CYMEMEX_HMI.GetScaleFromTransform(_transform, Constants.Coordenates.Y);
            }
            catch
            { }
            return fScaleV;
        }




        /// <summary>
        /// Obtiene las características de color de texto y fondo de la definición de un botón
        /// NOTA: No valida que sea efectivamente una definicion de un botón!
        /// Estructura:
        /// (g.SVG.g.(rect/Text/Rect) )
        /// </summary>
        /// <param name="grpnode"></param>
        /// <param name="brushFGColor"></param>
        /// <param name="brushBKColor"></param>
        /// <returns></returns>
        public static bool GetColorsFromButtonDef(groupNode grpnode, ref Brush brushFGColor, ref Brush brushBKColor)
        {
            string _bkColor = "";
            string _fgColor = "";

            // Colour strings are only converted into brushes when a rect was found; otherwise the
            // caller's brushes are left unchanged.
            if (GetColorsFromButtonDef(grpnode, ref _fgColor, ref _bkColor))
            {
                brushFGColor = CYMEMEX_HMI_Converters.GetBrushFromString(_fgColor);
                brushBKColor = CYMEMEX_HMI_Converters.GetBrushFromString(_bkColor);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Obtiene las características de color de texto y fondo de la definición de un botón
        /// NOTA: No valida que sea efectivamente una definicion de un botón!
        /// Estructura:
        /// (g.SVG.g.(rect/Text/Rect) )
        /// </summary>
        /// <param name="grpnode"></param>
        /// <param name="fgColor"></param>
        /// <param name="bkColor"></param>
        /// <returns></returns>
        public static bool GetColorsFromButtonDef(groupNode grpnode, ref string fgColor, ref string bkColor)
        {
            int i;
            // Only the first rectElement directly inside the group is used: its fill is the
            // background and its stroke is the foreground. A nested or later rect is ignored.
            for (i = 0; i < grpnode.nodeDesc.Count; i++)
            {
                if (grpnode.nodeDesc[i] is rectElement)
                {
                    bkColor = (grpnode.nodeDesc[i] as rectElement)._fill;
                    fgColor = (grpnode.nodeDesc[i] as rectElement)._stroke;
                    return true;
                }
            }
            return false;
        }





        /// <summary>
        /// Carga el texto de un textElement
        /// </summary>
        /// <param name="textEl"></param>
        /// <param name="posTxt"></param>
        /// <returns></returns>
        public static TextDataMisc GetTextData(textElement textEl, out Point posTxt)
        {
            double posX = 0;
            double posY = 0;

            TextDataMisc textData = new TextDataMisc();

            // Unparseable coordinates keep 0, depending on how GetDouble handles failure.
            CYMEMEX_HMI_Parse.GetDouble(textEl._x, ref posX);
            CYMEMEX_HMI_Parse.GetDouble(textEl._y, ref posY);

            posTxt = new Point(posX, posY);

            // Every style value is read on its own, so one bad value leaves that field at its
            // constructor default, such as a red border brush, without affecting the others.
            try { textData.angRotDeg = CYMEMEX_HMI_Misc.GetAngDegFromTransform(textEl._transform); }
            catch { }

            try { textData.fillBrush = CYMEMEX_HMI_Converters.GetBrushFromString(textEl._Fill); }
            catch { }

            try { textData.borderBrush = CYMEMEX_HMI_Converters.GetBrushFromString(textEl._stroke); }
            catch { }

            try { textData.backgroundBrush = CYMEMEX_HMI_Converters.GetBrushFromString(textEl._Background); }
            catch { }

            // A font size that does not parse falls back to 11.
            try { if (!CYMEMEX_HMI_Parse.GetDouble(textEl._FontSize, ref textData.fontSize)) textData.fontSize = 11d; }
            catch { }

            // Style matching ignores case, and null values compare unequal, so the flags stay
            // false.
            if (string.Compare(textEl._FontStyle, "italic", true) == 0) textData.flgItalic = true;

            if (string.Compare(textEl._FontWeight, "bold", true) == 0) textData.flgBold = true;

            if (string.Compare(textEl._TextDecoration, "underline", true) == 0) textData.flgUnderline = true;

            if (string.IsNullOrEmpty(textEl._FontFamily))
                textData.fontFam = "Arial";
            else
                textData.fontFam = textEl._FontFamily;

            if (string.IsNullOrEmpty(textEl._FontStretch))
                textData.fontStretch = null;
            else
                textData.fontStretch = textEl._FontStretch;

            // Replaces null text on the source element itself, which means the call changes
            // textEl.
            if (textEl.TextData == null)
                textEl.TextData = String.Empty;

            textData.texto = textEl.TextData;

            return textData;
        }
    }






    /// <summary>
    /// Estructura de datos para manejar texto en un SVG
    /// </summary>
    public class TextDataMisc
    {
        /// <summary>
        /// El texto en si.
        /// </summary>
        public string texto;

        /// <summary>
        /// Nombre del tipo de Fuente
        /// </summary>
        public string fontFam;

        /// <summary>
        /// Estiramiento de la tipografía en sentido horizontal.
        /// ("Condensed")
        /// </summary>
        public string fontStretch;

        /// <summary>
        /// Tamaño de fuente en puntos.
        /// </summary>
        public double fontSize;

        /// <summary>
        /// si el texto es negrita o no.
        /// </summary>
        public bool flgBold;

        /// <summary>
        /// Si el texto es italico o no
        /// </summary>
        public bool flgItalic;

        /// <summary>
        /// Si el texto es unterrayado o no
        /// </summary>
        public bool flgUnderline;

        /// <summary>
        /// Angulo de rotacion del texto en grados.
        /// 0° = Apunta hacia arriba.        
        /// </summary>
        public double angRotDeg;

        /// <summary>
        /// brush del borde de la fuente (si hay)
        /// </summary>
        public Brush borderBrush;
        /// <summary>
        /// brush del relleno de la fuente.
        /// </summary>
        public Brush fillBrush;
        /// <summary>
        /// brush del fondo del control de texto.
        /// </summary>
        public Brush backgroundBrush;

        /// <summary>
        /// Constructor.
        /// </summary>
        public TextDataMisc()
        {
            this.texto = "";
            this.fontFam = "Arial";
            this.fontStretch = null;
            this.fontSize = 11.0;
            this.flgBold = false;
            this.flgItalic = false;
            this.flgUnderline = false;
            this.angRotDeg = 0.0;

            // Red is the border used whenever the element's stroke cannot be turned into a brush.
            this.borderBrush = Brushes.Red;
            this.fillBrush = Brushes.Transparent;
            this.backgroundBrush = Brushes.Transparent;
        }

    }
}
