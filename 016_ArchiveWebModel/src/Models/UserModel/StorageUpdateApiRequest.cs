namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// Storage-update API request model.
/// </summary>
public class StorageUpdateApiRequest
{
    /// <summary>
    /// Name.
    /// </summary>
    public string? Name { get; set; }
}
