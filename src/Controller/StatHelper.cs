using System;
using System.Threading;
using System.Runtime.CompilerServices;

namespace VStart.Controller
{
    /// <summary>
    /// 使用统计: each report is one GET of Url + report name, with the version and the report's
    /// fields in the query, e.g. "install?ver=6.0.0.0&qid=mmm240101&lang=1". The sending runs on a
    /// background thread and its errors are swallowed.
    /// </summary>
    public static class StatHelper
    {
        /// <summary>
        /// 统计服务器的URL位置
        /// </summary>
        public static String Url = "http://stat6.example/";
        /// <summary>
        /// How long the install and uninstall reports may hold up the exit that follows them.
        /// </summary>
        const int WaitMs = 3000;
        const int OnlineIntervalMs = 10 * 60 * 1000;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendInstall(string qid, string lang)
        {
            Send("install", "qid", qid, "lang", lang).Join(WaitMs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendUnInstall()
        {
            Send("uninstall", "qid", RegistryHelper.GetQID()).Join(WaitMs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendActive(string name)
        {
            Send("active", "name", name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SendExperience(string key)
        {
            Send("experience", "key", key);
        }

        /// <summary>
        /// Reports the program as running now and then every OnlineIntervalMs, until the returned
        /// thread is aborted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Thread SendOnline()
        {
            return Start(delegate()
            {
                while (true)
                {
                    Get("online", "qid", RegistryHelper.GetQID());
                    Thread.Sleep(OnlineIntervalMs);
                }
            });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Thread Send(string report, params string[] fields)
        {
            return Start(delegate() { Get(report, fields); });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Thread Start(ThreadStart work)
        {
            Thread thread = new Thread(work);
            // A background thread never keeps the process alive.
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// fields are name/value pairs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Get(string report, params string[] fields)
        {
            try
            {
                // The version My.NowVersion gives, read from this assembly, which is the program's
                // even where the entry assembly is a host's.
                string url = Url + report + "?ver=" + typeof(StatHelper).Assembly.GetName().Version;
                for (int i = 0; i < fields.Length; i += 2)
                {
                    url += "&" + fields[i] + "=" + Uri.EscapeDataString(fields[i + 1]);
                }
                NetHelper.GetHtml(url);
            }
            catch
            {
            }
        }
    }
}
