/*
 * Contracts for data access. Repositories read and mark entities but do not save them; IUnitOfWork
 * groups the repositories and commits their pending changes in one CompleteAsync call.
 */
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Core.Domain;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace EVBERO.CommissionEngine.Core.Persistence.Interfaces
{
    public interface IRepository<T> where T : class
    {
        Task<T?> GetByIdAsync(object id);
        Task<List<T>> ListAllAsync(Expression<Func<T, bool>> predicate, params Expression<Func<T, object?>>[] includes);
        /// <summary>
        /// This only records the change. Nothing is written until CompleteAsync, or until another
        /// call saves the shared context.
        /// </summary>
        Task UpdateAsync(T entity);
    }

    public interface ISchemaRepository : IRepository<Schema>
    {
        Task<Schema?> GetSchemasIncludeBySchemaID(int schemaID);
    }

    public interface ILogRepository
    {
        string? SourceName { get; set; }
        /// <summary>
        /// Writes one log row straight away, unlike UpdateAsync.
        /// </summary>
        Task LogToDb(string source, LogType logType, string message, string stackTrace);
    }

    public interface IUnitOfWork
    {
        IRepository<PayoutTransaction> PayoutTransactions { get; }
        IRepository<CycleTransaction> CycleTransactions { get; }
        ISchemaRepository Schemas { get; }
        ILogRepository Logs { get; }
        Task<int> CompleteAsync();
    }
}
