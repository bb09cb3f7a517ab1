using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.CentralError;
using Microsoft.Win32;
using System.Globalization;
using CYMEMEX.DrameNia.Editor;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ICFDataManager.Models;

/// <summary>
/// Keeps a pass button's caption in step with the element its reference points to. The returned
/// value is always the incoming reference; the caption is set on the button itself as a side
/// effect.
/// </summary>
[ValueConversion(typeof(string), typeof(string))]
public class Str2ButtonConverter : IValueConverter
{

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Returns the value unchanged when the parameter is not a PassButton2Page or the reference
        // is null or empty, so nothing is resolved in those cases.
        if (parameter == null || !(parameter is PassButton2Page) ||
            string.IsNullOrEmpty(value as string))
        {
            return value;
        }

        PassButton2Page ptr = parameter as PassButton2Page;

        if (!ptr.HomeEditor.EditorEnabled)
        {
            return value;
        }

        // When the reference already holds the linked page id, the link is taken as made and
        // nothing is resolved or relinked again.
        if (ptr.linkedPageId != null && value != null && value.ToString().Contains(ptr.linkedPageId))
        {
            return value;
        }

        //Finally, we add the information needed if the button is linked to a remote page
        DataUnit hmiDU = GestionDibujos.GetDataObject(ptr);
        // A null result means the reference could not be resolved, and the converter then yields
        // "Error" instead of a caption.
        object referenced = DataOperators.GetReferencedElement(value.ToString(), hmiDU, false,true);
        if (referenced == null)
        {
            return "Error";
        }

        // The element's "refAttribToShow" attribute picks which attribute of the referenced unit
        // becomes the caption, with "Name" used when it is empty.
        string description = HMIDataObjMngr.GetAttribValueByName(((ElemDibujo)ptr.Tag).dataObject, "refAttribToShow");
        if (string.IsNullOrEmpty(description))
        {
            description = "Name";
        }
        Attrib obj = DataOperators.EvaluateRefAttribToShow(description, (DataUnit)referenced) as Attrib;
        if (obj == null)
        {
            return "Error";
        }

        switch (ptr.ButType)
        {
            case Constants.BotonPasoA.PassSVG:
                // Set only when the referenced SVG was not loaded yet and activating it in the
                // block succeeded, so the home page SVG is brought back into the block afterwards.
                bool needToLoadInitialSVG = false;
                /// Very special case - linkage with initial SVG is visible in SVGBlock and for some unknown reason
                /// at the second invocation to ActivatePageInBlock, after modifying the page. The refresh is not perform
                /// By this way we assure that we force the refresh
                if (referenced != null && referenced is SVG)
                {
                    if (!DrawingPageMngr.IsSVGLoaded(ptr.HomeEditor, ((SVG)referenced).Id))
                    {
                        SVG svgToLoad = ptr.HomeEditor.GetActivePage().Hmi.GetSVGByID(((SVG)referenced).Id);
                        if (ptr.HomeEditor.FuncActivatePageinBlock(ptr.HomeEditor.GetActiveBlockPage(), svgToLoad, null))
                        {
                            needToLoadInitialSVG = true;
                        }
                    }
                }
                if (needToLoadInitialSVG)
                {
                    ptr.HomeEditor.FuncActivatePageinBlock(ptr.HomeEditor.GetActiveBlockPage(), (SVG)(DataUnit)(ptr.HomePage.Svg), null);
                }

                //If we have already linked the a part of code from a SVG to a button, now we cant use the button for linking
                //as once we move it on the screen it's not linked anymore....
                DrawingPage refDrPage = (referenced as SVG).linkedDrPage as DrawingPage;
                // Linking is attempted only when the referenced SVG has a drawing page.
                if (refDrPage != null)
                {
                    ///First we check if the referenced Position has already a link.
                    Attrib linkedID = DataOperators.EvaluateRefAttribToShow(Constants.TagAttrib_linkedID, ((ElemDibujo)(ptr.Tag)).dataObject) as Attrib;
                    // Create & link to position
                    // We need to have tag info in pos to have link created
                    // (Later, if we don't find tag info we reially don't know if we create a new link or the position is already created and just needs to contain link info
                    if ((referenced as SVG).canAcceptNewLink)
                    {
                        // The link is created at the button's current canvas position with type
                        // MsgActive. Its linkedID attribute, when present, then becomes read-only.
                        ptr.HomeEditor.LinkButton2Position(ptr, ptr.HomePage, new Point(Canvas.GetLeft(ptr), Canvas.GetTop(ptr)), refDrPage, PrgDef.posType.MsgActive);
                        if (linkedID != null)
                        {
                            linkedID._valKind = "RO";
                        }
                    }
                    else
                    {
                        if (linkedID != null)
                        {
                            // The position already holds a link, so the button's linkedID is
                            // marked and cleared, the user is warned, and an empty string goes
                            // back instead of the reference.
                            linkedID.Tag = "R";
                            linkedID.Value = null;
                        }
                        MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow, UITextLookupConverter.Traduccion("MsgPositionAlreadyLinked"), "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return "";
                    }
                }
                break;
        }

