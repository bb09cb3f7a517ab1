/*
 * Holds the syslog header settings (version, host name, app name, message id and structured-data
 * id) and the flag for sending additional info, each with its own validator. ValidateSyslog runs
 * all six with a shared context that opens with " (" and the translated section name. The four
 * string header fields never read back as null or empty: their getters substitute "-" and store
 * it, so serialization and validation both see "-".
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Models
{
    [Serializable]
    public class Syslog
    {
        public Syslog()
        {
            // Version starts at 1, host and app name at brace placeholders, SD-ID at a fixed text,
            // and SendAddInfo at "Yes". MsgId is left unset, so it reads as "-".
            Version = 1;
            HostName = "{FirstLAN}";
            AppName = "{IEDName}";
            SdId = "62351-14@41912";
            SendAddInfo = "Yes";
        }

        // Métodos de validación
        public bool ValidateSyslog(bool throwError = true)
        {
            // Using &= keeps every check running, so one failing field doesn't hide the errors of
            // the others.
            bool valid = true;
            string additionalInfo = " (" + UITextLookupConverter.Traduccion("SoESyslog");
            valid &= ValidateVersion(Version, throwError, additionalInfo);
            valid &= ValidateHostName(HostName, throwError, additionalInfo);
            valid &= ValidateAppName(AppName, throwError, additionalInfo);
            valid &= ValidateMsgId(MsgId, throwError, additionalInfo);
            valid &= ValidateSdId(SdId, throwError, additionalInfo);
            valid &= ValidateSendAddInfo(SendAddInfo, throwError, additionalInfo);
            return valid;
        }

        // Version
        [XmlAttribute("version")]
        public int Version { get; set; }
        [XmlIgnore]
        public bool IsVersionValid { get { return ValidateVersion(Version); } }
        public bool ValidateVersion(int val, bool throwError = true, string additionalInfo = null)
        {
            // The version is checked against the bounds 1 and 255, using the "VERSION (HEADER)"
            // label.
            return XNamesSOE.CheckRange(val, 1, 255, "VERSION (HEADER)", throwError, additionalInfo);
        }

        // HostName
        private string _hostName;
        [XmlAttribute("hostname")]
        public string HostName
        {
            get
            {
                // Reading the property writes "-" into the field when it is null or empty, so a
                // getter call changes state; setting "" and reading it back gives "-".
                if (string.IsNullOrEmpty(_hostName))
                {
                    _hostName = "-";
                }
                return _hostName;
            }
            set { _hostName = value; }
        }
        [XmlIgnore]
        public bool IsHostNameValid { get { return ValidateHostName(HostName); } }
        public bool ValidateHostName(string hostname, bool throwError = true, string additionalInfo = null)
        {
            // The host name uses the printable "!" to "~" class with limits 0 and 255. App name
            // uses the same class with 48, and message id with 32.
            return XNamesSOE.CheckString(hostname, "^[!-~]*", "HOSTNAME (HEADER)", throwError, 0, 255, additionalInfo);
        }

        // AppName
        private string _appName;
        [XmlAttribute("appName")]
        public string AppName
        {
            get
            {
                if (string.IsNullOrEmpty(_appName))
                {
                    _appName = "-";
                }
                return _appName;
            }
            set { _appName = value; }
        }
        [XmlIgnore]
        public bool IsAppNameValid { get { return ValidateAppName(AppName); } }
        public bool ValidateAppName(string appName, bool throwError = true, string additionalInfo = null)
        {
            return XNamesSOE.CheckString(appName, "^[!-~]*", "APP-NAME (HEADER)", throwError, 0, 48, additionalInfo);
        }

        // MsgId
        private string _msgId;
        [XmlAttribute("msgId")]
        public string MsgId
        {
            get
            {
                if (string.IsNullOrEmpty(_msgId))
                {
                    _msgId = "-";
                }
                return _msgId;
            }
            set { _msgId = value; }
        }
        [XmlIgnore]
        public bool IsMsgIdValid { get { return ValidateMsgId(MsgId); } }
        public bool ValidateMsgId(string msgid, bool throwError = true, string additionalInfo = null)
        {
            return XNamesSOE.CheckString(msgid, "^[!-~]*", "MSGID (HEADER)", throwError, 0, 32, additionalInfo);
        }

        // SdId
        private string _sdId;
        [XmlAttribute("sdId")]
        public string SdId
        {
            get
            {
                if (string.IsNullOrEmpty(_sdId))
                {
                    _sdId = "-";
                }
                return _sdId;
            }
            set { _sdId = value; }
        }
        [XmlIgnore]
        public bool IsSdIdValid { get { return ValidateSdId(SdId); } }
        public bool ValidateSdId(string sdId, bool throwError = true, string additionalInfo = null)
        {
            // The negated class excludes ']', '"' and '=' instead of limiting input to the
            // printable range the other header fields use.
            return XNamesSOE.CheckString(sdId, "^[^\\]\"=]*", "SD-ID (STRUCTURED-DATA)", throwError, 0, 32, additionalInfo);
        }

        // SendAddInfo
        [XmlAttribute("sendAddInfo")]
        public string SendAddInfo { get; set; }
        [XmlIgnore]
        public bool IsSendAddInfoValid { get { return ValidateSendAddInfo(SendAddInfo); } }
        public bool ValidateSendAddInfo(string sendAddInfo, bool throwError = true, string additionalInfo = null)
        {
            // The text is checked against the XNamesSOE.tBooleanText enum type; the constructor's
            // default is "Yes".
            return XNamesSOE.CheckEnumType(typeof(XNamesSOE.tBooleanText), sendAddInfo, "SoESendAddInfo", throwError, additionalInfo);
        }
    }
}
