using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Operators;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Modela los datos de PLs
    /// </summary>
    [System.Serializable]
    public class ProgrammableLogic : DataUnit
    {
        #region Propiedades y accesors
        [System.Xml.Serialization.XmlAttribute("edittool")]
        public string EditTool { get; set; }

        [System.Xml.Serialization.XmlAttribute("toolversion")]
        public string ToolVersion { get; set; }

        [System.Xml.Serialization.XmlAttribute("projectname")]
        public string ProjectName { get; set; }

        [System.Xml.Serialization.XmlElement("ProgrammableLogicDef")]
        public ProgrammableLogicDef ProgrammableLogicDef { get; set; }
        [System.Xml.Serialization.XmlElement("Programs")]
        public Programs Programs { get; set; }
        #endregion
        #region DataUnit definition
        /// <summary>
        /// Valor para que no sea serializado
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren 
        { 
            get 
            {
                // A new empty collection on each get, so this node shows no children and anything
                // added to the result is lost.
                return new ObservableCollection<DataUnit>(Enumerable.Empty<DataUnit>());
            }
        }
        #endregion
    }

    #region Straton definition
    /// <summary>
    /// Clase principal de procesamiento de PL
    /// </summary>
    [System.Serializable]
    public class ProgrammableLogicDef
    {
        #region Straton definition
        [System.Xml.Serialization.XmlElement("SupportedOpcodes")]
        public SupportedOpcodes SupportedOpcodes { get; set; }
        [System.Xml.Serialization.XmlElement("Tasks")]
        public Tasks Tasks { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "Var_Offsets")]
        public VarOffsetsC VarOffsets { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "Var_Definition")]
        public VarDefinitionC VarDefinition { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "Variable_UserProperties")]
        public VarUserPropertiesC VarUserProperties { get; set; }
        [System.Xml.Serialization.XmlElement(ElementName = "VariableType_Conversion")]
        public Var_Type_ConversionC Var_Type_Conversion { get; set; }
        #endregion
    }

    /// <summary>
    /// Clase que almacena los offsets de los tipos de variables de Straton
    /// </summary>
    [System.Serializable]
    public class VarOffsetsC
    {
        /// <summary>
        /// Lista de Offsets
        /// </summary>
        [XmlElement(ElementName = "Offset")]
        public List<VarOffset> Offsets { get; set; }
    }

    /// <summary>
    /// Clase que almacena un offset
    /// </summary>
    [System.Serializable]
    public class VarOffset
    {
        /// <summary>
        /// Id del offset
        /// </summary>
        [XmlAttribute(AttributeName = "id")]
        public string OffsetId { get; set; }

        /// <summary>
        /// Valor del offset
        /// </summary>
        [XmlAttribute(AttributeName = "value")]
        public string OffsetValue { get; set; }

        /// <summary>
        /// Maximo de los nuevos offsets
        /// </summary>
        [XmlAttribute(AttributeName = "newnummax")]
        public string NewNumMax { get; set; }
    } 

    /// <summary>
    /// Clase que contiene los atributos y el tag de todas las variables a exportar (aquila)
    /// </summary>
    [System.Serializable]
    public class VarDefinitionC
    {
        /// <summary>
        /// Tag de todas las variables
        /// </summary>
        [XmlAttribute(AttributeName = "elementname")]
        public string VarTag { get; set; }
        /// <summary>
        /// Lista de atributos de las variables
        /// </summary>
        [XmlElement(ElementName = "attribute")]
        public List<VarAttribute> VarAttributes { get; set; }
    }

    /// <summary>
    /// Clase que contiene los atributos de usuario y el tag de todas las variables a exportar (aquila)
    /// </summary>
    [System.Serializable]
    public class VarUserPropertiesC
    {
        /// <summary>
        /// Tag de todas las propiedades de usuario en las variables
        /// </summary>
        [XmlAttribute(AttributeName = "elementname")]
        public string PropertyTag { get; set; }
        /// <summary>
        /// Lista con las propiedades de usuario en las variables
        /// </summary>
        [XmlElement(ElementName = "Property")]
        public List<VarProperty> VarProperties { get; set; }
    }

    /// <summary>
    /// Clase que contiene las equivalencias de tipos entre Straton y los tipos propios
    /// </summary>
    [System.Serializable]
    public class Var_Type_ConversionC
    {
        /// <summary>
        /// Lista de tipos
        /// </summary>
        [XmlElement(ElementName = "varType")]
        public List<VarType> VarTypes { get; set; }
    }

    /// <summary>
    /// Clase que contiene la informacion de un atributo de una variable a comunicar con Aquila
    /// </summary>
    [System.Serializable]
    public class VarAttribute
    {
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "valueRef")]
        public string ValueRef { get; set; }
        [XmlAttribute(AttributeName = "singleRef")]
        public string SingleRef { get; set; }
        [XmlAttribute(AttributeName = "fnConversion")]
        public string FnConversion { get; set; }
    }

    /// <summary>
    /// Clase que contiene la informacion de las propiedades de usuario de una variable a comunicar con Aquila
    /// </summary>
    [System.Serializable]
    public class VarProperty
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute(AttributeName = "visible")]
        public bool Visible { get; set; }
        [XmlAttribute(AttributeName = "valueRef")]
        public string ValueRef { get; set; }
        [XmlAttribute(AttributeName = "defaultValue")]
        public string DefaultValue { get; set; }
    }

    /// <summary>
    /// Clase que contiene un tipo Straton y su equivalente propio
    /// </summary>
    [System.Serializable]
    public class VarType
    {
        [XmlAttribute(AttributeName = "CymemexName")]
        public string Cymemex_Name { get; set; }
        [XmlAttribute(AttributeName = "StratonName")]
        public string Straton_Name { get; set; }
    }
    #endregion

    /// <summary>
    /// Lista de opcodes disponibles
    /// </summary>
    [System.Serializable]
    public class SupportedOpcodes
    {
        /// <summary>
        /// Lista de opcodes
        /// </summary>
        [System.Xml.Serialization.XmlElement("opcode")]
        public List<Opcode> Opcodes { get; set; }
    }

    /// <summary>
    /// Clase que almacena un opcode
    /// </summary>
    [System.Serializable]
    public class Opcode
    {
        /// <summary>
        /// Código del opcode
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// Nombre del opcode
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; }
        /// <summary>
        /// Nombre del opcode en straton
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("StratonName")]
        public string _stratonName { get; set; }
        /// <summary>
        /// Tipo de opcode
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("kind")]
        public string _kind { get; set; }
        /// <summary>
        /// Número máximo de veces que puede introducirse el opcode
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("Max")]
        public string _max { get; set; }
        /// <summary>
        /// Determina si el número máximo de veces que puede introducirse depende del tipo de la variable
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("VarTypeDependent")]
        public string _varTypeDependent { get; set; }
        /// <summary>
        /// Número mínimo de pines de input
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("minIn")]
        public string _minIn { get; set; }
        /// <summary>
        /// Número máximo de pines de input
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("maxIn")]
        public string _maxIn { get; set; }
        /// <summary>
        /// Número mínimo de pines de ouput
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("minOut")]
        public string _minOut { get; set; }
        /// <summary>
        /// Número máximo de pines de ouput
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("maxOut")]
        public string _maxOut { get; set; }

        /// <summary>
        /// Número máximo de veces que puede introducirse el opcode
        /// </summary>
        public int? Max
        {
            // A missing or non-numeric "Max" attribute gives null, meaning no limit is set, rather
            // than 0.
            get
            {
                int maxToReturn;
                if (!int.TryParse(_max, out maxToReturn))
                { 
                    return null;
                }

                return maxToReturn;
            }
        }

        /// <summary>
        /// Número mínimo de pines de input
        /// </summary>
        public int? MinIn
        {
            get
            {
                int minInToReturn;
                // The pin bounds follow the same rule: an attribute that cannot be parsed gives
                // null.
                if (!int.TryParse(_minIn, out minInToReturn))
                {
                    return null;
                }
                return minInToReturn;
            }
        }

        /// <summary>
        /// Número máximo de pines de input
        /// </summary>
        public int? MaxIn
        {
            get
            {
                int maxInToReturn;
                if (!int.TryParse(_maxIn, out maxInToReturn))
                {
                    return null;
                }
                return maxInToReturn;
            }
        }

        /// <summary>
        /// Número mínimo de pines de ouput
        /// </summary>
        public int? MinOut
        {
            get
            {
                int minOutToReturn;
                if (!int.TryParse(_minOut, out minOutToReturn))
                {
                    return null;
                }
                return minOutToReturn;
            }
        }

        /// <summary>
        /// Número máximo de pines de ouput
        /// </summary>
        public int? MaxOut
        {
            get
            {
                int maxOutToReturn;
                if (!int.TryParse(_maxOut, out maxOutToReturn))
                {
                    return null;
                }
                return maxOutToReturn;
            }
        }

        /// <summary>
        /// Determina si el número máximo de veces que puede introducirse depende del tipo de la variable
        /// </summary>
        public bool VarTypeDependent
        {
            get
            {
                bool maxToReturn;
                // Only "true"/"false" in any case parse; missing or other text gives false.
                if (!bool.TryParse(_varTypeDependent, out maxToReturn))
                {
                    return false;
                }
                return maxToReturn;
            }
        }

        public string Kind
        {
            get
            {
                // A null attribute is replaced with "" in the backing field, so later
                // serialization writes kind="" instead of leaving the attribute out.
                if (string.IsNullOrEmpty(_kind))
                {
                    _kind = "";
                }
                return _kind;
            }

        }

        public string StratonName
        {
            get
            {
                // Same as Kind: null becomes "", and the stored value changes too.
                if (string.IsNullOrEmpty(_stratonName))
                {
                    _stratonName = "";
                }
                return _stratonName;
            }
        }
    }

    /// <summary>
    /// Lista de tareas
    /// </summary>
    [System.Serializable]
    public class Tasks
    {
        /// <summary>
        /// Lista de tareas
        /// </summary>
        [System.Xml.Serialization.XmlElement("Task")]
        public List<Task> Tareas { get; set; }
    }

    /// <summary>
    /// Clase que contiene la información de una tarea
    /// </summary>
    [System.Serializable]
    public class Task
    {
        /// <summary>
        /// Id de la tarea
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("id")]
        public string Id { get; set; }
        /// <summary>
        /// IDTask
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("idStraton")]
        public string IdStraton { get; set; }

        /// <summary>
        /// Nombre de la tarea
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Descripción de la tarea
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// Prioridad de la tarea
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("priority")]
        public string Priority { get; set; }
    }

    /// <summary>
    /// Clase que almacena la info a guardar de los programas del PL
    /// </summary>
    [System.Serializable]
    public class Programs
    {
        /// <summary>
        /// Id del elemento, fijado en el constructor
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Lista de POUs del programa
        /// </summary>
        [System.Xml.Serialization.XmlElement("pou")]
        public List<Pou> Pous { get; set; }

        /// <summary>
        /// ctor
        /// </summary>
        public Programs()
        {
            // Set in the constructor, so deserialization overwrites it only when the XML has an id
            // attribute.
            Id = "Programs";
        }
    }
}
