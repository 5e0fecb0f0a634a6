/*
 * Holds four settings; each is declared required, so every object initializer must set all of
 * them.
 */
using Archive.Enums;

namespace Archive.SignUpdaterService;

public class ScopedWorkerOptions
{
    public required DocumentEnums.ContainerStatus TriggerStatus { get; set; }

    public required int DelayMs { get; set; }

    public required int ErrorDelayMs { get; set; }
    
    public required int ContainersAmount { get; set; }
}
