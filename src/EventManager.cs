/*
 * Defines the argument types and delegates for the program's notifications, and a static hub,
 * EventManager, whose On... methods wrap their arguments in a fresh args object and raise the
 * matching static event. Senders such as the services and the scheduler call a raiser, and the
 * window subscribes to the events and reacts. Handlers run on the raiser's thread, one after
 * another, before the raiser returns, and all handlers of one raise share the same args object.
 * Because the events are static, a subscriber stays referenced until it unsubscribes.
 */
using System;

namespace QBWebConnector
{
    public class ClockTick : EventArgs
    {
    }

    public class WSStatus : EventArgs
    {
        /// <summary>
        /// MAX goes to the status line and MIN to the popup; Info is a popup message too. The
        /// other levels go to the application's status cell.
        /// </summary>
        public enum Level
        {
            MAX,
            MIN,
            ERROR,
            WARNING,
            INFO,
            /// <summary>
            /// Info is an alias with the same value as MIN (1), so a check for MIN also matches
            /// Info; INFO (4) is a different level.
            /// </summary>
            Info = MIN,
            /// <summary>
            /// Done takes the value after Info, which makes it 2, the same as ERROR; a switch or
            /// equality test cannot tell Done from ERROR.
            /// </summary>
            Done
        }

        public string AppName;
        public string ShortStatus;
        public string LongStatus;
        /// <summary>
        /// Texts for the last and next run; the shorter OnStatusChanged overloads leave them null.
        /// </summary>
        public string strLastRun;
        public string strNextRun;
        public Level Severity;
    }

    public class WSProgress : EventArgs
    {
        public string AppName;
        public int Progress;
        public int Step;
    }

    public class WSIntervalChanged : EventArgs
    {
        public string AppName;
        public int Interval;
    }

    public class WSNextWakeupTimeChanged : EventArgs
    {
        public int NextWakeupTime;
    }

    public class ListChanged : EventArgs
    {
    }

    public class WSAttention : EventArgs
    {
        public bool Needed;
    }

    public class UIRender : EventArgs
    {
        public string AppName;
    }

    public delegate void ClockTickedHandler(object sender, ClockTick args);
    public delegate void StatusChangedHandler(object sender, WSStatus args);
    public delegate void ProgressChangedHandler(object sender, WSProgress args);
    public delegate void IntervalChangedHandler(object sender, WSIntervalChanged args);
    public delegate void NextWakeupTimeChangedHandler(object sender, WSNextWakeupTimeChanged args);
    public delegate void WSListChangedHandler(object sender, ListChanged args);
    public delegate void UserAttentionNeededHandler(object sender, WSAttention args);
    public delegate void UIRenderHandler(object sender, UIRender args);
    /// <summary>
    /// Unlike the other delegates, this one takes its values as plain parameters instead of an
    /// EventArgs object.
    /// </summary>
    public delegate void UpdateProcessHandler(object sender, string appName, bool status);
    public delegate void ExitQBWCHandler(object sender);

    /// <summary>
    /// Carries what the services and the scheduler report to the window. A raiser with no
    /// subscriber does nothing.
    /// </summary>
    public static class EventManager
    {
        public static event ClockTickedHandler ClockTicked;
        public static event StatusChangedHandler StatusChanged;
        public static event ProgressChangedHandler ProgressChanged;
        /// <summary>
        /// Reuses the progress delegate and WSProgress for the overall figure; it is kept apart
        /// from ProgressChanged by being its own event.
        /// </summary>
        public static event ProgressChangedHandler TotalProgressChanged;
        public static event IntervalChangedHandler IntervalChanged;
        public static event NextWakeupTimeChangedHandler NextWakeupTimeChanged;
        public static event WSListChangedHandler WSListChanged;
        public static event UserAttentionNeededHandler UserAttentionNeeded;
        public static event UIRenderHandler UIRenderNeeded;
        public static event UpdateProcessHandler UpdateStatusChanged;
        public static event ExitQBWCHandler ExitQBWC;

        public static void OnClockTicked(object sender)
        {
            // The null-conditional call reads the delegate once, so a handler removed on another
            // thread between the test and the call cannot cause a null reference.
            ClockTicked?.Invoke(sender, new ClockTick());
        }

        /// <summary>
        /// A text for the status line.
        /// </summary>
        public static void OnStatusChanged(object sender, string appName, string text)
        {
            // The text becomes ShortStatus at level MAX; LongStatus, last run and next run stay
            // null.
            OnStatusChanged(sender, appName, null, text, null, null, WSStatus.Level.MAX);
        }

        public static void OnStatusChanged(object sender, string appName, string shortStatus, string longStatus, WSStatus.Level level)
        {
            // The run times are left null, so a subscriber that shows them must allow for that.
            OnStatusChanged(sender, appName, null, shortStatus, longStatus, null, level);
        }

        public static void OnStatusChanged(object sender, string appName, string lastRun, string shortStatus, string longStatus, string nextRun, WSStatus.Level level)
        {
            StatusChanged?.Invoke(sender, new WSStatus { AppName = appName, strLastRun = lastRun, ShortStatus = shortStatus, LongStatus = longStatus, strNextRun = nextRun, Severity = level });
        }

        public static void OnProgressChanged(object sender, string appName, int progress, int step)
        {
            ProgressChanged?.Invoke(sender, new WSProgress { AppName = appName, Progress = progress, Step = step });
        }

        public static void OnTotalProgressChanged(object sender, string appName, int progress, int step)
        {
            TotalProgressChanged?.Invoke(sender, new WSProgress { AppName = appName, Progress = progress, Step = step });
        }

        public static void OnIntervalChanged(object sender, string appName, int seconds)
        {
            IntervalChanged?.Invoke(sender, new WSIntervalChanged { AppName = appName, Interval = seconds });
        }

        /// <summary>
        /// The value is in seconds and is passed through unchanged.
        /// </summary>
        public static void OnNextWakeupTimeChanged(object sender, int seconds)
        {
            NextWakeupTimeChanged?.Invoke(sender, new WSNextWakeupTimeChanged { NextWakeupTime = seconds });
        }

        public static void OnWSListChanged(object sender)
        {
            WSListChanged?.Invoke(sender, new ListChanged());
        }

        public static void OnUserAttentionNeeded(object sender, bool needed)
        {
            UserAttentionNeeded?.Invoke(sender, new WSAttention { Needed = needed });
        }

        public static void OnUIRenderNeeded(object sender, string appName)
        {
            UIRenderNeeded?.Invoke(sender, new UIRender { AppName = appName });
        }

        public static void OnUpdateStatusChanged(object sender, string appName, bool status)
        {
            UpdateStatusChanged?.Invoke(sender, appName, status);
        }
    }
}
