/*
 * Converts additional OCSP services into response items and records how many there are.
 */
using Archive.BE.Signature;

namespace Archive.Web.Model.Models.AdditionalOcspServiceApi;

public class AdditionalOcspServiceListGetApiResponse
{
	public List<AdditionalOcspServiceGetApiResponse> Items { get; }
	public int Count { get; }
	public AdditionalOcspServiceListGetApiResponse(IEnumerable<AdditionalService> items)
	{
		Items = items.Select(x => new AdditionalOcspServiceGetApiResponse(x)).ToList();
		// Count is read from the converted list, so an empty input gives zero.
		Count = Items.Count;
	}
}
