/*
 * Reserves a batch of containers in a given status and, one container at a time, verifies and
 * enhances every signature through the signature enhancer, then stores the results, sets a new
 * container status and writes history entries. For each signer it picks additional OCSP/TSP
 * services whose issuer CN matches the signer certificate issuer, putting the container creator's
 * own services ahead of shared ones. A failure is sorted by its inner exception and error code
 * into CheckedWithErrors or Error. On success, on a verification Error and on a general failure, a
 * status message goes to the queue for connector plugins and a status notification goes to the
 * container's notification address. Separate passes move containers between statuses through the
 * repository, either by a days window or by a plain reset.
 */
using System.Diagnostics;
using Archive.BE.RequestModels;
using Archive.BE.Signature;
using Archive.Cryptography.Models;
using Archive.Cryptography.SignatureEnhance;
using Archive.DAL.Interfaces.Repositories;
using static Archive.Enums.DocumentEnums;
using Archive.Logger.TimeTracer;
using Archive.BE.Notifications;
using Archive.BE.Exceptions;
using Archive.Helpers;
using Archive.Cryptography.Helpers;
using Archive.BL.DocumentLogic.Loggers;
using Archive.BL.NotificationLogic;
using Archive.Configuration.Options;
using Archive.DAL.DocumentRepository;
using Archive.Services.RabbitMq;
using NortaVio.Archive.Base;
using NortaVio.Archive.Plugins.Design.Interfaces;
using Microsoft.Extensions.Options;
using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Interfaces;

namespace Archive.BL.DocumentLogic;

/// <summary>
/// Представляет менеджер обработки усовершенствования подписи документов <br/>
/// по ожидающим локам в хранилище.
/// </summary>
public class SignatureEnhancementManager : ISignatureEnhancementManager
{
    /// <summary>
    /// Таймер.
    /// </summary>
    private readonly ITimeTracer _timeTracer;
    /// <summary>
    /// Репозиторий документов <see cref="IContainerRepository"/>.
    /// </summary>
    private readonly IContainerRepository _containers;

    /// <summary>
    /// Опции обработки усовершенствования подписи документов.
    /// </summary>
    private readonly SignatureEnhancementOptions _options;

    /// <summary>
    /// Переопределенный логгер обработки усовершенствования подписи документов.
    /// </summary>
    private readonly ISignatureEnhancementManagerLogger _logger;

    /// <summary>
    /// Менеджер оякщений.
    /// </summary>
    private readonly INotificationManager<StatusNotification> _notificationManager;

    /// <summary>
    /// Коды ошибок, являющиеся допустимыми.
    /// </summary>
    private readonly List<uint> _goodErrorCodes;

    /// <summary>
    /// Список кодов ошибок TSP.
    /// </summary>
    private static readonly List<uint> s_tspErrorCodes = SignatureEnhancer.TspErrCodeDescriptions.Keys.ToList();

    /// <summary>
    /// Список кодов ошибок OCSP.
    /// </summary>
    private static readonly List<uint> s_ocspErrorCodes = SignatureEnhancer.OcspErrCodeDescriptions.Keys.ToList();

    /// <summary>
    /// Source of the enabled connector plugins; when none is enabled, no plugin message is queued
    /// at all.
    /// </summary>
    private readonly IPluginProvider<ISanConnectorPlugin, PluginConfiguration<ISanConnectorPlugin>>
        _sanConnectorPluginProvider;

    /// <summary>
    /// Holds the additional services that are loaded once per batch and matched to signers by
    /// issuer CN and owner.
    /// </summary>
    private readonly IAdditionalOcspServiceRepository _additionalOcspServiceRepository;
    /// <summary>
    /// One queue service carries both the plugin container messages and the user status
    /// notifications.
    /// </summary>
    private readonly IQueueService _queueService;
    /// <summary>
    /// Counts signers and performs the actual verification and enhancement of raw signature bytes.
    /// </summary>
    private readonly ISignatureEnhancer _signatureEnhancer;

    /// <summary>
    /// Built on every read, so it always shows the current NumberOfDaysBeforeExpirationDate value;
    /// it is the message of the exception thrown when the TSP lifetime check fails.
    /// </summary>
    private string TspExpiresSoonMessage
    {
        get =>
            $"Сертификат службы TSP истекает менее, чем через {_options.NumberOfDaysBeforeExpirationDate} дней. " +
            $"Обновите сертификат службы TSP и отправьте документ на " +
            $"повторную обработку.";
    }

