/*
 * Points StatHelper.Url at a local HttpListener and checks each report's path and query.
 * SendInstall must wait for its request but give up on a silent server; experience and online
 * reports must return at once. It also checks that no report throws when nothing listens.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using VStart.Controller;
using Xunit;

namespace VStart.Tests
{
    [Collection("My")]
    public class StatHelperTests
    {
        /// <summary>
        /// Port 0 makes the OS choose a free port; the listener is stopped so the port can be taken
        /// again.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Every report after this call goes to this listener until the next test changes
        /// StatHelper.Url.
        /// </summary>
        static HttpListener Listen()
        {
            int port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            StatHelper.Url = "http://127.0.0.1:" + port + "/";
            return listener;
        }

        /// <summary>The next request, or null when none comes within 5 s.</summary>
        static HttpListenerContext Next(HttpListener listener)
        {
            IAsyncResult ar = listener.BeginGetContext(null, null);
            // A request that never arrives leaves the result null instead of blocking the test.
            return ar.AsyncWaitHandle.WaitOne(5000) ? listener.EndGetContext(ar) : null;
        }

        static void Answer(HttpListenerContext context)
        {
            // Closing the response sends an empty reply, which ends the client's wait.
            context.Response.Close();
        }

        [Fact]
        public void InstallReportArrivesBeforeSendInstallReturns()
        {
            using (var listener = Listen())
            {
                Uri got = null;
                // The callback is registered before the call. Got is checked right after
                // SendInstall returns, so the request must already have been received by then.
                listener.BeginGetContext(ar =>
                {
                    var context = listener.EndGetContext(ar);
                    got = context.Request.Url;
                    Answer(context);
                }, null);

                StatHelper.SendInstall("q123", "1");

                Assert.NotNull(got);
                Assert.Equal("/install", got.AbsolutePath);
                Assert.Contains("qid=q123", got.Query);
                Assert.Contains("lang=1", got.Query);
            }
        }

        [Fact]
        public void SendInstallGivesUpOnASilentServer()
        {
            // Nothing accepts requests here, so SendInstall must end through a timeout of its own,
            // well within 10 s.
            using (var listener = Listen())
            {
                var watch = Stopwatch.StartNew();
                StatHelper.SendInstall("q123", "1");
                Assert.True(watch.ElapsedMilliseconds < 10000);
            }
        }

        [Fact]
        public void ExperienceAndOnlineReportsGoInTheBackground()
        {
            using (var listener = Listen())
            {
                // The listener answers only after the call has returned, so a blocking send
                // would time out here first.
                var watch = Stopwatch.StartNew();
                // Returning in under a second means the request is not waited for.
                StatHelper.SendExperience("Main_mnuAddFile");
                Assert.True(watch.ElapsedMilliseconds < 1000);
                var context = Next(listener);
                Assert.NotNull(context);
                Assert.Equal("/experience", context.Request.Url.AbsolutePath);
                Assert.Contains("key=Main_mnuAddFile", context.Request.Url.Query);
                Answer(context);

                // SendOnline returns its thread, which is still alive after one answer; it is
                // aborted and must end within 5 s.
                var online = StatHelper.SendOnline();
                context = Next(listener);
                Assert.NotNull(context);
                Assert.Equal("/online", context.Request.Url.AbsolutePath);
                Answer(context);
                Assert.True(online.IsAlive);
                online.Abort();
                Assert.True(online.Join(5000));
            }
        }

        [Fact]
        public void ClosedPortMakesNoCallThrow()
        {
            // The port was released, so connections are refused; none of the calls may throw.
            StatHelper.Url = "http://127.0.0.1:" + FreePort() + "/";
            StatHelper.SendInstall("q123", "1");
            StatHelper.SendUnInstall();
            StatHelper.SendActive("a.exe");
            StatHelper.SendExperience("Main_btSkin");
            StatHelper.SendOnline().Abort();
        }
    }
}
