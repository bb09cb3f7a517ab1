/*
 * Collects element and attribute name strings for two XML layouts, one rooted at IHFData and one
 * at CommonAttributes. Also declares a three-valued yes, no or partial type.
 */
using System.Windows;

using EldeRo.ViewModels;

namespace EldeRo.ViewModels {
    /// <summary>
    /// Holds only constants, so it is used through the type name and is never instantiated.
    /// </summary>
    internal struct XNames
        {
        public const string IHFData = "IHFData";
        public const string Revision = "Revision";
        public const string Rev = "Rev";
        public const string Group = "Group";
        public const string ItemsGroup = "ItemsGroup";
        public const string Item = "Item";
        public const string Id = "id";
        public const string Desc = "desc";
        public const string Show = "show";
        public const string Template = "template";
        public const string Edit = "edit";
        public const string DataSource = "dataSource";
        }

    /// <summary>
    /// Revision, Rev, Id and Desc repeat the strings declared in XNames, so a change in one struct
    /// does not carry over to the other.
    /// </summary>
    internal struct XNamesCommonAttributes {    // definiamo le costanti
        public const string CommonAttributes = "CommonAttributes";
        public const string Revision = "Revision";
        public const string Rev = "Rev";
        public const string Attrib = "Attrib";
        public const string Id = "id";
        public const string Desc = "desc";
        public const string Length = "length";
        public const string Value = "value";
        }
}

namespace EldeRo {
    /// <summary>
    /// Adds a third value, partial, beside yes and no.
    /// </summary>
    public enum xbool {
        yes,
        no,
        partial
    }
}
