/*
 * Parses the arguments into one of five verbs and calls that verb's Act. Run is the default verb,
 * and it alone also receives the raw args for the host's own configuration.
 */
using CommandLine;

namespace Archive.AdminApi;

public class Program
{
    public static void Main(string[] args) =>
        CommandLine.Parser.Default.ParseArguments<Options.RunOptions, Options.AddOptions, Options.ListOptions, Options.RemoveOptions, Options.EditOptions>(args)
            .WithParsed<Options.RunOptions>(x => Options.RunOptions.Act(x, args))
            .WithParsed<Options.AddOptions>(Options.AddOptions.Act)
            .WithParsed<Options.RemoveOptions>(Options.RemoveOptions.Act)
            .WithParsed<Options.EditOptions>(Options.EditOptions.Act)
            .WithParsed<Options.ListOptions>(Options.ListOptions.Act);
}
