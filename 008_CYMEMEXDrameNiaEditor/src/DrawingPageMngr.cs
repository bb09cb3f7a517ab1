/*
 * Static helpers for the drawing editor that hide and restore elements on a DrawingPage, build
 * PositionElementInfo from a drawing element, and check that page or SLD names and descriptions
 * are unique. They also query loaded pages through the editor core, delete linked data from an SVG
 * and rename the buttons that point at a page. HidePageElements and ShowAllHiddenElements share
 * state through the page's hiddenElems and hiddenPositions lists, so a show call undoes all
 * earlier hide calls together. Several uniqueness checks take a maximum occurrence count, so a
 * caller can tolerate existing matches.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Xceed.Wpf.Toolkit;
using HMIEditor;
using System.Linq;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary.Translation;

namespace CYMEMEX.DrameNia.Editor
{
	internal static class DrawingPageMngr
	{
		#region DrawingPage's services for editing purposes
		public static bool IsAnyPositionHidden(DrawingPage dr)
		{
			// Reports true as soon as one position ID is recorded; only ShowAllHiddenElements
			// empties the list again.
			if (dr.hiddenPositions.Count > 0)
				return true;
			return false;
		}
		public static bool IsPositionHidden(DrawingPage dr, string positionID)
		{
			if (dr.hiddenPositions.Contains(positionID))
				return true;
			return false;
		}
		public static void ShowAllHiddenElements(DrawingPage dr)
		{
			// Makes every element recorded by HidePageElements visible, then clears both lists so
			// the page reports no hidden positions.
			for (int ci = 0; ci < dr.hiddenElems.Count; ci++)
				dr.hiddenElems[ci].Visibility = Visibility.Visible;
			dr.hiddenElems.Clear();
			dr.hiddenPositions.Clear();
		}
		public static void HidePageElements(DrawingPage dr, List<FrameworkElement> elements2hide, List<string> positions2hide)
		{
			// The loop re-hides the whole accumulated list, not only the new elements, so earlier
			// hidden elements stay hidden; passing an element twice adds it twice.
			dr.hiddenElems.AddRange(elements2hide);
			for (int ci = 0; ci < dr.hiddenElems.Count; ci++)
				dr.hiddenElems[ci].Visibility = Visibility.Hidden;
			dr.hiddenPositions.AddRange(positions2hide);
		}
		#endregion

		#region SVG's services for editing purposes
		public static PositionElementInfo CreatePositionElementInfo(SVG hostSVG, ElementoBaseDibujo elBase)
		{
			// The scale stays 1.0 when relTRF is empty or does not parse, for example "abc" gives
			// 1.0.
			double relScalingFactor = 1.0;
			if (!String.IsNullOrEmpty(elBase.relTRF))
				if (!CYMEMEX_HMI_Parse.GetDouble(elBase.relTRF, ref relScalingFactor))
					relScalingFactor = 1.0;  // Try to repair
			// For non-background elements a missing onPos or onSLD is written back into elBase as
			// "true", so this call modifies the element.
			if (!SVGManager.isBackGround(elBase))
			{
				if (elBase.onPos == null)
					elBase.onPos = "true";  // Urgent reparation
				if (elBase.onSLD == null)
					elBase.onSLD = "true";  // Urgent reparation
			}
			return new PositionElementInfo(hostSVG, elBase, CYMEMEX_Misc.IsTrue(elBase.onPos), CYMEMEX_Misc.IsTrue(elBase.onSLD), relScalingFactor);
		}
		#endregion

		#region HMI's services for editing purposes
		public static bool AreNameAndDescUniquesAtHMI(HMI hmi, string PageName, string PageDesc, int maxOcurName, int maxOcurDesc, bool showmsg = true)
		{
			// Both checks always run, so the message can report a name clash and a description
			// clash together, each on its own line.
			string Msg = "";
			// With maxOcurName 1, a name already used once passes and a name used twice fails.
			if (hmi.IsNameInUse(PageName, true) > maxOcurName)
			{
				Msg = Msg + Constants.NewLineString + UITextLookupConverter.Traduccion("ErrorMsgPageNameAlreadyUsed");
			}
			if (hmi.IsDescInUse(PageDesc, true) > maxOcurDesc)
			{
				Msg = Msg + Constants.NewLineString + UITextLookupConverter.Traduccion("ErrorMsgPageDescAlreadyUsed");
			}
			if (!string.IsNullOrEmpty(Msg))
			{
				if (showmsg)
				{
					var mr = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("ErrorMsgPageData") + Msg, "", MessageBoxButton.OK, MessageBoxImage.Hand);
				}
				// Returns false whenever any message was built, whether or not it was shown.
				return false;
			}
			return true;
		}
		public static bool IsNameUniqueAtHMI(HMI hmi, string PageName)
		{
			// A null hmi or empty name counts as not unique, and any existing use fails, which is
			// the same as allowing zero occurrences.
			if (hmi == null)
				return false;
			if (string.IsNullOrEmpty(PageName))
				return false;
			if (hmi.IsNameInUse(PageName, true) > 0)
				return false;
			return true;
		}

		public static bool IsDescUniqueAtHMI(HMI hmi, string PageDesc)
		{
			if (hmi == null)
				return false;
			if (string.IsNullOrEmpty(PageDesc))
				return false;
			if (hmi.IsDescInUse(PageDesc, true) > 0)
				return false;
			return true;
		}
		public static bool IsTextUniqueAtButtonsPanel(DrawingPage dp, string button_text)
		{
			// Only "Panel" pages are checked; every other subtype reports true.
			if (dp.pageSubType != "Panel")
				return true;
			foreach (UIElement uie in dp.drSurface.Children)
			{
				if (uie is FrameworkElement)
				{
					var fe = uie as FrameworkElement;
					if (GestionDibujos.EsBotonDeTipo(fe, Constants.BotonPasoA.Panel))
					{
						var pb = fe as PassButton2Page;
						// Exact, case-sensitive comparison against each Panel-type pass button on
						// the drawing surface.
						if (pb.Text == button_text)
							return false;
					}
				}
			}
			return true;
		}
		#endregion

		public static bool IsNameUniqueAtSLDDiagram(SLDiagram sld, string PageName, int maxelems)
		{
			// A null diagram passes, but an empty name still fails.
			if (sld == null)
				return true; // Is the first one
			if (string.IsNullOrEmpty(PageName))
				return false;
			// The names come back lowercased and the comparison ignores case, so "Feeder" matches
			// "feeder". With maxelems 0, any single match rejects the name.
			List<string> ids = GetUsedNamesAtSLDiagram(sld);
			int cnt = 0;
			for (int i = 0; i < ids.Count; i++)
			{
				if (string.Compare(ids[i], PageName, true) == 0)
					cnt++;
			}
			if (cnt > maxelems)
				return false;
			return true;
		}
		public static bool IsDescUniqueAtSLDDiagram(SLDiagram sld, string PageDesc, int maxelems)
		{
			// Same rules as the name check, applied to page descriptions.
			if (sld == null)
				return true;
			if (string.IsNullOrEmpty(PageDesc))
				return false;
			List<string> ids = GetUsedDescsAtSLDiagram(sld);
			int cnt = 0;
			for (int i = 0; i < ids.Count; i++)
			{
				if (string.Compare(ids[i], PageDesc, true) == 0)
					cnt++;
			}
			if (cnt > maxelems)
				return false;
			return true;
		}

		public static bool IsSLDiagramNameUniqueAtHMI(HMI hmi, string PageName, int maxVal)
		{
			// Unlike the SLDiagram checks, a null hmi or a missing SLD list makes this fail.
			if (hmi == null)
				return false;
			if (string.IsNullOrEmpty(PageName))
				return false;
			if ((hmi.SLDList == null) || (hmi.SLDList.SLDs == null))
				return false;
			int ocurrencys = 0;
			for (int i = 0; i < hmi.SLDList.SLDs.Count; i++)
			{
				// Counts the SLDs whose GrpName matches ignoring case; more than maxVal matches
				// rejects the name.
				if (string.Compare(hmi.SLDList.SLDs[i].GrpName, PageName, true) == 0)
				{
					ocurrencys++;
				}
			}
			if (ocurrencys > maxVal)
				return false;
			return true;
		}
		public static bool IsSLDiagramDescUniqueAtHMI(HMI hmi, string PageDesc, int maxVal)
		{
			if (hmi == null)
				return false;
			if (string.IsNullOrEmpty(PageDesc))
				return false;
			if ((hmi.SLDList == null) || (hmi.SLDList.SLDs == null))
				return false;
			int ocurrencys = 0;
			for (int i = 0; i < hmi.SLDList.SLDs.Count; i++)
			{
				// Counts the SLDs whose GrpDesc matches ignoring case.
				if ((string.Compare(hmi.SLDList.SLDs[i].GrpDesc, PageDesc, true) == 0))
				{
					ocurrencys++;
				}
			}
			if (ocurrencys > maxVal)
				return false;
			return true;
		}
		public static List<string> GetUsedNamesAtSLDiagram(SLDiagram sld, bool ignoreCase = true)
		{
			var names = new List<string>();
			// A null diagram or SVG list gives an empty list; when ignoreCase is true, each name
			// is lowercased.
			if ((sld != null) && (sld.SVGs != null))
			{
				foreach (SVG svg in sld.SVGs)
				{
					if (ignoreCase)
						names.Add(svg.Name.ToLower());
					else
						names.Add(svg.Name);
				}
			}
			return names;
		}
		public static List<string> GetUsedDescsAtSLDiagram(SLDiagram sld, bool ignoreCase = true)
		{
			var descs = new List<string>();
			// Collects PageDesc values with the same null and case handling as
			// GetUsedNamesAtSLDiagram.
			if ((sld != null) && (sld.SVGs != null))
			{
				foreach (SVG svg in sld.SVGs)
				{
					if (ignoreCase)
						descs.Add(svg.PageDesc.ToLower());
					else
						descs.Add(svg.PageDesc);
				}
			}
			return descs;
		}
        public static bool IsSVGLoaded(EditorConsola editorCore, string svgId2Test)
        {
            // Looks up the page by ID in the editor's superBlockPagesList.
            return editorCore.superBlockPagesList.IsPageLoaded(svgId2Test);
        }
		public static bool IsSVGLoaded(EditorConsola editorCore, PrgDef.TipoDePagina svgType2Test)
		{
			// True if any loaded page has the given type.
			return editorCore.superBlockPagesList.IsAnyPageOfTypeLoaded(svgType2Test);
		}
		public static DrawingPage GetPage(EditorConsola editorCore, string pageID)
		{
			return editorCore.superBlockPagesList.GetPage(pageID);
		}
		#region Coupling to SVG.Model
		/// <summary>
		/// Removes a HMIDataObject and {KDataObject and DE} that own the OnPos/OnSLD datas asociated to a PositionElementInfo
		/// </summary>
		/// <param name="svgHost"></param>
		/// <param name="posInfo"></param>
		public static void DeleteLinkedObjectsFromSVG(SVG svgHost, PositionElementInfo posInfo)
		{
			// Nothing happens unless the element is in this SVG's list; only then are the element
			// and the HMIDataObject whose ID is its objId removed.
			int idx = svgHost.svgListElements.IndexOf(posInfo.refElemBaseDib);
			if (idx >= 0)
			{
				svgHost.svgListElements.Remove(posInfo.refElemBaseDib);
				var hdo = HMIDataObjMngr.GetHMIDataObjectByID(svgHost, posInfo.refElemBaseDib.objId);
				HMIDataObjMngr.RemoveHDOFromSvg(hdo, svgHost);
			}
		}
		/// <summary>
		///  Updates the button's text asociated to a given string ID
		/// </summary>
		/// <param name="hmi"></param>
		/// <param name="referencedID"></param>
		/// <param name="newName"></param>
		public static void UpdateReferencedButtonsName(HMI hmi, string referencedID, string newName)
		{
			// prevpars is passed by ref, so it carries over from one SVG to the next.
			List<Attrib> attribs = null, prevpars = null;

			var svgs = hmi.GetUsedSVGs();
			for (int i = 0; i < svgs.Count(); i++)
			{
				// Searches each used SVG for attributes that link to referencedID, passing the ID
				// with "%" appended.
				attribs = HMIDataObjMngr.GetListLinkingAttribsFromHDO(svgs[i], ref prevpars, String.Empty, referencedID + "%");
				for (int j = 0; j < attribs.Count; j++)
				{
					if (attribs[j].Parent is HMIDataObject)
					{
						var hdo = attribs[j].Parent as HMIDataObject;
						if (hdo.linkedElemDib != null)
						{
							ElemDibujo ed = hdo.linkedElemDib as ElemDibujo;
							if (GestionDibujos.IsPassButton(ed.elem))
							{
								var posbuttonslides = ed.elem as PassButton2Page;
								posbuttonslides.Text = newName;
								// An empty new name falls back to the text "BUTTON".
								if (String.IsNullOrEmpty(posbuttonslides.Text))
									posbuttonslides.Text = "BUTTON";
								// The layout is refreshed before SetSize so the button fits the
								// new text, and the button's home page is marked modified.
								posbuttonslides.UpdateLayout();
								posbuttonslides.SetSize();
								posbuttonslides.HomePage.isModified = true;
							}
						}
						// The stored button info in the SVG model is updated even when no live
						// drawing element exists.
						if (hdo.Parent is SVG)
						{
							ElementoBaseDibujo elBase = HMIDataObjMngr.GetElementoBaseDibujoByRefOBJ(hdo.Parent as SVG, hdo.Id);
							HMIDataObjMngr.UpdateButtonInfo(elBase, newName);
						}
					}
				}

			}
		}
		#endregion
	}
}
