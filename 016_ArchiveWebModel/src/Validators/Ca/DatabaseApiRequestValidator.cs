/*
 * Validates the request that changes a registered CA document database. The id must be given and
 * registered; a connection string, when given, must reach the same database (checked by the
 * database manager against the identifier recorded at registration). Returns at the first failure.
 */
using Archive.BE.Ca.Databases;
using Archive.BL.Ca.Databases;
using Archive.Web.Model.BaseWebModels;
using Archive.Web.Model.Models.Ca.Databases;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace Archive.Web.Model.Validators.Ca;

public class DatabaseApiRequestValidator : IDatabaseApiRequestValidator
{
    private readonly IDatabaseManager _databaseManager;

    public DatabaseApiRequestValidator(IDatabaseManager databaseManager)
    {
        _databaseManager = databaseManager;
    }

    public async Task<ValidationResult<DatabaseUpdateValidatedRequest>> ValidateUpdateAsync(DatabaseUpdateApiRequest request)
    {
        if (!request.Id.HasValue)
        {
            return GenerateBadRequest("Не передан идентификатор базы данных.");
        }
        int id = request.Id.Value;
        if (!await _databaseManager.CheckDatabaseExists(id))
        {
            return ValidationResult.Failure<DatabaseUpdateValidatedRequest>(
                new NotFoundObjectResult(GenerateFailResult($"База данных с идентификатором {id} не зарегистрирована.")));
        }

        // An absent connection string leaves the stored one unchanged (see IDatabaseManager.UpdateDbLink).
        string connectionString = null;
        if (!string.IsNullOrWhiteSpace(request.ConnectionString))
        {
            connectionString = request.ConnectionString;
            if (!await _databaseManager.CheckConnectionString(id, connectionString))
            {
                return GenerateBadRequest("Строка подключения не ведёт к зарегистрированной базе данных или база данных недоступна.");
            }
        }

        return ValidationResult.Success(new DatabaseUpdateValidatedRequest(id, connectionString));
    }

    private static HandlerResult<object> GenerateFailResult(string error) =>
        HandlerResult<object>.Failure("DatabaseRequestError", error);

    private static ValidationResult<DatabaseUpdateValidatedRequest> GenerateBadRequest(string error) =>
        ValidationResult.Failure<DatabaseUpdateValidatedRequest>(new BadRequestObjectResult(GenerateFailResult(error)));
}
