/*
 * Wraps one Mea as a row of three attributes: its position in the shared measurement group, its
 * path and its syslog description. Path edits go through a setter that normalizes the text before
 * storing it in the model.
 */
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Wpf;
using Microsoft.Practices.ObjectBuilder2;
using System.Linq;

namespace IECConfig.ViewModels
{
    public class MeaVM : IECItemVM, IModel<Mea>
    {
        /// <summary>
        /// Every MeaVM shares this one group. The Index attribute reads its position from the
        /// group's item list, and the value is null while no group is set.
        /// </summary>
        public static MeasGroupVM MeasGroup { get; internal set; }

        public MeaVM()
        {
            Model = new Mea();
            LoadData();
        }

        public MeaVM(Mea mea)
        {
            Model = mea;
            LoadData();
        }

        internal void LoadData()
        {
            Children.Add(Index = new IECAttributeVM("Index", () => MeasGroup?.ItemsList?.IndexOf(this), null));
            Children.Add(new IECAttributeVM("SoEMeaPath", () => Path, (val) => Path = val.ToString(), () => Model.IsPathValid));
            Children.Add(new IECAttributeVM("SoEMeaDescSyslog", () => Model.DescSysLog, (val) => Model.DescSysLog = val.ToString(), () => Model.IsDescSysLogValid));
            Children.OfType<IECAttributeVM>().ForEach(at => at.Parent = this);
        }

        public IECAttributeVM Index { get; private set; }

        public string Path
        {
            get { return Model.Path; }
            set
            {
                // Blank or null input is ignored, so the old path is kept.
                if (string.IsNullOrWhiteSpace(value))
                    return;

                // For example, "  LD0/MMXU1.TotW " becomes "@LD0/MMXU1.TotW". Text that already
                // starts with '@' is only trimmed.
                value = value.Trim();
                if (!value[0].Equals('@'))
                    value = '@' + value;

                Model.Path = value;
            }
        }

        public Mea Model { get; protected set; }
    }
}
