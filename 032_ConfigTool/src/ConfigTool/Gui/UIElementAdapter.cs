/*
 * Wraps a WPF UIElement behind IUIElement so callers can read and set its Visibility, which passes
 * straight through to the wrapped element.
 */
using ConfigTool.Utils;
using ConfigToolCommons;
using System.Windows;
using Cymemex.Common.Infrastructure;

namespace ConfigTool.Gui
{
    public class UIElementAdapter : IUIElement
    {
        #region Attributes

        private readonly UIElement uiElement;

        #endregion Attributes

        #region Properties

        public Visibility Visibility
        {
            get => uiElement.Visibility;
            set => uiElement.Visibility = value;
        }

        #endregion Properties

        #region Constructor

        public UIElementAdapter(UIElement uiElement)
        {
            // Validating here means the Visibility accessors never have to check for a missing
            // element.
            this.uiElement = ArgumentValidator.AssertNotNull(uiElement, nameof(uiElement));
        }

        #endregion Constructor
    }
}
