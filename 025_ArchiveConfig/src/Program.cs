/*
 * The default CommandLineParser parser picks one of four verbs from the arguments, and only that
 * verb's Act handler runs.
 */
using Archive.Config.Options;
using CommandLine;

namespace Archive.Config;

internal class Program
{
    private static void Main(string[] args)
    {
        Parser.Default.ParseArguments<SetOptions, UnsetOptions, GetOptions, MigrateOptions>(args)
            .WithParsed<SetOptions>(SetOptions.Act)
            .WithParsed<UnsetOptions>(UnsetOptions.Act)
            .WithParsed<GetOptions>(GetOptions.Act)
            .WithParsed<MigrateOptions>(MigrateOptions.Act);
    }
}
