// 代替クラス(スタブ): ライセンスモジュール CCAAuthentication
// ライセンスモジュールはこのプロジェクトに含まれません。試用期限のチェックは常に「期限切れ」
// (false)を返し、プログラムはそこで終わります。これを通す引数・設定・日付はありません。
using System;

namespace CCAAuthentication
{
    public class CCAAuthentication : IDisposable
    {
        /// <summary>
        /// ライセンスを確認します。このスタブは常に false (試用期限切れ)を返します。
        /// </summary>
        public bool CCAAuthentication_Licence(string exePath, string appFilePath, bool isLicence)
        {
            return false;
        }

        public void Dispose()
        {

        }
    }
}
