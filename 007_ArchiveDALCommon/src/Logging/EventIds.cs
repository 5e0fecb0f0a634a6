/*
 * Event ids of the DalBaseLogger messages, in declaration order from 4096 (the Debug range). The
 * List<string> overloads take the ids in between (4100, 4101, 4106, ...), written as literals.
 */
namespace Archive.DAL.Common.Logging;

public enum EventIds
{
    DebugSelectAllBegin = 4096,
    DebugSelectAllEnd = 4097,
    DebugUpdateBegin = 4098,
    DebugUpdateEnd = 4099,
    DebugDeleteAllBegin = 4102,
    DebugDeleteAllEnd = 4103,
    DebugDeleteBegin = 4104,
    DebugDeleteEnd = 4105,
    DebugInsertBegin = 4108,
    DebugInsertEnd = 4109,
    DebugFindBegin = 4112,
    DebugFindEnd = 4113,
    DebugSaveChangesBegin = 4114,
    DebugSaveChangesEnd = 4115,
    DebugDomainToEntityBegin = 4116,
    DebugDomainToEntityEnd = 4117,
    DebugAllEntitiesToDomainBegin = 4120,
    DebugAllEntitiesToDomainEnd = 4121,
    DebugEntityToDomainBegin = 4122,
    DebugEntityToDomainEnd = 4123,
    DebugCheckExistenceBegin = 4124,
    DebugCheckExistenceEnd = 4125,
    ErrorEntityNotFound = 4126
}
