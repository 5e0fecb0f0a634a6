/*
 * Passes the log filters straight to the log storage service and returns its matching messages
 * unchanged, adding no filtering of its own.
 */
using Archive.Services.LogStorageService;
using Microsoft.Extensions.Logging;
using Archive.Logger.Models;

namespace Archive.BL.LogStorage
{
    public class LogStorageBl : ILogStorageBl
    {
        private readonly ILogStorageService _logStorageService;

        public LogStorageBl(ILogStorageService logStorageService)
        {
            _logStorageService = logStorageService;
        }

        public async Task<List<LogMessage>> Find(LogFilters filters)
        {
            return await _logStorageService.Find(filters);
        }
    }
}
