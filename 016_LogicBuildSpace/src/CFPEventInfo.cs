/*
 * Holds one event signal's mapping into a register. It stores the signal id, whether activation
 * and/or deactivation are recorded, the register number, the bit for each edge, and a description.
 */
#region Using Directives


using Cymemex.Common.CentralError;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager.Operators;


#endregion

namespace LogicBuildSpace
{
    public class CFPEventInfo
    {
        public ushort idEventSig { get; set; } 
        public bool Act { get; set; }
        public bool DeAct { get; set; }
        public ushort RegisterNum { get; set; }
        public ushort BitActNum { get; set; }
        public ushort BitDeActNum { get; set; }
        public string Desc { get; set; }

        /// <summary>
        /// idEventSig stays 0 and Desc stays null.
        /// </summary>
        public CFPEventInfo()
        {
            Act = false;
            DeAct = false;
            BitActNum = 0;
            BitDeActNum = 0;
            RegisterNum = 0;
        }

        public CFPEventInfo(ushort idSignal, bool IsAct, bool IsDeAct, ushort RegNo, ushort BitActNo, ushort BitDeActNo, string desc)
        {
            idEventSig = idSignal;
            Act = IsAct;
            DeAct = IsDeAct;
            RegisterNum = RegNo;
            BitActNum = BitActNo;
            BitDeActNum = BitDeActNo;
            Desc = desc;
        }

        /// <summary>
        /// Single-edge form: when IsAct is true, activation is recorded on BitNo; when false,
        /// deactivation is recorded on BitNo instead. The other edge's bit stays 0.
        /// </summary>
        public CFPEventInfo(ushort idSignal, bool IsAct, ushort RegNo, ushort BitNo, string desc)
        {
            idEventSig = idSignal;
            RegisterNum = RegNo;
            Desc = desc;
            if (IsAct)
            {
                Act = IsAct;
                DeAct = false;
                BitActNum = BitNo;
            }
            else
            {
                Act = false;
                DeAct = true;
                BitDeActNum = BitNo;
            }
        }
    }
}
