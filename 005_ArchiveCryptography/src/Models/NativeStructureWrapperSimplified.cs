/*
 * Minimal disposable contract: a subclass returns its native structure from GetStructure and
 * releases its resources in Dispose.
 */
using System;
using Microsoft.Win32.SafeHandles;

namespace Archive.Cryptography.Models
{
    public abstract class NativeStructureWrapperSimplified<T> : IDisposable where T : struct
    {
        #region IDisposable Members
        public abstract T GetStructure();
        public abstract void Dispose();
        #endregion
    }
}
