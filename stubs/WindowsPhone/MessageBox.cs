// Stand-in for the Windows Phone platform: System.Windows.MessageBox, asked through the host hook.
using System;
using WindowsPhone;

namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK = 0
    }

    public static class MessageBox
    {
        /// <summary>Asked as the XNA message box is: the answer is a button's text or index; none (back) is None.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            string[] choices = { "OK" };
            string answer = Host.Ask("message", string.IsNullOrEmpty(caption) ? messageBoxText : caption + ": " + messageBoxText, choices);
            int index = Array.IndexOf(choices, answer);
            if (index < 0 && !(int.TryParse(answer, out index) && index >= 0 && index < choices.Length))
            {
                return MessageBoxResult.None;
            }
            return MessageBoxResult.OK;
        }
    }
}
