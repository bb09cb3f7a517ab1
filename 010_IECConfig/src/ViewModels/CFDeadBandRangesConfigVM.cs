/*
 * Builds the deadband and range editor for one data object. It copies the data object's model and
 * type, registers a multiplier and three percentage attributes, then adds two CFSDIRangeConfigVM
 * children for "rangeC" and "rangeAngC". Each registration takes Parent.Order++, so the parent's
 * shared counter sets the display order and keeps advancing for anything the parent adds
 * afterwards.
 */
using Cymemex.Common.ICFDataManager.ModelsCID;
using Cymemex.Common.ResourceLibrary.Translation;

namespace IECConfig.ViewModels
{
    /// <summary>
    /// Modelo para los datos derivados del oData
    /// Los datos "Db", "DbAng", "zeroDb" Y mult
    /// Además, sus datos hijos "RangeC", "RangeAngC"; de la clase CFSDIRangeConfigVM
    /// </summary>
    public class CFDeadBandRangesConfigVM : IECComplexAttribVM
    {
        public CFDOVM Parent { get; private set; }

        public tDOI Model { get; protected set; }

        public CFSDIRangeConfigVM RangeC { get; protected set; }

        public CFSDIRangeConfigVM RangeAngC { get; protected set; }

        public CFDeadBandRangesConfigVM(CFDOVM cfDO) : base("DeadBand and Ranges (61850)", true)
        {

            Model = cfDO.Model;
            Parent = cfDO;
            DOType = Parent.DOType;
            // Shared by the three percentage attributes, this check bounds each value through
            // CheckLimits with 100.0 and 0.0.
            CheckValue doubleCheck = val => CheckLimits(val, 100.0, 0.0);

            AddAttribute(Model, "Multiplier", "units.multiplier", Parent.Order++);

            AddAttribute(Model, "Deadband (%)", "db", Parent.Order++, 1000, doubleCheck, "FLOAT32_3");
            AddAttribute(Model, "DeadbandAngle (%)", "dbAng", Parent.Order++, 1000, doubleCheck, "FLOAT32_3");
            AddAttribute(Model, "zeroDb (%)", "zeroDb", Parent.Order++, 1000, doubleCheck, "FLOAT32_3");

            // ShowOrder continues the same counter, so both range children sort after the four
            // attributes above.
            Children.Add(RangeC = new CFSDIRangeConfigVM(Parent, "rangeC", "Value Range") { ShowOrder = Parent.Order++ });
            Children.Add(RangeAngC = new CFSDIRangeConfigVM(Parent, "rangeAngC", "Value RangeAng") { ShowOrder = Parent.Order++ });
        }

    }
}
