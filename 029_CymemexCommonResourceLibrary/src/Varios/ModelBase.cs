/*
 * Base for serializable models that notify listeners of property changes; subclasses call
 * OnPropertyChanged with the changed property's name.
 */
using System.ComponentModel;

namespace Cymemex.Common.ResourceLibrary.Varios
{
    [System.Serializable]
    public abstract class ModelBase : INotifyPropertyChanged
    {

        public void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Keeps subscribers out of the model's serialized data.
        /// </summary>
        [field: System.NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

    }
}