        // An empty attribute value falls back to the caption "BUTTON".
        ptr.Text = obj.Value == null ? "" : obj.Value.ToString();
        if (string.IsNullOrEmpty(ptr.Text))
        {
            ptr.Text = "BUTTON";
        }
        ptr.UpdateLayout();
        // The size is recomputed after the layout pass, so it uses the new caption.
        ptr.SetSize();

        if (ptr.HomeEditor.IsAnyItemSelected())
        {
            // Keeps the selection frame matching the button's new size.
            ptr.HomeEditor.UpdateSelectorSize(0, new Size(ptr.Width, ptr.Height));
        }

        // Flags the home page as modified, because the caption change is not made through the
        // binding source.
        ptr.HomePage.isModified = true;

        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }
}

/// <summary>
/// Takes a decimal count as a string and applies it as an "N" format to text blocks and their SVG
/// text, both for the element and for the other elements of its position.
/// </summary>
[ValueConversion(typeof(string), typeof(string))]
public class StrDec2StrConverter : IValueConverter
{

    //Value comes in %X and we need to convert to N(X)
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (string.IsNullOrEmpty(value as string))
        {
            return "";
        }

        // The parameter is cast before the null check on ed below, so a non-ElemDibujo parameter
        // fails here.
        if (!(parameter as ElemDibujo).mainEditor.EditorEnabled)
        {
            return value;
        }

        ElemDibujo ed = parameter as ElemDibujo;
        SetTextBlockDecimalsValue(ed, value);

