/*
 * Tests the ProcessPayment plug-in against an in-memory SQLite database. Each test seeds rows
 * through a short-lived context, runs the plug-in once with an empty data bag, and then checks the
 * returned status entries, the JSON list under the ProcessPayment key, and the rows left in the
 * database. Every context is built on the same open connection, so seeding, the plug-in and the
 * assertions all see one database. xUnit makes a new instance for each test, so each test starts
 * with empty tables.
 */
using AutoMapper;
using EVBERO.CommissionEngine.Common.DataContract;
using EVBERO.CommissionEngine.Core.Domain;
using EVBERO.CommissionEngine.Core.Persistence;
using EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.Dtos;
using EVBERO.PluginHost.Common.DataContract;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Xunit;
using static EVBERO.CommissionEngine.Common.DataContract.PayoutTransactionStatus;

namespace EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment.Tests
{
    public class PluginTests : IDisposable
    {
        private static readonly DateTime Yesterday = DateTime.Today.AddDays(-1);
        private static readonly DateTime DayBeforeYesterday = DateTime.Today.AddDays(-2);
        /// <summary>
        /// An in-memory SQLite database lasts only while a connection to it stays open. This
        /// connection is kept open from the constructor until Dispose.
        /// </summary>
        private readonly SqliteConnection connection = new("DataSource=:memory:");

        public PluginTests()
        {
            connection.Open();
            // Creates the tables from the model once per test instance, before any Seed call.
            NewContext().Database.EnsureCreated();
        }

        public void Dispose() => connection.Dispose();

        private CommissionEngineDbContext NewContext() =>
            new(new DbContextOptionsBuilder<CommissionEngineDbContext>().UseSqlite(connection).Options);

        /// <summary>
        /// The seeding context is disposed, so the plug-in's own context does not track these
        /// entities and has to read them from the database.
        /// </summary>
        private void Seed(params object[] rows)
        {
            using var context = NewContext();
            context.AddRange(rows);
            context.SaveChanges();
        }

        /// <summary>
        /// Every payout gets Amount 50 and defaults to cycle 1 and schema 1.
        /// </summary>
        private static PayoutTransaction Payout(long id, PayoutTransactionStatus status, DateTime created, int cycle = 1, int? schema = 1) =>
            new() { ID = id, PaymentStatusId = (byte)status, CreatedDate = created, CycleTransactionID = cycle, SchemaID = schema, Amount = 50 };

        private async Task<(Dictionary<string, object> Data, List<ResultPayoutTransaction> Results)> RunPluginAsync()
        {
            // The mapper is built with an empty configuration, so it has no maps.
            var plugin = new Plugin(new UnitOfWork(NewContext()), NullLogger<Plugin>.Instance, new MapperConfiguration(c => { }).CreateMapper());
            var data = (await plugin.RunAsync(new DataBag<object>())).ResultBag.ContextData;
            // The value under the key is a JSON string. When the key is missing, the results list
            // is empty, so later assertions fail on content rather than throwing.
            var results = data.TryGetValue(Constant.Plugin_Process_Key_ProcessPayment, out var json)
                ? JsonConvert.DeserializeObject<List<ResultPayoutTransaction>>((string)json)!
                : new List<ResultPayoutTransaction>();
            return (data, results);
        }

        /// <summary>
        /// Sorts the IDs so that assertions do not depend on the order the plug-in returns them in.
        /// </summary>
        private static long[] Ids(List<ResultPayoutTransaction> results) =>
            results.Select(r => r.PayoutTransactionId).OrderBy(id => id).ToArray();

        [Fact]
        public async Task RunAsync_CompletesPendingPayoutsOfEveryCycle()
        {
            // Two payouts in two different cycles, both cycles run yesterday. Both are expected to
            // complete.
            Seed(new CycleTransaction { ID = 1, RunDateTime = Yesterday }, new CycleTransaction { ID = 2, RunDateTime = Yesterday },
                new Schema { ID = 1, PaymentMethod = (int)PaymentMethod.Counter, NotificationID = 1 },
                Payout(1, Created, Yesterday, cycle: 1), Payout(2, WaitingReimbursement, Yesterday, cycle: 2));

            var (data, results) = await RunPluginAsync();

            Assert.Equal(Constant.Plugin_Process_Status_Success, data[Constant.Plugin_Process_Status]);
            Assert.Equal(new long[] { 1, 2 }, Ids(results));
            Assert.All(results, r => Assert.True(r.PaymentStatusId == (byte)Completed && r.IsSendSMS));
            using var context = NewContext();
            Assert.All(context.PayoutTransactions, p => Assert.True(p.PaymentStatusId == (byte)Completed && p.LastUpdateDate != null));
            // Four Debug log rows are expected for these two payouts.
            Assert.Equal(4, context.Logs.Count(l => l.LogType == LogType.Debug));
        }

        [Fact]
        public async Task RunAsync_RetriesFailedPayoutsOnlyFromTheDayBeforeYesterday()
        {
            // Walkthrough of the expected picks. Payouts 1 and 2, in Created and
            // WaitingReimbursement, are picked even though they are a month old. Failed payouts
            // are picked only if created in the window from the start of the day before yesterday
            // up to, but not including, the start of yesterday. That window takes 3 at its start
            // and 4 one second before its end. It excludes 5, created at the start of yesterday,
            // and 6, created one second before the window. Payout 7 is already Completed and is
            // skipped.
            var monthAgo = DateTime.Today.AddDays(-30);
            Seed(new CycleTransaction { ID = 1, RunDateTime = Yesterday },
                Payout(1, Created, monthAgo), Payout(2, WaitingReimbursement, monthAgo),
                Payout(3, InvalidDestination, DayBeforeYesterday), Payout(4, Faild, Yesterday.AddSeconds(-1)),
                Payout(5, InvalidDestination, Yesterday), Payout(6, Faild, DayBeforeYesterday.AddSeconds(-1)),
                Payout(7, Completed, DayBeforeYesterday.AddHours(12)));

            var (_, results) = await RunPluginAsync();

            Assert.Equal(new long[] { 1, 2, 3, 4 }, Ids(results));
        }

        [Fact]
        public async Task RunAsync_CompletesPayoutWithoutSchemaButSendsNoSMS()
        {
            // The schema is null, so there is no NotificationID to send with.
            Seed(new CycleTransaction { ID = 1, RunDateTime = Yesterday }, Payout(1, Created, Yesterday, schema: null));

            var (_, results) = await RunPluginAsync();

            var result = Assert.Single(results);
            Assert.Equal((byte)Completed, result.PaymentStatusId);
            Assert.False(result.IsSendSMS);
        }

        [Fact]
        public async Task RunAsync_FailsWithReasonWhenCycleIsMissingAndKeepsPayoutsSettledBefore()
        {
            // Payout 2 points at cycle 9, which does not exist. The run is expected to report
            // Faild with a non-empty reason, and payout 1, which has a valid cycle, is still
            // expected to be stored as Completed.
            Seed(new CycleTransaction { ID = 1, RunDateTime = Yesterday }, Payout(1, Created, Yesterday, cycle: 1), Payout(2, Created, Yesterday, cycle: 9));

            var (data, _) = await RunPluginAsync();

            Assert.Equal(Constant.Plugin_Process_Status_Faild, data[Constant.Plugin_Process_Status]);
            Assert.NotEmpty((string)data[Constant.Plugin_Process_Status_Faild_Reason]);
            using var context = NewContext();
            Assert.Equal((byte)Completed, context.PayoutTransactions.Single(p => p.ID == 1).PaymentStatusId);
        }
    }
}
