/*
 * Holds report query criteria: manageable ids, an optional storage, a page and an amount.
 */
namespace Archive.DAL;

public class ReportFilter
{
    public required List<int> Manageable { get; set; }
    public required int? StorageId { get; set; }
    public required int Page { get; set; }
    public required int Amount { get; set; }
}
