using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Xml.Schema;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary;
using System.Security.Policy;



namespace LogicBuildSpace
{
    public partial class LogicBuild : Microsoft.Practices.Prism.Modularity.IModule
    {
        #region  Funciones que implican escribir propiedades de atributos

        /// <summary>
        /// Reads the next configuration value and writes its boolean negation into the Attrib found
        /// by the zpath in s. "1" is written as "false" and "0" as "true"; any other value writes
        /// an empty string. The return value is the value as read, not the negated text, so callers
        /// can keep using the configuration value.
        /// </summary>
        private string HazReadCFGElementAndConvertToBoolNegAndWriteOnZpath(string s) 
        {
            try
            {
                // An empty read stops here, before the zpath is parsed, so nothing is written and
                // no warning is raised.
                string valor = HazReadCFGElement(" "); //descartamos limpiar tabla
                if (valor.Length == 0)
                {
                    return "";
                }
                else
                {
                    valor = valor.Trim(); //se convierte en string
                    // s arrives wrapped in parentheses; only the inner zpath is kept.
                    s = EntreParent(s);
                    s = s.Trim();
                    IICFElement elemento = GetIICFElementFromString(s, this.IED_compilandose);
                    if (elemento is null)
                    {
                        AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToBoolNegAndWriteOnZpath - El elemento apuntado mediante Zpath no se encuentra", ERROR, CurrentBuildElement.Linea);
                        return "";
                    }
                    else if (elemento.GetType() != typeof(Attrib))
                    {
                        // This compares the exact runtime type, so a subclass of Attrib is
                        // rejected here as well.
                        AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToBoolNegAndWriteOnZpath - Se intenta escribir mediante Zpath en un elemento que no es Attrib", ERROR, CurrentBuildElement.Linea);
                        return "";
                    }
                    else
                    {
                        string valor_cfg = "";
                        // The comparison is exact and happens after the trim, so " 1" counts as
                        // "1", but "01" or "true" fall through and leave valor_cfg empty.
                        if (valor.Equals("1"))
                        {
                            valor_cfg = "false";
                        }
                        else if (valor.Equals("0"))
                        {
                            valor_cfg = "true";
                        }

                        (elemento as Attrib).Value = valor_cfg;
                        return valor;
                    }
                }
            }
            catch (Exception e)
            {
                // The message names the non-negating method, but the stack trace points to where
                // the exception was actually thrown.
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToBoolAndWriteOnZpath - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
                return "";
            }
        }

        /// <summary>
        /// This is the same negation as the zpath version, but the target is a named child Attrib
        /// of an element. s holds "zpath,attribName" after the parentheses are removed, and the
        /// negated value is appended as a third field.
        /// </summary>
        private string HazReadCFGElementAndConvertToBoolNegAndWriteOnAttribOfElement(string s) 
        {
            try
            {
                string valor = HazReadCFGElement(" "); //descartamos limpiar tabla
                if (valor.Length == 0)
                {
                    return "";
                }
                else
                {
                    valor = valor.Trim(); //se convierte en string
                    s = EntreParent(s);
                    s = s.Trim();

                    string valor_cfg = "";
                    if (valor.Equals("1"))
                    {
                        valor_cfg = "false";
                    }
                    else if (valor.Equals("0"))
                    {
                        valor_cfg = "true";
                    }

                    // The result is whatever WriteOnAttribBelongingToElement returns, that is the
                    // negated text, not the value that was read.
                    return WriteOnAttribBelongingToElement(s + "," + valor_cfg);

                }
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToBoolNegAndWriteOnAttribOfElement - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
                return "";
            }

        }
        #endregion
        #region Conversiones decimales

        /// <summary>
        /// función para convertir un dec de entrada en RGB
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        private string DecToRGB(string d)
        {
            // Converts a decimal colour number into "#AARRGGBB" text with the alpha fixed at FF.
            // Two inputs are handled before any parsing.
            d = d.Trim();
            // This exact text maps to a fully transparent white with alpha 00. It is one above the
            // largest 24-bit colour, so the general path would not produce it.
            if (d.Equals("16777216"))//  0x01000000  o bien #00FFFFFF para gris 
            {
                return "#00FFFFFF";
            }
            // "none" is passed through unchanged so that a missing colour stays "none" in the
            // output.
            if (d.Equals("none"))
            {
                return "none";
            }
            else
            {
                // The cast to Int32 truncates whatever ParseaNumero returns, so a fractional input
                // loses its decimals.
                Int32 number = (Int32) TextOperators.ParseaNumero(d);
                // R is not masked, so any bits above 23 stay in it and can give more than two hex
                // digits. For example, 8388608 (0x800000) gives R = 128, which is "80".
                int R = number >> 16; // R=128 0x80
                int G = (number >> 8) & ByteInvalidoProcome;//G=0x00;
                int B = number & ByteInvalidoProcome;//B=0xF0;
                string r = Convert.ToString(R, 16);                //lo pasamos a hex y lo metemos en strings
                string g = Convert.ToString(G, 16);
                string b = Convert.ToString(B, 16);
                // Convert.ToString(x, 16) gives no leading zero, so single digits are padded. For
                // example, 15 becomes "f" and then "0f", and the final ToUpper turns it into "0F".
                if (r.Length == 1) r = "0" + r;
                if (g.Length == 1) g = "0" + g;
                if (b.Length == 1) b = "0" + b;
                // The hex digits come out in lower case, so the whole string is upper-cased at the
                // end.
                return ("#FF" + r + g + b).ToUpper();
            }

        }


