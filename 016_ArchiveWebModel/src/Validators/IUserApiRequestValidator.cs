/*
 * Contract for validating user create, update and delete inputs asynchronously; each method
 * returns a ValidationResult, and delete yields the user id as an int.
 */
using Archive.BE.Users;
using Archive.Web.Model.Models.UserModel;

namespace Archive.Web.Model.Validators;
using System.Threading.Tasks;

public interface IUserApiRequestValidator
{
    public Task<ValidationResult<UserCreateValidatedRequest>> ValidateCreateAsync(UserCreateApiRequest request);
    public Task<ValidationResult<UserUpdateValidatedRequest>> ValidateUpdateAsync(UserUpdateApiRequest request);
    public Task<ValidationResult<int>> VadlidateDeleteAsync(int userId);
}
