using System;
using System.Collections.Generic;
using System.Linq;
using Cymemex.Common.Infrastructure.ViewModel;
using System.Xml.Serialization;
using Cymemex.Common.Infrastructure.ExtensionMethods;
using Cymemex.Common.ResourceLibrary;
using Translation = Cymemex.Common.ResourceLibrary.Translation;

namespace EldeRo.ViewModels
{
    /// <summary>
    /// Interfaz para los elementos superiores
    /// </summary>
    [Serializable]
    public abstract class BaseElement : ViewModelBase, ISelectable
    {
        #region Propiedades

        [XmlIgnore]
        private bool? _isSelected = false;

        /// <summary>
        /// Id del elemento
        /// </summary>
        [XmlAttribute("id")]
        public String Id;

        /// <summary>
        /// Contiene la informacion si el elemento
        /// es visible en la generacion del informe
        /// </summary>
        [XmlAttribute("show")]
        public String visible;

        /// <summary>
        /// Descripcion
        /// </summary>
        [XmlAttribute("desc")]
        public String desc;

        /// <summary>
        /// Lista de elementos que contiene el objeto
        /// </summary>
        [XmlIgnore]
        protected IList<ISelectable> children;

        /// <summary>
        /// Devuelve la propiedad visible
        /// </summary>
        [XmlIgnore]
        public bool Visible
        {
            get
            {
                bool visibilidad;

                // A missing or unparsable "show" attribute counts as visible, so only an explicit
                // "false" hides the element.
                if (!Boolean.TryParse(visible, out visibilidad)) return true;

                return visibilidad;
            }
        }

        /// <summary>
        /// Escribe el texto recogido del xml
        /// </summary>
        [XmlIgnore]
        public String Desc
        {
            get { return Translation.UITextLookupConverter.Traduccion(desc); }
        }

        /// <summary>
        /// Elemento padre
        /// </summary>
        [XmlIgnore]
        public ISelectable Parent { get; set; }

        /// <summary>
        /// Elementos hijos
        /// </summary>
        [XmlIgnore]
        public virtual IList<ISelectable> Children { get; set; }

        /// <summary>
        /// Obtiene si el arbol esta seleccionado
        /// </summary>
        [XmlIgnore]
        public virtual bool? IsSelected
        {
            get { return _isSelected; }
            set { SetIsChecked(value, true, true); }
        }

        private bool _isExpanded;
        /// <summary>
        /// Obtiene o setea si el arbol esta desplegado
        /// </summary>
        [XmlIgnore]
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Setea el estado del arbol de los componentes
        /// </summary>
        /// <param name="value"></param>
        /// <param name="updateChildren"></param>
        /// <param name="updateParent"></param>
        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            // Returning on an unchanged value stops the parent and child updates from echoing back
            // and forth without end.
            if (value == _isSelected) return;

            _isSelected = value;

            // A null (mixed) state is never pushed down, so children keep their own states;
            // children are told not to update the parent, which is checked once below.
            if (updateChildren && _isSelected != null && Children != null) Children.ForEach(c => c.SetIsChecked(_isSelected, true, false));

            // The parent is recomputed after this element changes, so a tick or untick climbs the
            // tree one level at a time.
            if (updateParent && Parent != null) Parent.VerifyCheckState();

            OnPropertyChanged("IsSelected");
        }


        /// <summary>
        /// Verifica si los estados del objeto se corresponden
        /// </summary>
        public void VerifyCheckState()
        {
            // With an empty child list the loop never runs and the parent becomes null
            // (indeterminate).
            bool? state = null;

            if (Children == null) return;

            for (var i = 0; i < Children.Count; ++i)
            {
                var current = Children[i].IsSelected;

                if (i == 0)
                {
                    state = current;
                }
                else if (state != current)
                {
                    state = null;
                    break;
                }
            }

            // All children equal gives that shared state, any difference gives null; for example
            // true, true, false gives null.
            SetIsChecked(state, false, true);
        }

        /// <summary>
        /// Asigna las referencias a los padres
        /// </summary>
        /// <param name="ihfFilePath"></param>
        public void Initialize(string ihfFilePath)
        {
            if (Children == null) return;

            foreach (BaseElement child in Children)
            {
                // Every child needs an Id, because CopyItemsTo matches children by Id; the
                // exception message carries the path of the structure file.
                if (string.IsNullOrEmpty(child.Id)) throw new ArgumentException(ihfFilePath + "\\LiteratureLibrary.ihf");
                var child1 = child as IHFItemsGroup;
                if (child1 != null)
                {
                    child1.IHFFilePath = ihfFilePath;
                    // Items of a group are not in Children, so their parent links are set here
                    // before the default template is applied.
                    child1.Items.ForEach(it => { it.Parent = child1; });
                    child1.SetDefaultTemplate();
                }
                child.Parent = this;
                child.Initialize(ihfFilePath);
            }
        }

        /// <summary>
        /// Copies templates from this tree into a tree of the same shape by matching Ids; children
        /// missing from the target are skipped, and a repeated Id in the target makes
        /// SingleOrDefault throw.
        /// </summary>
        public void CopyItemsTo(BaseElement target)
        {
            foreach (BaseElement sourceChild in Children)
            {
                BaseElement targetChild = target.Children.Cast<BaseElement>().SingleOrDefault(ch => ch.Id == sourceChild.Id);
                if (targetChild == null) continue;

                var targetItem = targetChild as IHFItem;
                if (targetItem == null)
                {
                    sourceChild.CopyItemsTo(targetChild);
                    continue;
                }

                // When the target child is an item, the source child with the same Id is taken to
                // be an item as well.
                targetItem.Template = ((IHFItem) sourceChild).Template;
            }

        }
        #endregion
    }
}
