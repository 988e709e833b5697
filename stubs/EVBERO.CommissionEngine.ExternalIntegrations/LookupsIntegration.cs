// Stand-in for the Commission Engine's lookups service, which is not here: it reads the channel
// members from ChannelMembers.json beside the program.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace EVBERO.CommissionEngine.ExternalIntegrations
{
    public class ChannelMember
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Code { get; set; }
        public int RegionID { get; set; }
        public int RequesterClassId { get; set; }
        public int DistributerId { get; set; }
        public int SegmentId { get; set; }
        public int ProcessRequesterID { get; set; }
        public int RequesterPayoutId { get; set; }
        public int PostpaidTarget { get; set; }
        public int PrepaidTarget { get; set; }
        public DateTime PrepaidTargetStartDate { get; set; }
        public DateTime PrepaidTargetEndDate { get; set; }
        public string? CommissionPrepaidMSISDN { get; set; }
        public string? EReloadAccountNumber { get; set; }
        public string? RefillMSISDN { get; set; }
        public bool IsMonthlyCommission { get; set; }
        public bool LanguagePreferenceIsEnglish { get; set; } = true;
    }

    public static class LookupsIntegration
    {
        public static async Task<List<ChannelMember>> GetChannelMembers()
        {
            var json = await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "ChannelMembers.json"));
            return JsonConvert.DeserializeObject<List<ChannelMember>>(json) ?? new List<ChannelMember>();
        }
    }
}
