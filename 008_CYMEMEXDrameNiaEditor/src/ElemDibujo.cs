/*
 * Wraps one WPF FrameworkElement drawn on the editor canvas with its editor metadata: tool type,
 * scale, label, side image, warning indicator, HMI data object, connection info and SVG position
 * configuration. The constructor stores the wrapper in the element's Tag, so code that only holds
 * the FrameworkElement can recover it. ExtendedElemDibujo adds a point for position elements,
 * while Extremo and Conectores hold the ends of a connection.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary.SVG;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Clase que representa el elemento en el Canvas
    /// </summary>
		public class ElemDibujo
	{
        public Tool tipo_elem; //el tipo de elemento
        public FrameworkElement elem;
        private ElementoBaseDibujo _linkedEBD = null;
        public PositionElementInfo positionConf = null;
        public string attrib_name;
        public string attrib_name_2;
        public string type;
        public string subtype;
        /// <summary>
        /// When both positionConf and homeSVG are set, the new link is mirrored into the position
        /// configuration before being stored.
        /// </summary>
        public ElementoBaseDibujo linkedEBD
        {
            get { return _linkedEBD; }
            set
            {
                if (positionConf != null)
                    if (homeSVG != null)
                    {
                        // Position SVGs keep a single reference; other SVGs keep a list in which
                        // the new link replaces the old one at the same index, e.g. list [A,B]
                        // with old link B and new C becomes [A,C]. If the old link is not in the
                        // list, the new one is appended.
                        if (homeSVG.IsPosition)
                            positionConf.refElemBaseDib = value;
                        else
                        {
                            int index = positionConf.lnkElemBaseDib.IndexOf(_linkedEBD);
                            if (index >= 0)
                            {
                                positionConf.lnkElemBaseDib.RemoveAt(index);
                                positionConf.lnkElemBaseDib.Insert(index, value);
                            }
                            else
                                positionConf.lnkElemBaseDib.Add(value);
                        }
                    }
                _linkedEBD = value;
            }
        }

        /// <summary>
        /// True only when homeSVG exists and is a position SVG.
        /// </summary>
        public bool IsAtPosition
        {
            get 
            {
                if (homeSVG == null)
                    return false;
                else if (homeSVG.IsPosition)
                    return true;
                else
                    return false;
            }
        }

        public EditorConsola mainEditor = null;
        /// <summary>
        /// Write-only shortcut that sets both axes to the same value, e.g. 2 gives escalaX =
        /// escalaY = 2.
        /// </summary>
        public double escala
        {
            set { _escalaX = value; _escalaY = value; }
        }
        double _escalaX = 1;
        double _escalaY = 1;
        public double escalaX
        {
            get { return _escalaX; }
            set { _escalaX = value; }
        }
        public double escalaY
        {
            get { return _escalaY; }
            set { _escalaY = value; }
        }
        public WarningIndicator warningIndic = null;

        public System.Collections.Generic.List<Binding> avatarBindingList;

        public System.Collections.Generic.List<TextBlock> dummy = null;
        HMIDataObject _dataObject;
        public bool isDataObject
        {
            get
            {
                if (_dataObject != null)
                    return true;
                return false;
            }
        }
        public HMIDataObject dataObject
        { get { return _dataObject; } set { _dataObject = value; } }

		/// <summary>
		/// Elements without a data object are always resizable; otherwise
		/// HMIDataObjMngr.IsResizable decides.
		/// </summary>
		public bool resizable
		{
			get
			{
				if (_dataObject != null)// tiene dataObject
				    return Cymemex.Common.ICFDataManager.Operators.HMIDataObjMngr.IsResizable(_dataObject);
				else
					return true;
			}
		}

        public ElementLabel elemLabel;

		System.Windows.Shapes.Rectangle selector = null;
        public System.Windows.Shapes.Rectangle Selector
        { get { return selector; }
          set { selector = value; } }

        public SideElement sideImg;

        public ConectionAtElemDibujo comsConn = null;

        public System.Collections.Generic.List<Glifo> glifos = null;

        public EditorConsola.conjunto_sipco cnj_sipco = null;

        /// <summary>
        /// Tag is set only for a non-null element. Label, side image, warning indicator and
        /// comsConn are always created here, so they start out non-null.
        /// </summary>
        public ElemDibujo(EditorConsola editor, Tool tipo_elem, FrameworkElement fm_elem)
        {
            this.tipo_elem = tipo_elem;
            this.elem = fm_elem;
            if (fm_elem!=null)
                fm_elem.Tag = this;
            positionConf = null;
            this.elemLabel = new ElementLabel(this);
            this.sideImg = new SideElement(this);
            warningIndic = new WarningIndicator(this);
            mainEditor = editor;
            avatarBindingList = new System.Collections.Generic.List<Binding>();
            dummy = new System.Collections.Generic.List<TextBlock>();
            dataObject = null;
            comsConn = new ConectionAtElemDibujo();
            mainEditor = editor;
        }

        public Cymemex.Common.ICFDataManager.Models.SVG homeSVG = null;

        /// <summary>
        /// Returns the main element plus its label, which the constructor always creates unless it
        /// is later replaced.
        /// </summary>
        public System.Collections.Generic.IList<FrameworkElement> RealGraphicElements()
        {
            System.Collections.Generic.List<FrameworkElement> lfe = new System.Collections.Generic.List<FrameworkElement>();
            lfe.Add(this.elem);
            if (this.elemLabel != null)
                lfe.Add(this.elemLabel);
            return lfe;
        }


        /// <summary>
        /// Lazily filters to the elements currently among the page surface's children, so the
        /// result reflects the surface at the time it is enumerated.
        /// </summary>
        public System.Collections.Generic.IEnumerable<FrameworkElement> GetDrawnElements(DrawingPage drPage)
        {
            return RealGraphicElements().Where(gc => drPage.drSurface.Children.Contains(gc));
        }
    }

	public class ExtendedElemDibujo : ElemDibujo
	{
		public System.Windows.Point sldPosPoint;
        /// <summary>
        /// Builds a Position element with no editor, so mainEditor stays null; sldPosPoint keeps
        /// the supplied position.
        /// </summary>
        public ExtendedElemDibujo(FrameworkElement fm_elem, System.Windows.Point posThisElem)
            : base(null, Tool.Position, fm_elem)
        {
			this.elem = fm_elem;
			fm_elem.Tag = this;
			this.sldPosPoint = posThisElem;
		}
	}

	public class Extremo
	{
		public ElemDibujo e_conexion;
		public TipoConector t_c;
	    
	}

	/// <summary>
	/// Origin and destination connector elements of a connection; ConnectionMngr.ConexionToolTip
	/// returns "###" when the destination is null.
	/// </summary>
	public class Conectores
	{
		public ElemDibujo e_conector_origen = null;
		public ElemDibujo e_conector_destino = null;
	}
}
