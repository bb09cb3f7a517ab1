/*
 * Gathers string constants for XML element and attribute names, stereotype names and data type
 * names, grouped under comments that name the XML files they come from. Because the members are
 * const, the compiler copies each value into every assembly that uses it, so a changed value
 * reaches other assemblies only after they are rebuilt. XML names are case-sensitive, so every
 * value must keep its exact spelling and capitals; several constants differ only by case. The
 * struct has no instance fields, so its constants are read as XNames.ICF without creating a value.
 */
using System;

namespace Cymemex.Common.ICFDataManager.Models
{
    public struct XNames
    {
        public const string ICF = "ICF";

        public const string IED = "IED";

        public const string INSTANCES = "Instances";

        public const string PHYINTERFACES = "PhyInterfaces";

        public const string PHYSDATABINDING = "PhysDataBinding";

        public const string CONNECTIVITYNODE = "ConnectivityNode";

        public const string CONNECTIVITYNODEPATH = "ConnectivityNodePath";

        public const string SOURCENODEPATH = "SourceNodePath";

        public const string DESTNODEPATH = "DestNodePath";

        public const string TERMINALPATH = "TerminalPath";

        public const string LOGICIFPATH = "LogicIFPath";

        public const string IFSUBTYPE = "IFSubType";

        public const string ALIAS = "Alias";

        public const string GRAPHICDESIGN = "GraphicDesign";

        public const string FEATURES = "Features";

        /// <summary>
        /// The name is shortened, but the value spells out HierarchyGridFeatures;
        /// HIERARCHYGRIDFEATURESTYPE further down holds this same text followed by Type.
        /// </summary>
        public const string HGRIDFEATURES = "HierarchyGridFeatures";

        public const string INFO = "Info";

        public const string DATAGROUP = "DataGroup";

        public const string RESOURCES = "Resources";

        public const string DEVICEPREFERENCES = "DevicePreferences";

        public const string RESOURCEGROUP = "ResourceGroup";

        public const string REFERENCEGROUP = "ReferenceGroup";

        public const string REFERENCES = "References";

        public const string HMI = "HMI";

        public const string SVG = "SVG";

        public const string SLDIAGRAM = "SLDiagram";

        public const string GRAPHICALDIAGRAMS = "GraphicalDiagrams";

        public const string PANELS = "Panels";

        /// <summary>
        /// The name is plural, but the value is the singular PanelDef.
        /// </summary>
        public const string PANELSDEF = "PanelDef";

        public const string SCREENDEF = "ScreenDef";

        public const string SIPCO = "SIPCO";

        public const string SIPCODEF = "SIPCODef";

        /// <summary>
        /// Unlike the other constants, this name keeps the mixed case of its value, SLDsList.
        /// </summary>
        public const string SLDsList = "SLDsList";

        public const string ACCESSORIES = "Accessories";

        /// <summary>
        /// The value is ProgrammableLogic, which does not match the short name LOGIC, so search by
        /// value when tracing it in XML.
        /// </summary>
        public const string LOGIC = "ProgrammableLogic";       

        /// <summary>
        /// Differs from COMMS further down, whose value is the all-uppercase COMMS.
        /// </summary>
        public const string COMMUNICATION = "Communication";

        public const string COMMS_CONNECTIONS = "Connections";

        public const string COMMS_LOGICLAYOUT = "LogicLayout";

        public const string COMMS_GRAPHICLAYOUT = "GraphicLayout";

        /// <summary>
        /// The name is spelled with three Ms, COMMMS, and must be referenced that way; its value is
        /// InterfacesTypesDef.
        /// </summary>
        public const string COMMMS_INTERFACESTYPEDEF = "InterfacesTypesDef";

        public const string COMMS_INTERFACE = "Interface";
        
        

        /* XMLNames.xml */

        public const string GROUP = "Group";

        public const string RSGROUP = "RsGroup";

        public const string COMPLEXITEM = "ComplexItem";

        public const string ITEM = "Item";

        /// <summary>
        /// The name is ATRIB, but the value is Attrib; ATTRIBTYPE further down holds Attrib
        /// followed by Type.
        /// </summary>
        public const string ATRIB = "Attrib";

        public const string COMPLEXATRIB = "ComplexAttrib";

        public const string LISTCOMPLEXATRIB = "ListComplexAttrib";

        public const string DYNAMICLISTCOMPLEXATTRIB = "DynamicListComplexAttrib";

        public const string IFTYPE = "IFType";

        public const string CONNTO = "ConnTo";

        public const string WIRESHAPE = "WireShape";

        public const string WIDTH = "Width";
        
        public const string COLOUR = "Colour";

        public const string SHAPE = "Shape";

        /// <summary>
        /// Here the name and the value are identical, IEC61850Config.
        /// </summary>
        public const string IEC61850Config = "IEC61850Config";
            
