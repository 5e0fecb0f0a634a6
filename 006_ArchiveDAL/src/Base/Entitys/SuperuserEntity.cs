using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Archive.DAL.Base.Entitys;

/// <summary>
/// Archive administrator; State holds a <see cref="SuperuserEntityState"/> value (1 active, 2 deleted).
/// </summary>
[Table("superusers")]
public class SuperuserEntity
{
    [Column("id")]
    [Key]
    public int Id { get; set; }

    [Column("name")]
    public string? Name { get; set; }

    [Column("thumbprint")]
    public string? Thumbprint { get; set; }

    [Column("certificate_raw")]
    public byte[]? CertificateRaw { get; set; }

    [Column("state")]
    public int State { get; set; }
}
