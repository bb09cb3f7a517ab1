/*
 * Builds text sections of a configuration stream from a list of IED events. FillEventsList reads
 * event items from an IED model. It keeps those flagged for activation or deactivation whose idref
 * resolves through a signal dictionary, and stores them in the static EventsList; the
 * AddToEventsList overloads can also add entries directly. Each Write method then formats that
 * shared list into tab-indented, comma-separated lines, encodes them as Windows-1252 and appends
 * the bytes to the caller's list, except WriteEventsDesc_In_CFPStream, which returns its text. The
 * list persists between calls, so callers clear it with ClearEventsLists before filling it for
 * another IED. BackGroundProcessConf is a separate read-only holder of settings for a background
 * build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Models;
using System.Reflection;

namespace LogicBuildSpace
{
    /// <summary>
    /// Static, so one event list is shared by every caller in the process; the Write methods read
    /// it without changing it.
    /// </summary>
    public static class CFPData
    {
        /// <summary>
        /// Filled by FillEventsList or AddToEventsList and emptied only by ClearEventsLists.
        /// Entries keep insertion order; the methods that need ascending ids sort a view with
        /// OrderBy rather than the list itself.
        /// </summary>
        private static List<CFPEventInfo> EventsList = new List<CFPEventInfo>();


        /// <summary>
        /// Each of the four groups SUC, MSOE, MFCLT and MSVRT has a header prefix (GRPAJS_*), a
        /// per-event line prefix (AJS_*) and a bare acronym (*_ACRON_STR) that the P30 writers put
        /// inside quoted ids.
        /// </summary>
        private const string GRPAJS_SUC_STR = "GRUPOAJUSTES,ASUCS\\MSUC\\CFG,";
        private const string AJS_SUC_ACRON_STR = "AJUSTE,CFG_SUC_";
        private const string SUC_ACRON_STR = "CFG_SUC_";
        private const string GRPAJS_MSOE_STR = "GRUPOAJUSTES,SYSLOG\\MSOE\\CFG,";
        private const string AJS_MSOE_ACRON_STR = "AJUSTE,CFG_MSOE_";
        private const string MSOE_ACRON_STR = "CFG_MSOE_";
        private const string GRPAJS_MFCLT_STR = "GRUPOAJUSTES,SYSLOG\\MFCLT\\CFG,";
        private const string AJS_MFCLT_ACRON_STR = "AJUSTE,CFG_MFCLT_";
        private const string MFCLT_ACRON_STR = "CFG_MFCLT_";
        private const string GRPAJS_MSVRT_STR = "GRUPOAJUSTES,SYSLOG\\MSVRT\\CFG,";
        private const string AJS_MSVRT_ACRON_STR = "AJUSTE,CFG_MSVRT_";
        private const string MSVRT_ACRON_STR = "CFG_MSVRT_";

        /// <summary>
        /// Group name written into each header line, followed by a comma and the event count.
        /// </summary>
        private const string USEREVENTS_STR = "UserEvents";
        /// <summary>
        /// Written between the event description and the count of message lines that follow the
        /// event's setting line.
        /// </summary>
        private const string EVENTPARAMS_STR = ",,0,12,0,";
        /// <summary>
        /// In the group writers, headers sit at two tabs, event setting lines at three and message
        /// lines at four.
        /// </summary>
        private const string INDENT = "\t";
        private const string INDENT2 = "\t\t";
        private const string INDENT3 = "\t\t\t";
        private const string INDENT4 = "\t\t\t\t";
        private const string INDENT5 = "\t\t\t\t";

        /// <summary>
        /// MSGNOEVENT already carries its index "0,", while the other three get "1,", "2," or "3,"
        /// where they are written. MSGNOEVENT is the first message line under every event in the
        /// SUC and MSOE groups.
        /// </summary>
        private const string MSGNOEVENT = "0,MsgP_No";
        private const string MSGACTEVENT = "MsgP_Act";
        private const string MSGDEACTEVENT = "MsgP_Des";
        private const string MSGACTDEACTEVENT = "MsgP_Act_Des";

        /// <summary>
        /// User messages for the MFCLT group; as with MSGNOEVENT, only the first has its index
        /// built in.
        /// </summary>
        private const string MSGUSER0 = "0,MsgP_SOE_F_User0";
        private const string MSGUSER1 = "MsgP_SOE_F_User1";
        private const string MSGUSER2 = "MsgP_SOE_F_User2";
        private const string MSGUSER3 = "MsgP_SOE_F_User3";

        /// <summary>
        /// Severity messages for the MSVRT group, indexed the same way.
        /// </summary>
        private const string MSGCRITICAL = "0,MsgP_SOE_S_Critical";
        private const string MSGWARNING = "MsgP_SOE_S_Warning";
        private const string MSGINFORM = "MsgP_SOE_S_Information";
        private const string MSGDEBUG = "MsgP_SOE_S_Debug";

        /// <summary>
        /// Parameter tails for WriteCFG_SUC_CONVP30. The five differ only in the array name and the
        /// digit after 199, and grupoSucP30 picks one of them.
        /// </summary>
        private const string EVENTAJSP30_STR = ",INT,BS4096ARRAY,TPAJNORMAL,67,65, 199, 0, 0, 0,";
        private const string EVENTAJSP30_GRP2_STR = ",INT,BS8192ARRAY,TPAJNORMAL,67,65, 199, 2, 0, 0,";
        private const string EVENTAJSP30_GRP3_STR = ",INT,BS8192ARRAY,TPAJNORMAL,67,65, 199, 3, 0, 0,";
        private const string EVENTAJSP30_GRP4_STR = ",INT,BS8192ARRAY,TPAJNORMAL,67,65, 199, 4, 0, 0,";
        private const string EVENTAJSP30_GRP5_STR = ",INT,BS8192ARRAY,TPAJNORMAL,67,65, 199, 5, 0, 0,";

        /// <summary>
        /// Used both as attribute names read in FillEventsList and as text labels in
        /// WriteEventsDesc_In_CFPStream.
        /// </summary>
        private const string ACTIVATION = "Activation";
        private const string DEACTIVATION = "Deactivation";
        /// <summary>
        /// Must be called before filling the list for another IED, since FillEventsList and
        /// AddToEventsList only append.
        /// </summary>
        public static void ClearEventsLists()
        {
            EventsList.Clear();
        }

        /// <summary>
        /// Duplicate ids are not checked; an entry added twice is written twice by the methods that
        /// loop over the list.
        /// </summary>
        public static void AddToEventsList(CFPEventInfo EventInfo)
        {
            EventsList.Add(EventInfo);
        }

        /// <summary>
        /// Overload for an event with separate activation and deactivation bits; FillEventsList
        /// uses this one.
        /// </summary>
        public static void AddToEventsList(ushort idSignal, bool IsAct, bool IsDeAct, ushort RegNo, ushort BitActNo, ushort BitDeActNo, string desc)
        {
            CFPData.AddToEventsList(new CFPEventInfo(idSignal, IsAct, IsDeAct, RegNo, BitActNo, BitDeActNo, desc));
        }

        /// <summary>
        /// Overload with a single flag and one bit number, passed through to the matching
        /// CFPEventInfo constructor.
        /// </summary>
        public static void AddToEventsList(ushort idSignal, bool IsAct, ushort RegNo, ushort BitNo, string desc)
        {
            CFPData.AddToEventsList(new CFPEventInfo(idSignal, IsAct, RegNo, BitNo, desc));
        }

        /// <summary>
        /// Writes the SUC group: a header with the event count, then a setting line for each entry
        /// followed by its numbered message lines. Ids are written relative to eventoffset, so
        /// idEventSig 0x0105 with eventoffset 0x0100 gives CFG_SUC_0x0005. The trailing number on
        /// the setting line is how many message lines follow, including the 0 line: 4 when both Act
        /// and DeAct are set, otherwise 2. Returns true in every case; an empty list still writes
        /// the header with count 0.
        /// </summary>
        public static bool WriteCFG_SUC_In_CFPStream(List<byte> CFPbytes, short eventoffset)
        {
            string OutputData = String.Empty;
            int ActDeact = 0;

            OutputData = INDENT2 + GRPAJS_SUC_STR + USEREVENTS_STR + ',' + EventsList.Count().ToString() + Constants.NewLineLineFeedString;
            if (EventsList.Any())
            {
                foreach (CFPEventInfo cfInfo in EventsList)
                {
                    // Reset for each entry, so a previous entry's 4 does not carry over.
                    ActDeact = 2;
                    if (cfInfo.Act)
                    {
                        if (cfInfo.DeAct)
                        {
                            ActDeact = 4;
                        }
                    }
                    OutputData += (INDENT3 + AJS_SUC_ACRON_STR + "0x" + (cfInfo.idEventSig - eventoffset).ToString("X4") + "," + cfInfo.Desc + EVENTPARAMS_STR + ActDeact.ToString().Trim() + Constants.NewLineLineFeedString +
                                                                    INDENT4 + MSGNOEVENT + Constants.NewLineLineFeedString);
                    if (ActDeact == 4)
                    {
                        OutputData += (INDENT4 + "1," + MSGACTEVENT + Constants.NewLineLineFeedString +
                                            INDENT4 + "2," + MSGDEACTEVENT + Constants.NewLineLineFeedString + 
                                            INDENT4 + "3," + MSGACTDEACTEVENT + Constants.NewLineLineFeedString);
                    }
                    else if (cfInfo.Act)
                    {
                        // Activation only: the single extra line names the activation message.
                        OutputData += (INDENT4 + "1," + MSGACTEVENT + Constants.NewLineLineFeedString);
                    }
                    else
                    {
                        // Reached for DeAct-only entries and also for entries with neither flag
                        // set, which get the deactivation message.
                        OutputData += (INDENT4 + "1," + MSGDEACTEVENT + Constants.NewLineLineFeedString);
                    }
                }
            }
            // Code page 1252 gives one byte per character, so accented description text becomes
            // single bytes rather than UTF-8 sequences.
            byte[] buffer = Encoding.GetEncoding(1252).GetBytes(OutputData);

            CFPbytes.AddRange(buffer.AsEnumerable());
            return (true);
        }
        /// <summary>
        /// Writes three groups back to back from the same list, each with its own header and the
        /// same event count. MSOE follows the same act/deact message rules as the SUC group. MFCLT
        /// lists four user messages for every entry, and MSVRT lists four severity messages. The
        /// same offset id, idEventSig minus eventoffset, appears in all three. Always returns true.
        /// </summary>
        public static bool WriteCFG_SYSLOG_In_CFPStream(List<byte> CFPbytes, short eventoffset)
        {
            string OutputData = String.Empty;
            int ActDeact = 0;
            //CFG_MSOE_XXXX
            OutputData = INDENT2 + GRPAJS_MSOE_STR + USEREVENTS_STR + ',' + EventsList.Count().ToString() + Constants.NewLineLineFeedString;
            if (EventsList.Any())
            {
                foreach (CFPEventInfo cfInfo in EventsList)
                {
                    ActDeact = 2;
                    if (cfInfo.Act)
                    {
                        if (cfInfo.DeAct)
                        {
                            ActDeact = 4;
                        }
                    }
                    OutputData += (INDENT3 + AJS_MSOE_ACRON_STR + "0x" + (cfInfo.idEventSig - eventoffset).ToString("X4") + "," + cfInfo.Desc + EVENTPARAMS_STR + ActDeact.ToString().Trim() + Constants.NewLineLineFeedString +
                                                                    INDENT4 + MSGNOEVENT + Constants.NewLineLineFeedString);
                    if (ActDeact == 4)
                    {
                        OutputData += (INDENT4 + "1," + MSGACTEVENT + Constants.NewLineLineFeedString +
                                            INDENT4 + "2," + MSGDEACTEVENT + Constants.NewLineLineFeedString +
                                            INDENT4 + "3," + MSGACTDEACTEVENT + Constants.NewLineLineFeedString);
                    }
                    else if (cfInfo.Act)
                    {
                        OutputData += (INDENT4 + "1," + MSGACTEVENT + Constants.NewLineLineFeedString);
                    }
                    else
                    {
                        OutputData += (INDENT4 + "1," + MSGDEACTEVENT + Constants.NewLineLineFeedString);
                    }
                }
            }
            byte[] buffer = Encoding.GetEncoding(1252).GetBytes(OutputData);
            // Each group is encoded and appended before OutputData is reassigned for the next
            // header, so the blocks land in the order MSOE, MFCLT, MSVRT.
            CFPbytes.AddRange(buffer.AsEnumerable());

            //CFG_MFCLT_XXXX
            OutputData = INDENT2 + GRPAJS_MFCLT_STR + USEREVENTS_STR + ',' + EventsList.Count().ToString() + Constants.NewLineLineFeedString;
            if (EventsList.Any())
            {
                foreach (CFPEventInfo cfInfo in EventsList)
                {
                    // Fixed at 4 because every MFCLT entry has four message lines, whatever its
                    // Act and DeAct flags.
                    ActDeact = 4;
                    OutputData += (INDENT3 + AJS_MFCLT_ACRON_STR + "0x" + (cfInfo.idEventSig - eventoffset).ToString("X4") + "," + cfInfo.Desc + EVENTPARAMS_STR + ActDeact.ToString().Trim() + Constants.NewLineLineFeedString +
                                                                    INDENT4 + MSGUSER0 + Constants.NewLineLineFeedString +
                                                                    INDENT4 + "1," + MSGUSER1 + Constants.NewLineLineFeedString +
                                                                    INDENT4 + "2," + MSGUSER2 + Constants.NewLineLineFeedString +
                                                                    INDENT4 + "3," + MSGUSER3 + Constants.NewLineLineFeedString);
                }
            }
            buffer = Encoding.GetEncoding(1252).GetBytes(OutputData);
            CFPbytes.AddRange(buffer.AsEnumerable());

            //CFG_MSVRT_XXXX
            OutputData = INDENT2 + GRPAJS_MSVRT_STR + USEREVENTS_STR + ',' + EventsList.Count().ToString() + Constants.NewLineLineFeedString;
            if (EventsList.Any())
            {
                foreach (CFPEventInfo cfInfo in EventsList)
                {
                    // ActDeact is not set in this loop. The MFCLT loop ran over the same non-empty
                    // list, so ActDeact still holds 4, matching the four severity lines written
                    // here.
                    OutputData += (INDENT3 + AJS_MSVRT_ACRON_STR + "0x" + (cfInfo.idEventSig - eventoffset).ToString("X4") + "," + cfInfo.Desc + EVENTPARAMS_STR + ActDeact.ToString().Trim() + Constants.NewLineLineFeedString +
                                                                    INDENT4 + MSGCRITICAL + Constants.NewLineLineFeedString +
                                                                    INDENT4 + "1," + MSGWARNING + Constants.NewLineLineFeedString +
                                                                    INDENT4 + "2," + MSGINFORM + Constants.NewLineLineFeedString +
                                                                    INDENT4 + "3," + MSGDEBUG + Constants.NewLineLineFeedString);
                }
            }
            buffer = Encoding.GetEncoding(1252).GetBytes(OutputData);
            CFPbytes.AddRange(buffer.AsEnumerable());


            return (true);
        }
        /// <summary>
        /// Writes a count line, then one line per signalled transition: every Act entry first, then
        /// every DeAct entry, each group sorted by idEventSig. An entry with both flags gives two
        /// lines. For example, three entries where one has both flags, one only Act and one only
        /// DeAct give a count of 4. Each line holds the register number, the bit number for that
        /// transition, a 0 and the transition id.
        /// </summary>
        public static bool WriteEventsP30_In_CFPStream(List<byte> CFPbytes, short eventoffset)
        {
            string OutputData = String.Empty;
            int EventCount = 0;

            // These are deferred LINQ queries, so Count() and each foreach loop run the filter and
            // sort again over the current list.
            IEnumerable<CFPEventInfo> FilteredList_Act = EventsList.Where(ev => ev.Act == true).OrderBy(ev => ev.idEventSig);
            IEnumerable<CFPEventInfo> FilteredList_Deact = EventsList.Where(ev => ev.DeAct == true).OrderBy(ev => ev.idEventSig);

            EventCount = FilteredList_Act.Count() + FilteredList_Deact.Count();

            OutputData = INDENT2 + EventCount.ToString() + Constants.NewLineLineFeedString;

            if (EventCount > 0)
            {
                foreach(CFPEventInfo cfInfo in FilteredList_Act)
                {
                    // Activation ids add 0x8000 to the offset id: idEventSig 0x0105 with offset
                    // 0x0100 becomes 0x8005.
                    OutputData += INDENT3 + cfInfo.RegisterNum.ToString() + ",\t\t\t\t" + cfInfo.BitActNum.ToString() + ",\t\t0,0x" + (cfInfo.idEventSig + 0x8000 - eventoffset).ToString("X4").Trim() + Constants.NewLineLineFeedString;
                }
                foreach (CFPEventInfo cfInfo in FilteredList_Deact)
                {
                    // Deactivation ids add 0xC000 instead, so the same event becomes 0xC005, and
                    // its bit comes from BitDeActNum.
                    OutputData += INDENT3 + cfInfo.RegisterNum.ToString() + ",\t\t\t\t" + cfInfo.BitDeActNum.ToString() + ",\t\t0,0x" + (cfInfo.idEventSig + 0xC000 - eventoffset).ToString("X4").Trim() + Constants.NewLineLineFeedString;
                }
            }

            byte[] buffer = Encoding.GetEncoding(1252).GetBytes(OutputData);

            CFPbytes.AddRange(buffer.AsEnumerable());
            return (true);
        }
        /// <summary>
        /// Writes one quoted line per entry in ascending idEventSig order, with the acronym and
        /// parameter tail chosen by grupoSucP30. An empty list leaves OutputData empty, so no bytes
        /// are appended and, unlike the other writers, no header or count is written. Always
        /// returns true.
        /// </summary>
        public static bool WriteCFG_SUC_CONVP30_In_CFPStream(List<byte> CFPbytes, int grupoSucP30, short eventoffset)
        {
            string OutputData = String.Empty;
            string eventStrId, eventStrIdAct, eventStrIdDeAct;
            string idAcronStr = string.Empty, EventParamsStr = string.Empty; 
            byte[] buffer;

            if (EventsList.Any())
            {
                // Groups 0 and 2 use the SUC acronym, 3 MSOE, 4 MFCLT and 5 MSVRT. Group 1 and any
                // other value fall to default, which leaves idAcronStr empty, so the quoted id is
                // just the hex number.
                switch (grupoSucP30)
                {
                    case 0:
                        EventParamsStr = EVENTAJSP30_STR;
                        idAcronStr = SUC_ACRON_STR;
                        break;
                    case 2:
                        EventParamsStr = EVENTAJSP30_GRP2_STR;
                        idAcronStr = SUC_ACRON_STR;
                        break;
                    case 3:
                        EventParamsStr = EVENTAJSP30_GRP3_STR;
                        idAcronStr = MSOE_ACRON_STR;
                        break;
                    case 4:
                        EventParamsStr = EVENTAJSP30_GRP4_STR;
                        idAcronStr = MFCLT_ACRON_STR;
                        break;
                    case 5:
                        EventParamsStr = EVENTAJSP30_GRP5_STR;
                        idAcronStr = MSVRT_ACRON_STR;
                        break;
                    default:
                        EventParamsStr = EVENTAJSP30_STR;
                        break;
                }
                foreach (CFPEventInfo cfInfo in EventsList.OrderBy(ev => ev.idEventSig))
                {
                    // Three ids per entry: the base offset id plus its activation (+0x8000) and
                    // deactivation (+0xC000) forms, e.g. 0x0005, 0x8005 and 0xC005.
                    eventStrId = "0x" + (cfInfo.idEventSig - eventoffset).ToString("X4");
                    eventStrIdAct = "0x" + (cfInfo.idEventSig + 0x8000 - eventoffset).ToString("X4").Trim();
                    eventStrIdDeAct = "0x" + (cfInfo.idEventSig + 0xC000 - eventoffset).ToString("X4").Trim();
                    if (cfInfo.Act && cfInfo.DeAct)
                    {
                        // With both flags the line ends in 0,BitMove and a quoted list pairing 0
                        // with the activation id and 1 with the deactivation id, e.g.
                        // "2,0,0x8005,1,0xC005".
                        OutputData += INDENT3 + "\"" + idAcronStr + eventStrId + "\"" + EventParamsStr + "0,BitMove,\"2,0," + (eventStrIdAct) + ",1," + (eventStrIdDeAct) + "\"" + Constants.NewLineLineFeedString;
                    }
                    else if (cfInfo.Act)
                    {
                        // With one flag the single transition id follows the tail directly, then
                        // NULL and an empty quoted string.
                        OutputData += INDENT3 + "\"" + idAcronStr + eventStrId + "\"" + EventParamsStr + (eventStrIdAct) + ",NULL,\"\"" + Constants.NewLineLineFeedString;
                    }
                    else
                    {
                        // Also taken by entries with neither flag set, which get the deactivation
                        // id.
                        OutputData += INDENT3 + "\"" + idAcronStr + eventStrId + "\"" + EventParamsStr + (eventStrIdDeAct) + ",NULL,\"\"" + Constants.NewLineLineFeedString;
                    }
                }
            }
            buffer = Encoding.GetEncoding(1252).GetBytes(OutputData);

            CFPbytes.AddRange(buffer.AsEnumerable());
            return (true);

        }
        /// <summary>
        /// Writes at most one line, for the entry whose idEventSig equals idprivate, holding IntID,
        /// the quoted acronym plus offset id, Null and 0. idprivate is converted again for each
        /// entry, so a value that is not a number throws on the first entry. If no entry matches or
        /// the list is empty, nothing is appended. Always returns true.
        /// </summary>
        public static bool WriteCFG_SYSLOG_FILESET_In_CFPStream(List<byte> CFPbytes, int grupoSucP30, short eventoffset, string idprivate, string IntID)
        {
            string OutputData = String.Empty;
            string eventStrIdAct;
            string idAcronStr = string.Empty;
            byte[] buffer;

            if (EventsList.Any())
            {
                // For groups 2 to 5, an IntID beginning with "04" has those two characters
                // replaced by a group-specific prefix, e.g. "04A1" in group 3 becomes "2cA1";
                // other IntID values are kept. Any other group leaves IntID unchanged and
                // idAcronStr empty.
                switch (grupoSucP30)
                {
                    case 2:
                        if (IntID.StartsWith("04"))
                        {
                            IntID = "24" + IntID.Substring(2);
                        }
                        idAcronStr = SUC_ACRON_STR;
                        break;
                    case 3:
                        if (IntID.StartsWith("04"))
                        {
                            IntID = "2c" + IntID.Substring(2);
                        }
                        idAcronStr = MSOE_ACRON_STR;
                        break;
                    case 4:
                        if (IntID.StartsWith("04"))
                        {
                            IntID = "34" + IntID.Substring(2);
                        }
                        idAcronStr = MFCLT_ACRON_STR;
                        break;
                    case 5:
                        if (IntID.StartsWith("04"))
                        {
                            IntID = "3c" + IntID.Substring(2);
                        }
                        idAcronStr = MSVRT_ACRON_STR;
                        break;
                }
                foreach (CFPEventInfo cfInfo in EventsList.OrderBy(ev => ev.idEventSig))
                {
                    // An id with the "0x" prefix is read as hex, as in FillEventsList, and any
                    // other as decimal. OutputData is assigned, not appended, so if several entries match,
                    // only the last one is written.
                    if (cfInfo.idEventSig == (idprivate != null && idprivate.StartsWith("0x") ? Convert.ToUInt16(idprivate.Substring(2), 16) : Convert.ToUInt16(idprivate)))
                    {
                        eventStrIdAct = "0x" + (cfInfo.idEventSig - eventoffset).ToString("X4");
                           
                        // IntID is written unquoted and the id quoted, e.g.
                        // 2cA1,"CFG_MSOE_0x0005",Null,0.
                        OutputData = INDENT3 + "" + (IntID) + ",\"" + idAcronStr + eventStrIdAct + "\",Null,0" + Constants.NewLineLineFeedString;                       
                    }

                }


            }
            buffer = Encoding.GetEncoding(1252).GetBytes(OutputData);

            CFPbytes.AddRange(buffer.AsEnumerable());
            return (true);

        }
        /// <summary>
        /// Builds the event text section and returns it as a string instead of appending bytes,
        /// leaving encoding to the caller. The layout mirrors WriteEventsP30_In_CFPStream: a count
        /// line annotated in Spanish, then Act lines and DeAct lines, each sorted by id. They use
        /// the same 0x8000 and 0xC000 ids, here with an uppercase 0X prefix. Each line carries 128
        /// and a quoted label joining Activation or Deactivation and the description with '|'.
        /// </summary>
        public static string WriteEventsDesc_In_CFPStream(short eventoffset)
        {
            string OutputData = String.Empty;
            int EventCount = 0;

            IEnumerable<CFPEventInfo> FilteredList_Act = EventsList.Where(ev => ev.Act == true).OrderBy(ev => ev.idEventSig);
            IEnumerable<CFPEventInfo> FilteredList_Deact = EventsList.Where(ev => ev.DeAct == true).OrderBy(ev => ev.idEventSig);

            EventCount = FilteredList_Act.Count() + FilteredList_Deact.Count();

            OutputData = INDENT + EventCount.ToString() +" #Número textos de sucesos" + Constants.NewLineLineFeedString;

            if (EventCount > 0)
            {
                foreach (CFPEventInfo cfInfo in FilteredList_Act)
                {
                    // Example: idEventSig 0x0105, offset 0x0100 and Desc "Trip" give 0X8005, two
                    // tabs, 128,"Activation|Trip".
                    OutputData += INDENT2 + "0X" + (cfInfo.idEventSig + 0x8000 - eventoffset).ToString("X4").Trim() + ",\t\t128,\"" + ACTIVATION + "|" + cfInfo.Desc + "\"" + Constants.NewLineLineFeedString;
                }
                foreach (CFPEventInfo cfInfo in FilteredList_Deact)
                {
                    OutputData += INDENT2 + "0X" + (cfInfo.idEventSig + 0xC000 - eventoffset).ToString("X4").Trim() + ",\t\t128,\"" + DEACTIVATION + "|" + cfInfo.Desc + "\"" + Constants.NewLineLineFeedString;
                }
                // The blank line ending the section is added only when there is at least one
                // event; with none, only the count line is returned.
                OutputData += Constants.NewLineLineFeedString;
            }

            return (OutputData);
        }

        /// <summary>
        /// Resolves the Procome events reference of the IED and appends one entry per child item
        /// that has Activation or Deactivation true and whose idref maps, through sigDicco, to a
        /// signal id. Register and bit numbers come from the item's single ComplexAttrib child, and
        /// items without one are skipped. Nothing is cleared here, so the list accumulates across
        /// calls. If the reference does not resolve, the method returns with the list unchanged.
        /// </summary>
        public static void FillEventsList(Cymemex.Common.ICFDataManager.Models.IED ied, Dictionary<string, string> sigDicco)
        {
            Cymemex.Common.ICFDataManager.Models.DataUnit iedEvents = Cymemex.Common.ICFDataManager.Operators.DataOperators.GetReferencedElement("%$.References.Procome.Events.0%", ied, false, true);
            string wr1 = string.Empty;

            if (iedEvents != null)
            {
                foreach (var iedEvent in iedEvents.getAllChildren)
                {
                        var ItemEvnt = iedEvent as Cymemex.Common.ICFDataManager.Models.Item;
                        bool Act = false;
                        bool DeAct = false;
                    // TryParse leaves the flag false when the attribute is absent or is not
                    // boolean text, so such items count as not flagged.
                    bool.TryParse(ItemEvnt.GetAttribValue(ACTIVATION), out Act);
                    bool.TryParse(ItemEvnt.GetAttribValue(DEACTIVATION), out DeAct);
                    if (Act || DeAct)
                    {
                        string val = (ItemEvnt.Attributes.SingleOrDefault(at => at.Name == "idref"))._value;

                        if (val != null)
                        {
                            // If the idref is missing from sigDicco, TryGetValue sets wr1 to null,
                            // and the item is not added.
                            sigDicco.TryGetValue(val, out wr1);
                        }
                        // SingleOrDefault yields null when the item has no ComplexAttrib child and
                        // throws if it has more than one.
                        var EventSignalListPrivates = ItemEvnt.getAllChildren.OfType<Cymemex.Common.ICFDataManager.Models.ComplexAttrib>().SingleOrDefault();


                        if (EventSignalListPrivates != null && wr1 != null)
                        {
                            // Single requires exactly one attribute of each name and throws
                            // otherwise.
                            UInt16 RegNo = Convert.ToUInt16(EventSignalListPrivates.Attributes.Single(at => at.Name == "RegisterNo").Value);
                            UInt16 BitAct = Convert.ToUInt16(EventSignalListPrivates.Attributes.Single(at => at.Name == "bitAct").Value);
                            UInt16 BitDeAct = Convert.ToUInt16(EventSignalListPrivates.Attributes.Single(at => at.Name == "bitDeact").Value);
                            // Convert.ToUInt16(string) reads decimal only, so a "0x" prefix is
                            // removed first and the digits that are left are read as hex.
                            bool isHexId = false;
                            if (wr1.StartsWith("0x"))
                            {
                                wr1 = wr1.Substring(2);
                                isHexId = true;
                            }
                            // Example: an idref mapped to "0x0105" is stored as 261, and one
                            // mapped to "261" gives the same value.
                            CFPData.AddToEventsList(isHexId ? Convert.ToUInt16(wr1, 16) : Convert.ToUInt16(wr1), Act, DeAct, RegNo, BitAct, BitDeAct, ItemEvnt.GetAttribValue("Desc"));
                        }
                    }
                }
            }
           
        }
    }

    /// <summary>
    /// Immutable set of parameters for a background build or export: every value is fixed in the
    /// constructor and exposed through a get-only property.
    /// </summary>
    public class BackGroundProcessConf
        {
        private string _functionType;
        private string _nomFich;
        private string _nombrePerfil;
        private string _buildTemplate;
        private Cymemex.Common.ICFDataManager.Models.DataImport _dataImport;
        private Cymemex.Common.ICFDataManager.Models.IED _IEDParaCompilar;
        private string _FormatoExport;
        private string _TypeInfo;
        private bool _ShowResultWindow;

        public  string functionType
            {
            get { return _functionType; }
            }
        public  string nomFich
            {
            get { return _nomFich; }
            }
        public string nombrePerfil
            {
            get { return _nombrePerfil; }
            }
        public string buildTemplate
            {
            get { return _buildTemplate; }
            }
        public Cymemex.Common.ICFDataManager.Models.DataImport dataImport
            {
            get { return _dataImport; }
            }
        public Cymemex.Common.ICFDataManager.Models.IED IEDParaCompilar
            {
            get { return _IEDParaCompilar; }
            }
        
        public string FormatoExport
            {
            get { return _FormatoExport; }
            }
        public string TypeInfo
            {
            get { return _TypeInfo; }
            }
        public bool ShowResultWindow
            {
            get { return _ShowResultWindow; }
            }
        /// <summary>
        /// typeInfo defaults to null and showResultWindow to true when omitted; the other arguments
        /// are stored as given, without checks.
        /// </summary>
        public BackGroundProcessConf (string functionType, string nomFich, string nombrePerfil, string buildTemplate, Cymemex.Common.ICFDataManager.Models.DataImport dataImport,
                                        Cymemex.Common.ICFDataManager.Models.IED IEDParaCompilar, string FormatoExport, string typeInfo = null, bool showResultWindow = true)
            {
            this._functionType = functionType;
            this._nomFich = nomFich;
            this._nombrePerfil = nombrePerfil;
            this._buildTemplate = buildTemplate;
            this._dataImport = dataImport;
            this._IEDParaCompilar = IEDParaCompilar;
        
            this._FormatoExport = FormatoExport;
            this._TypeInfo = typeInfo;
            this._ShowResultWindow = showResultWindow;
            }
        }
    
    
}
