using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using Cymemex.Common.CentralError;
using sdf.XPath;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    /// <summary>
    /// Runs XPath-like SCL paths (for example "IED/AccessPoint/Server/LDevice[@inst='LD0']/LN0/DataSet[@name='DS1']")
    /// over the objects of an SCL model. Paths are taken from the object given to the constructor, which is the
    /// context node; a path starting with a single "/" is taken from that object too.
    /// </summary>
    public class SCLNavigator
    {
        private readonly object rootObject;

        public SCLNavigator(object root)
        {
            rootObject = root;
        }

        /// <summary>
        /// The first object the path selects: an SCL element, or the value of an attribute step ("@name"). Null when
        /// nothing matches, when there is no root or when the path is not valid.
        /// </summary>
        public object SelectedObject(string xpath)
        {
            var found = Select(xpath).FirstOrDefault();
            return (found as ObjectXPathNavigator)?.Object;
        }

        /// <summary>
        /// Every node the path selects, in document order; each one is an ObjectXPathNavigator whose Object is the
        /// selected SCL element or attribute value.
        /// </summary>
        public IEnumerable<XPathNavigator> SelectedObjects(string xpath)
        {
            return Select(xpath);
        }

        private List<XPathNavigator> Select(string xpath)
        {
            var result = new List<XPathNavigator>();
            if (rootObject == null || string.IsNullOrWhiteSpace(xpath))
                return result;
            try
            {
                // A new navigator stands on the root object itself, the context node of the path.
                var navigator = new ObjectXPathNavigator(rootObject);
                // The navigator names the SDIs of a DOI or SDI "DAI", as it does the DAIs (see OnTriggerCID).
                string path = xpath.Trim().Replace("/SDI[", "/DAI[");
                if (path.StartsWith("/") && !path.StartsWith("//"))
                    path = "/*" + path;
                XPathNodeIterator iterator = navigator.Select(path);
                while (iterator.MoveNext())
                {
                    result.Add(iterator.Current.Clone());
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.ThrowWarningDeveloper("SCLNavigator - invalid SCL path <" + xpath + "> : " + e.Message);
            }
            return result;
        }
    }
}
