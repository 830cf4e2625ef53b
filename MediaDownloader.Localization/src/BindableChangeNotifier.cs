/*
 * Wraps an object so data bindings can be told, through one change event, to re-read it.
 */
using System.ComponentModel;

namespace MediaDownloader.Localization
{
    public sealed class BindableChangeNotifier<T> : INotifyPropertyChanged
    {
        public BindableChangeNotifier(T observableObject)
        {
            _instance = observableObject;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged()
        {
            var handler = PropertyChanged;
            // Sends "Instance" as the property name, so bindings on Instance re-read it.
            if (handler != null) handler(this, new PropertyChangedEventArgs("Instance"));
        }

        public T Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Static, so every notifier of the same T shares one value, and each new construction
        /// replaces it.
        /// </summary>
        private static T _instance;
    }
}
