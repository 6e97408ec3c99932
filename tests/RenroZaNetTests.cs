/*
 * Exercises renroZaNet and ccaGlobalSigneture against real files and the local-machine registry.
 * The Work base gives each test a fresh folder and a registered signature. Pack encrypts a.txt,
 * b.bin and a folder entry with In as the output folder; Unpack decrypts one pack into Parent. The
 * tests cover round trips, a locked input file, a wrong password or signature, pack detection and
 * the register-once rule of the signature.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using renroZa.Net;
using Xunit;
using R = renroZa.Net.renroZaNet.eReturnValue;
using G = renroZa.Net.ccaGlobalSigneture.eReturnValue;

namespace ViewerAllUser.Tests
{
    public class RenroZaNetTests : Work
    {
        private R Pack(string pwd, renroZaNet.delProgress progress = null)
        {
            using (renroZaNet rz = new renroZaNet())
            {
                // Adding a null handler is allowed, so callers may omit progress.
                rz.evtProgress += progress;
                // フォルダの項目は名前が \ で終わり、中身は読みません
                return rz.doEncryptFromFiles(new[] { "a.txt", "b.bin", "sub\\" }, Files.Concat(new[] { In + "/sub\\" }).ToArray(), In, pwd);
            }
        }

        private R Unpack(string pack, string pwd)
        {
            using (renroZaNet rz = new renroZaNet())
            {
                // Only one pack is decrypted per call, always into Parent.
                return rz.doDecryptFromFiles(new[] { pack }, Parent, pwd);
            }
        }

        [Fact]
        public void PackThenUnpackGivesTheSameBytes()
        {
            int progress = 0;
            // Counting callbacks proves the progress event fires during packing.
            Assert.Equal(R.er_OK, Pack("abcd1234", (total, current, name) => progress++));
            Assert.True(progress > 0);
            string pack = Assert.Single(Work.Find(Parent, "_a.txt.packed"));
            // The writer joins folder and name with a backslash; on Linux that becomes part of the
            // file name, so the pack lands in Parent with an "in\" prefix.
            Assert.StartsWith("in\\", Path.GetFileName(pack));

            Assert.Equal(R.er_OK, Unpack(pack, "abcd1234"));
            Assert.Equal(A, File.ReadAllBytes(Assert.Single(Work.Find(Root, "_a.txt"))));
            Assert.Equal(B, File.ReadAllBytes(Assert.Single(Work.Find(Root, "_b.bin"))));

            // ほかのプログラムが開いたままのファイルは、待ち続けずに失敗を返します
            using (new FileStream(Files[0], FileMode.Open, FileAccess.Read, FileShare.None))
            {
                R locked = R.er_OK;
                // A background thread keeps a hung pack from holding the process open; Join within
                // 10 seconds proves the call returns instead of waiting for the lock.
                Thread packing = new Thread(() => locked = Pack("abcd1234")) { IsBackground = true };
                packing.Start();
                Assert.True(packing.Join(10000));
                Assert.NotEqual(R.er_OK, locked);
            }
        }

        [Fact]
        public void WrongPasswordOrGlobalSignetureIsRefused()
        {
            Assert.Equal(R.er_OK, Pack("abcd1234"));
            string pack = Work.Find(Parent, ".packed")[0];
            // One character off gives the local-signature error, not the global one.
            Assert.Equal(R.er_PasswordFailLocalSigneture, Unpack(pack, "abcd1235"));

            // 別のインストール(別のグローバルシグネチャー)では復号できません
            Work.Register(new byte[] { 1 });
            // Register overwrites the signature made by Work with one from different data, so a
            // pack made earlier no longer matches.
            Assert.Equal(R.er_PasswordFailGlobalSigneture, Unpack(pack, "abcd1234"));

            Work.ClearRegistry();
            // With no signature registered, both packing and unpacking are refused.
            Assert.Equal(R.er_PasswordFailGlobalSigneture, Pack("abcd1234"));
            Assert.Equal(R.er_PasswordFailGlobalSigneture, Unpack(pack, "abcd1234"));
            // After the failed calls, Root still holds only Parent, so nothing was partly
            // extracted.
            Assert.Equal(new[] { Parent }, Directory.GetDirectories(Root));
        }

        [Fact]
        public void IsPackedFileTellsAPackFromAPlainFile()
        {
            Assert.Equal(R.er_OK, Pack("abcd1234"));
            using (renroZaNet rz = new renroZaNet())
            {
                Assert.Equal(R.er_OK, rz.IsPackedFile(Work.Find(Parent, ".packed")[0]));
                Assert.NotEqual(R.er_OK, rz.IsPackedFile(Files[1]));
                // An empty path is reported as a parameter error rather than as a plain file.
                Assert.Equal(R.er_Parameter, rz.IsPackedFile(""));
            }
        }

        [Fact]
        public void GlobalSignetureVerifiesTheRegisteredFile()
        {
            // Only the file name part feeds the hash; the folder has no effect.
            string file = @"C:\ZenveTo\発見伝\C20261214000000000";
            byte[] data = { 1, 2, 3 };
            byte[] other = { 1, 2, 4 };
            using (ccaGlobalSigneture gs = new ccaGlobalSigneture())
            {
                Assert.Equal(G.er_OK, gs.procForceRegister(ref file, ref data));
                Assert.Equal(G.er_OK, gs.procGlobalSigneture(ref file, ref data));
                Assert.Equal(G.eResErrorSignetureVerify, gs.procGlobalSigneture(ref file, ref other));
                string renamed = "C20261214000000001";
                // Same data under another name fails, which shows the name is part of the
                // signature.
                Assert.Equal(G.eResErrorSignetureVerify, gs.procGlobalSigneture(ref renamed, ref data));
            }
        }

        [Fact]
        public void GlobalSignetureRegistersOnlyWhenNothingIsRegistered()
        {
            string file = "C20261214000000000";
            byte[] data = { 1, 2, 3 };
            byte[] none = new byte[0];
            string sig = null;
            using (ccaGlobalSigneture gs = new ccaGlobalSigneture())
            {
                Work.ClearRegistry();
                Assert.Equal(G.eResErrorVerifyNothing, gs.getGlobalSigneture(ref sig));
                // Empty data is never registered.
                Assert.Equal(G.eResErrorRegisterNothing, gs.procForceRegister(ref file, ref none));

                // cregIO の初期値(0 が 16 バイト)は未登録です。最初の検証で登録します
                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(Work.RegPath))
                {
                    // Sixteen zero bytes, which readSigneture treats as unregistered.
                    rk.SetValue("Croissant", new byte[16], RegistryValueKind.Binary);
                }
                Assert.Equal(G.eResErrorVerifyNothing, gs.getGlobalSigneture(ref sig));
                // This first check registers the data, because the stored value counted as
                // nothing.
                Assert.Equal(G.er_OK, gs.procGlobalSigneture(ref file, ref data));
                Assert.Equal(G.er_OK, gs.getGlobalSigneture(ref sig));
                // Sixteen signature bytes appear as 32 uppercase hex digits.
                Assert.Matches("^[0-9A-F]{32}$", sig);
                // Once a signature exists, empty data is a verify error and is no longer
                // registered.
                Assert.Equal(G.eResErrorVerifyNothing, gs.procGlobalSigneture(ref file, ref none));

                using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(Work.RegPath))
                {
                    // A 5-byte value is the wrong length, which makes the check report
                    // eResErrorVerifyIllegal.
                    rk.SetValue("Croissant", new byte[5], RegistryValueKind.Binary);
                }
                Assert.Equal(G.eResErrorVerifyIllegal, gs.procGlobalSigneture(ref file, ref data));
            }
        }
    }
}
