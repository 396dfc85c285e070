/*
 * Deletes old date-rolled log backups for log4net RollingFileAppenders, either once on demand
 * through DateClean or daily through a one-shot timer armed by DateCleanTimer.
 * SetDateCleanEventTimer computes the delay to the next TimerStartTime. DateCleanEvent then
 * confirms the firing is near that time, runs the sweep and re-arms the timer. The timer and the
 * start time are static, so all callers share one schedule.
 */
using log4net.Appender;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Timers;
using System.Threading;

namespace Tlog4net
{
    public class RollingFileAppenderClean
    {

        // 定時処理用のタイマ
        static System.Timers.Timer dateCleanTimer = new System.Timers.Timer();

        // 指定開始時間（指定が無い場合はAM00：00）
        static string timerStartTime = "00:00";

        // 指定開始時間（指定を求める場合はこれを外部からセットする）
        public static string TimerStartTime {
            get { return timerStartTime; }
            set { timerStartTime = value; }
        }

        // 日次削除
        public static void DateClean() { 
            // Runs one sweep right away on the calling thread, without the timer.
            DateCleanAction();
        }

        #region 定時にログクリーンアップを行う(定時にDateClean)
            /// <summary>
            /// 定時にログのクリ-ンアップを行う
            /// </summary>
        public static void DateCleanTimer() {
            // Each call attaches another Elapsed handler, so a second call makes every firing run
            // the sweep twice.
            SetDateCleanEventTimerProp();
            SetDateCleanEventTimer();
        }

        private static void SetDateCleanEventTimerProp() {
            dateCleanTimer.Elapsed += new ElapsedEventHandler(DateCleanEvent);
            dateCleanTimer.AutoReset = false;
        }

        private static void SetDateCleanEventTimer() {
            if (dateCleanTimer == null) {
                return;
            }

            double targetTimeMsec = 0;
            try {
                DateTime startTime = DateTime.Parse(timerStartTime);
                DateTime now = DateTime.Now;
                TimeSpan diff = startTime - now;
                double diffMsec = diff.TotalMilliseconds;
                if (diffMsec > 0) {
                    targetTimeMsec = diffMsec;
                }
                else {
                    // DateTime.Parse places the start time on today's date, and a time that has
                    // passed moves to tomorrow. For example, start 00:00 at 15:00 gives -15 h + 24
                    // h = 9 h (32,400,000 ms).
                    targetTimeMsec = diffMsec + (1000 * 60 * 60 * 24);
                }
            }
            catch (Exception) {
                // An unparsable start time falls back to a delay of one day.
                targetTimeMsec = double.Parse("86400000");

            }
            dateCleanTimer.Interval = targetTimeMsec;
            dateCleanTimer.Enabled = true;

        }
        /// <summary>
        /// Sweeps only when today's start time is at most three minutes ahead or already past.
        /// Otherwise, or when parsing fails, it waits a second and re-arms without sweeping.
        /// </summary>
        private static void DateCleanEvent(object sender, ElapsedEventArgs e) {
            double targetTimeMsec = 0;
            DateTime startTime = DateTime.Now;
            DateTime now;
            TimeSpan diff;

            try {
                startTime = DateTime.Parse(timerStartTime);
                now = DateTime.Now;
                diff = startTime - now;
                targetTimeMsec = diff.TotalMilliseconds;

            }
            catch (Exception) {
                Thread.Sleep(1000);

                // 次に実行するタイマを登録
                SetDateCleanEventTimer();

                return;
            }



            // For example, firing 10 minutes early leaves 600,000 ms, which is above the 180,000
            // ms limit.
            if (targetTimeMsec > 1000 * 60 * 3) {

                Thread.Sleep(1000);

                // 次に実行するタイマを登録
                SetDateCleanEventTimer();

                return;
            }

            // Inside the window, it polls every 10 seconds until the start time has passed, so the
            // sweep never runs before it.
            while (targetTimeMsec > 0) {
                Thread.Sleep(1000 * 10);
                now = DateTime.Now;
                targetTimeMsec = (startTime - now).TotalMilliseconds;
 
            }
            DateCleanAction();

            Thread.Sleep(1000);

            // 次に実行するタイマを登録
            SetDateCleanEventTimer();
        }
        #endregion

        private static void DateCleanAction() {
            List<RollingFileAppender> rollingFileAppenderList = new List<RollingFileAppender>();

            // Collects every RollingFileAppender in every repository that rolls by date and keeps
            // at least one backup; other appenders are left alone.
            foreach (log4net.Repository.ILoggerRepository repos in log4net.LogManager.GetAllRepositories()) {
                foreach (log4net.Appender.IAppender appender in repos.GetAppenders()) {
                    RollingFileAppender rollingFileAppender = appender as RollingFileAppender;
                    if (rollingFileAppender != null) {
                        if (rollingFileAppender.RollingStyle == RollingFileAppender.RollingMode.Date
                            && rollingFileAppender.MaxSizeRollBackups >= 1) {
                            rollingFileAppenderList.Add(rollingFileAppender);
                        }
                    }
                }
            }

            if (rollingFileAppenderList.Count == 0) {
                return;
            }

            foreach (RollingFileAppender rollingFileAppender in rollingFileAppenderList) {
                // Each appender is cleaned in its own try, so a failure on one does not stop the
                // rest.
                try {
                    DateCleanAction(rollingFileAppender);
                }
                catch (Exception) {
                }
            }
        }

        private static void DateCleanAction(RollingFileAppender appender) {
              string targetDir = Path.GetDirectoryName(appender.File);
                // MaxSizeRollBackups is read as the number of days to keep.
                int savePeriodDays = appender.MaxSizeRollBackups;

                // バックアップのファイル名は、出力中のファイル名から日付部分を除いた名前＋日付
                string baseName = Path.GetFileName(appender.File);
                if (!appender.StaticLogFileName) {
                    // For a non-static file name, the current name ends with today's date text, so
                    // that many characters are cut off. With DatePattern yyyyMMdd, eight
                    // characters are removed.
                    baseName = baseName.Substring(0, baseName.Length - DateTime.Now.ToString(appender.DatePattern, DateTimeFormatInfo.InvariantInfo).Length);
                }

                // 指定フォルダ配下のバックアップを巡回する
                string[] logFiles = Directory.GetFiles(targetDir , baseName + "*", SearchOption.TopDirectoryOnly);

                // 削除対象になる日付を算出
                DateTime limitDate;
                DateTime tmpNow = DateTime.Now;
                tmpNow = tmpNow.AddDays(savePeriodDays * -1);
                // Formatting and reparsing truncates the cutoff to midnight, so keeping seven days
                // gives midnight seven days ago.
                limitDate = DateTime.Parse(tmpNow.ToString("yyyy/MM/dd"));

                foreach (string file in logFiles) {
                    try {
                        // 出力中のファイルと、名前＋日付でない他のファイルは削除しない
                        DateTime nameDate;
                        // Skips the active file and any file whose text after the base name does
                        // not parse exactly with DatePattern. The parsed date serves only as this
                        // filter.
                        if (file == appender.File || !DateTime.TryParseExact(Path.GetFileName(file).Substring(baseName.Length), appender.DatePattern, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out nameDate)) {
                            continue;
                        }
                        // Age is taken from the file's creation time, not from the date in its
                        // name.
                        DateTime logFileDate = File.GetCreationTime(file);
                        if (limitDate > logFileDate) {
                            // 削除処理
                            File.Delete(file);
                        }
                    }
                    catch (Exception) {
                    }
                }
        }

    }
}
