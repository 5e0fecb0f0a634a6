/*
 * Carries the identifier of the additional OCSP service to remove, as a read-only value set once
 * in the constructor.
 */
using System;

namespace Archive.BE.AdditionalOcspServices
{
    /// <summary>
    /// Запрос на удаление службы "Дополнительные центры OCSP" по идентификатору.
    /// </summary>
    /// <param name="Id">Идентификатор сущности.</param>
    public class AdditionalOcspServiceDeleteByIdValidatedRequest
    {
        public Guid Id { get; }
        public AdditionalOcspServiceDeleteByIdValidatedRequest(Guid id)
        {
            Id = id;
        }
    }
}
