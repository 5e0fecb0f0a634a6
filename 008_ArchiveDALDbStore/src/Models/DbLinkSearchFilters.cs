namespace Archive.DAL.DbStore.Models;

using Archive.Enums.DbStore;
using Archive.DAL.DbStore.Entities;

/// <summary>
/// Search filters for dblink
/// </summary>
public class DbLinkSearchFilters
{
    /// <summary>
    /// Argument Availability
    /// </summary>
    public DbAvailability? Availability { get; set; }

    /// <summary>
    /// Property ConnectionString
    /// </summary>
    public string? ConnectionString { get; set; }

    /// <summary>
    /// Validates search filters for specified DbLink
    /// </summary>
    /// <param name="link">Entity to compare</param>
    /// <returns>False if doesn't satisfy filters</returns>
    public bool Apply(DbLinkEntity link)
    {
        // A null Availability matches every link.
        if (Availability != null && Availability != link.Availability) return false;
        // A null or empty ConnectionString is ignored; otherwise it must match exactly and
        // case-sensitively. Example: Availability null and ConnectionString empty accepts every
        // link.
        if (!String.IsNullOrEmpty(ConnectionString)) return ConnectionString == link.ConnectionString;
        return true;
    }
}
