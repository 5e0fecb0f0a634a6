/*
 * Base for wrappers that build a native structure of type T on first use and keep alive the
 * unmanaged memory that structure refers to. A subclass fills the structure in InitilizeInternal
 * and takes memory through Alloc. MarshalStructure runs that build once and then returns the
 * cached value. Dispose frees the blocks that were handed out by Alloc, so keep the wrapper alive
 * while the returned structure is in use.
 */
using Archive.Cryptography.Helpers;
using System;
using System.Collections.Generic;

namespace Archive.Cryptography.Models
{
    public abstract class NativeStructureWrapper<T> : QSMarshalDisposer<T> where T : struct
    {
        private readonly IList<HGlobalSafeHandle> unmangedHandles = new List<HGlobalSafeHandle>();

        private bool initilized;

        protected abstract T InnerStructure { get; set; }

        protected abstract T InitilizeInternal();

        public sealed override T MarshalStructure()
        {
            if (disposed)
            {throw new ObjectDisposedException(GetType().FullName);}
            // If InitilizeInternal throws, initilized stays false, so the next call runs the build
            // again.
            Initialize();
            return InnerStructure;
        }

        protected void Initialize()
        {
            if (initilized) {return;}

            InnerStructure = InitilizeInternal();
            initilized = true;
        }

        protected HGlobalSafeHandle Alloc(int size)
        {
            HGlobalSafeHandle res = new HGlobalSafeHandle(size);
            unmangedHandles.Add(res);
            return res;
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            disposed = true;
            foreach (HGlobalSafeHandle handle in unmangedHandles)
            {
                if (!handle.IsInvalid)
                {handle.Dispose();}
            }
        }
    }
}
