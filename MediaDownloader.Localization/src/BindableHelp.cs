/*
 * Holds one shared notifier around a Help object; RaiseNotifyPropertyChanged tells bindings to
 * re-read Resources.Instance.
 */
namespace MediaDownloader.Localization
{
    public class BindableHelp
    {
        /// <summary>
        /// Building this sets the static value shared by all Help notifiers.
        /// </summary>
        static readonly BindableChangeNotifier<Help> resources = new BindableChangeNotifier<Help>(new Help());

        public static BindableChangeNotifier<Help> Resources
        {
            get
            {
                return resources;
            }
        }

        public static void RaiseNotifyPropertyChanged()
        {
            resources.RaisePropertyChanged();
        }
    }
}
