/*
 * Declares a disposable hasher that takes byte blocks or whole streams, with an optional rewind
 * and buffer size, and returns the hash as bytes or text.
 */
using System;
using System.IO;

namespace Archive.DAL.DocumentStore.Adapter.ExternalInterfaces
{
  public interface IHashProvider : IDisposable
  {
    byte[] GetHashResult();
    string GetStringHashResult();
    void HashBlock(byte[] block, int count);
    void HashStream(Stream stream, bool rewindAfter = false, int bufferSize = 1024);
  }
}
