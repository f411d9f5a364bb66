/*
 * Keeps each application's password as a registry value, named after the application, under the
 * current user's key path built in the constructor. A value is the base64 of Windows DPAPI output
 * for the UTF-8 password, with the master key as extra entropy, so reading it needs both the same
 * Windows user and the master key. The master key sits in the MK value of the same key and is
 * created on first use.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace QBWebConnector
{
    /// <summary>
    /// The applications' passwords, each encrypted with a master key that is itself kept
    /// protected for the current user (ProtectedData). changeMK replaces the master key and
    /// encrypts what is stored again. Keys are flushed, not closed (see RegistryManager.setValue).
    /// </summary>
    public class PasswordManager
    {
        private readonly string keyPath;

        public PasswordManager(string name, string version)
        {
            keyPath = "Software\\Intuit\\" + name + "\\Passwords";
        }

        /// <summary>
        /// The stored password, or "" when none is. A password that cannot be decrypted throws
        /// when throwOnError is set and reads as "" otherwise.
        /// </summary>
        public string getPassword(string app, bool throwOnError)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath);
            // A missing key, or a missing or empty value, reads as "" without touching the master
            // key.
            string stored = key == null ? null : key.GetValue(app) as string;
            if (string.IsNullOrEmpty(stored)) return "";
            try
            {
                return Encoding.UTF8.GetString(Decrypt(Convert.FromBase64String(stored), MasterKey(key)));
            }
            catch (Exception e)
            {
                // The original failure, whether from base64, the master key or decryption, is kept
                // as the inner exception.
                if (throwOnError) throw new CryptographicException("The stored password of '" + app + "' cannot be read; type it again.", e);
                return "";
            }
        }

        public void setPassword(string app, string password)
        {
            // CreateSubKey opens the key writable and creates it when absent; storing the first
            // password also creates MK through MasterKey.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath);
            key.SetValue(app, Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(password), MasterKey(key))));
            key.Flush();
        }

        public void removePassword(string app)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true);
            // Passing false makes a missing value a no-op instead of an exception.
            if (key != null) { key.DeleteValue(app, false); key.Flush(); }
        }

        public void clearAllStoredPasswords()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true);
            if (key == null) return;
            foreach (string app in key.GetValueNames())
            {
                // MK is kept so that passwords stored later still use the same master key.
                if (app != "MK") key.DeleteValue(app);
            }
            key.Flush();
        }

        /// <summary>
        /// A new master key; every stored password is encrypted again with it.
        /// </summary>
        public void changeMK()
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(keyPath);
            byte[] oldKey = MasterKey(key);
            byte[] newKey = NewKey();
            foreach (string app in key.GetValueNames())
            {
                if (app == "MK") continue;
                // Each value is decrypted with the old key read above; MK is replaced only after
                // the loop, once every value has been rewritten.
                byte[] plain = Decrypt(Convert.FromBase64String((string)key.GetValue(app)), oldKey);
                key.SetValue(app, Convert.ToBase64String(Encrypt(plain, newKey)));
            }
            StoreMasterKey(key, newKey);
            key.Flush();
        }

        private static byte[] MasterKey(RegistryKey key)
        {
            string stored = key == null ? null : key.GetValue("MK") as string;
            // No entropy is used here; the current-user scope means another Windows user cannot
            // unprotect the key.
            if (stored != null) return ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
            byte[] mk = NewKey();
            // With no registry key, the fresh key is returned without being stored.
            if (key != null) StoreMasterKey(key, mk);
            return mk;
        }

        private static void StoreMasterKey(RegistryKey key, byte[] mk)
        {
            key.SetValue("MK", Convert.ToBase64String(ProtectedData.Protect(mk, null, DataProtectionScope.CurrentUser)));
        }

        private static byte[] NewKey()
        {
            byte[] mk = new byte[32];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(mk);
            return mk;
        }

        private static byte[] Encrypt(byte[] plain, byte[] mk)
        {
            return ProtectedData.Protect(plain, mk, DataProtectionScope.CurrentUser);
        }

        private static byte[] Decrypt(byte[] cipher, byte[] mk)
        {
            return ProtectedData.Unprotect(cipher, mk, DataProtectionScope.CurrentUser);
        }
    }
}
