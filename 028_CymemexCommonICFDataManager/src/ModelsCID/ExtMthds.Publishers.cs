using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ExtensionMethods;


namespace Cymemex.Common.ICFDataManager.ModelsCID
{

/// <summary>
/// Extension methods for external references and SCL objects.
/// </summary>
public static partial class ExtMthds
{
	/// <summary>
	/// Retrieves the source FCDA (Functionally Constrained Data Attribute) for the given external reference and SCL.
	/// </summary>
	/// <param name="extRef">The external reference.</param>
	/// <param name="scl">The SCL (System Configuration Language) instance.</param>
	/// <returns>The source FCDA.</returns>
	public static tFCDA GetSourceFCDA(this tExtRef extRef, SCL scl)
	{
		try
		{
			// Single throws if the IED or LDevice is missing or duplicated. The catch below
			// reports it and returns null.
			var lDevice = scl.IED.Single(ied => ied.name == extRef.iedName).
				GetAllLDevices().
				Single(ld => ld.inst == extRef.srcLDInst);
			string dataSetName = string.Empty;
			// For a service type other than GOOSE or SMV, dataSetName stays empty and the dataset
			// lookup below runs with that name.
			if (extRef.serviceType == tServiceType.GOOSE)
			{
				var control = lDevice.LN0.GetGSEControl(extRef.srcCBName);
				dataSetName = control.datSet;
			}
			else if (extRef.serviceType == tServiceType.SMV)
			{
				var control = lDevice.LN0.GetSVControl(extRef.srcCBName);
				dataSetName = control.datSet;
			}
			var dataset = lDevice.LN0.DataSet.Single(dse => dse.name == dataSetName);
			// Each key compares with null and empty treated as equal. An FCDA or extRef with no daName
			// covers the whole data object. Otherwise the extRef daName must begin with the FCDA
			// daName, so FCDA "mag" matches extRef "mag.f". The first matching FCDA is returned.
			var fcda = dataset.FCDA.First(fcda => (fcda.ldInst ?? "") == (extRef.ldInst ?? "") && (fcda.prefix ?? "") == (extRef.prefix ?? "") && (fcda.lnClass ?? "") == (extRef.lnClass ?? "")
						&& (fcda.lnInst ?? "") == (extRef.lnInst ?? "") && (fcda.doName ?? "") == (extRef.doName ?? "") && ((string.IsNullOrEmpty(fcda.daName) || string.IsNullOrEmpty(extRef.daName) || extRef.daName.StartsWith(fcda.daName))));
			return fcda;
		}
		catch (Exception ex)
		{
			CentralConsoleAndErrorManager.ThrowErrorDeveloper("GetSourceFCDA <" + ex.Message + ">");
			return null;
		}
	}

	/// <summary>
	/// Retrieves the resource internal IDs for the given external reference.
	/// </summary>
	/// <param name="extRef">The external reference.</param>
	/// <returns>The resource internal IDs.</returns>
	public static IEnumerable<string> GetResourceIntIds(this tExtRef extRef)
	{
		if (!string.IsNullOrEmpty(extRef.intAddr))
		{
			// intAddr holds ';'-separated entries, and only the first ','-separated field of each
			// is kept. "R1,x;R2" yields R1 then R2. The method is lazy, so it runs only when
			// enumerated.
			string[] tokens = extRef.intAddr.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string token in tokens.Where(token => !string.IsNullOrEmpty(token)))
			{
				string[] parts = token.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				yield return parts[0];
			}
		}
	}

	/// <summary>
	/// Retrieves the resources for the given external reference.
	/// </summary>
	/// <param name="extRef">The external reference.</param>
	/// <param name="resources">The collection of resources.</param>
	/// <returns>The resources.</returns>
	public static IEnumerable<DataUnit> GetResources(this tExtRef extRef, IEnumerable<DataUnit> resources)
	{
		// Ids with no matching resource are dropped, and results keep intAddr order.
		// SingleOrDefault throws if two resources share an IntId.
		return extRef.
				GetResourceIntIds().
				Select(intID => resources.
								SingleOrDefault(res => res.IntId == intID)).
				Where(res => res != null);
	}

