/*
 * DbLink is the business-layer copy of a registry DbLinkEntity. The two extensions copy Id,
 * ConnectionString, Availability, From and To in either direction. Neither copies DatabaseId,
 * which AddDbLinkAsync sets on the entity separately.
 */
using System;
using Archive.Enums.DbStore;
using Archive.DAL.DbStore.Entities;

namespace Archive.BL.Ca.Databases.Models;

public class DbLink
{
    public int Id { get; set; }
    
    public string ConnectionString { get; set; }
    
    public DateTime From { get; set; }
    
    /// <summary>
    /// Null marks an open period; AddDbLinkAsync sets it when the link is demoted.
    /// </summary>
    public DateTime? To { get; set; }
    
    public DbAvailability Availability { get; set; }
}

public static class DbLinkExtensions
{
    public static DbLinkEntity ToEntity(this DbLink link)
    {
        return new DbLinkEntity
        {
            Id = link.Id,
            ConnectionString = link.ConnectionString,
            Availability = link.Availability,
            From = link.From,
            To = link.To,
        };
    }

    public static DbLink FromEntity(this DbLinkEntity link)
    {
        return new DbLink
        {
            Id = link.Id,
            ConnectionString = link.ConnectionString,
            Availability = link.Availability,
            From = link.From,
            To = link.To,
        };
    }
}
