namespace Archive.Cryptography.Helpers;

/// <summary>
/// Base of the wrappers that build a native structure from managed values and free what they
/// allocated for it on Dispose. Wrappers that only copy a structure out keep the default
/// MarshalStructure. Dispose runs once, however often it is called (a wrapper nested in another is
/// disposed by both).
/// </summary>
public abstract class QSMarshalDisposer<T> : IDisposable where T : struct
{
    protected bool disposed;

    public virtual T MarshalStructure() => default;

    protected virtual void Dispose(bool disposing)
    {
        disposed = true;
    }

    public void Dispose()
    {
        if (disposed)
        {
            return;
        }

        Dispose(true);
        disposed = true;
        GC.SuppressFinalize(this);
    }
}
