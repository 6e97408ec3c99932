/*
 * Provides the fixture inherited by the test classes: a unique temporary Root with a/in holding
 * two known files and a freshly registered global signature, removed on Dispose. Ui.Answer lets a
 * timer close modal forms opened during an action and collects their text. Ui.Get reads private
 * fields by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using renroZa.Net;
using Xunit;

// レジストリ(HKLM)とカレントフォルダはプロセスで一つなので、テストは順に実行します
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ViewerAllUser.Tests
{
    /// <summary>
    /// テスト用の作業フォルダ Root/a/in に a.txt と b.bin を作り、グローバルシグネチャーを登録します。
    /// renroZaNet は "フォルダ\名前" で書き込むので、Linux ではパックが Root/a に "in\日時_a.txt.packed" として、
    /// 復号したファイルが Root に "a\日時\日時_a.txt" としてできます。
    /// </summary>
    public class Work : IDisposable
    {
        public const string RegPath = @"SOFTWARE\ZenveTo\発見伝";
        /// <summary>
        /// A new GUID per instance, and xUnit makes a new instance per test, so every test works in
        /// its own folder.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "renroZa_" + Guid.NewGuid().ToString("N"));
        public readonly string Parent;
        public readonly string In;
        public readonly byte[] A = { 1, 2, 3, 4, 5 };
        /// <summary>
        /// 3000 bytes counting 0 to 255 and wrapping, so every byte value appears; index 256 holds
        /// 0 again.
        /// </summary>
        public readonly byte[] B = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();

        public Work()
        {
            Parent = Path.Combine(Root, "a");
            In = Path.Combine(Parent, "in");
            Directory.CreateDirectory(In);
            File.WriteAllBytes(Path.Combine(In, "a.txt"), A);
            File.WriteAllBytes(Path.Combine(In, "b.bin"), B);
            // The constructor registers a signature at once, so renroZaNet calls in every test
            // have one to check against.
            Register(new byte[] { 9, 9, 9 });
        }

        /// <summary>
        /// A fresh array on every read, so a test cannot change the list another test sees.
        /// </summary>
        public string[] Files { get { return new[] { Path.Combine(In, "a.txt"), Path.Combine(In, "b.bin") }; } }

        /// <summary>dir の中で、名前が suffix で終わるファイル</summary>
        public static string[] Find(string dir, string suffix)
        {
            // Only files directly in dir are searched, not subfolders.
            return Directory.GetFiles(dir).Where(f => Path.GetFileName(f).EndsWith(suffix)).ToArray();
        }

        public static void Register(byte[] data)
        {
            // A fixed name, so the stored signature depends only on data.
            string file = "C20260101000000000";
            using (ccaGlobalSigneture gs = new ccaGlobalSigneture())
            {
                Assert.Equal(ccaGlobalSigneture.eReturnValue.er_OK, gs.procForceRegister(ref file, ref data));
            }
        }

        public static void ClearRegistry()
        {
            // false means a missing key raises no error.
            Registry.LocalMachine.DeleteSubKeyTree(RegPath, false);
        }

        public void Dispose()
        {
            // An IOException, for example from a file still held open, is ignored so cleanup never
            // fails a test.
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    public static class Ui
    {
        /// <summary>
        /// act の間に開いたモーダルの画面(メッセージボックスなど)を閉じ、その文言を返します。
        /// </summary>
        public static List<string> Answer(Action act)
        {
            List<string> msgs = new List<string>();
            // A Windows Forms timer ticks on the message loop; modal dialogs pump that loop, so
            // the tick runs while act is blocked inside them.
            using (Timer t = new Timer { Interval = 50 })
            {
                t.Tick += (s, e) =>
                {
                    // ToList takes a snapshot because closing a form changes Application.OpenForms
                    // during the loop.
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // Mono の MessageBox は本文を msgbox_text に持ちます
                        FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                        // Falls back to the form's title when the msgbox_text field is missing.
                        msgs.Add(fi != null ? (string)fi.GetValue(f) : f.Text);
                        f.Close();
                    }
                };
                t.Start();
                act();
            }
            return msgs;
        }

        public static T Get<T>(object o, string name)
        {
            // A missing field gives GetField null, so this throws NullReferenceException.
            return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
        }
    }
}
