/*
 * Maps a certificate held for a source system, with its thumbprint and raw bytes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys;

[Table("source_system_certificates")]
public class SourceSystemCertificateEntity
{
    [Column("id")]
    [Key]
    public int Id { get; set; }
    
    [Column("thumbprint")]
    public string? Thumbprint { get; set; }
    
    /// <summary>
    /// EF Core links this foreign key to the SourceSystem navigation by naming convention, so each
    /// certificate belongs to exactly one source system.
    /// </summary>
    [Column("source_system_id")]
    public int SourceSystemId { get; set; }
    
    public SourceSystemEntity? SourceSystem { get; set; }
    
    [Column("modified")]
    public DateTime Modified { get; set; }
    
    /// <summary>
    /// The encoded certificate is kept as a nullable binary column.
    /// </summary>
    [Column("certificate_raw")]
    public byte[]? CertificateRaw { get; set; }
}
