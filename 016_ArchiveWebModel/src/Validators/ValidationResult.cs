using Microsoft.AspNetCore.Mvc;

namespace Archive.Web.Model.Validators;

/// <summary>
/// Outcome of a request check: the checked request when valid, otherwise the reply to return.
/// </summary>
public class ValidationResult<T>
{
    public bool IsValid { get; }
    public T ValidatedRequest { get; }
    public ActionResult FailResult { get; }

    internal ValidationResult(bool isValid, T validatedRequest, ActionResult failResult)
    {
        IsValid = isValid;
        ValidatedRequest = validatedRequest;
        FailResult = failResult;
    }
}

/// <summary>
/// Non-generic entry point, so that T can be inferred from the argument of Success.
/// </summary>
public static class ValidationResult
{
    public static ValidationResult<T> Success<T>(T validatedRequest) => new(true, validatedRequest, null);

    public static ValidationResult<T> Failure<T>(ActionResult failResult) => new(false, default, failResult);
}