        if (ed.positionConf != null)
        {
            PositionElementInfo posInfo = ed.positionConf;
            // While the position page's SVG is loaded, its reference element is updated directly.
            // Otherwise the text is written only to the linked drawing element found in the
            // position.
            if (DrawingPageMngr.IsSVGLoaded(ed.mainEditor, posInfo.positionPage.Id) &&
                posInfo.refElemDib != null)
            {

                if (ed != ed.positionConf.refElemDib)
                {
                    SetTextBlockDecimalsValue(posInfo.refElemDib, value);
                }
            }
            else
            {
                ElementoBaseDibujo linkedElementInPos = PosMngr.GetLinkedElementoBaseDibujoInPos(ed.linkedEBD);
                SetDecimalsValueInElementoBaseDibujo(linkedElementInPos, value);
            }

            for (int i = 0; i < posInfo.lnkElemDib.Count; i++)
            {
                /// If we are changing the "original element" from the position we have changed it in this
                /// step and we avoid to do it again and moreover some "unwanted actions" could happen to the other elements
                if (ed != posInfo.lnkElemDib[i])
                {
                    SetTextBlockDecimalsValue(posInfo.lnkElemDib[i], value);
                }
            }
        }

        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return null;
    }

    void SetTextBlockDecimalsValue(ElemDibujo ed, object value)
    {
        try
        {
            if (ed == null || !(ed.elem is ExtendedTextBlock))
            {
                return;
            }

            ExtendedTextBlock tBlock = ed.elem as ExtendedTextBlock;
            int origValue = 0;
            // Formats zero with the given count as a preview, for example "2" gives "0.00" in the
            // current culture.
            tBlock.Text = origValue.ToString("N" + (value as string));

            //We have to assign the new width before the refresh
            tBlock.Width = MiscText.GetTextSize(tBlock).Width;
            if (tBlock.Parent != null)
            {
                (tBlock.Parent as DrawingSurface).UpdateLayout();
                GestionDibujos.SyncLabel2TextXPos(tBlock.Tag as ElemDibujo);
                GestionDibujos.SyncSideImg2TextXPos(tBlock.Tag as ElemDibujo);
            }
            tBlock.UpdateLayout();

            //handle selection change
            if (GestionDibujos.IsItemSelected(tBlock))
            {
                // Re-selecting the block makes the selection frame take its new size.
                ed.mainEditor.RemoveAllSelections(ed.mainEditor.GetActivePage(), false);
                ed.mainEditor.AddItem2SelectionGroup(ed.mainEditor.GetActivePage().drSurface, tBlock, Canvas.GetLeft(tBlock), Canvas.GetTop(tBlock));
            }

            SetDecimalsValueInElementoBaseDibujo(ed, value);
        }
        catch (Exception ex)
        {
            // Failures are only logged here, so the binding keeps working.
            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.NotForErrorWindow, "SetTextBlockDecimalsValue - Exception <" + ex.Message + ">", null);
        }
    }

    void SetDecimalsValueInElementoBaseDibujo(ElemDibujo ed, object value)
    {
        SetDecimalsValueInElementoBaseDibujo(ed.linkedEBD, value);
    }

    void SetDecimalsValueInElementoBaseDibujo(ElementoBaseDibujo ebd, object value)
    {
        if (ebd is textElement)
        {
            int origValue = 0;
            string formattedValue = origValue.ToString("N" + (value as string));
            double xpos = GestionDibujos.GetLabelXPos(ebd, formattedValue);
            SVGManager.SetTextValueAndLabelXInSVG(ebd, formattedValue, xpos);
        }
    }

}

/// <summary>
/// Fades a pass button by position type: MsgActive 1, MsgReserved 0.4, MsgNoPassButton 0.2, and any
/// other type keeps 1. Enum.Parse throws if the text is not a member name.
/// </summary>
[ValueConversion(typeof(string), typeof(string))]
public class Str2ButtonVisibilityConverter : IValueConverter
{

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (parameter == null || !(parameter is PassButton2Page) ||
            string.IsNullOrEmpty(value as string))
        {
            return value;
        }

        PassButton2Page ptr = parameter as PassButton2Page;

        if (!ptr.HomeEditor.EditorEnabled)
        {
            return value;
        }

        double opacity = 1;
        PrgDef.posType posType = (PrgDef.posType)Enum.Parse(typeof(PrgDef.posType), value as string);
        switch (posType)
        {
            case PrgDef.posType.MsgActive:
                opacity = 1;
                break;
            case PrgDef.posType.MsgReserved:
                opacity = 0.4;
                break;
            case PrgDef.posType.MsgNoPassButton:
                opacity = 0.2;
                break;
        }
        (parameter as PassButton2Page).SetPassButtonOpacity(opacity);

        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }
}

/// <summary>
/// Class to convert UI element color to SVG color
/// </summary>
[ValueConversion(typeof(string), typeof(string))]
public class Color2SVGConverter : IValueConverter
{

    /// <summary>
    /// Method to convert from UI element color to SVG color
    /// </summary>
    /// <param name="value">origin value</param>
    /// <param name="targetType">target type</param>
    /// <param name="parameter">info about the elemen to convert</param>
    /// <param name="culture">culture information</param>
    /// <returns>return the value without changes</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (string.IsNullOrEmpty(value as string))
        {
            return value;
        }

