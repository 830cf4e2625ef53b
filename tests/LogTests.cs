/*
 * Checks the error log text: Log.Error appends entries that GetErrorLog returns in order, and
 * FormatException lays out the message, the data and the exception type.
 */
using System;
using MediaDownloader.Debug;
using Xunit;

namespace MediaDownloader.Tests
{
    public class LogTests : PhoneTest
    {
        [Fact]
        public void ErrorsAreAppendedToTheLogWithTheirDataAndStack()
        {
            Assert.Equal(string.Empty, Log.GetErrorLog());

            var exception = Throw();
            exception.Data["Url"] = "http://example.com/a.mp3";
            Log.Error(exception);
            Log.Error("second entry");

            string log = Log.GetErrorLog();
            // Each entry opens with its time, followed by three spaces and the message, so the
            // text before the message must parse as a recent time.
            DateTime logged = DateTime.Parse(log.Substring(0, log.IndexOf("   download failed")));
            Assert.True(DateTime.Now - logged < TimeSpan.FromMinutes(1));
            Assert.Contains("   download failed" + Environment.NewLine + "Url:   http://example.com/a.mp3" + Environment.NewLine + "System.InvalidOperationException", log);
            Assert.Contains(nameof(Throw), log);
            // A plain string entry is written on its own line after a line break.
            Assert.EndsWith(Environment.NewLine + "second entry" + Environment.NewLine, log);
        }

        [Fact]
        public void FormatExceptionWithoutDataSaysSo()
        {
            string text = Log.FormatException(new ArgumentException("bad"));

            Assert.Contains("   bad" + Environment.NewLine + "No additional exception info" + Environment.NewLine + "System.ArgumentException" + Environment.NewLine, text);
        }

        /// <summary>
        /// Throwing and catching gives the exception a stack trace, which the log must contain by
        /// this method's name.
        /// </summary>
        private static InvalidOperationException Throw()
        {
            try
            {
                throw new InvalidOperationException("download failed");
            }
            catch (InvalidOperationException ex)
            {
                return ex;
            }
        }
    }
}
