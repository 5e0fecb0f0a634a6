/*
 * A container's history, made of records that each hold an optional source system, action name,
 * details and date.
 */
namespace Archive.BE.File;

public class DocumentHistory {
    public List<ContainerHistoryItem> Records { get; set; }

    /// <summary>
    /// ToList copies the given sequence once, so a lazy query passed in runs here.
    /// </summary>
    public DocumentHistory(IEnumerable<ContainerHistoryItem> records) {
        Records = records.ToList();
    }
}

public class ContainerHistoryItem {
    public string?   SourceSystemName { get; set; }
    public string?   ActionDetails    { get; set; }
    public string?   ActionName       { get; set; }
    public DateTime? ActionDate       { get; set; }
}
