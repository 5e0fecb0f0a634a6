/*
 * Paged container search: a page number and page size, defaulting to page 1 of 10, plus optional
 * filters on status, storages, source system, name and the archived flag.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Archive.BE.LogModels;
using NortaVio.Archive.Base;
using Archive.Enums;
using static Archive.Enums.DocumentEnums;

namespace Archive.BE.RequestModels;

public class Filters {
    public ContainerStatus?      Status          { get; set; }
    public List<int>?            StorageIds      { get; set; }
    public int?                  SourceSystemId  { get; set; }
    public string?               Name            { get; set; }
    public bool?                 IsArchived      { get; set; }

    /// <summary>
    /// Serializes the filters with default System.Text.Json options, so unset filters appear as
    /// null.
    /// </summary>
    public string ToStringJson() => JsonSerializer.Serialize(this);
}

public class ContainerSearch {
    public ContainerSearch() {
        PageSize   = 10;
        PageNumber = 1;
    }

    public int     PageNumber { get; set; }
    public int     PageSize   { get; set; }
    public Filters? Filters     { get; set; }
}
