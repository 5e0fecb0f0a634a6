namespace Archive.DAL.DbStore.Entities;

using System.ComponentModel.DataAnnotations.Schema;

/// <summary>
/// Shows db link statuses
/// </summary>
[Table("dictionary_availabilities")]
public class DbAvailabilityEntity : BaseEnumEntity { }
