// Marks this assembly as a migration package: its embedded Scripts/*.sql are read by NortaVio.DbMigrator.
[assembly: NortaVio.DbMigrator.MigrationPackage]
