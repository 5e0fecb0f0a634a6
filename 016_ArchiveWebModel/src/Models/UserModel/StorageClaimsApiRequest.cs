using Archive.Enums.Policys;
using System.Linq;

namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// Storage-claims API request model.
/// </summary>
public class StorageClaimsApiRequest
{
    /// <summary>
    /// Storage id.
    /// </summary>
    public int StorageId { get; set; }

    /// <summary>
    /// Claim tags.
    /// </summary>
    public List<ClaimEnum> Claims { get; set; }

    /// <summary>
    /// Make claims union.
    /// </summary>
    public void MakeUnique()
    {
        // Throws if Claims is null; duplicates are dropped keeping first-seen order, e.g. [A, B,
        // A] becomes [A, B].
        Claims = Claims.Distinct().ToList();
    }

    /// <summary>
    /// Check if all the claims are valid.
    /// </summary>
    /// <returns></returns>
    public bool IsClaimsValid()
    {
        // Rejects numeric values a JSON body can carry that name no ClaimEnum member; an empty
        // list counts as valid.
        return Claims.All(c => Enum.IsDefined(typeof(ClaimEnum), c));
    }
}