	/// <summary>
	/// Checks if any of the external references uses the resources of the given external reference.
	/// </summary>
	/// <param name="extRefs">The collection of external references.</param>
	/// <param name="extRef">The external reference to check against.</param>
	/// <returns>True if any of the external references uses the resources of the given external reference, otherwise false.</returns>
	public static bool AnyExtRefUsesResources(this IEnumerable<tExtRef> extRefs, tExtRef extRef)
	{
		foreach (var intId in extRef.GetResourceIntIds())
		{
			// Q references and the extRef itself (by reference) are ignored. The method returns
			// true on the first shared id.
			if (extRefs.Any(ext => !ext.IsQ() && ext.GetResourceIntIds().Contains(intId) && ext != extRef))
				return true;
		}
		return false;
	}

	/// <summary>
	/// Retrieves the GOOSE INs for the resources in the given source IED.
	/// </summary>
	/// <param name="sourceIED">The source IED.</param>
	/// <param name="resources">The collection of resources.</param>
	/// <returns>The resources to GOOSE INs mapping.</returns>
	public static Dictionary<DataUnit, string> GetResourcesGOOSEsIN(this IED sourceIED, IEnumerable<DataUnit> resources)
	{
		Dictionary<DataUnit, string> dic = new Dictionary<DataUnit, string>();

		// Dynamic-model IEDs always give an empty dictionary.
		if (!sourceIED.DynamicModel())
		{
			foreach (var res in resources.Where(at => !string.IsNullOrEmpty(at.CanSetValue) && at.CanSetValue.StartsWith("%$.References.61850") && at.CanSetValue.Contains("GOOSEsIN.0")))
			{
				var attri = Operators.DataOperators.GetReferencedElement(res.CanSetValue, sourceIED, false, true) as Attrib;
				if (attri != null)
				{
					var item = ExtMethodsForDataunit.GetParent<Item>(attri);
					if (item != null)
					{
						// The key is the tag followed by the id, so tag "GI" with Id 3 gives
						// "GI3".
						string itemtag = item.Tag + item.Id.ToString();
						// A resource listed twice keeps its first mapping.
						if (!dic.ContainsKey(res))
						{
							dic.Add(res, itemtag);
						}
					}
				}
			}
		}

		return dic;
	}


	/// <summary>
	/// Adds a publisher reference to the given external reference within the specified SCL and AP.
	/// </summary>
	/// <param name="extRef">The external reference.</param>
	/// <param name="ied">The IED object.</param>
	/// <param name="connAP">The connected AP name.</param>
	/// <returns>True if the publisher reference is added successfully, otherwise false.</returns>
	public static bool AddPublisherReference(this tExtRef extRef, IED ied, string connAP = null)
	{
		if (string.IsNullOrEmpty(connAP))
		{
			// With no AP given, the publisher AP is looked up in the external SCL.
			connAP = GetConnectedAP(DataSource.ExternalSCL, extRef.iedName, extRef.srcLDInst, extRef.srcCBName, null).apName;
		}
		// && stops at the first false step, and changes made by earlier steps stay. The order
		// matters: the IED and AccessPoint must exist in the current SCL before
		// AddPublisherControl and AddPublisherDataSet look them up.
		return AddPublisherControlBlock(ied.RelatedSCL, extRef, connAP) &&
		AddPublisherIEDReference(extRef.iedName, connAP, extRef.srcLDInst, ied.RelatedSCL) &&
		AddPublisherControl(ied.RelatedSCL, extRef, connAP) &&
		AddPublisherDataSet(ied.RelatedSCL, extRef, connAP) &&
		AddLNPublisherReference(extRef.iedName, connAP, extRef.ldInst, extRef.prefix, extRef.lnClass, extRef.lnInst, ied.RelatedSCL);
	}

