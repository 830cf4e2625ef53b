// Stand-in for the Windows Phone platform: Microsoft.Phone.Shell's PhoneApplicationService, the
// application's lifetime events, which the host raises as the phone would.
using System;

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public sealed class LaunchingEventArgs : EventArgs
    {
    }

    public sealed class ActivatedEventArgs : EventArgs
    {
        public ActivatedEventArgs(bool isApplicationInstancePreserved)
        {
            IsApplicationInstancePreserved = isApplicationInstancePreserved;
        }

        /// <summary>True on a return from dormancy, false after tombstoning.</summary>
        public bool IsApplicationInstancePreserved { get; private set; }
    }

    public sealed class DeactivatedEventArgs : EventArgs
    {
    }

    public sealed class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
            UserIdleDetectionMode = IdleDetectionMode.Enabled;
            ApplicationIdleDetectionMode = IdleDetectionMode.Enabled;
        }

        /// <summary>The service of the running application (the last one created).</summary>
        public static PhoneApplicationService Current { get; private set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }

        /// <summary>The host starts the application.</summary>
        public void RaiseLaunching()
        {
            var handler = Launching;
            if (handler != null)
            {
                handler(this, new LaunchingEventArgs());
            }
        }

        /// <summary>The host brings the application back (preserved: it was dormant).</summary>
        public void RaiseActivated(bool isApplicationInstancePreserved)
        {
            var handler = Activated;
            if (handler != null)
            {
                handler(this, new ActivatedEventArgs(isApplicationInstancePreserved));
            }
        }

        /// <summary>The host sends the application to the background.</summary>
        public void RaiseDeactivated()
        {
            var handler = Deactivated;
            if (handler != null)
            {
                handler(this, new DeactivatedEventArgs());
            }
        }

        /// <summary>The host closes the application (back from its first page).</summary>
        public void RaiseClosing()
        {
            var handler = Closing;
            if (handler != null)
            {
                handler(this, new ClosingEventArgs());
            }
        }
    }
}
