/*
 * Checks AlohaCommonSetting's save, load and default creation against the file at
 * LicenseStore.SettingFilePath, which resolves against the current directory. xUnit builds a new
 * instance for every test, so the constructor moves each test into its own empty temp folder and
 * Dispose moves back.
 */
using System;
using System.IO;
using AlohaSettingAppli.Common;
using Xunit;

namespace AlohaTests
{
    /// <summary>
    /// 設定ファイル (.\AlohaSetting.xml) の作成・読込・保存
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// The field initializer runs before the constructor body, so this captures the directory
        /// in use before the switch.
        /// </summary>
        readonly string savedDir = Directory.GetCurrentDirectory();

        public SettingsTests()
        {
            Directory.SetCurrentDirectory(Run.TempDir());
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(savedDir);
        }

        [Fact]
        public void SaveThenLoad_GivesBackSavedValues()
        {
            AlohaCommonSetting.CreateSettings();
            AlohaCommonSetting.Settings.Port0ManageCode = "受付窓口";
            AlohaCommonSetting.Settings.TestPhoneNum = "03-1234-5678";
            AlohaCommonSetting.Settings.AutoStartUp = true;
            Assert.True(AlohaCommonSetting.SaveSetting());

            AlohaCommonSetting.CreateSettings();
            Assert.True(AlohaCommonSetting.LoadSetting());

            Assert.Equal("受付窓口", AlohaCommonSetting.Settings.Port0ManageCode);
            Assert.Equal("03-1234-5678", AlohaCommonSetting.Settings.TestPhoneNum);
            Assert.True(AlohaCommonSetting.Settings.AutoStartUp);
        }

        [Fact]
        public void Load_FileThatIsNotSettings_ReturnsFalse()
        {
            // Plain text that is not settings XML must make LoadSetting return false rather than
            // throw.
            File.WriteAllText(LicenseStore.SettingFilePath, "設定ファイルではありません");
            Assert.False(AlohaCommonSetting.LoadSetting());
        }

        [Fact]
        public void Load_MissingFile_IsMadeWithDefaults()
        {
            Assert.True(AlohaCommonSetting.LoadSetting());

            Assert.True(File.Exists(LicenseStore.SettingFilePath));
            Assert.False(AlohaCommonSetting.Settings.AutoStartUp);
            Assert.Equal(-1, AlohaCommonSetting.Settings.Port0ComNum);
        }
    }
}
