/*
 * Declares an enum of four data kinds and a static class of integer layout constants; NOINPUTS_GAP
 * is private, so only that class can read it.
 */
namespace LogicBuildSpace
{
    public enum IODataTypes
    {
        IO,
        SETTING,
        CONSTANT,
        INTERNALREG,
    }

    public static class Logic_Constants
    {
        public const int INIT_X = 2;
        public const int INIT_Y = 2;
        public const int CONNECTION_GAP =1;
        const int NOINPUTS_GAP = 2;
        public const int VAR_WIDTH = 8;
        public const int VAR_HEIGHT = 1;
    
        public const int BORDER_X = 2;
        public const int BORDER_Y = 1;
    }

}
