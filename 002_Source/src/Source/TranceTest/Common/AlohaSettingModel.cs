/*
 * Plain data class that XmlSerializer writes to and reads from the settings file, with one public
 * field per setting. Per-port settings come in four parallel sets numbered 0 to 3. The serializer
 * runs the field initializers before applying the elements it finds, so any setting missing from a
 * file keeps the default written here. AutoStartUp defaults to false, so a freshly created file
 * leaves the auto starter doing nothing.
 */
namespace AlohaSettingAppli.Common
{
    public class AlohaSettingModel
    {
        //正規キー登録のキャンセル
        public bool RegCancelFlag = false;

        //　使用開始日（バックアップより以前の日付が設定されていたら利用不可とする）　→実装見送り
        public System.DateTime BackupDate;

        //各ポートの接続ステータス
        public bool Port0IsConnect = false;
        /// <summary>
        /// Each per-port group has exactly four fields, Port0 to Port3, with the same default in
        /// each.
        /// </summary>
        public bool Port1IsConnect = false;
        public bool Port2IsConnect = false;
        public bool Port3IsConnect = false;

        //前回接続時の通信モード
        public int Port0LastTimeConnect = -1;
        public int Port1LastTimeConnect = -1;
        public int Port2LastTimeConnect = -1;
        public int Port3LastTimeConnect = -1;

        /// <summary>
        /// 設定値_0ｓとして扱う場合は桁数を0にしておく
        /// </summary>
        public int syncCount = 86400000;   // シンクデリ回数 1sync30s =24*60*60*1000 
        
        //自動でポートと通信を接続するかどうか
        public bool AutoConnectFlag = true;

        //PortのポートNo
        public int Port0ComNum = -1;
        /// <summary>
        /// Each port number starts at -1 until a value is saved to the file.
        /// </summary>
        public int Port1ComNum = -1;
        public int Port2ComNum = -1;
        public int Port3ComNum = -1;


        // 管理コード
        public string Port0ManageCode = string.Empty;
        public string Port1ManageCode = string.Empty;
        public string Port2ManageCode = string.Empty;
        public string Port3ManageCode = string.Empty;



        //ポート別に、自動で着信を接続モードするかどうか　→前答下一致接続の有無がポート別
        public bool Port0AutoConnect = true;
        /// <summary>
        /// All four auto-connect flags default to true, unlike the connection-status flags, which
        /// default to false.
        /// </summary>
        public bool Port1AutoConnect = true;
        public bool Port2AutoConnect = true;
        public bool Port3AutoConnect = true;




        //ポート別に、ユニット番号
        public int Port0UnitNum = -1;
        public int Port1UnitNum = -1;
        public int Port2UnitNum = -1;
        public int Port3UnitNum = -1;





        //ポート別に、リンクURL
        public string Port0LinkURL = string.Empty;
        public string Port1LinkURL = string.Empty;
        public string Port2LinkURL = string.Empty;
        public string Port3LinkURL = string.Empty;

        //指定したURLでブラウザを開くかどうか
        public bool UseSpecifyBrowser = false;

        //指定したURLのブラウザ名
        public string SpecifyBrowser = string.Empty;

        //Insert本文中に電話番号を挿入するかどうか
        public bool WithoutInsertForURL = false;




        //テキスト出力をポート別に
        public string Port0FileName = string.Empty;
        public string Port1FileName = string.Empty;
        public string Port2FileName = string.Empty;
        public string Port3FileName = string.Empty;






        //コンソールの最小化表示に使う
        public bool HideCmd = false;

        //Insertに電話番号を挿入するかどうか
        public bool InsertPhoneNum = true;

        //Insertに全て挿入するかどうか
        public bool InsertAllInformation = false;

        //テキスト出力ウィンドウの非活性
        public bool HideTextWindow = false;

        //クリップボードを使用するかどうか
        public bool UseClipboard = false;

        //テスト用電話番号
        public string TestPhoneNum = string.Empty;

        //スタートアップ実行
        public bool AutoStartUp = false;
    }
}
