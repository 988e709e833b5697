// Stand-in for the Commission Engine's notification service, which is not here: it appends each
// message to SendSMS.txt beside the program instead of sending it.
using System;
using System.IO;
using System.Threading.Tasks;

namespace EVBERO.CommissionEngine.ExternalIntegrations
{
    public static class NotificationIntegration
    {
        public static async Task<bool> SendSMS(string? dealerCode, double amount, string date, int notificationID)
        {
            var text = "Dealer Code : " + dealerCode;
            text += " , Amount : " + amount.ToString();
            text += " , Date : " + date;
            text += " , NotificationID : " + notificationID.ToString();
            await File.AppendAllTextAsync(Path.Combine(AppContext.BaseDirectory, "SendSMS.txt"), text + Environment.NewLine);

            return true;
        }
    }
}
