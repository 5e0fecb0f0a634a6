/*
 * Catalogues the deployable applications and selects which of them a command should touch. Each
 * static property builds a fresh Application on every access. That Application points at a
 * settings file in a sibling folder of the running program's base directory and carries the
 * AppModule flags it belongs to. GetActive groups these by module and passes each candidate
 * through AddIfInstalled, so callers receive only what that extension lets into the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Archive.Config.Extensions;

namespace Archive.Config.Models;

internal class Applications
{
    /// <summary>
    /// Resolved once per process; the admin-api settings, for example, resolve to
    /// &lt;base&gt;/../admin-api/appsettings.json.
    /// </summary>
    private static readonly string s_basePath = AppDomain.CurrentDomain.BaseDirectory;

    public static Application AdminApi
    {
        get
        {
            var path =
                Path.Combine(s_basePath, "..", "admin-api", "appsettings.json");
            return new Application("admin-api", path, AppModule.Api | AppModule.ArchiveCa);
        }
    }

    public static Application ClientApi
    {
        get
        {
            var path =
                Path.Combine(s_basePath, "..", "client-api", "appsettings.json");
            return new Application("client-api", path, AppModule.Api | AppModule.ArchiveCa);
        }
    }

    public static Application Consumer
    {
        get
        {
            var path =
                Path.Combine(s_basePath, "..", "consumer", "appsettings.json");
            return new Application("consumer", path, AppModule.Updater | AppModule.ArchiveCa);
        }
    }

    public static Application SignatureUpdater
    {
        get
        {
            var path =
                Path.Combine(s_basePath, "..", "signature-updater", "appsettings.json");
            return new Application("signature-updater", path, AppModule.Updater);
        }
    }

    /// <summary>
    /// Unlike the others this one reads custom-config.json, and GetActive returns it only when
    /// includeFrontend is true.
    /// </summary>
    public static Application Frontend
    {
        get
        {
            var path =
                Path.Combine(s_basePath, "..", "frontend", "custom-config.json");
            return new Application("frontend", path, AppModule.Api);
        }
    }

    /// <summary>
    /// The switch compares module for exact equality, so any value equal to none of the three
    /// labelled cases falls into default and gets all four back-end applications as candidates. The
    /// candidate lists in each labelled case are exactly the applications whose flags include that
    /// module.
    /// </summary>
    public static List<Application> GetActive(AppModule module = AppModule.All, bool includeFrontend = false)
    {
        List<Application> result = [];

        switch (module)
        {
            case AppModule.Api:
                result
                    .AddIfInstalled(AdminApi)
                    .AddIfInstalled(ClientApi);
                if (includeFrontend)
                {
                    result.AddIfInstalled(Frontend);
                }
                break;
            case AppModule.Updater:
                result
                    .AddIfInstalled(SignatureUpdater)
                    .AddIfInstalled(Consumer);
                break;
            case AppModule.ArchiveCa:
                result
                    .AddIfInstalled(AdminApi)
                    .AddIfInstalled(ClientApi)
                    .AddIfInstalled(Consumer);
                break;
            default:
                result
                    .AddIfInstalled(AdminApi)
                    .AddIfInstalled(ClientApi)
                    .AddIfInstalled(Consumer)
                    .AddIfInstalled(SignatureUpdater);
                if (includeFrontend)
                {
                    result.AddIfInstalled(Frontend);
                }
                break;
        }
        return result;
    }
}