    /// <summary>
    /// Инициализирует экземпляр класса <see cref="SignatureEnhancementManager"/>.
    /// </summary>
    /// <param name="containerRepository">
    /// Репозиторий документов <see cref="IContainerRepository"/>.
    /// </param>
    /// <param name="options">
    /// Опции обработки усовершенствования подписи документов.
    /// </param>
    /// <param name="notificationBl">Менеджер оповещений.</param>
    /// <param name="sanConnectorPluginProvider">Провайдер плагинов-коннекторов с внешними системами.</param>
    /// <param name="additionalOcspServiceRepository">Репозиторий дополнительных служб OCSP.</param>
    /// <param name="queueService">Сервис работы с очередью сообщений.</param>
    /// <param name="signatureEnhancer">Службы усовершенствования подписи.</param>
    /// <param name="logger">
    /// Переопределенный логгер обработки усовершенствования подписи документов <see cref="ISignatureEnhancementManager"/>.
    /// </param>
    /// <param name="timeTracerFactory">Фабрика таймеров.</param>
    public SignatureEnhancementManager(
        IContainerRepository containerRepository,
        IOptions<SignatureEnhancementOptions> options,
        INotificationManager<StatusNotification> notificationBl,
        IPluginProvider<ISanConnectorPlugin, PluginConfiguration<ISanConnectorPlugin>> sanConnectorPluginProvider,
        IAdditionalOcspServiceRepository additionalOcspServiceRepository,
        IQueueService queueService,
        ISignatureEnhancer signatureEnhancer,
        ISignatureEnhancementManagerLogger logger,
        ITimeTracerFactory timeTracerFactory)
    {
        // All dependencies are only stored here; the repositories and services are not called
        // until a public method runs.
        _logger = logger;
        _containers = containerRepository;
        _options = options.Value;
        _notificationManager = notificationBl;
        _sanConnectorPluginProvider = sanConnectorPluginProvider;
        _additionalOcspServiceRepository = additionalOcspServiceRepository;
        _queueService = queueService;
        _signatureEnhancer = signatureEnhancer;

        // The option holds the short names SignatureEnhancementOptions validates ("bes", "xlt1", "t", "a").
        CadesType cadesType = _options.CadesType?.Trim().ToLower() switch
        {
            "bes" => CadesType.EnhancedWithoutTS,
            "xlt1" => CadesType.Signature,
            "t" => CadesType.SignatureWithTimestamp,
            "a" => CadesType.ArchivalSignatureWithTimestamp,
            _ => CadesType.CadesXLongPeriod
        };

        // Error codes that count as acceptable: the configured list (null is treated as empty),
        // seven fixed codes, and every TSP and OCSP code known to SignatureEnhancer. Duplicates
        // are harmless because the list is used only with Contains. A
        // SignatureEnhancementException whose code is in this list leaves the container
        // CheckedWithErrors instead of Error.
        _goodErrorCodes = (_options.ErrorCodesUint ?? new List<uint>())
            .Concat(new List<uint>
            {
                0x800B010A,
                0x800B010D,
                0x800B0109,
                0xe,
                0x800B010E,
                0x800B0110,
                0x80091004
            })
            .Concat(
                s_tspErrorCodes
            )
            .Concat(
                s_ocspErrorCodes
            )
            .ToList();
        // One tracer per manager instance; every timed step below logs under its own label through
        // it.
        _timeTracer = timeTracerFactory.Create(nameof(SignatureEnhancementManager));
    }

    #region Public

    /// <inheritdoc />
    public async Task EnhanceSignaturesAsync(
        int numOfDocs,
        ContainerStatus triggerStatus = ContainerStatus.Checked,
        CancellationToken? cancellationToken = null
    )
    {
        // A null token becomes CancellationToken.None. In the core overload the token reaches only
        // the additional services query and the creator id lookup.
        await EnhanceSignaturesAsync(numOfDocs, triggerStatus, cancellationToken ?? CancellationToken.None);
    }

