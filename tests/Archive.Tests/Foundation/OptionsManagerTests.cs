/*
 * Checks AddOptionsManager for one configuration section: binding, reloading from a watched JSON
 * file, and handling invalid values. The first test rewrites the file and waits on a callback
 * registered with the manager. The second feeds invalid broker options and inspects what a
 * capturing logger received.
 */
using Archive.Configuration.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NortaVio.Archive.Configuration.Management;

namespace Archive.Tests.Foundation;

public class OptionsManagerTests
{
    /// <summary>
    /// The $$ raw string makes single braces literal JSON while {{provider}} is interpolated.
    /// </summary>
    private static void WriteGeneral(string path, string provider) =>
        File.WriteAllText(path, $$"""{ "General": { "LoggingService": "Elasticsearch", "DatabaseProvider": "{{provider}}" } }""");

    [Fact]
    public async Task BindsItsSection_ReloadsValidChange_KeepsLastValidOnInvalidChange()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        var file = Path.Combine(dir, "appsettings.json");
        WriteGeneral(file, "PostgreSql");
        try
        {
            // reloadOnChange makes configuration watch the file, which is what drives the
            // manager's reloads.
            var configuration = new ConfigurationBuilder().AddJsonFile(file, optional: false, reloadOnChange: true).Build();
            using var provider = new ServiceCollection().AddLogging()
                .AddOptionsManager<GeneralOptions>(configuration).BuildServiceProvider();
            var manager = provider.GetRequiredService<IOptionsManager<GeneralOptions>>();
            Assert.Equal("PostgreSql", manager.Get().DatabaseProvider);

            // RunContinuationsAsynchronously keeps the test's continuation off the thread that
            // raises the callback.
            var reloaded = new TaskCompletionSource<GeneralOptions>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The lambda captures the variable, not the task source, so after the reassignment
            // below it completes the new one; TrySetResult tolerates several change notifications
            // for one write.
            manager.RegisterCallback(o => reloaded.TrySetResult(o));
            WriteGeneral(file, "Oracle");
            // The 15-second cap makes a missing reload fail the test instead of hanging it.
            Assert.Equal("Oracle", (await reloaded.Task.WaitAsync(TimeSpan.FromSeconds(15))).DatabaseProvider);
            Assert.Equal("Oracle", manager.Get().DatabaseProvider);

            // An invalid provider is not taken: the last valid options stay and no callback runs.
            reloaded = new TaskCompletionSource<GeneralOptions>(TaskCreationOptions.RunContinuationsAsynchronously);
            WriteGeneral(file, "mssql");
            // A missing callback can only be shown by waiting, so the watcher gets two seconds to
            // see the write.
            await Task.Delay(2000);
            Assert.False(reloaded.Task.IsCompleted);
            Assert.Equal("Oracle", manager.Get().DatabaseProvider);
        }
        finally
        {
            // Deletes the temporary directory and its settings file recursively, whether or not
            // the asserts passed.
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Acts as both provider and logger for every category, keeping each formatted message.
    /// </summary>
    private sealed class CapturedLog : ILoggerProvider, ILogger
    {
        public readonly List<string> Lines = [];
        public ILogger CreateLogger(string categoryName) => this;
        public void Dispose() { }
        public IDisposable BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Lines is locked because log calls may come from more than one thread.
            lock (Lines) Lines.Add(formatter(state, exception));
        }
    }

    // Invalid broker options are logged with their settings, but without the broker password.
    [Fact]
    public void InvalidRabbitMqOptions_AreLoggedWithoutThePassword()
    {
        // A password is set alongside the empty ApiAddress, so its absence from the log can be
        // checked.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["RabbitMq:Password"] = "broker-secret",
            ["RabbitMq:ApiAddress"] = "",
        }).Build();
        var log = new CapturedLog();
        using var provider = new ServiceCollection().AddLogging(x => x.AddProvider(log))
            .AddOptionsManager<RabbitMqOptionsLegacy>(configuration).BuildServiceProvider();

        // Get throws on invalid options, and the logged lines are inspected afterwards.
        Assert.Throws<InvalidOperationException>(() => provider.GetRequiredService<IOptionsManager<RabbitMqOptionsLegacy>>().Get());
        Assert.Contains(log.Lines, x => x.Contains("Invalid options passed for options RabbitMq"));
        Assert.DoesNotContain(log.Lines, x => x.Contains("broker-secret"));
    }
}
