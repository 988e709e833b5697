// Stand-in for the plug-in host's contract (EVBERO.PluginHost.Common), which is not served:
// only the members that the ProcessPayment plug-in uses.
using System.Collections.Generic;
using System.Threading.Tasks;
using EVBERO.PluginHost.Common.DataContract.Adapter;

namespace EVBERO.PluginHost.Common.DataContract
{
    public class DataBag<T>
    {
        public Dictionary<string, T> ContextData { get; set; } = new();
    }
}

namespace EVBERO.PluginHost.Common.DataContract.Adapter
{
    public class AdapterResult
    {
        public DataBag<object> ResultBag { get; set; } = new();
    }
}

namespace EVBERO.PluginHost.Common.DataContract.Plugin
{
    public interface IBasePluginAsync
    {
        int PluginID { get; set; }
        Task<AdapterResult> RunAsync(DataBag<object> adapterDataBag);
    }
}
