/*
 * Reads and writes the product key (value PKEY) and its registration date (value PDAY) as strings
 * under a fixed key in HKEY_LOCAL_MACHINE. Reads open the key read-only and return empty text when
 * the key or value is missing. Every failure is logged and rethrown wrapped in a new Exception
 * whose inner exception is the original.
 */
using System;
using Microsoft.Win32;
using log4net;

namespace regpkey
{
    /// <summary>
    /// レジストリ操作
    /// </summary>
    class RegKeyAccess
    {
        private string regKeyPath = "Software\\CLASSES\\CLSID\\{59979f7b-554d-4c0b-b3c5-7b0daa35a737}\\Information";

        private string regKeyNamePkey = "PKEY";

        private string regKeyNamePdate = "PDAY";

        private static readonly ILog logger = LogManager.GetLogger("Default");

        /// <summary>
        /// プロダクトキー読込
        /// </summary>
        /// <returns>プロダクトキー</returns>
        internal string PkeyRead()
        {
            string pkey = string.Empty;
            try
            {
                // OpenSubKey returns null when the key does not exist, and this is reported as an
                // unregistered key rather than as an error.
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(this.regKeyPath, false))
                {
                    if (reg == null)//モジュール登録日無し
                    {
                        return string.Empty;
                    }
                    // The empty-string default covers a missing value. A value stored as a
                    // non-string type makes the cast throw, which lands in the catch.
                    pkey = (string)reg.GetValue(this.regKeyNamePkey, string.Empty);
                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                logger.Error("プロダクトキーの読込に失敗しました。", ex);
                throw new Exception("プロダクトキーの読込に失敗しました。", ex);
            }

            return pkey;
        }

        /// <summary>
        /// プロダクトキー書込
        /// </summary>
        /// <param name="pkey">プロダクトキー</param>
        /// <param name="pDate">プロダクトキー登録日</param>
        /// <returns>成功=True,失敗=False</returns>
        internal bool PkeyWrite(string pkey, DateTime pDate)
        {
            try
            {
                // CreateSubKey opens the key for writing, first creating it and any missing parent
                // keys.
                using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(this.regKeyPath))
                {
                    reg.SetValue(this.regKeyNamePkey, pkey, RegistryValueKind.String);
                    // The date is stored with the yyyy/MM/dd pattern, and the -r mode later parses
                    // this text with DateTime.TryParse.
                    reg.SetValue(this.regKeyNamePdate, pDate.ToString("yyyy/MM/dd"), RegistryValueKind.String);
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error("プロダクトキーの登録に失敗しました。", ex);
                throw new Exception("プロダクトキーの登録に失敗しました。", ex);
            }
        }

        /// <summary>
        /// プロダクトキー登録日読込
        /// </summary>
        /// <returns>プロダクトキー登録日</returns>
        internal string PdateRead()
        {
            string pDate = string.Empty;
            try
            {
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey(this.regKeyPath, false))
                {
                    if (reg == null)//モジュール登録日無し
                    {
                        return string.Empty;
                    }
                    pDate = (string)reg.GetValue(this.regKeyNamePdate, string.Empty);
                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                logger.Error("プロダクトキーの登録日の読込に失敗しました。", ex);
                throw new Exception("プロダクトキー登録日の読込に失敗しました。", ex);
            }

            return pDate;
        }
    }
}