        public const string CDCS = "CDCS";

        /// <summary>
        /// The name is spelled DINAMIC, while the value is spelled DynamicModellingInfo.
        /// </summary>
        public const string DINAMICMODELLINGINFO = "DynamicModellingInfo";

        public const string PREDEFINEDDOIS = "PredefinedDOIs";
            
        public const string USERDOIS = "UserDOIs";

        public const string MAPPINGSETTINGS = "MappingSettings";
            
        public const string SPECIALLNS = "SpecialLNs";            
            
        public const string SPECIALDOS = "SpecialDOs"; 
            
        public const string SPECIALDAS = "SpecialDAs";            

        public const string LN = "LN";

        public const string DOI = "DOI";            
            
        public const string DAI = "DAI";

        public const string DO = "DO";
            
        public const string DA = "DA";
            
        public const string LNCLASS = "lnClass";           
            
        public const string MANDATORY = "mandatory";
            
        public const string UNSUPPORTED = "unsupported";
            
        public const string CONFIGURABLE = "configurable";
            
        /// <summary>
        /// The name ZIVCDC and its value "cymemexCDC" differ; the files contain only the value.
        /// </summary>
        public const string ZIVCDC = "cymemexCDC";
            
        public const string OPTIONAL = "optional";
            
        public const string COMMS = "COMMS";
        
        public const string NOIED = "NOIED";

        public const string NAME = "name";

        public const string ID = "id";

        public const string INTID = "intId";

        public const string DESC = "desc";

        /// <summary>
        /// The value is ValidDesc, not a form of the name DESCCONSTRAIN.
        /// </summary>
        public const string DESCCONSTRAIN = "ValidDesc";

        public const string STEREOTYPE = "stereotype";

        public const string GENERICDESC = "genericDesc";

        public const string VALUE = "Value"; //default atrib

        public const string DEFAULTVALUE = "defaultValue";

        public const string CONFIG = "config";

        public const string SCLCONV = "sclconv";

        public const string MODELTYPE = "modeltype";

        public const string MODELFAMILY = "modelFamily";

        public const string LABEL = "label";

        public const string STRATONNAME = "StratonName";

        public const string KIND = "kind";

        /// <summary>
        /// The value is capitalised, Max, unlike minIn, maxIn, minOut and maxOut below, which start
        /// in lowercase.
        /// </summary>
        public const string MAX = "Max";

        public const string MININ = "minIn";

        public const string MAXIN = "maxIn";

        public const string MINOUT = "minOut";

        public const string MAXOUT = "maxOut";

        public const string TRANSLATABLE = "translatable";

        /// <summary>
        /// The value is lowercase references, distinct from REFERENCES, whose value begins with a
        /// capital R.
        /// </summary>
        public const string USERDOISREFERENCES = "references";

        public const string CDC = "cdc";

        /// <summary>
        /// The cases cross over: UserCDC holds uppercase CDC, while the constant named CDC holds
        /// lowercase cdc, so check the value before using either.
        /// </summary>
        public const string UserCDC = "CDC";

        /// <summary>
        /// Differs from VALUE only by its lowercase v; since matching is case-sensitive, the two
        /// select different names.
        /// </summary>
        public const string USERVALUE = "value";

        public const string VARTYPEDEPENDENT = "VarTypeDependent";

        public const string PRIORITY = "priority";

        public const string IDSTRATON = "idStraton";
        

        /* SupportedInterfaces.xml */

        public const string IEDTYPE = "IEDType";

        public const string SIPCOIMAGE = "sipcoImage";

        /// <summary>
        /// The values keep an underscore before the digit, sipcoText_1 and sipcoText_2, although
        /// the names drop it.
        /// </summary>
        public const string SIPCOTEXT1 = "sipcoText_1";

        public const string SIPCOTEXT2 = "sipcoText_2";

        public const string MANUFACTURER = "manufacturer";

        /* ZIXIEC61850Device.xml */

        public const string HEADER = "Header";
            
        public const string TEXT = "Text";

        public const string CHECKSUM = "Checksum";
            
        public const string HISTORY = "History";
            
        public const string HITEM = "Hitem";

        public const string NAMESTRUCTURE = "nameStructure";

        public const string REVISION = "revision";

        public const string VERSION = "version";

        public const string CONFIGNAME = "configName";

        public const string CONFIGVERSION = "configVersion";
        
        public const string WHAT = "what";
        
        public const string WHEN = "when";

        public const string WHO = "who";

        public const string WHY = "why";

        /* SupportedMedias.xml */

        public const string SUPPORTEDEXPORTFORMATS = "SupportedExportFormats";
        
        public const string SUPPORTEDIMPORTFORMATS = "SupportedImportFormats";

        public const string FORMAT = "Format";

        public const string TEMPLATE = "template";