        /// <summary>
        /// función para leer un valor decimal de la cfg, convertirlo a RGB y escribirlo en un zpath, devuelve el valor leído
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazReadCFGElementAndConvertToRGBAndWriteOnZpath(string s)
        {
            // Same flow as the boolean variant: read, parse the zpath, check for an exact Attrib,
            // then write DecToRGB of the value. Unlike the boolean version, this one also clears
            // UltimaOperFuncOK when an exception occurs.
            try
            {
                string valor = HazReadCFGElement(" "); //descartamos limpiar tabla
                if (valor.Length == 0) { return ""; }
                else
                {
                    valor = valor.Trim(); //se convierte en string
                    s = EntreParent(s);
                    s = s.Trim();
                    IICFElement elemento = GetIICFElementFromString(s, this.IED_compilandose);
                    if (elemento is null)
                    {
                        AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToRGBAndWriteOnZpath - El elemento apuntado mediante Zpath no se encuentra", ERROR, CurrentBuildElement.Linea);
                        return "";
                    }
                    else if (elemento.GetType() != typeof(Attrib))
                    {
                        AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToRGBAndWriteOnZpath - Se intenta escribir mediante Zpath en un elemento que no es Attrib", ERROR, CurrentBuildElement.Linea);
                        return "";
                    }
                    else
                    {
                        string valor_cfg = "";

                        valor_cfg = DecToRGB(valor);

                        (elemento as Attrib).Value = valor_cfg;
                        // The decimal value as read is returned, not the RGB text that was
                        // written.
                        return valor;
                    }
                }
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToRGBAndWriteOnZpath - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }
        /// <summary>
        /// This writes the RGB text into a named child Attrib. s is "zpath,attribName", and the
        /// colour is appended as the third field.
        /// </summary>
        private string HazReadCFGElementAndConvertToRGBAndWriteOnAttribOfElement(string s)
        {
            try
            {
                string valor = HazReadCFGElement(" "); //descartamos limpiar tabla
                if (valor.Length == 0) { return ""; }
                else
                {
                    valor = valor.Trim(); //se convierte en string
                    s = EntreParent(s);
                    s = s.Trim();

                    string valor_cfg = "";

                    valor_cfg = DecToRGB(valor);

                    // The "#AARRGGBB" text contains no comma, so it stays a single value field in
                    // WriteOnAttribBelongingToElement.
                    return WriteOnAttribBelongingToElement(s + "," + valor_cfg);

                }
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToRGBAndWriteOnAttribElement - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return "";
            }
        }

        /// <summary>
        /// Convertir un valor dec en RGB y escribirlo en zpath directamente. Para pintar algo concreto vamos. Devolvemos el RGB
        /// </summary>
        /// <param name="s">conf de zpath y valor decimal</param>
        /// <returns></returns>
        private string HazSetDecToRGB(string s)
        {
            //Obtener zpath, obtener el valor, pasarlo a rgb, escribir ese rgb en el zpath de la conf.
            s = EntreParent(s);
            try
            {
                // s is "zpath,value". The value goes through ObtValor, so it may be a literal or
                // anything ObtValor can resolve.
                string[] datos = s.SplitCSV();
                datos[0] = datos[0].Trim();//quitar espacios
                datos[1] = datos[1].Trim();
                string valorAConvertir = ObtValor(datos[1], 0, false);
                valorAConvertir = DecToRGB(valorAConvertir);
                (GetIICFElementFromString(datos[0], this.IED_compilandose) as Attrib).Value = valorAConvertir; // escribir en el zpath indicado el valor rgb
                return RESULT_OK;
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazSetDecToRGB - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }

        /// <summary>
        /// Convertir un valor dec en RGB y devolverlo
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazDecToRGB(string s)
        {
            // Parentheses are stripped only when present, so the method accepts both "(value)" and
            // a bare value.
            if (s.Contains("("))
            {
                s = EntreParent(s);
            }
            string valorAConvertir = ObtValor(s, 0, false);

            return DecToRGB(valorAConvertir);
        }

        /// <summary>
        /// Para cambiar en SVG ciertas propiedades de un elemento en concreto, como alto, ancho , altura, anchura, posición y demás.
        /// zpath,dimension,double,double.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazSetElementSizeAtSVG(string s)
        {
            // s is "zpath,dimension,first,second", and the dimension name is resolved through
            // ObtValor.
            s = EntreParent(s);

            double primerValor = 0; //para asignar la coordenada x, o el ancho en su caso (height).
            double segundoValor = 0; // para asignar la coordenada y o el alto en su caso (height).

            try
            {
                string[] datos = s.SplitCSV();
                datos[0] = datos[0].Trim();//quitar espacios
                datos[1] = datos[1].Trim(); // dimension puede ser width y height o bien x e y.
                // A TryParse failure is not reported; the number simply stays 0. Parsing uses the
                // neutral culture, so the decimal separator is always ".".
                Double.TryParse(datos[2].Trim(), Constants.defDoubleStyle, Constants.cultureNeutral, out primerValor); //convertir
                Double.TryParse(datos[3].Trim(), Constants.defDoubleStyle, Constants.cultureNeutral, out segundoValor); // a la inversa es ToString()
                string valorAConvertir = ObtValor(datos[1], 0, false);

                // If the zpath does not lead to an SVG, temporalSvg is null and is passed on as it
                // is.
                SVG temporalSvg = GetIICFElementFromString(datos[0], this.IED_compilandose) as SVG;
                // Size takes (width, height), so the third field becomes the width and the fourth
                // becomes the height. Size rejects negative numbers by throwing, which ends in the
                // catch below.
                System.Windows.Size tamaño = new System.Windows.Size(primerValor, segundoValor);
                SVGManager.SetElementSizeAtSVG(temporalSvg, valorAConvertir, tamaño);
                return RESULT_OK;
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazSetElementSizeAtSVG - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
        }

        #endregion

        #region Enumerados

        /// <summary>
        /// leer un valor, obtener su enumorden y escribirlo en zpath
        /// </summary>
        /// <param name="z"></param>
        /// <returns></returns>
        private string HazReadCFGElementAndGetEnumOrdAndWriteOnZpath(string z)
        {
            // z is "zpath,enumName". The value read is translated to the ordinal of the matching
            // enumeration entry, and that ordinal is written into the Attrib.
            try
            {
                string valor = HazReadCFGElement(" "); //descartamos limpiar tabla
                if (valor.Length == 0) { return ""; }
                else
                {
                    valor = valor.Trim(); //se convierte en string
                    z = EntreParent(z);
                    z = z.Trim();

                    //z es zpath,enum
                    string[] datos = z.SplitCSV();
                    string Pathz = datos[0].Trim();
                    string stereoEnum = datos[1].Trim();
                    IICFElement elemento = GetIICFElementFromString(Pathz, this.IED_compilandose);
                    if (elemento is null)
                    {
                        AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndGetEnumOrdAndWriteOnZpath - El elemento apuntado mediante Zpath no se encuentra", ERROR, CurrentBuildElement.Linea);
                        return "";
                    }
                    else if (elemento.GetType() != typeof(Attrib))
                    {
                        AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndGetEnumOrdAndWriteOnZpath - Se intenta escribir mediante Zpath en un elemento que no es Attrib", ERROR, CurrentBuildElement.Linea);
                        return "";
                    }

                    // GetEnumOrd returns null when no ordinal is found, so the Attrib value can
                    // end up null.
                    string ord = GetEnumOrd(stereoEnum, valor);
                    (elemento as Attrib).Value = ord;
                    // The value as read is returned, not the ordinal.
                    return valor;
                }
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndGetEnumOrdAndWriteOnZpath - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
                return "";
            }
        }

        /// <summary>
        /// z is "zpath,attribName,enumName". The attribute name is passed on without trimming, but
        /// WriteOnAttribBelongingToElement trims it through its own field handling.
        /// </summary>
        private string HazReadCFGElementAndGetEnumOrdAndWriteOnAttribOfElement(string z)
        {
            try
            {
                string valor = HazReadCFGElement(" "); //descartamos limpiar tabla
                if (valor.Length == 0) { return ""; }
                else
                {
                    valor = valor.Trim(); //se convierte en string
                    z = EntreParent(z);
                    z = z.Trim();

                    //z es zpath,attrib,enum
                    string[] datos = z.SplitCSV();
                    string PathZ = datos[0].Trim();
                    string sAttrib = datos[1];
                    string stereoEnum = datos[2].Trim();

                    string ord = "";

                    ord = GetEnumOrd(stereoEnum, valor);

                    // The return value of the write is ignored; this method always returns the
                    // value that was read.
                    WriteOnAttribBelongingToElement(PathZ + "," + sAttrib + "," + ord);

                    return valor;
                }
            }
            catch (Exception e)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndGetEnumOrdAndWriteOnAttribOfElement - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
                return "";
            }
        }
        #endregion

        #region Metodos


        /// <summary>
        /// Looks up stereoEnum among the enumeration types and returns the Ord of the single entry
        /// whose Value equals valor. A missing enumeration, a missing value or a duplicated value
        /// all raise an exception. A missing value throws because SingleOrDefault gives null and
        /// .Ord is then read from it.
        /// </summary>
        private string GetEnumOrd(string stereoEnum, string valor)
        {
            string ord;
            try
            {
                ord = this.IED_compilandose.ICF.Stereotypes.Enumtypes[stereoEnum].EnumVals.SingleOrDefault(en => en.Value == valor).Ord;
                return ord;
            }
            catch (Exception)// ha fallado, bien porque no se ha encontrado el enumerado, bien porque no se encuentra el valor, o sea esto devuelve un null y entonces se busca null
            {
                // Only the empty string gets a second attempt, searching for an entry whose Value
                // is null. That retry passes null, which fails this test, so the recursion stops
                // after one level.
                if (String.IsNullOrEmpty(valor) && valor != null)
                {
                    valor = null;
                    return GetEnumOrd(stereoEnum, valor);
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// s is "zpath,value". The value goes through ObtValor and is written as it is into the
        /// exact Attrib. Returns the written value, or "" if the element is missing or has the
        /// wrong type.
        /// </summary>
        private string HazWriteOnZpath(string s)
        {
            s = EntreParent(s);

            //Pathz y valor son coiunta separados por una , 
            string[] datos = s.SplitCSV();
            datos[0] = datos[0].Trim();//quitar espacios
            datos[1] = datos[1].Trim();
            string pathZ = datos[0];

            string valor = ObtValor(datos[1], 0, false); //el 2º dato es el valor a escribir en el zpath
            IICFElement elemento = GetIICFElementFromString(pathZ, this.IED_compilandose);
            if (elemento is null)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazWriteOnZpath - El elemento apuntado mediante Zpath no se encuentra", ERROR, CurrentBuildElement.Linea);
                return "";
            }
            else if (elemento.GetType() != typeof(Attrib))
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazWriteOnZpath - Se intenta escribir mediante Zpath en un elemento que no es Attrib", ERROR, CurrentBuildElement.Linea);
                return "";
            }

            (elemento as Attrib).Value = valor; //este es el valor al escribir. Valor del attrib en concreto que apunta
            return valor;
        }

        private string HazWriteOnZpathXMLAttrib(string s)
        {
            s = EntreParent(s);
            string[] datos = s.SplitCSV();
            datos[0] = datos[0].Trim();//quitar espacios
            datos[1] = datos[1].Trim();
            datos[2] = datos[2].Trim();
            string pathZ = datos[0];
            string valorAtributo;
            string nombreAtributoXML = ObtValor(datos[1], 0, false);
            valorAtributo = ObtValor(datos[2], 0, false);

            IICFElement elemento = GetIICFElementFromString(pathZ, this.IED_compilandose);

            if (elemento is null)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazWriteOnZpathAttrib - El elemento apuntado mediante Zpath no se encuentra", ERROR, CurrentBuildElement.Linea);
                return "";
            }

            // A direct cast, so an element that is not a DataUnit throws InvalidCastException.
            // This method has no catch of its own.
            DataUnit elementoConEseAtributo = (DataUnit)elemento;
            switch (nombreAtributoXML)
            {
                case "@desc":
                    elementoConEseAtributo.Desc = valorAtributo;
                    break;
                case "@enabled":
                    elementoConEseAtributo._enabled = valorAtributo;
                    break;
                case "@fc":
                    elementoConEseAtributo._fc = valorAtributo;
                    break;
                case "@order":
                    elementoConEseAtributo._order = valorAtributo;
                    break;
                case "@refAttribToShow":
                    elementoConEseAtributo._refAttribToShow = valorAtributo;
                    break;
                case "@referable":
                    elementoConEseAtributo._referable = valorAtributo;
                    break;
                case "@reftype":
                    elementoConEseAtributo._reftype = valorAtributo;
                    break;
                case "@relatedElement":
                    elementoConEseAtributo._relatedElement = valorAtributo;
                    break;
                case "@sclpath":
                    elementoConEseAtributo._sclpath = valorAtributo;
                    break;
                case "@showEdit":
                    elementoConEseAtributo.ShowEdit = valorAtributo;
                    break;
                case "@stereotype":
                    elementoConEseAtributo._stereotype = valorAtributo;
                    break;
                case "@tooltip":
                    elementoConEseAtributo._tooltip = valorAtributo;
                    break;
                case "@use":
                    elementoConEseAtributo._use = valorAtributo;
                    break;
                case "@userdata":
                    elementoConEseAtributo._userdata = valorAtributo;
                    break;
                case "@valKind":
                    elementoConEseAtributo._valKind = valorAtributo;
                    break;
                case "@id":
                    elementoConEseAtributo.Id = valorAtributo;
                    break;
                case "@name":
                    elementoConEseAtributo.Name = valorAtributo;
                    break;
                case "@scope":
                    elementoConEseAtributo._scope = valorAtributo;
                    break;
                // The SVG and SLDiagram cases check the exact type, so on any other element,
                // including subclasses, the write is silently skipped.
                case "@screenType":
                    if (elemento.GetType() == typeof(SVG))
                    {
                        (elemento as SVG)._screenType = valorAtributo;
                    }
                    break;
                case "@shortname":
                    if (elemento.GetType() == typeof(SLDiagram))
                    {
                        (elemento as SLDiagram)._shortname = valorAtributo;
                    }
                    break;
                case "@height":
                    if (elemento.GetType() == typeof(SVG))
                    {
                        (elemento as SVG)._Height = valorAtributo;
                    }
                    break;
                case "@width":
                    if (elemento.GetType() == typeof(SVG))
                    {
                        (elemento as SVG)._Width = valorAtributo;
                    }
                    break;
                case "@version":
                    if (elemento.GetType() == typeof(SVG))
                    {
                        (elemento as SVG)._Version = valorAtributo;
                    }
                    break;
                case "@tag":
                    elementoConEseAtributo.Tag = valorAtributo;
                    break;
            }
            return "";
        }


        /// <summary>
        /// escribir en el attrib apuntado por una referencia, todas las referencias serán únicas para poder usar esto
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazWriteOnIdReference(string s)
        {
            // s is "idReference,value". The reference must resolve to exactly one element for the
            // write to reach the intended Attrib.
            s = EntreParent(s);
            string[] datos = s.SplitCSV();
            datos[0] = datos[0].Trim();//quitar espacios
            datos[1] = datos[1].Trim();
            string idref = datos[0];
            string valor = ObtValor(datos[1], 0, false); //el 2º dato es el valor a escribir en el idreference

            IICFElement elemento = DataOperators.GetReferencedElement(datos[0], IED_compilandose, false, true);

            //el valor ha de ir en el value del attrib

            if (elemento is null) // 
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazWriteOnIdReference - El elemento con referencia " + datos[0] + " no se ha encontrado", ERROR, CurrentBuildElement.Linea);
                return "";
            }

            // An exact type check, as with the zpath writers: a subclass of Attrib is refused.
            if (elemento.GetType() != typeof(Attrib))
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazWriteOnIdReference - Se intenta escribir en un elemento con referencia " + datos[0] + " que no es Attrib", ERROR, CurrentBuildElement.Linea);
                return "";
            }

            (elemento as Attrib).Value = valor;
            return valor;
        }

