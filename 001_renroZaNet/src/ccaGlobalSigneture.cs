/*
 * Keeps a 16-byte MD5 signature of a file name plus its content in a local-machine registry value,
 * registers it on the first check, and compares against it on later checks. createSigneture hashes
 * the bare file name followed by the data. readSigneture loads the stored value and separates
 * "nothing registered" (absent or all zero) from "malformed". procGlobalSigneture either hands off
 * to procForceRegister or compares byte by byte. getGlobalSigneture returns the stored bytes as
 * hex. All state lives in the registry, so every instance sees the same signature and Dispose has
 * nothing to release.
 */
using System;
using System.Text;
using System.IO;

using System.Security.Cryptography;

using Microsoft.Win32;

namespace renroZa.Net
{
	public class ccaGlobalSigneture : IDisposable
	{

		#region C# interface

		public enum eReturnValue
		{
			er_OK = 0,
			eResErrorRegisterNothing,	// 登録するデーターが無ければこれを返します
			eResErrorRegisterIllegal,	// レジストリへの登録に失敗したらこれを返します
			eResErrorSignetureCreate,	// シグネチャーが作れなければこれを返します
			eResErrorSignetureVerify,	// シグネチャーが登録済みのものと違っていたらこれを返します
			eResErrorVerifyNothing,		// 検証するデーターが無ければこれを返します
			eResErrorVerifyIllegal,		// 登録済みのシグネチャーがおかしければこれを返します
		}

		#endregion


		#region private member

		// Cファイルのグローバルシグネチャーは状態値(cregIO の ak_State)に格納します
		private const String cRegPath = @"SOFTWARE\ZenveTo\発見伝";
		private const String cRegKey_State = "Croissant";
		/// <summary>
		/// Equals the MD5 output size; readSigneture rejects stored values of any other length, and
		/// the compare loop reads exactly this many bytes from both arrays.
		/// </summary>
		private const int cSignetureLen = 16;

		#endregion


		#region private function

		// ファイル名と中身の MD5 を返します。作れなければ null を返します
		private static byte[] createSigneture(string file, byte[] data)
		{
			try {
				using( MD5 md5 = MD5.Create() ) {
					// Only the last path segment is hashed, so the same name in another folder
					// gives the same signature, while a rename changes it. The bytes depend on the
					// platform's default encoding.
					byte[] name = Encoding.Default.GetBytes(Path.GetFileName(file));
					// Passing a null output buffer only feeds the hash, so the name bytes come
					// first and the data follows, as if the two were one stream.
					md5.TransformBlock(name, 0, name.Length, null, 0);
					md5.TransformFinalBlock(data, 0, data.Length);
					// Hash is only valid after TransformFinalBlock has run.
					return md5.Hash;
				}
			}
			catch( Exception ) {
				// Any exception, for example from null data, becomes null, which callers report as
				// eResErrorSignetureCreate.
				return null;
			}
		}

		// 登録済みのシグネチャーを読みます。
		// 値が無いか、初期値(0 が 16 バイト)なら eResErrorVerifyNothing、読めないか 16 バイトでなければ eResErrorVerifyIllegal を返します
		private static eReturnValue readSigneture(out byte[] sig)
		{
			sig = null;
			try {
				using( RegistryKey rk = Registry.LocalMachine.OpenSubKey(cRegPath, false) ) {
					// A missing key and a missing value both count as unregistered.
					object val = (rk == null ? null : rk.GetValue(cRegKey_State));
					if( val == null ) {
						return eReturnValue.eResErrorVerifyNothing;
					}
					// A value that is not binary makes this cast throw, and the catch below
					// reports it as eResErrorVerifyIllegal.
					sig = (byte[])val;
				}
			}
			catch( Exception ) {
				return eReturnValue.eResErrorVerifyIllegal;
			}

			if( sig.Length != cSignetureLen ) {
				return eReturnValue.eResErrorVerifyIllegal;
			}
			// Sixteen zero bytes, the default that cregIO creates, are treated like an absent
			// value, so the next procGlobalSigneture registers over them.
			if( Array.TrueForAll(sig, b => b == 0) ) {
				return eReturnValue.eResErrorVerifyNothing;
			}
			return eReturnValue.er_OK;
		}

		#endregion


		public eReturnValue procForceRegister(ref string file, ref byte[] data)
		{
			// Null or empty data is refused before hashing, so a blank signature is never stored.
			if( data == null || data.Length == 0 ) {
				return eReturnValue.eResErrorRegisterNothing;
			}

			byte[] sig = createSigneture(file, data);
			if( sig == null ) {
				return eReturnValue.eResErrorSignetureCreate;
			}

			try {
				// CreateSubKey opens or creates the key, and the value is overwritten
				// unconditionally. Lacking write access to HKLM ends in eResErrorRegisterIllegal.
				using( RegistryKey rk = Registry.LocalMachine.CreateSubKey(cRegPath) ) {
					rk.SetValue(cRegKey_State, sig, RegistryValueKind.Binary);
					rk.Flush();
				}
			}
			catch( Exception ) {
				return eReturnValue.eResErrorRegisterIllegal;
			}

			return eReturnValue.er_OK;
		}

		public eReturnValue procGlobalSigneture(ref string file, ref byte[] data)
		{
			byte[] stored;
			eReturnValue ret = readSigneture(out stored);

			// 未登録なら、初回の起動として登録します
			if( ret == eReturnValue.eResErrorVerifyNothing ) {
				// The result is procForceRegister's own, so empty data on first use returns
				// eResErrorRegisterNothing, not eResErrorVerifyNothing.
				return procForceRegister(ref file, ref data);
			}

			// This is checked before the stored value's state, so empty data against a malformed
			// value returns eResErrorVerifyNothing rather than eResErrorVerifyIllegal.
			if( data == null || data.Length == 0 ) {
				return eReturnValue.eResErrorVerifyNothing;
			}
			if( ret != eReturnValue.er_OK ) {
				return ret;
			}

			byte[] sig = createSigneture(file, data);
			if( sig == null ) {
				return eReturnValue.eResErrorSignetureCreate;
			}

			// Both arrays hold exactly 16 bytes here: readSigneture checked the stored length and
			// MD5 always yields 16. The first differing byte fails the check.
			for( int i = 0; i < cSignetureLen; i++ ) {
				if( sig[i] != stored[i] ) {
					return eReturnValue.eResErrorSignetureVerify;
				}
			}

			return eReturnValue.er_OK;
		}

		public eReturnValue getGlobalSigneture(ref string sig)
		{
			byte[] stored;
			eReturnValue ret = readSigneture(out stored);
			if( ret != eReturnValue.er_OK ) {
				return ret;
			}

			StringBuilder sb = new StringBuilder();
			// Each byte becomes two uppercase hex digits, so 16 bytes give 32 characters; 0x0A
			// becomes "0A".
			for( int i = 0; i < stored.Length; i++ ) {
				sb.Append(stored[i].ToString("X2"));
			}
			sig = sb.ToString();

			return eReturnValue.er_OK;
		}

		/// <summary>
		/// このクラスは、管理リソース等を持っていないので、何もしません
		/// </summary>
		public void Dispose()
		{
			;
		}

	}
}
