/*
 * Report figures: per-user counts of archived, errored, other and total items, rolled up per
 * storage and then across storages. Only the user-level amounts are stored. Each Data property on
 * a storage or a report builds a new ReportAmounts by summing the level below it, so totals are
 * recomputed on every read and always follow the current lists.
 */
namespace Archive.BE;

/// <summary>
/// Counts for one scope. Total is stored as given and is not derived here from Archived, Error and
/// Other.
/// </summary>
public class ReportAmounts {
    public required long Archived { get; set; }
    public required long Error    { get; set; }
    public required long Other    { get; set; }
    public required long Total    { get; set; }
}

public class ReportUserData {
    public required int           UserId { get; set; }
    public required ReportAmounts Data   { get; set; }
}

public class ReportStorageData {
    public required int                StorageId { get; set; }
    public required List<ReportUserData> Users     { get; set; }
    /// <summary>
    /// Sums each field over Users separately. Aggregate is seeded with 0L, so an empty list gives
    /// all zeros instead of throwing. For example, users with Archived 3 and 5 give Archived 8.
    /// Every read walks the list four times.
    /// </summary>
    public           ReportAmounts     Data => new() {
                                                          Archived = Users.Select(x => x.Data.Archived)
                                                                          .Aggregate(0L,
                                                                                     (acc, next) => acc + next),
                                                          Error = Users.Select(x => x.Data.Error)
                                                                       .Aggregate(0L,
                                                                                  (acc, next) => acc + next),
                                                          Other = Users.Select(x => x.Data.Other)
                                                                       .Aggregate(0L,                                                   (acc, next) => acc + next),
                                                          Total = Users.Select(x => x.Data.Total)
                                                                       .Aggregate(0L,
                                                                                  (acc, next) => acc + next)
                                                      };
}

public class ReportData {
    public required List<ReportStorageData> Storages { get; set; }
    /// <summary>
    /// Sums each storage's own Data per field, which recomputes every storage from its users. For
    /// example, storages totalling 8 and 2 archived give 10. An empty Storages list gives zeros.
    /// </summary>
    public           ReportAmounts          Data => new() {
                                                              Archived =
                                                                  Storages.Select(x => x.Data.Archived)
                                                                          .Aggregate(0L,
                                                                                     (acc, next) => acc + next),
                                                              Error = Storages.Select(x => x.Data.Error)
                                                                              .Aggregate(0L,
                                                                                  (acc, next) => acc + next),
                                                              Other = Storages.Select(x => x.Data.Other)
                                                                              .Aggregate(0L,
                                                                                  (acc, next) => acc + next),
                                                              Total = Storages.Select(x => x.Data.Total)
                                                                              .Aggregate(0L,
                                                                                  (acc, next) => acc + next)
                                                          };
}