        if (!(parameter is InfoConverterParameter))
        {
            CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Error, CentralConsoleAndErrorManager.ErrorDetails.ForErrorWindow, "Color2SVGConverter - parameter must be InfoConverterParameter.", null);
            return value;
        }

        if (!((parameter as InfoConverterParameter).obj as ElemDibujo).mainEditor.EditorEnabled)
        {
            // With the editor disabled, a "none" colour is shown as transparent and nothing is
            // written back to the SVG.
            if (CYMEMEX_HMI_Converters.IsNone(value.ToString()))
            {
                return "transparent";
            }
            else
            {
                return value;
            }
        }

        ElemDibujo ed = (parameter as InfoConverterParameter).obj as ElemDibujo;
        string typeOfColor = (parameter as InfoConverterParameter).info;
        if (ed.linkedEBD == null)
        {
            return value;
        }

        //First we update our EBD
        SVGManager.SetColorInSVG(ed.linkedEBD, value, typeOfColor);

        string idSVG = "";
        string refOBJ = "";

        //Update if possible object in SVG
        //But first we check if the object is a part of a model or not (HMI object ids are of type _M_06)
        //A _M_ element is a common part for a group of elements that have been received and are named with an id, therefore we need to
        //first of all modify the HMI original information and the automatically create instances of this model object in the handled SVG-s
       
        bool isRemoteRef = HMIDataObjMngr.IsRemoteRef(ed.linkedEBD.objId, ref idSVG, ref refOBJ);
        if (isRemoteRef)
        {
            // For a remote reference, the owning SVG is updated here only when it is not loaded.
            SVG svgToUpdate = ed.homeSVG.getHMI().GetSVGByID(idSVG);

            //If the SVG is not loaded we can not update the EBD directly as it will not be loaded
            //Therefore we will do it in SVGOpenAndActivate
            /*Si no esta cargado no se puede. Se hará en SVGOpenAndActivate */
            if (!DrawingPageMngr.IsSVGLoaded(ed.mainEditor, svgToUpdate.PageId))
            {
                ElementoBaseDibujo ebdToUpdate = HMIDataObjMngr.GetElementoBaseDibujoByRefOBJ(svgToUpdate, refOBJ);

                if (ebdToUpdate != null)
                {
                    SVGManager.SetColorInSVG(ebdToUpdate, value, typeOfColor);
                }
            }
        }
        else
        {
            //We check now if the EBD is part of a position and it we update the rest part of the elements
            PosMngr.SetColorsInLinkedElements(ed.linkedEBD, value, typeOfColor);
        }

        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        /* No hay que hacer nada. Se coloca para que compile */
        return value;
    }
}

[ValueConversion(typeof(string), typeof(string))]
public class StrTextElement2StrConverter : IValueConverter
{

    /// <summary>
    /// Writes the edited text to the element's TextBlock and SVG. For a remote reference it also
    /// writes to the referenced element; otherwise it writes to every element of the position.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
        {
            return "";
        }

        if (!(parameter as ElemDibujo).mainEditor.EditorEnabled)
        {
            return value;
        }

        ElemDibujo ed = parameter as ElemDibujo;

        SetTextBlockValue(ed.elem as System.Windows.Controls.TextBlock, value); // display is TextBlock


        if (ed.linkedEBD == null)
        {
            return value;
        }



        //First we update our EBD
        SVGManager.SetTextValueInSVG(ed.linkedEBD, value);


        string idSVG = "";
        string refOBJ = "";

