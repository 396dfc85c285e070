/*
 * Deletes old dated backup files of log4net RollingFileAppenders. DateClean runs one pass at once.
 * DateCleanTimer arms a one-shot timer for the TimerStartTime clock time; when it fires, it waits
 * until that time has passed, runs a pass and re-arms for the next day. Each pass takes every
 * date-rolling appender with a positive MaxSizeRollBackups from all repositories. It removes
 * backups created before midnight that many days back.
 */
using System;
using System.Timers;
using System.Threading;
using System.IO;
using System.Globalization;
using log4net;
using log4net.Config;
using log4net.Util;
using log4net.Repository;
using log4net.Appender;
using log4net.Layout;
using System.Collections.Generic;
using log4net.Util.TypeConverters;
using log4net.Core;

namespace Tlog4net
{
    public class RollingFileAppenderClean
    {

		//----------------------------------タイマー起動定義-begin-------------------------------
		//バックアップファイル一斉削除タイマー

		private static System.Timers.Timer dateCleanTimer = new System.Timers.Timer();//これをstaticでインスタンス化
		public static string TimerStartTime {
			get { return timerStartTime; }
			set { timerStartTime = value; }
		}
		private static string timerStartTime = "00:00";
		public RollingFileAppenderClean() {

		}

		//起動時一発チェック
		public static void DateClean() {
			DateCleanAction();
		}

		public static void DateCleanTimer() {
			SetDateCleanEventTimerProp();
			SetDateCleanEventTimer();
		}

		//Timerインスタンスのプロパティを設定
		private static void SetDateCleanEventTimerProp() {
			dateCleanTimer.Elapsed += new ElapsedEventHandler(DateCleanEvent);
			// With AutoReset off, each firing has to re-arm the timer itself, which DateCleanEvent
			// does through SetDateCleanEventTimer.
			dateCleanTimer.AutoReset = false;
		}

		//DateCleanEvent起動までのインターバル値を計算
		private static void SetDateCleanEventTimer() {
			if (dateCleanTimer == null) return;
			double timer = 0;
			try {
				DateTime dt = DateTime.Parse(timerStartTime);
				DateTime now = DateTime.Now;
				TimeSpan interval = dt - now;
				double leftMsec = interval.TotalMilliseconds;
				if (leftMsec > 0) {
					timer = leftMsec;
				}
				else {
					// The start time has already passed today, so the wait runs until tomorrow's:
					// with "00:00" at 22:00 the difference is minus 22 hours, and adding 24 gives
					// a 2-hour interval.
					timer = leftMsec + (60 * 60 * 24 * 1000);     //　AppConfigに指定された時間-現在時刻＋1日
				}
			}
			catch (Exception) {
				timer = Double.Parse("86400000");     //　処理できない場合 一日後
			}

			dateCleanTimer.Interval = timer;     //　タイマーインターバルセット
			dateCleanTimer.Enabled = true;     //　有効化
		}

		//指定時刻にバックアップファイルを削除
		private static void DateCleanEvent(Object sender, ElapsedEventArgs e) {
			double mintimer = 0;
			DateTime dt = DateTime.Now;
			DateTime now;
			try {
				dt = DateTime.Parse(timerStartTime);
				now = DateTime.Now;
				TimeSpan interval = dt - now;
				mintimer = interval.TotalMilliseconds;
			}
			catch (Exception) {
				Thread.Sleep(1000);
				SetDateCleanEventTimer();
				return;     //　処理できない場合は実施せずに時間取得
			}


			// A firing more than three minutes early re-arms instead of running; within three
			// minutes, the loop below polls every ten seconds until the start time has passed.
			if (mintimer > 1000*60*3) {	//	　3分以上は早い
				Thread.Sleep(1000);
				SetDateCleanEventTimer();
				return;
			}
			while (mintimer > 0) {	//	　時間経過まで実行待ち
				Thread.Sleep(10*1000);
				now = DateTime.Now;
				mintimer = (dt - now).TotalMilliseconds;
			}

			DateCleanAction();

			Thread.Sleep(1000);
			SetDateCleanEventTimer();
		}

		private static void DateCleanAction() {
			List<RollingFileAppender> appenderList = new List<RollingFileAppender>();
			//初期化前のAppenderの場合、以下で取得できない
			foreach (ILoggerRepository rep in LogManager.GetAllRepositories()) {
				foreach (IAppender appender in rep.GetAppenders()) {
					RollingFileAppender rollingFileAppender = appender as log4net.Appender.RollingFileAppender;
					if (rollingFileAppender != null && rollingFileAppender.RollingStyle == log4net.Appender.RollingFileAppender.RollingMode.Date) {
						if (rollingFileAppender.MaxSizeRollBackups > 0) {
							appenderList.Add(rollingFileAppender);
						}
					}
				}
			}
			if (appenderList.Count == 0) return;
			foreach (RollingFileAppender appender in appenderList) {
				// Each appender is cleaned inside its own try, so an error on one does not stop
				// the others.
				try {
					DateCleanAction(appender);
				}
				catch(Exception) {
				}
			}
		}

		private static void DateCleanAction(RollingFileAppender appender) {
			String myFile = appender.File;
			int maxSizeRollBackups = appender.MaxSizeRollBackups;
			//バックアップのファイル名は、出力中のファイル名から日付部分を除いた名前＋日付
			string baseName = Path.GetFileName(myFile);
			// With a dynamic file name, the current date suffix is cut off to get the shared base
			// name; a pattern such as yyyyMMdd removes the last eight characters.
			if (!appender.StaticLogFileName) baseName = baseName.Substring(0, baseName.Length - DateTime.Now.ToString(appender.DatePattern, DateTimeFormatInfo.InvariantInfo).Length);
			string[] files = Directory.GetFiles(Path.GetDirectoryName(myFile), baseName + "*", SearchOption.TopDirectoryOnly);
			DateTime compDt;
			compDt = DateTime.Now;
			compDt = compDt.AddDays(maxSizeRollBackups * (-1));
			// Converting to a date-only string and back drops the time of day, so with
			// MaxSizeRollBackups 7 the cutoff is midnight seven days ago.
			compDt = DateTime.Parse(compDt.ToString("yyyy/MM/dd"));
			foreach (string file in files) {
				//パフォーマンス上最初からファイル日付名は取らない
				try {
					//出力中のファイルと、名前＋日付でない他のファイルは削除しない
					DateTime nameDt;
					// The date parse only filters: the file being written and names whose suffix
					// does not match DatePattern exactly are skipped, while the age check uses
					// creation time.
					if (file == myFile || !DateTime.TryParseExact(Path.GetFileName(file).Substring(baseName.Length), appender.DatePattern, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out nameDt)) continue;
					DateTime lastTime = File.GetCreationTime(file);

					if (compDt > lastTime) { //基準日より古い場合ファイルを削除
						System.IO.File.Delete(file);
					}
				}
				catch (Exception) {
				}
			}
		}
	}
}