        private string HazWriteOnAttribBelongingToElement(string s)
        {
            s = EntreParent(s);
            return WriteOnAttribBelongingToElement(s);

        }

        /// <summary>
        /// s is "zpath,attribName,value[,more...]" without parentheses. Callers must strip them
        /// first, as HazWriteOnAttribBelongingToElement does.
        /// </summary>
        private string WriteOnAttribBelongingToElement(string s)
        {
            string Attrib_name = "";
            string[] datos;
            IICFElement elemento = null; //elemento al que se le va a guardar el valor que haya
            string valorAttrib;
            datos = s.SplitCSV();

            //obtener elemento
            elemento = GetIICFElementFromString(datos[0].Trim(), this.IED_compilandose);

            //nombre del attrib
            Attrib_name = ObtValor(datos[1].Trim(), 0, false);//de esta manera le quito los espacios que haya y obtengo el valor.

            valorAttrib = ObtValor(datos[2], 0, false);
            // Commas are counted in the raw string, and every field after the third is joined back
            // into the value. For example, "p,n,1,2,3" has 4 commas, so the value becomes "1,2,3".
            // Each piece goes through ObtValor separately.
            int commas = s.CountOccurencesOfChar(',');
            if (commas > 2)
            {
                for (int i = 3; i <= commas; i++)
                {
                    valorAttrib = valorAttrib + "," + ObtValor(datos[i], 0, false);
                }
            }

            if (elemento is null)// 
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - WriteOnAttribBelongingToElement - El elemento apuntado mediante Zpath no se encuentra", ERROR, CurrentBuildElement.Linea);
                return "";
            }

