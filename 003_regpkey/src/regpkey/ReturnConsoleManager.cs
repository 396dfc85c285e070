/*
 * Prints a fixed six-line result block to standard output: the result code as an integer, the key,
 * the day count, two empty lines, and then the exception message or an empty line.
 */
using System;

namespace regpkey
{
    /// <summary>
    /// コンソール出力
    /// </summary>
    class ReturnConsoleManager
    {
        /// <summary>
        /// コンソール出力
        /// </summary>
        /// <param name="resultCode">結果コード</param>
        /// <param name="pkey">プロダクトキー(コード)</param>
        /// <param name="days">プロダクトキー(有効期限)</param>
        /// <param name="e">想定外処理時の例外</param>
        public static void ReturnReadResult(ResultCodes.ResultCode resultCode, string pkey, int days, Exception e)
        {
            Console.WriteLine((int)resultCode);
            // A null key prints as an empty line.
            Console.WriteLine(pkey);
            Console.WriteLine(days);
            Console.WriteLine(string.Empty);
            Console.WriteLine(string.Empty);
            if (e == null)
                Console.WriteLine(string.Empty);
            else
                Console.WriteLine(e.Message);
        }
    }
}
