/*
 * Tests ScheduleManager on a registered Session. A clock tick updates only a service whose NextRun
 * has passed and then moves NextRun by the interval. A due service without a stored password is
 * reported and not contacted. The remaining test covers conversions between minutes, seconds and
 * "Real Time", and enforcement of a service's minimum. All tests share the one scheduler from
 * Session.StartScheduler, and each removes its event handler in finally.
 */
using System;
using System.Threading;
using QBWebConnector;
using Xunit;

namespace QBWebConnector.Tests
{
    public class ScheduleTests
    {
        [Fact]
        public void DueServiceIsUpdatedAtAClockTickAndItsNextRunMovesOn()
        {
            using (Session s = new Session("DocWrapped", "<Scheduler><RunEveryNMinutes>5</RunEveryNMinutes></Scheduler>"))
            {
                Session.StartScheduler();
                ManualResetEvent done = new ManualResetEvent(false);
                // The update runs on another thread, so the test waits for total progress to reach
                // 100.
                ProgressChangedHandler total = (o, a) => { if (a.Progress >= 100) done.Set(); };
                EventManager.TotalProgressChanged += total;
                try
                {
                    int now = UtilityManager.secondSinceEpoc(DateTime.Now);
                    // NextRun is 60 seconds ahead, so the tick must not start a session.
                    s.WS.NextRun = (now + 60).ToString();
                    EventManager.OnClockTicked(this);
                    Assert.DoesNotContain(s.App.Received, c => c.Key == "authenticate");

                    // NextRun is 10 seconds in the past, so this tick makes the service due.
                    s.WS.NextRun = (now - 10).ToString();
                    EventManager.OnClockTicked(this);
                    Assert.True(done.WaitOne(60000));
                    // The new NextRun is about now + 300 (5 minutes). The range from 295 to 310
                    // allows for the time the update took.
                    Assert.InRange(Convert.ToInt32(s.WS.NextRun) - now, 295, 310);
                    Assert.Equal("300", s.WS.Interval);
                    // A short pause before reading Slr, which must count both requests that
                    // Session queued.
                    Thread.Sleep(200);
                    Assert.Equal("OK: 2 of 2 requests answered", s.WS.Slr);
                }
                finally
                {
                    EventManager.TotalProgressChanged -= total;
                }
            }
        }

        [Fact]
        public void ServiceWithoutAStoredPasswordIsNotRunAndSaysSo()
        {
            using (Session s = new Session("Document", "<Scheduler><RunEveryNMinutes>5</RunEveryNMinutes></Scheduler>"))
            {
                Session.StartScheduler();
                // Removes the stored password, so a due service cannot authenticate.
                new PasswordManager("QBWebConnector", "2.3").removePassword(s.Name);
                var reported = new System.Collections.Generic.List<string>();
                StatusChangedHandler status = (o, a) => { if (a.AppName == s.Name && a.Severity == WSStatus.Level.Done) reported.Add(a.ShortStatus); };
                EventManager.StatusChanged += status;
                try
                {
                    s.WS.NextRun = (UtilityManager.secondSinceEpoc(DateTime.Now) - 10).ToString();
                    EventManager.OnClockTicked(this);
                    Assert.Contains("Password required", reported);
                    Thread.Sleep(500);
                    // The web application receives nothing at all, not even authentication.
                    Assert.Empty(s.App.Received);
                }
                finally
                {
                    EventManager.StatusChanged -= status;
                }
            }
        }

        [Fact]
        public void IntervalRulesConvertMinutesRealTimeAndTheServicesMinimum()
        {
            using (Session s = new Session("Document", "<Scheduler><RunEveryNSeconds>30</RunEveryNSeconds></Scheduler>"))
            {
                ScheduleManager sm = Session.StartScheduler();
                // RunEveryNSeconds of 30 is shown as "Real Time".
                Assert.Equal("Real Time", sm.intervalToShow(s.WS.Interval));
                // A value in minutes becomes seconds: "5" gives 300, and an empty value gives -1.
                Assert.Equal(300, sm.getActualInterval(s.Name, "5"));
                Assert.Equal(-1, sm.getActualInterval(s.Name, ""));
                Assert.Equal("5", sm.intervalToShow("300"));

                int shown = 0;
                IntervalChangedHandler changed = (o, a) => { if (a.AppName == s.Name) shown = a.Interval; };
                EventManager.IntervalChanged += changed;
                try
                {
                    // With a minimum of 900, validation raises the interval to "900", raises
                    // IntervalChanged and shows a message.
                    s.WS.MinInterval = "900";
                    // Real Time is the service's minimum, whatever the interval was.
                    Assert.Equal(900, sm.getActualInterval(s.Name, "Real Time"));
                    sm.validateRunEveryNSeconds(s.Name, true);
                    Assert.Equal("900", s.WS.Interval);
                    Assert.Equal(900, shown);
                    Assert.Contains("less than every 900 seconds", s.Form.Messages[0]);
                }
                finally
                {
                    EventManager.IntervalChanged -= changed;
                }
            }
        }
    }
}
