/*
 * Maps an additional OCSP service model from the signature layer onto its database entity, turning
 * the identifier and URLs into strings, the modification time into Unix seconds, and the optional
 * TSP URL and user id into nullable fields.
 */
using Archive.BE.Signature;
using Archive.DAL.Base.Entitys;
using NortaVio.Archive.Base;

namespace Archive.DAL.Extensions;

internal static class AdditionalOcspServiceExtensions
{
	/// <summary>
	/// Преобразует <paramref name="additionalOcspService"/> к <see cref="AdditionalOcspServiceEntity"/>.
	/// </summary>
	/// <param name="additionalOcspService">Доп. сервис получения отзыва сертификата по OCSP.</param>	
	public static AdditionalOcspServiceEntity ToEntity(this AdditionalService additionalOcspService)
	{ 
		// Modified keeps only whole seconds since the Unix epoch, so 10:00:00.750 and 10:00:00.100
		// on the same day give the same stored value.
		return new AdditionalOcspServiceEntity
		{
			Id = additionalOcspService.Id.ToString(),
			IssuerCertificateCn = additionalOcspService.IssuerCn,
			Modified = additionalOcspService.Modified.ToUnixTimeSeconds(),
			OcspUrl = additionalOcspService.OcspUrl.ToString(),
			OcspUrlPriority = additionalOcspService.Priority,
			TspUrl = Option.ToNullable(additionalOcspService.TspUrl, x => x.ToString()),
			UserId = Option.ToNullable(additionalOcspService.UserId),
		};
	}
}
