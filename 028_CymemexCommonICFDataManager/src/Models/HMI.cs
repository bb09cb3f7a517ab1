/*
 * Holds the HMI part of an ICF configuration as an XML-serializable DataUnit. Screens live in
 * several places: the HMI's own SVGs collection, the SVGs of each diagram in SLDList, and the SVGs
 * of panels, graphicalDiagrams and sipco. The lookup, ID, name and description methods walk these
 * collections with case-insensitive matching, though each method covers its own subset and
 * searches it in its own order. GetUniqueID keeps proposing candidate IDs and asks IsIDInUse about
 * each until one is free. getAllChildren builds its child list once and caches it in the inherited
 * children field, and addSLDiagram calls ResetChildren when it first creates SLDList. GeneralDef
 * pairs a model object with an id, a name and a description so that SLDs and LED pages can be
 * listed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.XMLLibrary;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Clase que almacena la información relativa a la configuración HMI del ICF actual
    /// </summary>
    [Serializable]
    public class HMI : DataUnit
    {
        /// <summary>
        /// Requerido en Channel, pero no debe ser serializado por lo tanto el tag es "Ignorar"
        /// </summary>        
        [System.Xml.Serialization.XmlIgnore]
        public List<GeneralDef> SLDsInfo;

        /// <summary>
        /// func que compara el tamaño de imágenes de dos svgs por su ID
        /// </summary>   
        [System.Xml.Serialization.XmlIgnore]
        public Func<string, string, bool> CompareSVGsSizeFunc;                            

        #region PROPIEDADES y ACCESORS
        /// <summary>
        /// With XmlElement on a collection, each HMIDataObject is written as a sibling element
        /// directly under the HMI element, with no wrapper element around them.
        /// </summary>
        [System.Xml.Serialization.XmlElement("HMIDataObject")]
        public ObservableCollection<HMIDataObject> HMIDataObjectList { get; set; }        
        [System.Xml.Serialization.XmlElement("ScreenDef")]
        public ScreenDef screenProp { get; set; }        
        [System.Xml.Serialization.XmlElement("PanelDef")]
        public PanelDef panelProp { get; set; }
        [System.Xml.Serialization.XmlElement("SIPCODef")]
        public SIPCODef sipcoProp { get; set; }
        [System.Xml.Serialization.XmlElement("SupportedHMIObjects")]
        public SupportedHMIObjects HMIDataObjectsDesc { get; set; }
        [System.Xml.Serialization.XmlElement("Features")]
        public Features Features { get; set; }
        /// <summary>
        /// Like HMIDataObjectList, each group is written as its own ReferenceGroup element with no
        /// wrapper.
        /// </summary>
        [System.Xml.Serialization.XmlElement("ReferenceGroup")]
        public ObservableCollection<ReferenceGroup> ReferenceGroups { get; set; }
        [System.Xml.Serialization.XmlElement("SLDsList")]
        public SLDsList SLDList { get; set; }
        [System.Xml.Serialization.XmlElement("Panels")]
        public Panels panels { get; set; }
        [System.Xml.Serialization.XmlElement("GraphicalDiagrams")]
        public GraphicalDiagrams graphicalDiagrams { get; set; }
        [System.Xml.Serialization.XmlElement("SIPCO")]
        public SIPCO sipco { get; set; }
        /// <summary>
        /// These are the HMI's own screens, each written as a separate SVG element. Screens that
        /// belong to SLDs, panels, graphical diagrams or SIPCO are held by those objects and not
        /// here.
        /// </summary>
        [System.Xml.Serialization.XmlElement("SVG")]
        public ObservableCollection<SVG> SVGs { get; set; }
        /// <summary>
        /// The property is typed Defs but is written under the element name Accessories, so the XML
        /// tag and the type name differ.
        /// </summary>
        [System.Xml.Serialization.XmlElement(typeof(Defs), ElementName = "Accessories")]
        public Defs Accessories { get; set; }
        #endregion

        #region Ctors

        /// <summary>
        /// clase que mantiene las opciones de la configuración
        /// </summary>
        public HMI() : base()
        {
            // Only the three collections are created here, so the foreach loops in getAllChildren
            // and IsIDInUse have something to walk on a new instance. The other sections stay
            // null, and most methods check them before use. Both delegate-style members start
            // unset, so ImageSizeAtSVGCatalogAreEqual returns true until CompareSVGsSizeFunc is
            // assigned.
            SLDsInfo = null;
            SVGs = new ObservableCollection<SVG>();
            HMIDataObjectList = new ObservableCollection<HMIDataObject>();
            ReferenceGroups = new ObservableCollection<ReferenceGroup>();
            CompareSVGsSizeFunc = null;
        }
        #endregion

        #region DataUnit definition
        /// <summary>
        /// Para facilitar el trabajo en la GUI con esta libreria se creará una lista con todos los objetos del programa embebidos
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren
        {
            // Once the list is built it is kept in children and handed back unchanged on later
            // calls. Items added to the source collections afterwards only show up once children
            // has been cleared again.
            get
            {
                // The getter gives null only when there are no screens and no Features. On a
                // constructed instance that requires SVGs to have been set to null afterwards.
                if (this.SVGs == null && this.Features == null)
                    return null;
                if (this.children == null)
                {
                    // Items are added in a fixed order: own screens, Features, reference groups,
                    // panels, graphical diagrams, SIPCO, the SLD list, and then the HMI data
                    // objects. Optional sections that are null are left out.
                    List<DataUnit> l = new List<DataUnit>();
                    foreach (SVG svg in SVGs)
                    {
                        l.Add(svg);
                    }

                    if (this.Features != null)
                    {
                        l.Add(this.Features);
                    }

                    foreach (ReferenceGroup refGroup in ReferenceGroups)
                    {
                        l.Add(refGroup);
                    }

                    if (panels != null)
                    {
                        l.Add(panels);
                    }

                    if (graphicalDiagrams != null)
                    {
                        l.Add(graphicalDiagrams);
                    }

                    if (sipco != null)
                    {
                        l.Add(sipco);
                    }

                    if (SLDList != null)
                    {
                        l.Add(SLDList);
                    }

                    foreach (HMIDataObject svg in HMIDataObjectList)
                    {
                        l.Add(svg);
                    }

                    // The gathered items are copied into a new ObservableCollection, which becomes
                    // the cached children.
                    this.children = new ObservableCollection<DataUnit>(l);
                }
                return children;
            }
        }
        #endregion

        #region crtl Svgs y SLD
        /// <summary>
        /// With no SLDList yet, the first diagram makes one under this HMI and is stored in it.
        /// </summary>
        public void addSLDiagram(SLDiagram sld)
        {
            // The diagram is added to the collection returned by SLDList.getAllChildren as well as
            // to SLDs, and its parent is set to the list, not to this HMI.
            if (SLDList != null)
            {
                // add in all children list but hides
                SLDList.getAllChildren.Add(sld);
                SLDList.SLDs.Add(sld);
                sld.Parent = SLDList;
            }
            else 
            {
                // first time
                SLDList = new SLDsList();
                SLDList.Parent = this;
                ResetChildren();
                addSLDiagram(sld);
            }            
        }

        /// <summary>
        /// Clona una propiedad <see cref="Defs"/>
        /// </summary>
        /// <param name="defs2clone">defs que se desea clonar</param>
        /// <returns>Defs, puede ser null si los datos son incorrectos</returns>
        public Defs CloneDefs(Defs defs2clone)
        {
            // The copy is made by a round trip: the object is serialized to an XmlNode and read
            // back as a new Defs. The copy therefore holds only what the XML form carries.
            System.Xml.XmlNode xn = XML_basics.SerializeObjectToXmlNode(defs2clone);
            return (Defs)XML_basics.DeSerializeXmlNodeToObject(xn, typeof(Defs));
        }
        /// <summary>
        /// Dada una lista de elementos gráficos clona el especificado
        /// </summary>
        /// <param name="org">definiciones de gráficos</param>
        /// <param name="ID">id del gráfico a clonar</param>
        /// <returns>GraphDef, puede ser null si no el org o el ID son incorrectos</returns>
        public GraphDef CloneGraphDefs(Defs org, string ID)
        {
            if (org != null) 
            {
                // The scan is linear, and the first element whose _Id equals ID ignoring case is
                // cloned by the same XML round trip. For example, ID "g1" matches an element with
                // _Id "G1". A null org or no match gives null.
                for (int i = 0; i < org.elemComp.Count; i++)
                {
                    if (String.Compare((org.elemComp[i] as GraphDef)._Id, ID, ignoreCase:true) == 0) 
                    {
                        System.Xml.XmlNode xn = XML_basics.SerializeObjectToXmlNode(org.elemComp[i]);
                        return (GraphDef)XML_basics.DeSerializeXmlNodeToObject(xn, typeof(GraphDef));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Dados dos identificadores de svgs se comprueba si sus imágenes (consideradas como icono) son del mismo tamaño, para separarlo en filas
        /// </summary>
        /// <param name="id1"></param>
        /// <param name="id2"></param>
        /// <returns> true si son imágenes de igual tamaño (datos incorrectos son true por defecto)</returns>
        public bool ImageSizeAtSVGCatalogAreEqual(string id1, string id2)
        {
            // The size check is delegated to the injected CompareSVGsSizeFunc. Without one, every
            // pair of IDs counts as equal, so callers keep the images on the same row.
            if (CompareSVGsSizeFunc == null)
            {
                // nothing to compare, true by default
                return true;
            }
            return CompareSVGsSizeFunc.Invoke(id1, id2);
        }

        /// <summary>
        /// objType picks the scope, ignoring case. "SVG" checks the IDs of the own screens, the
        /// screens of each SLD, and those of panels, graphical diagrams and SIPCO. "SLD" checks
        /// only the diagram IDs. GetUniqueID calls this repeatedly to reject taken candidates.
        /// </summary>
        public bool IsIDInUse(string ID, string objType)
        {
            if (String.Compare(objType, "SVG", ignoreCase: true) == 0)
            {
                foreach (var svg in SVGs)
                {
                    if (String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                        return true;
                }

                if (SLDList != null && SLDList.SLDs != null) 
                { 
                    foreach (var sld in SLDList.SLDs) 
                    {
                        foreach (var sldsvg in sld.SVGs)
                        {
                            if (String.Compare(sldsvg.Id, ID, ignoreCase: true) == 0)
                                return true;
                        }
                    } 
                }

                if (panels != null)
                {
                    foreach (var svg in panels.SVGs)
                    {
                        if (String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                            return true;
                    }
                }

                if (graphicalDiagrams != null)
                {
                    foreach (var svg in graphicalDiagrams.SVGs)
                    {
                        if (String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                            return true;
                    }
                }

                if (sipco != null)
                {
                    foreach (var svg in sipco.SVGs)
                    {
                        if (String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                            return true;
                    }
                }
            }
            else
                if (String.Compare(objType, "SLD", ignoreCase: true) == 0)
                {
                    if (SLDList != null && SLDList.SLDs != null)
                    {
                        foreach (var sld in SLDList.SLDs)
                        {
                            if (String.Compare(sld.ID, ID, ignoreCase: true) == 0)
                                return true;
                        }
                    }
                }
                else
                {
                    // Any other type is logged as a developer warning and reported as not in use.
                    CentralConsoleAndErrorManager.AddErrorDeveloper(
                        level: CentralConsoleAndErrorManager.ErrorType.WARNING,
                        detail: CentralConsoleAndErrorManager.ErrorDetails.DATA,
                        message: "IsIDInUse: type <" + objType + "> not found");
                    return false;
                }
            return false;
        }

        /// <summary>
        /// The method returns a count, not a flag, so 0 means the name is free. It searches the own
        /// screens, SLD screens and graphical-diagram screens, but not panels or SIPCO. Example: if
        /// the names are "Main" and "main", GetUsedNamesAtSVGs(true) yields "main" twice, and
        /// "MAIN" gives 2.
        /// </summary>
        public int IsNameInUse(string name, bool ignoreCase = true)
        {
            List<string> names = GetUsedNamesAtSVGs(ignoreCase);
            int coincidences = 0;
            for (int i = 0; i < names.Count; i++)
            {
                if (String.Compare(names[i], name, ignoreCase) == 0)
                    coincidences++;
            }
            return coincidences;
        }

        /// <summary>
        /// Dada una cadena verifica que no esté ya en el campo descripción en los svgs y devuelve el numero de coincidencias
        /// </summary>
        /// <param name="desc">cadena a comprobar si repetida</param>
        /// <param name="ignoreCase">si es true las cadenas serán comparadas sin tener en cuenta mayus/minus</param>
        /// <returns>numero de coincidencias hayadas</returns>
        public int IsDescInUse(string desc, bool ignoreCase = true)
        {
            // This counts matches against PageDesc, not Desc, over the same three sources as
            // IsNameInUse, following the same counting rule.
            List<string> descs = GetUsedDescsAtSVGs(ignoreCase);
            int coincidences = 0;
            for (int i = 0; i < descs.Count; i++)
            {
                if (String.Compare(descs[i], desc, ignoreCase) == 0)
                    coincidences++;
            }
            return coincidences;
        }

        /// <summary>
        /// Devuelve una lista con todos los svgs usados en especial los de lastre
        /// </summary>
        /// <returns>lista con todos los <see cref="SVG"/> usados</returns>
        public List<SVG> GetUsedSVGs()
        {
            // Collects the own screens, then each SLD's screens, then graphical-diagram screens.
            // Panels and SIPCO are not included, and an object reached through two sources appears
            // twice.
            List<SVG> used = new List<SVG>();
            if (SVGs != null)
            {
                foreach (SVG sv in SVGs)
                {
                    used.Add(sv);
                }
            }

            if (SLDList != null && SLDList.SLDs != null)
            {
                foreach (SLDiagram sld in SLDList.SLDs)
                {
                    foreach (SVG sv in sld.SVGs)
                    {
                        used.Add(sv);
                    }
                }
            }
            if (graphicalDiagrams != null && graphicalDiagrams.SVGs != null)
            {
                foreach (SVG sv in graphicalDiagrams.SVGs)
                {
                    used.Add(sv);
                }
            }
            return used;
        }

        /// <summary>
        /// Devuelve una lista de cadenas con los nombres usados en los SVGs
        /// </summary>
        /// <param name="ignoreCase">si es true los nombres son devueltos en minusculas</param>
        /// <returns>Lista de nombres</returns>
        public List<string> GetUsedNamesAtSVGs(bool ignoreCase = true)
        {
            // When ignoreCase is true, names are lowered with the current culture's ToLower.
            // IsNameInUse still compares ignoring case, so the lowering does not change its count.
            List<string> used = new List<string>();
            if (SVGs != null)
            {
                foreach (SVG sv in SVGs)
                {
                    if (ignoreCase)
                        used.Add(sv.Name.ToLower());
                    else
                        used.Add(sv.Name);
                }
            }

            if (SLDList != null && SLDList.SLDs != null)
            {
                foreach (SLDiagram sld in SLDList.SLDs)
                {
                    foreach (SVG sv in sld.SVGs)
                    {
                        if (ignoreCase)
                            used.Add(sv.Name.ToLower());
                        else
                            used.Add(sv.Name);
                    }
                }
            }

            if (graphicalDiagrams != null && graphicalDiagrams.SVGs != null)
            {
                foreach (SVG sv in graphicalDiagrams.SVGs)
                {
                    if (ignoreCase)
                        used.Add(sv.Name.ToLower());
                    else
                        used.Add(sv.Name);
                }
            }
            return used;
        }

        /// <summary>
        /// Devuelve una lista de cadenas con los PageDesc usados en los SVGs
        /// </summary>
        /// <param name="ignoreCase">si es true los nombres son devueltos en minusculas</param>
        /// <returns>Lista de nombres</returns>
        public List<string> GetUsedDescsAtSVGs(bool ignoreCase = true)
        {
            // This mirrors GetUsedNamesAtSVGs, reading PageDesc instead of Name from the same
            // sources, in the same order.
            List<string> used = new List<string>();
            if (SVGs != null)
            {
                foreach (SVG sv in SVGs)
                {
                    if (ignoreCase)
                        used.Add(sv.PageDesc.ToLower());
                    else
                        used.Add(sv.PageDesc);
                }
            }

            if (SLDList != null && SLDList.SLDs != null)
            {
                foreach (SLDiagram sld in SLDList.SLDs)
                {
                    foreach (SVG sv in sld.SVGs)
                    {
                        if (ignoreCase)
                            used.Add(sv.PageDesc.ToLower());
                        else
                            used.Add(sv.PageDesc);
                    }
                }
            }

            if (graphicalDiagrams != null && graphicalDiagrams.SVGs != null)
            {
                foreach (SVG sv in graphicalDiagrams.SVGs)
                {
                    if (ignoreCase)
                        used.Add(sv.PageDesc.ToLower());
                    else
                        used.Add(sv.PageDesc);
                }
            }
            return used;
        }

        /// <summary>
        /// i is post-incremented, so the first candidate uses offset 0.
        /// </summary>
        public string GetUniqueID(string objType)
        {
            int i = 0;
            string ID = null;
            if (String.Compare(objType, "SVG", ignoreCase: true) == 0)
            {
                do
                {
                    // Screen IDs start at the current screen count. Example: with 3 own screens,
                    // the first candidate is HMI_SCR_3. If an SLD screen already uses that ID,
                    // HMI_SCR_4 is tried next, and so on.
                    ID = "HMI_SCR_" + (SVGs.Count + i++).ToString();
                }
                while (IsIDInUse(ID, objType));
                return ID;
            }
            else
            if (String.Compare(objType, "SLD", ignoreCase: true) == 0)
            {
                do
                {
                    // Diagram IDs start at HMI_BLK_0 and count up until IsIDInUse finds no SLD
                    // with that ID.
                    ID = "HMI_BLK_" + i++.ToString();
                }
                while (IsIDInUse(ID, objType));
                return ID;
            }
            // An unknown type logs a warning and returns null instead of an ID.
            CentralConsoleAndErrorManager.AddErrorDeveloper(
                level: CentralConsoleAndErrorManager.ErrorType.WARNING,
                detail: CentralConsoleAndErrorManager.ErrorDetails.DATA,
                message: "GetUniqueID: type <" + objType + "> not found");
            return null;
        }

        /// <summary>
        /// Devuelve un SVG dado su ID
        /// </summary>
        /// <param name="ID">ID de la pagina a obtener</param>
        /// <returns>SVG, null si no existe</returns>
        public SVG GetSVGByID(string ID)
        {
            // The first match wins, searched in this order: own screens, panels, graphical
            // diagrams, SIPCO, then SLD screens. If the same ID exists in two places, the earlier
            // source decides the result.
            if (SVGs != null)
            {
                foreach (var svg in SVGs)
                {
                    if (String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                        return svg;
                }
            }

            if (panels != null)
            {
                foreach (var svg in panels.SVGs)
                {
                    if (String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                        return svg;
                }
            }
            if (graphicalDiagrams != null)
            {
                foreach (var svg in graphicalDiagrams.SVGs)
                {
                    if (String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                        return svg;
                }
            }
            if (sipco != null)
            {
                foreach (var svg in sipco.SVGs)
                {
                    if (String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                        return svg;
                }
            }

            if (SLDList != null)
            {
                foreach (var sld in SLDList.SLDs)
                {
                    foreach (var svg in sld.SVGs)
                    {
                        if (String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                            return svg;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Devuelve el nombre del SVG dado
        /// </summary>
        /// <param name="ID">ID de la pagina a obtener</param>
        /// <returns>string, null si no existe</returns>
        public string GetSVGNameByID(string ID)
        {
            // A null or empty ID returns null before any scan. The search order here is own
            // screens, SLD screens, panels, graphical diagrams, then SIPCO, which differs from
            // GetSVGByID.
            if (string.IsNullOrEmpty(ID))
                return null;
            if (SVGs != null)
            {
                foreach (var svg in SVGs)
                {
                    if (String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                        return svg.Name;
                }
            }

            if (SLDList != null)
            {
                foreach (var sld in SLDList.SLDs)
                {
                    foreach (var svg in sld.SVGs)
                    {
                        if (String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                            return svg.Name;
                    }
                }
            }

            if (panels != null)
            {
                foreach (var svg in panels.SVGs)
                {
                    if (String.Compare(svg.Id, ID, ignoreCase: true) == 0 && String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                        return svg.Name;
                }
            }
            if (graphicalDiagrams != null)
            {
                foreach (var svg in graphicalDiagrams.SVGs)
                {
                    if (String.Compare(svg.Id, ID, ignoreCase: true) == 0 && String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                        return svg.Name;
                }
            }
            if (sipco != null)
            {
                foreach (var svg in sipco.SVGs)
                {
                    if (String.Compare(svg.Id, ID, ignoreCase: true) == 0 && String.Compare(svg.Id, ID, ignoreCase: true) == 0)
                        return svg.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// Obtiene la información de los SLD almacenados
        /// </summary>
        /// <returns>Lista con la info de los SLDs</returns>
        public List<GeneralDef> GetSLDInfo()
        {
            // The same SLDsInfo list instance is cleared and refilled on every call, so a list
            // returned earlier changes when this runs again.
            if (this.SLDsInfo == null)
                this.SLDsInfo = new List<GeneralDef>();
            else
                this.SLDsInfo.Clear();

            if (this.SLDList != null && this.SLDList.SLDs != null)
            {
                foreach (var sld in this.SLDList.SLDs)
                {
                    // Each entry keeps the SLDiagram itself in obj, with GrpName and GrpDesc as
                    // its name and description.
                    this.SLDsInfo.Add(new GeneralDef(sld, sld.ID, sld.GrpName, sld.GrpDesc));
                }
            }
            return this.SLDsInfo;
        }

        /// <summary>
        /// Dado el id del SLD devuelve el GrpName del SLD
        /// </summary>
        /// <param name="ID">ID del sld</param>
        /// <returns>nombre del sld buscado, null si no existe</returns>
        public string GetSLDName(string ID)
        {
            // The ID is compared ignoring case, and the first matching diagram's GrpName is
            // returned. With no SLD list, the result is null.
            if (this.SLDList != null && this.SLDList.SLDs != null)
            {
                foreach (var sld in this.SLDList.SLDs)
                {
                    if (string.Compare(ID, sld.ID, ignoreCase: true) == 0)
                        return sld.GrpName;
                }
            }
            return null;
        }

        /// <summary>
        /// Dado el id del SLD devuelve el GrpDesc del SLD
        /// </summary>
        /// <param name="ID">ID del sld</param>
        /// <returns>Descripción del sld buscado, null si no existe</returns>
        public string GetSLDDesc(string ID)
        {
            // This uses the same case-insensitive first-match rule as GetSLDName, returning
            // GrpDesc instead.
            if (this.SLDList == null || this.SLDList.SLDs == null)
                return null;
            foreach (var sld in this.SLDList.SLDs)
            {
                if (string.Compare(ID, sld.ID, ignoreCase: true) == 0)
                    return sld.GrpDesc;
            }
            return null;
        }

        /// <summary>
        /// Only the own screens are considered. The maximum starts at 0, so an empty list or only
        /// negative orders give 0. Example: orders 2, 5 and 1 give 5.
        /// </summary>
        public int GetMaxSVGOrder()
        {
            int maxOrder = 0;
            foreach (var svg in this.SVGs)
            {
                if (svg.Order > maxOrder)
                    maxOrder = svg.Order;
            }
            return maxOrder;
        }



        /// <summary>
        /// Renumbers the own screens' Order values to 0..n-1 while keeping their relative order.
        /// The first pass makes the values unique: a repeated Order is moved to the next free value
        /// counting up from 100000. The second pass replaces each value by its rank in the sorted
        /// list. It returns true in every case.
        /// </summary>
        public bool CompactSVGOrderValues()
        {
            int numUniqueZero = 100_000;
            List<int> values = new List<int>();
            foreach (SVG svg in this.SVGs)
            {
                // The while loop, rather than a single move, covers the case where 100000 or a
                // later number is already taken.
                while (values.IndexOf(svg.Order) >= 0)
                {
                    svg.Order = numUniqueZero;
                    numUniqueZero++;
                }
                values.Add(svg.Order);
            }
            // After sorting, values[k] is the k-th smallest Order, so an Order's index in this
            // prefix is its new value.
            values.Sort();
            foreach (SVG svg in this.SVGs)
            {
                values.Add(svg.Order);
                // IndexOf returns the first occurrence, which lies in the sorted prefix, so the
                // value appended just before does not affect the rank. Example: orders 7, 3, 3, 10
                // become 7, 3, 100000, 10, sort to 3, 7, 10, 100000, and end as 1, 0, 3, 2.
                int newValue = values.IndexOf(svg.Order);
                svg.Order = newValue;
            }
            return true;
        }
        #endregion

        #region Support for img management

        /// <summary>
        /// References are appended to the caller's list, which is not cleared here. Each section
        /// adds its own references, and HMIDataObjMngr then adds those held by the HMI data
        /// objects.
        /// </summary>
        public void GetAllImageFilesInUse(List<string> listRefs2ImageFiles)
        {
            if (SVGs != null)
            {
                for (int i = 0; i < SVGs.Count; i++)
                {
                    SVGs[i].GetAllImageFilesInUse(listRefs2ImageFiles);
                }
            }
            if (SLDList != null)
            {
                SLDList.GetAllImageFilesInUse(listRefs2ImageFiles);
            }
            if (graphicalDiagrams != null)
            {
                graphicalDiagrams.GetAllImageFilesInUse(listRefs2ImageFiles);
            }
            if (sipco != null)
            {
                sipco.GetAllImageFilesInUse(listRefs2ImageFiles);
            }
            if (panels != null)
            {
                panels.GetAllImageFilesInUse(listRefs2ImageFiles);
            }
            HMIDataObjMngr.GetImageFilesReferencesFromHDO(this.HMIDataObjectList, listRefs2ImageFiles);
        }
        #endregion

        #region Leds Management
        /// <summary>
        /// panels must be set before calling. Only panel screens flagged IsLEDPage are listed, each
        /// with the SVG itself in obj and its Id, Name and Desc.
        /// </summary>
        public List<GeneralDef> GetLedsPagesList()
        {
            List<GeneralDef> ledsPages = new List<GeneralDef>();
            for (int i = 0; i < this.panels.SVGs.Count; i++)
            {
                if (this.panels.SVGs[i].IsLEDPage)
                {
                    ledsPages.Add(new GeneralDef(this.panels.SVGs[i], this.panels.SVGs[i].Id, this.panels.SVGs[i].Name, this.panels.SVGs[i].Desc));
                }
            }

            return ledsPages;
        }

        /// <summary>
        /// This matches any panel screen by ID ignoring case, not only LED pages, and also needs
        /// panels to be set.
        /// </summary>
        public string GetLEDPageName(string ID)
        {
            for (int i = 0; i < this.panels.SVGs.Count; i++)
            {
                if (string.Compare(ID, this.panels.SVGs[i].Id, ignoreCase: true) == 0)
                {
                    return this.panels.SVGs[i].Name;
                }
            }
            return null;
        }

        /// <summary>
        /// This follows the same lookup as GetLEDPageName, returning Desc instead of Name.
        /// </summary>
        public string GetLEDPageDesc(string ID)
        {
            for (int i = 0; i < this.panels.SVGs.Count; i++)
            {
                if (string.Compare(ID, this.panels.SVGs[i].Id, ignoreCase: true) == 0)
                {
                    return this.panels.SVGs[i].Desc;
                }
            }
            return null;
        }
        #endregion

        #region Panel management
        /// <summary>
        /// Obtiene el número de botones del panel frontal
        /// </summary>
        /// <returns>número de botones</returns>
        public int GetNumberOfPanelButtons()
        {
            // panelProp.buttons is text and is parsed as an int. A missing panelProp or an
            // unparsable value is reported through ThrowErrorDeveloper. If that call returns,
            // control falls through to the final return of 0.
            if (panelProp == null)
            {
                CentralConsoleAndErrorManager.ThrowErrorDeveloper("\n\rGetNumberOfPanelButtons : panel properties are null.");
            }
            else 
            {
                int numOfButtons = 0;
                if (int.TryParse(panelProp.buttons, out numOfButtons))
                {
                    return numOfButtons;
                }
                else 
                {
                    CentralConsoleAndErrorManager.ThrowErrorDeveloper("\n\rGetNumberOfPanelButtons : error parsing number of buttons: <" + panelProp.buttons + " >.");
                }                
            }

            return 0;
        }
        #endregion
    }

    /// <summary>
    /// clase que almacena los datos comunes de diferentes cosas:
    /// LEDS, SVGs, etc
    /// </summary>
    public class GeneralDef
    {
        /// <summary>
        /// obj keeps the model object an entry stands for, such as the SLDiagram in GetSLDInfo or
        /// the SVG in GetLedsPagesList, so a listed entry leads back to its source.
        /// </summary>
        public object obj; // object
        public string id;
        public string name;
        public string desc;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="newObj">objeto cualquiera al que representa</param>
        /// <param name="newId">ID</param>
        /// <param name="newName">nombre</param>
        /// <param name="newDesc">descripción</param>
        public GeneralDef(object newObj, string newId, string newName, string newDesc)
        {        
            // The values are stored as given, with no copy or check.
            this.obj = newObj;
            this.id = newId;
            this.name = newName;
            this.desc = newDesc;
        }
    }
}
