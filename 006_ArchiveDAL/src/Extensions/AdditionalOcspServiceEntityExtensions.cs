/*
 * Converts a stored additional OCSP service row into its domain object. It parses the text
 * identifier and the URLs and throws InvalidOperationException naming any malformed value.
 */
using System;
using Archive.BE.Signature;
using Archive.DAL.Base.Entitys;
using NortaVio.Archive.Base;

namespace Archive.DAL.Extensions;

/// <summary>
/// Extension methods for <see cref="AdditionalOcspServiceEntity"/> class.
/// </summary>
internal static class AdditionalOcspServiceEntityExtensions
{
    public static AdditionalService ToDomainObject(this AdditionalOcspServiceEntity entity)
    {
        if (!Guid.TryParse(entity.Id, out var id))
        {
            throw new InvalidOperationException(
                $"Error. Additional OCSP services database contains invalid identifier: {entity.Id}.");
        }

        // Both relative and absolute OCSP addresses are accepted.
        if (!Uri.TryCreate(entity.OcspUrl, UriKind.RelativeOrAbsolute, out var ocspUrl) || ocspUrl is null)
        {
            throw new InvalidOperationException(
                $"Error. Additional OCSP services database contains invalid OCSP service URL: {entity.OcspUrl}.");
        }

        // A missing TSP URL stays null; only a present but unparsable one fails.
        Uri? tspUrl = null;
        if (entity.TspUrl is not null && !Uri.TryCreate(entity.TspUrl, UriKind.RelativeOrAbsolute, out tspUrl))
        {
            throw new InvalidOperationException(
                $"Error. Additional OCSP services database contains invalid TSP service URL: {entity.TspUrl}.");
        }

        // Modified holds Unix seconds, so 60 becomes 1970-01-01 00:01:00 +00:00.
        var modified = DateTimeOffset.FromUnixTimeSeconds(entity.Modified);

        return new AdditionalService
        {
            Id = id,
            IssuerCn = entity.IssuerCertificateCn,
            OcspUrl = ocspUrl,
            Modified = modified,
            Priority = entity.OcspUrlPriority,
            TspUrl = Option.FromNullable(tspUrl),
            UserId = Option.FromNullable(entity.UserId)
        };
    }
}
