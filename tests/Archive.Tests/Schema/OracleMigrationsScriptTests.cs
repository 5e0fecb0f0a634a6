using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using NortaVio.DbMigrator;
using NortaVio.DbMigrator.Oracle;

namespace Archive.Tests.Schema;

/// <summary>
/// What `dotnet ef migrations script` does for each Oracle migrations project: find the
/// project's design-time factory, build the context with it and script all its migrations.
/// </summary>
public class OracleMigrationsScriptTests
{
    [Fact]
    public void Each_oracle_project_scripts_its_migrations()
    {
        foreach (var name in new[] { "Archive.Database.Oracle", "Archive.Database.Ca.Oracle", "Archive.Database.Ca.DocumentStore.Oracle" })
        {
            var factoryType = Assembly.Load(name).GetTypes().Single(t => t.GetInterfaces().Any(i =>
                i.IsGenericType && i.GetGenericTypeDefinition() == typeof(Microsoft.EntityFrameworkCore.Design.IDesignTimeDbContextFactory<>)));
            var factory = Activator.CreateInstance(factoryType, nonPublic: true);
            using var context = (DbContext)factoryType.GetMethod("CreateDbContext").Invoke(factory, new object[] { Array.Empty<string>() });

            var script = context.GetService<IMigrator>().GenerateScript();

            Assert.Contains("CREATE TABLE", script);
            Assert.Contains("__EFMigrationsHistory", script);
        }
    }

    /// <summary>
    /// K2 on Oracle without a server: each package is loaded from the tool's folder as `migrate` loads it, the
    /// migrator accepts it, and OracleRoutine's splitter cuts its baseline into commands of one statement or block.
    /// </summary>
    [Fact]
    public void Each_oracle_package_is_accepted_and_split_into_batches()
    {
        using var routine = new OracleRoutine("Data Source=unused", "archive");
        foreach (var name in new[] { "Archive.Database.Oracle", "Archive.Database.Ca.Oracle", "Archive.Database.Ca.DocumentStore.Oracle" })
        {
            var package = new MigrationPackage(Path.Combine(AppContext.BaseDirectory, name + ".dll"));
            var baseline = package.Units.Single(u => u.Kind == UnitKind.Baseline);
            using var reader = new StreamReader(package.GetResourceStream(baseline.Name));
            var batches = routine.BatchSplitter.GetStatements(reader.ReadToEnd()).ToArray();

            Assert.True(batches.Length > 1, name);
            // Oracle rejects a ';' after a plain statement; a PL/SQL block ends with "END;".
            Assert.All(batches.Select(b => string.Join("\n", b.Split('\n').Where(l => !l.TrimStart().StartsWith("--"))).Trim()),
                b => Assert.True(b.EndsWith("END;") || !b.Contains(';'), b));
        }
    }
}
