/*
 * Groups SVG pages with HMIDataObjects under one DataUnit. Typed properties wrap the string fields
 * _enabled and _shortname, and they keep the virtual Name and Desc attributes in step with the
 * name and description. getAllChildren joins pages, objects and the two virtual attributes into
 * one cached collection. Other members renumber page orders, find the owning HMI, collect image
 * references, and check whether an object's id clashes with anything in the group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Interfaces;

namespace Cymemex.Common.ICFDataManager.Models
{
	/// <summary>
	/// Correlation of the SVGElement group of SVGs with HMIPoints defined in HMIPointsDescription.xml file
	/// </summary>
	[System.Serializable()]
#pragma warning disable CA1030 // Use events where appropriate
#pragma warning restore CA1030 // Use events where appropriate
	public class SVGGroup : DataUnit
	{
		[XmlElement(typeof(SVG), ElementName = "SVG")]
		public ObservableCollection<SVG> SVGs { get; set; }


		[XmlElement("HMIDataObject")]
		public ObservableCollection<HMIDataObject> HMIDataObjectList { get; internal set; }



		[XmlAttribute("shortname")]
		public string _shortname;

		[XmlIgnore()]
		public bool IsEnabled
		{
			// The setter stores the text "true" or "false"; reading interprets whatever string
			// _enabled holds.
			get { return Misc.IsTrue(this._enabled); }
			set
			{
				if (value)
					this._enabled = "true"; else
					this._enabled = "false";
			}
		}

		[XmlIgnore()]
		public string GrpName
		{
			// Reading GrpName has a side effect: when _shortname is empty, the getter copies Name
			// into it and keeps it.
			get
			{
				if (String.IsNullOrEmpty(this._shortname))
					this._shortname = this.Name;
				return this._shortname;
			}
			// Updates the virtual Name attribute so the children view shows the new value, then
			// raises change notification.
			set
			{
				this._shortname = value;
				if (this.virtualNameAttrib != null)
					this.virtualNameAttrib.Value = value;

				OnPropertyChanged("GrpName");
			}
		}

		[XmlIgnore()]
		public string GrpDesc
		{
			get { return this.Desc; }
			set
			{
				// Writes through to Desc and to the virtual Desc attribute, so both stay equal.
				this.Desc = value;
				if (this.virtualDescAttrib != null)
					this.virtualDescAttrib.Value = value;
				OnPropertyChanged("GrpDesc");
			}
		}

		[XmlIgnore()]
		public string ID
		{
			get
			{
				return this.Id;
			}
			// Setting ID also overwrites Name. For example, ID = "SLD3" makes Name "SLD3", but
			// GrpName keeps an already set _shortname.
			set
			{
				this.Id = value;
				this.Name = this.Id;
			}
		}



		[XmlIgnore()]
		private Attrib virtualNameAttrib;
		[XmlIgnore()]
		private Attrib virtualDescAttrib;

		public SVGGroup() : base()
		{
			this.SVGs = new ObservableCollection<SVG>();
			this.HMIDataObjectList = new ObservableCollection<HMIDataObject>();

			this._valKind = "Set";
			// Subclasses that set _userdata after calling this constructor replace this value.
			this._userdata = "true";

			this.virtualNameAttrib = new Attrib();
			this.virtualNameAttrib.Name = "Name";
			// These _id values "0" and "1" differ from the ones SLDsList gives its virtual
			// attributes ("Name" and "Desc").
			this.virtualNameAttrib._id = "0";
			this.virtualNameAttrib.Parent = this;

			this.virtualDescAttrib = new Attrib();
			this.virtualDescAttrib.Name = "Desc";
			this.virtualDescAttrib.Parent = this;
			this.virtualDescAttrib._id = "1";

			// Name may not be set yet at this point, so _shortname can stay empty until a later
			// SyncAttribs call or GrpName read.
			this.SyncAttribs();
		}


		[XmlIgnore()]
		public override ObservableCollection<DataUnit> getAllChildren
		{
			get
			{
				if (this.children == null)
				{
					if (this.SVGs != null)
						this.children = new ObservableCollection<DataUnit>(this.SVGs.Cast<DataUnit>().Concat(this.HMIDataObjectList.Cast<DataUnit>()));
					this.children.Add(this.virtualNameAttrib);
					this.children.Add(this.virtualDescAttrib);
				}
				return this.children;
			}
		}

		/// <summary>
		/// Returns -1 when there are no pages, so the maximum plus one gives 0 for a first page.
		/// </summary>
		public int GetMaxSVGOrder()
		{
			int maxOrder = -1;
			foreach (SVG svg in this.SVGs)
			{
				if (svg.Order > maxOrder)
					maxOrder = svg.Order;
			}
			return maxOrder;
		}

		/// <summary>
		/// Uses the same two passes as ReorderSLDList: duplicates move to 100000 and up, then each
		/// order becomes its rank in the sorted list. Here svgBaseOrder is added to each rank. For
		/// example, orders 3, 3, 7 with base 10 become 3, 100000, 7, and then 10, 12, 11.
		/// </summary>
		public bool ReorderSVGOs(int svgBaseOrder = 0)
		{
			int OrderNext = 100000;
			List<int> l = new List<int>();

			foreach (SVG svg in this.SVGs)
			{
				while (true)
				{
					if (l.IndexOf(svg.Order) < 0)
						break;
					else
					{
						svg.Order = OrderNext;
						OrderNext++;
					}
				}
				l.Add(svg.Order);
			}

			l.Sort();

			foreach (SVG svg in this.SVGs)
			{
				int k = l.IndexOf(svg.Order) + svgBaseOrder;
				svg.Order = k;
			}

			return true;
		}

		

		public void SyncAttribs()
		{

			// Applies the same fallback as the GrpName getter, so the virtual Name attribute shows
			// Name while no short name is set.
			if (String.IsNullOrEmpty(this._shortname))
				this._shortname = Name;

			this.virtualNameAttrib.Value = this._shortname;
			this.virtualDescAttrib.Value = this.Desc;
		}

		/// <summary>
		/// Checks two direct cases first: the parent is an HMI, or the parent is an SLDsList whose
		/// own parent is an HMI. Otherwise it runs a ZPath ancestor query and returns a result only
		/// when exactly one element comes back. A null result or any other count is logged as a
		/// developer error and returns null.
		/// </summary>
		public HMI getHMI()
		{
			if (this.Parent is SLDsList && (this.Parent as SLDsList).Parent is HMI)
				return (this.Parent as SLDsList).Parent as HMI;
			if (this.Parent is HMI)
				return this.Parent as HMI;

			IEnumerable<Cymemex.Common.ICFDataManager.Interfaces.IICFElement> eles = ZpathOperators.ZPathEvaluate("#ancestor::HMI#", this);
			if (eles == null)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ClassicError, CentralConsoleAndErrorManager.ErrorDetails.BadFormattedString, "#ancestor::HMI#", this);
				return null;
			}
			if (eles.Count() == 1)
				return eles.ElementAt(0) as HMI;

			CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.ClassicError, CentralConsoleAndErrorManager.ErrorDetails.BadFormattedString, "#ancestor::HMI# returns " + eles.Count().ToString() + " elements.", this);

			return null;
		}

		/// <summary>
		/// Appends references from every page first, then from the group's own objects, into the
		/// caller's list.
		/// </summary>
		public void GetAllImageFilesInUse(List<string> listRefs2ImageFiles)
		{
			for (int i = 0; i < this.SVGs.Count; i++)
				this.SVGs[i].GetAllImageFilesInUse(listRefs2ImageFiles);

			Operators.HMIDataObjMngr.GetImageFilesReferencesFromHDO(this.HMIDataObjectList, listRefs2ImageFiles);
		}


		/// <summary>
		/// Returns true on the first id equal to hdo2test's id when case is ignored. It checks the
		/// two virtual attributes, then the other objects (hdo2test itself is skipped by
		/// reference), then the page ids.
		/// </summary>
		public bool IsIDInUse(HMIDataObject hdo2test)
		{
			if (string.Compare(this.virtualNameAttrib.Id, hdo2test.Id, true) == 0)
				return true;
			if (string.Compare(this.virtualDescAttrib.Id, hdo2test.Id, true) == 0)
				return true;
			for (int i = 0; i < this.HMIDataObjectList.Count; i++)
			{
				if (this.HMIDataObjectList[i] != hdo2test)
				{
					if (String.Compare(this.HMIDataObjectList[i].Id, hdo2test.Id, true) == 0)
						return true;
				}
			}
			for (int i = 0; i < this.SVGs.Count; i++)
			{
				if (String.Compare(this.SVGs[i].Id, hdo2test.Id, true) == 0)
					return true;
			}
			return false;
		}

	}
}
