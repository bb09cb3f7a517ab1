/*
 * View model that exposes the central console text as the bindable DataToConsole property. It
 * copies the current ConsoleOutput when constructed, then listens to the console's PropertyChanged
 * and copies the text again each time ConsoleOutput changes, so bindings see every update.
 */
using System.ComponentModel;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.CentralError;

namespace Cymemex.ConfigTool.OutPutWindow.ViewModels
{
	public class ConsoleViewModel : ViewModelBase
	{
		private string _dataToConsole = "";
		/// <summary>
		/// Initializes a new instance of the <see cref="ConsoleViewModel"/> class.
		/// </summary>
	
		public ConsoleViewModel()
		{
			CentralConsoleAndErrorManager.MiConsola.PropertyChanged += new PropertyChangedEventHandler( MiConsola_PropertyChanged );
			DataToConsole = CentralConsoleAndErrorManager.MiConsola.ConsoleOutput ;
		}
		
		private void MiConsola_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ConsoleOutput") {
				DataToConsole = CentralConsoleAndErrorManager.MiConsola.ConsoleOutput ;
			}
		}
		
		
		public string DataToConsole
		{
			get { return _dataToConsole ; }
			set 
			{ 
				_dataToConsole = value ; 
				// The notification is raised on every assignment, even when the text is unchanged.
				OnPropertyChanged("DataToConsole");
			}
		}
	}
}