    /// <inheritdoc />
    public async Task EnhanceSignaturesAsync(
        int numOfDocs,
        ContainerStatus triggerStatus,
        CancellationToken cancellationToken)
    {
        // Times the whole batch; the shared stopwatch times single steps and containerSw times
        // each container.
        Stopwatch stopwatchTotal = new();
        stopwatchTotal.Start();

        // The shared stopwatch is restarted before each timed step, so each logged value covers
        // only that step, including steps inside the signature lambda.
        Stopwatch stopwatch, containerSw;
        stopwatch = new Stopwatch();

        _logger.DebugAllProcessingBegin();
        _logger.DebugContainersReserveBegin(numOfDocs);

        stopwatch.Restart();
        // Asks the repository for the ids of containers in triggerStatus, passing Enhancing as the
        // status to reserve them in and numOfDocs as the count. Only the returned ids are
        // processed in this call.
        List<Guid> containerIds =
            _containers
                .ReserveDocumentsAndGetIds(triggerStatus, ContainerStatus.Enhancing, numOfDocs)
                .ToList();
        stopwatch.Stop();
        _timeTracer.Log($"ContainerRepository.{nameof(IContainerRepository.ReserveDocumentsAndGetIds)}",
            stopwatch.Elapsed);

        _logger.DebugContainersReserveEnd(containerIds.Count, containerIds);
        _logger.DebugAdditionalOcspServicesRetrieveBegin();
        stopwatch.Restart();
        // All additional services are read once per batch and shared by every container and signer
        // below.
        List<AdditionalService> additionalOcspServices =
            await _additionalOcspServiceRepository.GetAllAsync(null, cancellationToken);
        // OrderBy is stable and ascending, so a lower Priority comes first and services with equal
        // priority keep their stored order. The matching below keeps this order within each group.
        List<AdditionalService> allAdditionalServices = (from a in additionalOcspServices
            orderby a.Priority
            select a).ToList();
        stopwatch.Stop();

        _timeTracer.Log("AdditionalOcspServiceRepository.GetAsync",
            stopwatch.Elapsed);

        _logger.DebugAdditionalOcspServicesRetrieveEnd(allAdditionalServices);
        _logger.DebugContainersProcessingBegin();

        containerSw = new Stopwatch();
        // Containers are handled one after another; a failure in one is recorded on that container
        // and the loop moves on, unless the error handling itself throws.
        foreach (Guid containerId in containerIds)
        {
            containerSw.Restart();
            // The creator id decides which user-owned services may be used. This call, the first
            // history entry and the signature read are outside the try, so an exception from them
            // leaves the method and stops the batch.
            int creatorId = await _containers.GetCreatorIdAsync(containerId, cancellationToken);
            _logger.DebugContainerProcessBegin(containerId);
            using (_logger.ContainerScope(containerId))
            {
                _logger.DebugSignaturesRetrieveBegin();

                // History records the start before any signature is touched.
                await _containers.AddContainerHistoryAsync(containerId, null,
                    "Начало добавления архивного штампа времени");

                stopwatch.Restart();
                List<Signature> signatures = (await _containers.GetSignaturesAsync(containerId)).ToList();
                stopwatch.Stop();
                _timeTracer.Log($"ContainerRepository.{nameof(IContainerRepository.GetSignaturesAsync)}",
                    stopwatch.Elapsed);

                _logger.DebugSignaturesRetrieveEnd(signatures.Count);
                _logger.DebugSignaturesEnhanceBegin();
                // Both catch blocks below set a new container status, so a reserved container
                // leaves Enhancing when either the success path or the error handling finishes.
                try
                {
                    // Select is lazy and runs only when ToList forces it. The first signature that
                    // throws stops the remaining signatures of this container, and
                    // UpdateSignaturesAsync is then never reached.
                    List<Signature> newSignatures = signatures.Select(signature =>
                    {
                        _logger.DebugSignatureProcessBegin(signature.Id);
                        using (_logger.SignatureScope(signature.Id))
                        {
                            try
                            {
                                stopwatch.Restart();
                                // The signer count sizes the per-signer service array and is
                                // handed to the enhancer in the parameters.
                                int numOfSigners = _signatureEnhancer.GetNumberOfSigners(signature.Raw);
                                stopwatch.Stop();
                                _timeTracer.Log(
                                    $"{nameof(SignatureEnhancer)}.{nameof(SignatureEnhancer.GetNumberOfSigners)}",
                                    stopwatch.Elapsed);

                                stopwatch.Restart();
                                // One entry per signer index; the enhancer receives None for a
                                // signer with no matching service.
                                Option<AdditionalServices[]>[] ocspServicesOption =
                                    new Option<AdditionalServices[]>[numOfSigners];
                                for (int i = 0; i < numOfSigners; i++)
                                {
                                    _logger.DebugIssuerCnExtractBegin();
                                    // For signer 0, ??= extracts the issuer CN only while it is
                                    // still null, so a stored value is reused. Every later signer
                                    // index extracts its own issuer CN for matching services.
                                    string issuerCn = i == 0
                                        ? signature.SignerCertificateIssuerCn ??= ExtractIssuerCn(signature.Raw, i)
                                        : ExtractIssuerCn(signature.Raw, i);
                                    _logger.DebugIssuerCnExtractEnd(issuerCn);

                                    _logger.DebugAdditionalOcspServicesMatchBegin();
                                    // Starts empty, so with no stored services every signer gets
                                    // None.
                                    AdditionalServices[]? ocspServices = [];
                                    if (allAdditionalServices.Count > 0)
                                    {
                                        // Services owned by the creator come first, then shared
                                        // services (UserId null), each group in Priority order.
                                        // Example: C (priority 0, user 5), B (priority 1, shared),
                                        // A (priority 2, user 5) with creator 5 give C, A, B.
                                        // Services owned by any other user are skipped.
                                        ocspServices = (
                                            from e in allAdditionalServices
                                            where e.IssuerCn == issuerCn && e.UserId == creatorId
                                            select new AdditionalServices
                                            {
                                                OcspUrl = e.OcspUrl.ToString(),
                                                TspUrl = Option.ToNullable(e.TspUrl, y => y.ToString())
                                            }).Concat(
                                            from e in allAdditionalServices
                                            where e.IssuerCn == issuerCn && e.UserId == null
                                            select new AdditionalServices
                                            {
                                                OcspUrl = e.OcspUrl.ToString(),
                                                TspUrl = Option.ToNullable(e.TspUrl, y => y.ToString())
                                            })
                                        .ToArray();
                                    }

                                    _logger.DebugAdditionalOcspServicesMatchEnd(ocspServices);
                                    // An empty match becomes None rather than an empty array.
                                    ocspServicesOption[i] = ocspServices.Length != 0
                                        ? Option.Some(ocspServices)
                                        : Option.None<AdditionalServices[]>();
                                }

                                stopwatch.Stop();
                                _timeTracer.Log($"{nameof(AdditionalServices)}.GetServices",
                                    stopwatch.Elapsed);
                                // Carries the per-signer service choices and the signer count into
                                // VerifyAndEnhanceSignature.
                                EnhancementParameters parameters = new()
                                {
                                    AdditionalServices = ocspServicesOption,
                                    NumberOfSigners = numOfSigners
                                };

                                // The enhancer returns the new raw signature and an expiration
                                // date. A SignatureEnhancementException thrown here is later
                                // sorted by its ErrorCode.
                                _logger.DebugSignatureEnhanceBegin();
                                stopwatch.Restart();
                                (byte[] raw, DateTime expirationDate) = _signatureEnhancer.VerifyAndEnhanceSignature(
                                    signature.Raw,
                                    parameters);
                                stopwatch.Stop();
                                _timeTracer.Log(
                                    $"{nameof(SignatureEnhancer)}.{nameof(SignatureEnhancer.VerifyAndEnhanceSignature)}",
                                    stopwatch.Elapsed);
                                _logger.DebugSignatureEnhanceEnd(expirationDate);

                                // The TSP certificate lifetime is checked only when containers are
                                // taken from Completed and the stored signature already has
                                // an expiration date. The exception is not a
                                // SignatureEnhancementException, so the container ends up
                                // CheckedWithErrors.
                                if (triggerStatus == ContainerStatus.Completed)
                                {
                                    // Example with 30 configured days: a returned expiration date
                                    // 20 days ahead gives TspExpiresSoon true and the signature
                                    // fails; 40 days ahead passes. A stored ExpirationDate equal
                                    // to default skips the check.
                                    if (signature.ExpirationDate != default &&
                                        TspExpiresSoon(expirationDate))
                                    {
                                        throw new Exception(TspExpiresSoonMessage);
                                    }
                                }

                                // Raw and ExpirationDate are replaced only after verification and
                                // the lifetime check have passed.
                                signature.Raw = raw;

                                signature.ExpirationDate = expirationDate;
                                _logger.DebugSignatureProcessEnd();
                                return signature;
                            }
                            catch (Exception e)
                            {
                                // The signature id is attached so the container handler can name
                                // the failing signature. The original exception stays as the inner
                                // exception, and its type decides the container status.
                                throw new SignatureProcessingException(signature.Id,
                                    $"Произошла ошибка во время обработки подписи с уникальным идентификатором {signature.Id}.",
                                    e);
                            }
                        }
                    }).ToList();

                    _logger.DebugSignaturesEnhanceEnd();

                    _logger.DebugContainerDbUpdateBegin();

                    _logger.DebugContainerDbAddHistoryBegin();
                    stopwatch.Restart();
                    // Written before the signatures and status are stored; if a later step throws,
                    // the general catch sets CheckedWithErrors while this entry stays in history.
                    await _containers.AddContainerHistoryAsync(containerId, null, "Проверка подписей завершена",
                        "Результат проверки: подписи действительны.");
                    stopwatch.Stop();
                    _timeTracer.Log(
                        $"ContainerRepository.{nameof(IContainerRepository.AddContainerHistoryAsync)}",
                        stopwatch.Elapsed);
                    _logger.DebugContainerDbAddHistoryEnd();

                    _logger.DebugContainerDbUpdateSignatureBegin();
                    stopwatch.Restart();
                    // Stores the enhanced raw bytes and expiration dates for the whole container
                    // in one call.
                    await _containers.UpdateSignaturesAsync(containerId, newSignatures);
                    stopwatch.Stop();
                    _timeTracer.Log(
                        $"ContainerRepository.{nameof(IContainerRepository.UpdateSignaturesAsync)}",
                        stopwatch.Elapsed);
                    _logger.DebugContainerDbUpdateSignatureEnd();

                    // Enhanced is the success status; UpdateContainerStatusAsync later moves such
                    // containers on to Completed.
                    ContainerStatus newStatus = ContainerStatus.Enhanced;

                    _logger.DebugContainerDbStatusUpdateBegin(newStatus);
                    stopwatch.Restart();
                    await _containers.UpdateContainerStatusWithHistoryAsync(containerId, newStatus,
                        "Обновление доказательств подлинности завершено успешно.");
                    stopwatch.Stop();
                    _timeTracer.Log(
                        $"ContainerRepository.{nameof(IContainerRepository.UpdateContainerStatusWithHistoryAsync)}",
                        stopwatch.Elapsed);
                    _logger.DebugContainerDbStatusUpdateEnd();

                    _logger.DebugContainerDbUpdateEnd();

                    _logger.InformationSignatureEnhanceSuccess();

                    _logger.DebugContainerSendToPluginBegin();
                    stopwatch.Restart();
                    // Plugins and notification come after the database update. If either throws,
                    // the general catch below switches the container to CheckedWithErrors even
                    // though Enhanced was already stored.
                    await SendToPluginsArchivedAsync(containerId, newSignatures);
                    stopwatch.Stop();
                    _timeTracer.Log(nameof(SendToPluginsArchivedAsync), stopwatch.Elapsed);
                    _logger.DebugContainerSendToPluginEnd();

                    _logger.DebugContainerNotifyBegin();
                    stopwatch.Restart();
                    // Notification comes last, after the plugin message was queued.
                    await NotifyArchivedAsync(containerId);
                    stopwatch.Stop();
                    _timeTracer.Log(nameof(NotifyArchivedAsync), stopwatch.Elapsed);
                    _logger.DebugContainerNotifyEnd();
                }
                catch (SignatureProcessingException signatureEnhancementException)
                {
                    _logger.DebugContainerErrorProcessBegin(signatureEnhancementException.Message);
                    // Only the inner exception tells a verification or enhancement failure apart
                    // from any other failure of the signature lambda.
                    Exception? innerException = signatureEnhancementException.InnerException;
                    if (innerException is SignatureEnhancementException enhancementException)
                    {
                        _logger.DebugContainerVerificationErrorProcessBegin(
                            enhancementException.ErrorCode,
                            enhancementException.Message);

                        // Example: code 0xe is in the acceptable list, so the container becomes
                        // CheckedWithErrors; a code in none of the merged lists gives Error.
                        ContainerStatus newStatus = _goodErrorCodes.Contains(enhancementException.ErrorCode)
                            ? ContainerStatus.CheckedWithErrors
                            : ContainerStatus.Error;

                        _logger.ErrorSignatureVerification(
                            enhancementException,
                            signatureEnhancementException.SignatureId,
                            newStatus.GetDescription(),
                            enhancementException.ErrorCode,
                            enhancementException.Message);

                        _logger.DebugContainerDbUpdateBegin();
                        _logger.DebugContainerDbStatusUpdateBegin(newStatus);
                        // The status is set first and the history entry then records the same
                        // status along with the failing signature id and the message.
                        await _containers.UpdateContainerStatusAsync(containerId, newStatus);
                        _logger.DebugContainerDbStatusUpdateEnd();
                        _logger.DebugContainerDbAddHistoryBegin();
                        await _containers.AddContainerHistoryAsync(containerId, null,
                            "Изменён статус контейнера",
                            $"Ошибка при усовершенствовании подписи с идентификатором {signatureEnhancementException.SignatureId}. Подробности: {enhancementException.Message}",
                            newStatus);
                        _logger.DebugContainerDbAddHistoryEnd();

                        // Only Error adds the invalid-signatures history entry, the
                        // VerificationError plugin message and the Error notification. A
                        // CheckedWithErrors outcome in this branch sends neither a plugin message
                        // nor a notification.
                        if (newStatus == ContainerStatus.Error)
                        {
                            _logger.DebugContainerDbAddHistoryBegin();
                            await _containers.AddContainerHistoryAsync(containerId, null,
                                "Проверка подписей завершена",
                                "Результат проверки: подписи недействительны.");
                            _logger.DebugContainerDbAddHistoryEnd();

                            _logger.DebugContainerDbUpdateEnd();

                            _logger.DebugContainerSendToPluginBegin();
                            // Sends the signatures as read from the repository, because the
                            // enhanced list was never built.
                            await SendToPluginsVerificationErrorAsync(containerId, signatures);
                            _logger.DebugContainerSendToPluginEnd();

                            _logger.DebugContainerNotifyBegin();
                            await NotifyVerificationErrorAsync(containerId);
                            _logger.DebugContainerNotifyEnd();
                        }

                    }
                    else
                    {
                        // Если произошла общая ошибка, не связанная с ошибкой наложения/проверки подписи
                        string errorMessage = signatureEnhancementException.Message;
                        // The inner message is appended only when it differs. Example: outer "A"
                        // and inner "B" give "A B", and an equal inner message is not repeated.
                        if (innerException is not null && innerException.Message != errorMessage)
                        {
                            errorMessage += $" {innerException.Message}";
                        }

                        _logger.DebugContainerProcessingErrorProcessBegin(errorMessage);
                        // Any failure that is not a SignatureEnhancementException, such as a
                        // missing signer certificate or issuer CN or the TSP lifetime check, ends
                        // as CheckedWithErrors.
                        ContainerStatus newStatus = ContainerStatus.CheckedWithErrors;
                        _logger.DebugContainerDbStatusUpdateBegin(newStatus);
                        await _containers.UpdateContainerStatusAsync(containerId, newStatus);
                        _logger.DebugContainerDbStatusUpdateEnd();
                        _logger.DebugContainerDbAddHistoryBegin();
                        await _containers.AddContainerHistoryAsync(containerId, null,
                            "Изменён статус контейнера",
                            $"Ошибка при усовершенствовании подписи с идентификатором {signatureEnhancementException.SignatureId}. Подробности: {errorMessage}",
                            newStatus);
                        _logger.DebugContainerDbAddHistoryEnd();

                        _logger.ErrorSignatureProcessing(
                            signatureEnhancementException,
                            signatureEnhancementException.SignatureId,
                            ContainerStatus.CheckedWithErrors.GetDescription(),
                            errorMessage);

                        _logger.DebugContainerSendToPluginBegin();
                        // Plugins get ProcessingError together with the signatures read at the
                        // start.
                        await SendToPluginsProcessingErrorAsync(containerId, signatures);
                        _logger.DebugContainerSendToPluginEnd();

                        _logger.DebugContainerNotifyBegin();
                        await NotifyProcessingErrorAsync(containerId);
                        _logger.DebugContainerNotifyEnd();
                    }
                    _logger.DebugContainerErrorProcessEnd();
                }
                catch (Exception e)
                {
                    // Catches failures outside the signature lambda, such as repository updates,
                    // plugin queueing or notification after success. The exception message alone
                    // becomes the history detail.
                    _logger.DebugContainerErrorProcessBegin(e.Message);
                    _logger.DebugContainerProcessingErrorProcessBegin(e.Message);
                    ContainerStatus newStatus = ContainerStatus.CheckedWithErrors;
                    _logger.DebugContainerDbStatusUpdateBegin(newStatus);
                    await _containers.UpdateContainerStatusAsync(containerId, newStatus);
                    _logger.DebugContainerDbStatusUpdateEnd();
                    _logger.DebugContainerDbAddHistoryBegin();
                    await _containers.AddContainerHistoryAsync(containerId, null,
                        "Изменён статус контейнера",
                        e.Message,
                        newStatus);
                    _logger.DebugContainerDbAddHistoryEnd();

                    _logger.ErrorSignatureProcessing(
                        e,
                        ContainerStatus.CheckedWithErrors.GetDescription(),
                        e.Message);

                    _logger.DebugContainerSendToPluginBegin();
                    // Same outcome as a general signature failure: CheckedWithErrors, a
                    // ProcessingError plugin message and a notification.
                    await SendToPluginsProcessingErrorAsync(containerId, signatures);
                    _logger.DebugContainerSendToPluginEnd();

                    _logger.DebugContainerNotifyBegin();
                    await NotifyProcessingErrorAsync(containerId);
                    _logger.DebugContainerNotifyEnd();
                    _logger.DebugContainerErrorProcessEnd();
                }

                // Covers the whole container, including its error handling.
                containerSw.Stop();
                _timeTracer.Log("EnhanceSignaturesAsync-Container", containerSw.Elapsed);
            }
        }

        // Reached after every reserved id has been handled; an exception from the error handling
        // skips it.
        _logger.DebugContainersProcessingEnd();
        _logger.DebugAllProcessingEnd();

        stopwatchTotal.Stop();
        _timeTracer.Log("EnhanceSignaturesAsync-Total", stopwatchTotal.Elapsed);
    }

