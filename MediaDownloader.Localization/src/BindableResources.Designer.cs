namespace MediaDownloader.Localization {
    
    
    public class BindableResources {
        
        private static readonly BindableChangeNotifier<Strings> resources = new BindableChangeNotifier<Strings>(new Strings());
        
        public static BindableChangeNotifier<Strings> Resources {
            get {
                return resources;
            }
        }
        
        public static void RaiseNotifyPropertyChanged() {
            resources.RaisePropertyChanged();
        }
    }
}
