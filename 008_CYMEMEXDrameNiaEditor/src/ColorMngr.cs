/*
 * Changes fill, outline and page background colors of editor elements and records each real change
 * on the DrawingPage undo object. SetForegroundColor and SetBackgroundColor are the entry points:
 * they recolor the label of Reloj or labelled data objects through PosMngr, return early for most
 * other data objects, and send the rest to UpdateColorBordeAtElement, UpdateColorFondoAtElement or
 * PosMngr.UpdateTextColors. The per-element methods compare the current brush's ToString() with
 * the requested string and write a new brush only on difference. UpdateColorBackGroundAtPages
 * recolors a page and, when the background is shared, every linked SVG definition and page.
 */
using System.Linq;

namespace CYMEMEX.DrameNia.Editor
{
    public static class ColorMngr
    {
        /// <summary>
        /// Only a monochrome screen with a data object of type Reloj is touched; that element is
        /// taken as a TextBlock and given a Transparent background, and every other case returns
        /// with nothing changed.
        /// </summary>
        public static void ModifyBackColorIfNecesary(ElemDibujo e_dib)
        {
            // Esto es necesario porque si se está en modo monocromo
            if(e_dib.homeSVG.getHMI().screenProp.MonoChrome)
            {
                if(GestionDibujos.IsDataObject(e_dib.elem))
                {
                    if(GestionDibujos.EsDeTipo(e_dib.elem,Cymemex.Common.ResourceLibrary.SVG.Tool.Reloj))
                    {
                        System.Windows.Controls.TextBlock tb = e_dib.elem as System.Windows.Controls.TextBlock;
                        tb.Background=System.Windows.Media.Brushes.Transparent; // Para que no salga negro
                    }
                }
            }
        }
        /// <summary>
        /// Sets the fill of an Ellipse or Rectangle, or the background brush of a PassButton2Page
        /// or LedBlock; other element types fall through with no effect. A change is detected by
        /// string comparison, so newColor must use the brush's ToString() form: if the fill prints
        /// as "#FF00FF00" and newColor is the same text, nothing is written, the page stays
        /// unmodified and no undo entry is made.
        /// </summary>
        public static void UpdateColorFondoAtElement(EditorConsola ed,DrawingPage drPage,ElemDibujo e_dib,string newColor,bool undoRedo, int ind_elem)
        {
            // Stays empty when no branch matches or the fill is null; isModified then stays false,
            // so the empty string never reaches the undo entry.
            string oldColor="";
            bool isModified=false; // Se indica si el elmento se ha modificado
            System.Windows.FrameworkElement fme = e_dib.elem;
            // Si no es un boton pasante, no es necesaria comprobar el ind_elem (sólo actua sobre el primero)
            if(!(fme is PassButton2Page)) ind_elem=1;
            if (fme is System.Windows.Shapes.Ellipse)
            {
                System.Windows.Shapes.Ellipse el = fme as System.Windows.Shapes.Ellipse;
                // A null Fill means the shape has no fill, and it is left without one rather than
                // being given the new color.
                if(el.Fill!=null)
                {
                    oldColor=el.Fill.ToString();
                    if (oldColor!=newColor)
                    {
                        el.Fill = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(newColor);
                        isModified=true;
                    }
                }
            }
            else if(fme is System.Windows.Shapes.Rectangle)
            {
                System.Windows.Shapes.Rectangle rect=fme as System.Windows.Shapes.Rectangle;
                if(rect.Fill!=null)
                {
                    oldColor=rect.Fill.ToString();
                    if (oldColor!=newColor)
                    {
                        rect.Fill = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(newColor);
                        isModified = true;
                    }
                }    
            }
            else if(fme is PassButton2Page)
            {
                PassButton2Page pb=fme as PassButton2Page;
                // For these two composite controls the fill counterpart is their own background
                // brush, read without the Fill null test used for shapes.
                oldColor=pb.backGrnd.ToString();
                if(oldColor!=newColor)
                {
                    pb.backGrnd=Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(newColor);
                    isModified=true;
                }
            }
            else if(fme is LedBlock)
            {
                LedBlock lb=fme as LedBlock;
                oldColor=lb.BackGround.ToString();
                if(oldColor!=newColor)
                {
                    lb.BackGround=Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(newColor);
                    isModified=true;
                }
            }
            // The page flag and the undo entry follow only an actual change; the third argument is
            // true here and false in the outline method, which tells the two kinds of color change
            // apart.
            if (isModified)
            {
                drPage.isModified = true;
                if(undoRedo) drPage.undoObject.InsertInUnDoRedoForColorChange(oldColor, newColor, true, e_dib, ind_elem, ed);
            }
        }
        /// <summary>
        /// This is the outline counterpart of UpdateColorFondoAtElement. An ellipse, rectangle or
        /// path with no Stroke is left without an outline, as Fill is there.
        /// </summary>
        public static void UpdateColorBordeAtElement(EditorConsola ed, DrawingPage drPage, ElemDibujo e_dib, string newColor, bool undoRedo, int ind_elem)
        {
            bool isModified=false;
            string oldColor="";
            System.Windows.FrameworkElement fme = e_dib.elem;
            // Si no es un boton pasante, no es necesaria comprobar el ind_elem (sólo actua sobre el primero)
            if(!(fme is PassButton2Page)) ind_elem=1;
            // Line comes first because it has only a stroke; Ellipse, Rectangle and Path below
            // touch Stroke only when they already have one.
            if (fme is System.Windows.Shapes.Line)
            {
                System.Windows.Shapes.Line line = fme as System.Windows.Shapes.Line;
                oldColor=line.Stroke.ToString();
                if (oldColor!=newColor)
                {
                    line.Stroke = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(newColor);
                    isModified=true;
                }
            }
            else if(fme is System.Windows.Shapes.Ellipse)
            {
                System.Windows.Shapes.Ellipse el = fme as System.Windows.Shapes.Ellipse;
                // The null test is repeated in the condition because oldColor is still "" for a
                // null Stroke, and "" would otherwise differ from newColor and trigger a write.
                if(el.Stroke!=null) oldColor=el.Stroke.ToString();
                if (el.Stroke!=null && oldColor!=newColor)
                {
                    el.Stroke = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(newColor);
                    isModified=true;
                }
            }
            else if(fme is System.Windows.Shapes.Rectangle)
            {
                System.Windows.Shapes.Rectangle rect=fme as System.Windows.Shapes.Rectangle;
                if(rect.Stroke!=null) oldColor=rect.Stroke.ToString();
                if (rect.Stroke!=null && oldColor!=newColor)
                {
                    rect.Stroke = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(newColor);
                    isModified=true;
                }
            }
            else if(fme is System.Windows.Shapes.Path)
            {
                System.Windows.Shapes.Path path=fme as System.Windows.Shapes.Path;
                if(path.Stroke!=null) oldColor=path.Stroke.ToString();
                if (path.Stroke!=null && oldColor!=newColor)
                {
                    path.Stroke = Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(newColor);
                    isModified=true;
                }
            }
            else if(fme is PassButton2Page)
            {
                PassButton2Page pb=fme as PassButton2Page;
                // For PassButton2Page and LedBlock the outline counterpart is their foreground
                // brush.
                oldColor=pb.foreGrnd.ToString();
                if(oldColor!=newColor)
                {
                    pb.foreGrnd=Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(newColor);
                    isModified=true;
                }
            }
            else if(fme is LedBlock)
            {
                LedBlock lb=fme as LedBlock;
                oldColor=lb.Foreground.ToString();
                if(oldColor!=newColor)
                {
                    lb.Foreground=Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(newColor);
                    isModified=true;
                }
            }
            // Same bookkeeping as the fill method, with false marking the change as an
            // outline/foreground one.
            if (isModified)
            {
                drPage.isModified = true;
                if(undoRedo) drPage.undoObject.InsertInUnDoRedoForColorChange(oldColor, newColor, false, e_dib,ind_elem,ed);
            }
        }
        /// <summary>
        /// Entry point for a foreground or outline choice. An ind_elem of 0 turns off undo
        /// recording for every step below; any other value enables it and is also passed on as the
        /// element index.
        /// </summary>
        public static void SetForegroundColor(EditorConsola ed, DrawingPage dr, System.Windows.FrameworkElement fme, string selectedcolor, int ind_elem)
        {
            bool undoRedo = true;
            if (ind_elem == 0) undoRedo = false;
            // For data objects, a Reloj or labelled one has its label foreground recolored first;
            // then only some kinds go on to the general code, and the rest return here with only
            // the label changed.
            if (GestionDibujos.IsDataObject(fme))
            {
                ElemDibujo e_dib = fme.Tag as ElemDibujo;
                bool notACompleteDataObject = false;
                if(GestionDibujos.EsDeTipo(fme, Cymemex.Common.ResourceLibrary.SVG.Tool.Reloj) || GestionDibujos.IsDataObjectWithLabel(fme))
                {
                    // Para que aparezca también la posibilidad de cambiar de color a la etiqueta
                    notACompleteDataObject = true;
                    // Read before UpdateLabelColors so the undo entry holds the label's previous
                    // color.
                    string oldColor=Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetStringFromBrush(e_dib.elemLabel.Foreground, false);
                    PosMngr.UpdateLabelColors(dr, e_dib, selectedcolor, Cymemex.Common.ResourceLibrary.Constants.ColorOpts.FOREGROUND, undoRedo);
                    // Text data objects record no entry here; when the element is an
                    // ExtendedTextBlock the text branch below records one for it.
                    if(undoRedo && !GestionDibujos.IsText(fme)) dr.undoObject.InsertInUnDoRedoForColorChange(oldColor, selectedcolor, false, e_dib, ind_elem,ed);
                    dr.isModified = true;
                }
                // && binds tighter than ||, so this reads as (text with a label or Reloj) or pass
                // button or LED block. Example: a labelled non-text, non-button data object gets
                // only its label recolored and returns.
                if (GestionDibujos.IsText(fme) && notACompleteDataObject || GestionDibujos.IsPassButton(fme) || GestionDibujos.IsLedBlock(fme))
                { // ok
                }
                else
                {
                    return;
                }
            }
            // fme.Tag is expected to hold the ElemDibujo that the per-element method reads the
            // element from.
            if (GestionDibujos.IsLine(fme) || GestionDibujos.IsElipse(fme) || GestionDibujos.IsRectangulo(fme) || GestionDibujos.IsPath(fme) || GestionDibujos.IsPassButton(fme) || GestionDibujos.IsLedBlock(fme))
            {
                ColorMngr.UpdateColorBordeAtElement(ed, dr,fme.Tag as ElemDibujo, selectedcolor, undoRedo, ind_elem);
            }
            else if (GestionDibujos.IsText(fme))
            {
                // Only ExtendedTextBlock text is recolored; other text elements pass through
                // unchanged.
                if (fme is ExtendedTextBlock)
                {
                    ElemDibujo e_dib = fme.Tag as ElemDibujo;
                    string oldColor=Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetStringFromBrush((fme as ExtendedTextBlock).Foreground, false);
                    PosMngr.UpdateTextColors(dr, e_dib, selectedcolor, Cymemex.Common.ResourceLibrary.Constants.ColorOpts.FOREGROUND, undoRedo);
                    if(undoRedo) dr.undoObject.InsertInUnDoRedoForColorChange(oldColor, selectedcolor, false, e_dib, ind_elem,ed);
                    dr.isModified = true;
                }
            }
        }
        /// <summary>
        /// Mirror of SetForegroundColor that works on background brushes, uses the fill method and
        /// records undo entries with the background flag set to true.
        /// </summary>
        public static void SetBackgroundColor(EditorConsola ed, DrawingPage dr, System.Windows.FrameworkElement fme, string selectedcolor, int ind_elem)
        {
            bool undoRedo=true;
            if (ind_elem == 0) undoRedo = false;
            if(GestionDibujos.IsDataObject(fme))
            {
                bool notACompleteDataObject=false; 
                ElemDibujo e_dib=fme.Tag as ElemDibujo;
                if(GestionDibujos.EsDeTipo(fme,Cymemex.Common.ResourceLibrary.SVG.Tool.Reloj) || GestionDibujos.IsDataObjectWithLabel(fme))
                {
                    notACompleteDataObject=true;
                    // Taken from the label's Background before the update so undo can restore it.
                    string oldColor=Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetStringFromBrush(e_dib.elemLabel.Background, false);
                    PosMngr.UpdateLabelColors(dr, e_dib, selectedcolor, Cymemex.Common.ResourceLibrary.Constants.ColorOpts.BACKGROUND, undoRedo);
                    if(undoRedo && !GestionDibujos.IsText(fme)) dr.undoObject.InsertInUnDoRedoForColorChange(oldColor, selectedcolor, true, e_dib, ind_elem,ed);
                    dr.isModified=true;
                }
                // Same grouping as in SetForegroundColor: (text with label or Reloj) or pass
                // button or LED block continue; everything else stops.
                if(GestionDibujos.IsText(fme) && notACompleteDataObject || GestionDibujos.IsPassButton(fme) || GestionDibujos.IsLedBlock(fme))
                { 
                    // entonces continuamos y permitimos cambiar el fondo a .....
                }
                else
                { // En caso contrario no
                    return;
                }
            }
            if (GestionDibujos.IsLine(fme) || GestionDibujos.IsElipse(fme) || GestionDibujos.IsRectangulo(fme) || GestionDibujos.IsPath(fme) || GestionDibujos.IsPassButton(fme) || GestionDibujos.IsLedBlock(fme))
            {
                ColorMngr.UpdateColorFondoAtElement(ed, dr, fme.Tag as ElemDibujo, selectedcolor, undoRedo, ind_elem);
            }
            else if (GestionDibujos.IsText(fme))
            {
                
                if (fme is ExtendedTextBlock)
                {
                    ElemDibujo e_dib = fme.Tag as ElemDibujo;
                    string oldColor=Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetStringFromBrush((fme as ExtendedTextBlock).Background, false);
                    PosMngr.UpdateTextColors(dr, e_dib, selectedcolor, Cymemex.Common.ResourceLibrary.Constants.ColorOpts.BACKGROUND, undoRedo);
                    if(undoRedo) dr.undoObject.InsertInUnDoRedoForColorChange(oldColor, selectedcolor, true, e_dib, ind_elem,ed);
                    dr.isModified=true;
                }
                
            }
        }
        /// <summary>
        /// The given page is always recolored first. When the screen properties report a shared
        /// background color, the stored definition of each SVG in each SLD is updated too, and each
        /// SVG that has a linked DrawingPage gets that page recolored.
        /// </summary>
        public static void UpdateColorBackGroundAtPages(EditorConsola ed,DrawingPage drpage, string newColor)
        {
            Cymemex.Common.ICFDataManager.Models.HMI hmi=drpage.Hmi;
            UpdateColorBackGroundAtPage(ed,drpage, newColor);
            // A null screenProp means no sharing, so only the given page changes.
            if(drpage.Hmi.screenProp!=null && drpage.Hmi.screenProp.DoesShareBackgroundColor())
            {
                if(hmi.SLDList!=null && hmi.SLDList.SLDs!=null)
                {
                    for(int i=0;i<hmi.SLDList.SLDs.Count;i++)
                    {
                        for (int j = 0; j < hmi.SLDList.SLDs[i].SVGs.Count; j++)
                        {
                            // Se deben actualizar también la definiciones de SVGs
                            Cymemex.Common.ICFDataManager.Operators.SVGManager.SetBackGroundColorAtDef(hmi.SLDList.SLDs[i].SVGs[j].svgListElements, newColor);

                            // The definition above is updated even for SVGs with no open page; a
                            // missing link or a link that is not a DrawingPage only skips the live
                            // surface update.
                            if (hmi.SLDList.SLDs[i].SVGs[j].linkedDrPage == null) continue;
                            if (!(hmi.SLDList.SLDs[i].SVGs[j].linkedDrPage is DrawingPage)) continue;
                            UpdateColorBackGroundAtPage(ed, hmi.SLDList.SLDs[i].SVGs[j].linkedDrPage as DrawingPage, newColor);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Compares the surface background's ToString() with newColor and, on change, sets the
        /// brush and always records an undo entry with a null element and index 1. Unlike the
        /// element methods, undo is not optional and isModified is not set here.
        /// </summary>
        public static void UpdateColorBackGroundAtPage(EditorConsola ed, DrawingPage drPage, string newColor)
        {
            string oldColor=drPage.drSurface.Background.ToString();
            if(oldColor!=newColor)
            {
                drPage.SetBackGroundColor(Cymemex.Common.ResourceLibrary.CYMEMEX_HMI_Converters.GetBrushFromString(newColor));
                drPage.undoObject.InsertInUnDoRedoForColorChange(oldColor, newColor, true, null, 1,ed);
            }
        }
    }
    /// <summary>
    /// Window that sizes itself to its content: a horizontal StackPanel holding a single centered
    /// ColorGridBox with a 24-unit margin on every side.
    /// </summary>
    public class SelectColorFromGrid : System.Windows.Window
    {
        public SelectColorFromGrid()
        {
            this.Title = "Select Color from Grid";
            // WidthAndHeight lets the window size follow the grid plus its margin, so the layout
            // needs no fixed window size.
            this.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            System.Windows.Controls.StackPanel panel = new System.Windows.Controls.StackPanel();
            panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            this.Content = panel;
            ColorGridBox colorGridminicolor = new ColorGridBox();
            colorGridminicolor.Margin = new System.Windows.Thickness(24);
            colorGridminicolor.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            colorGridminicolor.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            panel.Children.Add(colorGridminicolor);
        }

    }
}
