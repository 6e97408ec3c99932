/*
 * Builds the application data path by appending AppConst.CNS_APP_FOLDER directly to the all-users
 * common application data folder, with no separator added in between.
 */
using System;

namespace AppVariable
{
    /// <summary>
    /// 変数
    /// </summary>
    public static class AppVariable
    {
        #region パス
        /// <summary>
        /// アプリケーションデータの格納場所
        /// (共通アプリケーションデータフォルダ + AppConst.CNS_APP_FOLDER)
        /// </summary>
        public static string AppFilePath
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + AppConst.AppConst.CNS_APP_FOLDER;
            }
        }
        #endregion
    }
}
