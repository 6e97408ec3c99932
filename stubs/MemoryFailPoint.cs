// 代替クラス(スタブ): System.Runtime.MemoryFailPoint
// Mono はこのクラスを実装しておらず(NotImplementedException を投げます)、renroZaNet のパック・
// アンパックが必ず er_Unknown になります。Windows 以外でビルドするときだけ renroZaNet.dll に
// 組み込み、コンストラクタと Dispose だけを持ちます。
// 要求されたメガバイト数がこのマシンで使える量(Linux: /proc/meminfo の MemAvailable)を超えたら
// InsufficientMemoryException を投げます。
using System;
using System.IO;

namespace System.Runtime
{
	public sealed class MemoryFailPoint : IDisposable
	{
		public MemoryFailPoint(int sizeInMegabytes)
		{
			long availableMegabytes = getAvailableMegabytes();
			if( sizeInMegabytes > availableMegabytes ) {
				throw new InsufficientMemoryException("要求 " + sizeInMegabytes + "MB に対し、使えるメモリーは " + availableMegabytes + "MB です。");
			}
		}

		private static long getAvailableMegabytes()
		{
			const string meminfo = "/proc/meminfo";
			if( File.Exists(meminfo) ) {
				foreach( string line in File.ReadAllLines(meminfo) ) {
					if( line.StartsWith("MemAvailable:") ) {
						// 例: "MemAvailable:   12345678 kB"
						string[] items = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
						return long.Parse(items[1]) / 1024;
					}
				}
			}
			// MemAvailable が読めないマシンでは、この判定をしません
			return long.MaxValue;
		}

		public void Dispose()
		{
			;
		}
	}
}
