namespace CYMEMEX.DrameNia.Editor
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Printing;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using System.Windows.Shapes;
	using Microsoft.Win32;
	using Xceed.Wpf.Toolkit;
	using BitmapImage = System.Windows.Media.Imaging.BitmapImage;
	using ConfigToolCommons;
	using System.Windows.Controls.Primitives;
	using Cymemex.Common.ResourceLibrary;
	using Cymemex.Common.ResourceLibrary.SVG;
	using Cymemex.Common.ICFDataManager.Models;
	using Cymemex.Common.ICFDataManager.Operators;
	using Cymemex.Common.TracerScreen;
	using Cymemex.Common.ICFDataManager;
	using Cymemex.Common.CentralError;
	using Cymemex.Comon.XMLLibrary;
	using static CYMEMEX.DrameNia.Editor.EditorConsola;

	//-------------------------------
	//	Fuentes de la clase de editor de la consola V710
	//
	//	Todos los elementos graficos: sipcompz, nudos y lazos se dibujan aqui.
	//================================
public partial class EditorConsola : UserControl
{
	#region Props ***********************************************
	[DllImport("user32.dll")]
	static extern short GetAsyncKeyState(System.Windows.Forms.Keys vKey);
	#endregion

	#region Privates ***********************************************
	//	Dimensiones del area util y de los bloques de equipo
	private const int margen_x = 10;
	private const int ancho_util_x = 1004;
	private const int alto_util_x = 748;
	private const int n_equipos_ancho = 8;
	private const int ancho_bloque_equipo = 118;
	private const int alto_bloque_equipo_corto = 149;
	private const int alto_bloque_equipo_largo = 298;
	private const int alto_texto = 10;
	private const int gap_alto_a_cabecera = 30;
	private const int rabito_equipo = 20;
	private const int alto_bitmap_equipo = 67;
	private const int gap_empalmar = 10;
	private const int gap_empalmar_conex = 32;

	private StatPolilinea stat_polilinea_dibujando;

	private Point ptStartMouseElDrawing;
	private Point ptStartMouseElMoving;
	private Point ptInitLabelPosition;

	private Point ptMultipleSelectionInitPoint;
	private Point ptRightClickMouse;

	//Calculo de offset del zoom
	private Point offsetReal;
	private Point prevMouseMovement;

	//Cursores personalizados de los iconos
	private static Cursor cur_ellipse;
	private static Cursor cur_rectangle;
	private static Cursor cur_text;
	private static Cursor cur_line;
	private static Cursor cur_image;
	private static Cursor cur_pencil;
	private static Cursor cur_polyline;
	private static Cursor cur_ortoline;
	private static Cursor cur_conexion;
	private static Cursor cur_conexion_ok;
	private static Cursor cur_conexion_prohibida;

	//Boton para elegir el color de la pagina
	private static ComboBoxColorSelector ColorPageBackGroundCBox;

	private static ComboBoxColorSelector ColorBordeCBox;
	private static ComboBoxColorSelector ColorFondoCBox;

	#endregion

	#region Variables ***********************************************
	public int _contOpenPages = 0;

	#endregion

	DockPanel mainDockPanel;
	private BitmapDeFondo imgFondoLogo;
	public CutCopyPaste copyPasteManager;

	public BlockPagesContainer superBlockPagesList;	                      //Lista de containers de las paginas del svg
	Group graphAttribsGroup;
	Group hmiDataGroup;
	const string id_group_CP = "_CP_";

	//	Combo para seleccionar la familia de fuente
	System.Windows.Controls.ComboBox FontFamilyCBox;

	//	Combo para seleccionar el tamaño de fuente
	System.Windows.Controls.ComboBox FontSizeCBox;

	//	Boton para activar el "bold" de la fuente
	ToggleButton ToggleBoldBtn;

	//	Boton para activar el "underscore" de la fuente
	ToggleButton ToggleUnderscoreBtn;

	//	Boton para activar el "italic" de la fuente
	ToggleButton ToggleItalicBtn;

	//	Dos niveles en vez de uno para que las padellas quepan mejor
	System.Windows.Controls.ToolBarTray FirstLineTrayTop;

	System.Windows.Controls.ToolBarTray SecLineTrayTop;

