/*
 * Safe handle that owns a CryptoAPI provider context: releasing a valid, owned handle calls
 * CryptReleaseContext with flags 0. Zero and -1 count as invalid, so InvalidHandle, which wraps
 * zero, is never released. Each read of InvalidHandle creates a new instance.
 */
using System;
using Microsoft.Win32.SafeHandles;
using Archive.Cryptography.Helpers;

namespace Archive.Cryptography.Models
{
	public sealed class SafeCryptProviderHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		#region Constructor
		public SafeCryptProviderHandle( IntPtr handle, bool isOwner ) : base( isOwner )
		{
			SetHandle( handle );
		}

        public SafeCryptProviderHandle() : base( true )
		{}

		#endregion

		public static SafeCryptProviderHandle InvalidHandle
		{
			get { return new SafeCryptProviderHandle( IntPtr.Zero, true ); }
		}

		#region Overrides
		/// <summary>
		/// Освобождает дескриптор провайдера
		/// </summary>
		override protected bool ReleaseHandle()
		{
			bool freed = NativeMethods.CryptReleaseContext( handle, 0 );
			SetHandle( IntPtr.Zero );
			return freed;
		}
		#endregion	
	}
}