	/// <summary>
	/// Adds a control block to the given SCL if it doesn't already exist.
	/// </summary>
	/// <param name="currentSCL">The current SCL object.</param>
	/// <param name="extRef">The external reference.</param>
	/// <param name="connAPName">The connected AP name.</param>
	/// <returns>True if the control block is added successfully, otherwise false.</returns>
	public static bool AddPublisherControlBlock(this SCL currentSCL, tExtRef extRef, string connAPName)
	{
		try
		{
			// false means the publisher address is not copied. connapp comes from the external
			// SCL, and connapse is the entry in the current SCL.
			currentSCL.AddConnectedAP(extRef.iedName, connAPName, out tConnectedAP connapp, out tConnectedAP connapse, false);
			if (extRef.serviceType == tServiceType.SMV)
			{
				var smv = GetSMV(connapse, extRef.srcLDInst, extRef.srcCBName);
				// An SMV entry already present in the current SCL is kept unchanged; only a
				// missing one is cloned from the publisher.
				if (smv == null)
				{
					smv = (GetSMV(connapp, extRef.srcLDInst, extRef.srcCBName)).
						CloneObject<tSMV>();
					connapse.SMV = connapse.SMV.AddToArray(smv);
				}
			}
			else
			{
				var gse = GetGSE(connapse, extRef.srcLDInst, extRef.srcCBName);
				if (gse == null)
				{
					gse = (GetGSE(connapp, extRef.srcLDInst, extRef.srcCBName)).CloneObject<tGSE>();
					connapse.GSE = connapse.GSE.AddToArray(gse);
				}
			}
			return true;
		}
		catch (Exception e)
		{
			CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error AddControlBlock <" + e.Message + ">");
			return false;
		}
	}

	/// <summary>
	/// Adds a connected AP to the given SCL if it doesn't already exist.
	/// </summary>
	/// <param name="currentSCL">The current SCL object.</param>
	/// <param name="iedName">The IED name.</param>
	/// <param name="apName">The AP name.</param>
	public static void AddConnectedAP(this SCL currentSCL, string iedName, string apName)
	{
		currentSCL.AddConnectedAP(iedName, apName, out tConnectedAP connapp, out tConnectedAP connapse, true);
	}

	/// <summary>
	/// Imports connected APs from the source SCL to the current SCL.
	/// </summary>
	/// <param name="currentSCL">The current SCL object.</param>
	/// <param name="sourceSCL">The source SCL object.</param>
	/// <param name="iedName">The IED name.</param>
	public static void ImportConnectedAPs(this SCL currentSCL, SCL sourceSCL, string iedName)
	{
		foreach (var sourceSubNet in sourceSCL.Communication.SubNetwork)
		{
			var conApped = sourceSubNet.ConnectedAP.SingleOrDefault(ap => ap.iedName == iedName);
			if (conApped != null)
			{
				var sn = currentSCL.Communication.SubNetwork.SingleOrDefault(net => net.name == sourceSubNet.name);
				if (sn == null)
				{
					sn = new tSubNetwork() { name = sourceSubNet.name };
					currentSCL.Communication.SubNetwork.Add(sn);
				}
				sn.ConnectedAP = sn.ConnectedAP.AddToArray(conApped.CloneObject<tConnectedAP>());
			}
		}
	}

