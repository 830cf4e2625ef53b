using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace MediaDownloader.Application
{
    /// <summary>
    /// Keeps the registered IPreservable objects and restores and saves them as the application
    /// starts, leaves and returns.
    /// </summary>
    public class ApplicationStateManager
    {
        private static readonly ApplicationStateManager _instance = new ApplicationStateManager();

        private readonly object _lockObj = new object();
        private readonly List<IPreservable> _objects = new List<IPreservable>();
        private readonly List<IPreservable> _restored = new List<IPreservable>();
        private bool _started;

        public static ApplicationStateManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Registers the object; once the start restore has run, it is restored next on the UI
        /// thread, after the constructor that registers it has returned.
        /// </summary>
        public void AddObject(IPreservable preservable)
        {
            bool restore;
            lock (_lockObj)
            {
                if (_objects.Contains(preservable))
                {
                    return;
                }
                _objects.Add(preservable);
                restore = _started;
            }
            if (restore)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => RestoreOnce(preservable));
            }
        }

        public void RemoveObject(IPreservable preservable)
        {
            lock (_lockObj)
            {
                _objects.Remove(preservable);
                _restored.Remove(preservable);
            }
        }

        /// <summary>
        /// PreviouslyExited (start): every registered object not restored yet is restored. Any other
        /// return restores again only the objects whose RestoreAppliesToAction is Activated.
        /// </summary>
        public void Restore(RestoreType restoreType)
        {
            if (restoreType == RestoreType.PreviouslyExited)
            {
                lock (_lockObj)
                {
                    _started = true;
                }
                foreach (var preservable in Registered())
                {
                    RestoreOnce(preservable);
                }
                return;
            }
            foreach (var preservable in Registered().Where(p => p.RestoreAppliesToAction == RestoreType.Activated))
            {
                preservable.RestoreState();
            }
        }

        /// <summary>
        /// Saves the registered objects that need it.
        /// </summary>
        public void Save()
        {
            foreach (var preservable in Registered().Where(p => p.NeedToSerialize))
            {
                preservable.SaveState();
            }
        }

        private IPreservable[] Registered()
        {
            lock (_lockObj)
            {
                return _objects.ToArray();
            }
        }

        private void RestoreOnce(IPreservable preservable)
        {
            lock (_lockObj)
            {
                if (_restored.Contains(preservable))
                {
                    return;
                }
                _restored.Add(preservable);
            }
            preservable.RestoreState();
        }
    }
}
