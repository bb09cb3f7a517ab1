using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace ConfigComparison
{
    /// <summary>
    /// Builds the tree of one configuration file for the comparison window. The file is a
    /// ConfigToCompare document (made by ConfigInfoIntoCompareFormat), whose sections Header, SCL,
    /// cymemex_Settings, CtrlConfig, DPF and SoE-FR become the top-level nodes in file order, or any
    /// other XML such as an SCD, whose root is the only top-level node.
    /// Each element is a node whose text is the ConfigComparisonNode key (element name and its
    /// formatted attributes) and whose tag joins the element name and its identifying key, so
    /// CompareTreeView pairs equal elements of both trees by tag. A text value is a "#text: value"
    /// node. Children are grouped by element name and ordered by their identifying key, so both
    /// trees list the same elements in the same order. Private, par and constraint nodes get no
    /// children.
    /// </summary>
    public class CreateTreeView
    {
        /// <summary>
        /// DOIs of each logical node of each logical device of the file: LDevice key (inst), then
        /// LN key (prefix, lnClass, inst), then the DOIs in tree order. Filled by TreeView.
        /// </summary>
        public Dictionary<string, Dictionary<string, List<DOI>>> ldLnDoiDictionaryList = new Dictionary<string, Dictionary<string, List<DOI>>>();

        private readonly bool cymemexIdentifiers;
        private readonly ORDBYIdentifyAttributes ordenIdentificador;
        private XmlDocument documento;
        private string errMessage = "";

        public CreateTreeView(string _fileName, bool _cymemexIdentifiers)
        {
            cymemexIdentifiers = _cymemexIdentifiers;
            ordenIdentificador = new ORDBYIdentifyAttributes(_cymemexIdentifiers);
            try
            {
                documento = new XmlDocument();
                documento.XmlResolver = null;
                documento.Load(_fileName);
            }
            catch (Exception e)
            {
                documento = null;
                errMessage += "Error cargando '" + _fileName + "'.\r\n" + e.Message + "\r\n";
            }
        }

        /// <summary>
        /// Replaces the nodes of _tview with the tree of the file. On an error the tree is left as it
        /// was and the error is kept for GetLastError.
        /// </summary>
        public void TreeView(TreeView _tview)
        {
            if (documento == null || documento.DocumentElement == null)
            {
                errMessage += "No se ha cargado ningún fichero.\r\n";
                return;
            }

            List<TreeNode> raices = new List<TreeNode>();
            Dictionary<string, Dictionary<string, List<DOI>>> ldLnDois = new Dictionary<string, Dictionary<string, List<DOI>>>();
            try
            {
                XmlElement raiz = documento.DocumentElement;
                if (raiz.Name == ConfigComparisonMainWindow.CONFIGTOCOMPARENodo)
                {
                    foreach (XmlNode seccion in raiz.ChildNodes)
                    {
                        if (seccion is XmlElement)
                        {
                            raices.Add(CreaNodo(new ConfigComparisonNode(seccion), ldLnDois, null, null));
                        }
                    }
                }
                else
                {
                    raices.Add(CreaNodo(new ConfigComparisonNode(raiz), ldLnDois, null, null));
                }
            }
            catch (Exception e)
            {
                errMessage += "Error creando el árbol.\r\n" + e.Message + "\r\n";
                return;
            }

            ldLnDoiDictionaryList = ldLnDois;

            _tview.BeginUpdate();
            _tview.Nodes.Clear();
            _tview.Nodes.AddRange(raices.ToArray());
            _tview.EndUpdate();
        }

        /// <summary>
        /// Returns every message gathered since the last call and clears them.
        /// </summary>
        public string GetLastError()
        {
            string lastErrors = errMessage;
            errMessage = "";
            return lastErrors;
        }

        private TreeNode CreaNodo(ConfigComparisonNode ccnode, Dictionary<string, Dictionary<string, List<DOI>>> _ldLnDois, Dictionary<string, List<DOI>> _lnDois, List<DOI> _dois)
        {
            XmlNode _xn = ccnode.scln;
            string clave = ConfigComparisonUtils.GetIdentifyAttributesForTag(ccnode, cymemexIdentifiers);

            TreeNode tn = new TreeNode();
            tn.Tag = _xn.Name + ":" + clave;
            if (_xn is XmlElement)
            {
                tn.Text = ccnode.nodename;
            }
            else
            {
                tn.Text = ConfigComparisonMainWindow.VALORnodo + " " + ccnode.nodename;
                return tn;
            }

            switch (_xn.Name)
            {
                case ConfigComparisonMainWindow.LDEVICEnodo:
                    if (!_ldLnDois.TryGetValue(clave, out _lnDois))
                    {
                        _lnDois = new Dictionary<string, List<DOI>>();
                        _ldLnDois[clave] = _lnDois;
                    }
                    break;
                case ConfigComparisonMainWindow.LNnodo:
                case ConfigComparisonMainWindow.LN0nodo:
                    if (_lnDois != null && !_lnDois.TryGetValue(clave, out _dois))
                    {
                        _dois = new List<DOI>();
                        _lnDois[clave] = _dois;
                    }
                    break;
                case ConfigComparisonMainWindow.DOInodo:
                    // A DOI's identifier is on its first child.
                    if (_dois != null && _xn.FirstChild != null && _xn.FirstChild.Attributes != null)
                    {
                        _dois.Add(new DOI(ccnode));
                    }
                    break;
            }

            if (ConfigComparisonUtils.SearchValueinArray(ConfigComparisonMainWindow.NoChildNodes, _xn.Name))
            {
                return tn;
            }

            List<ConfigComparisonNode> hijos = new List<ConfigComparisonNode>();
            foreach (XmlNode hijo in _xn.ChildNodes)
            {
                if (hijo is XmlElement || hijo is XmlText || hijo is XmlCDataSection)
                {
                    hijos.Add(new ConfigComparisonNode(hijo));
                }
            }
            // OrderBy keeps the file order of children with equal keys.
            foreach (ConfigComparisonNode hijo in hijos.OrderBy(h => h.scln.Name, StringComparer.Ordinal).ThenBy(h => h, ordenIdentificador))
            {
                tn.Nodes.Add(CreaNodo(hijo, _ldLnDois, _lnDois, _dois));
            }
            return tn;
        }
    }
}
