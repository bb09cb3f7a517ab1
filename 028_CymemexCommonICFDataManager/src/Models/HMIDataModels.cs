/*
 * Defines an XML-serializable tree of data units in which groups, items and attribute containers
 * hold typed child collections, and HMIDataObject extends Item with attribute lookup, cloning and
 * ID assignment. Each constructor creates empty child collections. Each getAllChildren getter
 * flattens those collections once into the inherited children cache, in a fixed order for each
 * type. HMIDataObject reads and writes attributes through HMIDataObjMngr.GetAttribByName, falls
 * back to its StereotypeModel for reference values, and relies on its Parent to pick a free Id.
 * Clone deep-copies by an XML round trip and then restores the links that serialization skips.
 */
using System.Collections.Generic;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.Linq;
using Cymemex.Common.ResourceLibrary;
using static Cymemex.Common.ResourceLibrary.Constants;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.XMLLibrary;

namespace Cymemex.Common.ICFDataManager.Models
{
	/// <summary>
	/// Container that may nest groups, complex items, items and all four attribute kinds; of the
	/// types here, only Group holds other Groups.
	/// </summary>
	[System.Serializable]
	public class Group : DataUnit
	{

		#region blind class ops

	
	
		/// <summary>
		/// Creates every child collection so that code adding children never meets null, and the
		/// collections exist even when the XML has none of the matching elements.
		/// </summary>
		public Group()
		{
			Attributes = new ObservableCollection<Attrib>();
			ComplexAttributes = new ObservableCollection<ComplexAttrib>();
			ListComplexAttributes = new ObservableCollection<ListComplexAttrib>();
			DynamicListComplexAttributes = new ObservableCollection<DynamicListComplexAttrib>();
			Items = new ObservableCollection<Item>();
			ComplexItems = new ObservableCollection<ComplexItem>();
			Groups = new ObservableCollection<Group>();
		}
		#endregion

		#region properties

		/// <summary>
		/// XmlElement on a collection writes each entry as a repeated "Attrib" element directly
		/// under the group, with no wrapping element; the other collections follow the same
		/// pattern.
		/// </summary>
		[XmlElement("Attrib")]
		public ObservableCollection<Attrib> Attributes { get; set; }

		[XmlElement("ComplexAttrib")]
		public ObservableCollection<ComplexAttrib> ComplexAttributes { get; set; }

		[XmlElement("ListComplexAttrib")]
		public ObservableCollection<ListComplexAttrib> ListComplexAttributes { get; set; }

		[XmlElement("DynamicListComplexAttrib")]
		public ObservableCollection<DynamicListComplexAttrib> DynamicListComplexAttributes { get; set; }

		[XmlElement("Item")]
		public ObservableCollection<Item> Items { get; set; }

		[XmlElement("ComplexItem")]
		public ObservableCollection<ComplexItem> ComplexItems { get; set; }

		[XmlElement("Group")]
		public ObservableCollection<Group> Groups { get; set; }

		[XmlIgnore]
		public override ObservableCollection<DataUnit> getAllChildren 
		{
			get 
			{
				if (children == null)
				{
					// Built only on the first read, so later additions to Groups or the other
					// collections are not reflected until children is set back to null. The order
					// is groups, complex items, items, attributes, list complex attributes,
					// dynamic list complex attributes and finally complex attributes, and code
					// that walks the list sees that order.
					children = new ObservableCollection<DataUnit>(Groups.Cast<DataUnit>().ConcatWNulls(ComplexItems).ConcatWNulls(Items).ConcatWNulls(Attributes).ConcatWNulls(ListComplexAttributes).ConcatWNulls(DynamicListComplexAttributes).ConcatWNulls(ComplexAttributes));
				}
				return children;
			}
		}



		#endregion
	}


	/// <summary>
	/// Holds only items; its children list is the Items collection in its own order.
	/// </summary>
	[System.Serializable]
	public class RsGroup : DataUnit
	{



		public RsGroup()
		{
			Items = new ObservableCollection<Item>();
		}

		[XmlElement("Item")]
		public ObservableCollection<Item> Items { get; set; }

		[XmlIgnore]
		public override ObservableCollection<DataUnit> getAllChildren
		{
			get
			{
				if (children == null)
				{
					children = new ObservableCollection<DataUnit>(Items.Cast<DataUnit>());
				}
				return children;
			}
		}

	}

	/// <summary>
	/// Like Group but without nested groups or dynamic list complex attributes; ComplexItems lets
	/// complex items nest to any depth.
	/// </summary>
	[System.Serializable]
	public class ComplexItem : DataUnit
	{

