/*
 * Builds single-line diagram groups under an HMI. Each new diagram gets a unique "SLD" id and its
 * parent, and its order is one greater than the highest order among the HMI's existing diagrams.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using Cymemex.Common.CentralError;
using System.Diagnostics.CodeAnalysis;

namespace Cymemex.Common.ICFDataManager.Models
{
	[System.Serializable()]
#pragma warning disable CA1030 // Use events where appropriate
#pragma warning restore CA1030 // Use events where appropriate
	public class SLDiagram : SVGGroup
	{
		public SLDiagram() : base()
		{
		}

		public SLDiagram(HMI parentHMI) : this()
		{
			this.ID = parentHMI.GetUniqueID("SLD");
			this.Parent = parentHMI;
			// For example, if the siblings have orders 0, 1 and 4, the new order is 5. If the HMI
			// has no SLDList, the maximum is -1 and the new order is 0.
			this.Order = 1 + this.GetMaxSiblingtOrder();
		}

		public int GetMaxSiblingtOrder()
		{
			int maxOrder = -1;
			if ((this.Parent as HMI).SLDList == null)
				return maxOrder;
			foreach (SLDiagram sld in (this.Parent as HMI).SLDList.SLDs)
			{
				if (sld.Order > maxOrder)
					maxOrder = sld.Order;
			}
			return maxOrder;
		}
	}
}
