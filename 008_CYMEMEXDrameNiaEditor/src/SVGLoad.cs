/*
 * Reads the Defs sections of a parsed SVG into a page catalog and extracts the page background
 * color. A GraphDef whose id equals Constants.TagColorFondo supplies the color from the fill of
 * its first rect description. Every other GraphDef is converted to an AnyFigure and registered
 * under its class and id. Any exception is logged as a developer error and not rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.ResourceLibrary;


namespace CYMEMEX.DrameNia.Editor
    {
    public static class SVGLoad
        {
        public static void LoadDefSection2PageCatalog(Cymemex.Common.ICFDataManager.Models.SVG defSVG, Cymemex.Common.ResourceLibrary.SVG.Catalog destCat, out string txtBackgroundColor)
            {
            // Set first, so the out value is defined when no color def exists or an exception
            // stops the walk; a later matching def overwrites an earlier one.
            txtBackgroundColor = "";

            try
                {
                for (int e = 0; e < defSVG.svgListElements.Count; e++)
                    {
                    if (defSVG.svgListElements[e] is Defs)
                        {
                        Defs defs = defSVG.svgListElements[e] as Defs;
                        for (int i = 0; i < defs.elemComp.Count; i++)
                            {
                            GraphDef graphDef = defs.elemComp[i] as GraphDef;
                            if (graphDef._Id == Constants.TagColorFondo)
                                {
                                txtBackgroundColor = (graphDef.defDesc[0] as rectElement)._fill;
                                }
                            else
                                {
                                AnyFigure anyFigure = CYMEMEX_Converters.GetAnyFigureFromElementDef(graphDef);
                                // The figure is converted even when the catalog is null; only the
                                // registration is skipped.
                                if (destCat != null)
                                    destCat.AddElement2Catalog(graphDef._Class, graphDef._Id, anyFigure);
                                }
                            }
                        }
                    }
                }
            catch(Exception ex)
                {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.NoDetails,
                    "LoadDefSection2PageCatalog - Exception : " + ex.Message);

                }
            }
        }
    }
