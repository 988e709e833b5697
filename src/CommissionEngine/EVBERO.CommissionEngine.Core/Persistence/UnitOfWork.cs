/*
 * Builds all four repositories on the one context it receives. Changes marked through any of them
 * are therefore committed by a single CompleteAsync call.
 */
using EVBERO.CommissionEngine.Core.Domain;
using EVBERO.CommissionEngine.Core.Persistence.Interfaces;
using System.Threading.Tasks;

namespace EVBERO.CommissionEngine.Core.Persistence
{
    public class UnitOfWork : IUnitOfWork
    {
        private readonly CommissionEngineDbContext context;

        public UnitOfWork(CommissionEngineDbContext context)
        {
            this.context = context;
            // All the repositories must share this context; otherwise CompleteAsync would not save
            // what they mark.
            PayoutTransactions = new Repository<PayoutTransaction>(context);
            CycleTransactions = new Repository<CycleTransaction>(context);
            Schemas = new SchemaRepository(context);
            Logs = new LogRepository(context);
        }

        public IRepository<PayoutTransaction> PayoutTransactions { get; }
        public IRepository<CycleTransaction> CycleTransactions { get; }
        public ISchemaRepository Schemas { get; }
        public ILogRepository Logs { get; }

        public Task<int> CompleteAsync()
        {
            // Returns the number of state entries written, which is 0 when nothing was pending.
            return context.SaveChangesAsync();
        }
    }
}
