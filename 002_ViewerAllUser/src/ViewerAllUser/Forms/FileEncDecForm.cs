/*
 * Runs the encrypt/decrypt window. Each button picks files, gets a password from fmPassWord or
 * from getStrongPassWord, and passes both to a renroZaNet whose progress event drives the bar and
 * label. renroZaNet.eReturnValue results are turned into message-box text by getResultMessage.
 * Program.mIsHidden keeps the window and its taskbar entry out of sight, and Program.mIsShutdown
 * closes the window as soon as it is first shown. The strong password is made once per process and
 * reused by every later strong encryption.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;
using renroZa.Net;

namespace ViewerAllUser.Forms
{
    public partial class FileEncDecForm : Form
    {
        /// <summary>
        /// 強力暗号化のパスワードに使う文字(数字1～9、英大文字A-Z)と桁数
        /// </summary>
        private const string STRONG_PWD_CHARS = "123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// Eight characters drawn from 35 symbols; the digit 0 is not among them.
        /// </summary>
        private const int STRONG_PWD_LENGTH = 8;

        private const string MSG_ENC_OK = "暗号化しました。\n暗号化ファイル(.packed)は元のファイルと同じフォルダに保存しました。";
        private const string MSG_DEC_OK = "復号化しました。\n暗号化ファイルと同じフォルダに保存しました。";

        /// <summary>
        /// 強力暗号化のパスワード(起動毎に一度だけ作ります)
        /// </summary>
        private static string mStrongPassWord = null;

        /// <summary>
        /// Program.mIsHidden must already be set when the form is built, because the taskbar flag
        /// is read only here.
        /// </summary>
        public FileEncDecForm()
        {
            InitializeComponent();

            // HIDDEN で起動したときは、タスクバーにも表示しません
            if (Program.mIsHidden)
            {
                this.ShowInTaskbar = false;
            }
        }

        /// <summary>
        /// Every attempt to show the form passes through here, including Show and Application.Run,
        /// so hidden mode stays invisible even though the form is created normally.
        /// </summary>
        protected override void SetVisibleCore(bool value)
        {
            // HIDDEN で起動したときは、画面を表示しません
            base.SetVisibleCore(value && !Program.mIsHidden);
        }

        private void FileEncDecForm_Shown(object sender, EventArgs e)
        {
            // SHUTDOWN で起動したときは、すぐに閉じて終了します
            if (Program.mIsShutdown)
            {
                // Closing in Shown ends Application.Run's message loop when this is the main form.
                this.Close();
            }
        }

        /// <summary>
        /// 暗号化ボタン：選んだファイルを入力したパスワードで暗号化します。
        /// </summary>
        private void btnEncrypt_Click(object sender, EventArgs e)
        {
            // A cancelled dialog returns null, and nothing further happens.
            string[] files = selectFiles("暗号化するファイルを選択してください。", "すべてのファイル (*.*)|*.*");
            if (files == null)
            {
                return;
            }

            string passWord = inputPassWord();
            if (passWord == null)
            {
                return;
            }

            showResult(doEncrypt(files, passWord), MSG_ENC_OK);
        }

        /// <summary>
        /// 強力暗号化ボタン：選んだファイルを作ったパスワードで暗号化し、そのパスワードを表示します。
        /// </summary>
        private void btnStrongEncrypt_Click(object sender, EventArgs e)
        {
            string[] files = selectFiles("暗号化するファイルを選択してください。", "すべてのファイル (*.*)|*.*");
            if (files == null)
            {
                return;
            }

            // Returns the same cached password each time within one process.
            string passWord = getStrongPassWord();
            renroZaNet.eReturnValue ret = doEncrypt(files, passWord);
            // On failure only the error is shown, so a password is never displayed for files that
            // were not packed.
            if (ret != renroZaNet.eReturnValue.er_OK)
            {
                showResult(ret, MSG_ENC_OK);
                return;
            }

            // The generated password is passed to StrongEncPwdMessage, shown modally over this
            // form.
            using (StrongEncPwdMessage dlg = new StrongEncPwdMessage(passWord))
            {
                dlg.ShowDialog(this);
            }
        }

        /// <summary>
        /// 復号化ボタン：選んだ暗号化ファイルを入力したパスワードで復号化します。
        /// </summary>
        private void btnDecrypt_Click(object sender, EventArgs e)
        {
            string[] files = selectFiles("復号化するファイルを選択してください。", "暗号化ファイル (*.packed)|*.packed");
            if (files == null)
            {
                return;
            }

            // Every file is checked before the password is asked for, and a single plain file
            // rejects the whole batch.
            if (!chkPackedFiles(files))
            {
                showResult(renroZaNet.eReturnValue.er_InvalidPackFile, MSG_DEC_OK);
                return;
            }

            string passWord = inputPassWord();
            if (passWord == null)
            {
                return;
            }

            showResult(doDecrypt(files, passWord), MSG_DEC_OK);
        }

        /// <summary>
        /// ファイルを暗号化します。暗号化ファイルは元のファイルと同じフォルダに書き込みます。
        /// </summary>
        public renroZaNet.eReturnValue doEncrypt(string[] files, string passWord)
        {
            // The pack stores names without folders. The output folder is that of the first file,
            // so files picked from several folders all pack next to the first one.
            string[] fileNames = new string[files.Length];
            for (int i = 0; i < files.Length; i++)
            {
                fileNames[i] = Path.GetFileName(files[i]);
            }

            // The instance is disposed when the call returns; progress events fire only during
            // doEncryptFromFiles.
            using (renroZaNet rz = newRenroZaNet())
            {
                return rz.doEncryptFromFiles(fileNames, files, Path.GetDirectoryName(files[0]), passWord);
            }
        }

        /// <summary>
        /// すべてのファイルが暗号化ファイル(パック形式)かどうかを返します。
        /// </summary>
        public bool chkPackedFiles(string[] files)
        {
            // No progress handler is attached because this call only inspects the files; it
            // returns false at the first non-OK file.
            using (renroZaNet rz = new renroZaNet())
            {
                foreach (string f in files)
                {
                    if (rz.IsPackedFile(f) != renroZaNet.eReturnValue.er_OK)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 暗号化ファイルを復号化します。暗号化ファイルと同じフォルダに書き込みます。
        /// </summary>
        public renroZaNet.eReturnValue doDecrypt(string[] files, string passWord)
        {
            using (renroZaNet rz = newRenroZaNet())
            {
                // Output goes to the folder of the first selected pack, whatever folders the
                // others are in.
                return rz.doDecryptFromFiles(files, Path.GetDirectoryName(files[0]), passWord);
            }
        }

        /// <summary>
        /// 処理結果のメッセージを返します。
        /// </summary>
        public static string getResultMessage(renroZaNet.eReturnValue ret, string okMessage)
        {
            // Any code not listed, such as a future one, falls to the generic unknown-error text.
            switch (ret)
            {
                case renroZaNet.eReturnValue.er_OK:
                    return okMessage;
                case renroZaNet.eReturnValue.er_PasswordFailLocalSigneture:
                    return "パスワードが違います。";
                case renroZaNet.eReturnValue.er_PasswordFailGlobalSigneture:
                    return "このパソコンでは復号化できません。\n(グローバルシグネチャーが一致しないか、登録されていません)";
                case renroZaNet.eReturnValue.er_InvalidPackFile:
                    return "暗号化されたファイルではありません。";
                case renroZaNet.eReturnValue.er_DecryptedFileIsAlreadyExist:
                    return "復号先に同じ名前のファイルが既にあります。";
                case renroZaNet.eReturnValue.er_DecryptedFolderIsAlreadyExist:
                    return "復号先に同じ名前のフォルダが既にあります。";
                case renroZaNet.eReturnValue.er_OutOfMemory:
                    return "メモリーが不足しています。";
                case renroZaNet.eReturnValue.er_Parameter:
                    return "パラメーターが正しくありません。";
                default:
                    return "不明なエラーが発生しました。";
            }
        }

        /// <summary>
        /// 強力暗号化のパスワードを返します。数字1～9と英大文字A-Zの8文字で、
        /// 数字と英字を両方含みます(fmPassWord の入力チェックを通るように)。
        /// </summary>
        public static string getStrongPassWord()
        {
            // Cached after the first call, so every strong encryption in this process shares one
            // password.
            if (mStrongPassWord != null)
            {
                return mStrongPassWord;
            }

            string pwd;
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] b = new byte[1];
                // The whole string is redrawn until it has both a letter and a digit. About one
                // draw in eleven is all letters, so the loop usually runs once.
                do
                {
                    pwd = "";
                    while (pwd.Length < STRONG_PWD_LENGTH)
                    {
                        rng.GetBytes(b);
                        // 偏りが出ないように、文字数の倍数を超える値は捨てます
                        if (b[0] < (256 / STRONG_PWD_CHARS.Length) * STRONG_PWD_CHARS.Length)
                        {
                            // 256 / 35 is 7, so bytes 0 to 244 are kept and each symbol is hit
                            // exactly 7 times; bytes 245 to 255 are dropped. For example, byte 36
                            // gives index 1, which is '2'.
                            pwd += STRONG_PWD_CHARS[b[0] % STRONG_PWD_CHARS.Length];
                        }
                    }
                } while (!SelectCommon.g_ChkAlpha(pwd) || !SelectCommon.g_ChkNumeric(pwd));
            }

            mStrongPassWord = pwd;
            return mStrongPassWord;
        }

        /// <summary>
        /// 進み具合をプログレスバーとラベルに出す renroZaNet を作ります。
        /// </summary>
        private renroZaNet newRenroZaNet()
        {
            renroZaNet rz = new renroZaNet();
            // Every renroZaNet made here reports progress into this form's bar and label.
            rz.evtProgress += new renroZaNet.delProgress(rz_evtProgress);
            return rz;
        }

        private void rz_evtProgress(int totalCount, int currentCount, string fName)
        {
            this.prgProgress.Maximum = totalCount;
            // Math.Min keeps Value within Maximum, which ProgressBar requires: total 3 and current
            // 4 show 3.
            this.prgProgress.Value = Math.Min(currentCount, totalCount);
            this.lblProgress.Text = fName;
            // The work runs synchronously inside the click handler, so Refresh repaints now
            // instead of waiting for the message loop.
            this.prgProgress.Refresh();
            this.lblProgress.Refresh();
        }

        private string[] selectFiles(string title, string filter)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                dlg.Title = title;
                dlg.Filter = filter;
                // Several files can be picked, and they all go into one pack or decrypt call.
                dlg.Multiselect = true;
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return null;
                }
                return dlg.FileNames;
            }
        }

        private string inputPassWord()
        {
            using (fmPassWord dlg = new fmPassWord())
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                {
                    return null;
                }
                return dlg.GetInputPassWord();
            }
        }

        private void showResult(renroZaNet.eReturnValue ret, string okMessage)
        {
            // Information icon on success, Warning for every error code.
            MessageBox.Show(this, getResultMessage(ret, okMessage), AppConst.AppConst.MSGBOX_TITLE, MessageBoxButtons.OK,
                ret == renroZaNet.eReturnValue.er_OK ? MessageBoxIcon.Information : MessageBoxIcon.Warning);
        }
    }
}
