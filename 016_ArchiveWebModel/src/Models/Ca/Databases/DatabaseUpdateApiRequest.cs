namespace Archive.Web.Model.Models.Ca.Databases;

using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Archive.BE.Ca.Databases;
using Archive.Helpers;

/// <summary>
/// Database-update API-запроса.
/// </summary>
public class DatabaseUpdateApiRequest 
{
    /// <summary>
    /// Идентификатор.
    /// </summary>
    [JsonPropertyName("id")]
    public int? Id { get; set; }

    /// <summary>
    /// Строка подключения.
    /// </summary>
    [JsonPropertyName("connectionString")]
    public string? ConnectionString { get; set; }
}
