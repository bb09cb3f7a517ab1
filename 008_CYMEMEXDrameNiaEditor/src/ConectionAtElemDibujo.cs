/*
 * Plain data holder that every ElemDibujo creates as its comsConn, linking a drawn element to its
 * connectivity node, IED, alias text element, connection ends and host IED drawing. SetIEDAndName
 * sets the IED and name together; callers set the other fields directly.
 */
using Cymemex.Common.ICFDataManager.Models;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Clase contenedora de información de conexion
    /// </summary>
public class ConectionAtElemDibujo
    {
        Cymemex.Common.ICFDataManager.Models.ConnectivityNode _con_node = null;
        /// <summary>
        /// Both accessors only read or write the backing field; the null checks have empty bodies
        /// and add no side effects.
        /// </summary>
        public Cymemex.Common.ICFDataManager.Models.ConnectivityNode con_node
        { get
            {
                if (_con_node != null)
                {

                }
                return _con_node;
            }
            set 
            {
                _con_node = value;
                if (_con_node != null)
                {

                }
            }
        }
        public ElemDibujo alias = null;
        public Extremo extremo=null;
        public string Name = null;
        public Cymemex.Common.ICFDataManager.Models.IED ied = null;
        public Conectores conectores = null;
        /// <summary>
        /// Path strings and resolved nodes for each end are stored separately, and nothing here
        /// keeps them consistent.
        /// </summary>
        public string SourceNodePath = null;
        public Cymemex.Common.ICFDataManager.Models.ConnectivityNode source_node = null;
        public string DestNodePath = null;
        public Cymemex.Common.ICFDataManager.Models.ConnectivityNode dest_node = null;
        public ElemDibujo hostIEDElemDib = null;
        public ConectionAtElemDibujo() 
        {

        }

        public void SetIEDAndName(Cymemex.Common.ICFDataManager.Models.IED newIED, string name)
        {
            ied = newIED;
            Name = name;
        }

    }
}
