/*
 * Validates the archive web service's requests for extra OCSP and TSP address records. Each
 * request becomes either a typed, checked request or a 400 or 404 reply. Every method runs cheap
 * format checks first and repository lookups after, and returns at the first failure, so each
 * later check can assume the earlier ones passed. Create takes the issuer CN either from a plain
 * string or from a signer certificate. Change and delete also check the caller's rights and log
 * refusals through the companion logger. All failures come from the shared helpers at the end, so
 * every error reply carries the same error code.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Archive.Cryptography.Helpers;
using Archive.DAL.Interfaces.Repositories;
using Archive.DAL.UsersRepository;
using Archive.BE.AdditionalOcspServices;
using Archive.BE.Auth;
using Archive.Web.Model.BaseWebModels;
using Archive.Web.Model.Models.AdditionalOcspServiceApi;
using Microsoft.AspNetCore.Mvc;

namespace Archive.Web.Model.Validators;

public partial class AdditionalOcspServiceApiRequestValidator : IAdditionalOcspServiceApiRequestValidator
{
    private readonly IAdditionalOcspServiceRepository _ocsps;
    private readonly IUserRepository _users;
    private readonly AdditionalOcspServiceApiRequestValidatorLogger _logger;

    public AdditionalOcspServiceApiRequestValidator(IAdditionalOcspServiceRepository additionalOcspServiceRepository,
        IUserRepository users,
        AdditionalOcspServiceApiRequestValidatorLogger logger)
    {
        _ocsps = additionalOcspServiceRepository;
        _users = users;
        _logger = logger;
    }

    /// <summary>
    /// Checks run in a fixed order: issuer, OCSP address, optional TSP address, duplicate record,
    /// then the optional user. The first failure is returned and nothing after it runs.
    /// </summary>
    public async Task<ValidationResult<AdditionalOcspServiceCreateValidatedRequest>> ValidateCreateAsync(AdditionalOcspServiceCreateApiRequest request, CancellationToken cancellationToken)
    {
        string issuerCn;
        // The request reports which issuer source it carries. None and any value not listed get
        // the missing-issuer reply.
        switch (request.GetIssuerInformationContainer())
        {
            case AdditionalOcspServiceCreateApiRequest.IssuerInformationContainerChoice.String:
                issuerCn = request.IssuerCn!;
                break;

            case AdditionalOcspServiceCreateApiRequest.IssuerInformationContainerChoice.SignerCertificate:
                try
                {
                    // The certificate is first read as base64 of DER bytes. A base64 string that
                    // is not well formed throws FormatException here, which the catch below turns
                    // into a 400.
                    var signerCertificateRaw = Convert.FromBase64String(request.SignerCertificateBase64!);
                    var issuerDn = CertificateExtractor.ExtractIssuerDn(signerCertificateRaw);

                    // No DN from the decoded bytes means they may be PEM text. The bytes are
                    // reread as ASCII and the body between the PEM header and footer is decoded
                    // again. A second failure gives the DER-expected reply.
                    if (issuerDn == null)
                    {
                        signerCertificateRaw = DecodeBase64Certificate(Encoding.ASCII.GetString(signerCertificateRaw));
                        issuerDn = CertificateExtractor.ExtractIssuerDn(signerCertificateRaw);
                        if (issuerDn == null)
                        {
                            return GenerateBadRequest<AdditionalOcspServiceCreateValidatedRequest>("Не удалось извлечь имя издателя (DN) из переданного сертификата подписанта. Ожидается сертификат в кодировке DER.");
                        }
                    }
                    issuerCn = issuerDn.GetCn();
                }
                catch (FormatException ex)
                {
                    // Both exception types get the same 400 reply, and the exception message is
                    // passed on to the caller.
                    return GenerateBadRequest<AdditionalOcspServiceCreateValidatedRequest>($"Переданный сертификат имеет некорректный формат. Подробности: {ex.Message}");
                }
                catch (InvalidOperationException ex)
                {
                    return GenerateBadRequest<AdditionalOcspServiceCreateValidatedRequest>($"Переданный сертификат имеет некорректный формат. Подробности: {ex.Message}");
                }
                break;

            case AdditionalOcspServiceCreateApiRequest.IssuerInformationContainerChoice.None:
            default:
                return GenerateBadRequest<AdditionalOcspServiceCreateValidatedRequest>("Отсутствует имя издателя сертификата подписанта (issuer CN).");
        }

        if (string.IsNullOrWhiteSpace(request.OcspUrl))
        {
            return GenerateBadRequest<AdditionalOcspServiceCreateValidatedRequest>("Отсутствует адрес службы OCSP.");
        }
        // Only absolute URIs are accepted, so a relative path such as "ocsp/check" is rejected.
        if (!Uri.TryCreate(request.OcspUrl, UriKind.Absolute, out Uri? ocspUrl))
        {
            return GenerateBadRequest<AdditionalOcspServiceCreateValidatedRequest>("Адрес службы OCSP имеет неправильный формат.");
        }

        Uri? tspUrl = null;
        // The TSP address is optional: a null or blank value skips parsing and tspUrl stays null.
        // A value that is present must be an absolute URI.
        if (!string.IsNullOrWhiteSpace(request.TspUrl)
            && !Uri.TryCreate(request.TspUrl, UriKind.Absolute, out tspUrl))
        {
            return GenerateBadRequest<AdditionalOcspServiceCreateValidatedRequest>("Адрес службы TSP имеет неправильный формат.");
        }

        // The lookup also receives the user id, so the duplicate test covers issuer, OCSP address,
        // TSP address and user together.
        if (await _ocsps.ExistsAsync(issuerCn, ocspUrl, tspUrl,
            request.UserId, cancellationToken))
        {
            return GenerateBadRequest<AdditionalOcspServiceCreateValidatedRequest>($"Пара адресов (OCSP: \"{ocspUrl}\", TSP: \"{tspUrl}\") уже зарегистрирована для издателя \"{issuerCn}\".");
        }

        // Priority defaults to 0 when the request omits it.
        int priority = 0;
        if (request.Priority.HasValue)
        {
            priority = request.Priority.Value;
        }

        // The user is checked only when an id is given, and only among the users reachable through
        // request.Manageable. An id outside that set gets a not-found reply.
        if (request.UserId.HasValue)
        {
            int userId = request.UserId.Value;
            if (!await _users.ExistsNotDeletedUserInManageableAsync(
                userId,
                request.Manageable,
                CancellationToken.None))
            {
                return GenerateBadRequest<AdditionalOcspServiceCreateValidatedRequest>($"Пользователь с идентификатором {userId} не найден.");
            }
        }

        return ValidationResult.Success(new AdditionalOcspServiceCreateValidatedRequest(issuerCn, ocspUrl, priority, tspUrl, request.UserId));
    }

    /// <summary>
    /// The checks are blank id, then Guid format, then existence, then rights. A malformed id
    /// therefore gets a 400 before any repository call is made.
    /// </summary>
    public async Task<ValidationResult<Guid>> ValidateDeleteByIdAsync(string idRaw, ArchivePrincipal currentUser, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(idRaw))
        {
            return GenerateBadRequest<Guid>("Не передан идентификатор записи.");
        }
        if (!Guid.TryParse(idRaw, out Guid id))
        {
            return GenerateBadRequest<Guid>("Переданный идентификатор имеет неправильный формат.");
        }
        if (!await _ocsps.ExistsIdAsync(id))
        {
            return GenerateNotFound<Guid>($"Запись с идентификатором \"{id}\" не существует.");
        }
        // A caller without rights gets the same 404 text as for a missing record, so the reply
        // does not tell whether the record exists. The attempt is logged first.
        if (!await _ocsps.UserCanChangeByIdAsync(currentUser.Manageable, idRaw, cancellationToken))
        {
            await _logger.WarningUnauthorizedDeleteAttemptAsync(currentUser, _ocsps, id);
            return GenerateNotFound<Guid>($"Запись с идентификатором \"{id}\" не существует.");
        }
        return ValidationResult.Success(id);
    }

    /// <summary>
    /// The CN is trimmed before the lookup, so " CA-1 " and "CA-1" find the same records. The
    /// trimmed value is what callers receive.
    /// </summary>
    public async Task<ValidationResult<string>> ValidateGetByIssuerAsync(string issuerCnRaw)
    {
        if (string.IsNullOrWhiteSpace(issuerCnRaw))
        {
            return GenerateBadRequest<string>("Отсутствует имя издателя сертификата подписанта (issuer CN).");
        }
        string issuerCn = issuerCnRaw.Trim();
        if (!await _ocsps.ExistsIssuerAsync(issuerCn))
        {
            return GenerateNotFound<string>($"Отсутствуют записи для издателя \"{issuerCn}\".");
        }
        return ValidationResult.Success(issuerCn);
    }

    /// <summary>
    /// Same steps as the delete check, but with no rights check and no logging.
    /// </summary>
    public async Task<ValidationResult<Guid>> ValidateGetByIdAsync(string idRaw)
    {
        if (string.IsNullOrWhiteSpace(idRaw))
        {
            return GenerateBadRequest<Guid>("Не передан идентификатор записи.");
        }
        if (!Guid.TryParse(idRaw, out Guid id))
        {
            return GenerateBadRequest<Guid>("Переданный идентификатор имеет неправильный формат.");
        }
        if (!await _ocsps.ExistsIdAsync(id))
        {
            return GenerateNotFound<Guid>($"Запись с идентификатором \"{id}\" не существует.");
        }
        return ValidationResult.Success(id);
    }

    /// <summary>
    /// Id handling and the rights check match delete. After that, every field is optional and is
    /// passed on only when supplied.
    /// </summary>
    public async Task<ValidationResult<AdditionalOcspServiceUpdateValidatedRequest>> ValidateUpdateAsync(AdditionalOcspServiceUpdateApiRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(request.Id))
        {
            return GenerateBadRequest<AdditionalOcspServiceUpdateValidatedRequest>("Не передан идентификатор записи.");
        }
        if (!Guid.TryParse(request.Id, out Guid id))
        {
            return GenerateBadRequest<AdditionalOcspServiceUpdateValidatedRequest>("Переданный идентификатор имеет неправильный формат.");
        }
        if (!await _ocsps.ExistsIdAsync(id))
        {
            return GenerateNotFound<AdditionalOcspServiceUpdateValidatedRequest>($"Запись с идентификатором \"{id}\" не существует.");
        }
        if (!await _ocsps.UserCanChangeByIdAsync(request.CurrentUser.Manageable, request.Id, cancellationToken))
        {
            await _logger.WarningUnauthorizedChangeAttemptAsync(request.CurrentUser, _ocsps, id);
            return GenerateNotFound<AdditionalOcspServiceUpdateValidatedRequest>($"Запись с идентификатором \"{id}\" не существует.");
        }

        // Unlike create, the OCSP address may be absent here. It then stays null.
        Uri? ocspUrl = null;
        if (!string.IsNullOrWhiteSpace(request.OcspUrl)
            && !Uri.TryCreate(request.OcspUrl, UriKind.Absolute, out ocspUrl))
        {
            return GenerateBadRequest<AdditionalOcspServiceUpdateValidatedRequest>("Адрес службы OCSP имеет неправильный формат.");
        }

        AdditionalOcspServiceUpdateValidatedRequest.UpdateFlags flags = 0;

        // Only an exact empty string sets DeleteTspUrlIfEmpty. For example, "" sets the flag and leaves
        // tspUrl null, null leaves both unset, and "  " sets no flag and also skips parsing.
        if (string.Empty == request.TspUrl)
        {
            flags |= AdditionalOcspServiceUpdateValidatedRequest.UpdateFlags.DeleteTspUrlIfEmpty;
        }

        Uri? tspUrl = null;
        if (!string.IsNullOrWhiteSpace(request.TspUrl)
            && !Uri.TryCreate(request.TspUrl, UriKind.Absolute, out tspUrl))
        {
            return GenerateBadRequest<AdditionalOcspServiceUpdateValidatedRequest>("Адрес службы TSP имеет неправильный формат.");
        }

        // A blank issuer CN leaves issuerCn null, and a CN that is present is trimmed.
        string? issuerCn = null;
        if (!string.IsNullOrWhiteSpace(request.IssuerCn))
        {
            issuerCn = request.IssuerCn.Trim();
        }

        // Unlike create, an absent priority stays null instead of becoming 0.
        int? priority = null;
        if (request.Priority.HasValue)
        {
            priority = request.Priority.Value;
        }

        return ValidationResult.Success(new AdditionalOcspServiceUpdateValidatedRequest(id, issuerCn!, ocspUrl!, priority, tspUrl, flags));
    }

    /// <summary>
    /// Items are validated one at a time, in order. The first failing item's result is returned as
    /// the result for the whole list, so no partial list is ever returned.
    /// </summary>
    public async Task<ValidationResult<AdditionalOcspServiceListUpdateValidatedRequest>> ValidateUpdateAsync(List<AdditionalOcspServiceUpdateApiRequest> requests, CancellationToken cancellationToken)
    {
        List<AdditionalOcspServiceUpdateValidatedRequest> validatedRequests = new(capacity: requests.Count);
        foreach (var request in requests)
        {
            var handleResult = await ValidateUpdateAsync(request, cancellationToken);
            if (!handleResult.IsValid)
            {
                return ValidationResult.Failure<AdditionalOcspServiceListUpdateValidatedRequest>(handleResult.FailResult!);
            }
            validatedRequests.Add(handleResult.ValidatedRequest!);
        }
        return ValidationResult.Success(new AdditionalOcspServiceListUpdateValidatedRequest(validatedRequests));
    }

    /// <summary>
    /// Every failure carries the fixed code "AdditionalOcspServiceRequestError" together with its
    /// message.
    /// </summary>
    private static HandlerResult<object> GenerateFailResult(string error) =>
        HandlerResult<object>.Failure("AdditionalOcspServiceRequestError", error);

    /// <summary>
    /// These two wrappers give the HTTP status of the reply: BadRequestObjectResult gives 400 and
    /// NotFoundObjectResult gives 404.
    /// </summary>
    private static BadRequestObjectResult GenerateBadRequest(string error) => new(GenerateFailResult(error));
    private static NotFoundObjectResult GenerateNotFound(string error) => new(GenerateFailResult(error));

    private static ValidationResult<T> GenerateBadRequest<T>(string error) => ValidationResult.Failure<T>(GenerateBadRequest(error));
    private static ValidationResult<T> GenerateNotFound<T>(string error) => ValidationResult.Failure<T>(GenerateNotFound(error));

    /// <summary>
    /// The lazy groups match a header such as "-----BEGIN X-----", capture the body as group 1,
    /// then match the footer. "." does not match "\n", which is why newlines are removed before
    /// matching.
    /// </summary>
    [GeneratedRegex("-----.+?-----(.+?)-----.+?-----")]
    private static partial Regex CertificatePemRegex();
    private static byte[] DecodeBase64Certificate(string base64String)
    {
        // For example, "-----BEGIN C-----\nAB\nCD\n-----END C-----" becomes one line, and group 1
        // is "ABCD", which is then base64-decoded.
        var sanitizedBase64 = base64String.Replace("\n", "");
        var certificateMatch = CertificatePemRegex().Match(sanitizedBase64);
        return Convert.FromBase64String(certificateMatch.Groups[1].Value);
    }
}
