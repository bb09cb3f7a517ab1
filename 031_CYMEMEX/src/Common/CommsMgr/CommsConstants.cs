/*
 * Holds shared names and codes for the Procome link: five connection-type name strings, three
 * frame-type codes with their header sizes, and a table from function names to function codes.
 */
using System.Collections.Generic;

namespace CYMEMEX.Common.CommsMgr
{
    public static class CommsConstants
    {
        public const string DIRECT_RS232 = "DIRECT-RS232-PROCOME";
        public const string PSTN_RS232 = "PSTN-RS232-PROCOME";
        public const string LAN = "LAN-PROCOME";
        public const string ZIVSCU_LAN = "ZIVSCU-LAN-PROCOME";
        public const string TLS_LAN = "TLS-LAN-PROCOME";

        /// <summary>
        /// Frame-type codes that SocketZIVSCU.AddSCUHeader writes into the SCU header, chosen from
        /// the first byte of the outgoing frame (0x68, 0x10 or 0xE5).
        /// </summary>
        public const ushort PROCOME_FTV_68H = 1;
        public const ushort PROCOME_FTF_10H = 2;
        public const ushort PROCOME_FTC_E5H = 3;

        /// <summary>
        /// For 0x68 frames the header size is added to the frame's length byte, so a length byte of
        /// 12 gives nLongMsj 18. Fixed and E5 frames use their size alone.
        /// </summary>
        public const ushort PROCOME_FTV_HEADER_SIZE = 6;
        public const ushort PROCOME_FTF_HEADER_SIZE = 5;
        public const ushort PROCOME_E5_HEADER_SIZE = 1;

        /// <summary>
        /// Looking up a name that is not listed here through the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, byte> PROCOMEfunctionTypesDicco = new Dictionary<string, byte>() {
            {"RESET_LINK",    0},
            {"SEND_DATA",     3},
            {"SEND_NOREPLY",  4},
            {"REQUEST_DATA",  6},
            {"RESET_FCB",     7},
            {"REQUEST_LINK",  9},
            {"REQUEST_CLASS1",  10},
            {"REQUEST_CLASS2",  11}
        };

    }
}
