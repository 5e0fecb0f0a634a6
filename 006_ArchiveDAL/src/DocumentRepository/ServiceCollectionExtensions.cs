/*
 * Wires the container repository and its logger into dependency injection.
 */
using Archive.DAL.DocumentRepository.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace Archive.DAL.DocumentRepository
{
  public static class ServiceCollectionExtensions
  {
    public static IServiceCollection AddContainerRepository(this IServiceCollection services)
    {
      services.AddContainerRepositoryLogger();
      // Each scope gets its own repository instance, while the logger registered just above stays
      // a single shared instance.
      services.AddScoped<IContainerRepository, ContainerRepository>();
      return services;
    }
  }
}
