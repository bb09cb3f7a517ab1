/*
 * Keeps the application's options as bindable properties. Each getter returns its backing field,
 * and each setter goes through Set, which stores the new value and raises PropertyChanged with the
 * property's own name, but only when the value really differs. Nothing is shared between
 * instances, and calls may come in any order.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ApplicationOptionsManager
{
    /// <summary>
    /// Typed options kept in memory. The menu binds to the Show* flags one way, so every setter
    /// raises PropertyChanged when the value changes.
    /// </summary>
    public class DynamicOptions : INotifyPropertyChanged
    {
        private bool showAdvancedSettings;
        private bool showDeveloperOutput;
        /// <summary>
        /// These are the starting values of MaxRecentConfigs and MaxRecentModels until a setter
        /// replaces them; every flag starts false.
        /// </summary>
        private int maxRecentConfigs = 15;
        private int maxRecentModels = 5;
        private bool autoRelatedElements;
        private bool forceFullClosingTagInCID;
        private bool addCYMEMEXNamespacePerPrivate;
        private bool customGoooseIntAddr;
        private bool showCustomSettings;
        private bool showSaveUncompressed;
        private bool showGestionTextos;
        private bool showGestionTranslate;
        private bool showSaveCIDWithoutPrivateNodes;

        /// <summary>
        /// Only Set raises this event, naming the property that changed, for example
        /// "MaxRecentConfigs".
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public bool ShowAdvancedSettings { get { return showAdvancedSettings; } set { Set(ref showAdvancedSettings, value); } }

        public bool ShowDeveloperOutput { get { return showDeveloperOutput; } set { Set(ref showDeveloperOutput, value); } }

        /// <summary>
        /// If the field holds 15, setting 15 again raises nothing, while setting 20 stores it and
        /// notifies once.
        /// </summary>
        public int MaxRecentConfigs { get { return maxRecentConfigs; } set { Set(ref maxRecentConfigs, value); } }

        public int MaxRecentModels { get { return maxRecentModels; } set { Set(ref maxRecentModels, value); } }

        public bool AutoRelatedElements { get { return autoRelatedElements; } set { Set(ref autoRelatedElements, value); } }

        public bool ForceFullClosingTagInCID { get { return forceFullClosingTagInCID; } set { Set(ref forceFullClosingTagInCID, value); } }

        public bool AddCYMEMEXNamespacePerPrivate { get { return addCYMEMEXNamespacePerPrivate; } set { Set(ref addCYMEMEXNamespacePerPrivate, value); } }

        public bool CustomGoooseIntAddr { get { return customGoooseIntAddr; } set { Set(ref customGoooseIntAddr, value); } }

        public bool ShowCustomSettings { get { return showCustomSettings; } set { Set(ref showCustomSettings, value); } }

        public bool ShowSaveUncompressed { get { return showSaveUncompressed; } set { Set(ref showSaveUncompressed, value); } }

        public bool ShowGestionTextos { get { return showGestionTextos; } set { Set(ref showGestionTextos, value); } }

        public bool ShowGestionTranslate { get { return showGestionTranslate; } set { Set(ref showGestionTranslate, value); } }

        public bool ShowSaveCIDWithoutPrivateNodes { get { return showSaveCIDWithoutPrivateNodes; } set { Set(ref showSaveCIDWithoutPrivateNodes, value); } }

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name, so the setters
        /// pass none.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // For bool and int fields this compares the boxed values, so an equal value returns
            // before any notification.
            if (Equals(field, value))
                return;
            // The field is updated before the event is raised, so handlers reading the property
            // see the new value.
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
