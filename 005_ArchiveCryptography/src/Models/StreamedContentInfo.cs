/*
 * Bundles an input stream with an optional output stream and an optional callback that receives
 * output data chunks, plus the input length captured at construction.
 */
using System;
using System.IO;

namespace Archive.Cryptography.Models
{
    public class StreamedContentInfo
    {
        public delegate void StreamOutputCallback(Stream outStream, byte[] pbData, bool isFinal);

        public Stream InputStream { get; private set; }

        public Stream OutputStream { get; set; }

        public long ContentLength { get; private set; }

        public StreamOutputCallback OutputCallback { get; private set; }

        public StreamedContentInfo(Stream inStream)
            : this(inStream, null, null)
        {}

        public StreamedContentInfo(Stream inStream, Stream outStream, StreamOutputCallback callback)
        {
            ArgumentNullException.ThrowIfNull(inStream, nameof(inStream));

            InputStream = inStream;
            OutputStream = outStream;
            OutputCallback = callback;
			// A non-seekable input gets -1 instead of a length. The length is read only here, so
			// later growth of the stream is not reflected.
			ContentLength = inStream.CanSeek ? inStream.Length : -1;
        }
    }
}
