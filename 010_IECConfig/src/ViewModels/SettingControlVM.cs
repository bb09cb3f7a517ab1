/*
 * Exposes the active setting group number and the reservation time of a setting control block as
 * two attribute rows.
 */
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace IECConfig.ViewModels
{
    public class SettingControlVM : IECDataViewModel, IGroup
    {
        public SettingControlVM(tSettingControl settingControl, tAnyLN ln)
        {
            Desc = "General Data";
            Model = settingControl;
            LN = ln;
            LoadSettingControl();

        }
        /// <summary>
        /// Method creates SettingGroups when an SGCB instance exists.(1/1)
        /// </summary>
        internal void LoadSettingControl()
        {
            this.Attributes.Add(new IECAttributeVM("MsgAjsTablaActiva", () => this.Model.actSG,
                (val) => this.Model.actSG = System.Convert.ToUInt32(val)));
            // resvTms is stored as text in the model but shown as a UInt16, so text such as "30"
            // shows 30, while a non-numeric value makes the getter throw.
            this.Attributes.Add(new IECAttributeVM("resvTms", () => System.Convert.ToUInt16(this.Model.resvTms),
                (val) => this.Model.resvTms = val.ToString()));
        }
        public tLDevice LDevice { get; private set; }
        public tAnyLN LN { get; protected set; }
        public tSettingControl Model { get; protected set; }
        public IList<IItem> Items { get; private set; }
    }
}