	//	Boton de Redo
	System.Windows.Controls.Button RedoButton;

	//	Boton de Undo
	System.Windows.Controls.Button UndoButton;

	//	ComboBox de Zoom
	System.Windows.Controls.ComboBox ZoomCBox;

	//	ComboBox de LineThickness
	System.Windows.Controls.ComboBox LineThicknessCBox;

	//	Boton de incremento de LineThickness
	Button IncLineThicknessButton;

	//	Boton de decremento de LineThickness
	Button DecLineThicknessButton;

	private Func<int> _CloseApp;

	public Func<object, bool> TopTrayMouseDown;

	Xceed.Wpf.Toolkit.DoubleUpDown ScaleFigSpin;

	private void CompletaPagina(int tot_pag, int tot_ieds, SVGGroup LoadedGrp, int ind_pag)
	{
		DrawingPage dp = (LoadedGrp.SVGs[ind_pag].linkedDrPage as DrawingPage);
		// Is it the main page?
		if (ind_pag == 0)
			CompletaPrimeraPagina(tot_pag, tot_ieds, LoadedGrp);
		else
			CompletaRestoPaginas(tot_pag, tot_ieds, LoadedGrp, ind_pag);
	}

	private void CompletaPrimeraPagina(int tot_pag, int tot_ieds, SVGGroup LoadedGrp)
	{
		DrawingPage dp = (LoadedGrp.SVGs[0].linkedDrPage as DrawingPage);

		//	Si hay mas de 8 IEDs hemos de poner una barra larga entre IED 1º y el 9º
		if(tot_ieds>8)
		{
			Line lin=new Line();
			lin.X1 = 12;
			lin.Y1=barras_prim_pag[0]-1;
			lin.X2 = 12;
			lin.Y2=barras_prim_pag[1]+1;
			lin.StrokeThickness=3;
			lin.Stroke=Brushes.White;
			PonElemento(Tool.Lifeline,lin, new Point(0,0), dp.drSurface);
		}

		//	En la primera pagina la barra ocupa dos franjas de equipos; desde Ied 1º a IED 4º
		bool rc=false;

		Point pt_bl_1=CalculaPosicionBloque(1, out rc);
		Point pt_bl_3=CalculaPosicionBloque(3, out rc);

		//	Hay que poner un mínimo de 3 conexiones
		if(tot_ieds>0 && tot_ieds<=5)
		{
			//	Ponemos una barra para 2 equipos
			Line lin=new Line();
			lin.X1 = pt_bl_1.X;
			lin.Y1=pt_bl_1.Y;
			lin.X2 = pt_bl_3.X+59;
			lin.Y2=pt_bl_3.Y;
			lin.StrokeThickness=3;
			lin.Stroke=Brushes.White;
			PonElemento(Tool.Lifeline,lin, new Point(0,0), dp.drSurface);
		}

		// Must be set before the Pon* calls below, because they all draw on dp_prim.
		dp_prim=dp;

		//	Obtenemos el HMIDataObject correspondiente al Tag "tSIPCOHEADER"
		HMIDataObject hmi_do_b=null;
		for(int i=0; i<LoadedGrp.HMIDataObjectList.Count; i++)
			if( String.Compare(LoadedGrp.HMIDataObjectList[i].Stereotype, "tSIPCOHEADER", true)==0)
			{
				hmi_do_b=LoadedGrp.HMIDataObjectList[i];
				break;
			}

		// Without the header object the page gets no header graphics and no page arrows; only the
		// error is logged.
		if(hmi_do_b==null)
		{
			CentralConsoleAndErrorManager.AddError(CentralConsoleAndErrorManager.ErrorType.RunTimeError,CentralConsoleAndErrorManager.ErrorDetails.DebugInformation,"CompletaPrimeraPagina: HMIDataObject <tSIPCOHEADER> not found at LoadedGrp",null);
			return;
		}

		//	Hemos de cambiar las asociaciones de cada cada grafico dependiendo del equipo que sea, por referencias
		PonUCS(hmi_do_b);
		PonTELEMANDO(hmi_do_b);
		PonGPS(hmi_do_b);
		PonCONSOLAREMOTA(hmi_do_b);
		PonCONSOLA(hmi_do_b);
		PonIMPRESORA(hmi_do_b);

		PonBotonesSigAntYBarraLateral(tot_pag, 0, LoadedGrp);
	}

