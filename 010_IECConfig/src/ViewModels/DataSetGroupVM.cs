/*
 * Navigation group for data sets that can add and remove them, limited by the IED's ConfDataSet
 * maximum.
 */
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.Infrastructure.ExtensionMethods;
namespace IECConfig.ViewModels
{
    public class DataSetGroupVM : IECElementGroupVM
    {
        public DataSetGroupVM(IECInfo iecInfo, string id, string desc) : base(iecInfo, id, desc)
        {
        }

        public override bool Editable => true;

        public override void AddElement()
        {
            // With three existing children GetNewInstance returns 04, so the new set is DataSet04,
            // starting with no FCDA entries.
            string ninst = "DataSet" + GetNewInstance();
            tDataSet ds = new tDataSet { FCDA = new tFCDA[0], name = ninst, desc = ninst };
            SelectedLN.Model.DataSet = SelectedLN.Model.DataSet.AddToArray(ds);
            Children.Add(new IECElementVM(SelectedLD.Model, SelectedLN.Model, ds, this));
        }
        public override void RemoveElement(GenericElementVM elem)
        {
            // The base removes the child and deletes the SCL element before references to the data
            // set are cleared in the LD.
            base.RemoveElement(elem);
            (elem.Element as tDataSet).RemoveDataSetReferences((elem as IECElementVM).LD, elem.ParentIED);
        }

        protected override uint? MaxChildren => MainViewModel.ParentIED.Services.ConfDataSet.max;
    }
}
