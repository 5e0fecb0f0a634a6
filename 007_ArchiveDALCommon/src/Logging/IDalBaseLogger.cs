/*
 * Declares the logging contract that data-access code calls to trace its work, building on
 * IBaseLogger. A caller opens a scope with BeginDbSetScope, naming the database set it is working
 * on, and disposes the returned token when it leaves. Inside that scope, each step writes a Debug
 * message before and after itself in Begin/End pairs. The steps covered are reads, lookups,
 * existence checks, inserts, updates, deletes, saving changes, and conversions between entities
 * and domain objects. Most steps have a single-ID overload and a List<string> overload for batch
 * operations, and entity IDs are always passed as strings.
 */
using System;
using System.Collections.Generic;
using Archive.Logger;

namespace Archive.DAL.Common.Logging;

/// <summary>
/// The interface only declares methods, so nothing here makes callers pair each Begin with its End,
/// pass the same arguments to both, or dispose the scope token; those duties stay with the caller.
/// Because the string and List&lt;string&gt; overloads share names, passing a bare null literal
/// will not compile, since it matches both equally. Find and existence checks take the key value as
/// a string, so callers convert other key types first. ErrorEntityNotFound takes no entity name, so
/// which set failed is known only from an enclosing BeginDbSetScope scope.
/// </summary>
public interface IDalBaseLogger : IBaseLogger
{
    /// <summary>
    /// Begins a log scope corresponding to an invocation of database set with the given name.
    /// </summary>
    /// <param name="dbSet">Name of the invoked database set.</param>
    /// <returns>IDisposable token which should be disposed upon exiting of the scope.</returns>
    IDisposable BeginDbSetScope(string dbSet);

    /// <summary>
    /// Writes the Debug log message invoked when beginning to select all entities
    /// from database set.
    /// </summary>
    void DebugSelectAllBegin();

    /// <summary>
    /// Writes the Debug log message invoked when end of selecting all entities from
    /// database set is reached.
    /// </summary>
    void DebugSelectAllEnd();

    /// <summary>
    /// Writes the Debug log message invoked when beginning to update database entry.
    /// </summary>
    /// <param name="entityId">ID of the entity being updated in database.</param>
    void DebugUpdateBegin(string entityId);

    /// <summary>
    /// Writes the Debug log message invoked when end of updating database entry is reached.
    /// </summary>
    /// <param name="entityId">ID of the entity being updated in database.</param>
    void DebugUpdateEnd(string entityId);

    /// <summary>
    /// Writes the Debug log message invoked when beginning to update database (batch operation).
    /// </summary>
    /// <param name="entityIds">IDs of the entities being updated in batch operation, thus updating the database.</param>
    void DebugUpdateBegin(List<string> entityIds);

    /// <summary>
    /// Writes the Debug log message invoked when end of updating database (batch operation) is reached.
    /// </summary>
    /// <param name="entityIds">IDs of the entities being updated in batch operation, thus updating the database.</param>
    void DebugUpdateEnd(List<string> entityIds);

    /// <summary>
    /// Writes the Debug log message invoked when beginning to delete all entities from the database set.
    /// </summary>
    void DebugDeleteAllBegin();

    /// <summary>
    /// Writes the Debug log message invoked when end of deleting all entities from the database set is reached.
    /// </summary>
    void DebugDeleteAllEnd();

    /// <summary>
    /// Writes the Debug log message invoked when beginning to delete database entry.
    /// </summary>
    /// <param name="entityId">ID of the database entry being deleted from database.</param>
    void DebugDeleteBegin(string entityId);

    /// <summary>
    /// Writes the Debug log message invoked when end of deleting database entry is reached.
    /// </summary>
    /// <param name="entityId">ID of the deleted database entry.</param>
    void DebugDeleteEnd(string entityId);

    /// <summary>
    /// Writes the Debug log message invoked when beginning to delete database entries,
    /// from the database set using a batch operation.
    /// </summary>
    /// <param name="entityIds">IDs of the database entries being deleted using the batch operation.</param>
    void DebugDeleteBegin(List<string> entityIds);

    /// <summary>
    /// Writes the Debug log message invoked when end of deleting database entries,
    /// from the database set using a batch operation.
    /// </summary>
    /// <param name="entityIds">IDs of the database entries being deleted using the batch operation.</param>
    void DebugDeleteEnd(List<string> entityIds);

    /// <summary>
    /// Writes the Debug log message invoked when beginning to insert a database entry.
    /// </summary>
    /// <param name="entityId">ID of the database entry being inserted.</param>
    void DebugInsertBegin(string entityId);

    /// <summary>
    /// Writes the Debug log message invoked when end of inserting a database entry is reached.
    /// </summary>
    /// <param name="entityId">ID of the inserted database entry.</param>
    void DebugInsertEnd(string entityId);

    /// <summary>
    /// Writes the Debug log message invoked when beginning to insert database entries,
    /// into the database using a batch operation.
    /// </summary>
    /// <param name="entityIds">IDs of the database entries being inserted in a batch operation.</param>
    void DebugInsertBegin(List<string> entityIds);

