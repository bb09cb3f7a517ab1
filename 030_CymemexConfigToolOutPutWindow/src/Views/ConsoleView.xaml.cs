/*
 * Code-behind for the console view. It sets a new ConsoleViewModel as its data context, focuses
 * its enclosing tab whenever the central console's output changes, and clears the shared console
 * from its button handler.
 */
using System.ComponentModel;
using Cymemex.Common.Infrastructure.Gui;
using System.Windows;
using System.Windows.Controls;
using Cymemex.ConfigTool.OutPutWindow.ViewModels;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.CentralError;

namespace Cymemex.ConfigTool.OutPutWindow.Views
{
	/// <summary>
	/// Lógica de interacción para ConsoleView.xaml
	/// </summary>
	public partial class ConsoleView : ViewControl
	{
		public ConsoleView()
		{
			InitializeComponent() ;
			
			ConsoleViewModel vm = new ConsoleViewModel() ;
			DataContext = vm ;
			// This subscription is separate from the view model's, and both react to the same
			// ConsoleOutput notification.
			CentralConsoleAndErrorManager.MiConsola.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler( MiConsola_PropertyChanged );
			
		}
		
		private void MiConsola_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ConsoleOutput") {
				var TabConsolaName = (Parent as TabItem);
				TabConsolaName.Focus() ;
			}
		}

		
		void BotLimpiaCon_Click(object sender, RoutedEventArgs e)
		{
			CentralConsoleAndErrorManager.MiConsola.ClearConsole() ;
		}
	}
}
