/*
 * Base shape for lookup tables that mirror enum members: a short key plus the member's name and
 * description, which the context fills when it seeds the data.
 */
namespace Archive.DAL.DbStore.Entities;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Archive.Enums.DbStore;

/// <summary>
/// Represents enum values in db
/// </summary>
public class BaseEnumEntity
{
    [Column("id")]
    [Key]
    public short Id { get; set; }

    [Column("label")]
    public string? Label { get; set; }

    [Column("description")]
    public string? Description { get; set; }
}
