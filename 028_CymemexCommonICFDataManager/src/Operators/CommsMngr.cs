/*
 * Keeps one SVG communications page inside DataSource.ICF in step with the model's IEDs, and turns
 * lines drawn on that page into port settings in the SCUs' device tables. Each IED is shown as a
 * groupNode whose Name holds the IED Id (for a virtual IED, the Id of its SCU) and whose _link
 * holds the IED identifier. Its port rectangles carry ConnectivityNodePath strings, and each
 * pathElement joins two such paths. Build and Sync methods place groups and remove stale ones;
 * SetConnection and ResetConnection sort the two endpoints into SCU, relay or other and write or
 * blank IFType and ComsPort, walking through other-type IEDs recursively. Many lookups index
 * SVGs[0] without checking, so CreateCommsPage or InitCommsPage must run first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Linq;

using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;

using Cymemex.Common.ICFDataManager.Interfaces;
using Cymemex.Common.ICFDataManager.Models;

using MessageBox = Xceed.Wpf.Toolkit.MessageBox;


namespace Cymemex.Common.ICFDataManager.Operators 
{		
	/// <summary>
	/// Stateless apart from the legacy-mode cache and the undo callback below; every other method
	/// reads and writes the shared DataSource.ICF model directly.
	/// </summary>
	public static class CommsMngr
	{		
		#region attribs
		/// <summary>
		/// Stroke of a selected port rectangle; IsRectangleConnectorSelected recognises selection
		/// by comparing colours with this brush.
		/// </summary>
		private static Brush brush_cursor_conector = Brushes.Fuchsia;
		/// <summary>
		/// Default stroke of port rectangles, so an unselected port shows no outline.
		/// </summary>
		private static Brush brush_no_cursor_conector = Brushes.Transparent;
		/// <summary>
		/// Fill of the main rectangle of a virtual IED, used in place of the type colour that real
		/// IEDs get.
		/// </summary>
		private static Brush BrushVirtualIED = Brushes.Snow;
		
		/// <summary>
		/// Height reserved for one line of text, used both in the port height and in the band
		/// between the top and bottom port rows.
		/// </summary>
		private static int constTextHeight = 12;

		/// <summary>
		/// Port stroke width, also the marker SetRectangleConnector writes and IsRectangleConnector
		/// tests; port width and height each include it twice.
		/// </summary>
		private static int grueso_cursor_conector = 2;
		/// <summary>
		/// Port width: 2*2 + 28 = 32 units.
		/// </summary>
		private static int ancho_puerto = 2*grueso_cursor_conector + 28;
		/// <summary>
		/// Port height: 2*2 + 12 = 16 units.
		/// </summary>
		private static int alto_puerto = 2*grueso_cursor_conector + constTextHeight;
		/// <summary>
		/// Horizontal gap before the first port and between neighbouring ports.
		/// </summary>
		private static int inter_x_puerto = 6;
		
		/// <summary>
		/// Left and right margin around the IED name when the name, not the ports, sets the width.
		/// </summary>
		private static int gap_x_texto_ied = 6;
		/// <summary>
		/// Vertical gap between a port row and the name band, applied once above and once below the
		/// name.
		/// </summary>
		private static int gap_y_texto_puerto = 6;
		
		private static string fontFamTextIED = "Tahoma";
		private static double fontSizTextIED = 11;
		private static string fontFamTextPort = "Small";
		private static double fontSizTextPort = 8;
		
		/// <summary>
		/// MinX/MinY give the first slot tried for a new IED; DefWidth/DefHeight and the offsets
		/// set the grid used for overlap tests and placement, not the real drawn size.
		/// </summary>
		private static int MinXForIED = 10;
		private static int MinYForIED = 10;
		private static int DefWidthForIED = 225;
		private static int OffsetXForIED = 10;
		private static int DefHeightForIED = 80;
		private static int OffsetYForIED = 10;
		
		/// <summary>
		/// Lower bound for the computed IED width, so an IED with a short name and no ports stays
		/// at least 52 wide.
		/// </summary>
		private static int MinIEDWidth = 52;
		
		/// <summary>
		/// Attribute names looked up on SCU device table items; TagVirtual is instead written to
		/// groupNode._subtype to mark virtual IED groups.
		/// </summary>
		private static string TagIEDIdentfier = "IED_id";
		private static string TagIEDName = "IED_name";
		private static string TagVirtual = "Virtual";
		private static string TagComsPort = "ComsPort";
		
		/// <summary>
		/// Optional callback set by SetEmptyUndoQueueFunction and invoked with the comms page by
		/// EmptyUndoRedoQueues.
		/// </summary>
		private static Func<object, bool> cbEmptyUndoRedoQueue = null;
		/// <summary>
		/// Cache keyed by the IED's GetHashCode; true means the SCU has a working new-mode
		/// configuration. Filled lazily by IsLegacyMode and eagerly by TestPageComsLegacyMode.
		/// </summary>
		private static Dictionary<int, bool> ucsPageComsModes = new Dictionary<int, bool>();

		/// <summary>
		/// Warning state computed when building an IED group: Repeated colours the main border red,
		/// Undefined widens it to 3, RepeatedUndefined does both.
		/// </summary>
		public enum IEDWarning
		{
			None, Repeated, Undefined, RepeatedUndefined
		}
		#endregion	
		
		#region general support methods	
		
		/// <summary>
		/// A reference is any string that both starts and ends with "%"; the single string "%" also
		/// passes, and null returns false.
		/// </summary>
		public static bool IsReference(string reference)
		{
			if (reference != null && reference.StartsWith("%") && reference.EndsWith("%"))
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// A null SCU counts as legacy. Otherwise the first call stores HasPageComsNewModeConf
		/// under the IED's hash code, and every later call reuses that stored answer, so later
		/// edits to EditComsDef do not change the result.
		/// </summary>
		public static bool IsLegacyMode(IED ucs)
		{
			bool testComsMode = true;

			if (ucs == null)
			{
				return true;
			}

			if (!ucsPageComsModes.TryGetValue(ucs.GetHashCode(), out testComsMode))
			{
				testComsMode = HasPageComsNewModeConf(ucs);
				ucsPageComsModes.Add(ucs.GetHashCode(), testComsMode);
			}

			return !testComsMode;
		}
		
		#region graphic layout queries

		/// <summary>
		/// Logs and returns false when the page is missing or the item is null; otherwise extracts
		/// the item's IED identifier and checks group _link values.
		/// </summary>
		public static bool IsIEDReferencedByItem_AtComsPage(Item itemTIED)
		{
			if (!IsCommsPageAvailable())
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.IED_and_Connections, "IsIEDReferencedByItem_AtComsPage: error at DataSource.ICF.Comm_Node.Connections.SVGs chain: Comms page does not exist.");
				return false;
			}
			if (itemTIED == null)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.IED_and_Connections, "IsIEDReferencedByItem_AtComsPage: item cannot be null.");
				return false;
			}

			return IsIEDReferencedByIdentifier_AtComsPage(DataOperators.GetIEDIdentifier_FromItem(itemTIED));
		}
		
		/// <summary>
		/// Matches the identifier against each group's _link, ignoring case; groups with an empty
		/// _link are skipped. Returns false when the comms page is unavailable.
		/// </summary>
		public static bool IsIEDReferencedByIdentifier_AtComsPage(string testIED_id)
		{
			if (string.IsNullOrEmpty(testIED_id))
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.IED_and_Connections, "IsIEDReferencedByIdentifier_AtComsPage: id for IED cannot be empty or null.");
				return false;
			}
			if (IsCommsPageAvailable())
			{
				for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
				{
					if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is groupNode)
					{
						if (!string.IsNullOrEmpty((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode)._link))
						{
							if (string.Compare((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode)._link, testIED_id, true) == 0)
							{
								return true;
							}
						}
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Same walk as the identifier version but compares the group's Name, which holds the IED
		/// Id for real IEDs and the SCU Id for virtual ones.
		/// </summary>
		public static bool IsIEDReferencedById_AtComsPage(string idIED)
		{
			if (string.IsNullOrEmpty(idIED))
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.IED_and_Connections, "IsIEDReferencedById_AtComsPage: id for IED cannot be empty or null.");
				return false;
			}
			if (IsCommsPageAvailable())
			{
				for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
				{
					if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is groupNode)
					{
						if (string.Compare((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode).Name, idIED, true) == 0)
						{
							return true;
						}
					}
				}
			}
			
			return false;
		}
		#endregion
		
		#region database source queries

		/// <summary>
		/// Compares the item's identifier with the identifier of each ICF IED, ignoring case; a
		/// model without an IED list gives false.
		/// </summary>
		public static bool IsIEDReferencedByItem_AtICF(Item itemTIED)
		{	
			if (DataSource.ICF.IEDs == null)
			{
				return false;
			}
			
			string idTestIED = DataOperators.GetIEDIdentifier_FromItem(itemTIED);
			for (int iedIdx = 0; iedIdx < DataSource.ICF.IEDs.Count; iedIdx++)
			{
				string idIED = DataOperators.GetIEDIdentifier_FromIED(DataSource.ICF.IEDs[iedIdx]);
				if (string.Compare(idTestIED, idIED, true) == 0)
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Compares against the IED Id property, not the identifier attribute, ignoring case.
		/// </summary>
		public static bool IsIEDReferencedByIdentifier_AtICF(string testIEDId)
		{			
			if (DataSource.ICF.IEDs == null)
			{
				return false;
			}
			
			for (int iedIdx = 0; iedIdx < DataSource.ICF.IEDs.Count; iedIdx++)
			{
				if (string.Compare(DataSource.ICF.IEDs[iedIdx].Id, testIEDId, true) == 0)
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// True only when some control unit's device table holds an item with this identifier. The
		/// walk skips devices in legacy mode and stops with false at the first control unit whose
		/// table path does not resolve to exactly one element.
		/// </summary>
		public static bool IsIEDReferencedByIdentifier_AtSCUDB(string IEDIdentifier)
		{			
			if (DataSource.ICF.IEDs == null)
			{
				return false;
			}
			
			for (int iedIdx = 0; iedIdx < DataSource.ICF.IEDs.Count; iedIdx++)
			{
				if (IsLegacyMode(DataSource.ICF.IEDs[iedIdx]))
				{
					continue;
				}
				// The device table is located through the SCU's own zpath; a result other than
				// exactly one element ends the whole search with false.
				IEnumerable<IICFElement> foundIEDs = ZpathOperators.ZPathEvaluate(DataOperators.GetZPath2ReferenceDBFromSCU(DataSource.ICF.IEDs[iedIdx]), DataSource.ICF.IEDs[iedIdx]);
				if (foundIEDs == null || foundIEDs.Count() != 1)
				{
					return false;
				}
				else
				{
					// Only children of type Item are tested; other child elements of the table are
					// passed over.
					for (int itemIdx = 0; itemIdx < foundIEDs.ElementAt(0).getAllChildren.Count(); itemIdx++)
					{
						if (foundIEDs.ElementAt(0).getAllChildren.ElementAt(itemIdx) is Item)
						{
							string idReferencedIED = DataOperators.GetIEDIdentifier_FromItem(foundIEDs.ElementAt(0).getAllChildren.ElementAt(itemIdx) as Item);
							if (string.Compare(IEDIdentifier, idReferencedIED, true) == 0)
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// A null identifier is logged and reported as present, so callers treat an IED without
		/// identifier as already in the table.
		/// </summary>
		public static bool IsIED_AtSCUDB(IED testIED, IED scu)
		{
			string idTestIED = DataOperators.GetIEDIdentifier_FromIED(testIED);
			if (idTestIED == null)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.BgWorker_Reading_ICF_file, "IsIED_AtSCUDB: idTestIED shouldn't be null");
				return true;
			}
			if (DataOperators.GetItemReferencedByIdentifier_FromSCUDB(idTestIED, scu) != null)
			{
				return true;
			}
			return false;
		}
		#endregion
		
		/// <summary>
		/// Convenience overload for the loaded model.
		/// </summary>
		public static bool IsCommsPageAvailable()
		{
			return IsCommsPageAvailable(DataSource.ICF);
		}
		
		/// <summary>
		/// The page counts as available only when the whole Comm_Node chain exists and holds
		/// exactly one SVG; zero or several SVGs both give false.
		/// </summary>
		public static bool IsCommsPageAvailable(ICFModel icf_model)
		{
			if (icf_model.Comm_Node == null || icf_model.Comm_Node.Connections == null || icf_model.Comm_Node.Connections.GraphicLayout == null 
			    || icf_model.Comm_Node.Connections.GraphicLayout.SVGs == null || icf_model.Comm_Node.Connections.GraphicLayout.SVGs.Count != 1)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// True as soon as one group on the page has an SCU type in its _type field.
		/// </summary>
		public static bool IsSCU_AtComsPage()
		{
			if (IsCommsPageAvailable())
			{
				for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
				{
					if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is groupNode)
					{
						if (DataOperators.IsSCU((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode)._type))
						{
							return true;
						}
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Edges are inclusive: a point on the border of the area counts as inside.
		/// </summary>
		public static bool IsPointInArea(Point pos, Point posTest, Size sizeTest)
		{
			if (pos.X >= posTest.X && pos.X <= (posTest.X + sizeTest.Width) &&
			    pos.Y >= posTest.Y && pos.Y <= (posTest.Y + sizeTest.Height))
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Tests each corner of a default-sized box at pos1 against a default-sized box at pos2 and
		/// then the reverse. With inclusive edges, (10,10) and (235,10) overlap because 10+225
		/// touches 235, while (245,10) does not.
		/// </summary>
		public static bool AreIEDPositionsOverlapped(Point pos1, Point pos2)
		{
			Size size1 = new Size(DefWidthForIED, DefHeightForIED);
			
			if (IsPointInArea(pos1, pos2, size1) ||
			    IsPointInArea(new Point(pos1.X, pos1.Y + DefHeightForIED), pos2, size1) ||
			    IsPointInArea(new Point(pos1.X + DefWidthForIED, pos1.Y), pos2, size1) ||
			    IsPointInArea(new Point(pos1.X + DefWidthForIED, pos1.Y + DefHeightForIED), pos2, size1))
			{
				return true;
			}
			
			if (IsPointInArea(pos2, pos1, size1) ||
			    IsPointInArea(new Point(pos2.X, pos2.Y + DefHeightForIED), pos1, size1) ||
			    IsPointInArea(new Point(pos2.X + DefWidthForIED, pos2.Y), pos1, size1) ||
			    IsPointInArea(new Point(pos2.X + DefWidthForIED, pos2.Y + DefHeightForIED), pos1, size1))			
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// A port with no IFType or no IFType value accepts any partner; AreCompatibleConnectors
		/// returns true for it at once.
		/// </summary>
		public static bool IsAMultiConnectionNode(ConnectivityNode conNode)
		{
			if (conNode.IFType == null || conNode.IFType.Valor == null)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Looks up the first interface definition whose type, and subtype when both sides have
		/// one, match conNode1, then scans its ConnTo list. A "*" entry or a type/subtype match
		/// with conNode2 gives true; reaching the end of that list gives false without trying later
		/// definitions. Missing definitions are logged and treated as compatible.
		/// </summary>
		public static bool AreCompatibleConnectors(ConnectivityNode conNode1, ConnectivityNode conNode2)
		{
			if (IsAMultiConnectionNode(conNode1) || IsAMultiConnectionNode(conNode2))
			{
				return true;
			}
			
			if (DataSource.ICF.Comm_Node.InterfacesTypeDef == null)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.BgWorker_Reading_ICF_file, "AreCompatibleConnectors: DataSource.ICF.Comm_Node.InterfacesTypeDef shouldn't be null");
				return true;
			}
			
			// No matching definition for conNode1's type falls through to the final false.
			for (int defItfIdx = 0; defItfIdx < DataSource.ICF.Comm_Node.InterfacesTypeDef.Interfaces.Count; defItfIdx++)
			{
				if (string.Compare(DataSource.ICF.Comm_Node.InterfacesTypeDef.Interfaces[defItfIdx].ifType, conNode1.IFType.Valor.ToString(), true) == 0)
				{
					if (DataSource.ICF.Comm_Node.InterfacesTypeDef.Interfaces[defItfIdx].IFSubType == null ||
					    conNode1.IFSubType == null ||
					    string.Compare(DataSource.ICF.Comm_Node.InterfacesTypeDef.Interfaces[defItfIdx].IFSubType, conNode1.IFSubType.Valor.ToString(), true) == 0)
					{
						for (int connToIdx = 0; connToIdx < DataSource.ICF.Comm_Node.InterfacesTypeDef.Interfaces[defItfIdx].ConnTo.Count; connToIdx++)
						{
							if (string.Compare(DataSource.ICF.Comm_Node.InterfacesTypeDef.Interfaces[defItfIdx].ConnTo[connToIdx].IfType, "*") == 0)
							{
								return true;
							}
							
							if (string.Compare(DataSource.ICF.Comm_Node.InterfacesTypeDef.Interfaces[defItfIdx].ConnTo[connToIdx].IfType, conNode2.IFType.Valor.ToString(), true) == 0)
							{
								if (DataSource.ICF.Comm_Node.InterfacesTypeDef.Interfaces[defItfIdx].ConnTo[connToIdx].IFSubType == null ||
								    conNode2.IFSubType == null ||
								    string.Compare(DataSource.ICF.Comm_Node.InterfacesTypeDef.Interfaces[defItfIdx].ConnTo[connToIdx].IFSubType, conNode2.IFSubType.Valor.ToString(), true) == 0)
								{
									return true;
								}
							}
						}
						return false;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// A connection belongs to the list when either endpoint equals any listed port path,
		/// ignoring case.
		/// </summary>
		public static bool IsConnectionInConnectionList(pathElement connection, List<string> listConnections)
		{
			for (int pathIdx = 0; pathIdx < listConnections.Count; pathIdx++)
			{
				if (string.Compare(connection.SourceNodePath, listConnections[pathIdx], true) == 0 || string.Compare(connection.DestNodePath, listConnections[pathIdx], true) == 0)
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Reports a direct link only: first keeps the connections touching any port of ied1, then
		/// looks among those for one touching a port of ied2.
		/// </summary>
		public static bool AreAlreadyConnected(IED ied1, IED ied2)
		{
			if (ied1 == null || ied2 == null)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.BgWorker_Reading_ICF_file, "AreAlreadyConnected: ieds cannot be null");
				return false;
			}
			
			List <pathElement> listConnections = GetListConnections_FromComsPage();
			List <pathElement> partialList = new List<pathElement>();
			
			groupNode gnIED1 = null;
			// Virtual IEDs are found by identifier because their group Name holds the SCU Id; real
			// ones are found by Id.
			if (ied1 is VirtualIED)
			{
				gnIED1 = GetIEDReferencedByIdentifier_FromComsPage(DataOperators.GetIEDIdentifier_FromIED(ied1));
			}
			else
			{
				gnIED1 = GetIEDReferencedById_FromComsPage(ied1.Id);			
			}
			// A group that cannot be found yields an empty port list, so the result becomes false.
			List<string> allConnectionsIED1 = GetListPortsFromGroupNode(gnIED1);
			
			for (int pathIdx = 0; pathIdx < listConnections.Count; pathIdx++)
			{
				if (IsConnectionInConnectionList(listConnections[pathIdx], allConnectionsIED1))
				{
					partialList.Add(listConnections[pathIdx]);
				}
			}
			
			groupNode gnIED2 = null;
			if (ied2 is VirtualIED)
			{
				gnIED2 = GetIEDReferencedByIdentifier_FromComsPage(DataOperators.GetIEDIdentifier_FromIED(ied2));
			}
			else
			{
				gnIED2 = GetIEDReferencedById_FromComsPage(ied2.Id);
			}
			List<string> allConnectionsIED2 = GetListPortsFromGroupNode(gnIED2);
			
			for (int pathIdx = 0; pathIdx < partialList.Count; pathIdx++)
			{
				if (IsConnectionInConnectionList(partialList[pathIdx], allConnectionsIED2))
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// An empty or null direction on either side is treated as a wildcard; otherwise directions
		/// must be equal ignoring case.
		/// </summary>
		public static bool ArePortDirectionsCompatibles(string dir1, string dir2)
		{
			if (string.IsNullOrEmpty(dir1) || string.IsNullOrEmpty(dir2))
			{
				return true;
			}
			if (string.Compare(dir1, dir2, true) == 0)
			{
				return true;
			}			
			return false;
		}
		
		/// <summary>
		/// New mode needs an SCU whose EditComsDef has both zpaths set and whose item zpath
		/// resolves to exactly one element; when the paths are set but the count differs, the zpath
		/// is logged before returning false.
		/// </summary>
		public static bool HasPageComsNewModeConf(IED scuIED)
		{
			if(!DataOperators.IsSCU(scuIED))
			{
				return false;
			}
			
			if (scuIED.EditComsDef != null && !string.IsNullOrEmpty(scuIED.EditComsDef.itemIEDZPath) && !string.IsNullOrEmpty(scuIED.EditComsDef.virtualIEDZPath))
			{
				IEnumerable<IICFElement> foundIEDs = ZpathOperators.ZPathEvaluate(scuIED.EditComsDef.itemIEDZPath, scuIED);
				if (foundIEDs != null && foundIEDs.Count() == 1)
				{
					return true;
				}
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.Zpath_analysis, "Error running zpath <"+scuIED.EditComsDef.itemIEDZPath+">");
			}
			
			return false;
		}
		
		/// <summary>
		/// The path is resolved through DataOperators; a path that does not lead to a
		/// ConnectivityNode is simply not an input port.
		/// </summary>
		public static bool IsINPort(string ConnectivityNodePath)
		{
			object objRef = DataOperators.GetReferencedElement(ConnectivityNodePath, null, false, true );
			if (objRef == null || !(objRef is ConnectivityNode))
			{				
				return false;
			}
			return IsINPort(objRef as ConnectivityNode);
		}
		
		/// <summary>
		/// Case-insensitive "IN" test; null node or empty direction gives false.
		/// </summary>
		public static bool IsINPort(ConnectivityNode ConNode)
		{	
			if (ConNode != null && !string.IsNullOrEmpty(ConNode.PortDirection) && string.Compare(ConNode.PortDirection, "IN", true) == 0)
			{
				return true;
			}
			return false;
		}
		
		public static bool IsOUTPort(string ConnectivityNodePath)
		{
			object objRef = DataOperators.GetReferencedElement(ConnectivityNodePath, null, false, true );
			if (objRef == null || !(objRef is ConnectivityNode))
			{				
				return false;
			}
			return IsOUTPort(objRef as ConnectivityNode);
		}
		
		/// <summary>
		/// Case-insensitive "OUT" test; null node or empty direction gives false.
		/// </summary>
		public static bool IsOUTPort(ConnectivityNode ConNode)
		{	
			if (ConNode != null && !string.IsNullOrEmpty(ConNode.PortDirection) && string.Compare(ConNode.PortDirection, "OUT", true) == 0)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Wraps the single path in a list so IsConnectionInConnectionList can test each page
		/// connection; either endpoint matching counts as in use.
		/// </summary>
		public static bool IsNodeInUse(string node)
		{
			List <pathElement> listConnections = GetListConnections_FromComsPage();
			
			// Now we compare the partial list with the used connections at the IED node
			List<string> tmpList = new List<string>();
			tmpList.Add(node);
			for (int pathIdx = 0; pathIdx < listConnections.Count; pathIdx++)
			{
				if (IsConnectionInConnectionList(listConnections[pathIdx], tmpList))
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Assumes both the rectangle stroke and the selection brush are SolidColorBrush; compares
		/// colours, not brush instances.
		/// </summary>
		public static bool IsRectangleConnectorSelected(Rectangle rec)
		{
			if (((SolidColorBrush)rec.Stroke).Color == ((SolidColorBrush)brush_cursor_conector).Color)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// True when the stroke thickness differs from grueso_cursor_conector, so a rectangle
		/// passed through SetRectangleConnector returns false here.
		/// </summary>
		public static bool IsRectangleConnector(Rectangle rec)
		{
			if (rec.StrokeThickness != grueso_cursor_conector)
			{
				return true;
			}
			
			return false;
		}
		
		public static int GetPortHeight()
		{
			return alto_puerto;
		}
		
		#region public query methods for comms page
		
		/// <summary>
		/// Positions come from each group's translate transform, in page order; an unavailable page
		/// gives an empty list.
		/// </summary>
		public static List<Point> GetListIEDPositions_FromComsPage()
		{
			List<Point> listPositions = new List<Point>();
			
			if (IsCommsPageAvailable())
			{
				for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
				{
					if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is groupNode)
					{
						Point tmpPoint = CYMEMEX_HMI.GetTranslateTransform((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode)._transform);
						
						listPositions.Add(tmpPoint);
					}
				}
			}
			
			return listPositions;			
		}
		
		/// <summary>
		/// Starts at (10,10) and, on any overlap, moves right by 225+10; when the box would pass
		/// the page width it returns to x=10 one row down (y += 90). On a 1000-wide page the slots
		/// are x = 10, 245, 480, 715, then the next row. When no row fits, it returns (10, 15) and
		/// accepts overlap.
		/// </summary>
		public static Point GetPositionForNewIED_FromComsPage(SVG comsPage)
		{
			Point tmpPoint = new Point(MinXForIED, MinYForIED);
			
			double svgWidth = 0;
			double svgHeight = 0;	
			// An unparsable page width or height skips the search and returns the first slot.
			if (!CYMEMEX_HMI_Parse.GetDouble(comsPage._Width, ref svgWidth) || !CYMEMEX_HMI_Parse.GetDouble(comsPage._Height, ref svgHeight))
			{
				return tmpPoint;
			}
			
			List<Point> listIEDPositions = GetListIEDPositions_FromComsPage();
			
			while (true)
			{
				bool moved = false;
				// After every move the scan restarts from the first known position, because the
				// new slot may overlap an IED already passed.
				for (int posIdx = 0; posIdx < listIEDPositions.Count; posIdx++)
				{
					if (AreIEDPositionsOverlapped(tmpPoint, listIEDPositions[posIdx]))
					{
						tmpPoint.X += DefWidthForIED + OffsetXForIED;
						if (tmpPoint.X + DefWidthForIED > svgWidth)
						{
							tmpPoint.X = MinXForIED;
							tmpPoint.Y += DefHeightForIED + OffsetYForIED;
							if (tmpPoint.Y + DefHeightForIED > svgHeight)
							{
								tmpPoint.Y = MinYForIED + (OffsetXForIED / 2);
								return tmpPoint;
							}
						}
						
						moved = true;
						break;
					}
				}
				
				if (!moved)
				{
					break;
				}
			}
			
			return tmpPoint;
		}

		/// <summary>
		/// Walks three parents up from the node to its IED and replaces each "$" in LogicIFPath
		/// with that IED's Id, so a LogicIFPath "%$.A.B" on IED R1 becomes "%R1.A.B". Anything
		/// other than a ConnectivityNode gives null.
		/// </summary>
		public static string GetAbsReferenceForConnNode(string connNodeRef)
		{
			object absRef = DataOperators.GetReferencedElement(connNodeRef, null, false, true);
			if (absRef is ConnectivityNode)
			{
				ConnectivityNode conNode = absRef as ConnectivityNode;
				IED theIED = conNode.Parent.Parent.Parent as IED;
				return conNode.LogicIFPath.Replace("$", theIED.Id);
			}
			return null;
		}
		
		/// <summary>
		/// Inverse of GetAbsReferenceForConnNode: "%R1.A.B" splits to first segment "%R1", so the
		/// IED Id is "R1" and the searched LogicIFPath is "%$.A.B". Returns a reference string to
		/// the matching node, or null.
		/// </summary>
		public static string GetConnNodeForAbsReference(string absRef)
		{
			string[] doTheSplit = absRef.Split('.');
			
			string objID = doTheSplit[0].Substring(1); // Extract the index
			string refPath = absRef.Replace(doTheSplit[0], "%$");
			
			// Check for which IED has a connectivity node with this LogicIFPath
			for (int iedIdx = 0; iedIdx < DataSource.ICF.IEDs.Count; iedIdx++)
			{						
				if (string.Compare(DataSource.ICF.IEDs[iedIdx].Id, objID, true) == 0)
				{
					if (DataSource.ICF.IEDs[iedIdx].PhyInterfaces != null && DataSource.ICF.IEDs[iedIdx].PhyInterfaces.PhysDataBinding != null && DataSource.ICF.IEDs[iedIdx].PhyInterfaces.PhysDataBinding.ConnectivityNodes != null)
					{
						for (int conNodeIdx = 0; conNodeIdx < DataSource.ICF.IEDs[iedIdx].PhyInterfaces.PhysDataBinding.ConnectivityNodes.Count; conNodeIdx++)
						{
							if (!string.IsNullOrEmpty(DataSource.ICF.IEDs[iedIdx].PhyInterfaces.PhysDataBinding.ConnectivityNodes[conNodeIdx].LogicIFPath))
							{
								if (string.Compare(DataSource.ICF.IEDs[iedIdx].PhyInterfaces.PhysDataBinding.ConnectivityNodes[conNodeIdx].LogicIFPath, refPath, true) == 0)
								{
									return DataOperators.GetReferenceToElement(DataSource.ICF.IEDs[iedIdx].PhyInterfaces.PhysDataBinding.ConnectivityNodes[conNodeIdx], null);
								}
							}
						}
					}
				}
			}
			
			return null;
		}
		
		#endregion
		
		#region public query methods for icf objects

		/// <summary>
		/// Same matching as IsIEDReferencedByItem_AtICF, but returns the first matching IED, or
		/// null.
		/// </summary>
		public static IED GetIED_ReferencedByItem_FromICF(Item itemTIED)
		{	
			if (DataSource.ICF.IEDs == null)
			{
				return null;
			}
			
			string idTestIED = DataOperators.GetIEDIdentifier_FromItem(itemTIED);
			for (int iedIdx = 0; iedIdx < DataSource.ICF.IEDs.Count; iedIdx++)
			{
				string idIED = DataOperators.GetIEDIdentifier_FromIED(DataSource.ICF.IEDs[iedIdx]);
				if (string.Compare(idTestIED, idIED, true) == 0)
				{
					return DataSource.ICF.IEDs[iedIdx];
				}
			}

			return null;
		}
		
		/// <summary>
		/// Comparison here is case-sensitive, unlike the Is...AtICF queries above.
		/// </summary>
		public static IED GetIED_ReferencedById_FromICF(string id)
		{			
			if (DataSource.ICF.IEDs == null)
			{
				return null;
			}
			
			for (int iedIdx = 0; iedIdx < DataSource.ICF.IEDs.Count; iedIdx++)
			{
				if (string.Compare(DataSource.ICF.IEDs[iedIdx].Id, id) == 0)
				{
					return DataSource.ICF.IEDs[iedIdx];
				}
			}

			return null;
		}
				
		/// <summary>
		/// Matches the identifier attribute with case-sensitive comparison and returns the first
		/// hit.
		/// </summary>
		public static IED GetIED_ReferencedByIdentifier_FromICF(string id)
		{			
			if (DataSource.ICF.IEDs == null)
			{
				return null;
			}
			
			for (int iedIdx = 0; iedIdx < DataSource.ICF.IEDs.Count; iedIdx++)
			{
				if (string.Compare(DataOperators.GetIEDIdentifier_FromIED(DataSource.ICF.IEDs[iedIdx]), id) == 0)
				{
					return DataSource.ICF.IEDs[iedIdx];
				}
			}

			return null;
		}
		
		public static List<IED> GetListSCUIEDsFromComsICF()
		{
			return GetListSCUIEDsFromComsICF(DataSource.ICF);
		}

		/// <summary>
		/// Keeps the model's order of IEDs and returns only those DataOperators classifies as SCU.
		/// </summary>
		public static List<IED> GetListSCUIEDsFromComsICF(ICFModel searchingICF)
		{
			List<IED> searchResult = new List<IED>();
			
			for (int iedIdx = 0; iedIdx < searchingICF.IEDs.Count; iedIdx++)
			{
				if (DataOperators.IsSCU(searchingICF.IEDs[iedIdx]))
				{
					searchResult.Add(searchingICF.IEDs[iedIdx]);
				}
			}
			return searchResult;
		}

		#endregion
		
		/// <summary>
		/// Returns every SCU group on the page, in page order; empty when the page is unavailable.
		/// </summary>
		public static List<groupNode> GetListSCUs_FromComsPage()
		{
			List<groupNode> foundSCUs = new List<groupNode>();
			
			if (IsCommsPageAvailable())
			{
				for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
				{
					if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is groupNode)
					{
						if (DataOperators.IsSCU((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode)._type))
						{
							foundSCUs.Add(DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode);
						}
					}
				}
			}
			
			return foundSCUs;
		}

		/// <summary>
		/// A group is virtual when _subtype equals "Virtual" exactly (case-sensitive), as set by
		/// BuildVirtualIEDAtComsPage.
		/// </summary>
		public static List<groupNode> GetListVirtualIEDs_FromComsPage()
		{
			List<groupNode> foundVirtIEDs = new List<groupNode>();
			
			if (IsCommsPageAvailable())
			{
				for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
				{
					if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is groupNode)
					{
						groupNode refGnode = DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode;
						if (refGnode._subtype != null && string.Compare(TagVirtual, refGnode._subtype) == 0)
						{
							foundVirtIEDs.Add(DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode);
						}
					}
				}
			}
			
			return foundVirtIEDs;
		}
		
		/// <summary>
		/// Keeps every path element with at least one endpoint set; paths with both endpoints empty
		/// are ignored.
		/// </summary>
		public static List<pathElement> GetListConnections_FromComsPage()
		{
			List <pathElement> listConnections = new List<pathElement>(); // Will store all connections
			if (IsCommsPageAvailable())
			{
				for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
				{
					if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is pathElement)
					{
						if (!string.IsNullOrEmpty((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as pathElement).SourceNodePath) ||
						    !string.IsNullOrEmpty((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as pathElement).DestNodePath))
						{
							listConnections.Add(DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as pathElement);
						}
					}
				}
			}
			
			return listConnections;
		}
		
		/// <summary>
		/// Compares absolute references (IED Id in place of "$") of both ends of every path with
		/// the given value, ignoring case; does not check that the page exists.
		/// </summary>
		public static pathElement GetConnectionReferencedByNode_FromComsPage(string value)
		{
			for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
			{
				if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is pathElement)
				{
					pathElement conn = DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as pathElement;
					string lnpath1 = GetAbsReferenceForConnNode(conn.SourceNodePath);
					string lnpath2 = GetAbsReferenceForConnNode(conn.DestNodePath);
					if (string.Compare(lnpath1, value, true) == 0 || string.Compare(lnpath2, value, true) == 0)
					{
						return conn;
					}
				}
			}
			return null;
		}
		
		/// <summary>
		/// Finds the port rectangle carrying this path and writes its group's translation into
		/// offsetIED, so the caller can turn the rectangle's group-relative position into page
		/// coordinates. offsetIED is left untouched when nothing matches.
		/// </summary>
		public static rectElement GetPortFromIEDAtComsPage(string refPort, ref Point offsetIED)
		{
			for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
			{
				if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is groupNode)
				{
					groupNode testGn = DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode;
					for (int gnDefIdx = 0; gnDefIdx < testGn.nodeDesc.Count; gnDefIdx++)
					{
						if (testGn.nodeDesc[gnDefIdx] is rectElement)
						{
							if (!string.IsNullOrEmpty((testGn.nodeDesc[gnDefIdx] as rectElement).ConnectivityNodePath))
							{
								string conNodeRef = (testGn.nodeDesc[gnDefIdx] as rectElement).ConnectivityNodePath;

								if (string.Compare(refPort, conNodeRef, true) == 0)
								{										
										Point iedPos = CYMEMEX_HMI.GetTranslateTransform(testGn._transform);
										offsetIED.X = iedPos.X;
										offsetIED.Y = iedPos.Y;
										return testGn.nodeDesc[gnDefIdx] as rectElement;
								}
							}
						}
					}
				}
			}
			
			return null;
		}
		#endregion
		
		#region comsPage public query methods for objects
		
		/// <summary>
		/// Returns the first group whose _link equals the identifier, ignoring case; assumes the
		/// page exists.
		/// </summary>
		public static groupNode GetIEDReferencedByIdentifier_FromComsPage(string test_IED_id)
		{
			for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
			{
				if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is groupNode)
				{
					if (string.Compare((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode)._link, test_IED_id, true) == 0)
					{
						return (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode);
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Returns the first group whose Name equals the Id, ignoring case; assumes the page
		/// exists.
		/// </summary>
		public static groupNode GetIEDReferencedById_FromComsPage(string testId)
		{
			for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
			{
				if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is groupNode)
				{
					if (string.Compare((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode).Name, testId, true) == 0)
					{
						return (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode);
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Collects all groups with this Name rather than stopping at the first.
		/// </summary>
		public static List<groupNode> GetListIEDsReferencedById_FromComsPage(string test_Id)
		{
			List <groupNode> listGnodes = new List<groupNode>();
			for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
			{
				if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is groupNode)
				{
					if (string.Compare((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode).Name, test_Id, true) == 0)
					{
						listGnodes.Add(DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode);
					}
				}
			}
			return listGnodes;
		}
		
		/// <summary>
		/// Collects all groups with this _link; UpdateIEDIdentifierAtCommsPage relies on the count
		/// being exactly one.
		/// </summary>
		public static List<groupNode> GetListIEDsReferencedByIdentifier_FromComsPage(string test_Id)
		{
			List <groupNode> listGnodes = new List<groupNode>();
			for (int svgElementIdx = 0; svgElementIdx < DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Count; svgElementIdx++)
			{
				if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] is groupNode)
				{
					if (string.Compare((DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode)._link, test_Id, true) == 0)
					{
						listGnodes.Add(DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements[svgElementIdx] as groupNode);
					}
				}
			}
			return listGnodes;
		}
		#endregion
		
		#region complex query methods
		/// <summary>
		/// Real IEDs are searched first by identifier, then the SCU's virtual IEDs by Id; the first
		/// IED found decides the answer even when it has no compatible port.
		/// </summary>
		public static ConnectivityNode GetFirstCompatiblePortFromIED(IED scuIED, ConnectivityNode refCNode, string iedID)
		{
			for (int iedIdx = 0; iedIdx < DataSource.ICF.IEDs.Count; iedIdx++)
			{
				if (string.Compare(DataOperators.GetIEDIdentifier_FromIED(DataSource.ICF.IEDs[iedIdx]), iedID, true) == 0)
				{
					return GetFirstCompatiblePortFromIED(DataSource.ICF.IEDs[iedIdx], refCNode);
				}
			}			
			for (int virtIedIdx = 0; virtIedIdx < scuIED.VirtualIEDs.virtIEDs.Count(); virtIedIdx++)
			{
				if (string.Compare(scuIED.VirtualIEDs.virtIEDs.ElementAt(virtIedIdx).Id, iedID, true) == 0)
				{
					return GetFirstCompatiblePortFromIED(scuIED.VirtualIEDs.virtIEDs.ElementAt(virtIedIdx), refCNode);
				}
			}
			return null;
		}		

		/// <summary>
		/// The candidate port is passed first to AreCompatibleConnectors, so interface definitions
		/// are looked up by the candidate's type. Returns the first compatible port in list order.
		/// </summary>
		public static ConnectivityNode GetFirstCompatiblePortFromIED(IED testIED, ConnectivityNode refCNode)
		{
			PhyInterfaces.PhysDataBindingC phyDAta = testIED.PhyInterfaces.PhysDataBinding;
			
			for (int conNodeIdx = 0; conNodeIdx < phyDAta.ConnectivityNodes.Count; conNodeIdx++)
			{
				if (AreCompatibleConnectors(phyDAta.ConnectivityNodes[conNodeIdx], refCNode))
				{
					return phyDAta.ConnectivityNodes[conNodeIdx];
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Seeds the hub list with connectedIED and filters out both SCU and that IED, then
		/// collects further hubs reachable from the far end of node. For each hub's free OUT ports
		/// it takes the first relay port compatible with one of them; with flgOnlyCheck set,
		/// finding one is enough. Any exception ends with false.
		/// </summary>
		public static bool Try2ConnectSCUandRelayViaHubs(IED scuIED, IED connectedIED, string node, IED rIED, string value, bool flgOnlyCheck)
		{
			List<IED> hubList = new List < IED > ();
			hubList.Add(connectedIED);// al primero lo añadimos, a ver que encotramos de ahí
			List<IED> filteredIEDs = new List < IED > ();
			filteredIEDs.Add(scuIED);
			filteredIEDs.Add(connectedIED);

			try
			{
				GetListHubsConnectedIndirectly2Port(connectedIED, GetNodeConnected2ThisNode(node), hubList, filteredIEDs);
				for (int hubIdx = 0; hubIdx < hubList.Count; hubIdx++)
				{
					List<ConnectivityNode> freeOutPorts = GetListEmptyPortsFromIED(hubList[hubIdx], null, "OUT"); // Los puertos libres del HUB, ahora le busco el puerto adecuado
					for (int idxR = 0; idxR < freeOutPorts.Count; idxR++)
					{
						ConnectivityNode pto_adec_relay = GetFirstCompatiblePortFromIED(rIED, freeOutPorts.ElementAt(idxR));

						if (pto_adec_relay != null)
						{
							if (flgOnlyCheck)
							{
								return true;
							}
							// A failed connection stops the whole search with false rather than
							// trying the next port.
							if (CreateConnectionAtComms(value, freeOutPorts.ElementAt(idxR), pto_adec_relay) == false)
							{
								return false;
							}
							SVGManager.UpdateCommsGraph();
							return true;
						}
					}
				}
			}
			catch
			{
			}
			return false;
		}
		
		/// <summary>
		/// A port qualifies when no page connection touches it and its direction fits inout; when
		/// refCNode is given it must also be connector-compatible with it. A null or empty inout
		/// accepts every direction.
		/// </summary>
		public static List<ConnectivityNode> GetListEmptyPortsFromIED(IED refIED, ConnectivityNode refCNode, string inout)
		{
			List<ConnectivityNode> lConNodes = new List<ConnectivityNode>();
			
			PhyInterfaces.PhysDataBindingC phyDAta = refIED.PhyInterfaces.PhysDataBinding;
			
			for (int conNodeIdx = 0; conNodeIdx < phyDAta.ConnectivityNodes.Count; conNodeIdx++)
			{
				if (!IsNodeInUse(phyDAta.ConnectivityNodes[conNodeIdx].ConnectivityNodePath))
				{
					if (refCNode != null)
					{	
						if (AreCompatibleConnectors(phyDAta.ConnectivityNodes[conNodeIdx], refCNode) && ArePortDirectionsCompatibles(inout, phyDAta.ConnectivityNodes[conNodeIdx].PortDirection))
						{
							lConNodes.Add(phyDAta.ConnectivityNodes[conNodeIdx]);
						}
					}
					else
					{	
						if (ArePortDirectionsCompatibles(inout, phyDAta.ConnectivityNodes[conNodeIdx].PortDirection))
						{
							lConNodes.Add(phyDAta.ConnectivityNodes[conNodeIdx]);
						}
					}
				}
			}
			
			return lConNodes;
		}
		
		/// <summary>
		/// For the first listed path that matches, returns the other end of the connection; the
		/// source end is checked before the destination for each path. Null when the connection
		/// touches none of them.
		/// </summary>
		public static string GetOppositeConnection2PathFromConnectionList(pathElement connection, List<string> listConnections)
		{
			for (int pathIdx = 0; pathIdx < listConnections.Count; pathIdx++)
			{
				if (string.Compare(connection.SourceNodePath, listConnections[pathIdx], true) == 0)
				{
					return connection.DestNodePath;
				}
				
				if (string.Compare(connection.DestNodePath, listConnections[pathIdx], true) == 0)
				{
					return connection.SourceNodePath;
				}
			}			
			return null;
		}
		
		/// <summary>
		/// Parses the rectangle's string coordinates; any parse failure returns false, with siz
		/// left at zero.
		/// </summary>
		public static bool GetPositionAndSizeFromRectElement(rectElement recEl, out Point pos, out Size siz)
		{
			pos = new Point();
			siz = new Size();
			
			double tmpPos = 0, tmpSize = 0;
			if (!CYMEMEX_HMI_Parse.GetDouble(recEl._posX, ref tmpPos) || !CYMEMEX_HMI_Parse.GetDouble(recEl._posY, ref tmpSize))
			{
				return false;
			}
			pos.X = tmpPos;
			pos.Y = tmpSize;
			
			if (!CYMEMEX_HMI_Parse.GetDouble(recEl._width, ref tmpPos) || !CYMEMEX_HMI_Parse.GetDouble(recEl._height, ref tmpSize))
			{
				return false;
			}
			siz.Width = tmpPos;
			siz.Height = tmpSize;
			
			return true;
		}
		
		/// <summary>
		/// Port rectangles are those carrying a connectivity node path; a null group gives an empty
		/// list.
		/// </summary>
		public static List<string> GetListPortsFromGroupNode(groupNode gnode)
		{
			List <string> conLnPaths = new List<string>(); 
			if (gnode != null)
			{
				for (int defIdx = 0; defIdx < gnode.nodeDesc.Count; defIdx++) // Collect all connection string references
				{
					if (gnode.nodeDesc[defIdx] is rectElement)
					{
						if (!string.IsNullOrEmpty((gnode.nodeDesc[defIdx] as rectElement).ConnectivityNodePath))
						{
							conLnPaths.Add((gnode.nodeDesc[defIdx] as rectElement).ConnectivityNodePath);
						}
					}
				}
			}
			
			return conLnPaths;
		}
		
		/// <summary>
		/// The main border is the first rectangle with no connectivity node path;
		/// BuildMultiPortIEDAtComsPage adds it before any port.
		/// </summary>
		public static rectElement GetBorderFromGroupNode(groupNode gnode)
		{
			for (int idxRectEl = 0; idxRectEl < gnode.nodeDesc.Count; idxRectEl++)
			{
				if (gnode.nodeDesc[idxRectEl] is rectElement)
				{
					if (string.IsNullOrEmpty((gnode.nodeDesc[idxRectEl] as rectElement).ConnectivityNodePath))
					{
						return gnode.nodeDesc[idxRectEl] as rectElement;
					}
				}
			}
			
			return null;
		}

		/// <summary>
		/// Matches the virtual IED's _id ignoring case; null SCU, empty id or missing virtual list
		/// give null.
		/// </summary>
		public static object GetVirtualIEDRefByIdentfier_FromSCU(string id, IED scuIED)
		{
			if (scuIED != null && !string.IsNullOrEmpty(id) && scuIED.VirtualIEDs != null)
			{
				for (int idxVirtIED = 0; idxVirtIED < scuIED.VirtualIEDs.virtIEDs.Count(); idxVirtIED++)
				{
					if (string.Compare(id, scuIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED)._id, true) == 0)
					{
						return scuIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED);
					}
				}
			}
			
			return null;
		}

		public static object GetVirtualIEDHomeAtSCU(IED scuIED)
		{
			if (scuIED != null)
			{
				return scuIED.VirtualIEDs;
			}
			
			return null;
		}

		/// <summary>
		/// Counts every page connection with either end on this node.
		/// </summary>
		public static int GetNumberOfNodeUsedConnections(string node)
		{
			List <pathElement> listConnections = GetListConnections_FromComsPage();
			
			// Now we compare the partial list with the used connections at the IED node
			List<string> tmpList = new List<string>();
			tmpList.Add(node);
			int contUsedConn = 0;
			for (int pathIdx = 0; pathIdx < listConnections.Count; pathIdx++)
			{
				if (IsConnectionInConnectionList(listConnections[pathIdx], tmpList))
				{
					contUsedConn++;
				}
			}
			
			return contUsedConn;
		}

		/// <summary>
		/// Follows the first connection touching the node to its far end and resolves that end's
		/// IED; null when the node is unconnected.
		/// </summary>
		public static IED GetIEDConnected2ThisNode(string node)
		{			
			string oposite = GetNodeConnected2ThisNode(node); 
			IED ret = null;
			
			if (!string.IsNullOrEmpty(oposite))
			{
				ret = GetIEDFromConnectivityNode(oposite);
			}
			
			return ret;
		}

		/// <summary>
		/// Only the first matching connection is used, even when several touch the node.
		/// </summary>
		public static string GetNodeConnected2ThisNode(string node)
		{			
			List <pathElement> listConnections = GetListConnections_FromComsPage();
			
			// Now we compare the partial list with the used connections at the IED node
			List<string> tmpList = new List<string>();
			tmpList.Add(node);
			string oposite = null;
			for (int pathIdx = 0; pathIdx < listConnections.Count; pathIdx++)
			{
				if (IsConnectionInConnectionList(listConnections[pathIdx], tmpList))
				{
					oposite = GetOppositeConnection2PathFromConnectionList(listConnections[pathIdx], tmpList);
					break;
				}
			}
			
			return oposite;
		}
				
		/// <summary>
		/// Virtual paths look like "%SCU.VirtIEDs.VID.Hardware.PhysCommsPorts.0%": after stripping
		/// the "%" signs, segment 0 is the SCU Id and segment 2 the virtual IED Id, both compared
		/// case-sensitively.
		/// </summary>
		public static ConnectivityNode GetConnectivityNode(string ConnectivityNodePath)
		{
			if (string.IsNullOrEmpty(ConnectivityNodePath))
			{
				return null;
			}
			
			object objRef = null;
				
			if (ConnectivityNodePath.Contains("VirtIEDs") && ConnectivityNodePath.StartsWith("%") && ConnectivityNodePath.EndsWith("%"))
			{
				string connNodePath = ConnectivityNodePath.Substring(1, ConnectivityNodePath.Length - 2);							
				char[] delim = {'.'};
				string[] doTheSplit = connNodePath.Split(delim);

				for (int idxIED = 0; idxIED < DataSource.ICF.IEDs.Count(); idxIED++)
				{
					if (string.Compare(DataSource.ICF.IEDs.ElementAt(idxIED).Id, doTheSplit[0]) == 0)
					{
						IED theIED = DataSource.ICF.IEDs.ElementAt(idxIED);
						if (theIED.VirtualIEDs != null && theIED.VirtualIEDs.virtIEDs != null)
						{
							for (int idxVirtIED = 0; idxVirtIED < theIED.VirtualIEDs.virtIEDs.Count(); idxVirtIED++)
							{
								if (string.Compare(theIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED).Id, doTheSplit[2]) == 0)
								{
									if (theIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED).PhyInterfaces != null &&
									    theIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED).PhyInterfaces.PhysDataBinding != null &&
									    theIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED).PhyInterfaces.PhysDataBinding.ConnectivityNodes != null && 
									    theIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED).PhyInterfaces.PhysDataBinding.ConnectivityNodes.Count == 1)
									{
										return theIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED).PhyInterfaces.PhysDataBinding.ConnectivityNodes[0];
									}
								}
							}
						}
					}
				}
			}
			else
			{
				// Non-virtual paths are resolved through DataOperators, and the result is kept
				// only if it is a ConnectivityNode.
				objRef = DataOperators.GetReferencedElement(ConnectivityNodePath, null, false, true );
			}
			if (objRef is ConnectivityNode)
			{
				return (ConnectivityNode)objRef;
			}
			return null;
		}
		//
		// This method search for the first SCUs indirectly connected to a selected port in an IED
		// connection is through IED IEDHUB.
		//
		public static bool GetListSCUandRelaysConnectedIndirectly2Port(IED iedHub, string portOnHub, List<IED> scuList, List<string> portsAtSCUList, List<IED> relayList, List<IED> filteredIEDs)
		{
			// Supplies a throwaway hub list, so only SCUs, their ports and relays reach the
			// caller.
			List <IED> hubList = new List<IED>();
			return GetListSCURelaysAndHubsConnectedIndirectly2Port(iedHub, portOnHub, scuList, portsAtSCUList, relayList, hubList, filteredIEDs);
		}
		
		/// <summary>
		/// Supplies throwaway SCU, port and relay lists, so only the hubs are kept.
		/// </summary>
		public static bool GetListHubsConnectedIndirectly2Port(IED iedHub, string portOnHub, List<IED> hubsList, List<IED> filteredIEDs)
		{
			List <IED> scuList = new List<IED>();
			List <IED> relayList = new List<IED>();
			List <string> portsAtSCUList = new List<string>();
			return GetListSCURelaysAndHubsConnectedIndirectly2Port(iedHub, portOnHub, scuList, portsAtSCUList, relayList, hubsList, filteredIEDs);
		}
		
		/// <summary>
		/// The direction of the entry port picks which other ports of the hub lead onward: entering
		/// by IN follows OUT ports, entering by OUT follows IN ports, and an empty or undirected
		/// entry follows both. Undirected ports are always followed. The call always returns true.
		/// </summary>
		public static bool GetListSCURelaysAndHubsConnectedIndirectly2Port(IED iedHub, string portOnHub, List<IED> scuList, List<string> portsAtSCUList, List<IED> relayList, List<IED> hubsList, List<IED> filteredIEDs)
		{
			bool tmpIn = false, tmpOut = false;			
			if (string.IsNullOrEmpty(portOnHub))
			{
				tmpIn = true;
				tmpOut = true;
			}
			else
			{
				ConnectivityNode tmpCnode = (ConnectivityNode)DataOperators.GetReferencedElement(portOnHub, null, false, true );

				if (IsINPort(tmpCnode))
				{
					tmpIn = true;
				}
				else if (IsOUTPort(tmpCnode))
				{
					tmpOut = true;
				}
				else
				{
					tmpIn = true;
					tmpOut = true;
				}
			}
			groupNode gnHub = GetIEDReferencedById_FromComsPage(iedHub.Id);
			List<string> ConNodesRefToHub = new List<string>();
			for (int ncnsIdx = 0; ncnsIdx < gnHub.nodeDesc.Count; ncnsIdx++)
			{
				if (gnHub.nodeDesc[ncnsIdx] is rectElement && !string.IsNullOrEmpty((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath))
				{
					// The entry port itself is never followed back.
					if (string.Compare(portOnHub, (gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath, true) != 0)
					{
						if (tmpOut && IsINPort((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath))
						{
							ConNodesRefToHub.Add((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath);
						}
						if (tmpIn && IsOUTPort((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath))
						{
							ConNodesRefToHub.Add((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath);
						}
						if (!IsINPort((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath) && !IsOUTPort((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath))
						{
							ConNodesRefToHub.Add((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath);
						}
					}
				}
			}

			List < pathElement > listConnections = GetListConnections_FromComsPage();

			List<string> candidateConns = new List<string>();
			for (int conIdx = 0; conIdx < listConnections.Count; conIdx++)
			{
				// Each connection touching a followed port yields its far end as a candidate.
				string tmp = GetOppositeConnection2PathFromConnectionList(listConnections[conIdx], ConNodesRefToHub);
				if (!string.IsNullOrEmpty(tmp))
				{
					candidateConns.Add(tmp);
				}
			}
			for (int candidateConnIdx = 0; candidateConnIdx < candidateConns.Count; candidateConnIdx++)
			{
				IED tmporal = GetIEDFromConnectivityNode(candidateConns[candidateConnIdx]);
				// The filter keeps the walk from revisiting the start and every hub already
				// expanded; SCUs and relays are not added to it, so one reached by two routes is
				// listed twice.
				if (filteredIEDs.Contains(tmporal))
				{
					continue;
				}
				// SCUs are recorded together with the far port through which they were reached, so
				// portsAtSCUList stays index-aligned with scuList.
				if (DataOperators.IsSCU(tmporal))
				{
					scuList.Add(tmporal);
					portsAtSCUList.Add(candidateConns[candidateConnIdx]);
				}
				else if (DataOperators.IsRelay(tmporal))
				{
					relayList.Add(tmporal);
					
				}
				else 
				{
					// Only IEDs of the Other type are reported as hubs, but every non-SCU,
					// non-relay IED is filtered and walked through, with its entry port set to the
					// far end just used.
					if (DataOperators.IsOther(tmporal))
					{
						hubsList.Add(tmporal);
					}
					filteredIEDs.Add(tmporal);
					GetListSCURelaysAndHubsConnectedIndirectly2Port(tmporal, candidateConns[candidateConnIdx], scuList, portsAtSCUList, relayList, hubsList, filteredIEDs);
				}
			}
			return true;
		}
		
		/// <summary>
		/// Delegates to the string overload using the node's stored path.
		/// </summary>
		public static IED GetIEDFromConnectivityNode(ConnectivityNode cn)
		{
			return GetIEDFromConnectivityNode(cn.ConnectivityNodePath);
		}
		
		/// <summary>
		/// Expects a path wrapped in "%" signs; segment 0 after stripping is the IED Id, compared
		/// case-sensitively. A virtual path returns the virtual IED whose Id matches segment 2; any
		/// other path returns the found IED, which may be null.
		/// </summary>
		public static IED GetIEDFromConnectivityNode(string cnConnectivityNodePath)
		{
			if (string.IsNullOrEmpty(cnConnectivityNodePath))
			{
				return null;
			}
			
			string reference = cnConnectivityNodePath.Substring(1, cnConnectivityNodePath.Length - 2);
			char[] delim = {'.'};
			string[] doTheSplit = reference.Split(delim);

			IED foundIED = GetIED_ReferencedById_FromICF(doTheSplit[0]);
			if (cnConnectivityNodePath.Contains("VirtIEDs") && cnConnectivityNodePath.StartsWith("%") && cnConnectivityNodePath.EndsWith("%"))
			{
				if (foundIED != null && foundIED.VirtualIEDs != null && foundIED.VirtualIEDs.virtIEDs != null)
				{
					for (int idxVirtIED = 0; idxVirtIED < foundIED.VirtualIEDs.virtIEDs.Count(); idxVirtIED++)
					{
						if (string.Compare(foundIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED).Id, doTheSplit[2]) == 0)
						{
							return foundIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED);
						}
					}
				}
			}
			else
			{
				return foundIED;
			}
			
			return null;
		}
		#endregion

		#region setters

		/// <summary>
		/// Port left edges lie at 6, 44, 82, ... (step 32+6). A position within 6 of a left edge,
		/// or of that edge plus 2, gives that index: x=45 gives index 1. After 20 ports without a
		/// match it logs and returns 0.
		/// </summary>
		public static int GetPortIndex(double x_conector)
		{
			double marge = 6;
			int max_conectores = 20;
			double inter_x_temp = inter_x_puerto;
			
			/* Watch out the inter_x_temp advances the length of port + inter_x_puerto each cicle*/  
			for (int pto_index     = 0; pto_index < max_conectores; pto_index++ ) 
			{
				if (( inter_x_temp - marge < x_conector ) && ( x_conector < inter_x_temp + marge)) 
				{
					return pto_index;
				}
				
				if (( inter_x_temp + grueso_cursor_conector - marge < x_conector ) 
				    && ( x_conector < inter_x_temp + grueso_cursor_conector + marge)) 
				{
					return pto_index;
				}
				
				inter_x_temp = inter_x_temp + ancho_puerto + inter_x_puerto;
			}
			
			CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.BgWorker_Reading_ICF_file, "GetPortIndex: error getting index at position <" + x_conector.ToString() + ">");
			return 0;
		}
		
		/// <summary>
		/// Marks a WPF rectangle by setting its stroke thickness to grueso_cursor_conector, which
		/// IsRectangleConnector then tests.
		/// </summary>
		public static void SetRectangleConnector(Rectangle rec)
		{
			rec.StrokeThickness = grueso_cursor_conector;
		}
		
		/// <summary>
		/// Selection is shown only by stroke colour; IsRectangleConnectorSelected reads it back
		/// from that colour.
		/// </summary>
		public static void SetRectagleBorderForConnector(Rectangle r_aux, bool Selected)
		{ 
			if (Selected)
			{
				r_aux.Stroke = brush_cursor_conector;
			}
			else
			{
				r_aux.Stroke = brush_no_cursor_conector;     
			}
		}
		
		/// <summary>
		/// Writes the new identifier into the IED's identifier attribute; an IED without that
		/// attribute is left unchanged.
		/// </summary>
		public static void SetIEDIdentifier(IED ied, string newIdentifier)
		{
			Attrib attIdentifier = DataOperators.GetIEDIdentifierAttrib_FromIED(ied);
			if (attIdentifier != null)
			{
				attIdentifier.Value = newIdentifier;
			}
		}
		
		public static void SetIEDName_AtComsPage(IED ied, string newIdentifier)
		{
			return;
		}
		
		/// <summary>
		/// Stores the callback used later by EmptyUndoRedoQueues; passing null disables it.
		/// </summary>
		public static void SetEmptyUndoQueueFunction(Func<object, bool> cbEmptyUndoRedoQueueFunc)
		{
			cbEmptyUndoRedoQueue = cbEmptyUndoRedoQueueFunc;
		}
		
		/// <summary>
		/// newValue is an absolute port reference; it is turned back into the SCU-side node, and
		/// the item's identifier selects the IED whose first compatible port becomes the other end.
		/// Ports without a path get one: a reference for a real IED, or the virtual path format
		/// under the SCU.
		/// </summary>
		public static bool SetConnectionAtComms(IED scuIED, Item itemTIED, string newValue)
		{
			ConnectivityNode ref2ConnectivityNode = (ConnectivityNode)DataOperators.GetReferencedElement(GetConnNodeForAbsReference(newValue), null, false, true);
			if (ref2ConnectivityNode == null)
			{
				return false;
			}
			if (string.IsNullOrEmpty(ref2ConnectivityNode.ConnectivityNodePath))
			{
				ref2ConnectivityNode.ConnectivityNodePath = DataOperators.GetReferenceToElement(ref2ConnectivityNode, null);
			}
			Attrib attIdfier = DataOperators.GetAttribByName_FromItem(itemTIED, TagIEDIdentfier);

			ConnectivityNode tmpConnNode = 	GetFirstCompatiblePortFromIED(scuIED, ref2ConnectivityNode, attIdfier.Value.ToString());
			if (tmpConnNode == null)
			{
				return false;
			}
			if (string.IsNullOrEmpty(tmpConnNode.ConnectivityNodePath))
			{
				IED theIED = GetIED_ReferencedByItem_FromICF(itemTIED);
				if (theIED != null && !(theIED is VirtualIED))
				{
					tmpConnNode.ConnectivityNodePath = DataOperators.GetReferenceToElement(tmpConnNode, null);
				}
				else
				{
					tmpConnNode.ConnectivityNodePath = "%" + scuIED.Id + ".VirtIEDs." + attIdfier.Value.ToString() + ".Hardware.PhysCommsPorts.0%";
				}
			}
			
			if (ref2ConnectivityNode == null || tmpConnNode == null)
			{
				return false;
			}
			// The SCU-side node becomes the source and the device port the destination of the new
			// connection.
			return CreateConnectionAtComms(newValue, ref2ConnectivityNode, tmpConnNode);
		}
		#endregion	
	
		#region material control
		/// <summary>
		/// Real IEDs are built before virtual ones, so an SCU table item whose identifier already
		/// belongs to a real group on the page gets no virtual group.
		/// </summary>
		public static SVG InitCommsPage()
		{
			SVG comsSVG = CreateCommsPage();
			
			if (comsSVG == null)
			{
				return null;
			}

			BuildAllRealIEDsAtCommPage(comsSVG);
			BuildAllVirtualIEDsAtCommPage(comsSVG);					
			
			return comsSVG;
		}
		
		/// <summary>
		/// Returns the existing page when exactly one is present; otherwise fills in each missing
		/// level of the Comm_Node chain. A new page is created only when the SVG list is empty;
		/// with two or more SVGs it returns null.
		/// </summary>
		public static SVG CreateCommsPage()
		{
			if (IsCommsPageAvailable())
			{
				return DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0];
			}
			
			if (DataSource.ICF.Comm_Node == null)
			{
				DataSource.ICF.Comm_Node = new Communication();
			}
			if (DataSource.ICF.Comm_Node.Connections == null)				
			{
				DataSource.ICF.Comm_Node.Connections = new Communication.Comms_Connections();				
			}							
			if (DataSource.ICF.Comm_Node.Connections.GraphicLayout == null)
			{
				DataSource.ICF.Comm_Node.Connections.GraphicLayout = new Communication.Comms_Connections.Comms_GraphicLayout();				
			}
			if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs == null)
			{
				DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs = new List<SVG>();				
			}
			if (DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs.Count == 0)
			{
				// The new page gets Id "0", translated name and description, the current time as
				// version and the default page size, plus the background definition and its use
				// element.
				SVG comsSVG = new SVG();
				comsSVG.Id = "0";
				comsSVG.Name = UITextLookupConverter.Traduccion("MsgConnections");
				comsSVG.Desc = UITextLookupConverter.Traduccion("MsgConnectionDiagram");
				comsSVG._Version = DateTime.Now.ToString();
				comsSVG._Width = Constants.DefPageComsWidth.ToString();
				comsSVG._Height = Constants.DefPageComsHeight.ToString();
				
				Defs sysDef = new Defs();
				SVGManager.SaveBackGroundDef(Constants.DefComsPageBackground, sysDef.elemComp);
				comsSVG.svgListElements.Add(sysDef);

				SVGManager.SaveBackGroundUse(comsSVG.svgListElements);
				
				DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs.Add(comsSVG);
				return comsSVG;
			}
			
			return null;
		}
		
		/// <summary>
		/// With no page given it uses the single existing one or creates it, then takes SVGs[0]. It
		/// then removes stale groups with their connections, adds groups for new IEDs, swaps
		/// matching virtual groups for real ones, adds missing virtual groups and refreshes border
		/// warnings.
		/// </summary>
		public static void SyncCommsPage(SVG comsPage)
		{
			if (comsPage == null)
			{
				if (DataSource.ICF.Comm_Node != null && DataSource.ICF.Comm_Node.Connections != null && 
				    DataSource.ICF.Comm_Node.Connections.GraphicLayout != null && DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs != null && 
				    DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs.Count == 1)
				{
					comsPage = DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0];
				}
				else
				{
					CreateCommsPage();
				}
				comsPage = DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0];
			}

			// Step 1: remove all the IED references deleted from the database
			List< groupNode> IEDsToRemove = new List<groupNode>();
			List<string> allConnections = new List<string>();

			List <IED> scuIEDs = GetListSCUIEDsFromComsICF();

			for (int svgElementIdx = 0; svgElementIdx < comsPage.svgListElements.Count; svgElementIdx++)
			{
				// A group whose Name is not the Id of any ICF IED is a removal candidate.
				if (comsPage.svgListElements[svgElementIdx] is groupNode && !IsIEDReferencedByIdentifier_AtICF((comsPage.svgListElements[svgElementIdx] as groupNode).Name))
				{
					bool isVirtualOfSCU = false;
					// Virtual groups carry the SCU's Id as Name and the virtual IED's Id as _link;
					// such a group is kept when a non-legacy SCU still lists that virtual IED.
					for (int scuIdx = 0; scuIdx < scuIEDs.Count() && !isVirtualOfSCU; scuIdx++)						
					{
						if (!IsLegacyMode(scuIEDs[scuIdx]) && scuIEDs[scuIdx].VirtualIEDs != null)
						{
							for (int virtIre = 0; virtIre < scuIEDs[scuIdx].VirtualIEDs.virtIEDs.Count; virtIre++)
							{
								if (string.Compare(scuIEDs[scuIdx].VirtualIEDs.virtIEDs[virtIre].Id, (comsPage.svgListElements[svgElementIdx] as groupNode)._link, true) == 0
								    && string.Compare(scuIEDs[scuIdx].Id, (comsPage.svgListElements[svgElementIdx] as groupNode).Name, true) == 0)
								{
									isVirtualOfSCU = true;
									break;
								}
							}
						}
					}
					if (!isVirtualOfSCU)
					{
						IEDsToRemove.Add(comsPage.svgListElements[svgElementIdx] as groupNode);
					}
				}
			}

			Dictionary<string, string> transformList = new Dictionary<string, string>();
			
			for (int iedIdx = 0; iedIdx < IEDsToRemove.Count(); iedIdx++)
			{
				// When the removed group's identifier is still listed in an SCU table, its
				// transform is kept under that identifier, so the virtual group rebuilt below
				// reappears at the same place.
				if (IsIEDReferencedByIdentifier_AtSCUDB(IEDsToRemove[iedIdx]._link))
				{
					transformList.Add(IEDsToRemove[iedIdx]._link, IEDsToRemove[iedIdx]._transform);
				}
				
				// Ports are collected before the groups are removed, so their connections can be
				// removed after.
				allConnections.AddRange(GetListPortsFromGroupNode(IEDsToRemove[iedIdx]));
				comsPage.svgListElements.Remove(IEDsToRemove[iedIdx]); // Remove IED from GraphicLayout
			}

			RemoveConnections2ElementFromCommsPage(comsPage, allConnections);

			// Only the groups newly built for IEDs not yet on the page are returned, and these are
			// the ones compared with existing virtual groups.
			List<groupNode> IEDsRelaysAndOthers = BuildAllRealIEDsAtCommPage(comsPage);
			
			//
			// Step 2: Remove all virtual IEDs no longer
			//
			List<groupNode> virtIEDs = GetListVirtualIEDs_FromComsPage();

			// Compare virtIED lists. If the virtIED has been already defined, we remove the old virtualIED from the comms page and add a real IED
			for (int idxVirtIED = 0; idxVirtIED < virtIEDs.Count; idxVirtIED++)
			{
				for (int idxIEDs = 0; idxIEDs < IEDsRelaysAndOthers.Count; idxIEDs++)
				{
					// Exact _link match means a real IED now carries the identifier of a virtual
					// one; the real group takes its place and the virtual IED record is deleted
					// from every SCU.
					if (string.Compare(virtIEDs[idxVirtIED]._link, IEDsRelaysAndOthers[idxIEDs]._link) == 0)
					{
						// We remove the virtual IED from comms Graph
						ReplaceVirtualIEDAtCommsPage(comsPage, virtIEDs[idxVirtIED], IEDsRelaysAndOthers[idxIEDs]);
						// We remove the virtual IED from DB
						
						RemoveVirtualIEDReferencedByString_FromICF(virtIEDs[idxVirtIED]._link, DataSource.ICF);
						// Removing the matched real group ensures each new real IED replaces at
						// most one virtual group.
						IEDsRelaysAndOthers.RemoveAt(idxIEDs);
						break;
					}
				}
			}
			
			//
			// Step 2: Add all virtual IEDs not already in the page
			//
			List<groupNode> allVirtIEDs = BuildAllVirtualIEDsAtCommPage(comsPage);			

			string tmpTransform = null;
			for (int idxIED = 0; idxIED < allVirtIEDs.Count; idxIED++)
			{
				tmpTransform = null;
				// Restored transforms are removed from the dictionary once used.
				if (transformList.TryGetValue(allVirtIEDs[idxIED]._link, out tmpTransform))
				{
					allVirtIEDs[idxIED]._transform = tmpTransform;
					transformList.Remove(allVirtIEDs[idxIED]._link);
				}
			}

			UpdateWarningsIndicatorAtCommsPage(comsPage);
		}
		
		/// <summary>
		/// For each group with an identifier, paints the first rectangle (its main border) red when
		/// more than one ICF IED shares the identifier, otherwise black; port rectangles keep their
		/// own stroke.
		/// </summary>
		public static void UpdateWarningsIndicatorAtCommsPage(SVG comsPage)
		{
			for (int svgElementIdx = 0; svgElementIdx < comsPage.svgListElements.Count; svgElementIdx++)
			{
				if (comsPage.svgListElements[svgElementIdx] is groupNode)
				{
					groupNode tmpGnode = comsPage.svgListElements[svgElementIdx] as groupNode;
					if (!string.IsNullOrEmpty(tmpGnode._link))
					{						
						List<IED> refForLink = DataOperators.GetListIEDsReferencedByIdentifier_FromICF(tmpGnode._link);
						for (int defIdx = 0; defIdx < tmpGnode.nodeDesc.Count; defIdx++)
						{
							if (tmpGnode.nodeDesc[defIdx] is rectElement)
							{
								if (refForLink.Count() > 1)
								{
									(tmpGnode.nodeDesc[defIdx] as rectElement)._stroke = CYMEMEX_HMI_Converters.GetStringFromBrush(Brushes.Red, true);
								}
								else
								{
									(tmpGnode.nodeDesc[defIdx] as rectElement)._stroke = CYMEMEX_HMI_Converters.GetStringFromBrush(Brushes.Black, true);
								}
								break;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Removes every connection touching the virtual group's ports and moves the real group to
		/// the virtual group's position. Only the first removed connection is passed to
		/// ResetConnection to blank the related table attributes; the virtual group is removed
		/// last.
		/// </summary>
		public static void ReplaceVirtualIEDAtCommsPage(SVG comsPage, groupNode virtIEDs, groupNode realIED)
		{
			List <string> virtConns = GetListPortsFromGroupNode(virtIEDs);
			List <pathElement> existentVirtConns = RemoveConnections2ElementFromCommsPage(comsPage, virtConns);
			
			realIED._transform = virtIEDs._transform;

			if (existentVirtConns.Count > 0)
			{
				ResetConnection(existentVirtConns[0].SourceNodePath, existentVirtConns[0].DestNodePath);
			}

			comsPage.svgListElements.Remove(virtIEDs);
		}
		
		/// <summary>
		/// Renames the _link only when exactly one group carries the old identifier; zero or
		/// several give false and change nothing.
		/// </summary>
		public static bool UpdateIEDIdentifierAtCommsPage(string identifier, string newIdentifier)
		{
			List<groupNode> foundRefs = GetListIEDsReferencedByIdentifier_FromComsPage(identifier);
			if (foundRefs.Count() != 1)
			{
				return false;
			}
			foundRefs[0]._link = newIdentifier;
			return true;
		}
		
		public static bool UpdateIEDINameAtCommsPage(string identifier, string newName)
		{
			return true;
		}

		/// <summary>
		/// Renames the _id of the first virtual IED matching ignoring case; false when none matches
		/// or an argument is missing.
		/// </summary>
		public static bool UpdateIEDIdentfierAtVirtualIEDs(string id, string newIdentfier, IED scuIED)
		{
			if (scuIED != null && !string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(newIdentfier) && scuIED.VirtualIEDs != null)
			{
				for (int idxVirtIED = 0; idxVirtIED < scuIED.VirtualIEDs.virtIEDs.Count(); idxVirtIED++)
				{
					if (string.Compare(id, scuIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED)._id, true) == 0)
					{
						scuIED.VirtualIEDs.virtIEDs.ElementAt(idxVirtIED)._id = newIdentfier;
						return true;
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// Reads connections from the model's comms page but removes them from comsPage, so the two
		/// must be the same page. Returns the removed connections.
		/// </summary>
		public static List<pathElement> RemoveConnections2ElementFromCommsPage(SVG comsPage, List<string> ports2Remove)
		{
			List<pathElement> existentConns = new List<pathElement>();
			// We remove all connections
			List <pathElement> listConnections = GetListConnections_FromComsPage();
			for (int pathIdx = 0; pathIdx < listConnections.Count; pathIdx++)
			{
				if (IsConnectionInConnectionList(listConnections[pathIdx], ports2Remove))
				{
					existentConns.Add(listConnections[pathIdx]);
					comsPage.svgListElements.Remove(listConnections[pathIdx]);
				}
			}
			
			return existentConns;
		}
		
		/// <summary>
		/// Finds the group by the item's identifier; a missing group makes the overload below
		/// return without changes.
		/// </summary>
		public static void RemoveIEDandConnectionsReferencedByItem_FromCommsPage(Item refItem, bool flgRemoveIED)
		{
			RemoveIEDandConnectionsReferencedByItem_FromCommsPage(GetIEDReferencedByIdentifier_FromComsPage(DataOperators.GetIEDIdentifier_FromItem(refItem)), flgRemoveIED);
		}
		
		/// <summary>
		/// Port paths are gathered before the optional group removal, because the connections are
		/// matched against those paths.
		/// </summary>
		public static void RemoveIEDandConnectionsReferencedByItem_FromCommsPage(groupNode grNode, bool flgRemoveIED)
		{
			if (grNode == null)
			{
				return;
			}
			List<string> allConnections = new List<string>();
			
			for (int defIdx = 0; defIdx < grNode.nodeDesc.Count; defIdx++) // Collect all connection string references
			{
				if (grNode.nodeDesc[defIdx] is rectElement)
				{
					if (!string.IsNullOrEmpty((grNode.nodeDesc[defIdx] as rectElement).ConnectivityNodePath))
					{
						allConnections.Add((grNode.nodeDesc[defIdx] as rectElement).ConnectivityNodePath);
					}
				}
			}
			
			if (flgRemoveIED) // We remove the IED at first
			{
				DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Remove(grNode); 
			}
			
			// We remove all connections
			List <pathElement> listConnections = GetListConnections_FromComsPage();
			
			for (int pathIdx = 0; pathIdx < listConnections.Count; pathIdx++)
			{
				if (IsConnectionInConnectionList(listConnections[pathIdx], allConnections))
				{
					DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Remove(listConnections[pathIdx]); // Remove the connection form the GraphicLayout
				}
			}
		}
		
		/// <summary>
		/// Keeps the group and removes only its connections.
		/// </summary>
		public static void RemoveConnectionFromCommsPage(Item refItem)
		{
			RemoveIEDandConnectionsReferencedByItem_FromCommsPage(refItem, false);
		}
			
		/// <summary>
		/// Removes the group and all its connections.
		/// </summary>
		public static void RemoveIEDReferencedByItem_FromComsPage(Item refItem)
		{
			RemoveIEDandConnectionsReferencedByItem_FromCommsPage(refItem, true);
		}
		
		/// <summary>
		/// Removes every connection of the item's group; remotePort does not narrow the choice.
		/// </summary>
		public static void RemoveConnectionFromCommsPage(Item refItem, string remotePort)
		{
			groupNode grNode = GetIEDReferencedByIdentifier_FromComsPage(DataOperators.GetIEDIdentifier_FromItem(refItem));
			
			List<string> allConnections = new List<string>();
			
			for (int defIdx = 0; defIdx < grNode.nodeDesc.Count; defIdx++) // Collect all connection string references
			{
				if (grNode.nodeDesc[defIdx] is rectElement)
				{
					if (!string.IsNullOrEmpty((grNode.nodeDesc[defIdx] as rectElement).ConnectivityNodePath))
					{
						allConnections.Add((grNode.nodeDesc[defIdx] as rectElement).ConnectivityNodePath);
					}
				}
			}
							
			// We remove all connections
			List <pathElement> listConnections = GetListConnections_FromComsPage();
			
			for (int pathIdx = 0; pathIdx < listConnections.Count; pathIdx++)
			{
				if (IsConnectionInConnectionList(listConnections[pathIdx], allConnections))
				{
					DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Remove(listConnections[pathIdx]); // Remove the connection form the GraphicLayout
				}
			}
		}

		/// <summary>
		/// Deletes the first matching virtual IED from each SCU in the model.
		/// </summary>
		public static void RemoveVirtualIEDReferencedByString_FromICF(string identifier, ICFModel ifMod)
		{
			for (int scuIdx = 0; scuIdx < ifMod.IEDs.Count; scuIdx++)
			{
				if (DataOperators.IsSCU(ifMod.IEDs[scuIdx]))
				{
					RemoveVirtualIEDReferencedByString_FromSCU(identifier, ifMod.IEDs[scuIdx]);
				}
			}
		}

		public static void RemoveVirtualIEDReferencedByItem_FromSCU(Item refItem, IED scuIED)
		{
			RemoveVirtualIEDReferencedByString_FromSCU(DataOperators.GetIEDIdentifier_FromItem(refItem), scuIED);
		}

		/// <summary>
		/// The loop rechecks the virtual list for null on every step and stops after the first
		/// case-insensitive _id match.
		/// </summary>
		public static void RemoveVirtualIEDReferencedByString_FromSCU(string identifier, IED scuIED)
		{
			for (int virtIedIdx = 0; scuIED.VirtualIEDs != null && scuIED.VirtualIEDs.virtIEDs != null && virtIedIdx < scuIED.VirtualIEDs.virtIEDs.Count(); virtIedIdx++)
			{
				if (string.Compare(identifier, scuIED.VirtualIEDs.virtIEDs.ElementAt(virtIedIdx)._id, true) == 0)
				{
					scuIED.VirtualIEDs.virtIEDs.RemoveAt(virtIedIdx);
					break;
				}
			}
		}

		public static bool RemoveIED_FromComsPage(ICFModel icf_model, IED ied)
		{
			// Se hace la comprobacion por si no existe todavia la pagina de Comms (em cuyo caso no habria nada que hacer)
			if (!IsCommsPageAvailable(icf_model))
			{
				// Without a comms page there is nothing to remove.
				return false;
			}
			
			// Si que existe la pagina de Comms, entonces no podra estar referenciada en la database y en el icf (igual a su vez)
			if (DataOperators.IsRelay(ied) && IsIEDReferencedByIdentifier_AtSCUDB(DataOperators.GetIEDIdentifier_FromIED(ied)))
			{
				// El ied está referenciado por ucss
				List<IED> listSCUs = GetListSCUIEDsFromComsICF();
				// En caso de ser un virtual IED los quitaremos de los SCU de forma transparente
				if (ied is VirtualIED)
				{
					// Virtual relays are removed from every SCU table without asking.
					for (int scuIdx = 0; scuIdx < listSCUs.Count(); scuIdx++)
					{
						Item foundItem = DataOperators.GetItemReferencedByIED_FromSCUDB(ied, listSCUs[scuIdx]);
						if (foundItem != null)
						{
							DataOperators.RemoveDataUnit(foundItem);
						}
					}
				}
				else
				{
					// En caso de que lo hubiera borrado por error que el usuario tenga la opcion de borrar o poner los SCU en blanco
					MessageBoxResult resBox = MessageBox.Show("IED: " + DataOperators.GetIEDIdentifier_FromIED(ied) + Constants.NewLineString + UITextLookupConverter.Traduccion("QueryDeleteIEDsFromDB"), "", MessageBoxButton.YesNo, MessageBoxImage.Question);
					// Yes deletes the relay's items from all SCU tables; No keeps them but
					// rewrites name and identifier and blanks ComsPort; any other answer ends with
					// false before the page is touched.
					switch (resBox)
					{
						case MessageBoxResult.Yes:
							{
								for (int scuIdx = 0; scuIdx < listSCUs.Count(); scuIdx++)
								{
									Item foundItem = DataOperators.GetItemReferencedByIED_FromSCUDB(ied, listSCUs[scuIdx]);
									if (foundItem != null)
									{
										DataOperators.RemoveDataUnit(foundItem);
									}
								}
								break;
							}
						case MessageBoxResult.No:
							{
								for (int scuIdx = 0; scuIdx < listSCUs.Count(); scuIdx++)
								{
									Item foundItem = DataOperators.GetItemReferencedByIED_FromSCUDB(ied, listSCUs[scuIdx]);
									if (foundItem != null)
									{
										Attrib attIEDName = DataOperators.GetAttribByName_FromItem(foundItem, TagIEDName);
										Attrib attIdentifier = DataOperators.GetAttribByName_FromItem(foundItem, TagIEDIdentfier);
										Attrib attComsPort = DataOperators.GetAttribByName_FromItem(foundItem, TagComsPort);
										if (attIEDName != null)
										{
											attIEDName.Value = ied.Name;
										}
										if (attIdentifier != null)
										{
											attIdentifier.Value = DataOperators.GetIEDIdentifier_FromIED(ied);
										}
										if (attComsPort != null)
										{
											attComsPort.Value = "";
										}
									}
								}
								break;
							}
						default:
							{
								return false;
							}
					}
				}
			}
			
			// En este punto hemos decidido tocar los SCU con lo que el ied se debe de quitar de la página de Comms ya que va a dejar de estar referenciado por ucss
			// Como norma la página de Comms ahora se referenciará por el Id
			groupNode IEDnode = null;
			// Virtual groups are found by identifier, real ones by Id, matching how their group
			// names were set.
			if (ied is VirtualIED)
			{
				IEDnode = GetIEDReferencedByIdentifier_FromComsPage(DataOperators.GetIEDIdentifier_FromIED(ied));
			}
			else
			{
				IEDnode = GetIEDReferencedById_FromComsPage(ied.Id);
			}
			
			// For an Other-type IED, every SCU reachable through any of its ports is disconnected
			// from every relay reachable the same way, before the IED disappears from the page.
			if (DataOperators.IsOther(ied))
			{
				List<IED> terminalRelays = new List<IED>();
				List<IED> terminalRelaysUCSs = new List<IED>();
				List<string> terminalPortsInUCS = new List<string>();
				List<IED> filteredIEDs = new List<IED>();
				filteredIEDs.Add(ied);
				// Primero le quitariamos todas las conexiones indirectas que dependieran de él.
				List<string> portsOnIED = GetListPortsFromGroupNode(IEDnode);
				// The filter list is shared across ports, so hubs already expanded through one
				// port are not walked again for the next.
				for (int portIdx = 0; portIdx < portsOnIED.Count; portIdx++)
				{
					GetListSCUandRelaysConnectedIndirectly2Port(ied, portsOnIED[portIdx], terminalRelaysUCSs, terminalPortsInUCS, terminalRelays, filteredIEDs);
				}
				// Y ahora a desconectar por cada par SCU Relay
				for (int scuIdx = 0; scuIdx < terminalRelaysUCSs.Count; scuIdx++)
				{
					DisConnectSCUandRelayListAtDB(terminalRelaysUCSs[scuIdx], terminalRelays);
				}
			}
			
			// Y por ultimo lo quitamos del arbol y de la BD.
			RemoveIEDandConnectionsReferencedByItem_FromCommsPage(IEDnode, true);
			// Returns true whenever the IED was handled, even when no group was found for it.
			return true;
		}

		public static List<groupNode> BuildAllRealIEDsAtCommPage(SVG comsSVG)
		{
			// First we add all SCUs..
			List<groupNode> newIEDs = BuildSCUsAtComsPageFromICF(comsSVG);
			// ... all Relays...
			List<groupNode> newIEDsII = BuildRelaysAtComsPageFromICF(comsSVG);
			// ... and unclassifies (no relays nor SCUs)
			List<groupNode> newIEDsIII = BuildOtherIEDsAtComsPageFromICF(comsSVG);
			// Add all to the final list
			newIEDs.AddRange(newIEDsII);
			// SCUs come first, then relays, then other IEDs; as each new group takes the first
			// free slot, this order also sets the layout order.
			newIEDs.AddRange(newIEDsIII);
			return newIEDs;
		}
		
		public static List<groupNode> BuildSCUsAtComsPageFromICF(SVG comsSVG)
		{
			return BuildIEDsAtComsPageFromICF(comsSVG, Constants.TipoIED.SCU);
		}
		
		public static List<groupNode> BuildRelaysAtComsPageFromICF(SVG comsSVG)
		{
			return BuildIEDsAtComsPageFromICF(comsSVG, Constants.TipoIED.Relay);
		}
		
		public static List<groupNode> BuildOtherIEDsAtComsPageFromICF(SVG comsSVG)
		{
			return BuildIEDsAtComsPageFromICF(comsSVG, Constants.TipoIED.Other);
		}
		
		/// <summary>
		/// Builds groups for the ICF IEDs of one type that are not yet on the page (matched by Id).
		/// Any exception stops the loop and the groups built so far are returned.
		/// </summary>
		private static List<groupNode> BuildIEDsAtComsPageFromICF(SVG comsSVG, Constants.TipoIED iedType)
		{
			List<groupNode> iedList = new List < groupNode >();
			
			try
			{			
				for (int iedIdx = 0; iedIdx < DataSource.ICF.IEDs.Count(); iedIdx++)
				{
					
					IEDWarning iedWarn = IEDWarning.None;
					string idIED = DataOperators.GetIEDIdentifier_FromIED(DataSource.ICF.IEDs[iedIdx]);
					// Repeated means more than one ICF IED shares this identifier.
					if (DataOperators.GetListIEDsReferencedByIdentifier_FromICF(DataOperators.GetIEDIdentifier_FromIED(DataSource.ICF.IEDs[iedIdx])).Count() > 1)
					{
						iedWarn = IEDWarning.Repeated;
					}
					switch (iedType)
					{
						case Constants.TipoIED.SCU:
							{
								if (!DataOperators.IsSCU(DataSource.ICF.IEDs[iedIdx]))
								{
									continue;
								}
								break;
							}
						case Constants.TipoIED.Relay:
							{
								if (!DataOperators.IsRelay(DataSource.ICF.IEDs[iedIdx]))
								{
									continue;
								}
								// A relay missing from every SCU table gets the Undefined flag,
								// combined with Repeated when both apply.
								if (!IsIEDReferencedByIdentifier_AtSCUDB(idIED))
								{
									if (iedWarn == IEDWarning.Repeated)
									{
										iedWarn = IEDWarning.RepeatedUndefined;
									}
									else
									{
										iedWarn = IEDWarning.Undefined;
									}
								}
								
								break;
							}
						case Constants.TipoIED.Other:
							{
								if (DataOperators.IsSCU(DataSource.ICF.IEDs[iedIdx]) || DataOperators.IsRelay(DataSource.ICF.IEDs[iedIdx]))
								{
									continue;
								}
								break;
							}
					} // switch (iedType)
					
					if (!IsIEDReferencedById_AtComsPage(DataSource.ICF.IEDs[iedIdx].Id)) // If the ied is not in the page, lets add it
					{
						List<ConnectivityNode> tmpListCN = null;
						// An IED without a port list is still drawn, with an empty list.
						if (DataSource.ICF.IEDs[iedIdx].PhyInterfaces != null && DataSource.ICF.IEDs[iedIdx].PhyInterfaces.PhysDataBinding != null && DataSource.ICF.IEDs[iedIdx].PhyInterfaces.PhysDataBinding.ConnectivityNodes != null)
						{
							tmpListCN = DataSource.ICF.IEDs[iedIdx].PhyInterfaces.PhysDataBinding.ConnectivityNodes;
						}
						else
						{
							tmpListCN = new List<ConnectivityNode>();
						}

						groupNode newIED = BuildMultiPortIEDAtComsPage(comsSVG, DataSource.ICF.IEDs[iedIdx], DataSource.ICF.IEDs[iedIdx].Name, DataSource.ICF.IEDs[iedIdx].Id, idIED, DataSource.ICF.IEDs[iedIdx].IEDType, tmpListCN, iedWarn);
						if (newIED != null)
						{
							iedList.Add(newIED);
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return iedList;
		}
		#endregion
		
		#region virtual IEDs methods

		#region static methods
		/// <summary>
		/// Legacy SCUs and SCUs whose table zpath does not resolve to exactly one element add
		/// nothing. Each table Item whose identifier is not yet a group _link gets a new virtual
		/// group; comsSVG is not used, since groups are added to SVGs[0].
		/// </summary>
		public static List<groupNode> BuildAllVirtualIEDsAtCommPage(SVG comsSVG, IED scuIED)
		{
			List<groupNode> newVirtIEDs = new List<groupNode>();
			if (IsLegacyMode(scuIED))
			{
				return newVirtIEDs;
			}
			IEnumerable<IICFElement> foundIEDs = ZpathOperators.ZPathEvaluate(DataOperators.GetZPath2ReferenceDBFromSCU(scuIED), scuIED);
			if (foundIEDs == null || foundIEDs.Count() != 1)
			{
				return newVirtIEDs;
			}
			else
			{
				for (int itemIdx = 0; itemIdx < foundIEDs.ElementAt(0).getAllChildren.Count(); itemIdx++)
				{
					if (foundIEDs.ElementAt(0).getAllChildren.ElementAt(itemIdx) is Item)
					{
						if (!IsIEDReferencedByItem_AtComsPage(foundIEDs.ElementAt(0).getAllChildren.ElementAt(itemIdx) as Item))
						{
							groupNode newIED = BuildVirtualIEDAtComsPage(scuIED, foundIEDs.ElementAt(0).getAllChildren.ElementAt(itemIdx) as Item);
							if (newIED != null)
							{
								newVirtIEDs.Add(newIED);
							}
						}
					}
				}
			}
			
			return newVirtIEDs;
		}
		
		/// <summary>
		/// Collects new virtual groups for every non-legacy SCU in the model.
		/// </summary>
		public static List<groupNode> BuildAllVirtualIEDsAtCommPage(SVG comsSVG)
		{
			List<groupNode> newVirtIEDs = new List<groupNode>();
			List<IED> scu_ieds = GetListSCUIEDsFromComsICF();
			for (int scuIdx = 0; scuIdx < scu_ieds.Count(); scuIdx++)
			{
				if (!IsLegacyMode(scu_ieds[scuIdx]))
				{
					List<groupNode> tmpList = BuildAllVirtualIEDsAtCommPage(comsSVG, scu_ieds[scuIdx]);
					newVirtIEDs.AddRange(tmpList);
				}
			}
			return newVirtIEDs;
		}
		
		/// <summary>
		/// The virtual IED takes the item's identifier as Id, "IED" as Name, the item's IED name as
		/// Desc and type "Relay", with the given node as its only port.
		/// </summary>
		public static VirtualIED BuildVirtualIED(Item refItem, ConnectivityNode cn)
		{
			VirtualIED virt_ied = new VirtualIED();
			virt_ied.Id = DataOperators.GetIEDIdentifier_FromItem(refItem);
			virt_ied.Name = "IED";
			virt_ied.Desc = DataOperators.GetIEDName_FromItem(refItem);
			virt_ied.IEDType = "Relay";
			virt_ied.PhyInterfaces = new PhyInterfaces();
			virt_ied.PhyInterfaces.PhysDataBinding = new PhyInterfaces.PhysDataBindingC();
			virt_ied.PhyInterfaces.PhysDataBinding.ConnectivityNodes = new List<ConnectivityNode>();
			virt_ied.PhyInterfaces.PhysDataBinding.ConnectivityNodes.Add(cn);
			
			return virt_ied;
		}
		
		/// <summary>
		/// Creates a single "COM" port with the multi-connector fill and empty type objects,
		/// registers the virtual IED under the SCU (creating the container if needed) and gives the
		/// port the virtual path that GetConnectivityNode and GetIEDFromConnectivityNode parse.
		/// </summary>
		public static groupNode BuildVirtualIEDAtComsPage(IED scuIED, Item refItem)
		{
			if (scuIED == null || refItem == null)
			{
				return null;
			}
			if (IsLegacyMode(scuIED))
			{
				return null;
			}
			
			ConnectivityNode tmpCNode = new ConnectivityNode();
			tmpCNode.Alias = "COM";
			tmpCNode.fondo = Constants.MultiConnectorBrush;
			tmpCNode.TerminalPath = "";
			tmpCNode.LogicIFPath = "";
			tmpCNode.IFType = new ConnectivityNode.IfTypeCompleto();
			tmpCNode.IFSubType = new ConnectivityNode.IfSubTypeCompleto();
			
			VirtualIED virt_ied = BuildVirtualIED(refItem, tmpCNode);
			if(scuIED != null)
			{
				if (scuIED.VirtualIEDs == null)				
				{
					scuIED.VirtualIEDs = new VirtualIEDs();
				}				
				scuIED.VirtualIEDs.virtIEDs.Add(virt_ied);			
			
				tmpCNode.ConnectivityNodePath = "%" + scuIED.Id +  ".VirtIEDs." + virt_ied.Id + ".Hardware.PhysCommsPorts.0%";
				return BuildVirtualIEDAtComsPage(scuIED, virt_ied, refItem);
			}
						
			return null;
		}
		
		/// <summary>
		/// Reads the IED name and identifier attributes from the item (missing ones stay empty) and
		/// builds the group on SVGs[0] with the SCU's Id as Name, type "Relay" and no warnings.
		/// </summary>
		public static groupNode BuildVirtualIEDAtComsPage(IED scuIED, IED virtIED, Item refItem)
		{
			if (IsLegacyMode(scuIED))
			{
				return null;
			}
			// Necesitamos coger los valores de name y de id
			string nameVal = "";
			string idVal = "";
			
			try // Si hay alguna excepción eso es porque se le ha pasado un item null, pero no debería de entrar
			{				
				Attrib tmpAtt = DataOperators.GetAttribByName_FromItem(refItem, TagIEDName);
				if (tmpAtt != null)
				{
					if (tmpAtt.Value != null)
					{
						nameVal = tmpAtt.Value.ToString();
					}
				}
				
				tmpAtt = DataOperators.GetAttribByName_FromItem(refItem, TagIEDIdentfier);
				if (tmpAtt != null)
				{
					if (tmpAtt.Value != null)
					{
						idVal = tmpAtt.Value.ToString();
					}
				}
			}
			catch
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.BgWorker_Reading_ICF_file, "BuildVirtualIEDAtComsPage: error trying to access to item attribs");
				return null;
			}
			
			groupNode newGn = BuildMultiPortIEDAtComsPage(DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0], virtIED, nameVal, scuIED.Id, idVal, "Relay", virtIED.PhyInterfaces.PhysDataBinding.ConnectivityNodes, IEDWarning.None);
			if (newGn != null)
			{
				// Marks the group virtual so GetListVirtualIEDs_FromComsPage and SyncCommsPage can
				// find it.
				newGn._subtype = TagVirtual;
				return newGn;
			}
			return null;
		}	
		#endregion
		
		/// <summary>
		/// Uses the model's comms page, which must already exist.
		/// </summary>
		public static groupNode BuildMultiPortIEDAtComsPage(Item refItem)
		{	
			return BuildMultiPortIEDAtComsPage(refItem, DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0]);
		}
		
		/// <summary>
		/// The IED comes from the item's identifier; the name and identifier shown come from the
		/// item attributes, and a failure reading them is logged and gives null.
		/// </summary>
		public static groupNode BuildMultiPortIEDAtComsPage(Item refItem, SVG comsSVG)
		{
			IED ref2ied = GetIED_ReferencedByItem_FromICF(refItem);
			// Necesitamos coger los valores de name y de id
			string nameVal, idIED;
			try // Si hay alguna excepción eso es porque se le ha pasado un item null o uno que no tiene atributos, pero no debería de entrar
			{
				nameVal = DataOperators.GetAttribByName_FromItem(refItem, TagIEDName).Value.ToString();
				idIED = DataOperators.GetAttribByName_FromItem(refItem, TagIEDIdentfier).Value.ToString();
			}
			catch
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.BgWorker_Reading_ICF_file, "BuildMultiPortIEDAtComsPage: error trying to access to item attribs");
				return null;
			}			
			
			IEDWarning iedWarn = IEDWarning.None;
			return BuildMultiPortIEDAtComsPage(comsSVG, ref2ied, nameVal, ref2ied.Id, idIED, ref2ied.IEDType, ref2ied.PhyInterfaces.PhysDataBinding.ConnectivityNodes, iedWarn);
		}
		
		/// <summary>
		/// Gives every port a path, sizes the group from the busier port row and the name, places
		/// it in the first free slot and adds it to the page. It then adds, in this order, the main
		/// rectangle, the name text and one rectangle plus label per port. GetBorderFromGroupNode
		/// depends on the main rectangle coming first.
		/// </summary>
		public static groupNode BuildMultiPortIEDAtComsPage(SVG comsPage, IED ied, string iedName, string iedID, string IEDidentifier, string iedType, List<ConnectivityNode> Conn_Nodes, IEDWarning warnings)
		{	
			if (Conn_Nodes != null)
			{
				for (int conNodeIdx = 0; conNodeIdx < Conn_Nodes.Count(); conNodeIdx++)
				{
					// Ports without a path get a reference to themselves, which is what rectangles
					// and connections later store.
					if (string.IsNullOrEmpty(Conn_Nodes[conNodeIdx].ConnectivityNodePath))
					{
						Conn_Nodes[conNodeIdx].ConnectivityNodePath = DataOperators.GetReferenceToElement(Conn_Nodes[conNodeIdx], null);
					}
				}
			}

			// With the list of connections of the IED we can dimension the IED Height and Width
			int nup = 0; // The number of ports up the rectangle
			int ndown = 0; // The number of ports down the rectangle
			
			// Virtual IEDs skip AllocatePorts, so both counts stay 0 and the width comes from the
			// name alone.
			if (!(ied is VirtualIED))
			{
				if (Conn_Nodes != null)
				{
					// When AllocatePorts stops early on an incomplete node, the counts reached so
					// far set the width.
					AllocatePorts(Conn_Nodes, ref nup, ref ndown);
				}
			}
			// Calculamos las dimensiones del bicho
			Size iedSize = CalculateIEDSize(Math.Max(nup, ndown), iedName);
			// Ahora calcularemos el rectangulo en función de iedSize
			Size rectSize = GetRectSize(iedSize);
			Point rectPos = GetRectPos();			
			// Tenemos que dimensionar el poto Texto
			Point textPos = GetTextPos();
			
			// Añadimos al grafico
			groupNode gn = new groupNode();
			gn.Name = iedID;
			gn._link = IEDidentifier;
			gn._type = iedType;

			// The slot is chosen before the group is added, so the search does not see the new
			// group itself.
			Point posForNewIED = GetPositionForNewIED_FromComsPage(comsPage);			
			CYMEMEX_HMI.SetTranslateTransform(ref gn._transform, posForNewIED.X, posForNewIED.Y);
			comsPage.svgListElements.Add(gn);
			
			double borderOffsetWidth = 1;
			// Undefined relays get a 3-wide border instead of 1.
			if (warnings == IEDWarning.Undefined || warnings == IEDWarning.RepeatedUndefined)
			{
				borderOffsetWidth = 3;
			}
			

			rectElement rec = new rectElement();
			// The rectangle is shrunk by the border width and shifted by half of it so the stroke
			// stays inside the group box: size 120x42 with border 3 gives width 117, height 39 at
			// (1.5, 9.5). Commas become dots because the text follows the current culture while
			// SVG needs a dot.
			rec._width = (rectSize.Width - borderOffsetWidth).ToString().Replace(',', '.');
			rec._height = (rectSize.Height - borderOffsetWidth).ToString().Replace(',', '.');
			rec._posX = (rectPos.X + borderOffsetWidth / 2.0).ToString().Replace(',', '.');
			rec._posY = (rectPos.Y + borderOffsetWidth / 2.0).ToString().Replace(',', '.');			
			if (ied is VirtualIED)
			{
				rec._fill = CYMEMEX_HMI_Converters.GetStringFromBrush(BrushVirtualIED, true);
			}
			else
			{
				rec._fill = CYMEMEX_HMI_Converters.GetStringFromBrush(IEDColor.GetBackground(DataOperators.GetIEDTypeFromString(iedType)), true);
			}
			// Repeated identifiers get a red border; UpdateWarningsIndicatorAtCommsPage repaints
			// this later from the current model.
			if (warnings == IEDWarning.Repeated || warnings == IEDWarning.RepeatedUndefined)
			{
				rec._stroke = CYMEMEX_HMI_Converters.GetStringFromBrush(Brushes.Red, true);
			}
			else
			{
				rec._stroke = CYMEMEX_HMI_Converters.GetStringFromBrush(Brushes.Black, true);
			}
			rec._StrokeWidth = (borderOffsetWidth).ToString().Replace(',', '.');
			gn.nodeDesc.Add(rec); // Main Rectangle
			
			textElement tex = new textElement();
			tex._x = textPos.X.ToString("0.##").Replace(',', '.');				
			tex._y = CYMEMEX_HMI.GetYSVGFromText(new FontFamily(fontFamTextIED), fontSizTextIED, textPos.Y).ToString("0.##").Replace(',', '.');
			
			tex._FontFamily = fontFamTextIED;
			tex._FontSize = fontSizTextIED.ToString().Replace(',', '.');
			tex._Fill = CYMEMEX_HMI_Converters.GetStringFromBrush(Brushes.Navy, true);
			tex.TextData = iedName;
			gn.nodeDesc.Add(tex); // Main Text
			
			if (Conn_Nodes != null)
			{
				for (int conNodeIdx = 0; conNodeIdx < Conn_Nodes.Count; conNodeIdx++)
				{
					CreaConector(Conn_Nodes[conNodeIdx], gn, iedSize.Height);
				}
			}

			return gn;
		} // BuildMultiPortIEDAtComsPage
		
		/// <summary>
		/// Draws one port as a rectangle plus label inside the group, at the side and index that
		/// AllocatePorts stored on the node.
		/// </summary>
		private static void CreaConector(ConnectivityNode con_node, groupNode hostNode, double height)
		{
			// rectPos es la posición rellativa del rectangulo del port
			Point rectPos = GetConnectorPos(con_node.n_s_e_w, con_node.ind_n_s_e_w, (int)height);
			Point textPos = GetConnectorTextPos(rectPos);
			// rectPos = Esto es para que el path del pto solo marque la mitad para las connecciones entre ptos.
			rectElement rec = new rectElement();
			
			// Ports without a stored fill are drawn pink.
			if (con_node.fondo != null)
			{
				rec._fill = CYMEMEX_HMI_Converters.GetStringFromBrush(con_node.fondo, true);
			}
			else
			{
				rec._fill = CYMEMEX_HMI_Converters.GetStringFromBrush(Brushes.Pink, true);
			}
			
			rec._stroke = CYMEMEX_HMI_Converters.GetStringFromBrush(brush_no_cursor_conector, true);
			rec._StrokeWidth = grueso_cursor_conector.ToString();
			// Shrinking by the stroke width and offsetting by 2/2 (integer 1) keeps the stroke
			// within the 32x16 cell: index 2 on the top row yields a 30x14 rectangle at (83, 3).
			rec._width = (ancho_puerto - grueso_cursor_conector).ToString().Replace(',', '.');
			rec._height = (alto_puerto - grueso_cursor_conector).ToString().Replace(',', '.');
			rec._posX = (rectPos.X + grueso_cursor_conector / 2).ToString("0.##").Replace(',', '.');
			rec._posY = (rectPos.Y + grueso_cursor_conector / 2).ToString("0.##").Replace(',', '.');
			
			// This path ties the rectangle to its connectivity node; connections and port lookups
			// match on it.
			rec.ConnectivityNodePath = con_node.ConnectivityNodePath; // Client link to IED database
			hostNode.nodeDesc.Add(rec); // Port rectangle
			// Calculamos la longitud que tendrá el texto
			Size textLenSize = CYMEMEX_HMI.GetTextSize(con_node.Alias, fontFamTextIED, fontSizTextIED, Brushes.White);
			
			// create the text
			textElement tex = new textElement();
			tex._x = textPos.X.ToString("0.##").Replace(',', '.');				
			tex._y = CYMEMEX_HMI.GetYSVGFromText(new FontFamily(fontFamTextPort), fontSizTextPort, textPos.Y).ToString("0.##").Replace(',', '.');
			tex._FontFamily = fontFamTextPort;
			tex._FontSize = fontSizTextPort.ToString().Replace(',', '.');
			tex._Fill = CYMEMEX_HMI_Converters.GetStringFromBrush(Brushes.White, true);
			tex.TextData = con_node.Alias;
			hostNode.nodeDesc.Add(tex); // Node description

		} // CreaConector

		/// <summary>
		/// Measures the name in the IED font and sizes from that width.
		/// </summary>
		public static Size CalculateIEDSize(int max_puertos, string textVal)
		{
			Size tamTexto = CYMEMEX_HMI.GetTextSize(textVal, fontFamTextIED, fontSizTextIED, Brushes.White);
			return CalculateIEDSize(max_puertos, tamTexto);		
		}
		
		/// <summary>
		/// Width covers ports and gaps: 3 ports give 6 + 3*32 + 2*6 + 6 = 120; a 130-wide name
		/// raises it to 6+130+6 = 142. No ports give 12 before the name check, and 52 is the floor.
		/// Height is always 16 + (6+12+6) + 16 = 56.
		/// </summary>
		public static Size CalculateIEDSize(int max_puertos, Size textSize)
		{
			Size finSize = new Size();
			
			if (max_puertos > 0)
			{
				finSize.Width = inter_x_puerto + (max_puertos * ancho_puerto) + (max_puertos - 1) * inter_x_puerto + inter_x_puerto;
			}
			else
			{
				finSize.Width = inter_x_puerto + inter_x_puerto;
			}
			finSize.Width = Math.Round(Math.Max(finSize.Width, gap_x_texto_ied + textSize.Width + gap_x_texto_ied));
			finSize.Height = alto_puerto + (gap_y_texto_puerto + constTextHeight + gap_y_texto_puerto) + alto_puerto;
			
			if (finSize.Width < MinIEDWidth)
			{
				finSize.Width = MinIEDWidth;
			}
			
			return finSize;
		}
		
		/// <summary>
		/// The main rectangle keeps the IED width but is 8+6+12+6+8+2 = 42 high, leaving half of
		/// each port row outside it.
		/// </summary>
		public static Size GetRectSize(Size iedSize)
		{
			Size rectSize = new Size();
			rectSize.Width = iedSize.Width;
			rectSize.Height = alto_puerto/2 + gap_y_texto_puerto + constTextHeight + gap_y_texto_puerto + alto_puerto/2 + 2;//2-> the border size. Just a bid ugly
			return rectSize;
		}
		
		/// <summary>
		/// The main rectangle starts half a port height down, at (0, 8), so top ports straddle its
		/// upper edge.
		/// </summary>
		public static Point GetRectPos()
		{
			Point rectPos = new Point(0, alto_puerto/2);
			rectPos.X = Math.Round(rectPos.X);
			rectPos.Y = Math.Round(rectPos.Y);
			return rectPos;
		}
		
		/// <summary>
		/// The IED name is placed at (6, 22): below one port row and its gap.
		/// </summary>
		public static Point GetTextPos()
		{
			// The display text is placed at alto_puerto + gap_y_texto_puerto. The X position allways at gap_x_texto_ied
			Point textPos = new Point(gap_x_texto_ied, alto_puerto + gap_y_texto_puerto);
			textPos.X = Math.Round(textPos.X);
			textPos.Y = Math.Round(textPos.Y);
			return textPos;
		}
		
		/// <summary>
		/// X is 6 + index*(32+6), so index 2 sits at 82. Top ports sit at y=2 and bottom ports at
		/// height-16 (40 for a 56-high IED); other sides get y=0.
		/// </summary>
		public static Point GetConnectorPos(Models.nsew posNS, int idxCon, int iedHeight)
		{
			Point tmp = new Point();
			tmp.X = inter_x_puerto + (idxCon * (ancho_puerto + inter_x_puerto));
			switch (posNS)
			{
				case Models.nsew.N:
					{
						tmp.Y = 2;
						break;
					}
				case Models.nsew.S:
					{
						tmp.Y = iedHeight - alto_puerto;
						break;
					}
				default:
					{
						tmp.Y = 0;
						break;
					}
			}
			return tmp;
		}
		
		/// <summary>
		/// The label starts 2 right and 3 down from the port's position.
		/// </summary>
		public static Point GetConnectorTextPos(Point rectPoint)
		{
			return new Point(rectPoint.X + grueso_cursor_conector, rectPoint.Y + grueso_cursor_conector + 1);
		}
		
		/// <summary>
		/// Resets both counters and, for each node, stores its side and running index in that
		/// side's row, plus its fill colour. A node without LogicIFPath, IFType value or Alias is
		/// logged and stops the loop with false, leaving later nodes untouched.
		/// </summary>
		public static bool AllocatePorts(List<ConnectivityNode> Conn_Nodes, ref int nup, ref int ndown)
		{
			nup = ndown = 0;
			for (int conIdx = 0; conIdx < Conn_Nodes.Count; conIdx++)
			{
				if (string.IsNullOrEmpty(Conn_Nodes[conIdx].LogicIFPath) || Conn_Nodes[conIdx].IFType == null 
				    || Conn_Nodes[conIdx].IFType.Valor == null || string.IsNullOrEmpty(Conn_Nodes[conIdx].IFType.Valor.ToString()) 
				    || string.IsNullOrEmpty(Conn_Nodes[conIdx].Alias))
				{
					CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.BgWorker_Reading_ICF_file, "AllocatePorts: Conn_Nodes lacks of components.");
					return false;
				}
				Conn_Nodes[conIdx].n_s_e_w = PortPosition.GetBackground(Conn_Nodes[conIdx].IFType.Valor, Conn_Nodes[conIdx].IFSubType.Valor);
				
				// Only top and bottom sides are counted; nodes on other sides get no row index.
				if (Conn_Nodes[conIdx].n_s_e_w == Models.nsew.N)
				{
					Conn_Nodes[conIdx].ind_n_s_e_w = nup;
					nup = nup + 1;
				}
				else if (Conn_Nodes[conIdx].n_s_e_w == Models.nsew.S)
				{
					Conn_Nodes[conIdx].ind_n_s_e_w = ndown;
					ndown = ndown + 1;
				}
				Conn_Nodes[conIdx].fondo = PortColor.GetBackground(Conn_Nodes[conIdx].IFType.Valor, Conn_Nodes[conIdx].IFSubType.Valor);				
			}
			
			return true;
		}

		/// <summary>
		/// Builds a path from the SCU-side port to the device port; the path is added to the page
		/// only when its geometry can be computed.
		/// </summary>
		public static bool CreateConnectionAtComms(string value, ConnectivityNode scuNode, ConnectivityNode iedNode)
		{
			if (string.IsNullOrEmpty(value) || scuNode == null || iedNode == null)
			{
				return false;
			}

			pathElement pathConexion = null;

			pathConexion = new pathElement();
			// Anyway the style & colour proerties are meaningless
			pathConexion._fill = "Transparent";
			pathConexion._stroke = "#FFFF0000";
			pathConexion._StrokeWidth = "2";
			pathConexion._subtype = "CONEXION";
			pathConexion.SourceNodePath = scuNode.ConnectivityNodePath;
			pathConexion.DestNodePath = iedNode.ConnectivityNodePath;
			
			if (SetConectionAtComsPage(pathConexion, ref pathConexion.SourceNodePath, value))
			{
				DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Add(pathConexion);
				return true;
			}

			return false;
		}
		
		/// <summary>
		/// Pre-fills the legacy-mode cache for every SCU not yet cached, so later IsLegacyMode
		/// calls do not evaluate zpaths.
		/// </summary>
		public static void TestPageComsLegacyMode(ICFModel workingICF)
		{
			if (workingICF != null && workingICF.IEDs != null)
			{
				for (int iedIdx = 0; iedIdx < workingICF.IEDs.Count; iedIdx++)
				{
					if (DataOperators.IsSCU(workingICF.IEDs[iedIdx]))
					{
						bool testComsMode = false;
						if (!ucsPageComsModes.TryGetValue(workingICF.IEDs[iedIdx].GetHashCode(), out testComsMode))
						{
							if (HasPageComsNewModeConf(workingICF.IEDs[iedIdx]))
							{
								ucsPageComsModes.Add(workingICF.IEDs[iedIdx].GetHashCode(), true);
							}
							else
							{
								ucsPageComsModes.Add(workingICF.IEDs[iedIdx].GetHashCode(), false);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// After the user agrees, adds a "tIED" item to the SCU table whose name and identifier
		/// attributes are references, relative to the table, to the relay and to its identifier
		/// attribute. Legacy SCUs, a refusal, a table zpath not resolving to one element or any
		/// exception give false.
		/// </summary>
		public static bool AskForIEDInsertionAtDB(IED ref2UCS, IED ref2Relay)
		{
			if (IsLegacyMode(ref2UCS))
			{
				return false;
			}
			if (MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("QueryAddIEDToDB"), UITextLookupConverter.Traduccion(""), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
			{
				try
				{
					IEnumerable<IICFElement> foundIEDs = ZpathOperators.ZPathEvaluate(DataOperators.GetZPath2ReferenceDBFromSCU(ref2UCS), ref2UCS);
					if (foundIEDs == null || foundIEDs.Count() != 1)
					{
						return false;
					}
					
					// Crear un nuevo item con la información del ied referenciado
					IList<OnTrigger.AttribInfo> listAtt = new List<OnTrigger.AttribInfo>();
					OnTrigger.AttribInfo attrIEDName = new OnTrigger.AttribInfo(TagIEDName, DataOperators.GetReferenceToElement(ref2Relay, foundIEDs.ElementAt(0) as DataUnit));
					listAtt.Add(attrIEDName);
					OnTrigger.AttribInfo attrIEDIdentifier = new OnTrigger.AttribInfo(TagIEDIdentfier, DataOperators.GetReferenceToElement(DataOperators.GetIEDIdentifierAttrib_FromIED(ref2Relay), foundIEDs.ElementAt(0) as DataUnit));
					listAtt.Add(attrIEDIdentifier);
					
					Item newTIED = (Item)DataOperators.AddDataUnit(foundIEDs.ElementAt(0) as DataUnit, "tIED", null, listAtt);
				}
				catch
				{
					return false;
				}
			}
			else // No quiere referenciarlo
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Does nothing without a page but still returns true.
		/// </summary>
		public static bool UpdateCommsPage()
		{
			if (IsCommsPageAvailable())
			{
				SyncCommsPage(DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0]);
				SVGManager.UpdateCommsGraph();
			}
			return true;
		}
		
		/// <summary>
		/// Both lists are index-aligned. Triggers stay off while values change, and are turned back
		/// on on every exit path.
		/// </summary>
		public static bool Try2ChangeAttribValues(List<Attrib> lattrs, List<string>lnewVals)
		{				
			DataOperators.TriggersEnabled = false;					
			
			List<string> currentVals = new List<string>();
			for (int i = 0; i < lattrs.Count; i++)
			{
				string v = lattrs[i].Value.ToString();
				currentVals.Add(v);					
				if (string.Compare(v, lnewVals[i]) != 0)
				{						
					lattrs[i].Value =  lnewVals[i]; // Carefull, this is proper text C# with a ","; not an XML one with a "."
					// If the value still equals the old one after assignment, the change counts as
					// rejected and the method returns false; attributes changed before it keep
					// their new values.
					if (string.Compare(v, lattrs[i].Value.ToString(), true) == 0)
					{
						DataOperators.TriggersEnabled = true;
						return false;						
					}
				}
			}		
				
			DataOperators.TriggersEnabled = true;
			return true;				
		}
		
		/// <summary>
		/// Does nothing unless a callback was registered and the page exists.
		/// </summary>
		public static void EmptyUndoRedoQueues()
		{
			if (cbEmptyUndoRedoQueue != null && IsCommsPageAvailable())
			{
				cbEmptyUndoRedoQueue(DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0]);
			}
		}

		/// <summary>
		/// An empty value removes the path from the page and reports failure. Otherwise both end
		/// ports must be found and parsed; their group offsets are added to get page coordinates,
		/// and the path is drawn between the two port centres.
		/// </summary>
		public static bool SetConectionAtComsPage(pathElement pe, ref string node, string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0].svgListElements.Remove(pe);
				return false;
			}

			Point posCon1Gn = new Point(0, 0);
			Point posCon2Gn = new Point(0, 0);
			rectElement recEl1 = GetPortFromIEDAtComsPage(pe.SourceNodePath, ref posCon1Gn);
			rectElement recEl2 = GetPortFromIEDAtComsPage(pe.DestNodePath, ref posCon2Gn);

			if (recEl1 == null || recEl2 == null)
			{
				return false;
			}
			
			Point pos1, pos2;
			Size siz1, siz2;
			if (!GetPositionAndSizeFromRectElement(recEl1, out pos1, out siz1) || !GetPositionAndSizeFromRectElement(recEl2, out pos2, out siz2))
			{
				return false;
			}
			
			pos1.X +=  posCon1Gn.X;
			pos1.Y +=  posCon1Gn.Y;
			pos2.X +=  posCon2Gn.X;
			pos2.Y +=  posCon2Gn.Y;
			Point pto_centro_con1 = new Point(pos1.X + siz1.Width / 2, pos1.Y + siz1.Height / 2);
			Point pto_centro_con2 = new Point(pos2.X + siz2.Width / 2, pos2.Y + siz2.Height / 2);
			
			SetQuickAndDirtyConnectionAtComsPage(DataSource.ICF.Comm_Node.Connections.GraphicLayout.SVGs[0], pe, pto_centro_con1, pto_centro_con2);

			return true;
		}
		
		/// <summary>
		/// Draws three segments: down from the first centre, across, then to the second centre,
		/// with the horizontal run 15 below the higher endpoint. Centres (50,40) and (200,100) give
		/// "M50,40L50,55L200,55L200,100".
		/// </summary>
		public static void SetQuickAndDirtyConnectionAtComsPage(SVG comsPage, pathElement pathConexion, Point centerCon1, Point centerCon2)
		{
			string d_xml = null;

			d_xml = "M" + centerCon1.X.ToString().Replace(',', '.') + "," + centerCon1.Y.ToString().Replace(',', '.');
			int OffsetOnCrossingLines = 15;
			
			if(centerCon1.Y >= centerCon2.Y)
			{
				string tmp1 = "L" + centerCon1.X.ToString().Replace(',', '.') + "," + (centerCon2.Y + OffsetOnCrossingLines).ToString().Replace(',', '.');
				d_xml = d_xml + tmp1;
				string tmp2 = "L" + centerCon2.X.ToString().Replace(',', '.') + "," + (centerCon2.Y + OffsetOnCrossingLines).ToString().Replace(',', '.');
				d_xml = d_xml + tmp2;
				string tmp3 = "L" + centerCon2.X.ToString().Replace(',', '.') + "," + centerCon2.Y.ToString().Replace(',', '.');
				d_xml = d_xml + tmp3;
			}
			else
			{
				string tmp1 = "L" + centerCon1.X.ToString().Replace(',', '.') + "," + (centerCon1.Y + OffsetOnCrossingLines).ToString().Replace(',', '.');
				d_xml = d_xml + tmp1;
				string tmp2 = "L" + centerCon2.X.ToString().Replace(',', '.') + "," + (centerCon1.Y + OffsetOnCrossingLines).ToString().Replace(',', '.');
				d_xml = d_xml + tmp2;
				string tmp3 = "L" + centerCon2.X.ToString().Replace(',', '.') + "," + centerCon2.Y.ToString().Replace(',', '.');
				d_xml = d_xml + tmp3;
			}
			pathConexion._data = d_xml;
		}
		#endregion
		
		#region IED connection methods
		/// <summary>
		/// Tries endpoint pairings in a fixed order: SCU with relay, SCU with hub, hub with relay,
		/// hub with hub, then two relays; the first that fits decides. Pairs that fit none, or two
		/// relays not yet linked, return Ok without changes.
		/// </summary>
		public static ResourceLibrary.Constants.ConnectionErrors SetConnection(string extremo1, string extremo2, System.Func<object, bool> cbUpdateGraphIED)
		{
			// In this part we have becompatible selections. Being SCU, Relay & Other.
			// In case of Relay & SCU we have to update the ICF
			// In case of relay on conecting move Relay to SCU page
			// In case of SCU no actions on the page (when the IED is a virtual one, we have to update comtool document)
			
			IED ref2UCS, ref2Relay, ref2Hub_1, ref2Hub_2;
			ref2UCS = null;
			ref2Relay = null;
			ref2Hub_1 = null;
			ref2Hub_2 = null;
			
			string ref2portOnUCS = null; // Default port on UCS. Inside DB
			string ref2portOnIED = null;
			string ref2portOnHub = null;
			
			// A direct SCU-relay link writes the port settings straight into the SCU's table item
			// for that relay.
			if (IdentifySCUandRelay(extremo1, extremo2, ref ref2UCS, ref ref2Relay, ref ref2portOnUCS))
			{
				return ConnectUCSandRelayAtDBWithChecks(ref2UCS, ref2Relay, ref2portOnUCS, cbUpdateGraphIED); // Connecting UCS and Device using the same port, connection vers.
			}
			else if (IdentifySCUandHUB(extremo1, extremo2, ref ref2UCS, ref ref2Hub_1, ref ref2portOnUCS, ref ref2portOnHub))
			{
				// Only a line already drawn straight between the two counts; a link through other
				// hubs does not stop this.
				if (AreAlreadyConnected(ref2UCS, ref2Hub_1))
				{
					return ResourceLibrary.Constants.ConnectionErrors.AlreadyExist;
				}
				List<IED> terminalRelays = new List<IED>();
				List<IED> terminalRelaysUCSs = new List<IED>();
				List<string> terminalPortsInUCS = new List<string>();
				List<IED> filteredIEDs = new List<IED>();
				filteredIEDs.Add(ref2Hub_1); // I cannot allow that UCSs are hided by other IEDs
				filteredIEDs.Add(ref2UCS); // I cannot allow that UCSs are hided by other IEDs
				// Relays behind the hub are gathered with hub and SCU filtered, and each is then
				// connected through the SCU port of the new line.
				GetListSCUandRelaysConnectedIndirectly2Port(ref2Hub_1, ref2portOnHub, terminalRelaysUCSs, terminalPortsInUCS, terminalRelays, filteredIEDs);
				
				ConnectSCUandRelayListAtDB(ref2UCS, ref2portOnUCS, terminalRelays, cbUpdateGraphIED);

				return ResourceLibrary.Constants.ConnectionErrors.Ok;
			}
			else if (IdentifyHUBandRelay(extremo1, extremo2, ref ref2Hub_1, ref ref2Relay, ref ref2portOnHub, ref ref2portOnIED))
			{
				if (AreAlreadyConnected(ref2Relay, ref2Hub_1))
				{
					return ResourceLibrary.Constants.ConnectionErrors.AlreadyExist;
				}
				List<IED> terminalRelaysUCSs = new List<IED>();
				// The new relay is placed in the list that collects relays, so every SCU found
				// behind the hub is connected to it and to any relays reached on the way.
				terminalRelaysUCSs.Add(ref2Relay);
				List<IED> terminalRelays = new List<IED>();
				List<string> terminalPortsInUCS = new List<string>();
				List<IED> filteredIEDs = new List<IED>();
				filteredIEDs.Add(ref2Hub_1);
				GetListSCUandRelaysConnectedIndirectly2Port(ref2Hub_1, ref2portOnHub, terminalRelays, terminalPortsInUCS, terminalRelaysUCSs, filteredIEDs);
				for (int terminalRelayIdx = 0; terminalRelayIdx < terminalRelays.Count; terminalRelayIdx++)
				{
					ConnectSCUandRelayListAtDB(terminalRelays[terminalRelayIdx], terminalPortsInUCS[terminalRelayIdx], terminalRelaysUCSs, cbUpdateGraphIED);
				}

				return ResourceLibrary.Constants.ConnectionErrors.Ok;
			}
			else if (Identify2Hubs(extremo1, extremo2, ref ref2Hub_1, ref ref2Hub_2))
			{
				// Por cada ramificación, iremos creando todas sus posibles combinaciones con todos los UCSs existentes
				List<IED> terminalRelays_1 = new List<IED>();
				List<IED> terminalRelaysUCSs_1 = new List<IED>();
				List<string> terminalPortsInUCS_1 = new List<string>();
				List<IED> filteredIEDs_1 = new List<IED>();
				filteredIEDs_1.Add(ref2Hub_1);
				filteredIEDs_1.Add(ref2Hub_2);
				// Busquemos los SCUs con los que esta interconectado el Hub_1
				GetListSCUandRelaysConnectedIndirectly2Port(ref2Hub_1, extremo1, terminalRelaysUCSs_1, terminalPortsInUCS_1, terminalRelays_1, filteredIEDs_1);
				// Busquemos los SCUs con los que esta interconectado el Hub_2
				List<IED> terminalRelays_2 = new List<IED>();
				List<IED> terminalRelaysUCSs_2 = new List<IED>();
				List<string> terminalPortsInUCS_2 = new List<string>();
				List<IED> filteredIEDs_2 = new List<IED>();
				filteredIEDs_2.Add(ref2Hub_1);
				filteredIEDs_2.Add(ref2Hub_2);
				GetListSCUandRelaysConnectedIndirectly2Port(ref2Hub_2, extremo2, terminalRelaysUCSs_2, terminalPortsInUCS_2, terminalRelays_2, filteredIEDs_2);
				// Ahora creamos todas las combinaciones
				for (int terminalRelayIdx_1 = 0; terminalRelayIdx_1 < terminalRelaysUCSs_1.Count; terminalRelayIdx_1++)
				{
					// Each side's SCUs are connected to the relays found on the other side only;
					// pairs already on the same side are not revisited.
					ConnectSCUandRelayListAtDB(terminalRelaysUCSs_1[terminalRelayIdx_1], terminalPortsInUCS_1[terminalRelayIdx_1], terminalRelays_2, cbUpdateGraphIED);
				}
				for (int terminalRelayIdx_2 = 0; terminalRelayIdx_2 < terminalRelaysUCSs_2.Count; terminalRelayIdx_2++)
				{
					ConnectSCUandRelayListAtDB(terminalRelaysUCSs_2[terminalRelayIdx_2], terminalPortsInUCS_2[terminalRelayIdx_2], terminalRelays_1, cbUpdateGraphIED);
				}
				
				return ResourceLibrary.Constants.ConnectionErrors.Ok;
			}
			else if (Identify2Relays(extremo1, extremo2, ref ref2Relay, ref ref2Hub_1) && AreAlreadyConnected(ref2Relay, ref2Hub_1))
			{
				return ResourceLibrary.Constants.ConnectionErrors.AlreadyExist;
			}
			return ResourceLibrary.Constants.ConnectionErrors.Ok;
		}
		
		/// <summary>
		/// Connects one SCU port to each relay in turn; individual results are not passed back.
		/// </summary>
		public static void ConnectSCUandRelayListAtDB(IED scu, string portAtSCU, List<IED> relaysList, System.Func<object, bool> cbUpdateGraphIED)
	    {
			for (int relayIdx = 0; relayIdx < relaysList.Count; relayIdx++)
			{
				ConnectUCSandRelayAtDBWithChecks(scu, relaysList[relayIdx], portAtSCU, cbUpdateGraphIED);
			}
	    }
		
		/// <summary>
		/// Legacy SCUs return Ok without changes. A relay missing from the SCU table either blocks
		/// the link or, depending on the constants, leads to asking the user and possibly adding it
		/// to the table first.
		/// </summary>
		public static ResourceLibrary.Constants.ConnectionErrors ConnectUCSandRelayAtDBWithChecks(IED iedUCS, IED iedRelay, string ref2portOnUCS, System.Func<object, bool> fUpdateGraphIED)
		{
			if (IsLegacyMode(iedUCS))
			{
				return ResourceLibrary.Constants.ConnectionErrors.Ok;
			}
			
			// First we check that both IEDs are not yet connected
			if (AreAlreadyConnected(iedUCS, iedRelay))
			{
				return ResourceLibrary.Constants.ConnectionErrors.AlreadyExist;
			}
			// Second let's see if that the Relay is in the DB
			if (!IsIED_AtSCUDB(iedRelay, iedUCS))
			{
				if (!Constants.PermitirConectarIEDSsinEstarEnBD)
				{
					return ResourceLibrary.Constants.ConnectionErrors.Allow2ConnectIEDsWithoutTheyAreAtDB;
				}
				if (Constants.PreguntarAlUsuarioConectarIEDSsinEstarEnBD)
				{
					if (MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("MsgIEDisNotAtDB") + Constants.NewLineString + UITextLookupConverter.Traduccion("QueryConnectAnyway"), "", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
					{
						// A newly added relay has its group borders reset to width 1, clearing the
						// Undefined mark, and the graph callback is told about it.
						if (AskForIEDInsertionAtDB(iedUCS, iedRelay))
						{
							List <groupNode> newIEDnodes = GetListIEDsReferencedById_FromComsPage(DataOperators.GetIEDIdentifier_FromIED(iedRelay));
							if (newIEDnodes.Count > 0)
							{
								for (int newBorderIdx = 0; newBorderIdx < newIEDnodes.Count; newBorderIdx++)
								{
									GetBorderFromGroupNode(newIEDnodes[newBorderIdx])._StrokeWidth = 1.ToString();
								}
							}
							
							if (fUpdateGraphIED != null)
							{
								fUpdateGraphIED(iedRelay);
							}
						}
					}
					else
					{
						return ResourceLibrary.Constants.ConnectionErrors.IEDdoesNotExistAtDBandUserSuspendedProcess;
					}
				}
			}
			
			// Any failure to write the attributes is reported with the suspended-process code.
			if (ConnectUCSandRelayAtDB(iedUCS, iedRelay, ref2portOnUCS))
			{
				return ResourceLibrary.Constants.ConnectionErrors.Ok;
			}

			return ResourceLibrary.Constants.ConnectionErrors.IEDdoesNotExistAtDBandUserSuspendedProcess;
		}
		
		/// <summary>
		/// Writes the port's interface type into IFType and its LogicIFPath with "$" replaced by
		/// the SCU Id into ComsPort: for SCU U1, "%$.P1" becomes "%U1.P1". A relay not in the table
		/// or an empty port writes nothing and returns true.
		/// </summary>
		public static bool ConnectUCSandRelayAtDB(IED ref2UCS, IED ref2Relay, string ref2portOnUCS)
		{
			if (IsIED_AtSCUDB(ref2Relay, ref2UCS) && !string.IsNullOrEmpty(ref2portOnUCS))
			{
				//
				// Connection victory at last
				//
				Item tmpIEDTtem = DataOperators.GetItemReferencedByIED_FromSCUDB(ref2Relay, ref2UCS);
				// Connectivity node carried by port
				ConnectivityNode ref2ConnectivityNode = (ConnectivityNode)DataOperators.GetReferencedElement(ref2portOnUCS, null, false, true);
				// Do all the checks and trigger magic
				List<Attrib> lattrs = new List<Attrib>();
				List<string> lnewVals = new List<string>();
				Attrib attrIntType = DataOperators.GetAttribByName_FromItem(tmpIEDTtem, "IFType");
				if (attrIntType != null)
				{
					lattrs.Add(attrIntType);
					lnewVals.Add(ref2ConnectivityNode.IFType.Valor);
				}
				Attrib attrComsPort = DataOperators.GetAttribByName_FromItem(tmpIEDTtem, TagComsPort);
				if (attrComsPort != null)
				{
					lattrs.Add(attrComsPort);
					string logicalIFPath = ref2ConnectivityNode.LogicIFPath.Replace("$", ref2UCS.Id);
					lnewVals.Add(logicalIFPath);
				}
				return Try2ChangeAttribValues(lattrs, lnewVals);
			}
			
			return true;			
		}
		
		/// <summary>
		/// Walks from a hub either toward relays (SCU given) or toward SCUs (relay given),
		/// connecting each pair found. When an SCU is given and the hub port is an OUT port, the
		/// user is only asked and the answer is returned without connecting.
		/// </summary>
		public static bool ConnectIndirectlyUCSandRelayAtDB(IED iedUCS, IED iedRelay, IED iedHub, string ref2portOnIED, string ref2portOnHub, System.Func<object, bool> func)
		{
			if (iedUCS != null)
			{
				ConnectivityNode ref2ConnectivityNode = (ConnectivityNode)DataOperators.GetReferencedElement(ref2portOnHub, null, false, true);
				if (!string.IsNullOrEmpty(ref2ConnectivityNode.PortDirection))
				{
					if (IsOUTPort(ref2ConnectivityNode))
					{
						if (MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("MsgConection2Output") + Constants.NewLineString + UITextLookupConverter.Traduccion("QueryContinue"), "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
						{
							return true;
						}
						
						return false;
					}
				}
			}

			List <string> candidateInPortsOnHub = new List<string>();
			List <string> allCandidatePortsOnHub = new List<string>();
			List <string> candidateOutPortsOnHub = new List<string>();
			// Hub ports are split into IN, OUT and undirected lists; ports whose path does not
			// resolve to a node count as undirected.
			groupNode gnHub = GetIEDReferencedById_FromComsPage(iedHub.Id);
			for (int ndesIdx = 0; ndesIdx < gnHub.nodeDesc.Count; ndesIdx++)
			{
				if (gnHub.nodeDesc[ndesIdx] is rectElement && !string.IsNullOrEmpty((gnHub.nodeDesc[ndesIdx] as rectElement).ConnectivityNodePath))
				{
					DataUnit du = (DataOperators.GetReferencedElement((gnHub.nodeDesc[ndesIdx] as rectElement).ConnectivityNodePath, null, false, true));
					if (du != null && du is ConnectivityNode)
					{
						ConnectivityNode ref2ConnectivityNode = (du as ConnectivityNode);
						if (!string.IsNullOrEmpty(ref2ConnectivityNode.PortDirection))
						{
							if (IsINPort(ref2ConnectivityNode))
							{
								candidateInPortsOnHub.Add((gnHub.nodeDesc[ndesIdx] as rectElement).ConnectivityNodePath);
								continue;
							}
							else if (IsOUTPort(ref2ConnectivityNode))
							{
								candidateOutPortsOnHub.Add((gnHub.nodeDesc[ndesIdx] as rectElement).ConnectivityNodePath);
								continue;
							}
						}

					}
					allCandidatePortsOnHub.Add((gnHub.nodeDesc[ndesIdx] as rectElement).ConnectivityNodePath);
				}
			}

			List<pathElement> listConnections = GetListConnections_FromComsPage();
			
			if (iedUCS != null) // From source to endpoint (Relays)
			{
				List<string> candidateConns = new List<string>();
				for (int conIdx = 0; conIdx < listConnections.Count; conIdx++)
				{
					string tmp = null;
					// Toward relays, OUT ports are followed when the hub has any; otherwise only
					// undirected ports are followed.
					if (candidateOutPortsOnHub.Count > 0)
					{
						tmp = GetOppositeConnection2PathFromConnectionList(listConnections[conIdx], candidateOutPortsOnHub);
					}
					else
					{
						tmp = GetOppositeConnection2PathFromConnectionList(listConnections[conIdx], allCandidatePortsOnHub);
					}
					if (!string.IsNullOrEmpty(tmp))
					{
						candidateConns.Add(tmp);
					}
				}
				for (int candidateIdx = 0; candidateIdx < candidateConns.Count(); candidateIdx++)
				{
					IED tmporal = GetIEDFromConnectivityNode(candidateConns[candidateIdx]);
					if (DataOperators.IsRelay(tmporal))
					{
						ConnectUCSandRelayAtDBWithChecks(iedUCS, tmporal, ref2portOnIED, func);
					}
					else if (!DataOperators.IsSCU(tmporal))
					{
						// Non-SCU, non-relay IEDs are walked through recursively, entering at the
						// far port just reached.
						ConnectIndirectlyUCSandRelayAtDB(iedUCS, iedRelay, tmporal, ref2portOnIED, candidateConns[candidateIdx], func);
					}
				}
				return true;
			}
			else if (iedRelay != null) // From endpoint (Relays) to source
			{
				List<string> candidateConns = new List<string>();
				for (int conIdx = 0; conIdx < listConnections.Count; conIdx++)
				{
					string tmp = null;
					// Toward SCUs, IN and undirected ports are both followed.
					if (candidateInPortsOnHub.Count > 0)
					{
						tmp = GetOppositeConnection2PathFromConnectionList(listConnections[conIdx], candidateInPortsOnHub);
						if (!string.IsNullOrEmpty(tmp))
						{
							candidateConns.Add(tmp);
						}
					}
					if (allCandidatePortsOnHub.Count > 0)
					{
						tmp = GetOppositeConnection2PathFromConnectionList(listConnections[conIdx], allCandidatePortsOnHub);
						if (!string.IsNullOrEmpty(tmp))
						{
							candidateConns.Add(tmp);
						}
					}
				}
				for (int candidateIdx = 0; candidateIdx < candidateConns.Count(); candidateIdx++)
				{
					IED tmporal = GetIEDFromConnectivityNode(candidateConns[candidateIdx]);
					if (DataOperators.IsSCU(tmporal))
					{
						ConnectUCSandRelayAtDBWithChecks(tmporal, iedRelay, candidateConns[candidateIdx], func);
						// The first SCU found is connected and ends the walk; a relay also ends it
						// without connecting.
						break;
					}
					else if (DataOperators.IsRelay(tmporal))
					{
						break;
					}
					else
					{
						ConnectIndirectlyUCSandRelayAtDB(iedUCS, iedRelay, tmporal, ref2portOnIED, candidateConns[candidateIdx], func);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Undoes a line with the same pairing order as SetConnection, blanking table attributes
		/// instead of writing them; only the direct SCU-relay case reports the disconnect result,
		/// all others return true.
		/// </summary>
		public static bool ResetConnection(string extremo1, string extremo2)
		{
			// In this part we have becompatible selections. Being SCU, Relay & Other.
			// In case of Relay & SCU we have to update the ICF
			// In case of relay on conecting move Relay to SCU page
			// In case of SCU no actions on the page (when the IED is a virtual one, we have to update comtool document)

			IED ref2UCS, ref2Relay, ref2Hub_1, ref2Hub_2;
			ref2UCS = null;
			ref2Relay = null;
			ref2Hub_1 = null;
			ref2Hub_2 = null;
			
			string ref2portOnUCS = null; // Default port on UCS. Inside DB
			string ref2portOnIED = null;
			string ref2portOnHub = null;
			
			// First we check which method match the previous lp configuration
			// An UCS connected to a relay
			if (IdentifySCUandRelay(extremo1, extremo2, ref ref2UCS, ref ref2Relay, ref ref2portOnUCS))
			{
				return DisConnectUCSandRelayAtDB(ref2UCS, ref2Relay);
			}
			// An UCS connected to another IED with more connections
			if (IdentifySCUandHUB(extremo1, extremo2, ref ref2UCS, ref ref2Hub_1, ref ref2portOnUCS, ref ref2portOnHub))
			{
				List<IED> terminalRelays = new List<IED>();
				List<IED> terminalRelaysUCSs = new List<IED>();
				List<string> terminalPortsInUCS = new List<string>();
				List<IED> filteredIEDs = new List<IED>();
				filteredIEDs.Add(ref2Hub_1); // I cannot allow that UCSs are hided by other IEDs
				filteredIEDs.Add(ref2UCS); // I cannot allow that UCSs are hided by other IEDs
				// Relays behind the hub are found with hub and SCU filtered, then each is
				// disconnected from the SCU.
				GetListSCUandRelaysConnectedIndirectly2Port(ref2Hub_1, ref2portOnHub, terminalRelaysUCSs, terminalPortsInUCS, terminalRelays, filteredIEDs);

				DisConnectSCUandRelayListAtDB(ref2UCS, terminalRelays);

				return true;
			}
			// An Relay connected to other IED
			if (IdentifyHUBandRelay(extremo1, extremo2, ref ref2Hub_1, ref ref2Relay, ref ref2portOnHub, ref ref2portOnIED))
			{
				List<IED> terminalRelaysUCSs = new List<IED>();
				terminalRelaysUCSs.Add(ref2Relay);
				List<IED> terminalRelays = new List<IED>();
				List<string> terminalPortsInUCS = new List<string>();
				List<IED> filteredIEDs = new List<IED>();
				filteredIEDs.Add(ref2Relay); // I cannot allow that UCSs are hided by other IEDs
				filteredIEDs.Add(ref2Hub_1); // I cannot allow that UCSs are hided by other IEDs
				// SCUs behind the hub land in terminalRelays, so each of them is disconnected from
				// the relay.
				GetListSCUandRelaysConnectedIndirectly2Port(ref2Hub_1, ref2portOnHub, terminalRelays, terminalPortsInUCS, terminalRelaysUCSs, filteredIEDs);

				for (int terminalRelayIdx = 0; terminalRelayIdx < terminalRelays.Count; terminalRelayIdx++)
				{
					DisConnectUCSandRelayAtDB(terminalRelays[terminalRelayIdx], ref2Relay);
				}

				return true;
			}
			// Both are hubs
			if (Identify2Hubs(extremo1, extremo2, ref ref2Hub_1, ref ref2Hub_2))
			{
				// Remove the UCSs at Hub1 if there are any connection indirect connection from Hub2
				List<IED> terminalRelays_1 = new List<IED>();
				// Each hub is searched starting from its own end of the line, with both hubs
				// filtered so neither side crosses over.
				List<IED> terminalRelaysUCSs_1 = new List<IED>();
				List<string> terminalPortsInUCS_1 = new List<string>();
				List<IED> filteredIEDs_1 = new List<IED>();
				filteredIEDs_1.Add(ref2Hub_1);
				filteredIEDs_1.Add(ref2Hub_2);
				GetListSCUandRelaysConnectedIndirectly2Port(ref2Hub_1, extremo1, terminalRelaysUCSs_1, terminalPortsInUCS_1, terminalRelays_1, filteredIEDs_1);
				// Remove the UCSs at Hub2 if there are any indirect connection from Hub1
				List<IED> terminalRelays_2 = new List<IED>();
				List<IED> terminalRelaysUCSs_2 = new List<IED>();
				List<string> terminalPortsInUCS_2 = new List<string>();
				List<IED> filteredIEDs_2 = new List<IED>();
				filteredIEDs_2.Add(ref2Hub_1);
				filteredIEDs_2.Add(ref2Hub_2);
				GetListSCUandRelaysConnectedIndirectly2Port(ref2Hub_2, extremo2, terminalRelaysUCSs_2, terminalPortsInUCS_2, terminalRelays_2, filteredIEDs_2);

				for (int terminalRelayIdx_1 = 0; terminalRelayIdx_1 < terminalRelaysUCSs_1.Count; terminalRelayIdx_1++)
				{
					// Cross pairs only: SCUs on one side are disconnected from relays on the other
					// side.
					DisConnectSCUandRelayListAtDB(terminalRelaysUCSs_1[terminalRelayIdx_1], terminalRelays_2);
				}
				for (int terminalRelayIdx_2 = 0; terminalRelayIdx_2 < terminalRelaysUCSs_2.Count; terminalRelayIdx_2++)
				{
					DisConnectSCUandRelayListAtDB(terminalRelaysUCSs_2[terminalRelayIdx_2], terminalRelays_1);
				}
			}

			return true;
		}
		
		/// <summary>
		/// Disconnects the SCU from each relay in turn, ignoring individual results.
		/// </summary>
		public static void DisConnectSCUandRelayListAtDB(IED scu, List<IED> relaysList)
	    {
			for (int relayIdx = 0; relayIdx < relaysList.Count; relayIdx++)
			{
				DisConnectUCSandRelayAtDB(scu, relaysList[relayIdx]);
			}
	    }

		/// <summary>
		/// Blanks IFType and ComsPort on the SCU's table item for the relay while keeping its name
		/// and identifier; a relay not in the table returns true with nothing changed.
		/// </summary>
		public static bool DisConnectUCSandRelayAtDB(IED ref2UCS, IED ref2Relay)
		{
			if (IsIED_AtSCUDB(ref2Relay, ref2UCS))
			{
				//
				// Disconnection. Reset all atributes. Except the IED id and name
				//
				Item tmpIEDTtem = DataOperators.GetItemReferencedByIED_FromSCUDB(ref2Relay, ref2UCS);
				// Crate attributes and a list of new values. They will be deleted at the top level and all its childs
				List<Attrib> lattrs = new List<Attrib>();
				List<string> lnewVals = new List<string>();
				Attrib attrItftype = DataOperators.GetAttribByName_FromItem(tmpIEDTtem, "IFType");
				if (attrItftype != null)
				{
					lattrs.Add(attrItftype);
					lnewVals.Add("");
				}
				Attrib attrComsPort = DataOperators.GetAttribByName_FromItem(tmpIEDTtem, TagComsPort);
				if (attrComsPort != null)
				{
					lattrs.Add(attrComsPort);
					lnewVals.Add("");
				}
				return Try2ChangeAttribValues(lattrs, lnewVals);
			}
			return true;	
		}
		
		/// <summary>
		/// Mirror of ConnectIndirectlyUCSandRelayAtDB without user questions: with an SCU, OUT and
		/// undirected hub ports are followed toward relays; without one, IN and undirected ports
		/// are followed toward SCUs. Other IEDs found are walked recursively.
		/// </summary>
		public static bool DisConnectIndirectlyUCSandRelayAtDB(IED iedUCS, IED iedRelay, IED iedHub, string ref2portOnUCS)
		{
			List <string> ConNodesRefToHub = new List<string>();
			groupNode gnHub = GetIEDReferencedById_FromComsPage(iedHub.Id);
			for (int ncnsIdx = 0; ncnsIdx < gnHub.nodeDesc.Count; ncnsIdx++)
			{
				if (gnHub.nodeDesc[ncnsIdx] is rectElement && !string.IsNullOrEmpty((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath))
				{
					if (iedUCS != null)
					{
						if (IsOUTPort((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath))
						{
							ConNodesRefToHub.Add((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath);
						}
						else if (!IsINPort((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath))
						{
							ConNodesRefToHub.Add((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath);
						}
					}
					else
					{						
						if (IsINPort((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath))
						{
							ConNodesRefToHub.Add((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath);
						}
						else if (!IsOUTPort((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath))
						{
							ConNodesRefToHub.Add((gnHub.nodeDesc[ncnsIdx] as rectElement).ConnectivityNodePath);
						}
					}
				}
			}

			List <pathElement> listConnections = GetListConnections_FromComsPage();
			
			List<string> candidateConns = new List<string>();
			for (int conIdx = 0; conIdx < listConnections.Count; conIdx++)
			{
				string tmp = GetOppositeConnection2PathFromConnectionList(listConnections[conIdx], ConNodesRefToHub);
				if (!string.IsNullOrEmpty(tmp))
				{
					candidateConns.Add(tmp);
				}
			}
			for (int candidateIdx = 0; candidateIdx < candidateConns.Count(); candidateIdx++)
			{
				IED tmporal = GetIEDFromConnectivityNode(candidateConns[candidateIdx]);
				if (iedUCS != null)
				{
					if (DataOperators.IsRelay(tmporal))
					{
						DisConnectUCSandRelayAtDB(iedUCS, tmporal);
					}
					else if (!DataOperators.IsSCU(tmporal))
					{
						DisConnectIndirectlyUCSandRelayAtDB(iedUCS, iedRelay, tmporal, candidateConns[candidateIdx]);
					}
				}
				else if (iedRelay != null)
				{
					if (DataOperators.IsSCU(tmporal))
					{
						DisConnectUCSandRelayAtDB(tmporal, iedRelay);
					}
					else if (!DataOperators.IsRelay(tmporal))
					{
						DisConnectIndirectlyUCSandRelayAtDB(iedUCS, iedRelay, tmporal, candidateConns[candidateIdx]);
					}
				}
			}
			return true;
		}
		
		/// <summary>
		/// Resolves both endpoint paths to nodes and then to their IEDs; both outputs are reset to
		/// null first, and a missing node or a failure while resolving is logged and gives false.
		/// </summary>
		public static bool IdentifyIEDsByConnectivityNodes( string extremo1, string extremo2, ref IED iedExtremo1, ref IED iedExtremo2)
		{
			ConnectivityNode ref2ConNode1 = GetConnectivityNode(extremo1);
			ConnectivityNode ref2ConNode2 = GetConnectivityNode(extremo2);
			iedExtremo1 = null;
			iedExtremo2 = null;
			
			if (ref2ConNode1 == null || ref2ConNode2 == null)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.IED_and_Connections, "IdentifyIEDsByConnectivityNodes: input references drives to null elements");
				return false;
			}

			try
			{
				iedExtremo1 = GetIEDFromConnectivityNode(ref2ConNode1);
				iedExtremo2 = GetIEDFromConnectivityNode(ref2ConNode2);
			}
			catch
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Fatal, CentralConsoleAndErrorManager.ErrorDetails.IED_and_Connections, "IdentifyIEDsByConnectivityNodes: error getting IEDs from refs");
				return false;
			}
			
			return true;
		}
		
		/// <summary>
		/// When both ends have the same role, the second end wins. The SCU's port is the endpoint
		/// on the SCU side; roles are read from each IED's IEDType.
		/// </summary>
		public static bool IdentifySCUandRelay(string extremo1, string extremo2, ref IED ref2UCS, ref IED ref2Relay, ref string ref2portOnUCS)
		{
			IED ref2ied_1 = null, ref2ied_2 = null;
			
			if (!IdentifyIEDsByConnectivityNodes(extremo1, extremo2, ref ref2ied_1, ref ref2ied_2))
			{
				return false;
			}
			
			ref2UCS = null;
			ref2Relay = null;
			ref2portOnUCS = null;
			if (DataOperators.IsSCU(ref2ied_1.IEDType))
			{
				ref2UCS = ref2ied_1;
				ref2portOnUCS = extremo1;
			}
			if (DataOperators.IsSCU(ref2ied_2.IEDType))
			{
				ref2UCS = ref2ied_2;
				ref2portOnUCS = extremo2;
			}
			if (DataOperators.IsRelay(ref2ied_1.IEDType))
			{
				ref2Relay = ref2ied_1;
			}
			if (DataOperators.IsRelay(ref2ied_2.IEDType))
			{
				ref2Relay = ref2ied_2;
			}
				
			if (ref2UCS != null && ref2Relay != null)
			{
				return true;
			}
				
			return false;
		}
			
		/// <summary>
		/// Same pairing as IdentifySCUandRelay with an Other-type IED as hub; both ports are
		/// returned.
		/// </summary>
		public static bool IdentifySCUandHUB(string extremo1, string extremo2, ref IED ref2UCS, ref IED ref2Hub, ref string ref2portOnUCS, ref string ref2portOnHub)
		{
			IED ref2ied_1 = null, ref2ied_2 = null;
			
			if (!IdentifyIEDsByConnectivityNodes(extremo1, extremo2, ref ref2ied_1, ref ref2ied_2))
			{
				return false;
			}
			
			ref2UCS = null;
			ref2Hub = null;
			ref2portOnUCS = null;
			ref2portOnHub = null;
			if (DataOperators.IsSCU(ref2ied_1.IEDType))
			{
				ref2UCS = ref2ied_1;
				ref2portOnUCS = extremo1;
			}
			if (DataOperators.IsSCU(ref2ied_2.IEDType))
			{
				ref2UCS = ref2ied_2;
				ref2portOnUCS = extremo2;
			}
			if (DataOperators.IsOther(ref2ied_1.IEDType))
			{
				ref2Hub = ref2ied_1;
				ref2portOnHub = extremo1;
			}
			if (DataOperators.IsOther(ref2ied_2.IEDType))
			{
				ref2Hub = ref2ied_2;
				ref2portOnHub = extremo2;
			}
			if (ref2UCS != null && ref2Hub != null)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// The parameter named ref2portOnUCS receives the hub's endpoint, and ref2portOnRelay the
		/// relay's.
		/// </summary>
		public static bool IdentifyHUBandRelay(string extremo1, string extremo2, ref IED ref2Hub, ref IED ref2Relay, ref string ref2portOnUCS, ref string ref2portOnRelay)
		{
			IED ref2ied_1 = null, ref2ied_2 = null;
			
			if (!IdentifyIEDsByConnectivityNodes(extremo1, extremo2, ref ref2ied_1, ref ref2ied_2))
			{
				return false;
			}
			
			ref2Hub = null;
			ref2Relay = null;
			ref2portOnUCS = null;
			ref2portOnRelay = null;
			if (DataOperators.IsOther(ref2ied_1.IEDType))
			{
				ref2Hub = ref2ied_1;
				ref2portOnUCS = extremo1;
			}
			if (DataOperators.IsOther(ref2ied_2.IEDType))
			{
				ref2Hub = ref2ied_2;
				ref2portOnUCS = extremo2;
			}
			if (DataOperators.IsRelay(ref2ied_1.IEDType))
			{
				ref2Relay = ref2ied_1;
				ref2portOnRelay = extremo1;
			}
			if (DataOperators.IsRelay(ref2ied_2.IEDType))
			{
				ref2Relay = ref2ied_2;
				ref2portOnRelay = extremo2;
			}
			if (ref2Hub != null && ref2Relay != null)
			{
				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// The outputs hold the resolved IEDs even when the result is false.
		/// </summary>
		public static bool Identify2Relays(string extremo1, string extremo2, ref IED ref2Relay1, ref IED ref2Relay2)
		{
			ref2Relay1 = null;
			ref2Relay2 = null;
			if (!IdentifyIEDsByConnectivityNodes(extremo1, extremo2, ref ref2Relay1, ref ref2Relay2))
			{
				return false;
			}
			if (DataOperators.IsRelay(ref2Relay1.IEDType) && DataOperators.IsRelay(ref2Relay2.IEDType))
			{
				return true;
			}
			return false;
		}
			
		/// <summary>
		/// True only when both ends are Other-type IEDs; the outputs hold the resolved IEDs either
		/// way.
		/// </summary>
		public static bool Identify2Hubs(string extremo1, string extremo2, ref IED ref2Hub1, ref IED ref2Hub2)
		{
			ref2Hub1 = null;
			ref2Hub2 = null;
			if (!IdentifyIEDsByConnectivityNodes(extremo1, extremo2, ref ref2Hub1, ref ref2Hub2))
			{
				return false;
			}
			if (DataOperators.IsOther(ref2Hub1.IEDType) && DataOperators.IsOther(ref2Hub2.IEDType))
			{
				return true;
			}
			return false;
		}
		#endregion
		
	}
}
