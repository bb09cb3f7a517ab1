/*
 * Models one drawing page as an XML-serialized SVG document. Root attributes are kept as raw
 * strings and parsed on demand by typed properties, and the mixed drawing elements sit in one
 * untyped list in document order. The page name and description are mirrored into two virtual
 * Attrib entries, which getAllChildren exposes after the page's data objects. The owning HMI is
 * found by walking known parent chains or an ancestor query, then cached. Helper methods search
 * the defs blocks, renumber data-object draw order, pull off-canvas shapes back into view and
 * collect image file references. Clear tears the page down, and catalog is a plain list of
 * GraphDef entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.CentralError;

using System.Windows;
using Cymemex.Common.ICFDataManager.Interfaces;

namespace Cymemex.Common.ICFDataManager.Models
{
	/// <summary>
	/// Serializable page node. Raw attribute strings are the stored state, and the typed properties
	/// below parse or compare them each time they are read.
	/// </summary>
	[Serializable]
	public class SVG : DataUnit
	{
		/// <summary>
		/// Kept as text. The Width property parses it and falls back to a default when parsing
		/// fails.
		/// </summary>
		[XmlAttribute("width")]
		public string _Width; // width="1024" 

		[XmlAttribute("height")]
		public string _Height; // height="768"

		[XmlAttribute("version")]
		public string _Version; // version="1"

		[XmlAttribute("screenType")]
		public string _screenType; // screenType="Position"

		/// <summary>
		/// Serialized in its own XML namespace, so the attribute is written with a namespace prefix
		/// rather than as a plain attribute.
		/// </summary>
		[XmlAttribute(AttributeName = "border", Namespace = "http://www.vendor.example/isl")]
		public string _border; // isl:border="1"

		/// <summary>
		/// Each XmlElement pairs an element name with a concrete type, which lets the untyped
		/// ArrayList hold mixed shapes in document order. An object of a type not listed here
		/// cannot be serialized from this list.
		/// </summary>
		[XmlElement(typeof(lineElement), ElementName = "line")]
		[XmlElement(typeof(rectElement), ElementName = "rect")]
		[XmlElement(typeof(eliElement), ElementName = "ellipse")]
		[XmlElement(typeof(circleElement), ElementName = "circle")]
		[XmlElement(typeof(imgElement), ElementName = "image")]
		[XmlElement(typeof(textElement), ElementName = "text")]
		[XmlElement(typeof(pathElement), ElementName = "path")]
		[XmlElement(typeof(polylineElement), ElementName = "polyline")]
		[XmlElement(typeof(polygonElement), ElementName = "polygon")]
		[XmlElement(typeof(useElement), ElementName = "use")]
		[XmlElement(typeof(Defs), ElementName = "defs")]
		[XmlElement(typeof(groupNode), ElementName = "g")]
		[XmlElement(typeof(ledsBlockNode), ElementName = "block")]

		public System.Collections.ArrayList svgListElements;

		/// <summary>
		/// Serialized as repeated linkingPages elements without a wrapper. canAcceptNewLink
		/// compares its count against _maxLinkingSVGs.
		/// </summary>
		[XmlElement("linkingPages")]
		public List<string> linkingPagesList { get; set; }

		/// <summary>
		/// The constructor does not create this list, so it stays null until something assigns it.
		/// Clear checks it for null.
		/// </summary>
		[XmlElement("linkedPos")]
		public List<string> linkedPosList { get; set; }

		/// <summary>
		/// The constructor creates it empty. After Clear it is null, and getAllChildren then
		/// returns null.
		/// </summary>
		[XmlElement("HMIDataObject")]
		public ObservableCollection<HMIDataObject> HMIDataObjectList { get; internal set; }

		/// <summary>
		/// The two virtual attributes are not serialized. They mirror Name and Desc so that both
		/// appear as children beside the data objects.
		/// </summary>
		[XmlIgnore]
		Attrib virtualNameAttrib;
		[XmlIgnore]
		Attrib virtualDescAttrib;
		[XmlIgnore]
		object _ref2DrawinPage;


		[XmlIgnore]
		public string PageName
		{
			get { return Name; }
			// Keeps the virtual Name attribute in step. On LED pages it also copies the name into
			// the description through PageDesc, so that attribute and its notification update too.
			set
			{
				Name = value;
				if (virtualNameAttrib != null) virtualNameAttrib.Value = value;
				if (IsLEDPage) PageDesc = value;
				OnPropertyChanged("PageName");
			}
		}
		[XmlIgnore]
		public string PageDesc
		{
			get { return Desc; }
			set
			{
				Desc = value;
				if (virtualDescAttrib != null) virtualDescAttrib.Value = Desc;
				OnPropertyChanged("PageDesc");
			}
		}
		[XmlIgnore]
		public string PageId
		{
			get { return Id; }
			set
			{
				Id = value;
				OnPropertyChanged("Id");
			}
		}

		[XmlIgnore]
		public object linkedDrPage
		{
			get { return _ref2DrawinPage; }
			set
			{
				_ref2DrawinPage = value;
			}
		}

		/// <summary>
		/// Maps the bool onto the string field _enabled, storing the literal "true" or "false".
		/// </summary>
		[XmlIgnore]
		public bool IsEnabled
		{
			get
			{
				return Misc.IsTrue(_enabled);
			}
			set
			{
				if (value)
					_enabled = "true";
				else
					_enabled = "false";
			}
		}

		[XmlIgnore]
		public bool IsResizable
        {
			// Returns false when no owning HMI is found or the HMI has no screen properties,
			// instead of throwing.
			get
            {
				HMI hmi = getHMI();
				if (hmi == null) return false;
				if (hmi.screenProp == null) return false;
				return hmi.screenProp.IsResizable();
            }
        }

		[XmlIgnore]
		public bool IsStatic
		{
			get
			{
				// Case-insensitive match on ValKind, so "ro" and "RO" both make the page static.
				if (String.Compare(ValKind, "RO", true) == 0) return true;
				return false;
			}
		}

		[XmlIgnore]
		public bool IsPosition
		{
			get
			{
				// The screen-type flags compare case-insensitively. The constructor sets
				// _screenType to "0", so no flag is true until a real type is loaded or assigned.
				if (String.Compare(_screenType, "Position", true) == 0) return true;
				return false;
			}
		}

		[XmlIgnore]
		public bool IsCommsPageID
		{
			get
			{
				if (String.Compare(_screenType, "Comms", true) == 0) return true;
				return false;
			}
		}

		[XmlIgnore]
		public bool IsSLD
		{
			get
			{
				if (String.Compare(_screenType, "SLD", true) == 0) return true;
				return false;
			}
		}
		[XmlIgnore]
		public bool IsGeneral
		{
			get
			{
				if (String.Compare(_screenType, "Generic", true) == 0) return true;
				return false;
			}
		}
		[XmlIgnore]
		public bool IsLEDPage
		{
			get
			{
				if (String.Compare(_screenType, "Leds", true) == 0) return true;
				return false;
			}
		}
		[XmlIgnore]
		public bool IsSIPCOPage
		{
			get
			{
				if (String.Compare(_screenType, "Sipco", true) == 0) return true;
				return false;
			}
		}

		[XmlIgnore]
		public double Width
		{
			get
			{
				// The default is passed by ref, so it is the result whenever GetDouble leaves val
				// unchanged.
				double val = Constants.defaultPositionalScreenWidth;
				CYMEMEX_HMI_Parse.GetDouble(_Width, ref val);
				return val;
			}
		}

		[XmlIgnore]
		public double Height
		{
			get
			{
				double val = Constants.defaultPositionalScreenHeight;
				CYMEMEX_HMI_Parse.GetDouble(_Height, ref val);
				return val;
			}
		}

		/// <summary>
		/// With a limit of 1, canAcceptNewLink is true only while linkingPagesList is empty. For
		/// example, count 0 gives 0 &lt; 1, which is true, and count 1 gives false.
		/// </summary>
		[XmlIgnore]
		private int _maxLinkingSVGs = 1;

		[XmlIgnore]
		public bool canAcceptNewLink
        {
			get
            {
				if (linkingPagesList.Count < _maxLinkingSVGs)
					return true;
				else
					return false;

            }
        }

		/// <summary>
		/// Fills every raw attribute with "0" and sets both the user-data and enabled flags to
		/// "true".
		/// </summary>
		public SVG()
		{
			svgListElements = new System.Collections.ArrayList();
			_Width = _Height = _Version = _screenType = "0";
			Name = Desc = Id = null;
			_userdata = "true";
			_enabled = "true";
			_ref2HMI = null;
			HMIDataObjectList = new ObservableCollection<HMIDataObject>();

			linkingPagesList = new List<string>();

			// InitVirtualAttribs must run before SyncVirtualAttribs, which dereferences both
			// attributes. Name and Desc are null here, so both virtual values start null.
			InitVirtualAttribs();
			SyncVirtualAttribs();
		}

		/// <summary>
		/// Creates new attribute objects. If this is called again after getAllChildren has built
		/// its cache, the cache keeps the old objects while the setters update the new ones.
		/// </summary>
		public void InitVirtualAttribs()
		{
			virtualNameAttrib = new Attrib();
			virtualNameAttrib.Name = "Name";
			virtualNameAttrib.Id = "Name";

			virtualDescAttrib = new Attrib();
			virtualDescAttrib.Name = "Desc";
			virtualDescAttrib.Id = "Desc";
		}

		[XmlIgnore]
		public override ObservableCollection<DataUnit> getAllChildren
		{
			get
			{
				// Built lazily on first access and then reused. The ObservableCollection
				// constructor copies the data objects present at that moment, so objects added to
				// HMIDataObjectList later do not appear. The two virtual attributes always come
				// last.
				if (HMIDataObjectList == null) return null;
				if (children == null)
				{
					children = new ObservableCollection<DataUnit>(HMIDataObjectList.Cast<DataUnit>());
					children.Add(virtualNameAttrib);
					children.Add(virtualDescAttrib);
				}
				return children;
			}
		}

		[XmlIgnore]
		HMI _ref2HMI;
		/// <summary>
		/// Returns the cached HMI when there is one. Otherwise it tries the parent chains
		/// SLDiagram→SLDsList→HMI, SLDiagram→HMI, GraphicalDiagrams→HMI and a direct HMI parent, in
		/// that order. A failed lookup is logged and not cached, so the next call searches again.
		/// </summary>
		public HMI getHMI()
		{
			if (_ref2HMI != null) return _ref2HMI;
			if (Parent is SLDiagram && (Parent as SLDiagram).Parent is SLDsList && ((Parent as SLDiagram).Parent as SLDsList).Parent is HMI)
            {
				_ref2HMI = ((Parent as SLDiagram).Parent as SLDsList).Parent as HMI;
				return _ref2HMI;
			}
			if (Parent is SLDiagram && (Parent as SLDiagram).Parent is HMI)
			{
				_ref2HMI = (Parent as SLDiagram).Parent as HMI;
				return _ref2HMI;
			}
			if (Parent is GraphicalDiagrams && (Parent as GraphicalDiagrams).Parent is HMI)
			{
				_ref2HMI = (Parent as GraphicalDiagrams).Parent as HMI;
				return _ref2HMI;
			}
			if (Parent is HMI)
			{
				_ref2HMI = Parent as HMI;
				return _ref2HMI;
			}
			// Fallback ancestor query for other tree shapes. It is accepted only when exactly one
			// element comes back; zero or several are logged as errors.
			var elements = ZpathOperators.ZPathEvaluate("#ancestor::HMI#", this);
			if (elements == null)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
				CentralConsoleAndErrorManager.ErrorDetails.General1, "#ancestor::HMI#", this);
				return null;
			}
			else if (elements.Count() == 1)
			{
				_ref2HMI = elements.ElementAt(0) as HMI;
				return _ref2HMI;
			}
			else
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
				CentralConsoleAndErrorManager.ErrorDetails.General1, "#ancestor::HMI# returns " + elements.Count().ToString() + " elements.", this);
				return null;
			}
		}

		/// <summary>
		/// Succeeds only when the page sits directly under an SLDiagram that sits directly under an
		/// SLDsList. Any other placement is logged and returns null.
		/// </summary>
		public SLDsList getUsedSLDsList()
        {
			if (Parent is SLDiagram && (Parent as SLDiagram).Parent is SLDsList)
				return ((Parent as SLDiagram).Parent as SLDsList);
			CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
			CentralConsoleAndErrorManager.ErrorDetails.General8, "getUsedSLDsList: SLDsList not found!!", this);
			return null;
        }

		public SLDiagram getUsedSLDiagram()
		{
			if (Parent is SLDiagram)
				return (Parent as SLDiagram);
			CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
			CentralConsoleAndErrorManager.ErrorDetails.General8, "getUsedSLDiagram: SLDiagram not found!!", this);
			return null;
		}

		/// <summary>
		/// Uses the cached HMI only if getHMI has already filled it. This method does not call
		/// getHMI itself, so otherwise it runs its own ancestor query.
		/// </summary>
		public IED getIED()
		{
			if (_ref2HMI != null && _ref2HMI.Parent is IED)
			{
				return _ref2HMI.Parent as IED;
			}
			var elements = ZpathOperators.ZPathEvaluate("#ancestor::IED#", this);
			if (elements == null)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
				CentralConsoleAndErrorManager.ErrorDetails.General1, "#ancestor::IED#", this);
				return null;
			}
			else if (elements.Count() == 1)
			{
				return elements.ElementAt(0) as IED;
			}
			else
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error,
				CentralConsoleAndErrorManager.ErrorDetails.General1, "#ancestor::IED# returns " + elements.Count().ToString() + " elements.", this);
				return null;
			}
		}

		/// <summary>
		/// Searches every defs block, not just the first, comparing ids case-insensitively.
		/// </summary>
		public bool ContainsAtDefs(string defID)
		{
			for (int i = 0; i < svgListElements.Count; i++)
				if (svgListElements[i] is Defs)
				{
					Defs def = svgListElements[i] as Defs;
					for (int j = 0; j < def.elemComp.Count; j++)
					{
						if (String.Compare((def.elemComp[j] as GraphDef)._Id, defID, true) == 0)
						{
							// Defs ja definits
							return true;
						}
					}
				}
			return false;
		}
		/// <summary>
		/// Uses the same search as ContainsAtDefs and returns the first match through gDefs. gDefs
		/// is left unchanged when the result is false.
		/// </summary>
		public bool GetAtDefs(string defID,
							ref GraphDef gDefs)
		{
			for (int i = 0; i < svgListElements.Count; i++)
				if (svgListElements[i] is Defs)
				{
					Defs def = svgListElements[i] as Defs;
					for (int j = 0; j < def.elemComp.Count; j++)
					{
						if (String.Compare((def.elemComp[j] as GraphDef)._Id, defID, true) == 0)
						{
							// Defs ja definits
							gDefs = (def.elemComp[j] as GraphDef);
							return true;
						}
					}
				}
			return false;
		}
		/// <summary>
		/// Returns the first defs block. If there is none, it creates one and appends it at the end
		/// of the element list, so calling this can change the page.
		/// </summary>
		public Defs GetDefs()
		{
			for (int i = 0; i < svgListElements.Count; i++)
				if (svgListElements[i] is Defs)
				{
					return (svgListElements[i] as Defs);
				}
			Defs ndf = new Defs();
			svgListElements.Add(ndf); // Si no trobem, el creem
			return ndf;
		}
		/// <summary>
		/// Renumbers data objects into a dense sequence starting at baseOrder, with the background
		/// object first. Example with baseOrder 1: A=5, B=3 (background), C=5, D=2. C clashes with
		/// A and becomes 100000, giving the sorted list [2,5,100000]. Inserting B's 3 at the front
		/// gives [3,2,5,100000], so B=1, D=2, A=3, C=4.
		/// </summary>
		public bool ReorderHMIDataObjects(int baseOrder = 1)
		{
			if (HMIDataObjectList == null || HMIDataObjectList.Count == 0)
			{
				return true;
			}
			int newOrder = 100000;
			List<int> defaultOrders = new List<int>();
			TracerScreen.TracerScreen.WriteLine("ReorderHMIDataObjects()");
			// Check if there is a BckGrnd declaration
			HMIDataObject hdoBckGrnd = HMIDataObjectList.SingleOrDefault(hmi => !string.IsNullOrEmpty(hmi.Stereotype) && hmi.Stereotype.StartsWith(Constants.bckGrndStereotype));
			foreach (HMIDataObject hmidao in HMIDataObjectList)
			{
				if (hmidao == hdoBckGrnd) continue;
				// Loops because a replacement value can itself already be taken. Each retry takes
				// the next number from 100000 upward.
				while (true)
				{
					if (defaultOrders.IndexOf(hmidao.Order) >= 0 || (hdoBckGrnd != null && hmidao.Order == hdoBckGrnd.Order))
					{
						hmidao.Order = newOrder;
						newOrder++;
					}
					else break;
				}
				defaultOrders.Add(hmidao.Order);
			}
			defaultOrders.Sort();
			if (hdoBckGrnd != null) defaultOrders.Insert(0, hdoBckGrnd.Order);
			foreach (HMIDataObject hmidao in HMIDataObjectList)
			{
				int order = defaultOrders.IndexOf(hmidao.Order);
				hmidao.Order = order+ baseOrder;
			}
			return true;
        }
		/// <summary>
		/// Returns 0 when there are no data objects or when every order is 0 or below.
		/// </summary>
		public int GetMaxHMIDataObjectOrder()
        {
			int maxOrder = 0;
			foreach (HMIDataObject hmidao in HMIDataObjectList)
				if (hmidao.Order > maxOrder) maxOrder = hmidao.Order;
			return maxOrder;
        }

		/// <summary>
		/// Changes to Name or Desc made without going through PageName or PageDesc are not mirrored
		/// until this runs.
		/// </summary>
		public void SyncVirtualAttribs()
		{
			virtualNameAttrib.Value = Name;
			virtualDescAttrib.Value = Desc;
		}

		/// <summary>
		/// Case-insensitive id match that skips the tested object itself by reference, so an object
		/// never clashes with its own id.
		/// </summary>
		public bool IsIDInUse(HMIDataObject hdo2test)
		{
			for (int i = 0; i < HMIDataObjectList.Count; i++)
				if (HMIDataObjectList[i] != hdo2test && String.Compare(HMIDataObjectList[i].Id, hdo2test.Id, true) == 0) return true;
			return false;
		}

		/// <summary>
		/// Moves shapes whose anchor lies beyond the canvas into slots on a grid. Slots start at
		/// (10,30) and advance 40 to the right for each moved shape. Past the right edge a new row
		/// starts 30 lower, and past the bottom rows restart at 30. Example: on a 1024-wide page
		/// the limit is 1014, and a line with X1=1200, Y1=50 goes to (10,30), so its other points
		/// shift by (-1190,-20).
		/// </summary>
		public void ReallocateOutOfCanvasObjectsAtSVG()
		{
			int newX = 10;
			int newY = 30;
			int deltaX = 40;
			double posX = 0, posY = 0;
			double maxSvgWidth = 0, maxSvgHeight = 0;

			// If either page dimension fails to parse, nothing is moved.
			if (!CYMEMEX_HMI_Parse.GetDouble(this._Width, ref maxSvgWidth) ||
				!CYMEMEX_HMI_Parse.GetDouble(this._Height, ref maxSvgHeight))
				return;
			maxSvgWidth -= 10; // to avoid partial visibility of elements
			maxSvgHeight -= 10; // to avoid partial visibility of elements
			for (int i = 0; i < svgListElements.Count; i++)
			{
				// Wrapping is checked before each element is handled, so a slot is never used once
				// x has reached the width limit.
				if (newX >= maxSvgWidth)
				{
					newX = 10;
					newY += 30;
					if (newY >= maxSvgHeight)
						newY = 30;
				}
				// Only the anchor point decides whether a shape is off canvas. The second point
				// and the label are moved by the same offset, which keeps the shape's size and
				// label placement. Paths, polylines, polygons, defs and blocks are not moved.
				if (svgListElements[i] is lineElement)
				{
					lineElement ln = svgListElements[i] as lineElement;
					if (CYMEMEX_HMI_Parse.GetDouble(ln._X1, ref posX) && CYMEMEX_HMI_Parse.GetDouble(ln._Y1, ref posY) &&
						(posX > maxSvgWidth || posY > maxSvgHeight))
					{
						// we have to update all X2 and Y2
						ln._X1 = CYMEMEX_HMI_Parse.GetDoubleAsString(newX, 2);
						ln._Y1 = CYMEMEX_HMI_Parse.GetDoubleAsString(newY, 2);
						Point newOffsetPoint = new Point();
						newOffsetPoint.X = newX - posX;
						newOffsetPoint.Y = newY - posY;
						CYMEMEX_HMI.UpdateOffsetAtStrings(ref ln._X2, ref ln._Y2, newOffsetPoint);
						CYMEMEX_HMI.UpdateOffsetAtStrings(ref ln.label_x, ref ln.label_y, newOffsetPoint);

						newX += deltaX;
					}
				}
				else if (svgListElements[i] is rectElement)
				{
					rectElement rc = svgListElements[i] as rectElement;
					if (CYMEMEX_HMI_Parse.GetDouble(rc._posX, ref posX) && CYMEMEX_HMI_Parse.GetDouble(rc._posY, ref posY) &&
						(posX > maxSvgWidth || posY > maxSvgHeight))
					{
						rc._posX = CYMEMEX_HMI_Parse.GetDoubleAsString(newX, 2);
						rc._posY = CYMEMEX_HMI_Parse.GetDoubleAsString(newY, 2);
						Point newOffsetPoint = new Point();
						newOffsetPoint.X = newX - posX;
						newOffsetPoint.Y = newY - posY;
						CYMEMEX_HMI.UpdateOffsetAtStrings(ref rc.label_x, ref rc.label_y, newOffsetPoint);

						newX += deltaX;
					}
				}
				else if (svgListElements[i] is eliElement)
				{
					eliElement el = svgListElements[i] as eliElement;
					if (CYMEMEX_HMI_Parse.GetDouble(el._cx, ref posX) && CYMEMEX_HMI_Parse.GetDouble(el._cy, ref posY) &&
						(posX > maxSvgWidth || posY > maxSvgHeight))
					{
						el._cx = CYMEMEX_HMI_Parse.GetDoubleAsString(newX, 2);
						el._cy = CYMEMEX_HMI_Parse.GetDoubleAsString(newY, 2);
						Point newOffsetPoint = new Point();
						newOffsetPoint.X = newX - posX;
						newOffsetPoint.Y = newY - posY;
						CYMEMEX_HMI.UpdateOffsetAtStrings(ref el.label_x, ref el.label_y, newOffsetPoint);
						newX += deltaX;
					}
				}
				else if (svgListElements[i] is circleElement)
				{
					circleElement ce = svgListElements[i] as circleElement;
					if (CYMEMEX_HMI_Parse.GetDouble(ce._cx, ref posX) && CYMEMEX_HMI_Parse.GetDouble(ce._cy, ref posY) &&
						(posX > maxSvgWidth || posY > maxSvgHeight))
					{
						ce._cx = CYMEMEX_HMI_Parse.GetDoubleAsString(newX, 2);
						ce._cy = CYMEMEX_HMI_Parse.GetDoubleAsString(newY, 2);
						Point newOffsetPoint = new Point();
						newOffsetPoint.X = newX - posX;
						newOffsetPoint.Y = newY - posY;
						CYMEMEX_HMI.UpdateOffsetAtStrings(ref ce.label_x, ref ce.label_y, newOffsetPoint);
						newX += deltaX;
					}
				}
				else if (svgListElements[i] is imgElement)
				{
					imgElement im = svgListElements[i] as imgElement;
					if (CYMEMEX_HMI_Parse.GetDouble(im._x, ref posX) && CYMEMEX_HMI_Parse.GetDouble(im._y, ref posY) &&
						(posX > maxSvgWidth || posY > maxSvgHeight))
					{
						im._x = CYMEMEX_HMI_Parse.GetDoubleAsString(newX, 2);
						im._y = CYMEMEX_HMI_Parse.GetDoubleAsString(newY, 2);
						Point newOffsetPoint = new Point();
						newOffsetPoint.X = newX - posX;
						newOffsetPoint.Y = newY - posY;
						CYMEMEX_HMI.UpdateOffsetAtStrings(ref im.label_x, ref im.label_y, newOffsetPoint);
						newX += deltaX;
					}
				}
				else if (svgListElements[i] is textElement)
				{
					textElement tx = svgListElements[i] as textElement;
					if (CYMEMEX_HMI_Parse.GetDouble(tx._x, ref posX) && CYMEMEX_HMI_Parse.GetDouble(tx._y, ref posY) &&
						(posX > maxSvgWidth || posY > maxSvgHeight))
					{
						tx._x = CYMEMEX_HMI_Parse.GetDoubleAsString(newX, 2);
						tx._y = CYMEMEX_HMI_Parse.GetDoubleAsString(newY, 2);
						Point newOffsetPoint = new Point();
						newOffsetPoint.X = newX - posX;
						newOffsetPoint.Y = newY - posY;
						CYMEMEX_HMI.UpdateOffsetAtStrings(ref tx.label_x, ref tx.label_y, newOffsetPoint);
						newX += deltaX;
					}
				}
				else if (svgListElements[i] is useElement)
				{
					useElement us = svgListElements[i] as useElement;
					if (CYMEMEX_HMI_Parse.GetDouble(us._x, ref posX) && CYMEMEX_HMI_Parse.GetDouble(us._y, ref posY) &&
						(posX > maxSvgWidth || posY > maxSvgHeight))
					{
						us._x = CYMEMEX_HMI_Parse.GetDoubleAsString(newX, 2);
						us._y = CYMEMEX_HMI_Parse.GetDoubleAsString(newY, 2);
						Point newOffsetPoint = new Point();
						newOffsetPoint.X = newX - posX;
						newOffsetPoint.Y = newY - posY;
						CYMEMEX_HMI.UpdateOffsetAtStrings(ref us.label_x, ref us.label_y, newOffsetPoint);
						newX += deltaX;
					}
				}
				else if (svgListElements[i] is groupNode)
				{
					groupNode gp = svgListElements[i] as groupNode;
					// for groupNodes we have only to update the transform
					Point newOffsetPoint = new Point();
					// A group's position is read from the translation in its transform, and only
					// that translation is rewritten.
					Point gpPos = CYMEMEX_HMI.GetTranslateTransform(gp._transform);
					if (gpPos.X > maxSvgWidth || gpPos.Y > maxSvgHeight)
                    {
						CYMEMEX_HMI.SetTranslateTransform(ref gp._transform, newX, newY);
						newOffsetPoint.X = newX - gpPos.X;
						newOffsetPoint.Y = newY - gpPos.Y;
						CYMEMEX_HMI.UpdateOffsetAtStrings(ref gp.label_x, ref gp.label_y, newOffsetPoint);
						newX += deltaX;
					}
				}
			}
        }

		/// <summary>
		/// Searches only top-level image elements, not images nested inside groups. Replacement is
		/// case-sensitive and changes every occurrence of oldRef inside each href.
		/// </summary>
		public void ReplaceImageReferenceAtSVG(string oldRef, string newRef)
		{
			for (int i = 0; i < svgListElements.Count; i++)
			{
				if (svgListElements[i] is imgElement)
				{
					imgElement im = svgListElements[i] as imgElement;
					im._href = im._href.Replace(oldRef, newRef);
				}
			}
		}
		#region --------Image Refs-------------
		/// <summary>
		/// Appends to the caller's list, combining references from the drawing elements and from
		/// the data objects. A null list is ignored.
		/// </summary>
		public void GetAllImageFilesInUse(List<string> listRefs2ImageFiles)
        {
			if (listRefs2ImageFiles == null) return;
			GetAllImageFilesInUseFromArray(svgListElements, listRefs2ImageFiles);
			HMIDataObjMngr.GetImageFilesReferencesFromHDO(HMIDataObjectList, listRefs2ImageFiles);
		}



		/// <summary>
		/// Recurses into each group's child list. Only references whose origin is a file are
		/// collected, lowercased, so the same path in different case is added only once.
		/// </summary>
		public void GetAllImageFilesInUseFromArray(ArrayList nodeList, List<string> listRefs2ImageFiles)
		{
			for (int i = 0; i < nodeList.Count; i++)
			{
				if (nodeList[i] is imgElement)
				{
					CYMEMEX_HMI_ImgMngr.imgType imType;
					CYMEMEX_HMI_ImgMngr.imgOrigen imOrigen;
					string relPathName;
					if (CYMEMEX_HMI_ImgMngr.GetInfoFromRef((nodeList[i] as imgElement)._href, out imType, out imOrigen, out relPathName))
					{
						if (imOrigen == CYMEMEX_HMI_ImgMngr.imgOrigen.File && !listRefs2ImageFiles.Contains(relPathName.ToLower()))
							listRefs2ImageFiles.Add(relPathName.ToLower());
					}
				}
				if (nodeList[i] is groupNode && (nodeList[i] as groupNode).nodeDesc != null)
				{
					GetAllImageFilesInUseFromArray((nodeList[i] as groupNode).nodeDesc, listRefs2ImageFiles);
				}
			}
		}

		#endregion
		#region --------Final-------------
		/// <summary>
		/// Empties and releases the lists, then drops the cached HMI and the parent link. After
		/// this, getHMI has no parent chain to follow.
		/// </summary>
		public void Clear()
		{
			if (linkedPosList != null)
			{
				linkedPosList.Clear();
				linkedPosList = null;
			}
			if (HMIDataObjectList != null)
			{
				HMIDataObjectList.Clear();
				HMIDataObjectList = null;
			}
			if (getAllChildren != null)
			{
				getAllChildren.Clear();
			}
			if (svgListElements != null)
			{
				svgListElements.Clear();
				svgListElements = null;
			}
			_ref2HMI = null;
			Parent = null;
		}
		#endregion
	}

	/// <summary>
	/// Holds a list of graphic definitions, each serialized as an "svg" element. The constructor
	/// starts it empty rather than null.
	/// </summary>
	[Serializable]
	public class catalog
	{
		[XmlElement(typeof(GraphDef), ElementName = "svg")]
		public List<GraphDef> svgDefs;

		public catalog()
		{
			svgDefs = new List<GraphDef>();
		}
	}
}
