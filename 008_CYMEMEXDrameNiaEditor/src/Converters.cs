using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Shapes;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.ResourceLibrary.SVG;
using Xceed.Wpf.Toolkit;

namespace CYMEMEX.DrameNia.Editor
{
	/// <summary>
	/// Clase que almacena la información necesaria para pasar los parámetros a un
	/// conversor de datos:
	/// </summary>
	/// 
    public class InfoConverterParameter
    {
        public String info;  // Cadena que contiene una información cualquiera, como p.ej una referecnia a una propiedad, a un
            // dataObject, etc. 

        public object obj; // Cualuier objeto, como p.ej. un ElemDibujo.

        public InfoConverterParameter(String dataInfo, object dataObject)
        {
            info = dataInfo;
            obj = dataObject;
        }
    }

	//-------------------------------------------------------------------------------------------

    [ValueConversion(typeof(String), typeof(String))]
	public class Str2SideImageFlagConverter : IValueConverter
	{
        //---------------------------------------------------------
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(parameter is ElemDibujo))
                return value;

            try
            {
                ElemDibujo miElemDib = parameter as ElemDibujo;
                Boolean bAnySVGActive = false;

                //////////////////////////////////////////////////////////////////////////
                // 1º: this is always required:

                if (miElemDib.positionConf == null)
                    // El elemento NO está enlazado con nadie. Por tanto, le afecta el nuevo Texto en exclusiva:
                    UpdateSideImage(miElemDib, value);
                else
                {
                    //////////////////////////////////////////////////////////////////////////////////////
                    // En esta parte hay que adelantarse a saber si es necesario lanzar la actualización
                    // del posicionador de referencia para que:
                    // - Si no está cargado su SVG, se abre el SVG y se actualiza su drawingPage.
                    // - El resto de elementos enlazados se actualizarán en el evento OnBindingPlacedAtCanvasByUser así que los aviso a que no se actualicen
                    //	 a ellos mismos.
                    // - Además, debo procurar devolver el drawing de la pantalla principal que estuviera activo antes de abrir el SVG:


                    if (miElemDib.positionConf.positionPage != null)
                    {
                        // The reference page is activated only when its SVG is not loaded yet.
                        // When activation succeeds, the flag makes step 4 switch back to homeSVG.
                        // An exception between the two steps skips that restore.
                        if (!DrawingPageMngr.IsSVGLoaded(miElemDib.mainEditor, miElemDib.positionConf.positionPage.Id))
                        {
                            // The SVG is looked up through the active page's Hmi, so this must run
                            // before activation changes that page.
                            SVG svgPositionPage = miElemDib.mainEditor.GetActivePage().Hmi.GetSVGByID(miElemDib.positionConf.positionPage.Id);

                            // Activation changes the active page. Every later GetActivePage or
                            // ActiveBlockPage call in this pass therefore reads the reference
                            // page, not the home page.
                            if (miElemDib.mainEditor.FuncActivatePageinBlock(miElemDib.mainEditor.GetActiveBlockPage(), svgPositionPage, null))
                                // En caso de que no haya estado activo el SVG destino, ordeno restaurar el SVG padre
                                // despues de actualizar este SVG destino, por lo que devuelvo este flag:
                                bAnySVGActive = true;
                        }
                    }

                    /////////////////////////////
                    // 2º El primer enlazado al Data Object
                    if (miElemDib.positionConf.refElemDib != null)
                        UpdateSideImage(miElemDib.positionConf.refElemDib, value);

                    /////////////////////////////
                    // 3º Los enlazados
                    for (int i = 0; i < miElemDib.positionConf.lnkElemDib.Count; i++)
                        UpdateSideImage(miElemDib.positionConf.lnkElemDib[i], value);

                    ///////////////////////////////////////////////////
                    // 4º Si fué necesario, restauro el SVG padre:

                    if (bAnySVGActive)
                        miElemDib.mainEditor.FuncActivatePageinBlock(miElemDib.mainEditor.GetActiveBlockPage(), miElemDib.homeSVG, null);
                }
            }
            catch (Exception e)
            {
                CentralConsoleAndErrorManager.AddErrorDeveloper(CentralConsoleAndErrorManager.ErrorType.Developer,
                              CentralConsoleAndErrorManager.ErrorDetails.normal,
                              "Str2SideImageFlagConverter - Convert Exception : " + e.Message + ">", null);
            }

