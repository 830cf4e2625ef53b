using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using WindowsPhone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MediaDownloader.Tests
{
    /// <summary>Each test gets an empty isolated store, an empty host hook and an empty UI queue.</summary>
    public abstract class PhoneTest : IDisposable
    {
        protected PhoneTest()
        {
            IsolatedStorageFile.Root = Path.Combine(Path.GetTempPath(), "md-tests", Guid.NewGuid().ToString("N"));
            Host.Reset();
            Deployment.Current.Dispatcher.RunPending();
        }

        /// <summary>Runs the UI queue until the condition holds; fails after thirty seconds.</summary>
        protected static void RunUntil(Func<bool> condition)
        {
            Assert.True(Deployment.Current.Dispatcher.RunUntil(condition, TimeSpan.FromSeconds(30)), "timed out");
        }

        public virtual void Dispose()
        {
            Host.Reset();
            try
            {
                Directory.Delete(IsolatedStorageFile.Root, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
