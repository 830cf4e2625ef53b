/*
 * Base class for the app's view models, adding empty virtual hooks that subclasses override when
 * they become active or inactive.
 */
using GalaSoft.MvvmLight;

namespace MediaDownloader.ViewModel
{
    public abstract class MediaDownloaderViewModelBase : ViewModelBase
    {
        public virtual void OnActive()
        {
            
        }

        public virtual void OnDeactive()
        {
            
        }
    }
}