	private void CompletaRestoPaginas(int tot_pag, int tot_ieds, SVGGroup LoadedGrp, int ind_pag)
	{
		//	En las otras paginas tenemos que ver cuantos equipos hay
		DrawingPage dp = (LoadedGrp.SVGs[ind_pag].linkedDrPage as DrawingPage);
		int ind_equ=tot_ieds-1;
		int ind_pag_del_equ=ObtenIndPagDeIndEqu(ind_equ);
		bool dibuja_l_franja_1_pag=false;
		bool dibuja_l_franja_2_pag=false;

		// Pages before the last device's page are full and get both vertical bars. Pages after it
		// are empty and get none.
		if(ind_pag<ind_pag_del_equ)
			dibuja_l_franja_1_pag=dibuja_l_franja_2_pag=true;
		else if(ind_pag>ind_pag_del_equ)
		{}
		else
		{
			// The remainder is 0 when the devices exactly fill the last page. Otherwise the
			// remainder on the last page decides: more than 8 adds the bar from strip 0 to 1, and
			// more than 16 also adds the bar from 1 to 2.
			if( ((tot_ieds-n_equs_pag[0])%n_equs_pag[1])==0)
				dibuja_l_franja_1_pag=dibuja_l_franja_2_pag=true;
			else
			{
				int tot_ieds_ult_pag=(tot_ieds-n_equs_pag[0])%n_equs_pag[1];
				if(tot_ieds_ult_pag>8) dibuja_l_franja_1_pag=true;
				if(tot_ieds_ult_pag>16) dibuja_l_franja_2_pag=true;
			}
		}

		//	Ponemos los elementos comunes del sipco en todas las pag
		if(dibuja_l_franja_1_pag)
		{
			//	Si hay mas de 8 IEDs hemos de poner una barra larga entre IED 1º y el 9º
			Line lin=new Line();
			// The bar is drawn at x=12 and runs 1 px past each bus row so it joins the horizontal
			// bars without a gap.
			lin.X1 = 12;
			lin.Y1=barras_resto_pag[0]-1;
			lin.X2 = 12;
			lin.Y2=barras_resto_pag[1]+1;
			lin.StrokeThickness=3;
			lin.Stroke=Brushes.White;
			PonElemento(Tool.Lifeline,lin, new Point(0,0), dp.drSurface);
		}
		if(dibuja_l_franja_2_pag)
		{
			//	Si hay mas de 16 IEDs hemos de poner una barra larga entre IED 1º y el 17º
			Line lin=new Line();
			lin.X1 = 12;
			lin.Y1=barras_resto_pag[1]-1;
			lin.X2 = 12;
			lin.Y2=barras_resto_pag[2]+1;
			lin.StrokeThickness=3;
			lin.Stroke=Brushes.White;
			PonElemento(Tool.Lifeline,lin, new Point(0,0), dp.drSurface);
		}

		//	Hemos de cambiar las asociaciones de cada cada grafico dependiendo del equipo que sea
		PonBotonesSigAntYBarraLateral(tot_pag, ind_pag, LoadedGrp);
	}

