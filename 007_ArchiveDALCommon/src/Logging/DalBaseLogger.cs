/*
 * Writes Debug-level structured log events that mark the start and finish of repository work, so a
 * repository calls a Begin method before an operation and the matching End method after it,
 * usually with the same identifiers. Each partial method gets its body from the LoggerMessage
 * source generator. That body checks whether Debug is enabled before formatting, so disabled calls
 * cost little. Each placeholder in a message template, such as {EntityId}, becomes a named
 * property of the event and is filled from the parameter of the same name, matched without regard
 * to case. Overloads taking a List<string> log the whole list under {EntityIds} rather than one
 * identifier. Callers can wrap a Begin/End pair in the using block returned by BeginDbSetScope, so
 * every event written inside it also carries the data set name.
 */
using Archive.Logger;
using Microsoft.Extensions.Logging;

namespace Archive.DAL.Common.Logging;

/// <inheritdoc />
public partial class DalBaseLogger<TLogger>(ILogger<TLogger> logger) : BaseLogger<TLogger>(logger), IDalBaseLogger
{
    /// <summary>
    /// Keeps the constructor's logger in a field of this class. BeginDbSetScope opens its scope
    /// through this field, and the source generator looks for an ILogger field on the class to
    /// write the events of the partial methods, so removing or renaming the field would change
    /// where, or whether, those methods can log.
    /// </summary>
    private readonly ILogger<TLogger> _logger = logger;

    /// <summary>
    /// The scope delegate is built once per closed generic type and then reused, so the "{DbSet}"
    /// template is parsed only once. Calling it returns an IDisposable, and the scope lasts until
    /// that object is disposed. Events logged in between carry a DbSet property for providers that
    /// record scopes. For example, code inside using (BeginDbSetScope("Cars")) that calls
    /// DebugDeleteBegin("42") yields an event with EntityId 42 and DbSet Cars. Events logged after
    /// the using block ends no longer carry DbSet, so both calls of a Begin/End pair must sit
    /// inside the same block to be tagged alike.
    /// </summary>
    private static readonly Func<ILogger, string, IDisposable> s_functionScope =
        LoggerMessage.DefineScope<string>("{DbSet}");

    /// <inheritdoc />
    public IDisposable BeginDbSetScope(string dbSet) => s_functionScope(_logger, dbSet);

