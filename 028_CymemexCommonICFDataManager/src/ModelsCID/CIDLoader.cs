/*
 * Loads SCL/CID XML files into an SCL object model and writes such a model back to disk.
 * CIDFileHandler reads the XML from a path or from an element, works out the edition from the root
 * attributes, picks the matching schema path and records the namespaces in scope at the root. It
 * can then validate against that schema and deserialize through the shared serializer. The static
 * SCL.Version2 and SCL.Version2r2 flags are set just before each deserialize or serialize call, so
 * they are shared state between loading and saving. The LoadCID overloads also report the document
 * encoding and a private-namespace prefix, which SaveCID2File can take back when writing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.XMLLibrary;
using Cymemex.Common.ICFDataManager.Models;
using Constants = Cymemex.Common.ResourceLibrary.Constants;
using Translation = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Cymemex.Common.ICFDataManager.ModelsCID
{
    public class CIDLoader
    {
        /// <summary>
        /// Built once from the base path; PostLoadOperations assigns one of these three to each
        /// handler by edition.
        /// </summary>
        private static readonly string SCLEd1SchemaPath = Constants.RutaBase + @"Schema\IEC61850\Ed1\SCL.xsd";
        private static readonly string SCLEd2SchemaPath = Constants.RutaBase + @"Schema\IEC61850\Ed2\SCL.xsd";
        private static readonly string SCLEd2R2SchemaPath = Constants.RutaBase + @"Schema\IEC61850\Ed2.1\SCL.xsd";

        public static readonly XNamespace SCLNamespace = "http://www.iec.ch/61850/2003/SCL";
        /// <summary>
        /// Created once and shared by GenerateSCL and SaveCID2File.
        /// </summary>
        public static readonly XmlSerializer SCLSerializer = new XmlSerializer(typeof(SCL));

        public class CIDFileHandler
        {

            /// <summary>
            /// Set by PostLoadOperations; Validate checks the document against whatever file this
            /// points to.
            /// </summary>
            protected string SchemaPath;

            private readonly XDocument xDocument;
            private readonly string cidPath;
            private Edition edition;

            /// <summary>
            /// Prefix-to-URI map of the namespaces in scope at the root element; LoadCID reads it
            /// to choose the private prefix.
            /// </summary>
            public IDictionary<string,string> namespaceDicco;

            public CIDFileHandler(string cidFilePath)
            {
                cidPath = cidFilePath;
                // FileShare.ReadWrite lets the file open even while another handle has it open for
                // writing.
                using (FileStream readStream = new FileStream(cidFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader reader = new StreamReader(readStream))
                    {
                        xDocument = XDocument.Load(reader);
                        // Both constructors must call this after loading, or edition, SchemaPath
                        // and namespaceDicco stay unset.
                        PostLoadOperations();
                    }
                }
            }

            public CIDFileHandler(XElement sclXElement)
            {
                xDocument = new XDocument(sclXElement);
                PostLoadOperations();
            }

            /// <summary>
            /// The edition has to be known first because the schema path is chosen from it.
            /// </summary>
            private void PostLoadOperations()
            {
                edition = CheckEdition();
                switch (edition)
                {
                    case Edition.Ed2R2:
                        {
                            SchemaPath = SCLEd2R2SchemaPath;
                            break;
                        }
                    case Edition.Ed2:
                        {
                            SchemaPath = SCLEd2SchemaPath;
                            break;
                        }
                    // Ed1 and any other value fall through to the edition 1 schema.
                    default:
                        {
                            SchemaPath = SCLEd1SchemaPath;
                            break;
                        }
                }
                FillNamespaceDicco();
            }

            private Edition CheckEdition()
            {
                // Names are unqualified XNames, so only attributes with no namespace match.
                XAttribute versionAttr = xDocument.Root.Attributes().SingleOrDefault(at => at.Name == "version");
                XAttribute revisionAttr = xDocument.Root.Attributes().SingleOrDefault(at => at.Name == "revision");
                XAttribute releaseAttr = xDocument.Root.Attributes().SingleOrDefault(at => at.Name == "release");
                // Example: version="2007" revision="B" with no release gives Ed2; the same plus
                // release="1" gives Ed2R2; revision="A" or a missing version gives Ed1.
                if (versionAttr != null && revisionAttr != null && versionAttr.Value == "2007" && revisionAttr.Value == "B")
                {
                    if (releaseAttr == null)
                    {
                        return Edition.Ed2;
                    }
                    return Edition.Ed2R2;
                }
                return Edition.Ed1;
            }

            public XDocument XDocument
            {
                get { return xDocument; }
            }

            public void FillNamespaceDicco()
            {
                XPathNavigator nav = xDocument.CreateNavigator();
                // Moves the navigator onto the root element so that its own namespace declarations
                // are in scope.
                nav.MoveToFollowing(XPathNodeType.Element);
                // XmlNamespaceScope.All also includes the built-in xml prefix.
                namespaceDicco = nav.GetNamespacesInScope(XmlNamespaceScope.All);
            }

            public bool Validate()
            {
                var schVal = new XmlSchemaValidator();
                // On failure the error text is shown to the user or logged, and the method returns
                // false.
                if (!schVal.ValidXmlDoc(xDocument, SchemaPath))
                {
                    // In GUI mode the message box is marshalled onto the application dispatcher;
                    // in CLI mode the error is recorded as fatal instead.
                    if (!ResourceLibrary.GlobalVariables.CLIMode)
                    {
                        ResourceLibrary.GlobalVariables.GetAppDispatcher().InvokeIfRequired(() =>
                            MessageBox.Show(System.Windows.Application.Current.MainWindow, schVal.ValidationError, Translation.Traduccion("ErrorMsgSchemaValidationError"))
                            , System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    else
                    {
                        CentralConsoleAndErrorManager.AddErrorCLIMode(Translation.Traduccion("ErrorMsgSchemaValidationError") + "\r\n" + schVal.ValidationError, CentralConsoleAndErrorManager.ErrorType.FatalError);
                    }
                    return false;
                }
                return true;
            }

            public SCL GenerateSCL()
            {
                try
                {
                    // Sets the static flags from the detected edition before deserializing: Ed2R2
                    // sets both flags, Ed2 sets only Version2.
                    SCL.Version2 = edition == Edition.Ed2 || edition == Edition.Ed2R2;
                    SCL.Version2r2 = edition == Edition.Ed2R2;

                    using (XmlReader reader = xDocument.CreateReader())
                    {
                        var scl = (SCL) SCLSerializer.Deserialize(reader);
                        return scl;
                    }
                }
                catch (InvalidOperationException ex)
                {
                    string msg = Translation.Traduccion("OpeningCIDError") + Constants.NewLineLineFeedString + ex.Message;
                    // The inner exception usually carries the specific cause from XmlSerializer,
                    // so its message is appended when present.
                    if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                    {
                        msg += ": " + ex.InnerException.Message;
                    }
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, msg);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, Translation.Traduccion("OpeningCIDError") + Constants.NewLineLineFeedString + ex.Message);
                }
                // Reached only after a failure message has been shown; callers must handle the
                // null.
                return null;
            }
        }

        public enum Edition
        {
            Ed1,
            Ed2,
            Ed2R2
        }

        /// <summary>
        ///     Load CID from file path String
        /// </summary>
        public static SCL LoadCID(string cidFilePath, bool validate = true)
        {
            // Passing null lets the prefix be chosen from the document's namespaces.
            String encoding = null;
            String cymemexNamespacePrefix = null;
            return LoadCID(cidFilePath, ref encoding, ref cymemexNamespacePrefix, validate);
        }

        public static void LoadCID(string cidFilePath, IED targetIED)
        {
            String encoding = null;
            String cymemexNamespacePrefix = null;
            // Validation is forced here, and the detected prefix is stored on the IED so it can be
            // used again when saving.
            targetIED.RelatedSCL = LoadCID(cidFilePath, ref encoding, ref cymemexNamespacePrefix, true);
            targetIED.CymemexNamespacePrefixSCL = cymemexNamespacePrefix;
        }

        public static SCL LoadCID(string cidFilePath, ref string encoding, ref string cymemexNamespacePrefix, bool validate = true)
        {
            // A null or empty path returns null without touching the file system.
            if (string.IsNullOrEmpty(cidFilePath))
            {
                return null;
            }
            try
            {
                var reader = new CIDFileHandler(cidFilePath);
                // With validate false the schema check is skipped; a failed validation falls
                // through and returns null.
                if (!validate || reader.Validate())
                {
                    XDocument xDocument = reader.XDocument;
                    if (xDocument.Declaration == null)
                    {
                        // With no XML declaration, this stores the UTF-8 display name instead of a
                        // declared encoding value.
                        encoding = Encoding.UTF8.EncodingName;
                    }
                    else
                    {
                        // This can be null when the declaration omits the encoding attribute.
                        encoding = xDocument.Declaration.Encoding;
                    }
                    // A prefix passed in by the caller is kept; otherwise "cymemex" wins over
                    // "eziv" when both are declared, and it stays null if neither is.
                    if (cymemexNamespacePrefix == null)
                    {
                        if (reader.namespaceDicco.ContainsKey("cymemex"))
                        {
                            cymemexNamespacePrefix = "cymemex";
                        }
                        else if (reader.namespaceDicco.ContainsKey("eziv"))
                        {
                            cymemexNamespacePrefix = "eziv";
                        }
                    }
                    return reader.GenerateSCL();
                }
            }
            catch (Exception e)
            {
                // Any load error is passed to the central error manager; null is returned if
                // control comes back.
                CentralConsoleAndErrorManager.ThrowException(e.Message);
            }
            return null;
        }

        public static bool SaveCID2File(IED ied, String cidFilePath, bool disablePrivates = false)
        {
            // Saves with the default encoding constant, not the encoding reported when the file
            // was loaded.
            return SaveCID2File(ied.RelatedSCL, cidFilePath, Constants.DefaultEncodingTxt, ied.CymemexNamespacePrefixSCL, disablePrivates);
        }

        public static bool SaveCID2File(SCL refSCL, String cidFilePath, String encoding, String cymemexNsPrefix, bool disablePrivates = false)
        {
            try
            {
                var ns = new XmlSerializerNamespaces();
                // An empty prefix makes the SCL namespace the default namespace of the output.
                ns.Add("", SCLNamespace.NamespaceName);
                // The private prefix is declared at the root only when privates are enabled and
                // the per-private namespace option is off; a null or unrecognised prefix adds
                // nothing.
                if(!disablePrivates && !ApplicationOptionsManager.Options.DinOpts.AddCYMEMEXNamespacePerPrivate)
                {
                    switch (cymemexNsPrefix)
                    {
                        case "cymemex":
                            {
                                ns.Add(cymemexNsPrefix, "www.cymemex.example");
                                break;
                            }
                        case "eziv":
                            {
                                ns.Add(cymemexNsPrefix, "http://www.cymemex.example");
                                break;
                            }
                    }
                }
                ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                // This overwrites the header tool ID on the caller's model before saving.
                refSCL.Header.toolID = "ZIVeNetTool";
                FileStream file = new FileStream(cidFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                Encoding encod;
                // A null or empty encoding name falls back to UTF-8; an unknown name makes
                // GetEncoding throw, which is caught below.
                if (string.IsNullOrEmpty(encoding))
                {
                    encod = Encoding.UTF8;
                }
                else
                {
                    encod = Encoding.GetEncoding(encoding);
                }
                StreamWriter sw = new StreamWriter(file, encod);
                XmlWriterSettings settings = ResourceLibrary.FileParsers.fileXML.DefaultSettings();
                // The flags are taken from the model itself, not from a load-time edition; IED[0]
                // requires at least one IED.
                SCL.Version2 = refSCL.IsVersion2();
                SCL.Version2r2 = refSCL.IsVersion2r2();
                SCL.IsDynamicModel = refSCL.IED[0].IsDynamicModel();
                using (XmlWriter writer = XmlWriter.Create(sw, settings))
                {
                    // The option decides whether the writer is wrapped in XmlWriterEE or used
                    // directly.
                    if (ApplicationOptionsManager.Options.DinOpts.ForceFullClosingTagInCID)
                    {
                        SCLSerializer.Serialize(new XmlWriterEE(writer), refSCL, ns);
                    }
                    else
                    {
                        SCLSerializer.Serialize(writer, refSCL, ns);
                    }
                }
                // Disposing the XmlWriter above flushes the output before the file is closed.
                file.Close();
                return true;
            }
            catch (Exception e)
            {
                // An exception here returns false after it has been reported, and the file stream
                // may still be open.
                CentralConsoleAndErrorManager.ThrowException(e.Message);
            }
            return false;
        }
    }
}
