/*
 * Appends an application to the list only when its configuration file exists on disk, returning
 * the same list so calls can be chained.
 */
using System.Collections.Generic;
using System.IO;

namespace Archive.Config.Models;

internal static class ListExtensions
{
    public static List<Application> AddIfInstalled(this List<Application> paths, Application application)
    {
        if (File.Exists(application.ConfigPath))
        {
            paths.Add(application);
        }

        return paths;
    }
}
