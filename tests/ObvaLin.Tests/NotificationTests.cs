/*
 * Tests the notification manager's scheduling against the Java-side manager's list of scheduled
 * notifications. Each test resets the engine host and points its data folder at a new temp
 * directory, and the host is reset again on dispose, so registered types and schedules do not
 * carry over between tests. The cases cover keeping a scheduled notification until all are
 * cancelled, cancelling a type registered after an earlier cancel, and refusing an unregistered
 * type.
 */
using System;
using System.IO;
using System.Linq;
using RalteNex.Notifications;
using UnityEngine;
using Xunit;
using JavaNotifications = com.belsafen.tech.notifications.NotificationManager;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class NotificationTests : IDisposable
    {
        public NotificationTests()
        {
            EngineHost.Reset();
            EngineHost.DataFolder = Directory.CreateTempSubdirectory("obvalin-notifications-").FullName;
        }

        public void Dispose()
        {
            EngineHost.Reset();
        }

        static bool IsScheduled(string message)
        {
            // Notifications are matched by message text, so each test uses its own distinct
            // message.
            return JavaNotifications.Scheduled.Any(n => n.message == message);
        }

        [Fact]
        public void AScheduledNotificationIsKeptUntilAllAreCancelled()
        {
            NotificationManager.current.RegisterNotifications(1, 2);
            NotificationManager.current.ScheduleLocalNotification(DateTime.Now.AddHours(1), 2, "test: kept");
            Assert.True(IsScheduled("test: kept"));
            NotificationManager.current.CancelAllLocalNotifications();
            Assert.False(IsScheduled("test: kept"));
        }

        [Fact]
        public void CancellingAllAlsoCancelsATypeRegisteredAfterAnEarlierCancel()
        {
            NotificationManager.current.RegisterNotifications(1);
            NotificationManager.current.CancelAllLocalNotifications();
            NotificationManager.current.RegisterNotifications(2);
            NotificationManager.current.ScheduleLocalNotification(DateTime.Now.AddHours(1), 2, "test: registered later");
            NotificationManager.current.CancelAllLocalNotifications();
            Assert.False(IsScheduled("test: registered later"));
        }

        [Fact]
        public void ANotificationOfAnUnregisteredTypeIsNotScheduled()
        {
            NotificationManager.current.RegisterNotifications(1);
            NotificationManager.current.ScheduleLocalNotification(DateTime.Now.AddHours(1), 3, "test: unregistered");
            Assert.False(IsScheduled("test: unregistered"));
        }
    }
}
