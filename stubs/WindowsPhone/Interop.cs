// Stand-in for the Windows Phone platform: Application.Host, the plug-in's settings (nothing is drawn).
namespace System.Windows.Interop
{
    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }

    public class SilverlightHost
    {
        private readonly Settings _settings = new Settings();

        public Settings Settings
        {
            get { return _settings; }
        }
    }
}
