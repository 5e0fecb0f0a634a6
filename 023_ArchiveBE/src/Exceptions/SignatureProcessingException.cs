/*
 * Exception that carries the numeric id of the signature whose file failed to process, so a
 * handler can tell which signature failed. Each of its three constructors matches a base Exception
 * constructor and also stores that id.
 */
namespace Archive.BE.Exceptions;

/**
 * Exception that's thrown when an error occurred while
 * processing signature file.
 */
public class SignatureProcessingException : Exception {
    public long SignatureId { get; }

    public SignatureProcessingException(long signatureId) : base() {
        SignatureId = signatureId;
    }

    public SignatureProcessingException(long signatureId, string message) : base(message) {
        SignatureId = signatureId;
    }

    public SignatureProcessingException(long signatureId, string message, Exception inner) : base(message, inner) {
        SignatureId = signatureId;
    }
}
