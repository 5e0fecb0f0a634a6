namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// Source-system-claims API response model.
/// </summary>
public class SourceSystemClaimsApiResponse
{
    /// <summary>
    /// Claims.
    /// </summary>
    public List<int> Claims { get; set; }

    /// <summary>
    /// Source system.
    /// </summary>
    public SourceSystemQuickLookApiResponse SourceSystem { get; set; }
}
