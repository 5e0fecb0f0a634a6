using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Archive.DAL.DocumentStore.Store;

namespace Archive.DAL.DocumentStore.Entities
{
  /// <summary>
  /// Information about a stored document: its content inline, a handle of separately stored
  /// content, or the path given by a storage plugin.
  /// </summary>
  [Table("document_infos")]
  public class DocumentInfoEntity : IBaseEntity
  {
    [Column("id")]
    [Key]
    public string Id { get; set; }

    [Column("external_path")]
    public string ExternalPath { get; set; }

    [Column("accessed")]
    public DateTime? LastAccessTime { get; set; }

    [Column("uploaded")]
    public DateTime? UploadTime { get; set; }

    [Column("filesize")]
    public long? FileSize { get; set; }

    [Column("plugin_name")]
    public string PluginName { get; set; }

    [Column("storage_format")]
    public string StorageFormat { get; set; }

    [Column("large_object_handle")]
    public string LargeObjectHandle { get; set; }

    [Column("content")]
    public byte[] Content { get; set; }
  }
}
