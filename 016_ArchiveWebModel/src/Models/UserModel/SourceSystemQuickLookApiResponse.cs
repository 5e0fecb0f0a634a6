namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// Source-system-quick-look API response model.
/// </summary>
public class SourceSystemQuickLookApiResponse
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
    /// Certificate.
    /// </summary>
    public CertificateInfoApiResponse Certificate { get; set; }
}
