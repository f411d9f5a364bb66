/*
 * Tests the supporting pieces. These are the Logger file (append, roll-over to .bak, clearing),
 * message codes and texts shared by MM and QBWCCommon.MM, and how EventManager status levels
 * arrive at subscribers. It also covers UtilityManager helpers, XMLHandlerFactory, and how
 * RegistryManager lists applications and their scheduled next runs. Registry tests create
 * Guid-named keys and delete them, or restore the notification flag, in finally blocks.
 */
using System;
using System.ComponentModel;
using System.IO;
using Microsoft.Win32;
using QBWebConnector;
using Xunit;

namespace QBWebConnector.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void LoggerAppendsClearsAndRollsOver()
        {
            Logger log = Logger.getLogger();
            string marker = "marker-" + Guid.NewGuid();
            log.log("Test.method()", marker);
            // global:: is needed because Logger alone resolves to QBWebConnector.Logger here.
            // Lines from this logger take the form "caller : ERROR QBWC<code>: text".
            global::Logger.QBWCLogger.Instance.LogError(1054, "bad interval " + marker, "interval_LostFocus");
            string text = File.ReadAllText(Logger.LogFileName);
            Assert.Contains("Test.method() : " + marker, text);
            Assert.Contains("interval_LostFocus : ERROR QBWC1054: bad interval " + marker, text);

            // Roll-over moves the current content to a file with the same name and a .bak
            // extension, and leaves the log without the marker.
            log.RollOverLogFile();
            Assert.Contains(marker, File.ReadAllText(Path.ChangeExtension(Logger.LogFileName, ".bak")));
            Assert.DoesNotContain(marker, File.ReadAllText(Logger.LogFileName));

            log.log(marker);
            log.clearLog();
            Assert.Equal("", File.ReadAllText(Logger.LogFileName));
        }

        [Fact]
        public void MessagesFormatTheirArgumentsAndBothNamesShareTheCodes()
        {
            Assert.Contains("'Shop'", MM.GetMessage(MM.ErrorCodes.msg_0011, new object[] { "Shop" }));
            Assert.Contains("'Shop'", MM.GetMessage(MM.ErrorCodes.PasswordRequired, "Shop"));
            // The QBWC number is 1000 plus the enum value, for example msg_0011 is 11, which gives
            // 1011.
            Assert.Equal(1011, 1000 + (int)MM.ErrorCodes.msg_0011);
            Assert.Equal(1079, 1000 + (int)QBWCCommon.MM.ErrorCodes.QBWC1079_ERROR_MODIFYING_APPLOCK_IN_QB);
            // Both MM classes return the same text for the same code.
            Assert.Equal(MM.GetMessage(MM.ErrorCodes.QBWC1033_ERROR_LOADING_DATABASE), QBWCCommon.MM.GetMessage(QBWCCommon.MM.ErrorCodes.QBWC1033_ERROR_LOADING_DATABASE));
        }

        [Fact]
        public void StatusLevelsReachTheirPlacesAndRaisersWithoutSubscribersDoNothing()
        {
            // Raising an event with no subscribers must not throw.
            EventManager.OnProgressChanged(this, "none", 10, 0);
            WSStatus got = null;
            StatusChangedHandler handler = (s, a) => got = a;
            EventManager.StatusChanged += handler;
            try
            {
                EventManager.OnStatusChanged(this, "App", "status line");
                // The overload with only a status line arrives as MAX, a status passed as Info
                // arrives as MIN, and a Done status with a next run falls between the two.
                Assert.Equal(WSStatus.Level.MAX, got.Severity);
                Assert.Equal("status line", got.ShortStatus);
                EventManager.OnStatusChanged(this, "App", "popup", null, WSStatus.Level.Info);
                Assert.Equal(WSStatus.Level.MIN, got.Severity);
                EventManager.OnStatusChanged(this, "App", "1:00", "Ok", "long", "2:00", WSStatus.Level.Done);
                Assert.NotEqual(WSStatus.Level.MIN, got.Severity);
                Assert.NotEqual(WSStatus.Level.MAX, got.Severity);
                Assert.Equal("2:00", got.strNextRun);
            }
            finally
            {
                EventManager.StatusChanged -= handler;
            }
        }

        enum Sample { [Description("LOCKED")] Locked, Plain }

        [Fact]
        public void UtilitiesCountFromTheEpochAndReadDescriptions()
        {
            // 12:01:30 on 1 January 2000 gives 90, so the count starts at 12:00:00 that day: 1
            // minute 30 seconds is 90 seconds.
            Assert.Equal(90, UtilityManager.secondSinceEpoc(new DateTime(2000, 1, 1, 12, 1, 30)));
            // A Description attribute is used when present, otherwise the member name is.
            Assert.Equal("LOCKED", UtilityManager.GetDescription(Sample.Locked));
            Assert.Equal("Plain", UtilityManager.GetDescription(Sample.Plain));
            Assert.IsType<QBPOSXMLHandler>(XMLHandlerFactory.GetHandler("QBPOS"));
            Assert.IsType<QBXMLHandler>(XMLHandlerFactory.GetHandler("QBFS"));
        }

        [Fact]
        public void NotificationSettingFlips()
        {
            RegistryManager rm = new RegistryManager();
            rm.InitializeRegistry(false);
            bool before = rm.getNotifyWindowOn();
            try
            {
                // The returned word names the new state. The finally block flips the flag back
                // only if it changed, so a failed assert still restores it.
                Assert.Equal(before ? "disabled" : "enabled", UtilityManager.enableDisableNotification());
                Assert.Equal(!before, rm.getNotifyWindowOn());
            }
            finally
            {
                if (rm.getNotifyWindowOn() != before) UtilityManager.enableDisableNotification();
            }
        }

        [Fact]
        public void SettingsListApplicationsInOrderAndScheduledOnesWithTheirNextRun()
        {
            RegistryManager rm = new RegistryManager();
            rm.InitializeRegistry(false);
            string a = "TestApp-" + Guid.NewGuid(), b = "TestApp-" + Guid.NewGuid();
            try
            {
                // b is created first but gets DateOfCreation 2 and a gets 1. The names are random,
                // so a coming before b shows the list is ordered by DateOfCreation.
                using (RegistryKey key = rm.createRegKey(b, "REST"))
                {
                    rm.setValue(key, "DateOfCreation", "2");
                    rm.setValue(key, "Enabled", "true");
                    rm.setValue(key, "NextRun", "500");
                }
                using (RegistryKey key = rm.createRegKey(a, "SOAP"))
                {
                    rm.setValue(key, "DateOfCreation", "1");
                    rm.setValue(key, "Enabled", "false");
                    rm.setValue(key, "NextRun", "100");
                    // Setting null removes the value, so it reads back as null.
                    rm.setValue(key, "NextRun", null);
                    Assert.Null(rm.getValue(key, "NextRun"));
                }
                string[] all = rm.getAppNamesFromRegistry(false);
                Assert.True(Array.IndexOf(all, a) >= 0 && Array.IndexOf(all, a) < Array.IndexOf(all, b));
                Assert.True(rm.anyAppScheduled());
                // Row 0 column 1 holds the count n, and rows 1 to n hold a name and its NextRun.
                // The disabled application a must not appear.
                string[,] sched = rm.getSchedDataFromRegistryToArray();
                int n = int.Parse(sched[0, 1]);
                bool found = false;
                for (int i = 1; i <= n; i++)
                {
                    Assert.NotEqual(a, sched[i, 0]);
                    if (sched[i, 0] == b) { found = true; Assert.Equal("500", sched[i, 1]); }
                }
                Assert.True(found);
                // WSType keeps the type passed to createRegKey.
                Assert.Equal("REST", rm.getValue(rm.getRegKey(b), "WSType"));
                Assert.Null(rm.getRegKey("missing-" + Guid.NewGuid()));
            }
            finally
            {
                rm.deleteRegKey(a);
                rm.deleteRegKey(b);
            }
        }
    }
}