    /// <inheritdoc/>
    public async Task UpdateContainerStatusAsync(int daysWindow, int numOfDocs)
    {
        // Moves containers from Enhanced to Completed according to daysWindow, at most
        // numOfDocs at a time. Those containers then go through the lifetime check above on their
        // next enhancement.
        await _containers.CheckStatusAsync(daysWindow, numOfDocs, ContainerStatus.Enhanced, ContainerStatus.Completed);
    }

    /// <inheritdoc />
    public async Task ResetContainers(ContainerStatus oldStatus, ContainerStatus newStatus)
    {
        // Passes both statuses straight to the repository.
        await _containers.ResetContainers(oldStatus, newStatus);
    }

    #endregion

    #region Private

    /// <summary>
    /// Проверяет, не истекает ли сертификат службы TSP раньше срока указанного в настройках
    /// </summary>
    /// <param name="expires">Дата истечения действия сертификата службы TSP.</param>
    /// <returns>
    /// <see langword="true"/> - если сертификат истекает раньше срока | <see langword="false"/> - сертификат истекает позже срока.
    /// </returns>
    private bool TspExpiresSoon(DateTimeOffset expires) =>
       expires - TimeSpan.FromDays(_options.NumberOfDaysBeforeExpirationDate) < DateTime.Now;

