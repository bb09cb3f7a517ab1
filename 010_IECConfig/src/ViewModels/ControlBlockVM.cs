/*
 * Builds the editable address rows of a control block. It looks up the MAC address, VLAN ID, APPID
 * and VLAN priority parameters of the wrapped model and adds one attribute view model per
 * parameter to Children. Each row reads the parameter's current value and writes back through
 * ChangeTP, which stores the new text only when it differs and then asks ExtMthds to update the
 * address references for the parent IED's name.
 */
using Cymemex.Common.ICFDataManager.ModelsCID;
using System.Xml.Serialization;

namespace IECConfig.ViewModels
{
    public class ControlBlockVM : IECDataViewModel, IItem
    {
        private readonly bool isAppIDFixed;
        public ControlBlockVM(IECDataViewModel ControlBlockVM, tControlBlock controlBlock)
        {
            Desc = "Address";
            Model = controlBlock;
            Parent = ControlBlockVM;
            // When the IED's GSE settings give appID as Fix, the APPID row gets no setter; if
            // GSESettings is missing, the comparison is false and the row stays editable.
            isAppIDFixed = MainViewModel.ParentIED.Services.GSESettings?.appID == tServiceSettingsEnum.Fix;
            LoadData();
        }
        /// <summary>
        /// Method creates all of the data of ControlBlock((3/5))
        /// </summary>
        internal void LoadData()
        {
            // These lookups run once, and the getter lambdas below capture the returned objects,
            // while ChangeTP looks each parameter up again by its type name.
            tP MAC = ExtMthds.GetTP(Model, "MAC-Address");
            tP VLANID = ExtMthds.GetTP(Model, "VLAN-ID");
            tP APPID = ExtMthds.GetTP(Model, "APPID");
            SetValue APPIDSetter = isAppIDFixed ? null : (val) => ChangeTP(val, "APPID");
            tP VLANPriority = ExtMthds.GetTP(Model, "VLAN-PRIORITY");
            SetValue MacSetter = (val) => ChangeTP(val, "MAC-Address");
            SetValue VLANIDSetter = (val) => ChangeTP(val, "VLAN-ID");
            SetValue PrioritySetter = (val) => ChangeTP(val, "VLAN-PRIORITY");

            Children.Add(new IECAttributeVM("MACAddr", () => MAC.Value, MacSetter, true));
            // VLAN ID and APPID must be hexadecimal digits only, so 3E8 passes and 3G8 does not.
            Children.Add(new IECAttributeVM("VLanID", () => VLANID.Value, VLANIDSetter,
                (val) => CheckString(val, "^[0-9A-Fa-f]+$", 1)));
            Children.Add(new IECAttributeVM("AppID", () => APPID.Value, APPIDSetter,
                (val) => CheckString(val, "^[0-9A-Fa-f]+$", 1)));
            // CheckString matches the whole entry, so the priority must be a single digit from 0
            // to 7.
            Children.Add(new IECAttributeVM("Priority", () => VLANPriority.Value, PrioritySetter,
                (val) => CheckString(val, @"[0-7]", 1)));
        }
        public IECDataViewModel Parent { get; private set; }
        public tControlBlock Model { get; protected set; }

        private void ChangeTP(object value, string type)
        {
            if (value != null)
            {
                var stt = ExtMthds.GetTP(Model, type);
                string newValue = value == null ? "" : value.ToString();
                // Entering the same text again does nothing, so references are refreshed only on a
                // real change.
                if (stt.Value != newValue)
                {
                    stt.Value = newValue;
                    ExtMthds.UpdateControlBlockAddressesReferences(Model, MainViewModel.ParentIED.name);
                }
            }
        }
    }



}
