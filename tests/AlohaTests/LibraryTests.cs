/*
 * Covers three library pieces: ClassFileInfo raising OnTrance from DataTrance, the
 * CustomInstaller.dll actions run through mono's installutil, and RollingFileAppenderClean
 * deleting dated log backups once its start time arrives.
 */
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using RemoteTranceObject;
using Xunit;

namespace AlohaTests
{
    /// <summary>
    /// リモートオブジェクト、インストーラのカスタムアクション、定時のログ削除
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void DataTrance_RaisesOnTranceWithModeAndNumber()
        {
            var remote = new ClassFileInfo();
            remote.DataTrance(1, "0312345678");   // ハンドラ無しでも例外にならない

            ClassFileInfo.ClassFileInfoEventArg received = null;
            remote.OnTrance += e => received = e;
            // Once a handler is attached, the event argument must carry exactly the mode and
            // number passed to this call.
            remote.DataTrance(2, "09087654321");

            Assert.Equal(2, received.Mode);
            Assert.Equal("09087654321", received.TelNum);
        }

        [Fact]
        public void ShortcutClear_InstallsAndUninstallsWithInstallutil()
        {
            string[] lines;
            foreach (string args in new[] { "", "/u " })
            {
                // 「/」で始まる引数はオプションと見なされるので、DLL のフォルダで名前だけを渡す
                Assert.Equal(0, Run.Exit(Run.Start("/usr/lib/mono/4.5/installutil.exe", args + "CustomInstaller.dll", Run.BinDir), out lines));
                // Assert.Contains on the line array needs a whole output line to match: install
                // must print M: OnCommitted and uninstall must print M: OnAfterUninstall.
                Assert.Contains(args == "" ? "M: OnCommitted" : "M: OnAfterUninstall", lines);
            }
        }

        [Fact]
        public void DateCleanTimer_DeletesOldLogFilesAtStartTime()
        {
            string dir = Run.TempDir();
            var appender = new RollingFileAppender();
            appender.File = Path.Combine(dir, "Test");
            appender.RollingStyle = RollingFileAppender.RollingMode.Date;
            // Backup names are Test followed by this date pattern, so the fake files below are
            // named with the same ToString(appender.DatePattern) call.
            appender.DatePattern = "'_'yyyyMMdd'.log'";
            appender.StaticLogFileName = false;
            appender.MaxSizeRollBackups = 3;
            appender.Layout = new PatternLayout("%message%newline");
            appender.ActivateOptions();
            BasicConfigurator.Configure(LogManager.CreateRepository("DateCleanTimerTest"), appender);

            // 古いバックアップだけが消え、新しいバックアップ・他のファイル・出力中のログは残る
            string oldFile = Path.Combine(dir, "Test" + System.DateTime.Now.AddDays(-5).ToString(appender.DatePattern));
            string newFile = Path.Combine(dir, "Test" + System.DateTime.Now.AddDays(-1).ToString(appender.DatePattern));
            string otherFile = Path.Combine(dir, "Test.txt");
            File.WriteAllText(oldFile, "old");
            File.WriteAllText(newFile, "new");
            File.WriteAllText(otherFile, "other");
            // The other file and the active log are aged as much as the old backup, which shows
            // that age alone does not get a file deleted; the one-day-old backup keeps its fresh
            // write time.
            foreach (string file in new[] { oldFile, otherFile, appender.File })
            {
                File.SetLastWriteTime(file, System.DateTime.Now.AddDays(-5));
            }

            Tlog4net.RollingFileAppenderClean.TimerStartTime = System.DateTime.Now.AddSeconds(3).ToString("HH:mm:ss");
            Tlog4net.RollingFileAppenderClean.DateCleanTimer();
            // The start time is three seconds ahead, so the file must still exist right after
            // DateCleanTimer returns; the loop then waits up to 300 × 100 ms, about 30 s, for the
            // deletion.
            Assert.True(File.Exists(oldFile));

            for (int i = 0; i < 300 && File.Exists(oldFile); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.False(File.Exists(oldFile));
            Assert.True(File.Exists(newFile));
            Assert.True(File.Exists(otherFile));
            Assert.True(File.Exists(appender.File));
        }
    }
}
