/*
 * Builds the IDocumentManager that matches the database provider named in GeneralOptions,
 * re-reading that option on each call. It wires a document info repository, a content stream
 * adapter and a configuration store over one shared DocumentStoreDbContext.
 * DatabaseManager.CheckConnectionString uses the result to read a database's stored identifier.
 */
using System;
using Archive.Configuration.Options;
using Archive.DAL.Base.Config;
using Archive.BL.Ca.Documents;
using Archive.BL.Ca.Documents.Models;
using Archive.DAL.Common.Models.Configuration;
using Archive.DAL.DocumentStore.Adapter.ExternalInterfaces;
using Archive.DAL.DocumentStore.Store;
using Archive.DAL.DocumentStore;
using NortaVio.Archive.Configuration.Management;
using NortaVio.Archive.Plugins.Interfaces;
using Microsoft.Extensions.Logging;

namespace Archive.BL.Ca.Databases;

public class DocumentManagerFactory : IDocumentManagerFactory
{
    
    /// <summary>
    /// Passed only to the PostgreSQL stream adapter; the Oracle path does not use it.
    /// </summary>
    private readonly IHashProviderFactory _hashProviderFactory;
    private readonly IDocumentStoragePluginProvider _documentStoragePluginProvider;
    /// <summary>
    /// One logger, typed for the DocumentManager base, serves both implementations.
    /// </summary>
    private readonly ILogger<DocumentManager> _logger;
    private readonly IOptionsManager<GeneralOptions> _generalOptionsManager;

    public DocumentManagerFactory(
        IHashProviderFactory hashProviderFactory,
        IDocumentStoragePluginProvider documentStoragePluginProvider,
        ILogger<DocumentManager> archiveLogger,
        IOptionsManager<GeneralOptions> generalOptionsManager)
    {
        _hashProviderFactory = hashProviderFactory;
        _documentStoragePluginProvider = documentStoragePluginProvider;
        _logger = archiveLogger;
        _generalOptionsManager = generalOptionsManager;
    }
    
    /// <summary>
    /// Only PostgreSQL and Oracle are handled; any other parsed provider throws.
    /// </summary>
    public IDocumentManager CreateDocumentManager(DocumentStoreDbContext context)
    {
        var optionsValue = _generalOptionsManager.Get();
        var databaseProvider = DatabaseProviderParser.Parse(optionsValue.DatabaseProvider);

        return databaseProvider switch
        {
            DatabaseProvider.PostgreSql => CreateForPostgreSql(context),
            DatabaseProvider.Oracle => CreateForOracle(context),
            _ => throw new InvalidOperationException("Unknown database provider.")
        };
    }

    /// <summary>
    /// All three stores wrap the same context, so they share its connection and change tracking,
    /// and disposing the context affects all of them. The stream adapter gets no signature
    /// auto-detection and no context provider, only the context and the hash factory.
    /// </summary>
    private DocumentManagerPostgreSql CreateForPostgreSql(DocumentStoreDbContext context)
    {
        var documentInfoStore = new DocumentInfoRepository(context);
        var documentContentStreamAdapter = new Archive.DAL.DocumentStore.Adapter.PsqlStreamAdapter(
            context,
            _hashProviderFactory,
            autoDetectSignatureProvider: null,
            dbContextProvider: null);
        var configurationStore = new ConfigurationStore(context);

        return new DocumentManagerPostgreSql(
            documentContentStreamAdapter,
            documentInfoStore,
            configurationStore,
            _documentStoragePluginProvider,
            _logger);
    }

    /// <summary>
    /// Wired the same way as the PostgreSQL path, except that the content adapter is built from the
    /// context alone. The constructor also takes its arguments in a different order from
    /// DocumentManagerPostgreSql.
    /// </summary>
    private DocumentManagerOracle CreateForOracle(DocumentStoreDbContext context)
    {
        var documentInfoStore = new DocumentInfoRepository(context);
        var documentContentStreamAdapter = new Archive.DAL.DocumentStore.Adapter.OracleDocumentContentStreamAdapter(context);
        var configurationStore = new ConfigurationStore(context);
        
        var documentManagerOracle = new DocumentManagerOracle(
            documentInfoStore,
            configurationStore,
            documentContentStreamAdapter,
            _logger,
            _documentStoragePluginProvider);

         return documentManagerOracle;
    }
}
