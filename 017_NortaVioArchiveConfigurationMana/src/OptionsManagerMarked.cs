using Archive.Configuration.Options;
using NortaVio.Archive.Base;
using NortaVio.Archive.Configuration.Management.Logging;
using Microsoft.Extensions.Options;

namespace NortaVio.Archive.Configuration.Management;

/// <summary>
///     Менеджер помеченных настроек.
/// </summary>
/// <typeparam name="TOptions">
///     Настройки.
/// </typeparam>
/// <typeparam name="TMark">
///     Метка.
/// </typeparam>
public class OptionsManagerMarked<TOptions, TMark>
    : OptionsManager<TOptions>, IOptionsManagerMarked<TOptions, TMark>
    where TOptions : ValueObject, IValidatableOptions, IOptionsWithName
{
    /// <inheritdoc />
    public OptionsManagerMarked(IOptionsMonitor<TOptions> optionsMonitor, IOptionsManagerLogger<TOptions> logger)
        : base(optionsMonitor, logger)
    {
    }
}
