// アロハCTIエンジンⅡ (AlohaSettingAppli.exe) の代替です。本来のエンジンは電話機器を制御するもので、ソースに含まれていません。
// "AlohaCTIEngine2" ミューテックスを保持して 127.0.0.1:60005 で待ち受け、受信した電文を表示し、"AlohaShutdown" で終了します。
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace AlohaSettingAppli
{
    class Program
    {
        static void Main(string[] args)
        {
            using (Mutex mutex = new Mutex(true, "AlohaCTIEngine2"))
            {
                TcpListener listener = new TcpListener(IPAddress.Loopback, 60005);
                listener.Start();
                Console.WriteLine("アロハCTIエンジンⅡ(代替)を起動しました。");
                string message = string.Empty;
                byte[] buffer = new byte[1024];
                while (message != "AlohaShutdown")
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        message = Encoding.UTF8.GetString(buffer, 0, client.GetStream().Read(buffer, 0, buffer.Length));
                        Console.WriteLine(message);
                    }
                }
                listener.Stop();
            }
        }
    }
}
