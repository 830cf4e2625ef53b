// Stand-in for the Windows Phone platform: System.Windows.MessageBox, asked through the host hook.
using System;
using WindowsPhone;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0,
        OKCancel = 1
    }

    public static class MessageBox
    {
        /// <summary>The answer "Cancel" (any case) is Cancel, no answer (back) None, any other OK.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            string text = string.IsNullOrEmpty(caption) ? messageBoxText : caption + ": " + messageBoxText;
            string answer = button == MessageBoxButton.OKCancel
                ? Host.Ask("MessageBox", text, "OK", "Cancel")
                : Host.Ask("MessageBox", text, "OK");
            if (answer == null)
            {
                return MessageBoxResult.None;
            }
            return string.Equals(answer.Trim(), "Cancel", StringComparison.OrdinalIgnoreCase) ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        }
    }
}
