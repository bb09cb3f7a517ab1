/*
 * Code-behind for the developer error view. It sets a new ErrorDevViewModel as its data context,
 * which empties the shared developer error list when created. The clean button and a right mouse
 * button release both empty that same static list, which the view model exposes as ErrorList.
 */
using Cymemex.Common.Infrastructure.Gui;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cymemex.ConfigTool.OutPutWindow.ViewModels;
using Cymemex.Common.CentralError;

namespace Cymemex.ConfigTool.OutPutWindow.Views
{
	/// <summary>
	/// Lógica de interacción para ErroresDevView.xaml
	/// </summary>
	public partial class ErroresDevView: ViewControl
	{
		
		public ErroresDevView()
		{
			InitializeComponent() ;
			
			ErrorDevViewModel vm = new ErrorDevViewModel() ;
			DataContext = vm ;
			
		}
		
		void InvokePrint(object sender, RoutedEventArgs e)
		{

		}
		
		void CleanButton_Click(object sender, RoutedEventArgs e)
		{
			CentralConsoleAndErrorManager.devErrorList.Clear() ;
			
		}
		
		void OnRightMouseButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			CentralConsoleAndErrorManager.devErrorList.Clear() ;
		}
	}
}