        //Update if possible object in SVG
        //But first we check if the object is a part of a model or not (HMI object ids are of type _M_06)
        //A _M_ element is a common part for a group of elements that have been received and are named with an id, therefore we need to
        //first of all modify the HMI original information and the automatically create instances of this model object in the handled SVG-s
        bool isRemoteRef = HMIDataObjMngr.IsRemoteRef(ed.linkedEBD.objId, ref idSVG, ref refOBJ);
        if (isRemoteRef)
        {
            SVG svgToUpdate = ed.homeSVG.getHMI().GetSVGByID(idSVG);
            ElementoBaseDibujo ebdToUpdate = SVGManager.GetElementoBaseDibujoFromSVGByRef(svgToUpdate, refOBJ);
            if (ebdToUpdate != null)
            {
                SVGManager.SetTextValueInSVG(ebdToUpdate, value);
                if (ebdToUpdate.linkedElemDibujo != null)
                {
                    SetTextBlockValue((ebdToUpdate.linkedElemDibujo as ElemDibujo).elem as System.Windows.Controls.TextBlock, value);
                }
            }
        }
        else
        {
            //We check now if the EBD is part of a position and it we update the rest part of the elements
            if (ed.positionConf != null)
            {
                for (int i = 0; i < ed.positionConf.lnkElemDib.Count; i++)
                {
                    ElemDibujo ae = ed.positionConf.lnkElemDib[i];

                    SetTextBlockValue((ae.elem) as System.Windows.Controls.TextBlock, value);

                    //We don't need to synchWidth because is done automatically with an event
                    //and in any case we don't know if it is a TextBlock or TextBox or whatever...
                    SVGManager.SetTextValueInSVG(ae.linkedEBD, value);
                }
            }
        }
        // Re-adds the element to the selection so the selection frame follows the changed text
        // size.
        if (GestionDibujos.IsItemSelected(ed.elem))
        {
            ed.mainEditor.RemoveAllSelections(ed.mainEditor.GetActivePage(), false);
            ed.mainEditor.AddItem2SelectionGroup(ed.mainEditor.GetActivePage().drSurface, ed.elem, Canvas.GetLeft(ed.elem), Canvas.GetTop(ed.elem));
        }

        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }

    void SetTextBlockValue(TextBlock tb, object value)
    {
        if (tb != null)
        {
            tb.Text = value as string;
            //We have to assign the new width before the refresh
            //It's a workaround for a problem
            tb.Width = Double.NaN;
            if (tb.Parent != null)
            {
                (tb.Parent as DrawingSurface).UpdateLayout();
            }
            tb.UpdateLayout();
        }
    }
}

[ValueConversion(typeof(string), typeof(bool))]
public class Str2BoolConverter : IValueConverter
{
    /// <summary>
    /// From string to bool
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return CYMEMEX_Misc.IsTrue(value as string);
    }

    /// <summary>
    /// From bool to string
    /// </summary>
    /// <param name="value"></param>
    /// <param name="targetType"></param>
    /// <param name="parameter"></param>
    /// <param name="culture"></param>
    /// <returns></returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Throws if the value is not a bool.
        bool b = (bool)value;
        if (b)
        {
            return PrgDef.True;
        }
        return PrgDef.False;
    }
}

/// <summary>
/// Class to the convert string size
/// </summary>
[ValueConversion(typeof(string), typeof(string))]
public class Str2StrWithSizeConverter : IValueConverter
{
    /// <summary>
    /// Method for convert the string with the required size
    /// </summary>
    /// <param name="value">origin value</param>
    /// <param name="targetType">target type</param>
    /// <param name="parameter">info about the element</param>
    /// <param name="culture">culture information</param>
    /// <returns>return the new string </returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value is string && parameter is Int32)
        {
            string valueToConvert = value as string;
            int? size = parameter as int?;
            // 255 is used only when the parameter is not an int. Longer strings are cut to that
            // size, for example "abcdef" with 3 becomes "abc".
            int returningSize = 255;
            if (size.HasValue)
            {
                returningSize = size.Value;
            }

            if (valueToConvert.Length > size)
            {
                valueToConvert = valueToConvert.ToString().Substring(0, returningSize);
            }
            return valueToConvert;
        }
        return value;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value;
    }
}
