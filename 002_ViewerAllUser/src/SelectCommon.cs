/*
 * Shared helpers: AES-128 CBC encryption and decryption of byte buffers for registry values, plus
 * regular-expression checks for ASCII letters and digits. Both cipher directions go through
 * g_transform, which uses PKCS7 padding and an all-zero IV and returns null on any failure.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;

/// <summary>
/// 共通処理クラス
/// </summary>
public static class SelectCommon
{
    /// <summary>
    /// レジストリに格納する値の暗号化キー(AES 128bit)
    /// </summary>
    public const string crypt_key = "Zv7Hk3Sq9Lm2Wd5R";

    /// <summary>
    /// 暗号化します。失敗したときは outBuf を null のままにします。
    /// </summary>
    public static void g_getEncryption(string key, byte[] inBuf, ref byte[] outBuf)
    {
        outBuf = g_transform(key, inBuf, true);
    }

    /// <summary>
    /// 復号化します。失敗したとき(初期値の 0 が 16 バイトなど)は outBuf を null のままにします。
    /// </summary>
    public static void g_getDecryption(string key, byte[] inBuf, ref byte[] outBuf)
    {
        outBuf = g_transform(key, inBuf, false);
    }

    private static byte[] g_transform(string key, byte[] inBuf, bool blnEncrypt)
    {
        try
        {
            using (RijndaelManaged mng = new RijndaelManaged())
            {
                mng.Mode = CipherMode.CBC;
                mng.BlockSize = 128;
                mng.KeySize = 128;
                mng.Padding = PaddingMode.PKCS7;
                // The key is the ASCII bytes of the string; a length AES does not accept makes
                // CreateEncryptor or CreateDecryptor throw, so the result is null.
                byte[] keyBytes = Encoding.ASCII.GetBytes(key);
                byte[] iv = new byte[16];
                using (ICryptoTransform tr = blnEncrypt ? mng.CreateEncryptor(keyBytes, iv) : mng.CreateDecryptor(keyBytes, iv))
                using (MemoryStream ms = new MemoryStream())
                {
                    // Disposing the CryptoStream flushes the final padded block into ms. Only then
                    // is ToArray complete; for example, 5 input bytes encrypt to 16.
                    using (CryptoStream cs = new CryptoStream(ms, tr, CryptoStreamMode.Write))
                    {
                        cs.Write(inBuf, 0, inBuf.Length);
                    }
                    return ms.ToArray();
                }
            }
        }
        catch (Exception)
        {
            // Null input, a wrong key or bad padding all land here. Decrypting sixteen zero bytes
            // fails the padding check and gives null.
            return null;
        }
    }

    /// <summary>
    /// 半角英数字のみかどうかを返します。
    /// </summary>
    public static bool g_chkAlphanumeric(string s)
    {
        // The + needs at least one character, so an empty string is false; full-width digits also
        // fail.
        return Regex.IsMatch(s, "^[a-zA-Z0-9]+$");
    }

    /// <summary>
    /// 半角英字を含むかどうかを返します。
    /// </summary>
    public static bool g_ChkAlpha(string s)
    {
        // True if any single ASCII letter appears anywhere in the string.
        return Regex.IsMatch(s, "[a-zA-Z]");
    }

    /// <summary>
    /// 半角数字を含むかどうかを返します。
    /// </summary>
    public static bool g_ChkNumeric(string s)
    {
        // True if any single ASCII digit appears anywhere in the string.
        return Regex.IsMatch(s, "[0-9]");
    }
}
