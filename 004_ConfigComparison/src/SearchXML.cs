/*
 * Loads an XML document from a stream, a file or a string and exposes XPath searches over it. Each
 * constructor fills one of two backing documents: a read-only XPathDocument or an editable
 * XmlDocument. IniciaDatosGenerales then builds the shared navigator and namespace manager from
 * whichever one is set. Busca_xpni searches through that navigator using the registered prefixes,
 * Busca_xnl queries the XmlDocument directly, and SaveDoc writes the XmlDocument back to the file
 * it came from. Load and build errors propagate to the caller.
 */
using System.Linq;
using System.Xml.XPath;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
/************* CLASE SearchXML ********************
 * ** Clase encargada de cargar un codigo Xml y de construir su navegador.
 */
namespace ConfigComparison
{
    class SearchXML
    {
        private XPathDocument pathdoc;
        private XPathNavigator pathnav;
        private XmlDocument xmldoc;
        private XmlNamespaceManager nsmgr;

        /// <summary>
        /// Only the file-name constructor sets this. SaveDoc needs it, so documents loaded from a
        /// string or stream cannot be saved.
        /// </summary>
        private string fileName_rw = "";

        /// <summary>
        /// Stream input goes into a read-only XPathDocument, so Busca_xnl and SaveDoc cannot be
        /// used with this instance.
        /// </summary>
        public SearchXML(StreamReader _streamreader)
        {
            this.xmldoc = null;

            try
            {
                this.pathdoc = new XPathDocument(XmlReader.Create(_streamreader, CreaSettingsLectura()));
            }
            catch (System.Exception exc)
            {
                this.pathdoc = null;
                throw exc;
            }

            this.IniciaDatosGenerales();
        }

        /// <summary>
        /// Loads an editable document from a path and remembers the path for SaveDoc.
        /// </summary>
        public SearchXML(string _fileName)
        {
            this.pathdoc = null;

            try
            {
                this.xmldoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                this.xmldoc.XmlResolver = null;
                this.xmldoc.Load(_fileName);
                this.fileName_rw = _fileName;
            }
            catch (System.Exception exc)
            {
                this.xmldoc = null;
                throw exc;
            }

            this.IniciaDatosGenerales();
        }

        /// <summary>
        /// The flag chooses the backing document. True gives a read-only XPathDocument. False gives
        /// an editable XmlDocument, which still cannot be saved because no file name is stored.
        /// </summary>
        public SearchXML(bool _readonly, string _string)
        {
            if (_readonly)
            {
                this.xmldoc = null;
                try
                {
                    this.pathdoc = new XPathDocument(XmlReader.Create(new StringReader(_string), CreaSettingsLectura()));
                }
                catch (System.Exception exc)
                {
                    this.pathdoc = null;
                    throw exc;
                }
            }
            else
            {
                this.pathdoc = null;
                try
                {
                    this.xmldoc = new XmlDocument();
                    this.xmldoc.XmlResolver = null;
                    this.xmldoc.Load(new StringReader(_string));
                }
                catch (System.Exception exc)
                {
                    this.xmldoc = null;
                    throw exc;
                }
            }

            this.IniciaDatosGenerales();
        }

        private static XmlReaderSettings CreaSettingsLectura()
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // Parse lets documents with a DOCTYPE load, where the reader's default setting would
            // throw. The null resolver stops external resources from being loaded.
            settings.DtdProcessing = DtdProcessing.Parse;
            settings.XmlResolver = null;
            return settings;
        }

