/*
 * Declares a view model with no state or behaviour beyond MediaDownloaderViewModelBase; its
 * constructor does nothing.
 */
using System.Windows;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Tasks;
using MediaDownloader.Debug;
using MediaDownloader.Messages;
using GalaSoft.MvvmLight.Threading;
using System.IO.IsolatedStorage;
using MediaDownloader.Application;

namespace MediaDownloader.ViewModel
{
	public class DeveloperModeViewModel : MediaDownloaderViewModelBase
	{

		public DeveloperModeViewModel()
		{
		}
	}
}