	/// <summary>
	/// Adds a connected AP of the publisher to the given SCL if it doesn't already exist.
	/// </summary>
	/// <param name="currentSCL">The current SCL object.</param>
	/// <param name="iedName">The IED name.</param>
	/// <param name="apName">The AP name.</param>
	/// <param name="connAPPubl">The connected AP found in the external SCL.</param>
	/// <param name="connAPSubs">The connected AP in the current SCL.</param>
	/// <param name="IsclientLN">True to copy the address of the publisher connected AP.</param>
	private static void AddConnectedAP(this SCL currentSCL, string iedName, string apName, out tConnectedAP connAPPubl, out tConnectedAP connAPSubs, bool IsclientLN)
	{
		connAPSubs = null;
		connAPPubl = null;
		try
		{
			tSubNetwork subNetPubl = null;
			// The first external subnetwork holding this IED and AP wins.
			foreach (tSubNetwork sn in DataSource.ExternalSCL.Communication.SubNetwork)
			{
				var conap = sn.ConnectedAP.SingleOrDefault(ap => ap.iedName == iedName && ap.apName == apName);
				if (conap != null)
				{
					connAPPubl = conap;
					subNetPubl = sn;
					break;
				}
			}
			// Look first for a subnetwork already holding this AP, then for one named like the
			// publisher's subnetwork, and create one only if neither exists.
			tSubNetwork subNet = currentSCL.Communication.SubNetwork.SingleOrDefault(at => at.ConnectedAP.AnyAndNotNull(at1 => at1.iedName == iedName && at1.apName == apName));
			if (subNet == null)
			{
				subNet = currentSCL.Communication.SubNetwork.SingleOrDefault(net => net.name == subNetPubl.name);
			}
			if (subNet == null)
			{
				subNet = new tSubNetwork() { name = subNetPubl.name };
				currentSCL.Communication.SubNetwork.Add(subNet);
			}
			else
			{
				connAPSubs = subNet.ConnectedAP.SingleOrDefault(ap => ap.iedName == iedName && ap.apName == apName);
			}
			if (connAPSubs == null)
			{
				connAPSubs = new tConnectedAP();
				connAPSubs.iedName = iedName;
				connAPSubs.apName = apName;
				if (IsclientLN)
				{
					connAPSubs.Address = subNetPubl.ConnectedAP.SingleOrDefault(ap => ap.iedName == iedName && ap.apName == apName).Address;
				}
				subNet.ConnectedAP = subNet.ConnectedAP.AddToArray(connAPSubs);
			}
			else if (IsclientLN && connAPSubs.Address == null)
			{
				connAPSubs.Address = subNetPubl.ConnectedAP.SingleOrDefault(ap => ap.iedName == iedName && ap.apName == apName).Address;
			}
		}
		catch (Exception e)
		{
			// After an error the out values may be null or only partly set.
			CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error AddConnectedAP <" + e.Message + ">");
		}
	}


	/// <summary>
	/// Adds a publisher IED reference to the given SCL if it doesn't already exist.
	/// </summary>
	/// <param name="iedName">The IED name.</param>
	/// <param name="apName">The AP name.</param>
	/// <param name="ldInst">The LDevice instance.</param>
	/// <param name="currentSCL">The current SCL object.</param>
	/// <returns>True if the publisher IED reference is added successfully, otherwise false.</returns>
	public static bool AddPublisherIEDReference(string iedName, string apName, string ldInst, SCL currentSCL)
	{
		try
		{
			tIED iedPubl = DataSource.ExternalSCL.IED.SingleOrDefault(ch => ch.name == iedName);
			tIED ied = currentSCL.IED.SingleOrDefault(ch => ch.name == iedName);


			tAccessPoint ap = null;

			if (ied == null)
			{
				// A new IED takes the publisher's Services.
				ied = new tIED() { name = iedName, Services = iedPubl.Services };
				currentSCL.IED = currentSCL.IED.AddToArray(ied);
			}
			tAccessPoint apsub = null;
			tAccessPoint apPublis = iedPubl.AccessPoint.SingleOrDefault(ch => ch.name == apName);
			// An AP with ServerAt has no server of its own. The LDevices come from the AP it
			// names, and the client AP is kept in apsub to be copied after the server AP.
			if (apPublis.ServerAt != null)
			{
				apsub = apPublis;
				apPublis = iedPubl.AccessPoint.SingleOrDefault(ch => ch.name == apPublis.ServerAt[0].apName);
			}

			if (ied.AccessPoint != null)
			{
				ap = ied.AccessPoint.SingleOrDefault(ch => ch.name == apPublis.name);
			}

			if (ap == null)
			{
				ap = new tAccessPoint() { name = apPublis.name };
				ied.AccessPoint = ied.AccessPoint.AddToArray(ap);
			}

			// A new server starts with an empty LDevice list, so GetLDevice and Add below have a
			// list to work on.
			if (ap.Server == null)
			{
				tServer server = new tServer();
				server.Authentication = new tServerAuthentication();
				ap.Server = ap.Server.AddToArray(server);
				ap.Server[0].LDevice = new List<tLDevice>();
			}

			tLDevice lDeviceSubs = ap.GetLDevice(ldInst);
			if (lDeviceSubs == null)
			{
				tLDevice lDevicePubl = apPublis.Server[0].LDevice.SingleOrDefault(ch => ch.inst == ldInst);
				lDeviceSubs = new tLDevice();
				lDeviceSubs.inst = ldInst;
				lDeviceSubs.ldName = lDevicePubl.ldName;
				lDeviceSubs.desc = lDevicePubl.desc;

				ap.Server[0].LDevice.Add(lDeviceSubs);
				lDeviceSubs.LN0 = new LN0() { lnClass = lDevicePubl.LN0.lnClass, desc = lDevicePubl.LN0.desc };
				// The type id is prefixed with the IED name and "_" unless it already has that
				// prefix. Type "LLN0_T" for IED "P1" becomes "P1_LLN0_T". The template is imported
				// under that id.
				lDeviceSubs.LN0.lnType = lDevicePubl.LN0.lnType.StartsWith(iedName + "_") ? lDevicePubl.LN0.lnType : iedName + "_" + lDevicePubl.LN0.lnType;
				currentSCL.DataTypeTemplates.ImportLNodeType(lDevicePubl.LN0.lnType, lDeviceSubs.LN0.lnType, iedName);
			}



			// The client AP is copied whole, only when no AP with its name is present yet.
			if (apsub != null && apsub.ServerAt != null)
			{
				if (ied.AccessPoint != null)
				{
					ap = ied.AccessPoint.SingleOrDefault(ch => ch.name == apName);
				}
				if (ap == null)
				{
					ied.AccessPoint = ied.AccessPoint.AddToArray(apsub.CloneObject<tAccessPoint>());
				}
			}

			return true;
		}
		catch (Exception e)
		{
			CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error AddPublisherIEDReference <" + e.Message + ">");
			return false;
		}
	}

