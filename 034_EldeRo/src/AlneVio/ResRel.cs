/*
 * Lists four identifiers, each with a Description string. The two idm members keep their dotted
 * text only in Description, because an enum member name cannot contain dots.
 */
using System.Windows;
using sdf.XPath;
using System.Windows.Controls;
using Cymemex.Common.ResourceLibrary;
using System.IO.Packaging;
using System.Xml.XPath;
using System.ComponentModel;
using Cymemex.Common.ICFDataManager.Models;



#pragma warning disable 1591

namespace AlneVio {
    [Description("Resources_RelayTexts_idm")]
    public enum ResRel {
        [Description("Resources")]
        Resources,
        [Description("RelayTexts")]
        RelayTexts,
        [Description("nnnn.d.idm")]
        nnnn_d_idm,
        [Description("nnnn.e.idm")]
        nnnn_e_idm,
    }
#pragma warning restore 1591
}
