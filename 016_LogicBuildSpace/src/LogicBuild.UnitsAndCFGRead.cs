/*
 * Implements string-returning functions for a build script, evaluated against the device being
 * compiled (IED_compilandose). They cover HMI object flags and positions, rebuilding a bitmap on a
 * white canvas, existence tests on Zpath expressions, a unit table with lookups by unit and
 * multiplier, and sequential reads from a CFG file. HazFillIRVUnitsList fills ListaUnidCymemexLog,
 * and the unit lookups only search that table, so it must run first. Each CFG read function takes
 * the next element from fileCFG, so the order of the calls in the script decides which value each
 * one gets. Many failures are logged with CurrentBuildElement.Linea and set UltimaOperFuncOK to
 * false. The function then returns "", null or "??" instead of throwing.
 */
using System;
using System.Collections.Generic;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ResourceLibrary.FileParsers;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using System.Xml.XPath;
using System.Windows.Media.Imaging;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Microsoft.Practices.Prism.Modularity;
using System.Windows.Threading;
using Microsoft.Practices.Unity;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Drawing;
using Image = System.Drawing.Image;
using TextOperators = Cymemex.Common.Infrastructure.Services.TextOperators;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.CentralError;
using System.Windows.Markup;
using Cymemex.Comon.XMLLibrary;

