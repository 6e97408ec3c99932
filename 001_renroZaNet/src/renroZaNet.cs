/*
 * Packs a list of files into one length-prefixed byte buffer, encrypts it with 128-bit AES in CBC
 * mode through RijndaelManaged, and writes a .packed file; unpacking decrypts such files, checks
 * their embedded signatures and restores the entries under a new timestamped folder.
 * doEncryptFromFiles fills the header and items of the single tagAES value, then tagAES.encrypt
 * serializes them with toByte and encrypts the result. doDecryptFromFiles calls the
 * signature-checking decrypt, which parses the plaintext with toField back into the same items,
 * and then writes them to disk. IsPackedFile uses the other decrypt overload, which only runs the
 * structural check in tryField. Each public call lends key and iv to aes and wipes all shared aes
 * state in its finally block, so calls on one instance must not overlap.
 */
using System;
using System.Text;
using System.Threading;
using System.IO;
using System.IO.Compression;

using System.Security;
using System.Security.Cryptography;
using System.Security.Authentication;	// AuthenticationException

using System.Runtime;
using System.Runtime.InteropServices;

namespace renroZa.Net
{
	/// <summary>
	/// Owns one tagAES value and the global signature source. Every public operation sets up aes,
	/// runs, and then clears aes again.
	/// </summary>
	public class renroZaNet : IDisposable
	{

		#region C# interface

		/// <summary>
		/// Shared result codes for the public methods and for tagAES. Every method starts with
		/// er_Unknown, so an early return that does not assign a code reports er_Unknown.
		/// </summary>
		public enum eReturnValue
		{
			er_OK = 0,
			er_OutOfMemory,		// メモリーフォルトが発生し、復号したデータを保存する領域が不足していたらこれを返します
			er_Parameter,		// パラメーターがおかしければこれを返します
			er_DecryptedFileIsAlreadyExist,		// 復号先の書込み先ファイルが既に存在していたらこれを返します
			er_DecryptedFolderIsAlreadyExist,	// 親フォルダーがあるべき場所に既にフォルダーがあったらこれを返します
			er_PasswordFailLocalSigneture,		// パスワードが違っていたらこれを返します(ローカルシグネチャー不一致)
			er_PasswordFailGlobalSigneture,		// パスワードが違っていたらこれを返します(グローバルシグネチャー不一致)
			er_InvalidPackFile,	// パック形式ではないファイルだった
			er_Unknown = 99,	// 不達
		}

		/// <summary>
		/// totalCount is the number of steps and currentCount is a 1-based position. fName carries
		/// a status prefix, usually followed by a file name.
		/// </summary>
		public delegate void delProgress(int totalCount, int currentCount, string fName);
		public event delProgress evtProgress;

		#endregion


		#region private member

		/// <summary>
		/// tagAES is a struct, so members reached through this field change the field itself;
		/// copying it to a local would change only the copy.
		/// </summary>
		private renroZaNet.tagAES aes;
		private ccaGlobalSigneture gsig;

		/// <summary>
		/// Sixteen bytes each, matching the 128-bit KeySize and BlockSize that tagAES sets. They
		/// are assigned to aes.KEY and aes.IV at the start of each operation, and those references
		/// are set to null again afterwards.
		/// </summary>
		private byte[] key = new byte[16];
		private byte[] iv = new byte[16];

		#endregion


		#region private function

		/// <summary>
		/// Returns false at once if the file does not exist. On any read exception it sleeps 200 ms
		/// and retries: the 10th failure returns false after 9 sleeps (about 1.8 s). obuf is null
		/// whenever the result is false, and callers go on with that null buffer.
		/// </summary>
		private bool readBytesFromFile(string fname, out byte[] obuf)
		{

			bool r = false;
			obuf = null;

			bool l = false;
			int retryCount = 0;
			while( !l ) {
				try {

				if( File.Exists(fname) != true ) {
					aes.dumpStr("readBytesFromFile(): このファイルは存在しませんよ？[" + fname + "]");
					return r;
				}

				obuf = File.ReadAllBytes(fname);
				l = true;
				r = true;
				}
				catch(Exception)
				{
					// ロックが解けないか読めないファイルは、約2秒待って諦めます
					if( ++retryCount >= 10 ) {
						return r;
					}
					Thread.Sleep(200);
				}
			}

			return r;
		}

		/// <summary>
		/// Rejects a null or empty buffer and an empty name by returning false. Otherwise
		/// File.WriteAllBytes replaces any existing file.
		/// </summary>
		private bool writeBytesToFile(string fname, ref byte[] ibuf)
		{

			bool r = false;

			if( ibuf == null ) {
				return r;
			}
			if( ibuf.Length == 0 ) {
				return r;
			}
			if( fname.Length == 0 ) {
				return r;
			}

			File.WriteAllBytes(fname, ibuf);

			r = true;

			return r;
		}

		/// <summary>
		/// Both paths are resolved with GetFullPath and lose any trailing backslash before
		/// comparing, without regard to case. Example: base C:\out\A with path C:\out\A\..\B\x
		/// resolves to C:\out\B\x, which fails the prefix test. C:\out\AB also fails, because the
		/// prefix includes the trailing separator.
		/// </summary>
		private static bool isInsideFolder(string baseFolder, string path)
		{
			string b = Path.GetFullPath(baseFolder).TrimEnd('\\');
			string p = Path.GetFullPath(path).TrimEnd('\\');
			return p.Equals(b, StringComparison.OrdinalIgnoreCase) || p.StartsWith(b + "\\", StringComparison.OrdinalIgnoreCase);
		}

		#endregion


		/// <summary>
		/// Progress from aes is forwarded through aes_evtProgress, so subscribers of this class's
		/// evtProgress also see the inner packing and crypto steps.
		/// </summary>
		public renroZaNet()
		{
			aes = new renroZaNet.tagAES();
			aes.evtProgress += new renroZaNet.tagAES.delProgress(aes_evtProgress);

			gsig = new ccaGlobalSigneture();
		}

		~renroZaNet()
		{
			Dispose();
		}

