using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Cymemex.Common.XMLLibrary
{
    /// <summary>
    /// Checks an XML document against an XSD file (and the files it includes or imports).
    /// </summary>
    public class XmlSchemaValidator
    {
        /// <summary>
        /// The errors found by the last ValidXmlDoc, one a line; empty when it passed.
        /// </summary>
        public string ValidationError { get; private set; } = string.Empty;

        /// <summary>
        /// True when the document's root is an element the schema declares and the document has no
        /// validation error. The document is not changed. A schema that cannot be read throws.
        /// </summary>
        public bool ValidXmlDoc(XDocument doc, string schemaPath)
        {
            StringBuilder errors = new StringBuilder();
            XmlSchemaSet schemas = new XmlSchemaSet();
            schemas.XmlResolver = new XmlUrlResolver();
            schemas.Add(null, schemaPath);
            schemas.Compile();

            if (doc == null || doc.Root == null)
            {
                errors.AppendLine("The document has no root element.");
            }
            else
            {
                XName rootName = doc.Root.Name;
                if (!schemas.GlobalElements.Contains(new XmlQualifiedName(rootName.LocalName, rootName.NamespaceName)))
                {
                    errors.AppendLine(string.Format("The element '{0}' is not declared in {1}.", rootName, schemaPath));
                }
                else
                {
                    doc.Validate(schemas, (sender, e) =>
                    {
                        if (e.Severity != XmlSeverityType.Error)
                            return;
                        if (e.Exception != null && e.Exception.LineNumber > 0)
                            errors.AppendLine(string.Format("({0},{1}) {2}", e.Exception.LineNumber, e.Exception.LinePosition, e.Message));
                        else
                            errors.AppendLine(e.Message);
                    });
                }
            }

            ValidationError = errors.ToString();
            return errors.Length == 0;
        }

        /// <summary>
        /// Same check for an XML file. A file that is not well-formed is invalid (the reason is in
        /// ValidationError); a missing file throws.
        /// </summary>
        public bool ValidXmlDoc(string fileName, string schemaPath)
        {
            XDocument doc;
            try
            {
                doc = XDocument.Load(fileName, LoadOptions.SetLineInfo);
            }
            catch (XmlException ex)
            {
                ValidationError = ex.Message;
                return false;
            }
            return ValidXmlDoc(doc, schemaPath);
        }
    }
}
