/*
 * Checks that Strings and Help follow the current UI culture. It also checks that picking a
 * language in SettingsViewModel switches the strings, notifies bindings and is reapplied on a
 * later run. Dispose restores the cultures captured at construction.
 */
using System.Globalization;
using System.Linq;
using MediaDownloader.Localization;
using MediaDownloader.ViewModel;
using Xunit;

namespace MediaDownloader.Tests
{
    public class LocalizationTests : PhoneTest
    {
        private readonly CultureInfo _culture = CultureInfo.CurrentCulture;
        private readonly CultureInfo _uiCulture = CultureInfo.CurrentUICulture;

        private static void SetUICulture(string code)
        {
            // Sets the default thread UI culture too, so threads started afterwards use the same
            // language.
            CultureInfo.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(code);
        }

        [Fact]
        public void StringsComeInTheUICulture()
        {
            SetUICulture("en");
            Assert.Equal("Connected to {0}", Strings.ConnectedTo);
            string subject = Help.MDPCClientDownloadLinkSubject;

            // For the other languages only translation is checked: the text differs from English
            // while the {0} placeholder survives.
            foreach (var code in new[] { "it", "pt", "es", "ru", "uk" })
            {
                SetUICulture(code);
                Assert.NotEqual("Cancel", Strings.Cancel);
                Assert.NotEqual(subject, Help.MDPCClientDownloadLinkSubject);
                Assert.Contains("{0}", Strings.ConnectedTo);
            }
        }

        [Fact]
        public void LanguageChangeShowsNewLanguageAndRefreshesBindings()
        {
            string changed = null;
            BindableResources.Resources.PropertyChanged += (s, e) => changed = e.PropertyName;

            var settings = new SettingsViewModel();
            settings.SelectedCulture = settings.SupportedCultures.Single(c => c.CultureCode == "ru");

            // The language change is announced as a change of Instance.
            Assert.Equal("Instance", changed);
            Assert.Equal("ОК", Strings.Ok);
            Assert.Equal("Отмена", Strings.Cancel);

            // The next run restores the language picked.
            SetUICulture("en");
            // Although the UI culture is back to English, restoring applies the saved Russian
            // choice.
            new SettingsViewModel().RestorePreferredLanguage();
            Assert.Equal("Отмена", Strings.Cancel);
        }

        public override void Dispose()
        {
            CultureInfo.CurrentCulture = _culture;
            CultureInfo.CurrentUICulture = _uiCulture;
            // Cleared so no later thread inherits the test's language.
            CultureInfo.DefaultThreadCurrentUICulture = null;
            base.Dispose();
        }
    }
}