		/// <summary>
		/// Unsubscribes with a new delegate instance; removal matches on target and method, so this
		/// detaches the handler added in the constructor. gsig is set to null, so a second call
		/// does not dispose it again.
		/// </summary>
		public void Dispose()
		{
			aes.evtProgress -= new renroZaNet.tagAES.delProgress(aes_evtProgress);

			aes.aesHead.totalCount = null;
			aes.aesHead.localSigneture = null;
			aes.aesHead.globalSigneture = null;

			aes.KEY = null;
			aes.IV = null;

			// aesItems can still be null if no operation has run; Array.Resize on a null reference
			// would create an array instead.
			if( aes.aesItems != null ) {
				for( int i = 0; i < aes.aesItems.Length; i++ ) {
					aes.aesItems[i].data = null;
					aes.aesItems[i].nowDateHeader = null;
					aes.aesItems[i].nowDateFooter = null;
					aes.aesItems[i].orgFileName = null;
				}
				System.Array.Resize(ref aes.aesItems, 0);
			}

			if( gsig != null ) {
				gsig.Dispose();
			}
			gsig = null;
		}

		/// <summary>
		/// Relays inner progress unchanged to this class's subscribers, if there are any.
		/// </summary>
		private void aes_evtProgress(int totalCount, int currentCount, string fName)
		{
			if( evtProgress != null ) {
				evtProgress(totalCount, currentCount, fName);
			}
		}

		/// <summary>
		/// inFiles holds the names stored in the pack, and inFilesFull holds the matching paths
		/// that are actually read; both must be non-empty and the same length, or er_Unknown is
		/// returned. A name ending in a backslash is stored as a folder entry with empty data.
		/// </summary>
		public eReturnValue doEncryptFromFiles(string[] inFiles, string[] inFilesFull, string outFile, string localSigneture)
		{
			eReturnValue ret = eReturnValue.er_Unknown;

			byte[] ibuf = null;
			byte[] obuf = null;

			try {

			if( inFiles == null )					return ret;
			if( inFiles.Length == 0 )				return ret;
			if( inFilesFull == null )				return ret;
			if( inFilesFull.Length == 0 )			return ret;
			if( inFiles.Length != inFilesFull.Length )	return ret;

			string gSignNetString = "";
			// Encryption stops with er_PasswordFailGlobalSigneture when the global signature
			// cannot be obtained, and the string it returns is embedded in the pack header.
			if( gsig.getGlobalSigneture(ref gSignNetString) != ccaGlobalSigneture.eReturnValue.er_OK ) {
				return eReturnValue.er_PasswordFailGlobalSigneture;
			}

			aes.aesHead.totalCount = "0";
			aes.aesHead.localSigneture = localSigneture;
			aes.aesHead.globalSigneture = gSignNetString;
			aes.KEY = key;
			aes.IV = iv;
			// Starts from an empty item array, creating one if aesItems was still null, so the
			// loop below can grow it by one per input.
			System.Array.Resize(ref aes.aesItems, 0);

			int currentCount = 0;
			int i;
			for( i = 0; i < inFilesFull.Length; i++ ) {
				if( evtProgress != null )	evtProgress((inFiles.Length), (currentCount+1), ("読み込み中..." + (inFiles[i])));

				System.Array.Resize(ref aes.aesItems, aes.aesItems.Length + 1);

				// Folder entries keep this empty array. For files, readBytesFromFile replaces it,
				// with null if reading fails, which toByte later rejects as er_Parameter.
				ibuf = new byte[0];

				// An empty name throws IndexOutOfRangeException here, and the outer catch turns
				// that into er_Unknown.
				if( inFiles[i][(inFiles[i].Length-1)] != '\\' )
				{
					readBytesFromFile(inFilesFull[i], out ibuf);
				}

				// The item's header and footer get the same millisecond timestamp,
				// yyyyMMddHHmmssfff. totalCount is rewritten each pass, so after n inputs it holds
				// n as a decimal string.
				currentCount = aes.aesItems.Length - 1;
				aes.aesItems[currentCount].nowDateHeader = DateTime.Now.ToString("yyyyMMddHHmmssfff");
				aes.aesItems[currentCount].nowDateFooter = aes.aesItems[currentCount].nowDateHeader;
				aes.aesItems[currentCount].orgFileName = inFiles[i];
				aes.aesItems[currentCount].data = ibuf;
				aes.aesHead.totalCount = ((currentCount+1).ToString());
			}

			ret = aes.encrypt(out obuf);
			if( ret == eReturnValue.er_OK )
			{
				// The file name is outFile, a backslash, the current timestamp, an underscore, a
				// suffix, and .packed. Existing files are overwritten.
				string outPath = outFile + "\\" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + "_";
				// The suffix comes from the first name. C:\data\a.txt contains a colon and gives
				// C. docs\a.txt gives docs, the text before the first backslash. a.txt gives
				// a.txt.
				if( (inFiles[0].IndexOf(':') != -1) )
				{
					File.WriteAllBytes((outPath + inFiles[0][0] + ".packed"), obuf);
					aes.dumpStr("doEncryptFromFiles():1[" + outPath + inFiles[0][0] + ".packed] 書込み");
				}
				else
					if( (inFiles[0].IndexOf('\\') != -1) )
					{
						File.WriteAllBytes((outPath + inFiles[0].Substring(0, inFiles[0].IndexOf('\\')) + ".packed"), obuf);
						aes.dumpStr("doEncryptFromFiles():2[" + outPath + inFiles[0].Substring(0, inFiles[0].IndexOf('\\')) + ".packed] 書込み");
					}
					else
					{
						File.WriteAllBytes((outPath + inFiles[0] + ".packed"), obuf);
						aes.dumpStr("doEncryptFromFiles():3[" + outPath + inFiles[0] + ".packed] 書込み");
					}
			}

			}
			catch( OutOfMemoryException e ) {
				// Early returns inside the try still run the finally block below, so shared aes
				// state is cleared on every path.
				ret = eReturnValue.er_OutOfMemory;
				aes.dumpStr("renroZaNet.doEncryptFromFiles(): " + e.ToString());
			}
			catch( Exception e ) {
				ret = eReturnValue.er_Unknown;
				aes.dumpStr("renroZaNet.doEncryptFromFiles(): " + e.ToString());
			}
			finally {
				// Drops the data buffers, the signatures and the key references held by the shared
				// aes value, and empties the item array, so the next operation starts from a blank
				// state.
				ibuf = null;
				obuf = null;

				aes.aesHead.totalCount = null;
				aes.aesHead.localSigneture = null;
				aes.aesHead.globalSigneture = null;

				aes.KEY = null;
				aes.IV = null;

				if( aes.aesItems != null ) {
					for( int i = 0; i < aes.aesItems.Length; i++ ) {
						aes.aesItems[i].data = null;
						aes.aesItems[i].nowDateHeader = null;
						aes.aesItems[i].nowDateFooter = null;
						aes.aesItems[i].orgFileName = null;
					}
					System.Array.Resize(ref aes.aesItems, 0);
				}
			}

			return ret;
		}

