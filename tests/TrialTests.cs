/*
 * Checks that the trial time query sends this device's ID to the licence server and parses its
 * plain-text reply into a TimeSpan, with the server handler swapped out for the duration of the
 * call.
 */
using System;
using MediaDownloader.Application;
using Services;
using Xunit;

namespace MediaDownloader.Tests
{
    public class TrialTests : PhoneTest, IClassFixture<ServicesFixture>
    {
        public TrialTests(ServicesFixture services)
        {
        }

        private TimeSpan QueryTrialTimeLeft()
        {
            TimeSpan? timeLeft = null;
            // The query reports through a callback, so the nullable stays empty until it fires and
            // RunUntil pumps until then.
            LicenseHelper.QueryTrialTimeLeft(DeviceHelper.DeviceID, DeviceHelper.DeviceName, DeviceHelper.DeviceManufacturer, t => timeLeft = t);
            RunUntil(() => timeLeft.HasValue);
            return timeLeft.Value;
        }

        [Fact]
        public void TrialTimeLeftIsReadFromTheServersAnswerForThisDevice()
        {
            string device = null;
            ServicesFixture.WhileReplaced(LicenceServer.Host, server => request =>
                {
                    device = request.Query("device");
                    // "1.12:00:00" reads as one day and twelve hours, which the assertion below
                    // expects as 36 hours.
                    return ServiceResponse.Text("1.12:00:00");
                },
                () => Assert.Equal(TimeSpan.FromHours(36), QueryTrialTimeLeft()));
            // The device parameter is recorded inside the handler and checked after the
            // replacement ends.
            Assert.Equal(DeviceHelper.DeviceID, device);
        }
    }
}
