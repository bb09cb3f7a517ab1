/*
 * Wraps one IED from the data model and builds its list of ConfigFilesVM entries from the device's
 * type and features. An ICF entry comes first for every IED. Relays also get a CID entry when the
 * IEC 61850 feature attribute reads "true", or a CPT entry otherwise. They get DPF and LRBAC
 * entries as well when device preferences exist. The class also keeps names in step: ConfigFilesVM
 * calls IsEmptyAllConfigFileNames to detect the first name typed, and ChangeAllFileNames to copy
 * it into the blank entries.
 */
using IEDFeatures.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using ConfigToolCommons;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure.ViewModel;

namespace SaveConfigFiles.ViewModels
{
    public class IEDVM: ViewModelBase
    {
        #region Public Constants
        /// <summary>
        /// Reference path resolved against the IED by DataOperators.GetReferencedElement to find
        /// the IEC 61850 feature attribute.
        /// </summary>
        public const string REF_IS61850 = "%$.Features.is61850%";
        #endregion //Public Constants

        //Se construye a partir de una IED del modelo de datos
        public IEDVM(IED ied)
        {
            Ied = ied;
            ConfigFiles = new ObservableCollection<ConfigFilesVM>();
            ConfigFiles.Add(new ConfigFilesVM(this, Consts.ICF));
            // Only the exact type string "Relay" adds more entries; any other IED type gets just
            // the ICF entry.
            if (ied.IEDType == "Relay") //Es un relé
            {
                if (is61850)
                {
                    ConfigFiles.Add(new ConfigFilesVM(this, Consts.CID));
                }
                else
                {
                    ConfigFiles.Add(new ConfigFilesVM(this, Consts.CPT));
                }

                if (HasSecurity)
                {
                    // The third argument is a translation key shown as the entry's description in
                    // place of the raw type code.
                    ConfigFiles.Add(new ConfigFilesVM(this, Consts.DPF,"Preferences"));
                    ConfigFiles.Add(new ConfigFilesVM(this, Consts.LRBAC, "Local Users"));
                }
            }

            Desc = ied.Desc;

        }

        public IED Ied { get; set; }
        public ObservableCollection<ConfigFilesVM> ConfigFiles { get; set; }
        public string Desc { get; set; }

        public bool is61850
        {
            get
            {
                // Resolved again on every read, so nothing is cached.
                DataUnit is61850Attrib= DataOperators.GetReferencedElement(REF_IS61850, Ied);
                // True only when the attribute exists and its Value equals the exact string
                // "true".
                if (is61850Attrib != null && ((is61850Attrib as Attrib).Value).Equals("true")) return true;
                return false;
            }
        }

        public bool HasSecurity
        {
            get
            {
                DataUnit security = DataOperators.GetReferencedElement("%$.devicePreferences%", Ied);
                // The mere presence of a device preferences element counts as security support;
                // its content is not inspected.
                if (security != null) return true;
                return false;
            }
        }

        public void ChangeAllFileNames(string fileName)
        {
            if (ConfigFiles != null)
            {
                foreach (ConfigFilesVM item in ConfigFiles)
                {
                    if (string.IsNullOrEmpty(item.FileName))
                    {
                        // DPF and LRBAC are both written with an .XML extension, so they get a
                        // type suffix to keep them apart. Example: "Bay1" gives "Bay1-DPF" and
                        // "Bay1-LRBAC", while ICF and CID get "Bay1".
                        switch (item.Type)
                        {
                            case Consts.DPF:
                            case Consts.LRBAC:
                                item.FileName = fileName+"-"+item.Type;
                                break;
                            default:
                                item.FileName = fileName;
                                break;
                        }
                    }
                }
            }
        }


        public bool IsEmptyAllConfigFileNames()
        {
            if(ConfigFiles != null)
            {
                // An empty collection also counts as all empty, since All returns true for no
                // elements; a null collection returns false.
                if (ConfigFiles.All(at => string.IsNullOrEmpty(at.FileName)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
