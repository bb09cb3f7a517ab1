using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using System.IO;
using Cymemex;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.ResourceLibrary;
using Xceed.Wpf.Toolkit;
using System.Windows.Shapes;

using ConfigToolCommons;


using System.Windows.Threading;
using Cymemex.Common.ResourceLibrary.Translation;
using System.Media;
using Cymemex.Common.TracerScreen;
using Cymemex.Comon.XMLLibrary;


using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.ICFDataManager.Models;
using Microsoft.Practices.Prism.Commands;

using Cymemex.Common.ICFDataManager;
using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Operators;
using System.Runtime.InteropServices.ComTypes;
using static Cymemex.Common.ResourceLibrary.Constants;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Control que se la creación de una pagina de dibujo.
    /// 
    /// Una misma instancia es utilizada para trabajar con todas las páginas existentes
    /// en cada cambio de tab la diferencia estriba en que el programa le pasa como parámetro
    /// el Dataset que debe usar
    /// 
    /// </summary>
    public partial class EditorConsola : UserControl
    {
        #region Connection methods
        /// <summary>
        /// Intenta realizar una conexíon entre cnOriginO (cnDestino) si cnOrigen es cnDestino
        /// se aborta, en realidad el proceso se realiza con cnDestino.comsConn.extremo==null,
        /// con lo que a efectos funcionales, si pinchamos dos veces en un separador no se realizara
        /// la conexión (la segunda vez que pinchemos)
        /// </summary>
        /// <param name="drPage"></param>
        /// <param name="n_p"></param>
        /// <param name="pathInUse"></param>
        /// <param name="cnOrigen"></param>
        /// <param name="cnDestino"></param>
        public ConnectionErrors Try2MakeConection(DrawingPage drPage, Point n_p, ElemDibujo pathInUse, ElemDibujo cnOrigen, ElemDibujo cnDestino, Func<Object, Boolean> cbUpdateGraphIED)
        {
            ConnectionErrors e_error = 0;
            // Clicking the same connector twice is rejected here; the extremo check below also
            // rejects a destination that already ends another link.
            if( cnOrigen == cnDestino )
                return ConnectionErrors.BothExtremesAreEquals;
            else if( cnDestino.comsConn.extremo != null )
                return ConnectionErrors.SecondComsConnHasAnExtreme;
            else if( !ConnectionMngr.ConectoresCompatibles(cnOrigen, cnDestino) )
                return ConnectionErrors.ConnectionRejectedByUser;

            // The model link is created before anything is drawn, so when CommsMngr refuses it the
            // page keeps no half-made graphic connection.
            e_error = CommsMngr.SetConnection(cnOrigen.comsConn.con_node.ConnectivityNodePath, cnDestino.comsConn.con_node.ConnectivityNodePath,
                cbUpdateGraphIED);

            if( e_error != ConnectionErrors.Ok )
                return e_error;


            // Only reached when SetConnection returned Ok, so drawing and model stay in step.
            MakeConection(drPage, n_p, pathInUse, cnOrigen, cnDestino);

            return e_error;
        }

        /// <summary>
        /// Realiza la conexión entre el elemento que aparece seleccionado azul
        /// y el que aparece en rojo después del movimiento del ratón
        /// </summary>
        /// <param name="n_p"></param>
        public void MakeConection(DrawingPage drPage, Point n_p, ElemDibujo elemInUse, ElemDibujo cnOrigen, ElemDibujo cnDestino)
        {

            // Extremos must be set first: the displacement below reads
            // cnDestino.comsConn.extremo.e_conexion, which would be null otherwise.
            SetConnectionExtremos(elemInUse, ref cnOrigen, ref cnDestino);

            FrameworkElement conteiner = SelectorMngr.ObtenContenedorMaximo(cnDestino.elem);
            System.Windows.Shapes.Rectangle rCnDestino = cnDestino.elem as System.Windows.Shapes.Rectangle;
            // Destination position in page coordinates is the container offset plus the rectangle
            // offset inside it, e.g. container at (100,50) and rectangle at (10,0) gives (110,50).
            double cont_left = Canvas.GetLeft(conteiner) + Canvas.GetLeft(rCnDestino);
            double cont_top = Canvas.GetTop(conteiner) + Canvas.GetTop(rCnDestino);
            // delta1 is the gap above the connector and delta2 the gap below it inside the
            // container; both branches currently compute the same offset.
            double delta1 = cont_top;
            double delta2 = Canvas.GetTop(conteiner) + conteiner.ActualHeight - (Canvas.GetTop(rCnDestino) + rCnDestino.ActualHeight);
            Point p_dxdy;
            // The offset moves the link end from the mouse point to the connector centre, e.g.
            // mouse at (120,60) with a 10x10 connector at (110,50) gives (-5,-5).
            if( delta1 < delta2 )
                p_dxdy = new Point(-(n_p.X - (cont_left + rCnDestino.Width / 2.0)), -(n_p.Y - (cont_top + rCnDestino.Height / 2.0)));
            else
                p_dxdy = new Point(-(n_p.X - (cont_left + rCnDestino.Width / 2.0)), -(n_p.Y - (cont_top + rCnDestino.Height / 2.0)));
            GlifosMisc.GestionaDesplazamientoFin(cnDestino.comsConn.extremo.e_conexion, p_dxdy);

            // The link being drawn goes back to taking hit tests once it is anchored.
            elemInUse.elem.IsHitTestVisible = true;
            GestionDibujos.VerificaConexiones(drPage.drSurface);

        }

        /// <summary>
        /// Restablece una conexión que se ha borrado pulsando la opción de undo
        /// en estos momentos ya están configurados cnOrigen/destino en la comProperty.
        /// 
        /// Este método se utiliza con las opciones undo/redo
        /// </summary>
        /// <param name="e_recuperar">Elemento de tipo path a reconectar</param>
        public static void ReconectarConexion(ElemDibujo e_recuperar)
        {
            // Creamos los extremos de la conexión

            e_recuperar.comsConn.conectores.e_conector_origen.comsConn.extremo = new Extremo();
            // Both ends get a fresh Extremo that points back to the restored path, the same state
            // MakeConection leaves, so a later delete or redo finds both ends.
            e_recuperar.comsConn.conectores.e_conector_origen.comsConn.extremo.t_c = TipoConector.Origen;
            e_recuperar.comsConn.conectores.e_conector_origen.comsConn.extremo.e_conexion = e_recuperar;

            e_recuperar.comsConn.conectores.e_conector_destino.comsConn.extremo = new Extremo();
            e_recuperar.comsConn.conectores.e_conector_destino.comsConn.extremo.t_c = TipoConector.Destino;
            e_recuperar.comsConn.conectores.e_conector_destino.comsConn.extremo.e_conexion = e_recuperar;
            // No callback is passed during undo/redo, so the IED graph is not refreshed from here.
            CommsMngr.SetConnection(e_recuperar.comsConn.conectores.e_conector_origen.comsConn.con_node.ConnectivityNodePath,
                e_recuperar.comsConn.conectores.e_conector_destino.comsConn.con_node.ConnectivityNodePath, null);
        }

        /// <summary>
        /// Undoes a link in the comms model and clears both connector extremos so the connectors
        /// can accept a new link; a path with no conectores is left as is.
        /// </summary>
        public static void DesconectarConexion(ElemDibujo e_borrar)
        {
            TracerScreen.WriteLine("DesconectarConexion,L={0},T={1},W={2},H={3}", Canvas.GetLeft(e_borrar.elem), Canvas.GetTop(e_borrar.elem), e_borrar.elem.Width, e_borrar.elem.Height);
            Conectores c = e_borrar.comsConn.conectores;
            if( c == null )
                return;
            // The model link is reset before the extremos are cleared, because the paths are read
            // through the connectors.
            CommsMngr.ResetConnection(c.e_conector_origen.comsConn.con_node.ConnectivityNodePath, c.e_conector_destino.comsConn.con_node.ConnectivityNodePath);
            c.e_conector_origen.comsConn.extremo = null;
            c.e_conector_destino.comsConn.extremo = null;
        }

        /// <summary>
        /// Debug variant: shows the raw connectivity node path, or a run of question marks whose
        /// length tells which lookup failed.
        /// </summary>
        public static void elem_ToolTipOpening_debug(object sender, ToolTipEventArgs e)
        {
            if( !(sender is FrameworkElement) )
            {
                TracerScreen.WriteLine("elem_ToolTipOpening_debug ??");
                return;
            }
            FrameworkElement el = sender as FrameworkElement;

            if( !(el.Tag is ElemDibujo) )
            {
                el.ToolTip = "????";
                return;
            }
            ElemDibujo ed = el.Tag as ElemDibujo;
            if( ed.comsConn.con_node == null )
            {
                el.ToolTip = "?????";
                return;
            }

            ConnectivityNode cn = ed.comsConn.con_node;
            if( cn.ConnectivityNodePath == null )
            {
                el.ToolTip = "??????";
                return;
            }

            el.ToolTip = cn.ConnectivityNodePath;
        }

        /// <summary>
        /// Builds the port tooltip as interface type, optional subtype and optional port direction,
        /// one per line.
        /// </summary>
        public static void elem_ToolTipOpening(object sender, ToolTipEventArgs e)
        {
            if( !(sender is FrameworkElement) )
            {
                TracerScreen.WriteLine("elem_ToolTipOpening_debug ??");
                return;
            }
            FrameworkElement el = sender as FrameworkElement;

            if( !(el.Tag is ElemDibujo) )
            {
                el.ToolTip = "????";
                return;
            }
            ElemDibujo ed = el.Tag as ElemDibujo;
            if( ed.comsConn.con_node == null )
            {
                el.ToolTip = "?????";
                return;
            }

            ConnectivityNode cn = ed.comsConn.con_node;
            if( cn.ConnectivityNodePath == null )
            {
                el.ToolTip = "??????";
                return;
            }

            string txt = null;
            // Caso especial multiple conceción de puertos entre terminales
            if( CommsMngr.IsAMultiConnectionNode(cn) )
            {
                txt = UITextLookupConverter.Traduccion("MsgUnknownType");
                el.ToolTip = txt;
                return;
            }

            txt = DataSource.ObtenTextoDeEnum(cn.IFType.Mstereotype, cn.IFType.Valor);
            if( cn.IFSubType != null )
                txt += NewLineString + DataSource.ObtenTextoDeEnum(cn.IFSubType.Mstereotype, cn.IFSubType.Valor);
            if( !String.IsNullOrEmpty(cn.PortDirection) )
                txt = txt + NewLineString + cn.PortDirection;
            el.ToolTip = txt;
        }
        #endregion

        #region Borrado de todo tipo de elementos


        /// <summary>
        /// Solicita el borrado de los IEDs indicados publicando el evento correspondiente
        /// </summary>
        /// <param name="drpage">Página de dibujo</param>
        /// <param name="listIEDs">IEDs a borrar</param>
        public bool DeleteIEDs(DrawingPage drpage, List<IED> listIEDs)
        {
            // An empty list publishes nothing and returns false.
            if( listIEDs.Count == 0 )
                return false;


            // Deletion is only requested through the event aggregator; the subscriber does the
            // work, so the page is unchanged on return.
            var _eventAggregator = UnityContainerExtensions.Resolve<IEventAggregator>(UnitySingleton.Container);
            // Se publica el evento asociado
            _eventAggregator.GetEvent<DeleteIEDEvent>().Publish(listIEDs);

            return true;

        }


        /// <summary>
        /// Método que ordena borrar los elementos implicados en fm2Delete
        /// Primero los IEDs y después las conexiones que no han sido borradas por ese IED
        /// </summary>
        /// <param name="drpage"></param>
        /// <param name="fm2Delete"></param>
        public void DeleteElementAtCommsPage(DrawingPage drpage, FrameworkElement fm2Delete)
        {
            // Only elements tagged with an ElemDibujo can be deleted; anything else is ignored.
            if( fm2Delete.Tag == null || !(fm2Delete.Tag is ElemDibujo) )
                return;


            var lElemDibujosOfIeds = new List<ElemDibujo>();
            // The element clicked is deleted together with the connections already selected on the
            // page.
            var lElemDibujosOfConnections = GestionDibujos.GetConnectionsSel(drpage);

            // An element whose comsConn holds an IED is treated as an IED block; any other one,
            // including one with a null comsConn, is treated as a connection.
            if( (fm2Delete.Tag as ElemDibujo).comsConn != null &&
                (fm2Delete.Tag as ElemDibujo).comsConn.ied != null )
                lElemDibujosOfIeds.Add(fm2Delete.Tag as ElemDibujo);
            else
                lElemDibujosOfConnections.Add(fm2Delete.Tag as ElemDibujo);

            DeleteElementsAtCommsPage(drpage, lElemDibujosOfIeds, lElemDibujosOfConnections);
        }


        /// <summary>
        /// Método que ordena borrar todos aquellos IEDs y conexiones que habian sido seleccionados
        /// Primero los IEDs y después las conexiones que no han sido borradas por ese IED
        /// </summary>
        /// <param name="drpage"></param>
        public void DeleteSelectedElementsAtCommsPage(DrawingPage drpage)
        {
            // Deletes IEDs and connections selected at the moment the method is called.
            List<ElemDibujo> lElemDibujosIedsDelete = GestionDibujos.GetIEDsSel(drpage);
            List<ElemDibujo> lElemDibujosConnDelete = GestionDibujos.GetConnectionsSel(drpage);
            DeleteElementsAtCommsPage(drpage, lElemDibujosIedsDelete, lElemDibujosConnDelete);
        }


        /// <summary>
        /// Borra los IEDs y conexiones de los parámetros
        /// 
        /// Primero los IEDs y después las conexiones que no han sido borradas por ese IED
        /// </summary>
        /// <param name="drpage"></param>
        /// <param name="lElemDibujosIEDs"></param>
        /// <param name="connections"></param>
        public void DeleteElementsAtCommsPage(DrawingPage drpage, List<ElemDibujo> lElemDibujosIEDs, List<ElemDibujo> connections)
        {
            // IEDs go first, since deleting an IED can also remove its connections; those no
            // longer on the surface are skipped below.
            if( lElemDibujosIEDs.Count > 0 )      // Siempre va a ser uno solo
            {
                List<IED> ieds = new List<IED>();
                // Entries without comsConn or IED are dropped, so DeleteIEDs may get an empty list
                // and do nothing.
                for( int n = 0; n < lElemDibujosIEDs.Count; n++ )
                    if( lElemDibujosIEDs[n].comsConn != null && lElemDibujosIEDs[n].comsConn.ied != null )
                        ieds.Add(lElemDibujosIEDs[n].comsConn.ied);
                DeleteIEDs(drpage, ieds);
            }

            if( connections.Count > 0 )
            {
                // Solo borramos las conexiones cuyo canal de comunicaciones esta desconectado
                // Añadimos al grupo de selección el elemento hasta que todos los que aparecen a
                // la vuelta de la lista ya estan a false.
                // Finalmente borramos en un proceso 
                RemoveAllSelections(drpage);
                for( int n = 0; n < connections.Count; n++ )
                    if( connections[n].elem != null && drpage.drSurface.Children.Contains(connections[n].elem) )
                        AddItem2SelectionGroup(drpage.drSurface, connections[n].elem, Canvas.GetLeft(connections[n].elem), Canvas.GetTop(connections[n].elem));
                // Passing true makes RemoveAllSelections delete the selected items instead of only
                // deselecting them.
                RemoveAllSelections(drpage, true);
            }
        }
        #endregion


        #region Relativo a dibujo

        /// <summary>
        /// Método que permite establecer los eventos relativos
        /// a mouse sobre las superficies de dibujo.
        /// </summary>
        /// <param name="dPage"></param>
        public void SetMouseEnterLeaveFunctions(DrawingPage dPage, bool isEditable)
        {

            // Comms pages always get the editable cursor handlers; HMI pages pick them by
            // isEditable; PANEL and SIPCO pages get none.
            switch( dPage.pageType )
            {
                case PrgDef.TipoDePagina.tipo_Comms:
                    dPage.drSurface.MouseLeave += new MouseEventHandler(cbCYMEMEX_MouseLeaveCanvas);
                    dPage.drSurface.MouseEnter += new MouseEventHandler(cbCYMEMEX_MouseEnterCanvas);
                    break;

                case PrgDef.TipoDePagina.tipo_HMI:
                    // Focus loss on HMI pages is only traced.
                    dPage.drSurface.LostFocus += drSurface_LostFocus;
                    dPage.drSurface.LostKeyboardFocus += drSurface_LostKeyboardFocus;


                    if( isEditable )
                    {
                        dPage.drSurface.MouseLeave += new MouseEventHandler(cbCYMEMEX_MouseLeaveCanvas);
                        dPage.drSurface.MouseEnter += new MouseEventHandler(cbCYMEMEX_MouseEnterCanvas);
                    }
                    else
                    {
                        dPage.drSurface.MouseLeave += new MouseEventHandler(cbCYMEMEX_MouseLeaveNonEditableCanvas);
                        dPage.drSurface.MouseEnter += new MouseEventHandler(cbCYMEMEX_MouseEnterNonEditableCanvas);
                    }

                    break;

                case PrgDef.TipoDePagina.tipo_PANEL:
                    break;

                case PrgDef.TipoDePagina.tipo_SIPCO:
                    break;

                // An unknown page type is reported as a programming error and no handlers are
                // attached.
                default:
                    CentralConsoleAndErrorManager.AddError(
                       CentralConsoleAndErrorManager.ErrorType.PROGRAMATION,
                       CentralConsoleAndErrorManager.ErrorDetails.FINAL_USER,
                       "Page type " + dPage.pageType + " not found", null);
                    break;
            }
        }

        private void drSurface_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TracerScreen.WriteLine("LostKeyboardFocus()!!");
        }

        private void drSurface_LostFocus(object sender, RoutedEventArgs e)
        {
            TracerScreen.WriteLine("LostFocus()!!");
        }

        /// <summary>
        /// Evento, que se dispara cuando siendo editable,
        /// el raton entra en la superficie de dibujo.
        /// 
        /// Si se cumplen las restricciones, se cambiara el cursor
        /// a la herramienta seleccionada.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void cbCYMEMEX_MouseEnterCanvas(object sender, RoutedEventArgs args)
        {
            try
            {
                // No cambiamos el cursor mietras ColorPicker este abierto
                if( ColorBordeCBox.IsDropDownOpen || ColorFondoCBox.IsDropDownOpen || ColorPageBackGroundCBox.IsDropDownOpen )
                    return;

                // Si esteamos desde configurador no que remos cambios de cursores
                if( Canvas_State == CanvasState.Configuring )
                    return;

                // Entering the canvas ends any state left over from outside it, apart from
                // Configuring.
                Canvas_State = CanvasState.Idle;

                // Actualmente la sección esta relacionada con el canvas activo del NUEVO CONTENEDOR
                // que permite tener multiples paginas activas
                if( !superBlockPagesList.ActiveBlockPage.ActiveContainer.IsFocused )
                    superBlockPagesList.ActiveBlockPage.ActiveContainer.Focus();

                if( GetActivePage().Hmi != null )
                    if( GetActivePage().Hmi.screenProp != null )
                    {
                        // En paneles e impresoras no debe haber dibujo
                        if( GetActivePage().Hmi.screenProp.IsFreeDrawingAllowed )
                        {
                            // Picking a drawing tool drops the current selection so the new shape
                            // is not drawn while other items stay selected.
                            if( toolBoxView.SelectedTool != Cymemex.Common.ResourceLibrary.SVG.Tool.SELECTION )
                                RemoveAllSelections(GetActivePage());
                            SetCursor2SelectedTool(toolBoxView.SelectedTool);
                            return;
                        }
                    }

                // Pages that forbid free drawing, or have no screen properties, have their tool
                // buttons reset.
                toolBoxView.ResetToolButtons();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Evento, que se dispara cuando el raton abandona el canvas.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void cbCYMEMEX_MouseLeaveCanvas(object sender, RoutedEventArgs args)
        {
            try
            {

                if( !superBlockPagesList.ActiveBlockPage.IsAnyActivePage )
                    return;

                // (-1,-1) marks the mouse as outside the canvas in the status bar.
                posMouse.X = -1d;
                posMouse.Y = -1d;
                statView.UpdatePosAtStatus(posMouse);
            }
            catch
            {
            }

        }

        private void cbCYMEMEX_MouseEnterNonEditableCanvas(object sender, RoutedEventArgs args)
        {
            // No cambiamos el cursor mietras ColorPicker este abierto
            if( ColorBordeCBox.IsDropDownOpen || ColorFondoCBox.IsDropDownOpen || ColorPageBackGroundCBox.IsDropDownOpen )
                return;
            // Non-editable pages show a "no" cursor over the whole application until the mouse
            // leaves.
            Mouse.OverrideCursor = Cursors.No;
        }

        private void cbCYMEMEX_MouseLeaveNonEditableCanvas(object sender, RoutedEventArgs args)
        {
            try
            {
                // The override is cleared before anything else so the cursor is restored even if
                // the checks after it throw.
                Mouse.OverrideCursor = null;

                if( !superBlockPagesList.ActiveBlockPage.IsAnyActivePage )
                    return;

            }
            catch
            {
            }
        }

        /// <summary>
        /// Static, so the state is shared by every page handled by this control; setting the same
        /// value again does not refresh the status bar.
        /// </summary>
        private static CanvasState Canvas_State
        {
            get { return canvasState; }
            set
            {
                if( canvasState == value )
                    return;
                canvasState = value;
                // The status text is the translation of the state name, so each CanvasState name
                // needs a translation key.
                statView.UpdateMiscAtStatus(UITextLookupConverter.Traduccion(canvasState.ToString()));
            }
        }

        private StatPolilinea Stat_polilinea_dibujando
        {
            get { return stat_polilinea_dibujando; }
            set
            {
                stat_polilinea_dibujando = value;
                TracerScreen.WriteLine("stat_polilinea_dibujando={0}", stat_polilinea_dibujando.ToString());
            }
        }
        #endregion

        #region Eventos de drSurface

        /// <summary>
        /// Método que permite establecer los eventos relativos
        /// a manipulación de los botones del mouse sobre las superficies
        /// de dibujo.
        /// </summary>
        /// <param name="dPage"></param>
        public void SetMouseButtonOpsFunctions(DrawingPage dPage)
        {

            // Comms and HMI pages share the full drawing handlers; PANEL pages can only select and
            // SIPCO pages get none.
            switch( dPage.pageType )
            {
                case PrgDef.TipoDePagina.tipo_Comms:
                case PrgDef.TipoDePagina.tipo_HMI:
                    dPage.drSurface.MouseLeftButtonDown += new MouseButtonEventHandler(cbCYMEMEX_MouseLeftButtonDownAtCanvas);    // Variables habituales
                    dPage.drSurface.MouseLeftButtonUp += new MouseButtonEventHandler(cbCYMEMEX_MouseLeftButtonUpAtCanvas);
                    dPage.drSurface.MouseRightButtonDown += new MouseButtonEventHandler(cbCYMEMEX_MouseRightButtonDownAtCanvas);
                    dPage.drSurface.MouseWheel += drSurface_MouseWheel;

                    break;
                case PrgDef.TipoDePagina.tipo_PANEL:
                    dPage.drSurface.MouseLeftButtonDown += new MouseButtonEventHandler(cbCYMEMEX_MouseLeftButtonDownAtLedBlockCanvas);    // Variables habituales
                    dPage.drSurface.MouseLeftButtonUp += new MouseButtonEventHandler(cbCYMEMEX_MouseLeftButtonUpAtCanvas);
                    break;
                case PrgDef.TipoDePagina.tipo_SIPCO:

                    break;

                default:
                    CentralConsoleAndErrorManager.AddError(
                       CentralConsoleAndErrorManager.ErrorType.PROGRAMATION,
                       CentralConsoleAndErrorManager.ErrorDetails.FINAL_USER,
                       "Page type " + dPage.pageType + " not found", null);
                    break;
            }
        }

        void drSurface_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            TracerScreen.WriteLine("drSurface_MouseWheel(),e.Delta={0}", e.Delta);
            // Only Ctrl+wheel zooms; a plain wheel is left unhandled so the page can scroll.
            bool bCtrl = ((Keyboard.Modifiers & ModifierKeys.Control) > 0);

            if( !bCtrl )
                return;

            if( !IsCanvasActive() )
                return;

            // A zero delta changes nothing but is still marked handled.
            if( e.Delta > 0 )
                imgZoomPlus();
            else if( e.Delta < 0 )
                imgZoomMinus();

            e.Handled = true;

        }

        /// <summary>
        /// Evento que se produce cuando el botón derecho del mouse, se ha 
        /// pulsado en el canvas.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCYMEMEX_MouseRightButtonDownAtCanvas(object sender, MouseButtonEventArgs e)
        {
            TracerScreen.WriteLine("cbCYMEMEX_MouseRightButtonDownAtCanvas");

            Point n_p;

            if( !CYMEMEX_Mouse.GetMouseFilteredPosition(superBlockPagesList.ActiveBlockPage.ActivePage, out n_p) )
                return;

            // Right-click selects the item under the mouse first, so the context menu works on it.
            ManageSelectElements(GetActivePage(), n_p);


            // The click point is kept for actions started from the context menu.
            ptRightClickMouse = n_p;
        }

        /// <summary>
        /// Evento que se produce cuando el botón izquierdo del mouse, se ha 
        /// pulsado en el canvas.
        /// 
        /// hay 4 posibilidades:
        ///     se internta dibujar algo
        ///     se pincha sobre un path o variable
        ///     seleccionamos un grupo
        ///     nada mas pinchar en la superficie de diseño
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCYMEMEX_MouseLeftButtonDownAtCanvas(object sender, MouseButtonEventArgs e)
        {
            TracerScreen.WriteLine("cbCYMEMEX_MouseLeftButtonDownAtCanvas()");

            // No mouse edits while the configurator is in use.
            if( Canvas_State == CanvasState.Configuring )
                return;

            fmElUsing = null;

            Point n_p;

            if( !CYMEMEX_Mouse.GetMouseFilteredPosition(superBlockPagesList.ActiveBlockPage.ActivePage, out n_p) )
                return;

            // Capture keeps the mouse-move and button-up events coming when a drag leaves the
            // surface.
            GetActivePage().drSurface.CaptureMouse();      // Para poder hacer free draw


            // Inicia el proceso de dibujar algo
            if( ManageStartDrawing(GetActivePage(), n_p) )
                return;

            // Inicia el proceso de seleccionar algún objeto de dibujo de la página, incluida su eliminación
            if( ManageSelectElements(GetActivePage(), n_p) )
                return;

            // Inicia el proceso de seleccionar mas de un item a través de un cuadrado de selección
            if( ManageMultiSelector(GetActivePage(), n_p) )
                return;


        }


        /// <summary>
        /// Evento que se produce cuando el botón izquierdo del mouse, se ha 
        /// pulsado en el canvas de un bloque de leds.
        /// 
        /// Solo permite seleccionar los objetos de dibujo de la página.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbCYMEMEX_MouseLeftButtonDownAtLedBlockCanvas(object sender, MouseButtonEventArgs e)
        {
            if( Canvas_State == CanvasState.Configuring )
                return;

            fmElUsing = null;

            Point n_p;

            if( !CYMEMEX_Mouse.GetMouseFilteredPosition(superBlockPagesList.ActiveBlockPage.ActivePage, out n_p) )
                return;

            GetActivePage().drSurface.CaptureMouse();      // Para poder hacer free draw

            // Inicia el proceso de seleccionar algún objeto de dibujo de la página, incluida su eliminación
            if( ManageSelectElements(GetActivePage(), n_p) )
                return;
        }



        private bool ManageStartDrawing(DrawingPage currentPage, Point ptSelectionPointObj)
        {
            TracerScreen.WriteLine("ManageStartDrawing()");
            if( toolBoxView.SelectedTool != Tool.SELECTION
                && ((currentPage.Hmi.screenProp == null) || (currentPage.Hmi.screenProp.IsFreeDrawingAllowed == true))
                )
            {
                // Iniciamos el dibujo del objeto, estableciéndonos los puntos de partida del objeto
                ptStartMouseElDrawing.X = CYMEMEX_Utils.Adjust2Step(ptSelectionPointObj.X, currentPage.Step);
                // The start point snaps to the page grid, e.g. x=23 with step 10 gives 20.
                ptStartMouseElDrawing.Y = CYMEMEX_Utils.Adjust2Step(ptSelectionPointObj.Y, currentPage.Step);

                ElemDibujo EDrawingBefore = elemDibujando;
                elemDibujando = StartDrawingElement();

                // A null element means drawing could not start, so capture is released and the
                // tool reverts to selection.
                if( elemDibujando == null ) // Dibujar IED con alguno IED off
                {
                    Canvas_State = CanvasState.Idle;
                    // ignora_mouse_move silences the mouse-move event that releasing capture can
                    // raise.
                    ignora_mouse_move = true;
                    currentPage.drSurface.ReleaseMouseCapture();
                    elemDibujando = new ElemDibujo(this, Tool.SELECTION, null);
                    ignora_mouse_move = false;
                    return true;
                }

                // Getting back the same graphic means a polyline is continued, so it is not added
                // to the surface a second time.
                if( EDrawingBefore != null )
                    if( elemDibujando.elem == EDrawingBefore.elem )
                    {
                        TracerScreen.WriteLine("Empalma!");
                        Canvas_State = CanvasState.Drawing;
                        TracerScreen.WriteLine(Canvas_State.ToString());
                        return true;    // No hay nada dibujado se trata de un disparo en vacío,
                    }
                TracerScreen.WriteLine("elDrawing={0}", elemDibujando.tipo_elem.ToString());
                currentPage.drSurface.Children.Add(elemDibujando.elem);
                // Physical text always at top
                if( elemDibujando.tipo_elem == Tool.PHYSICAL_TEXT )
                    currentPage.drSurface.SetAtTopZIndex(elemDibujando.elem);

                // Positions are set through the page, not Canvas directly.
                currentPage.SetLeft(elemDibujando.elem, ptStartMouseElDrawing.X);
                currentPage.SetTop(elemDibujando.elem, ptStartMouseElDrawing.Y);

                Canvas_State = CanvasState.Drawing;
                return true;

            }
            return false;
        }

        private bool ManageSelectElements(DrawingPage currentPage, Point ptSelectionPointObj)
        {
            FrameworkElement fm_elUsingBefore =
                  superBlockPagesList.ActiveBlockPage.ActivePage.drSurface.InputHitTest(ptSelectionPointObj) as FrameworkElement;


            // A click on empty space clears the selection and cancels a half-made connection.
            if( fm_elUsingBefore == null )
            {
                // No hay nada seleccionado, se trata de un click de disparo en vacío, la función termina

                // Remover todas las selecciones existentes
                RemoveAllSelections(currentPage);

                // Desconectar conexión que fue empezada pero no finalizada
                if( currentPage.cur_conector != null )
                {
                    ElemDibujo dp = currentPage.cur_conector;
                    ActualizaConector(currentPage.cur_conector, false);
                    currentPage.cur_conector = null;

                    // The cancelled connector is kept in undo/redo so it can be restored.
                    currentPage.undoObject.InsertInUnDoRedoForCursorConector(this, dp, currentPage.cur_conector);

                    currentPage.RefrescaProperties();
                }

                Canvas_State = CanvasState.Idle;
                ignora_mouse_move = true;
                currentPage.drSurface.ReleaseMouseCapture();     // Para poder soltar free draw
                ignora_mouse_move = false;
                return true;
            }

            // Si ha pulsado el WarningIndicator, cojo el FrameWork que hay detrás
            if( fm_elUsingBefore is WarningIndicator )
                fm_elUsingBefore = GetFrameworkElementFromWarningIndicator(fm_elUsingBefore);

            // Si es una etiqueta el elemento seleccionado salvo que este una etiqueta
            // en modelo seleccionado en este caso pasamos la referencia al path
            if( GestionDibujos.IsLabel(fm_elUsingBefore) )
            {

                // A click on a label of the only selected item, if it is not a model type, moves
                // the label; otherwise the click acts on the owning element.
                if( GetNumberOfSelectedItems() == 1 && GestionDibujos.IsItemSelected(((ElementLabel)fm_elUsingBefore).eDib.elem) && (!GestionDibujos.EsDeTipo(((ElementLabel)fm_elUsingBefore).eDib.elem, Tool.TYPE_A_MODEL)) )
                {
                    ptStartMouseElMoving.X = ptSelectionPointObj.X;
                    ptStartMouseElMoving.Y = ptSelectionPointObj.Y;
                    ptInitLabelPosition = new Point(Canvas.GetLeft(fm_elUsingBefore), Canvas.GetTop(fm_elUsingBefore));
                    fmElUsing = fm_elUsingBefore;

                    Canvas_State = CanvasState.RelocatingLabel;
                    return true;
                }
                else
                    fm_elUsingBefore = ((ElementLabel)fm_elUsingBefore).eDib.elem;
            }

            // Si ha pulsado sobre un Path o sobre un Rectangulo, o sobre un Text de 
            // tipo PHYSICAL_TEXT
            if( GestionDibujos.IsItemSelectable(fm_elUsingBefore) )
            {
                // Guardamos en ptStartMouseElMoving el punto de partida del movimiento a realizar sobre el objeto
                ptStartMouseElMoving.X = ptSelectionPointObj.X;
                ptStartMouseElMoving.Y = ptSelectionPointObj.Y;
                ElemDibujo eDrB = fm_elUsingBefore.Tag as ElemDibujo;

                // Connector rectangles do not take selection: the click is consumed so the
                // connection code can use it.
                if( eDrB.comsConn.con_node != null )
                    return true;

                // Por último cogemos el objeto contenedor que encierra a este otro objeto
                // ya que es el sobre el que actualmente estamos trabajando
                fm_elUsingBefore = SelectorMngr.ObtenContenedorMaximo(fm_elUsingBefore);

                // Dependiendo de si dicho objeto estaba ya seleccionado o no, realizamos un tipo de acción
                if( GestionDibujos.IsItemSelected(fm_elUsingBefore) )
                {
                    // Ctrl on an already selected item removes it; without Ctrl it stays selected,
                    // ready to drag.
                    if( Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) )
                    {
                        // Pulsamos el elemento estando algún otro seleccionado ha sido
                        // con control,con lo que entenderemos que queremos quitarlo de
                        // la selección que había.
                        RemoveItemFromSelectionGroup(currentPage, fm_elUsingBefore);
                    }

                    Canvas_State = CanvasState.Selecting;
                    currentPage.RefrescaProperties();
                    return true;
                }

                // Si no estaba seleccionado lo que estamos haciendo es que queremos añadir
                // al grupo seleccionado o bien queremos seleccionar otro elemento que nos a la selección
                // actual, con lo que debemos previamente quitar la selección actual
                if( IsAnyItemSelected() || currentPage.cur_conector != null )
                {
                    // Solo quitamos la selección si no esta presente la CtrlAdd
                    if( !Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) )
                    {
                        RemoveAllSelections(currentPage);

                        // Desconectar conexión que fue empezada pero no terminada
                        if( currentPage.cur_conector != null )
                        {
                            ElemDibujo dp = currentPage.cur_conector;
                            ActualizaConector(currentPage.cur_conector, false);
                            currentPage.cur_conector = null;

                            currentPage.undoObject.InsertInUnDoRedoForCursorConector(this, dp, currentPage.cur_conector);

                            currentPage.RefrescaProperties();
                        }
                    }

                }

                // The element is added when nothing is selected or when Ctrl extends the
                // selection.
                if( IsAnyItemSelected() == false || (IsAnyItemSelected() == true && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))) )
                {
                    eDrB = fm_elUsingBefore.Tag as ElemDibujo;
                    // A connection can't be selected while a connector is pending; a beep signals
                    // the refused click.
                    if( currentPage.cur_conector == null || eDrB.tipo_elem != Tool.CONECTION )
                        AddItem2SelectionGroup(currentPage.drSurface, fm_elUsingBefore, Canvas.GetLeft(fm_elUsingBefore), Canvas.GetTop(fm_elUsingBefore));
                    else
                        SystemSounds.Beep.Play();
                }

                Canvas_State = CanvasState.Selecting;
                return true;
            }


            // Si ha pulsado sobre un selector entonces configuramos todo para poder realizar una operación
            // de estiramiento del selector
            if( CYMEMEX_Misc.IsSelector(fm_elUsingBefore) == true )
            {
                ptStartMouseElMoving.X = ptSelectionPointObj.X;
                ptStartMouseElMoving.Y = ptSelectionPointObj.Y;

                Canvas_State = CanvasState.Selecting;
                return true;

            }
            if( CYMEMEX_Misc.IsGlifo(fm_elUsingBefore) == true )
            {
                ptStartMouseElMoving.X = ptSelectionPointObj.X;
                ptStartMouseElMoving.Y = ptSelectionPointObj.Y;
                glifoArrastrando = fm_elUsingBefore.Tag as Glifo;

                Canvas_State = CanvasState.SelectingGlifo;
                return true;
            }




            // Hitting something that can't be selected still cancels any pending connector.
            if( currentPage.cur_conector != null )
            {
                ElemDibujo dp = currentPage.cur_conector;
                ActualizaConector(currentPage.cur_conector, false);
                currentPage.cur_conector = null;

                currentPage.undoObject.InsertInUnDoRedoForCursorConector(this, dp, currentPage.cur_conector);

                currentPage.RefrescaProperties();
            }
            if( IsAnyItemSelected() && (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl)) )
            {
                RemoveAllSelections(currentPage);
                Canvas_State = CanvasState.Idle;
            }
            // False lets the caller start a rubber-band selection.
            return false;
        }

        /// <summary>
        /// Método que retorna el contenedor asociado a la <see cref="FrameworkElement"/>
        /// siendo esta el <see cref="WarningIndicator"/>, si no encuentra el <see cref="FrameworkElement"/>
        /// devuelve nulo.
        /// </summary>
        /// <param name="elSelected">Elemento seleccionado</param>
        /// <returns>La <see cref="FrameworkElement"/> asociada.</returns>
        private FrameworkElement GetFrameworkElementFromWarningIndicator(FrameworkElement elSelected)
        {
            if( elSelected is WarningIndicator )
            {
                ElemDibujo elementDibujo = (elSelected as WarningIndicator).hostElemDib;
                if( elementDibujo != null )
                    return elementDibujo.elem;
            }

            return null;
        }

        private bool ManageMultiSelector(DrawingPage currentPage, Point ptSelectionPointObj)
        {
            // En este momento iniciamos el dibujo de un rectangulo transparente
            ptMultipleSelectionInitPoint = ptSelectionPointObj;

            // The rubber band starts at the click point with no size; later mouse moves resize it.
            System.Windows.Shapes.Rectangle selrec = InitSelectionSquare();
            currentPage.drSurface.Children.Add(selrec);
            currentPage.SetLeft(selrec, ptMultipleSelectionInitPoint.X);
            currentPage.SetTop(selrec, ptMultipleSelectionInitPoint.Y);
            Canvas_State = CanvasState.MultiSelecting;
            return true;
        }
        #endregion
    }

}
