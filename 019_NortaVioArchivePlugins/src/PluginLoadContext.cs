/*
 * Gives each plugin its own assembly load context. The plugin's managed and native dependencies
 * are resolved from its dependency file next to the plugin path. Returning null or IntPtr.Zero
 * lets the runtime fall back to its default resolution.
 */
using System;
using System.Reflection;
using System.Runtime.Loader;

namespace NortaVio.Archive.Plugins;

public class PluginLoadContext : AssemblyLoadContext
{
	private readonly AssemblyDependencyResolver _assemblyDependencyResolver;

	public PluginLoadContext(string pluginPath) => _assemblyDependencyResolver = new(pluginPath);

	protected override Assembly? Load(AssemblyName assemblyName)
	{
		var assemblyPath = _assemblyDependencyResolver.ResolveAssemblyToPath(assemblyName);
		if (assemblyPath is not null)
			return LoadFromAssemblyPath(assemblyPath);

		return null;
	}

	protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
	{
		var libraryPath = _assemblyDependencyResolver.ResolveUnmanagedDllToPath(unmanagedDllName);
		if (libraryPath is not null)
			return LoadUnmanagedDllFromPath(libraryPath);

		return IntPtr.Zero;
	}
}
