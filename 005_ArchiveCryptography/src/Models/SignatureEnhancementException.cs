using System;

namespace Archive.Cryptography.Models
{
    /// <summary>
    /// Exception for signature enhancement errors
    /// </summary>
    public class SignatureEnhancementException : Exception
    {
        /// <summary>
        /// Error code
        /// </summary>
        public uint ErrorCode { get; set; }

		/// <summary>
		/// Default constructor
		/// </summary>
		public SignatureEnhancementException()
        {
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="message"></param>
        public SignatureEnhancementException(uint errorCode, string message)
            : base(message)
        {
            // Stored as uint so that HRESULTs above 0x7FFFFFFF keep their value.
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="message"></param>
        /// <param name="inner"></param>
        public SignatureEnhancementException(uint errorCode, string message, Exception inner)
            : base(message, inner)
        {
            ErrorCode = errorCode;
        }
    }
}
