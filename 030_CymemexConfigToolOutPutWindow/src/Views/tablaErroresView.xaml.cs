/*
 * Code-behind for the error table. It sets a TablaErroresVM as its data context and selects its
 * own tab whenever the shared error collection changes. Clicking a column header sorts the rows.
 * Two clicks on the same row within 300 ms count as a double click that asks the view model to go
 * to the error's source. The view also scrolls to the end as content grows, scrolls on mouse
 * wheel, and applies published column width and font option changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cymemex.Common.Infrastructure.Gui;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Cymemex.ConfigTool.OutPutWindow.ViewModels;
using Cymemex.Common.CentralError;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ResourceLibrary.Translation;
using System.Collections.Specialized;
using Cymemex.Common.Infrastructure;
using System.Windows.Threading;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.Infrastructure.DependencyInjection;

namespace Cymemex.ConfigTool.OutPutWindow.Views
{
	/// <summary>
	/// Lógica de interacción para tablaErroresView.xaml
	/// </summary>
public partial class tablaErroresView : ViewControl
	{
		/// <summary>
		/// Header of the last sort, kept so its arrow template can be reset when another column is
		/// sorted.
		/// </summary>
		GridViewColumnHeader UltVistColumna;
		/// <summary>
		/// Direction used by the next sort. It flips after every header click no matter which
		/// column was clicked.
		/// </summary>
		ListSortDirection UltimaDir = ListSortDirection.Descending ;

		/// <summary>
		/// Time of the previous row click, in milliseconds (ticks / 10000).
		/// </summary>
		ulong msUltClick ;
		StackPanel UltSender ;
		object thisLock = new object() ;

		public tablaErroresView()
		{
			// The view model is built before InitializeComponent, and its constructor initializes
			// the central error manager.
			var error = new TablaErroresVM() ;
			InitializeComponent() ;
			DataContext = error ;
			
			// Hago que cuando llega un error temporal sea seleccionada esta ventana.
			if (VistaLista.DataContext != null) {
				(VistaLista.DataContext as TablaErroresVM).ListaErrores.CollectionChanged += new NotifyCollectionChangedEventHandler(ErrorTabActivate) ;
			}

			// Errors and option changes are published from any thread; the handlers touch the list, so they run on the UI thread.
			IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>() ;
			eventAggregator.GetEvent<CambAnchoMensEvent>().Subscribe(PonAnchoMens, ThreadOption.UIThread) ;
			eventAggregator.GetEvent<AppOptionsChanged>().Subscribe(GeneralOptionsChange, ThreadOption.UIThread) ;
		}
		
		void ErrorTabActivate(object sender , NotifyCollectionChangedEventArgs e )
		{
			// Acts only when the sender is the error collection whose CollectionChanged was hooked
			// in the constructor.
			if (sender.GetType() ==  typeof( ObservableCollection<CentralConsoleAndErrorManager.privateErrorSet>)) {
				TabItem tab = this.Parent as TabItem;
				if (tab != null && tab.Parent is TabControl && (tab.Parent as TabControl).SelectedItem != tab) {
					lock (tab.Parent) {
						GlobalVariables.GetAppDispatcher().InvokeIfRequired(new Action(() =>  (tab.Parent as TabControl).SelectedItem = tab ), DispatcherPriority.Normal) ;
					}
				}
			}
		}
		
		

		public void OrdenaFilas(object sender , RoutedEventArgs e)
		{
			GridViewColumnHeader cab = (GridViewColumnHeader)e.OriginalSource ;
			if (cab == null || cab.Column == null) return ;
			ICollectionView viewSource = CollectionViewSource.GetDefaultView(VistaLista.ItemsSource) ;
			
			// Header text is translated, so it is mapped back to its key first. For example, the
			// ErrorModulo header sorts on Module. An unknown key leaves Info2 empty.
			string Info = UITextLookupConverter.AntiTraduccion((string)cab.Column.Header) ;
			string Info2="" ;
			switch (Info) {
				case "ErrorEvento" : Info2 = "Time" ; break ;
				case "ErrorTipo" :Info2 = "Tipo" ; break ;
				case "ErrorModulo" : Info2 = "Module" ; break ;
				case "ErrorFuncion" : Info2 = "Function" ; break ;
				case "ErrorMensaje" : Info2 = "Message" ; break ;
			}
			
			viewSource.SortDescriptions.Clear() ;
			viewSource.SortDescriptions.Add( new SortDescription(Info2 , UltimaDir)) ;
			viewSource.Refresh() ;
			
			if (UltVistColumna != cab && UltVistColumna != null) {
				UltVistColumna.Column.HeaderTemplate = Resources["NoOrder"] as DataTemplate ;
			}
			// For example, the first click on Module sorts descending and shows ColumnaUp. A
			// following click on Time sorts ascending with ColumnaDown, because the direction is
			// shared across columns.
			if (UltimaDir == ListSortDirection.Descending) {
				cab.Column.HeaderTemplate = Resources["ColumnaUp"] as DataTemplate ;
			}
			else {
				cab.Column.HeaderTemplate = Resources["ColumnaDown"] as DataTemplate ;
			}
			UltVistColumna = cab ;
			if (UltimaDir == ListSortDirection.Descending) UltimaDir = ListSortDirection.Ascending ;
			else UltimaDir = ListSortDirection.Descending ;
		}



		public void Click_Line(object sender , RoutedEventArgs e)
		{
			
			StackPanel cab = (StackPanel)sender ;
			
			// One tick is 100 ns. Clicks at 1000 ms and 1250 ms differ by 250, which is under 300,
			// so they form a double click if both are on the same panel.
			ulong tic = (ulong)DateTime.Now.Ticks ;
			tic /= 10000 ;
			// On the first click msUltClick is 0, so the difference is far above 300 and the &&
			// stops before UltSender, which is still null, is used.
			if ( (tic - msUltClick) < 300 && UltSender.Equals(cab) ) { // Doble click o no ?
				// DisparaLinea receives the clicked row's index in ListaErrores.
				if (DataContext != null) {
					((TablaErroresVM)DataContext).DisparaLinea( ((System.Collections.IList)((TablaErroresVM)DataContext).ListaErrores).IndexOf( cab.DataContext ) ) ;
					e.Handled = true ;
				}
			}
			msUltClick = tic ;
			UltSender = cab ;
		}
		
		public void CambScroll(Object sender, ScrollChangedEventArgs e)
		{
			// Only growth in content height scrolls to the end, so new errors come into view.
			// Shrinking content or user scrolling leaves the position alone.
			if ( e.ExtentHeightChange > 0.0 ) {
				(e.OriginalSource as ScrollViewer).ScrollToEnd() ;
			}
		}
		
		void Rueda_Gira(Object sender , RoutedEventArgs e)
		{
			MouseWheelEventArgs ee = (MouseWheelEventArgs)e ;
			ScrollViewer visor = (ScrollViewer)sender ;
			// A wheel-up notch with Delta 120 lowers the offset by 120.
			visor.ScrollToVerticalOffset( visor.VerticalOffset - ee.Delta ) ;
			
		}
		
			
		void GeneralOptionsChange(Object a)
		{
			string Padrino = ApplicationOptionsManager.AppOptionsManager.GetOption("ERROR_LIST_FONT") ;
			string Madrina = ApplicationOptionsManager.AppOptionsManager.GetOption("ERROR_LIST_FONT_SIZE") ;
			// A font name wrapped in "--" on both sides becomes an empty family name.
			if (Padrino.StartsWith("--") && Padrino.EndsWith("--") ) Padrino = "" ;
			VistaLista.FontFamily = new FontFamily(Padrino) ;
			// An empty size option keeps the current size; otherwise the parsed number is cast to
			// int.
			if ( Madrina.Length > 0 ) {
				VistaLista.FontSize = (int)TextOperators.ParseaNumero(Madrina) ;
			}
		}
		
		public void PonAnchoMens(int w)
		{
			// g is an element named in the XAML. The width comes from the CambAnchoMensEvent
			// payload, which is delivered on the UI thread.
			g.Width = w ;
		}

		public void PonAnchoMens_2(int w)
		{
			g.Width = w ;
		}

		
		
	}
}
