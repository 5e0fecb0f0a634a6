/*
 * Contract for asynchronously fetching the stored log messages that match the given filters.
 */
using Archive.Logger.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Archive.Services.LogStorageService;

public interface ILogStorageService
{
    Task<List<LogMessage>> Find(
        LogFilters filters
        );
}
