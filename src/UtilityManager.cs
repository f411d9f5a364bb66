using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

namespace QBWebConnector
{
    public static class UtilityManager
    {
        /// <summary>
        /// The epoch the scheduler counts its run times from.
        /// </summary>
        public static readonly DateTime Epoch = new DateTime(2000, 1, 1, 12, 0, 0, 0);

        private static TcpChannel channel;
        private static readonly object sync = new object();

        public static int secondSinceEpoc(DateTime time)
        {
            return (int)(time - Epoch).TotalSeconds;
        }

        /// <summary>
        /// Flips NotifyWindowOn in the settings and says what it is now.
        /// </summary>
        public static string enableDisableNotification()
        {
            RegistryManager rm = new RegistryManager();
            bool on = !rm.getNotifyWindowOn();
            rm.setValue(rm.getProgKey(), "NotifyWindowOn", on ? "true" : "false");
            return on ? "enabled" : "disabled";
        }

        /// <summary>
        /// The text of the member's Description attribute, or its name when it has none.
        /// </summary>
        public static string GetDescription(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attributes = field == null ? null : (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);
            return attributes != null && attributes.Length > 0 ? attributes[0].Description : value.ToString();
        }

        /// <summary>
        /// The time stamp written into a company file lock; it changes each time the lock is
        /// refreshed.
        /// </summary>
        public static long getTicksForAppLock()
        {
            return DateTime.Now.Ticks;
        }

        /// <summary>
        /// The TCP channel the program publishes its objects on: registered once, on a free port
        /// of the loopback address.
        /// </summary>
        public static TcpChannel GetRemotingChannel()
        {
            lock (sync)
            {
                if (channel == null)
                {
                    IDictionary properties = new Hashtable();
                    properties["name"] = "QBWebConnector";
                    properties["port"] = 0;
                    properties["bindTo"] = "127.0.0.1";
                    properties["machineName"] = "127.0.0.1";
                    channel = new TcpChannel(properties, null, null);
                    ChannelServices.RegisterChannel(channel, false);
                }
                return channel;
            }
        }
    }

    public static class URLHandler
    {
        /// <summary>
        /// Opens the address in the system's browser; a failure is logged.
        /// </summary>
        public static void LaunchBrowser(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                Logger.getLogger().log("URLHandler.LaunchBrowser()", "Could not open " + url + ": " + e.Message);
            }
        }
    }

    public static class XMLHandlerFactory
    {
        public static IXMLHandler GetHandler(string qbType)
        {
            if (string.Equals(qbType, "QBPOS", StringComparison.OrdinalIgnoreCase))
            {
                return new QBPOSXMLHandler();
            }
            return new QBXMLHandler();
        }
    }

    /// <summary>
    /// The pieces of the status cell's RTF. The colour codes index COLORTABLE.
    /// </summary>
    public static class QBWCResources
    {
        public const string RTF_HEADER = @"{\rtf1\ansi\ansicpg1252\deff0";
        public const string FONTTABLE_ARIAL = @"{\fonttbl{\f0\fswiss\fcharset0 Arial;}}";
        public const string COLORTABLE = @"{\colortbl ;\red0\green0\blue0;\red255\green0\blue0;\red0\green0\blue255;\red0\green128\blue0;}";
        public const string BLACK = @"\cf1 ";
        public const string RED = @"\cf2 ";
        public const string BLUE = @"\cf3 ";
        public const string GREEN = @"\cf4 ";
        public const string ARIALFONT_SIZE15 = @"\f0\fs15 ";
        public const string ARIALFONT_UL_SIZE15 = @"\f0\fs15\ul ";
        public const string LAST_RUN = @"\b Last Run:\b0  ";
        public const string LAST_RESULT = @"\b Last Result:\b0  ";
        public const string NEXT_RUN = @"\b Next Run:\b0  ";
        public const string MORE_INFO = "More info";
        public const string PLAIN = @"\plain ";
        public const string PLAIN_PARA = @"\plain\par ";
        public const string RTF_END = "}";
    }
}
