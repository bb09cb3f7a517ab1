/*
 * Exposes the syslog header and structured-data settings of a Syslog model as attributes under
 * "SoESyslog". Each text field is paired with the model's own validation method for that field.
 */
using GooseInTree;
using Cymemex.Common.ICFDataManager;
using Cymemex.Common.ICFDataManager.Operators;
using Cymemex.Common.Infrastructure;

namespace IECConfig.ViewModels
{
    public class SyslogVM : IECItemVM, IItem
    {
        public SyslogVM(Cymemex.Common.ICFDataManager.Models.Syslog syslog)
        {
            Desc = "SoESyslog";
            Model = syslog;

            // Both the setter and the check parse the text with Int32.Parse, so "1" becomes 1 and
            // text that is not a number throws FormatException.
            Children.Add(new IECAttributeVM("VERSION (HEADER)", () => syslog.Version, (val) => syslog.Version = System.Int32.Parse(val.ToString()), (val) => syslog.ValidateVersion(System.Int32.Parse(val.ToString()))));
            Children.Add(new IECAttributeVM("HOSTNAME (HEADER)", () => syslog.HostName, (val) => syslog.HostName = val.ToString(), (val) => syslog.ValidateHostName(val.ToString())));
            Children.Add(new IECAttributeVM("APP-NAME (HEADER)", () => syslog.AppName, (val) => syslog.AppName = val.ToString(), (val) => syslog.ValidateAppName(val.ToString())));
            Children.Add(new IECAttributeVM("MSGID (HEADER)", () => syslog.MsgId, (val) => syslog.MsgId = val.ToString(), (val) => syslog.ValidateMsgId(val.ToString())));
            Children.Add(new IECAttributeVM("SD-ID (STRUCTURED-DATA)", () => syslog.SdId, (val) => syslog.SdId = val.ToString(), (val) => syslog.ValidateSdId(val.ToString())));
            // The model keeps "Yes" or "No" as text, but the attribute is edited as a bool. Any
            // other stored text reads as false.
            Children.Add(new IECAttributeVM("SoESendAddInfo", () => syslog.SendAddInfo == "Yes",
                (val) => syslog.SendAddInfo = (bool)val ? "Yes" : "No"));
        }

        public Cymemex.Common.ICFDataManager.Models.Syslog Model { get; private set; }
    }
}
