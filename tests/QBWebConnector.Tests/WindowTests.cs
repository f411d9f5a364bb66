/*
 * Shows a 210 by 130 Notification with a 300 ms wait and checks that it sits 4 pixels inside the
 * lower-right corner of the primary working area. The test then pumps messages until the window
 * disposes itself, giving it up to 10 seconds.
 */
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using QBWebConnector;
using Xunit;

namespace QBWebConnector.Tests
{
    public class WindowTests
    {
        [Fact]
        public void NotificationShowsInTheLowerRightAndClosesItself()
        {
            Notification n = new Notification("QuickBooks Web Connector", "Application 'Shop' has just exchanged data.");
            n.SetDimensions(210, 130);
            n.WaitTime = 300;
            n.Notify();
            Assert.True(n.Visible);
            var area = Screen.PrimaryScreen.WorkingArea;
            Assert.Equal(area.Right - 4, n.Right);
            Assert.Equal(area.Bottom - 4, n.Bottom);
            Stopwatch clock = Stopwatch.StartNew();
            while (!n.IsDisposed && clock.ElapsedMilliseconds < 10000)
            {
                // Pumping messages on this thread lets the notification's timers and closing run
                // while the loop waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(n.IsDisposed);
            Assert.InRange(clock.ElapsedMilliseconds, 200, 10000);
        }
    }
}
