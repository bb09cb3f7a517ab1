namespace LogicBuildSpace
{
    /// <summary>
    /// Opcode ids of the relay's programmable logic (the id attribute of the profile's
    /// SupportedOpcodes), as written in the logic block of the configuration. The analogue cable,
    /// comparator and command ids are the ones LogicMinolio's OPCODE_* constants give.
    /// </summary>
    public enum OpcodeEnum : byte
    {
        opcAnd = 1,
        opcOr = 2,
        opcTimerOn = 8,
        opcTimerOff = 9,
        opcPulse = 10,
        opcCableA = 14,
        opcAvg = 15,
        opcLineMag = 16,
        opcNeutralMag = 17,
        opcMux = 18,
        opcMuxA = 19,
        opcComparator = 20,
        opcAProcess = 21,
        opcSetValid = 22,
        opcSetInvalid = 23,
        opcSetQuestionable = 24,
        opcPackQuality = 25,
        /// <summary>
        /// Digital command on a group action (Straton "Cmd").
        /// </summary>
        opcCmdGroup1 = 32,
        /// <summary>
        /// Analog command on a group action (Straton "A_Cmd").
        /// </summary>
        opcCmdGroup2 = 33
    }
}
