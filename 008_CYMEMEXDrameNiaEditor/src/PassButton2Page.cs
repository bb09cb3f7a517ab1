/*
 * Draws an editor button that links to another page (single-line diagram, position, LED page or
 * LED panel), built on a canvas from a rectangle, a bordered editable text block, an optional
 * number label and on/off LED icons. The private constructor builds the visual tree, and the
 * public constructors then pick the type, apply its style, text and size. Button state (active,
 * reserved, none) is stored as the element's opacity and mirrored into a data-object attribute and
 * a linked group node. Panel buttons are edited in place through mouse events: a click enters edit
 * mode and selects the button, leaving the button closes the edit and calls back with the saved
 * state, and a double click opens LED editing once the text was changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using Cymemex.Common.TracerScreen;
using Xceed.Wpf.Toolkit;
using static CYMEMEX.DrameNia.Editor.PrgDef;
using static Cymemex.Common.ResourceLibrary.Constants;

namespace CYMEMEX.DrameNia.Editor
{
	/// <summary>
	/// Child visuals are placed with Canvas.SetLeft/SetTop relative to the button's own top-left
	/// corner.
	/// </summary>
	public class PassButton2Page : DrawingSurface
	{
		#region Campos

		#region Principales
		EditorConsola _HomeEditor;
		DrawingPage _HomePage;
		System.Windows.Shapes.Rectangle _RectButton;
		System.Windows.Controls.Border _TextBorder;
		EditableTextBlock _TextBlockButton;
		System.Windows.Controls.TextBlock _txtNumber;
		System.Windows.Controls.Image _imgOn;
		System.Windows.Controls.Image _imgOff;
		/// <summary>
		/// Drawing element that wraps this whole button; its dataObject and linkedEBD receive the
		/// mirrored data and opacity, and PutInPage adds its elem to a page.
		/// </summary>
		ElemDibujo _ElemDibujoPassButton;

		/// <summary>
		/// _bindingSignal gets the linked page id on every linkedPageId set, and _bindingLabel gets
		/// the button text after an edit that changed it; _bindingVisibility is only created and
		/// exposed here.
		/// </summary>
		System.Windows.Controls.TextBlock _bindingLabel;
		System.Windows.Controls.TextBlock _bindingSignal;
		System.Windows.Controls.TextBlock _bindingVisibility;
		BotonPasoA _ButType;
		/// <summary>
		/// Last option passed to SetPassButtonOption, handed to the mouse-leave callback so it
		/// knows the state held before editing.
		/// </summary>
		private posType _intitialSt;
		string _Linked2PageID;
		/// <summary>
		/// Set when an edit leaves the text modified and cleared by SetDefaultButtonText; a Panel
		/// double click opens LED editing only while it is true.
		/// </summary>
		bool _IsEditionInitialized;
		/// <summary>
		/// Set by EnableTextEdition and called by every DisableTextEdition from then on, since it
		/// is not cleared after the call.
		/// </summary>
		Func<PassButton2Page, posType, bool> _callBackMouseLeaveThis;
		#endregion

		#region Especifico de los botones
		System.Windows.Media.Brush _DefFondo = Brushes.Blue;
		double _roundRectX = 4, _roundRectY = 4;
		string _FontFam = "Courier";
		int _FontSize = 12;
		double _margenTextX = 5;
		double _margenTextY = 3;
		/// <summary>
		/// Extra size added by SetSize on top of the doubled margins; only the SLD style sets a
		/// non-zero value.
		/// </summary>
		double offsetSizX = 0, offsetSizY = 0;
		#endregion

		#region Iconos de Estado
		/// <summary>
		/// Appended to the resource pack URI by SetIconOn and SetIconOff.
		/// </summary>
		string _ImageOnID = "GreenLed.png";
		string _ImageOffID = "RedLed.png";
		#endregion

		#endregion
		#region Prop
		public EditorConsola HomeEditor { get { return _HomeEditor; } }
		public BotonPasoA ButType { get { return _ButType; } }
		public HMIDataObject dataObj
		{
			get
			{
				if (_ElemDibujoPassButton == null)
					return null;
				return this._ElemDibujoPassButton.dataObject;
			}
			// Stores a back-reference to the drawing element on the data object after assigning
			// it, so code holding the data object can reach the button's drawing element.
			set
			{
				if (_ElemDibujoPassButton != null)
					_ElemDibujoPassButton.dataObject = value;

				//Para los que está enlazado un grupo de leds, se guarda el elemento dibujo en el dataObj para hacer una referencia
				//Se hace despues de la asigancion del dataobj
				_ElemDibujoPassButton.dataObject.linkedElemDib = _ElemDibujoPassButton;
			}
		}
		/// <summary>
		/// Unmatched values give "UNKNOWN" here, while GetButtonType(BotonPasoA) gives "NONE".
		/// </summary>
		public string strButType
		{
			get
			{
				switch (_ButType)
				{
					case BotonPasoA.LedPanel: return "LEDPanelButton";
					case BotonPasoA.SLD: return "SLDButton";
					case BotonPasoA.POS: return "POSButton";
					case BotonPasoA.Panel: return "PANEL";
					case BotonPasoA.None: return "NONE";
					default: return "UNKNOWN";
				}
			}
		}
		public System.Windows.Media.Brush backGrnd
		{
			get
			{
				return _RectButton.Fill;
			}
			set
			{
				_RectButton.Fill = value;
			}
		}
		public System.Windows.Media.Brush foreGrnd
		{
			get
			{
				return _TextBlockButton.Foreground;
			}
			set
			{
				_TextBlockButton.Foreground = value;
			}
		}
		public string linkedPageId
		{
			get
			{
				return _Linked2PageID;
			}
			set
			{
				// The chained assignment keeps _bindingSignal's text equal to the link id.
				_Linked2PageID = _bindingSignal.Text = value;
			}
		}
		/// <summary>
		/// False for null or empty, so ResetButton's empty string removes the link.
		/// </summary>
		public bool HasLink { get { if (string.IsNullOrEmpty(_Linked2PageID)) return false; else return true; } }
		public bool IsActive { get { if (GetPassButtonOption() == posType.MsgActive) return true; else return false; } }
		public string Text
		{
			get
			{
				return _TextBlockButton.Text;
			}
			set
			{
				_TextBlockButton.Text = value;
			}
		}
		public EditableTextBlock EditableText { get { return _TextBlockButton; } }
		public bool IsEditionInitialized
		{
			get
			{
				return _IsEditionInitialized;
			}
			set
			{
				_IsEditionInitialized = value;
			}
		}
		public DrawingPage HomePage { get { return _HomePage; } }

		public System.Windows.Controls.TextBlock bindingLabel { get { return _bindingLabel; } set { _bindingLabel = value; } }
		public System.Windows.Controls.TextBlock bindingVisibility { get { return _bindingVisibility; } set { _bindingVisibility = value; } }
		public System.Windows.Controls.TextBlock bindingSignal { get { return _bindingSignal; } set { _bindingSignal = value; } }
		#endregion

		#region Creadores
		/// <summary>
		/// Runs before _ButType is set, so the text it applies is replaced by the public
		/// constructors, which call this first.
		/// </summary>
		private PassButton2Page(EditorConsola currentEditor, DrawingPage currentPage)
		{
			_HomeEditor = currentEditor;
			_HomePage = currentPage;

			_imgOn = null;
			_imgOff = null;

			_IsEditionInitialized = false;
			_bindingLabel = new TextBlock();
			_bindingSignal = new TextBlock();
			_bindingVisibility = new TextBlock();

			#region Crecion de los controles base
			//Rectangulo base
			_RectButton = new Rectangle();
			_RectButton.Fill = this._DefFondo;
			_RectButton.StrokeThickness = 1;
			_RectButton.IsEnabled = false;
			_RectButton.Stroke = Brushes.White;
			ElemDibujo rectElem = new ElemDibujo(currentEditor, Cymemex.Common.ResourceLibrary.SVG.Tool.Rectangle, _RectButton);
			//Cuadro de Texto
			_TextBlockButton = new EditableTextBlock();
			// Limits typed names to 15 characters.
			_TextBlockButton.MaxLength = 15;
			_TextBlockButton.FontFamily = new System.Windows.Media.FontFamily(_FontFam);
			_TextBlockButton.FontSize = _FontSize;
			_TextBlockButton.Foreground = Brushes.White;
			_TextBlockButton.Background = Brushes.Transparent;
			_TextBlockButton.IsEnabled = false;
			_TextBlockButton.VerticalAlignment = VerticalAlignment.Center;
			_TextBlockButton.HorizontalAlignment = HorizontalAlignment.Center;
			// The callback reports each finished edit, and Tag lets code holding only the text
			// block find its button.
			_TextBlockButton.EndEditionCallback = cbEndEdition;
			_TextBlockButton.Tag = this;
			SetDefaultButtonText();
			ElemDibujo textElem = new ElemDibujo(currentEditor, Cymemex.Common.ResourceLibrary.SVG.Tool.Text, _TextBlockButton);

			//TextBox para Linkar con Numero de Pagina
			_txtNumber = new ExtendedTextBlock();
			_txtNumber.FontFamily = new System.Windows.Media.FontFamily(_FontFam);
			_txtNumber.FontSize = _FontSize;
			_txtNumber.IsEnabled = false;
			_txtNumber.Foreground = Brushes.Black;
			_txtNumber.Background = Brushes.White;
			ElemDibujo numberElem = new ElemDibujo(currentEditor, Cymemex.Common.ResourceLibrary.SVG.Tool.Text, _txtNumber);

			//contenedor_texto
			_TextBorder = new Border();
			_TextBorder.IsEnabled = false;
			_TextBorder.Child = _TextBlockButton;
			_TextBorder.BorderThickness = new Thickness(0, 0, 0, 0);
			_TextBorder.Background = Brushes.Transparent;
			ElemDibujo borderElem = new ElemDibujo(currentEditor, Cymemex.Common.ResourceLibrary.SVG.Tool.Border, _TextBorder);
			// The rectangle goes in before the border, so the text draws on top of the fill.
			this.Children.Add(_RectButton);
			Canvas.SetLeft(_RectButton, 0);
			Canvas.SetTop(_RectButton, 0);
			this.Children.Add(_TextBorder);
			Canvas.SetLeft(_TextBorder, 0);
			Canvas.SetTop(_TextBorder, 0);
			_ElemDibujoPassButton = new ElemDibujo(currentEditor, Cymemex.Common.ResourceLibrary.SVG.Tool.PassButton, this);
			#endregion

			_callBackMouseLeaveThis = null;
			// These handlers drive the in-place editing of Panel buttons.
			MouseLeave += new System.Windows.Input.MouseEventHandler(PassButton2Page_MouseLeave);
			MouseEnter += new MouseEventHandler(PassButton2Page_MouseEnter);
			this.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(PassButton2Page_MouseLeftButtonDown);
		}
		public PassButton2Page(EditorConsola currentEditor, DrawingPage drPage, BotonPasoA pass2) : this(currentEditor, drPage)
		{
			this._ButType = pass2;
			SetDefaultButtonStyle(_ButType);
			SetDefaultButtonText();
			SetSize();
		}
		/// <summary>
		/// Rebuilds a button from stored strings: the type name is matched ignoring case, an empty
		/// linkName falls back to the default text, and an unmatched type shows "UNKNOWN". SetSize
		/// runs last so the size fits the final text.
		/// </summary>
		public PassButton2Page(EditorConsola currentEditor, DrawingPage drPage, string type, string linkID, string linkName) : this(currentEditor, drPage)
		{
			this._ButType = GetButtonType(type);
			SetDefaultButtonStyle(_ButType);
			switch (_ButType)
			{
				case BotonPasoA.SLD: if (!string.IsNullOrEmpty(linkName)) this.Text = linkName; else SetDefaultButtonText(); break;
				case BotonPasoA.POS: if (!string.IsNullOrEmpty(linkName)) this.Text = linkName; else SetDefaultButtonText();break;
				case BotonPasoA.Panel:
				case BotonPasoA.LedPanel: if (!string.IsNullOrEmpty(linkName)) this.Text = linkName; else SetDefaultButtonText();break;
				default: Text = "UNKNOWN";break;
			}
			this.linkedPageId = linkID;
			SetSize();
		}
		#endregion
		#region Manejadores-Estructura
		/// <summary>
		/// Marks the parent page modified and copies the text to _bindingLabel only when the edit
		/// changed the text and the parent is a DrawingSurface; always returns true.
		/// </summary>
		public bool cbEndEdition(bool modified)
		{
			TracerScreen.WriteLine("cbEndEdition()");
			if (modified)
				if (this.Parent is DrawingSurface)
				{
					(this.Parent as DrawingSurface).drPage.isModified = true;
					this._bindingLabel.Text = this._TextBlockButton.Text;
					TracerScreen.WriteLine("_bindingLabel.Text={0}", _bindingLabel.Text);
				}
			return true;
		}
		/// <summary>
		/// Clears the modified flag so that on leave IsModified reflects only changes made during
		/// this hover.
		/// </summary>
		private void PassButton2Page_MouseEnter(object sender, MouseEventArgs e)
		{
			this._TextBlockButton.ClearModified();
		}
		private void PassButton2Page_MouseLeave(object sender, MouseEventArgs e)
		{
			DisableTextEdition();
		}
		/// <summary>
		/// Only Panel buttons react. A double click first raises a ClickCount 1 event, which enters
		/// edit mode and selects the button; the ClickCount 2 event then opens LED editing if an
		/// earlier edit changed the text, or closes the edit otherwise. Other types leave the event
		/// unhandled.
		/// </summary>
		private void PassButton2Page_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			switch (this._ButType)
			{
				case BotonPasoA.Panel:
					if (e.ClickCount == 2)
					{
						if (this._IsEditionInitialized)
						{
							//Muestra la página asociada a este botón anclado
							_HomeEditor.GetActivePage().isModified = true;
							_HomeEditor.EditLedsOnThisButton(this);
						}
						else
							this.DisableTextEdition();

						e.Handled = true;
					}
					else if(e.ClickCount == 1)
					{
						if (!this._TextBlockButton.IsInEditMode)
							this.EnableTextEdition(_HomeEditor.cbLeaveButtonPanel2Leds);

						// Clears the page selection first so this button becomes the only selected
						// item, placed at its canvas position.
						_HomeEditor.RemoveAllSelections(_HomeEditor.GetActivePage(), false);
						_HomeEditor.AddItem2SelectionGroup(_HomeEditor.GetActivePage().drSurface, sender as PassButton2Page,
							Canvas.GetLeft(sender as PassButton2Page), Canvas.GetTop(sender as PassButton2Page));
                        e.Handled = true;
                    }
                    break;
			}
		}
		#endregion

		#region Control de Set/Get y estado
		/// <summary>
		/// Makes the text editable and stores the callback that DisableTextEdition will call with
		/// _intitialSt.
		/// </summary>
		private void EnableTextEdition(Func<PassButton2Page, posType, bool> callBackLeave)
		{
			_TextBlockButton.IsEditable = true;
			this._TextBlockButton.IsEnabled = true;
			this._TextBlockButton.IsInEditMode = true;
			_callBackMouseLeaveThis = callBackLeave;
			//Para evitar que quede con Opacidad parcial
			this.Opacity = 1;
		}
		/// <summary>
		/// TestTextValue runs before IsModified is read, so the modified flag reflects the checked
		/// text.
		/// </summary>
		private void DisableTextEdition()
		{
			//Cierra la edición y retorna el control a su estado
			this._TextBlockButton.TestTextValue();
			if (this._TextBlockButton.IsModified)
				_IsEditionInitialized = true;
			this._TextBlockButton.IsEnabled = false;

			if (_callBackMouseLeaveThis != null)
				_callBackMouseLeaveThis(this, _intitialSt);
		}

		public BotonPasoA GetButtonType(string strButType)
		{
			// Matching ignores case, so "sldbutton" gives SLD; any other string, null included,
			// gives None.
			if (string.Compare(strButType, "LEDPanelButton", true) == 0) return BotonPasoA.LedPanel;
			else if (string.Compare(strButType, "SLDButton", true) == 0) return BotonPasoA.SLD;
			else if (string.Compare(strButType, "POSButton", true) == 0) return BotonPasoA.POS;
			else if (string.Compare(strButType, "PANEL", true) == 0) return BotonPasoA.Panel;
			else return BotonPasoA.None;
		}
		/// <summary>
		/// Reverse of the string overload; GetClon uses it to feed the string constructor.
		/// </summary>
		public string GetButtonType(BotonPasoA ButType)
		{
			string ret;
			switch (ButType)
			{
				case BotonPasoA.LedPanel: ret = "LEDPanelButton"; break;
				case BotonPasoA.SLD: ret = "SLDButton"; break;
				case BotonPasoA.POS: ret = "POSButton"; break;
				case BotonPasoA.Panel: ret = "PANEL"; break;
				default: ret = "NONE"; break;
			}
			return ret;
		}

		#region Asignacion y deteccion de propiedades para el botón
		/// <summary>
		/// UpdateLayout comes first so the measured text reflects the current text and font. For a
		/// LedPanel button (margins 5 and 5, offsets 0) with text measuring 30x14, the size is
		/// 40x24; text 20 wide gives 30, which is raised to the 40 minimum. Height has no minimum.
		/// </summary>
		public void SetSize()
		{
			this.UpdateLayout();
			Size slsize = MiscText.GetTextSize(this._TextBlockButton);
			slsize.Width += 2 * _margenTextX + offsetSizX;
			slsize.Height += 2 * _margenTextY + offsetSizY;
			//Ajusta un minimo de tamaño para el boton
			if (slsize.Width < 40)
				slsize.Width = 40;
			SetSize(slsize);
		}
		/// <summary>
		/// The canvas, rectangle and text border all get the same size, and the icons are
		/// repositioned because they are anchored to the bottom-right corner.
		/// </summary>
		public void SetSize(Size siz)
		{
			this._RectButton.Width = this.Width = siz.Width;
			this._RectButton.Height = this.Height = siz.Height;
			this._TextBorder.Width = siz.Width;
			this._TextBorder.Height = siz.Height;
			UpdateIconPosition();
		}

		/// <summary>
		/// Only the exact values 1, 0.4 and 0.2 map to an option; any other value changes nothing,
		/// _intitialSt included.
		/// </summary>
		public void SetPassButtonOption(double opacity)
		{
			if (opacity == 1)
			{
				SetPassButtonOption(posType.MsgActive);
			}
			else
			if (opacity == 0.4)
			{
				SetPassButtonOption(posType.MsgReserved);
			}
			else
			if (opacity == 0.2)
			{
				SetPassButtonOption(posType.MsgNoPassButton);
			}
			return;
		}
		/// <summary>
		/// Finds the posOptions attribute on the data object, if there is one, and writes the
		/// state's code string to it alongside the opacity. An unlisted option changes neither, but
		/// is still recorded in _intitialSt.
		/// </summary>
		public void SetPassButtonOption(posType opt)
		{
			Attrib att = null;
			if (_ElemDibujoPassButton != null)
				if (_ElemDibujoPassButton.dataObject != null)
				{
					object o = HMIDataObjMngr.GetAttribByName(_ElemDibujoPassButton.dataObject, PrgDef.TagAttrib_posOptions);
					if (o != null)
						att = o as Attrib;
				}

			switch (opt)
			{
				case posType.MsgActive:
					SetPassButtonOpacity(1);
					if (att != null)
						att.Value = "28";
					break;
				case posType.MsgReserved:
					SetPassButtonOpacity(0.4);
					if (att != null)
						att.Value = "30";
					break;
				case posType.MsgNoPassButton:
					SetPassButtonOpacity(0.2);
					if (att != null)
						att.Value = "29";
					break;
				default:
					break;
			}
			//Guarda la opcion inicial
			_intitialSt = opt;
		}
		/// <summary>
		/// The "0.#" format with commas replaced by dots gives a dot decimal whatever the culture:
		/// 0.4 becomes "0.4" and 1 becomes "1".
		/// </summary>
		public void SetPassButtonOpacity(double opacity)
		{
			this.Opacity = opacity;
			//Aplica la opacidad a los datos
			if (_ElemDibujoPassButton.linkedEBD != null)
				(_ElemDibujoPassButton.linkedEBD as groupNode)._opacity = opacity.ToString("0.#").Replace(",", ".");
		}

		/// <summary>
		/// Any opacity other than 0.4 or 0.2 counts as active, including the 1 forced while
		/// editing.
		/// </summary>
		public posType GetPassButtonOption()
		{
			if (this.Opacity == 0.4) //Estado Reservado
				return posType.MsgReserved;
			else
			if (this.Opacity == 0.2) //Estado Ninguno
				return posType.MsgNoPassButton;
			else                    //Estado Activo
				return posType.MsgActive;
		}
		#endregion

		#region Asignacion y deteccion de propiedades para el PASSPAGEBASE
		/// <summary>
		/// Adds the wrapped element to the page surface at pos, then lets the editor add that page
		/// type's accessories.
		/// </summary>
		public void PutInPage(DrawingPage drPage, Point pos)
		{
			drPage.drSurface.Children.Add(_ElemDibujoPassButton.elem);
			Canvas.SetLeft(_ElemDibujoPassButton.elem, pos.X);
			Canvas.SetTop(_ElemDibujoPassButton.elem, pos.Y);
			_HomeEditor.CustomizeFrameworkElementAccesories(drPage.pageType, _ElemDibujoPassButton.elem, false);
		}
		public void Link2Position(DrawingPage insertionPage, PositionElementInfo posInfo)
		{
			//Linkea el botón a la posición
			PosMngr.AssignElement2Position(_ElemDibujoPassButton, posInfo);
			//Muestra el símbolo del enlace
			_HomeEditor.CustomizeFrameworkElementAccesories(insertionPage.pageType, _ElemDibujoPassButton.elem, false);
		}


		public bool IsTxtChanged()
		{
			return this._TextBlockButton.IsModified;
		}
		#endregion

		/// <summary>
		/// Removes the link, restores the default text and sets the reserved state; Panel buttons
		/// also show the off icon. A None button keeps its opacity.
		/// </summary>
		public void ResetButton()
		{
			this.linkedPageId = "";

			SetDefaultButtonText();
			this.UpdateLayout();

			switch (_ButType)
			{
				case BotonPasoA.Panel:
					SetIconOff();
					SetPassButtonOption(posType.MsgReserved);
					break;
				case BotonPasoA.SLD:
				case BotonPasoA.POS:
				case BotonPasoA.LedPanel:
					SetPassButtonOption(posType.MsgReserved);
					break;
			}
		}
		/// <summary>
		/// The LED and SLD cases add 2 to the current text margin rather than setting it, and SLD
		/// also switches to a smaller Verdana font. POS keeps the defaults, and Panel enables its
		/// text controls and shows the off icon.
		/// </summary>
		public void SetDefaultButtonStyle(BotonPasoA butType)
		{
			switch (butType)
			{
				case BotonPasoA.LedPanel:
					_RectButton.RadiusX = _roundRectX;
					_RectButton.RadiusY = _roundRectY;
					this._margenTextY += 2;
					break;
				case BotonPasoA.SLD:
					_RectButton.RadiusX = _roundRectX;
					_RectButton.RadiusY = _roundRectY;
					this._margenTextY += 2;
					this.offsetSizY = 2;
					_TextBlockButton.FontFamily = new FontFamily("Verdana");
					_TextBlockButton.FontSize = 10;
					break;
				case BotonPasoA.POS:
					break;
				case BotonPasoA.Panel:
					_TextBlockButton.Foreground = Brushes.Black;
					_RectButton.Fill = Brushes.DarkGray;
					_TextBlockButton.IsEnabled = true;
					this._TextBorder.IsEnabled = true;
					SetIconOff();
					break;
			}
		}
        public void SetDefaultButtonText()
        {
            switch (this._ButType)
            {
                case BotonPasoA.LedPanel:
                    Text = "LED";
                    break;
                case BotonPasoA.SLD:
                    Text = "SLD";
                    break;
                case BotonPasoA.POS:
                    Text = "Position";
                    break;
                // The placeholder comes from a translation binding, and its translated text is
                // added as forbidden text so it cannot be typed as a panel name.
                case BotonPasoA.Panel:
                    this.Text = null;
                    System.Windows.Data.Binding binding = UITextLookupConverter.CreateBinding("MsgLEDPanelEmpty");
                    _TextBlockButton.SetBinding(EditableTextBlock.TextProperty, binding);
                    _TextBlockButton.AddForbiddenText(UITextLookupConverter.Traduccion("MsgLEDPanelEmpty"));
                    break;
                default:
                    Text = "UNKNOWN";
                    break;
            }
            _TextBlockButton.UpdateLayout();
            // Reset so a double click does not open LED editing until the text is changed again.
            _IsEditionInitialized = false;
        }
        /// <summary>
        /// Rebuilds through the string constructor from type name, link id and text, then copies
        /// the state via its opacity. The number label and page position are not carried over.
        /// </summary>
        public PassButton2Page GetClon()
		{
			PassButton2Page clon = new PassButton2Page(this._HomeEditor, this._HomePage, this.GetButtonType(this._ButType), this.linkedPageId, this.Text);
			clon.SetPassButtonOption(this.GetPassButtonOption());
			return clon;
		}

		/// <summary>
		/// The label is added only once and sits inside the top-left corner, offset by the stroke
		/// thickness plus one (2 pixels with the stroke of 1).
		/// </summary>
		public void SetNumber(int number)
		{
			this._txtNumber.Text = number.ToString();
			if (!this.Children.Contains(_txtNumber))
			{
				this.Children.Add(_txtNumber);
				Canvas.SetLeft(_txtNumber, _RectButton.StrokeThickness + 1);
				Canvas.SetTop(_txtNumber, _RectButton.StrokeThickness + 1);
			}
		}
		/// <summary>
		/// Returns -1 when no number was set or the label text is not an integer.
		/// </summary>
		public int GetNumber()
		{
			int ret;
			if (int.TryParse(this._txtNumber.Text, out ret))
				return ret;
			return -1;
		}
		#endregion

		#region funciones por tipos de estados
		/// <summary>
		/// Creates the image on first use, then swaps it in for the off icon so that at most one of
		/// the two is shown.
		/// </summary>
		public void SetIconOn()
		{
			if (_imgOn == null)
			{
				_imgOn = new Image();
				_imgOn.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/" + _ImageOnID));

				ElemDibujo imageElem = new ElemDibujo(_HomeEditor, Cymemex.Common.ResourceLibrary.SVG.Tool.Image, _imgOn);
			}
			if (!Children.Contains(_imgOn)) Children.Add(_imgOn);
			if (_imgOff != null) if (Children.Contains(_imgOff)) Children.Remove(_imgOff);
			//Reubica el icono
			UpdateIconPosition();
		}
		public void SetIconOff()
		{
			if (_imgOff == null)
			{
				_imgOff = new Image();
				_imgOff.Source = CYMEMEX_HMI_ImgMngr.BitmapFromUri(new Uri("pack://application:,,,/Cymemex.Common.ResourceLibrary;component/Resources/Images/" + _ImageOffID));

				ElemDibujo imageElem = new ElemDibujo(_HomeEditor, Cymemex.Common.ResourceLibrary.SVG.Tool.Image, _imgOff);
			}
			if (!Children.Contains(_imgOff)) Children.Add(_imgOff);
			if (_imgOn != null) if (Children.Contains(_imgOn)) Children.Remove(_imgOn);
			//Reubica el icono
			UpdateIconPosition();
		}
		/// <summary>
		/// Places each shown icon 2 pixels in from the bottom-right corner using its source size: a
		/// 60-wide button with a 12-wide icon puts it at left 46.
		/// </summary>
		public void UpdateIconPosition()
		{
			if (_imgOff != null) if (Children.Contains(_imgOff))
				{
					Canvas.SetLeft(_imgOff, this.Width - _imgOff.Source.Width - 2);
					Canvas.SetTop(_imgOff, this.Height - _imgOff.Source.Height - 2);
				}
			if (_imgOn != null) if (Children.Contains(_imgOn))
				{
					Canvas.SetLeft(_imgOn, this.Width - _imgOn.Source.Width - 2);
					Canvas.SetTop(_imgOn, this.Height - _imgOn.Source.Height - 2);
				}
		}

		/// <summary>
		/// Passes false to the dialog when the page is a position page and true otherwise. Returns
		/// true only when the user confirms an id different from the current one (compared ignoring
		/// case), after which the text becomes that diagram's name and the size is recomputed. With
		/// no options it shows a warning and returns false.
		/// </summary>
		public bool SelectSLD(HMI currentHMI, DrawingPage drPage, string selectedID)
		{
			bool isPosition = true;
			if (drPage.isPosition) isPosition = false;
			SelectPageGrp sel = new SelectPageGrp("QuerySelectSLD", ((drPage.Svg.Parent) as SLDiagram).ID, isPosition, currentHMI.GetSLDInfo(), selectedID);
			if (sel.GetNumberOfOptions() > 0)
			{
				bool? ret = sel.ShowDialog();
				if (ret == true)
				{
					if (string.Compare(linkedPageId, sel.SelectedID, true) != 0)
					{
						linkedPageId = sel.SelectedID;
						Text = currentHMI.GetSLDName(linkedPageId);
						SetSize();
						this.UpdateLayout();
						return true;
					}
				}
			}
			else
			{
				sel.Close();
				MessageBoxResult ret = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,
					UITextLookupConverter.Traduccion("ErrorMsgTheresNoSLDsAvailables"), "",
					MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			return false;
		}
		/// <summary>
		/// Same flow as SelectSLD over the LED pages list, always passing false and naming the
		/// button after the chosen LED page.
		/// </summary>
		public bool SelectLedPage(HMI currentHMI, DrawingPage drPage, string selectedID)
		{
			SelectPageGrp sel = new SelectPageGrp("QuerySelectLEDPage", ((drPage.Svg.Parent) as SLDiagram).ID, false, currentHMI.GetLedsPagesList(), selectedID);
			if (sel.GetNumberOfOptions() > 0)
			{
				bool? ret = sel.ShowDialog();
				if (ret == true)
				{
					if (string.Compare(linkedPageId, sel.SelectedID, true) != 0)
					{
						linkedPageId = sel.SelectedID;
						Text = currentHMI.GetLEDPageName(linkedPageId);
						SetSize();
						this.UpdateLayout();
						return true;
					}
				}
			}
			else
			{
				//Cierra la ventana de seleccion que fue abierta en el constructor
				sel.Close();
				MessageBoxResult ret = Xceed.Wpf.Toolkit.MessageBox.Show(Application.Current.MainWindow,
					UITextLookupConverter.Traduccion("ErrorMsgTheresNoLEDPageAvailables"), "",
					MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			return false;
		}
		#endregion
	}
}
