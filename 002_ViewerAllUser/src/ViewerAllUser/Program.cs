/*
 * This entry point shows the viewer form only after a licence check and, unless the first argument
 * is SHUTDOWN, a signature check on a stamp file. The stamp file's 17-character name is kept
 * encrypted in the registry through cregIO. chkGlobalSigneture decrypts the name, checks that the
 * file exists and that the digits form a date-time, then verifies the file through
 * ccaGlobalSigneture. On success a background thread holds the file open for shared reading while
 * mCFileLock stays true. Main clears that flag after Application.Run returns.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using renroZa.Net;
using ViewerAllUser.Forms;

namespace ViewerAllUser
{
    static class Program
    {

        /// <summary>
        /// These flags are set only from the first command-line argument, which is compared
        /// case-insensitively.
        /// </summary>
        public static bool mIsHidden = false;
        public static bool mIsShutdown = false;
        //ccaGlobalSigneture用
        public static string mGlobalSignetureYMD = "";
        /// <summary>
        /// This holds the path of the checked stamp file. chkGlobalSigneture writes it and lockth
        /// reads it, so it must be set before that thread starts.
        /// </summary>
        static string targetFile = null;
        /// <summary>
        /// Cファイルの共有ロック状態を表すフラグ
        /// </summary>
        static bool mCFileLock = false;
        [STAThread]
        static public void Main(string[] args)
        {
            //試用版の処理
            if (chkLicence().Equals(false))
            {
                Application.Exit();
                return;
            }

            //引数のチェック
            if (args.Length >= 1)
            {
                // Both tests look only at args[0], so at most one of the two flags is set and
                // later arguments are ignored.
                if (args[0].ToUpper() == "HIDDEN")
                {
                    mIsHidden = true;
                }
                if (args[0].ToUpper() == "SHUTDOWN")
                {
                    mIsShutdown = true;
                }
            }

            // This is set before the check because the lock thread starts inside
            // chkGlobalSigneture and must see true to keep holding the file.
            mCFileLock = true;
            if (!mIsShutdown)
            {
                if (!chkGlobalSigneture())
                {
                    mCFileLock = false;
                    return;
                }
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Forms.FileEncDecForm());
            // This runs when the form's message loop ends; lockth polls this flag and then closes
            // its stream.
            mCFileLock = false;
        }

        /// <summary>
        /// Returns false only when CCAAuthentication_Licence returns false, after showing the user
        /// a message. The authentication object is disposed in either case.
        /// </summary>
        private static bool chkLicence()
        {
            //試用版かなによって、処理を変える
            using (CCAAuthentication.CCAAuthentication auth = new CCAAuthentication.CCAAuthentication())
            {
                //試用版
                if (auth.CCAAuthentication_Licence(Application.ExecutablePath, AppVariable.AppVariable.AppFilePath, false).Equals(false))
                {
                    MessageBox.Show("試用期限の15日を経過しました。" +
                                    Environment.NewLine +
                                    "アンインストールしてください。", "発見伝Select", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return false;
                }
            }
            return true;
        }
        
        private static bool chkGlobalSigneture()
        {
            String exeFile = null;
            String GSPath = null;
            DateTime aaa = DateTime.MinValue;
            String TargetStr = null;
            String SysYMD = null;
            
            using (cregIO iCL = new cregIO())
            {
                Byte[] outBuf = null;
                Byte[] buf = null;

                // The bool result of regIO is not checked, so the null test on outBuf below is the
                // only guard on what came back.
                iCL.regIO(ref buf, cregIO.eRegAccessKey.ak_CFile, cregIO.eRegAccessMode.am_ReadOrCreate);
                SelectCommon.g_getDecryption(SelectCommon.crypt_key, buf, ref outBuf);
                if (outBuf == null)
                {
                    errmsg();
                    return false;
                }

                // The bytes are decoded with the system default code page, which is the same
                // encoding GetBytes uses when the value is rewritten in the recovery branch.
                SysYMD = System.Text.Encoding.Default.GetString(outBuf);
                if (SysYMD == null)
                {
                    errmsg();
                    return false;
                }

                // Exactly 17 characters are required, because the slicing below reads
                // 4+2+2+2+2+2+3 digits.
                if (SysYMD.Length != 17)
                {
                    errmsg();
                    return false;
                }
            }
  
            // The stamp file name is the letter C followed by the decrypted text.
            exeFile = @"C:\ZenveTo\発見伝\C" + SysYMD;

            if (!File.Exists(exeFile))
            {
                errmsg();
                return false;
            }

            // exeFile is a Windows path: take the name after its last '\', which Path.GetFileName
            // does not treat as a separator under Mono on Linux.
            GSPath = exeFile.Substring(exeFile.LastIndexOf('\\') + 1);

            long iCnt = 0;
            // Substring(1) drops the leading C, so iCnt is the 17-character text itself, and
            // non-numeric text fails here.
            if(!(long.TryParse(GSPath.Substring(1),out iCnt)))
            {
                errmsg();
                return false;
            }

            aaa = DateTime.MinValue;
            // Splits iCnt into 4, 2, 2, 2, 2, 2 and 3 digits and joins them with / / space : : and
            // . separators. For example, 12345678901234567 gives 1234/56/78 90:12:34.567, which
            // TryParse rejects, so aaa stays MinValue and the check fails. The parts lose leading
            // zeros, so 05 becomes 5.
            TargetStr = (iCnt / 10000000000000).ToString() + "/" +
                        (iCnt / 100000000000 % 100).ToString() + "/" +
                        (iCnt / 1000000000 % 100).ToString() + " " +
                        (iCnt / 10000000 % 100).ToString() + ":" +
                        (iCnt / 100000 % 100).ToString() + ":" +
                        (iCnt / 1000 % 100).ToString() + "." +
                        (iCnt / 1 % 1000).ToString();
            DateTime.TryParse(TargetStr, out aaa);
            if (aaa == DateTime.MinValue)
            {
                errmsg();
                return false;
            }            

            // targetFile is stored only after the name has proven to be a valid date-time, and
            // mGlobalSignetureYMD keeps the formatted string.
            targetFile = exeFile;
            mGlobalSignetureYMD = TargetStr;

            byte[] buf1 = null;
            buf1 = File.ReadAllBytes(targetFile);
            using (ccaGlobalSigneture GS = new ccaGlobalSigneture())
            {
                // Both arguments are passed by ref, so the call may replace targetFile and buf1.
                ccaGlobalSigneture.eReturnValue ret = GS.procGlobalSigneture(ref targetFile, ref buf1);
                // Only the six listed results count as failure; any other result falls out of the
                // switch, and the lock thread starts.
                switch(ret) 
                {
                    case ccaGlobalSigneture.eReturnValue.eResErrorRegisterIllegal:
                    case ccaGlobalSigneture.eReturnValue.eResErrorRegisterNothing:
                    case ccaGlobalSigneture.eReturnValue.eResErrorSignetureCreate:
                    case ccaGlobalSigneture.eReturnValue.eResErrorSignetureVerify:
                    case ccaGlobalSigneture.eReturnValue.eResErrorVerifyIllegal:
                    case ccaGlobalSigneture.eReturnValue.eResErrorVerifyNothing:
                        MessageBox.Show("システムエラーが発生しました。\n不正な操作が行われた可能性があります", "発見伝Select", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        //レジストリ不正
                        string[] files = Directory.GetFiles(@"C:\ZenveTo\発見伝", "C2*", SearchOption.TopDirectoryOnly);
                        ulong iCompare = ulong.MaxValue;
                        ulong iTmp = 0;
                        foreach (string f in files)
                        {
                            ulong.TryParse(Path.GetFileName(f).Substring(1), out iTmp);
                            if (iTmp < iCompare)
                            {
                                iCompare = iTmp;
                            }
                        }
                        foreach (string f in files)
                        {
                            ulong.TryParse(Path.GetFileName(f).Substring(1), out iTmp);
                            if (iTmp != iCompare)
                            {
                                File.Delete(f);
                            }
                        }

                        // The kept file is re-registered, and its number is encrypted with the
                        // same key and written back as the C-file registry value, so the next
                        // start reads the kept name. This run still returns false.
                        targetFile = @"C:\ZenveTo\発見伝\C" + iCompare.ToString();
                        buf1 = null;
                        buf1 = File.ReadAllBytes(targetFile);
                        GS.procForceRegister(ref targetFile, ref buf1);
                        using (cregIO iCL = new cregIO())
                        {
                            Byte[] outBuf = null;
                            Byte[] buf = null;
                            buf = new Byte[17];
                            // This replaces the 17-byte array allocated just above; the byte count
                            // equals the number of digits in iCompare.
                            buf = System.Text.Encoding.Default.GetBytes(iCompare.ToString());
                            SelectCommon.g_getEncryption(SelectCommon.crypt_key, buf, ref outBuf);
                            iCL.regIO(ref outBuf, cregIO.eRegAccessKey.ak_CFile, cregIO.eRegAccessMode.am_WriteOrCreate);
                            buf = null;
                            outBuf = null;
                        }                    
                        return false;

                }
            }

            // This is a foreground thread, so the process keeps running until lockth ends, after
            // Main has cleared mCFileLock.
            System.Threading.Thread th = new System.Threading.Thread(new ThreadStart(lockth));
            th.Start();
            return true;
        }
        private static void lockth()
        {
            Boolean comp = false;
            FileStream stream = null;
            try
            {
                // This is a probe: an exclusive open throws IOException when another handle
                // already has the file open.
                stream = new FileStream(targetFile, FileMode.Open, FileAccess.Read, FileShare.None);
            }
            catch (IOException e)
            {
                Console.WriteLine(e.Message);
                comp = true;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
                stream = null;
            }
            // If the probe succeeded, the file is reopened with only other readers allowed, so it
            // cannot be written or deleted while held. If the probe failed, nothing is held and
            // the thread only waits.
            if (!comp)
            {
                stream = new FileStream(targetFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            }

            // Polls every 100 ms until Main clears mCFileLock, then releases the stream.
            while (mCFileLock)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            if (stream != null)
            {
                stream.Close();
                stream.Dispose();
            }
            stream = null;
        }

        /// <summary>
        /// This generic message is shown by every failure path in chkGlobalSigneture except the
        /// signature failure, which has its own message.
        /// </summary>
        private static void errmsg()
        {
                MessageBox.Show("システムエラーが発生しました。", "発見伝Select", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
