using Archive.BE.Auth;

namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// Storage-quick-look API response model.
/// </summary>
public class StorageQuickLookApiResponse
{
    /// <summary>
    /// Id.
    /// </summary>
    public int Id { get; }

    /// <summary>
    /// Name.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="storageQuickLook"></param>
    public StorageQuickLookApiResponse(StorageQuickLook storageQuickLook)
    {
        // Both values are read once here; the properties have no setters, so the response cannot
        // change after construction.
        Id = storageQuickLook.Id;
        Name = storageQuickLook.Name;
    }
}