	private void PonBotonesSigAntYBarraLateral(int tot_pag, int ind_pag, SVGGroup LoadedGrp)
	{
		DrawingPage dp = (LoadedGrp.SVGs[ind_pag].linkedDrPage as DrawingPage);

		//	A continuacion, calculamos los indices de siguiente y anterior
		int ind_sig=ind_pag+1;
		// Indexes wrap around: the last page's "next" is page 0, and page 0's "previous" is the
		// last page.
		if(ind_sig==LoadedGrp.SVGs.Count) ind_sig=0;

		//	El botón para el siguiente se pondrá debajo de la cabecera.
		bool rabo_corto;
		Point pt;
		// The buttons sit 30 px right of the first block and 30 px below a short block. On later
		// pages that first block is the first device of the page.
		if(ind_pag==0)
			pt=CalculaPosicionBloque(0, out rabo_corto);
		else
			pt=CalculaPosicionBloqueResto(n_equs_pag[0], out rabo_corto);
		int mov_x=(int)pt.X+gap_alto_a_cabecera;
		int mov_y=(int)pt.Y+alto_bloque_equipo_corto+gap_alto_a_cabecera;

		//	El botón para la siguiente página
		if(tot_pag>1)
		{
			TextBlock txt=new TextBlock();
			txt.FontFamily=new FontFamily("Webdings");
			txt.Text="\uF034";
			txt.Foreground=Brushes.Black;
			txt.Background=Brushes.White;
			txt.FontSize=16;
			txt.FontWeight=FontWeights.Bold;
			PonElemento(Tool.Text, txt, new Point(mov_x, mov_y), dp.drSurface);
			txt.MouseLeftButtonDown+=new System.Windows.Input.MouseButtonEventHandler(txt_MouseLeftButtonDown);
			(txt.Tag as ElemDibujo).homeSVG = LoadedGrp.SVGs[ind_sig];

			//	calculo la pag anterior
			int ind_ant=ind_pag-1;
			if(ind_ant==-1) ind_ant=LoadedGrp.SVGs.Count-1;

			//	El botón para la pagina anterior
			TextBlock txt1=new TextBlock();
			txt1.FontFamily=new FontFamily("Webdings");
			txt1.Text="\uF033";
			txt1.Foreground=Brushes.Black;
			txt1.Background=Brushes.White;
			txt1.FontSize=16;
			txt1.FontWeight=FontWeights.Bold;
			// The "previous" arrow goes 30 px below the "next" arrow.
			mov_y += gap_alto_a_cabecera;
			PonElemento(Tool.Text, txt1, new Point(mov_x, mov_y), (LoadedGrp.SVGs[ind_pag].linkedDrPage as DrawingPage).drSurface);
			txt1.MouseLeftButtonDown+=new System.Windows.Input.MouseButtonEventHandler(txt_MouseLeftButtonDown);
			(txt1.Tag as ElemDibujo).homeSVG = LoadedGrp.SVGs[ind_ant];
		}
	}
	#region Partes del programas que pertenecian a la creación de gráficos y se movieron aquí
	private Point CalculaPosicionBloque(int ind_equ, out bool rabo_corto)
	{
		int ind_pag_del_equ=ObtenIndPagDeIndEqu(ind_equ);

		if(ind_pag_del_equ==0)
			return CalculaPosicionBloquePrimero(ind_equ, out rabo_corto);
		else
			return CalculaPosicionBloqueResto(ind_equ, out rabo_corto);
	}

	/// <summary>
	/// Blocks go 8 to a strip. Strip = index/8, column = index%8, and x = 10 + column*118. For
	/// example, index 10 gives strip 1, column 2, x=246, y=barras_prim_pag[1].
	/// </summary>
	private Point CalculaPosicionBloquePrimero(int ind_equ, out bool rabo_corto)
	{
		double pos_x=0;
		double pos_y=0;

		int ind_franja=ind_equ/8;
		int resto=ind_equ%8;
		pos_y=barras_prim_pag[ind_franja];

		pos_x=(margen_x + (resto * ancho_bloque_equipo));

		TracerScreen.WriteLine("X={0}, margen_x={1}, resto={2}, ancho_bloque_equipo={3}", pos_x, margen_x, resto, ancho_bloque_equipo);

		//	Todas sus bolas son largas, pero hay que ponerle el rabito corto para que conecte dos toques a dos toques
		//	Para contrarrestar, ponemos la primera comprobacion como alta corta, y damos la siguiente a  falso de manera explicita
		if(ind_franja==0 || ind_franja==1)
			rabo_corto=true;
		else
			rabo_corto=false;

		if(!rabo_corto)
			pos_x+=59;

		return new Point(pos_x, pos_y);
	}

