/*
 * Holds the editable settings of one page as plain properties over private fields: its kind,
 * subtype, name, description, pixel size and several on/off flags. The constructors chain down to
 * the parameterless one, which sets the defaults, so each overload only overwrites the values it
 * receives. Clone2 copies the stored values onto an instance the caller already owns instead of
 * returning a new one.
 */
using System;
using System.Windows;
namespace CYMEMEX.DrameNia.Editor
{

    public class PageDefinition
    {
        private PrgDef.TipoDePagina _PageType;
        private String _PageSubType;
        private String _Name;
        private String _Desc;
        private Size _Resolution;
        private Boolean _Enabled;
        private Boolean _EnabledEnabled;
        private Boolean _Editable;
        private Boolean _SizeEnabled;
        private Boolean _Header;
        private Boolean _HeaderVisible;
        /// <summary>
        /// Backs the orderable property and starts as true.
        /// </summary>
        private bool _Order;
        private string _showEdit;

        public PrgDef.TipoDePagina PageType
        {
            get { return _PageType; }
            set { _PageType = value; }
        }
        public String PageSubType
        {
            get { return _PageSubType; }
            set { _PageSubType = value; }
        }
        public String Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        public String Desc
        {
            get { return _Desc; }
            set { _Desc = value; }
        }

        public Size Resolution
        {
            get { return _Resolution; }
            set { _Resolution = value; }
        }

        public Boolean Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }
        public Boolean EnabledEnabled
        {
            get { return _EnabledEnabled; }
            set { _EnabledEnabled = value; }
        }
        public Boolean Editable
        {
            get { return _Editable; }
            set { _Editable = value; }
        }

        public Boolean SizeEnabled
        {
            get { return _SizeEnabled; }
            set { _SizeEnabled = value; }
        }
        public Boolean Header
        {
            get { return _Header; }
            set { _Header = value; }
        }
        public Boolean HasHeaderVisible
        {
            get { return _HeaderVisible; }
            set { _HeaderVisible = value; }
        }
        /// <summary>
        /// Width and Height write through the _Resolution field itself, so the stored size changes
        /// in place and Resolution then reports the new value.
        /// </summary>
        public double Width
        {
            get { return _Resolution.Width; }
            set { _Resolution.Width = value; }
        }
        public double Height
        {
            get { return _Resolution.Height; }
            set { _Resolution.Height = value; }
        }

        public string showEdit { get => _showEdit; set => _showEdit = value; }

        public bool orderable { get => _Order; set => _Order = value; }

        public PageDefinition()
        {

            // Defaults are an HMI page, an empty name and description, a zero size, and the
            // subtype found in PrgDef's list at its default index. Every flag is true except
            // Header, and showEdit stays null.
            _PageType = PrgDef.TipoDePagina.tipo_HMI;
            _Name = "";
            _Desc = "";
            _Resolution = new Size(0, 0);
            _PageSubType = PrgDef.pageSubtypeList[PrgDef.DefIdxPageSubtypeList];
            _Enabled = true;
            _EnabledEnabled = true;
            _Editable = true;
            _Order = true;
            _SizeEnabled = true;
            _Header = false;
            _HeaderVisible = true;
        }
        /// <summary>
        /// Runs this() first, so only the page type differs from the defaults.
        /// </summary>
        public PageDefinition(PrgDef.TipoDePagina TipoDePagina) : this()
        {
          
            _PageType = TipoDePagina;
        }

        public PageDefinition(PrgDef.TipoDePagina TipoDePagina, String nameByDef, String descByDef)
            : this(TipoDePagina)
        {
            _Name = nameByDef;
            _Desc = descByDef;
        }
        public PageDefinition(PrgDef.TipoDePagina TipoDePagina, String nameByDef, String descByDef, Size sizByDef)
            : this(TipoDePagina, nameByDef, descByDef)
        {
           
            _Resolution= sizByDef;
        }
        /// <summary>
        /// The chain runs this(), then sets the HMI type, then name and description, then size.
        /// Only after all of that is the subtype assigned, replacing the default taken from
        /// PrgDef's list.
        /// </summary>
        public PageDefinition(String nameByDef, String descByDef, Size sizByDef, String typeLevelByDef)
           : this(PrgDef.TipoDePagina.tipo_HMI, nameByDef, descByDef, sizByDef)
        {
            _PageSubType = typeLevelByDef;
          
        }
        /// <summary>
        /// Overwrites every value of the given target with this page's values, so the target must
        /// not be null. Strings are shared, which is harmless because they are immutable, and
        /// Resolution is rebuilt from its width and height.
        /// </summary>
        public void Clone2(PageDefinition clonedPageDef)
        {
            clonedPageDef.PageType = _PageType;
            clonedPageDef.PageSubType = _PageSubType;
            clonedPageDef.Name = _Name;
            clonedPageDef.Desc = this.Desc;
            clonedPageDef.Resolution = new Size(this.Resolution.Width, this.Resolution.Height);
            clonedPageDef.Enabled = _Enabled;
            clonedPageDef.EnabledEnabled = _EnabledEnabled;
            clonedPageDef.Editable = _Editable;
            clonedPageDef.SizeEnabled = _SizeEnabled;
            // Header, order and showEdit go straight to the target's private fields, which are
            // reachable because both objects are of this class.
            clonedPageDef._Header = _Header;
            clonedPageDef._HeaderVisible = _HeaderVisible;
            clonedPageDef._Order = _Order;
            clonedPageDef._showEdit = _showEdit;

        }

    }
}
