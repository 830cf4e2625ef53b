/*
 * Holds the main pivot's state: the selected index, a busy flag other view models toggle, and the
 * forwarding of pivot selection changes. Selection changes deactivate the page view model that was
 * left and activate the one entered. On first start, a one-time tip is shown per tab.
 */
using System.Windows;
using System.Windows.Controls;

using Coding4Fun.Phone.Controls;

using GalaSoft.MvvmLight.Command;

using Microsoft.Phone.Controls;

using MediaDownloader.Localization;

namespace MediaDownloader.ViewModel
{
	public class MainViewModel : MediaDownloaderViewModelBase
	{
		private int _pivotSelectedIndex;
		/// <summary>
		/// The setter raises its change notification and checks for a first-start tip even when the
		/// same index is assigned again.
		/// </summary>
		public int PivotSelectedIndex
		{
			get { return _pivotSelectedIndex; }
			set
			{
				_pivotSelectedIndex = value;
				RaisePropertyChanged("PivotSelectedIndex");

				if (ViewModelLocator.ApplicationStatic.IsFirstStart)
				{
					InformUserAboutFunctionalityAtFirstStart();
				}
			}
		}

		private bool _isBusy;
		public bool IsBusy
		{
			get { return _isBusy; }
			set
			{
				_isBusy = value;
				RaisePropertyChanged("IsBusy");
			}
		}

		/// <summary>
		/// These flags live only as long as this instance, so each tip appears at most once per
		/// instance.
		/// </summary>
		private bool _activityTipShowed;
		private bool _downloadedTipShowed;
		private bool _searchTipShowed;

		/// <summary>
		/// Kept so an open tip can be hidden before the next one is shown, leaving one tip visible
		/// at a time.
		/// </summary>
		private ToastPrompt _toastStartupTip;

		public MainViewModel()
		{
		}

		private RelayCommand<SelectionChangedEventArgs> _pivotItemSelectionChangedCommand;
		public RelayCommand<SelectionChangedEventArgs> PivotItemSelectionChangedCommand
		{
			get
			{
				return _pivotItemSelectionChangedCommand ?? (_pivotItemSelectionChangedCommand = 
					new RelayCommand<SelectionChangedEventArgs>(OnPivotItemSelectionChanged));
			}
		}

		private void OnPivotItemSelectionChanged(SelectionChangedEventArgs e)
		{
			// One item is added per change, and one removed but for the first selection, which the
			// pivot reports when the page loads.
			MediaDownloaderViewModelBase viewModelRemovedItem = e.RemovedItems.Count == 0 ? null :
				(MediaDownloaderViewModelBase)((PivotItem)e.RemovedItems[0]).DataContext;

			// Assumes one added item whose DataContext is a MediaDownloaderViewModelBase; any
			// other context makes the cast throw.
			MediaDownloaderViewModelBase viewModelAddedItem =
				(MediaDownloaderViewModelBase)((PivotItem)e.AddedItems[0]).DataContext;

			// The old page is deactivated before the new one is activated.
			if (viewModelRemovedItem != null)
				viewModelRemovedItem.OnDeactive();
			viewModelAddedItem.OnActive();			
		}

		/// <summary>
		/// Index 0 has no tip. Indexes 1, 2 and 3 show the activity, downloaded and search tips,
		/// each for 12 seconds and only once.
		/// </summary>
		private void InformUserAboutFunctionalityAtFirstStart()
		{
			switch(PivotSelectedIndex)
			{
				case 1:

					if (_activityTipShowed)
						return;

					if (_toastStartupTip != null && _toastStartupTip.IsOpen)
						_toastStartupTip.Hide();

					_toastStartupTip = new ToastPrompt
					{
						Title = Strings.ActivityTab,
						Message = Strings.ActivityTabNotification,
						TextWrapping = TextWrapping.Wrap,
						MillisecondsUntilHidden = 12000
					};
					_toastStartupTip.Show();

					_activityTipShowed = true;
					break;

				case 2:

					if (_downloadedTipShowed)
						return;

					if (_toastStartupTip != null && _toastStartupTip.IsOpen)
						_toastStartupTip.Hide();

					_toastStartupTip = new ToastPrompt
					{
						Title = Strings.DownloadedTab,
						Message = Strings.DownloadedTabNotification,
						TextWrapping = TextWrapping.Wrap,
						MillisecondsUntilHidden = 12000
					};
					_toastStartupTip.Show();

					_downloadedTipShowed = true;
					break;

				case 3:

					if (_searchTipShowed)
						return;

					if (_toastStartupTip != null && _toastStartupTip.IsOpen)
						_toastStartupTip.Hide();

					_toastStartupTip = new ToastPrompt
					{
						Title = Strings.SearchTab,
						Message = Strings.SearchTabNotification,
						TextWrapping = TextWrapping.Wrap,
						MillisecondsUntilHidden = 12000
					};
					_toastStartupTip.Show();

					_searchTipShowed = true;
					break;
			}
		}
	}
}
