using System.Windows.Forms;

namespace AppConst
{
    /// <summary>
    /// 定数
    /// </summary>
    public static class AppConst
    {
        #region 文字定数
        /// <summary>
        /// MessageBox用の文言
        /// </summary>
        public const string MSGBOX_TITLE = "発見伝Select";

        /// <summary>
        /// フォルダパス
        /// アプリケーションデータの格納場所
        /// </summary>
        public const string CNS_APP_FOLDER = @"\ZenveTo\発見伝";

        /// <summary>
        /// INIファイル
        /// </summary>
        public const string CNS_INI_FILE = @"\DirectoryWatcher.ini";

        /// <summary>
        /// DBファイル
        /// </summary>
        public const string CNS_DB_NAME = @"\ManagerDB.sdf";

        /// <summary>
        /// DBフォルダ
        /// </summary>
        public const string CNS_DB_DIR = @"\DB";

        /// <summary>
        /// ファイル操作コード
        /// </summary>
        public const string strFileActionCode = "002";

        /// <summary>
        /// アプリケーション操作コード
        /// </summary>
        public const string strApliCode = "001";

        /// <summary>
        /// エラーコード
        /// </summary>
        public const int iErrorCode = -1;

        /// <summary>
        /// コントロール有効
        /// </summary>
        public const int controlEffectiveCode = 2;

        /// <summary>
        /// コントロール無効
        /// </summary>
        public const int controlInvalidityCode = 1;

        /// <summary>
        /// WARNING画面デフォルトサイズ
        /// </summary>
        public const int CNS_FORM_SETTING_X = 25, CNS_FORM_SETTING_Y = 25;

        /// <summary>
        /// ボタンOFF
        /// </summary>
        public const int CNS_BUTTON_OFF = 1;

        /// <summary>
        /// ボタンON
        /// </summary>
        public const int CNS_BUTTON_ON = 2;

        /// <summary>
        /// 警告ログ文字
        /// </summary>
        public const string CNS_WARNING_ALLLOG = "全警告ログ";

        #region 操作ログ

        /// <summary>
        /// デフォルトディレクトリ
        /// </summary>
        public const string CNS_DEFAULT_DIRECTORY = "";

        /// <summary>
        /// デフォルトファイル名
        /// </summary>
        public const string CNS_DEFAULT_FILE_NAME = "out.csv";

        /// <summary>
        /// 開始日時のハッシュテーブルのキー
        /// </summary>
        public const string CNS_FILEACTION_TIMESTART = "fileActionTimeStart";

        /// <summary>
        /// 終了日時のハッシュテーブルのキー
        /// </summary>
        public const string CNS_FILEACTION_TIMEEND = "fileActionTimeEnd";

        /// <summary>
        /// 操作の種別
        /// </summary>
        public const string CNS_FILEACTION_LST = "fileActionLst";

        /// <summary>
        /// ユーザー名のハッシュテーブルのキー
        /// </summary>
        public const string CNS_USERID = "userID";

        /// <summary>
        /// 開始日時のハッシュテーブルのキー
        /// </summary>
        public const string CNS_ACTIONTIMESTART = "actionTimeStart";

        /// <summary>
        /// 終了日時のハッシュテーブルのキー
        /// </summary>
        public const string CNS_ACTIONTIMEEND = "actionTimeEnd";

        /// <summary>
        /// 操作名のハッシュテーブルのキー
        /// </summary>
        public const string CNS_ACTIONNAMELST = "actionName";
        #endregion

        #region INIファイルを読み込むためのメソッドに引数
        /// <summary>
        /// INIセクション
        /// </summary>
        public const string CNS_INI_SECTION_FILTER = "FILTER";

        /// <summary>
        /// INIエントリ
        /// </summary>
        public const string CNS_INI_ENTRY_FILTER = "FPATH";
        #endregion
        #endregion
    }
}