            // Metavars are resolved after the pieces are joined, so one metavar can produce a
            // value that itself contains commas.
            if (valorAttrib.Contains(BuildMetaVar.strStartMetavar))//comprobamos si existe alguna metavar en valorAttrib
            {
                valorAttrib = BuildMetaVar.ResolveMetaVars(valorAttrib, true);
            }

            // The element must have exactly one child Attrib with that name. None or several makes
            // this line throw, and the exception goes to the caller because there is no catch
            // here.
            elemento.getAllChildren.OfType<Attrib>().Where(at => at.Name == Attrib_name).SingleOrDefault().Value = valorAttrib;
            return valorAttrib;
        }

        //sacar el valor de un attrib pertinente en un zpath
        private string HazGetFromAttribBelongingToElement(string s)
        {
           string Attrib_name = "";
            string[] datos;
            IICFElement elemento = null; //elemento del que se va a leer el valor

            s = EntreParent(s);
            datos = s.SpecialSplitCSVParam(false);

            //obtener elemento
            elemento = GetIICFElementFromString(datos[0].Trim(), this.IED_compilandose);

            //nombre del attrib
            Attrib_name = datos[1].Trim();
           
            if (elemento is null)// 
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazWriteOnZpath - El elemento apuntado mediante Zpath no se encuentra", ERROR, CurrentBuildElement.Linea);
                return "";
            }