		public ComplexItem()
		{
			Attributes = new ObservableCollection<Attrib>();
			ComplexAttributes = new ObservableCollection<ComplexAttrib>();
			ListComplexAttributes = new ObservableCollection<ListComplexAttrib>();

			Items = new ObservableCollection<Item>();
			ComplexItems = new ObservableCollection<ComplexItem>();
		}

		[XmlElement("Attrib")]
		public ObservableCollection<Attrib> Attributes { get; set; }

		[XmlElement("ComplexAttrib")]
		public ObservableCollection<ComplexAttrib> ComplexAttributes { get; set; }

		[XmlElement("ListComplexAttrib")]
		public ObservableCollection<ListComplexAttrib> ListComplexAttributes { get; set; }

		[XmlElement("Item")]
		public ObservableCollection<Item> Items { get; set; }

		[XmlElement("ComplexItem")]
		public ObservableCollection<ComplexItem> ComplexItems { get; set; }

		[XmlIgnore]
		public override ObservableCollection<DataUnit> getAllChildren
		{
			get
			{
				if (children == null)
				{
					// Attributes come first here and items last, unlike Group's ordering, with the
					// same build-once caching.
					children = new ObservableCollection<DataUnit>(Attributes.Cast<DataUnit>().ConcatWNulls(ComplexAttributes).ConcatWNulls(ListComplexAttributes).ConcatWNulls(ComplexItems).ConcatWNulls(Items));
				}
				return children;
			}
		}

	}

	[System.Serializable]
	public partial class HMIDataObject : Item
	{
		// Logic only
		[XmlElement("HMIDataObject")]
		public ObservableCollection<HMIDataObject> HMIDataObjects { get; set; }


		// Behaviour attribute caches:
		[XmlAttribute(AttributeName = "showRef")]
		public string _showRef;
		/// <summary>
		/// Like _showRef, this is a raw XML attribute value that may be null; the signalRef
		/// property adds the stereotype fallback.
		/// </summary>
		[XmlAttribute(AttributeName="signalRef")]
		public string _signalRef;


		// Logic only
		[XmlIgnore]
		public object linkedElemDib;

		// Logic only
		[XmlIgnore]
		public Dictionary<string, ColorOpts> attrBindingList;

		// Logic only
		[XmlIgnore]
		public List<string> bindedAttrList;

		// Logic Only
		[XmlIgnore]
		public List<List<DataUnit>> attrib_paths;

		/// <summary>
		/// Write-only: any assignment, true or false, only raises PropertyChanged for "updateView",
		/// which lets callers make bound views refresh.
		/// </summary>
		[XmlIgnore]
		public bool updateView { set { base.OnPropertyChanged("updateView");} }

		// In order to bind to UI and apply checks
		[XmlIgnore]
		public string ShowRef
		{
			// The object's own value wins, and the stereotype model's raw _showRef, which may
			// itself be null, is used only when that value is null. StereotypeModel must be an
			// HMIDataObject here or the cast throws.
			get
			{
				if (_showRef != null)
					return _showRef;
				else if (StereotypeModel == null)
					return null;
				else
					return ((HMIDataObject)StereotypeModel)._showRef;
			}
		}

		// In order to bind to UI and apply checks
		[XmlIgnore]
		public string signalRef
		{
			get
			{
				if (_signalRef != null)
					return _signalRef;
				else if (StereotypeModel == null)
					return null;
				else
					return ((HMIDataObject)StereotypeModel)._signalRef;
			}
		}

		/// <summary>
		/// Reports whether the object is ready to use, looking at every Attrib among all
		/// descendants, not just direct children.
		/// </summary>
		[XmlIgnore]
		public bool isFullyConfig
		{
			// Any descendant of stereotype "tImage" whose value fails
			// CYMEMEX_HMI_ImgMngr.IsImageFileFoundOrNotFile makes the result false before required
			// attributes are checked.
			get
			{
				// First, verify if there is any invalid image
				if ((this.GetAllChildrenDeep().Where(child => child is Attrib).Cast<Attrib>().Where(attrib => attrib.Stereotype == "tImage")).ToArray().Where(attrib=>!CYMEMEX_HMI_ImgMngr.IsImageFileFoundOrNotFile(attrib._value)).Count() > 0)
					return false;
				// True only if each attribute whose Use is "required" has a non-empty value; with
				// no required attributes, All returns true.
				return this.GetAllChildrenDeep().Where(child => child is Attrib).Cast<Attrib>().Where(attrib => attrib.Use == "required").All(attrib => !string.IsNullOrEmpty(attrib._value));
			}
		}

