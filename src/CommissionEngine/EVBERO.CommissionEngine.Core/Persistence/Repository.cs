/*
 * Repositories over the shared CommissionEngineDbContext. Reads go straight to EF Core, and
 * UpdateAsync only changes tracking state. LogToDb is the exception: it calls SaveChangesAsync
 * itself, so any pending changes from other repositories on the same context are committed at that
 * moment too.
 */
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Core.Domain;
using EVBERO.CommissionEngine.Core.Persistence.Interfaces;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace EVBERO.CommissionEngine.Core.Persistence
{
    public class Repository<T> : IRepository<T> where T : class
    {
        protected readonly CommissionEngineDbContext context;

        public Repository(CommissionEngineDbContext context)
        {
            this.context = context;
        }

        public async Task<T?> GetByIdAsync(object id)
        {
            // FindAsync first checks entities the context already tracks and then queries by
            // primary key. When no row matches, the result is null.
            return await context.Set<T>().FindAsync(id);
        }

        public async Task<List<T>> ListAllAsync(Expression<Func<T, bool>> predicate, params Expression<Func<T, object?>>[] includes)
        {
            IQueryable<T> query = context.Set<T>();
            // Includes are applied before the filter, so related data is loaded for every matching
            // row. An empty includes array gives a plain filtered query.
            foreach (var include in includes)
            {
                query = query.Include(include);
            }

            return await query.Where(predicate).ToListAsync();
        }

        /// <summary>
        /// Marks the entity as changed; IUnitOfWork.CompleteAsync saves it.
        /// </summary>
        public Task UpdateAsync(T entity)
        {
            // Setting Modified attaches an untracked entity, and every one of its properties is
            // written on the next save.
            context.Entry(entity).State = EntityState.Modified;
            return Task.CompletedTask;
        }
    }

    public class SchemaRepository : Repository<Schema>, ISchemaRepository
    {
        public SchemaRepository(CommissionEngineDbContext context) : base(context)
        {
        }

        public Task<Schema?> GetSchemasIncludeBySchemaID(int schemaID)
        {
            // Uses a plain primary-key lookup, so no related data is loaded.
            return GetByIdAsync(schemaID);
        }
    }

    public class LogRepository : Repository<Log>, ILogRepository
    {
        public LogRepository(CommissionEngineDbContext context) : base(context)
        {
        }

        public string? SourceName { get; set; }

        public async Task LogToDb(string source, LogType logType, string message, string stackTrace)
        {
            // SaveChangesAsync saves everything the shared context tracks, not just this log row.
            // A log call in the middle of a run therefore also commits earlier payout updates.
            context.Logs.Add(new Log { Source = source, LogType = logType, Message = message, StackTrace = stackTrace });
            await context.SaveChangesAsync();
        }
    }
}
