/*
 * Phone page code-behind whose constructor just loads the XAML-defined components.
 */
using Microsoft.Phone.Controls;

namespace MediaDownloader.Pages
{
    public partial class Settings : PhoneApplicationPage
    {
        public Settings()
        {
            InitializeComponent();
        }
    }
}
