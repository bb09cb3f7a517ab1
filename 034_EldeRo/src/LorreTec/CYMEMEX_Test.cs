using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.TracerScreen;

namespace LorreTec
{
    /// <summary>
    /// Checks and trace dumps the DXF report uses on the HMI data objects: which lists and groups
    /// are drawn as images or as two-column tables, and the raw text of an object, to the trace
    /// screen.
    /// </summary>
    public static class CYMEMEX_Test
    {
        /// <summary>
        /// An attribute is drawn as an image when its stereotype is tImage or an EnumImageType.
        /// </summary>
        private static bool EsAttribImagen(Attrib at)
        {
            return at != null && at.Stereotype != null && (at.Stereotype == "tImage" || at.Stereotype.StartsWith("EnumImageType"));
        }

        /// <summary>
        /// A group of image type has at least one attribute and all its attributes are images.
        /// </summary>
        public static bool Es_CA_DeTipoImagen(ComplexAttrib ca)
        {
            return ca != null && ca.Attributes != null && ca.Attributes.Count > 0 && ca.Attributes.All(EsAttribImagen);
        }

        /// <summary>
        /// A list of image type has at least one attribute and all its attributes are images.
        /// </summary>
        public static bool Es_LCA_DeTipoImagen(ListComplexAttrib lca)
        {
            return lca != null && lca.Attributes != null && lca.Attributes.Count > 0 && lca.Attributes.All(EsAttribImagen);
        }

        /// <summary>
        /// A homogeneous list holds only groups (no attributes or lists of its own), each made of
        /// exactly two attributes (text and value) and nothing nested: it is drawn as a
        /// two-column table.
        /// </summary>
        public static bool Es_LCA_DeTipoHomogeneo(ListComplexAttrib lca)
        {
            if (lca == null || lca.ComplexAttributes == null || lca.ComplexAttributes.Count == 0)
                return false;
            if (lca.Attributes != null && lca.Attributes.Count > 0)
                return false;
            if (lca.ListComplexAttributes != null && lca.ListComplexAttributes.Count > 0)
                return false;
            return lca.ComplexAttributes.All(ca => ca.Attributes != null && ca.Attributes.Count == 2
                && (ca.ComplexAttributes == null || ca.ComplexAttributes.Count == 0)
                && (ca.ListComplexAttributes == null || ca.ListComplexAttributes.Count == 0));
        }

        public static void TrazahmidoDXF(HMIDataObject hmido, int ind_hmido)
        {
            if (hmido == null)
            {
                TracerScreen.WriteLine("{0}: hmido=null", ind_hmido);
                return;
            }
            TracerScreen.WriteLine("{0}: hmido Name={1}, Id={2}, Stereotype={3}, ShowEdit={4}", ind_hmido, hmido.Name, hmido.Id, hmido.Stereotype, hmido.ShowEdit);
        }

        /// <summary>
        /// Collects "name=value" of every attribute under the given level (groups and lists go one
        /// level deeper, their names prefixed), sorts the lines into sorted_fields and traces them.
        /// </summary>
        public static void TrazaNivelDXFTextoBruto(int indent, List<Attrib> ats, List<ComplexAttrib> cas,
            List<ListComplexAttrib> lcas, List<DynamicListComplexAttrib> dlcas, List<string> sorted_fields)
        {
            AniadeCampos("", ats, cas, lcas, dlcas, sorted_fields);
            sorted_fields.Sort(System.StringComparer.Ordinal);
            foreach (string campo in sorted_fields)
                TracerScreen.WriteLine(indent, "{0}", campo);
        }

        private static void AniadeCampos(string prefijo, IEnumerable<Attrib> ats, IEnumerable<ComplexAttrib> cas,
            IEnumerable<ListComplexAttrib> lcas, IEnumerable<DynamicListComplexAttrib> dlcas, List<string> campos)
        {
            if (ats != null)
                foreach (Attrib at in ats)
                    campos.Add(prefijo + at.Name + "=" + at._value);
            if (cas != null)
                foreach (ComplexAttrib ca in cas)
                    AniadeCampos(prefijo + ca.Name + ".", ca.Attributes, ca.ComplexAttributes, ca.ListComplexAttributes, ca.DynamicListComplexAttribs, campos);
            if (lcas != null)
                foreach (ListComplexAttrib lca in lcas)
                    AniadeCampos(prefijo + lca.Name + ".", lca.Attributes, lca.ComplexAttributes, lca.ListComplexAttributes, lca.DynamicListComplexAttribs, campos);
            if (dlcas != null)
                foreach (DynamicListComplexAttrib dlca in dlcas)
                    AniadeCampos(prefijo + dlca.Name + ".", null, dlca.ComplexAttributes, null, null, campos);
        }
    }
}
