/*
 * Holds one drawing element's placement context: the position page it sits on, whether it lies on
 * the position and on an SLD, a relative size value, and two lists of linked elements. The element
 * itself is referenced in two forms, ElemDibujo and ElementoBaseDibujo. A constructor stores only
 * one of them, and the other is resolved on first read through the stored object's link
 * (linkedElemDibujo or linkedEBD) and then cached. Every constructor chains to the parameterless
 * one, so defaults are set before any argument is applied.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Cymemex.Common.CentralError;
using static CYMEMEX.DrameNia.Editor.PrgDef;
using System.Windows.Controls.Primitives;
using Cymemex.Common.ResourceLibrary;
using Cymemex.Common.ICFDataManager.Models;
using Cymemex.Common.ICFDataManager;
using static Cymemex.Common.CentralError.CentralConsoleAndErrorManager;
using static Cymemex.Common.ResourceLibrary.Constants;
using Cymemex.Common.ResourceLibrary.SVG;

namespace CYMEMEX.DrameNia.Editor
{
    public class PositionElementInfo
    {
#region PROPERTIES

        /// <summary>
        /// The position page where the element is (not the link SVG)
        /// </summary>
        public SVG positionPage;
        /// <summary>
        /// External use, if true, it means the element placed in the position. If false it's an external outside the position.
        /// </summary>
        public bool OnPosition;
        /// <summary>
        /// Only Posiciones PCM. True if it is temperal with alternative references to SLDs and slaves
        /// </summary>
        public bool OnSLD;
        /// <summary>
        /// Defaults to 1; it is set only by the five-argument constructors and copied by CloneFrom.
        /// </summary>
        public double RelSizePosSLD;
        /// <summary>
        /// Id of the page where the position element is placed
        /// </summary>
        public string positionPageID
        {
            get
            {
                // Returns an empty string rather than null when no page is set.
                if (positionPage == null)
                    return "";
                else
                    return positionPage.Id;
            }
        }


        ElemDibujo _refElemDib   = null;
        ElementoBaseDibujo _refElemBaseDib = null;
        public ElemDibujo refElemDib    {
            get
            {
                // Once cached, the value is returned even if the base element's link changes
                // later.
                if(_refElemDib!=null)
                    return _refElemDib;
                else if(_refElemBaseDib!=null && _refElemBaseDib.linkedElemDibujo!=null)
                {
                    // The as cast yields null when the linked object is not an ElemDibujo; nothing
                    // is cached then, so the lookup repeats on the next read.
                    _refElemDib = _refElemBaseDib.linkedElemDibujo as ElemDibujo;
                    return _refElemDib;        
                }
                return null;
            }
            set
            {
                // Setting one reference neither clears nor updates the other cached reference.
                _refElemDib = value;
            }

        }
        public ElementoBaseDibujo refElemBaseDib    {

            get
            {
                if(_refElemBaseDib!=null)
                    return _refElemBaseDib;
                else if(_refElemDib != null && _refElemDib.linkedEBD != null)
                {
                    // Cached the same way, from the ElemDibujo's linkedEBD.
                    _refElemBaseDib = _refElemDib.linkedEBD;
                    return refElemBaseDib;
                }
                return null;
            }
            set
            {
                _refElemBaseDib = value;
            }
        }

        /// <summary>
        /// All the elements linked together by graph or copy
        /// </summary>
        public List<ElementoBaseDibujo> lnkElemBaseDib;

        /// <summary>
        /// All the elements linked together by graph or copy
        /// </summary>
        public List<ElemDibujo> lnkElemDib;
        #endregion

        public PositionElementInfo()
        {
            positionPage = null;
            OnPosition = true;
            OnSLD = true;
            RelSizePosSLD = 1;
            _refElemDib = null;
            _refElemBaseDib = null;
            // Both lists start empty, and this class never adds to them.
            lnkElemDib = new List<ElemDibujo>();
            lnkElemBaseDib = new List<ElementoBaseDibujo>();
        }
        public PositionElementInfo(ElementoBaseDibujo refElem) :
            this()
        {
            _refElemBaseDib = refElem;
        }
        public PositionElementInfo(ElemDibujo refElem) :
            this()
        {
            _refElemDib = refElem;
        }

        /// <summary>
        /// Chains through the single-reference constructor, so only the chosen reference and the
        /// page are applied on top of the defaults.
        /// </summary>
        public PositionElementInfo(SVG posSVG, ElementoBaseDibujo refElem) :
            this (refElem)
        {
            positionPage  = posSVG;
        }

        public PositionElementInfo(SVG posSVG, ElemDibujo refElem) :
            this(refElem)
        {
            positionPage = posSVG;
        }

        public PositionElementInfo(SVG posSVG, ElementoBaseDibujo refElem, bool onPos, bool onSLD,double relTransf) :
            this(refElem)
        {
            positionPage = posSVG;
            OnPosition = onPos;
            OnSLD = onSLD;
            RelSizePosSLD = relTransf;
        }

        public PositionElementInfo(SVG posSVG, ElemDibujo refElem, bool onPos, bool onSLD, double relTransf) :
            this(refElem)
        {
            positionPage = posSVG;
            OnPosition = onPos;
            OnSLD = onSLD;
            RelSizePosSLD = relTransf;
        }

        /// <summary>
        /// Copies only the page, the two flags and the size value; this instance keeps its own
        /// element references and link lists. A null argument throws NullReferenceException.
        /// </summary>
        public void CloneFrom (PositionElementInfo orgPosEl)
        {
            positionPage = orgPosEl.positionPage;
            OnPosition = orgPosEl.OnPosition;
            OnSLD = orgPosEl.OnSLD;
            RelSizePosSLD = orgPosEl.RelSizePosSLD;
        }
    }
}
