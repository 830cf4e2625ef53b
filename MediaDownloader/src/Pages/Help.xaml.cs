/*
 * Help page whose one handler lets the user send themselves a download link by email.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using MediaDownloader.Localization;
using System.Windows;

namespace MediaDownloader.Pages
{
    public partial class Help : PhoneApplicationPage
    {
        public Help()
        {
            InitializeComponent();
        }

        private void SendLinkToPCClient_OnClick(object sender, RoutedEventArgs e)
        {
            // The subject and body come from the localized Help resources. Show opens the phone's
            // email composer already filled in, and the user still picks the recipient and sends.
            var emailComposeTask = new EmailComposeTask
            {
                Subject = MediaDownloader.Localization.Help.MDPCClientDownloadLinkSubject,
                Body = MediaDownloader.Localization.Help.MDPCClientDownloadLink
            };
            emailComposeTask.Show();
        }
    }
}
