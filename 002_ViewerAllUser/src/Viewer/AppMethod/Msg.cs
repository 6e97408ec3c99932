/*
 * Holds captions for information, question, error and warning message boxes; the information and
 * question captions share one text.
 */
using System.Windows.Forms;

namespace Viewer.AppMethod
{
    class Msg
    {
        private const string MSG_INFO_TITLE = "確認";

        private const string MSG_QUE_TITLE = "確認";

        private const string MSG_ERR_TITLE = "エラー";

        private const string MSG_WAR_TITLE = "警告";

    }
}
