/*
 * Command-line tool that reads or registers a product key kept in the registry, with a named mutex
 * allowing only one running instance. Startup loads log4net settings from regpkeyLog.config beside
 * the executable and runs one log cleanup sweep. The first argument picks the mode. -r validates
 * the stored key against its registration date and prints result lines through
 * ReturnConsoleManager. -w validates the key given as the second argument, stores it and reports
 * the outcome as a number over a local TCP connection. -d prints the stored registration date. Any
 * other or missing argument prints FirstArgError.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using log4net;

namespace regpkey
{
    /// <summary>
    /// メイン処理
    /// </summary>
    class Program
    {
        private static ILog logger;

        private const string host = "127.0.0.1";

        /// <summary>
        /// Port of the local listener that receives the -w results.
        /// </summary>
        private const int port = 60005;

        /// <summary>
        /// 本体処理
        /// </summary>
        /// <param name="args">指定引数</param>
        /// <returns>結果コード</returns>
        static int Main(string[] args)
        {
            //多重起動制御
            System.Threading.Mutex mutex = new System.Threading.Mutex(false, "AlohaRegPkey");

            // A zero timeout makes WaitOne return at once. False means another process holds the
            // mutex, so this instance exits with UnexpectedError (99) and prints nothing.
            if (!mutex.WaitOne(0, false))
            {
                mutex.Close();
                mutex = null;

                return (int)ResultCodes.ResultCode.UnexpectedError;
            }

            // log4Net設定ファイル読込み
            try
            {
                log4net.Config.XmlConfigurator.Configure(new FileInfo(AppDomain.CurrentDomain.BaseDirectory + "regpkeyLog.config"));
                // Called after Configure so the sweep finds the appenders that were just
                // configured.
                Tlog4net.RollingFileAppenderClean.DateClean();
                logger = LogManager.GetLogger("Default");
            }
            catch (System.Exception)
            {

            }

            logger.Info("regpkeyを起動しました。");

            // With no arguments, FirstArgError (91) is printed as the first output line, while the
            // exit code is 99.
            if (args.Length == 0)
            {
                ReturnConsoleManager.ReturnReadResult(ResultCodes.ResultCode.FirstArgError, string.Empty, 0, null);
                return (int)ResultCodes.ResultCode.UnexpectedError;
            }

            // 指定引数が1つ目が、「-r」であれば、プロダクトキーの読込
            if (args[0] == "-r")
            {
                logger.Info("プロダクトキー読込を開始します。");
                try
                {
                    // プロダクトキー取得
                    RegKeyAccess regKeyAccess = new RegKeyAccess();
                    // Both reads return empty text when the registry key or value is absent. On an
                    // access failure they throw a wrapped exception, which the catch below turns
                    // into InvalidKey output.
                    string pkey = regKeyAccess.PkeyRead();
                    string pDate = regKeyAccess.PdateRead();
                    // 取得したプロダクトキーが未登録
                    if (string.IsNullOrEmpty(pkey) || string.IsNullOrEmpty(pDate))
                    {
                        logger.Info("プロダクトキーが未登録です。");
                        ReturnConsoleManager.ReturnReadResult(ResultCodes.ResultCode.Blankkey, pkey, 0, null);
                        return (int)ResultCodes.ResultCode.UnexpectedError;
                    }

                    DateTime _pDate;
                    // A stored date that does not parse under the current culture is treated the
                    // same as a missing one.
                    if (!DateTime.TryParse(pDate, out _pDate))
                    {
                        logger.Info("プロダクトキーが未登録です。");
                        ReturnConsoleManager.ReturnReadResult(ResultCodes.ResultCode.Blankkey, pkey, 0, null);
                        return (int)ResultCodes.ResultCode.UnexpectedError;
                    }

                    // プロダクトキー有効期間読込
                    Decryption decryption = new Decryption();
                    int retDays;
                    // The stored registration date, not today, is passed in, and the validation
                    // result and day count are printed unchanged.
                    ResultCodes.ResultCode judge = decryption.ValidatPkey(pkey, _pDate, out retDays);

                    logger.Info("プロダクトキー読込を終了します。");
                    ReturnConsoleManager.ReturnReadResult(judge, pkey, retDays, null);
                    // The exit code is Complete whatever the validation result; the caller reads
                    // the outcome from the printed lines.
                    return (int)ResultCodes.ResultCode.Complete;

                }
                catch (System.Exception ex)
                {
                    logger.Error("プロダクトキー読込に失敗しました。", ex);
                    ReturnConsoleManager.ReturnReadResult(ResultCodes.ResultCode.InvalidKey, string.Empty, 0, ex);
                    return (int)ResultCodes.ResultCode.UnexpectedError;
                }
            }
            // 指定引数が1つ目が、「-w」であれば、プロダクトキーの登録
            else if (args[0] == "-w")
            {
                logger.Info("プロダクトキー登録を開始します。");
                TcpClient client = null;
                try
                {
                    #region 子プロセスをクライアントから終了させる様に変更する
                    // The connection is opened before the argument is read, so later outcomes,
                    // including a missing second argument, can be reported over it.
                    client = new TcpClient();
                    client.Connect(host, port);
                    #endregion

                    // 指定引数からプロダクトキーを取得
                    string pkey = args[1];

                    // プロダクトキー無効
                    if (string.IsNullOrEmpty(pkey))
                    {
                        logger.Info("無効なプロダクトキーです。");
                        // Each reply is the result code's integer as decimal UTF-8 text with no
                        // terminator; for example, InvalidKey sends "6". After sending, the
                        // process waits three seconds and exits with Complete.
                        client.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(((int)ResultCodes.ResultCode.InvalidKey).ToString()));
                        Thread.Sleep(3000);
                        return (int)ResultCodes.ResultCode.Complete;
                    }

                    Decryption decryption = new Decryption();
                    int retDays;
                    // A new key is validated against the current time, which also becomes its
                    // stored registration date.
                    ResultCodes.ResultCode judge = decryption.ValidatPkey(pkey, DateTime.Now, out retDays);

                    RegKeyAccess regKeyAccess = new RegKeyAccess();
                    // A trial key is accepted only when no key is stored yet; otherwise TrialAgain
                    // (8) is sent. A regular key may overwrite any stored key.
                    if (judge == ResultCodes.ResultCode.TrialVersion)
                    {
                        // 現在登録されているキー取得
                        if (!string.IsNullOrEmpty(regKeyAccess.PkeyRead()))
                        {
                            logger.Info("試用版プロダクトキーは延長して利用できません。");
                            client.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(((int)ResultCodes.ResultCode.TrialAgain).ToString()));
                            Thread.Sleep(3000);
                            return (int)ResultCodes.ResultCode.Complete;
                        }
                    }
                    else if (judge != ResultCodes.ResultCode.RegularVersion)
                    {
                        // Any result other than a trial or regular version is sent back unchanged,
                        // and nothing is written.
                        logger.Info("登録できないプロダクトキーです。");
                        client.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(((int)judge).ToString()));
                        Thread.Sleep(3000);
                        return (int)ResultCodes.ResultCode.Complete;
                    }

                    if (!regKeyAccess.PkeyWrite(pkey, DateTime.Now))
                    {
                        logger.Info("プロダクトキーの書き込みに失敗しました。");
                        client.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(((int)ResultCodes.ResultCode.RegWriteError).ToString()));
                        Thread.Sleep(3000);
                        return (int)ResultCodes.ResultCode.Complete;
                    }
                    logger.Info("プロダクトキー登録を終了します。");
                    // On success, the sent code is the validation result itself: 1 for a regular
                    // key or 2 for a trial key.
                    client.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(((int)judge).ToString()));
                    Thread.Sleep(3000);
                    return (int)ResultCodes.ResultCode.Complete;
                }
                catch (System.Exception ex)
                {
                    logger.Error("プロダクトキー登録に失敗しました。", ex);
                    // Exceptions raised after the client object exists, such as a missing second
                    // argument, are reported over the socket as InvalidKey. Only when the client
                    // was never created does the process exit with 99.
                    if (client != null)
                    {
                        client.Client.Send(Encoding.GetEncoding("UTF-8").GetBytes(((int)ResultCodes.ResultCode.InvalidKey).ToString()));
                        Thread.Sleep(3000);
                        return (int)ResultCodes.ResultCode.Complete;
                    }
                    else
                    {
                        return (int)ResultCodes.ResultCode.UnexpectedError;
                    }
                }

            }
            // 指定引数が1つ目が、「-d」であれば、プロダクトキーの登録日の読込
            else if (args[0] == "-d")
            {
                logger.Info("プロダクトキー登録日読込を開始します。");
                // Only the date value is read; the key itself is not checked.
                string pDate = new RegKeyAccess().PdateRead();
                if (string.IsNullOrEmpty(pDate))
                {
                    logger.Info("プロダクトキーが未登録です。");
                    ReturnConsoleManager.ReturnReadResult(ResultCodes.ResultCode.Blankkey, string.Empty, 0, null);
                    return (int)ResultCodes.ResultCode.UnexpectedError;
                }
                // The date is printed exactly as PkeyWrite stored it, as the single output line.
                Console.WriteLine(pDate);
                return (int)ResultCodes.ResultCode.Complete;
            }
            //指定引数に誤りがあれば、説明書き（ヘルプ）
            else
            {
                // An unknown first argument gets the same output and exit code as no arguments.
                ReturnConsoleManager.ReturnReadResult(ResultCodes.ResultCode.FirstArgError, string.Empty, 0, null);
                return (int)ResultCodes.ResultCode.UnexpectedError;
            }
        }

    }

    /// <summary>
    /// 処理で使われるコード
    /// </summary>
    public class ResultCodes
    {
        /// <summary>
        /// 終了コード定義
        /// </summary>
        public enum ResultCode
        {
            /// <summary>
            /// 正常終了
            /// </summary>
            Complete = 0,

            /// <summary>
            /// 正常版
            /// </summary>
            RegularVersion,

            /// <summary>
            /// 試用版
            /// </summary>
            TrialVersion,

            /// <summary>
            /// 試用版有効期限切れ
            /// </summary>
            TrialExpired,

            /// <summary>
            /// 利用可能プロダクトキー無し
            /// </summary>
            ExpiredKey,

            /// <summary>
            /// プロダクトキー未登録
            /// </summary>
            Blankkey,

            /// <summary>
            /// 無効なプロダクトキー
            /// </summary>
            InvalidKey,

            #region 新規追加
            /// <summary>
            /// アクティベート前登録可能日を過ぎている
            /// </summary>
            BeforActivate,

            /// <summary>
            /// 試用版に試用版プロダクトキーを上書きしようとしている
            /// </summary>
            TrialAgain,
            #endregion

            /// <summary>
            /// 指定引数のエラー
            /// </summary>
            FirstArgError = 91,

            /// <summary>
            /// 指定引数(2つ目)のエラー
            /// </summary>
            SecondArgError = 92,

            /// <summary>
            /// プロダクトキー書き込みエラー
            /// </summary>
            RegWriteError = 95,

            /// <summary>
            /// 想定外の処理エラー
            /// </summary>
            UnexpectedError = 99
        }
    }
}
