// Stand-in for the phone build of the Coding4Fun toolkit: ToastPrompt shows its text through the
// host hook; InputPrompt asks the host and completes with the typed text (none: cancelled).
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using WindowsPhone;

namespace Coding4Fun.Phone.Controls
{
    public enum PopUpResult
    {
    }

    public class PopUpEventArgs<T, TPopUpResult> : EventArgs
    {
        public T Result { get; set; }
    }

    public class ToastPrompt
    {
        private DispatcherTimer _timer;

        public string Title { get; set; }

        public string Message { get; set; }

        public TextWrapping TextWrapping { get; set; }

        public int MillisecondsUntilHidden { get; set; }

        public bool IsOpen { get; private set; }

        /// <summary>Shows the toast; it hides itself after MillisecondsUntilHidden (when set).</summary>
        public void Show()
        {
            IsOpen = true;
            Host.Show("toast", string.IsNullOrEmpty(Title) ? Message : Title + ": " + Message);
            if (MillisecondsUntilHidden > 0)
            {
                _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(MillisecondsUntilHidden) };
                _timer.Tick += (sender, e) => Hide();
                _timer.Start();
            }
        }

        public void Hide()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
            IsOpen = false;
        }
    }

    public class InputPrompt
    {
        public string Title { get; set; }

        /// <summary>The text the field starts with.</summary>
        public string Value { get; set; }

        public bool IsCancelVisible { get; set; }

        public InputScope InputScope { get; set; }

        public event EventHandler<PopUpEventArgs<string, PopUpResult>> Completed;

        /// <summary>
        /// Asks the host; the answer is the field's final text. Completed follows on the UI thread.
        /// </summary>
        public void Show()
        {
            string answer = Host.Ask("input", Title + " (value: " + Value + ")");
            var args = new PopUpEventArgs<string, PopUpResult>
            {
                Result = answer
            };
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var handler = Completed;
                if (handler != null)
                {
                    handler(this, args);
                }
            });
        }
    }
}
