/*
 * Exposes a report's optional fields as boolean attributes bound to the tReportControlOptFields
 * model. When the IED's report settings mark optFields as Fix, every field except ReasonCode gets
 * a null setter; ReasonCode always stays writable. BufferOverflow is kept in a property so that
 * ReportControlDataVM can reset and relock it when Buffered changes.
 */
namespace IECConfig.ViewModels
{
    public class OptFieldsVM : IECDataViewModel, IItem
    {
        public ReportControlVM Parent { get; private set; }
        public tReportControlOptFields Model { get; protected set; }
        public IECAttributeVM BufferOverflow { get; private set; }
        /// <summary>
        /// This flag is read once in the constructor, so later changes to the IED's report settings
        /// do not rebuild these setters.
        /// </summary>
        private readonly bool isOptFieldsFixed;
        public OptFieldsVM(ReportControlVM reportControlVM, tReportControlOptFields rptOptions)
        {
            Desc = "OptionalFields";
            Model = rptOptions;
            Parent = reportControlVM;
            isOptFieldsFixed = MainViewModel.ParentIED.Services.ReportSettings.optFields == tServiceSettingsEnum.Fix;
            LoadData();

        }

        internal void LoadData()
        {
            // When the fields are fixed, a null setter is passed to the attribute. Otherwise the
            // cast throws InvalidCastException if the attribute ever supplies a value that is not
            // a boxed bool.
            SetValue setSeqNum = isOptFieldsFixed ? null :
                (val) => Model.seqNum = (bool)val;

            SetValue setTimeStamp = isOptFieldsFixed ? null :
                (val) => Model.timeStamp = (bool)val;

            SetValue setDataSet = isOptFieldsFixed ? null :
                (val) => Model.dataSet = (bool)val;

            SetValue setDataRef = isOptFieldsFixed ? null :
                (val) => Model.dataRef = (bool)val;

            SetValue setEntryID = isOptFieldsFixed ? null :
                (val) => Model.entryID = (bool)val;

            SetValue setconfigRef = isOptFieldsFixed ? null :
                (val) => Model.configRef = (bool)val;

            SetValue setBufOvfl = isOptFieldsFixed ? null :
                (val) => Model.bufOvfl = (bool)val;

            Children.Add(new IECAttributeVM("SeqNumber",
                                       () => Model.seqNum, setSeqNum)); ;
            Children.Add(new IECAttributeVM("TimeStamp",
                                       () => Model.timeStamp, setTimeStamp)); ;
            // ReasonCode gets its setter directly, so the Fix setting never applies to it.
            Children.Add(new IECAttributeVM("ReasonCode",
                                        () => Model.reasonCode, val => Model.reasonCode = (bool)val));
            Children.Add(new IECAttributeVM("dataSet",
                                        () => Model.dataSet, setDataSet));
            Children.Add(new IECAttributeVM("dataSetRef",
                                        () => Model.dataRef, setDataRef));
            Children.Add(new IECAttributeVM("entryID",
                                        () => Model.entryID, setEntryID));
            Children.Add(new IECAttributeVM("configRef",
                                        () => Model.configRef, setconfigRef));
            // Parent.Model.buffered below must be readable here, which holds because
            // ReportControlVM sets its Model before building this object.
            Children.Add(BufferOverflow = new IECAttributeVM("BufferOverflow",
                                        () => Model.bufOvfl, setBufOvfl));

            // The initial lock mirrors the fixed setting and the buffered state at load time; later
            // changes are applied by the Buffered setter.
            BufferOverflow.IsReadOnly = isOptFieldsFixed || !Parent.Model.buffered;
        }
    }
}
