namespace CYMEMEX.DrameNia.Editor
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
	using System.Windows.Shapes;
	using System.Linq;
	using System.ComponentModel;
	using Cymemex.Common.CentralError;
	using System.Windows.Data;
	using CYMEMEX.DrameNia.Editor;
	using Microsoft.Practices.Unity;
	using Cymemex.Common.ICFDataManager.Operators;
	using Cymemex.Common.ICFDataManager.Models;
	using Microsoft.Practices.Prism.Events;
	using Cymemex.Common.ResourceLibrary;
	
	using Cymemex.Common.ResourceLibrary.SVG;


	public partial class EditorConsola : UserControl
	{
		#region Creation of Representations on Canvas

		/// <summary>
		/// Creates a new ElemtDib with the first representation specified by the user
		/// It doesn't matter if the element or not binding with DataObjets, is the 
		/// first time that the element is created
		/// </summary>
		/// <param name="drPage"></param>
		/// <param name="repType"></param>
		/// <param name="defRep"></param>
		/// <returns></returns>
		private ElemDibujo AssignFirstRep(DrawingPage drPage, BasicRep repType, FrameworkElement defRep)
		{
			ElemDibujo element;

			switch (repType)
			{
				case BasicRep.text:
					element = new ElemDibujo(this, Tool.ETextBlock, defRep as ExtendedTextBlock);
					element.mainEditor.UpdateExtendedTextBlockWithSelections(defRep as ExtendedTextBlock);
					return element;

				case BasicRep.barra:
					double p;
					Line ln = new Line();
					ln.Y2 = p = 0.0;
					ln.Y1 = p;
					ln.X1 = p;
					ln.X2 = 200.0;
					ln.Fill = Brushes.Yellow;
					ln.Stroke = Brushes.Yellow;

					// Position pages draw busbars twice as thick as single-line pages (8 against
					// 4). Lines below use 6 and 3, so a busbar stays thicker than a line on either
					// kind of page.
					if (drPage.isPosition)
						ln.StrokeThickness = 8.0;
					else
						ln.StrokeThickness = 4.0;

					element = new ElemDibujo(this, Tool.ASingleLine, ln);
					return element;

				case BasicRep.line:
					double p2;
					Line ln2 = new Line();
					ln2.Y2 = p2 = 0.0;
					ln2.Y1 = p2;
					ln2.X1 = p2;
					ln2.X2 = 200.0;
					ln2.Fill = Brushes.Yellow;
					ln2.Stroke = Brushes.Yellow;

					if (drPage.isPosition)
						ln2.StrokeThickness = 6.0;
					else
						ln2.StrokeThickness = 3.0;

					element = new ElemDibujo(this, Tool.ASingleLine, ln2);
					return element;

				case BasicRep.svg:
					break;
				case BasicRep.image:
					break;
				case BasicRep.rectangle:
					return new ElemDibujo(this, Tool.ARectangle, defRep);
				case BasicRep.ellipse:
					return new ElemDibujo(this, Tool.AnEllipse, defRep);

				default:
					return null;
			}

			// Only the svg and image cases reach this line. defRep must be non-null and its Tag
			// must hold an ElemDibujo, or this throws NullReferenceException.
			element = new ElemDibujo(this, (defRep.Tag as ElemDibujo).tipo_elem, defRep);

			return element;
		}

		/// <summary>
		/// Adds the representation to the Active surface on the position specified
		/// It doesn't matter if the element or not binding with DataObjets. is the 
		/// first time that the element is added to the canvas
		/// </summary>
		/// <param name="drPage"></param>
		/// <param name="elemDib"></param>
		/// <param name="defRep"></param>
		/// <returns></returns>
		private void AddFirstRep2Canvas(DrawingPage drPage, ElemDibujo elemDib, DrawingSurface drS, System.Windows.Point posPoint)
		{
			// Adding an element a second time would throw in WPF, so an element that is already on
			// this surface is left where it is and keeps its scale.
			if (!drS.Children.Contains(elemDib.elem))
			{
				drS.Children.Add(elemDib.elem);
                Canvas.SetLeft(elemDib.elem, posPoint.X);
                Canvas.SetTop(elemDib.elem, posPoint.Y);
				Canvas.SetZIndex(elemDib.elem, HMIDataObjMngr.GetZIndex(elemDib.dataObject));
				// The layout pass is forced so that ActualWidth and ActualHeight, which are read
				// below, already hold the measured size. Without it they are still 0 and the
				// element would be fixed at zero size.
				this.UpdateLayout();
				ScreenDef SLD = drPage.ObtenPageDef();
				switch (elemDib.tipo_elem)
				{
					case Tool.AMapAmericas:
						if (SLD != null)
							elemDib.escala = SLD.GetPageDefImageScale(drPage.pageSubType);
						else
							elemDib.escala = 1;

						(elemDib.elem as Image).Width = (elemDib.elem as Image).ActualWidth * elemDib.escalaX;
						(elemDib.elem as Image).Height = (elemDib.elem as Image).ActualHeight * elemDib.escalaY;
						break;
					case Tool.ETextBlock:
						// Font scale defaults to 1 on both axes when there is no page definition.
						double x = 1, y = 1;
						if (SLD != null)
						{
							SLD.GetFontScale(drPage.Svg, ref x, ref y);
							elemDib.escalaX = x;
							elemDib.escalaY = y;
						}
						ExtendedTextBlock ETB = (elemDib.elem as ExtendedTextBlock);
						// The text block is frozen at its measured size. For example, if it
						// measures 120 by 18, it keeps 120 by 18 even if its text later gets
						// longer.
						ETB.Width = ETB.ActualWidth;
						ETB.Height = ETB.ActualHeight;
						break;
				}
			}
		}

		#endregion

		#region Binding Funcs
		
		/// <summary>
		/// This method check each of the Children which are Visible and comparates with checked.
		/// If there are one, the front representation will change to visible. On the other hand, 
		/// if the previous representation (checked) has another representation between the first 
		/// different representation and the current representation that isn't show, the Current
		/// Representation will be to hidden.
		/// </summary>
		/// <param name="senderObj"></param>
		/// <param name="e"></param>
		private void cbUpdateViewOfThisElement(object sender, RoutedEventArgs e)
		{
			MenuItem senderObj = sender as MenuItem;
			DrawingPage pagActive = GetActivePage();
			if (senderObj.Tag is ElemDibujo)
			{
				ElemDibujo elemDib = senderObj.Tag as ElemDibujo;

				FrameworkElement elem = elemDib.elem;
				HMIDataObject hmiDataObj = GestionDibujos.GetDataObject(elem);
				if (hmiDataObj != null)
					UpdateViewOfThisObjectElement(hmiDataObj);
			}
		}

		/// <summary>
		///  This method check each of the Children which are Visible and comparates with checked.
        ///  If there are one, the front representation will change to visible. On the other hand, 
        ///  if the previous representation (checked) has another representation between the first 
        ///  different representation and the current representation that isn't show, the Current
        ///  Representation will be to hidden.
		/// </summary>
		/// <param name="hmiDataObj"> HMIDataObject owner of the representations</param>
		public void UpdateViewOfThisObjectElement(HMIDataObject HMIDataObj)
		{
			ElemDibujo unifiedElemDib = HMIDataObj.linkedElemDib as ElemDibujo;
			// An element without a position configuration is updated on its own. Otherwise the
			// reference element and every linked element are updated, since each of them may sit
			// on a different page.
			if (unifiedElemDib.positionConf == null)
				UpdateViewOfObjectElement(unifiedElemDib, HMIDataObj.isFullyConfig);
			else
			{
				if (unifiedElemDib.positionConf.refElemDib != null)
					UpdateViewOfObjectElement(unifiedElemDib.positionConf.refElemDib, HMIDataObj.isFullyConfig);

				for (int i = 0; i < unifiedElemDib.positionConf.lnkElemDib.Count; i++)
					UpdateViewOfObjectElement(unifiedElemDib.positionConf.lnkElemDib[i], HMIDataObj.isFullyConfig);
			}
		}

		/// <summary>
		///  This method check each of the Children which are Visible and comparates with checked.
        ///  If there are one, the front representation will change to visible. On the other hand, 
        ///  if the previous representation (checked) has another representation between the first 
        ///  different representation and the current representation that isn't show, the Current
        ///  Representation will be to hidden.
		/// </summary>
		/// <param name="ed">ElemDibujo owner of the representation</param>
		/// <param name="fullyConfig">Version is fully configured or not</param>
		public void UpdateViewOfObjectElement(ElemDibujo ed, bool fullyConfig)
		{
			try
			{
				// The indicator is hidden first, so it ends up visible only when one of the
				// branches below turns it back on.
				GestionDibujos.ShowIndicator(ed, false);
				if (ed.elem.Parent != null)
				{
					if (ed.elem.Parent is DrawingSurface)
					{
						DrawingPage drPage = (ed.elem.Parent as DrawingSurface).drPage;

						// An element that belongs to a position configuration but is not shown on
						// this kind of page (position or single-line) is skipped. Its indicator
						// stays hidden, because of the ShowIndicator(false) call above.
						if ((ed.positionConf != null)
							&& ((drPage.isPosition && !ed.positionConf.OnPosition) || (!drPage.isPosition && !ed.positionConf.OnSLD)))
							return;
						

						if (!fullyConfig)
						{
							if (ed.positionConf == null)
								GestionDibujos.ShowIndicator(ed, true);
							else
							{
								if (drPage.isPosition)
								{
									if (ed.positionConf.OnPosition)
										GestionDibujos.ShowIndicator(ed, true);
								}
								else
								{
									if (ed.positionConf.OnSLD)
										GestionDibujos.ShowIndicator(ed, true);
								}
							}
						}
						// The page-level switch overrides the per-element decision above: with
						// warning icons turned off, the indicator is hidden even for a version
						// that is not fully configured.
						if (!(ed.elem.Parent as DrawingSurface).drPage.parentTabPage.WarningIconsActive)
							ed.warningIndic.Visibility = Visibility.Hidden;
					}
				}
			}
			catch
			{ }
		}

		/// <summary>
		/// This method create the Bindings for each representation related with the DataObject
		/// </summary>
		/// <param name="dataObj">DataOBject assigned to element - The elements has following bindings:
		/// <list type="number">
		/// <item><description> DataObject with stereotype tBUTTON*, the Elemdibujo.elem element has bindings: dataObj.Value -> elemDib.elem</description></item>
		/// <item><description> DataObject with stereotype tBUSBAR, the Elemdibujo.elem element has bindings: dataObj.linkedID -> elemDib.elem and dataObj.Color_Presentation -> elemDib.elem</description></item>
		/// <item><description> If the representation attribute is a reference, changes are binded to the referenced element</description></item>
		/// <item><description> In the other cases dataObj.Representation -> elemDib.elem</description></item>
		/// </list> </param>
		/// <param name="elemDib">ElemDibujo owner of the representation</param>
		public void CreateElementAvatarBindings(HMIDataObject dataObj, ElemDibujo elemDib, bool clonningPos = false)
		{
			if (HMIDataObjMngr.TestStereotype("tBUTTONFromSldToSld", dataObj.Stereotype))
			{
				CreateButtontBindings(elemDib, dataObj, Constants.TagAttrib_linkedID);
			}
			else if (HMIDataObjMngr.TestStereotype("tBUTTONSld", dataObj.Stereotype))
			{
				CreateButtontBindings(elemDib, dataObj, Constants.TagAttrib_linkedID);
			}
			else if (HMIDataObjMngr.TestStereotype("tBUTTONLed", dataObj.Stereotype))
			{
				CreateButtontBindings(elemDib, dataObj, Constants.TagAttrib_linkedID);
			}
			else if (HMIDataObjMngr.TestStereotype("tBUTTONPos", dataObj.Stereotype))
			{
				// When a position button is being cloned, no bindings are created here, so the
				// clone gets neither its label nor its visibility binding from this call.
				if (!clonningPos)
				{
					CreateButtontBindings(elemDib, dataObj, Constants.TagAttrib_linkedID);
					CreateVisibilityButtonBindings(elemDib, dataObj, PrgDef.TagAttrib_posOptions);
				}
			}
			else if (HMIDataObjMngr.TestStereotype("tLINE", dataObj.Stereotype))
			{
				CreateOrientationBinding(elemDib, dataObj);
				CreateColorPresentationBinding(elemDib, dataObj, "Color_PresTension", Constants.ColorOpts.LineStroke);
			}
			else if (HMIDataObjMngr.TestStereotype("tBUSBAR", dataObj.Stereotype))
			{
				CreateColorPresentationBinding(elemDib, dataObj, "Color_PresTension", Constants.ColorOpts.LineStroke);
			}
			else if (HMIDataObjMngr.TestStereotype("tBUSBARREF", dataObj.Stereotype))
			{
				CreateLink2BarPresentationBinding(elemDib, dataObj);
			}
			else
			{
				string repString = HMIDataObjMngr.GetRepresentationString(dataObj);
				if (0 == String.Compare(repString, "Rectangle", true))
				{
					CreateColorPresentationBinding(elemDib, dataObj, "Color", Constants.ColorOpts.Stroke);
				}
				else if (0 == String.Compare(repString, "Ellipse", true))
				{
					CreateColorPresentationBinding(elemDib, dataObj, "Color", Constants.ColorOpts.Fill);
				}
				else
				{
					// Every pass through this branch subscribes the handler again. Calling this
					// twice for the same object makes dataObj_PropertyChanged run twice per
					// change.
					dataObj.PropertyChanged += dataObj_PropertyChanged;
					object rep = HMIDataObjMngr.GetRepresentationAttrib(dataObj);
					if (rep != null)
					{
						string tp = null; string nm = null;
						if (rep is Attrib)
						{
							tp = (rep as Attrib).bType;
							nm = (rep as Attrib).Name;
						}
						CreateBinding2(dataObj, rep, elemDib, tp, nm);
					}
				}
			}
		}

		/// <summary>
		/// This method Create a two way binding between the representation and the object
		/// If the representation is a reference, the two way bindinf will between the atribute
		/// pointed by reference and the elem
		/// Only change the The Stereotypes: tString, tInt, tOnOff, tZone, tBool and tImage
		/// </summary>
		/// <param name="dataObj">Representation of </param>
		/// <param name="objRep"></param>
		/// <param name="elemDib"></param>
		/// <param name="type"></param>
		/// <param name="name"></param>
		private void CreateBinding2(HMIDataObject dataObj, object objRep, ElemDibujo elemDib, string type, string name)
		{
			
			if (objRep == null || elemDib == null)
				return;

			// This assumes objRep is an Attrib with a non-null Value, otherwise this line throws.
			string repStr = (objRep as Attrib).Value.ToString();
			// A reference value is not bound as text. Instead, the fill colour follows the
			// attribute the reference points to. If the reference cannot be resolved, no binding
			// is made.
			if (CYMEMEX_Utils.IsReference(repStr))//Is a reference
			{

				object repAtr = DataOperators.GetReferencedElement(repStr, dataObj, false, true);
				if (repAtr != null)
					CreateColorPresentationBinding(elemDib, dataObj, (repAtr as Attrib).Name, Constants.ColorOpts.Fill);//In this case the color changes when the referenced atrrib changes
			}
			else
			{
				// If the attribute is already bound, its old registration and the element's hidden
				// bindings are cleared first, so that rebinding does not leave two bindings
				// driving the same element.
				if (HMIDataObjMngr.IsAttribAlreadyBinded(dataObj, (objRep as Attrib).Name))
				{
					HMIDataObjMngr.RemoveAttrib2BindedList(dataObj, (objRep as Attrib).Name);
					RemoveElementBinding(elemDib);
				}
				HMIDataObjMngr.AddAttrib2BindedList(dataObj, (objRep as Attrib).Name);


                Binding bd = new Binding("Value");
				bd.Mode = BindingMode.OneWay;
				bd.Source = objRep;
				elemDib.avatarBindingList.Add(bd);
				SetConverterByType(bd, elemDib, type, name);

				// A Binding only evaluates while it is attached to a target. The hidden TextBlock
				// is that target, so the converter runs (with elemDib as its parameter) each time
				// Value changes. The dummy must stay in elemDib.dummy or the update stops.
				TextBlock dummy = new TextBlock();
				dummy.SetBinding(TextBlock.TextProperty, bd);
				elemDib.dummy.Add(dummy);
			}
		}

		/// <summary>
		/// This method Create a two way binding between the text button and the dataObject
		/// Only change the The Stereotypes: tString, tInt, tOnOff, tZone, tBool and tImage
		/// Important the binding must be one way. If it's needed a two ways binding it's needed
		/// to change the pasive object type of converters  (the pasive is elemDib.elem) - all of 
		/// this must be apply to the other bindings function here. 
		/// </summary>
		/// <param name="elemDib"></param>
		/// <param name="dataObj"></param>
		/// <param name="attrName"></param>
		private void CreateButtontBindings(ElemDibujo elemDib, HMIDataObject dataObj, string attrName)
		{
			if (dataObj != null)
			{
				Binding Linkbinding = new Binding("Value");
				Linkbinding.Converter = new Str2ButtonConverter();
				Linkbinding.ConverterParameter = elemDib.elem;
				Linkbinding.Mode = BindingMode.OneWay;
				Linkbinding.Source = HMIDataObjMngr.GetAttribByName(dataObj, attrName);
				(elemDib.elem as PassButton2Page).bindingLabel.SetBinding(TextBlock.TextProperty, Linkbinding);
			}
		}

		public void CreateVisibilityButtonBindings(ElemDibujo elemDib, HMIDataObject dataObj, string attrName)
		{
			if (dataObj != null)
			{
				Binding Linkbinding = new Binding("Value");
				Linkbinding.Converter = new Str2ButtonVisibilityConverter();
				Linkbinding.ConverterParameter = elemDib.elem;
				Linkbinding.Mode = BindingMode.OneWay;
				Linkbinding.Source = HMIDataObjMngr.GetAttribByName(dataObj, attrName);
				(elemDib.elem as PassButton2Page).bindingVisibility.SetBinding(TextBlock.TextProperty, Linkbinding);
			}
		}

		/// <summary>
		/// This method Create a two way binding between the element and the object
		/// Only change the The Stereotypes: tString, tInt, tOnOff, tZone, tBool and tImage
		/// </summary>
		/// <param name="elemDib"></param>
		/// <param name="dataObj"></param>
		/// <param name="attrName"></param>
		private void CreateETBBinding(ExtendedTextBlock etb, HMIDataObject hmiDO, string attrName)
		{
			if (etb == null || hmiDO == null || String.IsNullOrEmpty(attrName))
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(
					CentralConsoleAndErrorManager.ErrorType.Warning, CentralConsoleAndErrorManager.ErrorDetails.CompuOut, 
					"CreateETBBinding: parameters cannot be null", null);
				return;
			}
			// This is the only two-way binding here: edits to the text block are written back to
			// the attribute's Value.
			Binding Linkbinding = new Binding("Value");
			Linkbinding.Mode = BindingMode.TwoWay;
			Linkbinding.Source = HMIDataObjMngr.GetAttribByName(hmiDO, attrName);
			etb.SetBinding(TextBlock.TextProperty, Linkbinding);

		}
		
		#region Line
		/// <summary>
		/// Create a line orienation one way binding, The binding with following:
		/// bd has converter Str2OrientationConverter
		/// The converter needs the argument; elemDib.elem, for this reason the converter Parameter is elemDib.elem.
		/// The source of the binding is the orientation attrib, because bd need know when the stereotype change
		/// This binding has a dummy value too
		/// </summary>
		private void CreateOrientationBinding(ElemDibujo elemDib, HMIDataObject hmiDO)
		{
			Binding bd = new Binding("Value");
			bd.Mode = BindingMode.OneWay;
			bd.ConverterParameter = elemDib;
			bd.Converter = new Str2OrientationConverter();
			object at = HMIDataObjMngr.GetAttribByName(hmiDO, "orientation");
			bd.Source = at;

			// The TextBlock is never shown. It only hosts the binding, so Str2OrientationConverter
			// runs on every change of "orientation" and can reorient elemDib. Removing the dummy
			// stops the line from following the data.
			TextBlock dummy = new TextBlock();
			dummy.SetBinding(TextBlock.TextProperty, bd);
			elemDib.avatarBindingList.Add(bd);
			elemDib.dummy.Add(dummy);

		}
		#endregion
		
		/// <summary>
		/// This method Create a one way presentation color binding between the color presentation and the object
		/// The binding is for color, the stereoptype need to has presence; presence tension or Breaker indication
		/// </summary>
		public void CreateColorPresentationBinding(ElemDibujo elemDib, HMIDataObject hmiDO, string atrName, Constants.ColorOpts opts)
		{
			object at = HMIDataObjMngr.GetAttribByName(hmiDO, atrName);
			if (at == null)
			{
				CentralConsoleAndErrorManager.AddErrorDeveloper(
					CentralConsoleAndErrorManager.ErrorType.Warning, CentralConsoleAndErrorManager.ErrorDetails.CompuOut, 
					"CreateColorPresentationBinding: error getting Attrib name <" + atrName + ">", null);
				return;
			}
			Binding bd = new Binding("Value");
			bd.Source = at;
			bd.Mode = BindingMode.OneWay;
			// The parameter carries both the option name and the element, so a single converter
			// type can serve stroke, fill, line stroke and text foreground or background.
			bd.ConverterParameter = new InfoConverterParameter(opts.ToString(), elemDib);// holds information about what type of properties indication is going to be changed (stroke or fill)
			bd.Converter = new Color2SVGConverter();

			// Only the first option registered for a given attribute name is kept. A later call
			// with the same name and a different option does not replace it.
			if (!hmiDO.attrBindingList.ContainsKey(atrName))
				hmiDO.attrBindingList.Add(atrName, opts);

			// Each element type supports only some options. A combination not listed here (for
			// example Fill on a line) creates no binding at all, although the attribute is still
			// recorded in attrBindingList.
			switch (GestionDibujos.GetTipo(elemDib.elem))
			{
				case Tool.ARectangle:
					switch (opts)
					{
						case Constants.ColorOpts.Stroke:
							(elemDib.elem as Rectangle).SetBinding(Shape.StrokeProperty, bd);
							break;
						case Constants.ColorOpts.Fill:
							(elemDib.elem as Rectangle).SetBinding(Shape.FillProperty, bd);
							break;
					}
					break;
				case Tool.AnEllipse:
					switch (opts)
					{
						case Constants.ColorOpts.Stroke:
							(elemDib.elem as System.Windows.Shapes.Ellipse).SetBinding(Shape.StrokeProperty, bd);
							break;
						case Constants.ColorOpts.Fill:
							(elemDib.elem as System.Windows.Shapes.Ellipse).SetBinding(Shape.FillProperty, bd);
							break;
					}
					break;
				case Tool.ASingleLine:
					switch (opts)
					{
						case Constants.ColorOpts.LineStroke:
							(elemDib.elem as Line).SetBinding(Shape.StrokeProperty, bd);							
							break;
					}
					break;
				case Tool.ETextBlock:
					switch (opts)
					{
						case Constants.ColorOpts.Stroke:
							(elemDib.elem as ExtendedTextBlock).SetBinding(TextBlock.ForegroundProperty, bd);
							break;
						case Constants.ColorOpts.Fill:
							(elemDib.elem as ExtendedTextBlock).SetBinding(TextBlock.BackgroundProperty, bd);
							break;
					}
					break;
				default:
					// For element types with no matching brush property, the colour binding is
					// still hosted on a hidden TextBlock so Color2SVGConverter runs for every
					// change and can apply the colour to elemDib itself.
					TextBlock dummy = new TextBlock();
					dummy.SetBinding(TextBlock.TextProperty, bd);

					elemDib.avatarBindingList.Add(bd);
					elemDib.dummy.Add(dummy);
					break;

			}
		}
		

		/// <summary>
		/// This method Create a one way binding between the chain object and the elemDib.elem
		/// The binding has converter Str2LinkConverter (needs elemDib.dataObject.linked) and it's
		/// needed save a dummyTextBlock.
		/// </summary>
		private void CreateLink2BarPresentationBinding(ElemDibujo elemDib, HMIDataObject hmiDO)
		{
			Binding bd = new Binding("Value");
			bd.Mode = BindingMode.OneWay;
			bd.ConverterParameter = elemDib;
			bd.Converter = new Str2LinkConverter();
			object at = HMIDataObjMngr.GetAttribByName(hmiDO, Constants.TagAttrib_linkedID);
			bd.Source = at;

			// As with the orientation binding, the hidden TextBlock keeps the binding alive, so
			// Str2LinkConverter reacts to each change of the linked ID.
			TextBlock dummy = new TextBlock();
			dummy.SetBinding(TextBlock.TextProperty, bd);
			elemDib.avatarBindingList.Add(bd);
			elemDib.dummy.Add(dummy);
		}

		

		/// <summary>
		/// This method Look for the correct converter based on the bType or name of the DataObject and add 
		/// it to the binding. For the AnalogicalDecimal and SVG attributes there are specific converters,
		/// for any other atribute name the bType is checked. For the StrTextElement atributes there are
		/// a converter, for the atributes tImage there are other one.
		/// </summary>
		private void SetConverterByType(Binding bd, ElemDibujo elemDib, string type, string name)
		{
			// The parameter is set even when no converter is chosen. A type that matches no rule
			// gets a binding that passes Value through unchanged.
			bd.ConverterParameter = elemDib;
			if (!String.IsNullOrEmpty(name))
			{
                // The attribute name is checked before the bType, so "AnalogDecimals" and "SVG"
                // win over any type-based choice.
                if (String.Compare(name, "AnalogDecimals", true) == 0)
				{
					bd.Converter = new StrDec2StrConverter();
					return;
				}
                else if (String.Compare(name, "SVG", true) == 0)
				{
					bd.Converter = new StrImage2StrConverter();
					return;
				}
			}
			if (!String.IsNullOrEmpty(type))
			{
                if (String.Compare(type, "tImage", true) == 0)
				{
					bd.Converter = new StrImage2StrConverter();
					return;
				}
				else if (String.Compare(type, 0, "VisString", 0, 9, true) == 0)
				{
					bd.Converter = new StrTextElement2StrConverter();
				}
			}

		}

		/// <summary>
		/// This method clear all the bindings stored in an element associated with a HMIDataObject
		/// </summary>
		private void RemoveElementBinding(ElemDibujo elemDib)
		{
			// The loop runs backwards so that RemoveAt(i) does not shift the indexes still to be
			// visited.
			for (int i = elemDib.dummy.Count - 1; i >= 0; i--)
			{

				// The dummy's Tag is never set in this class, so unless other code sets it the
				// cast gives null and only the dummy list shrinks. avatarBindingList keeps its
				// entries.
				elemDib.avatarBindingList.Remove(elemDib.dummy[i].Tag as Binding);
				elemDib.dummy.RemoveAt(i);
			}
		}

		#endregion

		/// <summary>
		/// General method to create the elemDib (including avatar) for each representation
		/// </summary>
		/// <param name="drPage"></param>
		/// <param name="dataObj">Represent the DataObject with the ID of the representation that is going to be created</param>
		/// <param name="defRep"></param>
		/// <param name="posPoint"></param>
		/// <returns></returns>
		public ElemDibujo CreateElementAvatar(DrawingPage drPage, HMIDataObject dataObj, FrameworkElement defRep, System.Windows.Point posPoint)
		{
			ElemDibujo elemDib = null;
			string attrRepType = null;
			string attrRepName = null;
			
            // Method in charge of testing and create buttonSLD or buttonLED
            // If they are type buttonSLD or buttonLED, they are created and Ianized and return a true
            if (Try2CreateButtontAvatar(drPage, dataObj, ref elemDib))
            {
                // This method make effective the update in the element when the dataobject change
				// buttonSLD have changes when the stereotype (case type Constants.tButtonSLD:)
				// buttonPOS have changes when the stereotype (case type Constants.tButtonSLD:)
                dataObj.PropertyChanged += dataObj_PropertyChanged;
                
                return elemDib;
            }

            // Witch representation apply to the HMIDataObject
            string repString = HMIDataObjMngr.GetRepresentationString(dataObj);

            // Representations that doesn't need Avatar type De=File and Avatar Value
            if (0 == String.Compare(repString, "Rectangle", true))
            {
                CreateBasicRepAvatar(drPage, BasicRep.rectangle, defRep, ref elemDib, posPoint, null);
                return elemDib;
            }
            else if (0 == String.Compare(repString, "Ellipse", true))
            {
                CreateBasicRepAvatar(drPage, BasicRep.ellipse, defRep, ref elemDib, posPoint, null);
                return elemDib;
            }
            else if (0 == String.Compare(repString, "Text", true))
            {
                CreateBasicRepAvatar(drPage, BasicRep.text, defRep, ref elemDib, posPoint, null);
                return elemDib;
            }


			// Representations that need Avatar type De=File and Avatar Value
            object objRep = HMIDataObjMngr.GetRepresentationAttrib(dataObj);

            // If it's an Image, the object representation DataUnit no exist
            // So the first if cover the other reply
			if (objRep != null)
			{
                // Create the BasicRepAvatar for lines and busbars
                if (HMIDataObjMngr.TestStereotype("tLINE", dataObj.Stereotype))
                {
                    CreateBasicRepAvatar(drPage, BasicRep.line, defRep, ref elemDib, posPoint, objRep as Attrib);
					return elemDib;
				}
                else if (HMIDataObjMngr.TestStereotype("tBUSBAR", dataObj.Stereotype))
				{
					CreateBasicRepAvatar(drPage, BasicRep.barra, defRep, ref elemDib, posPoint, objRep as Attrib);
					return elemDib;
				}
				else if (HMIDataObjMngr.TestStereotype("tBUSBARREF", dataObj.Stereotype))
				{
					CreateBasicRepAvatar(drPage, BasicRep.barra, defRep, ref elemDib, posPoint, objRep as Attrib);
					return elemDib;
				}
				else
				{
					if (objRep is Attrib)
					{
						attrRepType = (objRep as Attrib).bType;
						attrRepName = (objRep as Attrib).Name;
					}
					// When a representation is supplied, it is reused and linked to the attribute.
					// Otherwise a new one is built from the data object.
					if (defRep != null)
					{
						elemDib = AssignFirstRep(drPage, GetDefinedRep(attrRepType, attrRepName), defRep);
						LinkDataObject2Element(defRep, objRep as Attrib);
					}
					else
						elemDib = CreateFirstRep(drPage, GetDefinedRep(attrRepType, attrRepName), dataObj);

					return elemDib;
				}
			}
			else
			{
				elemDib = CreateFirstRep(drPage, BasicRep.image);
				return elemDib;

			}
        }
		
        #region class specific methods

        /// <summary>
        ///  Create a Buttonavatar for tbutton elements
        /// </summary>
        /// <param name="drPage"></param>
        /// <param name="dataObj"></param>
        /// <param name="elemDib"></param>
		/// <returns>Return true if the dataObj is tButtonSLD or ButonLED</returns>
		public bool Try2CreateButtontAvatar(DrawingPage drPage, HMIDataObject dataObj, ref ElemDibujo elemDib)
		{
            // The output is reset first, so callers always see null when the method returns false.
            elemDib = null;
            if (HMIDataObjMngr.TestStereotype("tBUTTONFromSldToSld", dataObj.Stereotype))
            {
                elemDib = CreateFirstRep(drPage, BasicRep.buttonSLD);
                return true;
            }
            else if (HMIDataObjMngr.TestStereotype("tBUTTONSld", dataObj.Stereotype))
            {
                elemDib = CreateFirstRep(drPage, BasicRep.buttonSLD);
                return true;
            }
            else if (HMIDataObjMngr.TestStereotype("tBUTTONLed", dataObj.Stereotype))
            {
                elemDib = CreateFirstRep(drPage, BasicRep.buttonLED);
                return true;
            }
            else if (HMIDataObjMngr.TestStereotype("tBUTTONPos", dataObj.Stereotype))
            {
                elemDib = CreateFirstRep(drPage, BasicRep.buttonPOS);
                return true;
            }

            return false;
		}

        /// <summary>
        ///  Create a Basic representation avatar
        /// </summary>
        /// <param name="drPage"></param>
        /// <param name="rep"></param>
        /// <param name="defRep"></param>
        /// <param name="elemDib"></param>
        /// <param name="posPoint"></param>
        /// <param name="attrRep"></param>
        private void CreateBasicRepAvatar(DrawingPage drPage, BasicRep rep, FrameworkElement defRep, ref ElemDibujo elemDib, System.Windows.Point posPoint, Attrib attrRep)
        {
            elemDib = null;

            // When the caller provides a representation, it is reused. The attribute link is made
            // only for stereotypes that pass one in; rectangle, ellipse and text pass null.
            if (defRep != null)
            {
                elemDib = AssignFirstRep(drPage, rep, defRep);
                if (attrRep != null)
                    LinkDataObject2Element(defRep, attrRep);
            }
            else
                elemDib = CreateFirstRep(drPage, rep);
        }


        #endregion
    }
}