    /// <summary>
    /// Извлекает Common Name (CN) из Distinguished Name (DN) издателя сертификата.
    /// </summary>
    /// <param name="signatureRaw">Бинарное представление подписи.</param>
    /// <returns>Строку, содержащую CN издателя сертификата.</returns>
    /// <exception cref="InvalidOperationException">
    /// Возникает, если не удается извлечь необходимые данные из подписи или DN не содержит CN.
    /// </exception>
    private string ExtractIssuerCn(byte[] signatureRaw, int signerId)
    {
        // The scope groups the log lines of one extraction; it is disposed when the method returns
        // or throws.
        using var scope = _logger.BeginFunctionScope(nameof(ExtractIssuerCn));
        _logger.DebugFunctionBegin(nameof(ExtractIssuerCn));

        _logger.DebugIssuerCnExtractSignerBegin();
        // The signer index is cast to uint for the extractor. Each failed step below throws
        // InvalidOperationException; inside the signature lambda this is wrapped and ends as
        // CheckedWithErrors.
        var signerCertificate = CertificateExtractor.ExtractSigner(signatureRaw, (uint)signerId);
        if (signerCertificate == null)
        {
            throw new InvalidOperationException("Ошибка. Не найден сертификат подписанта в подписи.");
        }
        _logger.DebugIssuerCnExtractSignerEnd();

        _logger.DebugIssuerCnExtractIssuerDnBegin();
        var issuerDn = CertificateExtractor.ExtractIssuerDn(signerCertificate);
        if (issuerDn == null)
        {
            throw new InvalidOperationException("Ошибка. Не удалось извлечь имя издателя (DN) из сертификата подписанта. ");
        }
        _logger.DebugIssuerCnExtractIssuerDnEnd();

        _logger.DebugIssuerCnExtractIssuerCnBegin();
        // The CN is compared exactly with the stored IssuerCn when services are matched.
        var cn = issuerDn.GetCn();
        if (cn == null)
        {
            throw new InvalidOperationException("Ошибка. Имя издателя (CN) не найдено в сертификате подписанта.");
        }

        _logger.DebugFunctionEnd(nameof(ExtractIssuerCn));
        return cn;
    }

