/*
 * Keeps the central registry of document-store databases and records which database holds each
 * document. It also builds EF Core contexts for those databases. Registry reads and writes go
 * through IDbStoreRepository, and every context comes from CreateDocumentStoreDbContext with the
 * provider named in GeneralOptions. AddDbLinkAsync accepts only a blank database: it stamps it
 * with a new identifier, moves the current active link to Standby and registers the new one as
 * Active. Contexts returned by the Get methods are not disposed here, so the caller owns them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Archive.Configuration.Options;
using Archive.DAL.Common.Models.Configuration;
using Archive.DAL.DbStore.Entities;
using Archive.DAL.DbStore.Repository;
using Archive.DAL.DocumentStore.Entities;
using Archive.DAL.DocumentStore.Store;
using Archive.DAL.DocumentStore;
using Archive.Enums.DbStore;
using NortaVio.Archive.Configuration.Management;
using Microsoft.EntityFrameworkCore;
using Archive.BE.Ca.Databases;
using Archive.BL.Ca.Databases.Models;
using Microsoft.Extensions.Logging;

namespace Archive.BL.Ca.Databases;

public class DatabaseManager : IDatabaseManager
{
    private readonly IDbStoreRepository _dbStoreRepository;
    private readonly ILogger<DatabaseManager> _logger;
    private readonly IOptionsManager<GeneralOptions> _generalOptionsManager;
    private readonly IDocumentManagerFactory _documentManagerFactory;

    public DatabaseManager(
        IDbStoreRepository dbStoreRepository,
        ILogger<DatabaseManager> logger,
        IOptionsManager<GeneralOptions> generalOptionsManager,
        IDocumentManagerFactory documentManagerFactory)
    {
        this._dbStoreRepository = dbStoreRepository;
        this._logger = logger;
        this._generalOptionsManager = generalOptionsManager;
        this._documentManagerFactory = documentManagerFactory;
    }

    public async Task AddDocumentDatabaseAsync(string docId, int dbId)
    {
        await _dbStoreRepository.AddDocumentDatabaseAsync(
            new DocumentDatabaseEntity
            {
                DocumentId = docId, 
                DatabaseId = dbId
            });
    }
    
    /// <summary>
    /// Returns null when the registry has no database link for the document. Otherwise it returns a
    /// new context on that link's connection string, which the caller must dispose.
    /// </summary>
    public async Task<DocumentStoreDbContext> GetDocumentDbContextOrDefaultAsync(string documentId)
    {
        var dbLink = await _dbStoreRepository.GetDbLinkOrDefaultAsync(documentId);

        if (dbLink == null)
        {
            return null;
        }
        
        var context = CreateDocumentStoreDbContext(dbLink.ConnectionString);
        return context;
    }

    /// <summary>
    /// Despite the OrDefault name, a missing active link is logged and thrown as
    /// InvalidOperationException, so this never returns null.
    /// </summary>
    public async Task<DocumentStoreDbContext> GetActiveDbContextOrDefaultAsync()
    {
        var activeDbLink = await _dbStoreRepository.GetActiveDbOrDefaultAsync();

        if (activeDbLink == null)
        {
            _logger.LogError("{@methodName}: Active database not found.", nameof(GetActiveDbContextOrDefaultAsync));
            throw new InvalidOperationException("Архив УЦ: Отсутствует активная база данных.");
        }
        
        var context = CreateDocumentStoreDbContext(activeDbLink.ConnectionString);
        return context;
    }
    
    /// <summary>
    /// The string overload matches the repository lookup that AddDbLinkAsync performs with a
    /// database's own identifier. Both overloads copy the entity into the model through FromEntity.
    /// </summary>
    public async Task<DbLink> GetDbLinkAsync(string dbId)
    {
        return (await _dbStoreRepository.GetDbLinkAsync(dbId)).FromEntity();
    }

    public async Task<DbLink> GetDbLinkAsync(int dbId)
    {
        return (await _dbStoreRepository.GetDbLinkAsync(dbId)).FromEntity();
    }

    /// <summary>
    /// Newest registration first: links are ordered by From descending, and AddDbLinkAsync sets
    /// From to the moment of registration.
    /// </summary>
    public async Task<IEnumerable<DbLink>> GetDbLinksAsync()
    {
        return (await _dbStoreRepository.GetDbLinksAsync()).Select(l => l.FromEntity()).OrderByDescending(l => l.From);
    }

    /// <summary>
    /// Регистрирует базу данных для ЭА, получает и записывает в БД ее идентификатор с помощью подключения по
    /// строке <paramref name="link.ConnectionString"/>.
    /// </summary>
    /// <param name="link">Информация о БД между которой между <see cref="DbLink.From"/> и <see cref="DbLink.To"/>
    /// разработчик регистрирует поддержку БД в системе.</param>
    /// <returns>Идентификатор записи с БД в системе.</returns>
    public async Task<int> AddDbLinkAsync(DbLink link)
    {
        string dbId;
        
        using (var context = CreateDocumentStoreDbContext(link.ConnectionString))
        {
            if (!await context.Database.CanConnectAsync())
            {
                _logger.LogError("{@methodName}: Unable to connect to database.", nameof(AddDbLinkAsync));
                throw new InvalidOperationException("Не удалось подключиться к базе данных.");
            }

            ConfigurationEntity databaseConfigurationEntity;
            // Any failure while reading Configuration, such as a missing table, is reported as a
            // wrong database format instead of the provider's own error.
            try
            {
                databaseConfigurationEntity = await context.Configuration.FirstOrDefaultAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError("{@methodName}: Database invalid format.", nameof(AddDbLinkAsync));
                throw new InvalidOperationException("Неправильный формат базы данных.");
            }
            
            // No Configuration row means the database is unused, so it gets a new GUID saved in
            // its own Configuration table. This save happens before the registry write, so if a
            // later step throws, the database keeps the identifier and a retry is rejected as
            // already used.
            if (databaseConfigurationEntity == null)
            {
                dbId = Guid.NewGuid().ToString();
                context.Configuration.Add(
                    new ConfigurationEntity
                    {
                        DatabaseId = dbId
                    });
                await context.SaveChangesAsync();
            }
            else if (await _dbStoreRepository.GetDbLinkAsync(databaseConfigurationEntity.DatabaseId) == null)
            {
                _logger.LogError(
                    "{@methodName}: Database has proper format, but is not registered to this Archive CA instance.",
                    nameof(AddDbLinkAsync));
            
                throw new InvalidOperationException("База данных была в использовании, но не найдена в системе.");
            }
            else
            {
                _logger.LogError("{@methodName}: Database already used.", nameof(AddDbLinkAsync));
                throw new InvalidOperationException("База данных уже была в использовании.");
            }
        }

        // Обработка текущей БД документов (если есть)
        var activeDbLink = await _dbStoreRepository.GetActiveDbOrDefaultAsync();

        // Closes the current active link's period at this moment and moves it to Standby before
        // the new link becomes Active. On a first registration there is no active link and this
        // step is skipped.
        if (activeDbLink != null)
        {
            activeDbLink.To = DateTime.Now;
            activeDbLink.Availability = DbAvailability.Standby;
            await _dbStoreRepository.UpdateDbLinkAsync(activeDbLink);
        }

        // Добавление новой БД документов
        link.From = DateTime.Now;
        // Whatever From, To and Availability the caller passed are overwritten: the new link
        // starts now, is open-ended and is Active.
        link.To = null;
        link.Availability = DbAvailability.Active;
        
        var dbLinkEntity = link.ToEntity();
        // DatabaseId is not part of the DbLink model, so ToEntity leaves it unset. It is copied
        // here from the identifier written into the database above.
        dbLinkEntity.DatabaseId = dbId;

        return await _dbStoreRepository.AddDbLinkAsync(dbLinkEntity);
    }

    /// <summary>
    /// Checks each non-Active link with a live connection test; Active links are skipped without
    /// testing. A link that cannot connect is saved as Unavailable. An Unavailable link that
    /// connects again becomes Standby, and a reachable Standby link is left unchanged.
    /// </summary>
    public async Task UpdateDbAvailabilitiesAsync()
    {
        var links = await _dbStoreRepository.GetDbLinksAsync();
        
        foreach (var dbLink in links)
        {
            using var docContext = CreateDocumentStoreDbContext(dbLink.ConnectionString);

            if (dbLink.Availability == DbAvailability.Active)
            {
                continue;
            }
                
            if (!await docContext.Database.CanConnectAsync())
            {
                dbLink.Availability = DbAvailability.Unavailable;
                await _dbStoreRepository.UpdateDbLinkAsync(dbLink);
                continue;
            }
                
            if (dbLink.Availability == DbAvailability.Unavailable)
            {
                dbLink.Availability = DbAvailability.Standby;
                await _dbStoreRepository.UpdateDbLinkAsync(dbLink);
            }
        }
    }

    /// <summary>
    /// Only the connection string can change here. A null ConnectionString in the request keeps the
    /// stored one, but the link is saved either way. An unknown id is logged and thrown.
    /// </summary>
    public async Task UpdateDbLink(DatabaseUpdateValidatedRequest request)
    {
        var link = await _dbStoreRepository.GetDbLinkAsync(request.Id);

        if (link == null)
        {
            _logger.LogError("Архив УЦ: База данных не найдена с идентфикатором {@databaseId}.", request.Id);
            throw new InvalidOperationException(
                $"Архив УЦ: База данных не найдена с идентфикатором {request.Id}.");
        }

        if (request.ConnectionString != null)
        {
            link.ConnectionString = request.ConnectionString;
        }

        await _dbStoreRepository.UpdateDbLinkAsync(link);
    }

    /// <summary>
    /// An unregistered id gives false rather than an exception. Otherwise the answer is a live
    /// connection test on the registered connection string.
    /// </summary>
    public async Task<bool> CheckDatabaseAvailable(int id)
    {
        var dbLink = await _dbStoreRepository.GetDbLinkAsync(id);

        if (dbLink == null)
        {
            return false;
        }

        using var context = CreateDocumentStoreDbContext(dbLink.ConnectionString);
        return await context.Database.CanConnectAsync();
    }

    public async Task<bool> CheckDatabaseExists(int id)
    {
        return await _dbStoreRepository.GetDbLinkAsync(id) != null;
    }

    /// <summary>
    /// Confirms that a proposed connection string reaches the database registered under databaseId.
    /// It reads the identifier stored in that database's Configuration through a document manager
    /// and compares it with the registered DatabaseId. An unregistered id throws before the try
    /// block, but every failure inside it, including the connection failure thrown there, becomes
    /// false. Example: a string that points at a database whose stored identifier differs from the
    /// registered one yields false.
    /// </summary>
    public async Task<bool> CheckConnectionString(int databaseId, string connectionString)
    {
        var dbLink = await _dbStoreRepository.GetDbLinkAsync(databaseId);

        if (dbLink == null)
        {
            _logger.LogError("{@methodName}: Unable to connect to database with id {@databaseId}.", 
                nameof(CheckConnectionString), databaseId);
            
            throw new InvalidOperationException($"База данных с идентификатором {databaseId} не зарегистрирована.");
        }

        try
        {
            using var context = CreateDocumentStoreDbContext(connectionString);
            
            if (!await context.Database.CanConnectAsync())
            {
                _logger.LogError("{@methodName}: Unable to connect to database.", nameof(CheckConnectionString));
                throw new InvalidOperationException("Не удалось подключиться к базе данных.");
            }

            var manager = _documentManagerFactory.CreateDocumentManager(context);
            var configurationId = await manager.GetConfigurationId();

            return configurationId == dbLink.DatabaseId;
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    /// <summary>
    /// Tests any connection string directly, without consulting the registry.
    /// </summary>
    public async Task<bool> CheckDatabaseAvailable(string connectionString)
    {
        using var context = CreateDocumentStoreDbContext(connectionString);
        return await context.Database.CanConnectAsync();
    }

    public async Task DeleteDocumentDatabaseAsync(string docId)
    {
        await _dbStoreRepository.RemoveDocumentDatabaseAsync(docId);
    }

    /// <summary>
    /// The provider name is read from options on every call, so a changed setting applies to the
    /// next context. The same name selects both the EF Core configuration that applies the
    /// connection string and the DatabaseProvider value handed to the context.
    /// </summary>
    private DocumentStoreDbContext CreateDocumentStoreDbContext(string connectionString)
    {
        var databaseProviderName = _generalOptionsManager.Get().DatabaseProvider;
        var databaseProvider = DatabaseProviderParser.Parse(databaseProviderName);
        var efCoreConfig = Archive.DAL.Base.Config.EfCoreOptionsResolver.GetCoreConfig(databaseProviderName);

        var optionsBuilder = new DbContextOptionsBuilder<DocumentStoreDbContext>();
        efCoreConfig.UseDb(optionsBuilder, connectionString);

        var context = new DocumentStoreDbContext(optionsBuilder.Options, databaseProvider);
        return context;
    }
}
