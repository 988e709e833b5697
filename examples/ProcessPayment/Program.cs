// Does the plug-in host's part: hands the plug-in its services, calls RunAsync once and prints the result.
// Usage: dotnet run --project examples/ProcessPayment -- payouts.db
using EVBERO.CommissionEngine.Core.Persistence;
using EVBERO.CommissionEngine.Core.Persistence.Interfaces;
using EVBERO.CommissionEngine.Plugins.PayoutManager.ProcessPayment;
using EVBERO.PluginHost.Common.DataContract;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

var services = new ServiceCollection();
services.AddLogging();
services.AddAutoMapper(typeof(Plugin));
// args[0] is the SQLite file path. Started without an argument, this line throws
// IndexOutOfRangeException.
services.AddDbContext<CommissionEngineDbContext>(options => options.UseSqlite($"Data Source={args[0]}"));
services.AddScoped<IUnitOfWork, UnitOfWork>();

using var provider = services.BuildServiceProvider();
// Creates the tables when the database is new. An existing database is left unchanged, so its
// schema must already match the model.
provider.GetRequiredService<CommissionEngineDbContext>().Database.EnsureCreated();

// The provider supplies Plugin's constructor arguments: the unit of work, a logger and the mapper.
var plugin = ActivatorUtilities.CreateInstance<Plugin>(provider);
var result = await plugin.RunAsync(new DataBag<object>());
foreach (var entry in result.ResultBag.ContextData)
{
    Console.WriteLine($"{entry.Key}: {entry.Value}");
}
