/*
 * Builds the top-level view model over an IED's private data. The constructor stores the IED in a
 * static property, takes its Private section as the model, and creates the Icd and Sed child view
 * models, passing itself. UpdateModel forwards to both children, Icd first.
 */
using Microsoft.Practices.ObjectBuilder2;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.Models;
using Cymemex.Common.Infrastructure.Wpf;
using Cymemex.Common.ICFDataManager.Models;
using IECConfig.Commands;
using IECDynamicModel.Interfaces;
using Cymemex.Common.ICFDataManager.ModelsCID.Services;

namespace IECConfig.ViewModels
{
    public class MainViewModel : BaseViewModel, IModel<Cymemex.Common.ICFDataManager.ModelsCID.Private>
    {
        public Cymemex.Common.ICFDataManager.ModelsCID.Private Model { get; protected set; }

        /// <summary>
        /// Static so code without a reference to this view model, such as the Services helpers, can
        /// reach the IED; each new MainViewModel replaces it.
        /// </summary>
        public static IED ParentIED { get; private set; }

        public MainViewModel(IED ied)
        {
            // Assigned before the children are created, so the static IED is already in place
            // while they are built.
            ParentIED = ied;
            Model = ied.Private;
            Icd = new IcdVM(this);
            Sed = new SedVM(this);
        }

        public void UpdateModel()
        {
            Icd.UpdateModel();
            Sed.UpdateModel();
        }

        public string Ed { get { return Model.Ed; } }

        private IcdVM icd;
        public IcdVM Icd
        {
            get { return icd; }
            protected set
            {
                // Assigning the same instance raises no change notification.
                if (icd == value) return;
                icd = value;
                OnPropertyChanged("Icd");
            }
        }

        private SedVM sed;
        public SedVM Sed
        {
            get { return sed; }
            protected set
            {
                if (sed == value) return;
                sed = value;
                OnPropertyChanged("Sed");
            }
        }
        
    }


}
