/*
 * Code-behind for the About page, which only loads its XAML markup.
 */
using Microsoft.Phone.Controls;

namespace MediaDownloader.Pages
{
	public partial class About : PhoneApplicationPage
	{
		public About()
		{
			InitializeComponent();
		}
	}
}
