/*
 * Runs in one of two modes. With "kill" as the first argument, it checks a named engine mutex; if
 * another process holds it, it sends a shutdown command over a loopback TCP connection. Otherwise
 * it holds its own named mutex so only one copy runs, sets up log4net and clears old log backups,
 * and loads the shared settings. When auto start-up is on and the Start-menu program folder
 * exists, it runs the settings executable and waits for it before releasing the mutex.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace AlohaAutoStarter
{
    class Program
    {
        static log4net.ILog logger;

        const string host = "127.0.0.1";
        const int port = 60005;

        static void Main(string[] args)
        {
            if (args != null && args.Length > 0 && !string.IsNullOrEmpty(args[0]))
            {
                if (args[0] == "kill")
                {
                    try
                    {
                        // A zero-timeout wait succeeds only when no other process owns the mutex,
                        // which means no engine is running, so there is nothing to stop.
                        Mutex MyMutex = new Mutex(false, "AlohaCTIEngine2");
                        if (MyMutex.WaitOne(0, false))
                        {
                            MyMutex.Close();
                            MyMutex.Dispose();
                            MyMutex = null;
                            return;
                        }
                        else
                        {
                            MyMutex.Close();
                            MyMutex.Dispose();
                            MyMutex = null;

                            TcpClient client = null;
                            using (client = new TcpClient())
                            {
                                client.Connect(Program.host, Program.port);

                                // The command goes out as raw UTF-8 bytes with no terminator, and
                                // the socket stays open for one second before the using block
                                // closes it.
                                client.Client.Send(System.Text.Encoding.GetEncoding("UTF-8").GetBytes("AlohaShutdown"));
                                Thread.Sleep(1000);
                            }
                        }
                    }
                    catch
                    {
                        System.Windows.Forms.MessageBox.Show("アロハCTIエンジンⅡの終了に失敗しました。");
                    }
                    return;
                }
            }

            // A second starter fails this zero-timeout wait and exits at once.
            Mutex mutex = new Mutex(false, "AlohaAutoStarter");
            if (!mutex.WaitOne(0, false))
            {
                mutex.Close();
                mutex = null;
                return;
            }
            try
            {
                // Configuring first matters because DateClean only finds appenders that log4net
                // has already built; failures here are ignored and start-up continues.
                log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(AppDomain.CurrentDomain.BaseDirectory + @"AutoStarterLog.config"));
				Tlog4net.RollingFileAppenderClean.DateClean();
				logger = log4net.LogManager.GetLogger("Default");
            }
            catch(Exception)
            { }

            try
            {
                // When no settings file exists, defaults are created and saved; AutoStartUp is
                // then false and nothing is launched.
                AlohaSettingAppli.Common.AlohaCommonSetting.LoadSetting();
                if (AlohaSettingAppli.Common.AlohaCommonSetting.Settings.AutoStartUp)
                {
                    if (!(
                        Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "アロハCTIエンジンⅡ")) ||
                        Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "アロハCTIエンジンⅡ"))))
                    {
                        mutex.Close();
                        mutex = null;
                        return;
                    }
                    var procStartInfo = new ProcessStartInfo();
                    // This relative path is resolved against the current working directory, not
                    // the executable's folder.
                    procStartInfo.FileName = @".\AlohaSettingAppli.exe";
                    procStartInfo.CreateNoWindow = true;
                    procStartInfo.UseShellExecute = false;
                    try
                    {
                        // Blocks until the launched process exits, so the starter's mutex is held
                        // for that whole run.
                        using (var process = Process.Start(procStartInfo))
                        {
                            logger.Info(Properties.Resources.InfoMsgAppStart);
                            process.WaitForExit();
                            try
                            {
                                process.Close();
                                process.Dispose();
                            }
                            catch (Exception e)
                            {
                                logger.Error(Properties.Resources.ErrorMsgAppCloseError, e);
                            }
                        }
                    }
                    catch (Exception se)
                    {
                        logger.Error(Properties.Resources.ErrorMsgAppStartError, se);
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(Properties.Resources.ErrorMsgConfReadError, e);
            }
            try
            {
                mutex.Close();
            }
            finally
            {
                mutex = null;
            }
        }
    }
}