    /// <summary>
    /// Each wrapper maps one outcome to the status sent in the notification: Enhanced,
    /// CheckedWithErrors or Error.
    /// </summary>
    private async Task NotifyArchivedAsync(Guid containerId)
    {
        await NotifyAsync(containerId, ContainerStatus.Enhanced);
    }
    private async Task NotifyProcessingErrorAsync(Guid containerId)
    {
        await NotifyAsync(containerId, ContainerStatus.CheckedWithErrors);
    }
    private async Task NotifyVerificationErrorAsync(Guid containerId)
    {
        await NotifyAsync(containerId, ContainerStatus.Error);
    }
    /// <summary>
    /// Queues a StatusNotification for the container; nothing is queued when the container has no
    /// notification address.
    /// </summary>
    private async Task NotifyAsync(Guid containerId, ContainerStatus status)
    {
        _logger.DebugNotifyBegin();
        _logger.DebugNotifyGetNotificationAddressBegin();
        // A null or empty address ends the method without reading the user id or touching the
        // queue.
        string? notificationAddress = await _containers.GetNotificationAddressAsync(containerId);
        if (string.IsNullOrEmpty(notificationAddress))
        {
            _logger.DebugNotifyNoAddress();
            return;
        }
        _logger.DebugNotifyGetNotificationAddressEnd(notificationAddress);
        _logger.DebugNotifyEnqueueNotificationBegin();
        // The message is addressed to the user id read here, not to the creator id used for
        // service matching.
        int userId = await _containers.GetUserIdAsync(containerId);
        await _queueService.SendAsync(
            new NotificationQueueMessage<StatusNotification>()
            {
                Message = new StatusNotification(containerId, status),
                UserId = userId
            });
        _logger.DebugNotifyEnqueueNotificationEnd();
        _logger.InformationNotifySuccess();
        _logger.DebugNotifyEnd();
    }
    #endregion