namespace LogicBuildSpace
{
public partial class LogicBuild: IModule
{
    //-------------------------------------------------------
    string ManageDeviceStatus(HMIDataObject UnHMIObj, HMIDataObject ObjHMIBuscado, string Pedido, string ShowRef)
    {
        // Chooses the answer from the request keyword. "attrib" gives the flag bitmask, and "x",
        // "y", "incr_x" and "incr_y" give one output of the position lookup. Any other keyword
        // returns RESULT_OK.
        int px, py, incx, incy;
        byte[] BufEstaticos = new byte[0];

        // String.Equals is ordinal and case-sensitive, so "X" or "Attrib" falls through to
        // RESULT_OK.
        if (Pedido.Equals("attrib"))
            return ObtHMIObjFlags(UnHMIObj).ToString();
        else if (Pedido.Equals("x"))
        {
            // Each branch runs the full lookup and keeps one out value, so reading both x and y
            // costs two lookups.
            ObtSVGBMPDeListaObj_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out px, out py, out incx, out incy, out BufEstaticos);
            return px.ToString();
        }
        else if (Pedido.Equals("y"))
        {
            ObtSVGBMPDeListaObj_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out px, out py, out incx, out incy, out BufEstaticos);
            return py.ToString();
        }
        else if (Pedido.Equals("incr_x"))
        {
            ObtSVGBMPDeListaObj_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out px, out py, out incx, out incy, out BufEstaticos);
            return incx.ToString();
        }
        else if (Pedido.Equals("incr_y"))
        {
            ObtSVGBMPDeListaObj_x_y_incx_incy_Buf(UnHMIObj, ShowRef, out px, out py, out incx, out incy, out BufEstaticos);
            return incy.ToString();
        }
        return RESULT_OK;
    }


    /// <summary>
    /// Builds a bitmask: 1 for visibility, 2 for selectable, 4 for blink. For example, visibility
    /// "True" and blink "true" with selectable absent gives 1 + 4 = 5.
    /// </summary>
    int ObtHMIObjFlags(IICFElement Obj)
    {
        int HMIObjflags = 0;

        // Visibility is matched only as a direct child ("./"), while the other two flags are
        // searched among all descendants (".//").
        String s = ZpathOperators.ZpathObtResultado("#./Attrib[@name='visibility']#", Obj);
        // A null result means the attribute was not found, and the bit stays clear.
        if (s != null)
        {
            // Lower-casing makes the match case-insensitive. Any value other than "true", such as
            // "1", leaves the bit clear.
            s = s.ToLower();
            if (s.Equals("true"))
                HMIObjflags |= 1;
        }

        s = ZpathOperators.ZpathObtResultado("#.//Attrib[@name='selectable']#", Obj);
        if (s != null)
        {
            s = s.ToLower();
            if (s.Equals("true"))
                HMIObjflags |= 2;
        }

        s = ZpathOperators.ZpathObtResultado("#.//Attrib[@name='blink']#", Obj);
        if (s != null)
        {
            s = s.ToLower();
            if (s.Equals("true"))
                HMIObjflags |= 4;
        }

        return (HMIObjflags);
    }

    /// <summary>
    /// Expects parenthesised CSV arguments: source bitmap name, image name, x offset, y offset. It
    /// returns an "image:file:" reference to the image name with the BMP extension, and writes that
    /// file into the temp images folder.
    /// </summary>
    string HazFitBMP(string s)
    {
        Int16 Px;
        Int16 Py;
        string bmpName = string.Empty;
        string bmpFullName = string.Empty;

        s = EntreParent(s);
        string[] p = TextOperators.SplitCSV(s);
        // p[0] and p[1] are indexed before the try block, so an argument with fewer than two
        // values throws out of this method instead of being logged.
        bmpName = ObtValor(p[0], 0, false);
        // Stripping '%' means "%Logo%" becomes "Logo", giving the target path
        // <IToolTempImagesFolderPath>Logo plus the BMP extension.
        string imgName = ObtValor(p[1], 0, false).Replace("%", "");
        string imgPath = GlobalVariables.IToolTempImagesFolderPath + imgName + Constants.lowerBMPFileDotExtension;
        // The result is built here and returned unchanged on every path, including an empty bitmap
        // name and a caught exception.
        string result = "image:file:" + imgName + Constants.lowerBMPFileDotExtension;
        // Intermediate white-backed bitmap with a "_copy" suffix. It is reloaded below, and the
        // final file goes to imgPath.
        string imgPath2 = GlobalVariables.IToolTempImagesFolderPath + imgName + "_copy" + Constants.lowerBMPFileDotExtension;


        // An empty source name skips all drawing, but the reference string is still returned.
        if (!string.IsNullOrEmpty(bmpName))
        {
            try
            {
                // Convert.ToInt16 throws on non-numeric text or on values outside -32768..32767.
                // The catch below then reports the error.
                Px = Convert.ToInt16(ObtValor(p[2], 0, false));
                Py = Convert.ToInt16(ObtValor(p[3], 0, false));

                // Only a name containing ':' sets bmpFullName.
                if (bmpName.Contains(":"))
                {
                    // Keeps the text after the last colon: "file:logo.bmp" gives "logo.bmp",
                    // loaded from LocalAppDataTempFolder + "logo.bmp".
                    bmpName = bmpName.Substring(bmpName.LastIndexOf(':') + 1);
                    bmpFullName = GlobalVariables.LocalAppDataTempFolder + bmpName;
                }

                // Reduces the name to the part left of '.', with spaces removed: "my logo.bmp"
                // becomes "mylogo".
                bmpName = bmpName.LeftOf('.').Replace(" ", "");
                GlobalVariables.GetAppDispatcher().InvokeInBackgroundIfRequired(() =>
                {
                    
                    /// Sustituir bitmap negro por bitmap blanco
                    using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(128, 240))
                    {
                        // The canvas is fixed at 128x240 pixels and filled white, so anything not
                        // covered by the image stays white.
                        System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);
                        System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                        System.Drawing.SolidBrush myBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
                        g.FillRectangle(myBrush, rect);

                        /// Pintar en posición x,y
                        System.Drawing.Image img = Image.FromFile(bmpFullName);
                        // With this DrawImage overload, the rectangle is the destination at the
                        // canvas origin. Px and Py give where reading starts inside the source
                        // image, and anything beyond 128x240 is clipped.
                        System.Drawing.Rectangle imgRect = new Rectangle(0, 0, img.Width, img.Height);

                        /// Set correct img color 
                        float[][] colorMatrixElements = {
                            new float[] {1.5f,  1.5f,  1.5f,  0, 0},
                            new float[] {1.5f,  1.5f,  1.5f,  0, 0},
                            new float[] {1.5f,  1.5f,  1.5f,  0, 0},
                            new float[] {0,  0,  0,  1, 0},
                            new float[] {-1, -1,  -1, 0, 1}
                        };

                        // The matrix makes every output channel equal to 1.5*(R+G+B) - 1, clamped
                        // to 0..1, so the result is grey. Black stays 0. A mid grey of 0.5 gives
                        // 1.5*1.5 - 1 = 1.25, which clamps to white. The cut-off to black is a
                        // grey of about 0.22, where 1.5*0.667 - 1 = 0.
                        System.Drawing.Imaging.ImageAttributes attributes = new System.Drawing.Imaging.ImageAttributes();
                        attributes.SetColorMatrix(new System.Drawing.Imaging.ColorMatrix(colorMatrixElements));

                        g.DrawImage(img, imgRect, Px, Py, img.Width, img.Height, GraphicsUnit.Pixel, attributes);

                        // Writes the white-backed image to the "_copy" path so it can be reloaded
                        // as a WPF bitmap.
                        bitmap.Save(imgPath2, System.Drawing.Imaging.ImageFormat.Bmp);
                        bitmap.Dispose();
                    }
                   

                    // BitmapCacheOption.OnLoad reads the whole file during EndInit, so the image
                    // no longer depends on the file after loading.
                    Uri bmpUri = new Uri(imgPath2);
                    BitmapImage bmp = new BitmapImage();
                    bmp.BeginInit();
                    bmp.UriSource = bmpUri;
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.EndInit();
                    FormatConvertedBitmap j = new FormatConvertedBitmap();
                    System.Windows.Controls.Image img2 = new System.Windows.Controls.Image();
                    // Passes the reloaded file to the image manager together with img2.
                    // img2.Source is what ToBMPFile writes below.
                    CYMEMEX_HMI_ImgMngr.SetBitmapImageTestingMonochrome(true, bmpUri, img2, false);

                    // The flag passed to ToBMPFile defaults to true. It is only replaced for the
                    // "CPT" model family.
                    bool log = true;

                    if(IED_compilandose.ModelFamily == "CPT")
                    {
                        // SingleOrDefault throws if more than one group is named
                        // "ExternalPrograms". If none is, it returns null and .Features then
                        // throws. Convert.ToBoolean accepts "true" or "false" in any case.
                        if (IED_compilandose.HMI.ReferenceGroups.SingleOrDefault(rf => rf.Name == "ExternalPrograms").Features != null)
                            log = System.Convert.ToBoolean(IED_compilandose.HMI.ReferenceGroups.SingleOrDefault(rf => rf.Name == "ExternalPrograms").Features.Attributes.SingleOrDefault(at => at.Name == "NewFormatProtecFich").Value.ToString());
                    }
                   

                    // The final file lands at imgPath, the same name that the returned
                    // "image:file:" reference points to.
                    CYMEMEX_HMI_ImgMngr.ToBMPFile(img2.Source, imgPath, log);  //* Devuelve bitmap blanco y negro 
                });
            }
            catch (Exception m)
            {
                // Errors are reported to the developer console, and control falls through to
                // return the reference string anyway.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper(m.Message);
            }
        }
        return result;
    }

    /// <summary>
    /// Returns "true" or "false" as text. On an exception it logs the input, sets UltimaOperFuncOK
    /// to false and returns "".
    /// </summary>
    string HazExists(string s)
    {
        //1. Separación parámetros
        //2. Búsqueda Zpath
        //3. Chequeo existencia
        IEnumerable<IICFElement> coincidencias = null;
        IICFElement IE = null;

        try
        {
            s = EntreParent(s);

            //1

            //2
            coincidencias = GetIICFElementListFromString(s, IED_compilandose);
            // A null result from the element search counts as "not existing".
            if (coincidencias == null)
                return "false";
            // Keeps the first match, which the single-Attrib check below inspects.
            if (coincidencias != null && coincidencias.Count() > 0)
                IE = coincidencias.ElementAt(0);

            //3
            if (coincidencias.Count() == 0)
            {
                // When no elements match, the expression is retried as a value: a non-empty text
                // result still counts as existing.
                string result1 = "";

                // "$ObjmetaRef" expressions are resolved to one element. Finding it means "true",
                // and not finding it leads to "false", because result1 stays empty.
                if (s.StartsWith("$ObjmetaRef"))
                {
                    IE = GetIICFElementFromString(s, IED_compilandose);
                    if (IE != null)
                        return "true";
                }
                else
                    result1 = ZpathOperators.ZpathObtResultado(s, IED_compilandose);
                if (result1 != null && result1.Length > 0)
                    return "true";
            }

            // A single matched Attrib with no value set exists only through its default. For
            // example, a default of "5" gives "true", and a null default gives "false".
            if (coincidencias.Count() == 1 && IE.GetType() == typeof(Attrib) && (IE as Attrib)._value == null)
            {
                if ((IE as Attrib)._defaultValue == null)
                    return "false";
                else
                    return "true";
            }

            // Any other non-empty match set exists.
            if (coincidencias.Count() > 0)
                return "true";
            else
                return "false";

        }
        catch (Exception e)
        {
            AñadeAListaAvisosDeveloper("Build - HazExists - Exception : " + e.Message + "\r\n" + e.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
    }
    //---------------------------------------------------
    string HazNotExists(string s)
    {
        //1. Separación parámetros
        //2. Búsqueda Zpath
        //3. Chequeo existencia

        IEnumerable<IICFElement> coincidencias;

        // Gives the opposite answer to the existence test, but matches elements with ZPathEvaluate
        // and has no "$ObjmetaRef" branch. An unset Attrib with no default counts as not existing.
        try
        {
            s = EntreParent(s);

            //1

            //2
            coincidencias = ZpathOperators.ZPathEvaluate(s, IED_compilandose);

            // A single Attrib with a null value and a null default is treated as absent and
            // returns "true".
            if (coincidencias.Count() == 1 && coincidencias.ElementAt(0).GetType() == typeof(Attrib) && (coincidencias.ElementAt(0) as Attrib)._value == null)
            {
                if ((coincidencias.ElementAt(0) as Attrib)._defaultValue == null)
                    return "true";
                else
                    return "false";
            }

            if (coincidencias.Count() > 0)
                return "false";

            // With no elements matched, a non-empty text result from the same expression still
            // means the target exists.
            if (coincidencias.Count() == 0)
            {
                string result1 = ZpathOperators.ZpathObtResultado(s, IED_compilandose);
                if (result1 != null && result1.Length > 0)
                    return "false";
            }

        }
        catch (Exception e)
        {
            AñadeAListaAvisosDeveloper("Build - HazExists - Exception : " + e.Message + "\r\n" + e.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "";
        }
        // Reached only when nothing matched and the text evaluation gave null or empty.
        return "true";
    }

    //----------------------------------------------------------
    string HazFillIRVUnitsList(string s)
    {
        // Clearing first means that calling this again rebuilds the table instead of appending
        // duplicates.
        ListaUnidCymemexLog.Clear();
        // Each child of the element referenced by the relayUnits feature becomes one table entry.
        IEnumerable<IICFElement> unitsList = DataOperators.GetReferencedElement("%$.Features.relayUnits%", IED_compilandose, false, true).getAllChildren;
        // The foreach casts each child to DataUnit, so a child of another type throws an
        // InvalidCastException. There is no try block here.
        foreach (DataUnit chld in unitsList)
        {
            // Each unit needs exactly one attribute for each of these names. A missing one makes
            // SingleOrDefault return null, and reading .Value then throws.
            string id = chld.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "IdRelay").Value.ToString();
            string idpublic = chld.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "IdPublic").Value.ToString();
            string acronym = chld.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Acronym").Value.ToString();
            string slUnit = chld.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Desc").Value.ToString();

            string multiplier = chld.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Id61850Multiplier").Value.ToString();
            string d61850 = chld.getAllChildren.OfType<Attrib>().SingleOrDefault(at => at.Name == "Id61850").Value.ToString();      
            unidMinolio unidzl = new unidMinolio(id, idpublic, acronym, slUnit, "", "", multiplier, d61850);
            ListaUnidCymemexLog.Add(unidzl);
        }

        // The output is the filled ListaUnidCymemexLog. The returned string is always empty.
        return "";
    }

    //----------------------------------------------------------
    string HazGetUnitId(string s)
    {
        // Looks up the id for a (unit, multiplier) pair in the unit table, which must already be
        // filled. It returns "0" when nothing matches and null after an exception.
        string textoUnidad = "";
        string textoMultip = "";

        //1. Separar parámetros
        try
        {
            s = EntreParent(s);
            //No valida si es atributo o xml

            //1
            string[] p = TextOperators.SplitCSV(s);
            textoUnidad = ObtValor(p[0].Trim(), 0, false);
            textoMultip = ObtValor(p[1].Trim(), 0, false);
            // An empty unit returns "0" straight away, without searching.
            if (string.IsNullOrEmpty(textoUnidad))
            {
                return "0";
            }
            foreach (unidMinolio unidadesConocidas in ListaUnidCymemexLog)
            {
                // Dashes are removed from the requested unit before comparing, so "A-1" matches an
                // entry stored as "A1". The multiplier is compared as plain text, so "0" and "00"
                // differ.
                if (unidadesConocidas.unid_ord.Equals(textoUnidad.Replace("-", "")) && unidadesConocidas.multiplier.Equals(textoMultip))
                    return unidadesConocidas.id;
            }

            return "0";
        }
        catch (Exception)
        {
            AñadeAListaAvisosDeveloper("Build - HazGetUnidId - Excepcion - TextoUnidad:" + textoUnidad + " TextoMult:" + textoMultip + " - Expresion :" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            // For example, an argument with one value fails at p[1], is logged, and yields null.
            return null;
        }
    }
     //----------------------------------------------------------
    string HazGetUnitIdPublic(string s)
    {
        // Works like the id lookup but returns the public id. Empty units and unmatched pairs give
        // "0".
        string textoUnidad = "";
        string textoMultip = "";

        //1. Separar parámetros
        try
        {
            s = EntreParent(s);
            //No valida si es atributo o xml

            //1
            string[] p = TextOperators.SplitCSV(s);
            textoUnidad = ObtValor(p[0].Trim(), 0, false);
            textoMultip = ObtValor(p[1].Trim(), 0, false);
            if (string.IsNullOrEmpty(textoUnidad))
            {
                return "0";
            }
            foreach (unidMinolio unidadesConocidas in ListaUnidCymemexLog)
            {
                // Uses the same dash-stripping rule for the unit and exact text for the multiplier
                // as the id lookup.
                if (unidadesConocidas.unid_ord.Equals(textoUnidad.Replace("-", "")) && unidadesConocidas.multiplier.Equals(textoMultip))
                    return unidadesConocidas.idpublic;
            }

            return "0";
        }
        catch (Exception)
        {
            AñadeAListaAvisosDeveloper("Build - HazGetUnidIdPublic - Excepcion - TextoUnidad:" + textoUnidad + " TextoMult:" + textoMultip + " - Expresion :" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return null;
        }
    }
     //----------------------------------------------------------
    string HazGetUnitText(string s)
    {
        // Returns the text of the matching unit entry. An empty unit yields the first entry's
        // noUnit value, and an unmatched unit yields null without setting the failure flag.
        string textoUnidad = "";
        string textoMultip = "";
        //1. Separar parámetros
        try
        {
            s = EntreParent(s);
            //No valida si es atributo o xml

            //1
            string[] p = Cymemex.Common.Infrastructure.ExtensionMethods.ForString.SpecialSplitCSVParam(s, false);
            textoUnidad = ObtValor(p[0].Trim(), 0, false);
            textoMultip = ObtValor(p[1].Trim(), 0, false);

            foreach (unidMinolio unidadesConocidas in ListaUnidCymemexLog)
            {
                if (unidadesConocidas.unid_ord.Equals(textoUnidad) && unidadesConocidas.multiplier.Equals(textoMultip))
                    return unidadesConocidas.text;
            }

            // The empty-unit check comes after the loop, so an entry whose unid_ord is empty and
            // whose multiplier matches is returned first.
            if (string.IsNullOrEmpty(textoUnidad))
            {
                // An empty table makes this index throw, which the catch turns into null.
                return ListaUnidCymemexLog[0].noUnit;
            }

            return null;
        }
        catch (Exception e)
        {
            AñadeAListaAvisosDeveloper("Build - HazGetUnidText - Excepcion - TextoUnidad:" + textoUnidad + " TextoMult:" + textoMultip + " - Expresion :" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return null;
        }
    }
    //------------------------------------------
    string HazGetUnitAcronym(string s)
    {
        // Returns the acronym of the matching unit. On failure it returns an empty string instead
        // of null.
        string textoUnidad = "";
        string textoMultip = "";
        //1. Separar parámetros
        try
        {
            s = EntreParent(s);
            //No valida si es atributo o xml

            //1
            string[] p = TextOperators.SplitCSV(s);
            textoUnidad = ObtValor(p[0].Trim(), 0, false);
            textoMultip = ObtValor(p[1].Trim(), 0, false);

            foreach (unidMinolio unidadesConocidas in ListaUnidCymemexLog)
            {
                if (unidadesConocidas.unid_ord.Equals(textoUnidad) && unidadesConocidas.multiplier.Equals(textoMultip))
                    return unidadesConocidas.acronym;
            }

            // An empty unit with no matching entry returns the first entry's noUnit value.
            if (string.IsNullOrEmpty(textoUnidad))
            {
                return ListaUnidCymemexLog[0].noUnit;
            }

            // An unmatched non-empty unit is reported to the user as unsupported by the device,
            // and the function is marked failed.
            AñadeAvisoUsuario(UITextLookupConverter.Traduccion("UnitNotSupportedInDevice") + ": " + UITextLookupConverter.Traduccion("Unit") + " " + textoUnidad + " " + UITextLookupConverter.Traduccion("Multiplier") + " " + textoMultip, "ERROR");
            UltimaOperFuncOK = false;
            return string.Empty;
        }
        catch (Exception)
        {
            AñadeAListaAvisosDeveloper("Build - HazGetUnitAcronym - Excepcion - TextoUnidad:" + textoUnidad + " TextoMult:" + textoMultip + " - Expresion :" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return string.Empty;
        }
    }
    //------------------------------------------
    string HazGetUnit10Factor(string s)
    {
        // Converts an exponent into a power of ten with three decimals.
        s = EntreParent(s);

        //1. Vemos si es válido el multiplicador
        string mult = ObtValor(s, 0, false);
        double fmult = 1.0;
        double exp = 1.0;

        try
        {
            // double.Parse uses the current culture, so "1.5" may fail where the decimal separator
            // is a comma. The catch then returns "??".
            exp = double.Parse(mult);
            // For example, "3" gives 1000 and is written "1000.000". "-2" gives "0.010", and "-4"
            // rounds to "0.000".
            fmult = System.Math.Pow(10.0, exp);

            // The 'F' format adds no group separators. Replacing ',' with '.' keeps the decimal
            // point fixed whatever the culture.
            return fmult.ToString("F3").Replace(',', '.');
        }
        catch (Exception e)
        {
            AñadeAListaAvisosDeveloper("Build - HazGetUnit10Factor - Exception : " + e.Message + "\r\n" + e.StackTrace + "\r\nCadena entrada:" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return "??";
        }
    }

    /// <summary>
    /// Arguments: unit acronym to find, variable name for the unit id, variable name for the
    /// multiplier, and a unit name used only in the warning text. It returns the matching entry's
    /// SIUnit, or null.
    /// </summary>
    string HazGetSIUnitAndMultiplFromZlogIdUnit(string s)
    {
        try
        {
            s = EntreParent(s);
            string[] p = TextOperators.SplitCSV(s);
            // These values are trimmed and used as given, without resolving them through ObtValor.
            string ZlogIdUnit = p[0].Trim();
            string OutIdUnit = p[1].Trim();
            string OutMultipl = p[2].Trim();
            string OutUnitName = p[3].Trim();

            foreach (unidMinolio unidadesConocidas in ListaUnidCymemexLog)
            {
                // The acronym is the key here, not the unit or multiplier.
                if (unidadesConocidas.acronym.Equals(ZlogIdUnit))
                {
                    // An entry with a non-zero multiplier sets no unit-id variable and shows the
                    // user a warning instead.
                    if (unidadesConocidas.multiplier != "0")
                    {
                        AñadeAvisoUsuario(UITextLookupConverter.Traduccion("Multiplier") + " " + unidadesConocidas.multiplier +
                            " " + UITextLookupConverter.Traduccion("associatedToUnit") + " " + UITextLookupConverter.Traduccion("isNoLongerValid") + ". " +
                            UITextLookupConverter.Traduccion("NullUnitAssignedTo") + ": " + OutUnitName + " ." +
                            UITextLookupConverter.Traduccion("CheckUserSettingOrAnalogueSignal"), "WARNING");
                    }
                    else
                    {
                        BuildMetaVar.Set(OutIdUnit, unidadesConocidas.unid_ord, null);
                    }

                    // The multiplier variable is set to "0" for every matched entry, whatever its
                    // stored multiplier.
                    BuildMetaVar.Set(OutMultipl, "0", null);

                    return unidadesConocidas.SIUnit;
                }
            }

            //Si no se encuentra la unidad no se lanza ningún aviso pq en los ficheros PSL se habilitan los eventos de número 
            //aunqué solo sea uno de los subsistemas que son iterables#pract@54#
            return null;
        }
        catch (Exception)
        {
            AñadeAListaAvisosDeveloper("HazGetSIUnitAndMultiplFromZlogIdUnit - Exception - Expression :" + s, ERROR, CurrentBuildElement.Linea);
            UltimaOperFuncOK = false;
            return null;
        }
    }
    //------------------------------------------
    string HazGetTranslatedText(string s)
    {
        // Resolves the argument to a value, then looks that value up as a translation key.
        s = EntreParent(s);

        return UITextLookupConverter.Traduccion(ObtValor(s, 0, false));
    }

    //***********************************************
    //*************  Definición Funciones Lectura CFG
    //***********************************************
    //------------------------------------------
    string HazReadCFGElement(string s)
    {
        // The argument is ignored. Each call consumes the next element of fileCFG, so the calling
        // order fixes which value each call receives.
        try
        {
            string cadena = fileCFG.LeeElemento();
            // Null means the element could not be read or the file is not open. The log records
            // the file name and its current line.
            if (cadena == null)
            {  //No hemos encontrado el tag que buscábamos o no se ha abierto el fichero
                UltimaOperFuncOK = false;
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElement - Fallo al leer dato en fichero. Fichero: " + fileCFG.NombreFich + " - Linea en fichero:" + fileCFG.ObtNumLinea(), ERROR, CurrentBuildElement.Linea);
                return "";

            }
            return (cadena);
        }
        catch (Exception e)
        {
            UltimaOperFuncOK = false;
            AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElement - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
            return "";
        }
    }

    //------------------------------------------
    string HazReadCFGElementAndConvertToRGB(string s)
    {
        //*** Función que realiza lectura  

        string cadena = HazReadCFGElement(s);
        // The conversion is applied even to the "" returned on a failed read.
        return DecToRGB(cadena);
        
    }

    /// <summary>
    /// Reads the next CFG element, trims it, and stores it as the value of the Attrib named by the
    /// Zpath argument. It returns the stored text, or "" on any failure.
    /// </summary>
    string HazReadCFGElementAndWriteOnZpath(string s)
    {
        try
        {
            // The element is consumed before the target is checked, so a bad Zpath still advances
            // the file.
            string cadena = HazReadCFGElement(" ");
            if (cadena.Length == 0)
                return "";

            cadena = cadena.Trim();  

            s = EntreParent(s);
            s = s.Trim();
            IICFElement el = GetIICFElementFromString(s, IED_compilandose);
            if (el == null)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndWriteOnZpath - El elemento apuntado mediante Zpath no se encuentra", ERROR, CurrentBuildElement.Linea);
                return "";
            }

            // Only an exact Attrib type is accepted, and the value is not written anywhere else.
            if (el.GetType() != typeof(Attrib))
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndWriteOnZpath - Se intenta escribir mediante Zpath en un elemento que no es Attrib", ERROR, CurrentBuildElement.Linea);
                return "";
            }

            ((Attrib)el).Value = cadena;

            return cadena;

        }
        catch (Exception e)
        {
            AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndWriteOnZpath - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
            return "";
        }
    }

    /// <summary>
    /// Builds "&lt;arguments&gt;,&lt;value&gt;" and hands it to WriteOnAttribBelongingToElement.
    /// For example, arguments "E,A" and a read of " 7 " give "E,A,7".
    /// </summary>
    string HazReadCFGElementAndWriteOnAttribBelongingToElement(string s)
    {
        try
        {
            string cadena = HazReadCFGElement(" ");

            // There is no empty check, so a failed read still passes an empty value on.
            cadena = cadena.Trim();

            s = EntreParent(s);
            s = s.Trim();

            string s2 = s + "," + cadena;

            return (WriteOnAttribBelongingToElement(s2));

        }
        catch (Exception e)
        {
            AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndWriteOnAttribBelongingToElement - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
            return "";
        }
    }

    /// <summary>
    /// Maps the next CFG element: "1" becomes "true", "0" becomes "false", and any other text gives
    /// "".
    /// </summary>
    string HazReadCFGElementAndConvertToBool(string s)
    {
        try
        {
            string cadena = HazReadCFGElement(" ");
            if (cadena.Length == 0)
                return "";

            cadena = cadena.Trim();

            string result = "";
            if (cadena.Equals("1"))
                result = "true";
            else if (cadena.Equals("0"))
                result = "false";

            return result;

        }
        catch (Exception e)
        {
            AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToBool - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
            return "";
        }
    }

    /// <summary>
    /// Converts the CFG value to "true" or "false" and writes it to the target Attrib, but returns
    /// the raw "1" or "0". Values other than 1 or 0 are written as "".
    /// </summary>
    string HazReadCFGElementAndConvertToBoolAndWriteOnZpath(string s)
    {
        try
        {
            string cadena = HazReadCFGElement(" ");
            if (cadena.Length == 0)
                return "";

            cadena = cadena.Trim(); // 1 ó 0

            s = EntreParent(s);
            s = s.Trim();
            IICFElement el = GetIICFElementFromString(s, IED_compilandose);
            if (el == null)
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToBoolAndWriteOnZpath - El elemento apuntado mediante Zpath no se encuentra", ERROR, CurrentBuildElement.Linea);
                return "";
            }

            if (el.GetType() != typeof(Attrib))
            {
                AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToBoolAndWriteOnZpath - Se intenta escribir mediante Zpath en un elemento que no es Attrib", ERROR, CurrentBuildElement.Linea);
                return "";
            }

            string result = "";
            if (cadena.Equals("1"))
                result = "true";
            else if (cadena.Equals("0"))
                result = "false";

            ((Attrib)el).Value = result;

            return cadena;

        }
        catch (Exception e)
        {
            AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToBoolAndWriteOnZpath - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
            return "";
        }
    }

    /// <summary>
    /// Like the Zpath variant, but passes the converted text as the last CSV value to
    /// WriteOnAttribBelongingToElement.
    /// </summary>
    string HazReadCFGElementAndConvertToBoolAndWriteOnAttribOfElement(string s)
    {
        try
        {
            string cadena = HazReadCFGElement(" ");

            if (cadena.Length == 0)
                return "";

            cadena = cadena.Trim();

            s = EntreParent(s);
            s = s.Trim();
            string result = "";
            if (cadena.Equals("1"))
                result = "true";
            else if (cadena.Equals("0"))
                result = "false";

            // For example, arguments "E,A" with a read of "1" produce "E,A,true".
            string s2 = s + "," + result;

            return WriteOnAttribBelongingToElement(s2);

        }
        catch (Exception e)
        {
            AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToBoolAndWriteOnAttribOfElement - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
            return "";
        }
    }

    /// <summary>
    /// The inverted mapping: "1" becomes "false", "0" becomes "true", and anything else gives "".
    /// </summary>
    string HazReadCFGElementAndConvertToBoolNeg(string s)
    {
        try
        {
            string cadena = HazReadCFGElement(" ");
            if (cadena.Length == 0)
                return "";

            cadena = cadena.Trim();

            string result = "";
            if (cadena.Equals("1"))
                result = "false";
            else if (cadena.Equals("0"))
                result = "true";

            return result;

        }
        catch (Exception e)
        {
            AñadeAListaAvisosDeveloper("ERROR - LogicBuild - HazReadCFGElementAndConvertToBool - Excepcion : " + e.Message + "\r\n" + e.StackTrace, ERROR, CurrentBuildElement.Linea);
            return "";
        }
    }
    //------------------------------------------
}
}
