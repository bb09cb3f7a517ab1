using System.IO;
using Microsoft.Win32;

namespace Cymemex.Common.ResourceLibrary.SVG
{
    /// <summary>
    /// Reads the figure catalogue (an SVG-like XML file whose "g" groups are the figures, the group
    /// naming the class) and finds figures in it by ID.
    /// </summary>
    public static class Catalog_Mngr
    {
        private static string fileDlgFilter = "Catalog File (*.XML)|*.xml";

        /// <summary>
        /// Empties the catalogue and loads the file into it. A relative name is taken from the
        /// program's folder, e.g. Constants.DefaultCatalogFullName.
        /// </summary>
        public static bool ReadCatalog(Catalog cat, string catalogFileName)
        {
            if (cat == null || string.IsNullOrEmpty(catalogFileName))
            {
                return false;
            }
            string fullName = Path.IsPathRooted(catalogFileName) ? catalogFileName : Constants.RutaBase + catalogFileName;
            cat.Clear();
            return SVG_Mngr.LoadSVGFile2Catalog(fullName, cat, false);
        }

        /// <summary>
        /// The first figure whose ID matches exactly, in class, group and element order; null when
        /// none does.
        /// </summary>
        public static AnyFigure SearchElementAtCatalog(Catalog cat, string id)
        {
            ClasesDeElementos clase;
            return FindElement(cat, id, out clase);
        }

        /// <summary>
        /// The class (family) of the figure with that ID, or null when the catalogue lacks it.
        /// </summary>
        public static string GetFamilyFromID(Catalog cat, string id)
        {
            ClasesDeElementos clase;
            return FindElement(cat, id, out clase) == null ? null : clase.ClassName;
        }

        public static bool SelectCatalogFilenames(bool multiFile, out string[] FileNames)
        {
            OpenFileDialog OpenFileDlg = new OpenFileDialog();
            OpenFileDlg.Filter = fileDlgFilter;
            OpenFileDlg.Multiselect = multiFile;

            if (OpenFileDlg.ShowDialog() == true)
            {
                FileNames = OpenFileDlg.FileNames;
                return true;
            }
            FileNames = null;
            return false;
        }

        private static AnyFigure FindElement(Catalog cat, string id, out ClasesDeElementos clase)
        {
            clase = null;
            if (cat == null || id == null)
            {
                return null;
            }
            foreach (ClasesDeElementos c in cat.CatalogoDeClases)
            {
                foreach (GruposDeFiguras grupo in c.ListaDeGrupos)
                {
                    foreach (AnyFigure figure in grupo.ListElements)
                    {
                        if (figure.ID == id)
                        {
                            clase = c;
                            return figure;
                        }
                    }
                }
            }
            return null;
        }
    }
}
