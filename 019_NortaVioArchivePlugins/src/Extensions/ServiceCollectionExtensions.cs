/*
 * Registers the plugin subsystem in the container: a loader and a provider for each plugin kind,
 * the bound PluginsOptions with its configuration provider, and the folder-based location
 * provider. All are singletons, so each provider loads its plugin assemblies once, on first
 * resolution.
 */
using NortaVio.Archive.Configuration.Management;
using NortaVio.Archive.Plugins.Configuration;
using NortaVio.Archive.Plugins.Design.Interfaces;
using NortaVio.Archive.Plugins.Interfaces;
using NortaVio.Archive.Plugins.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace NortaVio.Archive.Plugins.Extensions;

public static class ServiceCollectionExtensions
{

	public static IServiceCollection AddPlugins(this IServiceCollection services, IConfiguration configuration)
	{
		AddDocumentStoragePlugins(services);
		AddSanConnectorPlugins(services);
		// The order of these registrations does not affect resolution, because the container
		// builds dependencies only when a provider is first requested.
		AddPluginsOptions(services, configuration);

		services.AddSingleton<IPluginLocationProvider, FolderPluginLocationProvider>();
		return services;
	}

	private static IServiceCollection AddDocumentStoragePlugins(this IServiceCollection services)
	{
		services.AddSingleton<IPluginLoader<IDocumentStoragePlugin, DocumentStoragePluginConfiguration>,
			PluginLoader<IDocumentStoragePlugin, DocumentStoragePluginConfiguration>>();
		services
			.AddSingleton<IDocumentStoragePluginProvider, DocumentStoragePluginProvider>();

		return services;
	}

	private static IServiceCollection AddSanConnectorPlugins(this IServiceCollection services)
	{
		services.AddSingleton<IPluginLoader<ISanConnectorPlugin, PluginConfiguration<ISanConnectorPlugin>>,
			PluginLoader<ISanConnectorPlugin, PluginConfiguration<ISanConnectorPlugin>>>();
		// The SAN connector provider is exposed only through the generic IPluginProvider
		// interface. The document storage provider has its own interface that adds lookups by
		// name.
		services
			.AddSingleton<IPluginProvider<ISanConnectorPlugin, PluginConfiguration<ISanConnectorPlugin>>,
				SanConnectorPluginProvider>();

		return services;
	}

	private static IServiceCollection AddPluginsOptions(this IServiceCollection services, IConfiguration configuration)
	{
		services.AddOptionsManager<PluginsOptions>(configuration);

		services.AddSingleton<IPluginConfigurationProvider, PluginConfigurationProvider>();
		return services;
	}

}