		[XmlIgnore]
		public override ObservableCollection<DataUnit> getAllChildren 
		{
			get 
			{
				if (children == null)
				{
					// Combines the inherited Item collections with nested HMIDataObjects, in the
					// order dynamic list, list, complex, nested objects, attributes. Item orders
					// its children differently, so this override replaces Item's list.
					children = new ObservableCollection<DataUnit>(DynamicListComplexAttribs.Cast<DataUnit>().ConcatWNulls(ListComplexAttributes.Cast<DataUnit>()).ConcatWNulls(ComplexAttributes.Cast<DataUnit>()).ConcatWNulls(HMIDataObjects.Cast<DataUnit>()).ConcatWNulls(Attributes.Cast<DataUnit>()));
				}
				return children;
			}
		}

		/// <summary>
		/// The Item constructor has already created the attribute collections. The runtime-only
		/// collections start empty here, and attrib_paths stays null until assigned.
		/// </summary>
		public HMIDataObject() 
		{
			HMIDataObjects = new ObservableCollection<HMIDataObject>();
			attrBindingList = new Dictionary<string, ColorOpts>();
			bindedAttrList = new List<string>();
		}

		/// <summary>
		/// Gets the value of an attrib found by name
		/// </summary>
		/// <param name="Name">name of attrib</param>
		/// <returns>null - attrib not found; empty string - attrib found but doesn't have a value; otherwise the value of the attrib</returns>
		public string GetAttribValueByName(string Name)
		{
			// The search scope is whatever GetAttribByName covers. The three outcomes let callers
			// tell a missing attribute (null) from one with no value (empty).
			Attrib attrib2get = (Attrib)HMIDataObjMngr.GetAttribByName(this, Name);
			if (attrib2get != null)
			{
				if (attrib2get._value != null)
					return attrib2get._value.ToString();
				else
					return string.Empty;
			}
			else
				return null;
		}

		/// <summary>
		/// Sets the value of an attrib found by name and return true if the operation is succesful
		/// </summary>
		/// <param name="Name">name of the attrib</param>
		/// <param name="newVal">new value</param>
		/// <returns>true if operation successfull</returns>
		public bool SetAttribValueByName(string Name, string newVal)
		{
			// Delegates with truncation off, so the value is stored whole whatever its length.
			return SetAttribValueByName(Name, newVal, false);
		}

