/*
 * Groups single-line diagrams and HMIDataObjects under one DataUnit. It also carries two virtual
 * attributes, "Name" and "Desc", which SyncAttribs fills from the list's Name and Desc.
 * getAllChildren exposes the diagrams, the objects and those two attributes as one cached
 * collection. ReorderSLDList renumbers the diagram orders to 0..n-1.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Interfaces;

namespace Cymemex.Common.ICFDataManager.Models
{
	/// <summary>
	/// Correlation of the graphical SVG file with HMIPoints defined in HMIPointsDescription.xml file
	/// </summary>
	[System.Serializable()]
#pragma warning disable CA1030 // Use events where appropriate
#pragma warning restore CA1030 // Use events where appropriate
	public class SLDsList : DataUnit
	{
		[XmlElement(typeof(SLDiagram), ElementName = "SLDiagram")]
		public List<SLDiagram> SLDs;

		[XmlElement("HMIDataObject")]
		public ObservableCollection<HMIDataObject> HMIDataObjectList { get; internal set; }

		/// <summary>
		/// These attributes are never written to XML; they exist only so the children view can show
		/// the name and description, and they hold values only after SyncAttribs runs.
		/// </summary>
		[XmlIgnore()]
		private Attrib virtualNameAttrib;
		[XmlIgnore()]
		private Attrib virtualDescAttrib;

		public SLDsList() : base()
		{
			this.SLDs = new List<SLDiagram>();
			this.HMIDataObjectList = new ObservableCollection<HMIDataObject>();

			this._valKind = "Set";
			this._userdata = "false";

			this.virtualNameAttrib = new Attrib();
			this.virtualNameAttrib.Name = "Name";
			this.virtualNameAttrib.Id = "Name";
			this.virtualNameAttrib.Parent = this;

			this.virtualDescAttrib = new Attrib();
			this.virtualDescAttrib.Name = "Desc";
			this.virtualDescAttrib.Id = "Desc";
			this.virtualDescAttrib.Parent = this;

			this.SyncAttribs();
		}


		[XmlIgnore()]
		public override ObservableCollection<DataUnit> getAllChildren
		{
			get
			{
				// The collection is built on first access and then reused, so diagrams or objects
				// added to SLDs or HMIDataObjectList later do not appear in it.
				if (this.children == null)
				{
					if (this.SLDs != null)
						this.children = new ObservableCollection<DataUnit>(this.SLDs.Cast<DataUnit>().Concat(this.HMIDataObjectList.Cast<DataUnit>()));
					this.children.Add(this.virtualNameAttrib);
					this.children.Add(this.virtualDescAttrib);
				}
				return this.children;
			}
		}

		

		/// <summary>
		/// Works in two passes. The first pass makes orders unique by moving each duplicate to
		/// 100000, 100001 and so on. The second pass replaces each order with its rank in the
		/// sorted list. For example, orders 5, 2, 5 become 5, 2, 100000, and then 1, 0, 2.
		/// </summary>
		public bool ReorderSLDList()
		{
			int OrderNext = 100000;
			List<int> l = new List<int>();

			foreach (SLDiagram slDiagram in this.SLDs)
			{
				// The loop repeats because a replacement number from 100000 upward may itself
				// already be in use.
				while (true)
				{
					if (l.IndexOf(slDiagram.Order) < 0)
						break;
					else
					{
						slDiagram.Order = OrderNext;
						OrderNext++;
					}
				}
				l.Add(slDiagram.Order);
			}

			l.Sort();

			foreach (SLDiagram slDiag in this.SLDs)
			{
				int k = l.IndexOf(slDiag.Order);
				slDiag.Order = k;
			}

			return true;
		}



		public void SyncAttribs()
		{
			this.virtualNameAttrib.Value = this.Name;
			this.virtualDescAttrib.Value = this.Desc;
		}

		/// <summary>
		/// Appends references from every diagram first, then from the list's own objects, into the
		/// caller's list.
		/// </summary>
		public void GetAllImageFilesInUse(List<string> listRefs2ImageFiles)
		{
			for (int i = 0; i < this.SLDs.Count; i++)
				this.SLDs[i].GetAllImageFilesInUse(listRefs2ImageFiles);

			Operators.HMIDataObjMngr.GetImageFilesReferencesFromHDO(this.HMIDataObjectList, listRefs2ImageFiles);
		}
	}
}