	/// <summary>
	/// Adds a publisher control to the given SCL if it doesn't already exist.
	/// </summary>
	/// <param name="currentSCL">The current SCL object.</param>
	/// <param name="extRef">The external reference.</param>
	/// <param name="apName">The AP name.</param>
	/// <returns>True if the publisher control is added successfully, otherwise false.</returns>
	private static bool AddPublisherControl(this SCL currentSCL, tExtRef extRef, string apName)
	{
		try
		{
			tIED iedPubl = DataSource.ExternalSCL.IED.SingleOrDefault(ch => ch.name == extRef.iedName);
			tIED ied = currentSCL.IED.SingleOrDefault(ch => ch.name == extRef.iedName);
			tAccessPoint ap = ied.AccessPoint.SingleOrDefault(ch => ch.name == apName);
			// Controls live on the server AP, so a ServerAt AP is resolved to the AP it names.
			if (ap.ServerAt != null)
			{
				apName = ap.ServerAt[0].apName;
			}

			tLDevice subld = ied.AccessPoint.SingleOrDefault(ch => ch.name == apName).GetLDevice(extRef.srcLDInst);

			if (extRef.serviceType == tServiceType.SMV)
			{
				tLDevice publd = iedPubl.AccessPoint.SingleOrDefault(ch => ch.name == apName).GetLDevice(extRef.srcLDInst);
				tSampledValueControl svPubl = publd.LN0.GetSVControl(extRef.srcCBName).CloneObject<tSampledValueControl>();
				tSampledValueControl svsub = subld.LN0.GetSVControl(extRef.srcCBName);
				// An existing control is replaced at the same index by a fresh clone of the
				// publisher's, so publisher settings always win.
				if (svsub == null)
				{
					subld.LN0.SampledValueControl = subld.LN0.SampledValueControl.AddToArray(svPubl);
				}
				else
				{
					int index = Array.IndexOf(subld.LN0.SampledValueControl, svsub);
					subld.LN0.SampledValueControl[index] = svPubl;
				}
			}
			else
			{
				tLDevice publd = iedPubl.AccessPoint.SingleOrDefault(ch => ch.name == apName).GetLDevice(extRef.srcLDInst);
				tGSEControl svPubl = publd.LN0.GetGSEControl(extRef.srcCBName).CloneObject<tGSEControl>();
				tGSEControl svsub = subld.LN0.GetGSEControl(extRef.srcCBName);
				if (svsub == null)
				{
					subld.LN0.GSEControl = subld.LN0.GSEControl.AddToArray(svPubl);
				}
				else
				{
					int index = Array.IndexOf(subld.LN0.GSEControl, svsub);
					subld.LN0.GSEControl[index] = svPubl;
				}
			}

			return true;
		}
		catch (Exception e)
		{
			CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error AddGSEControlPublisherReference <" + e.Message + ">");
			return false;
		}
	}