    /// <summary>
    /// Writes the Debug log message invoked when end of inserting database entries into
    /// the database set using a batch operation is reached.
    /// </summary>
    /// <param name="entityIds">IDs of the database entries being inserted in a batch operation.</param>
    void DebugInsertEnd(List<string> entityIds);

    /// <summary>
    /// Writes the Debug log message invoked when beginning to search for database entry
    /// using the <paramref name="searchKey"/> with <paramref name="searchValue"/> value.
    /// </summary>
    /// <param name="entity">The name of entity inside the database set.</param>
    /// <param name="searchKey">The search key name being used.</param>
    /// <param name="searchValue">The search key value being searched by.</param>
    void DebugFindBegin(string entity, string searchKey, string searchValue);

    /// <summary>
    /// Writes the Debug log message invoked when an end of search for database entry
    /// using the <paramref name="searchKey"/> with <paramref name="searchValue"/> value is reached.
    /// </summary>
    /// <param name="entity">The name of entity inside the database set.</param>
    /// <param name="searchKey">The search key name.</param>
    /// <param name="searchValue">The search key value.</param>
    void DebugFindEnd(string entity, string searchKey, string searchValue);

    /// <summary>
    /// Writes the Debug log message invoked when beginning to save changes do the database.
    /// </summary>
    void DebugSaveChangesBegin();

    /// <summary>
    /// Writes the Debug log message invoked when the end of saving changes to the database is reached.
    /// </summary>
    void DebugSaveChangesEnd();

    /// <summary>
    /// Writes the Debug log message invoked when converting a domain object to its database entity
    /// counterpart begins.
    /// </summary>
    /// <param name="entityId">ID of the entity which is being converted.</param>
    void DebugDomainToEntityBegin(string entityId);

    /// <summary>
    /// Writes the Debug log message invoked when the end of converting a domain object to its database entity
    /// counterpart is reached.
    /// </summary>
    /// <param name="entityId">ID of the entity which is being converted.</param>
    void DebugDomainToEntityEnd(string entityId);

    /// <summary>
    /// Writes the Debug log message invoked when converting domain objects to their database entities
    /// counterparts using the batch operation begins.
    /// </summary>
    /// <param name="entityIds">List of database entry IDs being converted using the batch operation.</param>
    void DebugDomainToEntityBegin(List<string> entityIds);

    /// <summary>
    /// Writes the Debug log message invoked when the end of converting domain objects to their database entities
    /// counterparts using the batch operation is reached is reached.
    /// </summary>
    /// <param name="entityIds">List of database entry IDs being converted using the batch operation.</param>
    void DebugDomainToEntityEnd(List<string> entityIds);

    /// <summary>
    /// Writes the Debug log message invoked when a conversion from all entities inside the
    /// database set to their corresponding domain objects begins.
    /// </summary>
    void DebugAllEntitiesToDomainBegin();

    /// <summary>
    /// Writes the Debug log message invoked when an end conversion from all entities inside
    /// the database set to their corresponding domain objects is reached.
    /// </summary>
    void DebugAllEntitiesToDomainEnd();

    /// <summary>
    /// Writes the Debug log message invoked when a conversion from an entity to its corresponding
    /// domain object begins.
    /// </summary>
    /// <param name="entityId">ID of the entity being converted to a database object.</param>
    void DebugEntityToDomainBegin(string entityId);

    /// <summary>
    /// Writes the Debug log message invoked when end conversion from an entity to its corresponding
    /// domain object is reached.
    /// </summary>
    /// <param name="entityId">ID of the entity being converted to a domain object.</param>
    void DebugEntityToDomainEnd(string entityId);
    
    /// <summary>
    /// Writes the Debug log message invoked when the beginning of checking for entry existence in the database set
    /// using a given search key and its value.
    /// </summary>
    /// <param name="entity">Name of the entity of which existence is being checked for.</param>
    /// <param name="searchKey">Search key to filter the entry by.</param>
    /// <param name="searchValue">Search key value to filter the entry by.</param>
    void DebugCheckExistenceBegin(string entity, string searchKey, string searchValue);
    
    /// <summary>
    /// Writes the Debug log message invoked when the end of checking for entry existence in the database set
    /// using a given search key and its value has been reached.
    /// </summary>
    /// <param name="entity">Name of the entity of which existence is being checked for.</param>
    /// <param name="searchKey">Search key to filter the entry by.</param>
    /// <param name="searchValue">Search key value to filter the entry by.</param>
    /// <param name="result">Whether the result exists.</param>
    void DebugCheckExistenceEnd(string entity, string searchKey, string searchValue, bool result);

    /// <summary>
    /// Writes the error message invoked when a database entity was not found on
    /// a given search key and search value.
    /// </summary>
    /// <param name="searchKey">The search key used in database search.</param>
    /// <param name="searchValue">The search key value used in database search.</param>
    void ErrorEntityNotFound(string searchKey, string searchValue);
}
