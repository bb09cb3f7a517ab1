/*
 * View models for the IED list. IEDListViewModel subscribes to OpenFileEvent when it is
 * constructed. On each file open it rebuilds its list by projecting the loaded ICF's IEDs into
 * IEDVM wrappers, then raises a change on IEDListVM so that bindings refresh. IEDVM wraps one IED,
 * exposes it read-only, carries the list's selection flag and builds a display text from the IED.
 */
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Unity;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Utils;
using Cymemex.Common.Infrastructure.DependencyInjection;
using Cymemex.Common.Infrastructure.ViewModel;
using Cymemex.Common.ResourceLibrary;
using ContinuousLinq;
using System;
using System.Linq;

namespace Cymemex.ConfigTool.NavigationPane.ViewModels
{
    public class IEDListViewModel : ViewModelBase
    {
        private ReadOnlyContinuousCollection<IEDVM> _IEDListVM;
        public IEDListViewModel()
        {
            IEventAggregator eventAggregator = UnitySingleton.Container.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<OpenFileEvent>().Subscribe(OnOpenFileSelected);
        }
        /// <summary>
        /// The file name argument is not used: the list is rebuilt from whatever DataSource.ICF
        /// holds when the event fires, so the ICF must already be loaded by then.
        /// </summary>
        public void OnOpenFileSelected(string FileToOpen)
        {
            LoadIEDs();
            this.OnPropertyChanged("IEDListVM");
        }
        private void LoadIEDs()
        {
            // ContinuousLinq's Select yields a ReadOnlyContinuousCollection that stays in step
            // with later changes to the IEDs collection, creating one IEDVM per IED.
            this._IEDListVM = DataSource.ICF.IEDs.Select(ied => new IEDVM(ied));
        }
        public ReadOnlyContinuousCollection<IEDVM> IEDListVM
        {
            get
            {
                return this._IEDListVM;
            }
            set
            {
                this._IEDListVM = value;
                this.OnPropertyChanged("IEDListVM");
            }
        }
        private object _selectedObject;
        public object SelectedObject
        {
            get
            {
                return _selectedObject;
            }
            set
            {
                _selectedObject = value;
                OnPropertyChanged("SelectedObject");
            }
        }
    }
    public class IEDVM : ViewModelBase
    {
        private bool _isSelected;
        private IED _ied;
        public string _descrip;
        public string _modelType;
        public IEDVM(IED ied)
        {
            _ied = ied;
            // The display text joins description, model type and configuration name with single
            // spaces, e.g. Desc "Relay A", ModelType "M1" and ConfigName "cfg" give "Relay A M1
            // cfg".
            this.Descrip = ied.Desc + @" " + ied.ModelType + " " + ied.ConfigName;
        }
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notification fires only on a real change, so setting the same value again raises
                // no IsSelected event.
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
        public IED ied
        {
            get { return _ied; }
        }
        public string Descrip
        {
            get { return this._descrip; }
            set
            {
                _descrip = this.ied.Desc + @" " + ied.ModelType + " " + ied.ConfigName;
                OnPropertyChanged("Descrip");
            }
        }
        public string ModelType
        {
            get { return this._modelType; }
            set
            {
                _modelType =  this.ied.ModelType;
                OnPropertyChanged("ModelType");
            }
        }
    }

}
