using Archive.BE.Auth;

namespace Archive.Web.Model.Models.UserModel;

/// <summary>
/// User-quick-look API response model.
/// </summary>
public class UserQuickLookApiResponse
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
    /// <param name="user"></param>
    public UserQuickLookApiResponse(SourceSystemQuickLook user)
    {
        // The base constructor for UserApiResponse; the user must not be null.
        Id = user.Id;
        Name = user.Name;
    }
}