		/// <summary>
		/// Sets the value of an attrib found by name and returns true if the operation is successful
		/// </summary>
		/// <param name="Name">name of the attrib</param>
		/// <param name="newVal">new value</param>
		/// <param name="VisStringTruncate">VisString truncation</param>
		/// <returns>true if operation successfull</returns>
		public bool SetAttribValueByName(string Name, string newVal, bool VisStringTruncate)
		{
			Attrib attrib_set = (Attrib)HMIDataObjMngr.GetAttribByName(this, Name);
			if (attrib_set != null)
			{
				// The maximum length comes from the attribute's stereotype; a result of zero or
				// less means no limit applies.
				int vstrlen = CYMEMEXStrings.GetMaxCharsFromString(attrib_set.Stereotype);

				// Example: with a limit of 10, a 12-character value keeps its first 10 characters.
				// newVal must not be null when truncation is requested and the limit is positive,
				// because its Length is read; with truncation off, a null is stored as is.
				if (VisStringTruncate && vstrlen>0 && newVal.Length > vstrlen)
				{

					attrib_set._value = newVal.Substring(0, vstrlen);
				}
				else
					attrib_set._value = newVal;
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Same as the stereotype-driven overload, but the caller gives the limit; a maxChars of
		/// zero or less stores the value untruncated.
		/// </summary>
		public bool SetAttribValueByName(string Name, string newVal, int maxChars)
		{
			Attrib attrib_set = (Attrib)HMIDataObjMngr.GetAttribByName(this, Name);
			if (attrib_set != null)
			{
				if (maxChars > 0 && newVal.Length > maxChars)
				{

					attrib_set._value = newVal.Substring(0, maxChars);
				}
				else
					attrib_set._value = newVal;
				return true;
			}
			else
				return false;
		}

		public HMIDataObject Clone()
		{
			// Serializing to an XmlNode and reading it back yields a deep copy of every serialized
			// member, including nested HMIDataObjects and attributes. XmlIgnore fields come back
			// as the constructor leaves them.
			HMIDataObject HMIDataObjectClone = (HMIDataObject)XML_basics.DeSerializeXmlNodeToObject(XML_basics.SerializeObjectToXmlNode(this), typeof(HMIDataObject));
			// StereotypeModel and Parent are not serialized, so they are copied by reference. The
			// clone points at the original's parent but is not added to any of that parent's
			// collections here.
			HMIDataObjectClone.StereotypeModel = this.StereotypeModel;
			HMIDataObjectClone._showRef = _showRef;
			HMIDataObjectClone._signalRef = _signalRef;
			HMIDataObjectClone.Parent = this.Parent;
			HMIDataObjectClone._stereotype = _stereotype;

			// These steps run on the finished copy, after StereotypeModel and Parent are set on
			// it, so they work from the clone's own links.
			HMIDataObjectClone.SetChildrenStereotypeModel(false);
			DataOperators.SetHierarchy(HMIDataObjectClone);
			DataOperators.SetStereotypeModels(HMIDataObjectClone);

			return HMIDataObjectClone;
		}

		// Provide a free ID to HMI Data Object
		public void UpdateID()
		{
			// Tries "0", "1", "2" and so on, writing each into Id before asking the parent whether
			// it clashes; with siblings "0" and "1" taken, the loop ends at "2". A parent that is
			// none of the three types leaves Id unchanged.
			if (Parent is SVG)
			{
				int i = 0;
				do
				{
					Id = i.ToString();
					i++;
				}
				while ((Parent as SVG).IsIDInUse(this));
			}
			else if (Parent is HMIDataObject)
			{
				int i = 0;
				do
				{
					Id = i.ToString();
					i++;
				}
				while ((Parent as HMIDataObject).IsIDInUse(this));
			}
			else if (Parent is SVGGroup)
			{
				int i = 0;
				do
				{
					Id = i.ToString();
					i++;
				}
				while ((Parent as SVGGroup).IsIDInUse(this));
			}
		}

		/// <summary>
		/// Returns the parent SVG's IED only when that SVG is the direct parent; an object nested
		/// inside another HMIDataObject gets null.
		/// </summary>
		public IED IED()
		{
			if (Parent is SVG)
			{
				// Being the top parent, we can get hold of the Canvas preferences with is the base description of how the HMI works (e.g., has the HMI used to "auto-associate" data to components?)

				SVG svg_parent = (Parent as SVG);

				return svg_parent.getIED();
			}
			else
				return null;
		}

		/// <summary>
		/// Only direct children in HMIDataObjects are checked, not deeper descendants.
		/// </summary>
		public bool IsIDInUse(HMIDataObject hdo2test)
		{
			for (int i = 0; i < HMIDataObjects.Count; i++)
			{
				// Skips hdo2test itself by reference, so an object never clashes with its own Id.
				if (HMIDataObjects[i] != hdo2test)
				{
					// The comparison ignores case, so "a" and "A" count as the same Id.
					if (string.Compare(HMIDataObjects[i].Id, hdo2test.Id, true) == 0)
						return true;
				}
			}
			return false;
		}
		
	}

	/// <summary>
	/// Base for HMIDataObject; holds the four attribute kinds plus optional Add and Remove
	/// operations.
	/// </summary>
	[System.Serializable]
	public class Item : DataUnit
	{
		// Creates the empty child collections
		public Item()
		{
			Attributes = new ObservableCollection<Attrib>();
			ComplexAttributes = new ObservableCollection<ComplexAttrib>();
			ListComplexAttributes = new ObservableCollection<ListComplexAttrib>();
			DynamicListComplexAttribs = new ObservableCollection<DynamicListComplexAttrib>();
		}

		[XmlElement("Attrib")]
		public ObservableCollection<Attrib> Attributes { get; set; }

		[XmlElement("ComplexAttrib")]
		public ObservableCollection<ComplexAttrib> ComplexAttributes { get; set; }

		[XmlElement("ListComplexAttrib")]
		public ObservableCollection<ListComplexAttrib> ListComplexAttributes { get; set; }

		[XmlElement("DynamicListComplexAttrib")]
		public ObservableCollection<DynamicListComplexAttrib> DynamicListComplexAttribs { get; set; }

		[XmlIgnore]
		public override ObservableCollection<DataUnit> getAllChildren
		{
			get
			{
				if (children == null)
				{
					// Add and Remove are left out of the children list, so walks over
					// getAllChildren never visit them.
					children = new ObservableCollection<DataUnit>(Attributes.Cast<DataUnit>().ConcatWNulls(ComplexAttributes).ConcatWNulls(ListComplexAttributes).ConcatWNulls(DynamicListComplexAttribs));
				}
				return children;
			}
		}

		/// <summary>
		/// The constructor does not create these, so Add and Remove stay null unless the XML
		/// contains them or code assigns them.
		/// </summary>
		[XmlElement("Add")]
		public Operation Add { get; set; }

		[XmlElement("Remove")]
		public Operation Remove { get; set; }

	}

	/// <summary>
	/// Recursive attribute container that can hold its own kind and the list kinds, so attribute
	/// trees nest to any depth.
	/// </summary>
	[System.Serializable]
	public class ComplexAttrib : DataUnit
	{
		#region attributes and elements
		[XmlElement("Attrib")]
		public ObservableCollection<Attrib> Attributes { get; set; }

		[XmlElement("ComplexAttrib")]
		public ObservableCollection<ComplexAttrib> ComplexAttributes { get; set; }

		[XmlElement("ListComplexAttrib")]
		public ObservableCollection<ListComplexAttrib> ListComplexAttributes { get; set; }

		[XmlElement("DynamicListComplexAttrib")]
		public ObservableCollection<DynamicListComplexAttrib> DynamicListComplexAttribs { get; set; }


		[XmlIgnore]
		public override ObservableCollection<DataUnit> getAllChildren
		{
			get
			{
				if (children == null)
				{
					children = new ObservableCollection<DataUnit>(Attributes.Cast<DataUnit>().ConcatWNulls(ComplexAttributes).ConcatWNulls(ListComplexAttributes).ConcatWNulls(DynamicListComplexAttribs));
				}
				return children;
			}
		}
		#endregion

		#region blind class operations
		public ComplexAttrib()
		{
			Attributes = new ObservableCollection<Attrib>();
			ComplexAttributes = new ObservableCollection<ComplexAttrib>();
			ListComplexAttributes = new ObservableCollection<ListComplexAttrib>();
			DynamicListComplexAttribs = new ObservableCollection<DynamicListComplexAttrib>();
		}
		#endregion
	}

	/// <summary>
	/// Same members and child order as ComplexAttrib; the two differ only in type and XML element
	/// name.
	/// </summary>
	[System.Serializable]
	public class ListComplexAttrib : DataUnit
	{
		#region attributes and elements
		[XmlElement("Attrib")]
		public ObservableCollection<Attrib> Attributes { get; set; }

		[XmlElement("ComplexAttrib")]
		public ObservableCollection<ComplexAttrib> ComplexAttributes { get; set; }

		[XmlElement("ListComplexAttrib")]
		public ObservableCollection<ListComplexAttrib> ListComplexAttributes { get; set; }

		[XmlElement("DynamicListComplexAttrib")]
		public ObservableCollection<DynamicListComplexAttrib> DynamicListComplexAttribs { get; set; }


		[XmlIgnore]
		public override ObservableCollection<DataUnit> getAllChildren
		{
			get
			{
				if (children == null)
				{
					children = new ObservableCollection<DataUnit>(Attributes.Cast<DataUnit>().ConcatWNulls(ComplexAttributes).ConcatWNulls(ListComplexAttributes).ConcatWNulls(DynamicListComplexAttribs));
				}
				return children;
			}
		}
		#endregion

		#region blind class operations
		public ListComplexAttrib()
		{
			Attributes = new ObservableCollection<Attrib>();
			ComplexAttributes = new ObservableCollection<ComplexAttrib>();
			ListComplexAttributes = new ObservableCollection<ListComplexAttrib>();
			DynamicListComplexAttribs = new ObservableCollection<DynamicListComplexAttrib>();
		}
		#endregion
	}

	/// <summary>
	/// No constructor creates ComplexAttributes, so it may be null.
	/// </summary>
	[System.Serializable]
	public class DynamicListComplexAttrib : DataUnit
	{

		#region properties
		[XmlElement("ComplexAttrib")]
		public ObservableCollection<ComplexAttrib> ComplexAttributes { get; set; }

		[XmlIgnore]
		public override ObservableCollection<DataUnit> getAllChildren 
		{
			get 
			{
				if (children == null)
				{
					// The null fallback gives an empty children list instead of throwing when
					// ComplexAttributes was never set.
					children = new ObservableCollection<DataUnit>(ComplexAttributes ?? Enumerable.Empty<ComplexAttrib>());
				}
				return children;
			}
		}
		#endregion
	}
}
