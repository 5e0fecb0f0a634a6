/*
 * Contract for checking a database update request asynchronously and returning its validated form
 * inside a ValidationResult.
 */
using Archive.BE.Ca.Databases;
using Archive.Web.Model.Models.Ca.Databases;

namespace Archive.Web.Model.Validators.Ca;
using System.Threading.Tasks;

public interface IDatabaseApiRequestValidator
{
    public Task<ValidationResult<DatabaseUpdateValidatedRequest>> ValidateUpdateAsync(DatabaseUpdateApiRequest request);
}
