/*
 * Holds the XML element and attribute names of the wizard file. They are used as constants in the
 * serialization attributes of Wizard and its nested types. Attribute names are lowercase, and some
 * differ from the members they map to, such as min_enet_version.
 */
using System;

namespace Wizards.ViewModels
{
    internal struct XNamesCWC
    {
        #region Elements
        public const string Wizard = "Wizard";
        public const string Select = "Select";
        public const string Revision = "Revision";
        public const string Rev = "Rev";
        public const string TemplateFile = "TemplateFile";
        #endregion

        #region Attributes
        public const string Id = "id";
        public const string Desc = "desc";
        public const string Name = "name";
        public const string Import = "import";
        /// <summary>
        /// Refer maps to the XML attribute "ref".
        /// </summary>
        public const string Refer = "ref";
        public const string MinEnetVersion = "min_enet_version";
        public const string Action = "action";
        public const string WzdFile = "wzd_file";
        public const string Template = "template";
        public const string Model = "model";

        #endregion

    }

}
