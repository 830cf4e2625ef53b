// Stand-in for the Windows Phone platform: XNA's Guide message box. The box is asked through the host
// hook off the UI thread, as the phone shows it; the answer (a button's text or its index from 0) comes
// back through the callback.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WindowsPhone;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        private static int _visible;

        public static bool IsVisible
        {
            get { return _visible > 0; }
        }

        private sealed class MessageBoxAsyncResult : IAsyncResult
        {
            public int? Button;

            public object AsyncState { get; set; }

            public WaitHandle AsyncWaitHandle
            {
                get { return null; }
            }

            public bool CompletedSynchronously
            {
                get { return false; }
            }

            public bool IsCompleted { get; set; }
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            string[] choices = buttons.ToArray();
            var result = new MessageBoxAsyncResult { AsyncState = state };
            Interlocked.Increment(ref _visible);
            Task.Run(() =>
            {
                string answer = Host.Ask("message", title + ": " + text, choices);
                int index = Array.IndexOf(choices, answer);
                result.Button = index >= 0 ? index : int.TryParse(answer, out index) && index >= 0 && index < choices.Length ? index : (int?)null;
                result.IsCompleted = true;
                Interlocked.Decrement(ref _visible);
                if (callback != null)
                {
                    callback(result);
                }
            });
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((MessageBoxAsyncResult)result).Button;
        }
    }
}
