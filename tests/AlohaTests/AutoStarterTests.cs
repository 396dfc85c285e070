/*
 * Runs AlohaAutoStarter.exe under mono in a scratch folder holding copies of the stub engine. It
 * checks that a saved AutoStartUp of true launches the engine and logs it, and that a first run
 * writes default settings and launches nothing. It also checks that kill sends AlohaShutdown to
 * port 60005 only while the AlohaCTIEngine2 mutex is held. The engine tests end the stub
 * themselves by sending AlohaShutdown, because the stub leaves its accept loop only on that
 * message.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AlohaSettingAppli.Common;
using Xunit;

namespace AlohaTests
{
    /// <summary>
    /// AlohaAutoStarter: ログオン時の自動起動と kill
    /// </summary>
    public class AutoStarterTests
    {
        /// <summary>
        /// エンジン (stubs/ の代替) とスタートメニューのフォルダを置いた作業フォルダを作ります
        /// </summary>
        static string EngineFolder()
        {
            string dir = Run.TempDir();
            Directory.CreateDirectory(Path.Combine(dir, "アロハCTIエンジンⅡ"));
            // On Linux the backslash is an ordinary filename character, so the second name creates
            // a separate file literally called .\AlohaSettingAppli.exe next to the first; chmod
            // marks both executable.
            foreach (string name in new[] { "AlohaSettingAppli.exe", @".\AlohaSettingAppli.exe" })
            {
                File.Copy(Path.Combine(Run.BinDir, "AlohaSettingAppli.exe"), Path.Combine(dir, name));
                Process.Start("chmod", "+x \"" + Path.Combine(dir, name) + "\"").WaitForExit();
            }
            return dir;
        }

        [Fact]
        public void Start_WithAutoStartUp_StartsEngineAndLogsIt()
        {
            string dir = EngineFolder();
            string savedDir = Directory.GetCurrentDirectory();
            // AlohaCommonSetting writes its settings file relative to the current directory, so
            // the directory points at the scratch folder only for the save and is restored before
            // the starter runs.
            Directory.SetCurrentDirectory(dir);
            AlohaCommonSetting.CreateSettings();
            AlohaCommonSetting.Settings.AutoStartUp = true;
            AlohaCommonSetting.SaveSetting();
            Directory.SetCurrentDirectory(savedDir);
            string logDir = Path.Combine(Run.BinDir, "Log", "AutoStarter");
            // Clearing the starter's log folder first leaves this run's log as the only file,
            // which the last assertion reads as GetFiles(logDir)[0].
            if (Directory.Exists(logDir))
            {
                Directory.Delete(logDir, true);
            }

            Process starter = Run.Start("AlohaAutoStarter.exe", "", dir);
            using (var client = new TcpClient())
            {
                // Polls up to 100 times, 200 ms apart (about 20 s), until the stub engine listens;
                // if it never does, Send below throws because the client is not connected.
                for (int i = 0; !client.Connected && i < 100; i++)
                {
                    try { client.Connect(IPAddress.Loopback, 60005); }
                    catch (SocketException) { Thread.Sleep(200); }
                }
                client.Client.Send(Encoding.UTF8.GetBytes("AlohaShutdown"));
            }
            string[] lines;
            Assert.Equal(0, Run.Exit(starter, out lines));

            Assert.Contains("アロハCTIエンジンⅡを起動しました。", File.ReadAllText(Directory.GetFiles(logDir)[0]));
        }

        [Fact]
        public void Start_FirstRun_MakesDefaultSettingsAndStartsNothing()
        {
            string dir = EngineFolder();
            string[] lines;
            Assert.Equal(0, Run.Exit(Run.Start("AlohaAutoStarter.exe", "", dir), out lines));

            string settings = File.ReadAllText(Path.Combine(dir, LicenseStore.SettingFilePath));
            Assert.Contains("<AutoStartUp>false</AutoStartUp>", settings);
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, 60005));
        }

        [Fact]
        public void Kill_SendsShutdownOnlyWhileEngineHoldsMutex()
        {
            var main = typeof(AlohaCommonSetting).Assembly.GetType("AlohaAutoStarter.Program")
                .GetMethod("Main", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var listener = new TcpListener(IPAddress.Loopback, 60005);
            listener.Start();
            try
            {
                // エンジンが動作中（別スレッドがミューテックスを保持）
                var held = new ManualResetEvent(false);
                var release = new ManualResetEvent(false);
                // The mutex is created and released on one dedicated thread because a Mutex can
                // only be released by the thread that owns it; held guarantees ownership before
                // kill runs, and release lets the test end it.
                var engine = new Thread(() =>
                {
                    using (var mutex = new Mutex(true, "AlohaCTIEngine2"))
                    {
                        held.Set();
                        release.WaitOne();
                        mutex.ReleaseMutex();
                    }
                });
                engine.Start();
                held.WaitOne();
                var accept = listener.AcceptTcpClientAsync();
                main.Invoke(null, new object[] { new[] { "kill" } });
                Assert.Equal("AlohaShutdown", Run.Receive(accept));
                release.Set();
                engine.Join();

                // エンジン停止中: 何も送らない
                main.Invoke(null, new object[] { new[] { "kill" } });
                // Main runs synchronously through Invoke, so any connection it made would already
                // be queued; Pending being false shows that nothing was sent.
                Assert.False(listener.Pending());
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
