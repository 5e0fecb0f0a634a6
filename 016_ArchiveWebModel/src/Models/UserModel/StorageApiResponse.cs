namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// Storage API response model.
/// </summary>
public class StorageApiResponse
{
    /// <summary>
    /// Id.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Source system claims.
    /// </summary>
    public List<SourceSystemClaimsApiResponse> SourceSystemClaims { get; set; }
}
