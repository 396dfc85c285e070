/*
 * Launches each program through mono from the test output folder with stdout redirected, collects
 * its lines and exit code once it ends, and reads an accepted socket on the engine port until it
 * closes. TempDir gives every test a fresh folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

// 作業フォルダ・レジストリ・ポート 60005 を共有するため、テストは順に実行する
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlohaTests
{
    /// <summary>
    /// テスト用の共通処理（プログラムの起動、エンジン側ポートでの受信）
    /// </summary>
    static class Run
    {
        // 各プログラムとログ設定ファイルがコピーされるテスト出力フォルダ
        public static readonly string BinDir = AppDomain.CurrentDomain.BaseDirectory;

        public static string TempDir()
        {
            // The GUID in N format, 32 hex digits without hyphens, keeps each folder unique; the
            // folders are never removed.
            string dir = Path.Combine(Path.GetTempPath(), "aloha-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// テスト出力フォルダ (または絶対パス) のプログラムを mono で起動します
        /// </summary>
        public static Process Start(string exe, string args, string workDir, string registryPath = null)
        {
            // Path.Combine returns exe unchanged when it is an absolute path; only the program
            // path is quoted, so args pass through as written.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, exe) + "\" " + args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.WorkingDirectory = workDir;
            // Without a registryPath the child inherits this process's environment, including the
            // MONO_REGISTRY_PATH that RegpkeyTests.StoreKey sets.
            if (registryPath != null)
            {
                info.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryPath;
            }
            return Process.Start(info);
        }

        /// <summary>
        /// 終了まで待ち、終了コードと標準出力の各行を返します
        /// </summary>
        public static int Exit(Process process, out string[] lines)
        {
            // Reading all output before waiting keeps a full pipe from stalling the child.
            lines = process.StandardOutput.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.True(process.WaitForExit(30000));
            return process.ExitCode;
        }

        /// <summary>
        /// 受け付けた接続から、相手が閉じるまでに届いた電文を返します
        /// </summary>
        public static string Receive(Task<TcpClient> accept)
        {
            Assert.True(accept.Wait(30000), "接続がありません。");
            using (TcpClient client = accept.Result)
            using (var reader = new StreamReader(client.GetStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
