/*
 * Starts regpkey.exe under mono and checks its exit code and output lines for -r, -w, -d and bad
 * arguments, plus its start-up log cleanup. Each run gets a registry folder through
 * MONO_REGISTRY_PATH: either a fresh empty one, or StoredRegistry, which this test process fills
 * once with a key and a date. With the stub Decryption, every key is refused.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Xunit;

namespace AlohaTests
{
    /// <summary>
    /// regpkey.exe をプロセスとして起動（レジストリは MONO_REGISTRY_PATH の一時フォルダ）
    /// </summary>
    public class RegpkeyTests
    {
        const string RegKeyPath = "Software\\CLASSES\\CLSID\\{59979f7b-554d-4c0b-b3c5-7b0daa35a737}\\Information";

        // キーと登録日を格納済みのレジストリ（このプロセスのレジストリを向けて書き込む）
        static readonly string StoredRegistry = StoreKey();

        /// <summary>
        /// Runs once in the static initializer; pointing this process's MONO_REGISTRY_PATH at the
        /// new folder first makes the Registry.LocalMachine write below land there, so child
        /// processes can be handed the same folder.
        /// </summary>
        static string StoreKey()
        {
            string dir = Run.TempDir();
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", dir);
            using (RegistryKey reg = Registry.LocalMachine.CreateSubKey(RegKeyPath))
            {
                reg.SetValue("PKEY", "ABCDE-12345-FGHIJ", RegistryValueKind.String);
                reg.SetValue("PDAY", "2026/12/01", RegistryValueKind.String);
            }
            return dir;
        }

        static int Regpkey(string args, string registryPath, out string[] lines)
        {
            return Run.Exit(Run.Start("regpkey.exe", args, Run.BinDir, registryPath), out lines);
        }

        [Fact]
        public void Read_ReportsBlankWithoutKeyAndRefusesStoredKey()
        {
            string[] lines;
            // The seventh, empty entry comes from splitting output that ends in a newline.
            Assert.Equal(99, Regpkey("-r", Run.TempDir(), out lines));
            Assert.Equal(new[] { "5", "", "0", "", "", "", "" }, lines);

            // A stored key still gives exit 0; only the first three lines are checked, with the
            // key echoed between 6 and 0.
            Assert.Equal(0, Regpkey("-r", StoredRegistry, out lines));
            Assert.Equal(new[] { "6", "ABCDE-12345-FGHIJ", "0" }, new[] { lines[0], lines[1], lines[2] });
        }

        [Fact]
        public void Write_SendsRefusalToEngineAndStoresNothing()
        {
            string registry = Run.TempDir();
            var listener = new TcpListener(IPAddress.Loopback, 60005);
            listener.Start();
            try
            {
                string[] lines;
                foreach (string args in new[] { "-w NEWKEY-0001", "-w" })
                {
                    // Each accept is started before regpkey runs, and the engine side must receive
                    // exactly 6 both for a new key and for a missing one before the process exits
                    // with 0.
                    var accept = listener.AcceptTcpClientAsync();
                    var process = Run.Start("regpkey.exe", args, Run.BinDir, registry);
                    Assert.Equal("6", Run.Receive(accept));
                    Assert.Equal(0, Run.Exit(process, out lines));
                }
            }
            finally
            {
                listener.Stop();
            }
            // Mono keeps registry values in values.xml files, so finding none anywhere under the
            // folder means no key was stored.
            Assert.Empty(Directory.GetFiles(registry, "values.xml", SearchOption.AllDirectories));
        }

        [Fact]
        public void Date_PrintsStoredDateOrBlank()
        {
            string[] lines;
            Assert.Equal(0, Regpkey("-d", StoredRegistry, out lines));
            Assert.Equal("2026/12/01", lines[0]);

            Assert.Equal(99, Regpkey("-d", Run.TempDir(), out lines));
            Assert.Equal("5", lines[0]);
        }

        [Theory]
        [InlineData("")]
        [InlineData("-x")]
        public void OtherArguments_ReportFirstArgError(string args)
        {
            string[] lines;
            Assert.Equal(99, Regpkey(args, Run.TempDir(), out lines));
            Assert.Equal("91", lines[0]);
        }

        [Fact]
        public void Start_DeletesLogFilesOlderThanKeptDays()
        {
            string logDir = Path.Combine(Run.BinDir, "Log", "regpkey");
            Directory.CreateDirectory(logDir);
            // The first two files use the regpkey_yyyyMMdd.log form: at 31 days old the first must
            // go and at 1 day the second stays, while memo.txt, just as old, is kept because its
            // name does not match.
            string oldFile = Path.Combine(logDir, "regpkey" + DateTime.Now.AddDays(-31).ToString("'_'yyyyMMdd'.log'"));
            string newFile = Path.Combine(logDir, "regpkey" + DateTime.Now.AddDays(-1).ToString("'_'yyyyMMdd'.log'"));
            string otherFile = Path.Combine(logDir, "memo.txt");
            File.WriteAllText(oldFile, "old");
            File.WriteAllText(newFile, "new");
            File.WriteAllText(otherFile, "other");
            File.SetLastWriteTime(oldFile, DateTime.Now.AddDays(-31));
            File.SetLastWriteTime(otherFile, DateTime.Now.AddDays(-31));

            string[] lines;
            // The exit code is not checked: the cleanup is expected even though -r on an empty
            // registry ends with 99.
            Regpkey("-r", Run.TempDir(), out lines);

            Assert.False(File.Exists(oldFile));
            Assert.True(File.Exists(newFile));
            Assert.True(File.Exists(otherFile));
        }
    }
}
