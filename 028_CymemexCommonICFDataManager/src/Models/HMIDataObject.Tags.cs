namespace Cymemex.Common.ICFDataManager.Models
{
    public partial class HMIDataObject
    {
        /// <summary>
        /// Stereotypes of the HMI data objects that the editors handle by kind: the button that
        /// passes to another position page, and the objects that show a measure, a counter, a
        /// setting or a text.
        /// </summary>
        public const string TAG_POSPASSBUTTON = "tBUTTONPos";
        public const string TAG_MEASURE = "tMEASURE";
        public const string TAG_COUNTERS = "tCOUNTER";
        public const string TAG_SETTINGS = "tSETTING";
        public const string TAG_TEXTS = "tTEXT";
    }
}
