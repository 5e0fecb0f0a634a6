namespace Archive.Tests;

// Where the tests find the local servers that .ci/run starts.
public static class TestSettings
{
    public const string PostgresServer = "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
}