	/// <summary>
	/// Adds a publisher dataset to the given SCL if it doesn't already exist.
	/// </summary>
	/// <param name="currentSCL">The current SCL object.</param>
	/// <param name="extRef">The external reference.</param>
	/// <param name="apName">The AP name.</param>
	/// <returns>True if the publisher dataset is added successfully, otherwise false.</returns>
	private static bool AddPublisherDataSet(this SCL currentSCL, tExtRef extRef, string apName)
	{
		try
		{
			tIED iedPubl = DataSource.ExternalSCL.IED.SingleOrDefault(ch => ch.name == extRef.iedName);
			tIED ied = currentSCL.IED.SingleOrDefault(ch => ch.name == extRef.iedName);
			tAccessPoint ap = ied.AccessPoint.SingleOrDefault(ch => ch.name == apName);
			if (ap.ServerAt != null)
			{
				apName = ap.ServerAt[0].apName;
			}
			tLDevice subld = ied.AccessPoint.SingleOrDefault(ch => ch.name == apName).GetLDevice(extRef.srcLDInst);
			// Throws if the AP, server or LDevice is missing. The catch then reports the error and
			// returns false.
			tLN0 ld0Publ = iedPubl.AccessPoint.SingleOrDefault(ch => ch.name == apName).Server[0].LDevice.SingleOrDefault(ch => ch.inst == extRef.srcLDInst).LN0;

			tControlWithIEDName cbPubl;
			if (extRef.serviceType == tServiceType.SMV)
			{
				cbPubl = ld0Publ.GetSVControl(extRef.srcCBName);

			}
			else
			{
				cbPubl = ld0Publ.GetGSEControl(extRef.srcCBName);
			}
			string datasetname = cbPubl.datSet;

			tDataSet dataSetPubl = ld0Publ.DataSet.SingleOrDefault(dse => dse.name == datasetname);

			currentSCL.AddPublisherDataSet(dataSetPubl, subld, extRef.iedName, apName);

			return true;
		}
		catch (Exception e)
		{
			CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error AddDataSetPublisherReference <" + e.Message + ">");
			return false;
		}
	}

	/// <summary>
	/// Copies a publisher dataset to the given LDevice, replacing an existing one with the same name.
	/// </summary>
	/// <param name="dataSetPubl">The publisher dataset.</param>
	/// <param name="lDeviceSubs">The target LDevice.</param>
	private static void CopyPublisherDataSet(tDataSet dataSetPubl, tLDevice lDeviceSubs)
	{
		tDataSet subDataSet = null;
		if (lDeviceSubs.LN0.DataSet != null)
		{
			subDataSet = lDeviceSubs.LN0.DataSet.SingleOrDefault(dse => dse.name == dataSetPubl.name);
		}
		if (subDataSet == null)
		{
			// The dataset is always a clone. An existing one with the same name is overwritten in
			// place, which keeps its position in the array.
			subDataSet = dataSetPubl.CloneObject<tDataSet>();
			lDeviceSubs.LN0.DataSet = lDeviceSubs.LN0.DataSet.AddToArray(subDataSet);
		}
		else
		{
			int index = Array.IndexOf(lDeviceSubs.LN0.DataSet, subDataSet);
			subDataSet = dataSetPubl.CloneObject<tDataSet>();
			lDeviceSubs.LN0.DataSet[index] = subDataSet;
		}
	}

