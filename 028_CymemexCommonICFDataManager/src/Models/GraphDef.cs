/*
 * Describes SVG-like graphic definitions that XmlSerializer can read and write. GraphDef holds the
 * common string attributes and an ordered, mixed list of drawing elements, with each element's
 * type chosen by its tag. The svg class is a GraphDef that can be built from the fields of another
 * one. Defs holds a list of "g" definitions and finds one by its id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace Cymemex.Common.ICFDataManager.Models
{
	//=========================================================================================================//
	/// <summary>
	/// Definition of base class of Graphical definition object
	/// </summary>
	[System.Serializable()]
#pragma warning disable CA1030 // Use events where appropriate
#pragma warning restore CA1030 // Use events where appropriate
	public class GraphDef
	{
		[XmlAttribute("class")]
		public string _Class;
		[XmlAttribute("id")]
		public string _Id;
		[XmlAttribute("visibility")]
		public string _Visibility;

		[XmlAttribute ("opacity")]
		public string _Opacity;

		[XmlAttribute("viewBox")]
		public string _viewBox;
		[XmlAttribute("width")]
		public string _width;
		[XmlAttribute("height")]
		public string _height;

		/// <summary>
		/// Each child's tag name picks the class the serializer creates for it, so a single
		/// ArrayList keeps lines, shapes, text and nested groups together in document order.
		/// </summary>
		[XmlElement(typeof(lineElement), ElementName = "line")]
		[XmlElement (typeof(rectElement), ElementName = "rect")]
		[XmlElement(typeof(eliElement), ElementName = "ellipse")]
		[XmlElement(typeof(circleElement), ElementName = "circle")]
		[XmlElement(typeof(imgElement), ElementName = "image")]
		[XmlElement(typeof(textElement), ElementName = "text")]
		[XmlElement(typeof(pathElement), ElementName = "path")]
		[XmlElement(typeof(polylineElement), ElementName = "polyline")]
		[XmlElement(typeof(polygonElement), ElementName = "polygon")]
		[XmlElement(typeof(useElement), ElementName = "use")]
		[XmlElement(typeof(groupNode), ElementName = "g")]
		public ArrayList defDesc;

		/// <summary>
		/// The serializer never reads or writes this back reference, so after deserialization it
		/// stays null until code assigns it.
		/// </summary>
		[XmlIgnore]
		public SVG parentSVG;


		public GraphDef ()
		{
			defDesc = new ArrayList ();
			// All attributes start as null, and XmlSerializer omits null string attributes, so
			// attributes that were never set are not written out.
			this._Class=this._Id=this._Visibility=this._Opacity=null;
			this._viewBox=this._width=this._height=null;
		}
	}
	//=========================================================================================================//
	/// <summary>
	/// SVG top tag definition
	/// </summary>
	[System.Serializable()]
#pragma warning disable CA1030 // Use events where appropriate
#pragma warning restore CA1030 // Use events where appropriate
	public class svg : GraphDef
	{
		public svg ()
		{
		}

		/// <summary>
		/// The copy is shallow: defDesc is the same ArrayList object as in gd, so elements added
		/// through either instance appear in both, and parentSVG is not copied.
		/// </summary>
		public svg (GraphDef gd)
		{
			this._Class = gd._Class;
			this._Id = gd._Id;
			this._Visibility = gd._Visibility;
			this._Opacity = gd._Opacity;
			this._viewBox = gd._viewBox;
			this._width = gd._width;
			this._height = gd._height;
			this.defDesc = gd.defDesc;
		}
	}
	//=========================================================================================================//
	/// <summary>
	/// SVG "defs" List manager
	/// </summary>
	[System.Serializable()]
#pragma warning disable CA1030 // Use events where appropriate
#pragma warning restore CA1030 // Use events where appropriate
	public class Defs
	{
		public Defs ()
		{
			elemComp = new ArrayList ();
		}

		[XmlAttribute("class")]
		public string _class;
		[XmlAttribute("id")]
		public string _id;
		[XmlAttribute("visibility")]
		public string _visibility;

		[XmlAttribute("opacity")]
		public string _opacity;

		/// <summary>
		/// Only "g" children are read here, and each one becomes a plain GraphDef.
		/// </summary>
		[XmlElement(typeof(GraphDef), ElementName = "g")]
		public ArrayList elemComp;

		[XmlIgnore ()]
		public SVG parentSVG;

		/// <summary>
		/// Scans the list in order and returns the first definition whose _Id equals id under a
		/// case-sensitive comparison, or null if none matches.
		/// </summary>
		public GraphDef GetGraphDefByID (string id)
		{
			for (int t = 0; t < this.elemComp.Count; t++)
			{
				if (string.Compare((this.elemComp [t] as GraphDef)._Id, id) == 0)
					return this.elemComp [t] as GraphDef;
			}
			return null;
		}

	}
}
