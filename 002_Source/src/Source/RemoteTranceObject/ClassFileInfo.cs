/*
 * Carries a mode and a telephone number to subscribers: calling DataTrance raises OnTrance with a
 * ClassFileInfoEventArg built from both values. Deriving from MarshalByRefObject lets an instance
 * be used by reference across application-domain or remoting boundaries.
 */
using System;

namespace RemoteTranceObject
{
    //=========================================================
    //　クラス名：ClassFileInfo
    //
    //　概　　要：本クラスはTranceTest設定値格納用のクラスです。
    //
    //=========================================================
    public class ClassFileInfo : MarshalByRefObject
    {

        //CallEventHandlerデリゲート型(モード・電話番号)
        public delegate void CallEventHandler(ClassFileInfoEventArg e);

        // イベント定義
        public event CallEventHandler OnTrance;
        public void DataTrance(int tmpmode, string tmptelNum)
        {
            // With no subscriber attached, the call does nothing.
            if (OnTrance != null)
            {
                OnTrance(new ClassFileInfoEventArg(tmpmode, tmptelNum));
            }
        }

        //イベント発生時にパラメータ(モード・電話番号)を引数として渡す
        public class ClassFileInfoEventArg : EventArgs
        {
            private int mode;
            public int Mode
            {
                get { return this.mode; }
                set { this.mode = value; }
            }

            /// <summary>
            /// Starts empty, but the constructor overwrites it with whatever is passed, null
            /// included.
            /// </summary>
            private string telNum = "";
            public string TelNum
            {
                get { return this.telNum; }
                set { this.telNum = value; }
            }

            public ClassFileInfoEventArg(int tmpMode, string tmpNum)
            {
                this.mode = tmpMode;
                this.telNum = tmpNum;
            }
        }
    }
}