	/// <summary>
	/// Same layout as the first page, but indexed within the page. For example, with n_equs_pag =
	/// {16, 24}, device 45 becomes (45-16)%24 = 5, so strip 0, column 5.
	/// </summary>
	private Point CalculaPosicionBloqueResto(int ind_equ, out bool rabo_corto)
	{
		//	Pongo el bloque del equipo
		double pos_x=0;
		double pos_y=0;

		//	En paginas 2 en adelante, hemos de utilizar la partición de resto. Cogemos el indice del equipo dentro de la pag y
		// continuamos como si fuera la 1ª pag
		ind_equ=(ind_equ-n_equs_pag[0]) % n_equs_pag[1];

		int ind_franja=ind_equ/8;
		int resto=ind_equ%8;
		pos_y=barras_resto_pag[ind_franja];

		pos_x=(margen_x + (resto * ancho_bloque_equipo));
		TracerScreen.WriteLine("X={0}, margen_x={1}, resto={2}, ancho_bloque_equipo={3}", pos_x, margen_x, resto, ancho_bloque_equipo);

		//	Todas sus bolas son largas, pero hay que ponerle el rabito corto para que conecte dos toques a dos toques
		//	Para contrarrestar, ponemos la primera comprobacion como alta corta, y damos la siguiente a falso de manera explicita
		switch(ind_franja)
		{
			case 0:
			case 1:
			case 2: rabo_corto=true; break;
			default: rabo_corto=false; break;
		}
		if(!rabo_corto)
			pos_x+=59;

		return new Point(pos_x, pos_y);
	}

	/// <summary>
	/// Builds one device block. A short-tail block is 149 high and has a horizontal bus segment
	/// across its full width at the top. A long-tail block is 298 high, and its drop line is 20+149
	/// = 169 long so it reaches the bus one strip down.
	/// </summary>
	private FrameworkElement ObtenFrameworkElement_de_IEDEnSipco(HMIDataObject hmiDO, bool rabo_corto)
	{
		DrawingSurface framewrk1 = new DrawingSurface();

		int ancho_util;
		if(rabo_corto)
			ancho_util=ancho_bloque_equipo;
		else
			ancho_util=ancho_bloque_equipo;

		int altura;
		bool veci_especial=false;
		int y_adq=rabito_equipo;
		if(!rabo_corto)
		{
			y_adq+=alto_bloque_equipo_corto;
			altura=alto_bloque_equipo_largo;
		}
		else
		{
			altura=alto_bloque_equipo_corto;
			Line rabito=new Line();
			rabito.X1=0;
			rabito.Y1=0;
			rabito.X2=ancho_util;
			rabito.Y2=0;
			rabito.StrokeThickness=3;
			if(veci_especial==false)
				rabito.Stroke=Brushes.White;
			else
				rabito.Stroke=Brushes.Yellow;
			PonElemento(Tool.Lifeline,rabito, new Point(0,0), framewrk1);
		}
		framewrk1.Background = Brushes.Transparent;
		framewrk1.Width=ancho_util;
		framewrk1.Height=altura;

		Line lin=new Line();
		lin.X1=ancho_util/2;
		lin.Y1=0;
		lin.X2=ancho_util/2;
		lin.Y2=y_adq;
		lin.StrokeThickness=3;
		if(veci_especial==false)
			lin.Stroke=Brushes.White;
		else
			lin.Stroke=Brushes.Cyan;
		PonElemento(Tool.Lifeline,lin, new Point(0,0), framewrk1);

		//	IED ID
		int y_aux=y_adq;
		string value;
		string ori_value;

		value=hmiDO.GetAttribValueByName("IEDID");
		ori_value=value;
		SIPCOMngr.GetReferencedAttrib(ref value, hmiDO);

		ExtendedTextBlock txt= GetTextBlock(
			null,
			hmiDO,
			value,
			null,
			"MsgIEDID",
			ori_value,
			false);

		PonElemento(Tool.Text,txt, new Point((ancho_util/2)+3, y_aux-3-10), framewrk1);

		//	Icono de IED
		int ancho_simbolo=0;
		int alto_simbolo=0;
		int offsetY=40;
		var imagen= GetImage(hmiDO, "IEDImage", null, ref ancho_simbolo, ref alto_simbolo);
		int offsetX=(ancho_bloque_equipo-ancho_simbolo)/2;
		PonElemento(Tool.Image, imagen, new Point(offsetX, y_aux), framewrk1);
		y_aux+=offsetY+3;

		//	Debajo del IED ID hemos de poner el modelo
		value=hmiDO.GetAttribValueByName("ModelID");
		ori_value=value;
		SIPCOMngr.GetReferencedAttrib(ref value, hmiDO);
		// The character limit defaults to 32 unless the attribute parses as an integer.
		int num_car=gap_empalmar_conex;
		CYMEMEX_HMI_Parse.GetInt(hmiDO.GetAttribValueByName("ModelIDMaxChars"),ref num_car);
		ExtendedTextBlock tcNombre= GetTextBlock(
			null,
			hmiDO,
			value,
			"ModelID",
			"MsgName",
			ori_value,
			EnableIEDEdition,
			num_car);
		PonElemento(Tool.Text,tcNombre, new Point(offsetX, y_aux), framewrk1);
		y_aux+=13;

		//	Y el model class
		value=hmiDO.GetAttribValueByName("LocationID");
		ori_value=value;
		SIPCOMngr.GetReferencedAttrib(ref value, hmiDO);
		num_car=gap_empalmar_conex;
		CYMEMEX_HMI_Parse.GetInt(hmiDO.GetAttribValueByName("LocationIDMaxChars"),ref num_car);
		ExtendedTextBlock tcClass= GetTextBlock(
			null,
			hmiDO,
			value,
			"LocationID",
			"MsgModel",
			ori_value,
			EnableIEDEdition,
			num_car);
		PonElemento(Tool.Text,tcClass, new Point(offsetX, y_aux), framewrk1);

		if(veci_especial)
		{
			Rectangle rect=new Rectangle();
			rect.Width=ancho_util;
			rect.Height=altura;
			rect.StrokeThickness=1;
			if(rabo_corto)
				rect.Stroke=Brushes.Red;
			else
				rect.Stroke=Brushes.Green;
			PonElemento(Tool.Rectangle,rect, new Point(0,0), framewrk1);
		}

		return framewrk1;
	}

