/*
 * Finds stored log messages that match the given filters.
 */
using Archive.Logger.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Archive.BL.LogStorage;

public interface ILogStorageBl
{
    Task<List<LogMessage>> Find(LogFilters filters); 
}