        /// <summary>
        /// The value is String, not a form of the name VALOR.
        /// </summary>
        public const string VALOR = "String";

        public const string SINGLEFILE = "singleFile";

        /// <summary>
        /// The value is abbreviated to iedConfMode.
        /// </summary>
        public const string IEDCONFIGMODE = "iedConfMode";

        public const string STANDALONE = "standalone";

        public const string COMPATIBLECHECKSUMS = "compatibleChecksums";            
        
        
        /*** second version ***/

        public const string STEREOTYPES = "Stereotypes";

        /// <summary>
        /// No Resource element constant exists for this ResourceType; RESOURCES holds the plural
        /// Resources.
        /// </summary>
        public const string RESOURCETYPE = "ResourceType";

        /// <summary>
        /// Each Type constant here whose base element name appears above holds that name followed
        /// by Type: GROUP Group gives GroupType, COMPLEXITEM ComplexItem gives ComplexItemType, and
        /// ATRIB Attrib gives AttribType. The same pattern holds for RsGroup, ReferenceGroup,
        /// ResourceGroup, Item, HMIDataObject, ComplexAttrib, ListComplexAttrib,
        /// DynamicListComplexAttrib and HierarchyGridFeatures.
        /// </summary>
        public const string GROUPTYPE = "GroupType";

        public const string RSGROUPTYPE = "RsGroupType";

        public const string REFERENCEGROUPTYPE = "ReferenceGroupType";

        public const string HIERARCHYGRIDFEATURESTYPE = "HierarchyGridFeaturesType";

        public const string RESOURCEGROUPTYPE = "ResourceGroupType";

        public const string COMPLEXITEMTYPE = "ComplexItemType";

        public const string ITEMTYPE = "ItemType";

        public const string HMIDATAOBJECTTYPE = "HMIDataObjectType";

        public const string HMIDATAOBJECT = "HMIDataObject";

        /// <summary>
        /// The value SupportedHMIObjects leaves out the Data that appears in the name.
        /// </summary>
        public const string SUPPORTEDHMIDATAOBJECTS = "SupportedHMIObjects";

        /// <summary>
        /// Holds a stereotype value rather than an element name; it starts with the lowercase t
        /// also seen in the stereotypes of IDF_Constants.
        /// </summary>
        public const string IMAGESTEREOTYPE = "tImage";
            
        public const string LISTCOMPLEXATTRIBTYPE = "ListComplexAttribType";

        public const string COMPLEXATTRIBTYPE = "ComplexAttribType";

        public const string ATTRIBTYPE = "AttribType";

        public const string ENUMTYPE = "EnumType";

        public const string MSENUMTYPE = "MSEnumType";

        public const string IDENUM = "idEnum";

        public const string ENUMVAL = "EnumVal";

        /// <summary>
        /// The value is only ord, so searching XML for the constant's name will not find it.
        /// </summary>
        public const string ENUMORD = "ord";

        public const string DYNAMICENUMTYPE = "DynamicEnumType";
            
        public const string MSDYNAMICENUMTYPE = "MSDynamicEnumType";

        public const string ENUMIMAGETYPE = "EnumImageType";

        public const string GETLISTVALUES = "GetListValues";

        public const string FILTER = "filter";

        public const string FUNCTION = "Function";
            
        public const string DYNAMICLISTCOMPLEXATTRIBTYPE = "DynamicListComplexAttribType";
        
        public const string TOATTRIB = "toAttrib";
        
        public const string TRIGGER = "Trigger";
        
        public const string ADD = "Add";
        
        public const string CONSTRAINT = "constraint";
        
        public const string EVENT = "event";
        
        public const string ACTION = "action";
            
        public const string ERRORMESSAGE = "ErrorMessage";
        
        /// <summary>
        /// The value is abbreviated to par.
        /// </summary>
        public const string PARAMETER = "par";

        /// <summary>
        /// These TYPE constants hold data type names; VisString, SpecialString and MaskedVisString
        /// use mixed case, while INT, FLOAT and BOOLEAN are all uppercase.
        /// </summary>
        public const string TYPESTRING = "VisString";


        public const string TYPESPECIALSTRING = "SpecialString";

        public const string TYPEPASSW = "MaskedVisString";

        public const string TYPEINT = "INT";

        public const string TYPEFLOAT = "FLOAT";

        public const string TYPEBOOL = "BOOLEAN";    
        
        public const string APPOPTIONS = "AppOptions";

        public const string IMPORT = "Import";

        public const string REMOVE = "Remove";

        public const string CONDITION = "condition";

        /// <summary>
        /// The value is abbreviated to Elem.
        /// </summary>
        public const string ELEMENT = "Elem";

        public const string OBJREF = "objRef";

        public const string WIZARDTEMPLATE = "WizardTemplate";
    }
}
