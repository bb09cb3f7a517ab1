/*
 * Each method writes a header line to the trace screen and then one indented line per item.
 * TrazaGrupo walks the group tree depth-first, using depth as the indentation level, and every
 * path is printed through Path2String as slash-joined names.
 */
using System.Collections.Generic;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.TracerScreen;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Trace dumps of the data the common-properties panel is built from (HMI data objects, the
    /// attribute paths, the paths all selected objects share, the group shown), written to the
    /// trace screen.
    /// </summary>
    public static class CYMEMEX_Test
    {
        public static void Trazahmido(HMIDataObject hmiDataObject)
        {
            // A null object gives one "hmido=null" line and nothing more.
            if (hmiDataObject == null)
            {
                TracerScreen.WriteLine("hmido=null");
                return;
            }
            TracerScreen.WriteLine("hmido Name={0}, Id={1}", hmiDataObject.Name, hmiDataObject.Id);
            foreach (Attrib at in hmiDataObject.Attributes)
                TracerScreen.WriteLine(1, "Attrib {0}={1}", at.Name, at._value);
        }

        public static void TrazaAttribPaths(List<List<DataUnit>> attrib_paths)
        {
            // The list must not be null; each path is written one level in.
            TracerScreen.WriteLine("attrib_paths.Count={0}", attrib_paths.Count);
            foreach (List<DataUnit> path in attrib_paths)
                TracerScreen.WriteLine(1, "{0}", Path2String(path));
        }

        public static void TrazaComunes(List<List<DataUnit>> comunes)
        {
            if (comunes == null)
            {
                TracerScreen.WriteLine("comunes=null");
                return;
            }
            TracerScreen.WriteLine("comunes.Count={0}", comunes.Count);
            foreach (List<DataUnit> path in comunes)
                TracerScreen.WriteLine(1, "{0}", Path2String(path));
        }

        public static void TrazaGrupo(Group grupo)
        {
            TrazaDataUnit(grupo, 0);
        }

        private static void TrazaDataUnit(DataUnit du, int nivel)
        {
            // Each unit prints at nivel and its children at nivel + 1, so a Group named G that
            // holds an Attrib X with value 5 gives "G (Group)" at level 0 and "X=5" at level 1.
            if (du == null) return;
            Attrib at = du as Attrib;
            if (at != null)
                TracerScreen.WriteLine(nivel, "{0}={1}", at.Name, at._value);
            else
                TracerScreen.WriteLine(nivel, "{0} ({1})", du.Name, du.GetType().Name);
            foreach (DataUnit child in du.getAllChildren)
                TrazaDataUnit(child, nivel + 1);
        }

        private static string Path2String(List<DataUnit> path)
        {
            List<string> names = new List<string>();
            foreach (DataUnit du in path)
                names.Add(du == null ? "null" : du.Name);
            // Only a last Attrib adds its value: names A and B followed by an Attrib C with value
            // 1 give "A/B/C=1". Null entries print as "null", and an empty path gives an empty
            // string.
            string last = "";
            if (path.Count > 0 && path[path.Count - 1] is Attrib)
                last = "=" + (path[path.Count - 1] as Attrib)._value;
            return string.Join("/", names) + last;
        }
    }
}
