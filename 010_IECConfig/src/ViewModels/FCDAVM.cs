/*
 * Represents one FCDA entry as a grid row with index, description, IEC path and FC, all read-only
 * and computed from the model on demand. The parameterless constructor builds a row with the same
 * four headings but no model, which DataSetVM uses for its Dummy row.
 */
using System;
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ICFDataManager.Models;

namespace IECConfig.ViewModels
{
    public class FCDAVM : IECItemVM
    {
        private readonly tDataSet dataSet;

        public FCDAVM()
        {
            Children.Add(new IECAttributeVM("FCDA Index", true, "VisString"));
            Children.Add(new IECAttributeVM("Description", true, "VisString"));
            Children.Add(new IECAttributeVM("FCDA", true, "VisString"));
            Children.Add(new IECAttributeVM("FC", true, "VisString"));
        }

        public FCDAVM(DataSetVM dataSetVM, tFCDA fcda)
        {
            Model = fcda;
            Parent = dataSetVM;
            dataSet = dataSetVM.Model;

            // The index is a reference lookup in the data set's current FCDA array, so it follows
            // reordering. It is -1 if the model is not in the array. DataSetVM.Drop uses it to
            // compute insert and move positions.
            Index = new IECAttributeVM("FCDA Index", () => Array.IndexOf(dataSet.FCDA, Model));
            Children.Add(Index);
            Children.Add(new IECAttributeVM("Description", () => Model.GetFCDADescription(MainViewModel.ParentIED)));
            Children.Add(new IECAttributeVM("FCDA", () => Model.GetIECPathFromFCDA()));
            Children.Add(new IECAttributeVM("FC", () => Model.fc.ToString()));
        }

        public tFCDA Model { get; protected set; }
        public IECAttributeVM Index { get; private set; }
    }
}
