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
		private const int cSignetureLen = 16;

		#endregion


		#region private function

		private static byte[] createSigneture(string file, byte[] data)
		{
			using( MD5 md5 = MD5.Create() ) {
				byte[] name = Encoding.Default.GetBytes(Path.GetFileName(file));
				md5.TransformBlock(name, 0, name.Length, null, 0);
				md5.TransformFinalBlock(data, 0, data.Length);
				return md5.Hash;
			}
		}

		// 登録済みのシグネチャーを返します。値が無いか、初期値(0 が 16 バイト)なら null を返します
		private static byte[] readSigneture()
		{
			object val = null;
			using( RegistryKey rk = Registry.LocalMachine.OpenSubKey(cRegPath, false) ) {
				if( rk != null ) {
					val = rk.GetValue(cRegKey_State);
				}
			}
			if( val == null ) {
				return null;
			}

			byte[] sig = val as byte[];
			if( sig == null ) {
				return new byte[0];
			}
			if( sig.Length == cSignetureLen && Array.TrueForAll(sig, b => b == 0) ) {
				return null;
			}
			return sig;
		}

		#endregion


		public eReturnValue procForceRegister(ref string file, ref byte[] data)
		{
			if( data == null || data.Length == 0 ) {
				return eReturnValue.eResErrorRegisterNothing;
			}

			byte[] sig;
			try {
				sig = createSigneture(file, data);
			}
			catch( Exception ) {
				return eReturnValue.eResErrorSignetureCreate;
			}

			try {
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
			try {
				stored = readSigneture();
			}
			catch( Exception ) {
				return eReturnValue.eResErrorVerifyIllegal;
			}

			// 未登録なら、初回の起動として登録します
			if( stored == null ) {
				return procForceRegister(ref file, ref data);
			}

			if( data == null || data.Length == 0 ) {
				return eReturnValue.eResErrorVerifyNothing;
			}
			if( stored.Length != cSignetureLen ) {
				return eReturnValue.eResErrorVerifyIllegal;
			}

			byte[] sig;
			try {
				sig = createSigneture(file, data);
			}
			catch( Exception ) {
				return eReturnValue.eResErrorSignetureCreate;
			}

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
			try {
				stored = readSigneture();
			}
			catch( Exception ) {
				return eReturnValue.eResErrorVerifyIllegal;
			}

			if( stored == null ) {
				return eReturnValue.eResErrorVerifyNothing;
			}
			if( stored.Length != cSignetureLen ) {
				return eReturnValue.eResErrorVerifyIllegal;
			}

			StringBuilder sb = new StringBuilder();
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
