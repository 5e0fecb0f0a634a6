/*
 * Carries an enhancement failure as a value, so callers can try another service before deciding to
 * throw. It holds either a native error code with a message or just a message, and ToException
 * turns it into the matching exception.
 */
using Archive.Cryptography.Models;
using NortaVio.Archive.Base;
using System;

namespace Archive.Cryptography.SignatureEnhance
{
    public readonly struct SignatureEnhancementError
    {
        /// <summary>
        /// Values start at 1, so a default(SignatureEnhancementError) has type 0, which ToException
        /// rejects with UnknownTypeException.
        /// </summary>
        private enum PossibleType
        {
            Pinvoke = 1,
            Generic = 2
        }

        private readonly PossibleType _type;

        private readonly int? _pinvokeErrorCode;

        private readonly string _errorMessage;

        private SignatureEnhancementError(PossibleType type, int code, string message)
        {
            _type = type;
            _pinvokeErrorCode = code;
            _errorMessage = message;
        }

        private SignatureEnhancementError(PossibleType type, string message)
        {
            _type = type;
            _pinvokeErrorCode = null;
            _errorMessage = message;
        }

        public static SignatureEnhancementError Pinvoke(int code, string message)
        {
            return new SignatureEnhancementError(PossibleType.Pinvoke, code, message);
        }

        /// <summary>
        /// The cast keeps the bit pattern in the default unchecked context: a code such as
        /// 0xC3E80000 becomes a negative int, and ToException casts it back to uint.
        /// </summary>
        public static SignatureEnhancementError Pinvoke(uint code, string message)
        {
            return new SignatureEnhancementError(PossibleType.Pinvoke, (int)code, message);
        }

        public static SignatureEnhancementError Generic(string message)
        {
            return new SignatureEnhancementError(PossibleType.Generic, message);
        }

        public Exception ToException() => _type switch
        {
            PossibleType.Pinvoke => new SignatureEnhancementException((uint)_pinvokeErrorCode!, _errorMessage),
            PossibleType.Generic => new Exception(_errorMessage),
            _ => throw new UnknownTypeException<PossibleType>(_type)
        };
    }
}
