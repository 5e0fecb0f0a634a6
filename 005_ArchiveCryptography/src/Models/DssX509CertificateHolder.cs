/*
 * Holds an X509Certificate2 alongside a SafeCertContextHandle for its context, whether it comes
 * from a certificate, a byte blob, a handle or a raw pointer. Each constructor sets ownership
 * flags. The Initialize helpers then fill the certificate and handle. Dispose releases only what
 * those flags mark as owned.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Archive.Cryptography.Models;

/// <summary>
/// Обертка сертификата
/// </summary>
public class DssX509CertificateHolder
    : IX509CertificateHolder
{
    private bool ownsHandle;
    private bool ownsCertificate;
    private bool hasPrivateKey;
    private bool disposed;
    /// <summary>
    /// Starting invalid lets Handle and Dispose work before any handle is assigned.
    /// </summary>
    private SafeCertContextHandle handle = SafeCertContextHandle.InvalidHandle;

    public DssX509CertificateHolder(X509Certificate2 certificate)
    {
        Certificate = certificate;
        ownsCertificate = false;
        ownsHandle = true;
        // This call resets ownsHandle to false, so the handle it creates is not disposed by this
        // holder.
        InitializeFromCertificate(certificate);
    }

    public DssX509CertificateHolder(byte[] blob)
    {
        // The certificate is built from the blob and owned by this holder.
        InitializeFromBlob(blob);
    }

    public DssX509CertificateHolder(SafeCertContextHandle handle, bool ownsHandle = true)
    {
        this.ownsHandle = ownsHandle;
        // The certificate is built from the handle's pointer and owned. HasPrivateKey is read
        // from that certificate.
        InitializeFromHandle(handle);
    }

    public DssX509CertificateHolder(IntPtr ptr, bool ownsHandle = false)
    {
        this.ownsHandle = ownsHandle;
        InitializeFromPtr(ptr);
    }


    /// <summary>
    /// Сам сертификат
    /// </summary>
    public X509Certificate2 Certificate { get; private set; }

    /// <summary>
    /// The handle value of cert context
    /// </summary>
    public IntPtr Handle => handle.DangerousGetHandle();

    /// <summary>
    /// Имеет ли приватный ключ?
    /// </summary>
    public bool HasPrivateKey => hasPrivateKey;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag makes a second Dispose call do nothing.
        if (!disposed)
        {
            if (disposing)
            {
                if ((handle != null) && !handle.IsInvalid && ownsHandle)
                {
                    handle.Dispose();
                }

                // True for the blob, handle and pointer paths, false for a passed-in certificate.
                if (ownsCertificate)
                {
                    Certificate?.Dispose();
                }
            }

            disposed = true;
        }
    }

    private void InitializeFromBlob(byte[] blob)
    {
        if (blob == null)
        {
            throw new ArgumentNullException(nameof(blob));
        }

        ownsCertificate = true;
        InitializeFromCertificate(new X509Certificate2(blob));
    }

    private void InitializeFromPtr(IntPtr ptr)
    {
        InitializeFromHandle(new SafeCertContextHandle(ptr));
    }

    private void InitializeFromHandle(SafeCertContextHandle handle)
    {
        this.handle = handle;
        ownsCertificate = true;
        Certificate = new X509Certificate2(handle.DangerousGetHandle());
        hasPrivateKey = Certificate.HasPrivateKey;
    }

    private void InitializeFromCertificate(X509Certificate2 certificate)
    {
        Certificate = certificate;
        hasPrivateKey = certificate.HasPrivateKey;
        ownsHandle = false;
        // Wraps the certificate's own context pointer.
        handle = new SafeCertContextHandle(Certificate.Handle);
    }
}
