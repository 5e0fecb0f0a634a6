/*
 * Safe handle that owns a CryptoAPI hash: releasing a valid, owned handle destroys the hash
 * through CryptDestroyHash. Zero and -1 count as invalid, so InvalidHandle, which wraps zero,
 * never reaches the destroy call.
 */
using System;
using Microsoft.Win32.SafeHandles;
using Archive.Cryptography.Helpers;

namespace Archive.Cryptography.Models
{
	public sealed class SafeCryptHashHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		#region Constructor
		public SafeCryptHashHandle( IntPtr handle, bool isOwner ) : base( isOwner )
		{
			SetHandle( handle );
		}

		public SafeCryptHashHandle() : base( true )
		{}
		#endregion

		public static SafeCryptHashHandle InvalidHandle
		{
			get { return new SafeCryptHashHandle( IntPtr.Zero, true ); }
		}

		#region Overrides
		/// <summary>
		/// Освобождает дескриптор хеша
		/// </summary>
		override protected bool ReleaseHandle()
		{
			bool freed = NativeMethods.CryptDestroyHash( handle );
			SetHandle( IntPtr.Zero );
			return freed;
		}
		#endregion
	}
}
