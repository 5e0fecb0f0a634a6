/*
 * Batch contract: enhance signatures for a given amount in a status, which defaults to Processing;
 * update container statuses within a day window; and move containers from one status to another.
 */
using Archive.Enums;
using System.Threading;
using System.Threading.Tasks;

namespace Archive.BL.DocumentLogic
{
    public interface ISignatureEnhancementManager
    {
        Task EnhanceSignaturesAsync(int amount, DocumentEnums.ContainerStatus docStatus = DocumentEnums.ContainerStatus.Processing, CancellationToken? cancellationToken = default);

        Task UpdateContainerStatusAsync(int daysWindow, int amount);

        Task ResetContainers(DocumentEnums.ContainerStatus oldStatus, DocumentEnums.ContainerStatus newStatus);
    }
}