	public bool PonIEDsEnSipco(SVGGroup LoadedGrp)
	{
		// Walks every object in HMIDataObjectList once (n_veces is 1). The header object is
		// skipped and does not advance ind_ieds_dibujados, so device indexes stay contiguous: with
		// objects [A, header, B], A gets index 0 and B gets index 1.
		int n_ieds=LoadedGrp.HMIDataObjectList.Count();
		int n_veces=1;
		DrawingPage new_dp=null;
		TracerScreen.WriteLine("PonIEDsEnSipco()++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++++");

		int ind_all_dibujados=0;
		int ind_ieds_dibujados=0;
		while(ind_all_dibujados<n_ieds*n_veces)
		{
			//	Saltamos el cabecero
			if( String.Compare(LoadedGrp.HMIDataObjectList[ind_all_dibujados%n_ieds].Stereotype, "tSIPCOHEADER", true)==0)
			{
			}
			else
			{
				//	En cual pagina estamos
				int ind_pag_para_este_equipo=ObtenIndPagDeIndEqu(ind_ieds_dibujados);
				// A page is added when the device's page index reaches the current page count.
				// Pages are therefore created in order, the first time a device lands on each new
				// page.
				if(LoadedGrp.SVGs.Count() < (ind_pag_para_este_equipo+1))
				{
					var tit = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgSIPCO");
					var desc = Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgSIPCODiagram");
					if(LoadedGrp.SVGs.Count>0)
					{
						tit += " #" + LoadedGrp.SVGs.Count.ToString();
						desc += " #" + LoadedGrp.SVGs.Count.ToString();
					}
					new_dp=AddNewPageFromScratch(LoadedGrp.getHMI(), PrgDef.TipoDePagina.tipo_SIPCO, "Sipco", tit, desc);
					new_dp.isModified = true;
				}

				bool rabo_corto=false;
				Point pt_posic=CalculaPosicionBloque(ind_ieds_dibujados,out rabo_corto);

				TracerScreen.WriteLine("\t\t indEq={0}, ind_pg={1}, posic={2}", ind_ieds_dibujados, ind_pag_para_este_equipo, pt_posic.ToString());
				FrameworkElement framewrk= ObtenFrameworkElement_de_IEDEnSipco(LoadedGrp.HMIDataObjectList[ind_all_dibujados % n_ieds],rabo_corto);
				// The Tag is cleared before PonElemento so the block starts with no
				// drawing-element data.
				framewrk.Tag=null;
				// new_dp is the most recently added page, so each block goes onto the newest page.
				PonElemento(Tool.BayOnBusCon, framewrk, pt_posic, new_dp.drSurface);

				// Long-tail blocks span two strips and overlap their neighbours. Pushing them to
				// z-index -5 keeps them behind the short-tail blocks.
				if(rabo_corto==false) new_dp.drSurface.SetAtZIndex(framewrk,-5);
				ind_ieds_dibujados++;
			}
			ind_all_dibujados++;
		}
		TracerScreen.WriteLine("PonIEDsEnSipco()------------------------------------------------------------------");

		//	Si no hay IEDs, generamos una pagina del tipo sipco
		if(LoadedGrp.SVGs.Count==0)
		{
			var sipco_page=AddNewPageFromScratch(
				LoadedGrp.getHMI(),
				PrgDef.TipoDePagina.tipo_SIPCO,
				"Sipco",
				Cymemex.Common.ResourceLibrary.Translation.UITextLookupConverter.Traduccion("MsgSIPCO"),
				null);
			sipco_page.isModified = true;
			new_dp = sipco_page;
		}

		// Runs after every page exists, because the arrows need the final page count to wrap
		// around. The total passed counts only the devices drawn, not the header.
		for (int i=0; i<LoadedGrp.SVGs.Count; i++)
			CompletaPagina( LoadedGrp.SVGs.Count, ind_ieds_dibujados, LoadedGrp, i);

		//	Tenemos que marcar como modificado el grupo completo
		if(LoadedGrp.SVGs.Count>0)
			return true;
		else
			return false;
	}

