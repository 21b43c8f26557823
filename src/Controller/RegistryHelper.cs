/*
 * Wraps Windows registry access in static helpers: turning a hive id string into a root key,
 * adding or removing a per-user startup entry, clearing the values under a key, reading a value as
 * text, testing that a key exists, and returning a channel id cached in a static field. Methods
 * that open a subkey close it in a finally block. Errors are logged or swallowed, so callers get a
 * fallback value instead of an exception.
 */
using System;
using Microsoft.Win32;
using System.Runtime.CompilerServices;

namespace VStart.Controller
{
    public static class RegistryHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RegistryKey GetRootKey(string id)
        {
            // Matches the exact string, so an id with other casing or spelling falls through to
            // LocalMachine; three different ids give PerformanceData.
            switch (id)
            {
                case "0x80000000":
                    return Microsoft.Win32.Registry.ClassesRoot;
                case "0x80000001":
                    return Microsoft.Win32.Registry.CurrentUser;
                case "0x80000002":
                    return Microsoft.Win32.Registry.LocalMachine;
                case "0x80000003":
                    return Microsoft.Win32.Registry.Users;
                case "0x80000004":
                    return Microsoft.Win32.Registry.PerformanceData;
                case "0x80000050":
                    return Microsoft.Win32.Registry.PerformanceData;
                case "0x80000060":
                    return Microsoft.Win32.Registry.PerformanceData;
                case "0x80000005":
                    return Microsoft.Win32.Registry.CurrentConfig;
            }
            return Microsoft.Win32.Registry.LocalMachine;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetAutoRun(string KeyName, string FileName, bool IsAutoRun)
        {
            RegistryKey reg = null;
            try
            {
                // Opens the per-user Run key for writing, and creates it if absent so that
                // enabling works on a profile without one.
                reg = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                if (reg == null)
                {
                    reg = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
                }
                if (IsAutoRun)
                {
                    reg.SetValue(KeyName, FileName);
                }
                else
                {
                    // DeleteValue with only a name throws when the value is missing, so disabling
                    // first checks that it exists.
                    object obj = reg.GetValue(KeyName);
                    if (obj != null)
                    {
                        reg.DeleteValue(KeyName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            finally
            {
                if (reg != null)
                {
                    reg.Close();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DeleteAllKeys(RegistryKey root, string path)
        {
            RegistryKey regkey = null;
            try
            {
                regkey = root.OpenSubKey(path, true);
                if (regkey != null)
                {
                    // Removes every value directly under the key but keeps its subkeys; false
                    // means an already missing value raises no error.
                    foreach (string key in regkey.GetValueNames())
                    {
                        regkey.DeleteValue(key, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
            }
            finally
            {
                if (regkey != null)
                    regkey.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetStringValue(RegistryKey root, string path, string key)
        {
            RegistryKey regkey = null;
            try
            {
                regkey = root.OpenSubKey(path);
                if (regkey != null)
                {
                    // Any value type becomes text through ToString; a missing key, a missing value
                    // or an exception all give the empty string.
                    Object val = regkey.GetValue(key);
                    if (val != null)
                        return val.ToString();
                }
            }
            catch
            {
            }
            finally
            {
                if (regkey != null)
                    regkey.Close();
            }
            return "";

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HaveKey(RegistryKey root, string path)
        {
            RegistryKey regkey = null;
            try
            {
                regkey = root.OpenSubKey(path);
                // The result is taken before the finally block closes the key, and an exception
                // yields false.
                return regkey != null;
            }
            catch { }
            finally
            {
                if (regkey != null)
                    regkey.Close();
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HaveKey(string path)
        {
            RegistryKey regkey = null;
            try
            {
                regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
                return regkey != null;
            }
            catch { }
            finally
            {
                if (regkey != null)
                    regkey.Close();
            }
            return false;
        }
        /// <summary>
        /// Cache for GetQID; once set, neither the registry nor the clock is read again in this
        /// process.
        /// </summary>
        static string qid;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetQID()
        {
            if (!string.IsNullOrEmpty(qid))
                return qid;
            RegistryKey regkey = null;
            try
            {
                // Opened read-only, so a user without administrator rights can read it too.
                regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\YSQD\config");
                if (regkey != null)
                {
                    // A missing Channel value makes GetValue return null and ToString throw, which
                    // the empty catch absorbs, leaving qid empty for the fallback.
                    qid = regkey.GetValue("Channel").ToString();
                }

            }
            catch { }
            finally
            {
                if (regkey != null)
                    regkey.Close();
            }
            if (string.IsNullOrEmpty(qid))
                qid = "mmm" + DateTime.Now.ToString("yyyyMMdd").Substring(2);
            return qid;
        }
    }
}