    #region Production System

    /// <summary>
    /// The three wrappers map outcomes to plugin statuses: Archived, ProcessingError and
    /// VerificationError.
    /// </summary>
    async Task SendToPluginsArchivedAsync(Guid containerId, ICollection<Signature> signatures)
    {
        await SendToPluginsAsync(containerId, signatures, NortaVio.Archive.Plugins.Design.Models.ContainerStatus.Archived);
    }
    private async Task SendToPluginsProcessingErrorAsync(Guid containerId, ICollection<Signature> signatures)
    {
        await SendToPluginsAsync(containerId, signatures,
            NortaVio.Archive.Plugins.Design.Models.ContainerStatus.ProcessingError);
    }
    private async Task SendToPluginsVerificationErrorAsync(Guid containerId, ICollection<Signature> signatures)
    {
        await SendToPluginsAsync(containerId, signatures,
            NortaVio.Archive.Plugins.Design.Models.ContainerStatus.VerificationError);
    }

    /// <summary>
    /// Builds one container message with the signatures and status and queues it only when at least
    /// one plugin is enabled.
    /// </summary>
    async Task SendToPluginsAsync(Guid containerId, ICollection<Signature> signatures,
        NortaVio.Archive.Plugins.Design.Models.ContainerStatus status)
    {
        _logger.DebugSendToPluginBegin();

        // With no enabled plugin the method returns before a message is built.
        bool isPluginListEmpty = _sanConnectorPluginProvider.GetEnabled().Count == 0;
        if (isPluginListEmpty)
        {
            _logger.DebugSendToPluginNoPluginsFound();
            return;
        }

        _logger.DebugSendToPluginCreateMessageBegin();
        // The plugin status is converted to the internal ContainerStatus by its numeric value
        // through short, so the two enums must keep matching values.
        ContainerQueueMessage msg = new(
            containerId,
            signatures,
            (ContainerStatus)(short)status);
        _logger.DebugSendToPluginCreateMessageEnd();

        try
        {
            _logger.DebugSendToPluginSendBegin();
            await _queueService.SendAsync(msg);
            _logger.InformationSendToPluginSuccess();
            _logger.DebugSendToPluginSendEnd();
        }
        catch (Exception e)
        {
            // The failure is logged and rethrown, so the caller's catch decides the container
            // status.
            _logger.ErrorSendToPluginQueue(e, e.Message);
            throw;
        }
    }
    #endregion
}
