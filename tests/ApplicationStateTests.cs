/*
 * Checks the application state manager through a counting IPreservable. The first test shows four
 * things about restores. Restoring after a previous exit is deferred to the dispatcher and runs
 * once per object, however often it is requested. It also reaches objects added before the
 * dispatcher runs. A tombstone restore reaches only objects marked Activated. The second test
 * shows that saving calls only registered objects whose NeedToSerialize is set.
 */
using System;
using MediaDownloader.Application;
using System.Windows;
using Xunit;

namespace MediaDownloader.Tests
{
    public class ApplicationStateTests : PhoneTest
    {
        /// <summary>
        /// Counts the manager's calls instead of holding real state; the add and remove hooks do
        /// nothing, so registration goes only through the manager.
        /// </summary>
        private class Preservable : IPreservable
        {
            public int Restored;
            public int Saved;

            public bool NeedToSerialize { get; set; }

            public RestoreType RestoreAppliesToAction { get; set; }

            public void AddToStateManager()
            {
            }

            public void RemoveFromStateManager()
            {
            }

            public void RestoreState()
            {
                Restored++;
            }

            public void SaveState()
            {
                Saved++;
            }
        }

        [Fact]
        public void StartRestoresEveryObjectOnceAndDormancyReturnOnlyActivatedOnes()
        {
            var manager = new ApplicationStateManager();
            var activity = new Preservable { RestoreAppliesToAction = RestoreType.Activated };
            var downloaded = new Preservable { RestoreAppliesToAction = RestoreType.OnContinue };
            manager.AddObject(activity);
            manager.AddObject(downloaded);
            Assert.Equal(0, activity.Restored);

            // Two requests before the dispatcher runs still give one restore each, as the later
            // asserts show; nothing is restored yet because the work waits on the dispatcher.
            manager.Restore(RestoreType.PreviouslyExited);
            manager.Restore(RestoreType.PreviouslyExited);
            var home = new Preservable { RestoreAppliesToAction = RestoreType.Undefined };
            // Added after the restore was requested but before the dispatcher ran, so the pending
            // restore still reaches it.
            manager.AddObject(home);
            Assert.Equal(0, home.Restored);
            Deployment.Current.Dispatcher.RunPending();
            Assert.Equal(new[] { 1, 1, 1 }, new[] { activity.Restored, downloaded.Restored, home.Restored });

            // Only the Activated object rises from 1 to 2, and this restore needs no dispatcher
            // run.
            manager.Restore(RestoreType.Tombstoned);
            Assert.Equal(new[] { 2, 1, 1 }, new[] { activity.Restored, downloaded.Restored, home.Restored });
        }

        [Fact]
        public void SaveSavesOnlyObjectsThatNeedIt()
        {
            var manager = new ApplicationStateManager();
            var activity = new Preservable { NeedToSerialize = true };
            var downloaded = new Preservable { NeedToSerialize = false };
            var removed = new Preservable { NeedToSerialize = true };
            manager.AddObject(activity);
            manager.AddObject(downloaded);
            manager.AddObject(removed);
            // Removed before saving, so its NeedToSerialize of true must not make it count.
            manager.RemoveObject(removed);

            manager.Save();

            Assert.Equal(new[] { 1, 0, 0 }, new[] { activity.Saved, downloaded.Saved, removed.Saved });
        }
    }
}
