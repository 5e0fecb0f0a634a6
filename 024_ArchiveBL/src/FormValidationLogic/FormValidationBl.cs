/*
 * Answers the validation questions asked about incoming archive requests. Checks on whether source
 * systems, storages and thumbprints exist, and whether a source system is an administrator, go to
 * the user repository. Storage lookups by container go to the container repository. Signature
 * checks run locally on raw byte arrays. Detach unwraps nested attached signatures into two lists
 * that share indexes, which is the paired shape IsContainerValid expects.
 */
using System.Security.Cryptography;
using Archive.BE.Auth;
using Archive.Cryptography.AsnHelper;
using Archive.Cryptography.Helpers;
using Archive.DAL.DocumentRepository;
using Archive.DAL.UsersRepository;
using Archive.Enums.Policys;
using Archive.Helpers;
using Microsoft.Extensions.Logging;

namespace Archive.BL.FormValidationLogic;

public class FormValidationBl : IFormValidationBl
{
    private readonly IContainerRepository _containers;
    private readonly IUserRepository _users;
    private readonly ISignatureParser _signatureParser;
    private readonly ILogger<FormValidationBl> _logger;

    public FormValidationBl(IContainerRepository documentRepository, IUserRepository userRepository, ILogger<FormValidationBl> logger, ISignatureParser signatureParser)
    {
        _containers = documentRepository;
        _users = userRepository;
        _logger = logger;
        _signatureParser = signatureParser;
    }

    public async Task<bool> ExistsNotDeletedSourceSystemAsync(int ssId, List<int>? stIds = null)
    {
        return await _users.ExistsNotDeletedSourceSystemAsync(ssId, stIds);
    }

    public async Task<bool> ExistNotDeletedStoragesAsync(List<int> stIds)
    {
        return await _users.ExistNotDeletedStoragesAsync(stIds);
    }

    public async Task<bool> ExistNotDeletedStoragesAsync(int stIds)
    {
        // Wraps the single id in a one-element list so both overloads follow the same repository
        // query.
        return await ExistNotDeletedStoragesAsync([stIds]);
    }

    public async Task<bool> ExistsThumbprint(string thumbprint)
    {
        return await _users.ExistsThumbprint(thumbprint);
    }

    public async Task<bool> IsAdminSourceSystem(int ssId, int stId)
    {
        SourceSystem? ssModel = await _users.GetSourceSystemOrDefaultAsync(ssId);
        if (ssModel is null)
            return false;

        // Only the first claim entry for the requested storage is checked. A missing source
        // system, or no entry for stId, gives false.
        var storageClaims = ssModel.StorageClaims.FirstOrDefault(sc => sc.Storage.Id == stId);

        return storageClaims?.Claims.Contains(ClaimEnum.Administrator) ?? false;
    }

    public async Task<bool> IsAdminSourceSystem(int ssId, List<int> stIds)
    {
        SourceSystem? ssModel = await _users.GetSourceSystemOrDefaultAsync(ssId);
        if (ssModel is null)
            return false;

        // Keeps only the ids of storages where the system's claims include Administrator. Storages
        // with other claims drop out before the comparison below.
        var storageClaims = ssModel.StorageClaims
            .Where(sc => sc.Claims.Contains(ClaimEnum.Administrator))
            .Select(sc => sc.Storage.Id);

        // True only when every requested storage id is one where the system holds Administrator.
        return stIds.Inside(storageClaims);
    }

    public Task<bool> IsCades(List<byte[]> signatures)
    {
        int signatureCount = signatures.Count;
        for (int signatureId = 0; signatureId < signatureCount; signatureId++)
        {
            // A CAdES type of zero rejects the whole list. The first failing index is logged and
            // the loop stops there. An empty list returns true.
            if (signatures[signatureId].GetCadesType() != 0u)
                continue;

            _logger.LogError("Ошибка проверки входящего запроса. Подпись с индексом {@signatureId} не является подписью формата CAdES.", signatureId);
            return Task.FromResult(false);
        }
        return Task.FromResult(true);
    }

    public Task<bool> IsContainerValid(List<byte[]> signatures, List<byte[]> documents)
    {
        // The loop count comes from documents, and signatures is read at the same index. So
        // signatures needs at least as many entries as documents, and pair i is checked against
        // pair i.
        for (int i = 0; i < documents.Count; i++)
        {
            try
            {
                // Failed maths and a thrown CryptographicException both fall through to the shared
                // false return below. Only an AllValid result moves on to the next pair.
                var result = _signatureParser.CheckSignatureMaths(signatures[i], documents[i]);

                if (result.AllValid)
                    continue;

                _logger.LogError(message: "Ошибка проверки переданного контейнера. Подпись {@id}математически не корректна. Полный результат проверки: {@errorMessage}.",
                        args: [i, result.ErrorMessage]);
            }
            catch (CryptographicException exception)
            {
                _logger.LogError(exception, "Ошибка при быстрой проверке подписи с индексом {@signatureId}.", i);
            }
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }

    public async Task<int?> GetStorageIdOrDefaultAsync(Guid docId, bool ignoreDeleted = true)
    {
        return await _containers.StorageIdOrDefaultAsync(docId, ignoreDeleted);
    }

    public async Task<StorageQuickLook> GetStorageQuickLookOrDefaultAsync(Guid containerId, bool isWriteOperation = true)
    {
        return await _containers.GetStorageQuickLookOrDefaultAsync(containerId, isWriteOperation);
    }
    public async Task<StorageQuickLook> GetStorageQuickLookOrDefaultAsync(int storageId)
    {
        return await _users.GetStorageOrDefaultAsync(storageId);
    }

    /// <summary>
    ///     Extracting data, signatures and certificates from CMS.
    /// </summary>
    /// <remarks>
    ///     The maximum nesting depth for signatures is 10.
    /// </remarks>
    public (List<byte[]> signatures, List<byte[]> documents) Detach(byte[] attachedSignature) =>
        DetachSignatures(attachedSignature);

    /// <summary>
    ///     Extracting data, signatures and certificates from CMS.
    /// </summary>
    /// <param name="attachedSignature">Signature for receiving.</param>
    /// <returns>List of signatures and list of documents.</returns>
    /// <remarks>
    ///     The maximum nesting depth for signatures is 10.
    /// </remarks>
    private static (List<byte[]> signList, List<byte[]> docList) DetachSignatures(byte[] attachedSignature)
    {
        // Each pass splits off one signature layer. The unwrapped content then becomes the input
        // for the next pass.
        List<byte[]> docList = [];
        List<byte[]> signList = [];
        byte[] docTmp;
        byte[] signatureTmp;
        while (true)
        {
            // The loop has no other exit: it ends only when Detach throws on the current input.
            try
            {
                (docTmp, signatureTmp) = attachedSignature.Detach();
            }
            catch
            {
                // If the very first layer fails, both lists come back as null rather than empty.
                // Otherwise everything collected so far is returned.
                if (docList.Count == 0)
                    return (null!, null)!;
                else
                    return (signList, docList);
            }

            // An empty or null inner content adds nothing. It still replaces the input for the
            // next pass.
            if (docTmp != null && docTmp.Length != 0)
            {
                docList.Add(signatureTmp);
                signList.Add(docTmp);
            }
            attachedSignature = docTmp;
        }
    }
}
