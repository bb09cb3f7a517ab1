/*
 * Keeps an observable list of EmptyDataInfo entries that views can bind to through
 * AttribsWithReferences. The property returns the same instance as the public field, so changes
 * made through either reach bound views. Clear empties that list in place rather than replacing
 * it, so bindings stay attached.
 */
using Microsoft.Practices.Unity;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Views;
using Cymemex.Common.Infrastructure.DependencyInjection;

namespace Cymemex.Common.ICFDataManager.Models
{
    public class UnConfigChecker : INotifyPropertyChanged
    {
        public ObservableCollection<EmptyDataInfo> _EmptyDataInfo;
        /// <summary>
        /// Resolved once from the Unity container when the type is first used, and shared by all
        /// instances.
        /// </summary>
        private static WpfUIWindowDialogService dialogService = UnitySingleton.Container.Resolve<WpfUIWindowDialogService>();
        public UnConfigChecker()
        {
            _EmptyDataInfo = new ObservableCollection<EmptyDataInfo>();    
        }

        public ObservableCollection<EmptyDataInfo> AttribsWithReferences
        {
            get { return _EmptyDataInfo; }
        }

        public void Clear()
        {
            _EmptyDataInfo.Clear();


        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

}
