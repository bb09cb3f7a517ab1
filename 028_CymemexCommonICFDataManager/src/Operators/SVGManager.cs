/*
 * Builds, edits and saves the SVG page model behind the HMI screens. It loads the symbol catalog
 * from XML and creates pages with background definitions and default content. It converts console
 * positions into SVG coordinates for lines, rectangles, ellipses, text, images, buttons and use
 * references, and later updates their colours, sizes, labels and cross-links. Text and label
 * placement depend on GetFontFamilyAndSizeForSVGPage, which caches font family, size, weight and
 * scale per page in five static dictionaries shared by every caller; ClearSVGs empties them. Many
 * methods report problems through CentralConsoleAndErrorManager and return null, "??" or nothing,
 * and view refreshes are requested by publishing events on the Prism event aggregator resolved
 * from the Unity container.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Serialization;
using System.ComponentModel;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Managers;
using static Cymemex.Common.ICFDataManager.Models.OnTrigger;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Microsoft.Practices.Prism.Events;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Operators
{
    /// <summary>
    /// Static holder of the page operations; its only state is the font cache in the dictionaries
    /// below, which lasts until ClearSVGs is called.
    /// </summary>
    public static class SVGManager
    {

        /// <summary>
        /// Five parallel caches keyed by SVG page and filled by GetFontFamilyAndSizeForSVGPage; a
        /// page counts as cached only when all five hold it. Keys use the SVG type's equality,
        /// which is reference equality unless SVG overrides it.
        /// </summary>
        static Dictionary<SVG, FontFamily> dictSVGFontFamily = new Dictionary<SVG, FontFamily>();
        static Dictionary<SVG, double> dictSVGFontSize = new Dictionary<SVG, double>();
        static Dictionary<SVG, double> dictSVGTransformX = new Dictionary<SVG, double>();
        static Dictionary<SVG, double> dictSVGTransformY = new Dictionary<SVG, double>();
        static Dictionary<SVG, FontWeight> dictSVGFontWeight = new Dictionary<SVG, FontWeight>();


        /// <summary>
        /// Deserializes the whole catalog XML into a catalog object. The file is opened read-only
        /// and released by the using block. Any failure, such as a missing file, denied access or
        /// malformed XML, is logged as critical and yields null, so callers must test for null
        /// rather than for an empty catalog.
        /// </summary>
        public static catalog LoadCatalogFromFile(string fullFileName)
        {
            catalog cat = new catalog();

            try
            {
                using (FileStream fs = new FileStream(fullFileName,FileMode.Open,FileAccess.Read))
                {
                    XmlSerializer catalogDataSerializer = new XmlSerializer(typeof(catalog));

                    //Read del xml y decodificación a clase de variables
                    cat = (catalog)catalogDataSerializer.Deserialize(fs);
                    
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                    CentralConsoleAndErrorManager.ErrorDetails.OtherDetail, "LoadCatalogFromFile failed:" + fullFileName + " " + ex.Message, null);
                return null;
            }

            return cat;
        }

        // Save new condition to data file
        public static bool SaveSVG2File(string fullFileName, svg svgData)
        {
            // FileMode.Create replaces any existing file at fullFileName. The serializer is built
            // from the runtime type of svgData, so a derived instance is written with its own
            // members; a null svgData throws inside the try and the method returns false.
            FileStream tmpFS = null;
            try
            {

                
                // Create the file in save mode
                tmpFS = new FileStream(fullFileName, FileMode.Create);
                // Create serizializer based on the svg model
                XmlSerializer svgSerializer = new XmlSerializer(svgData.GetType());
                // Serialize the data to the file
                svgSerializer.Serialize(tmpFS, svgData);
                tmpFS.Close();
            }
            catch
            {
                // The stream may still be open when serialization failed, so it is closed before
                // false is returned; false means the file content cannot be relied on.
                if (tmpFS != null) tmpFS.Close();
                return false;
            }
            return true;
        }

        public static string ToSVGFile(string value, string Dest, bool FileNameUpper)
        {
            // The shorter overloads forward with null context. Without pSVG or pHMI, only
            // catalog-origin values can resolve a definition; the HMI and page origins log an
            // error and end with "??".
            return ToSVGFile(value, Dest, FileNameUpper, null, null);
        }

        public static string ToSVGFile(string value, string Dest, bool FileNameUpper, SVG pSVG)
        {
            return ToSVGFile(value, Dest, FileNameUpper, pSVG, null);
        }

        public static string ToSVGFile(string value, string Dest, bool FileNameUpper, HMI pHMI)
        {
            return ToSVGFile(value, Dest, FileNameUpper, null, pHMI);
        }

        /// <summary>
        /// //search for :
        /// graphElem = workingSVG.GetGraphElementFromSVG(value.ToString(), ref left, ref top);
        /// if (graphElem is GraphDef) {      imageData._source.ToSVGFile(imageData.src_org, DestDir, FileNameUPPER);
        /// image._source.ToSVGFile(image.src_org, DestDir, FileNameUPPER);     
        /// when trying to convert images from witch have a 'SVG:SLDName:SVGElem' format,    null reference occurs
        /// </summary>
        /// <param name="value"></param>
        /// <param name="Dest"></param>
        /// <param name="FileNameUpper"></param>
        /// <param name="pSVG"></param>
        /// <param name="pHMI"></param>
        /// <returns></returns>
        public static string ToSVGFile(string value, string Dest, bool FileNameUpper, SVG pSVG, HMI pHMI)
        {
            // A null or empty value or Dest stops before splitting. "??" is the failure marker
            // returned by every exit of this method except a successful save, which returns the
            // file name.
            if (String.IsNullOrEmpty(value) || String.IsNullOrEmpty(Dest))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
CentralConsoleAndErrorManager.ErrorDetails.Parameter, "ToSVGFile: parameters cannot be null or empty", null);
                return "??";
            }

            // The value must have exactly three non-empty colon-separated parts: kind, origin and
            // definition id. "SVG:a:b:c" gives four parts and "SVG::X" an empty middle part, and
            // both are rejected below.
            string[] ArValue = value.ToString().Split(':');
            if (ArValue.Length != 3)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                    CentralConsoleAndErrorManager.ErrorDetails.Parameter, "ToSVGFile: parameter error <" + value.ToString() +">", null);
                return "??";
            }

            if (String.IsNullOrEmpty(ArValue[0]) ||  String.IsNullOrEmpty(ArValue[1]) ||  String.IsNullOrEmpty(ArValue[2]))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                    CentralConsoleAndErrorManager.ErrorDetails.Parameter, "ToSVGFile: parameter error <" + value.ToString() + ">", null);
                return "??";
            }

            //Caso SVG
            // <SVG:SLD02:LIN02>   el primer indice es el tipo (SVG).el segundo es el tiopo de SVG (SLD, POS ó Gráfico) y el último el elemento gráfico en concreto a grabar
            string fileName = "";
            // The kind is matched in lower case, so "SVG" and "svg" both qualify. "image" is
            // logged as unhandled, and any other kind falls through without a log to the final
            // "??".
            switch (ArValue[0].ToLower())
            {
                case "image":
                    //No se encuentra implementado
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                        CentralConsoleAndErrorManager.ErrorDetails.Parameter, "ToSVGFile: unhandled type <" + value.ToString() + ">", null);
                    return "??";
                    

                case "svg":
                    //UNICO CASO
                    fileName = ArValue[2] + ".svg";
                    if (FileNameUpper)
                    {
                        fileName = fileName.ToUpper();
                    }

                    GraphDef defElement = null;

                    //normal o grafico
                    CYMEMEX_HMI_ImgMngr.imgOrigen imgOrigin = CYMEMEX_HMI_ImgMngr.GetImgOrigen(ArValue[1]);

                    // The origin part, classified by GetImgOrigen, decides where the definition is
                    // searched: the catalog file on disk, the Accessories definitions of an HMI,
                    // or the defs of the given page.
                    switch (imgOrigin)
                    {
                        case CYMEMEX_HMI_ImgMngr.imgOrigen.imgCATALOGO:

                            //RELLENAR DESDE EL CATALOGO
                            //Cargamos catalogo del disco //

                            catalog cat = LoadCatalogFromFile(Constants.RutaCatalogo);

                            // The catalog is re-read from Constants.RutaCatalogo on each call. A
                            // load failure has already been logged, so this branch only returns
                            // the marker.
                            if (cat == null)
                            {
                                return "??";
                            }
                            else
                            {
                                //Ver si el subtype esta implementado en el catalogo

                                defElement = GetSVGDefFromCatalog(cat, null, ArValue[2]);
                            }                                                 
                            break;

                        case CYMEMEX_HMI_ImgMngr.imgOrigen.imgHMI:
                            //IED -> PANELS -> BUSQUEDA
                            Defs accessoriesPanelsImages = null;

                            // pHMI takes precedence over pSVG. With only pSVG, the HMI that owns
                            // the page is used, and if the page has none the search is skipped
                            // without a log.
                            if (pHMI != null)
                            {
                                accessoriesPanelsImages = pHMI.Accessories;
                            }
                            else if (pSVG != null)
                            {
                                if (pSVG.getHMI() != null)
                                {
                                    accessoriesPanelsImages = pSVG.getHMI().Accessories;
                                }
                            }
                            else
                            {
                                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                    CentralConsoleAndErrorManager.ErrorDetails.Parameter, "ToSVGFile: needed pointer to SVG or to HMI<" + value.ToString() + ">", null);
                            }

                            if (accessoriesPanelsImages != null)
                            {
                                // Ids are compared ignoring case and the first match ends the
                                // scan. Each entry is cast with 'as' before _Id is read, so every
                                // entry in elemComp must be a GraphDef.
                                for (int i = 0; i < accessoriesPanelsImages.elemComp.Count; i++)
                                {
                                    if (String.Compare((accessoriesPanelsImages.elemComp[i] as GraphDef)._Id, ArValue[2], true) == 0)
                                    {
                                        defElement = accessoriesPanelsImages.elemComp[i] as GraphDef;
                                        break;
                                    }
                                }
                            }
                            break;

                        case CYMEMEX_HMI_ImgMngr.imgOrigen.imgSVG:

                            // For page-level definitions the lookup is delegated to the page's
                            // GetAtDefs, which fills defElement through its ref argument.
                            if (pSVG != null)
                            {
                                if (pSVG.GetAtDefs(ArValue[2], ref defElement))
                                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                        CentralConsoleAndErrorManager.ErrorDetails.Parameter, "ToSVGFile: lost <" + ArValue[2] + "> at defs", null);
                            }
                            else
                            {
                                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                                    CentralConsoleAndErrorManager.ErrorDetails.Parameter, "ToSVGFile: needed pointer to SVG <" + value.ToString() + ">", null);
                            }
                            break;
                        default:
                            //unknown;
                            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                CentralConsoleAndErrorManager.ErrorDetails.Parameter, "ToSVGFile: unhandled type <" + value.ToString() + ">", null);
                            return "??";
                    }
                    // A found definition is wrapped in a new svg document and written to Dest +
                    // fileName. Dest is concatenated directly, so it must already end with a path
                    // separator.
                    if (defElement != null)
                    {
                        svg tempSVG = new svg(defElement);

                        SaveSVG2File(Dest + fileName, tempSVG);
                        return fileName;
                    }
                    break;
            }
            return "??";
        }

        /// <summary>
        /// Appends to arList a definition whose id and class are TagColorFondo, holding one
        /// no-stroke rectangle covering 100% width and height and filled with the converted colour.
        /// SaveBackGroundUse draws it, and SetBackGroundColorAtDef finds it by the same id to
        /// recolour it.
        /// </summary>
        public static void SaveBackGroundDef(string backgroundColor, ArrayList arList)
        {
            //Grabaremos el fondo
            //      <def ID="BackGround" DEF=''>
            //	    <rect rx="0" ry="0" width="100%" height="100%" stroke="none" STROKE-WIDTH="0" fill="color"/>
            //      </def>
            GraphDef backGround = new GraphDef();

            backGround._Visibility = Visibility.Visible.ToString();
            backGround._Opacity = "1.0";
            backGround._Id = Constants.TagColorFondo;
            backGround._Class = Constants.TagColorFondo;
            rectElement rect = new rectElement();
            rect._posX = "0";
            rect._posY = "0";
            rect._rx = "0";
            rect._ry = "0";
            rect._width = "100%";
            rect._height = "100%";
            rect._stroke = Constants.TagNoColor;
            rect._StrokeWidth = "0";
            rect._fill = CYMEMEX_HMI_Converters.StringColor2StringSVG(backgroundColor);
            backGround.defDesc.Add(rect);     //aunque sea solo un rectangulo se le llama defDesc por paralelismo con los demás elementos
            arList.Add(backGround);     //va al array en segunda posición
        }

        /// <summary>
        /// Adds a use element at 0,0 that references "#" + TagColorFondo, so the background
        /// definition is drawn as a page element. onPos and onSLD are left null.
        /// </summary>
        public static void SaveBackGroundUse(ArrayList arList)
        {
            //Grabaremos el fondo
            //      <Use x="0" y="0" href="#BackGround"/>

            useElement useElem = new useElement();
            useElem.onPos = null;
            useElem.onSLD = null;
            useElem._x = "0";
            useElem._y = "0";
            useElem.href = "#" + Constants.TagColorFondo;
            arList.Add(useElem);
        }



        #region selecting methods
        /// <summary>
        /// returns a reference to the first SVG found in HMI
        /// </summary>
        /// <param name="refHMI"></param>   
        public static SVG GetFirstSVGFromHMI(HMI refHMI)
        {
            // Searches the HMI's own SVG list first, then each SLD's list in order, and returns
            // the first element of the first non-empty list. SLDList is dereferenced without a
            // check, so refHMI.SLDList must be non-null.
            SVG retVal = null;
            if (refHMI != null)
            {
                retVal = GetFirstSVGFromList(refHMI.SVGs);
                if (retVal != null) return retVal;

                if (refHMI.SLDList.SLDs != null )
                {
                    for (int i = 0; i < refHMI.SLDList.SLDs.Count; i++)
                    {
                        retVal = GetFirstSVGFromList(refHMI.SLDList.SLDs[i].SVGs);
                        if (retVal != null) return retVal;
                    }
                }
            }

            return null;
        }

        public static SVG GetFirstSVGFromList(System.Collections.ObjectModel.ObservableCollection <SVG> lisgSVGs)
        {

            // Returns index 0, or null for a null or empty collection.
            if (lisgSVGs != null && lisgSVGs.Count > 0)
            {
                return lisgSVGs[0];
            }
            return null;
        }


        #endregion selecting methods


        #region graphical element management
        #region getters and setters for elements

        #endregion getters and setters


        /// <summary>
        /// Linear scan of cat.svgDefs that returns the first definition whose _Id matches srchID
        /// ignoring case. A null or empty srchClass disables the class filter; otherwise _Class
        /// must also match ignoring case. Bad parameters and any exception during the scan, such as
        /// a null svgDefs list, are logged and give null.
        /// </summary>
        public static GraphDef GetSVGDefFromCatalog(catalog cat, string srchClass, string srchID)
        {
            if (String.IsNullOrEmpty(srchID) || cat == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                      CentralConsoleAndErrorManager.ErrorDetails.SearchError, "GetSVGDefFromCatalog: parameters error", null);
                return null;
            }

            try
            {

                for (int i = 0; i < cat.svgDefs.Count; i++)
                {
                    if (String.IsNullOrEmpty(srchClass) || String.Compare(cat.svgDefs[i]._Class, srchClass, true) == 0)
                    {
                        if (String.Compare(cat.svgDefs[i]._Id, srchID, true) == 0)
                        {
                            return cat.svgDefs[i];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                      CentralConsoleAndErrorManager.ErrorDetails.SearchError, "GetSVGDefFromCatalog: " + ex.Message, null);
                return null;
            }
            return null;
        }

        /// <summary>
        /// Collects drawing elements whose objId starts with idPos. IndexOf(...) == 0 is a prefix
        /// test, so "P1" matches "P1", "P1.LIN" and also "P10". An empty idPos matches every
        /// element with a non-null objId. The culture-aware IndexOf overload is used.
        /// </summary>
        public static List<ElementoBaseDibujo> GetListOfObjectsLinked2Position(SVG svgPage, string idPos)
        {
            List<ElementoBaseDibujo> retList = new List<ElementoBaseDibujo>();

            if (svgPage != null && svgPage.svgListElements != null)
            {
                for (int i = 0; i < svgPage.svgListElements.Count; i++)
                {
                    if (svgPage.svgListElements[i] is ElementoBaseDibujo)
                    {
                        ElementoBaseDibujo elemDib = svgPage.svgListElements[i] as ElementoBaseDibujo;
                        if (elemDib.objId != null && elemDib.objId.IndexOf(idPos) == 0)
                        {
                            retList.Add(elemDib);
                        }
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// Returns the first drawing element with this objId. String.Compare without options is
        /// case-sensitive and culture-aware, unlike the case-insensitive lookups elsewhere here.
        /// workingSVG must not be null.
        /// </summary>
        public static ElementoBaseDibujo GetElementoBaseDibujoFromSVGByRef(SVG workingSVG, string id)
        {
            //busqueda one by one del id 
            for (int i = 0; i < workingSVG.svgListElements.Count; i++)
            {
                if (workingSVG.svgListElements[i] is ElementoBaseDibujo && String.Compare((workingSVG.svgListElements[i] as ElementoBaseDibujo).objId, id) == 0)
                {
                    return workingSVG.svgListElements[i] as ElementoBaseDibujo;
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as GetElementoBaseDibujoFromSVGByRef, but the hit is returned as the raw
        /// list entry typed object.
        /// </summary>
        public static Object GetGraphElementFromSVGByRef(SVG workingSVG, string id)
        {
            //busqueda one by one del id 
            for (int i = 0; i < workingSVG.svgListElements.Count; i++)
            {
                if (workingSVG.svgListElements[i] is ElementoBaseDibujo && String.Compare((workingSVG.svgListElements[i] as ElementoBaseDibujo).objId, id) == 0)
                {
                    return workingSVG.svgListElements[i];
                }
            }
            return null;
        }

        #endregion graphical element management

        #region Fonts

        /// <summary>
        /// Convenience form that discards the weight; it passes a local set to FontWeights.Normal,
        /// which the full overload may overwrite.
        /// </summary>
        public static void GetFontFamilyAndSizeForSVGPage(SVG svgPage, ref FontFamily FontFam, ref double FontSize, ref double transformX, ref double transformY)
        {
            FontWeight fontWeight = FontWeights.Normal;
            GetFontFamilyAndSizeForSVGPage(svgPage, ref FontFam, ref FontSize, ref transformX, ref transformY, ref fontWeight);
        }

        public static void GetFontFamilyAndSizeForSVGPage(SVG svgPage, ref FontFamily FontFam, ref double FontSize, ref double transformX, ref double transformY, ref FontWeight fontWeight)
        {
            // A null page, or a page without an HMI, gets fixed values: size 15, the default
            // family, no scaling and normal weight. Nothing is cached for it.
            if (svgPage == null || svgPage.getHMI() == null)
            {
                FontSize = 15;
                FontFam = new FontFamily(Constants.DefPageFontFamily);
                transformX = transformY = 1;
                fontWeight = FontWeights.Normal;
                return;
            }

            // A cache hit needs all five dictionaries to hold the page. The && chain
            // short-circuits, and TryGetValue writes a default into its out argument on a miss. On
            // a first call, therefore, only FontFam is reset to null before the branches below
            // reassign it, while FontSize, the transforms and fontWeight keep the caller's values.
            if (dictSVGFontFamily.TryGetValue(svgPage, out FontFam) &&
                dictSVGFontSize.TryGetValue(svgPage, out FontSize) &&
                dictSVGTransformX.TryGetValue(svgPage, out transformX) &&
                dictSVGTransformY.TryGetValue(svgPage, out transformY) &&
                dictSVGFontWeight.TryGetValue(svgPage, out fontWeight))
            {
                return;
            }

            // Position pages use size 17 and SLD pages size 11, both with the default family and a
            // cached scale of 1; the weight is cached as the caller passed it. Dictionary.Add
            // throws when the key exists, so these branches need none of the dictionaries to hold
            // the page yet.
            if (svgPage.IsPosition)
            {
                FontSize = 17;
                FontFam = new FontFamily(Constants.DefPageFontFamily);
                dictSVGFontFamily.Add(svgPage, FontFam);
                dictSVGFontSize.Add(svgPage, FontSize);
                dictSVGTransformX.Add(svgPage, 1);
                dictSVGTransformY.Add(svgPage, 1);
                dictSVGFontWeight.Add(svgPage, fontWeight);
                return;
            }

            if (svgPage.IsSLD)
            {
                FontSize = 11;
                FontFam = new FontFamily(Constants.DefPageFontFamily);
                dictSVGFontFamily.Add(svgPage, FontFam);
                dictSVGFontSize.Add(svgPage, FontSize);
                dictSVGTransformX.Add(svgPage, 1);
                dictSVGTransformY.Add(svgPage, 1);
                dictSVGFontWeight.Add(svgPage, fontWeight);
                return;
            }

            // Other page types start from the default family and switch to the first font
            // definition of the HMI's screen properties when one exists. Only index 0 of
            // _FontDefList and of its _FontSizeList is ever read.
            FontFam = new FontFamily(Constants.DefPageFontFamily);

            if (svgPage.getHMI().screenProp != null && 
                svgPage.getHMI().screenProp.Fonts != null && 
                svgPage.getHMI().screenProp.Fonts._FontDefList != null &&
                svgPage.getHMI().screenProp.Fonts._FontDefList.Count() > 0)
            {
                if (svgPage.getHMI().screenProp.Fonts._FontDefList.Count() > 0)
                {
                    FontFam = new FontFamily(svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontFamily);
                    // The family is cached only when it is absent. The size and scale use Add and
                    // the weight uses the indexer, which overwrites.
                    if (!(dictSVGFontFamily.TryGetValue(svgPage, out FontFamily fontFamilyTemp)))
                    {
                        dictSVGFontFamily.Add(svgPage, FontFam);
                    }
                }

                // Size and both scales are read and cached only when the first definition has at
                // least one size. Without sizes, the page caches a family and weight but no size,
                // so later calls miss the cache and run this path again, where the family check
                // and the weight indexer avoid duplicate-key errors.
                if (svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontSizeList != null &&
                    svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontSizeList.Count() > 0)
                {
                    FontSize = svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontSizeList[0];
                    dictSVGFontSize.Add(svgPage, FontSize);
                }
                if(svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontWeight != null)
                {
                    // FontWeightConverter accepts names such as "Bold" or "Normal". An
                    // unrecognized name makes ConvertFromString throw, and this method has no
                    // handler for it.
                    fontWeight = (FontWeight)new FontWeightConverter().ConvertFromString(svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontWeight);
                }

                dictSVGFontWeight[svgPage] = fontWeight;

                if (svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontSizeList != null &&
                   svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontSizeList.Count() > 0)
                {
                    // An empty scale string means no scaling (1); otherwise ParseaNumero converts
                    // it. AddText2SVG later divides coordinates by a value such as 0.8 and writes
                    // the same scale into the element transform.
                    if (string.IsNullOrEmpty(svgPage.getHMI().screenProp.Fonts._FontDefList[0]._scaleX))
                    {
                        transformX = 1;
                    }
                    else
                    {
                        transformX = TextOperators.ParseaNumero(svgPage.getHMI().screenProp.Fonts._FontDefList[0]._scaleX);
                    }
                    dictSVGTransformX.Add(svgPage, transformX);

                    if (string.IsNullOrEmpty(svgPage.getHMI().screenProp.Fonts._FontDefList[0]._scaleY))
                    {
                        transformY = 1;
                    }
                    else
                    {
                        transformY = TextOperators.ParseaNumero(svgPage.getHMI().screenProp.Fonts._FontDefList[0]._scaleY);
                    }
                    dictSVGTransformY.Add(svgPage, transformY);
                }
            }
        }
        #endregion Fonts



        #region Scale

        /// <summary>
        /// Reads the factor from the element's transform text: "translate(10,20) scale(1.5)" gives
        /// the text after "scale(" up to the first ')', i.e. "1.5", parsed with
        /// Constants.cultureNeutral to 1.5. A transform that is missing or has no scale gives 1.
        /// </summary>
        public static double GetScaleFromGraphElement(ElementoBaseDibujo graphElem)
        {
            double retScale = 1;

            string scale = graphElem._transform;

            if (String.IsNullOrEmpty(scale))
            {
                return retScale;
            }

            if (scale.Contains("scale("))
            {
                retScale = System.Convert.ToDouble(scale.Substring(scale.IndexOf("scale(") + "scale(".Length).Split(')')[0], Constants.cultureNeutral);
            }

            return retScale;
        }

        #endregion Scale


        #region POSITION INFORMATION

        /// <summary>
        /// The incoming values are ignored. Both colours are overwritten from the element's label
        /// colours and then passed through GetColorStringFromString with its flag false.
        /// </summary>
        public static void GetLabelColorsInElement(ElementoBaseDibujo graphElem, ref string fgColor , ref string bgColor)
        {
            fgColor = graphElem.label_fgcolor ;

            bgColor = graphElem.label_bgcolor ;

            //si el color es NONE o none localmente correjimos
            fgColor = CYMEMEX_HMI_Converters.GetColorStringFromString(fgColor, false);
            bgColor = CYMEMEX_HMI_Converters.GetColorStringFromString(bgColor, false);
        }

        #endregion

        #region cross-references
        /// <summary>
        /// set up a cross reference for posiotions at graphical pageds
        /// </summary>
        /// <param name="SLDSVGpage"></param>
        /// <param name="PositionSVGpage"></param>
        public static void SetCrossLinkAtSVGs(SVG SLDSVGpage, SVG PositionSVGpage)
        {
            // Records the link in both directions by page Id: the SLD page lists the position page
            // in linkedPosList, and the position page lists the SLD page in linkingPagesList.
            // Lists are created on first use, Contains keeps repeated calls from adding
            // duplicates, and a null page on either side does nothing.
            if (SLDSVGpage == null || PositionSVGpage == null)
            {
                return;
            }

            if (SLDSVGpage.linkedPosList == null)
            {
                SLDSVGpage.linkedPosList = new List<String>();
            }
            if (!SLDSVGpage.linkedPosList.Contains(PositionSVGpage.Id))
            {
                SLDSVGpage.linkedPosList.Add(PositionSVGpage.Id);
            }

            if (PositionSVGpage.linkingPagesList == null)
            {
                PositionSVGpage.linkingPagesList = new List<String>();
            }
            if (!PositionSVGpage.linkingPagesList.Contains(SLDSVGpage.Id))
            {
                PositionSVGpage.linkingPagesList.Add(SLDSVGpage.Id);
            }
        }
        #endregion cross-references

        #region attributes updating

        public static void SetBackGroundColorAtDef(ArrayList arList, string backgroundColor)
        {
            if (arList == null || string.IsNullOrEmpty(backgroundColor))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                    CentralConsoleAndErrorManager.ErrorDetails.Parameter, "ChangeBackGroundColorAtDef: parameters cannot be empty or null", null);
                return;
            }

            // Looks inside Defs entries for the definition whose _Id equals TagColorFondo ignoring
            // case, the one SaveBackGroundDef builds. It recolours that definition's first
            // rectangle and returns. Entries are cast to GraphDef, so each must be one. If no such
            // rectangle exists, nothing changes and nothing is logged.
            for (int i = 0; i < arList.Count; i++)
            {
                if (arList[i] is Defs)
                {
                    Defs dfs = arList[i] as Defs;
                    for (int j = 0; j < dfs.elemComp.Count; j++)
                    {
                        GraphDef gfx = dfs.elemComp[j] as GraphDef;
                        if (String.Compare(gfx._Id, Constants.TagColorFondo, true) == 0)
                        {
                            for (int k = 0; k < gfx.defDesc.Count; k++)
                            {
                                if (gfx.defDesc[k] is rectElement)
                                {
                                    (gfx.defDesc[k] as rectElement)._fill = CYMEMEX_HMI_Converters.StringColor2StringSVG(backgroundColor);//Convertimos el color
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }


        public static void SetElementSizeAtSVG(SVG pageSVG, string elementId, Size elementSize)
        {
            if (pageSVG == null || string.IsNullOrEmpty(elementId))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                    CentralConsoleAndErrorManager.ErrorDetails.Parameter, "SetElementSizeAtSVG: parameters cannot be null", null);
                return;
            }

            // The id match ignores case. A matching element that is neither a rectangle nor an
            // ellipse does not end the search: later elements are still tried, and if none fits,
            // the "not found" error is logged.
            for (int i = 0; i < pageSVG.svgListElements.Count; i++)
            {
                if (pageSVG.svgListElements[i] is ElementoBaseDibujo &&
                    String.Compare((pageSVG.svgListElements[i] as ElementoBaseDibujo).objId, elementId, true) == 0)
                {
                    if (pageSVG.svgListElements[i] is rectElement)
                    {
                        // The stroke width starts at 1 and is parsed from the rectangle only when
                        // present. The converter rewrites only _width and _height from the new
                        // console size, so the rectangle keeps its position.
                        double uStroke = 1;
                        rectElement rect = (pageSVG.svgListElements[i] as rectElement);
                        if (rect._StrokeWidth != null)
                        {
                            CYMEMEX_HMI_Parse.GetDouble(rect._StrokeWidth, ref uStroke);
                        }
                        CYMEMEX_HMI_Converters.ConvertRectangleSizeFromConsole2SVG(elementSize.Width, elementSize.Height, uStroke, ref rect._width, ref rect._height);
                        return;

                    }
                    else
                    {
                        if (pageSVG.svgListElements[i] is eliElement)
                        {
                            eliElement eli = (pageSVG.svgListElements[i] as eliElement);
                            // The console position is recovered from cx, cy, rx and ry first, so
                            // the rebuilt ellipse keeps its place while taking the new size. The
                            // converter also rewrites _StrokeWidth from the argument 1.
                            double uCurrentX = 1;
                            double uCurrentY = 1;
                            CYMEMEX_HMI_Converters.GetEllipsePositionFromSVG(eli._cx, eli._cy, eli._rx, eli._ry, ref uCurrentX, ref uCurrentY);
                            CYMEMEX_HMI_Converters.ConvertEllipseFromConsole2SVG(uCurrentX, uCurrentY, elementSize.Width, elementSize.Height, 1, ref eli._cx, ref eli._cy, ref eli._rx, ref eli._ry, ref eli._StrokeWidth);
                            return;

                        }
                    }
                }
            }

            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                CentralConsoleAndErrorManager.ErrorDetails.Parameter, "SetElementSizeAtSVG: element id <" + elementId + " not found", null);
        }

        public static void SetColorInLabelSVG(ElementoBaseDibujo miElemDib, String color, String info)
        {
            if (miElemDib != null)
            {
                // colLineSelection sets only the label foreground, colFillSelectionBack only the
                // background, and colFillSelection sets both. Any other info value leaves the
                // label unchanged, as does a null element.
                if (String.Compare(info, Constants.ColorOpts.colLineSelection.ToString()) == 0 ||
                    String.Compare(info, Constants.ColorOpts.colFillSelection.ToString()) == 0)  //Caso Linea
                {
                    miElemDib.label_fgcolor = CYMEMEX_HMI_Converters.StringColor2StringSVG(color);
                }

                if (String.Compare(info, Constants.ColorOpts.colFillSelection.ToString()) == 0 ||
                    String.Compare(info, Constants.ColorOpts.colFillSelectionBack.ToString()) == 0)  //caso fondo de color
                {
                    miElemDib.label_bgcolor = CYMEMEX_HMI_Converters.StringColor2StringSVG(color);//Convertimos el color
                }
            }
        }

        public static void SetColorInSVG(object miObjElemBaseDib, object objValue, String info)
        {
            // Acts only on a drawing element with a string value. Lines take the colour as stroke
            // whatever info says. Rectangles and ellipses map colLineSelection to stroke,
            // colFillSelectionBack to fill, and colFillSelection to both. Text maps the line
            // option to _Fill and the back option to _Background, with colFillSelection setting
            // both. Other element types and unknown info values change nothing.
            if (miObjElemBaseDib is ElementoBaseDibujo && objValue is String)
            {
                ElementoBaseDibujo miElemDib = miObjElemBaseDib as ElementoBaseDibujo;
                String color = objValue as String;
                //guardo el Id en cola de formulario.
                if (miElemDib is lineElement)
                {
                    (miElemDib as lineElement)._stroke = CYMEMEX_HMI_Converters.GetColorStringFromString(color, true);//Convertimos el color
                    return;
                }

                if (miElemDib is rectElement)
                {
                    if (String.Compare(info, Constants.ColorOpts.colLineSelection.ToString()) == 0 ||
                        String.Compare(info, Constants.ColorOpts.colFillSelection.ToString()) == 0)  //Selecciona el color de la linea
                    {
                        (miElemDib as rectElement)._stroke = CYMEMEX_HMI_Converters.GetColorStringFromString(color, true);//Convertimos el color
                    }

                    if (String.Compare(info, Constants.ColorOpts.colFillSelectionBack.ToString()) == 0 ||
                        String.Compare(info, Constants.ColorOpts.colFillSelection.ToString()) == 0)  //Selecciona el color de relleno
                    {
                        (miElemDib as rectElement)._fill = CYMEMEX_HMI_Converters.GetColorStringFromString(color, true);//Convertimos el color
                    }
                    return;
                }

                if (miElemDib is eliElement )
                {
                    if (String.Compare(info, Constants.ColorOpts.colLineSelection.ToString()) == 0 ||
                        String.Compare(info, Constants.ColorOpts.colFillSelection.ToString()) == 0)  //Selecciona el color de la linea
                    {
                        (miElemDib as eliElement)._stroke = CYMEMEX_HMI_Converters.GetColorStringFromString(color, true);//Convertimos el color
                    }

                    if (String.Compare(info, Constants.ColorOpts.colFillSelectionBack.ToString()) == 0 ||
                        String.Compare(info, Constants.ColorOpts.colFillSelection.ToString()) == 0)  //Selecciona el color de relleno
                    {
                        (miElemDib as eliElement)._fill = CYMEMEX_HMI_Converters.GetColorStringFromString(color, true);//Convertimos el color
                    }
                    return;
                }

                if (miElemDib is textElement)
                {
                    if (String.Compare(info, Constants.ColorOpts.colLineSelection.ToString()) == 0 ||
                        String.Compare(info, Constants.ColorOpts.colFillSelection.ToString()) == 0)  //Selecciona el color de la linea
                    {
                        (miElemDib as textElement)._Fill = CYMEMEX_HMI_Converters.GetColorStringFromString(color, true);//Convertimos el color
                    }

                    if (String.Compare(info, Constants.ColorOpts.colFillSelectionBack.ToString()) == 0 ||
                        String.Compare(info, Constants.ColorOpts.colFillSelection.ToString()) == 0)  //Selecciona el color de relleno
                    {
                        (miElemDib as textElement)._Background = CYMEMEX_HMI_Converters.GetColorStringFromString(color, true);//Convertimos el color
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// El texto estatico en el SVG esta dentro de la etiqueta, no como atributo del objeto,
        ///  por lo que este metodo es especifico para textElement
        /// </summary>
        /// <param name="miObjElemBaseDib"></param>
        /// <param name="objValue"></param>
        public static void SetTextValueInSVG(ElementoBaseDibujo miObjElemBaseDib, object objValue)
        {
            // Non-text elements and non-string values are ignored without a log.
            if (miObjElemBaseDib is textElement && objValue is String)
            {
                (miObjElemBaseDib as textElement).TextData = objValue as String;
            }
        }

        public static void SetTextValueAndLabelXInSVG(ElementoBaseDibujo miObjElemBaseDib, string objValue, double labelPosX)
        {
            SetTextValueInSVG(miObjElemBaseDib, objValue);
            // The text is set only for text elements, but label_x is written for any element and
            // formatted by GetDoubleAsString with two decimals; the element must not be null.
            miObjElemBaseDib.label_x = CYMEMEX_HMI_Parse.GetDoubleAsString(labelPosX, 2);
        }

        #endregion attributes updating

        #region adding SVG
        public static SVG AddSVG(DataUnit parent, string name, string desc, string subtype, int w, int h, string bkColor)
        {
            // Passes an empty id, so _id is left as the constructor set it.
            return AddSVG(parent, name, desc, subtype, w, h, bkColor, "");
        }
        public static SVG AddSVG(DataUnit parent, string name, string desc, string subtype, int w, int h, string bkColor, string id)
        {
            // Errors are raised through ThrowErrorDeveloper; the null returns take effect only if
            // that call returns.
            if (parent == null)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("\r\nDataOperators - AddSVG - empty parent not allowed.");
                return null;
            }

            //get the HMI CONT.

            HMI theHmi = (HMI)ZpathOperators.ZPathEvaluateGetFirst("#./ancestor::HMI#", parent);
            // The owning HMI is found by evaluating an ancestor ZPath from parent. It supplies the
            // unique id and the next page order.
            if (theHmi == null)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("\r\nDataOperators - AddSVG - hmi not found.");
                return null;
            }

            SVG newSVG = new SVG();

            //Primero el padre
            newSVG.Parent = parent;
            // PageId and Id share one generated id. Order is one past the HMI's current maximum,
            // so with pages ordered 1 to 4 the new page gets 5.
            newSVG.PageId = newSVG.Id = theHmi.GetUniqueID("SVG");    //Luego el HMI
            newSVG.Order = theHmi.GetMaxSVGOrder() + 1;
            // Name and description stand in for each other: an empty name with desc "Main" gives
            // both "Main", and if both are empty both stay empty.
            if (String.IsNullOrEmpty(name)) name = desc;
            if (String.IsNullOrEmpty(desc) ) desc = name;

            newSVG.PageName = name ;
            newSVG.PageDesc = desc ;
            Thickness borderPage;

            // Borders apply only when subtype is SLD or Position, ignoring case. With
            // AllowBordersOnPage the thickness is kept as the _border string and the size is
            // untouched. Otherwise the borders are subtracted: w = 800 with left and right borders
            // of 20 leaves 760, and the int cast drops any fraction.
            if (String.Compare(subtype, "SLD", true) == 0 || String.Compare(subtype, "Position", true) == 0)      //Solo en paginas de SLD o Posiciones aplicamos los 20 pixels
            {
                borderPage = new Thickness();
                CYMEMEX_HMI_Converters.CalcBordersForLegacyConsole(w, h, ref borderPage);
                if(Constants.AllowBordersOnPage)
                {
                    CYMEMEX_HMI_Converters.Border2String(borderPage, ref newSVG._border);
                }else
                {
                    w -= (int)(borderPage.Left + borderPage.Right);
                    h -= (int)(borderPage.Top + borderPage.Bottom);
                }

                // Only SLD pages get ShowEdit "false"; Position pages keep their default.
                if (String.Compare(subtype, "sld", true) == 0)
                {
                    newSVG.ShowEdit = "false";
                }

                
            }
            newSVG._Width = w.ToString();
            newSVG._Height= h.ToString();
            // _Version stores the current local time in the current culture's default format.
            newSVG._Version= DateTime.Now.ToString();
            newSVG._screenType = subtype;         //Inicialización del tipo de pantalla

            // An explicit id goes to _id, separately from the generated Id; an empty id leaves _id
            // untouched.
            if (!String.IsNullOrEmpty(id))
            {
                newSVG._id = id;  //inicialización del id.
            }

            //Añadimos la definición para el color de fondo , SLD->PositionDef->AccessoriesDef->DrawingDef
            Defs svgDef;
            svgDef = new Defs();

            // GetPageSubtype maps the subtype text to a page kind that decides the initial
            // content. Only Frontpanel, Overview, PosGraph and SLD pages get the Defs container
            // with its background definition, followed by the use element that draws it, so Defs
            // precedes it in svgListElements. DrawingDiagram, Accessories and StandAlone pages
            // start empty.
            switch (CYMEMEX_HMI.GetPageSubtype(subtype))
            {
                case Constants.PageSubType.CYMEMEX_HMI_Frontpanel:
                    SaveBackGroundDef(Constants.DefBackground, svgDef.elemComp);
                    newSVG.svgListElements.Add(svgDef);
                    SaveBackGroundUse(newSVG.svgListElements);
                    // Front panels ignore w, h and any border adjustment and take the default page
                    // size. One panel-button data unit is added for each button the HMI reports.
                    newSVG._Width = Constants.DefPageWidth.ToString();
                    newSVG._Height = Constants.DefPageHeight.ToString();
                    newSVG._screenType = subtype;
                    int nButPanel = theHmi.GetNumberOfPanelButtons();
                    for (int nCD = 0; nCD < nButPanel; nCD++)
                    {
                        DataOperators.AddDataUnit(newSVG, Cymemex.Common.ResourceLibrary.Constants.LedPanelButtonStereotype, null, null);
                    }
                    break;
                case Constants.PageSubType.CYMEMEX_HMI_Overview:

                    SaveBackGroundDef(Constants.DefBackground, svgDef.elemComp);
                    newSVG.svgListElements.Add(svgDef);
                    SaveBackGroundUse(newSVG.svgListElements);
                    newSVG._Width = Constants.DefPageWidth.ToString();
                    newSVG._Height = Constants.DefPageHeight.ToString();
                    // Overview pages get three LED blocks with the fixed IDs STLED, PTLED and
                    // ALLED, translated labels, border 3, the default background and their own
                    // foreground colours. The casts require AddDataUnit to return an HMIDataObject
                    // for the LED block stereotype.
                    HMIDataObject ledStatus = (HMIDataObject)DataOperators.AddDataUnit(newSVG, Cymemex.Common.ResourceLibrary.Constants.LedBlockStereotype, null, null);
                    HMIDataObjMngr.SetAttribValueByName(ledStatus, "ID", "STLED");
                    HMIDataObjMngr.SetAttribValueByName(ledStatus, "Label", UITextLookupConverter.Traduccion("STATUS"));
                    HMIDataObjMngr.SetAttribValueByName(ledStatus, "Border", "3");
                    HMIDataObjMngr.SetAttribValueByName(ledStatus, "Background", Constants.DefBackground);
                    HMIDataObjMngr.SetAttribValueByName(ledStatus, "Foreground", "#FF90EE90");

                    HMIDataObject ledProtect = (HMIDataObject)DataOperators.AddDataUnit(newSVG, Cymemex.Common.ResourceLibrary.Constants.LedBlockStereotype, null, null);
                    HMIDataObjMngr.SetAttribValueByName(ledProtect, "ID", "PTLED");
                    HMIDataObjMngr.SetAttribValueByName(ledProtect, "Label", UITextLookupConverter.Traduccion("PROTECTIONS"));
                    HMIDataObjMngr.SetAttribValueByName(ledProtect, "Border", "3");
                    HMIDataObjMngr.SetAttribValueByName(ledProtect, "Background", Constants.DefBackground);
                    HMIDataObjMngr.SetAttribValueByName(ledProtect, "Foreground", "#FF0000FF");

                    HMIDataObject ledAlarm = (HMIDataObject)DataOperators.AddDataUnit(newSVG, Cymemex.Common.ResourceLibrary.Constants.LedBlockStereotype, null, null);
                    HMIDataObjMngr.SetAttribValueByName(ledAlarm, "ID", "ALLED");
                    HMIDataObjMngr.SetAttribValueByName(ledAlarm, "Label", UITextLookupConverter.Traduccion("ALARMS"));
                    HMIDataObjMngr.SetAttribValueByName(ledAlarm, "Border", "3");
                    HMIDataObjMngr.SetAttribValueByName(ledAlarm, "Background", Constants.DefBackground);
                    HMIDataObjMngr.SetAttribValueByName(ledAlarm, "Foreground", "#FFFF0000");
                    break;
                case Constants.PageSubType.CYMEMEX_HMI_PosGraph:
                case Constants.PageSubType.CYMEMEX_HMI_SLD:
                    //AND SAVE  Añadimos la definición para el color de fondo- inicialmente se hace para los frontpanel en un principio 
                    if (String.IsNullOrEmpty(bkColor))  //hay que asegurar que ponemos algo de fondo
                    {
                        // PosGraph and SLD pages fall back to the default background when bkColor
                        // is empty, so each of them gets a filled background definition.
                        bkColor = Constants.DefBackground;
                    }
                    
                    SaveBackGroundDef(bkColor, svgDef.elemComp);
                    newSVG.svgListElements.Add(svgDef);
                    SaveBackGroundUse(newSVG.svgListElements);
                    break;
                case Constants.PageSubType.CYMEMEX_HMI_DrawingDiagram:
                    break;
                case Constants.PageSubType.CYMEMEX_HMI_Accessories:
                    break;
                case Constants.PageSubType.CYMEMEX_HMI_StandAlone:
                    break;
                default:
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("\r\nDataOperators - AddSVG - unkown pagetype: <" + subtype + ">");
                    break;
            }

            //We MUST set de relations
            if (parent is HMI)
            {
                // The page is added to the parent's SVGs and getAllChildren under a lock on the
                // parent, so other code locking the same object is serialized with this. Only HMI
                // and SVGGroup parents register the page here.
                lock (parent as HMI)
                {
                    (parent as HMI).SVGs.Add(newSVG);
                    (parent as HMI).getAllChildren.Add(newSVG);
                }
            }
            else
            {
                if (parent is SVGGroup)
                {
                    lock (parent as SVGGroup)
                    {
                        (parent as SVGGroup).SVGs.Add(newSVG);
                        (parent as SVGGroup).getAllChildren.Add(newSVG);
                    }
                }
                else
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("\r\nDataOperators - AddSVG - unhandled parent: <" + parent.GetType() + ">");
                }
            }

            return newSVG;
        }
        #endregion

        public static SLDiagram AddSLDDiagram(DataUnit parent, string name, string desc)
        {
            if (parent == null)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("\r\nDataOperators - AddSVGGroup - empty parent not allowed.");
                return null;
            }

            HMI theHmi = (HMI)ZpathOperators.ZPathEvaluateGetFirst("#./ancestor::HMI#", parent);
            if (theHmi == null)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("\r\nDataOperators - AddSVGGroup - hmi not found.");
                return null;
            }

            SLDiagram newSLD = new SLDiagram(theHmi);

            // The diagram is created against the owning HMI and handed to addSLDiagram through the
            // application dispatcher by InvokeInBackgroundIfRequired. GrpName and GrpDesc are set
            // afterwards on the same instance, which is also the one returned.
            DispatcherExtensions.InvokeInBackgroundIfRequired(GlobalVariables.GetAppDispatcher(), new Action(() =>
            {
                theHmi.addSLDiagram(newSLD);
            }));

            newSLD.GrpName = name;
            newSLD.GrpDesc = desc;

            return newSLD;
        }


        public static HMIDataObject AddHMIDataObject(DataUnit parent, string Stereo, IList<AttribInfo> attribInfoList, IList<AttribInfo> attribNameOrZPathInfoList)
        {
            HMIDataObject newHMIDataObj = null;

            if (String.IsNullOrEmpty(Stereo))
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                    CentralConsoleAndErrorManager.ErrorDetails.SearchError, "Data object cannot be created: stereotype empty or null !! ", null);
                return null;
            }

            if (parent == null)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                    CentralConsoleAndErrorManager.ErrorDetails.SearchError, "Data object cannot be created: parent cannot be null !! ", null);
                return null;
            }

            // The stereotype must be a key of parent.ICF.Stereotypes.StereotypesDictionary. Only
            // then is the data unit created with both attribute lists, and its _stereotype is set
            // to the requested name.
            if (parent.ICF.Stereotypes.StereotypesDictionary.ContainsKey(Stereo))
            {
                newHMIDataObj = (HMIDataObject)DataOperators.AddDataUnit(parent, Stereo, attribInfoList, attribNameOrZPathInfoList);
                newHMIDataObj._stereotype = Stereo;
            }
            else
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                    CentralConsoleAndErrorManager.ErrorDetails.SearchError, "Data object cannot be created: stereotype= <" + Stereo + "> not found !! ", null);
                return null;
            }

            // On an SVG page a clashing ID is replaced through UpdateID, and Order is one past the
            // page's current maximum: 7 when the highest is 6.
            if (parent is SVG)
            {

                if ((parent as SVG).IsIDInUse(newHMIDataObj))
                {
                    newHMIDataObj.UpdateID();
                }

                //añadido el último o cambiará el resultado
                //existirá repeticiones del ORDEN, inicialmente ha sido disenyado así, el ordenamiento es global y no en cada tipo

                newHMIDataObj.Order = (parent as SVG).GetMaxHMIDataObjectOrder() + 1;
                return newHMIDataObj;
            }
            else
            {
                // Under an SVGGroup the object is added to getAllChildren under a lock on the
                // group and always receives a fresh ID. Any other parent gets the object back as
                // AddDataUnit created it.
                if (parent is SVGGroup)
                {
                    lock (parent as SVGGroup)
                    {
                        (parent as SVGGroup).getAllChildren.Add(newHMIDataObj);
                    }
                    newHMIDataObj.UpdateID();
                    return newHMIDataObj;
                }
            }

            return newHMIDataObj;
        }

        public static HMIDataObject AddHMIDataObject(DataUnit parent, string Stereo)
        {
            return AddHMIDataObject(parent, Stereo, null, null);
        }


        ///  CONVERSIONES ENTRE SRC   X1,X2,Y1,Y2   -> ORG x,y,h,w  DEST x,y,x,h
        /// 
        ///  SE ESTA TRABAJANDO SOBRE SRC = EQUIVALENCIA = A DESTINO, PERO AL TRASLADARlo A SVG  TIENE QUE TRANSFORMARSE EN base +w , base + h
        /// 
        public static void AddIMmg2SVG(SVG workingSVG,  String imgref, String ID, graphPos graphPosition,int linkedRef, int visibility)
        {
            // The image file behind imgref is measured to get its natural width and height. The
            // CFG-to-SVG converter combines these with the page kind, the position and the scale
            // to fill x, y, width and height.
            imgElement imgEl = new imgElement();
            imgEl._href = imgref;
            imgEl.objId = ID;

            //aqui se tienen que fabricar los tamaños X e Y  y Los respectivos w y h.
            Size imageSize = CYMEMEX_HMI_ImgMngr.GetFrameworkElementSizeFromRef2File(imgref);

            // Scale is used only on position pages and only when it is strictly between 0 and 100;
            // otherwise it stays 1. graphPosition is dereferenced unconditionally further on, so
            // it must not be null.
            double scale= 1;

            //no scale if svgPG not a position
            if (workingSVG.IsPosition && graphPosition != null && 
                graphPosition.scale > 0 && graphPosition.scale < 100)
            {
                scale = graphPosition.scale;
            }

            CYMEMEX_HMI_Converters.ConvertImageFromCFG2SVG(CYMEMEX_HMI.GetPageSubtype(workingSVG._screenType),
                graphPosition.posX, graphPosition.posY, imageSize.Width , imageSize.Height , scale,
                ref imgEl._x, ref imgEl._y,
                ref imgEl._width, ref imgEl._height);
            
            // The same scale is appended to the transform and divides the label position, so label
            // coordinates are kept in the element's unscaled space: a converted label x of 120
            // with scale 2 is stored as 60.
            ProcessScaleOnSave(imgEl, scale);
            ConvertLabelPosFromConsole2SVG(workingSVG, imgEl, scale, graphPosition.labelPosX, graphPosition.labelPosY, graphPosition.labelBackColor, graphPosition.labelFrontColor);

            // linkedRef 0 means no link to a position; any other value hands visibility to
            // ProcessLink2PosOnSave.
            if (linkedRef != 0)
            {
                ProcessLink2PosOnSave(workingSVG, imgEl, linkedRef, visibility);
            }

            workingSVG.svgListElements.Add(imgEl);

        }

        public static void AddLine2SVG(SVG orgSVG, string color, double strokeWidth, string ID, graphPos graphPosition, int linkedRef, int visibility, String orientation)
        {
            lineElement lineEl = new lineElement();
            lineEl.objId = ID;


            // Only the orientation "0" gives a vertical line. Any other text, including null,
            // gives a horizontal one.
            bool bVertical = true;

            if(String.Compare("0", orientation)!=0)
            {
                bVertical = false;
            }

            // The line length comes from sizX alone; sizY is not passed for lines.
            CYMEMEX_HMI_Converters.ConvertLineFromCFG2SVG(bVertical,
                graphPosition.posX, graphPosition.posY, graphPosition.sizX, strokeWidth,
                ref lineEl._X1, ref lineEl._Y1, ref lineEl._X2, ref lineEl._Y2);

            lineEl._StrokeWidth = strokeWidth.ToString();
            lineEl._stroke = CYMEMEX_HMI_Converters.StringColor2StringSVG(color);
            // Unlike images, the raw graphPosition.scale is passed here, and ProcessScaleOnSave
            // ignores 1 and non-positive values. Labels use scale 1.
            ProcessScaleOnSave(lineEl, graphPosition.scale);


            ConvertLabelPosFromConsole2SVG(orgSVG, lineEl, 1, graphPosition.labelPosX, graphPosition.labelPosY, graphPosition.labelBackColor, graphPosition.labelFrontColor);

            if (linkedRef != 0)
            {
                ProcessLink2PosOnSave(orgSVG, lineEl, linkedRef, visibility);
            }

            // The new line is inserted at the first element that is not a line, a Defs container
            // or the background use. For [Defs, use #BackGround, line A, rect B] the index is 3,
            // so the line lands after the existing lines and before rect B and later shapes, which
            // are painted over it.
            int i = 0;
            for (i = 0; i < orgSVG.svgListElements.Count; i++)
            {
                if (!(orgSVG.svgListElements[i] is lineElement) &&
                    !(orgSVG.svgListElements[i] is Defs) &&
                    !isBackGround(orgSVG.svgListElements[i] as ElementoBaseDibujo))
                {
                    break;
                }
            }
            orgSVG.svgListElements.Insert(i, lineEl);  // Hay que insertar delante de todas las líneas las líneas, comprobando que son líneas e insertándoles delante
        }

        /// <summary>
        /// Recognizes the background use element by comparing its href, ignoring case, with the
        /// literal "#BackGround". Null or non-use elements give false.
        /// </summary>
        public static bool isBackGround(ElementoBaseDibujo eb)
        {
            if (eb is useElement && String.Compare((eb as useElement).href, "#BackGround", true) == 0)
            {
                return true;
            }
            return false;
        }

        public static void AddRect2SVG(SVG orgSVG, string color, string fillcolor, string ID, graphPos graphPosition, int linkedRef, int visibility, double border)
        {
            rectElement rectEl = new rectElement();

            rectEl.objId = ID;

            // One conversion turns the console rectangle and its border into SVG position, size
            // and stroke width.
            CYMEMEX_HMI_Converters.ConvertRectangleFromConsole2SVG(graphPosition.posX, graphPosition.posY, graphPosition.sizX, graphPosition.sizY, border,
                ref rectEl._posX, ref rectEl._posY, ref rectEl._width, ref rectEl._height, ref rectEl._StrokeWidth);

            rectEl._stroke = CYMEMEX_HMI_Converters.StringColor2StringSVG(color);
             // A colour the converter cannot handle comes back as null; the rectangle then gets
             // "#FF0000" and the error is logged. A null fillcolor leaves _fill unset, while an
             // unconvertible one gets the same fallback.
             if (rectEl._stroke == null)
            {
                rectEl._stroke = "#FF0000";
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                    CentralConsoleAndErrorManager.ErrorDetails.ConversionError, "AddRect2SVG: color <" + color + "> cannot be converted", null);
            }

            if (fillcolor != null)
            {
                rectEl._fill = CYMEMEX_HMI_Converters.StringColor2StringSVG(fillcolor);
                if (rectEl._fill == null)
                {
                    rectEl._fill = "#FF0000";
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                        CentralConsoleAndErrorManager.ErrorDetails.ConversionError, "AddRect2SVG: fillcolor <" + fillcolor + "> cannot be converted", null);
                }
            }

            //No tiene sentido el aplicar scale a estos custom rectos, solo a los definidos elemento si->
            //si no cambiaremos el rx y ry redondeado

            ConvertLabelPosFromConsole2SVG(orgSVG,rectEl, 1, graphPosition.labelPosX, graphPosition.labelPosY, graphPosition.labelBackColor, graphPosition.labelFrontColor);

            if (linkedRef != 0)
            {
                ProcessLink2PosOnSave(orgSVG, rectEl, linkedRef, visibility);
            }
            orgSVG.svgListElements.Add(rectEl);

        }

        public static void AddEllipse2SVG(SVG orgSVG, string color, string ID, graphPos graphPosition, int linkedRef, int visibility)
        {
            eliElement eliEl = new eliElement();
            eliEl.objId = ID;

            // The ellipse is built from position and size, with stroke width argument 1.
            CYMEMEX_HMI_Converters.ConvertEllipseFromConsole2SVG(graphPosition.posX, graphPosition.posY, graphPosition.sizX, graphPosition.sizY, 1,
                ref eliEl._cx, ref eliEl._cy, ref eliEl._rx, ref eliEl._ry, ref eliEl._StrokeWidth);

            string color2Set = CYMEMEX_HMI_Converters.StringColor2StringSVG(color);
            
            // A conversion to null or empty is logged and _fill is not assigned; otherwise the
            // converted colour becomes the fill. The outline comes from EllipseDefColor, and no
            // label position is computed here.
            if (String.IsNullOrEmpty(color2Set))
            {
                color2Set = "#FF0000";
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                    CentralConsoleAndErrorManager.ErrorDetails.ConversionError, "AddEllipse2SVG: color <" + color + "> cannot be converted", null);
            }
            else
            {
                eliEl._fill = color2Set;
            }

            eliEl._stroke = CYMEMEX_HMI_Converters.GetStringFromBrush(Constants.EllipseDefColor,true);

            if (linkedRef != 0)
            {
                ProcessLink2PosOnSave(orgSVG, eliEl, linkedRef, visibility);
            }
            orgSVG.svgListElements.Add(eliEl);
        }

        public static void AddText2SVG(SVG orgSVG, string colorBackGround, string colorForeGround, string text, string ID, graphPos graphPosition, int linkedRef, int visibility, Constants.labelData flgLabel)
        {
            textElement text2add = new textElement();

            text2add.objId = ID;

            //Controlar si es SD o Position para acomodar la fuente
            FontFamily fontFam = null;
            double fontSize = 15;       //default

            double transformX = 1;
            double transformY = 1;

            

            // GetFontFamilyAndSizeForSVGPage assigns a family on each of its paths, which the
            // fontFam.Source reads below rely on. fontSize keeps 15 only where the lookup leaves
            // it untouched.
            GetFontFamilyAndSizeForSVGPage(orgSVG, ref fontFam, ref fontSize, ref transformX, ref transformY);
            // Weight, decoration and style stay null and are written to the element as null.
            String fontWeight = null;
            String textDecoration = null;
            String fontStyle = null;

            #region Position

            Point position = new Point(graphPosition.posX, graphPosition.posY);

            string prt_x = "";
            string prt_y = "";

            // On position and SLD pages, the console point is converted using the text and font,
            // then divided by the page scale when that is neither 0 nor 1, because the same scale
            // is written into _transform at the end. A converted x of 200 with transformX 2 is
            // stored as 100, and scale(2) draws it at 200. Values are formatted with two decimals.
            if (orgSVG.IsPosition || orgSVG.IsSLD)    //En posiciones no se trata el Y
            {

                double dblX = 0;
                double dblY = 0;
                 CYMEMEX_HMI_Converters.ConvertTextFromConsole2SVG(position.X, position.Y, text, fontFam.Source, fontSize, null, ref dblX, ref dblY);
                
                if(transformX != 0 && transformX != 1)
                {
                    dblX = dblX / transformX;
                }

                if (transformY != 0 && transformY != 1)
                {
                    dblY = dblY / transformY;
                }
                
                prt_x = CYMEMEX_HMI_Parse.GetDoubleAsString(dblX, 2);
                prt_y = CYMEMEX_HMI_Parse.GetDoubleAsString(dblY, 2);

                #region Labels
                switch (flgLabel)
                {
                    // Line and ellipse labels parse the formatted coordinates back; if parsing
                    // fails, the error is logged and 100,100 is used. Rectangle labels pass NaN,
                    // which ConvertLabelPosFromConsole2SVG keeps as an unset position. Ellipse
                    // labels pass null colours.
                    case Constants.labelData.Label4Line:
                        double doubX = 0;
                        double doubY = 0;
                        if (CYMEMEX_HMI_Parse.GetDouble(prt_x, ref doubX) == false ||
                            CYMEMEX_HMI_Parse.GetDouble(prt_y, ref doubY) == false)
                        {
                            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                CentralConsoleAndErrorManager.ErrorDetails.ConversionError, "Positions <" + prt_x + "> <" + prt_y + "> cannot be converted to double", null);
                            doubX = doubY = 100;
                        }
                        ConvertLabelPosFromConsole2SVG(orgSVG, text2add, 1, doubX, doubY, graphPosition.labelBackColor, graphPosition.labelFrontColor, text, fontFam, fontSize);
                        break;
                    case Constants.labelData.Label4Rect:
                        ConvertLabelPosFromConsole2SVG(orgSVG, text2add, 1, double.NaN , double.NaN , graphPosition.labelBackColor, graphPosition.labelFrontColor, text, fontFam, fontSize);
                        break;
                    case Constants.labelData.Label4Ellipse:
                        double doubX4E = 0;
                        double doubY4E = 0;
                        if (CYMEMEX_HMI_Parse.GetDouble(prt_x, ref doubX4E) == false ||
                            CYMEMEX_HMI_Parse.GetDouble(prt_y, ref doubY4E) == false)
                        {
                            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                CentralConsoleAndErrorManager.ErrorDetails.ConversionError, "Positions <" + prt_x + "> <" + prt_y + "> cannot be converted to double", null);
                            doubX4E = doubY4E = 100;
                        }
                        ConvertLabelPosFromConsole2SVG(orgSVG, text2add, 1, doubX4E, doubY4E, null, null, text, fontFam, fontSize);
                        break;

                    case Constants.labelData.NoLabel:
                        //Do nothing
                        break;
                }
                #endregion

                // Position links are processed only in this branch, that is, for position and SLD
                // pages.
                if (linkedRef != 0)
                {
                    ProcessLink2PosOnSave(orgSVG, text2add, linkedRef, visibility);
                }
            }
            else
            {
                // Other pages move Y down by fontSize minus fontFam.Baseline: posY 50, size 15 and
                // a Baseline of 0.9 give 64.1, before the same division by the page scale.
                position.Y = position.Y + fontSize - fontFam.Baseline;   //El resto de textos estan con igual ordenada pero en medio del texto

                if (transformX != 0 && transformX != 1)
                {
                    position.X = position.X / transformX;
                }

                if (transformY != 0 && transformY != 1)
                {
                    position.Y = position.Y / transformY;
                }
                
                prt_x = CYMEMEX_HMI_Parse.GetDoubleAsString(position.X, 2);
                prt_y = CYMEMEX_HMI_Parse.GetDoubleAsString(position.Y, 2);
            }
            #endregion


            text2add._x = prt_x;
            text2add._y = prt_y;
            text2add._FontFamily = fontFam.Source;
 
            // The "0" format rounds the size to a whole number, e.g. 11.4 becomes "11".
            text2add._FontSize = fontSize.ToString("0");
     
            // The foreground is converted to SVG notation, while the background text is stored as
            // given.
            text2add._Fill = CYMEMEX_HMI_Converters.StringColor2StringSVG(colorForeGround);
            text2add.TextData = text;
            text2add._FontStyle = fontStyle;
            text2add._FontWeight = fontWeight;
            text2add._TextDecoration = textDecoration;
            text2add._Background = colorBackGround;
            // The page scale is written into the element transform last, matching the divisions
            // above.
            CYMEMEX_HMI.SetScale2Transform(ref text2add._transform, transformX, transformY);
          
            orgSVG.svgListElements.Add(text2add);
 
        }

        public static void AddButton2SVG(SVG orgSVG, Constants.BotonPasoA butType, HMIDataObject hdo, graphPos graphPosition, string name, string linkID)    //Para los selectores del diagrama
        {
            // A button is an SVG group of type BUTTON, identified by the data object's Id, holding
            // a box and a caption. A non-empty linkID is stored as the group link.
            groupNode gpo = new groupNode();
            string valRx, valRey;
            valRx = valRey = "";
            gpo._type = "BUTTON";
            gpo.objId = hdo.Id;
            gpo.Name = name;

            if (!String.IsNullOrEmpty(linkID))
            {
                gpo._link = linkID;
            }


            // The FRep attribute sets the group opacity: "28" gives 1, "29" gives 0.2 and "30"
            // gives 0.4. Any other or empty value leaves the opacity unset.
            string valueFRep = HMIDataObjMngr.GetAttribValueByName(hdo, "FRep");

            if (!String.IsNullOrEmpty(valueFRep))
            {
                if (String.Compare("28", valueFRep) == 0)
                {
                    gpo._opacity = CYMEMEX_HMI_Parse.GetDoubleAsString(1, 2);
                }
                else
                {
                    if (String.Compare("29", valueFRep) == 0  )
                    {
                        gpo._opacity = CYMEMEX_HMI_Parse.GetDoubleAsString(0.2, 2);
                    }
                    else
                    {
                        if (String.Compare("30", valueFRep) == 0)
                        {
                            gpo._opacity = CYMEMEX_HMI_Parse.GetDoubleAsString(0.4, 2);
                        }
                    }
                }
            }

            textElement textEl = new textElement();

            #region graficoBtoon
            // The button type fixes the subtype, the corner radius (4 or 0) and the caption font.
            // An unknown type is logged and nothing is added to the page.
            switch (butType) 
            {
                case Constants.BotonPasoA.PanelButton:
                    gpo._subtype = "LEDPanelButton";
                    valRx = "4";
                    valRey = "4";
                    textEl._FontFamily = "Courier";      //"Andale Mono", DejaVu Sans Mono, WenQuanYi Micro Hei Mono
                    textEl._FontSize = 12.ToString();
                    break;

                case Constants.BotonPasoA.PositionButton:
                    gpo._subtype = "POSButton";
                    valRx = "0";
                    valRey = "0";
                    textEl._FontFamily = "Courier";      //"Andale Mono", DejaVu Sans Mono, WenQuanYi Micro Hei Mono
                    textEl._FontSize = 12.ToString();
                    break;

                case Constants.BotonPasoA.SLDButton:
                    gpo._subtype = "SLDButton";
                    valRx = "4";
                    valRey = "4";
                    textEl._FontFamily = "Verdana";
                    textEl._FontSize = 10.ToString();
                    break;
                default:
                    CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ErrorCritical,
                                    CentralConsoleAndErrorManager.ErrorDetails.ConversionError, "AddButton2SVG: unhandled button type <"+ butType.ToString()  + ">", null);
                    return;
            }
            #endregion


            //El grupo tendra Texto + Rectangulo
            textEl._Fill = CYMEMEX_HMI_Converters.StringColor2StringSVG(graphPosition.labelFrontColor);

            #region texto

            //texto
            if (String.IsNullOrEmpty(name))
            {
                // An empty name shows the caption "POS".
                textEl.TextData = "POS";
            }
            else
            {
                textEl.TextData = name;
            }
            #endregion texto



            rectElement boxEl = new rectElement();
            boxEl._fill = CYMEMEX_HMI_Converters.StringColor2StringSVG(graphPosition.labelBackColor);
            boxEl._stroke = CYMEMEX_HMI_Converters.StringColor2StringSVG(graphPosition.labelFrontColor);
            boxEl._StrokeWidth = "1";
            boxEl._rx = valRx;
            boxEl._ry = valRey;

            // The box is sized from the caption measured at size 12, whatever font size was chosen
            // above, plus 5 on each side and 2.5 above and below. A 30 x 14 caption gives a 40 x
            // 19 box, placed at 0.5,0.5 inside the group.
            double RightPadding = 5;
            double BotomPadding = 2.5;
            Size txtSize = CYMEMEX_HMI.GetTextSize(textEl.TextData, textEl._FontFamily, 12, Brushes.Blue);
            boxEl._width = CYMEMEX_HMI_Parse.GetDoubleAsString(txtSize.Width + (RightPadding * 2),2);      //Width
            boxEl._height = CYMEMEX_HMI_Parse.GetDoubleAsString(txtSize.Height + (BotomPadding * 2),2); 

            boxEl._posX = "0.5";
            boxEl._posY = "0.5";

            // The box is added before the text so that, in SVG document order, the caption is
            // painted over it.
            gpo.nodeDesc.Add(boxEl);
            gpo.nodeDesc.Add(textEl);

            // The group is moved by substituting posX and posY into the TransformTranslateWT
            // template at $TX# and $TY#. Commas become dots, so a culture that writes 12,5 still
            // produces 12.5.
            string newTranslationInfo = Constants.TransformTranslateWT.Replace("$TX#", (graphPosition.posX).ToString().Replace(",","."));
            newTranslationInfo = newTranslationInfo.Replace("$TY#", (graphPosition.posY).ToString().Replace(",", "."));

            CYMEMEX_HMI.UpdateTextWithValue(ref gpo._transform, newTranslationInfo);

            orgSVG.svgListElements.Add(gpo);

        }

        public static void AddUse2SVG(SVG orgSVG, string ID, graphPos graphPosition, string linkID)
        {
            // Places a use element at the raw position, with dots as decimal separators,
            // referencing #linkID. It applies no scale, label or link handling and does not check
            // that the definition exists.
            useElement useEl = new useElement();
            useEl.objId = ID;

            useEl._x = (graphPosition.posX).ToString().Replace(',', '.');
            useEl._y = (graphPosition.posY).ToString().Replace(',', '.');

            useEl.href = "#" + linkID;

            orgSVG.svgListElements.Add(useEl);

        }

        public static void AddUse2SVG(SVG orgSVG, string ID, graphPos graphPosition, string linkID, int linkedRef, int visibility)
        {
            useElement useEl = new useElement();
            double scale = 1;
            useEl.objId = ID;
            try
            {
                // Scale is taken only when it is positive and different from 1. The converter then
                // places the use element for that scale.
                if (graphPosition.scale != 1 && graphPosition.scale > 0)
                {
                    scale = graphPosition.scale;
                }

                CYMEMEX_HMI_Converters.ConvertUseImageFromCFG2SVG(graphPosition.posX, graphPosition.posY, scale, ref useEl._x, ref useEl._y);

                useEl.href = "#" + linkID;

                // Link flags are set before the scale transform and the label, and the element is
                // added to the page before its definition is checked.
                if (linkedRef != 0)
                {
                    ProcessLink2PosOnSave(orgSVG, useEl, linkedRef, visibility);
                }

                ProcessScaleOnSave(useEl, scale);

                ConvertLabelPosFromConsole2SVG(orgSVG, useEl, scale, graphPosition.labelPosX, graphPosition.labelPosY, graphPosition.labelBackColor, graphPosition.labelFrontColor);
                //Move elements to the SVG

                orgSVG.svgListElements.Add(useEl);

                //solo si hemos metido algo hay que mirar si ya estaba en Defs :( 
                if (orgSVG.ContainsAtDefs(linkID) == false)
                {
                    // When the page defs lack linkID, the definition is copied in from the catalog
                    // file. A null catalog makes GetSVGDefFromCatalog log and return null, so
                    // nothing is added. The GraphDef instance returned by the lookup is inserted
                    // itself.
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("AddUse2SVG -  : Trying to add image from catalog to def. linkID =" + linkID + "\r\n");
                    catalog catalogoSVG = LoadCatalogFromFile(Constants.RutaCatalogo);
                    if (catalogoSVG == null)
                    {
                        CentralConsoleAndErrorManager.ThrowErrorDeveloper("AddUse2SVG -  : LoadCatalogFromFile returned null catalog\r\n");
                    }
                    GraphDef defGRelem = GetSVGDefFromCatalog(catalogoSVG, null, linkID);
                    if (defGRelem != null)
                    {
                        orgSVG.GetDefs().elemComp.Add(defGRelem);
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception from the conversion, the defs lookup or the catalog load is
                // reported through ThrowErrorDeveloper with its message and stack trace.
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("AddUse2SVG - Exception : " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        public static bool IsIDAlreadyStored(string id, ArrayList arList)
        {
            // Looks for id, ignoring case, among the GraphDef entries of a Defs container in
            // arList.
            for (int i = 0; i < arList.Count; i++)
            {
                if (arList[i] is Defs)
                {
                    Defs dfs = arList[i] as Defs;
                    for (int j = 0; j < dfs.elemComp.Count; j++)
                    {
                        if (dfs.elemComp[j] is GraphDef)
                        {
                            if (String.Compare((dfs.elemComp[j] as GraphDef)._Id, id,true) == 0)
                            {
                                return true;
                            }
                        }
                    }
                    return false;
                }
                // A GraphDef placed directly in arList also counts when its _Id matches ignoring
                // case.
                if (arList[i] is GraphDef)
                {
                    if (String.Compare((arList[i] as GraphDef)._Id, id,true) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }



        public static void UpdateSIPCOGraph()
        {
            IUnityContainer uc = UnitySingleton.Container;
            // Publishes RELOAD on UpDateSIPCOEvent through the event aggregator resolved from the
            // Unity container. Subscribers tell this apart from RedrawSIPCOGraph by the payload
            // string.
            uc.Resolve<IEventAggregator>().GetEvent<UpDateSIPCOEvent>().Publish("RELOAD");
        }

        public static void RedrawSIPCOGraph()
        {
            IUnityContainer uc = UnitySingleton.Container;
            // Same event as UpdateSIPCOGraph, with the payload REDRAW.
            uc.Resolve<IEventAggregator>().GetEvent<UpDateSIPCOEvent>().Publish("REDRAW");
        }

        public static void UpdateCommsGraph()
        {
            IUnityContainer uc = UnitySingleton.Container;
            // Comms views are notified through UpDateCommsEvent with an empty payload.
            uc.Resolve<IEventAggregator>().GetEvent<UpDateCommsEvent>().Publish("");
        }


        /// <summary>
        ///  Cuidado hay que aplicar el scale en el control de origen
        /// </summary>
        /// <param name="ebDefinition"></param>
        /// <param name="scale"></param>
        public static void ProcessScaleOnSave(ElementoBaseDibujo ebDefinition, double scale)
        {
            // Only a positive scale other than 1 is written. The value is formatted with a dot, so
            // 1.5 under a comma-decimal culture still gives "scale(1.5)", and it is merged into
            // _transform by UpdateTextWithValue.
            if (scale > 0 && scale != 1)
            {
                string valorScale = "scale(";
                valorScale += scale.ToString().Replace(",", ".");
                valorScale += ")";
                CYMEMEX_HMI.UpdateTextWithValue(ref ebDefinition._transform, valorScale);
            }
        }

        public static void ConvertLabelPosFromConsole2SVG(SVG orgSVG, ElementoBaseDibujo ebDefinition, double scale, double x, double y, string background, string foreground)
        {
            FontFamily fontFam = null;
            double fontSize = 15;       //default

            double transformX = 1;
            double transformY = 1;
            double x2Save = 1;
            double y2Save = 1;
            GetFontFamilyAndSizeForSVGPage(orgSVG, ref fontFam, ref fontSize, ref transformX, ref transformY);


            // A NaN in either coordinate makes both NaN, so the label is stored without a
            // position.
            if (double.IsNaN(x) || double.IsNaN(y))
            {
                x2Save = double.NaN;
                y2Save = double.NaN;
            }
            else
            {
                // The label is placed as if it were the word "TEXT" in the page font, then divided
                // by scale to match the element's scale transform: 90 with scale 1.5 becomes 60.
                CYMEMEX_HMI_Converters.ConvertTextFromConsole2SVG(x, y, "TEXT", fontFam.Source, fontSize, null, ref x2Save, ref y2Save);
                x2Save = x2Save / scale;
                y2Save = y2Save / scale;
            }

            string fontBG = null;
            string fontFG = null;

            // Colours are converted only when given; empty or null values are passed on as null.
            if (!String.IsNullOrEmpty(background))
            {
                fontBG = CYMEMEX_HMI_Converters.StringColor2StringSVG(background);
            }
            if (!String.IsNullOrEmpty(foreground))
            {
                fontFG = CYMEMEX_HMI_Converters.StringColor2StringSVG(foreground);
            }

            ebDefinition.SetLabelPosition(x2Save, y2Save, fontBG, fontFG);
        }

        public static void ConvertLabelPosFromConsole2SVG(SVG orgSVG, ElementoBaseDibujo ebDefinition, double scale, double x, double y, string background, string foreground, string txt, FontFamily ffamily, double fsize)
        {
            //cambiamos x porque en SVG la posición de la etiqueta no es la misma que en la consola
            double a2= x;
            double b2 = y;

            //Calculamos nuestro TEXT segun como aparecera en SCADA
            System.Windows.Size tamanyoTXT = CYMEMEX_HMI.GetTextSize(txt, ffamily.ToString(), fsize, Brushes.Black);
            // The caption is measured with the given family and size before the NaN check, so
            // measuring happens even for unset positions.
            if (double.IsNaN(x) || double.IsNaN(y))
            {
                a2 = double.NaN;
                b2 = double.NaN;
            }
            else
            {
                // The label goes to the right of the text: the width rounded to a whole pixel plus
                // a gap of 7 on position pages, or 5 elsewhere. x 100 with width 42.6 gives
                // (int)43.1 = 43, so 150 on a position page. Y is kept, and both values are then
                // divided by scale.
                if (orgSVG.IsPosition)
                {
                    a2 = x  + ((int)(tamanyoTXT.Width + 0.5) + 7);
                }
                else
                {
                    a2 = x + ((int)(tamanyoTXT.Width + 0.5) + 5);
                }

                a2 = a2 / scale;

                b2 = b2 / scale;
            }


            string fontBG = null;
            string fontFG = null;


            if (!String.IsNullOrEmpty(background))
            {
                fontBG = CYMEMEX_HMI_Converters.StringColor2StringSVG(background);
            }

            if (!String.IsNullOrEmpty(foreground))
            {
                fontFG = CYMEMEX_HMI_Converters.StringColor2StringSVG(foreground);
            }


            ebDefinition.SetLabelPosition(a2, b2, fontBG, fontFG);

        }


        public static void ProcessLink2PosOnSave(SVG orgSVG, ElementoBaseDibujo ebDefinition, int linkedRef, int visibility)
        {
            //Para la página de la posición implemetamos la visibilidad
            if (orgSVG.IsPosition)
            {
                // On position pages the visibility value picks where the element shows. Pos_SLD
                // sets onPos and onSLD true, Pos_OnlySLD sets only onSLD true, and
                // Pos_OnlyPosition only onPos. Other values leave both flags untouched.
                switch (visibility)
                {
                    case (int)OnLinkingSLD2Pos_Visibility.Pos_SLD:
                        ebDefinition.onPos = "true";
                        ebDefinition.onSLD = "true";
                        break;
                    case (int)OnLinkingSLD2Pos_Visibility.Pos_OnlySLD:
                        ebDefinition.onPos = "false";
                        ebDefinition.onSLD = "true";
                        break;
                    case (int)OnLinkingSLD2Pos_Visibility.Pos_OnlyPosition:
                        ebDefinition.onPos = "true";
                        ebDefinition.onSLD = "false";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                //En el ojeto steint asociado buscamos el dato, el formato es 1.id
                //1 = 0 apuntamos al SLD actual, 1 no lo estamos representado
                if (ebDefinition.objId != null && ebDefinition.objId.Length > 0)
                {
                    int linkedFlg = ebDefinition.objId.IndexOf('.');



                }
            }
        }

       
        /// <summary>
        /// genera una richlist con todas las imagenes que reciben las en dif SIPCO, posiciones graficos y screenformat
        /// </summary>
        /// <param name="icf"></param>
        /// <param name="allUsedImagefiles"></param>
        public static void GetUsedImageFiles(ICFModel icf, List<String> allUsedImagefiles)
        {
            
            if (allUsedImagefiles == null)
            {
                allUsedImagefiles = new List<String>();
            }

            // Each IED that has an HMI appends its image file names to allUsedImagefiles through
            // GetAllImageFilesInUse; IEDs without an HMI are skipped.
            for (int i = 0; i < icf.IEDs.Count(); i++)
            {
                if (icf.IEDs[i].HMI != null)
                {
                    icf.IEDs[i].HMI.GetAllImageFilesInUse(allUsedImagefiles);
                }
            }

        }

        /// <summary>
        /// Busca en una página los HDOS que contengan el stereotipo buscado y el contenido
        /// </summary>
        /// <param name="drPageSVG"></param>
        /// <param name="stereotype"></param>
        /// <param name="attrName"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static List<HMIDataObject> GetHDOFromSVG(SVG drPageSVG, string stereotype, string attrName, string value)
        {
            List<HMIDataObject> hdoList = new List<HMIDataObject>();
            for (int i = 0; i < drPageSVG.HMIDataObjectList.Count; i++)
            {
                // Stereotype matching is delegated to TestStereotype. The attribute's Value is
                // compared through ToString with value, case-sensitively and culture-aware, so
                // Value must be non-null on any object that has the attribute. Objects without the
                // attribute are skipped.
                if (HMIDataObjMngr.TestStereotype(drPageSVG.HMIDataObjectList[i].Stereotype, stereotype))
                {
                    Attrib attrTmp = HMIDataObjMngr.GetAttribByName(drPageSVG.HMIDataObjectList[i], attrName) as Attrib;
                    if (attrTmp != null)
                    {
                        if (String.Compare(attrTmp.Value.ToString(), value) == 0)
                        {
                            hdoList.Add(drPageSVG.HMIDataObjectList[i]);
                        }
                    }
                }
            }
            return hdoList;
        }

  public static void RemoveElementoBaseDibujoFromSVGByRef(SVG workingSVG, string id)
    {
        if (workingSVG == null || String.IsNullOrEmpty(id))
            return;

        // Removes only the first element whose objId equals id, case-sensitively, and returns at
        // once, so the index shift from RemoveAt never reaches the loop.
        for (int i = 0; i < workingSVG.svgListElements.Count; i++ )
        {
            if (workingSVG.svgListElements[i] is ElementoBaseDibujo &&
                String.Compare((workingSVG.svgListElements[i] as ElementoBaseDibujo).objId, id) == 0)
            {
                workingSVG.svgListElements.RemoveAt(i);
                return;
            }
        }
    }

  public static void RemoveButtonsLinkedToThisRef(HMI hmi, string SLDRef, List<Object> lnkEDtoRemove)    
  {
      // Finds the descendants named BUTTON under the HMI and keeps those whose linkedID attribute
      // equals SLDRef exactly.
      IEnumerable<IICFElement> hmidata2remove = ZpathOperators.ZPathEvaluate("#./descendant::[@name='BUTTON']#", hmi);

      List<HMIDataObject> lstIDOtoRemove = new List<HMIDataObject>();
      if (hmidata2remove == null || hmidata2remove.Count() == 0)
      {
          return;
      }

      for (int i = 0; i < hmidata2remove.Count(); i++)
      {
          if (String.Compare(HMIDataObjMngr.GetAttribValueByName(hmidata2remove.ElementAt(i) as HMIDataObject, Constants.TagAttrib_linkedID), SLDRef) == 0)
          {
              lstIDOtoRemove.Add(hmidata2remove.ElementAt(i) as HMIDataObject);
          }
      }

      // Matches are gathered first so that removals do not alter the sequence being indexed with
      // ElementAt. For each button on an SVG page, both the data object and the drawn element with
      // the same Id are removed. When the page has a linked drawing page and the caller passed a
      // list, the button's linked drawing element is handed back for the caller to remove.
      for (int i = 0; i < lstIDOtoRemove.Count(); i++)
      {
          if (lstIDOtoRemove.ElementAt(i).Parent is SVG)
          {
              SVG currSVG = lstIDOtoRemove.ElementAt(i).Parent as SVG;
              HMIDataObjMngr.RemoveHDOFromSvg(lstIDOtoRemove.ElementAt(i), currSVG );
              RemoveElementoBaseDibujoFromSVGByRef(currSVG, lstIDOtoRemove.ElementAt(i).Id );
              if(currSVG.linkedDrPage!=null)
              {
                  if(lnkEDtoRemove != null && lstIDOtoRemove.ElementAt(i).linkedElemDib != null) 
                  {
                      lnkEDtoRemove.Add(lstIDOtoRemove.ElementAt(i).linkedElemDib);
                  }
              }
          }
      }
  }

        #region GraphNameValidations.
  /// <summary>
  /// Rejects names that start with '#' or that contain a comma, apostrophe, middle dot or backslash
  /// anywhere: "Bay#1" passes, while "#Bay" and "A,B" fail. The argument must not be null.
  /// </summary>
  public static bool ValidateNameAgainstExpression(string str2validate)
  {
      //No están permitidos ni #,  coma, comilla '
      //No están permitidos ni  '·' ni '\'


      if (str2validate.StartsWith("#") ||
          str2validate.Contains(",") || str2validate.Contains("'") || 
          str2validate.Contains("·") || str2validate.Contains("\\"))
      {
          return false;
      }
      return true;
  }

        #endregion GraphNameValidations.

  #region SVGMethodsToSUpportLoading
        /// <summary>
        /// Crea datos de elementos gráficos en codigo para que no afecte a el catalogo ni necesitemos crear nada a compile time.
        /// </summary>
        /// <param name="AttribsNamesAndValues">array de strings dinamico de dos columnes, primero el atributo, segundo el valor</param>
        /// <returns>retorna el propio xml en formato DataUnit</returns>
        public static DataUnit CreateVirtualGraphicAttribsGroup(string[,] AttribsNamesAndValues)
        {
            //Creamos el propio xml con la información virtual
            Group virtualGroup = new Group();

            // Each row is a name/value pair, and rows whose name is not a key of
            // HMIConsts.graphXmlAttribs are skipped. The Id is the row index, so skipped rows
            // leave gaps: rows A, Unknown, B give Ids "0" and "2".
            for (int i = 0; i < AttribsNamesAndValues.GetLength(0); i++)
            {
                string refName = AttribsNamesAndValues[i, 0];
                Attrib attr4SVGObj = new Attrib();
                genDataXmlAttrib metatagProperties;
                if (HMIConsts.graphXmlAttribs.TryGetValue(refName, out metatagProperties))
                {
                    attr4SVGObj.Id = i.ToString();
                    attr4SVGObj.Name = refName;
                    attr4SVGObj.Desc = metatagProperties.desc;        //Generico
                    attr4SVGObj._stereotype = metatagProperties.stereotype;                //Generico
                    // The attribute is added to the group before ShowEdit, ValKind and Value are
                    // set; since it is the same instance, the stored attribute carries them.
                    virtualGroup.Attributes.Add(attr4SVGObj);

                    attr4SVGObj.ShowEdit = "true";      //Editable
                    attr4SVGObj.ValKind = "Set";        //Tipo de dato constant
                    attr4SVGObj.Value = AttribsNamesAndValues[i, 1];

                }
            }
            // With no known names the method returns null rather than an empty group.
            if (virtualGroup.Attributes.Count > 0)
            {
                return virtualGroup;
            }


            return null;
        }

        public static void SyncAllSVGsVirtualAttribs(ICFModel LoadedICFModel)
        {

            if (LoadedICFModel != null)
            {
                // Visits every SVG reachable from each IED's HMI: the HMI's own pages, each SLD
                // (whose attributes are synchronized before its pages), the panel pages and the
                // graphical-diagram pages. Null containers are skipped, except that an SLD's SVGs
                // list must be present.
                for (int i = 0; i < LoadedICFModel.IEDs.Count; i++)
                {
                    if (LoadedICFModel.IEDs[i].HMI != null)
                    {
                        if (LoadedICFModel.IEDs[i].HMI.SVGs != null)
                        {
                            for (int j = 0; j < LoadedICFModel.IEDs[i].HMI.SVGs.Count; j++)
                            {
                                LoadedICFModel.IEDs[i].HMI.SVGs[j].SyncVirtualAttribs();
                            }
                        }
                        if (LoadedICFModel.IEDs[i].HMI.SLDList != null)
                        {
                            if (LoadedICFModel.IEDs[i].HMI.SLDList.SLDs != null)
                            {
                                for (int j = 0; j < LoadedICFModel.IEDs[i].HMI.SLDList.SLDs.Count; j++)
                                {
                                    LoadedICFModel.IEDs[i].HMI.SLDList.SLDs[j].SyncAttribs();
                                    for (int k = 0; k < LoadedICFModel.IEDs[i].HMI.SLDList.SLDs[j].SVGs.Count; k++)
                                    {
                                        LoadedICFModel.IEDs[i].HMI.SLDList.SLDs[j].SVGs[k].SyncVirtualAttribs();
                                    }
                                }
                            }
                        }
                        if (LoadedICFModel.IEDs[i].HMI.panels != null)
                        {
                            for (int j = 0; j < LoadedICFModel.IEDs[i].HMI.panels.SVGs.Count; j++)
                            {
                                LoadedICFModel.IEDs[i].HMI.panels.SVGs[j].SyncVirtualAttribs();
                            }
                        }

                        if (LoadedICFModel.IEDs[i].HMI.graphicalDiagrams != null)
                        {
                            for (int j = 0; j < LoadedICFModel.IEDs[i].HMI.graphicalDiagrams.SVGs.Count; j++)
                            {
                                LoadedICFModel.IEDs[i].HMI.graphicalDiagrams.SVGs[j].SyncVirtualAttribs();
                            }
                        }
                       

                    }
                }
            }

        }

        public static void FillLinkingPageIfEmpty(SVG Position)
        {
            // Acts only when the position page has no linking pages yet. It takes the one sibling
            // whose _screenType is exactly "SLD" and, if a tBUTTONPos object on it has a linkedID
            // containing this PageId, records that SLD as linking. Contains is a substring test,
            // so "SVG1" also matches "SVG12". SingleOrDefault throws on several SLDs or matching
            // buttons, and a missing SLD is dereferenced, so exactly one SLD sibling is expected.
            if (Position.linkingPagesList.Count == 0)
            {
                SVG anySLD = Position.Parent.getAllChildren.OfType<SVG>().SingleOrDefault(svg => svg._screenType == "SLD");
                //searching for associated button
                HMIDataObject dataObj = anySLD.getAllChildren.OfType<HMIDataObject>().SingleOrDefault(
                    hmidata => hmidata.Stereotype == "tBUTTONPos" && hmidata.GetAttribValueByName("linkedID").Contains(Position.PageId));
                if (dataObj != null)
                {
                    Position.linkingPagesList.Add(anySLD.Id);
                }
            }
        }

        public static void ClearSVGs()
        {
            // Empties all five font caches together, so the next lookup for any page recomputes
            // from the HMI screen properties. Clearing them together keeps the all-five cache
            // check consistent.
            dictSVGFontFamily.Clear();
            dictSVGFontSize.Clear();
            dictSVGTransformX.Clear();
            dictSVGTransformY.Clear();
            dictSVGFontWeight.Clear();
        }

        #endregion SVGMethodsToSUpportLoading
    }
}
