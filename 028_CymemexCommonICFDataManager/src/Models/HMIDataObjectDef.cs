/*
 * Defines the XML-serializable model for an HMI screen definition: object definitions with
 * page-placement attributes, and a screen block with resolution, font, color, line, text, image,
 * SLD and page-type settings. XmlSerializer fills the public fields. Constructors set defaults
 * that stay in place when an attribute or element is missing. ScreenDef keeps every settings block
 * in the untyped pageDefs list, and its accessors scan that list for the first entry of the wanted
 * type, falling back to a fixed value when there is none. Many yes/no settings are held as raw
 * text and turned into booleans through Misc.IsTrue only when read.
 */
using System.Xml.Serialization;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.Infrastructure.Services;
using Cymemex.Common.ResourceLibrary;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cymemex.Common.ICFDataManager.Models {
    [System.Serializable]
    public class HMIDataObjectDef : DataUnit {
        /// <summary>
        /// Page lists, link lists and visibility are kept as the raw attribute text; nothing in
        /// this type splits or interprets them.
        /// </summary>
        [XmlAttribute(AttributeName = "excludePages")]
        public string exludePages;
        [XmlAttribute(AttributeName = "onPages")]
        public string onPages;
        [XmlAttribute(AttributeName = "onLinks")]
        public string onLinks;
        [XmlAttribute(AttributeName = "visibility")]
        public string visibility;
        [XmlAttribute(AttributeName = "type")]
        public string type;
        /// <summary>
        /// When the zAxis attribute is absent the field keeps its default of 0.
        /// </summary>
        [XmlAttribute(AttributeName = "zAxis")]
        public int zAxis;

        [XmlAttribute(AttributeName = "fixedX")]
        public bool fixedX;

        [XmlAttribute(AttributeName = "fixedY")]
        public bool fixedY;

        [XmlIgnore]
        public override ObservableCollection<DataUnit> getAllChildren {
            get {
                return new ObservableCollection<DataUnit>(Enumerable.Empty<DataUnit>());
            }
        }


        [XmlAttribute(AttributeName = "defaultX")]
        public int _defaultX = -1;

        [XmlAttribute(AttributeName = "defaultY")]
        public int _defaultY = -1;
        [XmlIgnore]
        public int defaultX {
            get {
                return _defaultX;
            }
        }

        /// <summary>
        /// True only for values of 0 or above, so the -1 marker reads as "no position": _defaultX =
        /// 0 gives true, -1 gives false.
        /// </summary>
        public bool ShouldSerializedefaultX() {
            return _defaultX > -1;
        }

        [XmlIgnore]
        public int defaultY {
            get {
                return _defaultY;
            }
        }

        /// <summary>
        /// Same rule as ShouldSerializedefaultX, applied to _defaultY.
        /// </summary>
        public bool ShouldSerializedefaultY() {
            return _defaultY > -1;
        }
    }

    [System.Serializable]
    public class HMIDataObjectDefGroup : SupportedHMIObjects {
        [XmlAttribute(AttributeName = "excludePages")]
        public string exludePages;
        [XmlAttribute(AttributeName = "onPages")]
        public string onPages;
        [XmlAttribute(AttributeName = "visibility")]
        public string visibility;
    }

    /// <summary>
    /// The three color list types have the same shape and differ only in their type, which is what
    /// lets colorDefList tell background, stroke and fill lists apart inside one ArrayList.
    /// </summary>
    [System.Serializable]
    public class bkGrndColorDef {
        /// <summary>
        /// Each repeated color element adds one string, in document order; the strings are not
        /// parsed here.
        /// </summary>
        [XmlElement("color")]
        public System.Collections.Generic.List<string> _ColorList;
    }

    [System.Serializable]
    public class strokeColorDef {
        [XmlElement("color")]
        public System.Collections.Generic.List<string> _ColorList;
    }

    [System.Serializable]
    public class fillColorDef {
        [XmlElement("color")]
        public System.Collections.Generic.List<string> _ColorList;
    }

    [System.Serializable]
    public class colorDefList {
        /// <summary>
        /// Kept as text and read through Misc.IsTrue by Monochrome; the constructor presets
        /// "false".
        /// </summary>
        [XmlAttribute("monochrome")]
        public string _Monochrome;

        [XmlAttribute("shared")]
        public bool _Shared;

        /// <summary>
        /// The serializer picks the item type from the element name, so background_colors,
        /// stroke_colors and fill_colors elements are stored in this one list in document order,
        /// mixed together.
        /// </summary>
        [XmlElement(typeof(bkGrndColorDef), ElementName = "background_colors")]
        [XmlElement(typeof(strokeColorDef), ElementName = "stroke_colors")]
        [XmlElement(typeof(fillColorDef), ElementName = "fill_colors")]
        public System.Collections.ArrayList colorDefs;

        [XmlIgnore]
        public bool Monochrome {
            get {
                return Misc.IsTrue(_Monochrome);
            }
        }

        [XmlIgnore]
        public bkGrndColorDef BackGround {
            get {
                for (int ii = 0; ii < colorDefs.Count; ii++) {
                    if (colorDefs[ii] is bkGrndColorDef) {
                        return colorDefs[ii] as bkGrndColorDef;
                    }
                }
                return null;
            }
        }

        [XmlIgnore]
        public strokeColorDef StrokeColors {
            get {
                for (int ii = 0; ii < colorDefs.Count; ii++) {
                    if (colorDefs[ii] is strokeColorDef) {
                        return colorDefs[ii] as strokeColorDef;
                    }
                }
                return null;
            }
        }

        [XmlIgnore]
        public fillColorDef FillColors {
            get {
                for (int ii = 0; ii < colorDefs.Count; ii++) {
                    if (colorDefs[ii] is fillColorDef) {
                        return colorDefs[ii] as fillColorDef;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// colorDefs starts as an empty list, so the scans above can run on a colors element that
        /// has no children.
        /// </summary>
        public colorDefList() {
            _Monochrome = "false";
            _Shared = false;
            colorDefs = new System.Collections.ArrayList();
        }
    }

    public class fontDef {
        [XmlAttribute("family")]
        public string _FontFamily;

        [XmlAttribute("stretch")]
        public string _FontStretch;

        [XmlAttribute("bold")]
        public string _FlgBold;

        [XmlAttribute("italic")]
        public string _FlgItalic;

        [XmlAttribute("underscore")]
        public string _FlgUnderscore;

        [XmlAttribute("scaleX")]
        public string _scaleX;

        [XmlAttribute("scaleY")]
        public string _scaleY;


        /// <summary>
        /// Each size element adds one integer. ScreenDef.GetFontSize reads only the first size of
        /// the first font, and GetFontScale needs that size to exist before it reads _scaleX and
        /// _scaleY.
        /// </summary>
        [XmlElement("size")]
        public System.Collections.Generic.List<int> _FontSizeList;

        [XmlElement("weight")]
        public string _FontWeight;

        /// <summary>
        /// Starts with an empty size list, so the count checks in ScreenDef see zero rather than a
        /// missing list when no size element is given.
        /// </summary>
        public fontDef() {
            _FontSizeList = new System.Collections.Generic.List<int>();
        }
    }

    [System.Serializable]
    public class fontDefList {
        [XmlElement("font")]
        public System.Collections.Generic.List<fontDef> _FontDefList;

        /// <summary>
        /// Starts with an empty list; ScreenDef reads only the first font in it.
        /// </summary>
        public fontDefList() {
            _FontDefList = new System.Collections.Generic.List<fontDef>();
        }
    }

    /// <summary>
    /// _Fixed is text turned into a bool by isFixed. _Stepx and _Stepy are the step sizes that
    /// ScreenDef combines with the resolution step to build the grid.
    /// </summary>
    [System.Serializable]
    public class stepDef {
        [XmlAttribute("fixed")]
        public string _Fixed;

        [XmlElement("x")]
        public int _Stepx;

        [XmlElement("y")]
        public int _Stepy;

        [XmlIgnore]
        public bool isFixed {
            get {
                return Misc.IsTrue(_Fixed);
            }
        }

        [XmlIgnore]
        public int x {
            get {
                return _Stepx;
            }
        }

        [XmlIgnore]
        public int y {
            get {
                return _Stepy;
            }
        }

        /// <summary>
        /// A texts or images block with no step element keeps this default: fixed, with x and y
        /// steps of 1.
        /// </summary>
        public stepDef() {
            _Fixed = "true";
            _Stepx = 1;
            _Stepy = 1;
        }

    }
    [System.Serializable]
    public class textsDef {
        /// <summary>
        /// Defaults allow 1 to 256 characters when these elements are absent.
        /// </summary>
        [XmlElement("maxchars")]
        public int _maxChars;

        [XmlElement("minchars")]
        public int _minChars;

        /// <summary>
        /// Starts as a default stepDef, so ScreenDef's grid methods can read _step._Stepx and
        /// _step._Stepy even when the step element is missing.
        /// </summary>
        [XmlElement(typeof(stepDef), ElementName = "step")]
        public stepDef _step;

        public textsDef() {
            _maxChars = 256;
            _minChars = 1;
            _step = new stepDef();
        }
    }

    [System.Serializable]
    public class imagesDef {
        /// <summary>
        /// _Allowed and _monochrome are text read through Misc.IsTrue; the constructor presets them
        /// to "true" and "false".
        /// </summary>
        [XmlAttribute("allowed")]
        public string _Allowed;

        [XmlAttribute("monochrome")]
        public string _monochrome;

        [XmlElement(typeof(stepDef), ElementName = "step")]
        public stepDef _step;

        /// <summary>
        /// Each format element adds one entry; the list starts empty.
        /// </summary>
        [XmlElement("format")]
        public System.Collections.Generic.List<string> _Formats;

        [XmlIgnore]
        public bool AreAllowed {
            get {
                return Misc.IsTrue(_Allowed);
            }
        }

        [XmlIgnore]
        public bool MonoChrome {
            get {
                return Misc.IsTrue(_monochrome);
            }
        }

        public imagesDef() {
            _Allowed = "true";
            _monochrome = "false";
            _step = new stepDef();
            _Formats = new System.Collections.Generic.List<string>();
        }
    }

    /// <summary>
    /// Every line setting, including sizes and step, is kept as raw text; nothing in this document
    /// reads these fields.
    /// </summary>
    [System.Serializable]
    public class lineDef {
        [XmlAttribute("flgHorizontal")]
        public string flgHor;

        [XmlAttribute("flgVertical")]
        public string flgVer;

        [XmlAttribute("flgOblique")]
        public string flgOblique;

        [XmlElement("xsize")]
        public string _x;

        [XmlElement("ysize")]
        public string _y;

        [XmlElement("step")]
        public string _step;
    }

    [System.Serializable]
    public class sldDef {
        [XmlAttribute("allowed")]
        public string _Allowed;

        [XmlAttribute("required")]
        public string _Required;

        [XmlAttribute("autolink")]
        public string _Autolink;

        public sldDef() {
            _Allowed = "true";
            _Required = "false";
            _Autolink = "false";
        }
    }

    [System.Serializable]
    public class pageTypes {

        [XmlAttribute("default")]
        public string _defType;

        [XmlAttribute("order")]
        public string _order;

        /// <summary>
        /// Each type element becomes one pageTypeDetail, whose text content is the type name.
        /// </summary>
        [XmlElement(typeof(pageTypeDetail), ElementName = "type")]
        public System.Collections.Generic.List<pageTypeDetail> _Types;

        /// <summary>
        /// _order defaults to "true", so pages stay orderable when the attribute is absent.
        /// _defType has no default and stays null, which ScreenDef.pagDefType passes on.
        /// </summary>
        public pageTypes() {
            _Types = new System.Collections.Generic.List<pageTypeDetail>();
            _order = "true";
        }
    }

    [System.Serializable]
    public class pageTypeDetail {

        [XmlAttribute("defImageScale")]
        public string _defImageScale;
        [XmlAttribute("defTextSize")]
        public string _defTextSize;
        [XmlAttribute("defTextFont")]
        public string _defTextFont;

        [XmlAttribute("maxPages")]
        public string _maxPages;

        [XmlAttribute("showEdit")]
        public string _showEdit;

        /// <summary>
        /// The element's text is the page type name that ScreenDef.GetPageDefImageScale compares,
        /// ignoring case.
        /// </summary>
        [XmlText]
        public string Value {
            get;
            set;
        }

        [XmlIgnore]
        public int maxPages {
            get {
                // Any text that int.TryParse rejects, including a null attribute, gives
                // int.MaxValue, meaning no page limit: "3" gives 3, while a missing maxPages gives
                // int.MaxValue. "0" parses and gives 0.
                int maxPages = 1;
                if (int.TryParse(_maxPages, out maxPages)) {
                    return maxPages;
                }
                return int.MaxValue;
            }
        }

        public pageTypeDetail() {
            // "1" makes the image scale 1 for a type that has no defImageScale attribute.
            _defImageScale = "1";
            _maxPages = null;
            _showEdit = null;
        }
    }

    [System.Serializable]
    public class resolutionDef {
        [XmlAttribute("x")]
        public int _x;

        [XmlAttribute("y")]
        public int _y;

        [XmlAttribute("configurable")]
        public string _Configurable;

        [XmlAttribute("resizable")]
        public string _Resizable;

        [XmlAttribute("expandable")]
        public bool _Expandable;

        [XmlAttribute("step")]
        public int _Step;

        [XmlAttribute("shared")]
        public bool _Shared;

        [XmlIgnore]
        public bool Resizable {
            get {
                return Misc.IsTrue(_Resizable);
            }
        }

        [XmlIgnore]
        public bool Configurable {
            get {
                return Misc.IsTrue(_Configurable);
            }
        }

        [XmlIgnore]
        public bool Expandable {
            get {
                return _Expandable;
            }
        }

        public resolutionDef() {
            // 1024 x 768 matches the size ScreenDef.GetPageSize returns when there is no
            // resolution element, so a missing element and a bare one give the same page size.
            _x = 1024;
            _y = 768;
            _Resizable = "false";
            _Configurable = "false";
            _Expandable = false;
            _Step = 1;
            _Shared = false;
        }
    }

    [System.Serializable]
    public class zAxisDef {
        [XmlAttribute("enabled")]
        public bool _enabled;

        [XmlIgnore]
        public bool IsEnabled {
            get {
                return _enabled;
            }
        }
    }

    /// <summary>
    /// Screen settings container. Every lookup returns data from the first matching entry in
    /// pageDefs, so a repeated block of the same kind has no effect on these results.
    /// </summary>
    [System.Serializable]
    public class ScreenDef {
        /// <summary>
        /// Kept as the element's text. IsFreeDrawingAllowed treats a missing element (null) as
        /// allowed.
        /// </summary>
        [XmlElement("freedrawing")]
        public string _freedrawing;

        /// <summary>
        /// Holds one object per recognised child element, typed by element name, in document order.
        /// Every accessor below finds its block by type, so the order of blocks does not matter,
        /// but only the first of each kind counts.
        /// </summary>
        [XmlElement(typeof(resolutionDef), ElementName = "resolution")]
        [XmlElement(typeof(fontDefList), ElementName = "fonts")]
        [XmlElement(typeof(colorDefList), ElementName = "colors")]
        [XmlElement(typeof(lineDef), ElementName = "lines")]
        [XmlElement(typeof(textsDef), ElementName = "texts")]
        [XmlElement(typeof(imagesDef), ElementName = "images")]
        [XmlElement(typeof(sldDef), ElementName = "slds")]
        [XmlElement(typeof(pageTypes), ElementName = "pages")]
        public System.Collections.ArrayList pageDefs;


        /// <summary>
        /// Null when the document has no zAxisDef element; callers must check before using
        /// IsEnabled.
        /// </summary>
        [XmlElement("zAxisDef")]
        public zAxisDef ZAxisDef;

        [XmlIgnore]
        public System.Windows.Size pagSize {
            get {
                return GetPageSize();
            }
        }

        [XmlIgnore]
        public bool MonoChrome {
            get {
                return IsMonoChrome();
            }
        }

        [XmlIgnore]
        public bool SLDsRequired {
            get {
                return AreSLDsRequired();
            }
        }

        /// <summary>
        /// Null when there is no pages element; otherwise the pages block's type list, which can be
        /// empty.
        /// </summary>
        [XmlIgnore]
        public System.Collections.Generic.List<pageTypeDetail> pagTypes {
            get {
                if (GetPageAllowedTypes() == null) {
                    return null;
                }
                return GetPageAllowedTypes()._Types;
            }
        }

        [XmlIgnore]
        public string pagDefType {
            get {
                if (GetPageAllowedTypes() == null) {
                    return null;
                }
                return GetPageAllowedTypes()._defType;
            }
        }

        [XmlIgnore]
        public bool IsFreeDrawingAllowed {
            get {
                // A missing freedrawing element allows free drawing; a present one is decided by
                // Misc.IsTrue.
                if (_freedrawing == null) {
                    return true;
                }
                return Misc.IsTrue(_freedrawing);
            }
        }

        [XmlIgnore]
        public colorDefList Colors {
            get {
                for (int ii = 0; ii < pageDefs.Count; ii++) {
                    if (pageDefs[ii] is colorDefList) {
                        return pageDefs[ii] as colorDefList;
                    }
                }
                return null;
            }
        }

        [XmlIgnore]
        public fontDefList Fonts {
            get {
                for (int ii = 0; ii < pageDefs.Count; ii++) {
                    if (pageDefs[ii] is fontDefList) {
                        return pageDefs[ii] as fontDefList;
                    }
                }
                return null;
            }
        }

        public ScreenDef() {
            // Starts empty, so every lookup falls back to its default until the serializer adds
            // blocks.
            pageDefs = new System.Collections.ArrayList();
        }

        /// <summary>
        /// Resolution step alone, or 1 when there is no resolution element; the text step plays no
        /// part here.
        /// </summary>
        public int GetStep() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is resolutionDef) {
                    return (pageDefs[ii] as resolutionDef)._Step;
                }
            }
            return 1;
        }

        /// <summary>
        /// Takes the first resolution step and the first text x-step, each defaulting to 1 when its
        /// block is missing, and combines them with CYMEMEXTools.GetLCM.
        /// </summary>
        public int GetGridStep() {
            int resSteps = 1;
            int txtSteps = 1;

            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is resolutionDef) {
                    resSteps = (pageDefs[ii] as resolutionDef)._Step;
                    break;
                }
            }
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is textsDef) {
                    txtSteps = (pageDefs[ii] as textsDef)._step._Stepx;
                    break;
                }
            }

            int step = CYMEMEXTools.GetLCM(resSteps, txtSteps);
            // A combined result of 1 or less is replaced by 5, so with both steps at their default
            // of 1 the grid step is 5. GetGridXStep and GetGridYStep would return 1 for the same
            // input.
            if (step <= 1) {
                return 5;
            }
            return step;
        }

        /// <summary>
        /// Same combination as GetGridStep, but only a result below 1 is replaced, and by the
        /// caller's defaultStep, so a result of 1 is returned as 1.
        /// </summary>
        public int GetGridXStep(int defaultStep = 1) {
            int resSteps = 1;
            int txtSteps = 1;

            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is resolutionDef) {
                    resSteps = (pageDefs[ii] as resolutionDef)._Step;
                    break;
                }
            }
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is textsDef) {
                    txtSteps = (pageDefs[ii] as textsDef)._step._Stepx;
                    break;
                }
            }


            int step = CYMEMEXTools.GetLCM(resSteps, txtSteps);
            if (step < 1) {
                return defaultStep;
            }
            return step;
        }


        /// <summary>
        /// Mirrors GetGridXStep, but uses the text block's y-step.
        /// </summary>
        public int GetGridYStep(int defaultStep = 1) {
            int resSteps = 1;
            int txtSteps = 1;

            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is resolutionDef) {
                    resSteps = (pageDefs[ii] as resolutionDef)._Step;
                    break;
                }
            }
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is textsDef) {
                    txtSteps = (pageDefs[ii] as textsDef)._step._Stepy;
                    break;
                }
            }


            int step = CYMEMEXTools.GetLCM(resSteps, txtSteps);
            if (step < 1) {
                return defaultStep;
            }
            return step;
        }

        /// <summary>
        /// Reads the font list from the HMI that svgPage returns, not from this instance's
        /// pageDefs. Gives the first size of the first font, or -1 when the screen properties,
        /// fonts or sizes are missing or empty.
        /// </summary>
        public int GetFontSize(SVG svgPage) {
            int fontSize = -1;
            if (svgPage.getHMI().screenProp != null) {
                // Each link of the chain is checked in order, so no member is read after a null or
                // empty step.
                if (svgPage.getHMI().screenProp.Fonts != null && svgPage.getHMI().screenProp.Fonts._FontDefList != null && svgPage.getHMI().screenProp.Fonts._FontDefList.Count > 0 && svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontSizeList != null && svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontSizeList.Count() > 0) {
                    fontSize = svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontSizeList[0];
                }
            }

            return fontSize;

        }

        /// <summary>
        /// The ref arguments are changed only when the HMI has a first font with at least one size;
        /// otherwise the caller's values stay. An empty or null scale attribute sets that axis to
        /// 1, and any other text is converted with TextOperators.ParseaNumero.
        /// </summary>
        public void GetFontScale(SVG svgPage, ref double transformX, ref double transformY) {
            if (svgPage.getHMI().screenProp != null) {
                if (svgPage.getHMI().screenProp.Fonts != null && svgPage.getHMI().screenProp.Fonts._FontDefList != null && svgPage.getHMI().screenProp.Fonts._FontDefList.Count > 0 && svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontSizeList != null && svgPage.getHMI().screenProp.Fonts._FontDefList[0]._FontSizeList.Count() > 0) {
                    if (string.IsNullOrEmpty(svgPage.getHMI().screenProp.Fonts._FontDefList[0]._scaleX) == true) {
                        transformX = 1;
                    } else {
                        transformX = TextOperators.ParseaNumero(svgPage.getHMI().screenProp.Fonts._FontDefList[0]._scaleX);
                    }

                    if (string.IsNullOrEmpty(svgPage.getHMI().screenProp.Fonts._FontDefList[0]._scaleY) == true) {
                        transformY = 1;
                    } else {
                        transformY = TextOperators.ParseaNumero(svgPage.getHMI().screenProp.Fonts._FontDefList[0]._scaleY);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first resolution block's shared flag; with no resolution element, pages are
        /// treated as not sharing a size.
        /// </summary>
        public bool DoesSharePageSize() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is resolutionDef) {
                    return (pageDefs[ii] as resolutionDef)._Shared;
                }
            }
            return false;
        }

        /// <summary>
        /// Shared flag of the first colors block, or false when there is no colors element.
        /// </summary>
        public bool DoesShareBackgroundColor() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is colorDefList) {
                    return (pageDefs[ii] as colorDefList)._Shared;
                }
            }
            return false;
        }

        public bool IsResizable() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is resolutionDef) {
                    return (pageDefs[ii] as resolutionDef).Resizable;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the boolean attribute directly, unlike IsResizable and IsPageSizeConfigurable,
        /// which go through Misc.IsTrue on text.
        /// </summary>
        public bool IsExpandable() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is resolutionDef) {
                    return (pageDefs[ii] as resolutionDef).Expandable;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the size from the first resolution block's x and y, or falls back to 1024 x 768
        /// when there is none.
        /// </summary>
        private System.Windows.Size GetPageSize() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is resolutionDef) {
                    return new System.Windows.Size((pageDefs[ii] as resolutionDef)._x, (pageDefs[ii] as resolutionDef)._y);
                }
            }
            return new System.Windows.Size(1024, 768);
        }

        public bool IsPageSizeConfigurable() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is resolutionDef) {
                    return (pageDefs[ii] as resolutionDef).Configurable;
                }
            }
            return false;
        }

        /// <summary>
        /// Monochrome flag of the first colors block, or false when there is no colors element.
        /// </summary>
        private bool IsMonoChrome() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is colorDefList) {
                    return (pageDefs[ii] as colorDefList).Monochrome;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the required flag of the first slds block; without one, SLDs are not required.
        /// </summary>
        private bool AreSLDsRequired() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is sldDef) {
                    return Misc.IsTrue((pageDefs[ii] as sldDef)._Required);
                }
            }
            return false;
        }

        /// <summary>
        /// Autolink flag of the first slds block, or false when there is none.
        /// </summary>
        public bool IsAutolinkMode() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is sldDef) {
                    return Misc.IsTrue((pageDefs[ii] as sldDef)._Autolink);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when no pages element was read; pagTypes and pagDefType depend on this null
        /// to return null themselves.
        /// </summary>
        private pageTypes GetPageAllowedTypes() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is pageTypes) {
                    return pageDefs[ii] as pageTypes;
                }
            }
            return null;
        }

        /// <summary>
        /// Passes the first pages block's _order straight to Misc.IsTrue, and returns true when
        /// there is no pages block. PagesCanBeOrdered is the variant that treats a null _order as
        /// true itself and also accepts a null pageDefs.
        /// </summary>
        public bool CanBeOrdered() {
            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is pageTypes) {
                    return Misc.IsTrue((pageDefs[ii] as pageTypes)._order);
                }
            }
            return true;
        }

        /// <summary>
        /// Returns 1 for an empty type name, for a name that matches no type, and for a matched
        /// type whose defImageScale cannot be read as a number.
        /// </summary>
        public double GetPageDefImageScale(string pageType) {

            if (string.IsNullOrEmpty(pageType)) {
                return 1;
            }

            for (int ii = 0; ii < pageDefs.Count; ii++) {
                if (pageDefs[ii] is pageTypes) {
                    pageTypes t = pageDefs[ii] as pageTypes;
                    for (int j = 0; j < t._Types.Count; j++) {
                        // The first matching name wins: "Main" matches a type whose text is
                        // "main", and any later type with the same name is not reached.
                        if (string.Compare(t._Types[j].Value, pageType, true) == 0) {
                            double imageScale = 1;
                            // GetDouble fills imageScale when it succeeds, so a defImageScale of
                            // "0.5" returns 0.5 here.
                            if (CYMEMEX_HMI_Parse.GetDouble(t._Types[j]._defImageScale, ref imageScale)) {
                                return imageScale;
                            }
                            return 1;
                        }
                    }
                }
            }
            return 1;
        }

        public bool PagesCanBeOrdered() {
            if (pageDefs != null) {

                for (int ii = 0; ii < pageDefs.Count; ii++) {
                    if (pageDefs[ii] is pageTypes) {
                        pageTypes pt = pageDefs[ii] as pageTypes;

                        // A null _order is taken as orderable without calling Misc.IsTrue; only
                        // text that Misc.IsTrue rejects returns false.
                        if (pt._order != null && Misc.IsTrue(pt._order) == false) {
                            return false;
                        }
                        return true;
                    }
                }
            }
            return true;
        }
    }

    [System.Serializable]
    public class layoutDef {
        [XmlElement("buttons")]
        public int _buttons;

        [XmlElement("columns")]
        public int _columns;

        [XmlElement("rows")]
        public int _rows;
    }

    [System.Serializable]
    public class PanelDef {
        [XmlElement(typeof(layoutDef), ElementName = "layout")]
        public System.Collections.Generic.List<layoutDef> layoutDefs;

        [XmlElement("buttons")]
        public string buttons;


        public PanelDef() {
            layoutDefs = new System.Collections.Generic.List<layoutDef>();
        }
    }

    [System.Serializable]
    public class SIPCODef {

        [XmlElement(typeof(string), ElementName = "routeIEDs")]
        public string routeIEDs;

        [XmlElement(typeof(string), ElementName = "idAttrib")]
        public string idAttrib;

        [XmlElement(typeof(string), ElementName = "line1Attrib")]
        public string line1Attrib;

        [XmlElement(typeof(string), ElementName = "line2Attrib")]
        public string line2Attrib;

        [XmlElement(typeof(string), ElementName = "refSCUNameAttrib")]
        public string refSCUNameAttrib;

        [XmlElement(typeof(string), ElementName = "maxSCUNameAttribChars")]
        public string maxSCUNameAttribChars;

        [XmlElement(typeof(string), ElementName = "refSCUModelAttrib")]
        public string refSCUModelAttrib;

        [XmlElement(typeof(string), ElementName = "maxSCUModelAttribChars")]
        public string maxSCUModelAttribChars;

    }
}