        /// <summary>
        /// Prefers the XPathDocument when one is present. The namespace manager is built from the
        /// navigator's name table, so it can only be created after the navigator exists.
        /// </summary>
        private bool IniciaDatosGenerales()
        {
            bool retorno = true;

            try
            {
                if (this.pathdoc != null)
                {
                    this.pathnav = this.ConstruyeXPathNavigator(this.pathdoc);
                }
                else if (this.xmldoc != null)
                {
                    this.pathnav = this.ConstruyeXPathNavigator(this.xmldoc);
                }
                else
                {
                    this.pathnav = null;
                }
            }
            catch (System.Exception exc)
            {
                this.pathnav = null;
                retorno = false;
                throw exc;
            }

            if (this.pathnav != null)
            {
                try
                {
                    this.nsmgr = this.ConstruyeXmlNamespaceManager(this.pathnav);
                }
                catch (System.Exception exc)
                {
                    this.nsmgr = null;
                    retorno = false;
                    throw exc;
                }
            }

            return retorno;
        }

        private XPathNavigator ConstruyeXPathNavigator(XPathDocument _xpathdoc)
        {
            XPathNavigator _xpathnav = null;

            if (_xpathdoc != null)
            {
                try
                {
                    _xpathnav = _xpathdoc.CreateNavigator();
                }
                catch (System.Exception exc)
                {
                    _xpathnav = null;
                    throw exc;
                }
            }

            return _xpathnav;
        }

        private XPathNavigator ConstruyeXPathNavigator(XmlDocument _xmldoc)
        {
            XPathNavigator _xpathnav = null;

            if (_xmldoc != null)
            {
                try
                {
                    _xpathnav = _xmldoc.CreateNavigator();
                }
                catch (System.Exception exc)
                {
                    _xpathnav = null;
                    throw exc;
                }
            }

            return _xpathnav;
        }

        private XmlNamespaceManager ConstruyeXmlNamespaceManager(XPathNavigator _xpathnav)
        {
            XmlNamespaceManager _nsmgr = null;

            if (_xpathnav != null)
            {
                try
                {
                    _nsmgr = new XmlNamespaceManager(_xpathnav.NameTable);
                    // In XPath an unprefixed name matches only elements with no namespace.
                    // Registering these prefixes lets expressions such as iec:Element reach
                    // elements in the SCL namespace.
                    _nsmgr.AddNamespace("iec", "http://www.iec.ch/61850/2003/SCL");
                    _nsmgr.AddNamespace("cymemex", "www.cymemex.es");
                }
                catch (System.Exception exc)
                {
                    _nsmgr = null;
                    throw exc;
                }
            }

            return _nsmgr;
        }

        /// <summary>
        /// Compiles the expression and attaches the namespace manager so the registered prefixes
        /// resolve. Returns null when no namespace manager was built.
        /// </summary>
        public XPathNodeIterator Busca_xpni(string _xpathbusqueda)
        {
            XPathNodeIterator _xpni = null;
            XPathExpression _xpe = null;

            if (this.nsmgr != null)
            {
                try
                {
                    _xpe = pathnav.Compile(_xpathbusqueda);
                    _xpe.SetContext(nsmgr);
                    _xpni = this.pathnav.Select(_xpe);
                }
                catch (System.Exception exc)
                {
                    _xpni = null;
                    throw exc;
                }
            }

            return _xpni;
        }

        /// <summary>
        /// Runs against the XmlDocument without the namespace manager, so any prefix in the
        /// expression raises an XPathException. The instance must have been built from a file name,
        /// or with the read-only flag false.
        /// </summary>
        public XmlNodeList Busca_xnl(string _xpathbusqueda)
        {
            return this.xmldoc.SelectNodes(_xpathbusqueda);
        }

        /// <summary>
        /// Overwrites the source file with the current XmlDocument, including edits made through
        /// nodes it returned. Returns false without writing when there is no XmlDocument or no file
        /// name.
        /// </summary>
        public bool SaveDoc()
        {
            bool retorno = true;

            if (this.xmldoc != null && this.fileName_rw != "")
            {
                try
                {
                    this.xmldoc.Save(this.fileName_rw);
                }
                catch (System.Exception exc)
                {
                    retorno = false;
                    throw exc;
                }
            }
            else
            {
                retorno = false;
            }

            return retorno;
        }
    }
}
