/*
 * Exposes a Settings model as bindable properties; each setter writes through to the model and
 * then raises a change notification. The selected culture is stored as a code and mapped to a
 * CultureName from the model's supported list. Setting it, or calling RestorePreferredLanguage,
 * also switches the current thread's culture and UI culture and signals BindableResources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;

using MediaDownloader.Model;
using MediaDownloader.Localization;

namespace MediaDownloader.ViewModel
{
    public class SettingsViewModel : MediaDownloaderViewModelBase
    {
        private readonly Settings _settings;

        public SettingsViewModel()
        {
            // Design mode returns before the model is created, leaving _settings null.
            if (IsInDesignMode)
            {
                return;
            }
            _settings = new Settings();
        }

        public bool PreferHD
        {
            get
            {
                return _settings.PreferHD;
            }
            set
            {
                _settings.PreferHD = value;
                // The name passed must match the property name for bound controls to refresh.
                RaisePropertyChanged("PreferHD");
            }
        }

        public bool DownloadInBackground
        {
            get
            {
                return _settings.DownloadInBackground;
            }
            set
            {
                _settings.DownloadInBackground = value;
                RaisePropertyChanged("DownloadInBackground");
            }
        }
        
        public bool ShowSystemTray
        {
            get
            {
                return _settings.ShowSystemTray;
            }
            set
            {
                _settings.ShowSystemTray = value;
                RaisePropertyChanged("ShowSystemTray");
            }
        }

        public CultureName SelectedCulture
        {
            get
            {
                // Single throws InvalidOperationException unless exactly one supported culture has
                // the stored code.
                return SupportedCultures.Single(c => c.CultureCode == _settings.SelectedCultureCode);
            }
            set
            {
                _settings.SelectedCultureCode = value.CultureCode;
                RaisePropertyChanged("SelectedCulture");
                // Applied after the notification, so both the model and the thread cultures end up
                // on the chosen code.
                SetCulture(_settings.SelectedCultureCode);
            }
        }

        public List<CultureName> SupportedCultures
        {
            get
            {
                return Settings.SupportedCultures;
            }
        }

        /// <summary>
        /// The code is looked up in SupportedCultures to get its full culture code, and Single
        /// throws if it is not listed.
        /// </summary>
        private void SetCulture(string twoLetterLanguageName)
        {
            // This sets the language for the thread - eg "en-US"
            Thread.CurrentThread.CurrentCulture = new CultureInfo(SupportedCultures.Single(c => c.CultureCode == twoLetterLanguageName).FullCultureCode);
            // This sets the resource lookup language - eg "en"
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(twoLetterLanguageName);
            // Raised only after both cultures are set, so resources read on notification come from
            // the new UI culture.
            BindableResources.RaiseNotifyPropertyChanged();
        }

        public void RestorePreferredLanguage()
        {
            // Reapplies the stored code to the current thread without raising SelectedCulture.
            SetCulture(_settings.SelectedCultureCode);
        }
    }
}
