/*
 * View model that exposes the shared static developer error list. Creating it empties that list.
 * ErrorList reads the static list directly, while its setter only stores into _errorList and
 * raises a change notification.
 */
using System.Collections.ObjectModel ;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.CentralError;

namespace Cymemex.ConfigTool.OutPutWindow.ViewModels
{
	public class ErrorDevViewModel : ViewModelBase
	{
		public ObservableCollection<CentralConsoleAndErrorManager.DevError> _errorList ;
		
		public ErrorDevViewModel()
		{
			CentralConsoleAndErrorManager.devErrorList.Clear() ;
		}
		
		
		public ObservableCollection<CentralConsoleAndErrorManager.DevError> ErrorList {
			get { return CentralConsoleAndErrorManager.devErrorList ; }
			set 
			{
				_errorList = value ;
				OnPropertyChanged("ErrorList") ;
			}
		}

	}
}