            // Reads _value from the single child Attrib with that name. The same rule applies:
            // none or several throws.
            return elemento.getAllChildren.OfType<Attrib>().Where(at => at.Name == Attrib_name).SingleOrDefault()._value;

        }

        private string HazGetXMLAttribBelongingToElement(string s)
        {    
            string[] datos;
            string xmlAttrib = "";
            IICFElement elemento = null; //elemento del que se va a leer el valor
            string result = "";

            s = EntreParent(s);
            datos = s.SpecialSplitCSVParam(false);

            //obtener elemento
            elemento = GetIICFElementFromString(datos[0].Trim(), this.IED_compilandose);

            //atributo xml a leer
            xmlAttrib = datos[1].Trim();
            
            if (elemento is null)// 
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazWriteOnZpath - El elemento apuntado mediante Zpath no se encuentra", ERROR, CurrentBuildElement.Linea);
                return "";
            }

            // Names here carry no "@" prefix, unlike the write method. An unknown name returns "".
            // An element that is not a DataUnit makes "as" give null, and the property read then
            // throws.
            switch (xmlAttrib)
            {
                case "showEdit":
                    result = (elemento as DataUnit).ShowEdit;
                    break;
                case "userdata":
                    result = (elemento as DataUnit).Userdata;
                    break;
                case "valKind":
                    result = (elemento as DataUnit).ValKind;
                    break;
                case "use":
                    result = (elemento as DataUnit).Use;
                    break;
                case "stereotype":
                    result = (elemento as DataUnit).Stereotype;
                    break;
                case "order":
                    result = (elemento as DataUnit).Order.ToString();
                    break;
                case "id":
                    result = (elemento as DataUnit).Id.ToString();
                    break;
                case "name":
                    result = (elemento as DataUnit).Name.ToString();
                    break;
                case "tag":
                    result = (elemento as DataUnit).Tag.ToString();
                    break;
            }
            return result;
        }
        #endregion
        #region Metodos para las referencias


        /// <summary>
        /// s is "refName,zpath". The name is resolved by ObtValor, but the zpath is used literally
        /// after trimming.
        /// </summary>
        private string HazSetMetaRef(string s)
        {
            s = EntreParent(s);
            //Pathz y valor son conjunta separados por una , 
            string[] datos = s.SpecialSplitCSVParam(false);
            string refz = ObtValor(datos[0].Trim(), 0, false);
            string pathZ = datos[1].Trim();
            IICFElement elemento = GetIICFElementFromString(pathZ, this.IED_compilandose);
            if (elemento is null)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazSetMetaRef - El elemento apuntado no se encuentra .\r\nParametros: " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            // Setting a name that is already in use replaces or keeps the entry according to
            // BuildMetaRef.Set; this method does not check.
            BuildMetaRef.Set(refz, elemento);
            return RESULT_OK;
        }

        private string HazSetMetaRefFromIdReference(string s)
        {
            s = EntreParent(s);

            string[] datos = s.SplitCSV();
            string refz = ObtValor(datos[0].Trim(), 0, false);
            string referencia = ObtValor(datos[1].Trim(), 0, false);

            // The two boolean flags are the same ones used in HazWriteOnIdReference, so both
            // methods resolve references in the same way.
            IICFElement elemento = DataOperators.GetReferencedElement(referencia, IED_compilandose, false, true);
            if (elemento is null)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazSetMetaRefFromIdReference - El elemento apuntado por: " + referencia + " no se encuentra .\r\nParametros: " + s, ERROR, CurrentBuildElement.Linea);
                UltimaOperFuncOK = false;
                return RESULT_FAIL;
            }
            BuildMetaRef.Set(refz, elemento);
            return RESULT_OK;
        }

        private string HazIsExistsIdReference(string s)
        {
            s = EntreParent(s);
            string[] datos = s.SplitCSV();
            string referencia = ObtValor(datos[0].Trim(), 0, false);

            // This only tests for existence; nothing is stored.
            IICFElement elemento = DataOperators.GetReferencedElement(referencia, IED_compilandose, false, true);
            if (elemento is null)
            {
                return "false";
            }
            else
            {
                return "true";
            }
        }

        private string HazIsNullOrEmptyMetaRef(string s)
        {
            s = EntreParent(s);
            string nombre = ObtValor(s, 0, false);

            // The "true"/"false" text is in lower case so it matches the other script conditions;
            // HazIsNotNullOrEmptyMetaRef returns the inverse.
            return (BuildMetaRef.Get(nombre) is null) ? "true" : "false";
        }

        /// <summary>
        /// Es el anterior pero al contrario.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazIsNotNullOrEmptyMetaRef(string s)
        {
            s = EntreParent(s);
            string nombre = ObtValor(s, 0, false);

            return (BuildMetaRef.Get(nombre) is null) ? "false" : "true";
        }

        private string HazSetMetaVar(string s)
        {
            s = EntreParent(s);
            //Nombre y valor son conjunta separados por una , 
            string[] datos = s.SpecialSplitCSVParam(false);
            string nombre = ObtValor(datos[0].Trim(), 0, false);
            string valor = ObtValor(datos[1].Trim(), 0, false);
            BuildMetaVar.Set(nombre, valor, null);
            return RESULT_OK;
        }

        #endregion
        #region Metodos para las Reglistas

        /// <summary>
        /// retorna numero de elementos añadidos
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazSetRefList(string s)
        {
            s = EntreParent(s);
            List<IICFElement> elementos = null;
            string[] datos = s.SpecialSplitCSVParam(false);
            string nombre = datos[0].Trim();//quitar espacios
            string zpath = datos[1].Trim();

            // A "$metaRef(...)" argument adds the single referenced element. If that reference is
            // unset, the list holds one null entry and its count is 1.
            if (zpath.StartsWith("$metaRef("))
            {
                elementos = new List<IICFElement>();
                string metaRefStr = GetMetaRefName(ref zpath);
                elementos.Add(BuildMetaRef.Get(metaRefStr));
            }
            else
            {
                // ToList runs before the null check, so a null result from ZPathEvaluate would
                // throw there. An empty result gives an empty list and a count of "0", not
                // RESULT_FAIL.
                elementos = ZpathOperators.ZPathEvaluate(zpath, IED_compilandose).ToList();

                if (elementos == null)
                {
                    AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazSetRefList - Lista vacía .\r\nParametros: " + s, ERROR, CurrentBuildElement.Linea);
                    UltimaOperFuncOK = false;
                    return RESULT_FAIL; // por si zpath no da ningún resultado
                }
            }

            // The count is returned as text so the script can test how many elements matched.
            BuildRefList.Set(nombre, elementos);
            return elementos.Count.ToString();
        }

        /// <summary>
        /// Eliminar de la regList un elemento específico . Retorna cuantos elementos quedan en esa lista
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazRemoveRefList(string s)
        {
            s = EntreParent(s);
            IICFElement elementoBuscado;
            string[] datos = s.SpecialSplitCSVParam(false);
            string nombre = datos[0].Trim();//quitar espacios
            string zpath = datos[1].Trim();
            elementoBuscado = GetIICFElementFromString(zpath, this.IED_compilandose); //el zpath apunta a un único elemento
            // If no list has this name, elementos is null and Remove throws. Removing an element
            // that is not in the list leaves the count unchanged.
            List<IICFElement> elementos = BuildRefList.Get(nombre);
            elementos.Remove(elementoBuscado);
            return elementos.Count.ToString(); // retorna cuantos elementos quedan en esa lista
        }
        #endregion
        #region Metodos para las tasks

        /// <summary>
        /// Añadir task para compilar SMV, GOOSE y MMS 
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazAddToTaskList(string s)
        {
            s = EntreParent(s);
            string[] datos = s.SpecialSplitCSVParam(false);
            string nombreArray = datos[0].Trim(); // nombre del Array
            string nombreTask = ObtValor(datos[1].Trim(), 0, false); //el nombre de la task a añadir
            string nombreFichero = ObtValor(datos[2].Trim(), 0, false); // nombre del fichero en el que añadimos
            // dir must be an integer. int.Parse throws on anything else, and this method has no
            // catch.
            int dir = int.Parse(ObtValor(datos[3].Trim(),0,false)); //indica IN OUT o BOTH, y luego el IED comprobará el IN/OUT

            List<Task> lista = null;
            // The task list is created on first use. Tasks are appended in call order, and
            // duplicates are kept.
            if (!ArrayDict.ContainsKey(nombreArray)) // Dict<nombreArray,<List<Task>>
            {
                lista = new List<Task>(); //añadir a la lista
                ArrayDict.Add(nombreArray, lista);
            }
            else
            {
                ArrayDict.TryGetValue(nombreArray, out lista); //obtener lista en concreto
            }
            lista.Add(new Task() { name = nombreTask, dir = dir, fileName = nombreFichero }); //Añadir el nuevo elemento a la List en forma de Task
            return RESULT_OK;
        }

        #endregion
        #region Metodos para los Diccionarios

        /// <summary>
        /// Desde LogicBuild, intenta añadir directamente un diccinario, ok.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazAddNewDicco(string s)
        {
            s = EntreParent(s);
            return AddNewDicco(s.Trim()); //quitar espacios
        }

        /// <summary>
        /// Añade un diccionario si no existe; en cualquier caso devuelve RESULT_OK
        /// </summary>
        /// <param name="dicName"></param>
        /// <returns></returns>
        private string AddNewDicco(string dicName)
        {
            Dictionary<string, string> diccionario = null;
            // Adding an existing name leaves its contents untouched, so calling this twice does
            // not clear the dictionary.
            if (!(diccos.TryGetValue(dicName, out diccionario)))
            {
                diccionario = new Dictionary<string, string>();
                diccos.Add(dicName, diccionario);
            }
            return RESULT_OK;
        }

        /// <summary>
        /// Vaciar diccionario si existe
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazClearDicco(string s)
        {
            s = EntreParent(s);
            // The name is not trimmed here, while HazAddNewDicco trims it. A name with surrounding
            // spaces will therefore not match and nothing is cleared.
            if (diccos.TryGetValue(s, out _))
            {
                diccos[s].Clear();
            }
            return RESULT_OK;
        }

        /// <summary>
        /// devuelve el valor asociado a una clave de un diccionario; si el diccionario es de chequeo de señales,
        /// el valor se añade además al flujo de bytes a chequear
        /// </summary>
        /// <param name="dicName"></param>
        /// <param name="elementName"></param>
        /// <returns></returns>
        private string GetValueFromDicco(string dicName, string elementName)
        {
            Dictionary<string, string> diccionario = null;
            string value = "";
            // A missing dictionary returns RESULT_FAIL, while a missing key returns "". Callers
            // use this to tell the two cases apart.
            if (!diccos.ContainsKey(dicName))
            {
                return RESULT_FAIL;
            }

            diccos.TryGetValue(dicName, out diccionario);
            if (diccionario != null && !(diccionario.TryGetValue(elementName, out value)))
            {
                return "";
            }

            // For the two check dictionaries, each value that is found is also appended to
            // FlujoBytesToChk. Reading the same key twice therefore appends it twice.
            if (dicName == DIGSIGDICCOCHK || dicName == ANALOGSIGDICCOCHK)
            {
                //anadimos cada valor del diccinario al listado de flujos
                WriteInListFunctions.WriteUcharArray(FlujoBytesToChk, value, SacarArrayEnCols, value.Length);
            }

            return value;
        }

        /// <summary>
        /// Desde el leerlogic, teniendo en la cfg el nombre de un diccionario y la clave de un elemento del mismo, devuelve el valor de ese par clave valor de un diccionario
        /// si no lo encuentra devuelve RESULT_FAIL si el diccionario no existe y un "" en caso de que no encuentre la clave, si no, el valor :)
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazGetValueFromDicco(string s)
        {
            s = EntreParent(s);
            string dicName = "";
            string elementName = "";
            string[] datos = s.SpecialSplitCSVParam(false);
            dicName = ObtValor(datos[0], 0, false);
            elementName = ObtValor(datos[1], 0, false);
            return GetValueFromDicco(dicName, elementName);
        }

        /// <summary>
        /// devuelve si la clave existe en un diccoonario, si no existe el diccionario devuelve RESULT_FAIL
        /// </summary>
        /// <param name="dicName"></param>
        /// <param name="elementName"></param>
        /// <returns></returns>
        private string IsKeyInDicco(string dicName, string elementName)
        {
            // As in GetValueFromDicco, a missing dictionary gives RESULT_FAIL rather than "false".
            if (!diccos.ContainsKey(dicName))
            {
                return RESULT_FAIL;
            }

            Dictionary<string, string> diccionario = null;
            diccos.TryGetValue(dicName, out diccionario);
            if (diccionario != null && diccionario.ContainsKey(elementName))
            {
                return "true";
            }
            return "false";
        }

        /// <summary>
        /// Desde el leerlogic, busca una clave en un diccionario, devuelve true or false
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string HazIsKeyInDicco(string s)
        {
            s = EntreParent(s);
            string dicName = "";
            string elementName = "";
            string[] datos = s.SpecialSplitCSVParam(false);
            // Both names are trimmed after resolution, unlike HazGetValueFromDicco, which passes
            // them through untrimmed.
            dicName = ObtValor(datos[0], 0, false).Trim();
            elementName = ObtValor(datos[1], 0, false).Trim();
            return IsKeyInDicco(dicName, elementName);
        }

        #endregion
    }
}
