/*
 * Hosts the IEC data-model editor inside a Prism shell and checks edited objects against the SCL
 * schemas. Initialize builds one MainViewModel shared by two views and places them in the document
 * and navigation regions. When an IECModellingEvent arrives with an IED, Launch loads its NSD
 * data, reloads and compiles the schema set, fills the view model and brings the editor views
 * forward; Close switches the regions back. ValidateElement and ValidateAttribute serialize an
 * object to XML and validate it against a compiled schema type, reporting through the shared
 * static validationMessage.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.Interfaces;
using Cymemex.Common.ResourceLibrary;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using IECDynamicModel.Views;
using IECDynamicModel.ViewModels;
using System.Windows;
using static Cymemex.Common.ResourceLibrary.Constants;
using Cymemex.Common.ICFDataManager.Models;
using Xceed.Wpf.Toolkit;

namespace IECDynamicModel
{
    /// <summary>
    /// Prism loads the module under this name; the class also serves as the validator handed to
    /// MainViewModel.
    /// </summary>
    [Module(ModuleName = "IECDynamicModelModule")]
   public class IECDynamicModelModule : IModule, IModulePresentation
   {
        /// <summary>
        /// Target namespace for all eight schema files, and the default namespace written during
        /// serialization so elements land in it.
        /// </summary>
        private const string SclNamespace = "http://www.iec.ch/61850/2003/SCL";

        private readonly IEventAggregator eventAggregator;
        private readonly IRegionManager regionManager;
        private HideMenuBarEvent hideMenuBarEvent;
        private IRegion mainRegion;
        private IRegion navigationRegion;

        private MainViewModel mainVM;
        private PredefinedDMView predefinedDMView;
        private UserDefinedDMView userDefinedDMView;

        //XSD schemas
        private XmlSchemaSet schemaSet;
        /// <summary>
        /// Maps the names of top-level simple and complex schema types to their definitions; stays
        /// empty until the first successful Launch, so validation before then returns "Unknown
        /// element type".
        /// </summary>
        Dictionary<string, XmlSchemaObject> schemeObjectsDictionary = new Dictionary<string, XmlSchemaObject>();
        /// <summary>
        /// Static because the static validation handler writes it; only the latest message
        /// survives.
        /// </summary>
        private static string validationMessage;

        /// <summary>
        /// The subscription keeps a strong reference to this module and runs Launch on the UI
        /// thread.
        /// </summary>
        public IECDynamicModelModule()
        {

            this.eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            this.regionManager = UnitySingleton.Container.Resolve<IRegionManager>();
            this.hideMenuBarEvent = eventAggregator.GetEvent<HideMenuBarEvent>();

            this.eventAggregator.GetEvent<IECModellingEvent>().Subscribe(this.Launch, ThreadOption.UIThread, true);

            //XSD Schemes
            schemeObjectsDictionary = new Dictionary<string, XmlSchemaObject>();
            schemaSet = new XmlSchemaSet();
        }
        /// <summary>
        /// Both regions must already exist; a missing key becomes a UserMessageException instead of
        /// a KeyNotFoundException.
        /// </summary>
        public void Initialize()
        {
            try
            {
                this.mainRegion = this.regionManager.Regions["DocumentRegion"];
                this.navigationRegion = this.regionManager.Regions["NavigationRegion"];
            }
            catch (KeyNotFoundException kex)
            {
                throw new UserMessageException("Region not found.", kex);
            }

            mainVM = new MainViewModel(this)
            {
                iecObjectConfigEvent = this.eventAggregator.GetEvent<IECObjectConfigEvent>(),
                iecDataRefreshEvent = this.eventAggregator.GetEvent<IECDataRefreshEvent>()
            };
            this.predefinedDMView = new PredefinedDMView(mainVM);
            this.navigationRegion.Add(predefinedDMView);

            this.userDefinedDMView = new UserDefinedDMView(mainVM);
            this.mainRegion.Add(userDefinedDMView);
        }

        /// <summary>
        /// Any payload that is not an IED is ignored without a message.
        /// </summary>
        private void Launch(object ied)
        {
            IED iedSeleccionado = ied as IED;

            if (iedSeleccionado == null)
                return;
        
            // Steps run in order and share one catch, so a failure such as a missing schema file
            // shows its message and leaves the views unswitched.
            try
            {
                NSDInfo.LoadNSD(iedSeleccionado);
                NSDInfo.ApplyIEC61850Config(iedSeleccionado);
                //XSD Schemes
                InitializeSchemeSet();


                mainVM.LoadData(iedSeleccionado);

                // Publishes false here and true in Close, bracketing the modelling session for
                // subscribers.
                hideMenuBarEvent.Publish(false);

                navigationRegion.Activate(this.predefinedDMView);
                mainRegion.Activate(this.userDefinedDMView);

                //Activamos la vista que visualiza la tabla de Goose In
                IRegion r = regionManager.Regions["CIDDataRegion"];
                object refView = r.GetView("GooseInTree");
                r.Activate(refView);
            }
            catch (Exception ex)
            {
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Always null; the module's views live in regions rather than behind this property.
        /// </summary>
        public object View
        {
            get { return null; }
        }
        /// <summary>
        /// Brings back the views named "References" and "NavigationPaneView", which this module
        /// does not create.
        /// </summary>
        public void Close()
        {
            object dataRef = mainRegion.GetView("References");
            mainRegion.Activate(dataRef);

            object navigationView = navigationRegion.GetView("NavigationPaneView");
            navigationRegion.Activate(navigationView);

            hideMenuBarEvent.Publish(true);
        }

        #region Validation
        private void InitializeSchemeSet()
        {
            // A fresh set on each Launch, so schemas are reloaded from disk; Compile throws on a
            // broken schema, which Launch reports.
            schemaSet = new XmlSchemaSet();
            string schemaFolder = Constants.RutaBase + "Schema\\IEC61850\\Ed2.1\\";
            schemaSet.Add(SclNamespace, schemaFolder + "SCL_BaseSimpleTypes.xsd");
            schemaSet.Add(SclNamespace, schemaFolder + "SCL_BaseTypes.xsd");
            schemaSet.Add(SclNamespace, schemaFolder + "SCL_Communication.xsd");
            schemaSet.Add(SclNamespace, schemaFolder + "SCL_DataTypeTemplates.xsd");
            schemaSet.Add(SclNamespace, schemaFolder + "SCL_Enums.xsd");
            schemaSet.Add(SclNamespace, schemaFolder + "SCL_IED.xsd");
            schemaSet.Add(SclNamespace, schemaFolder + "SCL_Substation.xsd");
            schemaSet.Add(SclNamespace, schemaFolder + "SCL.xsd");
            schemaSet.Compile();

            // Add throws on a duplicate name, so two schemas defining the same type name make
            // Launch fail.
            schemeObjectsDictionary.Clear();
            foreach (XmlSchema schema in schemaSet.Schemas())
            {
                foreach (XmlSchemaObject schemaType in schema.Items)
                {
                    // Exact type comparison: elements, groups and attribute groups are not stored.
                    if (schemaType.GetType() == typeof(XmlSchemaSimpleType))
                    {   //SimpleType
                        XmlSchemaSimpleType simpleType = (XmlSchemaSimpleType)schemaType;
                        schemeObjectsDictionary.Add(simpleType.Name, simpleType);
                    }
                    if (schemaType.GetType() == typeof(XmlSchemaComplexType))
                    { //ComplexType
                        XmlSchemaComplexType complexType = (XmlSchemaComplexType)schemaType;
                        schemeObjectsDictionary.Add(complexType.Name, complexType);
                    }
                }
            }
        }
        /// <summary>
        /// The value must be non-null, since its runtime type is read first.
        /// </summary>
        private string GetValueAsXmlString(object value)
        {
            // XML Schema booleans use lowercase, while bool.ToString gives "True" or "False",
            // which would fail validation. Other types are formatted with the invariant culture,
            // so a value of 1.5 always comes out as "1.5".
            if (value.GetType() == typeof(bool))
            {
                return value.ToString().ToLower();
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Finds the schema type named like the element's full CLR type name, serializes the
        /// element, parses the text and validates the root against that type. Returns true only
        /// when schema info reports Valid; errMsg then holds whatever message the handler last
        /// stored, normally empty on success.
        /// </summary>
        public bool ValidateElement(object element, out string errMsg)
        {
            errMsg = "";
            validationMessage = "";
            XmlSchemaObject xmlSchemaObject = null;
            schemeObjectsDictionary.TryGetValue(element.GetType().ToString(), out xmlSchemaObject);
            if (xmlSchemaObject == null)
            {
                errMsg = "Unknown element type: " + element.GetType().ToString();
                return false;
            }

            // The empty prefix makes the SCL namespace the default; the other two prefixes are
            // declared on the root.
            var ns = new XmlSerializerNamespaces();
            ns.Add("", SclNamespace);
            ns.Add("eziv", "http://www.cymemex.example");
            ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

            var sb = new StringBuilder();
            using (var writer = new StringWriter(sb))
            {
                var ser = new XmlSerializer(element.GetType());
                ser.Serialize(writer, element, ns);
            }
            XElement root = XElement.Parse(sb.ToString());

            // With a handler supplied, problems are reported through it instead of thrown; passing
            // true attaches schema info so validity can be read below.
            root.Validate(xmlSchemaObject, schemaSet, SchemaValidationEventHandler, true);
            IXmlSchemaInfo info = root.GetSchemaInfo();
            errMsg = validationMessage;
            if ((info != null) && (info.Validity == XmlSchemaValidity.Valid))
            {
                
                return true;
            }
            
            return false;
        }
        /// <summary>
        /// Checks a candidate value by serializing the current element, overwriting one attribute
        /// and validating the whole element, so an unrelated invalid attribute also makes this
        /// return false. The attribute must appear in the serialized output under an unqualified
        /// name; if the serializer left it out, the result is "Unknown attribute".
        /// </summary>
        public bool ValidateAttribute(object element, string atribName, object valor, out string errMsg)
        {
            errMsg = "";
            validationMessage = "";
            XmlSchemaObject xmlSchemaObject = null;
            schemeObjectsDictionary.TryGetValue(element.GetType().ToString(), out xmlSchemaObject);
            if (xmlSchemaObject == null)
            {
                errMsg = "Unknown element type: " + element.GetType().ToString();
                return false;
            }

            var ns = new XmlSerializerNamespaces();
            ns.Add("", SclNamespace);
            ns.Add("eziv", "http://www.cymemex.example");
            ns.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");

            var sb = new StringBuilder();
            using (var writer = new StringWriter(sb))
            {
                var ser = new XmlSerializer(element.GetType());
                ser.Serialize(writer, element, ns);
            }
            XElement root = XElement.Parse(sb.ToString());
            XAttribute xAtrib = root.Attribute(atribName);
            if (xAtrib == null)
            {
                errMsg = "Unknown attribute: " + atribName;
                return false;
            }

            // Writes the candidate in XML form, for example true becomes "true" and the integer 3
            // becomes "3".
            xAtrib.Value = GetValueAsXmlString(valor);

            root.Validate(xmlSchemaObject, schemaSet, SchemaValidationEventHandler, true);
            IXmlSchemaInfo info = root.GetSchemaInfo();
            errMsg = validationMessage;
            if ((info != null) && (info.Validity == XmlSchemaValidity.Valid))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Errors and warnings are both stored, each overwriting the last, so a warning after an
        /// error replaces the error text.
        /// </summary>
        private static void SchemaValidationEventHandler(object sender, ValidationEventArgs e)
        {
            switch (e.Severity)
            {
                case XmlSeverityType.Error:
                    validationMessage = (e.Message);
                    break;
                case XmlSeverityType.Warning:
                    validationMessage = (e.Message);
                    break;
            }
        }
        #endregion
    }
}
