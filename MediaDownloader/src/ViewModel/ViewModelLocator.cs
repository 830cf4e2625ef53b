/*
 * Holds one shared static instance of each of seven view models, built eagerly by the constructor
 * and lazily by each Static getter. Instance properties forward to the static ones, so any locator
 * object reaches the same shared objects. Each Create method does nothing when its instance
 * already exists. Each Clear method calls Cleanup on the instance and nulls the field, so the next
 * access builds a fresh one. The static Cleanup clears all seven at once.
 */
using MediaDownloader.Localization;

namespace MediaDownloader.ViewModel
{
    public class ViewModelLocator
    {
        /// <summary>
        /// Builds all seven view models up front; because each Create call checks for null, a
        /// second locator object reuses the instances the first one made.
        /// </summary>
        public ViewModelLocator()
        {
            CreateMain();
            CreateApplication();
            CreateDownloaded();
            CreateActivity();
            CreateSettings();
            CreateHome();
            CreateSearch();
        }

        #region MainViewModel Instance
        /// <summary>
        /// Shared by all locator objects; null until CreateMain runs, and null again after
        /// ClearMain.
        /// </summary>
        private static MainViewModel _main;
        public static MainViewModel MainStatic
        {
            get
            {
                if (_main == null)
                {
                    // Covers access after ClearMain, or before any locator has been constructed.
                    CreateMain();
                }
                return _main;
            }
        }
        /// <summary>
        /// Instance wrapper over MainStatic, so bindings declared against a locator object reach
        /// the shared instance.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return MainStatic;
            }
        }
        public static void ClearMain()
        {
            // Expects _main to exist, since it is dereferenced without a null check; Cleanup runs
            // before the reference is dropped.
            _main.Cleanup();
            _main = null;
        }
        public static void CreateMain()
        {
            // Leaves an existing instance untouched, so repeated calls keep the same object.
            if (_main == null)
            {
                _main = new MainViewModel();
            }
        }
        #endregion
        #region ApplicationViewModel Instance
        private static ApplicationViewModel _application;
        public static ApplicationViewModel ApplicationStatic
        {
            get
            {
                if (_application == null)
                {
                    // Same lazy pattern as MainStatic: the first read after ClearApplication
                    // builds a new ApplicationViewModel.
                    CreateApplication();
                }
                return _application;
            }
        }
        public ApplicationViewModel Application
        {
            get
            {
                return ApplicationStatic;
            }
        }
        public static void CreateApplication()
        {
            if (_application == null)
            {
                _application = new ApplicationViewModel();
            }
        }
        public static void ClearApplication()
        {
            // Like ClearMain, this requires a live instance.
            _application.Cleanup();
            _application = null;
        }
        #endregion
        #region ActivityViewModel Instance
        private static ActivityViewModel _activity;
        /// <summary>
        /// Read as Activity by bindings and as ActivityStatic from code; both return the one shared
        /// object.
        /// </summary>
        public static ActivityViewModel ActivityStatic
        {
            get
            {
                if (_activity == null)
                {
                    CreateActivity();
                }
                return _activity;
            }
        }
        public ActivityViewModel Activity
        {
            get
            {
                return ActivityStatic;
            }
        }
        public static void CreateActivity()
        {
            if (_activity == null)
            {
                _activity = new ActivityViewModel();
            }
        }
        public static void ClearActivity()
        {
            _activity.Cleanup();
            _activity = null;
        }
        #endregion
        #region DownloadedViewModel Instance
        private static DownloadedViewModel _downloaded;
        public static DownloadedViewModel DownloadedStatic
        {
            get
            {
                if (_downloaded == null)
                {
                    CreateDownloaded();
                }
                return _downloaded;
            }
        }
        public DownloadedViewModel Downloaded
        {
            get
            {
                return DownloadedStatic;
            }
        }
        public static void CreateDownloaded()
        {
            if (_downloaded == null)
            {
                _downloaded = new DownloadedViewModel();
            }
        }
        public static void ClearDownloaded()
        {
            // After this, the next DownloadedStatic read constructs a fresh DownloadedViewModel
            // instead of returning the old one.
            _downloaded.Cleanup();
            _downloaded = null;
        }
        #endregion
        #region SettingsViewModel Instance
        private static SettingsViewModel _settings;
        public static SettingsViewModel SettingsStatic
        {
            get
            {
                if (_settings == null)
                {
                    CreateSettings();
                }
                return _settings;
            }
        }
        public SettingsViewModel Settings
        {
            get
            {
                return SettingsStatic;
            }
        }
        public static void CreateSettings()
        {
            if (_settings == null)
            {
                // Outside design mode a new SettingsViewModel creates its own Settings model, so a
                // cleared and recreated instance starts from a new model object.
                _settings = new SettingsViewModel();
            }
        }
        public static void ClearSettings()
        {
            _settings.Cleanup();
            _settings = null;
        }
        #endregion
        #region HomeViewModel Instance
        private static HomeViewModel _home;
        public static HomeViewModel HomeStatic
        {
            get
            {
                if (_home == null)
                {
                    CreateHome();
                }
                return _home;
            }
        }
        public HomeViewModel Home
        {
            get
            {
                return HomeStatic;
            }
        }
        public static void CreateHome()
        {
            if (_home == null)
            {
                _home = new HomeViewModel();
            }
        }
        public static void ClearHome()
        {
            _home.Cleanup();
            _home = null;
        }
        #endregion
        #region SearchViewModel Instance
        private static SearchViewModel _search;
        public static SearchViewModel SearchStatic
        {
            get
            {
                if (_search == null)
                {
                    CreateSearch();
                }
                return _search;
            }
        }
        public SearchViewModel Search
        {
            get
            {
                return SearchStatic;
            }
        }
        public static void CreateSearch()
        {
            if (_search == null)
            {
                _search = new SearchViewModel();
            }
        }
        public static void ClearSearch()
        {
            _search.Cleanup();
            _search = null;
        }
        #endregion

        /// <summary>
        /// Clears all seven in a fixed order that differs from the constructor's creation order.
        /// Every Clear method dereferences its field, so calling this twice with no access in
        /// between throws a NullReferenceException at ClearMain.
        /// </summary>
        public static void Cleanup()
        {
            ClearMain();
            ClearApplication();
            ClearActivity();
            ClearDownloaded();
            ClearSettings();
            ClearHome();
            ClearSearch();
        }
    }
}
