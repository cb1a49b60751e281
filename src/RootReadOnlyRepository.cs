using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GallaTor.Data.Constructs;
using GallaTor.Data.DataWorkers;
using GallaTor.Domain.DataModels;
using GallaTor.Domain.Entities;
using GallaTor.Domain.Repositories;
using GallaTor.Extensions;
using GallaTor.Mapping;
using Microsoft.Extensions.Logging;

namespace GallaTor.Data.Repositories
{

    /// <summary>
    /// Classe mère des dépôts pour opérations en base de données en lecture seule
    ///   et avec les informations à la racine.
    /// </summary>
    public abstract partial class RootReadOnlyRepository<TDataModel, TDataModelKey, TEntity, TEntityKey>
        : BaseDataModelRepository<TDataModelKey, TDataModel>
        , IDapperDbTransaction
        where TDataModel : class, ITypedDataModel<TDataModelKey, TDataModel>
        where TDataModelKey : class, IDataModelKey
        where TEntity : IEntity
        where TEntityKey : IEntityKey
    {
        private readonly ITableMappingCache _tableMapperCache;
        private readonly string _sqlTableName;
        private readonly DBId _dbUid;

        /// <summary>
        /// Instanciate a <see cref="RootReadOnlyRepository{TDataModel, TDataModelKey, TEntity, TEntityKey}"/>.
        /// </summary>
        /// <param name="services">The services aggregate to use.</param>
        /// <param name="dbUid">The base data to use.</param>
        /// <param name="updatableDbWorker">The updatable data worker.</param>
        /// <param name="sqlTableName">The sql table name.</param>
        protected RootReadOnlyRepository(
            IRepositoryServicesAggregate services,
            DBId dbUid,
            bool updatableDbWorker,
            string sqlTableName
        )
        {
            DapperDBWorker dbWorker
                = updatableDbWorker
                ? services.DBStore.NewWorker<DapperDBWorker>(dbUid)
                : services.DBStore.NewSelectOnlyWorker<DapperDBWorker>(dbUid)
                ;
            // Either factory call may yield null; failing here keeps DB non-null for every member
            // that dereferences it afterwards.
            if (dbWorker == null)
            {
                throw new InvalidOperationException(
                    CB_Data_Repositories.RootReadOnlyRepository_NewWorker_Failed.ToFormatInvariant(dbUid.ToLitteralString())
                );
            }
            DB = dbWorker;

            _dbUid = dbUid;
            _sqlTableName = sqlTableName;

            ServiceProvider = services.ServiceProvider;
            Mapper = services.Mapper;

            // FullName is null only for some generic or special types; the fallback keeps the
            // logger category non-null.
            string logCategory = GetType().FullName ?? nameof(RootReadOnlyRepository<TDataModel, TDataModelKey, TEntity, TEntityKey>);

            Logger = services.CreateLogger(logCategory);

            // The cache must be assigned before GetTableMapping runs, since that method reads
            // _tableMapperCache; Logger is also set above because the mapping lookup logs through
            // it.
            _tableMapperCache = services.TableMappingCache;
            // The mapping is built with the unprefixed table name; any database prefix is applied
            // later per query through RewriteSqlTableName.
            TableMapper = GetTableMapping<TEntity, TEntityKey>(sqlTableName);
        }

        /// <summary>
        /// Indique si la transaction est en cours d'écriture.
        /// </summary>
        public bool IsTransactionRunning => DB.IsTransactionRunning;

        /// <summary>
        /// Indique si la transaction est attachée à une transaction externe.
        /// </summary>
        public bool HasExternalTransactionRunning => DB.HasExternalTransactionRunning;

        /// <summary>
        /// Transaction interne en cours d'exécution, si transaction en cours d'exécution sur dépot distincts.
        /// </summary>
        public IDbTransaction Transaction => DB.Transaction;

        /// <summary>
        /// Retourne l'identifiant de la transaction en cours.
        /// </summary>
        public Guid TransactionGuid => DB.TransactionGuid;

        /// <summary>
        /// Fournisseur de service.
        /// </summary>
        protected IServiceProvider ServiceProvider { get; init; }

        /// <summary>
        /// Cartouche de correspondance de champs avec l'objet d'origine.
        /// </summary>
        protected TableMapping<TEntity, TEntityKey> TableMapper { get; init; }

        /// <summary>
        /// An abstraction of a Mapper.
        /// </summary>
        protected IMapper Mapper { get; init; }

        /// <summary>
        /// Mechanism used to log messages in this <see cref="RootReadOnlyRepository{TDataModel, TDataModelKey, TEntity, TEntityKey}"/>.
        /// </summary>
        protected ILogger Logger { get; init; }

        /// <summary>
        /// Handler de connexion etd de transaction.
        /// </summary>
        protected DapperDBWorker DB { get; }

        /// <summary>
        /// Le nom de la table SQL en tenant compte du nom de la base de données,
        ///   le cas échéant.
        /// </summary>
        protected string SqlTableName => BuildDbObjectName(_sqlTableName);

        /// <summary>
        /// Joint la transaction actuelle a une transaction externe.
        /// </summary>
        /// <param name="dbWorker">The external transaction.</param>
        public void JoinExternalTransaction(IDapperDbTransaction dbWorker) => DB.JoinExternalTransaction(dbWorker);

        /// <summary>
        /// Détache la transaction actuelle d'une transaction externe.
        /// </summary>
        public void DetachExternalTransaction() => DB.DetachExternalTransaction();

        /// <summary>
        /// Démarre une nouvelle transaction à partir de la connexion courante.
        /// Si une transaction est déjà en cours, ne pas ouvrir de nouvelle transaction et retourner un identifiant non valide.
        /// </summary>
        /// <returns>L'identifiant unique de la transaction nouvellement créé.</returns>
        public Guid BeginTransaction()
        {
            // When a transaction is already running, no new one is opened; the returned Guid is
            // freshly generated and belongs to no transaction, so committing or rolling back with
            // it is left to the worker's own identifier check rather than ending the running
            // transaction.
            if (DB.IsTransactionRunning == true)
            {
                return Guid.NewGuid();
            }

            return DB.BeginTransaction();
        }

        /// <summary>
        /// Démarre une nouvelle transaction à partir de la connexion courante, avec le niveau d'isolation spécifié.
        /// Si une transaction est déjà en cours, ne pas ouvrir de nouvelle transaction et retourner un identifiant non valide.
        /// </summary>
        /// <param name="eLevelIsolation">Le niveau d'isolation de la nouvelle transaction.</param>
        /// <returns>L'identifiant unique de la transaction nouvellement créé.</returns>
        public Guid BeginTransaction(IsolationLevel eLevelIsolation)
        {
            if (DB.IsTransactionRunning == true)
            {
                return Guid.NewGuid();
            }
            return DB.BeginTransaction(eLevelIsolation);
        }

        /// <summary>
        /// Démarre une nouvelle transaction à partir de la connexion courante.
        /// </summary>
        /// <param name="cancellationToken">Un jeton d'annulation.</param>
        /// <returns>L'identifiant unique de la transaction nouvellement créé.</returns>
        public async Task<Guid> BeginTransactionAsync(CancellationToken cancellationToken = default)
        {
            // Despite the async signature this completes synchronously: nothing is awaited and the
            // cancellation token is never consulted, so cancellation cannot stop the begin.
            if (DB.IsTransactionRunning == true)
            {
                return Guid.NewGuid();
            }

            return DB.BeginTransaction();
        }

        /// <summary>
        /// Démarre une nouvelle transaction à partir de la connexion courante, avec le niveau d'isolation spécifié.
        /// Si une transaction est déjà en cours, ne pas ouvrir de nouvelle transaction et retourner un identifiant non valide.
        /// </summary>
        /// <param name="eLevelIsolation">Le niveau d'isolation de la nouvelle transaction.</param>
        /// <param name="cancellationToken">Un jeton d'annulation.</param>
        /// <returns>L'identifiant unique de la transaction nouvellement créé.</returns>
        public async Task<Guid> BeginTransactionAsync(IsolationLevel eLevelIsolation, CancellationToken cancellationToken = default)
        {
            // Same synchronous path as the overload without isolation level; the token is ignored
            // and an already running transaction keeps its original isolation level.
            if (DB.IsTransactionRunning == true)
            {
                return Guid.NewGuid();
            }
            return DB.BeginTransaction(eLevelIsolation);
        }

        /// <summary>
        /// Valide la transaction.
        /// </summary>
        public void CommitTransaction(Guid uid) => DB.CommitTransaction(uid);

        /// <summary>
        /// Valide la transaction.
        /// </summary>
        public void CommitTransaction(Guid uid, GallaTor.Monitoring.TickProgress progress) => DB.CommitTransaction(uid, progress);

        /// <summary>
        /// Vérifie que l'identifiant fourni est valide.
        /// </summary>
        public bool IsValidTransGuid(Guid uid) => DB.IsValidTransGuid(uid);

        /// <summary>
        /// Annule toute la transaction.
        /// </summary>
        public void RollbackTransaction(Guid uid) => DB.RollbackTransaction(uid);

        /// <summary>
        /// Annule toute la transaction.
        /// </summary>
        public void RollbackTransaction(Guid uid, GallaTor.Monitoring.TickProgress progress) => DB.RollbackTransaction(uid, progress);

        /// <summary>
        /// Retourne le cartouche de correspondance de champ.
        /// </summary>
        /// <typeparam name="TTableEntity">Le type de l'entité SQL.</typeparam>
        /// <typeparam name="TTableEntityKey">Le type de la clé de l'entité SQL.</typeparam>
        /// <param name="sqlTableName">Le nom de la table SQL associée à l'entité.</param>
        protected TableMapping<TTableEntity, TTableEntityKey> GetTableMapping<TTableEntity, TTableEntityKey>(string sqlTableName)
            where TTableEntity : IEntity
            where TTableEntityKey : IEntityKey
        {
            TableMapping<TTableEntity, TTableEntityKey> result;

            // The cache is keyed by the entity and key types only, so the first sqlTableName
            // stored for a type pair wins; a later repository passing a different table name for
            // the same types receives the cached mapping with the earlier name.
            if (_tableMapperCache.TryRetreiveTableMapping<TTableEntity, TTableEntityKey>())
            {
                result = _tableMapperCache.RetreiveTableMapping<TTableEntity, TTableEntityKey>();
                // The check avoids building the mapping key string when trace logging is off.
                if (Logger.IsEnabled(LogLevel.Trace))
                {
                    Logger.LogTrace(
                        "Repository {RepoName} : TableMappingCache => Mapping de type '{Key}' récupéré depuis le cache."
                       , GetType().Name
                       , MappingHelper.BuildKey<TTableEntity, TTableEntityKey>()
                    );
                }
            }
            else
            {
                // BuildMapping runs before the mapping is stored, so other repositories never
                // retrieve a mapping that has not been built from this path.
                result = new TableMapping<TTableEntity, TTableEntityKey>(sqlTableName);
                result.BuildMapping();
                _tableMapperCache.StoreTableMapping<TTableEntity, TTableEntityKey>(result);
                if (Logger.IsEnabled(LogLevel.Trace))
                {
                    Logger.LogTrace(
                        "Repository {RepoName} : TableMappingCache => Mapping de type '{Key}' créé et mis en cache."
                       , GetType().Name
                       , MappingHelper.BuildKey<TTableEntity, TTableEntityKey>()
                    );
                }
            }

            return result;
        }

        /// <summary>
        /// Remplace le nom de table SQL présent dans un texte SQL par le nom de table
        ///   du contexte d'exécution courant (notamment si une transaction inter-base est en cours).
        /// </summary>
        /// <param name="sqlText">Le texte SQL contenant le nom de table original.</param>
        /// <returns>Le texte SQL avec le nom de table correctement réécrit.</returns>
        protected string RewriteSqlTableName(string sqlText)
        {
            string effectiveTableName = BuildDbObjectName(_sqlTableName);
            // Equality here means no cross-database prefix applies, so the SQL text is returned
            // untouched without scanning it.
            if (effectiveTableName != _sqlTableName)
            {
                // Only whole occurrences of the name are prefixed: string literals are kept as
                // they are, and so is a name inside a longer identifier or after a dot, as in a
                // name that already holds the prefix.
                return Regex.Replace(sqlText, "'[^']*'|(?<![\\w.@\\[])" + Regex.Escape(_sqlTableName) + "(?!\\w)",
                    match => match.Value[0] == '\'' ? match.Value : effectiveTableName);
            }
            return sqlText;
        }

        /// <summary>
        /// Construit le nom complet d'un objet base de données en tenant compte
        ///   du contexte de transaction courant. Si une transaction est en cours
        ///   sur un dépôt distinct, préfixe le nom de l'objet avec le nom de la
        ///   base du dépôt courant.
        /// </summary>
        /// <param name="objectName">Le nom de l'objet base de données.</param>
        /// <returns>Le nom complet de l'objet.</returns>
        protected string BuildDbObjectName(string objectName)
        {
            // Si aucune transaction externe en cours, retourner le nom tel quel
            if (DB.HasExternalTransactionRunning == false)
            {
                // Without an external transaction the worker's own connection targets the right
                // database, so no prefix is needed.
                return objectName;
            }

            // Si le dépôt est lui-même l'origine de la transaction, retourner le nom tel quel
            if (DB.DbUid == _dbUid)
            {
                return objectName;
            }

            // Autrement, préfixer avec le nom de la base du dépôt courant
            return "[" + DB.DatabaseName + "]." + objectName;
        }

        /// <summary>
        /// Converti une valeur booléenne en entier.
        /// </summary>
        /// <param name="value">La valeur booléenne à convertir.</param>
        protected int BoolToBit(bool value) => value ? 1 : 0;

        #region Méthodes communes d'accès en base

        /// <summary>
        /// Retreive all data models for this repository connection
        ///   (stored procedure results or table content).
        /// </summary>
        /// <returns>All data models.</returns>
        protected async Task<IReadOnlyCollection<TDataModel>> InternalGetAllAsync(CancellationToken cancellationToken = default)
        {
            SqlQueryInfo sqlQueryInfo = TableMapper.GetSelectAll();
            // The table name is rewritten at query time rather than at construction because
            // joining or detaching an external transaction can change the effective name between
            // calls.
            IEnumerable<object> dynamicValues = await DB.QueryAsync(
                RewriteSqlTableName(sqlQueryInfo.SqlText),
                cancellationToken: cancellationToken
            );
            List<TDataModel> dataModels = BuildDataModels(dynamicValues);
            // The list is wrapped read-only; an empty result gives an empty collection, not null.
            return dataModels.AsReadOnly();
        }

        /// <summary>
        /// Retreive one data model for this repository connection
        ///   (stored procedure results or table content).
        /// </summary>
        /// <param name="id">The typed identifier of the datamodel.</param>
        protected async Task<TDataModel> InternalGetByIdAsync(TDataModelKey id, CancellationToken cancellationToken = default)
        {
            // The data model key is converted to the entity key via the mapper before building the
            // SQL, so the mapper must have a mapping from TDataModelKey to TEntityKey.
            TEntityKey entityKey = Mapper.Map<TEntityKey>(id);
            SqlQueryInfo sqlQueryInfo = TableMapper.GetSelectById(entityKey);
            // No matching row yields null from QuerySingleOrDefault; more than one matching row
            // makes it throw. Whatever comes back, null included, is passed as is to
            // BuildDataModel.
            dynamic? dynamicValue = await DB.QuerySingleOrDefaultAsync(
                RewriteSqlTableName(sqlQueryInfo.SqlText),
                sqlQueryInfo.QueryParameters,
                cancellationToken: cancellationToken
            );
            return BuildDataModel(dynamicValue);
        }

        /// <summary>
        /// Log an error message time stamped.
        /// </summary>
        /// <param name="ex">L'exception à logger.</param>
        protected void LogError(Exception ex)
        {
            // Only the message is logged; the exception's stack trace and inner exceptions are not
            // passed to the logger.
            InternalLogError(Logger, ex.Message);
        }

        /// <summary>
        /// The source-generated logger method requires the class to be partial, which is why the
        /// class is declared partial.
        /// </summary>
        [LoggerMessage(Level = LogLevel.Error, Message = "Une exception s'est produite : {message}")]
        private static partial void InternalLogError(ILogger logger, string message);
        #endregion
    }
}