    #region DatabaseBaseRepository methods log

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugSelectAllBegin,
        Level = LogLevel.Debug,
        Message = "Begin select all entries.")]
    public partial void DebugSelectAllBegin();

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugSelectAllEnd,
        Level = LogLevel.Debug,
        Message = "End select all entries.")]
    public partial void DebugSelectAllEnd();

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugUpdateBegin,
        Level = LogLevel.Debug,
        Message = "Begin update entity with identifier {EntityId}.")]
    public partial void DebugUpdateBegin(string entityId);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugUpdateEnd,
        Level = LogLevel.Debug,
        Message = "End update entity with identifier {EntityId}.")]
    public partial void DebugUpdateEnd(string entityId);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = 4100,
        Level = LogLevel.Debug,
        Message = "Begin update entity with identifiers {EntityIds}.")]
    public partial void DebugUpdateBegin(List<string> entityIds);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = 4101,
        Level = LogLevel.Debug,
        Message = "End update entity with identifiers {EntityIds}.")]
    public partial void DebugUpdateEnd(List<string> entityIds);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugDeleteAllBegin,
        Level = LogLevel.Debug,
        Message = "Begin delete all entities.")]
    public partial void DebugDeleteAllBegin();

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugDeleteAllEnd,
        Level = LogLevel.Debug,
        Message = "End delete all entities.")]
    public partial void DebugDeleteAllEnd();

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugDeleteBegin,
        Level = LogLevel.Debug,
        Message = "Begin delete entity with identifier {EntityId}.")]
    public partial void DebugDeleteBegin(string entityId);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugDeleteEnd,
        Level = LogLevel.Debug,
        Message = "End delete entity with identifier {EntityId}.")]
    public partial void DebugDeleteEnd(string entityId);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = 4106,
        Level = LogLevel.Debug,
        Message = "Begin delete entities with identifiers {EntityIds}.")]
    public partial void DebugDeleteBegin(List<string> entityIds);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = 4107,
        Level = LogLevel.Debug,
        Message = "End delete entities with identifiers {EntityIds}.")]
    public partial void DebugDeleteEnd(List<string> entityIds);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugInsertBegin,
        Level = LogLevel.Debug,
        Message = "Begin insert entity with identifier {EntityId}.")]
    public partial void DebugInsertBegin(string entityId);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugInsertEnd,
        Level = LogLevel.Debug,
        Message = "End insert entity with identifier {EntityId}.")]
    public partial void DebugInsertEnd(string entityId);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = 4110,
        Level = LogLevel.Debug,
        Message = "Begin insert entities with identifiers {EntityIds}.")]
    public partial void DebugInsertBegin(List<string> entityIds);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = 4111,
        Level = LogLevel.Debug,
        Message = "End insert entities with identifiers {EntityIds}.")]
    public partial void DebugInsertEnd(List<string> entityIds);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugFindBegin,
        Level = LogLevel.Debug,
        Message = "Begin find entity {Entity} by search key {SearchKey} and searchValue {SearchValue}.")]
    public partial void DebugFindBegin(
        string entity,
        string searchKey,
        string? searchValue);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugFindEnd,
        Level = LogLevel.Debug,
        Message = "End find entity {Entity} by search key {SearchKey} and searchValue {SearchValue}.")]
    public partial void DebugFindEnd(
        string entity,
        string searchKey,
        string? searchValue);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugSaveChangesBegin,
        Level = LogLevel.Debug,
        Message = "Begin write changes to database.")]
    public partial void DebugSaveChangesBegin();

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugSaveChangesEnd,
        Level = LogLevel.Debug,
        Message = "End write changes to database.")]
    public partial void DebugSaveChangesEnd();

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugDomainToEntityBegin,
        Level = LogLevel.Debug,
        Message = "Begin convert domain object with identifier {EntityId} to entity.")]
    public partial void DebugDomainToEntityBegin(string entityId);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugDomainToEntityEnd,
        Level = LogLevel.Debug,
        Message = "End convert domain object with identifier {EntityId} to entity.")]
    public partial void DebugDomainToEntityEnd(string entityId);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = 4118,
        Level = LogLevel.Debug,
        Message = "Begin convert domain objects with identifiers {EntityIds} to database entities.")]
    public partial void DebugDomainToEntityBegin(List<string> entityIds);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = 4119,
        Level = LogLevel.Debug,
        Message = "End convert domain objects with identifiers {EntityIds} to database entities.")]
    public partial void DebugDomainToEntityEnd(List<string> entityIds);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugAllEntitiesToDomainBegin,
        Level = LogLevel.Debug,
        Message = "Begin convert all database entities to domain objects.")]
    public partial void DebugAllEntitiesToDomainBegin();

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugAllEntitiesToDomainEnd,
        Level = LogLevel.Debug,
        Message = "End convert all database entities to domain objects.")]
    public partial void DebugAllEntitiesToDomainEnd();

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugEntityToDomainBegin,
        Level = LogLevel.Debug,
        Message = "Begin convert database entity with identifier {EntityId} to domain object.")]
    public partial void DebugEntityToDomainBegin(string entityId);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugEntityToDomainEnd,
        Level = LogLevel.Debug,
        Message = "End convert database entity with identifier {EntityId} to domain object.")]
    public partial void DebugEntityToDomainEnd(string entityId);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugCheckExistenceBegin,
        Level = LogLevel.Debug,
        Message = "Begin check existence of entity {Entity} by search key {SearchKey} with search value {SearchValue}.")]
    public partial void DebugCheckExistenceBegin(
        string entity,
        string searchKey,
        string searchValue);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.DebugCheckExistenceEnd,
        Level = LogLevel.Debug,
        Message =
            "End check existence of entity {Entity} by search key {SearchKey} with search value {SearchValue} end. Result: {CheckResult}")]
    public partial void DebugCheckExistenceEnd(
        string entity,
        string searchKey,
        string searchValue,
        bool checkResult);

    /// <inheritdoc/>
    [LoggerMessage(
        EventId = (int)EventIds.ErrorEntityNotFound,
        Level = LogLevel.Error,
        Message = "Entity that must be present not found by search key {SearchKey} with search value {SearchValue}.")]
    public partial void ErrorEntityNotFound(
        string searchKey,
        string searchValue);

    #endregion
}
