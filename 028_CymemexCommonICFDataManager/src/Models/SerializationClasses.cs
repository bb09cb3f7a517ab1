/*
 * Maps SVG drawing markup onto objects for XmlSerializer. A shared base class carries the
 * identifier, label placement and colours, activation conditions, topology node paths and
 * transform, and one subclass per shape adds its geometry and paint. Groups nest shapes, groups
 * included, in a mixed child list, and a LED block holds LED lines. Elements fold their non-empty
 * string attributes into a 16-bit running checksum, and most overrides call the base version
 * before adding their own fields in a fixed order. Label coordinates are clamped to the parent
 * SVG's size when that parent is set, and a static table describes some base attributes.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;

using Cymemex.Common.ResourceLibrary;

using Cymemex.Common.CentralError;
using Cymemex.Common.ResourceLibrary.Translation;

namespace Cymemex.Common.ICFDataManager.Models
{
    /// <summary>
    /// Base of every drawing element. Attributes in the islNameSpace namespace sit beside plain SVG
    /// ones such as transform and visibility. Fields marked XmlIgnore hold runtime links only and
    /// are never read from or written to XML.
    /// </summary>
    public class ElementoBaseDibujo
    {
        /// <summary>
        /// ID del elemento en el dibujo
        /// </summary>
        [XmlAttribute(AttributeName = "id", Namespace = Constants.islNameSpace)]
        public string objId;

        /// <summary>
        /// Label position kept as text and written by SetLabelPosition. A null value leaves the
        /// attribute out of the XML, and that is what a NaN coordinate produces.
        /// </summary>
        [XmlAttribute(AttributeName = "label_x", Namespace = Constants.islNameSpace)]
        public string label_x;
        [XmlAttribute(AttributeName = "label_y", Namespace = Constants.islNameSpace)]
        public string label_y;
        /// <summary>
        /// Label colours are stored exactly as passed to SetLabelPosition, without any parsing or
        /// checking.
        /// </summary>
        [XmlAttribute(AttributeName = "label_bgcolor", Namespace = Constants.islNameSpace)]
        public string label_bgcolor;
        [XmlAttribute(AttributeName = "label_fgcolor", Namespace = Constants.islNameSpace)]
        public string label_fgcolor;

        /// <summary>
        /// Condición de activación del dibujo por la posición temporal en el seudotiempo.
        /// </summary>
        [XmlAttribute(AttributeName = "OnPos", Namespace = Constants.islNameSpace)]
        public string _onPos;
        /// <summary>
        /// Property wrapper over _onPos. It is marked XmlIgnore so that only the field is
        /// serialized, as the OnPos attribute; without it the serializer would also emit the
        /// property under its own name.
        /// </summary>
        [XmlIgnore]
        public string onPos 
        {
            get { return _onPos; }
            set { _onPos = value; }
        }


        /// <summary>
        /// Condición de activación del dibujo por la clave de conmutación del programa de secuencia.
        /// </summary>
        [XmlAttribute(AttributeName = "OnSLD", Namespace = Constants.islNameSpace)]
        public string _onSLD;
        /// <summary>
        /// Same pairing as onPos: the field carries the OnSLD attribute and the serializer ignores
        /// this property.
        /// </summary>
        [XmlIgnore]
        public string onSLD
        {
            get { return _onSLD; }
            set { _onSLD = value; }
        }

        /// <summary>
        /// The XML attribute is named relTrf while the field is relTRF. The HMIConsts table keys
        /// this value by the field name.
        /// </summary>
        [XmlAttribute(AttributeName = "relTrf", Namespace = Constants.islNameSpace)]
        public string relTRF;

        /// <summary>
        /// Written without a namespace, unlike the attributes above, so it appears as the plain SVG
        /// transform attribute.
        /// </summary>
        [XmlAttribute("transform")]
        public string _transform;

        /// <summary>
        /// Neither the base constructor nor SetCheckSum touches this field; only groupNode gives it
        /// a default value.
        /// </summary>
        [XmlAttribute("visibility")]
        public string _visibility;

        /// <summary>
        /// Referencia al nodo de conectividad del que depende el elemento en su posición 
        /// </summary>
        [XmlAttribute(AttributeName = "ConnectivityNodePath")]
        public string ConnectivityNodePath;        

        /// <summary>
        /// Ruta del nodo superior de la topología
        /// </summary>
        [XmlAttribute(AttributeName = "SourceNodePath")]
        public string SourceNodePath;

        /// <summary>
        /// Ruta del nodo inferior de la topología
        /// </summary>
        [XmlAttribute(AttributeName = "DestNodePath")]
        public string DestNodePath;




        /// <summary>
        /// Datos del elemento al que está enlazado el dibujo directamente a nivel 
        /// de aplicación. 
        /// 
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public object linkedElemDibujo;

        /// <summary>
        /// Owning SVG document, which SetLabelPosition reads for canvas limits. Because it is
        /// XmlIgnore, it stays null after deserialization until code assigns it, and while it is
        /// null no clamping happens.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public SVG _parentSVG;
        [System.Xml.Serialization.XmlIgnore]
        public SVG parentSVG
        {
            get { return _parentSVG; }
            set { _parentSVG = value; }
        }

        /// <summary>
        /// Sets the shared text attributes to null so that no optional attribute is written until a
        /// caller assigns it. objId, _visibility and _parentSVG are not assigned here and keep the
        /// field default of null.
        /// </summary>
        public ElementoBaseDibujo()
        {
            label_x = label_y = label_bgcolor = label_fgcolor = null;
            ConnectivityNodePath = null;
            SourceNodePath = null;
            DestNodePath = null;
            // Goes through the properties, which write the same _onPos and _onSLD fields.
            onPos = null;
            onSLD = null;
            relTRF = null;
            _transform = null;
            linkedElemDibujo = null;
        }


        /// <summary>
        /// Stores label coordinates and colours. A NaN coordinate clears that axis to null. A value
        /// beyond the parent's width or height is moved to 100 units inside that edge, and a
        /// translated warning reports the old and new coordinates. Example: width "800" and
        /// labelPosX 950 give labelPosX 700, and label_x is built from 700. Values at or below the
        /// limit, negative ones included, pass through unchanged.
        /// </summary>
        public void SetLabelPosition(double labelPosX, double labelPosY, string labelBgcolor, string labelFgColor)
        {
            // maxX and maxY stay 0 unless the parent supplies sizes; checkSVGlimits guards every
            // use of them.
            double maxX = 0;
            double maxY = 0;
            double initialX = 0;
            bool checkSVGlimits = false;

            if (parentSVG != null && parentSVG._Width != null && parentSVG._Height != null)
            {
                maxX = Convert.ToDouble(parentSVG._Width, Constants.cultureNeutral);
                maxY = Convert.ToDouble(parentSVG._Height, Constants.cultureNeutral);
                checkSVGlimits = true;
            }

            // NaN is how a caller drops the X coordinate: label_x becomes null and is then left
            // out of both the XML and the checksum.
            if (Double.IsNaN(labelPosX))
                label_x = null;
            else
            {
                // Only the upper edge is checked, and the label is pulled back to maxX - 100
                // rather than to maxX itself.
                if (checkSVGlimits && labelPosX > maxX)
                {
                    initialX = labelPosX;
                    labelPosX = maxX - 100;
                    // initialX keeps the value from before clamping, so the warning can show both
                    // the old and the new coordinate.
                    CentralConsoleAndErrorManager.ThrowWarning(UITextLookupConverter.Traduccion("ObjectPositionedOutOfCanvas") + ". " +
                        UITextLookupConverter.Traduccion("Parent") + ": " + parentSVG.Name.ToString() + ". " + Constants.NewLineLineFeedString +
                                     UITextLookupConverter.Traduccion("OldCoord") + ": " + initialX.ToString() + "," + labelPosY.ToString() + " " + Constants.NewLineLineFeedString +
                                     UITextLookupConverter.Traduccion("NewCoord") + ": " + labelPosX.ToString() + "," + labelPosY.ToString());
                }

                // GetDoubleAsString is called with 2 to turn the possibly clamped value into the
                // stored string.
                label_x = CYMEMEX_HMI_Parse.GetDoubleAsString(labelPosX, 2);
            }

            // Y follows the same rules as X but independently, so one axis can be cleared while
            // the other is clamped or kept.
            if (Double.IsNaN(labelPosY))
                label_y = null;
            else
            {

                if (checkSVGlimits && labelPosY > maxY)
                {
                    // initialX is reused here to keep the Y value from before clamping. The
                    // message pairs it with the current labelPosX, which may already have been
                    // clamped above.
                    initialX = labelPosY;
                    labelPosY = maxY - 100;
                    CentralConsoleAndErrorManager.ThrowWarning(UITextLookupConverter.Traduccion("ObjectPositionedOutOfCanvas") + ". " +
                        UITextLookupConverter.Traduccion("Parent") + ": " + parentSVG.Name.ToString() + ". " + Constants.NewLineLineFeedString +
                                    UITextLookupConverter.Traduccion("OldCoord") + ": " + labelPosX.ToString() + "," + initialX.ToString() + " " + Constants.NewLineLineFeedString +
                                    UITextLookupConverter.Traduccion("NewCoord") + ": " + labelPosX.ToString() + "," + labelPosY.ToString());
                }
                label_y = CYMEMEX_HMI_Parse.GetDoubleAsString(labelPosY, 2);
            }
            // Colours are assigned without any check, so passing null removes a colour that was
            // set earlier.
            label_bgcolor = labelBgcolor;
            label_fgcolor = labelFgColor;
        }

        /// <summary>
        /// Asigna / actualiza el checksum en el parámetro que se pasa
        /// </summary>
        /// <param name="CRC"></param>
        public virtual void SetCheckSum(ref UInt16 CRC)
        {
            // Each non-empty base attribute is folded into CRC in this fixed order. Null and empty
            // strings are skipped alike, so both leave CRC unchanged. objId, _visibility and the
            // runtime links take no part.
            if (!string.IsNullOrEmpty(label_x))
                Checksum.OperacionCRC(label_x, ref CRC);
            if (!string.IsNullOrEmpty(label_y))
                Checksum.OperacionCRC(label_y, ref CRC);
            if (!string.IsNullOrEmpty(label_bgcolor))
                Checksum.OperacionCRC(label_bgcolor, ref CRC);
            if (!string.IsNullOrEmpty(label_fgcolor))
                Checksum.OperacionCRC(label_fgcolor, ref CRC);
            if (!string.IsNullOrEmpty(onPos))
                Checksum.OperacionCRC(onPos, ref CRC);
            if (!string.IsNullOrEmpty(onSLD))
                Checksum.OperacionCRC(onSLD, ref CRC);
            if (!string.IsNullOrEmpty(relTRF))
                Checksum.OperacionCRC(relTRF, ref CRC);
            if (!string.IsNullOrEmpty(_transform))
                Checksum.OperacionCRC(_transform, ref CRC);
            if (!string.IsNullOrEmpty(ConnectivityNodePath))
                Checksum.OperacionCRC(ConnectivityNodePath, ref CRC);
            if (!string.IsNullOrEmpty(SourceNodePath))
                Checksum.OperacionCRC(SourceNodePath, ref CRC);
            if (!string.IsNullOrEmpty(DestNodePath))
                Checksum.OperacionCRC(DestNodePath, ref CRC);
        }
    }

    /// <summary>
    /// SVG line. The constructor fills the coordinates and stroke width with "0" and the stroke
    /// with Constants.TagNoColor, so these non-empty defaults join the checksum even when nothing
    /// has set them.
    /// </summary>
    [Serializable]
    public class lineElement : ElementoBaseDibujo
    {
        [XmlAttribute("x1")]
        public string _X1;
        [XmlAttribute("y1")]
        public string _Y1;
        [XmlAttribute("x2")]
        public string _X2;
        [XmlAttribute("y2")]
        public string _Y2;
        [XmlAttribute("stroke")]
        public string _stroke;
        [XmlAttribute("stroke-width")]
        public string _StrokeWidth;

        public lineElement()
            : base()
        {
            _X1 = _Y1 = _X2 = _Y2 = _StrokeWidth = "0";
            _stroke = Constants.TagNoColor;
        }

        /// <summary>
        /// Folds the base fields first, then the line's own ones. The other non-empty overrides
        /// follow the same pattern, so shared attributes come before shape-specific ones.
        /// </summary>
        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);

            if (!string.IsNullOrEmpty(_X1))
                Checksum.OperacionCRC(_X1, ref CRC);
            if (!string.IsNullOrEmpty(_Y1))
                Checksum.OperacionCRC(_Y1, ref CRC);
            if (!string.IsNullOrEmpty(_X2))
                Checksum.OperacionCRC(_X2, ref CRC);
            if (!string.IsNullOrEmpty(_Y2))
                Checksum.OperacionCRC(_Y2, ref CRC);
            if (!string.IsNullOrEmpty(_stroke))
                Checksum.OperacionCRC(_stroke, ref CRC);
            if (!string.IsNullOrEmpty(_StrokeWidth))
                Checksum.OperacionCRC(_StrokeWidth, ref CRC);
        }
    }

    /// <summary>
    /// SVG rectangle with position, size, corner radii, style, fill and stroke. Every numeric
    /// attribute starts as "0" and _style starts null, so the style attribute is omitted until it
    /// is set.
    /// </summary>
    [Serializable]
    public class rectElement : ElementoBaseDibujo
    {
        [XmlAttribute("width")]
        public string _width;
        [XmlAttribute("height")]
        public string _height;
        [XmlAttribute("style")]
        public string _style;
        [XmlAttribute("x")]
        public string _posX;
        [XmlAttribute("y")]
        public string _posY;
        [XmlAttribute("rx")]
        public string _rx;
        [XmlAttribute("ry")]
        public string _ry;
        [XmlAttribute("fill")]
        public string _fill;
        [XmlAttribute("stroke")]
        public string _stroke;
        [XmlAttribute("stroke-width")]
        public string _StrokeWidth;

        public rectElement()
            : base()
        {
            _width = _height = _posX = _posY = _rx = _ry = _StrokeWidth = "0";
            _style = null;
            _fill = _stroke = Constants.TagNoColor;
        }

        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);
            if (!string.IsNullOrEmpty(_width))
                Checksum.OperacionCRC(_width, ref CRC);
            if (!string.IsNullOrEmpty(_height))
                Checksum.OperacionCRC(_height, ref CRC);
            if (!string.IsNullOrEmpty(_style))
                Checksum.OperacionCRC(_style, ref CRC);
            if (!string.IsNullOrEmpty(_posX))
                Checksum.OperacionCRC(_posX, ref CRC);
            if (!string.IsNullOrEmpty(_posY))
                Checksum.OperacionCRC(_posY, ref CRC);
            if (!string.IsNullOrEmpty(_rx))
                Checksum.OperacionCRC(_rx, ref CRC);
            if (!string.IsNullOrEmpty(_ry))
                Checksum.OperacionCRC(_ry, ref CRC);
            if (!string.IsNullOrEmpty(_fill))
                Checksum.OperacionCRC(_fill, ref CRC);
            if (!string.IsNullOrEmpty(_stroke))
                Checksum.OperacionCRC(_stroke, ref CRC);
            if (!string.IsNullOrEmpty(_StrokeWidth))
                Checksum.OperacionCRC(_StrokeWidth, ref CRC);
        }
    }

    /// <summary>
    /// SVG ellipse, written as the ellipse element inside groupNode. Its centre and both radii
    /// default to "0".
    /// </summary>
    [Serializable]
    public class eliElement : ElementoBaseDibujo
    {
        [XmlAttribute("cx")]
        public string _cx;
        [XmlAttribute("cy")]
        public string _cy;
        [XmlAttribute("rx")]
        public string _rx;
        [XmlAttribute("ry")]
        public string _ry;
        [XmlAttribute("fill")]
        public string _fill;
        [XmlAttribute("stroke")]
        public string _stroke;
        [XmlAttribute("stroke-width")]
        public string _StrokeWidth;

        public eliElement()
            : base()
        {
            _cx = _cy = _rx = _ry = _StrokeWidth = "0";
            _fill = _stroke = Constants.TagNoColor;
        }

        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);
            if (!string.IsNullOrEmpty(_cx))
                Checksum.OperacionCRC(_cx, ref CRC);
            if (!string.IsNullOrEmpty(_cy))
                Checksum.OperacionCRC(_cy, ref CRC);
            if (!string.IsNullOrEmpty(_rx))
                Checksum.OperacionCRC(_rx, ref CRC);
            if (!string.IsNullOrEmpty(_ry))
                Checksum.OperacionCRC(_ry, ref CRC);
            if (!string.IsNullOrEmpty(_fill))
                Checksum.OperacionCRC(_fill, ref CRC);
            if (!string.IsNullOrEmpty(_stroke))
                Checksum.OperacionCRC(_stroke, ref CRC);
            if (!string.IsNullOrEmpty(_StrokeWidth))
                Checksum.OperacionCRC(_StrokeWidth, ref CRC);
        }
    }

    /// <summary>
    /// SVG circle with a single radius r. Like the ellipse, its fill and stroke start as
    /// Constants.TagNoColor.
    /// </summary>
    [Serializable]
    public class circleElement : ElementoBaseDibujo
    {
        [XmlAttribute("cx")]
        public string _cx;
        [XmlAttribute("cy")]
        public string _cy;
        [XmlAttribute("r")]
        public string _r;
        [XmlAttribute("fill")]
        public string _fill;
        [XmlAttribute("stroke")]
        public string _stroke;
        [XmlAttribute("stroke-width")]
        public string _StrokeWidth;

        public circleElement()
            : base()
        {
            _cx = _cy = _r = _StrokeWidth = "0";
            _fill = _stroke = Constants.TagNoColor;
        }

        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);

            if (!string.IsNullOrEmpty(_cx))
                Checksum.OperacionCRC(_cx, ref CRC);
            if (!string.IsNullOrEmpty(_cy))
                Checksum.OperacionCRC(_cy, ref CRC);
            if (!string.IsNullOrEmpty(_r))
                Checksum.OperacionCRC(_r, ref CRC);
            if (!string.IsNullOrEmpty(_fill))
                Checksum.OperacionCRC(_fill, ref CRC);
            if (!string.IsNullOrEmpty(_stroke))
                Checksum.OperacionCRC(_stroke, ref CRC);
            if (!string.IsNullOrEmpty(_StrokeWidth))
                Checksum.OperacionCRC(_StrokeWidth, ref CRC);
        }
    }

    /// <summary>
    /// SVG image. Its href lives in the xlink namespace, and its default "none" is non-empty, so
    /// SetCheckSum counts it until it is replaced.
    /// </summary>
    [Serializable]
    public class imgElement : ElementoBaseDibujo
    {
        [XmlAttribute("x")]
        public string _x;
        [XmlAttribute("y")]
        public string _y;
        [XmlAttribute("width")]
        public string _width;
        [XmlAttribute("height")]
        public string _height;
        [XmlAttribute(AttributeName="href", Namespace=Constants.xlinkNameSpace)]
        public string _href;

        public imgElement()
            : base()
        {
            _x = _y = _width = _height = "0";
            _href = "none";
        }

        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);

            if (!string.IsNullOrEmpty(_x))
                Checksum.OperacionCRC(_x, ref CRC);
            if (!string.IsNullOrEmpty(_y))
                Checksum.OperacionCRC(_y, ref CRC);
            if (!string.IsNullOrEmpty(_width))
                Checksum.OperacionCRC(_width, ref CRC);
            if (!string.IsNullOrEmpty(_height))
                Checksum.OperacionCRC(_height, ref CRC);
            if (!string.IsNullOrEmpty(_href))
                Checksum.OperacionCRC(_href, ref CRC);
        }
    }

    /// <summary>
    /// SVG text whose content is TextData, written as the element's text rather than as an
    /// attribute. All font and colour attributes start null and are omitted until set, and
    /// _Background belongs to the islNameSpace namespace.
    /// </summary>
    [Serializable]
    public class textElement : ElementoBaseDibujo
    {
        [XmlText]
        public string TextData;
        [XmlAttribute("x")]
        public string _x;
        [XmlAttribute("y")]
        public string _y;
        [XmlAttribute("stroke")]
        public string _stroke;
        [XmlAttribute("text-decoration")]
        public string _TextDecoration;
        [XmlAttribute("font-style")]
        public string _FontStyle;
        [XmlAttribute("font-weight")]
        public string _FontWeight;
        [XmlAttribute("font-family")]
        public string _FontFamily;
        [XmlAttribute("font-stretch")]
        public string _FontStretch;
        [XmlAttribute("font-size")]
        public string _FontSize;
        [XmlAttribute("fill")]
        public string _Fill;
        [XmlAttribute(AttributeName="background", Namespace=Constants.islNameSpace)]
        public string _Background;

        public textElement()
            : base()
        {
            TextData = _x = _y = _stroke = _FontSize = null;
            _TextDecoration = _FontStyle = _FontWeight = _FontFamily = _FontStretch = null;
            _Fill = _Background = null;
        }

        /// <summary>
        /// TextData is folded in right after the base fields, so a change to the wording alone
        /// alters the resulting checksum.
        /// </summary>
        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);
            if (!string.IsNullOrEmpty(TextData))
                Checksum.OperacionCRC(TextData, ref CRC);
            if (!string.IsNullOrEmpty(_x))
                Checksum.OperacionCRC(_x, ref CRC);
            if (!string.IsNullOrEmpty(_y))
                Checksum.OperacionCRC(_y, ref CRC);
            if (!string.IsNullOrEmpty(_stroke))
                Checksum.OperacionCRC(_stroke, ref CRC);
            if (!string.IsNullOrEmpty(_TextDecoration))
                Checksum.OperacionCRC(_TextDecoration, ref CRC);
            if (!string.IsNullOrEmpty(_FontStyle))
                Checksum.OperacionCRC(_FontStyle, ref CRC);
            if (!string.IsNullOrEmpty(_FontWeight))
                Checksum.OperacionCRC(_FontWeight, ref CRC);
            if (!string.IsNullOrEmpty(_FontFamily))
                Checksum.OperacionCRC(_FontFamily, ref CRC);
            if (!string.IsNullOrEmpty(_FontStretch))
                Checksum.OperacionCRC(_FontStretch, ref CRC);
            if (!string.IsNullOrEmpty(_FontSize))
                Checksum.OperacionCRC(_FontSize, ref CRC);
            if (!string.IsNullOrEmpty(_Fill))
                Checksum.OperacionCRC(_Fill, ref CRC);
            if (!string.IsNullOrEmpty(_Background))
                Checksum.OperacionCRC(_Background, ref CRC);
        }
    }

    /// <summary>
    /// SVG path, whose _data holds the d string. Only _subtype has a non-null default, "path", so a
    /// fresh path adds just that value to the base contribution in SetCheckSum.
    /// </summary>
    [Serializable]
    public class pathElement : ElementoBaseDibujo
    {
        [XmlAttribute("d")]
        public string _data;
        [XmlAttribute("fill")]
        public string _fill;
        [XmlAttribute("stroke")]
        public string _stroke;
        [XmlAttribute("stroke-width")]
        public string _StrokeWidth;
        [XmlAttribute(AttributeName = "subtype", Namespace = Constants.islNameSpace)]
        public string _subtype;

        public pathElement()
            : base()
        {
            _data = _fill = _stroke = null;
            _StrokeWidth = null;
            _subtype = "path";
        }

        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);

            if (!string.IsNullOrEmpty(_data))
                Checksum.OperacionCRC(_data, ref CRC);
            if (!string.IsNullOrEmpty(_fill))
                Checksum.OperacionCRC(_fill, ref CRC);
            if (!string.IsNullOrEmpty(_stroke))
                Checksum.OperacionCRC(_stroke, ref CRC);
            if (!string.IsNullOrEmpty(_StrokeWidth))
                Checksum.OperacionCRC(_StrokeWidth, ref CRC);
            if (!string.IsNullOrEmpty(_subtype))
                Checksum.OperacionCRC(_subtype, ref CRC);
        }
    }


    /// <summary>
    /// Open SVG polyline defined by a points list. All of its own attributes start null.
    /// </summary>
    [Serializable]
    public class polylineElement:ElementoBaseDibujo
    {
        [XmlAttribute("points")]
        public string _points;
        [XmlAttribute("fill")]
        public string _fill;
        [XmlAttribute("stroke")]
        public string _stroke;
        [XmlAttribute("stroke-width")]
        public string _StrokeWidth;

        public polylineElement()
            : base()
        {
            _points = _fill = _stroke = null;
            _StrokeWidth = null;
        }

        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);

            if (!string.IsNullOrEmpty(_points))
                Checksum.OperacionCRC(_points, ref CRC);
            if (!string.IsNullOrEmpty(_fill))
                Checksum.OperacionCRC(_fill, ref CRC);
            if (!string.IsNullOrEmpty(_stroke))
                Checksum.OperacionCRC(_stroke, ref CRC);
            if (!string.IsNullOrEmpty(_StrokeWidth))
                Checksum.OperacionCRC(_StrokeWidth, ref CRC);
        }
    }
    /// <summary>
    /// Same fields as polylineElement, but groupNode writes it as the polygon element, which SVG
    /// draws as a closed shape.
    /// </summary>
    [Serializable]
    public class polygonElement : ElementoBaseDibujo
    {
        [XmlAttribute("points")]
        public string _points;
        [XmlAttribute("fill")]
        public string _fill;
        [XmlAttribute("stroke")]
        public string _stroke;
        [XmlAttribute("stroke-width")]
        public string _StrokeWidth;

        public polygonElement()
            : base()
        {
            _points = _fill = _stroke = null;
            _StrokeWidth = null;
        }

        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);

            if (!string.IsNullOrEmpty(_points))
                Checksum.OperacionCRC(_points, ref CRC);
            if (!string.IsNullOrEmpty(_fill))
                Checksum.OperacionCRC(_fill, ref CRC);
            if (!string.IsNullOrEmpty(_stroke))
                Checksum.OperacionCRC(_stroke, ref CRC);
            if (!string.IsNullOrEmpty(_StrokeWidth))
                Checksum.OperacionCRC(_StrokeWidth, ref CRC);
        }
    }

    /// <summary>
    /// SVG use element that refers to another definition through an xlink href. It is placed at _x
    /// and _y, which default to "0".
    /// </summary>
    [Serializable]
    public class useElement : ElementoBaseDibujo
    {
        [XmlAttribute("x")]
        public string _x;
        [XmlAttribute("y")]
        public string _y;
        [XmlAttribute(AttributeName = "href", Namespace = Constants.xlinkNameSpace)]
        public string href;

        public useElement()
            : base()
        {
            _x = _y = "0";
            href = null;
        }

        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);
            if (!string.IsNullOrEmpty(_x))
                Checksum.OperacionCRC(_x, ref CRC);
            if (!string.IsNullOrEmpty(_y))
                Checksum.OperacionCRC(_y, ref CRC);
            if (!string.IsNullOrEmpty(href))
                Checksum.OperacionCRC(href, ref CRC);
        }
    }

    /// <summary>
    /// SVG group. It adds a plain id attribute next to the base objId, which is written as id in
    /// the islNameSpace namespace, so a group can carry two separate id attributes.
    /// </summary>
    [Serializable]
    public class groupNode : ElementoBaseDibujo 
    {
        [XmlAttribute("id")]
        public string _id;

        [XmlAttribute("opacity")]
        public string _opacity;
        [XmlAttribute("order")]
        public string _order;
        [XmlAttribute(AttributeName = "type", Namespace = Constants.islNameSpace)]
        public string _type;
        [XmlAttribute(AttributeName = "subtype", Namespace = Constants.islNameSpace)]
        public string _subtype;
        [XmlAttribute(AttributeName = "name")]
        public string Name; //nombre de texto amigable para mostrar en la interfaz

        /// <summary>
        /// Child list. Each XmlElementAttribute pairs a type with an element name, so the
        /// serializer writes each child under the name of its runtime type and reads each name back
        /// into that type. Because "g" maps to groupNode, groups can nest to any depth. An object
        /// of a type not listed here makes serialization fail.
        /// </summary>
        [XmlElementAttribute(typeof(lineElement), ElementName = "line")]
        [XmlElementAttribute(typeof(rectElement), ElementName = "rect")]
        [XmlElementAttribute(typeof(eliElement), ElementName = "ellipse")]
        [XmlElementAttribute(typeof(circleElement), ElementName = "circle")]
        [XmlElementAttribute(typeof(imgElement), ElementName = "image")]
        [XmlElementAttribute(typeof(textElement), ElementName = "text")]
        [XmlElementAttribute(typeof(pathElement), ElementName = "path")]
        [XmlElementAttribute(typeof(polylineElement), ElementName = "polyline")]
        [XmlElementAttribute(typeof(polygonElement), ElementName = "polygon")]
        [XmlElementAttribute(typeof(useElement), ElementName = "use")]
        [XmlElementAttribute(typeof(groupNode), ElementName = "g")]
        public ArrayList nodeDesc;

        /// <summary>
        /// Marked XmlIgnore, so it never appears in the XML, yet SetCheckSum includes it whenever
        /// it is set.
        /// </summary>
        [XmlIgnore]
        public string _link;
        
        /// <summary>
        /// Unlike the shapes, a group starts visible, with opacity "1" and an empty, non-null child
        /// list, so callers can add children at once.
        /// </summary>
        public groupNode()
            : base()
        {
            nodeDesc = new ArrayList();
            _id = null;
            _visibility = "visible";
            _opacity = "1";
            Name = null;
            _type = null;
            _subtype = null;
            _link = null;
            _order = null;
        }

        /// <summary>
        /// Adds only the group's name, type, subtype and link after the base fields. _id, _opacity,
        /// _order and the children in nodeDesc are not visited by this method.
        /// </summary>
        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);
            if (!string.IsNullOrEmpty(Name))
                Checksum.OperacionCRC(Name, ref CRC);
            if (!string.IsNullOrEmpty(_type))
                Checksum.OperacionCRC(_type, ref CRC);
            if (!string.IsNullOrEmpty(_subtype))
                Checksum.OperacionCRC(_subtype, ref CRC);
            if (!string.IsNullOrEmpty(_link))
                Checksum.OperacionCRC(_link, ref CRC);
        }
    }

    /// <summary>
    /// One LED line inside a ledsBlockNode, written as a led element. Width and height are not set
    /// by the constructor and start null.
    /// </summary>
    [Serializable]
    public class ledlineElement : ElementoBaseDibujo
    {
        [XmlAttribute("width")]
        public string _width;
        [XmlAttribute("height")]
        public string _height;
        [XmlAttribute("name")]
        public string _name;
        [XmlAttribute(AttributeName = "href", Namespace = Constants.xlinkNameSpace)]
        public string href;

        public ledlineElement()
            : base()
        {
            _name = null;
            href = null;
        }

        /// <summary>
        /// Folds width, height, href and then name, an order that differs from the order in which
        /// the fields are declared.
        /// </summary>
        public override void SetCheckSum(ref UInt16 CRC)
        {
            base.SetCheckSum(ref CRC);

            if (!string.IsNullOrEmpty(_width))
                Checksum.OperacionCRC(_width, ref CRC);
            if (!string.IsNullOrEmpty(_height))
                Checksum.OperacionCRC(_height, ref CRC);
            if (!string.IsNullOrEmpty(href))
                Checksum.OperacionCRC(href, ref CRC);
            if (!string.IsNullOrEmpty(_name))
                Checksum.OperacionCRC(_name, ref CRC);
        }
    }

    /// <summary>
    /// Block of LED lines. Its colour attributes are in the islNameSpace namespace, while its
    /// count, size and separation attributes are plain ones.
    /// </summary>
    [Serializable]
    public class ledsBlockNode : ElementoBaseDibujo
    {
        [XmlAttribute(AttributeName = "bgcolor", Namespace = Constants.islNameSpace)]
        public string bgcolor;
        [XmlAttribute(AttributeName = "fgcolor", Namespace = Constants.islNameSpace)]
        public string fgcolor;
        [XmlAttribute("maxColums")]
        public string _maxColums;
        [XmlAttribute("maxLines")]
        public string _maxLines;
        [XmlAttribute("ColumnW")]
        public string _ColumnW;
        [XmlAttribute("LineH")]
        public string _LineH;
        [XmlAttribute("intXSep")]
        public string _intXSep;
        [XmlAttribute("intYSep")]
        public string _intYSep;
        [XmlAttribute("id")]
        public string _ID;
        [XmlAttribute(AttributeName = "name")]
        public string Name;

        /// <summary>
        /// XmlElement on a list writes each entry as its own led element directly inside the block,
        /// with no wrapping element. The constructor creates the list empty.
        /// </summary>
        [XmlElement(typeof(ledlineElement), ElementName = "led")]
        public List<ledlineElement> ledLines;

        public ledsBlockNode()
            : base()
        {
            ledLines = new List<ledlineElement>();
        }

        public override void SetCheckSum(ref UInt16 CRC)
        {
        }
    }

    /// <summary>
    /// Static lookup from base-class member names to a genDataXmlAttrib that pairs a stereotype
    /// with a description key. The keys follow field names such as _onPos and relTRF, not the XML
    /// attribute names OnPos and relTrf, so a lookup must use the member name.
    /// </summary>
    public struct HMIConsts
    {
        /// <summary>
        /// readonly fixes only the reference, so entries in this shared dictionary can still be
        /// added or changed at run time by any caller.
        /// </summary>
        public static readonly Dictionary<string, genDataXmlAttrib> graphXmlAttribs = new Dictionary<string, genDataXmlAttrib>()
        {
            {"label_bgcolor",new genDataXmlAttrib{stereotype="tColor",desc="trl:BackGroundColor"} },
            {"label_fgcolor",new genDataXmlAttrib{stereotype="tColor",desc="trl:ForeGroundColor"} },
            {"_onPos",new genDataXmlAttrib{stereotype="BOOLEAN",desc="trl:MsgVisibleAtPos"} },
            {"_onSLD",new genDataXmlAttrib{stereotype="BOOLEAN",desc="trl:MsgVisibleAtSLD"} },
            {"relTRF",new genDataXmlAttrib{stereotype="FLOAT32_2",desc="trl:DrawingScaleObject"} }
        };
    }

}
