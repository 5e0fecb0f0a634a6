/*
 * A queued report request: its id, creation time, status, the storages to cover and an aligned
 * final date.
 */
using Archive.Enums;

namespace Archive.BE;

public class ReportRequest {
    public required Guid                 Id                 { get; set; }
    public required DateTimeOffset       AlignedFinalDate   { get; set; }
    public required DateTimeOffset       Created            { get; set; }
    public required ReportStatus         Status             { get; set; }
    public required List<int>            StorageIds         { get; set; }
}
