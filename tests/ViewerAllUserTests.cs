/*
 * Tests the viewer's start-up checks, registry helpers and forms. ProgramTests call Program's
 * private chkGlobalSigneture by reflection with Root as the current folder and store the C file
 * name encrypted in the registry through SelectCommon and cregIO. FormTests cover the password
 * dialog's rules, FileEncDecForm's encrypt and decrypt paths, and the hidden and shutdown start
 * modes. Ui.Answer closes any message box raised during a call and returns its text for the
 * assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using renroZa.Net;
using ViewerAllUser.Forms;
using Xunit;

namespace ViewerAllUser.Tests
{
    public class ProgramTests : Work
    {
        /// <summary>
        /// A Windows absolute path; on Linux it is a relative name, so it resolves under the
        /// current folder that Check sets to Root.
        /// </summary>
        private const string CFolder = @"C:\ZenveTo\発見伝";
        /// <summary>
        /// Looked up by reflection because the method is private and static.
        /// </summary>
        private static readonly MethodInfo chkGlobalSigneture = typeof(Program).GetMethod("chkGlobalSigneture", BindingFlags.Static | BindingFlags.NonPublic);
        private static readonly FieldInfo mCFileLock = typeof(Program).GetField("mCFileLock", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// Stores the name as the registry reads it: default-encoded bytes, encrypted with
        /// crypt_key, in cregIO's ak_CFile slot.
        /// </summary>
        private static void WriteBrioche(string name)
        {
            byte[] outBuf = null;
            SelectCommon.g_getEncryption(SelectCommon.crypt_key, Encoding.Default.GetBytes(name), ref outBuf);
            using (cregIO io = new cregIO())
            {
                Assert.True(io.regIO(ref outBuf, cregIO.eRegAccessKey.ak_CFile, cregIO.eRegAccessMode.am_WriteOrCreate));
            }
        }

        private static string ReadBrioche()
        {
            byte[] buf = null, outBuf = null;
            using (cregIO io = new cregIO())
            {
                // ReadOrCreate makes the default value when none exists, as
                // RegistryClassesReadWhatIsWritten shows.
                io.regIO(ref buf, cregIO.eRegAccessKey.ak_CFile, cregIO.eRegAccessMode.am_ReadOrCreate);
            }
            SelectCommon.g_getDecryption(SelectCommon.crypt_key, buf, ref outBuf);
            // Null means decryption failed, for example on the default zero bytes.
            return outBuf == null ? null : Encoding.Default.GetString(outBuf);
        }

        /// <summary>Program.Main の後の起動チェックを、カレントフォルダを Root にして呼びます</summary>
        private bool Check(out List<string> msgs)
        {
            string cwd = Directory.GetCurrentDirectory();
            // The current folder is process-wide; finally restores it even when the check throws.
            Directory.SetCurrentDirectory(Root);
            try
            {
                bool ret = false;
                // Null target and null arguments because the method is static and parameterless.
                msgs = Ui.Answer(() => ret = (bool)chkGlobalSigneture.Invoke(null, null));
                // 通ったときに起動したロックのスレッドが、ロックを取るか(mCFileLock が true)終わるのを待ちます
                Thread.Sleep(ret ? 300 : 0);
                return ret;
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        private static bool IsLocked(string file)
        {
            try
            {
                // Opening with FileShare.None succeeds only when no other handle is open, so an
                // IOException means the file is held.
                using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }

        private static void StartInThisDomain()
        {
            // Data crosses into this domain through its slots because DoCallBack runs a static
            // method with no parameters.
            string[] args = (string[])AppDomain.CurrentDomain.GetData("args");
            List<string> msgs = Ui.Answer(() => Program.Main(args));
            AppDomain.CurrentDomain.SetData("msgs", msgs.ToArray());
            // One value tells whether either start flag was left set.
            AppDomain.CurrentDomain.SetData("flags", Program.mIsHidden || Program.mIsShutdown);
        }

        [Fact]
        public void StartShowsTheTrialMessageAndEnds()
        {
            foreach (string[] args in new[] { new string[0], new[] { "HIDDEN" }, new[] { "SHUTDOWN" } })
            {
                // Application.Exit は画面のスレッドに終了を送るので、別の AppDomain で起動します
                AppDomain ad = AppDomain.CreateDomain("start", null, AppDomain.CurrentDomain.SetupInformation);
                // Each run gets a new domain with the same setup, so Main's exit cannot end the
                // test's own message loop.
                ad.SetData("args", args);
                ad.DoCallBack(StartInThisDomain);
                // Every argument set shows exactly one message, and it starts with the
                // trial-period text.
                Assert.StartsWith("試用期限", Assert.Single((string[])ad.GetData("msgs")));
                // Neither HIDDEN nor SHUTDOWN leaves its flag set after Main.
                Assert.False((bool)ad.GetData("flags"));
            }
        }

        [Fact]
        public void CFileIsRegisteredThenVerifiedAndLocked()
        {
            string name = "20261214093000123";
            // On Windows the rooted second part wins and the file is written at CFolder itself; on
            // Linux it becomes a single name under Root.
            string cFile = Path.Combine(Root, CFolder + "\\C" + name);
            File.WriteAllBytes(cFile, B);
            Work.ClearRegistry();
            // The registry holds the name without the "C" prefix.
            WriteBrioche(name);
            string sig = null;
            List<string> msgs;

            // While this is true, the lock thread started by a passing check keeps the file open;
            // setting it false afterwards lets it release within the 5-second wait below.
            mCFileLock.SetValue(null, true);
            try
            {
                bool ok = Check(out msgs);
                Assert.Empty(msgs);
                Assert.True(ok);
                using (ccaGlobalSigneture gs = new ccaGlobalSigneture())
                {
                    // The first check registered the global signature, so it can now be read.
                    Assert.Equal(ccaGlobalSigneture.eReturnValue.er_OK, gs.getGlobalSigneture(ref sig));
                }
                Assert.True(IsLocked(cFile));
            }
            finally
            {
                mCFileLock.SetValue(null, false);
            }
            Assert.True(SpinWait.SpinUntil(() => !IsLocked(cFile), 5000));

            // 二回目以降は登録済みのシグネチャーと照合します
            Assert.True(Check(out msgs));
            // The second check verifies and sets mGlobalSignetureYMD from the 17-digit name,
            // dropping leading zeros from hour and seconds, so 09 becomes 9 and 00 becomes 0.
            Assert.Equal("2026/12/14 9:30:0.123", Program.mGlobalSignetureYMD);
        }

        [Fact]
        public void ChangedCFileIsRecoveredFromTheOldestOne()
        {
            string[] names = { "20260101000000000", "20261214093000123" };
            // Directory.GetFiles needs this folder to exist for the listing below.
            Directory.CreateDirectory(Path.Combine(Root, CFolder));
            foreach (string n in names)
            {
                // Linux では Windows の "C:\ZenveTo\発見伝\C…" がこの名前のファイルになり、
                // 一覧(Directory.GetFiles)は同じ名前のフォルダの中を見ます
                File.WriteAllBytes(Path.Combine(Root, CFolder + "\\C" + n), Encoding.ASCII.GetBytes(n));
                // Same name and content inside the real folder, which is what the recovery lists.
                File.WriteAllBytes(Path.Combine(Root, CFolder, "C" + n), Encoding.ASCII.GetBytes(n));
            }
            Work.ClearRegistry();
            // The registry points at the newer file.
            WriteBrioche(names[1]);
            List<string> msgs;
            // The first check registers the newer file's signature.
            Assert.True(Check(out msgs));

            // Changing the registered file's content makes the next check fail.
            File.WriteAllBytes(Path.Combine(Root, CFolder + "\\C" + names[1]), A);
            Assert.False(Check(out msgs));
            // The single message starts with the system-error text followed by the
            // illegal-operation text.
            Assert.StartsWith("システムエラーが発生しました。\n不正な操作", Assert.Single(msgs));
            // After the failure only the oldest C file remains in the folder, and the registry now
            // names it.
            Assert.Equal(new[] { "C" + names[0] }, Directory.GetFiles(Path.Combine(Root, CFolder)).Select(Path.GetFileName));
            Assert.Equal(names[0], ReadBrioche());

            // With the oldest file registered, the next check passes without any message.
            Assert.True(Check(out msgs));
            Assert.Empty(msgs);
        }

        [Fact]
        public void UnreadableRegistryOrMissingCFileIsAnError()
        {
            // cregIO の初期値(0 が 16 バイト)は復号できません
            Work.ClearRegistry();
            List<string> msgs;
            // After clearing, ReadOrCreate yields zero bytes that will not decrypt, so only the
            // generic system error is shown.
            Assert.False(Check(out msgs));
            Assert.Equal(new[] { "システムエラーが発生しました。" }, msgs);
            // The registry now holds the undecryptable default.
            Assert.Null(ReadBrioche());

            WriteBrioche("20261214093000123");
            // A readable name whose C file does not exist gives the same generic error.
            Assert.False(Check(out msgs));
            Assert.Equal(new[] { "システムエラーが発生しました。" }, msgs);
        }

        [Fact]
        public void RegistryClassesReadWhatIsWritten()
        {
            Work.ClearRegistry();
            // With the key gone, getPork throws NullReferenceException carrying this message
            // rather than returning null.
            Assert.Equal("レジストリが用意されていません。", Assert.Throws<NullReferenceException>(() => SelectReg.getPork()).Message);

            byte[] state = null;
            using (cregIO io = new cregIO())
            {
                // キーが無ければ、読み込みは 0 が 16 バイトの初期値を作ります
                Assert.True(io.regIO(ref state, cregIO.eRegAccessKey.ak_State, cregIO.eRegAccessMode.am_ReadOrCreate));
                // The created default is exactly 16 zero bytes.
                Assert.Equal(new byte[16], state);
                byte[] w = { 7, 8 };
                // A 2-byte write must come back unchanged, so the slot keeps its value's length.
                Assert.True(io.regIO(ref w, cregIO.eRegAccessKey.ak_State, cregIO.eRegAccessMode.am_WriteOrCreate));
                Assert.True(io.regIO(ref state, cregIO.eRegAccessKey.ak_State, cregIO.eRegAccessMode.am_ReadOrCreate));
                Assert.Equal(w, state);
            }
            WriteBrioche("20261214093000123");
            Assert.Equal("20261214093000123", ReadBrioche());

            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(Work.RegPath))
            {
                rk.SetValue("Pork", new byte[] { 1 });
                rk.SetValue("USBPermission", new byte[] { 2 });
                rk.SetValue("FormOpen", new byte[] { 3 });
                rk.SetValue("Work", "W");
                rk.SetValue("Water", new byte[] { 4 });
            }
            // SelectReg reads these two DWORDs from their system policy keys, not from RegPath.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer").SetValue("NoDriveTypeAutoRun", 145, RegistryValueKind.DWord);
            Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Control\StorageDevicePolicies").SetValue("WriteProtect", 1, RegistryValueKind.DWord);
            Assert.Equal(new byte[] { 1 }, SelectReg.getPork());
            Assert.Equal(new byte[] { 2 }, SelectReg.getRegSecureList());
            Assert.Equal(new byte[] { 3 }, SelectReg.getRegFormOpen());
            Assert.Equal("W", SelectReg.getRegWork());
            Assert.Equal(new byte[] { 4 }, SelectReg.getRegLogFlg());
            // The DWORD comes back as an int.
            Assert.Equal(145, SelectReg.getRegNoDriveTypeAutoRun());
            Assert.Equal(1, SelectReg.getRegUSBNotWrite());
        }
    }

    public class FormTests : Work
    {
        /// <summary>
        /// One row per rule: empty, seven characters, full-width digits, letters only, digits only.
        /// </summary>
        [Theory]
        [InlineData("", "暗号化パスワードを入力してください。")]
        [InlineData("abc1234", "８桁以上入力してください。")]
        [InlineData("abcd１２３４", "半角英数字のみ入力してください。")]
        [InlineData("abcdefgh", "半角英字と半角数字を含めて入力してください。")]
        [InlineData("12345678", "半角英字と半角数字を含めて入力してください。")]
        public void PassWordRulesKeepTheDialogOpen(string pwd, string msg)
        {
            using (fmPassWord dlg = new fmPassWord())
            {
                dlg.Show();
                Ui.Get<TextBox>(dlg, "txtPassWord").Text = pwd;
                // Ui.Answer closes the warning box, and DialogResult None shows the dialog stayed
                // open.
                Assert.Equal(new[] { msg }, Ui.Answer(() => dlg.btnOK.PerformClick()));
                Assert.Equal(DialogResult.None, dlg.DialogResult);
            }
        }

        [Fact]
        public void PassWordOkAndCancel()
        {
            using (fmPassWord dlg = new fmPassWord())
            {
                dlg.Show();
                Ui.Get<TextBox>(dlg, "txtPassWord").Text = "abcd1234";
                // A valid password raises no message and sets OK.
                Assert.Empty(Ui.Answer(() => dlg.btnOK.PerformClick()));
                Assert.Equal(DialogResult.OK, dlg.DialogResult);
                Assert.Equal("abcd1234", dlg.GetInputPassWord());
            }
            using (fmPassWord dlg = new fmPassWord())
            {
                dlg.Show();
                // The close button ends the dialog with Cancel.
                dlg.btnClose.PerformClick();
                Assert.Equal(DialogResult.Cancel, dlg.DialogResult);
            }
        }

        private void AssertDecrypted()
        {
            // Matched by suffix because decrypted names carry a date-time prefix.
            Assert.Equal(A, File.ReadAllBytes(Assert.Single(Work.Find(Root, "_a.txt"))));
            Assert.Equal(B, File.ReadAllBytes(Assert.Single(Work.Find(Root, "_b.bin"))));
        }

        [Fact]
        public void EncryptThenDecryptWithTheTypedPassWord()
        {
            using (FileEncDecForm form = new FileEncDecForm())
            {
                Assert.Equal(renroZaNet.eReturnValue.er_OK, form.doEncrypt(Files, "abcd1234"));
                // A non-empty label shows the progress handler ran during the call.
                Assert.NotEqual("", Ui.Get<Label>(form, "lblProgress").Text);
                string[] pack = { Assert.Single(Work.Find(Parent, ".packed")) };
                Assert.True(form.chkPackedFiles(pack));
                Assert.Equal(renroZaNet.eReturnValue.er_OK, form.doDecrypt(pack, "abcd1234"));
                AssertDecrypted();
            }
        }

        [Fact]
        public void StrongEncryptionUsesOneGeneratedPassWord()
        {
            string pwd = FileEncDecForm.getStrongPassWord();
            // Eight characters from 1-9 and A-Z, with lookaheads requiring at least one digit and
            // at least one letter.
            Assert.Matches("^(?=.*[1-9])(?=.*[A-Z])[1-9A-Z]{8}$", pwd);
            // A second call returns the cached value.
            Assert.Equal(pwd, FileEncDecForm.getStrongPassWord());
            using (FileEncDecForm form = new FileEncDecForm())
            {
                Assert.Equal(renroZaNet.eReturnValue.er_OK, form.doEncrypt(Files, pwd));
                Assert.Equal(renroZaNet.eReturnValue.er_OK, form.doDecrypt(Work.Find(Parent, ".packed"), pwd));
                AssertDecrypted();
            }
        }

        [Fact]
        public void WrongPassWordOrPlainFileIsReported()
        {
            using (FileEncDecForm form = new FileEncDecForm())
            {
                Assert.Equal(renroZaNet.eReturnValue.er_OK, form.doEncrypt(Files, "abcd1234"));
                renroZaNet.eReturnValue ret = form.doDecrypt(Work.Find(Parent, ".packed"), "abcd1235");
                Assert.Equal("パスワードが違います。", FileEncDecForm.getResultMessage(ret, "OK"));
                // One plain file among packs makes the whole check false.
                Assert.False(form.chkPackedFiles(new[] { Work.Find(Parent, ".packed")[0], Files[0] }));
                Assert.Equal("暗号化されたファイルではありません。", FileEncDecForm.getResultMessage(renroZaNet.eReturnValue.er_InvalidPackFile, "OK"));
                // The failed decrypt left no new folder in Root.
                Assert.Equal(new[] { Parent }, Directory.GetDirectories(Root));
            }
        }

        [Fact]
        public void HiddenAndShutdownStarts()
        {
            try
            {
                // These static flags are shared by every form, so finally resets them for later
                // tests.
                Program.mIsHidden = true;
                using (FileEncDecForm form = new FileEncDecForm())
                {
                    form.Show();
                    // Show goes through SetVisibleCore, which keeps the form hidden.
                    Assert.False(form.Visible);
                    Assert.False(form.ShowInTaskbar);
                }
                Program.mIsHidden = false;
                Program.mIsShutdown = true;
                FileEncDecForm shut = null;
                // Runs a real message loop on its own thread; Shown closes the form, the loop ends
                // and the form is disposed.
                Thread th = new Thread(() => Application.Run(shut = new FileEncDecForm()));
                th.Start();
                Assert.True(th.Join(20000));
                Assert.True(shut.IsDisposed);
            }
            finally
            {
                Program.mIsHidden = false;
                Program.mIsShutdown = false;
            }
        }
    }
}
