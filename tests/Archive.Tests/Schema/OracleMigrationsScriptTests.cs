using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

namespace Archive.Tests.Schema;

/// <summary>
/// L4: what `dotnet ef migrations script` does for each Oracle migrations project: find the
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
}
