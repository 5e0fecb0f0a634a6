/*
 * Registers the container repository logger with dependency injection.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Archive.DAL.DocumentRepository.Logging
{
  public static class ServiceCollectionExtensions
  {
    public static IServiceCollection AddContainerRepositoryLogger(this IServiceCollection services)
    {
      // One logger instance is shared for the whole application lifetime.
      services.AddSingleton<IContainerRepositoryLogger, ContainerRepositoryLogger>();
      return services;
    }
  }
}