            return value;
        }

        //---------------------------------------------------------
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        //---------------------------------------------------------
        private void UpdateSideImage(ElemDibujo ed, object value)
        {
            // Calls are idempotent: the image and its binding are added or removed only when the
            // state actually changes. This stops repeated true or false values from stacking
            // duplicate bindings.
            if (CYMEMEX_Misc.IsTrue(value as String))
            {
                if (!GestionDibujos.IsSideImageOn(ed))
                {
                    GestionDibujos.ShowSideImage(ed, true);
                    CreateElementSideImageBinding(ed);
                }
            }
            else
            {
                if (GestionDibujos.IsSideImageOn(ed))
                {
                    GestionDibujos.ShowSideImage(ed, false);
                    RemoveElementSideImageBinding(ed);
                }
            }
        }

        //---------------------------------------------------------
        public void CreateElementSideImageBinding(ElemDibujo elemDib)
        {
            if (!ExistElementSideImageBinding(elemDib))
            {
                if (elemDib.dataObject != null)
                {
                    Object attrib = HMIDataObjMngr.GetFirstAttribFromListName(elemDib.dataObject, "SideImage"); 

                    // Creo un conversor para cuando exista "Image" en el SVG:
                    if (attrib != null)
                    {
                        Cymemex.Common.ICFDataManager.Models.Attrib pAttrib = (Attrib)attrib;
                        Binding binding2SideImageVisibility = new Binding("Value");
                        binding2SideImageVisibility.Converter = new StrSideImage2StrConverter();
                        binding2SideImageVisibility.Mode = BindingMode.OneWay;
                        binding2SideImageVisibility.Source = pAttrib;
                        binding2SideImageVisibility.ConverterParameter = elemDib;

                        TextBlock tb = new TextBlock();
                        // The Name is the marker that ExistElementSideImageBinding and
                        // RemoveElementSideImageBinding search for, compared case-insensitively.
                        // Renaming it here breaks removal.
                        tb.Name = "CreateElementSideImageBinding"; // cualquiera
                        // The Binding is kept in Tag so that removal can find the same instance in
                        // avatarBindingList.
                        tb.Tag = binding2SideImageVisibility;  // lo uso cuando lo quiero destruir.
                        elemDib.dummy.Add(tb);
                        // Setting the binding on this off-screen TextBlock is what makes
                        // StrSideImage2StrConverter run whenever the SideImage attribute changes.
                        tb.SetBinding(TextBlock.TextProperty, binding2SideImageVisibility);

                        elemDib.avatarBindingList.Add(binding2SideImageVisibility);
                    }
                }
            }
        }

        //---------------------------------------------------------
        public void RemoveElementSideImageBinding(ElemDibujo elemDib)
        {
            if (ExistElementSideImageBinding(elemDib))
            {
                // Only the first marked TextBlock is removed, because the loop returns right after
                // one removal.
                for (int i = 0; i < elemDib.dummy.Count; i++)
                {
                    if (String.Compare(elemDib.dummy[i].Name, "CreateElementSideImageBinding", true) == 0)
                    {
                        elemDib.avatarBindingList.Remove(elemDib.dummy[i].Tag as Binding);
                        elemDib.dummy.RemoveAt(i);
                        return;
                    }
                }
            }
        }

        //---------------------------------------------------------
        public bool ExistElementSideImageBinding(ElemDibujo elemDib)
        {
            for (int i = 0; i < elemDib.dummy.Count; i++)
            {
                if (String.Compare(elemDib.dummy[i].Name, "CreateElementSideImageBinding", true) == 0)
                {
                    return true;
                }
            }

            return false;
        }
    }

	//-------------------------------------------------------------------------------------------
    [ValueConversion(typeof(String), typeof(String))]
	public class StrSideImage2StrConverter : IValueConverter
	{
		//---------------------------------------------------------
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			FrameworkElement newImg = null;

    		ElemDibujo miElemDib = parameter as ElemDibujo;

            // SideImage File is Empty
            if (String.IsNullOrEmpty(value as String))
                newImg = CYMEMEX_HMI_ImgMngr.GetImageForImageNotFound();
            else
                newImg = CYMEMEX_ImgMngr.GetFrameworkElementFromRef(value as String, 
                                                                miElemDib.mainEditor.GetActivePage().drSurface.Background,
                                                                CYMEMEX_HMI_Converters.GetBrushFromString(miElemDib.mainEditor.superBlockPagesList.ActiveBlockPage.GetListAvailableColors(PrgConst.ListColor.stroke, 0)),
                                                                miElemDib.mainEditor.superBlockPagesList.ActiveBlockPage.IsMonoChrome,
                                                                null);
                    
            // When no image is produced, the side image keeps its previous content and an empty
            // string goes back to the target.
            if (newImg == null)
                return "";

            // The result is cast so it reaches the overload that matches its actual type.
            if (newImg is AnyGraphFigure)
                miElemDib.sideImg.SetImage(newImg as AnyGraphFigure);
            else
                miElemDib.sideImg.SetImage(newImg as Image);

            return value;
        }

        //---------------------------------------------------------
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        //---------------------------------------------------------
        public void updateLinkedObjects(ElemDibujo orgElemDib, ElemDibujo lnkdElemDib)
        {
            // orgElemDib: obtengo el item de visualización de referencia
            // lnkdElemDib: obtengo el item visualizado dependiente

            if (!(orgElemDib.elem.Parent is DrawingSurface))
                return;

            DrawingPage drPage = (orgElemDib.elem.Parent as DrawingSurface).drPage;

            FrameworkElement newElem = null;

            // A figure is rebuilt on the linked element's own surface from the original's
            // DefFigure. Any other element is treated as an Image and cloned.
            if (orgElemDib.elem is AnyGraphFigure)
            {
                lnkdElemDib.tipo_elem = orgElemDib.tipo_elem;
                ElemDibujo newFigureItem = new ElemDibujo(lnkdElemDib.mainEditor, 
                                                            orgElemDib.tipo_elem, 
                                                            (lnkdElemDib.elem.Parent as DrawingSurface).DrawNewAnyGraphFigure(
                                                            (orgElemDib.elem as AnyGraphFigure).DefFigure, 
                                                            (lnkdElemDib.elem.Parent as DrawingSurface).Background,
                                                            CYMEMEX_HMI_Converters.GetBrushFromString(lnkdElemDib.mainEditor.superBlockPagesList.ActiveBlockPage.GetListAvailableColors(PrgConst.ListColor.stroke, 0)),
                                                            lnkdElemDib.mainEditor.superBlockPagesList.ActiveBlockPage.IsMonoChrome));
                newElem = newFigureItem.elem;
            }
            else
            {
                lnkdElemDib.tipo_elem = Tool.imagen;
                newElem = new Image();
                CYMEMEX_Misc.CloneImage(orgElemDib.elem as Image, newElem as Image);
                GestionDibujos.UpdateScale(lnkdElemDib, false);
            }

            GestionDibujos.ReplaceElemAtCanvas(lnkdElemDib, newElem);   

            // Añado una posibilidad: Entre Imagen y AnyGraphFigure, la diferencia en comportamiento es que en el primer
            // caso no se redimensiona hasta el tamaño real al cambiar de imagen y en el segundo sí. Si antes de cambiar
            // la imagen, estaba seleccionada, este cambio de comportamiento me produce alteración en la forma de dibujar
            // las líneas de selección (antes 4 líneas, ahora 7). La primera vez de spés de selccionar la imagen, se altera
            // la imagen con el nuevo redimensionado. Al deseleccionar y darle al Editable para volver a seccionarlo, ya las
            // dibuja en el redimensionado correcto.
            // En cualquier caso, puede quedar mal.
            lnkdElemDib.mainEditor.CustomizeFrameworkElementAccesories(drPage.pageType, newElem, false);

            // Hago el updatelayout del último tramo del programa, puesto que para el cálculo de dimensiones de los AnyGraphFigure es necesario:
            GestionDibujos.UpdateScale(lnkdElemDib, false);
            // Layout is forced so that the new figure's actual size is known before the selection
            // is redrawn.
            lnkdElemDib.elem.UpdateLayout();

            // A selected element is reselected so the selector matches the replaced element's new
            // bounds.
            if (GestionDibujos.IsItemSelected(lnkdElemDib.elem))
            {
                lnkdElemDib.mainEditor.RemoveAllSelections(drPage, false);
                lnkdElemDib.mainEditor.AddItem2SelectionGroup(drPage.drSurface,
                                                        lnkdElemDib.elem,
                                                        Canvas.GetLeft(lnkdElemDib.elem),
                                                        Canvas.GetTop(lnkdElemDib.elem));
            }
        }
	} 

	//-------------------------------------------------------------------------------------------

    [ValueConversion(typeof(String), typeof(String))]
	public class Str2StrConverter : IValueConverter
	{
		//---------------------------------------------------------
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            Boolean bAnySVGActive = false;

            if (parameter != null)
            {
                try
                {
                    if (parameter is ElemDibujo)
                    {
                        ElemDibujo miElemDib = parameter as ElemDibujo;

                        // With the editor disabled, nothing propagates and the value passes
                        // straight through.
                        if (!miElemDib.mainEditor.EditorEnabled)
                            return value;

                        if (miElemDib.positionConf == null)
                            // El elemento NO está enlazado con nadie. Por tanto, le afecta el nuevo Texto en exclusiva:
                            ProcessObj(value, parameter);
                        else
                        {
                            //////////////////////////////////////////////////////////////////////////////////////
                            // En esta parte hay que adelantarse a saber si es necesario lanzar la actualización
                            // del posicionador de referencia para que:
                            // - Si no está cargado su SVG, se abre el SVG y se actualiza su drawingPage.
                            // - El resto de elementos enlazados se actualizarán en el evento OnBindingPlacedAtCanvasByUser así que los aviso a que no se actualicen
                            //	 a ellos mismos.
                            // - Además, debo procurar devolver el drawing de la pantalla principal que estuviera activo antes de abrir el SVG:

                            // Si la página de Referencia del Binding, NO está cargada, debo de abrirla y actualizarla, siempre que,
                            // el dataObject tenga alguna propiedad permitida para hacer el binding:
                            if (miElemDib.positionConf.positionPage != null)
                            {
                                if (!DrawingPageMngr.IsSVGLoaded(miElemDib.mainEditor, miElemDib.positionConf.positionPage.Id))
                                {
                                    SVG svgPositionPage = miElemDib.mainEditor.GetActivePage().Hmi.GetSVGByID(miElemDib.positionConf.positionPage.Id);

                                    if (miElemDib.mainEditor.FuncActivatePageinBlock(miElemDib.mainEditor.GetActiveBlockPage(), svgPositionPage, null))
                                        // En caso de que no haya estado activo el SVG destino, ordeno restaurar el SVG padre
                                        // despues de actualizar este SVG destino, por lo que devuelvo este flag:
                                        bAnySVGActive = true;
                                }
                            }

                            /////////////////////////////
                            // El primer elemento es el que he cambiado yo. Pero hay que propagarlo con respecto al
                            // universo en el que se enmarca, especificado por los elementos de este Binding. Puede
                            // ser que mi elemento sea de Referencia para posicionar otro, o que sea dependiente de otro
                            // (Lookup), o ambas cosas (al mismo tiempo),

                            /////////////////////////////
                            // Procesamiento:
                            ProcessObj(value, parameter);

                            /////////////////////////////
                            // Los 2º resto de enlazados
                            for (int i = 0; i < miElemDib.positionConf.lnkElemDib.Count; i++)
                                ProcessObj(value, miElemDib.positionConf.lnkElemDib[i]);

                            // Procesamiento:
                            if (bAnySVGActive)
                                miElemDib.mainEditor.FuncActivatePageinBlock(miElemDib.mainEditor.GetActiveBlockPage(), miElemDib.homeSVG, null);
                        }
                    }
                    else
                        value = ProcessObj(value, parameter);
                }
                catch
                {
                    // Any exception returns the value unchanged. When a page was activated, it is
                    // not restored.
                    return value;
                }
            }

            return value;
        }

        //---------------------------------------------------------
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        //---------------------------------------------------------
        public object ProcessObj(object value, object parameter)
        {
            // En función del parámetro que me han enviado, tendré que hacer una cosa u otra:

            // Tipo 0: Un DrawingElement:
            if (parameter is ElemDibujo)
            {
                ElemDibujo miElemDib = parameter as ElemDibujo;

                // Gestiono el caso del sideImage:
                GestionDibujos.SyncSideImg2TextXPos(miElemDib, value.ToString());

                return value;
            }

            // Tipo 1: Un elemento EditableTextBlock:
            if (parameter is EditableTextBlock)
            {
                EditableTextBlock etb = parameter as EditableTextBlock;

                // Text longer than MaxLength is cut. For example, "ABCDEFGH" with MaxLength 5
                // becomes "ABCDE". The converter still returns the full original value.
                if (value.ToString().Length > etb.MaxLength)
                    etb.Text = value.ToString().Substring(0, etb.MaxLength);
                else
                    etb.Text = value.ToString();

                return value;
            }

            if (parameter is ExtendedTextBlock)
            {
                ExtendedTextBlock ebt = parameter as ExtendedTextBlock;

                // Si es una atribución impuesta por mi, cancelo este procedimiento, ya que
                // solo me interesa reflejar en el atributo de la clase los cambios que se realizan por
                // ingenieros y no los que yo realice en esta función.
                if (!ebt.bindingStat)
                    return ebt.Text;

                // MaxChars is used as the length, so a negative value throws. The outer catch in
                // Convert then returns the value unchanged.
                if (value.ToString().Length > ebt.MaxChars)
                    value = value.ToString().Substring(0, ebt.MaxChars);
                else
                    value = value.ToString();

                return value;
            }

            // Tipo 2: TextBlocks:
            if (parameter is TextBlock)
            {
                TextBlock txtblck = parameter as TextBlock;

                // Ahora dejo Tag como multitipo, por lo que tengo que comprobar que es un entero:

                int maxChars = value.ToString().Length;

                if (txtblck.Tag is System.Int32)
                    maxChars = (int)txtblck.Tag;

                if (value.ToString().Length > maxChars)
                    txtblck.Text = value.ToString().Substring(0, maxChars);
                else
                    txtblck.Text = value.ToString();

                return value;
            }

            //
            //Tipo 3: List ==> Caso IED. Aprovecho la petición de cambio en el attrib SIGLA PARA cambiar en el item
            // actual => LNodes_LNodeType = SIGLA
            if (parameter is List<object>)
            {
                List<object> lstParam = parameter as List<object>;

                Boolean bNoCapitalizacion = false;

                // Cuando en el HEADER de xy atributo (1º elemento), cambien su longitud, (2º elemento), modifico el contenido del
                // 3º elemento (attrib) (localizado mediante ref en 1º elemento).
                int? iPoslong = new int?(-1);
                // Holding either Shift key skips the prefix check entirely. The value is then
                // pushed to every non-Attrib, non-HMIDataObject entry of the list.
                if (!Keyboard.IsKeyDown(Key.LeftShift) && (!Keyboard.IsKeyDown(Key.RightShift))) // fuerzo que no esté activo la tecla shift
                    if (lstParam.Count == 4) // se cumplen el número de parámetros 
                        if (lstParam[0] is Attrib && lstParam[1] is int && lstParam[3] is EditableTextBlock) // son del tipo esperado
                            // Si ha cambiado la longitud de una propiedad del Header
                            try
                            {
                                iPoslong = (int)lstParam[1];
                                String pstrSource = "";
                                String pstrDest = "";
                                String pref = "";

                                // Apertura de las 2 cadenas que serán comparadas
                                if ((lstParam[0] as Attrib).Value != null)
                                    pstrSource = (lstParam[0] as Attrib).Value.ToString();

                                if ((lstParam[0] as Attrib).Old_value != null) // Es un string
                                {
                                    String psrt = (lstParam[0] as Attrib).Old_value.ToString();
                                    Object obj = DataOperators.GetReferencedElement(psrt, lstParam[0] as Attrib, false, true);
                                    if (obj != null)
                                        pref = (obj as Item).Desc;
                                }

                                pstrDest = (lstParam[3] as EditableTextBlock).Text;

                                // Only the first iPoslong characters are compared, so a change
                                // past that prefix does not block propagation. A negative iPoslong
                                // or a non-Item reference throws here, and the empty catch then
                                // leaves capitalisation on.
                                if (String.Compare(pstrDest, 0, pref, 0, (int)iPoslong) != 0)
                                {
                                    bNoCapitalizacion = true;
                                }
                            }
                            catch
                            {
                            }

                // Paso a la edición de los atributos. Cada 3 elementos tiene que hacer una modificación del
                // Attrib.

                if (!bNoCapitalizacion)
                {
                    // Each entry is processed recursively with the same value. An
                    // EditableTextBlock or TextBlock in the list is truncated to its own limit,
                    // and a nested list repeats this logic.
                    for (int i = 0; i < lstParam.Count; i++)
                    {
                        // En lugar de usar TwoWay usaré este tipo de binding, más manual y con efecto de cadena.
                        // Capitalizo a la nueva longitud seleccionada para la propiedad SIGLA del header.
                        if (!(lstParam[i] is Attrib) && !(lstParam[i] is HMIDataObject))
                            ProcessObj(value, lstParam[i]);
                    }
                }

                return value;
            }

            return value;
        }
	}

	//-------------------------------------------------------------------------------------------

    [ValueConversion(typeof(String), typeof(String))]
	public class StrImage2StrConverter : IValueConverter
	{
		//---------------------------------------------------------
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // The parameter must be an ElemDibujo, otherwise this throws.
            if (!(parameter as ElemDibujo).mainEditor.EditorEnabled)
                return value;

                return Process(value as String, parameter as ElemDibujo);
		}

        //---------------------------------------------------------
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        //---------------------------------------------------------
        public Object Process(Object value, ElemDibujo miElemDib)
        {
            Boolean bAnySVGActive = false;

            ////////////////////////////////////////////////
            // Gestión del elemento a actualizar:
            if (String.IsNullOrEmpty(value as String))
                return "";

            //////////////////////////////////////////////////////////////////////////
            // 1º: this is always required:

            if (miElemDib.positionConf == null)
            {
                // An image that cannot be found leaves the element as it was and returns an empty
                // string, so the reference data keeps its previous value.
                if (!UpdateElemDibujoRep(miElemDib, value.ToString()))
                    return "";
            }
            else
            {
                //////////////////////////////////////////////////////////////////////////////////////
                // En esta parte hay que adelantarse a saber si es necesario lanzar la actualización
                // del posicionador de referencia para que:
                // - Si no está cargado su SVG, se abre el SVG y se actualiza su drawingPage.
                // - El resto de elementos enlazados se actualizarán en el evento OnBindingPlacedAtCanvasByUser así que los aviso a que no se actualicen
                //	 a ellos mismos.
                // - Además, debo procurar devolver el drawing de la pantalla principal que estuviera activo antes de abrir el SVG:

                // Si la página de Referencia del Binding, NO está cargada, debo de abrirla y actualizarla, siempre que,
                // el dataObject tenga alguna propiedad permitida para hacer el binding:
                if (miElemDib.positionConf.positionPage != null)
                {
                    if (!DrawingPageMngr.IsSVGLoaded(miElemDib.mainEditor, miElemDib.positionConf.positionPage.Id))
                    {
                        SVG svgPositionPage = miElemDib.mainEditor.GetActivePage().Hmi.GetSVGByID(miElemDib.positionConf.positionPage.Id);

                        if (miElemDib.mainEditor.FuncActivatePageinBlock(miElemDib.mainEditor.GetActiveBlockPage(), svgPositionPage, null))
                            // En caso de que no haya estado activo el SVG destino, ordeno restaurar el SVG padre
                            // despues de actualizar este SVG destino, por lo que devuelvo este flag:
                            bAnySVGActive = true;
                    }
                }

                /////////////////////////////
                // 2º El primer enlazado al Data Object
                if (miElemDib.positionConf.refElemDib != null)
                {
                    // When the reference element fails, the home page is restored and the method
                    // returns before the linked copies are touched.
                    if (!UpdateElemDibujoRep(miElemDib.positionConf.refElemDib, value.ToString()))
                    {
                        if (bAnySVGActive)
                            miElemDib.mainEditor.FuncActivatePageinBlock(miElemDib.mainEditor.GetActiveBlockPage(), miElemDib.homeSVG, null);
                        return "";
                    }
                }

                /////////////////////////////
                // 3º Los enlazados
                if (miElemDib.positionConf.lnkElemDib != null)
                    if (miElemDib.positionConf.lnkElemDib.Count > 0)
                    {
                        // Failures on linked copies are ignored, and the loop goes on with the
                        // rest.
                        for (int i = 0; i < miElemDib.positionConf.lnkElemDib.Count; i++)
                            UpdateElemDibujoRep(miElemDib.positionConf.lnkElemDib[i], value.ToString());
                    }

                ///////////////////////////////////////////////////
                // 4º Si fué necesario, restauro el SVG padre:

                if (bAnySVGActive)
                    miElemDib.mainEditor.FuncActivatePageinBlock(miElemDib.mainEditor.GetActiveBlockPage(), miElemDib.homeSVG, null);
            }

            return value;
        }

        //---------------------------------------------------------
        private Boolean UpdateElemDibujoRep(ElemDibujo orgElemDib, String newVal)
        {
            // The parent must be a DrawingSurface. A null parent throws here.
            FrameworkElement newElem = CYMEMEX_ImgMngr.GetFrameworkElementFromRef(newVal, 
                                                                              (orgElemDib.elem.Parent as DrawingSurface).Background,
                                                                              CYMEMEX_HMI_Converters.GetBrushFromString(orgElemDib.mainEditor.superBlockPagesList.ActiveBlockPage.GetListAvailableColors(PrgConst.ListColor.stroke, 0)),
                                                                              orgElemDib.mainEditor.superBlockPagesList.ActiveBlockPage.IsMonoChrome,
                                                                              null);

		    //////////////////////////////////////////////////////////////////////////////////////////
		    // Si no existe la imagen pedida, entonces no se actualiza, para que el dato que se emplea de
		    // referencial, se mantega.
		    if (newElem == null)
                return false;

            //////////////////////////////////////////////////////
            // Según el tipo de imagen que me hayan mandado, debo
            // también actualizar el tipo:

            if (newElem is AnyGraphFigure)
            {
                // A figure loaded from an SVG file becomes a compound symbol, and any other figure
                // becomes a simple one.
                if (CYMEMEX_HMI_ImgMngr.IsSVGFile(newVal))
                    orgElemDib.tipo_elem = Tool.symbolCompound;
                else
                    orgElemDib.tipo_elem = Tool.symbolSimple;
            }
            else
                orgElemDib.tipo_elem = Tool.imagen;

            // tipo_elem is set before the replacement so that the accessories and scale code see
            // the new kind.
            replaceElement((orgElemDib.elem.Parent as DrawingSurface).drPage, orgElemDib, newElem);

            return true;
        }

        //---------------------------------------------------------
        public void replaceElement(DrawingPage drPage, ElemDibujo elemDib, FrameworkElement frameworkElem)
        {
            GestionDibujos.ReplaceElemAtCanvas(elemDib, frameworkElem);

            elemDib.mainEditor.CustomizeFrameworkElementAccesories(drPage.pageType, frameworkElem, false);
            PosMngr.UpdateElemDibujoVisibilityAtDrawingPage(drPage, elemDib);

            GestionDibujos.UpdateScale(elemDib, false);
            // Necesario porque al descargarlos y recargarlos de nuevo crea problemas
            // al acceder a sus Actualsize, con lo que la línea base que me sale es la altura
            // actual antes de cargar no la altura correcta cuando el svg queda cargado, tal y comos se aprecia en el log de errores:
            elemDib.elem.UpdateLayout();

            if (GestionDibujos.IsItemSelected(elemDib.elem))
            {
                elemDib.mainEditor.RemoveAllSelections(drPage, false);
                elemDib.mainEditor.AddItem2SelectionGroup(drPage.drSurface,
                                                        elemDib.elem,
                                                        Canvas.GetLeft(elemDib.elem),
                                                        Canvas.GetTop(elemDib.elem));
            }
        
        }

	}       
        
	//-------------------------------------------------------------------------------------------

    [ValueConversion(typeof(String), typeof(String))]
	public class Str2OrientationConverter : IValueConverter
	{
		//---------------------------------------------------------
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            // An empty value returns early, before the parameter is cast.
            if (String.IsNullOrEmpty(value as String))
                return "";

            if (!(parameter as ElemDibujo).mainEditor.EditorEnabled)
                return value;

            ElemDibujo miElemDib = parameter as ElemDibujo;

            //////////////////////////////////////////////////////
            // Cambio de Ángulo en función del parámetro que me llegue

            if (!ChangeOrientation(miElemDib, value))
                return "";

            //////////////////////////////////////////////////////////////////////////
            // 2º: las líneas enlazadas:
            if (miElemDib.positionConf != null)
            {
                // Each linked copy is reoriented independently, and its result is ignored.
                for (int i = 0; i < miElemDib.positionConf.lnkElemDib.Count; i++)
                    updateLinkedObjects(miElemDib.positionConf.lnkElemDib[i], value);
            }

            // Añado este update que faltaba a raiz de añadir el código de las 4 lineas.
            // Tengo que volver  a redibujar el selector por si estuviera seleccionado, puesto que su actualización no se realiza
            // de forma automática al ser añadida la línea que enarca.
            if (miElemDib.mainEditor.IsAnyItemSelected())
                miElemDib.mainEditor.UpdateSelector(0, new Point(Canvas.GetLeft(miElemDib.elem), Canvas.GetTop(miElemDib.elem)), new Size(miElemDib.elem.Width, miElemDib.elem.Height));

            return value.ToString();
        }
    
        //---------------------------------------------------------
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }

        //---------------------------------------------------------
        public void updateLinkedObjects(ElemDibujo lnkdElemDib, object value)
        {
            ChangeOrientation(lnkdElemDib, value);
        }    

        //---------------------------------------------------------
        public bool ChangeOrientation(ElemDibujo ElemDib, object value)
        {
            if (!(ElemDib.elem.Parent is DrawingSurface))
                return false;

            DrawingPage drPage = (ElemDib.elem.Parent as DrawingSurface).drPage;

            /////////////////////////////////////////////////////////
            // 1º: El elemento origen del evento de cambio:

            switch (ElemDib.tipo_elem)
            {
                case Tool.rectangulo:
                    // No hay nada que hacer.
                    Rectangle rect = ElemDib.elem as Rectangle;
                    break;
                case Tool.elipse:
                    break;
                case Tool.linea:
                    ChangeLineOrientation(ElemDib.elem as Line, value);
                    
                    // Indico que se ha realizado un cambio en este SVG por el cambio de orientación del Line
                    drPage.isModified = true;
                    break;
                default:
                    return false;
            }

            return true;
        }
		
        //---------------------------------------------------------
        private void ChangeLineOrientation(Line lin, object value)
        {
            // Any value other than the exact string "0" makes the line vertical. The length moves
            // across: for a line from (10,10) to (10,40), "0" gives (10,10) to (40,10). The offset
            // is signed, so a line drawn upward turns into one drawn leftward.
            if (value.ToString() == "0")
            {
                // Gestiono primero que la línea sea Y2 !=Y1:
                if (lin.Y2 != lin.Y1)
                    lin.X2 = lin.X1 + (lin.Y2 - lin.Y1);

                // Pongo Y1 a Y2
                lin.Y2 = lin.Y1;
            }
            else
            {
                // This mirrors the horizontal case. For a line from (10,10) to (40,10), the
                // vertical branch gives (10,10) to (10,40). The start point X1,Y1 never moves.
                if (lin.X2 != lin.X1)
                    lin.Y2 = lin.Y1 + (lin.X2 - lin.X1);

                // Pongo X1 a X2
                lin.X2 = lin.X1;
            }
        }
	}                       
	//-------------------------------------------------------------------------------------------

    [ValueConversion(typeof(String), typeof(String))]
	public class Str2LinkConverter : IValueConverter
	{
        //---------------------------------------------------------
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			IED mIED = null;  
			// Si no me han proocurado nunca una IED, lo normal es que no quepan Binding del
			// tipo TwoWay ya que no existirá ninguna ObjectReference o si existieran, no las
			// podría hacer referencia.

            if (String.IsNullOrEmpty(value as String))
                return "";

            if (!(parameter as ElemDibujo).mainEditor.EditorEnabled)
                return value;

            ElemDibujo miElemDib = parameter as ElemDibujo;

			// When no page links to the home SVG, the linked ID attribute is cleared and the user
			// is told before anything is resolved.
			if (miElemDib.homeSVG.linkingPagesList.Count == 0)
			{
                miElemDib.dataObject.SetAttribValueByName(Constants.TagAttrib_linkedID, "");
				Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,
								UITextLookupConverter.Traduccion("MsgForReferencePositionMustBeLinkedToSLD"),
								UITextLookupConverter.Traduccion("Information"),
                                MessageBoxButton.OK);

				// Aqui devolver aviso cancelando la actualización,
				// para devolver elemento al destino:
				value = string.Empty;
				return "";
			}

			////////////////////////////////////////////////////////////
			// Intento devolver una IED elegible por modificación del DO enlzado
			if (miElemDib.elem != null)
			    if (miElemDib.elem.Parent != null)
				    if (miElemDib.elem.Parent is DrawingSurface)
				    {
					    DrawingSurface ds = miElemDib.elem.Parent as DrawingSurface;
					    if (ds.drPage != null)
						    if (ds.drPage.Svg != null)
							    mIED = ds.drPage.Svg.getIED();					
				    }

			////////////////////////////////////////////////////////////
            // This is the one
            object obj = DataOperators.GetReferencedElement(value.ToString(), mIED, false, true);

			////////////////////////////////////////////////////////////
			//If we've got a valid result...
            if ((obj != null) && (obj is HMIDataObject))
			{
                // Si BusBarRef, Pongo el label del DataObject de ref al Data Object enlazado, que es el que se presenta en pantalla para una referencia:
                HMIDataObject hmiDO = obj as HMIDataObject;
                // The referenced object's Label is copied onto this element's Label only when both
                // attributes exist and the source has a value.
                Attrib refAttrib = (Attrib)HMIDataObjMngr.GetAttribByName(hmiDO, "Label");
                Attrib linkedAttrib = (Attrib)HMIDataObjMngr.GetAttribByName(miElemDib.dataObject, "Label");

                if (refAttrib != null && linkedAttrib != null)
                    if (refAttrib.Value != null)
                        linkedAttrib.Value = refAttrib.Value.ToString();

                // Para el caso de una barra, recupero el colores algo especiales
                if (GestionDibujos.IsBusBarRefDataObject(miElemDib.elem))
                {
                    Attrib colorAttribute = (Attrib)HMIDataObjMngr.GetAttribByName(hmiDO, "Color_PresTension");

                    if (colorAttribute != null)
                    {
                        // Actualizo el color normal de la barra:
                        if (miElemDib.elem is Line)
                        {
                            (miElemDib.elem as Line).Stroke = CYMEMEX_HMI_Converters.GetBrushFromString(colorAttribute.Value.ToString());
                            // Both the stroke of the drawn line and the linked SVG get the same
                            // colour string.
                            SVGManager.SetColorInSVG(miElemDib.linkedEBD, colorAttribute.Value.ToString(), Constants.ColorOpts.foreGroundColor.ToString());
                        }
                    }

                    // The background and foreground label colours of the referenced bus bar are
                    // each pushed to its linked pages. This needs hmiDO.linkedElemDib to be an
                    // ElemDibujo with a label.
                    PosMngr.UpdateBusBarLabelColorsAtLinkedPages(miElemDib.mainEditor, (hmiDO.Parent as SVG), value as String, (
                        hmiDO.linkedElemDib as ElemDibujo).elemLabel.Background.ToString(), Constants.ColorOpts.backGroundColor);

                    PosMngr.UpdateBusBarLabelColorsAtLinkedPages(miElemDib.mainEditor, (hmiDO.Parent as SVG), value as String, (
                        hmiDO.linkedElemDib as ElemDibujo).elemLabel.Foreground.ToString(), Constants.ColorOpts.foreGroundColor);
                }
			} 
            
            return value.ToString();
        }

        //---------------------------------------------------------
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
	}
}
