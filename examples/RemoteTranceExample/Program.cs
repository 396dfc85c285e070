/*
 * Attaches a console printer to ClassFileInfo.OnTrance, then calls DataTrance twice; the handler
 * prints the Mode and TelNum carried by each event argument.
 */
using System;
using RemoteTranceObject;

namespace RemoteTranceExample
{
    /// <summary>
    /// ClassFileInfo の使用例: OnTrance を購読し、2 件の着信を DataTrance で渡して表示します
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            ClassFileInfo fileInfo = new ClassFileInfo();
            fileInfo.OnTrance += e => Console.WriteLine("モード: {0}  電話番号: {1}", e.Mode, e.TelNum);
            fileInfo.DataTrance(1, "0312345678");
            fileInfo.DataTrance(2, "09087654321");
        }
    }
}
