/*
 * Holds XML-serialized application options, and its child list is built from Features.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure.ExtensionMethods;

namespace Cymemex.Common.ICFDataManager.OptionsDataModel
{
	[XmlRoot(ElementName = "AppOptions")]
	public class AppOptions : Models.DataUnit
	{
		[XmlElement(@"Features")]
		public Models.Features Features { get; set; }

		[XmlIgnore]
		public override ObservableCollection<Models.DataUnit> getAllChildren
		{
			get
			{
				// The list is built once on first read and then cached in children, so a Features
				// value assigned afterwards does not change the list.
				if (children == null)
				{
					IEnumerable<Models.DataUnit> a = null;
					children = new ObservableCollection<Models.DataUnit>(a.ConcatSingle<Models.DataUnit>(Features));
				}
				return children;
			}
		}
	}
}