	private void PonUCS(HMIDataObject cab_sipco)
	{
		//	Establece la posicion del grafico UCS y de sus textos, con posiciones fijas
		ucs=new conjunto_sipco();
		ucs.visible=true;
		ucs.elems= new List<FrameworkElement>();

		// la posición 3,4 es la 4ª ya que debemos sacar S(AE en SPCO=1) (es valido para cualquiera de las dos filas del primer SPCO)
		bool rabo_corto=false;
		Point pt_posic=CalculaPosicionBloque(3, out rabo_corto);

		double pos_x=pt_posic.X;
		double pos_y=pt_posic.Y;

		//	Hay que poner una linea que baje del centro del bloque de la SIPCO 1ª fila a la segunda
		Line linea=new Line();
		linea.X1 = ancho_bloque_equipo/2; linea.Y1 = 0;
		linea.X2 = linea.X1; linea.Y2 = -40;
		linea.StrokeThickness = 3;
		linea.Stroke=Brushes.White;
		Panel.SetZIndex(linea, -1);
		PonElemento(Tool.Lifeline, linea, new Point(pos_x,pos_y), dp_prim.drSurface);
		(linea.Tag as ElemDibujo).cnj_sipco=ucs;
		ucs.elems.Add(linea);

		int w=0, h=0;
		var imagen= GetImage(cab_sipco, "UCSImage", null, ref w, ref h, ucs);
		pos_x+=w/4;
		// The image is placed h+30 px above the bus row, and the two text lines are stacked 20 px
		// apart above it.
		pos_y-=h+gap_alto_a_cabecera;
		PonElemento(Tool.Image, imagen, new Point(pos_x+(ancho_bloque_equipo-w)/2, pos_y), dp_prim.drSurface);

		//	Detras de la imagen ponemos el texto UCS en negro
		bool es_texto_editable=true;
		pos_y-=20;
		string ori_value;
		string value= cab_sipco.GetAttribValueByName("TextoUCS_2");
		ori_value=value;
		SIPCOMngr.GetReferencedAttrib(ref value, cab_sipco);
		// A label whose stored value is a reference shows the resolved text but is not editable. A
		// literal value can be edited.
		if(CYMEMEX_Utils.IsReference(ori_value))
		{
			es_texto_editable=false;
		}
		else
			es_texto_editable=true;
		int num_car=-1;
		ExtendedTextBlock txt= GetTextBlock(
			null,
			cab_sipco,
			value,
			"TextoUCS_2",
			"MsgName",
			ori_value,
			es_texto_editable,
			num_car);
		PonElemento(Tool.Text,txt, new Point(pos_x+offset_texto, pos_y), dp_prim.drSurface);
		ucs.elems.Add(txt);

		//	Ponemos el tipo de UCS
		pos_y-=20;
		value= cab_sipco.GetAttribValueByName("TextoUCS_1");
		ori_value=value;
		SIPCOMngr.GetReferencedAttrib(ref value, cab_sipco);
		if(CYMEMEX_Utils.IsReference(ori_value))
		{
			es_texto_editable=false;
		}
		else
			es_texto_editable=true;
		num_car=-1;
		ExtendedTextBlock tc= GetTextBlock(
			null,
			cab_sipco,
			value,
			"TextoUCS_1",
			"MsgModel",
			ori_value,
			es_texto_editable,
			num_car);

		PonElemento(Tool.Text,tc, new Point(pos_x+offset_texto, pos_y), dp_prim.drSurface);
		ucs.elems.Add(tc);

		ActivaGrupo(ucs);
	}

