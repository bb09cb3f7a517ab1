/*
 * Keeps one XML document in static fields and offers open, create, edit, query and save operations
 * on it by XPath. Abre or NewxDoc must run first to set xDoc, because every member that works on
 * the shared document reads it from there. Lookups go through XML_basics.GetSingleElement and
 * GetElementList. SelectXElement, SelectXElements and CreateXElement also store what they find in
 * xElem or xElements, so SelectXElementId works on the list left by the last SelectXElements call.
 * Failures inside each method are caught and reported through CentralConsoleAndErrorManager,
 * except in SaveToBuffer, which writes the message to the console.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cymemex.Common.CentralError;
using Cymemex.Common.XMLLibrary;
using System.Text;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Cymemex.Common.ResourceLibrary.FileParsers
{
    public static class fileXML
    {
        /// <summary>
        /// Path of the last document loaded by Abre; it is set only after the load succeeds, and
        /// NewxDoc leaves it unchanged.
        /// </summary>
        public static string NombreFich = "";
        /// <summary>
        /// The single working document shared by all callers; null until Abre or NewxDoc runs.
        /// </summary>
        static XDocument xDoc = null;
        /// <summary>
        /// Last element found by SelectXElement or by CreateXElement's parent lookup; the getters
        /// and setters declare local variables of the same name that shadow it and leave it
        /// untouched.
        /// </summary>
        static XElement xElem = null;
        /// <summary>
        /// Last list returned by SelectXElements, read by SelectXElementId.
        /// </summary>
        static IEnumerable<XElement> xElements = null;

        public static bool Abre(string Nom)
        {
            try
            {
                // If loading throws, xDoc keeps the previously loaded document and NombreFich
                // keeps its old path.
                xDoc = XML_basics.LoadDocument(Nom);
                NombreFich = Nom;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - Open - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }

            return true;
        }
        public static bool NewxDoc()
        {
            try
            {
                // Replaces the working document with an empty one that has no root element;
                // CreateXElement with the parent "root" supplies it.
                xDoc = new XDocument();
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - Open - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
                return false;
            }

            return true;
        }


        public static void SaveToBuffer()
        {
            try
            {
                using (var memoryStream = new MemoryStream())
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings = DefaultSettings();

                    // The XmlWriter is disposed before ToArray so its buffered output is flushed
                    // into the stream; reading the stream while the writer is still open could
                    // return incomplete XML.
                    using (var xmlWriter = XmlWriter.Create(memoryStream, settings))
                    {
                        xDoc.Save(xmlWriter);
                    }

                    // The bytes are UTF-8 without a byte order mark, tab-indented with \n line
                    // ends, as set by DefaultSettings.
                    GlobalVariables.FlujoBytesXML=memoryStream.ToArray();

                }
            }
            catch (Exception ex)
            {
                // A failure here is only written to the console, and FlujoBytesXML keeps its
                // previous value.
                Console.WriteLine(ex.Message);
            }

        }
        public static void SaveToFile(string filePath)
        {
            try
            {
                // Uses XDocument.Save's own formatting, not DefaultSettings.
                xDoc.Save(filePath);
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - SaveToFile - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }
        /// <summary>
        /// Shared writer settings: UTF-8 with the byte order mark suppressed by the false argument,
        /// tab indentation, and \n line ends on every platform.
        /// </summary>
        public static XmlWriterSettings DefaultSettings()
        {
            return new XmlWriterSettings()
            {
                Encoding = new UTF8Encoding(false),
                Indent = true,
                IndentChars = "\t",
                NewLineChars = "\n"
            };
        }
        public static void SaveToFileWithSettings(string filePath)
        {
            try
            {
                // Configure the writer settings
                XmlWriterSettings settings = DefaultSettings();


                // Save the document using the configured settings
                using (XmlWriter writer = XmlWriter.Create(filePath, settings))
                {
                    xDoc.Save(writer);
                }

            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - SaveToFileWithSettings - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Saves the document passed in instead of the shared one, so xDoc is neither read nor
        /// changed.
        /// </summary>
        public static void SaveToFileWithSettings(string filePath, XDocument xdoc)
        {
            try
            {
                // Configure the writer settings
                XmlWriterSettings settings = DefaultSettings();


                // Save the document using the configured settings
                using (XmlWriter writer = XmlWriter.Create(filePath, settings))
                {
                    xdoc.Save(writer);
                }

            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - SaveToFileWithSettings - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }
        public static void SetXMLAttributeValue(string xpath, string attribName, string attribValue)
        {
            try
            {
                var xElem = XML_basics.GetSingleElement(xDoc, xpath, "", "");
                // A missing element is reported as a warning, and the document is left as it was.
                if (xElem != null)
                {
                    // A null attribValue removes the attribute; otherwise the attribute is added
                    // or overwritten.
                    xElem.SetAttributeValue(attribName, attribValue);
                }
                else
                {
                    CentralConsoleAndErrorManager.ThrowWarning(
                        "fileXML - SetXMLAttributeValue -  : Element not found " + xpath);
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - SetXMLAttributeValue - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        public static string SetXMLElementValue(string xpath, string Value)
        {
            try
            {
                // With no null check, a missing element makes the Value assignment throw, which
                // the catch reports. Assigning Value replaces all child nodes of the element with
                // that text.
                var xElem = XML_basics.GetSingleElement(xDoc, xpath, "", "");
                xElem.Value = Value;
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - SetXMLElementValue - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
            }
            // The return value is always empty, so it says nothing about success.
            return "";
        }
        public static string GetXMLElementValue(string xpath, out string Value)
        {
            // The result comes back through Value, which stays empty if the element is missing or
            // the lookup fails.
            Value = string.Empty;
            try
            {
                var xElem = XML_basics.GetSingleElement(xDoc, xpath, "", "");
                if (xElem != null)
                {
                    Value = xElem.Value;
                }
                else
                {
                    CentralConsoleAndErrorManager.ThrowExceptionDeveloper("Element " + xpath+" not found in xml file ");
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - GetXMLElementValue - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
            }

            // Always returns null; only the out parameter carries data.
            return null;
        }

        public static XElement GetXMLElement(string xpath)
        {
            XElement xElem = null;

            try
            {
                // Returns null both when nothing matches and when the lookup throws.
                xElem = XML_basics.GetSingleElement(xDoc, xpath, "", "");
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper($"Exception searching for element {xpath}. "+
                    ex.Message + "\r\n" + ex.StackTrace);
            }

            return xElem;
        }
        public static string GetXMLAttributeValue(string xpath, string attribName, out string Value)
        {
            // Value stays empty when the element or the attribute is missing. Here attributes are
            // matched by full name without a namespace, unlike the local-name match in
            // SelectXElementId.
            Value = string.Empty;
            try
            {
                var xElem = XML_basics.GetSingleElement(xDoc, xpath, "", "");
                if (xElem == null)
                {
                    CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - GetXMLAttributeValue -  xpath <" + xpath + "> not found.r\n");
                }
                else
                {
                    var attr = xElem.Attribute(attribName);
                    if (attr == null)
                    {
                        CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - GetXMLAttributeValue -  xpath <" + xpath + "> XAttribute <" + attribName+"> not found.r\n");
                    }
                    else
                    {
                        Value = attr.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - GetXMLAttributeValue - Exception" +
                                                                      " : " + ex.Message + " xpath <"+ xpath+">\r\n" + ex.StackTrace);
            }

            // Always returns an empty string; the value travels through Value.
            return "";
        }
        public static string SelectXElement(string xpathParent)
        {
            try
            {
                // Stores the match in the shared xElem, overwriting what CreateXElement left
                // there.
                xElem = XML_basics.GetSingleElement(xDoc, xpathParent, "", "");
                if (xElem == null)
                {
                    CentralConsoleAndErrorManager.ThrowWarning(
                        "fileXML - SelectXElement -  : Element not found " + xpathParent);
                }
                else
                {
                    // The element is returned as its serialized XML text, children included.
                    return xElem.ToString();
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - SelectXElement - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
            }

            return string.Empty;
        }
        public static string SelectXElements(string xpathParent)
        {
            int nElems = 0;
            try
            {
                // The list is kept for SelectXElementId even if counting fails afterwards.
                xElements = XML_basics.GetElementList(xDoc, xpathParent, "", "");
                if (xElements == null)
                {
                    CentralConsoleAndErrorManager.ThrowWarning(
                        "fileXML - SelectXElement -  : Element not found " + xpathParent);
                }
                else
                {
                    // Counts the child elements of all matched elements together, not the matches
                    // themselves: one matched parent with three children gives "3".
                    nElems= xElements.Elements().Count();
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - SelectXElement - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
            }

            // The count is returned as text; "0" means no children, no match or a failed lookup.
            return nElems.ToString();
        }
        public static string SelectXElementId(ushort id, string attrib)
        {
            string sVal = string.Empty;
            try
            {
                // id indexes the same combined child list that SelectXElements counted, and an id
                // equal to or beyond the count returns an empty string. If SelectXElements never
                // ran, xElements is null, and the exception Elements throws is reported by the
                // catch.
                if (xElements.Elements().Count() > id)
                {
                    XElement xFind =  xElements.Elements().ElementAt(id);

                    // Matches by local name, ignoring namespaces; SingleOrDefault throws if two
                    // attributes share that local name, and the catch reports it.
                    var result = xFind.Attributes()
                        .SingleOrDefault(att => att.Name.LocalName == attrib);

                    if (result != null)
                    {
                        sVal = result.Value;
                    }
                }

             
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - SelectXElement - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
            }

            return sVal;
        }
        public static string CreateXElement(string xpathParent, string nameElement, string[,] attribxml = null)
        {
            XElement newV = null;
            try
            {

                // attribxml has one row per attribute, with column 0 the name and column 1 the
                // value: {{"id","1"},{"type","INT"}} yields <nameElement id="1" type="INT" />.
                if (attribxml != null)
                {

                    XAttribute[] atts = new XAttribute[attribxml.GetLength(0)];
                    for (int z = 0; z < attribxml.GetLength(0); z++)
                    {
                        atts[z] = new XAttribute(attribxml[z, 0], attribxml[z, 1]);
                    }

                    newV = new XElement(nameElement, atts);
                }
                else
                {
                    newV = new XElement(nameElement);
                }

                // The exact text "root" adds the element directly to the document. An XDocument
                // allows only one root element, so adding a second one throws and is reported by
                // the catch.
                if (string.Compare(xpathParent, "root") == 0)
                {
                    xDoc.Add(newV);
                }
                else
                {

                    
                    // Any other path is looked up, and the result is kept in the shared xElem.
                    xElem = XML_basics.GetSingleElement(xDoc, xpathParent, "", "");
                    if (xElem != null)
                    {
                        xElem.Add(newV);
                    }
                    else
                    {
                        CentralConsoleAndErrorManager.ThrowWarning(
                            "fileXML - SetXMLAttributeValue -  : Element not found " + xpathParent);
                    }
                }
            }
            catch (Exception ex)
            {
                CentralConsoleAndErrorManager.ThrowExceptionDeveloper("fileXML - SetXMLAttributeValue - Exception" +
                                                                      " : " + ex.Message + "\r\n" + ex.StackTrace);
            }

            // Returns the new element's XML only if it ended up inside a document; an unknown
            // parent or a failure yields an empty string.
            return newV?.Document != null ? newV.ToString() : string.Empty;
        }
    }
}
