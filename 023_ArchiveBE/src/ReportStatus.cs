/*
 * Report states numbered from 1, so the default value 0 matches no member.
 */
namespace Archive.BE;

public enum ReportStatus
{
    InProgress = 1,
    Ready = 2
}