	private void PonTELEMANDO(HMIDataObject cab_sipco)
	{
		//	Establece la posicion del grafico TELEMANDO y el texto asociado
		telemando=new conjunto_sipco();
		string vi_telem=cab_sipco.GetAttribValueByName("TELEMANDO_visible");
		// Visibility is true when the attribute is missing or does not parse as a bool.
		if(vi_telem!=null)
		{
			if(!bool.TryParse(vi_telem, out telemando.visible))
				telemando.visible=true;
		}
		else
			telemando.visible=true;

		telemando.elems= new List<FrameworkElement>();

		//	los swichers de control telem me los pongo en el sipco, en la parte inferior
		//	inicialmente la posición 4ª es la correspondiente a los TELEMANDO
		bool rabo_corto=false;
		// Uses the same anchor block as the UCS graphic, so both groups line up on the header.
		Point pt_posic=CalculaPosicionBloque(3, out rabo_corto);

		double pos_x=pt_posic.X;
		double pos_y=pt_posic.Y;

		//	Hay que poner una linea que baje del centro del bloque de la SIPCO 2ª fila a los interruptores
		Line linea=new Line();
		linea.X1 = 88; linea.Y1 = -18;
		linea.X2 = linea.X1; linea.Y2 = -40;
		linea.StrokeThickness = 3;
		linea.Stroke=Brushes.White;
		PonElemento(Tool.Lifeline,linea, new Point(pos_x,pos_y), dp_prim.drSurface);
		Panel.SetZIndex(linea, -1);
		(linea.Tag as ElemDibujo).cnj_sipco=telemando;
		telemando.elems.Add(linea);

		//	Esta es la  linea horizontal
		linea=new Line();
		linea.X1 = 88; linea.Y1 = -18;
		linea.X2 = linea.X2 + 531 + 10; linea.Y2 = -18;
		linea.StrokeThickness = 3;
		linea.Stroke=Brushes.White;
		Panel.SetZIndex(linea, -1);
		PonElemento(Tool.Lifeline,linea, new Point(pos_x,pos_y), dp_prim.drSurface);
		(linea.Tag as ElemDibujo).cnj_sipco=telemando;
		telemando.elems.Add(linea);

		//	Para los modems, si no existen los datadefs, no ponemos nada. Si existen, ponemos la imagen correspondiente
		int w=0, h=0;
		var imagen= GetImage(cab_sipco, "MODEMImage", null, ref w, ref h, telemando);
		PonElemento(Tool.Image, imagen, new Point(pos_x+177, pos_y-15-3-7-6), dp_prim.drSurface);

		//	Iconos
		pos_x = pos_x + linea.X2 - 10;
		pos_y += linea.Y2;
		imagen= GetImage(cab_sipco, "TELEMANDOImage", "TELEMANDO_visible", ref w, ref h, telemando, true, true);

		// The icon's bottom edge is set 15 px below the line so the line meets the icon.
		pos_y = pos_y - h + 15;
		PonElemento(Tool.Image, imagen, new Point(pos_x, pos_y), dp_prim.drSurface);

		//	Obtiene un texto editable.
		pos_y-=20;
		String val;
		val=cab_sipco.GetAttribValueByName("TextoTELEMANDO");
		ExtendedTextBlock tc= GetTextBlock(
			null,
			cab_sipco,
			val,
			"TextoTELEMANDO",
			null,
			null,
			true);
		PonElemento(Tool.Text,tc, new Point(pos_x+offset_texto, pos_y), dp_prim.drSurface);
		telemando.elems.Add(tc);

		ActivaGrupo(telemando);
	}
	#endregion
}
}
