/*
 * A password entry dialog that closes through OK only after blnChkPassWord accepts the text. On
 * rejection a warning box explains why and the dialog stays open. Cancel or closing the window
 * leaves DialogResult as Cancel. The caller reads the text through GetInputPassWord after the
 * dialog ends.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ViewerAllUser.Forms
{
    public partial class fmPassWord : Form
    {
        [DllImport("user32.dll")]
        static extern int GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();
        [DllImport("user32.dll")]
        static extern bool AttachThreadInput(int idAttach, int idAttachTo, bool fAttach);

        public fmPassWord()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Briefly joins this thread's input processing to the thread of the foreground window so
        /// that Activate can bring this form forward, then detaches again.
        /// </summary>
        private void this_activate()
        {
            int myThreadID;
            int winThreadID = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            myThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;
            AttachThreadInput(myThreadID, winThreadID, true);
            this.Activate();
            AttachThreadInput(myThreadID, winThreadID, false);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams param = base.CreateParams;
                // ORs one extra bit into the window class style used when the handle is created.
                param.ClassStyle = param.ClassStyle | 0x0200;
                return param;
            }
        }


        /// <summary>
        /// TEXTBOXの値を渡します。
        /// </summary>
        /// <returns>password string</returns>
        public string GetInputPassWord()
        {
            return this.txtPassWord.Text;
        }

        /// <summary>
        /// OKボタンが押された時、入力値をチェックします。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, EventArgs e)
        {
            //8文字以上の入力チェック
            if (!blnChkPassWord())
            {
                // Setting None keeps a modally shown form open, so the user can correct the entry.
                this.DialogResult = DialogResult.None;
                return;
            }

            // Setting OK on a modal form closes it and makes ShowDialog return OK.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// キャンセルボタンが押された時、このフォームを閉じる。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // The designer also gives btnClose DialogResult Cancel, so ShowDialog returns Cancel.
            this.Close();
        }

        /// <summary>
        /// パスワードの入力値をチェック
        /// ８文字以上、半角英数字
        /// </summary>
        /// <returns>チェック結果</returns>
        private bool blnChkPassWord()
        {
            bool blnRtn = false;

            // The checks run in order and stop at the first failure, each with its own warning:
            // blank text, fewer than 8 characters, any non-alphanumeric character, then a missing
            // letter or digit. For example, abcdefgh passes the first three checks and fails the
            // last.
            string strpassWord = this.txtPassWord.Text;

            if (strpassWord.Trim().Length == 0)
            {                
                MessageBox.Show("暗号化パスワードを入力してください。", "発見伝Select", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else if (strpassWord.Length < 8)
            {
                // Length here counts the untrimmed text, unlike the blank check above, which trims
                // it.
                MessageBox.Show("８桁以上入力してください。", "発見伝Select", MessageBoxButtons.OK, MessageBoxIcon.Warning);                
            }
            else if (!SelectCommon.g_chkAlphanumeric(strpassWord))//半角英数字以外はエラーを返します
            {
                MessageBox.Show("半角英数字のみ入力してください。", "発見伝Select", MessageBoxButtons.OK, MessageBoxIcon.Warning);              
            }
            else if (!SelectCommon.g_ChkAlpha(strpassWord) || !SelectCommon.g_ChkNumeric(strpassWord))
            {
                MessageBox.Show("半角英字と半角数字を含めて入力してください。", "発見伝Select", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                blnRtn = true; 
            }

            return blnRtn;
        }

        
    }
}
