/*
    ファイル概要　：レジストリ管理モジュールの定義
    　　　　　　　内部で使用する、レジストリの読み書きをラップするクラス
*/
using System;
using Microsoft.Win32;

namespace ViewerAllUser.Forms
{
    /// <summary>
    /// Reads or writes one of two binary values under cRegPath in HKEY_LOCAL_MACHINE. The class
    /// holds no state, so Dispose is empty and any instance behaves the same.
    /// </summary>
    public class cregIO : IDisposable
    {

        //-----------------------------------------------------------------------
        // 定数
        //-----------------------------------------------------------------------

        //レジストリアクセスキー
        public enum eRegAccessKey
        {
            /// <summary>
            /// Picks which value regIO touches: ak_State maps to cRegKey_State and ak_CFile maps to
            /// cRegKey_CFile.
            /// </summary>
            ak_State = 1,   //状態値読み書き（アクセスパス：　"HKEY_LOCAL_MACHINE\SOFTWARE\ZenveTo\発見伝"）
            ak_CFile = 2    //Ｃファイル読み書き（アクセスパス同）
        }

        //レジストリアクセスモード
        public enum eRegAccessMode
        {
            am_ReadOrCreate = 1,    //読み込み（無い場合は初期生成後に読む）
            am_WriteOrCreate = 2   //書き込み（無い場合は初期生成後に書く）
        }

        //レジストリパス定義
        private const String cRegPath = @"SOFTWARE\ZenveTo\発見伝";  //レジストリアクセスキー名（共通）
        private const String cRegKey_State = "Croissant";                       //状態値格納レジストリキー
        private const String cRegKey_CFile = "Brioche";                         //Cファイル格納レジストリキー



        /// <summary>
        /// Disposeメソッドの実装
        /// このクラスは、管理リソース等を持っていないので、Nullを代入はしていない
        /// </summary>
        public void Dispose()
        {

        }

        //-----------------------------------------------------------------------
        // メソッド宣言
        //-----------------------------------------------------------------------
        public bool regIO(ref Byte[] iobuf, eRegAccessKey key, eRegAccessMode mode)
        {
            // Returns true when no exception occurred and false otherwise. In read mode iobuf
            // receives the stored bytes, and in write mode iobuf is stored. Errors are only
            // printed to the console.
            Boolean blnRtn = false;

            RegistryKey myRegistance = null;

            try
            {
                // Any exception, such as being refused write access to HKEY_LOCAL_MACHINE, lands
                // in the catch and makes the result false. The finally block still flushes and
                // closes any key that was opened.
                switch (mode)
                {
                    // If the key is absent it is created, and only the requested value is seeded
                    // with 16 zero bytes; the other value stays missing until it is written. If
                    // the key exists but the value does not, iobuf becomes null and the call still
                    // returns true.
                    case eRegAccessMode.am_ReadOrCreate:

                        //---<必ず開く（オープン）>---
                        myRegistance = Registry.LocalMachine.OpenSubKey(cRegPath, false);

                        //レジストリがオープンできない時は初期設定
                        if (myRegistance == null)
                        {
                            //初期生成
                            myRegistance = Registry.LocalMachine.CreateSubKey(cRegPath);

                            switch (key)
                            {
                                case eRegAccessKey.ak_State:
                                    //状態値格納キー
                                    myRegistance.SetValue(cRegKey_State, new byte[16], RegistryValueKind.Binary);
                                    break;

                                case eRegAccessKey.ak_CFile:
                                    //Cファイル格納キー
                                    myRegistance.SetValue(cRegKey_CFile, new byte[16], RegistryValueKind.Binary);
                                    break;
                            }

                        }

                        switch (key)
                        {
                            case eRegAccessKey.ak_State:
                                //状態値格納キー
                                iobuf = (Byte[])myRegistance.GetValue(cRegKey_State);
                                break;

                            case eRegAccessKey.ak_CFile:
                                //Cファイル格納キー
                                iobuf = (Byte[])myRegistance.GetValue(cRegKey_CFile);
                                break;

                        }

                        break;

                    // CreateSubKey opens an existing key for writing or creates a new one, so one
                    // call covers both cases. A null iobuf makes SetValue throw, and the result is
                    // then false.
                    case eRegAccessMode.am_WriteOrCreate:

                        //---<必ず開く（オープン）>---
                        myRegistance = Registry.LocalMachine.CreateSubKey(cRegPath);


                        switch (key)
                        {
                            case eRegAccessKey.ak_State:
                                //状態値格納キー
                                myRegistance.SetValue(cRegKey_State, iobuf, RegistryValueKind.Binary);
                                break;

                            case eRegAccessKey.ak_CFile:
                                //Cファイル格納キー
                                myRegistance.SetValue(cRegKey_CFile, iobuf, RegistryValueKind.Binary);
                                break;

                        }

                        break;

                }


                // This is reached only when nothing threw. An unrecognised mode or key does
                // nothing and still returns true.
                blnRtn = true;
            }
            catch (Exception ex)
            {
                //エラー出力（独自関数化、デバッグ用関数
                Console.WriteLine(ex.Message);

                blnRtn = false;
            }
            finally
            {
                //レジストリをクローズする
                if (myRegistance != null)
                {
                    myRegistance.Flush();        //<--これ無いと処理が遅くなる（過去不具合）
                    myRegistance.Close();
                }

                myRegistance = null;

            }
            
            return blnRtn;

        }


    }

}
