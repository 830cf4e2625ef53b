// Stand-in for the phone itself, the start: runs the Services stand-in, starts the app and runs its UI
// thread; a reader thread queues each typed line to it, or hands the line to the question that is open.
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Services;
using WindowsPhone;

namespace PhoneHost
{
    public static class Program
    {
        private static readonly object Sync = new object();

        private static readonly object OneQuestion = new object();

        private static bool _asking;

        private static string _answer;

        public static void Main()
        {
            Host.Output = Console.WriteLine;
            Host.AnswerSource = Ask;
            // Media comes at 20 KB/s, so a download is seen under way.
            ServicesProxy.MediaBytesPerSecond = 20000;
            using (ServicesProxy.Start())
            {
                Dispatcher dispatcher = Deployment.Current.Dispatcher;
                var stop = new CancellationTokenSource();
                new Thread(() => Read(dispatcher, stop)) { IsBackground = true, Name = "Input" }.Start();
                Console.WriteLine("Media Downloader on the phone stand-in ('help' lists the commands)");
                dispatcher.Run(stop.Token);
            }
        }

        /// <summary>Waits for the next typed line, the answer to the question shown (one question at a time).</summary>
        private static string Ask(string question)
        {
            lock (OneQuestion)
            {
                lock (Sync)
                {
                    _asking = true;
                    while (_asking)
                    {
                        Monitor.Wait(Sync);
                    }
                    return _answer;
                }
            }
        }

        private static bool Asking
        {
            get
            {
                lock (Sync)
                {
                    return _asking;
                }
            }
        }

        private static void Read(Dispatcher dispatcher, CancellationTokenSource stop)
        {
            RunAndSettle(dispatcher, Phone.Start);
            string line;
            while (!Phone.IsClosed && (line = Console.ReadLine()) != null)
            {
                bool answered;
                lock (Sync)
                {
                    answered = _asking;
                    _answer = line;
                    _asking = false;
                    Monitor.PulseAll(Sync);
                }
                string typed = line;
                RunAndSettle(dispatcher, answered ? (Action)(() => { }) : () => Phone.Execute(typed));
            }
            // The input ended: the app is closed as the back key on its first page would.
            if (!Phone.IsClosed)
            {
                RunAndSettle(dispatcher, Phone.Close);
            }
            stop.Cancel();
        }

        /// <summary>
        /// Runs the action on the UI thread and waits until it is done and the app has shown nothing
        /// for half a second, or asks something: so a line typed ahead answers what the line before opened.
        /// </summary>
        private static void RunAndSettle(Dispatcher dispatcher, Action action)
        {
            var done = new ManualResetEventSlim();
            dispatcher.BeginInvoke(() =>
            {
                try
                {
                    action();
                }
                finally
                {
                    done.Set();
                }
            });
            int shown = -1;
            var quiet = Stopwatch.StartNew();
            while (!Asking && (!done.IsSet || quiet.ElapsedMilliseconds < 500))
            {
                if (Host.Shown.Count != shown)
                {
                    shown = Host.Shown.Count;
                    quiet.Restart();
                }
                Thread.Sleep(20);
            }
        }
    }
}