		/// <summary>
		/// Every existing input pack is decrypted and unpacked into outPath\&lt;timestamp&gt;;
		/// missing inputs are skipped silently. The first failing pack or item ends the call with
		/// its code, and files already written stay on disk.
		/// </summary>
		public eReturnValue doDecryptFromFiles(string[] inFiles, string outPath, string localSigneture)
		{
			eReturnValue ret = eReturnValue.er_Unknown;

			byte[] ibuf = null;

			try {

			if( inFiles == null )				return ret;
			if( inFiles.Length == 0 )			return ret;
			if( outPath == null )				return ret;
			if( outPath.Length == 0 )			return ret;

			string gSignNetString = "";
			if( gsig.getGlobalSigneture(ref gSignNetString) != ccaGlobalSigneture.eReturnValue.er_OK ) {
				return eReturnValue.er_PasswordFailGlobalSigneture;
			}

			// totalCount must be a parseable number, because the signature-checking decrypt parses
			// it for its first progress report.
			aes.aesHead.totalCount = "0";
			aes.aesHead.localSigneture = "";
			aes.aesHead.globalSigneture  = "";
			aes.KEY = key;
			aes.IV = iv;
			System.Array.Resize(ref aes.aesItems, 0);

			// One output folder is shared by all packs in this call.
			string outFolder = outPath + "\\" + DateTime.Now.ToString("yyyyMMddHHmmssfff");

			int cnt;
			for( cnt=0; cnt < inFiles.Length; cnt++ ) {
				if( File.Exists(inFiles[cnt]) != true ) {
					continue;
				}
				// A read failure leaves ibuf null. decrypt then fails when writing it to the
				// crypto stream and returns er_Unknown.
				readBytesFromFile(inFiles[cnt], out ibuf);

				// On success this leaves aesHead and aesItems filled with the contents of this
				// pack.
				ret = aes.decrypt(ref ibuf, localSigneture, gSignNetString);
				if( ret != eReturnValue.er_OK ) {
					return ret;
				}

				if( Directory.Exists(outFolder) != true ) {
					Directory.CreateDirectory(outFolder);
				}

				string nowDateTime;
				int i;
				bool isFolder;
				string orgFileDirectoryName;
				string pathName;
				// For each item, a name ending in a backslash is a folder and only its directory
				// is created. A name with a directory part goes to outFolder\dir\name. A bare name
				// goes to outFolder\<timestamp>_name, where the timestamp is taken for each item.
				for( i = 0; i < aes.aesItems.Length; i++ ) {

					nowDateTime = DateTime.Now.ToString("yyyyMMddHHmmssfff");

					if( evtProgress != null )	evtProgress((aes.aesItems.Length), (i+1), ("書込み中..." + (aes.aesItems[i].orgFileName)));

					isFolder = false;
					// An empty stored name throws here, and the outer catch turns that into
					// er_Unknown.
					if( aes.aesItems[i].orgFileName[(aes.aesItems[i].orgFileName.Length-1)] == '\\' ) {
						isFolder = true;
					}

					// Example: docs\a.txt gives directory docs and file a.txt. The folder entry
					// docs\sub\ gives directory docs\sub and an empty file name. a.txt gives an
					// empty directory.
					orgFileDirectoryName = Path.GetDirectoryName(aes.aesItems[i].orgFileName);

					pathName = Path.GetFileName(aes.aesItems[i].orgFileName);

					if( orgFileDirectoryName != "" ) {
						pathName = outFolder + "\\" + orgFileDirectoryName + "\\" + pathName;
						orgFileDirectoryName = outFolder + "\\" + orgFileDirectoryName;

						// Entries whose combined path resolves outside outFolder, such as
						// ..\x.txt, end the call with er_InvalidPackFile before anything is
						// created for them.
						if( !isInsideFolder(outFolder, orgFileDirectoryName) || !isInsideFolder(outFolder, pathName) ) {
							return eReturnValue.er_InvalidPackFile;
						}

						// Only the first item of a pack is checked, so later items may reuse
						// directories made by earlier ones. A second pack in the same call can hit
						// this code if its first directory was already created by an earlier pack.
						if( Directory.Exists(orgFileDirectoryName) == true && i == 0 ) {
							return eReturnValue.er_DecryptedFolderIsAlreadyExist;
						}

						Directory.CreateDirectory(orgFileDirectoryName);
					} else {
						pathName = outFolder + "\\" + nowDateTime + "_" + pathName;

						if( !isInsideFolder(outFolder, pathName) ) {
							return eReturnValue.er_InvalidPackFile;
						}
					}

					// Folder entries end in a separator, so this check finds no file for them.
					if( File.Exists(pathName) == true ) {
						return eReturnValue.er_DecryptedFileIsAlreadyExist;
					}

					if( !isFolder ) {
						File.WriteAllBytes(pathName, aes.aesItems[i].data);
					}
				}

			}
			// Also reached when every input was skipped as missing.
			ret = eReturnValue.er_OK;

			}
			catch( Exception e ) {
				ret = eReturnValue.er_Unknown;
				aes.dumpStr("renroZaNet.doDecryptFromFiles(): " + e.ToString());
			}
			finally {
				ibuf = null;

				aes.aesHead.totalCount = null;
				aes.aesHead.localSigneture = null;
				aes.aesHead.globalSigneture = null;

				aes.KEY = null;
				aes.IV = null;

				if( aes.aesItems != null ) {
					for( int i = 0; i < aes.aesItems.Length; i++ ) {
						aes.aesItems[i].data = null;
						aes.aesItems[i].nowDateHeader = null;
						aes.aesItems[i].nowDateFooter = null;
						aes.aesItems[i].orgFileName = null;
					}
					System.Array.Resize(ref aes.aesItems, 0);
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns er_Parameter for a null, empty or missing path. Otherwise it decrypts and runs
		/// only the structural check, without touching aesHead or aesItems. Any exception is
		/// swallowed and reported as er_Unknown.
		/// </summary>
		public eReturnValue IsPackedFile(string inFiles)
		{
			eReturnValue ret = eReturnValue.er_Unknown;

			byte[] ibuf = null;

			try {

			if( inFiles == null ) {
				return eReturnValue.er_Parameter;
			}
			if( inFiles.Length == 0 ) {
				return eReturnValue.er_Parameter;
			}

			aes.KEY = key;
			aes.IV = iv;

			if( File.Exists(inFiles) != true ) {
				return eReturnValue.er_Parameter;
			}

			readBytesFromFile(inFiles, out ibuf);

			ret = aes.decrypt(ref ibuf);

			}
			catch( Exception ) {
			}
			finally {
				ibuf = null;

				aes.KEY = null;
				aes.IV = null;
			}

			return ret;
		}

		#region 隠蔽実験

		/// <summary>
		/// Holds the pack header, the item list and the key and IV references, and converts between
		/// them and the encrypted buffer. It is reached only through the renroZaNet.aes field.
		/// </summary>
		private struct tagAES
		{

		#region private member

		private byte[] key;
		private byte[] iv;

		#endregion


		#region public member

		public event delProgress evtProgress;

		public struct tagHeader
		{
			public string totalCount;		// objs を転化し、データーを保存するときに用いる,コンパイルの時の数
			public string localSigneture;		// localSigneture は暗号データと紐付けて使うことにする
			public string globalSigneture;		// globalSigneture はグローバルシグネチャー
		};
		public tagHeader aesHead;

		public struct tagItem
		{
			public string nowDateHeader;
			public string orgFileName;
			public byte[] data;
			public string nowDateFooter;
		}
		/// <summary>
		/// Each element becomes one length-prefixed record in the packed buffer.
		/// </summary>
		public tagItem[] aesItems;			// アルゴリズムの都合上、同時刻に違うファイル配下にあるファイルをパックすると、「nowDate」プロパティーの値が重複してしまいます。
		
		public byte[] KEY { get { return key; } set { key = value; } }
		public byte[] IV { get { return iv; }  set { iv = value; } }
		
		public delegate void delProgress(int totalCount, int currentCount, string fName);

		#endregion


		#region private function

		/// <summary>
		/// Layout, all lengths being 4-byte BitConverter integers in platform byte order:
		/// globalSigneture, localSigneture and totalCount, each written as length then bytes. Then
		/// for each item: nowDateHeader, orgFileName, data and nowDateFooter, each also written as
		/// length then bytes. Any empty header string or item field, or null data, gives
		/// er_Parameter.
		/// </summary>
		private eReturnValue toByte(out byte[] obuf)
		{
			dumpStr("tagAES.toByte(): start");

			eReturnValue ret = eReturnValue.er_Unknown;

			obuf = null;
			MemoryStream ims = null;
			try {

			dumpStr("tagAES.toByte(): tagAES.aesHead parameter check start");
			if( String.IsNullOrEmpty(aesHead.totalCount) )		throw new ArgumentException();
			if( String.IsNullOrEmpty(aesHead.localSigneture) )	throw new ArgumentException();
			if( String.IsNullOrEmpty(aesHead.globalSigneture) )	throw new ArgumentException();

			dumpStr("tagAES.toByte(): tagAES.aesItems parameter check start");
			for( int i = 0; i < aesItems.Length; i++ ) {
				if( String.IsNullOrEmpty(aesItems[i].nowDateHeader) )	throw new ArgumentException();
				dumpStr("tagAES.toByte():    nowDateHeader is " + (aesItems[i].nowDateHeader));
				if( String.IsNullOrEmpty(aesItems[i].orgFileName) )		throw new ArgumentException();
				dumpStr("tagAES.toByte():    orgFileName is " + (aesItems[i].orgFileName));
				if( String.IsNullOrEmpty(aesItems[i].nowDateFooter) )	throw new ArgumentException();
				dumpStr("tagAES.toByte():    nowDateFooter is " + (aesItems[i].nowDateFooter));
				if( aesItems[i].data == null )							throw new ArgumentException();
				dumpStr("tagAES.toByte():    data length is " + (aesItems[i].data.Length));
			}

			int totalCountLen = defEnc.GetBytes(aesHead.totalCount).Length;
			int localSignetureLen = defEnc.GetBytes(aesHead.localSigneture).Length;
			int globalSignetureLen = defEnc.GetBytes(aesHead.globalSigneture).Length;
			// byteLen is computed before anything is written. Example: with header strings of 1, 8
			// and 10 bytes the header takes 31 bytes. An item with a 17-byte header, a 5-byte
			// name, 100 data bytes and a 17-byte footer adds 16 + 139 = 155 bytes.
			int byteLen = ( 4 + (totalCountLen) + 4 + (localSignetureLen) + 4 + (globalSignetureLen));
			dumpStr("tagAES.toByte(): tagAES.aesHead parameter length list");
			dumpStr("tagAES.toByte():     totalCountLen = " + (totalCountLen));
			dumpStr("tagAES.toByte():     localSignetureLen = " + (localSignetureLen));
			dumpStr("tagAES.toByte():     globalSignetureLen = " + (globalSignetureLen));

			int[] nowDateHeaderLen = new int[aesItems.Length];
			int[] orgFileNameLen = new int[aesItems.Length];
			int[] nowDateFooterLen = new int[aesItems.Length];
			int[] dataLen = new int[aesItems.Length];
			for( int i = 0; i < aesItems.Length; i++ ) {

				if( evtProgress != null )	evtProgress((aesItems.Length), (i+1), ("メモリ確保..." + (Path.GetFileName(aesItems[i].orgFileName))));

				nowDateHeaderLen[i] = defEnc.GetBytes(aesItems[i].nowDateHeader).Length;
				orgFileNameLen[i] = defEnc.GetBytes(aesItems[i].orgFileName).Length;
				nowDateFooterLen[i] = defEnc.GetBytes(aesItems[i].nowDateFooter).Length;
				dataLen[i] = aesItems[i].data.Length;
				byteLen += (4 + (nowDateHeaderLen[i]) + 4 + (orgFileNameLen[i]) + 4 + (nowDateFooterLen[i]) + 4 + (dataLen[i]));

				dumpStr("tagAES.toByte(): tagAES.aesItems[" + (i) + "] parameter length list");
				dumpStr("tagAES.toByte():     nowDateHeaderLen = " + (nowDateHeaderLen[i]));
				dumpStr("tagAES.toByte():     orgFileNameLen = " + (orgFileNameLen[i]));
				dumpStr("tagAES.toByte():     nowDateFooterLen = " + (nowDateFooterLen[i]));
				dumpStr("tagAES.toByte():     dataLen = " + (dataLen[i]));
			}

			// Requests at least 1 MB: 3,500,000 bytes gives 3, while 500,000 gives 0 and becomes
			// 1. Too little memory throws InsufficientMemoryException, reported as er_OutOfMemory.
			int memSiz = (byteLen / 1024 / 1024);
			System.Runtime.MemoryFailPoint nf = new System.Runtime.MemoryFailPoint((memSiz==0?1:memSiz));
			nf.Dispose();
			nf = null;

			obuf = new byte[byteLen];
			dumpStr("tagAES.toByte():     obuf.Length = " + (obuf.Length));

			// A MemoryStream over an existing array cannot grow, so the writes below must total
			// exactly byteLen.
			ims = new MemoryStream(obuf);

			// The header is written in the order global, local, count, which is the order tryField
			// and toField read it.
			ims.Write(BitConverter.GetBytes(globalSignetureLen), 0, 4);
			ims.Write(defEnc.GetBytes(aesHead.globalSigneture), 0, globalSignetureLen);

			ims.Write(BitConverter.GetBytes(localSignetureLen), 0, 4);
			ims.Write(defEnc.GetBytes(aesHead.localSigneture), 0, localSignetureLen);

			ims.Write(BitConverter.GetBytes(totalCountLen), 0, 4);
			ims.Write(defEnc.GetBytes(aesHead.totalCount), 0, totalCountLen);

			for( int i = 0; i < aesItems.Length; i++ ) {

				if( evtProgress != null )	evtProgress((aesItems.Length), (i+1), ("マッピング中..." + (Path.GetFileName(aesItems[i].orgFileName))));

				ims.Write(BitConverter.GetBytes(nowDateHeaderLen[i]), 0, 4);
				ims.Write(defEnc.GetBytes(aesItems[i].nowDateHeader), 0, nowDateHeaderLen[i]);

				ims.Write(BitConverter.GetBytes(orgFileNameLen[i]), 0, 4);
				ims.Write(defEnc.GetBytes(aesItems[i].orgFileName), 0, orgFileNameLen[i]);

				ims.Write(BitConverter.GetBytes(dataLen[i]), 0, 4);
				ims.Write(aesItems[i].data, 0, dataLen[i]);

				ims.Write(BitConverter.GetBytes(nowDateFooterLen[i]), 0, 4);
				ims.Write(defEnc.GetBytes(aesItems[i].nowDateFooter), 0, nowDateFooterLen[i]);
			}

			dumpStr("tagAES.toByte(): memory stream write ok");

			ret = eReturnValue.er_OK;
			}
			catch( ArgumentException e ) {
				ret = eReturnValue.er_Parameter;
				dumpStr("tagAES.toByte(): " + e.ToString());
			}
			catch( InsufficientMemoryException e ) {
				ret = eReturnValue.er_OutOfMemory;
				dumpStr("tagAES.toByte(): " + e.ToString());
			}
			catch( Exception e ) {
				dumpStr("tagAES.toByte(): " + e.ToString());
			}
			finally {
				if( ims != null ) {
					ims.Flush();
					ims.Close();
					ims.Dispose();
				}
				ims = null;
			}

			dumpStr("tagAES.toByte(): end");

			return ret;
		}

		/// <summary>
		/// Validates the structure without knowing the signatures. Each header length must be
		/// nonzero and no larger than the bytes left, and totalCount must parse to a positive
		/// number. A bad first length gives er_PasswordFailGlobalSigneture, a bad second gives
		/// er_PasswordFailLocalSigneture, and a bad count gives er_InvalidPackFile.
		/// </summary>
		private eReturnValue tryField(ref byte[] ibuf)
		{
			dumpStr("tagAES.tryField(): start");

			int restoreCnt;
			int nres;
			eReturnValue ret = eReturnValue.er_Unknown;
			MemoryStream ims = null;
			byte[] readBuf = null;
			try {

			ims = new MemoryStream(ibuf);

			readBuf = null;
			readBuf = new byte[4];
			ims.Read(readBuf, 0, readBuf.Length);
			restoreCnt = BitConverter.ToInt32(readBuf, 0);
			if( restoreCnt == 0 || restoreCnt > (ibuf.Length - ims.Position) ) {
				throw new IOException();
			}
			readBuf = null;
			readBuf = new byte[restoreCnt];
			ims.Read(readBuf, 0, readBuf.Length);

			readBuf = null;
			readBuf = new byte[4];
			ims.Read(readBuf, 0, readBuf.Length);
			restoreCnt = BitConverter.ToInt32(readBuf, 0);
			if( restoreCnt == 0 || restoreCnt > (ibuf.Length - ims.Position) ) {
				throw new AuthenticationException();
			}
			readBuf = null;
			readBuf = new byte[restoreCnt];
			ims.Read(readBuf, 0, readBuf.Length);

			readBuf = null;
			readBuf = new byte[4];
			ims.Read(readBuf, 0, readBuf.Length);
			string totalCount;
			int totalCountLen = BitConverter.ToInt32(readBuf, 0);
			if( totalCountLen == 0 || totalCountLen > (ibuf.Length - ims.Position) ) {
				throw new FormatException();
			}
			readBuf = null;
			readBuf = new byte[totalCountLen];
			ims.Read(readBuf, 0, readBuf.Length);
			totalCount=defEnc.GetString(readBuf);
			// TryParse stores 0 when it fails, so non-numeric text is also rejected by the check
			// below.
			nres = -1;int.TryParse(totalCount, out nres);
			if( nres <= 0 ) {
				throw new FormatException();
			}

			ret = eReturnValue.er_OK;

			}
			catch( AuthenticationException e ) {
				ret = eReturnValue.er_PasswordFailLocalSigneture;
				dumpStr("tagAES.tryField(): " + e.ToString());
			}
			catch( IOException e ) {
				ret = eReturnValue.er_PasswordFailGlobalSigneture;
				dumpStr("tagAES.tryField(): " + e.ToString());
			}
			catch( FormatException e ) {
				ret = eReturnValue.er_InvalidPackFile;
				dumpStr("tagAES.tryField(): " + e.ToString());
			}
			catch( Exception e ) {
				ret = eReturnValue.er_Unknown;
				dumpStr("tagAES.tryField(): " + e.ToString());
			}
			finally {
				if( ims != null ) {
					ims.Close();
					ims.Dispose();
				}
				ims = null;
			}

			dumpStr("tagAES.tryField(): end");

			return ret;
		}

		/// <summary>
		/// Parses the decrypted buffer into aesHead and aesItems after checking both signatures.
		/// aesItems must already be non-null, because it is cleared before the try. On failure the
		/// items read so far stay in aesItems.
		/// </summary>
		private eReturnValue toField(ref byte[] ibuf, string localSigneture, string globalSigneture)
		{
			dumpStr("tagAES.toField(): start");

			int restoreCnt;
			eReturnValue ret = eReturnValue.er_Unknown;

			aesHead.totalCount = "";
			aesHead.localSigneture = "";
			aesHead.globalSigneture = "";
			for( int i = 0; i < aesItems.Length; i++ ) {
				aesItems[i].data = null;
				aesItems[i].nowDateHeader = null;
				aesItems[i].nowDateFooter = null;
				aesItems[i].orgFileName = null;
			}
			System.Array.Resize(ref aesItems, 0);

			MemoryStream ims = null;
			byte[] readBuf = null;
			try {

			// An empty expected signature gives er_Parameter.
			if( String.IsNullOrEmpty(localSigneture) )	throw new ArgumentException();
			if( String.IsNullOrEmpty(globalSigneture) )	throw new ArgumentException();

			ims = new MemoryStream(ibuf);

			readBuf = null;readBuf = new byte[4];
			ims.Read(readBuf, 0, readBuf.Length);

			// The stored length is compared with the expected byte count before the bytes are
			// read, and then the strings are compared. Either mismatch on the global signature
			// gives er_PasswordFailGlobalSigneture.
			int checkStringLen = defEnc.GetBytes(globalSigneture).Length;
			dumpStr("tagAES.toField(): checkStringLen = " + (checkStringLen));

			int bfcntByte = BitConverter.ToInt32(readBuf, 0);
			if( checkStringLen != bfcntByte ) {
				throw new IOException();
			}
			dumpStr("tagAES.toField(): globalSigneture string length compare OK");

			readBuf = null;readBuf = new byte[bfcntByte];
			ims.Read(readBuf, 0, readBuf.Length);
			string itemStr = defEnc.GetString(readBuf);
			dumpStr("tagAES.toField(): parameter globalSigneture " + globalSigneture + " get string =" + itemStr);
			if( itemStr != globalSigneture ) {
				throw new IOException();
			}
			dumpStr("tagAES.toField(): globalSigneture string compare OK");
			aesHead.globalSigneture = itemStr;

			readBuf = null;readBuf = new byte[4];
			ims.Read(readBuf, 0, readBuf.Length);

			// The same length-then-content check for the local signature maps to
			// er_PasswordFailLocalSigneture.
			checkStringLen = defEnc.GetBytes(localSigneture).Length;
			dumpStr("tagAES.toField(): checkStringLen = " + (checkStringLen));

			bfcntByte = BitConverter.ToInt32(readBuf, 0);
			if( checkStringLen != bfcntByte ) {
				throw new AuthenticationException();
			}
			dumpStr("tagAES.toField(): localSigneture string length compare OK");

			readBuf = null;readBuf = new byte[bfcntByte];
			ims.Read(readBuf, 0, readBuf.Length);
			itemStr = defEnc.GetString(readBuf);
			dumpStr("tagAES.toField(): parameter localSigneture " + localSigneture + " get string =" + itemStr);
			if( itemStr != localSigneture ) {
				throw new AuthenticationException();
			}
			dumpStr("tagAES.toField(): localSigneture string compare OK");
			aesHead.localSigneture = itemStr;

			readBuf = null;readBuf = new byte[4];
			ims.Read(readBuf, 0, readBuf.Length);
			int ibuf_totalCountLen = BitConverter.ToInt32(readBuf, 0);
			dumpStr("tagAES.toField(): ibuf_totalCountLen = " + (ibuf_totalCountLen));

			readBuf = null;readBuf = new byte[ibuf_totalCountLen];
			ims.Read(readBuf, 0, readBuf.Length);
			aesHead.totalCount = defEnc.GetString(readBuf);
			int nres = -1;
			int.TryParse(aesHead.totalCount, out nres);
			if( nres <= 0 ) {
				throw new FormatException();
			}
			dumpStr("tagAES.toField(): totalCount string compare OK");

			// totalCount is known to be positive here. The item array grows by one per record
			// read.
			int cnt = int.Parse(aesHead.totalCount);
			long lres;
			for(int i = 0; i < cnt; i++ ) {

				System.Array.Resize(ref aesItems, aesItems.Length + 1);

				if( evtProgress != null )	evtProgress((cnt), (i+1), ("メモリ確保...#" + (ims.Position)));

				// 日時ヘッダー(nowDateHeader)を取り出します。
				readBuf = null;readBuf = new byte[4];
				ims.Read(readBuf, 0, readBuf.Length);
				restoreCnt = BitConverter.ToInt32(readBuf, 0);
				readBuf = null;readBuf = new byte[restoreCnt];
				ims.Read(readBuf, 0, readBuf.Length);
				aesItems[i].nowDateHeader = defEnc.GetString(readBuf);
				lres = -1;long.TryParse(aesItems[i].nowDateHeader, out lres);
				if( lres == -1 ) {
					throw new FormatException();
				}
				dumpStr("tagAES.toField(): aesItems[" + (i) + "].nowDateHeader = " + (aesItems[i].nowDateHeader));

				//  元のファイル名(orgFileName)を取り出します。
				readBuf = null;readBuf = new byte[4];
				ims.Read(readBuf, 0, readBuf.Length);
				restoreCnt = BitConverter.ToInt32(readBuf, 0);
				readBuf = null;readBuf = new byte[restoreCnt];
				ims.Read(readBuf, 0, readBuf.Length);
				aesItems[i].orgFileName = defEnc.GetString(readBuf);
				dumpStr("tagAES.toField(): aesItems[" + (i) + "].orgFileName = " + (aesItems[i].orgFileName));

				// データのバイト数(ibuf_dataLen)とデータを取り出します。
				readBuf = null;readBuf = new byte[4];
				ims.Read(readBuf, 0, readBuf.Length);
				restoreCnt = BitConverter.ToInt32(readBuf, 0);
				readBuf = null;
				// Data bytes are read straight into the item's own buffer, without a temporary
				// copy.
				aesItems[i].data = new byte[restoreCnt];
				ims.Read(aesItems[i].data, 0, aesItems[i].data.Length);
				dumpStr("tagAES.toField(): ibuf_dataLen = " + (restoreCnt));

				// ファイル名のフッターを取り出します。(nowDateFooter)
				readBuf = null;readBuf = new byte[4];
				ims.Read(readBuf, 0, readBuf.Length);
				restoreCnt = BitConverter.ToInt32(readBuf, 0);
				readBuf = null;readBuf = new byte[restoreCnt];
				ims.Read(readBuf, 0, readBuf.Length);
				aesItems[i].nowDateFooter = defEnc.GetString(readBuf);
				dumpStr("tagAES.toField(): aesItems[" + (i) + "].nowDateFooter = " + (aesItems[i].nowDateFooter));
				lres = -1;long.TryParse(aesItems[i].nowDateFooter, out lres);
				if( lres == -1 ) {
					throw new FormatException();
				}
			}

			ret = eReturnValue.er_OK;

			}
			catch( AuthenticationException e ) {
				ret = eReturnValue.er_PasswordFailLocalSigneture;
				dumpStr("tagAES.toField(): " + e.ToString());
			}
			catch( IOException e ) {
				ret = eReturnValue.er_PasswordFailGlobalSigneture;
				dumpStr("tagAES.toField(): " + e.ToString());
			}
			catch( FormatException e ) {
				ret = eReturnValue.er_InvalidPackFile;
				dumpStr("tagAES.toField(): " + e.ToString());
			}
			catch( ArgumentException e ) {
				ret = eReturnValue.er_Parameter;
				dumpStr("tagAES.toField(): " + e.ToString());
			}
			catch( InsufficientMemoryException e ) {
				ret = eReturnValue.er_OutOfMemory;
				dumpStr("tagAES.toField(): " + e.ToString());
			}
			catch( Exception e ) {
				ret = eReturnValue.er_Unknown;
				dumpStr("tagAES.toField(): " + e.ToString());
			}
			finally {
				if( ims != null ) {
					ims.Close();
					ims.Dispose();
				}
				ims = null;
			}

			dumpStr("tagAES.toField(): end");

			return ret;
		}

		#endregion


		#region デバック用

		/// <summary>
		/// Every string is packed and unpacked with this encoding, so the stored lengths are byte
		/// counts in it, not character counts.
		/// </summary>
		static private Encoding defEnc = Encoding.Default;

		public void dumpStr(string buf)
		{
			;
		}

		#endregion


		/// <summary>
		/// Serializes with toByte, checks memory, then encrypts in 1 MB writes. Example: 2,621,440
		/// bytes gives two full writes and a 524,288-byte remainder. ISO10126 padding always adds 1
		/// to 16 bytes, so 100 bytes of plaintext become 112 and 112 become 128.
		/// </summary>
		public eReturnValue encrypt(out byte[] obuf)
		{
			eReturnValue ret = eReturnValue.er_Unknown;

			RijndaelManaged mng = null;
			MemoryStream ms = null;
			CryptoStream cs = null;
			byte[] ibuf = null;

			obuf = null;
			try {

			dumpStr("tagAES.encrypt(): start");

			System.GC.Collect();
			ret = toByte(out ibuf);
			if( ret != eReturnValue.er_OK ) {
				return ret;
			}

			// totalCount must parse here; the caller sets it to the item count.
			if( evtProgress != null )	evtProgress(
				(int.Parse(aesHead.totalCount)),
				(int.Parse(aesHead.totalCount)),
				"暗号化中..."
			);

			int checkSizeMeg = (ibuf.Length / 1024 / 1024);
			System.Runtime.MemoryFailPoint nf = new System.Runtime.MemoryFailPoint((checkSizeMeg==0?1:checkSizeMeg));
			nf.Dispose();
			nf = null;

			mng = new RijndaelManaged(); 
			mng.Mode = CipherMode.CBC; 
			mng.BlockSize = 128; 
			mng.KeySize = 128; 
			mng.Padding = PaddingMode.ISO10126;
			ms = new MemoryStream();
			cs = new CryptoStream(ms, mng.CreateEncryptor(key, iv), CryptoStreamMode.Write);

			int writeSize = (1024*1024);
			int writeCnt = (ibuf.Length / writeSize);
			int writeSurplus = ibuf.Length - (writeCnt*writeSize);
			int writeStartPos = 0;
			for( int i = 0; i < writeCnt; i++ ) {
				if( evtProgress != null )	evtProgress((writeCnt), (i+1), "暗号化処理中");

				cs.Write(ibuf, writeStartPos, writeSize);
				writeStartPos += writeSize;
			}
			if( writeSurplus != 0 ) {
				cs.Write(ibuf, writeStartPos, writeSurplus);
			}

			cs.FlushFinalBlock();
			cs.Close();

			// Closing the CryptoStream also closes ms, but MemoryStream.ToArray still returns the
			// contents of a closed stream.
			obuf = new byte[ms.ToArray().Length];
			Array.ConstrainedCopy(ms.ToArray(), 0, obuf, 0, obuf.Length);

			ret = eReturnValue.er_OK;

			}
			catch( InsufficientMemoryException e ) {
				ret = eReturnValue.er_OutOfMemory;
				dumpStr("tagAES.encrypt(): " + e.ToString());
			}
			catch( OutOfMemoryException e ) {
				ret = eReturnValue.er_OutOfMemory;
				dumpStr("tagAES.encrypt(): " + e.ToString());
			}
			catch( Exception e ) {
				ret = eReturnValue.er_Unknown;
				dumpStr("tagAES.encrypt(): " + e.ToString());
			}
			finally {
				if( cs != null ) {
					cs.Clear();
					cs.Dispose();
				}
				cs = null;
				if( ms != null ) {
					ms.Close();
					ms.Dispose();
				}
				ms = null;
				ibuf = null;
				if( mng != null ) {
					mng.Clear();
				}
				mng = null;
			}

			dumpStr("tagAES.encrypt(): end");

			return ret;
		}

		/// <summary>
		/// Decrypts the whole buffer in one write and runs only tryField, leaving aesHead and
		/// aesItems untouched. Crypto or padding exceptions give er_Unknown.
		/// </summary>
		public eReturnValue decrypt(ref byte[] ibuf)
		{
			eReturnValue ret = eReturnValue.er_Unknown;
			RijndaelManaged mng = null;
			MemoryStream ms = null;
			CryptoStream cs = null;
			byte[] obuf = null;
			try {

			dumpStr("tagAES.decrypt(): start");

			mng = new RijndaelManaged(); 
			mng.Mode = CipherMode.CBC; 
			mng.BlockSize = 128; 
			mng.KeySize = 128; 
			mng.Padding = PaddingMode.ISO10126;
			ms = new MemoryStream();
			cs = new CryptoStream(ms, mng.CreateDecryptor(key, iv), CryptoStreamMode.Write);
			cs.Write(ibuf, 0, ibuf.Length);
			cs.FlushFinalBlock();

			// The memory check is sized from the decrypted length, with the same 1 MB minimum as
			// in encrypt.
			int checkSizeMeg = (ms.ToArray().Length / 1024 / 1024);
			System.Runtime.MemoryFailPoint nf = new System.Runtime.MemoryFailPoint((checkSizeMeg==0?1:checkSizeMeg));
			nf.Dispose();
			nf = null;

			obuf = ms.ToArray();

			ret = tryField(ref obuf);

			}
			catch( InsufficientMemoryException e ) {
				ret = eReturnValue.er_OutOfMemory;
				dumpStr("tagAES.decrypt(): " + e.ToString());
			}
			catch( OutOfMemoryException e ) {
				ret = eReturnValue.er_OutOfMemory;
				dumpStr("tagAES.decrypt(): " + e.ToString());
			}
			catch( Exception e ) {
				ret = eReturnValue.er_Unknown;
				dumpStr("tagAES.decrypt(): " + e.ToString());
			}
			finally {
				if( cs != null ) {
					cs.Close();
					cs.Dispose();
				}
				cs = null;
				if( ms != null ) {
					ms.Close();
					ms.Dispose();
				}
				ms = null;
				obuf = null;
				if( mng != null ) {
					mng.Clear();
				}
				mng = null;
			}
			
			dumpStr("tagAES.decrypt(): end");

			return ret;
		}

		/// <summary>
		/// Used for unpacking: decrypts the buffer, then toField checks both signatures and fills
		/// aesHead and aesItems for the caller to read.
		/// </summary>
		public eReturnValue decrypt(ref byte[] ibuf, string localSigneture, string globalSigneture)
		{
			eReturnValue ret = eReturnValue.er_Unknown;

			RijndaelManaged mng = null;
			MemoryStream ms = null;
			CryptoStream cs = null;
			byte[] obuf = null;
			try {
			
			dumpStr("tagAES.decrypt(): start");

			// aesHead.totalCount must parse here. It holds the caller's initial "0" or the count
			// left by the previous pack.
			if( evtProgress != null )	evtProgress(
				(int.Parse(aesHead.totalCount)),
				(int.Parse(aesHead.totalCount)),
				"復号化中..."
			);

			mng = new RijndaelManaged(); 
			mng.Mode = CipherMode.CBC; 
			mng.BlockSize = 128; 
			mng.KeySize = 128; 
			mng.Padding = PaddingMode.ISO10126;
			ms = new MemoryStream();
			cs = new CryptoStream(ms, mng.CreateDecryptor(key, iv), CryptoStreamMode.Write);
			cs.Write(ibuf, 0, ibuf.Length);
			cs.FlushFinalBlock();

			int checkSizeMeg = (ms.ToArray().Length / 1024 / 1024);
			System.Runtime.MemoryFailPoint nf = new System.Runtime.MemoryFailPoint((checkSizeMeg==0?1:checkSizeMeg));
			nf.Dispose();
			nf = null;

			obuf = ms.ToArray();

			ret = toField(ref obuf, localSigneture, globalSigneture);

			}
			catch( InsufficientMemoryException e ) {
				ret = eReturnValue.er_OutOfMemory;
				dumpStr("tagAES.decrypt(): " + e.ToString());
			}
			catch( OutOfMemoryException e ) {
				ret = eReturnValue.er_OutOfMemory;
				dumpStr("tagAES.decrypt(): " + e.ToString());
			}
			catch( Exception e ) {
				ret = eReturnValue.er_Unknown;
				dumpStr("tagAES.decrypt(): " + e.ToString());
			}
			finally {
				if( cs != null ) {
					cs.Close();
					cs.Dispose();
				}
				cs = null;
				if( ms != null ) {
					ms.Close();
					ms.Dispose();
				}
				ms = null;
				obuf = null;
				if( mng != null ) {
					mng.Clear();
				}
				mng = null;
			}

			dumpStr("tagAES.decrypt(): end");
			
			return ret;
		}

		}
		#endregion

	}
}
