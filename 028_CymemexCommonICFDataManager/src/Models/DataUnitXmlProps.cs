/*
 * Holds string constants for XML attribute names. They are const members of a struct with no
 * instance fields, so callers read them as DataUnitXmlProps.TAG without creating a value. Matching
 * is case-sensitive, so inner capitals such as those in sclOrdEnum and refAttribToShow must be
 * kept exactly.
 */
namespace Cymemex.Common.ICFDataManager.Models
{
    public struct DataUnitXmlProps
    {
        //Atrib
        public const string DESC = "desc";
        /// <summary>
        /// DESC has the same value, desc, as XNames.DESC, but the two are separate literals, so
        /// editing one does not change the other.
        /// </summary>
        public const string SCLPATH = "sclpath";
        public const string SCLORDENUM = "sclOrdEnum";
        public const string SHOWINWINDOW = "showInWindow";
        public const string TAG = "tag";
        public const string FC = "fc";
        public const string USE = "use";
        public const string SHOWEDIT = "showEdit";
        public const string VALKIND = "valKind";

        public const string REFERABLE = "referable";
        public const string REFTYPE = "reftype";
        public const string REFATTRIBTOSHOW = "refAttribToShow";
        public const string TOOLTIP = "tooltip";
        public const string CANBEUSEDINLOGIC = "canBeUsedInLogic";

        //ComplexItem
        public const string ORDER = "order";
        public const string USERDATA = "userdata";
        public const string ENABLED = "enabled";
        public const string RELATEDELEMENT = "relatedElement";
        public const string SCOPE = "scope"; //ScopeData

        //Item
        public const string IDELEMENT = "idElement"; //ItemData
        public const string INDIVISIBLE = "indivisible";
        public const string CANSETVALUE = "canSetValue";
        /// <summary>
        /// The value is canSetbySV, with a lowercase b, unlike the camel case of canSetValue above;
        /// any lookup must use this exact spelling.
        /// </summary>
        public const string CANSETBYSV = "canSetbySV";
    }
}
