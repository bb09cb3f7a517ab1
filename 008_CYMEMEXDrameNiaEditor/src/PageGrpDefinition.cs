/*
 * Groups a name and description with one PageDefinition, and copies all three into another
 * existing group through Clone2, which hands the page part on to PageDefinition's own Clone2.
 */
using System.ComponentModel;
using Cymemex.Common.ICFDataManager;
using System.Xml.Serialization;


namespace CYMEMEX.DrameNia.Editor
{
    public class // page group definition
        PageGrpDefinition
    {
        private string _Name;
        private string _Desc;
        private PageDefinition _pDef;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public string Desc
        {
            get { return _Desc; }
            set { _Desc = value; }
        }

        public PageDefinition pageDef
        {
            get { return _pDef; }
            set { _pDef = value; }
        }

        public PageGrpDefinition()
        {
            _Name = "";
            _Desc = "";
            _pDef = new PageDefinition();
        }

        /// <summary>
        /// Leaves the page definition null, unlike the parameterless constructor; the
        /// three-argument overload runs this first and then sets it.
        /// </summary>
        public PageGrpDefinition(string nameByDef, string descByDef)
        {
            _Name = nameByDef;
            _Desc = descByDef;
        }

        public PageGrpDefinition(string nameByDef, string descByDef, PageDefinition pageDef)
            : this(nameByDef, descByDef)
        {
            _pDef = pageDef;
        }

        /// <summary>
        /// Copies this group's values into the supplied instance instead of returning a new one; a
        /// null target makes the call do nothing.
        /// </summary>
        public void Clone2(PageGrpDefinition clonedPageGrpDef)
        {
            if (clonedPageGrpDef != null)
            {
                clonedPageGrpDef._Name = this._Name;
                clonedPageGrpDef._Desc = this._Desc;
                // Gives the target a page definition to receive the copy when it has none.
                if (clonedPageGrpDef._pDef == null)
                    clonedPageGrpDef._pDef = new PageDefinition();
                this._pDef.Clone2(clonedPageGrpDef._pDef);
            }
        }
    }
}
