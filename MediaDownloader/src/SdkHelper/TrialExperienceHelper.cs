/*
 * Caches whether the app runs under a trial license and tells subscribers each time that cache is
 * refreshed. The static constructor fills the cache on first use. RefreshCache, or Refresh, reads
 * LicenseInformation again and then raises LicenseChanged every time, even when the value has not
 * changed. The event's add and remove accessors update the shared delegate field without locks.
 * LicenseMode, IsFull and IsTrial all come from the one cached flag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;

namespace SdkHelper
{
    public static class TrialExperienceHelper
    {
        #region Cache

        private static Boolean _isTrialCache;

        static TrialExperienceHelper()
        {
            // This runs before any member is first used, so LicenseMode is valid without an
            // explicit refresh; no handler can be subscribed yet, so this first raise reaches
            // nobody.
            RefreshCache();
        }

        #endregion Cache

        #region Events

        public delegate void LicenseChangedEventHandler();

        private static LicenseChangedEventHandler LicenseChangedEvent;

        public static event LicenseChangedEventHandler LicenseChanged
        {
            // Subscribing without a lock combines the new handler with the current delegate, then
            // publishes the result only if no other thread changed the field meanwhile, and
            // retries otherwise. Because delegates are immutable, each attempt builds a new one.
            add
            {
                LicenseChangedEventHandler oldHandler;
                LicenseChangedEventHandler currentHandler = LicenseChangedEvent;
                do
                {
                    oldHandler = currentHandler;
                    LicenseChangedEventHandler newHandler = (LicenseChangedEventHandler)Delegate.Combine(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange<LicenseChangedEventHandler>(ref LicenseChangedEvent, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
            remove
            {
                LicenseChangedEventHandler oldHandler;
                LicenseChangedEventHandler currentHandler = LicenseChangedEvent;
                do
                {
                    oldHandler = currentHandler;
                    LicenseChangedEventHandler newHandler = (LicenseChangedEventHandler)Delegate.Remove(oldHandler, value);
                    currentHandler = System.Threading.Interlocked.CompareExchange<LicenseChangedEventHandler>(ref LicenseChangedEvent, newHandler, oldHandler);
                } while (currentHandler != oldHandler);
            }
        }

        #endregion Events

        #region Common Properties

        public enum LicenseModes
        {
            Full,
            MissingOrRevoked,
            Trial
        }

        /// <summary>
        /// A true cached flag gives Trial and a false one gives Full.
        /// </summary>
        public static LicenseModes LicenseMode
        {
            get
            {
                return _isTrialCache ? LicenseModes.Trial : LicenseModes.Full;
            }
        }

        public static Boolean IsFull
        {
            get { return LicenseMode == LicenseModes.Full; }
        }

        public static Boolean IsTrial
        {
            get { return LicenseMode == LicenseModes.Trial; }
        }

        #endregion Common Properties

        #region Static Methods

        /// <summary>
        /// Opens the store detail page for applications. No content identifier is set, so the task
        /// targets the current app.
        /// </summary>
        public static void Buy()
        {
            MarketplaceDetailTask marketPlaceDetailTask = new MarketplaceDetailTask()
            {
                ContentType = MarketplaceContentType.Applications
            };
            marketPlaceDetailTask.Show();
        }

        public static void RefreshCache()
        {
            LicenseInformation license = new LicenseInformation();
            _isTrialCache = license.IsTrial();

            RaiseLicenseChanged();
        }

        public static void Refresh()
        {
            RefreshCache();
        }

        /// <summary>
        /// With no subscribers the field is null and nothing is raised; any handlers run on the
        /// thread that called Refresh.
        /// </summary>
        private static void RaiseLicenseChanged()
        {
            if (LicenseChangedEvent != null)
            {
                LicenseChangedEvent();
            }
        }

        #endregion Static Methods
    }
}
