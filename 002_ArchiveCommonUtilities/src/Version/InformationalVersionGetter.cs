using System.Reflection;

namespace Archive.Common.Utilities.Version;

public static class InformationalVersionGetter
{
    /// <summary>
    /// Для хранения определенного значения версии приложения
    /// </summary>
    private static string s_informationalVersion;

    /// <summary>
    /// Получить текущее значение версии приложения
    /// </summary>
    /// <returns>Версия приложения</returns>
    public static string Get()
    {
        // The value is computed on first call and cached for every later call.
        if (s_informationalVersion == null)
        {
            var version = Assembly.GetExecutingAssembly()
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion
                .ToString();

            // "???" is returned when the assembly has no informational version attribute.
            s_informationalVersion = version == null ?
                $"???" :
                Process(version);
        }

        return s_informationalVersion;
    }

    /// <summary>
    /// Обработать значение атрибута
    /// </summary>
    private static string Process(string version)
    {
        // Everything from '+' onward is build metadata, so "1.4.0+a1b2" becomes "1.4.0".
        var c = version.IndexOf('+');

        if (c == -1)
        {
            return version;
        }

        return version.Substring(0, c);
    }
}
