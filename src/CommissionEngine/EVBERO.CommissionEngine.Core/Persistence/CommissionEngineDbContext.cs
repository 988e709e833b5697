/*
 * EF Core context with one set per entity. UnitOfWork and every repository share a single instance
 * of it, so all their changes are saved together.
 */
using EVBERO.CommissionEngine.Core.Domain;
using Microsoft.EntityFrameworkCore;

namespace EVBERO.CommissionEngine.Core.Persistence
{
    public class CommissionEngineDbContext : DbContext
    {
        public CommissionEngineDbContext(DbContextOptions<CommissionEngineDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// Each access calls Set&lt;T&gt;(), which returns the context's own set for that type and
        /// does not create a new collection.
        /// </summary>
        public DbSet<PayoutTransaction> PayoutTransactions => Set<PayoutTransaction>();
        public DbSet<CommissionTransaction> CommissionTransactions => Set<CommissionTransaction>();
        public DbSet<EvaluationResult> EvaluationResults => Set<EvaluationResult>();
        public DbSet<CycleTransaction> CycleTransactions => Set<CycleTransaction>();
        public DbSet<Schema> Schemas => Set<Schema>();
        public DbSet<Log> Logs => Set<Log>();
    }
}
