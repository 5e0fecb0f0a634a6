/*
 * Join row between a source system's storage entry and a claim. ClaimId and SourceSystemStorageId
 * hold the keys, and Claim and SourceSystemStorage are their navigations, which stay null until
 * loaded.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys;

/// <summary>
/// One claim of a source system on a storage.
/// </summary>
[Table("source_system_storage_claims")]
public class SourceSystemStorageClaimEntity
{
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("claim_id")]
    public short ClaimId { get; set; }

    public ClaimEntity? Claim { get; set; }

    [Column("source_system_storage_id")]
    public int SourceSystemStorageId { get; set; }

    public SourceSystemStorageEntity? SourceSystemStorage { get; set; }
}
