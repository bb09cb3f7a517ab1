using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.DependencyInjection;
using static CYMEMEX.DrameNia.Editor.EditorConsola;
using Cymemex.Common.TracerScreen;
using Cymemex.Common.ResourceLibrary.SVG;
using Cymemex.Common.ResourceLibrary;

namespace CYMEMEX.DrameNia.Editor
{
    /// <summary>
    /// Clase para gestionar todo lo relacionado con las conexiones.
    /// </summary>
    public static class ConnectionMngr
    {
        /// <summary>
        /// Indica si los eventos de IED están siendo procesados
        /// </summary>
        static bool IEDSelectingEvents = false;
        /// <summary>
        /// Obtiene el framework element que representa el IED del buscado en la página.
        /// </summary>
        /// <param name="drSurface"></param>
        /// <param name="searchedIED"></param>
        /// <returns></returns>  
        public static FrameworkElement GetIEDRepresentationFromPage(DrawingSurface drSurface, IED searchedIED)
        {
            // Only Ficha elements under the surface are searched; the first one whose comsConn.ied
            // is the same instance wins, and null is returned when none matches.
            List<ElemDibujo> FEligados = new List<ElemDibujo>();
            // Todos los elementos debajo de FEparent
            GestionDibujos.ObtenElementosEnCanvas(drSurface, FEligados, true, GestionDibujos.EsDeTipo, Tool.Ficha);
            for (int i = 0;i < FEligados.Count;i++)
            {
                if (FEligados[i].comsConn!=null && FEligados[i].comsConn.ied!=null)
                    if (FEligados[i].comsConn.ied == searchedIED)
                        return FEligados[i].elem;
            }
            return null;
        }

        /// <summary>
        /// Indica si los conectores origen, destino son compatibles.
        /// </summary>
        /// <param name="origen"></param>
        /// <param name="destino"></param>
        /// <returns></returns>
        public static bool ConectoresCompatibles(ElemDibujo origen, ElemDibujo destino)
        {
            if (origen==null || destino == null)
                return false;
            
            // A connector cannot be joined to itself.
            if (origen==destino)
                return false;
            // Both elements must have comsConn and con_node set here, because only null elements
            // and identity are checked first.
            return CommsMngr.AreCompatibleConnectors(origen.comsConn.con_node, destino.comsConn.con_node);
        }

        /// <summary>
        /// Aplicable a conectores del IED
        /// Obtiene si un conector de cara N o S.
        /// </summary>
        /// <param name="conector"></param>
        /// <returns></returns>
        public static Cymemex.Common.ICFDataManager.Models.nsew ObtenNSDeConector(ElemDibujo conector)
        {
            double Top = Canvas.GetTop(conector.elem);
            // Connectors whose top edge is above 15 units in the device canvas count as north;
            // everything else, including exactly 15, counts as south.
            if (Top < 15.0)  // NORTH
                return Cymemex.Common.ICFDataManager.Models.nsew.N;
            else
                return Cymemex.Common.ICFDataManager.Models.nsew.S;
        }

        /// <summary>
        /// Obtiene el indice W o E del conector segun la posición en canvas.
        /// </summary>
        /// <param name="conector"></param>
        /// <returns></returns>
        public static int Obten_ind_NSEWDeConector(ElemDibujo conector)
        {
            // A missing connector or element gives index 0, the same value a real port could
            // return.
            if (conector == null || conector.elem == null)
                return 0;
            return CommsMngr.GetPortIndex(Canvas.GetLeft(conector.elem));
        }

        /// <summary>
        /// Obtiene el elemento alias (textblock) de un conector.
        /// Ha de ser texblock y estar alineado con el conector y dentro de un margen.
        /// </summary>
        /// <param name="conector"></param>
        /// <param name="elementos"></param>        
        /// <returns></returns>
        public static ElemDibujo ObtenAliasDeConector(ElemDibujo conector, List<ElemDibujo> elementos)
        {
            Rectangle r = conector.elem as Rectangle;
            // Posicion y dimensisones del conector
            double l0 = Canvas.GetLeft(conector.elem);
            double t0 = Canvas.GetTop(conector.elem);
            double w0 = conector.elem.Width;
            double h0 = conector.elem.Height;
            // margen de holgura
            double margen = 2.0;
            for (int i = 0;i<elementos.Count;i++)
            {
                ElemDibujo e = elementos[i];
                if (e.tipo_elem != Tool.Texto)
                    continue;
                TextBlock tb = e.elem as TextBlock;
                TracerScreen.WriteLine("tb.Text={0}", tb.Text);
                double l = Canvas.GetLeft(e.elem);
                double t = Canvas.GetTop(e.elem);
                if( l < l0-margen)
                    continue;
                if (l > l0 + w0 + margen)
                    continue;
                if (t < t0 - margen)
                    continue;
                if (t > t0 + h0 + margen)
                    continue;
                // The first matching text in list order is returned, so overlapping labels depend
                // on that order.
                return e;
            }
            return null;
        }

