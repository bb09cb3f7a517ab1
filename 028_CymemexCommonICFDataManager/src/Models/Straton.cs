using System;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Operators;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Project program unit; the parameterless constructor is for XmlSerializer and leaves every
    /// field null.
    /// </summary>
    [Serializable]
    public class Pou
    {
        public Pou()
        {
        }

        /// <summary>
        /// Nombre del programa
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("name")]
        public string _name;

        /// <summary>
        /// Only the _name field is serialized, so names read from XML skip this cleanup.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Name
        {
            get
            {
                return _name;
            }
            // Each run of characters that are not ASCII letters or digits becomes one "_"; for
            // example, "My PL-2" becomes "My_PL_2".
            set
            {
                // Reemplazar caracteres no alfanuméricos por un guion bajo
                _name = System.Text.RegularExpressions.Regex.Replace(value, "[^a-zA-Z0-9]+", "_");

                // Chequear que no empiece por un número
                int number = 0;
                // A leading digit gets "_" put in front; for example, "2nd" becomes "_2nd". An
                // empty name throws at Substring, and a null value throws in Regex.Replace.
                if (Int32.TryParse(_name.Substring(0, 1), out number))
                {
                    // En ese caso, añadirle un guion bajo al principio
                    _name = "_" + _name;
                }
            }
        }

        /// <summary>
        /// Tipo del programa
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("kind")]
        public string Kind { get; set; }

        /// <summary>
        /// Periodo con el que se ejecutará la tarea
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("period")]
        public string Period { get; set; }

        /// <summary>
        /// Fase de la tarea
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("phase")]
        public string Phase { get; set; }

        /// <summary>
        /// Lenguaje del programa
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("lge")]
        public string Lge { get; set; }

        /// <summary>
        /// Color de la tarea
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("color")]
        public string Color { get; set; }

        /// <summary>
        /// Descripción de la tarea
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("desc")]
        public string Desc { get; set; }

        /// <summary>
        /// Carpeta de destino
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("folder")]
        public string Folder { get; set; }

        /// <summary>
        /// Stored only when set; reading Ztask gives "4" while _ztask is null, but nothing is
        /// written to XML until it is set.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("ztask")]
        public string _ztask;
        /// <summary>
        /// Identificador de la tarea en el ICF
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Ztask
        {
            get
            {
                if (_ztask != null)
                {
                    return _ztask;
                }
                else
                {
                    return "4";
                }
            }
            set
            {
                _ztask = value;
            }
        }

        /// <summary>
        /// Grupo de variables del programa
        /// </summary>
        [System.Xml.Serialization.XmlElement("vargroup")]
        public VarGroup vargroup { get; set; }

        /// <summary>
        /// Definiciones específicas del programa
        /// </summary>
        [System.Xml.Serialization.XmlElement("defines")]
        public Defines Defines { get; set; }

        /// <summary>
        /// Fuente gráfica de la lógica que implementa la POU
        /// </summary>
        [System.Xml.Serialization.XmlElement("sourceFBD")]
        public sourceFBD SourceFBD { get; set; }

        /// <summary>
        /// Código encriptado a guardar
        /// </summary>
        [System.Xml.Serialization.XmlElement("cryptcode")]
        public string Cryptcode { get; set; }

        /// <summary>
        /// Diccionario
        /// </summary>
        [System.Xml.Serialization.XmlElement("srcdic")]
        public string Srcdic { get; set; }

        /// <summary>
        /// Constructor de POU, rellena el nombre, el tipo y los valores por defecto
        /// </summary>
        /// <param name="name">Nombre de la POU</param>
        public Pou(string name)
        {
            // Goes through the Name setter, so the name is cleaned up. The defaults are a program
            // in FBD with period "1" and phase "0".
            this.Name = name;
            this.Kind = "program";
            this.Period = "1";
            this.Phase = "0";
            this.Lge = "FBD";
            this.SourceFBD = new sourceFBD();
        }

        /// <summary>
        /// Crea variables para los bloques de tipo FB siguiendo la norma que se va a hacer en Straton.
        /// Únicamente las añade en el grupo de variables
        /// </summary>
        public void AddVarsForFBOpcodes()
        {
            // The LOCAL variable group is created on demand, named after the POU.
            if (vargroup == null)
            {
                vargroup = new VarGroup(Name, "LOCAL");
            }

            // Needs SourceFBD and its FBDList to be set. Calling this twice adds the variables
            // again.
            foreach (FBDbox fbdbox in SourceFBD.FBDList.OfType<FBDbox>().Where(fbdbox => fbdbox.Kind == "FB"))
            {
                // The instance name is the lowercased block type followed by the block Id; for
                // example, type "TON" with Id "7" gives "ton7". The box is then pointed at that
                // instance.
                string name = fbdbox.Type.ToLower() + fbdbox.Id;
                vargroup.Vars.Add(new StratonVar(name, fbdbox.Type));
                fbdbox.Inst = name;
            }
        }
    }    

    /// <summary>
    /// Definiciones en fuente C de una POU
    /// </summary>
    [Serializable]
    public class Defines
    {
        /// <summary>
        /// Nombre de la declaración
        /// </summary>
        [System.Xml.Serialization.XmlAttribute(AttributeName = "name")]
        public string DefName { get; set; }
    }
}
