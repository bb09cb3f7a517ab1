using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.TracerScreen;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// The blocks of pages open in the editor: one PagesContainer for each page holder of the
    /// project (the HMI of a device, one of its diagram groups, the communications layout), and
    /// which of them is shown. Saving a page writes what the user drew back into its SVG and puts
    /// that SVG in the project data (DataSource) under the block's ID.
    /// </summary>
    public class BlockPagesContainer
    {
        public const string CommsBlockID = "COMMS";

        public List<PagesContainer> blockTabPagesList = new List<PagesContainer>();

        /// <summary>
        /// The block shown in the editor, or null when none is.
        /// </summary>
        public PagesContainer ActiveBlockPage { get; set; }

        public bool IsAnyActivePage
        {
            get { return ActiveBlockPage != null && ActiveBlockPage.ActivePage != null; }
        }

        /// <summary>
        /// The block ID that the project data (DataSource.ReplaceSVG) understands: "COMMS" for the
        /// communications layout, "IED.HMI" for the HMI's own pages and "IED.HMI.GROUP" for the
        /// pages of a diagram group of the HMI.
        /// </summary>
        public static string GetBlockID(object ancestor)
        {
            if (ancestor is ICFModel)
                return CommsBlockID;
            HMI hmi = CYMEMEX_Utils.GetHMIReference(ancestor);
            if (hmi == null)
                return null;
            string id = (hmi.Parent is IED ? (hmi.Parent as IED).Id : "") + "." + hmi.Id;
            if (ancestor is SVGGroup)
                id += "." + (ancestor as SVGGroup).ID;
            return id;
        }

        public PagesContainer GetBlockPage(string blockId)
        {
            return blockTabPagesList.FirstOrDefault(b => string.Compare(b.ID, blockId, true) == 0);
        }

        public List<PagesContainer> GetIEDIdBlockPageList(string iedId)
        {
            return blockTabPagesList.Where(b => string.Compare(b.IED_ID, iedId, true) == 0).ToList();
        }

        /// <summary>
        /// Forgets every block of that device (it has been deleted from the project).
        /// </summary>
        public void RemoveIEDIdBlockPage(string iedId)
        {
            foreach (PagesContainer block in GetIEDIdBlockPageList(iedId))
                RemoveBlockPage(block);
        }

        public void RemoveBlockPage(PagesContainer block)
        {
            if (block == null) return;
            blockTabPagesList.Remove(block);
            if (ActiveBlockPage == block)
                ActiveBlockPage = null;
            block.ClearPagesContainer();
        }

        public bool IsPageLoaded(string svgId)
        {
            return GetPage(svgId) != null;
        }

        public bool IsAnyPageOfTypeLoaded(PrgDef.TipoDePagina pageType)
        {
            return AllPages().Any(p => p.pageType == pageType);
        }

        /// <summary>
        /// The open page of that SVG ID in any block, or null.
        /// </summary>
        public DrawingPage GetPage(string pageID)
        {
            return AllPages().FirstOrDefault(p => string.Compare(p.pageID, pageID, true) == 0);
        }

        public void Clear()
        {
            foreach (PagesContainer block in blockTabPagesList.ToList())
                block.ClearPagesContainer();
            blockTabPagesList.Clear();
            ActiveBlockPage = null;
        }

        public void SaveAllModifiedPagesActiveBlock2GlobalData()
        {
            SaveAllModifiedPages2GlobalData(ActiveBlockPage);
        }

        public void SaveAllModifiedPagesAllBlocks2GlobalData()
        {
            foreach (PagesContainer block in blockTabPagesList.ToList())
                SaveAllModifiedPages2GlobalData(block);
        }

        public void SaveAllModifiedPages2GlobalData(PagesContainer block)
        {
            if (block == null || block.tabPages == null) return;
            foreach (TabPage tp in block.tabPages.ToList())
                if (tp.drawingPage != null && tp.drawingPage.isModified)
                    SavePage2GlobalData(block.ID, tp.drawingPage);
        }

        /// <summary>
        /// Writes the page (name, size, background, where each drawn element stands) into its SVG
        /// and stores the SVG in the project under the block. A new page's SVG joins its block
        /// here. The page is then no longer modified.
        /// </summary>
        public void SavePage2GlobalData(string blockId, DrawingPage drPage)
        {
            if (drPage == null || drPage.Svg == null || string.IsNullOrEmpty(blockId)) return;
            TracerScreen.WriteLine("SavePage2GlobalData({0}, {1})", blockId, drPage.pageName);
            WritePage2SVG(drPage);
            DataSource.ReplaceSVG(blockId, drPage.Svg);
            drPage.isModified = false;
        }

        private static void WritePage2SVG(DrawingPage drPage)
        {
            SVG svg = drPage.Svg;
            svg._Width = ((int)Math.Round(drPage.drawingSize.Width)).ToString();
            svg._Height = ((int)Math.Round(drPage.drawingSize.Height)).ToString();
            if (drPage.border != null)
                svg._border = CYMEMEX_HMI_Converters.StringFromBorder(drPage.border.borderStat, drPage.border.borderThickness);
            if (drPage.drSurface.Background != null && svg.svgListElements != null)
                SVGManager.SetBackGroundColorAtDef(svg.svgListElements, drPage.drSurface.Background.ToString());

            List<ElemDibujo> elements = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(drPage.drSurface, elements, true);
            foreach (ElemDibujo ed in elements)
                WriteLayout2SVG(ed);
        }

        /// <summary>
        /// The position of a drawn element (and of its label) into the SVG element it came from.
        /// Elements drawn on this page and not yet in the SVG have no link and are left alone.
        /// </summary>
        private static void WriteLayout2SVG(ElemDibujo ed)
        {
            ElementoBaseDibujo ebd = ed.linkedEBD;
            FrameworkElement fe = ed.elem;
            if (ebd == null || fe == null) return;

            double left = Canvas.GetLeft(fe);
            double top = Canvas.GetTop(fe);
            if (double.IsNaN(left)) left = 0;
            if (double.IsNaN(top)) top = 0;

            if (ebd is useElement)
            {
                useElement use = ebd as useElement;
                CYMEMEX_HMI_Converters.ConvertUseImageFromCFG2SVG(left, top, ed.escalaX, ref use._x, ref use._y);
            }
            else if (ebd is rectElement)
            {
                rectElement rect = ebd as rectElement;
                rect._posX = Num2Str(left);
                rect._posY = Num2Str(top);
                rect._width = Num2Str(fe.Width);
                rect._height = Num2Str(fe.Height);
            }
            else if (ebd is eliElement)
            {
                eliElement eli = ebd as eliElement;
                eli._cx = Num2Str(left + fe.Width / 2);
                eli._cy = Num2Str(top + fe.Height / 2);
                eli._rx = Num2Str(fe.Width / 2);
                eli._ry = Num2Str(fe.Height / 2);
            }
            else if (ebd is lineElement && fe is Line)
            {
                lineElement line = ebd as lineElement;
                Line l = fe as Line;
                line._X1 = Num2Str(left + l.X1);
                line._Y1 = Num2Str(top + l.Y1);
                line._X2 = Num2Str(left + l.X2);
                line._Y2 = Num2Str(top + l.Y2);
            }
            else if (ebd is imgElement)
            {
                imgElement img = ebd as imgElement;
                img._x = Num2Str(left);
                img._y = Num2Str(top);
                img._width = Num2Str(fe.Width);
                img._height = Num2Str(fe.Height);
            }
            else if (ebd is textElement)
            {
                textElement txt = ebd as textElement;
                txt._x = Num2Str(left);
                txt._y = Num2Str(top);
                if (fe is TextBlock)
                    txt.TextData = (fe as TextBlock).Text;
            }

            // A data object's label is stored relative to its element, in the element's scaled
            // space, as the SVG manager converts it.
            if (ed.isDataObject && ed.elemLabel != null && ed.elemLabel.Parent != null && ed.homeSVG != null)
            {
                double lx = Canvas.GetLeft(ed.elemLabel);
                double ly = Canvas.GetTop(ed.elemLabel);
                if (!double.IsNaN(lx) && !double.IsNaN(ly))
                    SVGManager.ConvertLabelPosFromConsole2SVG(ed.homeSVG, ebd, ed.escalaX, lx - left, ly - top,
                        ed.elemLabel.Background == null ? null : ed.elemLabel.Background.ToString(),
                        ed.elemLabel.Foreground == null ? null : ed.elemLabel.Foreground.ToString());
            }
        }

        private static string Num2Str(double value)
        {
            if (double.IsNaN(value)) value = 0;
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private IEnumerable<DrawingPage> AllPages()
        {
            foreach (PagesContainer block in blockTabPagesList)
                if (block.tabPages != null)
                    foreach (TabPage tp in block.tabPages)
                        if (tp.drawingPage != null)
                            yield return tp.drawingPage;
        }
    }
}
