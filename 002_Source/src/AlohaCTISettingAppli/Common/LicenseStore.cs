/*
 * Holds process-wide license and UI state as static members, next to the enums for authentication
 * states, test commands and result codes. SettingFilePath is relative, so it resolves against the
 * current working directory, and AlohaCommonSetting reads and writes the settings file through it.
 * PkeyDescriptionTrial carries a {0} placeholder for the remaining days, to be filled with
 * string.Format. The other description strings match the Authtype states one to one.
 */
using System;

using System.IO.Ports;
using Microsoft.Win32;


namespace AlohaSettingAppli.Common
{
    public class LicenseStore
    {
        //　開始日付
        public static DateTime StartDate;
        //　試用日数
        public static int TrialPeriod;
        //　試用残日数
        public static int TrialDaysLeft;

        //正式キー、試用、期限切れ、空キーの４とおりの状態
        public enum Authtype
        {
            Auth,
            Trial,
            Expired,
            Blank,
        }

        //カスタムコマンドの準備確認
        public enum CustomCommandID
        {
            /// <summary>
            /// Numbering starts at 1, so the following members take the values 2 through 6.
            /// </summary>
            TestSetUp=1,
            TestCallStart,
            TestCallEnd,
            TestOffHook,
            TestOnHook,
            TestDisConnect,
        }

        //実行結果
        public enum ResultCode
        {
            /// <summary>
            /// Values are explicit and not contiguous, so any code that stores or compares these
            /// numbers depends on them staying exactly as written.
            /// </summary>
            Complete = 0,               //正常実行
            RegularVersion = 1,         //正規版プロダクトキーです　すでに入力されています
            TrialVersion = 2,           //試用版です　残日数は*****です
            TrialExpired = 3,           //試用版プロダクトキーは期間満了です。
            ExpiredKey = 4,             //プロダクトキーが正しくありません　期限切れです
            Blankkey = 5,               //プロダクトキーが正しくありません　空です
            InvalidKey = 6,             //プロダクトキーが正しくありません
            BeforActivate = 7,          //3か月以内
            TrialAgain = 8,             //期限切れの試用キーです。
            ExecuteError = 90,          //第一引数で予期しない異常が発生しました
            FirstArgError = 91,         //第一引数が不正です
            SecondArgError = 91,        //第二引数が不正です   
            RegWriteError = 95,         //レジストリ書き込み失敗
            UnexpectedError = 99,       //予期しない異常

        }

        //　設定ファイルの名称
        public static readonly String SettingFilePath = @".\" + "AlohaSetting.xml";

        //　認証状態
        public static Authtype AuthState = Authtype.Auth;

        //　使用中プロダクトキー
        public static string UsingPkey = String.Empty;

        //　起動時の設定かどうか
        public static bool BeforStartUpSetting = true;


        //正規版のプロダクトキー
        public static string PkeyDescriptionAuth = "正規版のプロダクトキーです。";

        //{0}日以内に試用版があります。
        public static string PkeyDescriptionTrial = "あと{0}日試用可能です。";

        //期限切れなので、正規版のプロダクトキーをください
        public static string PkeyDescriptionExpired = "試用期限切れです、正規版のプロダクトキーを入力してください。";

        //プロダクトキーを入力してください。
        public static string PkeyDescriptionBlank = "プロダクトキーを入力してください。";

        //正規版のプロダクトキーです。入力を行いますか？
        public static string PkeyConfirmation = "現在正規版のプロダクトキーを使用中です。\r\nプロダクトキーの入れ替えを行いますか？";

        //プロダクトキーの桁数が不足しています。
        public static string PkeyErrorDigitFormat = "入力されたプロダクトキーの桁数が不足しています。";

        //プロダクトキーの書込みがキャンセルされました。
        public static string PkeyErrorRegpkeyStartupCancel = "プロダクトキーの書込みがキャンセルされました。";

        //使用可能なCOMポートのリスト
        public static string[] ComList;

    }
}
