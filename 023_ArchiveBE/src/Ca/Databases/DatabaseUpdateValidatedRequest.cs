/*
 * Immutable input holding a database record's integer id and its new connection string, both fixed
 * when it is built.
 */
namespace Archive.BE.Ca.Databases;

public class DatabaseUpdateValidatedRequest {
    public DatabaseUpdateValidatedRequest(int id, string connectionString) {
        ConnectionString = connectionString;
        Id               = id;
    }

    public int    Id               { get; }
    public string ConnectionString { get; }
}