	/// <summary>
	/// Adds a publisher dataset to the given SCL if it doesn't already exist.
	/// </summary>
	/// <param name="currentSCL">The current SCL object.</param>
	/// <param name="dataSetPubl">The publisher dataset.</param>
	/// <param name="lDeviceSubs">The target LDevice.</param>
	/// <param name="iedNamePubl">The publisher IED name.</param>
	/// <param name="apName">The AP name.</param>
	/// <returns>True if the publisher dataset is added successfully, otherwise false.</returns>
	private static bool AddPublisherDataSet(this SCL currentSCL, tDataSet dataSetPubl, tLDevice lDeviceSubs, string iedNamePubl, string apName)
	{
		try
		{
			tDataSet subDataSet = null;
			CopyPublisherDataSet(dataSetPubl, lDeviceSubs);
			if (lDeviceSubs.LN0.DataSet != null)
			{
				subDataSet = lDeviceSubs.LN0.DataSet.SingleOrDefault(dse => dse.name == dataSetPubl.name);
			}
			// Every LDevice named by an FCDA of the copied dataset is created before any LN is
			// added.
			foreach (var ldinst in subDataSet.FCDA.Select(fcda => fcda.ldInst).Distinct())
			{
				AddPublisherLDevice(iedNamePubl, apName, ldinst, currentSCL);
			}
			// The current SCL's first IED name selects the ICF IED. LN copies for each FCDA are
			// made only for dynamic models.
			if (DataSource.ICF.IEDs.Single(ied => Operators.DataOperators.GetIEDNameAttrib_FromIED(ied)._value == currentSCL.IED[0].name).DynamicModel())
			{
				foreach (var fcda in subDataSet.FCDA)
				{
					AddLNPublisherReference(iedNamePubl, apName, fcda.ldInst, fcda.prefix, fcda.lnClass, fcda.lnInst, currentSCL);
				}
			}
			return true;
		}
		catch (Exception e)
		{
			CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error AddDataSetPublisherReference <" + e.Message + ">");
			return false;
		}
	}

	/// <summary>
	/// Adds a publisher LN reference to the given SCL if it doesn't already exist.
	/// </summary>
	/// <param name="iedName">The IED name.</param>
	/// <param name="apName">The AP name.</param>
	/// <param name="nameld">The LDevice instance name.</param>
	/// <param name="prefix">The LN prefix.</param>
	/// <param name="lnclass">The LN class.</param>
	/// <param name="lninst">The LN instance.</param>
	/// <param name="currentSCL">The current SCL object.</param>
	/// <returns>True if the publisher LN reference is added successfully, otherwise false.</returns>
	public static bool AddLNPublisherReference(string iedName, string apName, string nameld, string prefix, string lnclass, string lninst, SCL currentSCL)
	{
		try
		{
			tIED iedPubl = DataSource.ExternalSCL.IED.SingleOrDefault(ch => ch.name == iedName);
			tAccessPoint ap = iedPubl.AccessPoint.SingleOrDefault(ch => ch.name == apName);
			if (ap.ServerAt != null)
			{
				ap = iedPubl.AccessPoint.SingleOrDefault(ch => ch.name == ap.ServerAt[0].apName);
			}

			tLDevice ld = ap.Server[0].LDevice.SingleOrDefault(ch => ch.inst == nameld);
			var subld = AddPublisherLDevice(iedName, ap.name, nameld, currentSCL);

			// The LN0 already came with the LDevice, so there is nothing to add.
			if (lnclass == subld.LN0.lnClass)
			{
				return true;
			}

			var lnPubl = ld.FindLNode(lnclass, lninst, prefix);
			var lnsub = subld.FindLNode(lnclass, lninst, prefix);
			if (lnsub == null)
			{
				lnsub = new tLN();
				lnsub.desc = lnPubl.desc;
				// Here the prefix test is the IED name alone, without "_". A type that already
				// starts with the IED name is kept as is.
				lnsub.lnType = lnPubl.lnType.StartsWith(iedName) ? lnPubl.lnType : iedName + "_" + lnPubl.lnType;
				lnsub.lnClass = lnPubl.lnClass;
				lnsub.inst = lnPubl.inst;
				lnsub.prefix = lnPubl.prefix;
				subld.LN.Add(lnsub);
			}
			// Runs even when the LN already existed, so its type is always imported.
			currentSCL.DataTypeTemplates.ImportLNodeType(lnPubl.lnType, lnsub.lnType, iedName);
			return true;
		}
		catch (Exception e)
		{
			CentralConsoleAndErrorManager.ThrowErrorDeveloper("Error AddLNPublisherReference <" + e.Message + ">");
			return false;
		}
	}
}
}
