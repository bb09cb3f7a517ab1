/*
 * Turns HMI data objects into the structures the editor stores. ExtractAdditionalGraphsData2List
 * finds the image attributes of one data object and keeps only those that reference a
 * componentized catalog component. For each distinct component id it appends one GraphDef to an
 * ArrayList the caller owns. Calls on several objects can therefore share one list without
 * duplicates. DataObjectsFromList2Dict indexes a collection of data objects by their numeric Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Microsoft.Win32;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Practices.Unity;
using Cymemex.Common.TracerScreen;

using SDW = System.Drawing;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Utilidades para gestionar el store a partir de un object
    /// </summary>
    static class DataObj2Store
    {
        public static bool ExtractAdditionalGraphsData2List(Catalog componentCatalog, HMIDataObject dataObj, ArrayList arList)
        {
            int i2;
            // ZPath expression that selects every Attrib below the data object whose stereotype is
            // tImage.
            string stEx2 = "#.//Attrib[@stereotype='tImage']#";
            IEnumerable<IICFElement> referenciasHMI_Img = ZpathOperators.ZPathEvaluate(stEx2, dataObj);  // esta va primero

            // Only a null result returns false. An empty sequence falls through and returns true
            // with nothing added.
            if (referenciasHMI_Img == null)
            {
                return false;
            }

            CYMEMEX_HMI_ImgMngr.imgType vType = default(CYMEMEX_HMI_ImgMngr.imgType);
            CYMEMEX_HMI_ImgMngr.imgOrigen vOrigen = default(CYMEMEX_HMI_ImgMngr.imgOrigen);
            string idForViewbox = null;

            foreach (IICFElement referenceHMI_Img in referenciasHMI_Img)
            {
                Attrib auxReference = (Attrib)referenceHMI_Img;
                String strForExplorerRef = auxReference.Value.ToString();

                // Splits the attribute value into image type, origin and component id. Values it
                // cannot parse are skipped.
                if (!CYMEMEX_HMI_ImgMngr.GetInfoFromRef(strForExplorerRef, out vType, out vOrigen, out idForViewbox))
                {
                    continue;
                }


                // ==========================================
                // <INICIO> Nuevo código orientado a componentes no-conexión: superponible
                // ==========================================
                if (vType == CYMEMEX_HMI_ImgMngr.imgType.Componentizado && vOrigen == CYMEMEX_HMI_ImgMngr.imgOrigen.Componente)
                {
                    string id = idForViewbox;
                    // The component's family names the catalog class to search. If that class has
                    // no index (a negative value), this attribute is skipped.
                    string elClassSearched = Catalog_Mngr.GetFamilyFromID(componentCatalog, id);


                    Int32 index = componentCatalog.GetIdxClase(elClassSearched);
                    if (index < 0)
                    {
                        continue;
                    }
                    
                    // Only the first group of the class is scanned, and ids are compared
                    // case-sensitively.
                    for (i2 = 0; i2 < componentCatalog.CatalogoDeClases[index].ListaDeGrupos[0].ListElements.Count; i2++)
                    {
                        if (String.Compare(componentCatalog.CatalogoDeClases[index].ListaDeGrupos[0].ListElements[i2].ID, id, false) == 0)
                        {   // Hemos encontrado el id
                            // Stops the scan once the id is already in arList. This keeps one
                            // GraphDef per id across all attributes and across calls that share
                            // the list.
                            if (SVGManager.IsIDAlreadyStored(id, arList))
                            {   // Ya lo hemos almacenado
                                break;
                            }

                            // Preparamos el grafo
                            GraphDef grDef_SPant = new GraphDef();
                            grDef_SPant._Visibility = Visibility.Visible.ToString(); ;
                            // Formatting 1.0 with "#.#" gives "1". The Replace changes a comma
                            // decimal separator to a dot, which matters for cultures that write
                            // decimals with a comma.
                            grDef_SPant._Opacity = (1.0).ToString("#.#").Replace(",", ".");
                            grDef_SPant._Id = id;
                            grDef_SPant._Class = elClassSearched;

                            // Serialises the catalog element's definition into defDesc of the new
                            // GraphDef before it is added to the list.
                            EditorConsolaView.SaveComponentizedElement(componentCatalog.CatalogoDeClases[index].ListaDeGrupos[0].ListElements[i2], grDef_SPant.defDesc);

                            arList.Add(grDef_SPant);

                            // Continues the inner scan; any later element with the same id then
                            // hits the already-stored check and breaks.
                            continue;
                        }
                    }

                    continue;
                }
                // ==========================================
                // <FIN> Nuevo código orientado a componentes no-conexión: superponible
                // ==========================================
            }


            // True whenever the query returned a sequence, whether or not anything was added.
            return true;
        }

        /// <summary>
        /// Recuperación de los objetos de datos a partir de la lista: observablecollectiion<> a diccionario
        /// </summary>
        public static bool DataObjectsFromList2Dict(ObservableCollection<HMIDataObject> doList, Dictionary<int, object> dataObjDictionary)
        {
            // Each object whose Id parses as an Int32 is stored under that number; others, such as
            // "A7", are skipped. Dictionary.Add throws ArgumentException for a key already
            // present, whether it comes from a repeated Id in the list or from an earlier call.
            for (int i = 0; i < doList.Count; i++)
            {
                int numId;
                if (!Int32.TryParse(doList[i].Id, out numId))
                {
                    continue;
                }
                dataObjDictionary.Add(numId, doList[i]);
                continue;
            }

            // Always true; the only way to fail is the exception thrown by Add.
            return true;
        }

    }
}
