// Container status as plugins see it; each value equals the archive's ContainerStatus it stands for (the archive casts between them by number).
namespace NortaVio.Archive.Plugins.Design.Models;

public enum ContainerStatus
{
    Arrived = 2,            // Uploaded
    ProcessingError = 7,    // CheckedWithErrors
    Archived = 13,          // Enhanced
    VerificationError = 19  // Error
}
