/*
 * Keeps one process-wide AlohaSettingModel in Settings and moves it between memory and the XML
 * file at LicenseStore.SettingFilePath through XmlSerializer. LoadSetting either creates and saves
 * defaults or replaces Settings with the file's contents. SaveSetting writes Settings back over
 * the whole file. Both report failure by returning false instead of throwing.
 */
using AlohaSettingAppli.Common;
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace AlohaSettingAppli.Common
{
    public static class AlohaCommonSetting
    {
        /// <summary>
        /// 設定値
        /// </summary>
        public static AlohaSettingModel Settings { get; private set; }

        /// <summary>
        /// 設定ファイルを新規作成を行います。
        /// </summary>
        public static void CreateSettings()
        {
            Settings = new AlohaSettingModel();
        }

        /// <summary>
        /// 設定を読込みます
        /// </summary>
        public static bool LoadSetting()
        {
            string filename = LicenseStore.SettingFilePath;

            //ファイルが無かった場合は、新規作成して保存後、trueを返す
            if (!File.Exists(LicenseStore.SettingFilePath))
            {
                // A missing file is replaced by a default model and saved, and true is returned
                // even if that save fails.
                CreateSettings();
                SaveSetting();
                return true;
            }
            else
            {
                try
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(AlohaSettingModel));
                    
                    // CSVファイルを自動で削除し、再度起動させることで、以前の設定ファイルから読み込んでいたが、読込まれず、デフォルトで設定されてしまう問題が発生した
                    // 原因として、XmlSerializerのDeserializeメソッド呼出し時の形式チェック(デフォルトで全角文字を含む場合エラーとなる)が疑わしいので、微妙な設計変更で回避
                    AlohaSettingModel newSettings;
                    XmlReaderSettings xrs = new XmlReaderSettings();
                    // With character checking off, the reader accepts characters outside the valid
                    // XML range instead of throwing on them.
                    xrs.CheckCharacters = false;
                    using (StreamReader sr = new StreamReader(filename, Encoding.UTF8))
                    using (XmlReader xr = XmlReader.Create(sr, xrs))
                    {
                        newSettings = (AlohaSettingModel)serializer.Deserialize(xr);
                    }
                    // Settings is replaced only after a complete deserialization, so a failed read
                    // leaves the previous value in place.
                    Settings = newSettings;

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 設定を保存します
        /// </summary>
        public static bool SaveSetting()
        {
            try
            {
                    // メモリからファイルへ
                    string filename = LicenseStore.SettingFilePath;
                    // Each save overwrites the file in UTF-8, the same encoding LoadSetting reads
                    // with.
                    XmlSerializer serializer = new XmlSerializer(typeof(AlohaSettingModel));

                    //ファイルを開く
                    using (StreamWriter sw = new StreamWriter(filename, false, Encoding.UTF8))
                    {
                        //シリアル化して書き込む
                        serializer.Serialize(sw, Settings);
                        sw.Flush();
                        sw.Close();
                    }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
