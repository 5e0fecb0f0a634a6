/*
 * Safe handle that owns a CryptoAPI key: releasing a valid, owned handle destroys the key through
 * CryptDestroyKey. Zero and -1 count as invalid, so InvalidHandle, which wraps zero, never reaches
 * the destroy call.
 */
using System;
using Microsoft.Win32.SafeHandles;
using Archive.Cryptography.Helpers;

namespace Archive.Cryptography.Models
{
	public sealed class SafeCryptKeyHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		#region Constructor
		public SafeCryptKeyHandle( IntPtr handle, bool isOwner ) : base( isOwner )
		{
			SetHandle( handle );
		}

		public SafeCryptKeyHandle() : base( true )
		{}
		#endregion

		public static SafeCryptKeyHandle InvalidHandle
		{
			get { return new SafeCryptKeyHandle( IntPtr.Zero, true ); }
		}

		#region Overrides
		/// <summary>
		/// Освобождает дескриптор ключа
		/// </summary>
		override protected bool ReleaseHandle()
		{
			bool freed = NativeMethods.CryptDestroyKey( handle );
			SetHandle( IntPtr.Zero );
			return freed;
		}
		#endregion
	}
}
