/*
 * Wraps a list of update requests and can reorder it by Id; GetIds yields the Ids in whatever
 * order the list currently has.
 */
namespace Archive.BE.AdditionalOcspServices;

public class AdditionalOcspServiceListUpdateValidatedRequest
{
    public IList<AdditionalOcspServiceUpdateValidatedRequest> Requests { get; private set; }

    public AdditionalOcspServiceListUpdateValidatedRequest(IList<AdditionalOcspServiceUpdateValidatedRequest> requests)
    {
        Requests = requests;
    }

    /// <summary>
    /// Replaces Requests with a new sorted list, so the list given to the constructor is left
    /// unchanged.
    /// </summary>
    public void SortRequestsById() => Requests = Requests.OrderBy(x => x.Id).ToList();
    public IEnumerable<Guid> GetIds() => Requests.Select(x => x.Id);
}