        /// <summary>
        /// Obtiene el porque del porqué está (o no) representada una conexion
        /// </summary>
        /// <param name="conexion"></param>
        /// <returns></returns>
        public static string ConexionToolTip(ElemDibujo conexion)
        {
            ElemDibujo ond = conexion.comsConn.conectores.e_conector_origen;
            ElemDibujo nde = conexion.comsConn.conectores.e_conector_destino;
            // With no destination connector the tooltip is just the marker "###".
            if (nde == null)
                return "###";
            FrameworkElement ond_ied_gap = SelectorMngr.ObtenContenedorMaximo(ond.elem);
            ElemDibujo ond_ied = ond_ied_gap.Tag as ElemDibujo;
            FrameworkElement nde_ied_gap = SelectorMngr.ObtenContenedorMaximo(nde.elem);
            ElemDibujo nde_ied = nde_ied_gap.Tag as ElemDibujo;
            // Placeholder text stays in the tooltip when a connector has no alias element.
            string stralias_ond = "alias_origen";
            if (ond.comsConn.alias != null)
            {
                ElemDibujo aliason = ond.comsConn.alias;
                ExtendedTextBlock txbnd = aliason.elem as ExtendedTextBlock;
                stralias_ond = txbnd.Text;
            }
            string stralias_nde = "alias_destino";
            if (nde.comsConn.alias != null)
            {
                ElemDibujo aliasnde = nde.comsConn.alias;
                ExtendedTextBlock txbnd = aliasnde.elem as ExtendedTextBlock;
                stralias_nde = txbnd.Text;
            }
            string res = "";
            try
            {
                // Failures while building the device lines leave res empty, so the tooltip may
                // then hold only the bracketed subtype part.
                if (ond.comsConn.con_node.IFType != null)
                    res = ond_ied.comsConn.ied.Desc + "," + stralias_ond + Constants.NewLineString +
                                                                nde_ied.comsConn.ied.Desc + "," + stralias_nde + Constants.NewLineString +
                                                                "[" + DataSource.ObtenTextoDeEnum(ond.comsConn.con_node.IFType.Mstereotype, ond.comsConn.con_node.IFType.Valor);
            }
            catch { }
            if (ond.comsConn.con_node.IFSubType != null)
                res = res + ","+DataSource.ObtenTextoDeEnum(ond.comsConn.con_node.IFSubType.Mstereotype, ond.comsConn.con_node.IFSubType.Valor);
            // The closing bracket is added even when no opening bracket was written.
            res += "]";
            return res;
        }

        /// <summary>
        /// Ajustar el tamaño del IED segun los textos (alias) y numero de conectores
        /// </summary>
        /// <param name="fe_ied"></param>
        /// <param name="conectores"></param>
        public static void SetNewSize(Canvas fe_ied, List<ElemDibujo> conectores)
        {
            FrameworkElement label_frame = null;
            string etiqueta = null;
            List<ElemDibujo> listElements = new List<ElemDibujo>();
            GestionDibujos.ObtenElementosEnCanvas(fe_ied, listElements, true);  // Obtemos la etiqueta y el rectangulo del borde
            // Stops early once both the border and the label are found; the last match wins when
            // either appears more than once.
            foreach (ElemDibujo e_d in listElements)
            {
                if(IsBorder(e_d))
                    label_frame = e_d.elem;
                if (IsLabel(e_d))
                    etiqueta = (e_d.elem as ExtendedTextBlock).Text;
                if(label_frame!=null && etiqueta!=null)
                    break;
            }
            int n_N, n_S;
            Obten_nN_y_nS(conectores, out n_N, out n_S);
            // The width follows the busier side; for 3 north and 5 south connectors the size is
            // computed for 5 ports plus the label text, which may be null.
            Size newSize = Cymemex.Common.ICFDataManager.Operators.CommsMngr.CalculateIEDSize(Math.Max(n_N, n_S), etiqueta);
            fe_ied.Width = newSize.Width;
            // Only the width changes; the height stays as it was.
            if(label_frame!=null)
                label_frame.Width=newSize.Width;
            return;
        }

        public static bool IsBorder(ElemDibujo e_d)
        {
            // A border is a line-type rectangle taller than 30 units that CommsMngr also
            // recognises as a connector shape.
            if (e_d.tipo_elem == Tool.Linea)
                if (e_d.elem.Height > 30)
                    if (CommsMngr.IsRectangleConnector(e_d.elem as Rectangle))
                        return true;
            return false;
        }

        public static bool IsLabel(ElemDibujo e_d)
        {
            if (e_d.elem is ExtendedTextBlock)
                return true;
            return false;
        }

        /// <summary>
        /// Una IED tiene en su composición directa conectores, algunos se representan al Norte y otros al Sur
        /// </summary>
        /// <param name="conectores"></param>
        /// <param name="n_N"></param>
        /// <param name="n_S"></param>
        public static void Obten_nN_y_nS(List<ElemDibujo> conectores, out int n_N, out int n_S)
        {
            n_N = n_S = 0;
            foreach (ElemDibujo cn in conectores)
            {
                // Any side other than N, including E and W, is counted as south.
                if (cn.comsConn.con_node.n_s_e_w == Cymemex.Common.ICFDataManager.Models.nsew.N)
                    n_N++;
                else
                    n_S++;
            }
        }
        /// <summary>
        /// Habilitar eventos de IED
        /// </summary> 
        public static void EnableIEDSelectingEvents()
        {
            IEDSelectingEvents = true;
        }

        /// <summary>
        /// Deshabilitar eventos de IED
        /// </summary>  
        public static void DisableIEDSelectingEvents()
        {
            IEDSelectingEvents = false;
        }

        public static void SetSelectedIEDEvent(List<ElemDibujo> ieds)
        {
            // Nothing is published while IED events are disabled, so callers can change the
            // selection without notifying listeners.
            if (ieds == null ||
                !IEDSelectingEvents)
                return;
            List<IED> liedcon = new List<IED>();
            // Entries without a device are skipped, so the published list may be empty or shorter
            // than the input.
            for (int i = 0; i < ieds.Count; i++)
                if (ieds[i].comsConn != null && ieds[i].comsConn.ied != null)
                    liedcon.Add(ieds[i].comsConn.ied);
            var eventAggregator = UnityContainerExtensions.Resolve<IEventAggregator>(UnitySingleton.Container);
            eventAggregator.GetEvent<SelectIEDEvent>().Publish(liedcon);
        }
    }
}
