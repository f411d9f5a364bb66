using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace QBWebConnector
{
    /// <summary>
    /// The settings store: the program's values under the current user's key
    /// Software\Intuit\QBWebConnector, and one subkey a registered application under its
    /// Applications key.
    /// </summary>
    public class RegistryManager
    {
        public delegate void StatusHandler(string text);

        public const string ProgKeyPath = "Software\\Intuit\\QBWebConnector";
        public const string AppsKeyPath = ProgKeyPath + "\\Applications";

        private StatusHandler status;

        public RegistryManager()
        {
        }

        public RegistryManager(StatusHandler handler)
        {
            status = handler;
        }

        /// <summary>
        /// Creates the program's key, its Applications key and the default values; with
        /// resetDefaults the defaults replace what is stored.
        /// </summary>
        public void InitializeRegistry(bool resetDefaults)
        {
            try
            {
                RegistryKey prog = getProgKey();
                if (resetDefaults || prog.GetValue("NotifyWindowOn") == null)
                    setValue(prog, "NotifyWindowOn", "true");
                if (resetDefaults || prog.GetValue("UpdateLock") == null)
                    setValue(prog, "UpdateLock", "false");
                Registry.CurrentUser.CreateSubKey(AppsKeyPath).Flush();
            }
            catch (Exception e)
            {
                string msg = "The settings could not be prepared: " + e.Message;
                global::Logger.QBWCLogger.Instance.LogError(0, msg, "InitializeRegistry");
                if (status != null) status(msg);
            }
        }

        internal RegistryKey getProgKey()
        {
            return Registry.CurrentUser.CreateSubKey(ProgKeyPath);
        }

        public object getProgParameter(string name, object defaultValue)
        {
            RegistryKey prog = Registry.CurrentUser.OpenSubKey(ProgKeyPath);
            object value = prog == null ? null : prog.GetValue(name);
            return value ?? defaultValue;
        }

        public bool getNotifyWindowOn()
        {
            return Convert.ToBoolean(getProgParameter("NotifyWindowOn", "true"));
        }

        public void setUpdateLock(bool locked)
        {
            setValue(getProgKey(), "UpdateLock", locked ? "true" : "false");
        }

        /// <summary>
        /// The registered applications in the order they were added (their DateOfCreation); with
        /// onlyScheduled, those set to Auto-Run alone.
        /// </summary>
        public string[] getAppNamesFromRegistry(bool onlyScheduled)
        {
            List<KeyValuePair<long, string>> apps = new List<KeyValuePair<long, string>>();
            RegistryKey appsKey = Registry.CurrentUser.OpenSubKey(AppsKeyPath);
            if (appsKey == null) return new string[0];
            foreach (string name in appsKey.GetSubKeyNames())
            {
                RegistryKey app = appsKey.OpenSubKey(name);
                if (onlyScheduled && !IsTrue(getValue(app, "Enabled"))) continue;
                long created;
                long.TryParse(getValue(app, "DateOfCreation"), out created);
                apps.Add(new KeyValuePair<long, string>(created, getValue(app, "AppUniqueName") ?? name));
            }
            apps.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : string.CompareOrdinal(a.Value, b.Value));
            return apps.ConvertAll(a => a.Value).ToArray();
        }

        public bool anyAppScheduled()
        {
            return getAppNamesFromRegistry(true).Length > 0;
        }

        /// <summary>
        /// [0,1] holds the number n of applications set to Auto-Run; rows 1..n hold each one's name
        /// and NextRun.
        /// </summary>
        public string[,] getSchedDataFromRegistryToArray()
        {
            string[,] data = new string[100, 2];
            int n = 0;
            foreach (string name in getAppNamesFromRegistry(true))
            {
                if (n == 99) break;
                n++;
                data[n, 0] = name;
                data[n, 1] = getValue(getRegKey(name), "NextRun") ?? "0";
            }
            data[0, 1] = n.ToString();
            return data;
        }

        /// <summary>
        /// The application's key, writable, or null when it is not registered.
        /// </summary>
        public RegistryKey getRegKey(string app)
        {
            if (string.IsNullOrEmpty(app)) return null;
            return Registry.CurrentUser.OpenSubKey(AppsKeyPath + "\\" + app, true);
        }

        /// <summary>
        /// Creates the application's key; type is its transport, "SOAP" or "REST" (WSType).
        /// </summary>
        public RegistryKey createRegKey(string app, string type)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(AppsKeyPath + "\\" + app);
            setValue(key, "WSType", type);
            setValue(key, "AppUniqueName", app);
            return key;
        }

        public void deleteRegKey(string app)
        {
            Registry.CurrentUser.DeleteSubKeyTree(AppsKeyPath + "\\" + app, false);
        }

        public string getValue(RegistryKey key, string name)
        {
            if (key == null) return null;
            object value = key.GetValue(name);
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// A null value removes the name. The change is written at once; keys are flushed rather
        /// than closed, since under Mono closing one handle of a key spoils the others.
        /// </summary>
        public void setValue(RegistryKey key, string name, string value)
        {
            if (key == null) return;
            if (value == null)
                key.DeleteValue(name, false);
            else
                key.SetValue(name, value);
            key.Flush();
        }

        private static bool IsTrue(string value)
        {
            return value != null && value.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
