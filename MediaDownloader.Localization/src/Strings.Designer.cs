namespace MediaDownloader.Localization {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, отредактируйте файл ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MediaDownloader.Localization.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Abort {
            get {
                return ResourceManager.GetString("Abort", resourceCulture);
            }
        }
        
        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        public static string About2 {
            get {
                return ResourceManager.GetString("About2", resourceCulture);
            }
        }
        
        public static string Activity {
            get {
                return ResourceManager.GetString("Activity", resourceCulture);
            }
        }
        
        public static string ActivityTab {
            get {
                return ResourceManager.GetString("ActivityTab", resourceCulture);
            }
        }
        
        public static string ActivityTabNotification {
            get {
                return ResourceManager.GetString("ActivityTabNotification", resourceCulture);
            }
        }
        
        public static string Add {
            get {
                return ResourceManager.GetString("Add", resourceCulture);
            }
        }
        
        public static string AddedErrorHandlerForYouTubeVideos {
            get {
                return ResourceManager.GetString("AddedErrorHandlerForYouTubeVideos", resourceCulture);
            }
        }
        
        public static string AddedForegroundDownloading {
            get {
                return ResourceManager.GetString("AddedForegroundDownloading", resourceCulture);
            }
        }
        
        public static string AddedItalianLanguage {
            get {
                return ResourceManager.GetString("AddedItalianLanguage", resourceCulture);
            }
        }
        
        public static string AddedManual {
            get {
                return ResourceManager.GetString("AddedManual", resourceCulture);
            }
        }
        
        public static string AddedNetworkConnectionDetection {
            get {
                return ResourceManager.GetString("AddedNetworkConnectionDetection", resourceCulture);
            }
        }
        
        public static string AddedNewsAndNotifications {
            get {
                return ResourceManager.GetString("AddedNewsAndNotifications", resourceCulture);
            }
        }
        
        public static string AddedPortugalLanguage {
            get {
                return ResourceManager.GetString("AddedPortugalLanguage", resourceCulture);
            }
        }
        
        public static string AddedRussianAndUkrainianLanguages {
            get {
                return ResourceManager.GetString("AddedRussianAndUkrainianLanguages", resourceCulture);
            }
        }
        
        public static string AddedSpanishLanguage {
            get {
                return ResourceManager.GetString("AddedSpanishLanguage", resourceCulture);
            }
        }
        
        public static string AddedSupportOfMetacafe {
            get {
                return ResourceManager.GetString("AddedSupportOfMetacafe", resourceCulture);
            }
        }
        
        public static string AddedVimeo {
            get {
                return ResourceManager.GetString("AddedVimeo", resourceCulture);
            }
        }
        
        public static string AddNewDownload {
            get {
                return ResourceManager.GetString("AddNewDownload", resourceCulture);
            }
        }
        
        public static string AdultSites {
            get {
                return ResourceManager.GetString("AdultSites", resourceCulture);
            }
        }
        
        public static string AgeProtectedWarning {
            get {
                return ResourceManager.GetString("AgeProtectedWarning", resourceCulture);
            }
        }
        
        public static string AgeVerification {
            get {
                return ResourceManager.GetString("AgeVerification", resourceCulture);
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string AlreadyDownloading {
            get {
                return ResourceManager.GetString("AlreadyDownloading", resourceCulture);
            }
        }
        
        public static string AlwaysDownloadHD {
            get {
                return ResourceManager.GetString("AlwaysDownloadHD", resourceCulture);
            }
        }
        
        public static string AppDescription {
            get {
                return ResourceManager.GetString("AppDescription", resourceCulture);
            }
        }
        
        public static string Application {
            get {
                return ResourceManager.GetString("Application", resourceCulture);
            }
        }
        
        public static string AreYouOldEnough {
            get {
                return ResourceManager.GetString("AreYouOldEnough", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToDelete {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDelete", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToDeleteSelectedDownloads {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteSelectedDownloads", resourceCulture);
            }
        }
        
        public static string Audio {
            get {
                return ResourceManager.GetString("Audio", resourceCulture);
            }
        }
        
        public static string AudioDownloading {
            get {
                return ResourceManager.GetString("AudioDownloading", resourceCulture);
            }
        }
        
        public static string BestUseOnWiFiOrPC {
            get {
                return ResourceManager.GetString("BestUseOnWiFiOrPC", resourceCulture);
            }
        }
        
        public static string BugsFixed {
            get {
                return ResourceManager.GetString("BugsFixed", resourceCulture);
            }
        }
        
        public static string Buy {
            get {
                return ResourceManager.GetString("Buy", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string ChangedSiteIconsMetroStyled {
            get {
                return ResourceManager.GetString("ChangedSiteIconsMetroStyled", resourceCulture);
            }
        }
        
        public static string ChoosingBetweenNormalAndHDQuality {
            get {
                return ResourceManager.GetString("ChoosingBetweenNormalAndHDQuality", resourceCulture);
            }
        }
        
        public static string ConfirmDeletion {
            get {
                return ResourceManager.GetString("ConfirmDeletion", resourceCulture);
            }
        }
        
        public static string ConnectedTo {
            get {
                return ResourceManager.GetString("ConnectedTo", resourceCulture);
            }
        }
        
        public static string ConnectionFailedToPCClientWarning {
            get {
                return ResourceManager.GetString("ConnectionFailedToPCClientWarning", resourceCulture);
            }
        }
        
        public static string ConnectToPCClient {
            get {
                return ResourceManager.GetString("ConnectToPCClient", resourceCulture);
            }
        }
        
        public static string ConnectToPCClient2 {
            get {
                return ResourceManager.GetString("ConnectToPCClient2", resourceCulture);
            }
        }
        
        public static string Copying {
            get {
                return ResourceManager.GetString("Copying", resourceCulture);
            }
        }
        
        public static string CopyingDownloadedMediaToPC {
            get {
                return ResourceManager.GetString("CopyingDownloadedMediaToPC", resourceCulture);
            }
        }
        
        public static string CopyMoveAudioToMediaLibrary {
            get {
                return ResourceManager.GetString("CopyMoveAudioToMediaLibrary", resourceCulture);
            }
        }
        
        public static string CopyToMediaLibrary {
            get {
                return ResourceManager.GetString("CopyToMediaLibrary", resourceCulture);
            }
        }
        
        public static string Days {
            get {
                return ResourceManager.GetString("Days", resourceCulture);
            }
        }
        
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }
        
        public static string DeleteDots {
            get {
                return ResourceManager.GetString("DeleteDots", resourceCulture);
            }
        }
        
        public static string DesktopURLNotSupported {
            get {
                return ResourceManager.GetString("DesktopURLNotSupported", resourceCulture);
            }
        }
        
        public static string DirectMP3UnsupportedMessage {
            get {
                return ResourceManager.GetString("DirectMP3UnsupportedMessage", resourceCulture);
            }
        }
        
        public static string DisconnectedFrom {
            get {
                return ResourceManager.GetString("DisconnectedFrom", resourceCulture);
            }
        }
        
        public static string DisconnectFromPCClient {
            get {
                return ResourceManager.GetString("DisconnectFromPCClient", resourceCulture);
            }
        }
        
        public static string DoubleTapToPlay {
            get {
                return ResourceManager.GetString("DoubleTapToPlay", resourceCulture);
            }
        }
        
        public static string Download {
            get {
                return ResourceManager.GetString("Download", resourceCulture);
            }
        }
        
        public static string Downloaded {
            get {
                return ResourceManager.GetString("Downloaded", resourceCulture);
            }
        }
        
        public static string DownloadedTab {
            get {
                return ResourceManager.GetString("DownloadedTab", resourceCulture);
            }
        }
        
        public static string DownloadedTabNotification {
            get {
                return ResourceManager.GetString("DownloadedTabNotification", resourceCulture);
            }
        }
        
        public static string DownloadInBackground {
            get {
                return ResourceManager.GetString("DownloadInBackground", resourceCulture);
            }
        }
        
        public static string Downloading {
            get {
                return ResourceManager.GetString("Downloading", resourceCulture);
            }
        }
        
        public static string DownloadingAgeProtectedYouTubeVideos {
            get {
                return ResourceManager.GetString("DownloadingAgeProtectedYouTubeVideos", resourceCulture);
            }
        }
        
        public static string DownloadingFromSupportedSites {
            get {
                return ResourceManager.GetString("DownloadingFromSupportedSites", resourceCulture);
            }
        }
        
        public static string DownloadingHeader {
            get {
                return ResourceManager.GetString("DownloadingHeader", resourceCulture);
            }
        }
        
        public static string DownloadingSpeedCalculation {
            get {
                return ResourceManager.GetString("DownloadingSpeedCalculation", resourceCulture);
            }
        }
        
        public static string DownloadsQueueImplemented {
            get {
                return ResourceManager.GetString("DownloadsQueueImplemented", resourceCulture);
            }
        }
        
        public static string DoYouWantToOverrideIt {
            get {
                return ResourceManager.GetString("DoYouWantToOverrideIt", resourceCulture);
            }
        }
        
        public static string EmailUs {
            get {
                return ResourceManager.GetString("EmailUs", resourceCulture);
            }
        }
        
        public static string EnterClientIPAddressHere {
            get {
                return ResourceManager.GetString("EnterClientIPAddressHere", resourceCulture);
            }
        }
        
        public static string EnterIPOrRunClient {
            get {
                return ResourceManager.GetString("EnterIPOrRunClient", resourceCulture);
            }
        }
        
        public static string Error {
            get {
                return ResourceManager.GetString("Error", resourceCulture);
            }
        }
        
        public static string EstimationTimeOfDownloading {
            get {
                return ResourceManager.GetString("EstimationTimeOfDownloading", resourceCulture);
            }
        }
        
        public static string ExtractAudio {
            get {
                return ResourceManager.GetString("ExtractAudio", resourceCulture);
            }
        }
        
        public static string FailedToConnect {
            get {
                return ResourceManager.GetString("FailedToConnect", resourceCulture);
            }
        }
        
        public static string FailedToConnectToClientWarning {
            get {
                return ResourceManager.GetString("FailedToConnectToClientWarning", resourceCulture);
            }
        }
        
        public static string Features {
            get {
                return ResourceManager.GetString("Features", resourceCulture);
            }
        }
        
        public static string Filter {
            get {
                return ResourceManager.GetString("Filter", resourceCulture);
            }
        }
        
        public static string FilterVideoAndAudio {
            get {
                return ResourceManager.GetString("FilterVideoAndAudio", resourceCulture);
            }
        }
        
        public static string FixedDailymotionVideosDownload {
            get {
                return ResourceManager.GetString("FixedDailymotionVideosDownload", resourceCulture);
            }
        }
        
        public static string FixedExceptionOnRetryCommand {
            get {
                return ResourceManager.GetString("FixedExceptionOnRetryCommand", resourceCulture);
            }
        }
        
        public static string FixedVimeoVideosDownload {
            get {
                return ResourceManager.GetString("FixedVimeoVideosDownload", resourceCulture);
            }
        }
        
        public static string FixedYouTubeVideosDownload {
            get {
                return ResourceManager.GetString("FixedYouTubeVideosDownload", resourceCulture);
            }
        }
        
        public static string General {
            get {
                return ResourceManager.GetString("General", resourceCulture);
            }
        }
        
        public static string Help {
            get {
                return ResourceManager.GetString("Help", resourceCulture);
            }
        }
        
        public static string Home {
            get {
                return ResourceManager.GetString("Home", resourceCulture);
            }
        }
        
        public static string Hours {
            get {
                return ResourceManager.GetString("Hours", resourceCulture);
            }
        }
        
        public static string IfErrorsCheckYourInternet {
            get {
                return ResourceManager.GetString("IfErrorsCheckYourInternet", resourceCulture);
            }
        }
        
        public static string ImportantNotice {
            get {
                return ResourceManager.GetString("ImportantNotice", resourceCulture);
            }
        }
        
        public static string ItemsDownloaded {
            get {
                return ResourceManager.GetString("ItemsDownloaded", resourceCulture);
            }
        }
        
        public static string MajorBugsFixed {
            get {
                return ResourceManager.GetString("MajorBugsFixed", resourceCulture);
            }
        }
        
        public static string MinorImprovements {
            get {
                return ResourceManager.GetString("MinorImprovements", resourceCulture);
            }
        }
        
        public static string Minutes {
            get {
                return ResourceManager.GetString("Minutes", resourceCulture);
            }
        }
        
        public static string More {
            get {
                return ResourceManager.GetString("More", resourceCulture);
            }
        }
        
        public static string MoveToMediaLibrary {
            get {
                return ResourceManager.GetString("MoveToMediaLibrary", resourceCulture);
            }
        }
        
        public static string Moving {
            get {
                return ResourceManager.GetString("Moving", resourceCulture);
            }
        }
        
        public static string NetworkError {
            get {
                return ResourceManager.GetString("NetworkError", resourceCulture);
            }
        }
        
        public static string NetworkErrorCheckInternetConnection {
            get {
                return ResourceManager.GetString("NetworkErrorCheckInternetConnection", resourceCulture);
            }
        }
        
        public static string NetworkErrorMessage {
            get {
                return ResourceManager.GetString("NetworkErrorMessage", resourceCulture);
            }
        }
        
        public static string NewsAndUpdates {
            get {
                return ResourceManager.GetString("NewsAndUpdates", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoImNotOldEnough {
            get {
                return ResourceManager.GetString("NoImNotOldEnough", resourceCulture);
            }
        }
        
        public static string NoInternetAccess {
            get {
                return ResourceManager.GetString("NoInternetAccess", resourceCulture);
            }
        }
        
        public static string NoNewMessages {
            get {
                return ResourceManager.GetString("NoNewMessages", resourceCulture);
            }
        }
        
        public static string NoProviderForGivenUrl {
            get {
                return ResourceManager.GetString("NoProviderForGivenUrl", resourceCulture);
            }
        }
        
        public static string NoSuitableStreamsForDownload {
            get {
                return ResourceManager.GetString("NoSuitableStreamsForDownload", resourceCulture);
            }
        }
        
        public static string NoSuitableStreamsForPlaying {
            get {
                return ResourceManager.GetString("NoSuitableStreamsForPlaying", resourceCulture);
            }
        }
        
        public static string NotEnoughFreeSpace {
            get {
                return ResourceManager.GetString("NotEnoughFreeSpace", resourceCulture);
            }
        }
        
        public static string Notifications {
            get {
                return ResourceManager.GetString("Notifications", resourceCulture);
            }
        }
        
        public static string NotSupportedNetworkWarning {
            get {
                return ResourceManager.GetString("NotSupportedNetworkWarning", resourceCulture);
            }
        }
        
        public static string OfflineMode {
            get {
                return ResourceManager.GetString("OfflineMode", resourceCulture);
            }
        }
        
        public static string OfflineModeWarning {
            get {
                return ResourceManager.GetString("OfflineModeWarning", resourceCulture);
            }
        }
        
        public static string Ok {
            get {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }
        
        public static string Ooops {
            get {
                return ResourceManager.GetString("Ooops", resourceCulture);
            }
        }
        
        public static string OpenInBrowser {
            get {
                return ResourceManager.GetString("OpenInBrowser", resourceCulture);
            }
        }
        
        public static string PasteURLHere {
            get {
                return ResourceManager.GetString("PasteURLHere", resourceCulture);
            }
        }
        
        public static string PasteYouTubeLinkHere {
            get {
                return ResourceManager.GetString("PasteYouTubeLinkHere", resourceCulture);
            }
        }
        
        public static string Pause {
            get {
                return ResourceManager.GetString("Pause", resourceCulture);
            }
        }
        
        public static string Paused {
            get {
                return ResourceManager.GetString("Paused", resourceCulture);
            }
        }
        
        public static string PauseResumeForegroundDownloads {
            get {
                return ResourceManager.GetString("PauseResumeForegroundDownloads", resourceCulture);
            }
        }
        
        public static string Play {
            get {
                return ResourceManager.GetString("Play", resourceCulture);
            }
        }
        
        public static string PlayError {
            get {
                return ResourceManager.GetString("PlayError", resourceCulture);
            }
        }
        
        public static string PleaseSupportUs {
            get {
                return ResourceManager.GetString("PleaseSupportUs", resourceCulture);
            }
        }
        
        public static string PreferredLanguage {
            get {
                return ResourceManager.GetString("PreferredLanguage", resourceCulture);
            }
        }
        
        public static string Preparing {
            get {
                return ResourceManager.GetString("Preparing", resourceCulture);
            }
        }
        
        public static string PreparingForDownloading {
            get {
                return ResourceManager.GetString("PreparingForDownloading", resourceCulture);
            }
        }
        
        public static string Queuing {
            get {
                return ResourceManager.GetString("Queuing", resourceCulture);
            }
        }
        
        public static string RateIt {
            get {
                return ResourceManager.GetString("RateIt", resourceCulture);
            }
        }
        
        public static string RegisterAtVK {
            get {
                return ResourceManager.GetString("RegisterAtVK", resourceCulture);
            }
        }
        
        public static string ReportBug {
            get {
                return ResourceManager.GetString("ReportBug", resourceCulture);
            }
        }
        
        public static string Resume {
            get {
                return ResourceManager.GetString("Resume", resourceCulture);
            }
        }
        
        public static string Retry {
            get {
                return ResourceManager.GetString("Retry", resourceCulture);
            }
        }
        
        public static string RTMPUnsupported {
            get {
                return ResourceManager.GetString("RTMPUnsupported", resourceCulture);
            }
        }
        
        public static string SavingAndPlaybackDownloaded {
            get {
                return ResourceManager.GetString("SavingAndPlaybackDownloaded", resourceCulture);
            }
        }
        
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        public static string SearchFailed {
            get {
                return ResourceManager.GetString("SearchFailed", resourceCulture);
            }
        }
        
        public static string SearchFailedWarning {
            get {
                return ResourceManager.GetString("SearchFailedWarning", resourceCulture);
            }
        }
        
        public static string SearchForAudio {
            get {
                return ResourceManager.GetString("SearchForAudio", resourceCulture);
            }
        }
        
        public static string SearchForAudio2 {
            get {
                return ResourceManager.GetString("SearchForAudio2", resourceCulture);
            }
        }
        
        public static string SearchForVideo {
            get {
                return ResourceManager.GetString("SearchForVideo", resourceCulture);
            }
        }
        
        public static string Searching {
            get {
                return ResourceManager.GetString("Searching", resourceCulture);
            }
        }
        
        public static string SearchingOnYouTube {
            get {
                return ResourceManager.GetString("SearchingOnYouTube", resourceCulture);
            }
        }
        
        public static string SearchResultFor {
            get {
                return ResourceManager.GetString("SearchResultFor", resourceCulture);
            }
        }
        
        public static string SearchTab {
            get {
                return ResourceManager.GetString("SearchTab", resourceCulture);
            }
        }
        
        public static string SearchTabNotification {
            get {
                return ResourceManager.GetString("SearchTabNotification", resourceCulture);
            }
        }
        
        public static string Seconds {
            get {
                return ResourceManager.GetString("Seconds", resourceCulture);
            }
        }
        
        public static string Select {
            get {
                return ResourceManager.GetString("Select", resourceCulture);
            }
        }
        
        public static string SelectAndDeleteMultipleVideos {
            get {
                return ResourceManager.GetString("SelectAndDeleteMultipleVideos", resourceCulture);
            }
        }
        
        public static string SendReport {
            get {
                return ResourceManager.GetString("SendReport", resourceCulture);
            }
        }
        
        public static string Settings {
            get {
                return ResourceManager.GetString("Settings", resourceCulture);
            }
        }
        
        public static string ShowSystemThread {
            get {
                return ResourceManager.GetString("ShowSystemThread", resourceCulture);
            }
        }
        
        public static string SpecifiedDownloadAlreadyExists {
            get {
                return ResourceManager.GetString("SpecifiedDownloadAlreadyExists", resourceCulture);
            }
        }
        
        public static string SpecifiedVideoNoLongerExists {
            get {
                return ResourceManager.GetString("SpecifiedVideoNoLongerExists", resourceCulture);
            }
        }
        
        public static string Stop {
            get {
                return ResourceManager.GetString("Stop", resourceCulture);
            }
        }
        
        public static string SuggestFeature {
            get {
                return ResourceManager.GetString("SuggestFeature", resourceCulture);
            }
        }
        
        public static string SupportedSites {
            get {
                return ResourceManager.GetString("SupportedSites", resourceCulture);
            }
        }
        
        public static string TheSongAlreadyInLibrary {
            get {
                return ResourceManager.GetString("TheSongAlreadyInLibrary", resourceCulture);
            }
        }
        
        public static string TimeLeft {
            get {
                return ResourceManager.GetString("TimeLeft", resourceCulture);
            }
        }
        
        public static string Tips {
            get {
                return ResourceManager.GetString("Tips", resourceCulture);
            }
        }
        
        public static string TrialPeriodExpired {
            get {
                return ResourceManager.GetString("TrialPeriodExpired", resourceCulture);
            }
        }
        
        public static string TrialPeriodExpiredMessage {
            get {
                return ResourceManager.GetString("TrialPeriodExpiredMessage", resourceCulture);
            }
        }
        
        public static string TurnOffExtendedList {
            get {
                return ResourceManager.GetString("TurnOffExtendedList", resourceCulture);
            }
        }
        
        public static string TurnOnExtendedList {
            get {
                return ResourceManager.GetString("TurnOnExtendedList", resourceCulture);
            }
        }
        
        public static string TwoBugsFixed {
            get {
                return ResourceManager.GetString("TwoBugsFixed", resourceCulture);
            }
        }
        
        public static string UnableToReceiveNotifications {
            get {
                return ResourceManager.GetString("UnableToReceiveNotifications", resourceCulture);
            }
        }
        
        public static string UnexpectedError {
            get {
                return ResourceManager.GetString("UnexpectedError", resourceCulture);
            }
        }
        
        public static string UnexpectedErrorWarning {
            get {
                return ResourceManager.GetString("UnexpectedErrorWarning", resourceCulture);
            }
        }
        
        public static string UseCorrectYouTubeLink {
            get {
                return ResourceManager.GetString("UseCorrectYouTubeLink", resourceCulture);
            }
        }
        
        public static string Version100197 {
            get {
                return ResourceManager.GetString("Version100197", resourceCulture);
            }
        }
        
        public static string Version100223 {
            get {
                return ResourceManager.GetString("Version100223", resourceCulture);
            }
        }
        
        public static string Version103266 {
            get {
                return ResourceManager.GetString("Version103266", resourceCulture);
            }
        }
        
        public static string Version105295 {
            get {
                return ResourceManager.GetString("Version105295", resourceCulture);
            }
        }
        
        public static string Version105296 {
            get {
                return ResourceManager.GetString("Version105296", resourceCulture);
            }
        }
        
        public static string Version108371 {
            get {
                return ResourceManager.GetString("Version108371", resourceCulture);
            }
        }
        
        public static string Version110413RC {
            get {
                return ResourceManager.GetString("Version110413RC", resourceCulture);
            }
        }
        
        public static string Version110422 {
            get {
                return ResourceManager.GetString("Version110422", resourceCulture);
            }
        }
        
        public static string Version111442 {
            get {
                return ResourceManager.GetString("Version111442", resourceCulture);
            }
        }
        
        public static string Version113493 {
            get {
                return ResourceManager.GetString("Version113493", resourceCulture);
            }
        }
        
        public static string Version114560 {
            get {
                return ResourceManager.GetString("Version114560", resourceCulture);
            }
        }
        
        public static string Version114606 {
            get {
                return ResourceManager.GetString("Version114606", resourceCulture);
            }
        }
        
        public static string Video {
            get {
                return ResourceManager.GetString("Video", resourceCulture);
            }
        }
        
        public static string VideosTotalSize {
            get {
                return ResourceManager.GetString("VideosTotalSize", resourceCulture);
            }
        }
        
        public static string Waiting {
            get {
                return ResourceManager.GetString("Waiting", resourceCulture);
            }
        }
        
        public static string WaitingForExternalPower {
            get {
                return ResourceManager.GetString("WaitingForExternalPower", resourceCulture);
            }
        }
        
        public static string WaitingForSupportedNetwork {
            get {
                return ResourceManager.GetString("WaitingForSupportedNetwork", resourceCulture);
            }
        }
        
        public static string WaitingForWiFi {
            get {
                return ResourceManager.GetString("WaitingForWiFi", resourceCulture);
            }
        }
        
        public static string WatchFoundYouTubeVideosOnline {
            get {
                return ResourceManager.GetString("WatchFoundYouTubeVideosOnline", resourceCulture);
            }
        }
        
        public static string WatchOnline {
            get {
                return ResourceManager.GetString("WatchOnline", resourceCulture);
            }
        }
        
        public static string WeTryingToUseSecondSolution {
            get {
                return ResourceManager.GetString("WeTryingToUseSecondSolution", resourceCulture);
            }
        }
        
        public static string WhatOptionsInContextMenu {
            get {
                return ResourceManager.GetString("WhatOptionsInContextMenu", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
        
        public static string YesImOldEnough {
            get {
                return ResourceManager.GetString("YesImOldEnough", resourceCulture);
            }
        }
        
        public static string YouTubeAudio {
            get {
                return ResourceManager.GetString("YouTubeAudio", resourceCulture);
            }
        }
        
        public static string YouTubeAudioDownload {
            get {
                return ResourceManager.GetString("YouTubeAudioDownload", resourceCulture);
            }
        }
    }
}
