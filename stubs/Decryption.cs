// プロダクトキー復号処理 (Decryption) の代替です。本来の復号処理はソースに含まれていません。
// ライセンス確認のため、すべてのキーを拒否します（空のキーは Blankkey、それ以外は InvalidKey、残日数は 0）。
using System;

namespace regpkey
{
    class Decryption
    {
        public ResultCodes.ResultCode ValidatPkey(string pkey, DateTime date, out int retDays)
        {
            retDays = 0;
            return string.IsNullOrEmpty(pkey) ? ResultCodes.ResultCode.Blankkey : ResultCodes.ResultCode.InvalidKey;
        }
    }
}
