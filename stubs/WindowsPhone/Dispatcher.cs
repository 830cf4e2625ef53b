// Stand-in for the Windows Phone platform: the one UI thread. BeginInvoke queues work to it; the
// thread that runs the queue (the host's loop, or a test calling RunPending/RunUntil) is the UI thread.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        /// <summary>
        /// Returns nothing, where the platform's BeginInvoke returns a DispatcherOperation. A
        /// queued action runs only once some thread calls RunPending, RunUntil or Run, and the
        /// platform's Dispatcher has none of these three methods.
        /// </summary>
        public void BeginInvoke(Action action)
        {
            _queue.Add(action);
        }

        /// <summary>Runs what is queued now on the calling thread; returns how many ran.</summary>
        public int RunPending()
        {
            int count = 0;
            Action action;
            while (_queue.TryTake(out action))
            {
                Execute(action);
                count++;
            }
            return count;
        }

        /// <summary>Runs queued work as it comes until the condition holds or the time is up; true if it holds.</summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var watch = Stopwatch.StartNew();
            while (true)
            {
                RunPending();
                if (condition())
                {
                    return true;
                }
                TimeSpan left = timeout - watch.Elapsed;
                if (left <= TimeSpan.Zero)
                {
                    return false;
                }
                Action action;
                if (_queue.TryTake(out action, left < TimeSpan.FromMilliseconds(50) ? left : TimeSpan.FromMilliseconds(50)))
                {
                    Execute(action);
                }
            }
        }

        /// <summary>The host's loop: runs queued work until cancelled.</summary>
        public void Run(CancellationToken cancellation)
        {
            try
            {
                foreach (Action action in _queue.GetConsumingEnumerable(cancellation))
                {
                    Execute(action);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                if (!Application.RaiseUnhandledException(ex))
                {
                    throw;
                }
            }
        }
    }

    public class DispatcherTimer
    {
        private Timer _timer;

        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get { return _timer != null; }
            set
            {
                if (value)
                {
                    Start();
                }
                else
                {
                    Stop();
                }
            }
        }

        public void Start()
        {
            if (_timer != null)
            {
                return;
            }
            Dispatcher dispatcher = Deployment.Current.Dispatcher;
            long period = Math.Max(1, (long)Interval.TotalMilliseconds);
            Timer timer = null;
            timer = new Timer(state => dispatcher.BeginInvoke(() =>
                {
                    EventHandler tick = Tick;
                    if (_timer == timer && tick != null)
                    {
                        tick(this, EventArgs.Empty);
                    }
                }), null, period, period);
            _timer = timer;
        }

        public void Stop()
        {
            Timer timer = _timer;
            _timer = null;
            if (timer != null)
            {
                timer.Dispose();
            }
        }
    }
}

namespace System.Windows
{
    using System.Windows.Threading;

    public class Deployment
    {
        private static readonly Deployment CurrentDeployment = new Deployment();

        private readonly Dispatcher _dispatcher = new Dispatcher();

        public static Deployment Current
        {
            get { return CurrentDeployment; }
        }

        public Dispatcher Dispatcher
        {
            get { return _dispatcher; }
        }
    }
}

namespace GalaSoft.MvvmLight.Threading
{
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>MvvmLight's phone DispatcherHelper over the stand-in's UI dispatcher.</summary>
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        public static void Initialize()
        {
            if (UIDispatcher == null)
            {
                UIDispatcher = Deployment.Current.Dispatcher;
            }
        }
    }
}
