/*
 * Carries new values for an additional OCSP service as read-only properties, set once in the
 * constructor without checks. A flags value travels with the data to control how the TSP address
 * is handled.
 */
using System;

namespace Archive.BE.AdditionalOcspServices
{
    /// <summary>
    /// Запрос на изменение службы "Дополнительные центры OCSP"
    /// </summary>
    /// <param name="Id">Идентификатор сущности.</param>
    /// <param name="IssuerCn">Имя издателя сертификата.</param>
    /// <param name="OcspUrl">Адрес службы OCSP</param>
    /// <param name="Priority">Приоритет службы OCSP</param>
    /// <param name="TspUrl">Адрес службы TSP</param>
    public class AdditionalOcspServiceUpdateValidatedRequest
    {
        public Guid Id { get; }
        public string IssuerCn { get; }
        public Uri OcspUrl { get; }
        public Uri? TspUrl { get; }
        /// <summary>
        /// Nullable, so a request may leave the priority unspecified.
        /// </summary>
        public int? Priority { get; }
        public UpdateFlags Flags { get; }

        /// <summary>
        /// Values combine bitwise. Empty is zero and means that no option is set.
        /// </summary>
        [Flags]
        public enum UpdateFlags
        {
            Empty = 0,
            DeleteTspUrlIfEmpty = 1
        }

        public AdditionalOcspServiceUpdateValidatedRequest(Guid id, string issuerCn, Uri ocspUrl, int? priority, Uri tspUrl, UpdateFlags flags)
        {
            Id = id;
            IssuerCn = issuerCn;
            OcspUrl = ocspUrl;
            Priority = priority;
            TspUrl = tspUrl;
            Flags = flags;
        }
    }
}
