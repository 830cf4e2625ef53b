/*
 * Holds the user's preferences and mirrors every change into the isolated storage application
 * settings, reading them back once when an instance is built. Each setter first updates its
 * backing field and then stores the value under a key named after the property, using a Set helper
 * on the settings store. On load, the flags are read with GetOrDefault. The language code is taken
 * from storage when present, or else from the device UI language if it is in the supported list,
 * or else English.
 */
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using MediaDownloader.Application;

namespace MediaDownloader.Model
{
    public class Settings
    {
        //
        // General
        //

        public bool PreferHD
        {
            get { return _preferHD; }
            set
            {
                _preferHD = value;
                IsolatedStorageSettings.ApplicationSettings.Set("PreferHD", value);
            }
        }

        public bool DownloadInBackground
        {
            get { return _downloadInBackground; }
            set
            {
                _downloadInBackground = value;
                IsolatedStorageSettings.ApplicationSettings.Set("DownloadInBackground", value);
            }
        }

        //
        // Language
        //

        private const string DefaultLanguageCode = "en";

        /// <summary>
        /// LoadSettings matches the two-letter CultureCode against the device UI language with
        /// SingleOrDefault, so each code must appear only once, because a duplicate match makes
        /// that call throw.
        /// </summary>
        public static List<CultureName> SupportedCultures = new List<CultureName>
                                                                  {
                                                                      new CultureName(DefaultLanguageCode, "English", "en-US"),
                                                                      new CultureName("it", "Italiano", "it-IT"),
                                                                      new CultureName("pt", "Português", "pt-PT"),
                                                                      new CultureName("es", "Español", "es-ES"),
                                                                      new CultureName("ru", "Русский", "ru-RU"),
                                                                      new CultureName("uk", "Українська", "uk-UA")
                                                                  };

        /// <summary>
        /// Holds a two-letter code such as "it", not the full "it-IT". Setting it stores the value
        /// at once, but this setter does not change the running UI culture.
        /// </summary>
        public string SelectedCultureCode
        {
            get { return _selectedCultureCode; }
            set
            {
                _selectedCultureCode = value;
                IsolatedStorageSettings.ApplicationSettings.Set("SelectedCultureCode", value);
            }
        }

        //
        // Notifications
        // 

        public bool ShowSystemTray
        {
            get { return _showSystemTray; }
            set
            {
                _showSystemTray = value;
                IsolatedStorageSettings.ApplicationSettings.Set("ShowSystemTray", value);
            }
        }

        //
        // Stucture
        // 

        private bool _preferHD;
        private bool _downloadInBackground;
        private bool _showSystemTray;
        private string _selectedCultureCode;

        //
        // Constructor
        //

        public Settings()
        {
            // The fields are filled directly rather than through the setters, so loading never
            // writes the values back to storage.
            LoadSettings();
        }

        //
        // Methods
        //

        private void LoadSettings()
        {
            //
            // General
            //

            _preferHD = IsolatedStorageSettings.ApplicationSettings.GetOrDefault<bool>("PreferHD");
            _downloadInBackground =
                IsolatedStorageSettings.ApplicationSettings.GetOrDefault<bool>("DownloadInBackground");

            //
            // Language
            //

            if (IsolatedStorageSettings.ApplicationSettings.Contains("SelectedCultureCode"))
            {
                // A stored code is used as it is, even if it is no longer in SupportedCultures.
                _selectedCultureCode = IsolatedStorageSettings.ApplicationSettings.Get<string>("SelectedCultureCode");
            }
            else
            {
                // With nothing stored, the device UI language is matched by its two-letter ISO
                // name. For example, a Russian device gives "ru", which is in the list, while a
                // German device gives "de", which is not, so the code falls back to "en".
                var foundCultures = from c in SupportedCultures
                                    where c.CultureCode == Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName
                                    select c;
                CultureName cultureName = foundCultures.SingleOrDefault();
                _selectedCultureCode = cultureName != null ? cultureName.CultureCode : DefaultLanguageCode;
            }

            //
            // Notifications
            //

            _showSystemTray = IsolatedStorageSettings.ApplicationSettings.GetOrDefault<bool>("ShowSystemTray");
        }
    }
}
